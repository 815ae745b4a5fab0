using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KNmRetafBD.Tests
{
    /// <summary>
    /// Each test lets the stand-in drop its idle session before the call. A client whose call failed
    /// is not disposed: its channel stays Opened on a broken connection, so Close would throw.
    /// </summary>
    public class ReconnectTests : IClassFixture<IdleServer>
    {
        /// <summary>
        /// Every call that does not reconnect is expected to put this text after the exception type
        /// name.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly IdleServer server;

        public ReconnectTests(IdleServer server) => this.server = server;

        /// <summary>
        /// Returns a logged-in client whose session has already been dropped: 2000 ms against the
        /// one-second idle limit.
        /// </summary>
        KNmRetaf Dropped()
        {
            var client = server.Connect();
            Thread.Sleep(2000);
            return client;
        }

        [Fact]
        public void GetRecords_reconnects_and_returns_the_rows_for_DBNull_Params()
        {
            using var client = server.Connect();
            object owner = null, parameters = DBNull.Value;
            client.AS_ApplyUpdates("Idle", new object[] { new object[] { 1 } }, 0, out _, ref owner);
            Thread.Sleep(2000);
            // The row written before the drop comes back, so the call reconnected and retried with
            // DBNull as Params.
            Assert.Equal(new object[] { new object[] { 1 } }, client.AS_GetRecords("Idle", -1, out _, 0, "", ref parameters, ref owner));
        }

        [Fact]
        public void Reconnect_throws_the_text_of_a_refused_login_replay()
        {
            var client = server.Connect();
            // The refused login is stored anyway. The reconnect replays it, the replay is refused
            // again, and the call then throws with the refusal text.
            Assert.Equal(1, client.ProgramLogin(new object[] { Server.User, "mala" }, out _, out var refusal));
            Thread.Sleep(2000);
            var e = Assert.Throws<COMException>(() => client.AS_GetProviderNames());
            Assert.Equal(refusal, e.Message);
        }

        [Fact]
        public void EjecutarSQL_reconnects_and_returns_the_answer()
        {
            using var client = Dropped();
            Assert.Equal(0, client.EjecutarSQL(new object[] { "UPDATE t" }, out var data, out _));
            Assert.Equal(new object[] { "UPDATE t" }, data);
        }

        [Fact]
        public void Generic_reports_the_type_name_then_the_inactivity_message()
        {
            var client = Dropped();
            var e = Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out _));
            // No separator between the type name and the text.
            Assert.Matches($@"^System\.[\w.]+Exception{Inactivity}$", e.Message);
        }

        [Fact]
        public void Execute_does_not_reconnect()
        {
            var client = Dropped();
            object parameters = null, owner = null;
            // AS_Execute is expected to throw rather than log in again.
            Assert.Throws<COMException>(() => client.AS_Execute("Idle", "", ref parameters, ref owner));
        }

        [Fact]
        public void BuscarFechaServidor_puts_two_spaces_between_type_name_and_message()
        {
            var client = Dropped();
            var e = Assert.Throws<COMException>(() => client.BuscarFechaServidor());
            // Here exactly two spaces separate the type name from the text.
            Assert.Matches($@"^System\.[\w.]+Exception  {Inactivity}$", e.Message);
        }
    }
}
