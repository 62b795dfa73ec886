using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the client channel of contract T for the service valueB at the host and port valueA,
    /// over net.tcp without security. The channel is not opened here: its first call opens it.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
