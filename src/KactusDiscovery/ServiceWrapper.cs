using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session-bound net.tcp channel of contract T to the application server at host
    /// valueA, port valueB; the service is addressed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress($"net.tcp://{valueA}:{valueB}/{typeof(T).Name}"));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
