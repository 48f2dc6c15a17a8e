/*
 * Exposes to COM clients a proxy that forwards each call to a session-based WCF service over the
 * channel held in com, casting array arguments to object[] and turning WCF errors into
 * COMException. Set_Appserver must run first to build the channel, and ProgramLogin then stores
 * its input for reconnects. On a communication error or timeout, some calls let InicializaServer
 * rebuild the channel, replay the stored login and try the call once more. Others report the error
 * at once, either as a COMException with the inactivity text or, in ProgramLogin and Procesar, as
 * a return of 0. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using KNmCobonBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmCobonBD
{
    [ComVisibleAttribute(true)]
    [ProgId("KNmCobonBD.KNmCobon")]
    [GuidAttribute("61DFB0EB-F547-4F3E-8275-71164CBF8030")]

    [ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
    public class KNmCobon : IKNmCobon, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel used by every forwarding call. It stays null until Set_Appserver runs, so a
        /// call made before that fails with a NullReferenceException, which the catch-all turns
        /// into a COMException.
        /// </summary>
        private IKNmCobonWCF com;

        /// <summary>
        /// Input of the latest ProgramLogin call, kept so InicializaServer can replay the login on
        /// a rebuilt channel. It is stored before the service answers, so a login that failed is
        /// replayed as well.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text. InicializaServer reads g_data_out to
        /// detect a failed reconnect and throws g_Txterror.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection values from the last Set_Appserver call, reused by InicializaServer to
        /// rebuild the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Spanish user-facing text saying the inactivity time was exceeded. It is appended to the
        /// exception type name when a timeout or communication error is reported without a retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Builds no channel, so Set_Appserver must be called before any forwarding method.
        /// </summary>
        public KNmCobon()
        { }
        /// <summary>
        /// Rebuilds the channel from the stored connection values and replays the latest login. A
        /// result of 1 from ProgramLogin counts as a login failure here, and so does a
        /// communication error or timeout, which ProgramLogin reports as 0 with p_data_out set to
        /// 0; either way the caller gets a COMException with the error text and no retry is made.
        /// </summary>
        private void InicializaServer()
        {
            // Closes the current channel first, then builds a new one from the values stored by
            // the last Set_Appserver.
            Set_Appserver(g_host, g_port);

            // After a successful replay g_data_out holds the returned array or null, never an int,
            // so the check passes.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // Because this is thrown from inside the caller's catch block, it leaves the
                // forwarding method directly and the call is not retried.
                throw new COMException(g_Txterror);
            }
        }
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The old channel is closed, or aborted when it can't be closed (a faulted channel
            // or a server that is gone), before a new one replaces it.
            if (com != null)
                try { ((IClientChannel)com).Close(); }
                catch (Exception) { ((IClientChannel)com).Abort(); }
            // The contract requires sessions, so the new channel opens a new session.
            // InicializaServer follows this call with a login replay, while a direct caller makes
            // its own ProgramLogin call.
            com = new ServiceWrapper<IKNmCobonWCF>(valueA, valueB).Channel;
        }
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM interop marshals as a Null
                // variant rather than Empty.
                return (result == null) ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                // This catch must stay before the CommunicationException one. FaultException
                // derives from CommunicationException, so server faults would otherwise trigger a
                // reconnect and a second attempt.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects, re-logs in, then makes one more attempt. Exceptions thrown here or
                // by the retry do not reach the later catch clauses, so a second
                // CommunicationException gets to the COM caller as it is.
                InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return (result == null) ? DBNull.Value : result;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same single reconnect and retry as communication errors here.
                InicializaServer();

                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return (result == null) ? DBNull.Value : result;
            }
            catch (Exception ex)
            {
                // No separator is added, so an InvalidOperationException with the message "x"
                // becomes "System.InvalidOperationExceptionx".
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            // A DBNull Params becomes "", which the next step wraps into the one-element array
            // {""}.
            if (Params is DBNull)
                Params = "";

            object[] _Params;

            // An object[] is passed as it is. Any other value is wrapped in a one-element array:
            // Params = 5 becomes {5}, and null becomes {null}.
            if (Params is object[]  && !(Params is DBNull))
                _Params = (object[])Params;
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);

                // The caller's Params comes back as an empty string, and whatever the service
                // wrote into _Params is not copied back.
                Params = "";

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Makes a single reconnect and retry with the same _Params and OwnerData. An
                // exception from the retry leaves the method without being wrapped.
                InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";

                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried the same way as communication errors.
                InicializaServer();

                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Params;

            // Data must be DBNull or an object[]. The cast runs outside the try, so any other type
            // surfaces as InvalidCastException rather than COMException. Null passes through as a
            // null array.
            if (!(Data is DBNull))
                _Params = (object[])Data;
            else
            {
                // DBNull is sent as the one-element array {""}.
                _Params = new object[1];
                _Params[0] = "";
            }

            try
            {
                   return com.AS_DataRequest(ProviderName, _Params);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors get a reconnect and retry here; a timeout is reported
                // at once.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, _Params);
            }
            catch (TimeoutException ex)
            {
                // Reported without a retry as the type name followed directly by the inactivity
                // text, for example "System.TimeoutExceptionEl tiempo...".
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as AS_DataRequest; timeouts are not retried.
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Communication errors get one reconnect and retry, while the timeout catch below
                // reports at once.
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType,  ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same pattern as AS_GetParams: communication errors are retried once and timeouts
                // are not.
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ calls, a communication error is not retried here. Its own message
        /// is passed on, while a timeout gets the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public Int32 ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer replays the most recent login input
                // whether or not this login succeeds.
                g_data_in = p_data_in;

                object[] p_out;

                // The cast sits inside the try, so a non-array input ends in the catch-all as a
                // COMException.
                int result = com.ProgramLogin((object[])p_data_in,out p_out, out p_txtError);

                // p_data_out receives the service's array or null. Only the failure paths below
                // put a boxed int there.
                p_data_out = p_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures are reported as a return value of 0 with the error text, not
                // as an exception. InicializaServer tells them from a login by p_data_out being 0.
                p_data_out = 0;
                p_txtError = ex.Message ;

                return 0;
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported the same way as a communication error: a return of 0,
                // p_data_out set to 0 and the exception message.
                p_data_out = 0;
                p_txtError = ex.Message;

                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other catch-alls, this message carries no exception type name.
                throw new COMException(ex.Message);
            }
        }

        public Int32 Generic(object pDataIN, out object pDataOUT)
        {
            object[] _p_data_in;
            // DBNull is sent as {""}. Any other value must be an object[]; the cast is outside the
            // try, so a wrong type surfaces as InvalidCastException rather than COMException.
            if (pDataIN is DBNull)
            {
                _p_data_in = new object[1];
                _p_data_in[0] = "";
            }
            else
            {
                _p_data_in = (object[])pDataIN;
            }

            try
            {
                 object[] p_out;

                int result = com.Generic(_p_data_in, out p_out);

                pDataOUT = p_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect here: communication errors and timeouts are both reported as the
                // type name followed directly by the inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From here on, the type name and text are separated by two spaces, as in
                // "System.TimeoutException  " followed by the inactivity message. No reconnect is
                // tried.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reported without a reconnect, in the same format as BuscarFechaServidor.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pDataOUT;

                // pArrPrograma must be an object[]. The cast is inside the try, so another type
                // becomes a COMException through the catch-all.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);

                pDataOUT = _pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication errors and timeouts are not retried here.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public Int32 GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's result unchanged. Communication errors and timeouts end in
                // a COMException with the inactivity text, without a reconnect.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same error handling as GenerarRMT, with no result to return.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] p_out;

                int result = com.EjecutarSQL((object[])pDataIN, out p_out, out pStError);

                pDataOUT = p_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Communication errors and timeouts get one reconnect, a login replay and a retry.
                // The cast of pDataIN is repeated, and the retry's output and pStError replace
                // those of the failed attempt.
                InicializaServer();

                object[] p_out;

                int result = com.EjecutarSQL((object[])pDataIN, out p_out, out pStError);

                pDataOUT = p_out;

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] p_out;

                int result = com.EjecutarSQL((object[])pDataIN, out p_out, out pStError);

                pDataOUT = p_out;

                return result;
            }
            catch (Exception ex)
            {
                // Catch-all format with two spaces between the type name and the message.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);

            }
        }
        public Int32 Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_out;

                int result = com.Procesar((object[])pDataIn, out p_out, out pStError);

                pDataOut = p_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // As in ProgramLogin, a communication error or timeout is returned as 0, with
                // pDataOut set to 0 and the exception message, and no reconnect is made.
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;

                return 0;
            }
             catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +  ex.Message);

            }
        }
        public Int32 Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] p_out;

                Int32 result = com.Progreso((object[])pDataIn, out p_out, out pStError);

                pDataOut = p_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as EjecutarSQL, for communication errors and
                // timeouts alike.
                InicializaServer();

                object[] p_out;

                int result = com.Progreso((object[])pDataIn, out p_out, out pStError);

                pDataOut = p_out;

                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] p_out;

                int result = com.Progreso((object[])pDataIn, out p_out, out pStError);

                pDataOut = p_out;

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " +  ex.Message);

            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted because Close on a faulted WCF channel throws. In
                // any other state Close ends the session normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
