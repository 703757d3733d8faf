namespace Meltalix.ServiceCenter.SocketClient.Config
{
    /// <summary>
    /// Socket client settings.
    /// </summary>
    public class SocketClientSettings
    {
        /// <summary>
        /// Gets or sets the request timeout.
        /// </summary>
        /// <value>
        /// The request timeout.
        /// </value>
        public int RequestTimeout {
            get { return requestTimeout; }
            set { requestTimeout = value; } 
        }

        /// <summary>
        /// Gets or sets the retry times.
        /// </summary>
        /// <value>
        /// The retry times.
        /// </value>
        public int RetryTimes {
            get { return retryTimes; }
            set { retryTimes = value; } 
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public int Port {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public string Address {
            get { return address; }
            set { address = value; }
        }

        // Number of SocketAsyncEventArgs objects for reading or writing.
        private int numberOfSaeaForRecSend = 2001;

        // Socket client setting, maximum number of connections to the server.  
        private int maxSimultaneousConnections = 2000;

        // So not more than this many simultaneous connection requests are pending.
        private int maxSimultaneousConnectOps = 10;
        /// <summary>
        /// BufferSize has only a getter, so this changes only through the long constructor.
        /// Otherwise it stays 1024.
        /// </summary>
        private int bufferSize = 1024;

        // this is the length of the prefix we append to the front of the send buffer - this is the length of the message
        private int receivePrefixLength = 4;
        /// <summary>
        /// The default 4 matches the four bytes of an Int32 that MessagePreparer writes and
        /// PrefixHandler decodes.
        /// </summary>
        private int sendPrefixLength = 4;

        private int opsToPreAllocate = 2; // 1 read 1 write (don't alloc buffer space for accepts)

        private int port;

        private string address;

        private int retryTimes = 3;

        private int requestTimeout = 5000;

        public SocketClientSettings()
        {
        }

        /// <summary>
        /// All settings other than address and port keep the field defaults.
        /// </summary>
        public SocketClientSettings(string address, int port)
        {
            this.address = address;
            this.port = port;
        }

        /// <summary>
        /// requestTimeout and opsToPreAllocate are not set here and keep their defaults of 5000 and
        /// 2.
        /// </summary>
        public SocketClientSettings(string address, int port, int maxSimultaneousConnectOps, int theMaxConnections, 
            int receivePrefixLength, int sendPrefixLength, int bufferSize, int retryTimes)
        {
            this.address = address;
            this.port = port;
            this.maxSimultaneousConnectOps = maxSimultaneousConnectOps;
            this.maxSimultaneousConnections = theMaxConnections;
            // One more than the connection count. For example, 2000 connections gives 2001,
            // matching the field default. Setting MaxConnections later does not update this.
            this.numberOfSaeaForRecSend = theMaxConnections + 1;
            this.receivePrefixLength = receivePrefixLength;
            this.bufferSize = bufferSize;
            this.sendPrefixLength = sendPrefixLength;
            this.retryTimes = retryTimes;
        }

        public SocketClientSettings(string address, int port, int maxSimultaneousConnectOps, int theMaxConnections,
            int receivePrefixLength, int sendPrefixLength, int bufferSize, int retryTimes, string localClass)
            : this(address, port, maxSimultaneousConnectOps, theMaxConnections, receivePrefixLength, sendPrefixLength, bufferSize, retryTimes)
        {
            // LocalClass stays null unless set here or through the property.
            LocalClass = localClass;
        }

        public int MaxConnections {
            get { return this.maxSimultaneousConnections; }
            set { maxSimultaneousConnections = value; }
        }

        public int MaxConnectOps {
            get { return this.maxSimultaneousConnectOps; }
            set { maxSimultaneousConnectOps = value; }
        }

        public int NumberOfSaeaForRecSend
        {
            get { return this.numberOfSaeaForRecSend; }
            set { this.numberOfSaeaForRecSend = value; }
        }

        public int ReceivePrefixLength
        {
            get { return this.receivePrefixLength; }
            set { this.receivePrefixLength = value; }
        }

        public int BufferSize
        {
            get { return this.bufferSize; }
        }

        public int SendPrefixLength
        {
            get { return this.sendPrefixLength; }
            set { this.sendPrefixLength = value; }
        }

        public int OpsToPreAllocate
        {
            get { return this.opsToPreAllocate; }
            set { this.opsToPreAllocate = value; }
        }

        public string LocalClass {
            get;
            set;
        }

        /// <summary>
        /// RequestTimeout, NumberOfSaeaForRecSend and OpsToPreAllocate are not included in this
        /// text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SocketClientSettings - Address:{0} Port:{1} MaxConnectOps:{2} MaxConnections:{3} BufferSize:{4} ReceivePrefixLength:{5} SendPrefixLength:{6} RetryTimes:{7} LocalClass:{8}", this.Address, this.Port, this.MaxConnectOps, this.MaxConnections, this.BufferSize, this.ReceivePrefixLength, this.SendPrefixLength, this.retryTimes, this.LocalClass);
        }

    }
}
