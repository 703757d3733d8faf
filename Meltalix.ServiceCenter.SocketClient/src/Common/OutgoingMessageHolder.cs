namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using Meltalix.Core.SocketModel;

    using System;
    using System.Timers;

    /// <summary>   The outgoing message holder. </summary>
    internal class OutgoingMessageHolder
    {
        /// <summary>   The request. </summary>
        internal SocketRequest request;

        /// <summary>   The callback. </summary>
        internal Func<SocketResponse, bool> callback;
        /// <summary>   The timer for timeout. </summary>
        internal Timer timer;

        /// <summary>   The count of connections retries. </summary>
        internal int countOfConnectionsRetries = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingMessageHolder" /> class. </summary>
        /// <param name="request">  The request. </param>
        /// <param name="callback"> The callback. </param>
        public OutgoingMessageHolder(SocketRequest request, Func<SocketResponse, bool> callback)
        {
            this.request = request;
            this.callback = callback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingMessageHolder" /> class. </summary>
        /// <param name="request">  The request. </param>
        public OutgoingMessageHolder(SocketRequest request)
        {
            // Both constructors leave timer null. This one also leaves callback null, and
            // countOfConnectionsRetries starts at 0.
            this.request = request;
        }
    }
}
