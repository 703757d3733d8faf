/*
 * Serves socket requests in-process by calling public static methods of a configured class through
 * reflection, with no network involved. RenewConfig, which the constructor also calls, stores the
 * settings and has Init build a name-to-method table. executeRequest looks the request's Method up
 * in that table, invokes it, stamps the method name on the result and raises RequestCompleted.
 * Request, RequestAsync and RequestSync differ only in where executeRequest runs and how the
 * caller gets the response: through the event, a task, or the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient.Config;
using System.Threading.Tasks;

namespace Meltalix.ServiceCenter.SocketClient
{
    public class LocalSocketClient : Meltalix.ServiceCenter.SocketClient.SocketClient
    {
        public LocalSocketClient(SocketClientSettings theSocketClientSettings)
        {
            RenewConfig(theSocketClientSettings);
        }

        /// <summary>
        /// Walks from the configured type up through its base types, stopping before object,
        /// because GetMethods without FlattenHierarchy returns only the static methods a type
        /// itself declares. Derived types are visited first, so a derived method shadows a base one
        /// of the same name.
        /// </summary>
        private void Init()
        {

            if (String.IsNullOrEmpty(socketClientSettings.LocalClass))
            {
                throw new Exception("No local class provied for LocalSocketClient:" + socketClientSettings);
            }
            // Built aside and swapped in whole, so requests running meanwhile keep the old table.
            var methods = new Dictionary<string, MethodInfo>();
            try
            {
                // Passing true makes an unresolvable name throw instead of returning null; as
                // usual for Type.GetType, the name must be assembly-qualified unless the type is
                // in the calling assembly or the core library.
                var localType = Type.GetType(socketClientSettings.LocalClass, true);

                for (Type currentType = localType; currentType != typeof(object); currentType = currentType.BaseType)
                {
                    log.DebugFormat("Type {0} loaded with methods:", currentType);
                    foreach (MethodInfo method in currentType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    {
                        ParameterInfo[] paramInfo = method.GetParameters();

                        // Only methods shaped SocketResponse Name(SocketRequest) qualify. The
                        // table is keyed by name alone, so among overloads or same-named base
                        // methods the first one found is kept and the rest are logged and skipped.
                        if (method.ReturnType == typeof(SocketResponse) &&
                            paramInfo.Length == 1 && paramInfo[0].ParameterType == typeof(SocketRequest))
                        {
                            if (methods.ContainsKey(method.Name))
                            {
                                log.WarnFormat("Type {1} Method {0} exist, ignore", method.Name, currentType);
                            }
                            else
                            {
                                methods[method.Name] = method;
                                log.DebugFormat("Method {0} inited.", method.Name);
                            }
                        }
                        else
                        {
                            log.DebugFormat("Method {0} is not loaded due to incompatibility. Retuen type:{1} Param Count:{2}", method.Name, method.ReturnType, paramInfo.Length);

                        }
                    }
                }
                localMethods = methods;
            }
            catch (Exception e)
            {
                log.ErrorFormat(e, "Failed to init type by element:{0}", socketClientSettings.LocalClass);
                throw e;
            }

        }

        private SocketResponse executeRequest(SocketRequest request)
        {
            SocketResponse response;
            if (localMethods.ContainsKey(request.Method))
            {
                try
                {
                    var method = localMethods[request.Method];
                    // Static methods are invoked with a null target. An exception thrown by the
                    // method itself arrives wrapped in a TargetInvocationException, and that
                    // wrapper is what ErrorResponse receives.
                    response = method.Invoke(null, new object[] { request }) as SocketResponse;
                }
                catch (Exception e)
                {
                    response = SocketResponse.ErrorResponse(e);
                    response.TranID = request.TranID;
                    log.ErrorFormat(e, "Method {0} execution failed.  Request:{1} from:local", request.Method, request);
                }
            }
            else
            {
                response = SocketResponse.MethodNotFoundResponse(request.Method);
                response.TranID = request.TranID;
                log.ErrorFormat("Method {0} is not applicable.  Request:{1} from:local", request.Method, request);

            }

            // Set on every path, errors included, so listeners can match each response to the
            // method that was asked for.
            response.Method = request.Method;

            SocketResponseEventArgs args = new SocketResponseEventArgs();
            args.Response = response;
            // The event fires on whichever thread ran executeRequest, before the response is
            // returned. A handler that throws therefore keeps the response from a RequestSync
            // caller and faults the RequestAsync task.
            OnRequestCompleted(args);
            return response;
        }

        /// <summary>
        /// Fire-and-forget: the task's result is dropped, so the response reaches the caller only
        /// through RequestCompleted.
        /// </summary>
        public void Request(SocketRequest request)
        {
            Task.Factory.StartNew<SocketResponse>(() => executeRequest(request));
        }

        public Task<SocketResponse> RequestAsync(SocketRequest request)
        {
            TaskCompletionSource<SocketResponse> tcs = new TaskCompletionSource<SocketResponse>();

            // Lookup and invoke failures are already turned into responses by executeRequest. This
            // catch only sees exceptions from outside that, such as a throwing RequestCompleted
            // handler.
            Task.Factory.StartNew<bool>(() =>
            {
                try
                {
                    return tcs.TrySetResult(executeRequest(request));
                }
                catch (Exception e)
                {
                    return tcs.TrySetException(e);
                }
            });
            return tcs.Task;
        }

        public Task<SocketResponse<T>> RequestAsync<T>(SocketRequest request)
        {
            // Reading t.Result on a faulted task rethrows its error wrapped in an
            // AggregateException, which faults the returned task as well.
            return RequestAsync(request).ContinueWith(t => new SocketResponse<T>(t.Result));
        }

        public SocketResponse RequestSync(SocketRequest request)
        {
            return executeRequest(request);
        }

        /// <summary>
        /// Replaces the settings and rebuilds the method table; a bad LocalClass throws here and
        /// leaves the old table in place.
        /// </summary>
        public void RenewConfig(SocketClientSettings setting)
        {
            log.DebugFormat("SocketClient initialized with settings\n {0}", setting);
            socketClientSettings = setting;
            Init();
        }

        public event EventHandler<SocketResponseEventArgs> RequestCompleted;
        protected virtual void OnRequestCompleted(SocketResponseEventArgs e)
        {
            // Copying to a local first keeps a handler that unsubscribes on another thread,
            // between the null check and the call, from causing a null invocation.
            var handler = RequestCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        static readonly LogHelper log = LogHelper.GetLogger(typeof(LocalSocketClient));
        SocketClientSettings socketClientSettings;
        Dictionary<string, MethodInfo> localMethods;
    }
}
