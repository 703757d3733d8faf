/*
 * Every request, sync or async, passes through executeRequest. It rebuilds the SimpleSocketClient
 * if the last response was HostUnreachable, then sends the request and stamps the response with
 * the request's Method and TranID. It then raises RequestCompleted and returns the response.
 * Request and both RequestAsync methods run this on a new task, while RequestSync runs it on the
 * caller's thread. The constructor calls RenewConfig, which must run before any request can be
 * sent.
 */
using System;
using System.Threading.Tasks;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient.Config;

namespace Meltalix.ServiceCenter.SocketClient
{
    /// <summary>
    /// Sends requests over TCP to the socket server named in the settings, one connection per
    /// request through SimpleSocketClient, and raises RequestCompleted for every response.
    /// </summary>
    public class RemoteSocketClient : SocketClient
    {
        public RemoteSocketClient(SocketClientSettings theSocketClientSettings)
        {
            RenewConfig(theSocketClientSettings);
        }

        private SocketResponse executeRequest(SocketRequest request)
        {
            // The server is looked up again while it was unreachable, so a server that starts
            // after this client was made is still reached.
            if (!reachable)
            {
                RenewConfig(socketClientSettings);
            }
            SocketResponse response = simpleClient.Request(request);
            // Any status other than HostUnreachable, including errors, marks the server as
            // reachable again.
            reachable = response.Status != (int)SocketResponseStatusEnum.HostUnreachable;
            // Copying Method and TranID lets RequestCompleted handlers match the response to its
            // request.
            response.Method = request.Method;
            response.TranID = request.TranID;

            SocketResponseEventArgs args = new SocketResponseEventArgs();
            args.Response = response;
            OnRequestCompleted(args);
            return response;
        }

        public void Request(SocketRequest request)
        {
            // The task is not returned, so the response reaches the caller only through
            // RequestCompleted.
            Task.Factory.StartNew<SocketResponse>(() => executeRequest(request));
        }

        public Task<SocketResponse> RequestAsync(SocketRequest request)
        {
            return Task.Factory.StartNew<SocketResponse>(() => executeRequest(request));
        }

        public Task<SocketResponse<T>> RequestAsync<T>(SocketRequest request)
        {
            // If the inner task faults, t.Result throws an AggregateException, so the returned
            // task faults too.
            return RequestAsync(request).ContinueWith(t => new SocketResponse<T>(t.Result));
        }

        public SocketResponse RequestSync(SocketRequest request)
        {
            return executeRequest(request);
        }

        public void RenewConfig(SocketClientSettings setting)
        {
            // The settings object is logged through its ToString.
            log.DebugFormat("SocketClient initialized with settings\n {0}", setting);
            socketClientSettings = setting;
            // A new SimpleSocketClient replaces the old one, and every later request uses it.
            simpleClient = new SimpleSocketClient(setting);
            reachable = true;
        }

        public event EventHandler<SocketResponseEventArgs> RequestCompleted;
        protected virtual void OnRequestCompleted(SocketResponseEventArgs e)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the check and the call cannot lead to a null invocation.
            var handler = RequestCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        static readonly LogHelper log = LogHelper.GetLogger(typeof(RemoteSocketClient));
        SocketClientSettings socketClientSettings;
        SimpleSocketClient simpleClient;
        bool reachable;
    }
}
