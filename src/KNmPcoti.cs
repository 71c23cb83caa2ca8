/*
 * Exposes a WCF client to COM callers: each public method reshapes COM arguments (DBNull, single
 * values, object arrays) into what the service contract expects, calls the one channel held in
 * com, and rethrows most failures as COMException. Set_Appserver must run first to build the
 * channel, and ProgramLogin then logs in on it. Both calls store their inputs in fields so that
 * InicializaServer can later rebuild the channel and replay the login. On a
 * CommunicationException, some methods reconnect and retry once, while others only report it.
 * Dispose closes the channel, or aborts it if it has faulted.
 */
using System;

using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPcotiBD.ServiceReference;
using KactusDiscovery;

namespace KNmPcotiBD   
{
    /// <summary>
    /// The Guid fixes the interface's identity for COM clients. Early-bound clients also depend on
    /// the order of its members, so changing either one breaks callers that are already compiled.
    /// </summary>
    [ComVisible(true)]
    [Guid("855B8490-3638-46EB-8EDF-6C21F80A2B0A")]
    public interface IKNmPcoti
    {
        void Set_Appserver(string server, string port);

        /// <summary>
        /// p_data_in must be an object array at run time. The return value is the server's login
        /// code, and a transport failure also yields 1 with the reason in p_txtError.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes all public members in one dual class interface, the Midas ones included.
    /// The ProgId lets late-bound clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("78523D57-4094-4E72-ADA3-2C7D9F943E52")]
    [ProgId("KNmPcotiBD.KNmPcoti")]
    [ComVisible(true)]
    public class KNmPcoti : IKNmPcoti, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. Any call made before then throws
        /// NullReferenceException inside a try, and the catch(Exception) clause turns that into a
        /// COMException carrying the type name.
        /// </summary>
        private IKNmPcotiWCF com;

        /// <summary>
        /// The last login input, kept so that InicializaServer can send it again over a rebuilt
        /// channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output and error text of the replayed login. Only g_Txterror is used
        /// afterwards, as the text of the COMException when the replay fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Together with g_port, these are the endpoint strings that InicializaServer passes back
        /// to Set_Appserver.
        /// </summary>
        private string g_server;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name for timeouts and lost connections. The Midas methods
        /// join them with no separator, as in "System.TimeoutException" followed directly by this
        /// text. The methods from BuscarFechaServidor onward put two spaces between them.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so no call goes through until Set_Appserver has built the channel.
        /// </summary>
        public KNmPcoti()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint values and replays the last login input,
        /// because a new channel is a new session (the contract requires sessions) and the server
        /// does not know it yet. Set_Appserver must run before ProgramLogin so the login goes over
        /// the new channel. A result of 1 means the login failed, also through a lost connection,
        /// and becomes a COMException, so the caller does not retry on a session with no login.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores the server and port so that InicializaServer can rebuild the channel later. Each
        /// call replaces the current channel with a new one, and aborts the old one.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;

            // The old channel may have failed, so it is aborted and not closed.
            if (com != null)
                ((IClientChannel)com).Abort();

            com = new ServiceWrapper<IKNmPcotiWCF>(server, port).Channel;

        }  

        #region Midas.IAppServer members
        /// <summary>
        /// Applies the delta on the server. Lost connections reconnect, log in again and retry
        /// once. A timeout reconnects and logs in again, but is not retried.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // A null result becomes DBNull.Value, so the COM caller receives a null variant
                // and not an empty one.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref  OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // above the CommunicationException one. Otherwise a server-side fault would
                // trigger a reconnect and a second, identical call.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // This is a single retry. An exception thrown here or by the repeated call leaves
                // the method unchanged, because the sibling catch clauses do not handle exceptions
                // raised inside a catch block.
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref  OwnerData);
                if (result == null)
                    return DBNull.Value;
                else
                    return result;
            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta before the timeout, so it is not sent
                // again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike AS_ApplyUpdates, this method retries after a timeout as well as after a lost
        /// connection.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // Este corresponde a un procedimiento de consulta
            // En params pueden venir los query parameters, si corresponde.

            if (CommandText == null) CommandText = "";

            // Normalises Params into the object array that the contract takes by ref. DBNull
            // becomes [""], a single value "x" becomes ["x"], null becomes [null], and an object
            // array is passed through as it is.
            if (Params is DBNull) Params = "";
            object[] l_Params;
            if (Params is object[] && !(Params is DBNull))
                l_Params = (object[])Params;
            else
            {
                l_Params = new object[1];
                l_Params[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_Params, ref OwnerData);
                // After every successful call, the caller's Params comes back as an empty string,
                // so any values the server wrote into l_Params are not handed back.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_Params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                // This is the same single retry as above, this time after reconnecting from a
                // timeout.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref l_Params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // para consultas actualizables
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] l_Data;
            // Any value other than DBNull is cast to an object array. The cast sits outside the
            // try, so an InvalidCastException reaches the COM caller without going through the
            // catch clauses below.
            if (!(Data is DBNull))
            {
                l_Data = (object[])Data;
            }
            else
            {
                l_Data = new object[1];
                l_Data[0] = "";
            }

            try
            {
                // Only a lost connection is retried here. A timeout is reported without rebuilding
                // the channel.
                return com.AS_DataRequest(ProviderName, l_Data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, l_Data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        // cuando quieren una lista de correpondientes a este app server
        public object AS_GetProviderNames()
        {
            try
            {
                // The call has no arguments, so the retry after reconnecting repeats exactly the
                // same request.
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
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
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        // para cosas de parámetros de SQ
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed by ref, so whatever the server returns in it replaces the
                // caller's value.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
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
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike AS_DataRequest, this method passes Row to the service unchanged, with no DBNull
        /// handling.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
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
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A lost connection here is reported with the exception's own message, and the channel is
        /// left as it is. It is rebuilt only when a later call goes through one of the methods that
        /// reconnect.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        #region metodos propios

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // El 1 significa que falló
            try
            {
                // The input is stored before the cast and the call, so even a failed login's input
                // is what InicializaServer will replay.
                g_data_in = p_data_in;

                // A value that is not an object array throws InvalidCastException. The
                // catch(Exception) clause turns that into a COMException with the plain message.
                object[] ldatain = (object[])p_data_in;
                object[] ldataout;

                // The server's code is returned unchanged. InicializaServer treats only 1 as a
                // failure.
                var i = com.ProgramLogin(ldatain, out ldataout, out p_txtError);

                p_data_out = ldataout;
                return i;

            }
            catch (FaultException e)
            {
                // A server fault is thrown instead of returning 1, so during a replay it also
                // escapes InicializaServer as a COMException.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A transport failure is a failed login: the method returns 1, p_data_out is 0 and
                // the exception text goes into p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                // A timeout is handled like a lost connection: the method returns 1, p_data_out is
                // 0 and the error goes into p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.Message);
            }

        }

        // llama al generico
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] l_pDataIN;
            // DBNull becomes the one-element array [""]. Any other value is cast outside the try,
            // so a wrong type escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                l_pDataIN = new object[1];
                l_pDataIN[0] = "";
            }
            else
                l_pDataIN = (object[])pDataIN;

            try
            {
                object[] ldataout;
                var re = com.Generic(l_pDataIN, out ldataout);
                pDataOUT = ldataout;
                return re;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Generic does not reconnect. Both a lost connection and a timeout are reported
                // with the type name followed by Message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Errors from here on are joined with two spaces, for example
        /// "System.ServiceModel.CommunicationException  " followed by Message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The call has no local retry. A lost connection only reports Message, and the
                // channel is not rebuilt.
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a wrong type arrives as a COMException beginning
                // with "System.InvalidCastException  ".
                object[] l_pArrProgram = (object[])pArrPrograma;
                object[] l_pDataOut;

                com.BuscarPathProgramaArreglo(l_pArrProgram, pStParams, pStTipUsua, pStCodUsua, out l_pDataOut);
                // pDataOUT is assigned only on success. Every catch clause throws, so a caller
                // never receives a partly set output.
                pDataOUT = l_pDataOut;


            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a wrong input type is wrapped as a COMException
                // with the type name.
                object[] l_pDataIN = (object[])pDataIN;
                return com.GenerarRMT(l_pDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] l_pDataIN = (object[])pDataIN;
                // The call has no local retry. Failures are reported only as a COMException.
                com.AsignaEmpresa(l_pDataIN);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] l_pDataIN = (object[])pDataIN;
                object[] l_pDataOut;
                // pStError is filled by the server and passed straight back to the caller.
                var re = com.EjecutarSQL(l_pDataIN, out l_pDataOut, out pStError);
                pDataOUT = l_pDataOut;
                return re;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because variables declared in the try block are not visible
                // here. After reconnecting and logging in again, the SQL is sent once more.
                object[] l_pDataIN = (object[])pDataIN;
                object[] l_pDataOut;
                var r = com.EjecutarSQL(l_pDataIN, out l_pDataOut, out pStError);
                pDataOUT = l_pDataOut;
                return r;
            }
            catch (TimeoutException e)
            {
                // The server may have run the SQL before the timeout, so it is not sent again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Protección de errores al enviar a COM
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            if (com != null)
            {
                // Closing a faulted WCF channel throws, so a faulted channel is aborted and any
                // other channel is closed gracefully.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }

        }

        #endregion
    }
}
