using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KBpEmpreBD.Tests
{
	#region Servidor de prueba

	public class ServidorFixture : IDisposable
	{
		public readonly int Puerto;
		ServiceHost host;

		public ServidorFixture()
		{
			// Port 0 makes the operating system pick a free port; the listener is stopped right
			// after reading it so the service can bind the same port.
			TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			Puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
			libre.Stop();
			host = Servidor.Abrir(Puerto);
		}

		/// <summary>Corta todas las sesiones: aborta el servicio y lo abre de nuevo en el mismo puerto.</summary>
		public void Reiniciar()
		{
			// Abort drops the sessions at once. The new host starts fresh per-session state (user
			// and company), while the static provider data stays in the process.
			host.Abort();
			host = Servidor.Abrir(Puerto);
		}

		public void Dispose()
		{
			host.Abort();
		}
	}

	#endregion

	public class KBpEmpreTests : IClassFixture<ServidorFixture>
	{
		readonly ServidorFixture servidor;

		public KBpEmpreTests(ServidorFixture servidor)
		{
			this.servidor = servidor;
		}

		/// <summary>
		/// The login result is not checked, so an empty user gives back a KBpEmpre whose login was
		/// refused; SesionCaidaConIngresoRechazado relies on this.
		/// </summary>
		KBpEmpre Conectar(string usuario = "ana")
		{
			KBpEmpre kb = new KBpEmpre();
			kb.Set_Appserver("localhost", servidor.Puerto.ToString());
			object salida;
			string error;
			kb.ProgramLogin(new object[] { usuario, "clave" }, out salida, out error);
			return kb;
		}

		int Aplicar(KBpEmpre kb, string proveedor, params byte[] paquete)
		{
			int errores;
			object owner = null;
			// The service returns null, which reaches the caller as DBNull.Value.
			Assert.Equal(DBNull.Value, kb.AS_ApplyUpdates(proveedor, paquete, 0, out errores, ref owner));
			return errores;
		}

		#region Trabajos

		[Fact]
		public void ConectaEIniciaSesion()
		{
			using (KBpEmpre kb = new KBpEmpre())
			{
				kb.Set_Appserver("localhost", servidor.Puerto.ToString());
				object salida;
				string error;
				Assert.Equal(0, kb.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
				Assert.Equal("", error);
				Assert.Equal("ana", ((object[])salida)[0]);
			}
		}

		[Fact]
		public void Generic()
		{
			using (KBpEmpre kb = Conectar())
			{
				object salida;
				Assert.Equal(2, kb.Generic(new object[] { "x", 7 }, out salida));
				// The output puts the session user and the company in front of the input; the
				// company is "" until AsignaEmpresa runs, and the result 2 is the input length.
				Assert.Equal(new object[] { "ana", "", "x", 7 }, (object[])salida);
			}
		}

		[Fact]
		public void AsignaEmpresa()
		{
			using (KBpEmpre kb = Conectar())
			{
				kb.AsignaEmpresa(new object[] { "E01" });
				object salida;
				kb.Generic(new object[] { "x" }, out salida);
				Assert.Equal("E01", ((object[])salida)[1]);
			}
		}

		[Fact]
		public void BuscarFechaServidor()
		{
			using (KBpEmpre kb = Conectar())
				Assert.InRange(kb.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
		}

		[Fact]
		public void ActualizarSalidas()
		{
			using (KBpEmpre kb = Conectar())
			{
				kb.ActualizarSalidas("PRG01");
				// Salidas is static and shared, so the check is Contains rather than equality.
				Assert.Contains("PRG01", Servicio.Salidas);
			}
		}

		[Fact]
		public void BuscarPathProgramaArreglo()
		{
			using (KBpEmpre kb = Conectar())
			{
				object salida;
				kb.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "p", "A", "ana", out salida);
				Assert.Equal(new object[] { "NOMINA.exe p A ana" }, (object[])salida);
			}
		}

		[Fact]
		public void GenerarRMT()
		{
			using (KBpEmpre kb = Conectar())
				Assert.Equal(3, kb.GenerarRMT(new object[] { 1, 2, 3 }));
		}

		[Fact]
		public void EjecutarSQL()
		{
			using (KBpEmpre kb = Conectar())
			{
				object salida;
				string error;
				Assert.Equal(0, kb.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
				Assert.Equal("", error);
				Assert.Equal(new object[] { "SELECT 1" }, (object[])salida);
			}
		}

		[Fact]
		public void AS_ApplyUpdates()
		{
			using (KBpEmpre kb = Conectar())
			{
				Assert.Equal(0, Aplicar(kb, "Aplicar", 1, 2));

				// Aquí la caída llega como tiempo vencido: el delta, que el servidor pudo haber
				// aplicado, no se envía otra vez.
				servidor.Reiniciar();
				int errores;
				object owner = null;
				// After the restart the update fails with COMException. Since only the first
				// packet {1, 2} is stored, AS_GetParams, which counts packets, gives 1, showing
				// {3} was never sent again.
				Assert.Throws<COMException>(() => kb.AS_ApplyUpdates("Aplicar", new byte[] { 3 }, 0, out errores, ref owner));
				Assert.Equal(1, kb.AS_GetParams("Aplicar", ref owner));
			}
		}

		[Fact]
		public void AS_GetRecords()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Leer", 1, 2);
				Aplicar(kb, "Leer", 3);
				int registros;
				object parametros = new object[] { "a" }, owner = null;
				// The packets {1, 2} and {3} come back joined as {1, 2, 3}, registros counts
				// packets (2), not bytes, and parametros is replaced by "".
				Assert.Equal(new byte[] { 1, 2, 3 }, kb.AS_GetRecords("Leer", -1, out registros, 0, "", ref parametros, ref owner));
				Assert.Equal(2, registros);
				Assert.Equal("", parametros);
			}
		}

		[Fact]
		public void AS_GetProviderNames()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Nombres2", 1);
				Aplicar(kb, "Nombres1", 1);
				// The provider names are sorted, so Nombres1 precedes Nombres2 whatever the order
				// they were stored in; Contains allows for providers left by other tests.
				Assert.Contains("Nombres1,Nombres2", (string)kb.AS_GetProviderNames());
			}
		}

		[Fact]
		public void AS_DataRequest()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Pedir", 1);
				Assert.Equal(2, kb.AS_DataRequest("Pedir", new object[] { 1, 2 }));
			}
		}

		[Fact]
		public void AS_GetParams()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Parametros", 1);
				Aplicar(kb, "Parametros", 2);
				object owner = null;
				Assert.Equal(2, kb.AS_GetParams("Parametros", ref owner));
			}
		}

		[Fact]
		public void AS_RowRequest()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Fila", 1);
				object owner = null;
				Assert.Equal(new byte[] { 9, 8 }, kb.AS_RowRequest("Fila", new byte[] { 9, 8 }, 0, ref owner));
			}
		}

		[Fact]
		public void AS_Execute()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Ejecutar", 1);
				object parametros = "", owner = null;
				kb.AS_Execute("Ejecutar", "DELETE", ref parametros, ref owner);
				// AS_Execute empties the provider's packet list, so the count drops from 1 to 0.
				Assert.Equal(0, kb.AS_GetParams("Ejecutar", ref owner));
			}
		}

		#endregion

		#region Reglas y errores

		[Fact]
		public void FallaDelServicioLlegaComoCOMExceptionConSuMensaje()
		{
			using (KBpEmpre kb = Conectar())
			{
				object owner = null;
				COMException e = Assert.Throws<COMException>(() => kb.AS_GetParams("NoExiste", ref owner));
				// The FaultException text raised for an unknown provider becomes the COMException
				// message unchanged.
				Assert.Equal("No existe el proveedor NoExiste", e.Message);
			}
		}

		[Fact]
		public void FormasDeLaEntrada()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Formas", 4);
				object salida;
				// DBNull.Value reaches the service as a one-element array holding "", so the
				// result is 1 and salida[2] is "".
				Assert.Equal(1, kb.Generic(DBNull.Value, out salida));
				Assert.Equal("", ((object[])salida)[2]);
				Assert.Equal(1, kb.AS_DataRequest("Formas", DBNull.Value));

				int registros;
				object parametros = 5, owner = null;
				// A count of 1 returns only the first packet {4}. A null CommandText is accepted,
				// and the integer in parametros still comes back as "".
				Assert.Equal(new byte[] { 4 }, kb.AS_GetRecords("Formas", 1, out registros, 0, null, ref parametros, ref owner));
				Assert.Equal("", parametros);

				// A plain string is rejected with InvalidCastException by Generic and
				// AS_DataRequest, but it surfaces as COMException from GenerarRMT.
				Assert.Throws<InvalidCastException>(() => kb.Generic("texto", out salida));
				Assert.Throws<InvalidCastException>(() => kb.AS_DataRequest("Formas", "texto"));
				Assert.Throws<COMException>(() => kb.GenerarRMT("texto"));
			}
		}

		[Fact]
		public void SesionCaidaIniciaSesionDeNuevo()
		{
			using (KBpEmpre kb = Conectar())
			{
				Aplicar(kb, "Caida", 5);
				servidor.Reiniciar();
				int registros;
				object parametros = DBNull.Value, owner = null;
				// The read succeeds after the restart: the session is reopened and the packet {5},
				// kept in static data, is still there.
				Assert.Equal(new byte[] { 5 }, kb.AS_GetRecords("Caida", -1, out registros, 0, "", ref parametros, ref owner));

				// Aquí la caída llega como tiempo vencido: EjecutarSQL inicia sesión de nuevo, pero no
				// reenvía la sentencia, que el servidor pudo haber ejecutado.
				servidor.Reiniciar();
				object salida;
				string error;
				Assert.Throws<COMException>(() => kb.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
				// The second attempt runs on the renewed session, and Generic shows the user "ana"
				// restored by the repeated login.
				Assert.Equal(0, kb.EjecutarSQL(new object[] { "SELECT 2" }, out salida, out error));
				Assert.Equal(new object[] { "SELECT 2" }, (object[])salida);
				kb.Generic(new object[0], out salida);
				Assert.Equal("ana", ((object[])salida)[0]);
			}
		}

		[Fact]
		public void SesionCaidaConIngresoRechazado()
		{
			using (KBpEmpre kb = Conectar(""))
			{
				servidor.Reiniciar();
				object salida;
				string error;
				// The repeated login with the empty user is refused, and its error text surfaces
				// as the COMException message.
				COMException e = Assert.Throws<COMException>(() => kb.EjecutarSQL(new object[] { "SELECT 3" }, out salida, out error));
				Assert.Equal("Falta el usuario", e.Message);
			}
		}

		[Fact]
		public void DisposeCierraElCanal()
		{
			KBpEmpre kb = Conectar();
			kb.Dispose();
			Assert.Throws<COMException>(() => kb.BuscarFechaServidor());
		}

		#endregion
	}
}
