namespace Meltalix.Core.Job
{
    /// <summary>
    /// Status of a job definition and of a job run (job log row); the numbers are what the job
    /// center's procedures store.
    /// </summary>
    public enum JobStatusEnum
    {
        Initialized = 0,
        Requested = 1,
        Working = 2,
        Completing = 3,
        Completed = 4,
        Failed = 5,
        Suspend = 6,
        /// <summary>
        /// A failed run whose retry has been queued.
        /// </summary>
        Retried = 7
    }

    /// <summary>
    /// How a definition's NextRun follows from its TriggerDetail; stored as these numbers.
    /// </summary>
    public enum JobTriggerEnum
    {
        Daily = 0,
        Hourly = 1,
        Fixed = 2,
        Custom = 3
    }
}
