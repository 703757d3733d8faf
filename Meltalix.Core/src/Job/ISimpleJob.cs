namespace Meltalix.Core.Job
{
    /// <summary>
    /// A job that a job server runs on each tick (Execute) and stops at shutdown.
    /// </summary>
    public interface ISimpleJob
    {
        void Execute();

        void Stop();
    }
}
