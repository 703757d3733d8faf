/*
 * Checks a message queue by round trip. Each pass writes a DelayCheck log, sends "_HealthCheck;"
 * plus the new log id to the queue, and sleeps for Frequency milliseconds. IsHealthCheck and
 * CompleteMQCheck serve the receiving side: they recognise such messages and pass the parsed id to
 * Update_HealthCheckDelayCheck. Init builds the MNS client and queue from the definition and app
 * settings, and Stop cancels the loop and waits for it to end.
 */
namespace Meltalix.HealthChecker.Imps
{
    using Meltalix.HealthChecker.Dal;
    using Meltalix.HealthChecker.Model;
    using Aliyun.MNS;
    using Aliyun.MNS.Model;

    using System;
    using System.Configuration;
    using System.Threading;
    using System.Threading.Tasks;

    public class MQChecker : HealthChecker
    {
        private HealthCheckDefinitionModel model;
        private HealthCheckManager manager;

        private Task mainTask;
        private CancellationTokenSource tokenSource;

        private MNSClient mqClient;
        private Queue queue;
        private const string MESSAGE_PREFIX = "_HealthCheck;";
        /// <summary>
        /// The prefix itself ends in this separator, so a well-formed message splits into exactly
        /// two parts.
        /// </summary>
        private static string[] MESSAGE_SPLIT = new string[] { ";" };

        public MQChecker()
        {
            manager = new HealthCheckManager();
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// 是否是检测消息
        /// </summary>
        public bool IsHealthCheck(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }
            // A plain StartsWith test, so any text before the prefix makes the result false.
            if (message.StartsWith(MESSAGE_PREFIX))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 完成MQ检测
        /// </summary>
        public void CompleteMQCheck(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // "_HealthCheck;42" splits into "_HealthCheck" and "42"; messages with any other
            // number of parts are ignored.
            string[] strs = message.Split(MESSAGE_SPLIT, StringSplitOptions.RemoveEmptyEntries);
            if (strs.Length == 2)
            {
                ulong result = 0;
                // The first part is not compared with the prefix, so any two-part message with a
                // numeric second part updates that log id, and a non-numeric id is ignored.
                if (ulong.TryParse(strs[1], out result))
                {
                    manager.Update_HealthCheckDelayCheck(result);
                }
            }
        }

        public void Init(HealthCheckDefinitionModel model)
        {
            this.model = model;
            // Credentials are read from appSettings on every Init, so UpdateConfig also rebuilds
            // the client and queue from the new definition.
            mqClient = new MNSClient(ConfigurationManager.AppSettings["AccessKeyID"], ConfigurationManager.AppSettings["AccessKeySecret"], model.MQUrl);
            queue = mqClient.GetNativeQueue(model.MQName);
        }

        public void Start()
        {
            mainTask = Task.Factory.StartNew(() => StartProcessing(), tokenSource.Token);
        }

        private void StartProcessing()
        {
            while (!tokenSource.IsCancellationRequested)
            {
                try
                {
                    // The log row is written before sending so its id can travel in the message;
                    // if SendMessage throws, the DelayCheck row still stays with Notified unset.
                    ulong id = manager.Add_HealthCheckLog(model.Id, (int)LogStatusEnum.DelayCheck, null, null);
                    queue.SendMessage(string.Format("{0}{1}", MESSAGE_PREFIX, id));
                }
                catch (Exception ex)
                {
                    log.ErrorFormat(ex, "HealthCheck Error: {0}", model);
                }

                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }

                Thread.Sleep(model.Frequency);
            }
        }

        public void Stop()
        {
            tokenSource.Cancel();

            // Blocks until the loop returns, which can take up to one Frequency sleep; Start must
            // have been called first, since mainTask is otherwise null.
            mainTask.Wait();
        }

        public void UpdateConfig(HealthCheckDefinitionModel model)
        {
            Init(model);
        }

        public HealthCheckDefinitionModel GetConfig()
        {
            return this.model;
        }

        private static LogHelper log = LogHelper.GetLogger(typeof(MQChecker));
    }
}
