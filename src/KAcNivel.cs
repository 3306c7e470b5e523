/*
 * Exposes a COM class that forwards each IKAcNivel and IAppServer call to a WCF channel held in
 * com, and reports WCF failures to COM callers as COMException. Set_Appserver must run first to
 * create the channel. ProgramLogin keeps its input so InicializaServer can rebuild the channel and
 * log in again with the same data. Some methods answer a CommunicationException, and a few an
 * early TimeoutException, by calling InicializaServer and repeating the call once; an exception
 * from that repeat leaves the method unwrapped, since sibling catch clauses do not handle it.
 * Other failures are rethrown as COMException, and timeouts that are neither retried nor part of a
 * login carry the inactivity text in Message.
 */
using System.Runtime.InteropServices;
using Midas;
using KAcNivelBD.ServiceReference;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace KAcNivelBD
{
    /// <summary>
    /// AutoDual exposes the class's public members through a dual class interface, so COM clients
    /// can call them by name or through the vtable; ProgId and Guid register the class under fixed
    /// identifiers.
    /// </summary>
    [ComVisible(true)]
    [ProgId("KAcNivelBD.KAcNivel")]
    [Guid("512662CF-3517-42C9-B402-1750B775BC0D")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KAcNivel : IKAcNivel, IAppServer, IDisposable
    {
        /// <summary>
        /// The channel every forwarding method uses. It is null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException that the general catch turns into a
        /// COMException.
        /// </summary>
        private IKAcNivelWCF com;
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer; g_data_out and
        /// g_Txterror only receive the outputs of that replay.
        /// </summary>
        private object g_data_in = null;
        private object g_data_out = null;
        private String g_Txterror = null;
        /// <summary>
        /// Arguments of the most recent Set_Appserver call, kept so InicializaServer can build a
        /// new channel from the same values.
        /// </summary>
        private String g_valueA = null;
        private String g_valueB = null;

        //Varilable error tiempo de inactividad
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards a delta to the service and copies ErrorCount and OwnerData back, turning a null
        /// reply into DBNull.Value, which reaches COM as a null variant. A CommunicationException,
        /// or a TimeoutException that comes before the channel's OperationTimeout has passed, leads
        /// to a reconnect and one repeat of the call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            int nErrorCount;
            // The first call writes into locals, so ErrorCount and OwnerData are assigned only
            // once it has returned; the repeat calls in the catch blocks assign them directly.
            object nOwnerData = OwnerData;
            object resp;
            // Timed for the TimeoutException filter. With an OperationTimeout of one minute, a
            // timeout raised after 70 seconds is reported without a retry, while one raised after
            // 5 seconds leads to a reconnect.
            Stopwatch sent = Stopwatch.StartNew();
            // FaultException derives from CommunicationException, so its catch must stay ahead of
            // the CommunicationException catch, or service faults would trigger a reconnect.
            try
            {
                resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out nErrorCount, ref nOwnerData);
                ErrorCount = nErrorCount;
                OwnerData = nOwnerData;
                if (resp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resp;
                }
            }
            catch (FaultException err)
            {
                // Service faults pass on their message alone, without the type name that other
                // branches prefix.
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again with the stored data; if that login
                // fails, InicializaServer throws a COMException and the call is not repeated.
                InicializaServer();
                resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resp;
                }
            }
            catch (TimeoutException err) when (sent.Elapsed >= ((IContextChannel)com).OperationTimeout)
            {
                // The server may have applied the delta already, so a call that ran out of time is
                // not retried; a timeout that comes sooner is a dropped connection.
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                resp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return resp;
                }
            }
            catch (Exception err)
            {
                // Any other failure becomes a COMException whose text is the exception type's full
                // name joined directly to its message, with no separator.
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Converts Params to the object[] the service expects and fetches records through the
        /// named provider. On each returning path it hands Params back to the COM caller as an
        /// empty string. Lost connections and all timeouts lead to a reconnect and one repeat,
        /// without the elapsed-time check that AS_ApplyUpdates makes.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] wparams;
            if (CommandText == null) CommandText = "";
            // DBNull parameters become an empty string, which the next step wraps as a one-element
            // array.
            if (Params is DBNull) Params = "";
            // An array is sent as is; any other value, for example the string "x", is sent as new
            // object[] { "x" }.
            if ((Params is object[]) && (Params is DBNull) == false)
            {
                wparams = (object[])Params;
            }
            else
            {
                wparams = new object[1];
                wparams[0] = Params;

            }

            try
            {
                // wparams is passed by ref, but what the service writes into it is not copied
                // back; Params is reset instead.
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wparams, ref OwnerData);

                Params = "";
                return resp;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wparams, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resp = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref wparams, ref OwnerData);
                Params = "";
                return resp;
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Sends Data to the named provider. Non-DBNull Data must be an object[]: the cast runs
        /// before the try block, so a wrong type throws InvalidCastException straight to the
        /// caller. Only a lost connection is retried; a timeout is reported with the inactivity
        /// text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] wparams;
            if ((Data is DBNull) == false)
            {
                wparams = (object[])Data;
            }
            else
            {
                // DBNull becomes a one-element array holding an empty string.
                wparams = new object[1];
                wparams[0] = "";

            }


            try
            {
                return com.AS_DataRequest(ProviderName, wparams);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, wparams);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);

            }
        }
        /// <summary>
        /// Returns the service's provider names. A lost connection leads to one reconnect and
        /// repeat, while timeouts and other failures become COMExceptions.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Passes OwnerData by ref so the service can replace the caller's value; failures are
        /// handled as in AS_GetProviderNames.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Passes Row and RequestType through to the named provider unchanged, with the same
        /// reconnect-once rule as AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a lost connection is not retried here; it becomes a
        /// COMException carrying only its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// A return of 0 means success, and a login that times out returns -1 with the timeout's text;
        /// InicializaServer treats any value but 0 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the call, so InicializaServer replays it even when
                // this login fails or throws. It must be an object[]; otherwise the cast below
                // throws InvalidCastException, which the general catch wraps.
                g_data_in = p_data_in;
                object[] data_out;
                int resp = com.ProgramLogin((object[])p_data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resp;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new COMException(err.Message);
                }
                else
                {
                    throw new COMException(err.Message);
                }
            }
            catch (TimeoutException err)
            {
                // p_data_out becomes the boxed integer 0 rather than an array, so callers must
                // check the return code before reading it.
                p_data_out = 0;
                p_txtError = err.Message;
                return -1;
            }
            catch (Exception err)
            {
                // Here the COMException carries the message alone, without the type name.
                throw new COMException(err.Message);
            }
        }
        /// <summary>
        /// Forwards an object[] to the service and returns its code with the output array. Nothing
        /// is retried: lost connections and timeouts both become COMExceptions with the inactivity
        /// text in Message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data_in;
            // DBNull is sent as a one-element array holding an empty string. Any other input must
            // be an object[], since this cast runs outside the try block and an
            // InvalidCastException reaches the caller unwrapped.
            if (pDataIN is DBNull)
            {
                data_in = new object[1];
                data_in[0] = "";
            }
            else
            {
                data_in = (object[])pDataIN;
            }

            try
            {
                object[] data_out;
                int resp = com.Generic(data_in, out data_out);
                pDataOUT = data_out;
                return resp;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + err.Message);
            }
        }
        /// <summary>
        /// Returns the service's DateTime without retrying. In the non-fault branches here and in
        /// the methods below, the type name and the text are joined by two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        /// <summary>
        /// Passes pStCodProg to the service and returns nothing; no failure is retried.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        /// <summary>
        /// pArrPrograma must be an object[]; the cast runs inside the try, so a wrong type comes
        /// back as a COMException. The service's output array is handed to pDataOUT as is.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] outData;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out outData);
                pDataOUT = outData;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer unchanged; as in BuscarPathProgramaArreglo, a non-array
        /// pDataIN reaches the caller as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        /// <summary>
        /// Sends pDataIN, which must be an object[], to the service; it returns nothing and no
        /// failure is retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException err)
            {
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }
        /// <summary>
        /// Sends pDataIN, which must be an object[], and returns the service's code, output array
        /// and error text. A lost connection or an early timeout leads to a reconnect and one
        /// repeat, as in AS_ApplyUpdates.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] data_in, data_out;
            int resp;
            // Started before the call so the filter can compare the elapsed time with the
            // channel's OperationTimeout.
            Stopwatch sent = Stopwatch.StartNew();
            try
            {
                data_in = (object[])pDataIN;

                resp = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return resp;
            }
            catch (FaultException err)
            {
                throw new COMException(err.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // data_in is not definitely assigned inside a catch block, so the cast is repeated
                // before the second call.
                data_in = (object[])pDataIN;

                resp = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return resp;
            }
            catch (TimeoutException err) when (sent.Elapsed >= ((IContextChannel)com).OperationTimeout)
            {
                // The server may have run the statement already, so a call that ran out of time is
                // not retried; a timeout that comes sooner is a dropped connection.
                throw new COMException(err.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException)
            {
                InicializaServer();
                data_in = (object[])pDataIN;

                resp = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return resp;
            }
            catch (Exception err)
            {
                throw new COMException(err.GetType().FullName + "  " + err.Message);
            }
        }

        /***********************************/
        /*****    METODOS PUBLICOS     *****/
        /***********************************/

        private void InicializaServer()
        {
            // Recreates the channel from the stored Set_Appserver values, then replays the stored
            // login input on the new session.
            Set_Appserver(g_valueA, g_valueB);
            // ProgramLogin returns -1 on a timeout, so a timed-out replay counts as a failed login
            // here. Any non-zero code throws with the service's error text, and the caller's
            // repeat never runs.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores both values for later reconnects and replaces the channel. The new session starts
        /// without the login, which InicializaServer replays right after calling this method.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The previous channel is aborted, which ends its session; the wrapper is dropped once
            // its channel has been taken.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<IKAcNivelWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Closes the channel normally, but aborts it when faulted, since Close on a faulted
        /// channel throws; nothing happens when Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
