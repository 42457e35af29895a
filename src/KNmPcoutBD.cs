/*
 * Exposes a COM object that forwards each call to a session-based WCF service channel held in com
 * and turns WCF errors into COMException for the COM caller. Set_Appserver must run first, because
 * com stays null until then and every forwarding method uses it. Set_Appserver also stores its two
 * arguments, and ProgramLogin stores its input payload. InicializaServer uses that shared state to
 * rebuild the channel and replay the login. Most IAppServer methods and EjecutarSQL then retry
 * once after a CommunicationException, while the other operations only raise an error. Inputs
 * arriving as DBNull or as a single value are reshaped into the object[] form that the contract
 * expects.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;


namespace KNmPcoutBD
{
    /// <summary>
    /// AutoDual exposes the class members themselves, including the IAppServer ones, to COM clients
    /// through a dual interface. The ProgId is the name that COM clients use to create the object.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), GuidAttribute("D4636F00-7848-4066-B070-DA562811E102"), ProgIdAttribute("KNmPcoutBD.KNmPcout")]
    public class KNmPcout : IKNmPcout, IAppServer, IDisposable
    {
        /// <summary>
        /// The service channel is null until Set_Appserver runs. Set_Appserver and Dispose cast it
        /// to IClientChannel to abort or close it.
        /// </summary>
        private ServiceReference.IKNmPcoutWCF com;
        /// <summary>
        /// The payload of the most recent ProgramLogin call, kept so that InicializaServer can log
        /// in again on a new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the data returned by a replayed login. A boxed int here marks a login that
        /// failed to communicate.
        /// </summary>
        private object g_data_out;
        private String g_Txterror;
        private String g_valueA;
        /// <summary>
        /// g_valueA and g_valueB keep the Set_Appserver arguments so that a reconnect can build the
        /// same kind of channel again.
        /// </summary>
        private String g_valueB;
        
        /// <summary>
        /// Appended to the exception type name when a communication error or timeout is raised to
        /// COM. The text asks the user to log in again after inactivity.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        public KNmPcout()
        {
        }

        /// <summary>
        /// Reconnects after a dropped session. It must run after both Set_Appserver and
        /// ProgramLogin have stored their values, since it replays both. If ProgramLogin raises a
        /// COMException, that exception passes through to the caller unchanged.
        /// </summary>
        private void InicializaServer()
        {
            // Builds a fresh channel from the stored values and aborts the old one. A
            // session-based channel cannot be reused once its connection is lost.
            Set_Appserver(g_valueA,g_valueB);

            // A result of 1 from the login is treated as failure and its error text is raised to
            // the COM caller; so is a lost-connection login, which returns 0 with 0 as its data.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
           	 // On the communication-failure path, g_Txterror holds the WCF exception message set
           	 // by ProgramLogin.
           	 throw new COMException(g_Txterror);
            }                 
        }       
                
        /// <summary>
        /// FaultException must be caught before CommunicationException because it derives from it.
        /// Otherwise the reconnect branch would swallow server-side faults.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); 
                // A null result is mapped to DBNull.Value so that the COM caller receives a Null
                // variant rather than an empty object.
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data; 
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                // Reconnects and sends the delta once more. Any exception thrown by this retry is
                // not caught here and leaves the method unchanged.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData); 
                if (data == null)
                {
                    return DBNull.Value;
                }
                return data; 
            }
            catch (TimeoutException e) {  
               // The server may have applied the delta before the timeout, so it is not sent again.
               throw new COMException(e.GetType().FullName + Message); 
            }            
            catch (Exception e)
            {
                // The exception type name is placed directly in front of the message with no
                // separator. For example, a NullReferenceException raised while com is still unset
                // arrives as the type name immediately followed by its message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Before calling, the method normalizes the COM arguments. CommandText null becomes an
        /// empty string. Params that is DBNull becomes a one-element array holding an empty string.
        /// Any other non-array value is wrapped as the single element of a new array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is System.DBNull)
            {
                // DBNull is replaced by an empty string here, so the non-array branch below wraps
                // it as { "" }.
                Params = "";
            }
            object[] PParams;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                PParams = (object[])Params;
            }
            else
            {
                PParams = new object[1];
                PParams[0] = Params;
            }
            
            try
            {
                // The contract returns Params by reference into PParams, but that result is never
                // copied back to the caller.
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PParams, ref OwnerData);
                // The caller's ref Params is reset to an empty string on every successful path,
                // whatever the server returned.
                Params = "";
                return data;
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                // Any exception from this retry propagates uncaught.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PParams, ref OwnerData);
                Params = "";
                return data;                  
            }
            catch (TimeoutException e) {  
               // Unlike the other operations, a timeout here also reconnects and repeats the read.
               InicializaServer();
               object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PParams, ref OwnerData);               
               Params = "";
               return data; 
            }           
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// A Data value that is neither DBNull nor an object[] fails the cast before the try block,
        /// so that error is not converted to a COMException. DBNull becomes the array { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] PData;
            if (!(Data is System.DBNull))
            {
                PData = (object[])Data;
            }
            else
            {
                PData = new object[1];
                PData[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, PData);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                 // Reconnects and repeats the request once; a second failure propagates uncaught.
                 InicializaServer();
                 return com.AS_DataRequest(ProviderName, PData);                 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                 // Reconnects and asks again; a failure on the retry propagates uncaught.
                 InicializaServer();
                 return com.AS_GetProviderNames();                 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                 // Reconnects and repeats the call once; a failure on the retry propagates
                 // uncaught.
                 InicializaServer();
                 return com.AS_GetParams(ProviderName, ref OwnerData);                 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }    

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                // Reconnects and repeats the row request once; a failure on the retry propagates
                // uncaught.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }                      

        /// <summary>
        /// Unlike the other IAppServer calls, a lost connection is reported through its message and
        /// neither reconnects nor repeats the command.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.Message); 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server result, with 1 treated as failure by InicializaServer. Communication
        /// errors and timeouts do not throw. They return 0, with a boxed int 0 as the output data
        /// and the exception message as the error text.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
         {

            try
            {
                // Stored before the call, so a later reconnect replays this payload even when this
                // login attempt fails.
                g_data_in = p_data_in;
                object[] pData;
                // If p_data_in is not an object[], the cast throws, and the general catch raises
                // it as a COMException.
                int a = com.ProgramLogin((object[])p_data_in, out pData, out p_txtError);

                p_data_out = pData;
                return a;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {               
                // The boxed 0 is the marker that InicializaServer detects with "is int", because a
                // normal login yields an object[].
                p_data_out = 0;
                p_txtError = e.Message;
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
                throw new COMException(e.Message);
            }            
        }
        
        /// <summary>
        /// A DBNull input is sent as the array { "" }. Any other input must already be an object[],
        /// because the cast happens before the try block. A lost connection is reported with the
        /// inactivity message and is not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] PParams;

            if (pDataIN is System.DBNull)
            {
                PParams = new object[1];
                PParams[0] = "";
            }
            else
            {
                PParams = (object[])pDataIN;
            }

            try
            {
                object[] pData;
                int a = com.Generic(PParams, out pData);

                pDataOUT = pData;
                return a;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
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
        /// Returns the server's DateTime. Every failure is raised with the type name and text
        /// separated by two spaces, and nothing is retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
           try
           {
               return com.BuscarFechaServidor();
           }
           catch (FaultException e) {
               throw new COMException(e.Message); 
           }
           catch (CommunicationException e) {
               throw new COMException(e.GetType().FullName + "  " + Message);           
           }
           catch (TimeoutException e) {                                   
               throw new COMException(e.GetType().FullName  + "  " + Message); 
           }
           catch (Exception e)
           {
               throw new COMException(e.GetType().FullName + "  " + e.Message);
           }
        }


        /// <summary>
        /// Forwards the code to the server with no reshaping and no retry. Communication errors and
        /// timeouts carry the inactivity message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message);      
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// pArrPrograma must be an object[]. Inside the try, a failed cast is caught by the general
        /// catch and raised as a COMException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pData;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pData);

                // The out value is set only on success; on every failure path the method throws
                // instead.
                pDataOUT = pData;
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message);      
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array input is raised as a COMException whose
        /// text starts with the cast exception's type name.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message);      
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same wrapping as GenerarRMT. Nothing is returned, and a lost connection is not retried.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName + "  " + Message);      
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// A lost connection triggers a reconnect and one more attempt, with the same input. A
        /// timeout is not retried.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrOut;
                int valor = com.EjecutarSQL((object[])pDataIN, out arrOut, out pStError);
                pDataOUT = arrOut;
                return valor;

            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                // The reconnect replays the stored login before the statement is sent again, and a
                // failure on the retry propagates uncaught.
                InicializaServer();
                object[] arrOut;
                int valor = com.EjecutarSQL((object[])pDataIN, out arrOut, out pStError);
                pDataOUT = arrOut;
                return valor;
            }
            catch (TimeoutException e) {
                // The server may have run the statement before the timeout, so it is not run again.
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Forwards the array and copies the server output and error text back to the caller. Lost
        /// connections and timeouts are both raised with the inactivity message.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {


            try
            {
                object[] arrOut;
                int a = com.procesar((object[])pDataIn, out arrOut, out pStError);
                pDataOut = arrOut;

                return a;
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Has the same forwarding and error mapping as procesar, against the server's progreso
        /// operation.
        /// </summary>
        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {

            try
            {
                object[] arrOut;
                int a = com.progreso((object[])pDataIn, out arrOut, out pStError);
                pDataOut = arrOut;

                return a;
            }
            catch (FaultException e) {
                throw new COMException(e.Message); 
            }
            catch (CommunicationException e) {
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (TimeoutException e) {                                   
                throw new COMException(e.GetType().FullName  + "  " + Message); 
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Stores the endpoint values for later reconnects and replaces the channel; the previous
        /// channel is then aborted, since after a dropped connection it can't be closed.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            // The old channel is kept until the new one exists. If the wrapper constructor throws,
            // com still points to the old channel, even though the stored values have already
            // changed.
            ServiceReference.IKNmPcoutWCF previous = com;
            g_valueA = valueA;
            g_valueB = valueB;
            // Channel is obtained from KactusDiscovery.ServiceWrapper, which is built from the two
            // stored values.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPcoutWCF>(valueA, valueB).Channel;
            if (previous != null)
            {
                ((System.ServiceModel.IClientChannel)previous).Abort();
            }
        }
        
        private void OnChannelFaulted (object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted and any other
        /// state is closed normally. Nothing is done when Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if(com!=null)
            {
                if(((System.ServiceModel.IClientChannel)com).State 
                == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// The COM interface for the non-IAppServer operations, in the order the class implements them.
    /// Its methods use object and out object so that COM variants can carry the arrays.
    /// </summary>
    [ComVisible(true), GuidAttribute("C1A88A45-9F48-47F7-B289-0B170634650C")]
    public interface IKNmPcout
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int procesar(object pDataIn, out object pDataOut, out string pStError);
        int progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
