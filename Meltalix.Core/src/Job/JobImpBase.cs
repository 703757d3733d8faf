namespace Meltalix.Core.Job
{
    public enum JobRunningResult
    {
        Success = 0,
        Failed = 1
    }

    /// <summary>
    /// Base of the job classes that a worker runs for one queued run of a job definition.
    /// </summary>
    public abstract class JobImpBase
    {
        protected JobImpBase()
        {
        }

        public abstract JobRunningResult Execute(JobModel job);
    }
}
