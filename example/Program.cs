/*
 * Runs an end-to-end walkthrough that starts a loopback TCP socket server hosting the job center's
 * SocketService. It then drives, in order, the config client, the Redis cache, an app context
 * built from a token, metadata, the job center and the health checker, printing what each returns.
 * Later steps depend on earlier ones. The token is made with the DESKey read from config. The
 * metadata service comes from the context. The health check definition points at the socket
 * server's port, so the server is stopped only after the health checker has run.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Meltalix;
using Meltalix.Cache.Client;
using Meltalix.Core.DataAccess;
using Meltalix.Core.Job;
using Meltalix.Core.SocketModel;
using Meltalix.HealthChecker;
using Meltalix.JobCenter;
using Meltalix.ServiceCenterClient;
using Meltalix.YeeOffice.Context;
using Meltalix.YeeOffice.Metadata;
using MySql.Data.MySqlClient;
using Stubs.SocketServer;
using Config = Meltalix.ConfigClient.ConfigClient;

namespace Example
{
    /// <summary>
    /// Does the hosts' part once for every part: starts the socket server stand-in hosting the job
    /// center's SocketService, then drives each part and prints what came back.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            var server = new SocketServerHost(17001, "Meltalix.JobCenter.SocketService, Meltalix.JobCenter");
            server.Start();
            Console.WriteLine("Socket server stand-in on 127.0.0.1:{0} hosting SocketService", server.Port);

            Console.WriteLine("\n== Config client");
            // The DESKey under group AuthCenter is read again below to make the token.
            Console.WriteLine("AuthCenter/DESKey = {0}", Config.Instance.GetValue("AuthCenter", "DESKey"));
            // AddConfig answers false when the group/key already exists. The update that follows
            // sets "hello again" either way, so the printed value does not depend on earlier runs.
            Config.Instance.AddConfig("Example", "Greeting", "hello");
            Config.Instance.UpdateConfig("Example", "Greeting", "hello again");
            Console.WriteLine("Example/Greeting = {0}; groups: {1}", Config.Instance.GetValue("Example", "Greeting"), string.Join(", ", Config.Instance.GetGroups()));

            Console.WriteLine("\n== Cache on Redis");
            CacheHelper.Instance.Set("example-greeting", "cached hello", 60);
            Console.WriteLine("example-greeting = {0}", CacheHelper.Instance.Get<string>("example-greeting"));
            // On a missing key the counter starts at the seed, 1, so a first run prints 1. A run
            // within the 60-second expiry adds the delta and prints 2.
            Console.WriteLine("example-counter = {0}", CacheHelper.Instance.Increment("example-counter", 1, 1, 60));

            Console.WriteLine("\n== Context from a token");
            // The JSON has the fields of SecretModel. The "s" format writes Expired as
            // yyyy-MM-ddTHH:mm:ss with no zone, one hour after now.
            var secret = "{\"TenantID\":1,\"UserID\":1,\"Expired\":\"" + DateTime.Now.AddHours(1).ToString("s") + "\"}";
            IAppContext context = new ContextFactory().CreateAppContext(MakeToken(secret, Config.Instance.GetValue("AuthCenter", "DESKey")));
            Console.WriteLine("Tenant {0} '{1}', user {2}, databases: {3}", context.Tenant.TenantID, context.Tenant.TenantName,
                context.CurrentUserInfo.LoginName, string.Join(", ", context.TenantDBList.Select(d => d.DBName)));
            Console.WriteLine("Apps: {0}; domains: {1}; admin: {2}", string.Join(", ", context.Apps.Select(a => a.AppName)),
                string.Join(", ", context.Domains.Select(d => d.Domain)), context.Admin.LoginName);

            Console.WriteLine("\n== Metadata");
            var metadata = context.GetMetadataService();
            // The time suffix in HHmmss gives each run in a different second its own category
            // code.
            string code = "colors-" + DateTime.Now.ToString("HHmmss");
            long categoryID = metadata.CategoryAdd(code, "Colors", true, null, null, "example category");
            // The red entry is added with the category's ID in the third place.
            long red = metadata.MetadataAdd(categoryID, 1, categoryID, code + "-red", "Red", 1, true, null, null, null, null);
            // Dark red passes red's returned ID in that same place, which makes a two-level tree
            // that the loop below prints with each entry's level.
            metadata.MetadataAdd(categoryID, 2, red, code + "-dark-red", "Dark red", 1, true, null, null, null, null);
            Console.WriteLine("Category {0}: {1}", categoryID, metadata.GetCategoryByID(categoryID, false).Name);
            foreach (var entry in metadata.GetListByCategoryID(categoryID, false))
            {
                Console.WriteLine("  level {0} {1} '{2}'", entry.Level, entry.Code, entry.Name);
            }

            Console.WriteLine("\n== Job center");
            var jobCenter = ServiceClient.Instance["JobCenter"];
            // TriggerDetail is set a minute before now, ahead of the dispatcher run below.
            // JobClass is an assembly-qualified name so that Type.GetType can load it later.
            var definition = new JobDefinitionModel
            {
                Name = "Health check cleaning", JobClass = typeof(JobHealthCheckCleanning).AssemblyQualifiedName,
                Trigger = JobTriggerEnum.Fixed, TriggerDetail = DateTime.Now.AddMinutes(-1), Enabled = true, CreatedBy = "example", ModifiedBy = "example"
            };
            Console.WriteLine("InsertJobDefinition: {0}", Call(jobCenter, "InsertJobDefinition", definition).Data);
            new JobDispatcher().Execute();
            Console.WriteLine("JobDispatcher.Execute() done");
            var worker = new JobServerModel { Server = "example-worker", CheckFrequency = 60000 };
            Console.WriteLine("RegisterJobServer: status {0}", Call(jobCenter, "RegisterJobServer", worker).Status);
            var requested = Call(jobCenter, "RequestJob", worker);
            // The data of RequestJob's response is read as the JobModel that StartJob, the local
            // run and CompleteJob all use.
            var job = requested.ParseData<JobModel>();
            Console.WriteLine("RequestJob: status {0}, job {1} '{2}'", requested.Status, job.Id, job.JobName);
            Console.WriteLine("StartJob: status {0}", Call(jobCenter, "StartJob", job).Status);
            // The job's class is loaded by name and created with its parameterless constructor. It
            // must derive from JobImpBase or the cast throws.
            var result = ((JobImpBase)Activator.CreateInstance(Type.GetType(job.JobClass))).Execute(job);
            // The job's status and message are set before CompleteJob, so the job center receives
            // the outcome of the run made here.
            job.Status = (int)JobStatusEnum.Completed;
            job.Message = result.ToString();
            // Split(',')[0] keeps only the type name, e.g. "Ns.Job, Asm" gives "Ns.Job".
            Console.WriteLine("Ran {0}: {1}; CompleteJob: status {2}", job.JobClass.Split(',')[0], result, Call(jobCenter, "CompleteJob", job).Status);

            Console.WriteLine("\n== Health checker");
            // Adds a check of this server's port with a 60000 ms frequency, so the health checker
            // below probes the socket server started at the top.
            MeltalixMySqlHelper.ExecuteNonQuery(MeltalixMySqlHelper.GetConnection(Common.GetDBWrite()), CommandType.Text,
                "INSERT INTO HealthCheckDefinition (Name, ServerAddress, ServerPort, ServiceType, Frequency) VALUES (@name, '127.0.0.1', @port, 0, 60000)",
                new MySqlParameter("@name", "Example socket server"), new MySqlParameter("@port", server.Port));
            var host = new HealthCheckerHost();
            host.Execute();
            // Gives the checker one second to probe before it is stopped.
            Thread.Sleep(1000);
            host.Stop();
            // The query has no filter, so rows from earlier runs are printed too, oldest first by
            // id.
            var rows = MeltalixMySqlHelper.GetDataSet(MeltalixMySqlHelper.GetConnection(Common.GetDBRead()), CommandType.Text,
                "SELECT d.Name, l.Status, l.Created FROM HealthCheckLog l JOIN HealthCheckDefinition d ON d.id = l.HealthCheckId ORDER BY l.id");
            foreach (DataRow row in rows.Tables[0].Rows)
            {
                // Status is stored as an integer and cast to LogStatusEnum so that its name is
                // printed.
                Console.WriteLine("  {0}: {1} at {2}", row["Name"], (Meltalix.HealthChecker.Model.LogStatusEnum)Convert.ToInt32(row["Status"]), row["Created"]);
            }

            server.Stop();
            Console.WriteLine("\nDone.");
        }

        /// <summary>
        /// Sends one request and waits for its response. The TranID is a fresh GUID written as 32
        /// hex digits with no hyphens.
        /// </summary>
        private static SocketResponse Call(Meltalix.ServiceCenter.SocketClient.SocketClient client, string method, object data)
        {
            var request = new SocketRequest { Method = method, TranID = Guid.NewGuid().ToString("N") };
            request.SetData(data);
            return client.RequestSync(request);
        }

        /// <summary>
        /// Makes a token the way the README's "Tokens" describes, as the token issuer would.
        /// </summary>
        private static string MakeToken(string plainText, string key)
        {
            using (var aes = Aes.Create())
            {
                // SHA-256 of the key string gives 32 bytes, so AES runs with a 256-bit key
                // whatever the length of the config value.
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                // Aes.Create made a random IV, so the same plaintext gives a different token on
                // each call.
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);
                // The 16-byte IV goes before the ciphertext. For example, 60 bytes of JSON pad to
                // 64, the IV makes 80 bytes, and Base64 turns those into 108 characters.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }
    }
}
