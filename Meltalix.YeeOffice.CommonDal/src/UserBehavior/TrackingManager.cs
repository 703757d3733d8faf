/*
 * Writes one UserTracking row to the core database's write connection for each call, holding the
 * tenant, user, app key, token and exception text. The row's Created time comes from the database
 * server's NOW(), not from the calling machine's clock.
 */
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.CommonDal.Dal;
using MySql.Data.MySqlClient;
using System.Data;

namespace Meltalix.YeeOffice.UserBehavior
{
    /// <summary>
    /// Records token use in the core database.
    /// </summary>
    public class TrackingManager
    {
        public static void AddLog(long tenantID, long userID, string appKey, string token, string exception)
        {
            // All five values are bound as MySqlParameters, so token and exception text never
            // become part of the SQL text.
            MeltalixMySqlHelper.ExecuteNonQuery(CoreDB.GetWriteConnection(), CommandType.Text,
                "INSERT INTO UserTracking (TenantID, UserID, AppKey, Token, Exception, Created) VALUES (@TenantID, @UserID, @AppKey, @Token, @Exception, NOW())",
                new MySqlParameter("@TenantID", tenantID),
                new MySqlParameter("@UserID", userID),
                new MySqlParameter("@AppKey", appKey),
                new MySqlParameter("@Token", token),
                new MySqlParameter("@Exception", exception));
        }
    }
}
