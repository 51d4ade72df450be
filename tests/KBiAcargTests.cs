/*
 * Each test logs in through Entrar and then checks return values, out values and COMException
 * messages. The fields salida, error and owner are shared out and ref targets for those calls.
 * CortarEnlace kills the server process and starts a new one on the same port. The new process has
 * fresh session state, so a test can check what a call does over a dropped link and whether the
 * login gets replayed. The first region checks each job's normal result. The second region checks
 * reconnection, dropped links, server faults and how arguments are converted before they are sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KBiAcargBD;
using Xunit;

namespace KBiAcargBD.Tests
{
    /// <summary>
    /// Each test starts the stand-in server (stubs/KBiAcargServer) on a free loopback port and
    /// drives KBiAcarg as a COM client would: Set_Appserver, ProgramLogin, then the call. The
    /// server runs in its own process: Mono's ServiceHost can crash the process that closes it.
    /// </summary>
    public class KBiAcargTests : IDisposable
    {
        const string Modulo = "KBiAcarg";
        /// <summary>
        /// This is the text expected after the exception type's full name in the COMException
        /// message when a link has dropped.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly int puerto;
        Process servidor;
        readonly KBiAcarg kbi = new KBiAcarg();
        object salida;
        string error;
        /// <summary>
        /// owner starts as null in each test and carries between AS_ calls by ref.
        /// </summary>
        object owner;

        public KBiAcargTests()
        {
            // Binding to port 0 lets the OS choose a free port. The listener is stopped so that
            // the server process can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Arrancar();
            kbi.Set_Appserver("localhost:" + puerto, Modulo);
        }

        public void Dispose()
        {
            kbi.Dispose();
            // The server waits for Enter on a stdin pipe that the test holds open, so it is ended
            // with Kill after the client is disposed.
            servidor.Kill();
        }

        /// <summary>
        /// Starts the server and waits for the line it prints once it listens.
        /// </summary>
        void Arrancar()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KBiAcargServer.exe");
            // The arguments are the port and the module, in the same order that the server's Main
            // reads them.
            servidor = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + puerto + " " + Modulo)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            // The server prints its first line only after host.Open, so once that line is read the
            // port is listening.
            servidor.StandardOutput.ReadLine();
            StreamReader lineas = servidor.StandardOutput;
            // This drains the rest of the output, one line per call, so the pipe cannot fill up
            // and block the server.
            new System.Threading.Thread(() => lineas.ReadToEnd()).Start();
        }

        void Entrar()
        {
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
        }

        /// <summary>
        /// Stops the server and starts it again on the same port: the old channel's link is gone.
        /// </summary>
        void CortarEnlace()
        {
            // WaitForExit makes the old process release the port before the new one binds it.
            servidor.Kill();
            servidor.WaitForExit();
            Arrancar();
        }

        #region "Trabajos"

        [Fact]
        public void Set_Appserver_conecta_con_el_servidor_y_modulo_indicados()
        {
            // No login has been made. The server's "debe iniciar sesión primero" fault coming back
            // shows the call reached the right port and module.
            COMException ex = Assert.Throws<COMException>(() => kbi.GenerarRMT(new object[] { "x" }));
            Assert.Equal("GenerarRMT: debe iniciar sesión primero", ex.Message);
        }

        [Fact]
        public void ProgramLogin_acepta_al_usuario_y_rechaza_el_usuario_vacio()
        {
            // An empty user returns 1 with the server's message. The accepted login that follows
            // must then clear error.
            Assert.Equal(1, kbi.ProgramLogin(new object[] { "", "clave" }, out salida, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
            Entrar();
            Assert.Equal("", error);
            Assert.Equal(new object[] { "Bienvenido ana" }, salida);
        }

        [Fact]
        public void Generic_devuelve_la_salida_del_servidor()
        {
            Entrar();
            Assert.Equal(2, kbi.Generic(new object[] { "consulta", 7 }, out salida));
            // The output is user, company and program, followed by the input. The return is the
            // input count: { "consulta", 7 } gives 2.
            Assert.Equal(new object[] { "ana", "", "", "consulta", 7 }, salida);
        }

        [Fact]
        public void BuscarFechaServidor_devuelve_la_fecha_del_servidor()
        {
            // The server runs on this machine, so its date falls within a minute of the local
            // time.
            Assert.InRange(kbi.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_y_AsignaEmpresa_quedan_en_la_sesion()
        {
            Entrar();
            kbi.ActualizarSalidas("NM001");
            kbi.AsignaEmpresa(new object[] { "EMP01" });
            kbi.Generic(new object[0], out salida);
            // The program code and company set by the two earlier calls stay in the session and
            // show up in Generic's output.
            Assert.Equal(new object[] { "ana", "EMP01", "NM001" }, salida);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_arma_una_ruta_por_programa()
        {
            Entrar();
            kbi.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-v", "ADM", "ana", out salida);
            // Each path is the program folder, then the user type, then the code, then a space and
            // the parameters. For example, "programas/ADM/NM001 -v".
            Assert.Equal(new object[] { "programas/ADM/NM001 -v", "programas/ADM/NM002 -v" }, salida);
        }

        [Fact]
        public void GenerarRMT_devuelve_el_resultado_del_servidor()
        {
            Entrar();
            // Only non-empty items are counted: "2026" and "12" count, "" does not, giving 2.
            Assert.Equal(2, kbi.GenerarRMT(new object[] { "2026", "12", "" }));
        }

        [Fact]
        public void EjecutarSQL_devuelve_salida_o_el_error_del_servidor()
        {
            Entrar();
            Assert.Equal(0, kbi.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, salida);
            // An empty SQL statement returns 1 with the error text instead of throwing.
            Assert.Equal(1, kbi.EjecutarSQL(new object[] { "" }, out salida, out error));
            Assert.Equal("La sentencia SQL está vacía", error);
        }

        [Fact]
        public void AS_ApplyUpdates_AS_GetRecords_y_AS_GetParams_guardan_y_devuelven_los_datos()
        {
            Entrar();
            int cuenta;
            // The server returns null here; the test expects it to reach the client as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates("dsp", new object[] { "ana", "luis" }, -1, out cuenta, ref owner));
            Assert.Equal(0, cuenta);
            object parametros = new object[] { 5, "x" };
            // AS_GetRecords returns the stored delta and counts its two rows. It also stores
            // "SELECT *" and the parameters, which AS_GetParams then returns, putting the command
            // text into owner.
            Assert.Equal(new object[] { "ana", "luis" }, kbi.AS_GetRecords("dsp", -1, out cuenta, 0, "SELECT *", ref parametros, ref owner));
            Assert.Equal(2, cuenta);
            Assert.Equal(new object[] { 5, "x" }, kbi.AS_GetParams("dsp", ref owner));
            Assert.Equal("SELECT *", owner);
            // Only "dsp" has been used in this session, so it is the only provider name.
            Assert.Equal("dsp", kbi.AS_GetProviderNames());
        }

        [Fact]
        public void AS_DataRequest_y_AS_RowRequest_responden_con_sus_datos()
        {
            Entrar();
            // The reply is the provider name, a colon and the data joined with commas: "dsp:a,1".
            Assert.Equal("dsp:a,1", kbi.AS_DataRequest("dsp", new object[] { "a", 1 }));
            // The reply is the request type followed by the row.
            Assert.Equal(new object[] { 2, new object[] { "ana" } }, kbi.AS_RowRequest("dsp", new object[] { "ana" }, 2, ref owner));
        }

        [Fact]
        public void AS_Execute_envia_el_comando_y_sus_parametros()
        {
            Entrar();
            object parametros = new object[] { 5 };
            kbi.AS_Execute("dsp", "DELETE", ref parametros, ref owner);
            Assert.Equal("DELETE", owner);
            // parametros must come back unchanged from the round trip.
            Assert.Equal(new object[] { 5 }, parametros);
        }

        [Fact]
        public void Dispose_cierra_el_canal()
        {
            kbi.Dispose();
            // After Dispose, even a call that needs no login fails, with a message that names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => kbi.BuscarFechaServidor()).Message);
        }

        #endregion

        #region "Reconexión y errores"

        /// <summary>
        /// Under Mono a dropped link gives a TimeoutException. These calls rebuild the channel and
        /// replay the login; only AS_GetRecords sends the call again, the others may have been done.
        /// </summary>
        [Fact]
        public void Las_llamadas_con_reintento_reconectan_y_repiten_el_login()
        {
            Entrar();
            int cuenta;
            object parametros = "";
            CortarEnlace();
            // The first call after the drop fails with the exception's type name, two spaces and
            // the inactivity text. The next call succeeds, and "ana" in its output shows that the
            // login was replayed on the new session.
            Assert.Equal(typeof(TimeoutException).FullName + "  " + Inactividad,
                Assert.Throws<COMException>(() => kbi.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error)).Message);
            Assert.Equal(0, kbi.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new object[] { "ana", "", "SELECT 1" }, salida);
            CortarEnlace();
            // The same pattern applies here: the first call fails and the next one, on the rebuilt
            // channel, returns DBNull.Value.
            Assert.Throws<COMException>(() => kbi.AS_ApplyUpdates("dsp", new object[] { 1 }, -1, out cuenta, ref owner));
            Assert.Equal(DBNull.Value, kbi.AS_ApplyUpdates("dsp", new object[] { 1 }, -1, out cuenta, ref owner));
            CortarEnlace();
            // This call succeeds on the first try. The restarted server has no delta for "dsp", so
            // it returns null.
            Assert.Null(kbi.AS_GetRecords("dsp", -1, out cuenta, 0, "", ref parametros, ref owner));
        }

        /// <summary>
        /// Under Mono the first call over a dropped link fails with a TimeoutException.
        /// </summary>
        [Fact]
        public void Las_llamadas_sin_reintento_informan_la_caida_del_enlace()
        {
            object parametros = "";
            // These calls do not retry. Each case gets a new channel and a login before the link
            // is dropped, so only the call under test meets the dropped link.
            Action[] llamadas =
            {
                () => kbi.Generic(DBNull.Value, out salida),
                () => kbi.BuscarFechaServidor(),
                () => kbi.AS_Execute("dsp", "X", ref parametros, ref owner),
                () => kbi.AS_DataRequest("dsp", DBNull.Value),
            };
            // This separator goes between the exception's type name and the text. Index i matches
            // the call at the same index in llamadas.
            string[] separadores = { "", "  ", "", "" };
            for (int i = 0; i < llamadas.Length; i++)
            {
                kbi.Dispose();
                kbi.Set_Appserver("localhost:" + puerto, Modulo);
                Entrar();
                CortarEnlace();
                Assert.Equal(typeof(TimeoutException).FullName + separadores[i] + Inactividad,
                    Assert.Throws<COMException>(llamadas[i]).Message);
            }
        }

        [Fact]
        public void ProgramLogin_sin_enlace_devuelve_cero_y_el_texto_de_la_excepcion()
        {
            Entrar();
            CortarEnlace();
            // Over a dropped link, the login returns 0, puts 0 in salida and puts the exception's
            // own message in error.
            Assert.Equal(0, kbi.ProgramLogin(new object[] { "ana", "clave" }, out salida, out error));
            Assert.Equal(0, salida);
            Assert.Equal("The operation has timed out.", error);
        }

        [Fact]
        public void Una_falla_del_servidor_llega_como_COMException_con_su_texto()
        {
            Entrar();
            // The server's fault text arrives unchanged as the COMException's message.
            Assert.Equal("AsignaEmpresa: falta la empresa",
                Assert.Throws<COMException>(() => kbi.AsignaEmpresa(new object[] { "" })).Message);
        }

        [Fact]
        public void Los_argumentos_siguen_las_reglas_de_KBiAcarg()
        {
            Entrar();
            // DBNull.Value is sent as one empty string. The output therefore ends with "" and the
            // count is 1.
            Assert.Equal(1, kbi.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "ana", "", "", "" }, salida);
            // DBNull.Value as data leaves only the provider name and the colon.
            Assert.Equal("dsp:", kbi.AS_DataRequest("dsp", DBNull.Value));
            int cuenta;
            object parametros = 5;
            // A scalar 5 arrives at the server as { 5 } and a null command text arrives as "". The
            // test expects parametros to come back as "".
            kbi.AS_GetRecords("dsp", -1, out cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { 5 }, kbi.AS_GetParams("dsp", ref owner));
            Assert.Equal("", owner);
            parametros = DBNull.Value;
            // DBNull.Value as parameters is stored as { "" }.
            kbi.AS_GetRecords("dsp", -1, out cuenta, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { "" }, kbi.AS_GetParams("dsp", ref owner));
        }

        #endregion
    }
}
