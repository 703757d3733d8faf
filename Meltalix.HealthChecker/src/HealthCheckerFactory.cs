/*
 * Turns a definition's ServiceType into a new, uninitialised checker; HealthCheckerHost then calls
 * Init and Start on it.
 */
namespace Meltalix.HealthChecker
{
    using Meltalix.HealthChecker.Imps;
    using Meltalix.HealthChecker.Model;

    using System;

    public class HealthCheckerFactory
    {
        public HealthChecker Create(ServiceTypeEnum type)
        {
            HealthChecker instance = null;
            switch (type)
            {
                case ServiceTypeEnum.SocketServer: instance = new SocketServerChecker(); break;
                case ServiceTypeEnum.MQ: instance = new MQChecker(); break;
                case ServiceTypeEnum.Job: instance = new JobChecker(); break;
                // An enum value without a checker throws here, and the host catches and logs it,
                // trying again on the next Execute.
                default: throw new NotImplementedException(type.ToString());
            }
            return instance;
        }
    }
}
