using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

using KAcPuetrBD;

namespace KAcPuetrBD.Tests
{
    /// <summary>
    /// Llamadas con el servidor reiniciado desde la anterior: la sesion del canal viejo ya no existe.
    /// </summary>
    public class Reconexion : ConServidor
    {
        object nada = null;

        public Reconexion()
        {
            CerrarServidor();
            host = AppServer.Servidor.Abrir(Puerto);
        }

        [Fact]
        public void AS_GetRecordsReconectaEIngresaDeNuevo()
        {
            int filas;
            object parametros = DBNull.Value;
            kac.AS_GetRecords("PROGRAMAS", -1, out filas, 0, "", ref parametros, ref nada);
            Assert.Equal(2, filas);
        }

        [Fact]
        public void GenericNoReconecta()
        {
            object salida;
            COMException e = Assert.Throws<COMException>(() => kac.Generic(new object[] { "a" }, out salida));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }

        [Fact]
        public void ProgramLoginDevuelveElErrorDelTransporte()
        {
            object datos;
            string error;
            Assert.Equal(0, kac.ProgramLogin(new object[] { "ADMIN", "clave123" }, out datos, out error));
            Assert.NotEmpty(error);
        }
    }
}
