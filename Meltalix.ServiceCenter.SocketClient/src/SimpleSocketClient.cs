/*
 * Sends one request over TCP to a fixed server and reads back one reply, each message framed as a
 * byte-length prefix followed by UTF-8 text. The constructor resolves the server endpoint once.
 * Request connects, frames the request with prepareMsg, sends it and reads the reply with
 * ProcessReceive, retrying a failed exchange on a fresh connection, then turns the reply's JSON
 * into a SocketResponse. Failures come back as status-carrying responses rather than exceptions:
 * host unreachable, exception after all retries, invalid reply, or a general error.
 */
using System;
using System.Text;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient.Config;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Meltalix.ServiceCenter.SocketClient.Common;

namespace Meltalix.ServiceCenter.SocketClient
{
    public class SimpleSocketClient
    {
        static LogHelper log = LogHelper.GetLogger(typeof(SimpleSocketClient));

        SocketClientSettings socketClientSettings;
        IPEndPoint hostEndPoint;
        /// <summary>
        /// Size of each socket read in ProcessReceive; the first read must already hold the whole
        /// length prefix.
        /// </summary>
        int bufferSize = 2048;
        int maxRetry = 3;

        public SimpleSocketClient(SocketClientSettings settings)
        {
            socketClientSettings = settings;
            HostFinder finder = new HostFinder(socketClientSettings.Address, socketClientSettings.Port);
            hostEndPoint = finder.GetValidHost();

        }

        /// <summary>
        /// Frames the request as SendPrefixLength bytes of the body's length followed by the UTF-8
        /// body. BitConverter yields 4 bytes in the machine's byte order, so SendPrefixLength must
        /// be at most 4; a smaller value keeps only the low-order bytes on a little-endian machine.
        /// Example with a prefix of 4 and body "abc" on such a machine: 03 00 00 00 61 62 63, 7
        /// bytes.
        /// </summary>
        private byte[] prepareMsg(SocketRequest request)
        {
            byte[] returnMessage;

            var requestMsg = request.ToString();
            var messageBytes = Encoding.UTF8.GetBytes(requestMsg);

            int messageLength = messageBytes.Length;
            byte[] lengthInByte = BitConverter.GetBytes(messageLength);
            returnMessage = new byte[socketClientSettings.SendPrefixLength + messageLength];

            Buffer.BlockCopy(lengthInByte, 0, returnMessage, 0, socketClientSettings.SendPrefixLength);
            Buffer.BlockCopy(messageBytes, 0, returnMessage, socketClientSettings.SendPrefixLength, messageLength);

            return returnMessage;
        }

        /// <summary>
        /// Reads one framed reply and returns its body without the prefix, stopping at exactly the
        /// announced length.
        /// </summary>
        private byte[] ProcessReceive(System.Net.Sockets.Socket sender)
        {
            var buffer = new byte[bufferSize];
            int totalDataReceived = 0;
            int dataLeftToReceive = 0;

            var lengthInBytes = new byte[socketClientSettings.ReceivePrefixLength];

            int receivedByte = sender.Receive(buffer, bufferSize, System.Net.Sockets.SocketFlags.None);

            if (receivedByte < socketClientSettings.ReceivePrefixLength)
            {
                throw new System.Net.Sockets.SocketException((int)SocketError.MessageSize);
            }

            Buffer.BlockCopy(buffer, 0, lengthInBytes, 0, socketClientSettings.ReceivePrefixLength);
            // ToInt32 reads 4 bytes, so ReceivePrefixLength must be at least 4; any prefix bytes
            // past the fourth are ignored.
            totalDataReceived = BitConverter.ToInt32(lengthInBytes, 0);

            int firstChunk = receivedByte - socketClientSettings.ReceivePrefixLength;

            // A negative length, or a first read that already holds more body bytes than
            // announced, does not fit the framing and is rejected.
            if (totalDataReceived < 0 || firstChunk > totalDataReceived)
            {
                throw new System.Net.Sockets.SocketException((int)SocketError.MessageSize);
            }

            using (var received = new MemoryStream())
            {
                received.Write(buffer, socketClientSettings.ReceivePrefixLength, firstChunk);

                // Example: a first read of 2048 bytes with a 4-byte prefix announcing 5000 leaves
                // firstChunk 2044 and 2956 to go, read as 2048 then 908. Capping each read at the
                // remainder keeps bytes beyond this message out of it, and a Receive of 0 means
                // the peer closed and ends the loop.
                dataLeftToReceive = totalDataReceived - firstChunk;

                // Competed the all data
                while (dataLeftToReceive > 0 && receivedByte > 0)
                {
                    receivedByte = sender.Receive(buffer, 0, Math.Min(bufferSize, dataLeftToReceive), SocketFlags.None);
                    received.Write(buffer, 0, receivedByte);
                    dataLeftToReceive -= receivedByte;
                }

                // The peer closed the connection before the announced length arrived.
                if (dataLeftToReceive > 0)
                {
                    throw new System.Net.Sockets.SocketException((int)SocketError.MessageSize);
                }

                return received.ToArray();
            }
        }

        public SocketResponse Request(SocketRequest request)
        {
            SocketResponse response = null;
            Socket sender = null;

            // Create a TCP/IP socket.
            try
            {

                // A failure to create or connect this first socket is answered at once with
                // HostUnreachableResponse and is not retried.
                sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                sender.Connect(hostEndPoint);
            }
            catch (Exception)
            {
                if (sender != null)
                {
                    sender.Close();
                }
                response = SocketResponse.HostUnreachableResponse();
                return response;
            }

            try
            {
                bool requestCompleted = false;
                int retryTimes = 0;

                byte[] receiveBuffer = null;
                byte[] sendBuffer = prepareMsg(request);

                while (!requestCompleted && retryTimes < maxRetry)
                {
                    try
                    {
                        //Make sure the socket is connected
                        if (!sender.Connected)
                        {
                            // After a failed attempt the closed socket reports not connected, so
                            // the next attempt waits 100 ms and reconnects. A failed reconnect is
                            // caught below and uses up an attempt too.
                            System.Threading.Thread.Sleep(100);
                            sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            sender.Connect(hostEndPoint);
                        }

                        sender.Send(sendBuffer);
                        receiveBuffer = ProcessReceive(sender);
                        requestCompleted = true;
                    }
                    catch (Exception)
                    {
                        // Any failure during send or receive uses up one of the maxRetry attempts,
                        // 3 in total; the socket is closed so the next attempt sends on a new
                        // connection.
                        sender.Close();
                        retryTimes++;
                    }
                }

                // Reached when every attempt failed; the reply is an exception status response
                // carrying the enum's description as its message.
                if (!requestCompleted || receiveBuffer == null)
                {
                    log.ErrorFormat("Request Socket Server error:{0}", request);
                    var description = ObjectBase.GetEnumDescription(SocketResponseStatusEnum.Exception, true);
                    return SocketResponse.ExceptionResponse(((int)SocketResponseStatusEnum.Exception), description);
                }

                string stringData = Encoding.UTF8.GetString(receiveBuffer);
                try
                {
                    // A reply that is not valid JSON for SocketResponse becomes InvalidResponse
                    // rather than an error response.
                    response = SerializationService.DeserializeJsonTo<SocketResponse>(stringData);

                }
                catch (Exception convertException)
                {
                    log.ErrorFormat(convertException, "Server reponse is not valid, data:{0}", stringData);

                    response = Meltalix.Core.SocketModel.SocketResponse.InvalidResponse();
                }

                // Release the socket.
                try
                {
                    // Errors while releasing the socket are swallowed so they cannot replace a
                    // response already obtained.
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();
                }
                catch (Exception) { }

            }
            catch (Exception e)
            {
                // Catches anything else in the exchange, such as a failure while framing the
                // request, and reports it as an error response.
                log.ErrorFormat(e, "Socket Request failed with {0}", request);
                response = Meltalix.Core.SocketModel.SocketResponse.ErrorResponse(e);

            }

            return response;
        }
    }
}
