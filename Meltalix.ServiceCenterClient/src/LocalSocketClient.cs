/*
 * Runs socket requests in-process by calling public static methods of a configured class instead
 * of going over the network. RenewConfig stores the settings and calls Init, which reflects over
 * the class named by LocalClass and its base classes and keeps, by name, each method that takes
 * one SocketRequest and returns SocketResponse. Request, RequestAsync and RequestSync all end in
 * executeRequest, which finds the handler by request.Method, invokes it, builds a not-found or
 * error response when needed, and raises RequestCompleted. The constructor goes through
 * RenewConfig, so an unresolvable LocalClass makes construction throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Meltalix.Core.SocketModel;
using Meltalix.ServiceCenter.SocketClient;
using System.Reflection;
using Meltalix.ServiceCenter.SocketClient.Config;

namespace Meltalix.ServiceCenterClient
{
    /// <summary>
    /// 本地服务类型的Socket客户端
    /// </summary>
    public class LocalSocketClient : SocketClient
    {
        private static readonly LogHelper log = LogHelper.GetLogger(typeof(LocalSocketClient));

        /// <summary>
        /// Socket客户端配置对象
        /// </summary>
        private SocketClientSettings socketClientSettings;

        /// <summary>
        /// 本地Method字典
        /// </summary>
        private Dictionary<string, MethodInfo> localMethods;

        /// <summary>
        /// 当请求完成的时候执行
        /// </summary>
        public event EventHandler<SocketResponseEventArgs> RequestCompleted;
        public LocalSocketClient(SocketClientSettings theSocketClientSettings)
        {
            RenewConfig(theSocketClientSettings);
        }
        void Init()
        {
            if (string.IsNullOrEmpty(socketClientSettings.LocalClass))
            {
                throw new Exception("No local class provied for LocalSocketClient:" + socketClientSettings);
            }
            // A fresh dictionary is built on every reload, so handlers from a previous LocalClass
            // do not linger; it is swapped in whole, so requests running meanwhile keep the old one.
            var methods = new Dictionary<string, MethodInfo>();
            try
            {
                var type = Type.GetType(socketClientSettings.LocalClass, true);
                // Walks up the inheritance chain so public static handlers declared on base
                // classes are also registered; stops at object. A type name that does not
                // resolve throws above and is rethrown below.
                while (type != typeof(object))
                {
                    log.DebugFormat("Type {0} loaded with methods:", type);
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public))
                    {
                        var parameters = method.GetParameters();
                        // The types are compared for equality, so a handler declared with a
                        // subclass of SocketRequest or returning a subclass of SocketResponse is
                        // not registered.
                        if (method.ReturnType == typeof(SocketResponse) && parameters.Length == 1 && parameters[0].ParameterType == typeof(SocketRequest))
                        {

                            // The derived type is scanned before its bases, so a derived handler
                            // wins over a same-named base one; among overloads on one type, the
                            // first one GetMethods returns is kept.
                            if (methods.ContainsKey(method.Name))
                            {
                                log.WarnFormat("Type {1} Method {0} exist, ignore", method.Name, type);
                            }
                            else
                            {
                                methods[method.Name] = method;
                                log.DebugFormat("Method {0} inited.", method.Name);
                            }
                        }
                        else
                        {
                            log.DebugFormat("Method {0} is not loaded due to incompatibility. Retuen type:{1} Param Count:{2}", method.Name, method.ReturnType, parameters.Length);
                        }
                    }
                    type = type.BaseType;
                }
                localMethods = methods;
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, "Failed to init type by element:{0}", socketClientSettings.LocalClass);
                // Because localMethods is assigned only after a full scan, a failed reload leaves
                // the previous handlers in place while the error reaches RenewConfig's caller.
                throw ex;
            }
        }
        private SocketResponse executeRequest(SocketRequest request)
        {
            SocketResponse response;
            // Lookup uses the dictionary's default comparer, so method names must match exactly,
            // case included.
            if (!localMethods.ContainsKey(request.Method))
            {
                response = SocketResponse.MethodNotFoundResponse(request.Method);
                response.TranID = request.TranID;
                log.ErrorFormat("Method {0} is not applicable.  Request:{1} from:local", request.Method, request);
            }
            else
            {
                try
                {
                    var method = localMethods[request.Method];
                    // The target is null because only static methods are registered; an exception
                    // thrown inside the handler arrives wrapped in TargetInvocationException and
                    // is turned into an error response below.
                    response = method.Invoke(null, new object[] { request }) as SocketResponse;
                }
                catch (Exception ex)
                {
                    response = SocketResponse.ErrorResponse(ex);
                    response.TranID = request.TranID;
                    log.ErrorFormat(ex, "Method {0} execution failed.  Request:{1} from:local", request.Method, request);
                }
            }
            // Method is stamped on every response, while TranID is copied only in the two failure
            // branches; a handler's own response keeps whatever TranID it set.
            response.Method = request.Method;
            var args = new SocketResponseEventArgs();
            args.Response = response;
            // The event fires on the thread that ran executeRequest, before the response is
            // returned, so subscribers see it before any awaiting caller does.
            OnRequestCompleted(args);
            return response;
        }
        #region implement SocketClient
        /// <summary>
        /// 发送请求.
        /// </summary>
        /// <param name="request">请求对象.</param>
        public void Request(SocketRequest request)
        {
            // The call returns at once and the task is not kept, so the response can be seen only
            // through RequestCompleted.
            System.Threading.Tasks.Task.Factory.StartNew<SocketResponse>(() =>
            {
                return this.executeRequest(request);

            });
        }

        public Task<Meltalix.Core.SocketModel.SocketResponse> RequestAsync(SocketRequest request)
        {
            // The returned task completes once the handler has run on a worker thread;
            // RequestCompleted has already fired by then. A failure faults the task.
            var tcs = new TaskCompletionSource<SocketResponse>();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    return tcs.TrySetResult(this.executeRequest(request));
                }
                catch (Exception ex)
                {
                    return tcs.TrySetException(ex);
                }
            });
            return tcs.Task;
        }
        public Task<SocketResponse<T>> RequestAsync<T>( Meltalix.Core.SocketModel.SocketRequest request)
        {
            // If the untyped task faulted, reading t.Result throws, so the typed task faults as
            // well.
            return RequestAsync(request).ContinueWith<SocketResponse<T>>(t => new SocketResponse<T>(t.Result));
        }

        public SocketResponse RequestSync(SocketRequest request)
        {
            // Runs on the caller's thread; RequestCompleted fires here before the method returns.
            return executeRequest(request);
        }

        /// <summary>
        /// 配置更新后要实施这个方法，更新客户端现有的配置
        /// </summary>
        /// <param name="setting"></param>
        public void RenewConfig(SocketClientSettings setting)
        {
            log.DebugFormat("SocketClient initialized with settings\n {0}", setting);
            // The new settings are kept even if Init then throws, so they can differ from the
            // handlers still loaded.
            socketClientSettings = setting;
            Init();
        }
        #endregion

        #region protected 方法操作区 ...........

        /// <summary>
        /// 引发 RequestCompleted 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 SocketResponseEventArgs</param>
        protected virtual void OnRequestCompleted(SocketResponseEventArgs e)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null call.
            var handler = RequestCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }
}
