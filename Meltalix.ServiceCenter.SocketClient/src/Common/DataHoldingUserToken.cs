namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using Meltalix.Core.SocketModel;

    /// <summary>   The request to send and the message bytes received for it. </summary>
    internal class DataHolder
    {
        /// <summary>   The request. </summary>
        internal SocketRequest request;

        /// <summary>   The message received, without its prefix. </summary>
        internal byte[] dataMessageReceived;
    }

    /// <summary>   The state of one send and receive on a SocketAsyncEventArgs. </summary>
    internal class DataHoldingUserToken
    {
        internal DataHolder theDataHolder;

        internal int receivePrefixLength;
        internal int sendPrefixLength;

        internal byte[] byteArrayForPrefix;
        internal int receivedPrefixBytesDoneCount;
        internal int recPrefixBytesDoneThisOp;
        internal int lengthOfCurrentIncomingMessage;
        internal int receiveMessageOffset;
        internal int receivedMessageBytesDoneCount;

        internal byte[] dataToSend;
        internal int sendBytesRemaining;
        internal int bytesSentAlready;
    }
}
