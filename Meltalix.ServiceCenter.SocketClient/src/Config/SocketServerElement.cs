namespace Meltalix.ServiceCenter.SocketClient.Config
{
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Socket server element.
    /// </summary>
    public class SocketServerElement : ConfigurationElement
    {
        /// <summary>
        /// CreateNewElement needs a parameterless constructor, because the configuration system
        /// fills attributes after construction.
        /// </summary>
        public SocketServerElement()
        {
        }

        /// <summary>
        /// MaxSimultaneousConnectOps and LocalClass are not set here. They read as 10 and an empty
        /// string unless assigned later.
        /// </summary>
        public SocketServerElement(string name, string address, int port, int maxConnections, 
            int bufferSize, int receivePrefixLength, int sendPrefixLength, int retryTimes)
        {
            this.Name = name;
            this.Address = address;
            this.Port = port;
            this.MaxConnections = maxConnections;
            this.BufferSize = bufferSize;
            this.ReceivePrefixLength = receivePrefixLength;
            this.SendPrefixLength = sendPrefixLength;
            this.RetryTimes = retryTimes;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            // Name is the collection key, so entries need distinct names for Get and Remove to
            // address them.
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        [ConfigurationProperty("address", IsRequired = true)]
        public string Address
        {
            get { return (string)this["address"]; }
            set { this["address"] = value; }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        [ConfigurationProperty("port", IsRequired = true)]
        public int Port
        {
            get { return (int)this["port"]; }
            set { this["port"] = value; }
        }

        /// <summary>
        /// Gets or sets the maximum connect ops.
        /// </summary>
        /// <value>
        /// The maximum connect ops.
        /// </value>
        [ConfigurationProperty("maxSimultaneousConnectOps", IsRequired = true, DefaultValue = 10)]
        public int MaxSimultaneousConnectOps
        {
            // These properties are marked IsRequired, so the attribute must appear in the config
            // file. DefaultValue covers only elements built in code.
            get { return (int)this["maxSimultaneousConnectOps"]; }
            set { this["maxSimultaneousConnectOps"] = value; }
        }

        /// <summary>
        /// Gets or sets the maximum connections.
        /// </summary>
        /// <value>
        /// The maximum connections.
        /// </value>
        [ConfigurationProperty("maxConnections", IsRequired = true, DefaultValue = 1000)]
        public int MaxConnections
        {
            get { return (int)this["maxConnections"]; }
            set { this["maxConnections"] = value; }
        }

        /// <summary>
        /// Gets or sets the size of the buffer.
        /// </summary>
        /// <value>
        /// The size of the buffer.
        /// </value>
        [ConfigurationProperty("bufferSize", IsRequired = true, DefaultValue = 1024)]
        public int BufferSize
        {
            get { return (int)this["bufferSize"]; }
            set { this["bufferSize"] = value; }
        }

        /// <summary>
        /// Gets or sets the length of the receive prefix.
        /// </summary>
        /// <value>
        /// The length of the receive prefix.
        /// </value>
        [ConfigurationProperty("receivePrefixLength", IsRequired = true, DefaultValue = 4)]
        public int ReceivePrefixLength
        {
            get { return (int)this["receivePrefixLength"]; }
            set { this["receivePrefixLength"] = value; }
        }

        /// <summary>
        /// Gets or sets the length of the send prefix.
        /// </summary>
        /// <value>
        /// The length of the send prefix.
        /// </value>
        [ConfigurationProperty("sendPrefixLength", IsRequired = true, DefaultValue = 4)]
        public int SendPrefixLength
        {
            get { return (int)this["sendPrefixLength"]; }
            set { this["sendPrefixLength"] = value; }
        }

        /// <summary>
        /// Gets or sets the retry times.
        /// </summary>
        /// <value>
        /// The retry times.
        /// </value>
        [ConfigurationProperty("retryTimes", IsRequired = true, DefaultValue = 4)]
        public int RetryTimes
        {
            // The default here is 4, while a SocketClientSettings built without this element uses
            // 3.
            get { return (int)this["retryTimes"]; }
            set { this["retryTimes"] = value; }
        }

        /// <summary>
        /// Gets or sets the local class.
        /// </summary>
        /// <value>
        /// The local class.
        /// </value>
        [ConfigurationProperty("localClass", IsRequired = false)]
        public string LocalClass
        {
            // string.Concat turns a missing or null attribute into an empty string, so this getter
            // never returns null.
            get { return string.Concat(this["localClass"]); }
            set { this["localClass"] = value; }
        }
    }
}
