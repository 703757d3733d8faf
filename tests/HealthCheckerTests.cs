/*
 * Runs the health checker host against the database. Define wipes the check tables and inserts
 * definitions, Execute ticks the host so its checkers write HealthCheckLog rows, and Rows counts
 * those rows by a filter. Checks run in the background, so assertions poll with Eventually or
 * sleep before counting. Each test stops the host in finally, so checkers from one test cannot
 * keep writing into the next.
 */
using System;
using System.Threading;
using Aliyun.MNS;
using Aliyun.MNS.Model;
using Meltalix.Core.Job;
using Meltalix.HealthChecker;
using Meltalix.HealthChecker.Imps;
using Meltalix.JobCenter;
using Stubs.SocketServer;
using Xunit;
using static Backend.Tests.TestSupport;

namespace Backend.Tests
{
    /// <summary>The health checker as a job server runs it: HealthCheckerHost ticks and the cleaning job.</summary>
    public class HealthCheckerTests
    {
        private const string MQUrl = "http://mns.healthchecker.test";

        private static long Rows(string where, params object[] args)
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM HealthCheckLog WHERE " + where, args));
        }

        /// <summary>Clears the health check tables and adds definitions (name, ServiceType, port, MQName, Frequency, MQDelayCheck).</summary>
        private static int[] Define(params object[][] definitions)
        {
            Sql("DELETE FROM HealthCheckLog; DELETE FROM HealthCheckDefinition;");
            var ids = new int[definitions.Length];
            for (int i = 0; i < definitions.Length; i++)
            {
                ids[i] = Convert.ToInt32(Scalar("INSERT INTO HealthCheckDefinition (Name, ServiceType, ServerAddress, ServerPort, MQUrl, MQName, Frequency, MQDelayCheck) " +
                    "VALUES (@p0, @p1, '127.0.0.1', @p2, @p3, @p4, @p5, @p6); SELECT LAST_INSERT_ID();",
                    definitions[i][0], definitions[i][1], definitions[i][2], MQUrl, definitions[i][3], definitions[i][4], definitions[i][5]));
            }
            return ids;
        }

        [Fact]
        public void SocketServerChecksLogTheAnswerAndFollowDefinitionChanges()
        {
            var server = new SocketServerHost(0, "Meltalix.JobCenter.SocketService, Meltalix.JobCenter");
            server.Start();
            // hc-up targets the started server's port and hc-down port 1; the asserts below expect
            // only status 0 for the first and only status 1 for the second.
            int[] ids = Define(new object[] { "hc-up", 0, server.Port, null, 200, 0 }, new object[] { "hc-down", 0, 1, null, 200, 0 });
            var host = new HealthCheckerHost();
            try
            {
                host.Execute();
                // Waiting until both have logged keeps the zero counts below from passing on an
                // empty log.
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0 AND Status = 0", ids[0]) > 0 && Rows("HealthCheckId = @p0", ids[1]) > 0));
                Assert.Equal(0, Rows("HealthCheckId = @p0 AND Status <> 0", ids[0]));
                Assert.True(Rows("HealthCheckId = @p0 AND Status = 1", ids[1]) > 0);
                Assert.Equal(0, Rows("HealthCheckId = @p0 AND Status <> 1", ids[1]));

                // A newer Modified moves the running checker to the server's port; a disabled definition stops.
                Sql("UPDATE HealthCheckDefinition SET ServerPort = @p0, Modified = Modified + INTERVAL 1 MINUTE WHERE id = @p1", server.Port, ids[1]);
                Sql("UPDATE HealthCheckDefinition SET Enabled = 0 WHERE id = @p0", ids[0]);
                host.Execute();
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0 AND Status = 0", ids[1]) > 0));
                // The first pause lets a check already under way for the disabled definition
                // finish; the count must then hold for another 500 ms, showing its checker
                // stopped.
                Thread.Sleep(300);
                long stopped = Rows("HealthCheckId = @p0", ids[0]);
                Thread.Sleep(500);
                Assert.Equal(stopped, Rows("HealthCheckId = @p0", ids[0]));
            }
            finally
            {
                host.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void ADefinitionThatCannotStartLeavesTheOthersRunning()
        {
            // ServiceType 9 cannot be started, yet the job-type definition after it must still
            // log.
            int[] ids = Define(new object[] { "hc-unknown-type", 9, 0, null, 200, 0 }, new object[] { "hc-job-after", 2, 0, null, 200, 0 });
            var host = new HealthCheckerHost();
            try
            {
                host.Execute();
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0", ids[1]) > 0));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void JobCheckNamesJobsNotProcessedInTimeElseLogsSuccess()
        {
            int id = Define(new object[] { "hc-job", 2, 0, null, 200, 0 })[0];
            // hc-late's NextRun is an hour back and hc-waiting's only ten seconds, against the
            // same DelayCheck of 60; hc-off is disabled, so the failure message names hc-late
            // alone.
            Sql("DELETE FROM JobDefinition; INSERT INTO JobDefinition (Name, JobClass, NextRun, DelayCheck, Enabled) VALUES " +
                "('hc-late', 'x', NOW() - INTERVAL 1 HOUR, 60, 1), ('hc-waiting', 'x', NOW() - INTERVAL 10 SECOND, 60, 1), ('hc-off', 'x', NOW() - INTERVAL 1 HOUR, 60, 0)");
            var host = new HealthCheckerHost();
            try
            {
                host.Execute();
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0", id) > 0));
                Assert.Equal("hc-late;", Scalar("SELECT Message FROM HealthCheckLog WHERE HealthCheckId = @p0 AND Status = 1 LIMIT 1", id));
                Assert.Equal(0, Rows("HealthCheckId = @p0 AND Status = 0", id));

                // With every NextRun in the future no job is late, so a later tick of the same
                // checker logs status 0.
                Sql("UPDATE JobDefinition SET NextRun = NOW() + INTERVAL 1 HOUR");
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0 AND Status = 0", id) > 0));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void MQCheckAlertsOnceWhenNotConsumedInTimeAndNotWhenConsumed()
        {
            // Both queue definitions use Frequency 4000 and MQDelayCheck 1; only hc-seen's probe
            // is received and completed below.
            int[] ids = Define(new object[] { "hc-mq-lost", 1, 0, "hc-lost", 4000, 1 }, new object[] { "hc-mq-seen", 1, 0, "hc-seen", 4000, 1 });
            // The queue client uses the same endpoint constant as the definitions, so it reads the
            // probes the checker sent to hc-seen.
            Queue queue = new MNSClient("id", "secret", MQUrl).GetNativeQueue("hc-seen");
            var consumer = new MQChecker();
            var host = new HealthCheckerHost();
            try
            {
                host.Execute();
                Message message = null;
                Assert.True(Eventually(() => (message = queue.ReceiveMessage()) != null));
                // IsHealthCheck separates probe bodies from ordinary messages; CompleteMQCheck
                // then marks the probe's log row, seen as one status 2 row with Checked set.
                Assert.True(consumer.IsHealthCheck(message.Body));
                Assert.False(consumer.IsHealthCheck("order;1"));
                consumer.CompleteMQCheck(message.Body);
                Assert.Equal(1, Rows("HealthCheckId = @p0 AND Status = 2 AND Checked IS NOT NULL", ids[1]));

                // Past MQDelayCheck (1 s) two ticks: the unchecked probe alerts once, the consumed one never.
                Thread.Sleep(2200);
                host.Execute();
                // The alert is sent on a pool task, which the checkers' sleeping loops can delay.
                Assert.True(Eventually(() => Rows("HealthCheckId = @p0 AND Notified = 1", ids[0]) > 0));
                // A further tick after the alert must not notify the unchecked probe again, so its
                // count stays 1.
                host.Execute();
                Thread.Sleep(200);
                Assert.Equal(1, Rows("HealthCheckId = @p0 AND Notified = 1", ids[0]));
                Assert.Equal(0, Rows("HealthCheckId = @p0 AND Notified = 1", ids[1]));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void CleaningDeletesOldRowsAndSucceedsWhenNoneAreLeft()
        {
            Define();
            // One row two days old and one fresh: only the old row may be deleted, and a second
            // run with nothing left to delete must still report Success.
            Sql("INSERT INTO HealthCheckLog (HealthCheckId, Status, Created) VALUES (0, 0, NOW() - INTERVAL 2 DAY), (0, 0, NOW())");
            var job = new JobHealthCheckCleanning();
            Assert.Equal(JobRunningResult.Success, job.Execute(new JobModel()));
            Assert.Equal(1, Rows("Created > NOW() - INTERVAL 1 DAY"));
            Assert.Equal(0, Rows("Created < NOW() - INTERVAL 1 DAY"));
            Assert.Equal(JobRunningResult.Success, job.Execute(new JobModel()));
        }
    }
}
