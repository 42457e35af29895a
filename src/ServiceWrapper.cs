using System.ServiceModel;


namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server: valueA is the server's base address,
    /// valueB the name of the service there.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress(valueA.TrimEnd('/') + "/" + valueB);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
