/*
 * Exposes a COM object that forwards dataset-provider calls (the AS_ methods of IAppServer) and a
 * set of application operations to a sessionful WCF service through the channel held in com. A
 * caller must first call Set_Appserver to build the channel and then ProgramLogin. ProgramLogin's
 * input is kept so that InicializaServer can rebuild the channel and log in again when some
 * operations lose the connection. Each method turns COM variants into the object arrays the
 * service contract expects. Most failures become a COMException whose text is either the fault
 * message or the exception type name followed by the inactivity message or the original message.
 * Dispose ends the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace KBpEmpreBD
{
	#region Interfaz

	/// <summary>
	/// The AS_ members are not listed here; COM clients reach them through IAppServer or through
	/// the class's AutoDual interface.
	/// </summary>
	[ComVisible(true)]
	[Guid("82E22216-9273-4B1E-BFD6-6196EA3DB90D")]
	public interface IKBpEmpre
	{
		/// <summary>
		/// Must be called before any other member, because every other member calls through com,
		/// which stays null until this runs.
		/// </summary>
		void Set_Appserver(string pStServidor, string pStPuerto);
		int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
		int Generic(object pDataIN, out object pDataOUT);
		DateTime BuscarFechaServidor();
		void ActualizarSalidas(string pStCodProg);
		void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
		Int32 GenerarRMT(object pDataIN);
		void AsignaEmpresa(object pDataIN);
		Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
	}
	#endregion

	/// <summary>
	/// AutoDual publishes every public method on the class interface, including Dispose and the AS_
	/// members, for both early and late binding.
	/// </summary>
	[ComVisible(true)]
	[Guid("3F9CEFD5-8E03-41BF-9C57-F347BA28A128")]
	[ProgId("KBpEmpreBD.KBpEmpre")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class KBpEmpre : IKBpEmpre, IAppServer, IDisposable
	{

		#region Variables

		// Referencia al WS
		private ServiceReference.IKBpEmpreWCF com;

		//Variables Locales
		//Estas variables se utilizan para inicializar el objeto nuevamente en caso que la conexion a los web services 
		//se caiga, lo que sucede si el web service esta inactivo por bastante tiempo (aprox 1 hora)
		//en ese caso, un llamado a algun metodo lanza una exception y ese catch realiza el llamado al web service nuevamente
		object g_data_in = null; 
		object g_data_out = null;
		/// <summary>
		/// Filled by the login that InicializaServer repeats; when that login returns 1, this text
		/// becomes the message of the COMException.
		/// </summary>
		string g_Txterror = null;
		/// <summary>
		/// Set at the start of Set_Appserver, before the channel is built, so they hold the last
		/// values given even if building the channel throws.
		/// </summary>
		string g_servidor = null;
		string g_puerto = null;
		/// <summary>
		/// In the AS_ methods and Generic it is joined to the type name with no separator. In the
		/// methods from BuscarFechaServidor onward it follows two spaces.
		/// </summary>
		string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region Constructor

		/// <summary>
		/// Does no work; the object cannot be used until Set_Appserver has built the channel.
		/// </summary>
		public KBpEmpre() {}
 
		#endregion

		#region Metodos

        /// <summary>
        /// Called from the CommunicationException and TimeoutException handlers of some operations
        /// to rebuild the channel and log in again before a single retry (none after a timeout in
        /// AS_ApplyUpdates or EjecutarSQL); the retry itself is not wrapped, so a second failure
        /// reaches the COM caller as a raw exception.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel means a new session on the sessionful service, so the login must be
            // repeated with the saved input before any retry.
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin stores g_data_in again with the same value. A refused login, a dropped
            // connection or a timeout all come back as 1 and end here; other login failures leave
            // ProgramLogin as a COMException.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

		public void Set_Appserver(string pStServidor, string pStPuerto)
		{
			this.g_servidor = pStServidor; 
			this.g_puerto = pStPuerto; 			
			// Every call replaces the channel and aborts the previous one, which is often faulted.
			// The two values are kept so InicializaServer can rebuild the channel with the same
			// settings.
			ServiceReference.IKBpEmpreWCF anterior = com;
			// The wrapper object is used only to obtain its Channel and is not kept.
			com = (new ServiceWrapper<ServiceReference.IKBpEmpreWCF>(pStServidor, pStPuerto)).Channel; 
			// On the first call com is still null, so there is nothing to abort.
			if (anterior != null)
				((IClientChannel)anterior).Abort();
		}

		#endregion

		#region Eventos

		/// <summary>
		/// This handler is never attached to the channel.
		/// </summary>
		private void OnChannelFaulted(object sender, EventArgs e)
		{

		}

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws. Any other
        /// state is closed normally, which ends the server session.
        /// </summary>
        public void Dispose()
        {
			// Calling Dispose before Set_Appserver does nothing.
			if (com != null)
			{
				if (((IClientChannel)com).State == CommunicationState.Faulted)
				{
					((IClientChannel)com).Abort();
					return;
				}
				((IClientChannel)com).Close();
			}				
        }

		#endregion

		#region Metodos

		#region Midas

		/// <summary>
		/// A null result from the service is returned as DBNull, so COM receives a null Variant
		/// rather than an empty one.
		/// </summary>
		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			#region Message
			try
			{
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return System.DBNull.Value;
                else
                    return data;				
            }
			catch (FaultException e)
			{
				// Fault messages come from the service and are passed on without the type-name
				// prefix used for other failures.
				throw new COMException(e.Message);
			}

			catch (CommunicationException e)
			{
				// After the re-login, ErrorCount and OwnerData are set by the second call.
				InicializaServer(); 
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                    return System.DBNull.Value;
                else
                    return data;				
			}
			catch (TimeoutException e)
			{
				// The server may have applied the delta before the timeout, so the session is
				// restored but the delta is not sent again.
				InicializaServer(); 
				// Example text: System.TimeoutException followed directly by the inactivity
				// message, with no space between them.
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}

		/// <summary>
		/// Normalizes the COM arguments before sending them. A null CommandText becomes an empty
		/// string. DBNull Params becomes an empty string, an object array is passed as is, and any
		/// other value is wrapped in a one-element array.
		/// </summary>
		public object AS_GetRecords (string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            #region Message

            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] param;
            // Example: Params = 5 is sent as {5}, and Params = DBNull is sent as {""}.
            if (Params is object[] && !(Params is System.DBNull))
                param = (object[])Params;
            else
            {
                param = new object[1];
                param[0] = Params;
            }

            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // Params is reset to an empty string after the call, so values the service writes
                // back into param do not reach the COM caller.
                Params = "";
                return data;
            }
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
            catch (CommunicationException e)
            {
                InicializaServer(); 
                object data =  com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException e)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here leads to a re-login and
                // one repeated read.
                InicializaServer(); 
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return data;
            }
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}
            #endregion
		}

		/// <summary>
		/// Data must be DBNull or an object array. DBNull is sent as {""}. The cast runs before the
		/// try, so any other type reaches the caller as InvalidCastException rather than
		/// COMException.
		/// </summary>
		public object AS_DataRequest(string ProviderName, object Data)
		{
			#region Message
			
			object[] data;

			if (! (Data is System.DBNull))
				data = (object[])Data;
			else
			{
				data = new object[1];
				data[0] = "";
			}

			try 
			{
				return com.AS_DataRequest(ProviderName, data);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				InicializaServer(); 
				return com.AS_DataRequest(ProviderName, data);
			}
			catch (TimeoutException e)
			{
				// A timeout gets neither a re-login nor a retry here, only the inactivity message.
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}

		/// <summary>
		/// Follows the AS_DataRequest pattern: one re-login and retry on a dropped connection, none
		/// on a timeout.
		/// </summary>
		public object AS_GetProviderNames()
		{
			#region Message

			try 
			{
				return com.AS_GetProviderNames();
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				InicializaServer(); 
				return com.AS_GetProviderNames();
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}

		/// <summary>
		/// Follows the same recovery pattern; OwnerData is passed by reference, so after a retry it
		/// holds the second call's value.
		/// </summary>
		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			#region Message
			
			try 
			{
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}

			catch (CommunicationException e)
			{
				InicializaServer(); 
				return com.AS_GetParams(ProviderName, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}

		/// <summary>
		/// Row is passed through unconverted, unlike Data in AS_DataRequest. Recovery follows the
		/// same pattern as AS_GetParams.
		/// </summary>
		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			#region Message
			
			try 
			{
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (FaultException e)
			{
				throw new COMException(e.Message);
			}
			catch (CommunicationException e)
			{
				InicializaServer(); 
				return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
			}
			catch (TimeoutException e)
			{
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}

		/// <summary>
		/// Unlike the other AS_ methods, a dropped connection is neither retried nor prefixed with
		/// a type name; only its message is passed on.
		/// </summary>
		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			#region Message
			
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
				throw new COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch (Exception e)
			{
				throw new COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}
		#endregion

		#region KBase

		public int ProgramLogin (object p_data_in, out object p_data_out, out string  p_txtError)
		{	
			#region Message

			try 
			{
				// Saved before the cast so InicializaServer can replay the login; it is saved even
				// if the cast or the call then fails.
				g_data_in = p_data_in;
				// p_data_in must be an object array. Any other value, DBNull included, ends in the
				// general handler as a COMException carrying only the message.
				object[] data = (object[])p_data_in;
                object[] pDataOUT;
				int id = com.ProgramLogin(data, out pDataOUT, out p_txtError);
				// The service's output array is handed to COM as a Variant holding the array.
				p_data_out = pDataOUT;
				return id;
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				// Unlike the other methods, a dropped connection or timeout during login does not
				// throw; it returns 1, as a refused login does, with the message in p_txtError and
				// the number 0 as output data.
				p_data_out = 0;
				p_txtError = e.Message;
				return 1;		
			}
			catch(TimeoutException e)
			{
				p_data_out = 0;
				p_txtError = e.Message;
				return 1;
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}

			#endregion
		}  

		/// <summary>
		/// DBNull input is sent as {""}. That cast runs before the try, so an input that is not an
		/// array escapes as InvalidCastException.
		/// </summary>
		public int Generic(object pDataIN, out object pDataOUT)
		{	
			#region Message
			
			object[] data; 

			if (pDataIN is System.DBNull)
			{
				data = new object[1];
				data[0] = "";
			}
			else
			{
				data = (object[])pDataIN;
			}

			try 
			{
                object[] obj;
				int id = com.Generic(data, out obj);
				pDataOUT = obj;
				return id;
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				// No re-login here; a dropped connection and a timeout both report only the
				// inactivity message.
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
			}

			#endregion
		}  

		public System.DateTime BuscarFechaServidor()
		{	
			#region Message
			
			try 
			{
				return com.BuscarFechaServidor();
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				// FullName is the runtime type, so a subclass such as EndpointNotFoundException
				// appears under its own name before the two spaces.
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}

			#endregion
		}  

		public void ActualizarSalidas(string pStCodProg)
		{
			#region Message

			try 
			{
				// No retry on any failure; the caller must call Set_Appserver and ProgramLogin
				// again to recover.
				com.ActualizarSalidas(pStCodProg);
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}

			#endregion
		}  

		public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
			#region Message
		
			object[] data;
			try 
			{
				// This cast is inside the try, so an input that is not an array becomes a
				// COMException naming InvalidCastException, unlike Generic.
				data = (object[])pArrPrograma;
                object[] obj;
				com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out obj);
				pDataOUT = obj;
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}

			#endregion
		}  

		public Int32 GenerarRMT(object pDataIN)
		{
			#region Message
		
			object[] data;
			try 
			{
				data = (object[])pDataIN;
				// The service's integer result is returned unchanged; the wrapper gives it no
				// meaning.
				return com.GenerarRMT(data);
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}

			#endregion
		}  

		public void AsignaEmpresa(object pDataIN)
		{
			#region Message

			object[] data;
			try 
			{
				// Same conversion and error handling as GenerarRMT, with no value returned.
				data = (object[])pDataIN;
				com.AsignaEmpresa(data);
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(TimeoutException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
			catch(Exception e)
			{
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
			}

			#endregion
		}

		public Int32 EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
		{
			#region Message

			object[] data;
            // Declared outside the try so the CommunicationException handler can reuse it for the
            // retry.
            object[] obj;
			try 
			{
				data = (object[])pDataIN;
				// pStError and the return value come straight from the service and are not
				// interpreted here.
				Int32 retorno = com.EjecutarSQL(data, out obj, out pStError);
				pDataOUT = obj;
				return retorno;
			}
			catch(FaultException e)
			{
				throw new System.Runtime.InteropServices.COMException(e.Message);
			}
			catch(CommunicationException e)
			{
                // EjecutarSQL is the only operation outside the dataset provider group that logs
                // in again and retries once on a dropped connection.
                InicializaServer();
                // data is assigned inside the try, so C# definite-assignment rules require it to
                // be assigned again before use in this handler.
                data = (object[])pDataIN;
                Int32 retorno = com.EjecutarSQL(data, out obj, out pStError);
                pDataOUT = obj;
                return retorno;
			}
			catch(TimeoutException e)
			{
				// The server may have run the statement before the timeout, so the session is
				// restored but the statement is not sent again.
				InicializaServer();
				throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + MensajeInactividad);
			}
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
			#endregion
		}  

		#endregion {KBase}

		#endregion

	}

}
