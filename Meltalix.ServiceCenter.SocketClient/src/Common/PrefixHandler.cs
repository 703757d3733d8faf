namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using System.Net.Sockets;

    /// <summary>   A prefix handler. </summary>
    internal class PrefixHandler
    {
        /// <summary>   Handles the prefix. </summary>
        /// <param name="e">                        A SocketAsyncEventArgs to process. </param>
        /// <param name="receiveSendToken">         The receive send token. </param>
        /// <param name="remainingBytesToProcess">  The remaining bytes to process. </param>
        /// <returns>   The number of bytes left to process after the prefix. </returns>
        public int HandlePrefix(SocketAsyncEventArgs e, DataHoldingUserToken receiveSendToken, int remainingBytesToProcess)
        {
            // The prefix is a four byte integer which tells how long the rest of
            // the message should be. Set up the array for it on the first bytes.
            if (receiveSendToken.receivedPrefixBytesDoneCount == 0)
            {
                // Allocated only when no prefix bytes are held yet, so bytes kept from an earlier
                // partial receive survive into this call.
                receiveSendToken.byteArrayForPrefix = new byte[receiveSendToken.receivePrefixLength];
            }

            // We want to copy the prefix into our byteArrayForPrefix all-in-one-go, so we need to
            // check here to see whether the buffer holds as many bytes as we need. If the number
            // of bytes we need is there, then we can copy them right away.
            if (remainingBytesToProcess >= receiveSendToken.receivePrefixLength - receiveSendToken.receivedPrefixBytesDoneCount)
            {
                // Now copy the prefix into the byteArrayForPrefix byte array in the token, starting
                // at receiveMessageOffset - this.receivePrefixLength + receivedPrefixBytesDoneCount.
                System.Buffer.BlockCopy(e.Buffer, receiveSendToken.receiveMessageOffset - receiveSendToken.receivePrefixLength + receiveSendToken.receivedPrefixBytesDoneCount, receiveSendToken.byteArrayForPrefix, receiveSendToken.receivedPrefixBytesDoneCount, receiveSendToken.receivePrefixLength - receiveSendToken.receivedPrefixBytesDoneCount);

                // Set these next two variables to account for the fact that we have
                // moved the bytes and done other stuff.
                remainingBytesToProcess = (remainingBytesToProcess - receiveSendToken.receivePrefixLength) + receiveSendToken.receivedPrefixBytesDoneCount;
                // Example: prefix 4, 1 byte already held, 10 bytes arrived. This copies 3,
                // remaining becomes 10 - 4 + 1 = 7, and recPrefixBytesDoneThisOp is 3.
                receiveSendToken.recPrefixBytesDoneThisOp = receiveSendToken.receivePrefixLength - receiveSendToken.receivedPrefixBytesDoneCount;
                // Marking the prefix complete lets later calls skip prefix handling. The length is
                // then decoded with BitConverter.ToInt32, mirroring MessagePreparer.
                receiveSendToken.receivedPrefixBytesDoneCount = receiveSendToken.receivePrefixLength;

                // We got the prefix, so here set it in the token.
                receiveSendToken.lengthOfCurrentIncomingMessage = System.BitConverter.ToInt32(receiveSendToken.byteArrayForPrefix, 0);
            }
            else
            {
                // We need to do multiple receive operations before we have the complete receive prefix.
                // Place whatever bytes we got at the beginning of our byteArrayForPrefix, to be
                // used with the bytes we receive next time.
                System.Buffer.BlockCopy(e.Buffer, receiveSendToken.receiveMessageOffset - receiveSendToken.receivePrefixLength + receiveSendToken.receivedPrefixBytesDoneCount, receiveSendToken.byteArrayForPrefix, receiveSendToken.receivedPrefixBytesDoneCount, remainingBytesToProcess);

                // Set these to indicate what we got.
                receiveSendToken.recPrefixBytesDoneThisOp = remainingBytesToProcess;
                // Example: 2 bytes arrive with none held, so the count becomes 2 and all 2 bytes
                // are consumed here.
                receiveSendToken.receivedPrefixBytesDoneCount = receiveSendToken.receivedPrefixBytesDoneCount + remainingBytesToProcess;

                remainingBytesToProcess = 0;
            }

            // If nothing is left to process, reset the offset and
            // recPrefixBytesDoneThisOp for the next receive.
            if (remainingBytesToProcess == 0)
            {
                // The offset is moved back by the prefix bytes consumed this operation, and the
                // per-operation count is cleared so the next receive starts fresh.
                receiveSendToken.receiveMessageOffset = receiveSendToken.receiveMessageOffset - receiveSendToken.recPrefixBytesDoneThisOp;
                receiveSendToken.recPrefixBytesDoneThisOp = 0;
            }

            // The number of message-body bytes after the prefix in this buffer. 0 means nothing is
            // left for MessageHandler.
            return remainingBytesToProcess;
        }
    }
}
