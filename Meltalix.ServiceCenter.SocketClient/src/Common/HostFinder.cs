namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>   A host finder. </summary>
    internal class HostFinder
    {
        private static LogHelper log = LogHelper.GetLogger(typeof(HostFinder));
        private string host;
        private int port;
        /// <summary>
        /// null means no preference: GetValidHost tries the host as a literal IP first, as with
        /// "I". "N" skips straight to DNS lookup.
        /// </summary>
        private string connectWay = null;

        /// <summary>   Constructor. </summary>
        /// <param name="host"> The host. </param>
        /// <param name="port"> The port. </param>
        public HostFinder(string host, int port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>   Constructor. </summary>
        /// <param name="host">             The host. </param>
        /// <param name="port">             The port. </param>
        /// <param name="isUsingHostName">  True if this object is using host name. </param>
        public HostFinder(string host, int port, bool isUsingHostName)
        {
            this.host = host;
            this.port = port;
            this.connectWay = isUsingHostName ? "N" : "I";
        }

        /// <summary>   Gets a valid host. </summary>
        /// <returns>   The valid host. </returns>
        public IPEndPoint GetValidHost()
        {
            IPEndPoint serverEndpoint = null;

            bool success = false;
            // When connectWay is null or "I", the host is parsed as an IP literal first. If that
            // fails, or connectWay is "N", it falls back to DNS resolution.
            if (connectWay == null || connectWay == "I")
            {
                success = GetServerEndpointUsingIpAddress(host, port, out serverEndpoint);
            }
            if (!success)
            {
                success = GetServerEndpointUsingMachineName(host, port, out serverEndpoint);
            }

            // The result is null when neither lookup yields an endpoint or the test connect fails.
            // Any non-null result has just accepted a TCP connection.
            if (serverEndpoint != null)
            {
                if (!TestConnection(serverEndpoint))
                {
                    serverEndpoint = null;
                }
            }

            return serverEndpoint;
        }

        /// <summary>   Test connection. </summary>
        /// <param name="theHostEndPoint">  The host end point. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        public bool TestConnection(IPEndPoint theHostEndPoint)
        {
            bool success = false;

            log.DebugFormat("Testing connection to server. host:{0} port:{1}", theHostEndPoint.Address, theHostEndPoint.Port);
            // Create the socket which will be used to test the connection.
            Socket socketForTestingConnection = new Socket(theHostEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Make the connection.
                socketForTestingConnection.Connect(theHostEndPoint);
                success = true;
                log.DebugFormat("Testing connection to server success.");
                try
                {
                    // Free the resources.
                    socketForTestingConnection.Disconnect(false);
                }
                catch (SocketException)
                {
                    // Usually we do not get here. But nevertheless...we do not need to
                    // do anything if there is an exception here.
                    log.DebugFormat("Connected. But disconnect failed after test connection.");
                }
            }
            catch (SocketException)
            {
                log.ErrorFormat("Cannot connect to host:{0} port:{1}", theHostEndPoint.Address, theHostEndPoint.Port);
                success = false;
            }
            finally
            {
                // Runs on every path, including after a failed Disconnect, so the test socket is
                // released whether or not the connect worked.
                socketForTestingConnection.Close();
            }
            return success;
        }

        /// <summary>   Gets server endpoint using machine name. </summary>
        /// <param name="host">         The host. </param>
        /// <param name="portOnHost">   The port on host. </param>
        /// <param name="hostEndPoint"> [out] The host end point. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        public bool GetServerEndpointUsingMachineName(string host, int portOnHost, out IPEndPoint hostEndPoint)
        {
            hostEndPoint = null;
            // Any exception during resolution, such as an unknown host, is logged and turned into
            // a false return.
            try
            {
                IPHostEntry hostInfo = Dns.GetHostEntry(host);
                IPAddress[] address = hostInfo.AddressList;

                bool ip4AddressFound = false;
                AddressFamily addressFamily;
                int i = -1;
                // i rises with j, so when j is forced to Length, i still holds the index of the
                // first IPv4 address. Example: [IPv6, IPv4, IPv4] gives i = 1.
                for (int j = 0; j < address.Length; j++)
                {
                    i++;
                    addressFamily = address[j].AddressFamily;
                    if (addressFamily == AddressFamily.InterNetwork)
                    {
                        ip4AddressFound = true;
                        j = address.Length;
                    }
                }
                // A host that resolves only to IPv6 addresses returns false even though addresses
                // exist.
                if (ip4AddressFound)
                {
                    hostEndPoint = new IPEndPoint(address[i], portOnHost);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // If we are here, there is a problem resolving the IP address.
                // The user probably does not have IP address assigned to the PC
                // properly.
                log.ErrorFormat(ex, "Could not resolve server address. Host:{0}", host);
            }

            return false;
        }

        /// <summary>   Gets server endpoint using ip address. </summary>
        /// <param name="host">         The host. </param>
        /// <param name="portOnHost">   The port on host. </param>
        /// <param name="hostEndPoint"> [out] The host end point. </param>
        /// <returns>   True if it succeeds, false if it fails. </returns>
        public bool GetServerEndpointUsingIpAddress(string host, int portOnHost, out IPEndPoint hostEndPoint)
        {
            hostEndPoint = null;
            try
            {
                // A host name makes Parse throw a FormatException, so in name-based setups this
                // logs an error before the DNS fallback runs.
                IPAddress ipAddress = IPAddress.Parse(host);
                hostEndPoint = new IPEndPoint(ipAddress, portOnHost);
                return true;
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, "Could not connect to server. Host:{0} Port:{1}", host, portOnHost);
                return false;
            }
        }
    }
}
