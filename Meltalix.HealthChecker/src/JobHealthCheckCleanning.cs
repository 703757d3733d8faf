/*
 * Runs as a scheduled job that deletes old health-check logs and treats an empty cleanup as an
 * alarm. A positive row count is logged at debug level. Zero or less is logged as an error and
 * sent as a message, and the job reports Success either way.
 */
namespace Meltalix.HealthChecker
{
    using Meltalix.Core.Job;
    using Meltalix.HealthChecker.Dal;
    using Meltalix.JobCenter;

    public class JobHealthCheckCleanning : JobImpBase
    {
        private static LogHelper log = LogHelper.GetLogger(typeof(JobHealthCheckCleanning));

        private HealthCheckManager manager;

        public JobHealthCheckCleanning() : base()
        {
            manager = new HealthCheckManager();
        }

        public override JobRunningResult Execute(JobModel job)
        {
            int result = manager.Delete_HealthCheckCleanning();
            if (result > 0)
            {
                log.DebugFormat("HealthCheck log cleaned:{0}", result);
            }
            else
            {
                log.Error("HealthCheck not running");
                JobDispatcher.Sendmsg("HealthCheck not running!");
            }

            return JobRunningResult.Success;
        }
    }
}
