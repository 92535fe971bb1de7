using System.ServiceModel;

namespace KactusDiscovery
{
	#region ServiceWrapper

	/// <summary>
	/// Crea un canal WCF nuevo hacia el servidor de aplicaciones: pStServidor es el nombre del
	/// equipo y pStPuerto el puerto TCP. Cada instancia crea su propio canal.
	/// </summary>
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string pStServidor, string pStPuerto)
		{
			// El contrato exige sesiones, que NetTcpBinding ofrece; sin seguridad de transporte.
			NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
			EndpointAddress address = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name);
			Channel = new ChannelFactory<T>(binding, address).CreateChannel();
		}
	}

	#endregion
}
