/*
 * Probes a socket server by sending a fixed "_HealthCheck" request on each pass and logging the
 * outcome as a health-check row. Init builds the client from the definition's address and port,
 * and Start runs the loop on a task. Stop only cancels the loop, and each pass sleeps for
 * Frequency milliseconds.
 */
namespace Meltalix.HealthChecker.Imps
{
    using Meltalix.Core.SocketModel;
    using Meltalix.HealthChecker.Dal;
    using Meltalix.HealthChecker.Model;
    using Meltalix.ServiceCenter.SocketClient;
    using Meltalix.ServiceCenter.SocketClient.Config;

    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class SocketServerChecker : HealthChecker
    {
        private HealthCheckDefinitionModel model;
        private SocketClient client;
        private SocketRequest request;
        private HealthCheckManager manager;

        private Task mainTask;
        private CancellationTokenSource tokenSource;

        public SocketServerChecker()
        {
            // Built once and reused for every pass, including after UpdateConfig.
            request = new SocketRequest();
            request.Method = "_HealthCheck";
            manager = new HealthCheckManager();
            tokenSource = new CancellationTokenSource();
        }

        public void Init(HealthCheckDefinitionModel model)
        {
            this.model = model;
            SocketClientSettings clientSettings = new SocketClientSettings(model.ServerAddress, model.ServerPort);
            // UpdateConfig re-runs this, replacing the client so the next pass uses the new
            // address and port.
            client = new RemoteSocketClient(clientSettings);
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
                    SocketResponse response = client.RequestSync(request);
                    // Any response status other than Success is logged as Error; an exception from
                    // the request writes no row, only an error log.
                    int status = response.Status == (int)SocketResponseStatusEnum.Success ? (int)LogStatusEnum.Success : (int)LogStatusEnum.Error;
                    manager.Add_HealthCheckLog(model.Id, status, null, response.Message);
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
            // Returns at once without waiting for the loop, so the host's Stop waits only for this
            // call.
            tokenSource.Cancel();
        }

        public void UpdateConfig(HealthCheckDefinitionModel model)
        {
            Init(model);
        }

        public HealthCheckDefinitionModel GetConfig()
        {
            return this.model;
        }

        private static LogHelper log = LogHelper.GetLogger(typeof(SocketServerChecker));
    }
}
