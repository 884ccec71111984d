using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the session channel that KNmRPrsA sends through: net.tcp://{host and port}/{service}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string server, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + "/" + service));
            Channel = factory.CreateChannel();
        }
    }
}
