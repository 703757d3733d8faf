using System;
using System.Data;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using Meltalix.JobCenter;
using MySql.Data.MySqlClient;

namespace Backend.Tests
{
    internal static class TestSupport
    {
        /// <summary>Every log event from the first read of this field on.</summary>
        public static readonly MemoryAppender Logs = Capture();

        private static MemoryAppender Capture()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(JobDispatcher).Assembly), appender);
            return appender;
        }

        /// <summary>Runs SQL with values @p0, @p1, ... on the job center database; the first result set.</summary>
        public static DataTable Sql(string text, params object[] args)
        {
            using (var adapter = new MySqlDataAdapter(text, Common.GetDBWrite()))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    adapter.SelectCommand.Parameters.AddWithValue("@p" + i, args[i]);
                }
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public static object Scalar(string text, params object[] args)
        {
            return Sql(text, args).Rows[0][0];
        }

        /// <summary>Polls (up to 5 s) until the condition holds.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }
    }
}
