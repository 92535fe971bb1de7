/*
 * Runs one session against the application server, using the host, port, user and password from
 * the command line. A login result of 0 unlocks the remaining calls. Those calls print the server
 * date, store a three-byte delta under the provider "Ejemplo", read everything back and list the
 * provider names. The object is disposed whether or not the login succeeded.
 */
using System;
using KBpEmpreBD;

namespace Ejemplo
{
	// Hace una vez lo que hace un cliente COM: mono Ejemplo.exe HOST PUERTO USUARIO CLAVE
	static class Program
	{
		static void Main(string[] args)
		{
			KBpEmpre kb = new KBpEmpre();
			kb.Set_Appserver(args[0], args[1]);
			object salida;
			string error;
			int resultado = kb.ProgramLogin(new object[] { args[2], args[3] }, out salida, out error);
			Console.WriteLine("ProgramLogin: " + resultado + " " + error);
			if (resultado == 0)
			{
				Console.WriteLine("Fecha del servidor: " + kb.BuscarFechaServidor());
				int errores;
				object owner = null, parametros = DBNull.Value;
				kb.AS_ApplyUpdates("Ejemplo", new byte[] { 1, 2, 3 }, 0, out errores, ref owner);
				int registros;
				// A count of -1 asks for every packet stored for the provider, and the tests show
				// them concatenated into one byte array; the result comes back as object, hence
				// the cast.
				byte[] datos = (byte[])kb.AS_GetRecords("Ejemplo", -1, out registros, 0, "", ref parametros, ref owner);
				Console.WriteLine("Registros: " + registros + " {" + string.Join(", ", datos) + "}");
				Console.WriteLine("Proveedores: " + kb.AS_GetProviderNames());
			}
			// After Dispose the channel is closed, and any further call on kb throws COMException.
			kb.Dispose();
		}
	}
}
