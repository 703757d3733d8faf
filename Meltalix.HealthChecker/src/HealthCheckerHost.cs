/*
 * Runs as a scheduled job that keeps one running checker per enabled definition and forwards
 * pending alerts. Each Execute reloads all definitions, starts checkers for new ones, hands a
 * newer definition to an existing checker, and stops and drops checkers whose definitions are
 * disabled or gone. It then fetches notification rows and sends each one on its own task. Stop
 * halts all checkers in parallel and waits for them.
 */
namespace Meltalix.HealthChecker
{
    using Meltalix.Core.Job;
    using Meltalix.HealthChecker.Dal;
    using Meltalix.HealthChecker.Model;
    using Meltalix.JobCenter;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class HealthCheckerHost : ISimpleJob
    {
        private HealthCheckManager healthCheckManager;
        private HealthCheckerFactory checkerFactory;
        /// <summary>
        /// Live checkers keyed by definition Id; an entry is added only after Init and Start both
        /// return.
        /// </summary>
        private Dictionary<int, HealthChecker> checkers;

        public HealthCheckerHost()
        {
            healthCheckManager = new HealthCheckManager();
            checkers = new Dictionary<int, HealthChecker>();
            checkerFactory = new HealthCheckerFactory();
        }

        public void Execute()
        {
            List<HealthCheckDefinitionModel> definitionList = healthCheckManager.Select_HealthCheckDefinition();
            foreach (HealthCheckDefinitionModel model in definitionList)
            {
                if (model.Enabled)
                {
                    HealthChecker checker = null;
                    // A checker that cannot start or be updated is logged and does not hold up the
                    // others; one that did not start is tried again on the next tick.
                    try
                    {
                        if (checkers.ContainsKey(model.Id))
                        {
                            checker = checkers[model.Id];
                            // Only a strictly later Modified timestamp triggers an update; an edit
                            // that leaves Modified unchanged keeps the old definition running.
                            if (checker.GetConfig().Modified < model.Modified)
                            {
                                // UpdateConfig does not restart the loop; the running task picks
                                // up the new model on its next pass, after its current sleep.
                                checker.UpdateConfig(model);
                            }
                        }
                        else
                        {
                            checker = checkerFactory.Create(model.ServiceType);
                            checker.Init(model);
                            checker.Start();

                            checkers[model.Id] = checker;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat(ex, "Health checker of {0} failed to start or update.", model.Name);
                    }
                }
                else
                {
                    // Re-enabling a definition later goes through the factory again and gets a
                    // fresh instance, because a stopped checker's cancellation source stays
                    // cancelled.
                    if (checkers.ContainsKey(model.Id))
                    {
                        HealthChecker checker = checkers[model.Id];
                        checker.Stop();
                        checkers.Remove(model.Id);
                    }
                }
            }

            // A definition deleted since the last tick stops its checker too.
            foreach (int id in checkers.Keys.Where(id => !definitionList.Any(d => d.Id == id)).ToList())
            {
                // The keys were copied with ToList, so removing entries here does not disturb the
                // enumeration.
                checkers[id].Stop();
                checkers.Remove(id);
            }

            // The stored procedure decides which rows come back; each is sent on its own task so a
            // slow send does not hold up Execute.
            List<HealthCheckLogModel> logList = healthCheckManager.UpdateSelect_HealthCheckNotification();
            foreach (HealthCheckLogModel notice in logList)
            {
                // The foreach variable is fresh on each iteration, so each lambda captures its own
                // notice; AttachedToParent matters only when Execute itself runs inside a task.
                Task.Factory.StartNew(() => SendNotification(notice), TaskCreationOptions.AttachedToParent);
            }
        }

        private void SendNotification(HealthCheckLogModel model)
        {
            try
            {
                // Only DelayCheck rows with Notified 0 are sent; Success and Error rows returned
                // by the procedure are skipped.
                if (model.Status == LogStatusEnum.DelayCheck && model.Notified == 0)
                {
                    // The notified flag is set before the message goes out, so a row is sent at
                    // most once, and a failing Sendmsg leaves it marked but unsent.
                    if (healthCheckManager.Update_HealthCheckNotified(model.Id))
                    {
                        JobDispatcher.Sendmsg(string.Format("Health Check:{0} - {1}", model.Name, model.Message));
                        log.DebugFormat("Send notification:{0}", model);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat(ex, "Send notification error:{0}", model);
            }
        }

        public void Stop()
        {
            List<Task> tasks = new List<Task>();
            foreach (HealthChecker checker in checkers.Values)
            {
                // Each checker stops on its own task because MQChecker.Stop blocks until its loop
                // ends, which can take up to one Frequency sleep.
                tasks.Add(Task.Factory.StartNew(() => checker.Stop()));
            }

            // WaitAll rethrows any Stop failure as an AggregateException once all tasks have
            // finished.
            Task.WaitAll(tasks.ToArray());
        }

        private static LogHelper log = LogHelper.GetLogger(typeof(HealthCheckerHost));
    }
}
