/*
 * Builds MySQL connections from configuration that is read again on every call: a string
 * dictionary fetched under MySQLConnection and flowcraft. Its Write entry gives the connection for
 * updates and its Read entry the connection for queries.
 */
using System.Collections.Generic;
using Meltalix.Core.DataAccess;

namespace Meltalix.YeeOffice.Metadata.Common
{
    public class ConnectionManager
    {
        /// <summary>
        /// 更新用的数据库
        /// </summary>
        /// <returns></returns>
        public static MeltalixMySqlConnection GetBaseWriteDB()
        {
            var conn = Meltalix.ConfigClient.ConfigClient.Instance.Get<Dictionary<string, string>>("MySQLConnection", "flowcraft");
            // A configuration dictionary without a Write key makes the indexer throw
            // KeyNotFoundException; the same holds for Read below.
            return new MeltalixMySqlConnection(conn["Write"], DbTypeEnum.MySql);
        }
        /// <summary>
        /// 查询用的数据库
        /// </summary>
        /// <returns></returns>
        public static MeltalixMySqlConnection GetBaseReadDB()
        {
            var conn= Meltalix.ConfigClient.ConfigClient.Instance.Get<Dictionary<string, string>>("MySQLConnection", "flowcraft");
            return new MeltalixMySqlConnection(conn["Read"], DbTypeEnum.MySql);
        }
    }
}
