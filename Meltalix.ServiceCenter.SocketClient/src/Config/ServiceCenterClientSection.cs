namespace Meltalix.ServiceCenter.SocketClient.Config
{
    using System.Configuration;

    /// <summary>
    /// Parsing svc config node.
    /// </summary>
    public class ServiceCenterClientSection : ConfigurationSection
    {
        /// <summary>   Gets the instance. </summary>
        public static ServiceCenterClientSection Instance {
            // Null when the "serviceCenterClient" section is absent or is registered with another
            // type, since "as" yields null on mismatch.
            get { return ConfigurationManager.GetSection("serviceCenterClient") as ServiceCenterClientSection; }
        }

        /// <summary>
        /// Gets the socket servers.
        /// </summary>
        /// <value>
        /// The socket servers.
        /// </value>
        [ConfigurationProperty("SocketServers", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(SocketServerElementCollections), AddItemName = "SocketServer", ClearItemsName = "clearSocketServers", RemoveItemName = "removeSocketServer")]
        public SocketServerElementCollections SocketServers
        {
            // Entries are keyed by their name attribute; see
            // SocketServerElementCollections.GetElementKey.
            get { return this["SocketServers"] as SocketServerElementCollections; }
        }
    }
}
