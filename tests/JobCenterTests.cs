/*
 * Exercises the job center through JobDispatcher.Execute cycles that schedule, queue, retry and
 * alert jobs in the database. Socket requests through the service client stand for what a worker
 * and an admin send, and the SMS helper's output is read from an in-memory log appender. Helpers
 * clear the job tables, read definitions and queued runs back with SQL, and wrap each request with
 * a fresh TranID. Tests that change shared config restore it in finally, since later cycles and
 * other tests read the same values.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using log4net.Appender;
using Meltalix;
using Meltalix.ConfigClient;
using Meltalix.Core.Job;
using Meltalix.Core.SocketModel;
using Meltalix.JobCenter;
using Meltalix.ServiceCenterClient;
using Xunit;
using static Backend.Tests.TestSupport;

namespace Backend.Tests
{
    public class JobCenterTests
    {
        /// <summary>
        /// One appender is shared by all tests; each test clears it before the calls whose lines it
        /// counts.
        /// </summary>
        private static readonly MemoryAppender logs = Logs;

        private static string[] Sms()
        {
            // Only rendered messages starting with "SMS to " count as sent alerts.
            return logs.GetEvents().Select(e => e.RenderedMessage).Where(m => m.StartsWith("SMS to ")).ToArray();
        }

        private static int Int(string text, params object[] args)
        {
            return Convert.ToInt32(Scalar(text, args));
        }

        private static void Clear()
        {
            // Each test starts here so runs, definitions or servers left by earlier tests cannot
            // be queued or counted.
            Sql("DELETE FROM JobLog; DELETE FROM JobDefinition; DELETE FROM JobServer;");
        }

        private static DataRow Def(string name)
        {
            // Rows[0] throws when no definition has that name, which fails the test at the lookup.
            return Sql("SELECT * FROM JobDefinition WHERE Name = @p0", name).Rows[0];
        }

        private static string[] Queued()
        {
            // Sorting by name then Param gives a stable list to compare with arrays; a name
            // appears once per queued run.
            return Sql("SELECT d.Name FROM JobLog l JOIN JobDefinition d ON d.id = l.JobID ORDER BY d.Name, l.Param").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        private static DateTime? NextRun(string name)
        {
            var value = Def(name)["NextRun"];
            // A NULL NextRun maps to null, which the asserts treat as not scheduled.
            return value == DBNull.Value ? (DateTime?)null : (DateTime)value;
        }

        private static SocketResponse Call(string method, object data)
        {
            var request = new SocketRequest { Method = method, TranID = Guid.NewGuid().ToString() };
            request.SetData(data);
            return ServiceClient.Instance["JobCenter"].RequestSync(request);
        }

        private static BasePage<T> Page<T>(string method, T filter, int size, int index)
        {
            // The filter is wrapped in BasePage with PageSize and a PageIndex counted from 1, and
            // the reply is parsed back into the same page type with Data and TotalCount.
            return Call(method, new BasePage<T> { Params = filter, PageSize = size, PageIndex = index }).ParseData<BasePage<T>>();
        }

        private static void AddDefinition(string name, JobTriggerEnum trigger, DateTime detail, DateTime nextRun, bool inService = false)
        {
            // Every definition gets class Jobs.Test, one retry and Param "p-" plus its name, which
            // later asserts use to tell runs apart.
            var definition = new JobDefinitionModel { Name = name, JobClass = "Jobs.Test", Trigger = trigger, TriggerDetail = detail, NextRun = nextRun, RunningInService = inService, Enabled = true, RetryTimes = 1, Param = "p-" + name };
            Assert.True(Call("InsertJobDefinition", definition).ParseData<bool>());
        }

        [Fact]
        public void DispatcherCycleFillsNextRunPerTriggerQueuesDueJobsAndRetiresSilentServers()
        {
            Clear();
            // jc-silent was last seen 10 seconds ago against a CheckFrequency of 1000, jc-alive
            // just now against 60000; only jc-silent is expected to drop to status 0.
            Sql("INSERT INTO JobServer (JobServer, CheckFrequency, LastSeen) VALUES ('jc-silent', 1000, NOW() - INTERVAL 10 SECOND), ('jc-alive', 60000, NOW())");
            var now = DateTime.Now;
            // DateTime.MinValue means no NextRun yet, so the cycle derives one from Trigger and
            // TriggerDetail; jc-due already has one a minute past and is queued instead.
            AddDefinition("jc-daily", JobTriggerEnum.Daily, now.AddHours(-2), DateTime.MinValue);
            // Same minute, second passed: must go to the next hour, not stay due.
            AddDefinition("jc-hourly", JobTriggerEnum.Hourly, now.AddSeconds(-1), DateTime.MinValue);
            AddDefinition("jc-fixed", JobTriggerEnum.Fixed, now.AddHours(-1), DateTime.MinValue);
            // A Custom detail of 1:30 past midnight is expected to schedule about 90 minutes
            // ahead, checked below as 89 to 91 minutes.
            AddDefinition("jc-custom", JobTriggerEnum.Custom, new DateTime(2000, 1, 1, 1, 30, 0), DateTime.MinValue);
            AddDefinition("jc-due", JobTriggerEnum.Daily, now.AddHours(-3), now.AddMinutes(-1));

            new JobDispatcher().Execute();
            now = DateTime.Now;

            Assert.Equal(0, Int("SELECT Status FROM JobServer WHERE JobServer = 'jc-silent'"));
            Assert.Equal(1, Int("SELECT Status FROM JobServer WHERE JobServer = 'jc-alive'"));
            var daily = NextRun("jc-daily").Value;
            // Daily keeps TriggerDetail's time of day within the next 24 hours: a detail two hours
            // ago gives tomorrow at that time.
            Assert.True(daily > now && daily <= now.AddDays(1) && daily.TimeOfDay == ((DateTime)Def("jc-daily")["TriggerDetail"]).TimeOfDay);
            Assert.InRange(NextRun("jc-hourly").Value, now.AddMinutes(58), now.AddHours(1));
            Assert.InRange(NextRun("jc-custom").Value, now.AddMinutes(89), now.AddMinutes(91));
            // A Fixed job is queued once, loses its NextRun and becomes Completed, while the
            // queued Daily job becomes Working.
            Assert.Null(NextRun("jc-fixed"));
            Assert.Equal((int)JobStatusEnum.Completed, Convert.ToInt32(Def("jc-fixed")["Status"]));
            Assert.Null(NextRun("jc-due"));
            Assert.Equal((int)JobStatusEnum.Working, Convert.ToInt32(Def("jc-due")["Status"]));
            Assert.Equal(new[] { "jc-due", "jc-fixed" }, Queued());
            // The queued run copies the definition's Param into JobLog.
            Assert.Equal("p-jc-due", Sql("SELECT Param FROM JobLog ORDER BY Param").Rows[0][0]);

            // The next cycle resets the queued daily job and schedules it again; nothing is queued twice.
            new JobDispatcher().Execute();
            Assert.True(NextRun("jc-due") > DateTime.Now);
            Assert.Equal((int)JobStatusEnum.Initialized, Convert.ToInt32(Def("jc-due")["Status"]));
            Assert.Null(NextRun("jc-fixed"));
            Assert.Equal(new[] { "jc-due", "jc-fixed" }, Queued());
        }

        [Fact]
        public void MaintenanceWindowQueuesOnlyJobsThatRunInService()
        {
            Clear();
            // Both jobs fell due a minute ago; only the one with RunningInService true may be
            // queued while the window covers now.
            AddDefinition("jc-in-service", JobTriggerEnum.Daily, DateTime.Now, DateTime.Now.AddMinutes(-1), true);
            AddDefinition("jc-off-service", JobTriggerEnum.Daily, DateTime.Now, DateTime.Now.AddMinutes(-1));
            var saved = ConfigClient.Instance.GetValue("Platform", "SystemMaintenanceTime");
            var window = new MaintenanceModel { StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now.AddHours(1) };
            // The window, from an hour ago to an hour ahead, is stored as JSON under the key saved
            // above.
            Assert.True(ConfigClient.Instance.UpdateConfig("Platform", "SystemMaintenanceTime", SerializationService.SerializationToJson(window)));
            try
            {
                new JobDispatcher().Execute();
            }
            finally
            {
                ConfigClient.Instance.UpdateConfig("Platform", "SystemMaintenanceTime", saved);
            }
            Assert.Equal(new[] { "jc-in-service" }, Queued());
            // The off-service job is left unqueued with its NextRun intact, so it stays due for a
            // later cycle.
            Assert.NotNull(NextRun("jc-off-service"));

            // Out of the window again, the waiting one is queued. A config poll answered just before
            // the restore can put the window back into the client's cache until the next poll.
            Thread.Sleep(1000);
            Assert.True(Eventually(() => ConfigClient.Instance.GetValue("Platform", "SystemMaintenanceTime") == saved));
            new JobDispatcher().Execute();
            Assert.Equal(new[] { "jc-in-service", "jc-off-service" }, Queued());
        }

        [Fact]
        public void FailedRunsAreRetriedUpToRetryTimesAndAlertedOnce()
        {
            Clear();
            AddDefinition("jc-retry", JobTriggerEnum.Fixed, DateTime.MinValue, DateTime.MinValue);
            AddDefinition("jc-overdue", JobTriggerEnum.Fixed, DateTime.MinValue, DateTime.MinValue);
            // jc-overdue gets no retries and Overdue 1; with a run started 10 seconds ago it is
            // expected to end Failed with an "Overdue:" message.
            Sql("UPDATE JobDefinition SET RetryTimes = 0, Overdue = 1 WHERE Name = 'jc-overdue'");
            // A jc-retry run at status 5 with 3 steps and one retry, which the cycle should mark
            // Retried and follow with a new run.
            Sql("INSERT INTO JobLog (JobID, Status, Steps, RetryTimes, Param) SELECT id, 5, 3, 1, 'p1' FROM JobDefinition WHERE Name = 'jc-retry'");
            Sql("INSERT INTO JobLog (JobID, Status, Start, Message) SELECT id, 2, NOW() - INTERVAL 10 SECOND, 'slow' FROM JobDefinition WHERE Name = 'jc-overdue'");
            // The lowest JobLog id is the jc-retry run, which the new run must reference in
            // RetryRef.
            var first = (ulong)Int("SELECT MIN(id) FROM JobLog");
            logs.Clear();

            new JobDispatcher().Execute();
            // Both failed runs must end up flagged Notified; the count is polled rather than read
            // once.
            Assert.True(Eventually(() => Int("SELECT COUNT(*) FROM JobLog WHERE Notified = 1") == 2));
            var runs = Sql("SELECT l.*, d.Name FROM JobLog l JOIN JobDefinition d ON d.id = l.JobID ORDER BY l.id");
            Assert.Equal(3, runs.Rows.Count);
            Assert.Equal((int)JobStatusEnum.Retried, Convert.ToInt32(runs.Rows[0]["Status"]));
            Assert.Equal((int)JobStatusEnum.Failed, Convert.ToInt32(runs.Rows[1]["Status"]));
            Assert.Equal("Overdue: slow", runs.Rows[1]["Message"]);
            var retry = runs.Rows[2];
            Assert.Equal("jc-retry", retry["Name"]);
            // The new run starts at status 0 with RetrySeq 1, points back to the failed run and
            // copies its Steps and Param.
            Assert.Equal(new object[] { 0, 1, first, 3, "p1" }, new object[] { Convert.ToInt32(retry["Status"]), Convert.ToInt32(retry["RetrySeq"]), Convert.ToUInt64(retry["RetryRef"]), Convert.ToInt32(retry["Steps"]), retry["Param"] });

            // The retry fails too: it is alerted once and, with no retries left, not queued again.
            Sql("UPDATE JobLog SET Status = 5 WHERE id = @p0", retry["id"]);
            new JobDispatcher().Execute();
            new JobDispatcher().Execute();
            Assert.True(Eventually(() => Int("SELECT COUNT(*) FROM JobLog WHERE Notified = 1") == 3));
            new JobDispatcher().Execute();
            Thread.Sleep(300);
            Assert.Equal(3, Int("SELECT COUNT(*) FROM JobLog"));
            var sms = Sms();
            // Three recipients per alert times three alerts gives nine lines: two alerts for
            // jc-retry runs (6 lines) and one for jc-overdue (3).
            Assert.Equal(9, sms.Length);
            Assert.Equal(6, sms.Count(m => m.Contains("Job jc-retry error")));
            Assert.Equal(3, sms.Count(m => m.Contains("Job jc-overdue error")));
        }

        [Fact]
        public void WorkerRegistersRequestsStartsReportsAndCompletesAJob()
        {
            Clear();
            var worker = new JobServerModel { Server = "jc-worker", CheckFrequency = 60000 };
            // Registering the same server twice succeeds both times; with no queued runs
            // RequestJob answers status 100.
            Assert.True(Call("RegisterJobServer", worker).IsSuccess);
            Assert.True(Call("RegisterJobServer", worker).IsSuccess);
            Assert.Equal(100, Call("RequestJob", worker).Status);

            AddDefinition("jc-work", JobTriggerEnum.Fixed, DateTime.MinValue, DateTime.MinValue);
            AddDefinition("jc-pinned", JobTriggerEnum.Fixed, DateTime.MinValue, DateTime.MinValue);
            Sql("UPDATE JobDefinition SET Server = 'jc-other' WHERE Name = 'jc-pinned'");
            // Both definitions get a queued run, but jc-pinned is tied to server jc-other, so this
            // worker can take only jc-work.
            Sql("INSERT INTO JobLog (JobID, Param) SELECT id, Param FROM JobDefinition ORDER BY Name DESC");

            var job = Call("RequestJob", worker).ParseData<JobModel>();
            Assert.Equal(new object[] { "jc-work", "Jobs.Test", "jc-worker", (int)JobStatusEnum.Requested, "p-jc-work" }, new object[] { job.JobName, job.JobClass, job.Server, job.Status, job.Param });
            // Once the only eligible run is taken, another request answers 100 again.
            Assert.Equal(100, Call("RequestJob", worker).Status);

            Assert.True(Call("StartJob", job).IsSuccess);
            // A repeated StartJob answers 101 and a repeated CompleteJob 102, so each step is
            // accepted once per run.
            Assert.Equal(101, Call("StartJob", job).Status);
            Assert.True(Call("UpdateProgress", new JobModel { Id = job.Id, Steps = 2, Progress = 50, Message = "half" }).IsSuccess);
            Assert.Equal(50, Int("SELECT Progress FROM JobLog WHERE id = @p0", job.Id));
            var done = new JobModel { Id = job.Id, Status = (int)JobStatusEnum.Completed, Steps = 3, Message = "done" };
            Assert.True(Call("CompleteJob", done).IsSuccess);
            Assert.Equal(102, Call("CompleteJob", done).Status);
            var row = Sql("SELECT Status, Steps, Message, `End` FROM JobLog WHERE id = @p0", job.Id).Rows[0];
            Assert.Equal(new object[] { 4, 3, "done" }, new object[] { Convert.ToInt32(row[0]), Convert.ToInt32(row[1]), row[2] });
            Assert.NotEqual(DBNull.Value, row[3]);

            Assert.True(Call("UnregisterJobServer", worker).IsSuccess);
            Assert.Equal(0, Int("SELECT Status FROM JobServer WHERE JobServer = 'jc-worker'"));
            // Unregistering sets the server's status to 0; an unknown server name is refused.
            Assert.False(Call("UnregisterJobServer", new JobServerModel { Server = "jc-unknown" }).IsSuccess);
        }

        [Fact]
        public void AdminEditsDefinitionsQueuesRunsAndPagesWithTotals()
        {
            Clear();
            var detail = new DateTime(2000, 1, 1, 2, 30, 0);
            AddDefinition("jc-adm-a", JobTriggerEnum.Daily, detail, DateTime.MinValue);
            AddDefinition("jc-adm-b", JobTriggerEnum.Daily, detail, DateTime.MinValue, true);
            AddDefinition("jc-adm-c", JobTriggerEnum.Custom, detail, DateTime.MinValue);
            var id = Convert.ToInt32(Def("jc-adm-b")["id"]);

            // The name filter matches all three jc-adm definitions; page 2 of size 2 holds only
            // the third, jc-adm-c, while TotalCount still reports 3.
            var page = Page("SelectJobDefinitionByPage", new JobDefinitionModel { Name = "jc-adm" }, 2, 2);
            Assert.Equal(3, page.TotalCount);
            Assert.Equal("jc-adm-c", Assert.Single(page.Data).Name);
            Assert.Equal("jc-adm-c", Assert.Single(Page("SelectJobDefinitionByPage", new JobDefinitionModel { Trigger = JobTriggerEnum.Custom }, 10, 1).Data).Name);

            var definition = Call("SelectJobDefinitionByPrimaryKey", new JobDefinitionModel { Id = id }).ParseData<JobDefinitionModel>();
            Assert.Equal(new object[] { "jc-adm-b", JobTriggerEnum.Daily, detail, true, true, "p-jc-adm-b" }, new object[] { definition.Name, definition.Trigger, definition.TriggerDetail, definition.RunningInService, definition.Enabled, definition.Param });
            definition.Name = "jc-adm-b2";
            definition.Trigger = JobTriggerEnum.Hourly;
            definition.Enabled = false;
            // The update changes name, trigger and Enabled but leaves Param as it was, as the
            // read-back shows.
            Assert.True(Call("UpdateJobDefinition", definition).ParseData<bool>());
            definition = Call("SelectJobDefinitionByPrimaryKey", new JobDefinitionModel { Id = id }).ParseData<JobDefinitionModel>();
            Assert.Equal(new object[] { "jc-adm-b2", JobTriggerEnum.Hourly, false, "p-jc-adm-b" }, new object[] { definition.Name, definition.Trigger, definition.Enabled, definition.Param });
            // An unknown id parses to null instead of failing the call.
            Assert.Null(Call("SelectJobDefinitionByPrimaryKey", new JobDefinitionModel { Id = -1 }).ParseData<JobDefinitionModel>());

            Assert.True(Call("Insert_JobLog", new JobModel { JobID = id, Server = "jc-adm-s1" }).ParseData<bool>());
            Assert.True(Call("Insert_JobLog", new JobModel { JobID = id }).ParseData<bool>());
            // A JobID with no definition makes Insert_JobLog return false.
            Assert.False(Call("Insert_JobLog", new JobModel { JobID = -1 }).ParseData<bool>());
            var runs = Page("SelectJobLogByPage", new JobModel { JobID = id }, 1, 1);
            Assert.Equal(2, runs.TotalCount);
            var run = Assert.Single(runs.Data);
            // Page 1 of size 1 shows the run inserted without a Server, under the renamed
            // definition's name.
            Assert.Equal(new object[] { "jc-adm-b2", null, 0 }, new object[] { run.JobName, run.Server, run.Status });
            Assert.Equal("jc-adm-s1", Assert.Single(Page("SelectJobLogByPage", new JobModel { Server = "jc-adm-s1" }, 10, 1).Data).Server);

            Sql("INSERT INTO JobServer (JobServer, CheckFrequency) VALUES ('jc-adm-s1', 1000), ('jc-adm-s2', 1000), ('jc-adm-s3', 1000)");
            // Status 2 on s1's run counts as one running job for that server.
            Sql("UPDATE JobLog SET Status = 2 WHERE Server = 'jc-adm-s1'");
            var servers = Page("SelectJobServerByPage", new JobServerModel(), 2, 1);
            Assert.Equal(3, servers.TotalCount);
            Assert.Equal(new[] { "jc-adm-s1", "jc-adm-s2" }, servers.Data.Select(s => s.Server));
            Assert.Equal(new object[] { 1, 1000, 1 }, new object[] { servers.Data[0].RunningJobs, servers.Data[0].CheckFrequency, servers.Data[0].Status });
            // The server filter matches part of the name, so "s3" finds jc-adm-s3 alone.
            Assert.Equal(1, Page("SelectJobServerByPage", new JobServerModel { Server = "s3" }, 2, 1).TotalCount);
        }

        [Fact]
        public void SendmsgLogsOneLinePerConfiguredNumberOrTheBuiltInList()
        {
            logs.Clear();
            // With the configured list, one line is logged per number, in order.
            JobDispatcher.Sendmsg("hello");
            Assert.Equal(new[] { "SMS to 10000000011: hello", "SMS to 10000000012: hello", "SMS to 10000000013: hello" }, Sms());

            var saved = ConfigClient.Instance.GetValue("JobServer", "SystemErrorNotification");
            // An empty setting makes Sendmsg fall back to its own list of three numbers.
            Assert.True(ConfigClient.Instance.UpdateConfig("JobServer", "SystemErrorNotification", ""));
            try
            {
                logs.Clear();
                JobDispatcher.Sendmsg("fallback");
            }
            finally
            {
                ConfigClient.Instance.UpdateConfig("JobServer", "SystemErrorNotification", saved);
            }
            Assert.Equal(new[] { "SMS to 10000000001: fallback", "SMS to 10000000002: fallback", "SMS to 10000000003: fallback" }, Sms());
        }
    }
}
