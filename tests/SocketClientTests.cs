/*
 * Checks the socket clients against EchoService handlers. The local client calls the handlers in
 * process. SimpleSocketClient and RemoteSocketClient send them over TCP, either to a
 * SocketServerHost or to a raw listener that sends chosen length-prefixed bytes. The tests cover
 * the four call forms, error statuses, log lines, retries after a malformed reply, RenewConfig and
 * the app config section of socket servers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient;
using Meltalix.ServiceCenter.SocketClient.Config;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Handlers that the socket client tests host.</summary>
    public class EchoService : SocketClientBase
    {
        /// <summary>
        /// Sends the request's string data back in a success response, so a test can tell which
        /// request a reply belongs to.
        /// </summary>
        public static SocketResponse Echo(SocketRequest request)
        {
            return SocketResponse.SuccessResponse(request.ParseData<string>());
        }

        /// <summary>
        /// Always throws, so tests can check how a handler exception becomes an error response.
        /// </summary>
        public static SocketResponse Fail(SocketRequest request)
        {
            throw new InvalidOperationException("handler failed");
        }
    }

    public class LocalSocketClientTests
    {
        private static SocketRequest Request(string method, object data = null)
        {
            var request = new SocketRequest { Method = method, TranID = "tran-1" };
            request.SetData(data);
            return request;
        }

        /// <summary>
        /// The local client finds its handlers through the assembly-qualified name of EchoService
        /// given as LocalClass.
        /// </summary>
        private static LocalSocketClient Client()
        {
            return new LocalSocketClient(new SocketClientSettings { LocalClass = typeof(EchoService).AssemblyQualifiedName });
        }

        [Fact]
        public void RunsTheNamedStaticHandlerInEveryCallForm()
        {
            var client = Client();
            var completed = new ManualResetEventSlim();
            SocketResponse fired = null;
            // Request (fire and forget) delivers its result only through this event, so the
            // handler keeps the response and signals the wait below.
            client.RequestCompleted += (s, e) => { fired = e.Response; completed.Set(); };

            Assert.Equal("hi", client.RequestSync(Request("Echo", "hi")).ParseData<string>());
            Assert.Equal("async", client.RequestAsync(Request("Echo", "async")).Result.ParseData<string>());
            Assert.Equal("typed", client.RequestAsync<string>(Request("Echo", "typed")).Result.Data);

            // Reset so the wait can only be ended by the Request call that follows, not by an
            // earlier call.
            completed.Reset();
            client.Request(Request("Echo", "fire"));
            Assert.True(completed.Wait(5000));
            Assert.Equal("fire", fired.ParseData<string>());
            Assert.Equal("Echo", fired.Method);
        }

        [Fact]
        public void BaseClassHandlersAreHostedToo()
        {
            // EchoService does not declare _HealthCheck, so a success shows that handlers
            // inherited from SocketClientBase are found too.
            Assert.True(Client().RequestSync(Request("_HealthCheck")).IsSuccess);
        }

        [Fact]
        public void UnknownMethodAndThrowingHandlerGiveErrorResponses()
        {
            var client = Client();
            var missing = client.RequestSync(Request("Nope"));
            Assert.Equal((int)SocketResponseStatusEnum.MethodNotFound, missing.Status);
            // Even a request for an unknown method must get a reply that carries the caller's
            // TranID.
            Assert.Equal("tran-1", missing.TranID);

            var failed = client.RequestSync(Request("Fail"));
            Assert.False(failed.IsSuccess);
            // The exception message of the handler becomes the response Message.
            Assert.Equal("handler failed", failed.Message);
            Assert.Equal("Fail", failed.Method);
        }

        [Fact]
        public void BothLocalClientsLogAnUnknownMethodAndFaultRequestAsyncInsteadOfHanging()
        {
            var logs = TestSupport.Logs;
            var settings = new SocketClientSettings { LocalClass = typeof(EchoService).AssemblyQualifiedName };
            // Two LocalSocketClient classes from different namespaces, both given the same
            // EchoService settings.
            foreach (SocketClient client in new SocketClient[] { Client(), new Meltalix.ServiceCenterClient.LocalSocketClient(settings) })
            {
                // Adding the namespace makes the method name, and so the log line, different for
                // each client.
                string method = "Nope" + client.GetType().Namespace;
                client.RequestSync(Request(method));
                Assert.Contains(logs.GetEvents(), e => e.RenderedMessage.StartsWith("Method " + method + " is not applicable.") && e.RenderedMessage.EndsWith("from:local"));

                // A RequestCompleted subscriber that throws must make the task fail with that
                // exception, which Wait wraps in an AggregateException, rather than leave it
                // pending.
                client.RequestCompleted += (s, e) => throw new InvalidOperationException("subscriber failed");
                var task = client.RequestAsync(Request("Echo", "x"));
                Assert.Equal("subscriber failed", Assert.Throws<AggregateException>(() => task.Wait(5000)).InnerException.Message);
            }
        }

        [Fact]
        public void RenewConfigWithoutLocalClassThrows()
        {
            // Assert.Throws matches the exact type, so it must be a plain Exception and not a
            // subclass.
            Assert.Throws<Exception>(() => Client().RenewConfig(new SocketClientSettings()));
        }
    }
}

namespace Backend.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using Stubs.SocketServer;

    public class RemoteSocketClientTests
    {
        /// <summary>
        /// Binds port 0, reads the port the OS chose, and frees it again; the port is not reserved
        /// after it is returned.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static SocketRequest Echo(string text)
        {
            var request = new SocketRequest { Method = "Echo", TranID = text };
            request.SetData(text);
            return request;
        }

        [Fact]
        public void SimpleClientSendsOneRequestOverTcpOrReportsTheHostUnreachable()
        {
            var server = new SocketServerHost(0, typeof(EchoService).AssemblyQualifiedName);
            server.Start();
            try
            {
                var response = new SimpleSocketClient(new SocketClientSettings("127.0.0.1", server.Port)).Request(Echo("over tcp"));
                Assert.Equal("over tcp", response.ParseData<string>());
            }
            finally
            {
                server.Stop();
            }

            // No listener is bound at that port, so the connection fails and gives
            // HostUnreachable.
            var unreachable = new SimpleSocketClient(new SocketClientSettings("127.0.0.1", FreePort())).Request(Echo("x"));
            Assert.Equal((int)SocketResponseStatusEnum.HostUnreachable, unreachable.Status);
        }

        private static byte[] Frame(string body, int announcedLength)
        {
            // A 4-byte length prefix from BitConverter, then the UTF-8 body; the prefix can differ
            // from the real length, e.g. Frame(ok, 1) announces 1 byte but sends 12.
            return BitConverter.GetBytes(announcedLength).Concat(Encoding.UTF8.GetBytes(body)).ToArray();
        }

        /// <summary>Serves connections one after another, answering the n-th request with replies[n]; counts the requests of each connection.</summary>
        private static int RawServer(List<int> requestsPerConnection, params byte[][] replies)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                // n moves forward only when a request is answered, so connections are accepted
                // until every reply has been sent.
                for (int n = 0; n < replies.Length;)
                {
                    using (var socket = listener.AcceptSocket())
                    {
                        // Starts a new count for each accepted connection.
                        requestsPerConnection.Add(0);
                        var prefix = new byte[4];
                        // Stops when the client closes the connection (Receive returns less than
                        // 4) or when all replies are used up; the next loop pass then accepts a
                        // new connection.
                        while (n < replies.Length && socket.Receive(prefix) == 4)
                        {
                            socket.Receive(new byte[BitConverter.ToInt32(prefix, 0)]);
                            requestsPerConnection[requestsPerConnection.Count - 1]++;
                            socket.Send(replies[n++]);
                        }
                    }
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            // The listener is already started, so a client can connect before the thread reaches
            // AcceptSocket.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void SimpleClientRetriesABadReplyOnANewConnectionAndReportsAReplyThatIsNotJson()
        {
            var logs = TestSupport.Logs;
            var requests = new List<int>();
            string ok = "{\"Status\":0}";
            // The first reply announces 1 byte for a 12-byte body, the second is well formed, and
            // the third is valid in length but not JSON.
            int port = RawServer(requests, Frame(ok, 1), Frame(ok, ok.Length), Frame("not json", 8));
            var client = new SimpleSocketClient(new SocketClientSettings("127.0.0.1", port));

            Assert.True(client.Request(Echo("retried")).IsSuccess);
            // A maximum of one request per connection means the retry after the bad frame went
            // over a new connection.
            Assert.Equal(1, requests.Max());

            Assert.Equal((int)SocketResponseStatusEnum.InvalidResponse, client.Request(Echo("x")).Status);
            // The third reply is framed correctly but cannot be parsed, so the client reports
            // InvalidResponse and logs the raw body.
            Assert.Contains(logs.GetEvents(), e => e.RenderedMessage == "Server reponse is not valid, data:not json");
        }

        [Fact]
        public void RemoteClientMakesTheFourCallsAndReachesAServerStartedLater()
        {
            // The port is picked in advance so the server can be started on it later.
            int port = FreePort();
            var client = new RemoteSocketClient(new SocketClientSettings("127.0.0.1", port));
            var completed = new ManualResetEventSlim();
            SocketResponse fired = null;
            client.RequestCompleted += (s, e) => { fired = e.Response; completed.Set(); };

            // Before the server exists, the call fails with HostUnreachable and does not throw.
            Assert.Equal((int)SocketResponseStatusEnum.HostUnreachable, client.RequestSync(Echo("early")).Status);

            var server = new SocketServerHost(port, typeof(EchoService).AssemblyQualifiedName);
            server.Start();
            try
            {
                // The same client instance now reaches the new server without being created again.
                Assert.Equal("sync", client.RequestSync(Echo("sync")).ParseData<string>());
                Assert.Equal("async", client.RequestAsync(Echo("async")).Result.ParseData<string>());
                Assert.Equal("typed", client.RequestAsync<string>(Echo("typed")).Result.Data);

                completed.Reset();
                client.Request(Echo("fire"));
                Assert.True(completed.Wait(5000));
                Assert.Equal("fire", fired.ParseData<string>());
                Assert.Equal("Echo", fired.Method);
                // Echo copies the text into TranID, so this checks that TranID makes the round
                // trip.
                Assert.Equal("fire", fired.TranID);
                Assert.True(client.RequestSync(new SocketRequest { Method = "_HealthCheck" }).IsSuccess);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void RenewConfigPointsTheClientAtAnotherServer()
        {
            var first = new SocketServerHost(0, typeof(EchoService).AssemblyQualifiedName);
            first.Start();
            var client = new RemoteSocketClient(new SocketClientSettings("127.0.0.1", first.Port));
            Assert.True(client.RequestSync(Echo("a")).IsSuccess);
            // After this stop, a reply to "b" can only come from the second server.
            first.Stop();

            var second = new SocketServerHost(0, typeof(EchoService).AssemblyQualifiedName);
            second.Start();
            try
            {
                // RenewConfig moves the client to the new endpoint.
                client.RenewConfig(new SocketClientSettings("127.0.0.1", second.Port));
                Assert.Equal("b", client.RequestSync(Echo("b")).ParseData<string>());
            }
            finally
            {
                second.Stop();
            }
        }

        [Fact]
        public void SectionListsTheSocketServersOfAppConfig()
        {
            // Reads the ConfigServer entry from the application's config file; an unknown name
            // gives null.
            var server = ServiceCenterClientSection.Instance.SocketServers.Get("ConfigServer");
            Assert.Equal("127.0.0.1", server.Address);
            Assert.Equal(4, server.ReceivePrefixLength);
            Assert.Equal("Stubs.ConfigCenter.ConfigCenterService, ConfigCenter", server.LocalClass);
            Assert.Null(ServiceCenterClientSection.Instance.SocketServers.Get("Missing"));
        }
    }
}
