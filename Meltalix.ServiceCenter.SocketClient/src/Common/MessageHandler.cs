namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using System.Net.Sockets;

    /// <summary>   A message handler. </summary>
    internal class MessageHandler
    {
        /// <summary>   Handles the message. </summary>
        /// <param name="receiveSendEventArgs">     The receive send event arguments. </param>
        /// <param name="receiveSendToken">         The receive send token. </param>
        /// <param name="remainingBytesToProcess">  The remaining bytes to process. </param>
        /// <returns>   True if message completed, false if it fails. </returns>
        public bool HandleMessage(SocketAsyncEventArgs receiveSendEventArgs, DataHoldingUserToken receiveSendToken, int remainingBytesToProcess)
        {
            // This runs only once the prefix is complete. remainingBytesToProcess counts message
            // bytes in e.Buffer starting at receiveMessageOffset.
            bool messageCompleted = false;

            // If we are here in ProcessReceive, it means we already received the
            // complete prefix. Now we set up a byte array to put the incoming
            // bytes in. This only gets executed once per message, on the first
            // receive of bytes of the incoming message.
            if (receiveSendToken.receivedMessageBytesDoneCount == 0)
            {
                // The array is sized from the decoded prefix once per message. Later calls append
                // at receivedMessageBytesDoneCount.
                receiveSendToken.theDataHolder.dataMessageReceived = new byte[receiveSendToken.lengthOfCurrentIncomingMessage];
            }

            // This code block is entered only if at least rest of the message came
            // in.
            if (remainingBytesToProcess + receiveSendToken.receivedMessageBytesDoneCount == receiveSendToken.lengthOfCurrentIncomingMessage)
            {
                // We got all of the remaining bytes. Copy the bytes from the
                // networkReceiveBuffer to the new array we set up in this class called
                // receiveSendToken.theDataHolder.dataMessageReceived.
                System.Buffer.BlockCopy(receiveSendEventArgs.Buffer, receiveSendToken.receiveMessageOffset, receiveSendToken.theDataHolder.dataMessageReceived, receiveSendToken.receivedMessageBytesDoneCount, remainingBytesToProcess);

                // The test is equality, so completion holds only when this buffer ends exactly at
                // the message's last byte.
                messageCompleted = true;
            }
            else
            {
                // Here only part of the message came in, so copy what we have and
                // update the totals and offsets to prepare for the next receive
                // from the socket.
                System.Buffer.BlockCopy(receiveSendEventArgs.Buffer, receiveSendToken.receiveMessageOffset, receiveSendToken.theDataHolder.dataMessageReceived, receiveSendToken.receivedMessageBytesDoneCount, remainingBytesToProcess);
                receiveSendToken.receiveMessageOffset = receiveSendToken.receiveMessageOffset - receiveSendToken.recPrefixBytesDoneThisOp;
                // Example: length 100 and 60 bytes in the first receive gives a count of 60. A
                // later call with 40 makes 100 and completes.
                receiveSendToken.receivedMessageBytesDoneCount = receiveSendToken.receivedMessageBytesDoneCount + remainingBytesToProcess;
            }
            return messageCompleted;
        }
    }
}
