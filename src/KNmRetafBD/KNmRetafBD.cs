/*
 * Exposes a session-bound WCF channel to COM clients: KNmRetaf forwards each call to the operation
 * of the same name on IBridgeService and turns most failures into a COMException. A caller must
 * call Set_Appserver to build the channel and then ProgramLogin, whose input is kept so that
 * InicializaServer can rebuild the channel and replay that login after a communication failure.
 * Several methods then retry their call once on the new channel, while the others only report the
 * failure. COM values arrive as object and are cast to, or wrapped in, object[] before they are
 * sent. Dispose closes the channel, or aborts it if it has faulted.
 */
using KactusDiscovery;
using System;
using AppServerBridge.ServiceReference;
using System.Runtime.InteropServices;

namespace KNmRetafBD
{
    /// <summary>
    /// AutoDual exposes the public members directly as a COM dual interface, and the ProgId lets
    /// late-bound callers create the class by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRetafBD.KNmRetaf")]
    [ComVisible(true)]
    [Guid("9E4B0992-D3ED-4C25-B890-31C968ABFBFF")]
    public class KNmRetaf : IKNmRetaf, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// One session-bound channel per instance, since the contract requires sessions. It is
        /// replaced on every Set_Appserver, which aborts the old channel.
        /// </summary>
        IBridgeService com;
        /// <summary>
        /// Login input from the last ProgramLogin call, which InicializaServer replays when the
        /// channel is rebuilt; it is null until ProgramLogin runs.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror take the outputs of a replayed login; only the error text is
        /// read, as the COMException message when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended right after the exception type name: with no separator in the AS_ methods and
        /// Generic, and after two spaces from BuscarFechaServidor on.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
         /// <summary>
         /// COM creation by ProgId needs a public parameterless constructor.
         /// </summary>
         public KNmRetaf()
         {

         }
         /// <summary>
         /// Rebuilds the channel with the saved Set_Appserver values and replays the last login
         /// before the caller repeats its request. It throws only when the replayed ProgramLogin
         /// returns 1. ProgramLogin's communication and timeout branches return 0, so those let the
         /// caller go on to its retry.
         /// </summary>
         private void InicializaServer()
         {
             this.Set_Appserver(g_valueA, g_valueB);
             if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
             {
                 throw new COMException(g_Txterror);
             }
         }
         public void Set_Appserver(string valueA, string valueB)
         {
             g_valueA = valueA;
             g_valueB = valueB;
             // The channel is created here and not in the constructor, so every other member needs
             // Set_Appserver first or it fails on a null channel; the values are saved for later
             // reconnects. The previous channel is aborted, as it may sit on a dropped connection.
             if (this.com != null)
             {
                 ((System.ServiceModel.IClientChannel)this.com).Abort();
             }
             this.com = new ServiceWrapper<IBridgeService>(valueA, valueB).Channel;
         }

        
        
         /// <summary>
         /// A communication failure rebuilds the session and sends the delta once more, while a
         /// timeout does not. A failure inside the reconnect or the retry isn't caught by this
         /// method's handlers and reaches the caller as thrown.
         /// </summary>
         public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // COM callers get DBNull instead of a null reference when the server returns
                    // nothing; the retry branch keeps this rule.
                    return DBNull.Value;
                }
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                // FaultException derives from CommunicationException, so it is caught first: a
                // fault sent by the server is reported with its message alone and never triggers
                // the reconnect below.
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A dropped or faulted channel is replaced and the login replayed before the
                // single retry.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (System.TimeoutException te)
            {
                // The server may have applied the delta before the timeout, so it is not sent again.
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                // Other errors are reported as the exception type name joined directly to its
                // message, with no space between them.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Normalizes the COM inputs first: a null CommandText becomes an empty string and a DBNull
        /// Params becomes "". So DBNull is sent as {""}, a scalar 5 as {5}, and an existing array
        /// unchanged. Unlike the other AS_ methods, both communication failures and timeouts
        /// rebuild the session and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] v_params;
            // Any non-array value, including null, is wrapped as a single-element array.
            if (Params is object[])
            {
                v_params = (object[])Params;
            }
            else
            {
                v_params = new object[1];
                v_params[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_params, ref OwnerData);
                // Params goes back to the COM caller as an empty string on every successful path;
                // the array the server returned through v_params is not copied into it.
                Params = "";
                return result;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException)
            {
                // Timeouts are retried here as well, after the same reconnect.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_params, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// DBNull becomes the single-element array {""}. Anything else is cast to object[], so null
        /// is sent as null. A scalar raises InvalidCastException here, outside the try, and so it
        /// is not wrapped in a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] v_data;
            if (Data is DBNull)
            {
                v_data = new object[1];
                v_data[0] = "";
            }
            else
            {
                v_data = (object[])Data;
            }
            try
            {
                return com.AS_DataRequest(ProviderName, v_data);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, v_data);
            }
            catch (System.TimeoutException te)
            {
                // Unlike AS_GetRecords, a timeout here is not retried; the
                // client gets the exception type name followed by the inactivity message.
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same pattern with no inputs: faults keep their message, a communication failure
        /// reconnects and retries once, and a timeout is reported with the inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// OwnerData is passed by ref and comes back from whichever call completed.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Row and RequestType are forwarded unchanged; failure handling matches AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a communication failure is reported with its own message
        /// and no reconnect happens. The current channel stays in place until Set_Appserver, or
        /// another method's reconnect, replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Logs in on the current channel and stores p_data_in before the cast, so InicializaServer
        /// can replay it later. Communication failures and timeouts don't throw: they return 0, set
        /// p_data_out to 0 and put the exception message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                var data_in = (object[])p_data_in;
                object[] data_out;
                int a = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return a;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                p_data_out = 0;
                p_txtError = ce.Message;
                return 0;
            }
            catch (System.TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                // A non-array p_data_in fails the cast and lands here; it is reported with its
                // message only and no type name.
                throw new COMException(ex.Message);
            }
        }
         /// <summary>
         /// DBNull input becomes {""} as in AS_DataRequest, with the cast outside the try.
         /// Communication failures are not retried: both they and timeouts are reported as the
         /// exception type name followed by the inactivity text.
         /// </summary>
         public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_data;
            if (pDataIN is DBNull)
            {
                v_data = new object[1];
                v_data[0] = "";
            }
            else
            {
                v_data = (object[])pDataIN;
            }
            try
            {
                object[] data_out;
                int a = com.Generic(v_data, out data_out);
                pDataOUT = data_out;
                return a;
            }
            catch (System.ServiceModel.FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (System.ServiceModel.CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + InactivityMessage);
            }
            catch (System.TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + InactivityMessage);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
         /// <summary>
         /// Returns the server's date and time. There is no reconnect on any failure, and messages
         /// put two spaces between the type name and the text.
         /// </summary>
         public DateTime BuscarFechaServidor()
         {
             try
             {
                 return com.BuscarFechaServidor();
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException ce)
             {
                 throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
             }
             catch (System.TimeoutException te)
             {
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }
         /// <summary>
         /// Sends the given program code with no return value; errors are wrapped as in
         /// BuscarFechaServidor.
         /// </summary>
         public void ActualizarSalidas(string pStCodProg)
         {
             try
             {
                 com.ActualizarSalidas(pStCodProg);
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException ce)
             {
                 throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
             }
             catch (System.TimeoutException te)
             {
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }
         /// <summary>
         /// The cast to object[] sits inside the try, so a non-array value comes out as a
         /// COMException naming InvalidCastException. The server's array is handed back through
         /// pDataOUT as object.
         /// </summary>
         public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
         {
             try
             {
                 object[] data_in = (object[])pArrPrograma;
                 object[] data_out;
                 com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                 pDataOUT = data_out;
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException ce)
             {
                 throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
             }
             catch (System.TimeoutException te)
             {
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }
         /// <summary>
         /// Returns the server's integer result; a failed cast or call is wrapped as in the methods
         /// above, with no retry.
         /// </summary>
         public int GenerarRMT(object pDataIN)
         {
             try
             {
                 var data_in = (object[])pDataIN;
                 return com.GenerarRMT(data_in);
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException ce)
             {
                 throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
             }
             catch (System.TimeoutException te)
             {
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }
         /// <summary>
         /// Same wrapping as GenerarRMT, with nothing returned.
         /// </summary>
         public void AsignaEmpresa(object pDataIN)
         {
             try
             {
                 var data_in = (object[])pDataIN;
                 com.AsignaEmpresa(data_in);
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException ce)
             {
                 throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
             }
             catch (System.TimeoutException te)
             {
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }
         /// <summary>
         /// After a communication failure this rebuilds the session, casts pDataIN again and runs
         /// the statement once more on the new channel. pStError comes straight from the server
         /// call that completed.
         /// </summary>
         public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
         {
             try
             {
                 var data_in = (object[])pDataIN;
                 object[] data_out;
                 int a = com.EjecutarSQL(data_in, out data_out, out pStError);
                 pDataOUT = data_out;
                 return a;
             }
             catch (System.ServiceModel.FaultException fe)
             {
                 throw new COMException(fe.Message);
             }
             catch (System.ServiceModel.CommunicationException)
             {
                 InicializaServer();
                 var data_in = (object[])pDataIN;
                 object[] data_out;
                 int a = com.EjecutarSQL(data_in, out data_out, out pStError);
                 pDataOUT = data_out;            
                return a;
             }
             catch (System.TimeoutException te)
             {
                 // The server may have run the statement before the timeout, so it is not run again.
                 throw new COMException(te.GetType().FullName + "  " + InactivityMessage);
             }
             catch (Exception ex)
             {
                 throw new COMException(ex.GetType().FullName + "  " + ex.Message);
             }
         }

        /// <summary>
        /// Closing a faulted channel throws, so a faulted one is aborted instead. A null channel,
        /// when Set_Appserver never ran, needs nothing.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

    }
    /// <summary>
    /// Lists Set_Appserver and the non-AS_ operations of KNmRetaf for COM callers. The AS_ members
    /// are reached through the class's AutoDual interface and Midas.IAppServer instead.
    /// </summary>
    [ComVisible(true)]
    [Guid("38EE4CEB-FA03-4AA3-9657-D931425C04B4")]
    public interface IKNmRetaf
    {
        /// <summary>
        /// Must be called first; every other member uses the channel it creates.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    
}
