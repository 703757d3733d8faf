/*
 * Reads the job center's MySQL connection setting from ConfigClient as JSON and turns it into a
 * model with Read and Write connection strings. Each public getter returns one of the two strings.
 */
using System;
using Meltalix.ConfigClient;

namespace Meltalix.JobCenter {
    public class Common {
        static LogHelper log = LogHelper.GetLogger(typeof(Common));

        private static DBConectionStringModel GetDBConnection() {
            string configDBConnection = ConfigClient.ConfigClient.Instance.GetValue(Consts.CONFIG_GROUP_MYSQLCONNECTION, Consts.CONFIG_KEY_Meltalix_JOBCENTER);
            if (string.IsNullOrWhiteSpace(configDBConnection)){
                log.ErrorFormat("主数据库链接字符串未配置");
            }

            return configDBConnection.DeserializeJsonTo<DBConectionStringModel>();
        }
        /// <summary>
        /// Each getter looks the setting up and parses it again, since nothing is cached in this
        /// class.
        /// </summary>
        public static string GetDBRead() {
            return GetDBConnection().Read;
        }

        public static string GetDBWrite() {
            return GetDBConnection().Write;
        }

    }
    [Serializable]
    public class DBConectionStringModel {
        public string Read { get; set; }
        public string Write { get; set; }
    }
}
