// Stand-in for the application server: a plain WCF service of the contract IAppServerWcf over an
// in-memory SQLite database made from datos.sql. It lets KAcPuetrBD's code run; it is not the
// real server.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;

using KAcPuetrBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Servicio del servidor de aplicaciones. Hay una instancia por sesion de cliente, que guarda
    /// el usuario y la empresa de esa sesion.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IAppServerWcf
    {
        /// <summary>
        /// Base de datos compartida por todas las sesiones, creada al abrir el primer servidor.
        /// </summary>
        static SqliteConnection bd;

        string usuario;
        string empresa;

        /// <summary>
        /// Abre el servidor en net.tcp://localhost:{puerto}/KAcPuetrWCF y lo devuelve abierto.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            lock (typeof(Servidor))
            {
                if (bd == null)
                {
                    bd = new SqliteConnection("Data Source=:memory:");
                    bd.Open();
                    using (StreamReader datos = new StreamReader(typeof(Servidor).Assembly.GetManifestResourceStream("datos.sql")))
                        Comando(datos.ReadToEnd()).ExecuteNonQuery();
                }
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IAppServerWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KAcPuetrWCF");
            host.Open();
            return host;
        }

        /// <summary>
        /// Comando con los valores para sus marcas ? en orden.
        /// </summary>
        static SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand cmd = new SqliteCommand(sql, bd);
            foreach (object valor in valores ?? new object[0])
                cmd.Parameters.Add(new SqliteParameter { Value = valor });
            return cmd;
        }

        /// <summary>
        /// Filas que lee una consulta, en una tabla con el nombre dado. Un error de la base de
        /// datos vuelve al cliente como FaultException con su mensaje.
        /// </summary>
        static DataTable Leer(string tabla, string sql, params object[] valores)
        {
            try
            {
                DataTable t = new DataTable(tabla);
                lock (bd)
                    new SqliteDataAdapter(Comando(sql, valores)).Fill(t);
                return t;
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Ejecuta un comando que no lee filas y devuelve las filas cambiadas.
        /// </summary>
        static int Escribir(string sql, params object[] valores)
        {
            try
            {
                lock (bd)
                    return Comando(sql, valores).ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Nombres de las columnas de la tabla de un proveedor, en orden.
        /// </summary>
        static string[] Columnas(string proveedor)
        {
            return Leer(proveedor, "SELECT * FROM " + proveedor + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        static string Xml(DataTable t)
        {
            StringWriter texto = new StringWriter();
            t.WriteXml(texto, XmlWriteMode.WriteSchema);
            return texto.ToString();
        }

        /// <summary>
        /// Todas las llamadas, menos ProgramLogin y BuscarFechaServidor, piden una sesion iniciada.
        /// </summary>
        void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Sesion no iniciada");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            DataTable t = Leer("USUARIOS", "SELECT USUARIO, NOMBRE FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN);
            if (t.Rows.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no validos";
                return 1;
            }
            usuario = (string)t.Rows[0]["USUARIO"];
            pDataOUT = t.Rows[0].ItemArray;
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Escribir("INSERT INTO SALIDAS (USUARIO, EMPRESA, PROGRAMA, FECHA) VALUES (?, ?, ?, ?)", usuario, empresa, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(codigo =>
            {
                DataTable t = Leer("PROGRAMAS", "SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", codigo);
                return t.Rows.Count == 0 ? "" : t.Rows[0][0];
            }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (bd)
            {
                Escribir("INSERT INTO RMT (USUARIO, EMPRESA, DATOS) VALUES (?, ?, ?)", usuario, empresa, string.Join("|", pDataIN));
                return Convert.ToInt32(Leer("RMT", "SELECT last_insert_rowid()").Rows[0][0]);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            List<object> valores = new List<object>();
            try
            {
                lock (bd)
                    using (SqliteDataReader lector = Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray()).ExecuteReader())
                    {
                        while (lector.Read())
                            for (int i = 0; i < lector.FieldCount; i++)
                                valores.Add(lector.IsDBNull(i) ? null : lector.GetValue(i));
                        if (lector.FieldCount == 0)
                            valores.Add(lector.RecordsAffected);
                    }
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
            pDataOUT = valores.ToArray();
            pStError = "";
            return 0;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            DataTable t = Leer(ProviderName, CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            while (Count >= 0 && t.Rows.Count > Count)
                t.Rows.RemoveAt(Count);
            RecsOut = t.Rows.Count;
            return Xml(t);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            DataTable t = new DataTable();
            t.ReadXml(new StringReader((string)Delta));
            string[] columnas = t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
            string sql = "INSERT INTO " + ProviderName + " (" + string.Join(", ", columnas) + ") VALUES (" + string.Join(", ", columnas.Select(c => "?")) + ")";
            List<string> errores = new List<string>();
            foreach (DataRow fila in t.Rows)
            {
                try
                {
                    Escribir(sql, fila.ItemArray);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Xml(Leer(ProviderName, "SELECT * FROM " + ProviderName + " WHERE " + Columnas(ProviderName)[0] + " = ?", Row));
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            DataTable t = Leer("sqlite_master", "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name");
            return string.Join(",", t.Rows.Cast<DataRow>().Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return ProviderName + ":" + string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Escribir(CommandText, Params == null ? new object[0] : new object[] { Params });
        }
    }
}
