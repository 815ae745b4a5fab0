using System;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace KNmRetafBD.Tests
{
    /// <summary>The stand-in application server on a free loopback port, stopped after the tests.</summary>
    public abstract class Server : IDisposable
    {
        public const string User = "ana", Password = "secreto";
        readonly TcpListener listener;

        protected Server(int idleSeconds)
        {
            listener = BridgeServer.Program.Listen(0, User, Password, idleSeconds);
        }

        public string Port => ((IPEndPoint)listener.LocalEndpoint).Port.ToString();

        /// <summary>What the COM client does first: create, point at the server and log in.</summary>
        public KNmRetaf Connect()
        {
            var client = new KNmRetaf();
            client.Set_Appserver("localhost", Port);
            Assert.Equal(0, client.ProgramLogin(new object[] { User, Password }, out _, out _));
            return client;
        }

        public void Dispose() => listener.Stop();
    }

    public class ActiveServer : Server
    {
        public ActiveServer() : base(600) { }
    }

    public class IdleServer : Server
    {
        public IdleServer() : base(1) { }
    }
}
