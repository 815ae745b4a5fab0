using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmRetafBD.Tests
{
    /// <summary>
    /// xUnit creates one ActiveServer for this class, and all of its tests share it and its port.
    /// </summary>
    public class CallTests : IClassFixture<ActiveServer>
    {
        readonly ActiveServer server;

        public CallTests(ActiveServer server) => this.server = server;

        [Fact]
        public void Login_accepts_the_server_user_and_returns_1_with_the_refusal_otherwise()
        {
            using var client = new KNmRetaf();
            client.Set_Appserver("localhost", server.Port);
            Assert.Equal(1, client.ProgramLogin(new object[] { Server.User, "mala" }, out _, out var refusal));
            Assert.NotEmpty(refusal);
            Assert.Equal(0, client.ProgramLogin(new object[] { Server.User, Server.Password }, out var data, out var error));
            Assert.Equal(new object[] { Server.User }, data);
            Assert.Equal("", error);
        }

        [Fact]
        public void Login_with_no_server_listening_returns_0_with_the_error_text()
        {
            // Binding port 0 gets a free port, and stopping the listener right away leaves nothing
            // listening there.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();
            using var client = new KNmRetaf();
            client.Set_Appserver("localhost", port);
            // A failed connection still returns 0, so callers must test the error text as well.
            // Here the text is expected to name the port.
            Assert.Equal(0, client.ProgramLogin(new object[] { Server.User, Server.Password }, out _, out var error));
            Assert.Contains(port, error);
        }

        [Fact]
        public void ApplyUpdates_gives_DBNull_and_GetRecords_reads_the_rows_back_with_Params_as_empty_string()
        {
            using var client = server.Connect();
            object owner = null;
            var delta = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("Records", delta, 0, out var errors, ref owner));
            Assert.Equal(0, errors);
            object parameters = new object[] { "p" };
            var rows = client.AS_GetRecords("Records", -1, out var count, 0, null, ref parameters, ref owner);
            Assert.Equal(delta, rows);
            Assert.Equal(2, count);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ApplyUpdates_that_times_out_is_not_sent_again()
        {
            var client = server.Connect();
            // Reads the client's private channel field "com" to shorten its timeout to one second.
            var channel = (IContextChannel)typeof(KNmRetaf).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            object owner = null, parameters = "";
            // While the server's rows are locked, the call is read but not answered in time.
            lock (typeof(BridgeServer.BridgeService).GetField("Rows", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                Assert.Throws<COMException>(() => client.AS_ApplyUpdates("Late", new object[] { new object[] { 1 } }, 0, out _, ref owner));
            }
            // Once the lock is released, the server finishes the blocked call and stores the row.
            // The pause gives it time to do so.
            Thread.Sleep(500);
            // Exactly one row under "Late" shows that the timed-out call was not sent a second
            // time.
            Assert.Single((object[])server.Connect().AS_GetRecords("Late", -1, out _, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void Provider_metadata_requests_and_commands_reach_the_provider()
        {
            using var client = server.Connect();
            object owner = null, parameters = new object[] { "id", 8 };
            client.AS_Execute("Meta", "SELECT 1", ref parameters, ref owner);
            Assert.Equal("SELECT 1", owner);
            Assert.Equal(parameters, client.AS_GetParams("Meta", ref owner));
            // AS_RowRequest needs "Meta" to exist in the rows, so this call has to come first.
            // Rows are matched on their first element, so the row value 8 picks out { 8, "y" }.
            client.AS_ApplyUpdates("Meta", new object[] { new object[] { 7, "x" }, new object[] { 8, "y" } }, 0, out _, ref owner);
            Assert.Contains("Meta", ((string)client.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { new object[] { 8, "y" } }, client.AS_RowRequest("Meta", 8, 0, ref owner));
        }

        [Fact]
        public void DataRequest_sends_DBNull_as_one_empty_string_and_a_non_array_fails_its_cast()
        {
            using var client = server.Connect();
            Assert.Equal(new object[] { "" }, client.AS_DataRequest("Meta", DBNull.Value));
            // The expected InvalidCastException is a client-side error, not a COMException.
            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("Meta", "x"));
        }

        [Fact]
        public void Generic_and_EjecutarSQL_return_the_server_answer()
        {
            using var client = server.Connect();
            Assert.Equal(2, client.Generic(new object[] { "a", "b" }, out var genericOut));
            Assert.Equal(new object[] { "a", "b" }, genericOut);
            Assert.Equal(0, client.EjecutarSQL(new object[] { "UPDATE t" }, out var sqlOut, out var sqlError));
            Assert.Equal(new object[] { "UPDATE t" }, sqlOut);
            Assert.Equal("", sqlError);
        }

        [Fact]
        public void Program_calls_reach_the_server()
        {
            using var client = server.Connect();
            // Client and server share a clock, so a one-minute margin is enough.
            Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // These void calls only print on the server. The test passes if no exception is
            // raised.
            client.ActualizarSalidas("NM01");
            client.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "", "U", Server.User, out var paths);
            Assert.Equal(new object[] { "NM01.exe", "NM02.exe" }, paths);
            Assert.Equal(3, client.GenerarRMT(new object[] { 1, 2, 3 }));
            client.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void Server_faults_reach_the_client_as_COMException_with_the_server_text_alone()
        {
            using var client = new KNmRetaf();
            client.Set_Appserver("localhost", server.Port);
            var beforeLogin = Assert.Throws<COMException>(() => client.GenerarRMT(new object[0]));
            Assert.Equal("No session is open: log in first", beforeLogin.Message);
            client.ProgramLogin(new object[] { Server.User, Server.Password }, out _, out _);
            object parameters = "", owner = null;
            var unknown = Assert.Throws<COMException>(() => client.AS_GetRecords("Nadie", -1, out _, 0, "", ref parameters, ref owner));
            Assert.Equal("Unknown provider Nadie", unknown.Message);
        }

        [Fact]
        public void Dispose_releases_the_connection()
        {
            var client = server.Connect();
            client.Dispose();
            // After Dispose, a call is expected to fail with COMException and not reopen the
            // connection.
            Assert.Throws<COMException>(() => client.BuscarFechaServidor());
        }
    }
}
