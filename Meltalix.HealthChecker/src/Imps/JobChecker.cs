/*
 * Periodically asks the job center for unprocessed jobs and writes one health-check log per pass:
 * Error listing the job names when any are found, Success otherwise. The loop runs on a task
 * started by Start and ends when Stop cancels the token source, which is checked before and after
 * each pass. The current definition's Frequency sets the pause between passes in milliseconds.
 */
namespace Meltalix.HealthChecker.Imps
{
    using Meltalix.HealthChecker.Dal;
    using Meltalix.HealthChecker.Model;
    using Meltalix.JobCenter;
    using Meltalix.JobCenter.Dal;

    using System;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public class JobChecker : HealthChecker
    {
        private HealthCheckDefinitionModel model;
        private HealthCheckManager manager;
        private JobCenterManager jobManager;

        private Task mainTask;
        private CancellationTokenSource tokenSource;

        public JobChecker()
        {
            manager = new HealthCheckManager();
            // There is one token source per instance, and once cancelled it stays cancelled, so a
            // stopped checker cannot be started again.
            tokenSource = new CancellationTokenSource();
        }

        public void Init(HealthCheckDefinitionModel model)
        {
            this.model = model;
        }

        public void Start()
        {
            // The token only keeps the task from starting if it is already cancelled; the loop
            // itself polls IsCancellationRequested.
            mainTask = Task.Factory.StartNew(() => StartProcessing(), tokenSource.Token);
        }

        private void StartProcessing()
        {
            while (!tokenSource.IsCancellationRequested)
            {
                try
                {
                    var jobs = JobCenterManager.Select_JobNotProcessed();
                    if (jobs.Count > 0)
                    {
                        StringBuilder source = new StringBuilder();
                        foreach (var job in jobs)
                        {
                            // Names are joined with a trailing semicolon, so jobs A and B give
                            // "A;B;".
                            source.AppendFormat("{0};", job.Name);
                        }
                        manager.Add_HealthCheckLog(model.Id, (int)LogStatusEnum.Error, null, source.ToString());
                    }
                    else
                    {
                        manager.Add_HealthCheckLog(model.Id, (int)LogStatusEnum.Success, null, null);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat(ex, "HealthCheck Error: {0}", model);
                }

                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }

                // Frequency is in milliseconds: zero runs passes back to back, and a negative
                // value other than -1 throws outside the try, ending the loop.
                Thread.Sleep(model.Frequency);
            }
        }

        public void Stop()
        {
            // Only signals and does not wait, so the loop may still finish a pass and its sleep
            // after Stop returns.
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

        private static LogHelper log = LogHelper.GetLogger(typeof(JobChecker));
    }
}
