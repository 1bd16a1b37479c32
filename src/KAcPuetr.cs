/*
 * Lets COM programs call a session-based WCF service by implementing the Midas.IAppServer provider
 * calls (AS_*) and the IKAcPuetr application calls, each forwarded to the channel held in com.
 * Set_Appserver must run first to open that channel, and ProgramLogin then logs in and saves its
 * input. After a communication error, some methods run InicializaServer, which opens a new channel
 * with the saved server and service, replays the saved login, and lets the method retry once.
 * Where needed, methods reshape COM variants into the object[] arrays the contract expects, and
 * they report WCF and other errors as COMException.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KAcPuetrBD.ServiceReference;
using KactusDiscovery;


namespace KAcPuetrBD
{
    /// <summary>
    /// objeto para disponer para que los programas COM puedan
    /// acceder a la base de datos
    /// el acceso a la base de datos utilizando este objeto se realiza a traves del
    /// Servicio WCF (Windows Comunication Foundations), que standarndiza la forma de llamar a un objeto
    /// servidor que se ecuentre en una red.
    /// </summary>
    [ComVisible(true)]
    [Guid("A2FC82D8-E29D-4EA5-8B04-3AF0B38BFEBB")]
    [ProgId("KAcPuetrBD.KAcPuetr")]
    [ClassInterface(ClassInterfaceType.AutoDual)]

    public class KAcPuetr : IKAcPuetr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the WCF service. It is null until Set_Appserver first runs and is replaced on
        /// every reconnect, so each call reads it afresh.
        /// </summary>
        IAppServerWcf com;
        /// <summary>
        /// Spanish notice saying the inactivity time was exceeded and the user must log in again.
        /// It follows the exception type name for timeouts and, in several methods, for lost
        /// connections.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Input of the most recent ProgramLogin call, kept so InicializaServer can log in again on
        /// a new channel. g_data_out and g_Txterror only receive the results of that replayed
        /// login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and service from the last Set_Appserver call, reused when reconnecting.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// constructor por defecto cuando se crea un objeto KAcPuetr
        /// </summary>
        public KAcPuetr()
        {
        }

        /// <summary>
        /// Rebuilds the session after the channel fails, in a fixed order: it first opens a new
        /// channel with the saved server and service, then replays the saved login so the new
        /// session is authenticated before the caller retries. If ProgramLogin was never called,
        /// the replayed login sends null data.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);

            int flag = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only a return value of 1 counts as a failed login. A communication or timeout error
            // during this login makes ProgramLogin return 0, which is treated as success, and the
            // caller then retries on the new channel anyway, or reports the timeout.
            if(flag == 1)
                throw new COMException(g_Txterror);
            
        }

        /// <summary>
        /// Saves the two values so a reconnect can reuse them, then opens a new channel through
        /// ServiceWrapper. The previous channel is aborted once the new one is open, since it may
        /// already be faulted and Close would throw.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            // Saved before the channel is built, so a later reconnect reuses these values even if
            // building the channel throws.
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // The new channel is built before the old one is aborted, so if construction throws,
            // com still holds the previous channel.
            KactusDiscovery.ServiceWrapper<IAppServerWcf> sr = new KactusDiscovery.ServiceWrapper<IAppServerWcf>(pStServidor, pStServicio);
            if (com != null)
                ((IClientChannel)com).Abort();
            com = sr.Channel;
        }
		
		private void OnChannelFaulted(object sender, EventArgs e)
		{
			
		}

        /// <summary>
        /// A second call is made only after CommunicationException. That call runs outside any try
        /// block, so if it fails as well, the raw WCF exception reaches the COM client without being
        /// wrapped. After a TimeoutException the first call may have reached the server, so it
        /// reconnects but does not send the updates again, and reports an expired session.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret;
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull, so the COM caller receives a Null variant
                // instead of Empty.
                return ret == null ? DBNull.Value : ret;
            }
            catch (FaultException b)
            {
                // A fault is the server's own error reply, so only its text is passed on and no
                // reconnect happens. This handler must stay before the CommunicationException
                // handler, its base class, because C# rejects a derived catch placed after its
                // base.
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object ret;
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ret == null ? DBNull.Value : ret;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other error becomes a COMException whose message is the full type name
                // followed directly by the exception text, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalises COM arguments before the call: a null CommandText becomes an empty string,
        /// and Params is always sent as an object[]. For example, DBNull becomes [""], a single
        /// value 5 becomes [5], and an object[] passes through unchanged. On return the caller's
        /// Params is set to an empty string, so values the service writes back into prm are not
        /// handed to the caller.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is System.DBNull) Params = "";

            object[] prm;
            if (Params is object[] && !(Params is System.DBNull)) prm = (object[])Params;
            else
            {
                prm = new object[1];
                prm[0] = Params;
            }

            try
            {
                object ret;
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object ret;
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and repeats the read. Like the
                // retry after a communication error, this call runs outside any try block, so its
                // failures reach the caller unwrapped.
                InicializaServer();
                object ret;
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prm, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Data that is not DBNull is cast to object[] before the try block, so a non-array value
        /// throws InvalidCastException without becoming a COMException. DBNull is sent as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] obj;
            if (!(Data is System.DBNull)) obj = (object[])Data;
            else
            {
                obj = new object[1];
                obj[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Retried once on the new session; a second failure is not caught here.
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException e)
            {
                // No reconnect on timeout; only the session-expired notice is reported.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect and retry after a communication error, and
        /// only a notice after a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same reconnect-once pattern, with OwnerData passed by reference straight
        /// through to the service on both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent exactly as given, without the DBNull or array conversion that AS_DataRequest
        /// and AS_GetRecords apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects or retries. A communication error is reported with its own message, and
        /// com keeps the same channel.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Saves the login data before anything else, even before the cast that can fail, so
        /// InicializaServer always replays the latest attempt. Communication and timeout errors are
        /// not thrown: they return 0, with the error text in p_txtError and the boxed integer 0 in
        /// p_data_out. A value that is not an object[] raises InvalidCastException, which the last
        /// handler wraps.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] obj = (object[])p_data_in;
                object[] outobj;
                int iret = com.ProgramLogin(obj, out outobj, out p_txtError);
                p_data_out = outobj;
                return iret;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                p_data_out = 0;
                p_txtError = b.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Here the exception type name is not put before the message.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as [""]. Any other value is cast to object[] outside the try block,
        /// so a wrong type escapes as InvalidCastException. Neither communication errors nor
        /// timeouts cause a reconnect; both report the session-expired notice.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] obj;
            if (pDataIN is System.DBNull)
            {
                obj = new object[1];
                obj[0] = "";
            }
            else obj = (object[])pDataIN;
            try
            {
                object[] outobj;
                int iret = com.Generic(obj, out outobj);
                pDataOUT = outobj;
                return iret;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The methods from here through AsignaEmpresa never reconnect, and each puts two spaces
        /// between the exception type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        /// <summary>
        /// The array cast is inside the try block, so a wrong input type arrives as a COMException.
        /// The same holds for GenerarRMT, AsignaEmpresa and EjecutarSQL.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] objIN = (object[])pArrPrograma;
                object[] outobj;
                com.BuscarPathProgramaArreglo(objIN, pStParams, pStTipUsua, pStCodUsua, out outobj);
                pDataOUT = outobj;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Returns the service's integer result unchanged; a cast or call failure becomes a
        /// COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] objIN = (object[])pDataIN;
                return com.GenerarRMT(objIN);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] objIN = (object[])pDataIN;
                com.AsignaEmpresa(objIN);
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException b)
            {
                throw new COMException(b.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Reconnects and retries once on a communication error; the retry is not protected. On a
        /// timeout the statement may already have run on the server, so it reconnects without
        /// running it again and reports an expired session.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] objIN = (object[])pDataIN;
                object[] outobj;
                int iret = com.EjecutarSQL(objIN, out outobj, out pStError);
                pDataOUT = outobj;
                return iret;
            }
            catch (FaultException b)
            {
                throw new COMException(b.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // pDataIN is cast again because objIN from the try block is out of scope in this
                // handler.
                object[] objIN = (object[])pDataIN;
                object[] outobj;
                int iret = com.EjecutarSQL(objIN, out outobj, out pStError);
                pDataOUT = outobj;
                return iret;
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Unknown errors, including a failed cast of pDataIN, are wrapped with the type
                // name and two spaces.
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A faulted channel cannot be closed, because Close throws, so it is aborted instead.
        /// </summary>
        public void Dispose()
        {
            // There is nothing to release when Set_Appserver was never called.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }
    }
}
