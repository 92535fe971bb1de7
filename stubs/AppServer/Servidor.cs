// Sustituto (stand-in) del servidor de aplicaciones: el servicio real es un programa anfitrión
// completo que no se reconstruye aquí. Atiende el contrato IKBpEmpreWCF en memoria, respondiendo
// con lo que recibe, para que el código de KBpEmpre pueda ejecutarse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBpEmpreBD.ServiceReference;

namespace AppServer
{
	#region Servidor

	public static class Servidor
	{
		/// <summary>
		/// Abre el servicio en net.tcp://localhost:{puerto}/IKBpEmpreWCF, con el mismo enlace que ServiceWrapper.
		/// </summary>
		public static ServiceHost Abrir(int puerto)
		{
			ServiceHost host = new ServiceHost(typeof(Servicio));
			string direccion = "net.tcp://localhost:" + puerto + "/" + typeof(IKBpEmpreWCF).Name;
			host.AddServiceEndpoint(typeof(IKBpEmpreWCF), new NetTcpBinding(SecurityMode.None), direccion);
			host.Open();
			Console.WriteLine("Escuchando en " + direccion);
			return host;
		}

		static void Main(string[] args)
		{
			Abrir(int.Parse(args[0]));
			Thread.Sleep(Timeout.Infinite);
		}
	}

	#endregion

	#region Servicio

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
	public class Servicio : IKBpEmpreWCF
	{
		// Compartidos por todas las sesiones
		static readonly SortedDictionary<string, List<byte[]>> proveedores = new SortedDictionary<string, List<byte[]>>();
		public static readonly List<string> Salidas = new List<string>();
		static int logins = 0;

		// De la sesión
		string usuario = "";
		object empresa = "";

		static void Registrar(string operacion, params object[] argumentos)
		{
			Console.WriteLine(operacion + "(" + string.Join(", ", argumentos.Select(a => a is Array ? "{" + string.Join(", ", ((Array)a).Cast<object>()) + "}" : a)) + ")");
		}

		static List<byte[]> Proveedor(string nombre)
		{
			List<byte[]> paquetes;
			if (!proveedores.TryGetValue(nombre, out paquetes))
				throw new FaultException("No existe el proveedor " + nombre);
			return paquetes;
		}

		#region Midas

		public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
		{
			Registrar("AS_ApplyUpdates", ProviderName, Delta, MaxErrors);
			lock (proveedores)
			{
				if (!proveedores.ContainsKey(ProviderName))
					proveedores[ProviderName] = new List<byte[]>();
				proveedores[ProviderName].Add((byte[])Delta);
			}
			ErrorCount = 0;
			return null;
		}

		public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
		{
			Registrar("AS_GetRecords", ProviderName, Count, Options, CommandText, Params);
			lock (proveedores)
			{
				List<byte[]> paquetes = Count < 0 ? Proveedor(ProviderName) : Proveedor(ProviderName).Take(Count).ToList();
				RecsOut = paquetes.Count;
				return paquetes.SelectMany(p => p).ToArray();
			}
		}

		public object AS_DataRequest(string ProviderName, object[] Data)
		{
			Registrar("AS_DataRequest", ProviderName, Data);
			lock (proveedores)
				Proveedor(ProviderName);
			return Data.Length;
		}

		public object AS_GetProviderNames()
		{
			Registrar("AS_GetProviderNames");
			lock (proveedores)
				return string.Join(",", proveedores.Keys);
		}

		public object AS_GetParams(string ProviderName, ref object OwnerData)
		{
			Registrar("AS_GetParams", ProviderName);
			lock (proveedores)
				return Proveedor(ProviderName).Count;
		}

		public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
		{
			Registrar("AS_RowRequest", ProviderName, Row, RequestType);
			lock (proveedores)
				Proveedor(ProviderName);
			return Row;
		}

		public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
		{
			Registrar("AS_Execute", ProviderName, CommandText, Params);
			lock (proveedores)
				Proveedor(ProviderName).Clear();
		}

		#endregion

		#region KBase

		public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Registrar("ProgramLogin", pDataIN);
			if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
			{
				pDataOUT = new object[0];
				pStError = "Falta el usuario";
				return 1;
			}
			usuario = (string)pDataIN[0];
			pDataOUT = new object[] { usuario, Interlocked.Increment(ref logins) };
			pStError = "";
			return 0;
		}

		public void AsignaEmpresa(object[] pDataIN)
		{
			Registrar("AsignaEmpresa", pDataIN);
			empresa = pDataIN[0];
		}

		public int Generic(object[] pDataIN, out object[] pDataOUT)
		{
			Registrar("Generic", pDataIN);
			pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
			return pDataIN.Length;
		}

		public DateTime BuscarFechaServidor()
		{
			Registrar("BuscarFechaServidor");
			return DateTime.Now;
		}

		public void ActualizarSalidas(string pStCodProg)
		{
			Registrar("ActualizarSalidas", pStCodProg);
			lock (Salidas)
				Salidas.Add(pStCodProg);
		}

		public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
		{
			Registrar("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
			pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams + " " + pStTipUsua + " " + pStCodUsua)).ToArray();
		}

		public int GenerarRMT(object[] pDataIN)
		{
			Registrar("GenerarRMT", pDataIN);
			return pDataIN.Length;
		}

		public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
		{
			Registrar("EjecutarSQL", pDataIN);
			string sql = pDataIN.Length > 0 ? pDataIN[0] as string : null;
			if (string.IsNullOrEmpty(sql))
			{
				pDataOUT = new object[0];
				pStError = "La sentencia SQL está vacía";
				return 1;
			}
			pDataOUT = new object[] { sql };
			pStError = "";
			return 0;
		}

		#endregion
	}

	#endregion
}
