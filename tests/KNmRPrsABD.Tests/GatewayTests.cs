using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace KNmRPrsABD.Tests
{
    /// <summary>
    /// Each test plays the desktop host against the stand-in application server, started here on a
    /// free loopback port: Set_Appserver, ProgramLogin, then the job.
    /// </summary>
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// Text that the gateway puts at the end of its error message when a call other than the
        /// AS_ ones finds the connection lost.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Picked before the constructor runs, so the server and the gateway's address use the same
        /// port.
        /// </summary>
        readonly int port = FreePort();
        /// <summary>
        /// Not readonly because the connection tests stop it and put a new one on the same port,
        /// and Dispose must stop that last one.
        /// </summary>
        AppServer.Program server;
        readonly KNmRPrsA gateway = new KNmRPrsA();

        public GatewayTests()
        {
            server = new AppServer.Program(port);
            gateway.Set_Appserver("127.0.0.1:" + port, "KNmRPrsAWCF");
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Binding port 0 lets the operating system pick an unused loopback port; it is read back
        /// and released so the caller can bind it next.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        void Login()
        {
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
        }

        [Fact]
        public void Dispose_closes_the_channel()
        {
            Login();
            Assert.IsType<DateTime>(gateway.BuscarFechaServidor());
            // After Dispose the closed channel comes back as a COMException whose message names
            // ObjectDisposedException, not as that exception itself.
            gateway.Dispose();
            COMException e = Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
            Assert.Contains(nameof(ObjectDisposedException), e.Message);
        }

        [Fact]
        public void ProgramLogin_returns_the_code_output_and_text_of_the_service()
        {
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "clave" }, out object output, out string error));
            Assert.Equal(new object[] { "Usuario ana autenticado" }, output);
            Assert.Equal("", error);

            Assert.Equal(1, gateway.ProgramLogin(new object[] { "", "clave" }, out _, out error));
            Assert.Equal("Usuario no válido", error);
        }

        [Fact]
        public void Data_provider_calls_reach_the_session()
        {
            Login();
            object ownerData = null;
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("dspEmpleados", new object[] { "1001", "Ana" }, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);

            // DBNull.Value stands for no parameters; after the call the ref value comes back as an
            // empty string, not DBNull.
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { "1001", "Ana" }, gateway.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            Assert.Equal("dspEmpleados", gateway.AS_GetProviderNames());
            Assert.Equal("dspEmpleados", gateway.AS_GetParams("dspEmpleados", ref ownerData));
            Assert.Equal(new object[] { "" }, gateway.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Equal(new object[] { "1001" }, gateway.AS_RowRequest("dspEmpleados", new object[] { "1001" }, 1, ref ownerData));
            gateway.AS_Execute("dspEmpleados", "DELETE FROM EMPLEADOS WHERE ID = :ID", ref parameters, ref ownerData);
            Assert.Equal("DELETE FROM EMPLEADOS WHERE ID = :ID", ownerData);
        }

        [Fact]
        public void AS_calls_log_in_again_on_a_new_channel_after_a_lost_connection()
        {
            Login();
            gateway.AsignaEmpresa(new object[] { "EMPRESA01" });
            object ownerData = null;
            gateway.AS_ApplyUpdates("dspEmpleados", new object[] { "1001" }, 0, out _, ref ownerData);
            // Stopping the server closes the gateway's connection, and the new server on the same
            // port starts sessions with no user, company or deltas.
            server.Stop();
            server = new AppServer.Program(port);

            object parameters = new object[] { "1001" };
            // This succeeds only if the gateway reconnects and logs in again, since a new session
            // faults without a user; null and 0 show the earlier delta went with the old session.
            Assert.Null(gateway.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(0, recsOut);
            gateway.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out object output, out _);
            Assert.Equal("EMPRESA01", ((object[])output)[1]);
        }

        [Fact]
        public void Generic_turns_DBNull_into_an_empty_string()
        {
            Login();
            Assert.Equal(2, gateway.Generic(new object[] { "NOMINA", 7 }, out object output));
            Assert.Equal(new object[] { "NOMINA", 7 }, output);
            // DBNull.Value becomes a one-element array holding an empty string, so the echoed
            // length is 1.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out output));
            Assert.Equal(new object[] { "" }, output);
        }

        [Fact]
        public void BuscarFechaServidor_returns_the_server_clock()
        {
            Login();
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void Runtime_calls_answer_for_the_programs_given()
        {
            Login();
            gateway.BuscarPathProgramaArreglo(new object[] { "NOMINA", "PERSONAL" }, "", "ADM", "ana", out object paths);
            Assert.Collection((object[])paths,
                path => Assert.EndsWith("NOMINA.exe", (string)path),
                path => Assert.EndsWith("PERSONAL.exe", (string)path));
            Assert.Equal(3, gateway.GenerarRMT(new object[] { "NOMINA", "2026", "12" }));
            gateway.ActualizarSalidas("NOMINA");
        }

        [Fact]
        public void EjecutarSQL_runs_for_the_company_of_the_session()
        {
            Login();
            gateway.AsignaEmpresa(new object[] { "EMPRESA01" });
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out object output, out string error));
            Assert.Equal(new object[] { "SELECT COUNT(*) FROM EMPLEADOS", "EMPRESA01" }, output);
            Assert.Equal("", error);
        }

        [Fact]
        public void Progreso_reports_the_process_that_Procesar_started()
        {
            Login();
            // Procesar keeps its input in the session and Progreso reports the first element as
            // finished; without Procesar first, Progreso would return 1 with an error text.
            Assert.Equal(0, gateway.Procesar(new object[] { "LIQUIDACION" }, out object started, out _));
            Assert.Equal(new object[] { "Iniciado" }, started);
            Assert.Equal(0, gateway.Progreso(new object[] { "LIQUIDACION" }, out object progress, out _));
            Assert.Equal(new object[] { "LIQUIDACION", "Terminado" }, progress);
        }

        [Fact]
        public void A_service_fault_reaches_the_caller_with_its_text()
        {
            // No login comes first, so the session's FaultException text must arrive unchanged as
            // the COMException message.
            COMException e = Assert.Throws<COMException>(() => gateway.AS_GetProviderNames());
            Assert.Equal("La sesión no tiene un usuario autenticado", e.Message);
        }

        [Fact]
        public void A_lost_connection_outside_the_AS_calls_reaches_the_caller_and_the_faulted_channel_is_aborted()
        {
            Login();
            server.Stop();
            server = new AppServer.Program(port);

            // Unlike the AS_ calls, Generic does not reconnect, so the lost connection surfaces as
            // a COMException ending with the inactivity text.
            Assert.EndsWith(Inactivity, Assert.Throws<COMException>(() => gateway.Generic(DBNull.Value, out _)).Message);
            object parameters = null, ownerData = null;
            // The test name holds that the faulted channel is aborted; here it checks only that
            // the next AS_ call also throws and that Dispose afterwards does not.
            Assert.Throws<COMException>(() => gateway.AS_Execute("dspEmpleados", "", ref parameters, ref ownerData));
            gateway.Dispose();
        }
    }

    /// <summary>
    /// Against a listener that accepts and never answers, the binding's default timeouts end the
    /// calls after about a minute; ProgramLogin and Procesar then return 0 with the text, and a
    /// reconnect whose login times out raises it.
    /// </summary>
    public class TimeoutTests
    {
        [Fact]
        public async Task ProgramLogin_and_Procesar_return_0_with_the_text_on_a_timeout_and_a_reconnect_raises_it()
        {
            int port = GatewayTests.FreePort();
            string server = "127.0.0.1:" + port;
            // The reconnect gateway logs in against a working server first, so that its later AS_
            // call has a session to restore.
            AppServer.Program appServer = new AppServer.Program(port);
            KNmRPrsA login = new KNmRPrsA(), process = new KNmRPrsA(), reconnect = new KNmRPrsA();
            reconnect.Set_Appserver(server, "KNmRPrsAWCF");
            Assert.Equal(0, reconnect.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
            appServer.Stop();
            // The stopped server's port goes to a listener that never accepts, so the operating
            // system queues the connections but no framing reply ever comes.
            TcpListener silent = new TcpListener(IPAddress.Loopback, port);
            silent.Start();
            login.Set_Appserver(server, "KNmRPrsAWCF");
            process.Set_Appserver(server, "KNmRPrsAWCF");

            // The three calls run in parallel so the test waits about one timeout instead of
            // three; the reconnect gateway's AS_ call must log in again, and that login times out
            // and raises.
            Task reconnectTask = Task.Run(() => Assert.Throws<COMException>(() => reconnect.AS_GetProviderNames()));
            Task<(int, object, string)> loginTask = Task.Run(() => (login.ProgramLogin(new object[] { "ana", "clave" }, out object output, out string error), output, error));
            Task<(int, object, string)> processTask = Task.Run(() => (process.Procesar(new object[] { "LIQUIDACION" }, out object output, out string error), output, error));
            foreach ((int result, object output, string error) in await Task.WhenAll(loginTask, processTask))
            {
                Assert.Equal(0, result);
                // On a timeout the output is the number 0, not null, and the error text is filled
                // in while the result stays 0.
                Assert.Equal(0, output);
                Assert.False(string.IsNullOrEmpty(error));
            }
            await reconnectTask;
            silent.Stop();
        }
    }
}
