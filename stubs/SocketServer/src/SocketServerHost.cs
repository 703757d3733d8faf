// Stand-in for the service-center socket server, which is not available here. It listens on
// loopback TCP, reads each request with the framing SimpleSocketClient uses (a 4-byte
// little-endian length prefix, then the UTF-8 JSON of a SocketRequest), runs it on the static
// handlers of the configured class through LocalSocketClient, and writes back the JSON
// SocketResponse with the same framing.
// Run: dotnet run --project stubs/SocketServer -- <port> "<assembly-qualified class name>"
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Meltalix;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient;
using Meltalix.ServiceCenter.SocketClient.Config;

namespace Stubs.SocketServer
{
    public class SocketServerHost
    {
        private readonly TcpListener listener;
        private readonly LocalSocketClient handlers;

        public SocketServerHost(int port, string className)
        {
            handlers = new LocalSocketClient(new SocketClientSettings { LocalClass = className });
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] prefix;
                    while ((prefix = ReadExactly(stream, 4)) != null)
                    {
                        byte[] body = ReadExactly(stream, BitConverter.ToInt32(prefix, 0));
                        var request = Encoding.UTF8.GetString(body).DeserializeJsonTo<SocketRequest>();
                        byte[] reply = Encoding.UTF8.GetBytes(handlers.RequestSync(request).ToString());
                        stream.Write(BitConverter.GetBytes(reply.Length), 0, 4);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception)
                {
                    // The client went away or sent a broken frame.
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        public static void Main(string[] args)
        {
            var host = new SocketServerHost(int.Parse(args[0]), args[1]);
            host.Start();
            Console.WriteLine("Socket server on 127.0.0.1:{0} hosting {1}; Enter stops it.", host.Port, args[1]);
            Console.ReadLine();
            host.Stop();
        }
    }
}
