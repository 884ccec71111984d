/*
 * Bridges COM clients to a session-based WCF service: each public method casts its object
 * arguments to the arrays the contract expects, calls the shared Channel and turns failures into
 * COMException. Calls must start with Set_Appserver, which builds the channel, then ProgramLogin
 * and, if needed, AsignaEmpresa, whose inputs are kept for replay. The IAppServer methods except
 * AS_Execute handle a CommunicationException by calling InicializaServer, which builds a new
 * channel and session and replays login and company, and then repeat the call once. Most other
 * methods report a lost connection with the inactivity text in Message and do not reconnect.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmRPrsABD
{
    /// <summary>
    /// AutoDual makes COM build a dual class interface from the public members, so adding, removing
    /// or reordering public members changes what COM clients see; the Guid and ProgId identify the
    /// class to COM.
    /// </summary>
    [Guid("7EA7D4D8-4CCA-4ACB-A0A1-3088DE4E3FAA")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRPrsABD.KNmRPrsA")]
    [ComVisible(true)]
    public class KNmRPrsA : IRemoteAppGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced each time it runs, including during a
        /// reconnect inside InicializaServer.
        /// </summary>
        private ServiceReference.IKNmRPrsAWCF Channel;
        /// <summary>
        /// Input of the latest ProgramLogin call, replayed by InicializaServer.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Written only by the replayed login in InicializaServer, which checks it for the integer
        /// 0 that marks a timeout.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Last company sent by AsignaEmpresa, kept so that InicializaServer can send it again on a
        /// new channel.
        /// </summary>
        private object g_empresa;
        /// <summary>
        /// Appended to the exception type name for timeouts and, in most methods, for lost
        /// connections; it tells the user the inactivity time was exceeded and to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Error text of the replayed login, used as the COMException message when that login
        /// fails.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so that InicializaServer rebuilds the channel against the same
        /// server and service.
        /// </summary>
        private string g_server;
        private string g_service;

        /// <summary>
        /// Sends the delta to the provider and returns the service's result, with a null result
        /// mapped to DBNull.Value so the COM caller receives DBNull instead of a null reference.
        /// </summary>
        public object AS_ApplyUpdates(String ProviderName, object Delta, Int32 MaxErrors,
               out Int32 ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = Channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The reconnect and the single retry run inside the catch, so an exception from
                // either one is not handled by the clauses below and reaches the caller as thrown.
                InicializaServer();
                result = Channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                else return result;
            }
            catch (TimeoutException e)
            {
                // TimeoutException is not a CommunicationException, so no reconnect is tried; the
                // message reads like "System.TimeoutException  El tiempo de inactividad...".
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                // Anything else, such as a NullReferenceException when Set_Appserver never ran,
                // becomes a COMException with the type name followed directly by the message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records from the provider. The service takes Params as an array, so a single COM
        /// value is wrapped: 5 becomes {5}, DBNull becomes {""}, and an object[] is passed through
        /// as is.
        /// </summary>
        public object AS_GetRecords(String ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options,
               String CommandText, ref object Params, ref object OwnerData)
        {
            object[] _params;
            // A null CommandText is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // DBNull is replaced before wrapping so the array sent is {""} and not {DBNull}.
            if (Params is DBNull) Params = "";
            if (Params is object[]) _params = (object[])Params;
            else
            {
                _params = new object[1];
                _params[0] = Params;
            }
            object result;
            try
            {
                result = Channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                // The caller's Params always comes back as an empty string; the array the service
                // may have changed through ref stays in _params.
                Params = "";
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect and single retry as in AS_ApplyUpdates, with the same wrapped
                // parameters.
                InicializaServer();
                result = Channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates, the type name and Message are joined with no spaces
                // between them.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Passes Data to the provider as an array; DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(String ProviderName, object Data)
        {
            Object[] param_in;

            if (Data is DBNull)
            {
                param_in = new object[1];
                param_in[0] = "";
            }
            else
                param_in = (object[])Data;

            try
            {
                return Channel.AS_DataRequest(ProviderName, param_in);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once, as in AS_ApplyUpdates.
                InicializaServer();
                return Channel.AS_DataRequest(ProviderName, param_in);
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
        /// Nothing to convert here; only the shared error handling and the single retry after a
        /// reconnect.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return Channel.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return Channel.AS_GetProviderNames();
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
        /// OwnerData travels by ref in both directions; errors are handled and retried as in the
        /// other provider calls.
        /// </summary>
        public object AS_GetParams(String ProviderName, ref object OwnerData)
        {
            try
            {
                return Channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return Channel.AS_GetParams(ProviderName, ref OwnerData);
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
        /// Row goes to the service unchanged, without the array wrapping that AS_GetRecords applies
        /// to Params.
        /// </summary>
        public object AS_RowRequest(String ProviderName, object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return Channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return Channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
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
        /// Unlike the other provider methods, a CommunicationException here is rethrown with its
        /// message and no reconnect is tried, so the caller is left with the lost session.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                Channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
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
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Builds no channel; Set_Appserver must run before any service call, or Channel is null
        /// and the call fails with a NullReferenceException wrapped in a COMException.
        /// </summary>
        public KNmRPrsA()
        {
        }

        #region Referente al llamado de los métodos del WCF.svc

        /// <summary>
        /// Rebuilds the channel from the stored values, repeats the last login and selects the last
        /// company again. Any nonzero login result, or a timeout (result 0 with the number 0 as
        /// output), is raised with the error text. If no login has happened yet, g_data_in is null.
        /// </summary>
        private void InicializaServer()
        {
            // Reuses the last server and service; Set_Appserver also aborts the broken channel
            // before building the new one.
            Set_Appserver(g_server, g_service);
            // The public ProgramLogin rethrows its own CommunicationException instead of
            // reconnecting, so a failed login here never starts another reconnect.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0 || g_data_out is int)
                throw new COMException(g_Txterror);
            // The company is replayed only after a successful login, and only if an earlier
            // AsignaEmpresa call succeeded.
            if (g_empresa != null) AsignaEmpresa(g_empresa);
        }

        /// <summary>
        /// Stores the server and the service name so that a reconnect can rebuild the channel with
        /// them. The previous channel, if any, is aborted first.
        /// </summary>
        public void Set_Appserver(string server, string service)
        {
            // Stored before the channel is built, so a later reconnect uses these values even if
            // building this channel throws.
            g_server = server;
            g_service = service;
            // Abort instead of Close, because the old channel may be faulted and Close throws on a
            // faulted channel.
            if (Channel != null) ((IClientChannel)Channel).Abort();

            // The wrapper is built from the server and service name, and only its Channel is kept.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKNmRPrsAWCF> client = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmRPrsAWCF>(server, service);
            Channel = client.Channel;
            ((IClientChannel)Channel).Faulted += OnChannelFaulted;
        }

        // Handle the Faulted event.
        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Ends the channel, if any; with no Set_Appserver call this does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Channel != null)
            {
                // Close throws on a faulted channel, so a faulted one is aborted instead.
                if (((IClientChannel)Channel).State == CommunicationState.Faulted)
                    ((IClientChannel)Channel).Abort();
                else
                    ((IClientChannel)Channel).Close();
            }
        }
        #endregion

        #region Propios del programa
        /// <summary>
        /// Logs in over the current channel and returns the service's result; InicializaServer
        /// treats any nonzero value as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a login that throws replaces what
                // InicializaServer will replay.
                g_data_in = p_data_in;
                // p_data_in must be an object[]; any other type throws InvalidCastException, which
                // the last clause turns into a COMException.
                object[] param_in = (object[])p_data_in;
                object[] param_out;
                int result = Channel.ProgramLogin(param_in, out param_out, out p_txtError);
                p_data_out = param_out;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Rethrown without reconnecting, since InicializaServer calls this method while it
                // is already reconnecting.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                // A timeout is not raised: the method returns 0 with the integer 0 as p_data_out
                // and the timeout text as error, so only the type of p_data_out tells it apart
                // from a login that returns 0.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// Runs the service's generic operation; DBNull becomes {""} as in AS_DataRequest, and here
        /// too the cast runs before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param_in;
            if (pDataIN is DBNull)
            {
                param_in = new object[1];
                param_in[0] = "";
            }
            else
                param_in = (object[])pDataIN;

            try
            {
                object[] param_out;
                int result = Channel.Generic(param_in, out param_out);
                pDataOUT = param_out;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A lost connection is not retried here; it is reported with the inactivity text,
                // the same way as a timeout.
                throw new COMException(e.GetType().FullName + Message);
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
        /// Returns the server's date and time; from here on failures are not retried, and the type
        /// name and text are joined by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return Channel.BuscarFechaServidor();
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #region 09/05/2018 Improvements
        /// <summary>
        /// Sends the program code to the service; nothing comes back.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                Channel.ActualizarSalidas(pStCodProg);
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
        #region Runtime
        /// <summary>
        /// The cast runs inside the try, so a pArrPrograma of another type becomes a COMException;
        /// the service's array is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] param_in = (object[])pArrPrograma;
                object[] param_out;

                Channel.BuscarPathProgramaArreglo(param_in, pStParams, pStTipUsua, pStCodUsua, out param_out);
                pDataOUT = param_out;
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result for the given array.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] param_in = (object[])pDataIN;
                return Channel.GenerarRMT(param_in);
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        #region Multiempresa

        /// <summary>
        /// Selects the company for the current session. A new session does not keep it, so it is
        /// stored and InicializaServer sends it again after a reconnect.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param_in = (object[])pDataIN;
                Channel.AsignaEmpresa(param_in);
                // Stored only after the service accepts it, so InicializaServer never replays a
                // company the service refused.
                g_empresa = pDataIN;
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the service's integer result, output array and error text back unchanged.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param_in = (object[])pDataIN;
                object[] param_out;
                Int32 result = Channel.EjecutarSQL(param_in, out param_out, out pStError);
                pDataOUT = param_out;
                return result;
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #endregion

        #region Procesar

        /// <summary>
        /// Same shape as EjecutarSQL; a timeout throws here, unlike in Procesar.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param_in = (object[])pDataIn;
                object[] param_out;
                Int32 result = Channel.Progreso(param_in, out param_out, out pStError);
                pDataOut = param_out;

                return result;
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
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] param_in = (object[])pDataIn;
                object[] param_out;
                Int32 result = Channel.Procesar(param_in, out param_out, out pStError);
                pDataOut = param_out;
                return result;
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
                // As in ProgramLogin, a timeout returns 0 with the integer 0 as pDataOut and the
                // timeout text in pStError, so a caller tells it from a real 0 by the type of
                // pDataOut.
                pDataOut = 0;
                pStError = e.Message;
                return 0;

            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion
        #endregion
    }
}
