// Stand-in for the application server: starts the plain WCF service of Servidor.cs.
using System;
using System.Threading;

namespace AppServer
{
    class Programa
    {
        /// <summary>
        /// AppServer.exe [puerto]: escucha en el puerto dado, 8523 si no se da, hasta que se detiene.
        /// </summary>
        static void Main(string[] args)
        {
            int puerto = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Servidor.Abrir(puerto);
            Console.WriteLine("Servidor de aplicaciones escuchando en net.tcp://localhost:" + puerto + "/KAcPuetrWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
