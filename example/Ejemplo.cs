/*
 * Runs a command-line KAcPuetr client. It points the object at a server and service, then logs in
 * with the user and password from the first two arguments. Next it sets company 01 and prints the
 * server date and provider names. Last it loads the EMPLEADOS provider's XML reply into a
 * DataTable and prints each row. The object is disposed on both the rejected path and the normal
 * path.
 */
using System;
using System.Data;
using System.IO;

using KAcPuetrBD;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte de un cliente COM: Ejemplo.exe usuario clave [servidor:puerto] [servicio].
    /// </summary>
    class Ejemplo
    {
        static int Main(string[] args)
        {
            KAcPuetr kac = new KAcPuetr();
            kac.Set_Appserver(args.Length > 2 ? args[2] : "localhost:8523", args.Length > 3 ? args[3] : "KAcPuetrWCF");
            object datos;
            string error;
            // Both the return code and the error text are checked, because a call can return 0 and
            // still carry an error text.
            if (kac.ProgramLogin(new object[] { args[0], args[1] }, out datos, out error) != 0 || error != "")
            {
                Console.WriteLine("Ingreso rechazado: " + error);
                kac.Dispose();
                return 1;
            }
            Console.WriteLine("Usuario: " + string.Join(" ", (object[])datos));
            kac.AsignaEmpresa(new object[] { "01" });
            Console.WriteLine("Fecha del servidor: " + kac.BuscarFechaServidor());
            Console.WriteLine("Proveedores: " + kac.AS_GetProviderNames());

            int filas;
            object parametros = DBNull.Value, propietario = null;
            DataTable empleados = new DataTable();
            empleados.ReadXml(new StringReader((string)kac.AS_GetRecords("EMPLEADOS", -1, out filas, 0, "", ref parametros, ref propietario)));
            Console.WriteLine("EMPLEADOS (" + filas + " filas):");
            foreach (DataRow fila in empleados.Rows)
                Console.WriteLine("  " + string.Join(" | ", fila.ItemArray));
            kac.Dispose();
            return 0;
        }
    }
}
