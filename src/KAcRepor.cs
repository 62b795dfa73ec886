/*
 * Forwards calls from COM clients to a session-based WCF service through a single channel,
 * adapting COM-style arguments (DBNull, single values, untyped objects) to the object[] shapes the
 * service contract takes, and turning failures into COMException. Set_Appserver must run first to
 * build the channel, and ProgramLogin records its input so that InicializaServer can rebuild the
 * channel and log in again after a broken connection. AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL reconnect and retry once on communication failures and on timeouts. AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams and AS_RowRequest retry only on communication failures, and
 * the other calls never reconnect.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KAcReporBD
{
    [Guid("4C7A701A-5189-4D85-BAB2-0936056B349F"),
    ClassInterface(ClassInterfaceType.AutoDual),
    ComVisible(true),
    ProgId("KAcReporBD.KAcRepor")]
    public class KAcRepor : IKAcRepor, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name when a timeout, or in some methods a
        /// communication failure, is reported to the COM caller; it tells the user the inactivity
        /// time was exceeded and to enter again.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        #region PARA REINICIO
        /// <summary>
        /// Rebuilds the channel from the endpoint saved by the last Set_Appserver call and replays
        /// the last ProgramLogin input, so the new session is logged in before the caller retries
        /// its request. Both calls must have run earlier; the replayed login's outputs stay in
        /// g_data_out and g_Txterror.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            // Only a result of 1 stops the reconnect. ProgramLogin returns 0 instead of throwing
            // when the new channel also fails to communicate, so the caller's retry still runs,
            // and its exception is not caught.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // CERRAR X ERROR EN REINICIO
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        #endregion


        /// <summary>
        /// Saves the endpoint so InicializaServer can rebuild the channel against the same server;
        /// calling it again switches every later call to the new endpoint.
        /// </summary>
        public void Set_Appserver(String server, String service)
        {
            g_server = server;
            g_service = service;

            // Replaces com. Calls made after this go to the new channel. The old channel, if any, is
            // aborted first so that it does not stay open.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<KAcReporBD.ServiceReference.IKAcReporWCF>(server, service).Channel;
        }


        #region AppServer
        /// <summary>
        /// The one channel every call goes through. It is null until Set_Appserver runs, so a
        /// service call made before that fails with a NullReferenceException, which the general
        /// catch turns into a COMException.
        /// </summary>
        private KAcReporBD.ServiceReference.IKAcReporWCF com;

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Reiniciar Servidor
        /// <summary>
        /// Stored before the login call is sent, so a later reconnect replays the last input given,
        /// even one the server rejected.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        /// <summary>
        /// Holds the error text of a replayed login and becomes the COMException message when that
        /// replay returns 1.
        /// </summary>
        private String g_Txterror;
        private String g_server;
        private String g_service;
        #endregion

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, so the COM caller gets a
        /// DBNull variant. After a communication failure or a timeout, the channel is rebuilt and
        /// the update is sent once more. An exception from that second attempt is thrown inside a
        /// catch block, so it reaches the caller unconverted.
        /// </summary>
        public Object AS_ApplyUpdates(String ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            // Catch order matters here and in every method below: FaultException derives from
            // CommunicationException, so it must be caught first; otherwise an error reported by
            // the service would trigger a reconnect.
            try
            {
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return data == null ? DBNull.Value : data;
            }
            // fault exception en canal
            catch (FaultException FaultEx)
            {
                // Excepción generada por el servicio
                // raise a COM exception with the message of the error.
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return data == null ? DBNull.Value : data;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return data == null ? DBNull.Value : data;
            }
            catch (Exception e)
            {
                // Type name and message are joined with no separator, e.g.
                // System.InvalidCastException followed directly by the exception's text.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The contract takes Params as object[], so it is normalised first. DBNull becomes an
        /// empty string, and any value that is not already an array is wrapped in a one-element
        /// array. For example, DBNull gives {""}, the number 5 gives {5}, and an object[] of two
        /// values is sent unchanged.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";

            Object[] obj;
            if (Params is Object[] && !(Params is System.DBNull))
            {
                obj = (Object[])Params;
            }
            else
            {
                obj = new Object[1];
                obj[0] = Params;
            }
            try
            {
                Object recordset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                // Params is reset to an empty string, so values the service writes back into obj
                // do not reach the COM caller; RecsOut and OwnerData do.
                Params = "";
                return recordset;
            }
            catch (FaultException FaultEx)
            {
                // Excepción generada por el servicio
                // raise a COM exception with the message of the error.
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object recordset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return recordset;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object recordset = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref obj, ref OwnerData);
                Params = "";
                return recordset;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, null or an object[]. DBNull is sent as {""}, null passes the cast
        /// and is sent as null, and any other value makes the cast throw. That cast sits outside
        /// the try block, so such a failure reaches the caller as InvalidCastException, not
        /// COMException.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] obj;
            if (!(Data is DBNull))
            {
                obj = (Object[])Data;
            }
            else
            {
                // null
                obj = new Object[1];
                obj[0] = "";
            }
            // Only communication failures lead to a reconnect and retry; a timeout is reported at
            // once with the inactivity message. AS_GetProviderNames, AS_GetParams and
            // AS_RowRequest follow the same rule.
            try
            {
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (FaultException FaultEx)
            {
                // Excepción generada por el servicio
                // raise a COM exception with the message of the error.
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, obj);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication failure is reported with its own message alone,
        /// without the type name, and a timeout with the type name and the inactivity message.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Sends the input cast to object[]. A value of another type fails inside the try and comes
        /// back as a COMException holding only the message. Communication failures and timeouts do
        /// not throw: the caller gets 0, p_data_out set to 0 and the exception text in p_txtError.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;                
                Object[] wObj;
                int result = com.ProgramLogin((object[])p_data_in, out wObj, out p_txtError);
                p_data_out = wObj;
                return result;

            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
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
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}. Any other value is cast before the try block, so a non-array
        /// escapes as InvalidCastException. This method never reconnects: communication failures
        /// and timeouts both end in the inactivity message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] obj;
            if (pDataIN is DBNull)
            {
                obj = new Object[1];
                obj[0] = "";
            }
            else
            {
                obj = (object[])pDataIN;
            }

            try
            {
                Object[] wObj;
                Int32 Result;
                Result = com.Generic(obj, out wObj);
                pDataOUT = wObj;
                return Result;
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// This method and the four after it never reconnect. Apart from service faults, they
        /// report errors as the type name, two spaces, then the text; communication failures and
        /// timeouts both end in the inactivity message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] wObj;
                // The cast is inside the try block, so an argument that is not an array is
                // reported as a COMException starting with System.InvalidCastException; GenerarRMT
                // and AsignaEmpresa cast the same way.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out wObj);                
                pDataOUT = wObj;
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_ApplyUpdates. result and wObj are declared outside the try so the
        /// catch blocks can use them for the second attempt, which sends the same pDataIN on the
        /// rebuilt channel; an exception from it propagates unconverted.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            Int32 result;
            Object[] wObj;

            try
            {
                result = com.EjecutarSQL((object[])pDataIN, out wObj, out pStError);
                pDataOUT = wObj;
                return result;
            }
            catch (FaultException FaultEx)
            {
                throw new System.Runtime.InteropServices.COMException(FaultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                result = com.EjecutarSQL((object[])pDataIN, out wObj, out pStError);
                pDataOUT = wObj;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                result = com.EjecutarSQL((object[])pDataIN, out wObj, out pStError);
                pDataOUT = wObj;
                return result;

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // com is null if Set_Appserver never ran, and then nothing is released.
            if (com != null)
            {
                // Abort channel when in error state.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else ((IClientChannel)com).Close();
            }
        }
        #endregion

        #endregion
    }
}
