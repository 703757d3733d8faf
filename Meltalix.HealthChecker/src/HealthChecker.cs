/*
 * Lifecycle shared by all checkers: Init with a definition, then Start, later UpdateConfig or
 * Stop, with GetConfig returning the definition in use.
 */
namespace Meltalix.HealthChecker
{
    using Meltalix.HealthChecker.Model;

    public interface HealthChecker
    {
        void Init(HealthCheckDefinitionModel model);

        void Start();

        void Stop();

        void UpdateConfig(HealthCheckDefinitionModel model);

        HealthCheckDefinitionModel GetConfig();
    }
}
