// Stand-in for the Aliyun MNS (Message Service) client SDK: no MNS service is reachable here.
// It keeps each queue's messages in this process, in order, keyed by endpoint and queue name,
// so a checker's client and a consumer's client on the same endpoint share a queue.
using System.Collections.Concurrent;
using System.Threading;
using Aliyun.MNS.Model;

namespace Aliyun.MNS
{
    public class MNSClient
    {
        private static readonly ConcurrentDictionary<string, ConcurrentQueue<Message>> queues = new ConcurrentDictionary<string, ConcurrentQueue<Message>>();
        private readonly string endpoint;

        public MNSClient(string accessKeyId, string accessKeySecret, string endpoint)
        {
            this.endpoint = endpoint;
        }

        public Queue GetNativeQueue(string queueName)
        {
            return new Queue(queues.GetOrAdd(endpoint + "/" + queueName, name => new ConcurrentQueue<Message>()));
        }
    }

    public class Queue
    {
        private static long lastId;
        private readonly ConcurrentQueue<Message> messages;

        internal Queue(ConcurrentQueue<Message> messages)
        {
            this.messages = messages;
        }

        public Message SendMessage(string messageBody)
        {
            var message = new Message { Id = Interlocked.Increment(ref lastId).ToString(), Body = messageBody };
            messages.Enqueue(message);
            return message;
        }

        /// <summary>
        /// The oldest message, taken off the queue; null when the queue is empty.
        /// </summary>
        public Message ReceiveMessage()
        {
            Message message;
            return messages.TryDequeue(out message) ? message : null;
        }
    }
}

namespace Aliyun.MNS.Model
{
    public class Message
    {
        public string Id { get; set; }

        public string Body { get; set; }
    }
}
