/*
 * Exposes a session-bound WCF service to COM clients by forwarding each call over one channel and
 * turning failures into COMException. Set_Appserver must run first to open the channel, then
 * ProgramLogin. Both store their arguments in fields so InicializaServer can reopen the channel
 * and replay the login after a failure. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL reconnect and resend once on a
 * communication failure, while the other methods only report it. COM variants are converted to
 * object arrays. In AS_GetRecords, AS_DataRequest and Generic a DBNull becomes a one-element array
 * holding an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace PmsBridge
{
    /// <summary>
    /// AutoDual exposes every public member, the Midas.IAppServer ones included, on a dual
    /// interface that COM clients can bind early or late. The ProgId lets them create the object by
    /// name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("DFFD8545-E1B5-47E9-99F3-1410651696E4")]
    [ProgId("KNmPmsuiBD.KNmPmsui")]
    public class PmsComClient : IPmsComClient, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Replaced on every Set_Appserver call, and so on every reconnect. The channel being
        /// dropped is aborted first.
        /// </summary>
        ServiceReference.IPmsServiceWcf com;

        /// <summary>
        /// For communication failures and timeouts, this text is appended after the exception's
        /// type name in place of the exception's own message.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// g_data_in is the login input saved by ProgramLogin so InicializaServer can replay it.
        /// g_data_out only receives the replayed login's output.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_valueA and g_valueB are saved by Set_Appserver for reconnects. g_Txterror holds a
        /// replayed login's error and becomes the COMException text.
        /// </summary>
        string g_Txterror, g_valueA, g_valueB;

  #region Metodos Appserver
      
        /// <summary>
        /// Reuses the arguments saved by earlier Set_Appserver and ProgramLogin calls, so both must
        /// have run before it. It can throw, and a retry placed after it in a catch block is then
        /// skipped.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the broken channel and opens a new one with the same two values.
            Set_Appserver(g_valueA, g_valueB);

            // ProgramLogin returns 1 to mean failure, a dropped connection during this login
            // included, and the error text goes to the COM client.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                    throw new COMException(g_Txterror);             
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            // The values are stored before the channel is built, so a later reconnect reuses them
            // even if building this one throws.
            g_valueA = valueA;
            g_valueB = valueB;
            // Abort drops the old channel at once and, unlike Close, also works on a faulted
            // channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel is treated as an IClientChannel here and in Dispose for Abort, Close,
            // State and the Faulted event.
            com = new ServiceWrapper<ServiceReference.IPmsServiceWcf>(valueA, valueB).Channel;
            ((IClientChannel)com).Faulted += OnChannelFaulted;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A communication failure gets one reconnect and one retry, and a timeout one reconnect.
        /// A failure during the retry reaches the caller as a raw .NET exception, not a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Datos;

            try
            {
                Datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null reply goes back as DBNull.Value, so the COM caller receives a null
                // variant rather than an empty one.
                return Datos != null ? Datos : DBNull.Value;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one. A fault raised by the service keeps its own message and
                // never triggers a reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the replayed login fails, the COMException from InicializaServer reaches the
                // caller and the delta is not sent again.
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo
                Datos = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                return Datos != null ? Datos : DBNull.Value;
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta before the reply timed out, so it is not
                // sent again: the session is rebuilt and the caller gets the timeout.
                InicializaServer();
                // The type name runs straight into the inactivity text with no space between them,
                // as "System.TimeoutException" followed directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other exception lands here, including the NullReferenceException raised when
                // Set_Appserver has not run yet. It is reported as its type name immediately
                // followed by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object vObjData;

            // The service receives an empty string, never null, as the command text.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] Aux;

            // The service takes Params as an array, so a single value is wrapped. Params = DBNull
            // becomes "" and is sent as [""], Params = 7 is sent as [7], and an object[] of two
            // items is sent unchanged.
            if ((Params is object[]) && (!(Params is DBNull)))
                Aux = (object[])Params;
            else
            {
                Aux = new object[1];
                Aux[0] = Params;
            }
           
            try
            {
                vObjData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Aux, ref OwnerData); 
                // Params is reset to an empty string on return, so anything the service writes
                // back into Aux is not passed to the COM caller.
                Params = "";
                return vObjData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo
                vObjData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Aux, ref OwnerData);

                Params = "";
                return vObjData;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and then resends the request.
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo
                vObjData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Aux, ref OwnerData);

                Params = "";
                return vObjData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] Aux;

            // The cast runs before the try block, so a Data value that is neither DBNull nor an
            // object array fails with an InvalidCastException rather than a COMException.
            if (!(Data is DBNull))
            {
                Aux = (object[])Data;
            }
            else
            {
                Aux = new object[1];
                // DBNull is sent as a one-element array holding an empty string.
                Aux[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Aux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo
                return com.AS_DataRequest(ProviderName, Aux);
            }
            catch (TimeoutException ex)
            {
                // Here, as in AS_GetProviderNames, AS_GetParams and AS_RowRequest, a timeout is
                // only reported. The channel is kept and no reconnect is made.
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
                return  com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // As in the other AS_ retries, an exception from the second call is not caught by
                // this method.
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo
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
                // OwnerData is passed by reference, so the value returned by the service replaces
                // the caller's.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();   //Ejecuta nuevamente, despues de inicializar el server que se cayo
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();   //Ejecuta nuevamente, despues de inicializar el server que se cayo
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
                // Unlike the other AS_ methods, a communication failure keeps its own message and
                // the command is neither reconnected nor resent.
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

   #endregion

     #region Metodos Constructor y Destructor

        /// <summary>
        /// The channel stays null until Set_Appserver is called.
        /// </summary>
        public PmsComClient()
        {
        }



        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed gracefully, so it is aborted. Otherwise
                // Close lets it shut down in order.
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

     #endregion

     #region IPmsComClient Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast, so InicializaServer replays exactly what the
                // COM client sent.
                g_data_in = p_data_in;

                // A value that is not an object array throws InvalidCastException, which the last
                // catch reports as a COMException with its message only.
                object[] _dataIn = (object[])p_data_in;

                object[] _dataOut;

                // Resultado is the service's own code. Only the communication and timeout paths
                // below set 1 locally.
                int Resultado = com.ProgramLogin(_dataIn, out _dataOut, out p_txtError);

                p_data_out = _dataOut;

                return Resultado;
            }            
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection failures do not throw here. They return 1 with the message in
                // p_txtError and p_data_out set to 0.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            
            object[] Aux;

            // DBNull becomes [""]. Any other value must be an object array, and this cast runs
            // outside the try block.
            if (pDataIN is DBNull)
            {
                Aux = new object[1];
                Aux[0] = "";
            }
            else
            {
                Aux = (object[])pDataIN;
            }

            try
            {
                object[] _dataOut;

                int Resultado = com.Generic(Aux, out _dataOut);

                pDataOUT = _dataOut;

                return Resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication failures and timeouts are reported with the inactivity text, and
                // no reconnect is made.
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
                // In this method and the ones after it, the type name and the text are separated
                // by two spaces, as "System.TimeoutException" followed by two spaces and then
                // Message.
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
                // The cast is inside the try block, so a non-array argument becomes a COMException
                // starting with System.InvalidCastException.
                object[] _pArrPrograma = (object[])pArrPrograma;

                object[] _dataOut;

                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _dataOut);

                pDataOUT = _dataOut;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + Message);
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

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // A non-array pDataIN ends in the last catch and is reported with its type name.
                object[] Aux = (object[])pDataIN;

                int Resultado = com.GenerarRMT(Aux);
                    
                return Resultado;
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
                object[] Aux = (object[])pDataIN;
                com.AsignaEmpresa(Aux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName  + "  " + Message);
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

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // These are declared outside the try so the catch blocks that resend the statement can
            // use them.
            object[] Aux;
            int Resultado;
            object[] _dataOut;
                    
            try
            {
                Aux = (object[])pDataIN;
                // The service's error text goes straight into pStError. After a retry, the second
                // call's text replaces it.
                Resultado = com.EjecutarSQL(Aux, out _dataOut, out pStError);
                pDataOUT = _dataOut;

                return Resultado;

            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the replayed login fails, its COMException reaches the caller and the
                // statement is not resent.
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo

                Aux = (object[])pDataIN;
                Resultado = com.EjecutarSQL(Aux, out _dataOut, out pStError);
                pDataOUT = _dataOut;

                return Resultado;
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates, a timeout here also resends the statement on the new
                // session.
                InicializaServer();
                //Ejecuta nuevamente, despues de inicializar el server que se cayo

                Aux = (object[])pDataIN;
                Resultado = com.EjecutarSQL(Aux, out _dataOut, out pStError);
                pDataOUT = _dataOut;

                return Resultado;
            }
            catch (Exception ex)
            {
                // An InvalidCastException from a non-array pDataIN is raised inside the try and
                // lands here.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
     #endregion
    }

}
