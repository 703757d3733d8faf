/*
 * Each Execute call runs one dispatch pass in a fixed order. Stale job servers are marked
 * inactive, and job definitions get their status reset and their next run time computed. Job logs
 * are then scheduled with a flag from the maintenance window. Finally each errored job is logged,
 * notified unless already flagged, and queued for retry. Notices go through Sendmsg, which only
 * writes one warning line per configured number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Meltalix.Core.Job;
using Meltalix.JobCenter.Dal;
using Meltalix.ConfigClient;

namespace Meltalix.JobCenter
{
    public class JobDispatcher : ISimpleJob
    {
        static LogHelper log = LogHelper.GetLogger(typeof(JobDispatcher));
        public JobDispatcher()
        {

        }

        /// <summary>
        /// The configured list replaces the default whenever it is non-empty. Splitting on comma or
        /// pipe keeps empty entries, so "a,,b" yields three numbers, one of them blank, and each
        /// gets a warning line.
        /// </summary>
        public static void Sendmsg(string content)
        {
            string smsNumber = "10000000001,10000000002,10000000003";

            string configNumber = ConfigClient.ConfigClient.Instance.GetValue(Consts.CONFIG_GROUP_JOBSERVER, Consts.CONFIG_KEY_SYSTEMERRORNOTIFICATION);
            if (!string.IsNullOrEmpty(configNumber))
            {
                smsNumber = configNumber;
            }

            string[] strNumbers = smsNumber.Split(new string[] { ",", "|" }, StringSplitOptions.None);


            foreach (string number in strNumbers)
            {
                log.WarnFormat("SMS to {0}: {1}", number, content);
            }
        }

        /// <summary>
        /// Returns true when the current local time lies within StartTime..EndTime, with both ends
        /// inclusive. Execute passes this result to ScheduleForAddJobLog.
        /// </summary>
        bool IsInService()
        {
            var now = DateTime.Now;

            var maintenanceTime = ConfigClient.ConfigClient.Instance.Get<MaintenanceModel>(Consts.CONFIG_GROUP, Consts.CONFIG_KEY_SystemMaintenanceTime);

            return maintenanceTime.StartTime <= now && maintenanceTime.EndTime >= now;
        }
        public void Execute()
        {
            JobCenterManager.JobServer_AutoInactive();    

            UpdateJobDefinitionForNextRun();

            
            JobCenterManager.ScheduleForAddJobLog(IsInService());

            //auto process error:
            var errorJobs = JobCenterManager.ProcessErrors();
            foreach (var errorJob in errorJobs)
            {
                log.ErrorFormat("Job execution error: {0}", errorJob);

                if (!errorJob.Notified)
                {
                    // The notice runs on a separate task, so Execute does not wait for it.
                    // AttachedToParent only links it to an enclosing task when one exists.
                    Task.Factory.StartNew(() => SendJobNotification(errorJob), TaskCreationOptions.AttachedToParent);
                }

                // A first failure has RetryRef 0, so the retry refers to the failed log's own Id,
                // while a failed retry passes its RetryRef on. For example, log 42 fails and gets
                // ref 42; its retry, log 57, fails and still gets ref 42. The retry is queued
                // whether or not a notice was sent.
                JobCenterManager.AddJobRetry(errorJob.Id, errorJob.JobID, errorJob.Server, errorJob.Steps, errorJob.RetrySeq, errorJob.RetryRef == 0 ? errorJob.Id : errorJob.RetryRef, errorJob.RetryTimes, errorJob.Param); 
            }
        }
 

        /// <summary>
        /// Each definition is handled in its own try block, so one bad row is logged and the rest
        /// still run. A row is written back only when its status or NextRun changed.
        /// </summary>
        void UpdateJobDefinitionForNextRun()
        {
            var jobdefinitions = JobCenterManager.JobDefinition_SelectForSchedule();
            foreach (var jobdefinition in jobdefinitions)
            {
                try
                {
                    bool hasUpdate = false;
                    //reset job status from suspend to initial
                    if (jobdefinition.Status == (int)JobStatusEnum.Working || jobdefinition.Status == (int)JobStatusEnum.Suspend ||
                        jobdefinition.Status == (int)JobStatusEnum.Completing)
                    {
                        jobdefinition.Status = (int)JobStatusEnum.Initialized;
                        hasUpdate = true;
                    }

                    // A new time is computed only for initialized definitions that have no NextRun
                    // and have a TriggerDetail set. A definition that already has a NextRun keeps
                    // it.
                    if (jobdefinition.NextRun == DateTime.MinValue && jobdefinition.Status == (int)JobStatusEnum.Initialized && jobdefinition.TriggerDetail > DateTime.MinValue)
                    {
                        DateTime nextRun = DateTime.MinValue;
                        var now = DateTime.Now;

                        switch (jobdefinition.Trigger)
                        {
                            case JobTriggerEnum.Daily:
                                // For example, a trigger of 08:30:00 at 09:00 gives today 08:30,
                                // which has already passed, so the result is tomorrow 08:30.
                                nextRun = new DateTime(now.Year, now.Month, now.Day, jobdefinition.TriggerDetail.Hour, jobdefinition.TriggerDetail.Minute, jobdefinition.TriggerDetail.Second);
                                if (nextRun < now)
                                    nextRun = nextRun.AddDays(1);
                                break;
                            case JobTriggerEnum.Hourly:
                                // This hour at the trigger minute, moved to the next hour when the
                                // time has passed; e.g. minute 10 at 14:25 gives 15:10.
                                nextRun = new DateTime(now.Year, now.Month, now.Day, now.Hour, jobdefinition.TriggerDetail.Minute, jobdefinition.TriggerDetail.Second);
                                if (nextRun < now)
                                    nextRun = nextRun.AddHours(1);
                                break;
                            case JobTriggerEnum.Fixed:
                                // The fixed time is taken as it is, even if it is already in the
                                // past.
                                nextRun = jobdefinition.TriggerDetail;
                                break;
                            case JobTriggerEnum.Custom:
                                // The time of day in TriggerDetail acts as a delay from now, and
                                // its date part is ignored. For example, 01:30:00 at 10:00 gives
                                // 11:30.
                                nextRun = now.AddHours(jobdefinition.TriggerDetail.Hour);
                                nextRun = nextRun.AddMinutes(jobdefinition.TriggerDetail.Minute);
                                nextRun = nextRun.AddSeconds(jobdefinition.TriggerDetail.Second);
                                break;
                            default:
                                break;
                        }
                        // An unknown trigger leaves MinValue, so NextRun stays unset, though a
                        // status reset above is still saved.
                        if (nextRun > DateTime.MinValue)
                        {
                            jobdefinition.NextRun = nextRun;
                            hasUpdate = true;
                        }
                    }

                    if (hasUpdate)
                    {
                        JobCenterManager.JobDefinition_UpdateNextRun(jobdefinition.Id, jobdefinition.Status, jobdefinition.NextRun, jobdefinition.Modified);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat(ex, "Update next run error for:{0}", jobdefinition); 
                }     
            } 
        }
 
 
        private void SendJobNotification(JobModel job)
        {

            // The message is sent only when JobNotified returns true for this log's Id.
            if (JobCenterManager.JobNotified(job.Id))
            {
                Sendmsg(string.Format("Job {0} error on {1}", job.JobName, DateTime.Now));
            }
        }

        public void Stop()
        {
        }
    }
}
