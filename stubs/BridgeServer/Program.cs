// Stand-in for the remote application server: listens on 127.0.0.1 for the net.tcp channel that
// ServiceWrapper<IBridgeService> opens, reads the .NET Message Framing records with one binary
// session encoder per connection, and hands each request to that session's BridgeService by its
// Action. Start: dotnet run --project stubs/BridgeServer -- <port> <user> <password> [idle-seconds]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace BridgeServer
{
    public static class Program
    {
        const string Ns = "http://kactus";
        static readonly Dictionary<string, MethodInfo> Operations = typeof(IBridgeService).GetMethods()
            .ToDictionary(m => m.GetCustomAttribute<OperationContractAttribute>().Action);

        public static void Main(string[] args)
        {
            Listen(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 600);
            Console.WriteLine($"Listening on 127.0.0.1:{args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Accepts connections in the background, one session each, until the listener stops.</summary>
        public static TcpListener Listen(int port, string user, string password, int idleSeconds)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Start(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
                    Start(() => Serve(client, new BridgeService(user, password), idleSeconds));
                }
            });
            return listener;
        }

        static void Start(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        static void Serve(TcpClient client, BridgeService service, int idleSeconds)
        {
            using (client)
            {
                var stream = client.GetStream();
                stream.ReadTimeout = idleSeconds * 1000;
                var encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                var buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                try
                {
                    while (true)
                    {
                        switch (stream.ReadByte())
                        {
                            case 0x00: Read(stream, 2); break;                 // version
                            case 0x01: case 0x03: Read(stream, 1); break;      // mode, known encoding
                            case 0x02: Read(stream, ReadSize(stream)); break;  // via
                            case 0x0C: stream.WriteByte(0x0B); break;          // preamble end
                            case 0x06:                                         // sized envelope
                                var request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                                var reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply.Array, reply.Offset, reply.Count);
                                break;
                            case 0x07: stream.WriteByte(0x07); return;         // end
                            default: return;                                   // closed by the client
                        }
                    }
                }
                catch (IOException)
                {
                    // No message for idleSeconds, or the connection broke: the session is dropped.
                }
            }
        }

        static Message Dispatch(BridgeService service, Message request)
        {
            var method = Operations[request.Headers.Action];
            var parameters = method.GetParameters();
            var args = new object[parameters.Length];
            Message reply;
            try
            {
                using (var body = request.GetReaderAtBodyContents())
                {
                    body.ReadStartElement(method.Name, Ns);
                    foreach (var p in parameters.Where(p => !p.IsOut))
                    {
                        args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(body);
                    }
                }
                service.Enter(method.Name);
                var result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction,
                    new ReplyBody(method, result, args));
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException ? e.InnerException : e;
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver"), error.Message,
                    "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name) =>
            new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });

        class ReplyBody : BodyWriter
        {
            readonly MethodInfo method;
            readonly object result;
            readonly object[] args;

            public ReplyBody(MethodInfo method, object result, object[] args) : base(true)
            {
                this.method = method;
                this.result = result;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(method.Name + "Response", Ns);
                if (method.ReturnType != typeof(void))
                {
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                }
                foreach (var p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                {
                    Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                }
                writer.WriteEndElement();
            }
        }

        static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        /// <summary>7-bit variable-length size, low bits first.</summary>
        static int ReadSize(Stream stream)
        {
            int size = 0, shift = 0, b;
            do
            {
                b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                size |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return size;
        }

        static void WriteSize(Stream stream, int size)
        {
            while (size >= 0x80)
            {
                stream.WriteByte((byte)(size | 0x80));
                size >>= 7;
            }
            stream.WriteByte((byte)size);
        }
    }
}
