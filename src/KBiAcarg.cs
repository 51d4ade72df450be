/*
 * Exposes a COM class that forwards each call from a COM client to a sessionful WCF service proxy.
 * It turns COM variants such as DBNull and untyped objects into the object arrays the contract
 * expects, and turns service exceptions into COMException. Set_Appserver must run first, because
 * it builds the channel held in com that the forwarding methods use. ProgramLogin stores its input
 * so that InicializaServer can later rebuild the channel and log in again with the same data. Some
 * methods reconnect and retry once after a lost link and others only report it, so retry behaviour
 * differs from method to method.
 */
using System;
using Midas;
using KBiAcargBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KBiAcargBD
{
    /// <summary>
    /// The fixed Guid keeps the interface identity stable for registered COM clients. Its members
    /// are dual-interface slots in declaration order, so reordering or inserting members changes
    /// what existing clients bind to.
    /// </summary>
    [Guid("21480ABC-7976-4B6C-8E3B-05491BC18EFB")]
    [ComVisible(true)]
    public interface IKBiAcarg
    {
        //Interfaz AppServer

        void Set_Appserver(string pStServidor, string pStModulo);

        /// <summary>
        /// Returns the service's result code, and InicializaServer treats 1 as a failed login. On a
        /// lost link or a timeout this returns 0 with the error text instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        //Interfaz Generica

        int Generic(
            object pDataIN,
            out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(
            string pStCodProg);

        void BuscarPathProgramaArreglo(
            object pArrPrograma,
            string pStParams,
            string pStTipUsua,
            string pStCodUsua,
            out object pDataOUT);

        int GenerarRMT(
            object pDataIN);

        void AsignaEmpresa(
            object pDataIN);

        int EjecutarSQL(
            object pDataIN,
            out object pDataOUT,
            out string pStError);
    }

    /// <summary>
    /// AutoDual generates a class interface from the public members, so COM clients also see the
    /// IAppServer AS_ methods and Dispose. Clients create the class through the ProgId.
    /// </summary>
    [Guid("CEE52C0B-DFF1-4309-847C-B7129C4D8F46")]
    [ProgId("KBiAcargBD.KBiAcarg")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiAcarg : IKBiAcarg, IAppServer, IDisposable
    {
        #region "Interfaz AppServer. Construcciones Publicas"
        /// <summary>
        /// Proxy for the sessionful service, and null until Set_Appserver runs. A forwarding call
        /// made before that fails with NullReferenceException, which each method's catch-all wraps
        /// as COMException.
        /// </summary>
        IKBiAcargWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin. InicializaServer resends it to log in again on a
        /// rebuilt channel.
        /// </summary>
        private object g_data_in;            //Data_in
        private object g_data_out;           //Data_out
        /// <summary>
        /// Error text of the replayed login, raised as a COMException when that login returns 1.
        /// </summary>
        private string g_Txterror;           //Texto de Error
        /// <summary>
        /// Server and module from the last Set_Appserver call, reused by InicializaServer to build
        /// a fresh channel.
        /// </summary>
        private string g_Servidor;
        private string g_Modulo;

        /// <summary>
        /// A null result from the service is returned as DBNull.Value, which reaches the COM caller
        /// as a null variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object row = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (row == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return row;
                }
            }
            catch (FaultException fex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the next one. Otherwise service-side errors would trigger a reconnect
                // and a resend instead of being reported.
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // A lost link rebuilds the channel, logs in again and sends the same delta once
                // more. This second call is outside the try, so a further failure reaches the
                // caller unwrapped.
                InicializaServer();
                object row = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (row == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return row;
                }
            }
            catch (TimeoutException tex)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises the COM arguments before sending. A null command becomes an empty string, and
        /// Params is always sent as an object array, with a single value wrapped. For example,
        /// Params = 5 is sent as {5}, and Params = DBNull first becomes "" and is sent as {""}.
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

            object[] parametrosEntrada;
            if (Params is object[] && !(Params is DBNull))
            {
                parametrosEntrada = (object[])Params;
            }
            else
            {
                parametrosEntrada = new object[1];
                parametrosEntrada[0] = Params;
            }
            try
            {
                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosEntrada, ref OwnerData);
                // The ref array the service may update is not copied back, so the caller's Params
                // always comes back as an empty string.
                Params = "";
                return Data;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosEntrada, ref OwnerData);
                Params = "";
                return Data;
            }
            catch (TimeoutException tex)
            {
                // Unlike AS_ApplyUpdates, a timeout here is treated like a lost link: reconnect,
                // then resend the same request once.
                InicializaServer();
                object Data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametrosEntrada, ref OwnerData);
                Params = "";
                return Data;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data must be an object array or DBNull, and DBNull is sent as {""}. The cast runs before
        /// the try, so any other type throws InvalidCastException straight to the caller.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametrosEntrada;

            if (!(Data is DBNull))
            {
                parametrosEntrada = (object[])Data;
            }
            else
            {
                parametrosEntrada = new object[1];
                parametrosEntrada[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametrosEntrada);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // Reconnects and resends once. A failure in this resend is not wrapped.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametrosEntrada);
            }
            catch (TimeoutException tex)
            {
                // Timeouts are not retried here, unlike in AS_GetRecords. Only
                // the exception type name and the inactivity text are reported.
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no arguments, so a lost link is handled by reconnecting and repeating the call.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a lost link is not retried here. The error text is
        /// reported as it is, and the command is not sent a second time.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the stored server and module, then replays the last login
        /// input. Only a result of 1 counts as failure. ProgramLogin returns 0 on a lost link or a
        /// timeout, so in that case this returns normally and the caller's retry goes ahead on the
        /// new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Modulo);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion

        #region "Interfaz AppServer. Construcciones Privadas"

        /// <summary>
        /// Fixed inactivity text. It is appended after the exception type name when a lost link or
        /// a timeout is reported to the COM caller.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region "Interfaz Generica. Construcciones Publicas"
        /// <summary>
        /// COM creation through the ProgId needs a public parameterless constructor. The instance
        /// has no channel until Set_Appserver is called.
        /// </summary>
        public KBiAcarg()
        {

        }

        public void Set_Appserver(string pStServidor, string pStModulo)
        {
            g_Servidor = pStServidor;
            g_Modulo = pStModulo;

            // Replaces the current channel, aborting the old one. InicializaServer calls this again
            // on reconnect, with the stored values.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IKBiAcargWCF>(pStServidor, pStModulo).Channel;
        }

        private void OnChannelFaulted(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted. Any other state is
        /// closed, which ends the service session.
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

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so that a later reconnect can replay this login, even
                // when this call itself fails.
                g_data_in = p_data_in;
                // p_data_in must be an object array. Null passes the cast, and any other type
                // throws InvalidCastException, which the catch-all wraps as a COMException.
                object[] parametrosEntrada = (object[])p_data_in;
                object[] parametrosSalida;

                int result = com.ProgramLogin(parametrosEntrada, out parametrosSalida, out p_txtError);
                p_data_out = parametrosSalida;
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                // A lost link or a timeout is returned as result 0, with p_data_out set to 0 and
                // the exception text, rather than thrown. This lets InicializaServer finish after
                // such a failure.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other value is cast to object[] before the try, so a
        /// non-array throws unwrapped. A lost link or a timeout is reported, not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametrosEntrada;
            if (!(pDataIN is DBNull))
            {
                parametrosEntrada = (object[])pDataIN;
            }
            else
            {
                parametrosEntrada = new object[1];
                parametrosEntrada[0] = "";
            }
            try
            {
                object[] parametrosSalida;

                int result = com.Generic(parametrosEntrada, out parametrosSalida);
                pDataOUT = parametrosSalida;
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// This method and those after it up to EjecutarSQL join the type name and the text with
        /// two spaces. None of them reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array pArrPrograma is reported as a COMException
        /// naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] parametrosEntrada = (object[])pArrPrograma;
                object[] parametrosSalida;

                com.BuscarPathProgramaArreglo(parametrosEntrada, pStParams, pStTipUsua, pStCodUsua, out parametrosSalida);
                pDataOUT = parametrosSalida;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] parametrosEntrada = (object[])pDataIN;
                return com.GenerarRMT(parametrosEntrada);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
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
                object[] parametrosEntrada = (object[])pDataIN;
                com.AsignaEmpresa(parametrosEntrada);
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Link loss triggers one reconnect and one retry. The retry is outside the try, so a
        /// second failure is not wrapped. A timeout reconnects but is not retried.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametrosEntrada = (object[])pDataIN;
                object[] parametrosSalida;

                int result = com.EjecutarSQL(parametrosEntrada, out parametrosSalida, out pStError);
                pDataOUT = parametrosSalida;
                return result;
            }
            catch (FaultException fex)
            {
                throw new COMException(fex.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                // The array from the try block is out of scope here, so pDataIN is cast again, and
                // the same input is resent on the rebuilt channel.
                object[] parametrosEntrada = (object[])pDataIN;
                object[] parametrosSalida;

                int result = com.EjecutarSQL(parametrosEntrada, out parametrosSalida, out pStError);
                pDataOUT = parametrosSalida;
                return result;
            }
            catch (TimeoutException tex)
            {
                // The server may already have run the statement, so it is not sent again.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
    }
}
