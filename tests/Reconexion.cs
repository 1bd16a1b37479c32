/*
 * Tests KAcPuetr against a server restarted after login. The old channel's session is gone, but
 * the static in-memory database that Servidor keeps across restarts still holds its rows. The
 * tests expect reads to reconnect and log in again. They expect changes to reconnect without being
 * resent, Generic to fail, and ProgramLogin to report the transport error in its text.
 */
using System;
using System.Data;
using System.IO;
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

        /// <summary>
        /// The base class field initializers have already opened the server and logged kac in, so
        /// closing and reopening here leaves kac holding a dead session.
        /// </summary>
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

        /// <summary>
        /// Un timeout no dice si el servidor ya aplico la llamada: EjecutarSQL y AS_ApplyUpdates
        /// vuelven a conectar, pero no la envian de nuevo.
        /// </summary>
        [Fact]
        public void TimeoutNoReenviaLosCambios()
        {
            object salida;
            string error;
            Assert.Throws<COMException>(() => kac.EjecutarSQL(new object[] { "INSERT INTO EMPLEADOS (CODIGO, NOMBRE, EMPRESA) VALUES (?, ?, ?)", 400, "Rita Sol", "40" }, out salida, out error));

            CerrarServidor();
            host = AppServer.Servidor.Abrir(Puerto);
            DataTable t = new DataTable("EMPLEADOS");
            t.Columns.Add("CODIGO", typeof(int));
            t.Columns.Add("NOMBRE");
            t.Columns.Add("EMPRESA");
            t.Rows.Add(401, "Hugo Mar", "40");
            StringWriter delta = new StringWriter();
            t.WriteXml(delta, XmlWriteMode.WriteSchema);
            int errores;
            Assert.Throws<COMException>(() => kac.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), -1, out errores, ref nada));

            // Zero rows for company 40 show that neither insert reached the database, which
            // survives the restarts; COUNT comes back as a long.
            Assert.Equal(0, kac.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS WHERE EMPRESA = ?", "40" }, out salida, out error));
            Assert.Equal(new object[] { 0L }, salida);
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
            // The test expects a return of 0 together with a non-empty error.
            Assert.Equal(0, kac.ProgramLogin(new object[] { "ADMIN", "clave123" }, out datos, out error));
            Assert.NotEmpty(error);
        }
    }
}
