namespace Meltalix.ServiceCenter.SocketClient.Common
{
    using System.Net.Sockets;
    using System.Text;

    /// <summary>   A message preparer. </summary>
    internal class MessagePreparer
    {
        /// <summary>   Prepares the request data to send to the server. </summary>
        /// <param name="e">    A SocketAsyncEventArgs to process. </param>
        internal void GetDataToSend(SocketAsyncEventArgs e)
        {
            // UserToken must be a DataHoldingUserToken, or the cast throws InvalidCastException.
            DataHoldingUserToken receiveSendToken = (DataHoldingUserToken)e.UserToken;

            DataHolder theHolderWithResponse = receiveSendToken.theDataHolder;

            // The prefix counts UTF-8 bytes, not characters. For example, "héllo" encodes to 6
            // bytes, so the prefix holds 6.
            string stringToSend = theHolderWithResponse.request.ToString();

            // BitConverter uses machine byte order, matching BitConverter.ToInt32 in
            // PrefixHandler. sendPrefixLength must be 4: a larger value makes the prefix copy
            // throw.
            byte[] bufferToSendFirstBlock = System.Text.Encoding.UTF8.GetBytes(stringToSend);

            // Length of the byte array to send.
            int lengthOfByteArrayToSend = bufferToSendFirstBlock.Length;

            // Get the bytes which represent the integer length of the message. The
            // number of bytes in the message length will always be four.
            byte[] arrayOfBytesInPrefix = System.BitConverter.GetBytes(lengthOfByteArrayToSend);

            // To avoid making a second send call, instead of sending the prefix
            // separately, put it into the beginning of the send
            // buffer. Create an array which is big enough to hold both the prefix and the
            // message.
            receiveSendToken.dataToSend = new byte[receiveSendToken.sendPrefixLength + lengthOfByteArrayToSend];

            // Copy the prefix bytes into the byte array beginning at index zero.
            System.Buffer.BlockCopy(arrayOfBytesInPrefix, 0, receiveSendToken.dataToSend, 0, receiveSendToken.sendPrefixLength);

            // Copy the actual message bytes to the byte array right after the prefix.
            System.Buffer.BlockCopy(bufferToSendFirstBlock, 0, receiveSendToken.dataToSend, receiveSendToken.sendPrefixLength, lengthOfByteArrayToSend);

            // Set the total number of bytes for this message.
            receiveSendToken.sendBytesRemaining = receiveSendToken.sendPrefixLength + lengthOfByteArrayToSend;

            // Initialize this to 0.
            receiveSendToken.bytesSentAlready = 0;
        }
    }
}
