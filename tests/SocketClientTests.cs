using System;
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
        public static SocketResponse Echo(SocketRequest request)
        {
            return SocketResponse.SuccessResponse(request.ParseData<string>());
        }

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
            client.RequestCompleted += (s, e) => { fired = e.Response; completed.Set(); };

            Assert.Equal("hi", client.RequestSync(Request("Echo", "hi")).ParseData<string>());
            Assert.Equal("async", client.RequestAsync(Request("Echo", "async")).Result.ParseData<string>());
            Assert.Equal("typed", client.RequestAsync<string>(Request("Echo", "typed")).Result.Data);

            completed.Reset();
            client.Request(Request("Echo", "fire"));
            Assert.True(completed.Wait(5000));
            Assert.Equal("fire", fired.ParseData<string>());
            Assert.Equal("Echo", fired.Method);
        }

        [Fact]
        public void BaseClassHandlersAreHostedToo()
        {
            Assert.True(Client().RequestSync(Request("_HealthCheck")).IsSuccess);
        }

        [Fact]
        public void UnknownMethodAndThrowingHandlerGiveErrorResponses()
        {
            var client = Client();
            var missing = client.RequestSync(Request("Nope"));
            Assert.Equal((int)SocketResponseStatusEnum.MethodNotFound, missing.Status);
            Assert.Equal("tran-1", missing.TranID);

            var failed = client.RequestSync(Request("Fail"));
            Assert.False(failed.IsSuccess);
            Assert.Equal("handler failed", failed.Message);
            Assert.Equal("Fail", failed.Method);
        }

        [Fact]
        public void RenewConfigWithoutLocalClassThrows()
        {
            Assert.Throws<Exception>(() => Client().RenewConfig(new SocketClientSettings()));
        }
    }
}
