using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Abre el canal hacia el servicio WCF del servidor de aplicaciones, por net.tcp y con sesion,
    /// como lo pide el contrato (SessionMode.Required).
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        /// <summary>
        /// servidor es el equipo y su puerto (por ejemplo localhost:8523), servicio el nombre del
        /// servicio (por ejemplo KAcPuetrWCF).
        /// </summary>
        public ServiceWrapper(string servidor, string servicio)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + servidor + "/" + servicio);
            channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }

        /// <summary>
        /// Canal del contrato T que usan todas las llamadas.
        /// </summary>
        public T Channel
        {
            get { return channel; }
        }
    }
}
