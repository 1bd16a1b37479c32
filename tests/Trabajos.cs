/*
 * Gives each test a fresh server on a fixed port and a KAcPuetr logged in as ADMIN, then checks
 * one KAcPuetr call per test against the server's SQLite data. Tests run one at a time, as the
 * assembly attribute sets, because every fixture uses the same port. The database is static in
 * Servidor and outlives each host, so rows inserted by one test remain for the next. Tests use
 * their own codes and companies (07, 10, 20, 30, 40) to stay apart.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

using KAcPuetrBD;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KAcPuetrBD.Tests
{
    /// <summary>
    /// Servidor de aplicaciones de stubs/AppServer abierto en este proceso para cada prueba, y un
    /// KAcPuetr conectado a el con la sesion de ADMIN iniciada. Es uno nuevo por prueba porque, bajo
    /// Mono, una escucha que ya respondio un fault puede dejar de atender conexiones nuevas.
    /// </summary>
    public abstract class ConServidor : IDisposable
    {
        protected const int Puerto = 18523;
        /// <summary>
        /// Field initializers run in declaration order, so the host is open before Conectado logs
        /// in.
        /// </summary>
        protected ServiceHost host = AppServer.Servidor.Abrir(Puerto);
        protected KAcPuetr kac = Conectado();

        protected static KAcPuetr Conectado()
        {
            KAcPuetr kac = new KAcPuetr();
            kac.Set_Appserver("localhost:" + Puerto, "KAcPuetrWCF");
            object datos;
            string error;
            Assert.Equal(0, kac.ProgramLogin(new object[] { "ADMIN", "clave123" }, out datos, out error));
            return kac;
        }

        /// <summary>
        /// Cierra el servidor sin esperar a las sesiones abiertas. Abort no sirve bajo Mono: su
        /// escucha puede seguir aceptando conexiones con el puerto ya cerrado y tumbar el proceso.
        /// </summary>
        protected void CerrarServidor()
        {
            host.Close(TimeSpan.FromMilliseconds(100));
        }

        public void Dispose()
        {
            CerrarServidor();
        }
    }

    /// <summary>
    /// Una prueba por trabajo de KAcPuetr, como lo usa un cliente COM.
    /// </summary>
    public class Trabajos : ConServidor
    {
        object nada = null;

        /// <summary>
        /// The XML is written with its schema, so the table name and column types come from the
        /// reply.
        /// </summary>
        DataTable Filas(object xml)
        {
            DataTable t = new DataTable();
            t.ReadXml(new StringReader((string)xml));
            return t;
        }

        [Fact]
        public void ConectaEIngresa()
        {
            // A new client with no session replaces the base one, so the login is tested from
            // scratch.
            kac = new KAcPuetr();
            kac.Set_Appserver("localhost:" + Puerto, "KAcPuetrWCF");
            object datos;
            string error;
            Assert.Equal(0, kac.ProgramLogin(new object[] { "PEREZ", "perez01" }, out datos, out error));
            Assert.Equal(new object[] { "PEREZ", "Juan Perez" }, datos);
            Assert.Equal("", error);
            // A wrong password returns 1 with the message rather than throwing.
            Assert.Equal(1, kac.ProgramLogin(new object[] { "PEREZ", "otra" }, out datos, out error));
            Assert.Equal("Usuario o clave no validos", error);
        }

        [Fact]
        public void LlamadaSinIngresoEsCOMException()
        {
            kac = new KAcPuetr();
            kac.Set_Appserver("localhost:" + Puerto, "KAcPuetrWCF");
            // The text of the server fault arrives as the COMException message.
            Assert.Equal("Sesion no iniciada", Assert.Throws<COMException>(() => kac.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Generic()
        {
            object salida;
            // Generic returns the number of items and echoes them back.
            Assert.Equal(2, kac.Generic(new object[] { "a", 5 }, out salida));
            Assert.Equal(new object[] { "a", 5 }, salida);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The two-minute window allows for the time the call takes.
            Assert.InRange(kac.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaYActualizarSalidas()
        {
            kac.AsignaEmpresa(new object[] { "07" });
            kac.ActualizarSalidas("NOM001");
            object salida;
            string error;
            // Only this test uses company 07, so exactly one SALIDAS row matches despite the
            // shared database.
            Assert.Equal(0, kac.EjecutarSQL(new object[] { "SELECT USUARIO, EMPRESA, PROGRAMA FROM SALIDAS WHERE EMPRESA = ?", "07" }, out salida, out error));
            Assert.Equal(new object[] { "ADMIN", "07", "NOM001" }, salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object salida;
            kac.BuscarPathProgramaArreglo(new object[] { "PER010", "NADA" }, "", "", "", out salida);
            // An unknown code maps to an empty string in the same position.
            Assert.Equal(new object[] { @"C:\Kactus\Personal\per010.exe", "" }, salida);
        }

        [Fact]
        public void GenerarRMT()
        {
            int primero = kac.GenerarRMT(new object[] { "a", 1 });
            // Only the order is checked, because earlier tests may already have added RMT rows.
            Assert.True(kac.GenerarRMT(new object[] { "b" }) > primero);
        }

        [Fact]
        public void EjecutarSQL()
        {
            object salida;
            string error;
            string insertar = "INSERT INTO EMPLEADOS (CODIGO, NOMBRE, EMPRESA) VALUES (?, ?, ?)";
            Assert.Equal(0, kac.EjecutarSQL(new object[] { insertar, 100, "Rosa Paz", "10" }, out salida, out error));
            // A statement with no result columns returns its affected row count.
            Assert.Equal(new object[] { 1 }, salida);
            kac.EjecutarSQL(new object[] { insertar, 101, "Ivan Mora", "10" }, out salida, out error);
            Assert.Equal(0, kac.EjecutarSQL(new object[] { "SELECT CODIGO, NOMBRE FROM EMPLEADOS WHERE EMPRESA = ? ORDER BY CODIGO", "10" }, out salida, out error));
            // Integer columns come back as long, so 100 and 101 are compared as 100L and 101L.
            Assert.Equal(new object[] { 100L, "Rosa Paz", 101L, "Ivan Mora" }, salida);
            // A syntax error gives 1, the SQLite message and an empty output array.
            Assert.Equal(1, kac.EjecutarSQL(new object[] { "SELEC 1" }, out salida, out error));
            Assert.Contains("syntax error", error);
            Assert.Empty((object[])salida);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            // Names come comma-separated in alphabetical order.
            Assert.Equal("EMPLEADOS,PROGRAMAS,RMT,SALIDAS,USUARIOS", kac.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams()
        {
            Assert.Equal("CODIGO,NOMBRE,EMPRESA", kac.AS_GetParams("EMPLEADOS", ref nada));
        }

        [Fact]
        public void AS_GetRecords()
        {
            int filas;
            object parametros = DBNull.Value;
            // A null command text is expected to act like an empty one and read the whole table.
            DataTable t = Filas(kac.AS_GetRecords("PROGRAMAS", -1, out filas, 0, null, ref parametros, ref nada));
            Assert.Equal(2, filas);
            Assert.Equal("PROGRAMAS", t.TableName);
            Assert.Equal("NOM001", t.Rows[0]["CODIGO"]);

            parametros = "PER010";
            t = Filas(kac.AS_GetRecords("PROGRAMAS", -1, out filas, 0, "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", ref parametros, ref nada));
            Assert.Equal(@"C:\Kactus\Personal\per010.exe", t.Rows[0]["RUTA"]);
            Assert.Equal(1, filas);
            // The test expects Params to come back as an empty string after the call.
            Assert.Equal("", parametros);

            // A Count of 1 cuts the two PROGRAMAS rows down to one.
            kac.AS_GetRecords("PROGRAMAS", 1, out filas, 0, "", ref parametros, ref nada);
            Assert.Equal(1, filas);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            int filas, errores;
            object parametros = DBNull.Value;
            // A Count of 0 gives the table's schema with no rows, which serves as a template for
            // the delta.
            DataTable t = Filas(kac.AS_GetRecords("EMPLEADOS", 0, out filas, 0, "", ref parametros, ref nada));
            t.Rows.Add(200, "Eva Ruiz", "20");
            t.Rows.Add(201, "Teo Vega", "20");
            StringWriter delta = new StringWriter();
            t.WriteXml(delta, XmlWriteMode.WriteSchema);

            // When no row fails, the call gives DBNull.Value and an error count of 0.
            Assert.Equal(DBNull.Value, kac.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), -1, out errores, ref nada));
            Assert.Equal(0, errores);
            parametros = "20";
            kac.AS_GetRecords("EMPLEADOS", -1, out filas, 0, "SELECT * FROM EMPLEADOS WHERE EMPRESA = ?", ref parametros, ref nada);
            Assert.Equal(2, filas);

            // Applying the same two rows again breaks a constraint once per row, so errores is 2.
            Assert.Contains("constraint", (string)kac.AS_ApplyUpdates("EMPLEADOS", delta.ToString(), -1, out errores, ref nada));
            Assert.Equal(2, errores);
        }

        [Fact]
        public void AS_RowRequest()
        {
            // The test expects exactly the one PROGRAMAS row for NOM001.
            DataTable t = Filas(kac.AS_RowRequest("PROGRAMAS", "NOM001", 0, ref nada));
            Assert.Equal(1, t.Rows.Count);
            Assert.Equal(@"C:\Kactus\Nomina\nom001.exe", t.Rows[0]["RUTA"]);
        }

        [Fact]
        public void AS_DataRequest()
        {
            Assert.Equal("EMPLEADOS:a,1", kac.AS_DataRequest("EMPLEADOS", new object[] { "a", 1 }));
            // Passing DBNull.Value as Data is expected to leave nothing after the colon.
            Assert.Equal("EMPLEADOS:", kac.AS_DataRequest("EMPLEADOS", DBNull.Value));
        }

        [Fact]
        public void AS_Execute()
        {
            object nombre = "Sara Leon";
            // The single ref value fills the one ? marker, and company 30 keeps this row apart.
            kac.AS_Execute("EMPLEADOS", "INSERT INTO EMPLEADOS (CODIGO, NOMBRE, EMPRESA) VALUES (300, ?, '30')", ref nombre, ref nada);
            int filas;
            object parametros = 300;
            DataTable t = Filas(kac.AS_GetRecords("EMPLEADOS", -1, out filas, 0, "SELECT NOMBRE FROM EMPLEADOS WHERE CODIGO = ?", ref parametros, ref nada));
            Assert.Equal("Sara Leon", t.Rows[0]["NOMBRE"]);
        }

        [Fact]
        public void DisposeCierraElCanal()
        {
            kac.Dispose();
            // Calls after Dispose are expected to fail with COMException.
            Assert.Throws<COMException>(() => kac.AS_GetProviderNames());
        }
    }
}
