namespace Meltalix.ServiceCenter.SocketClient
{
    using Meltalix.Core.SocketModel;
    using Meltalix.ServiceCenter.SocketClient.Config;
    using Meltalix.ServiceCenter.SocketClient.Common;

    using System;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Timers;

    /// <summary>   A socket client. </summary>
    public interface SocketClient
    {
        /// <summary>   Request the given request. </summary>
        /// <param name="request">  The request. </param>
        void Request(SocketRequest request);

        /// <summary>   Request a socket request asynchronously. </summary>
        /// <param name="request">  The request. </param>
        /// <returns>   A Task. </returns>
        Task<SocketResponse> RequestAsync(SocketRequest request);

        /// <summary>   Request asynchronously. </summary>
        /// <typeparam name="T">    Generic type parameter. </typeparam>
        /// <param name="request">  The request. </param>
        /// <returns>   A Task of SocketResponse. </returns>
        Task<SocketResponse<T>> RequestAsync<T>(SocketRequest request);

        /// <summary>   Request synchronously. </summary>
        /// <param name="request">  The request. </param>
        /// <returns>   The response. </returns>
        SocketResponse RequestSync(SocketRequest request);

        /// <summary>   Renew config. </summary>
        /// <param name="setting">  The setting. </param>
        void RenewConfig(SocketClientSettings setting);

        /// <summary>   Event queue for all listeners interested in RequestCompleted events. </summary>
        event EventHandler<SocketResponseEventArgs> RequestCompleted;
    }
}
