/*
 * Checks that ServiceClient maps a service name to a client: "JobCenter" is expected to give a
 * local client, and "EchoRemote" a remote client once its address has been added through
 * ConfigClient. Lookups by the same name return one cached instance. When the "EchoRemote" setting
 * is changed to point at a second echo server, that same instance must reach it.
 */
using Meltalix.ConfigClient;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient;
using Meltalix.ServiceCenterClient;
using Stubs.SocketServer;
using Xunit;

namespace Backend.Tests
{
    public class ServiceClientTests
    {
        private static string Remote(int port)
        {
            return "{\"Address\":\"127.0.0.1\",\"Port\":" + port + "}";
        }

        [Fact]
        public void GivesALocalOrRemoteClientByNameAndRenewsThemWhenTheGroupChanges()
        {
            // Port 0 here, and the test reads the port in use back from Port.
            var first = new SocketServerHost(0, typeof(EchoService).AssemblyQualifiedName);
            var second = new SocketServerHost(0, typeof(EchoService).AssemblyQualifiedName);
            first.Start();
            second.Start();
            try
            {
                // The address has to be registered before "EchoRemote" is first looked up.
                ConfigClient.Instance.AddConfig("SocketClient", "EchoRemote", Remote(first.Port));

                var local = ServiceClient.Instance["JobCenter"];
                Assert.IsType<Meltalix.ServiceCenterClient.LocalSocketClient>(local);
                Assert.Same(local, ServiceClient.Instance["JobCenter"]);
                Assert.True(local.RequestSync(new SocketRequest { Method = "_HealthCheck" }).IsSuccess);

                var remote = ServiceClient.Instance["EchoRemote"];
                Assert.IsType<RemoteSocketClient>(remote);
                var request = new SocketRequest { Method = "Echo" };
                request.SetData("to first");
                Assert.Equal("to first", remote.RequestSync(request).ParseData<string>());

                // With the first server down, any later success can only come from the second one.
                first.Stop();
                ConfigClientTests.ChangeOnServer("SocketClient", "EchoRemote", Remote(second.Port));
                // The config change reaches the client asynchronously, so Eventually retries for
                // up to 100 polls 50 ms apart.
                Assert.True(TestSupport.Eventually(() => remote.RequestSync(request).IsSuccess));
                // The instance is still the same object, so the change is applied to the existing
                // client.
                Assert.Same(remote, ServiceClient.Instance["EchoRemote"]);
            }
            finally
            {
                first.Stop();
                second.Stop();
            }
        }
    }
}
