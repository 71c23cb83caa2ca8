using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel of contract T for the app server at the given server and port. The
    /// endpoint is named after the contract.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            // net.tcp because the contract requires sessions; no Windows security is there under
            // Mono, so the binding has none.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", server, port, typeof(T).Name)));
            Channel = factory.CreateChannel();
        }
    }
}
