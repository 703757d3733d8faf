/*
 * Reads one tenant's database. CreateInstance stores the read connection and the tenant id once.
 * Every query then runs on that connection and is filtered by the stored tenant id, so a caller
 * cannot read another tenant's rows through this instance.
 */
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.CommonDal.Entity.Tenant;
using MySql.Data.MySqlClient;
using System.Data;

namespace Meltalix.YeeOffice.CommonDal.Dal
{
    /// <summary>
    /// Reads of one tenant's MerchantBase database.
    /// </summary>
    public class TenantDB : DalBase
    {
        private MeltalixMySqlConnection _ReadConn;
        private long _TenantID;

        private TenantDB(string readConn, string writeConn, long tenantID)
        {
            // Only the connection string is kept; each query still opens and closes its own
            // MySqlConnection through the helper.
            _ReadConn = MeltalixMySqlHelper.GetConnection(readConn);
            _TenantID = tenantID;
        }

        public static TenantDB CreateInstance(string readConn, string writeConn, long tenantID)
        {
            return new TenantDB(readConn, writeConn, tenantID);
        }

        /// <summary>
        /// The user with this account id in this tenant, or null when there is none.
        /// </summary>
        public UserInfo UserInfo_Get_ByToken(long userID)
        {
            // Both parameters are bound by name, and the tenant id comes from the instance rather
            // than the caller.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(_ReadConn, CommandType.Text,
                "SELECT TenantID, AccountID, LoginName, UserName FROM UserInfo WHERE TenantID = @TenantID AND AccountID = @AccountID",
                new MySqlParameter("@TenantID", _TenantID),
                new MySqlParameter("@AccountID", userID));
            // No matching row gives null; if several rows matched, only the first would be used.
            if (ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            DataRow row = ds.Tables[0].Rows[0];
            return new UserInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                AccountID = GetLong(row, "AccountID"),
                LoginName = GetString(row, "LoginName"),
                UserName = GetString(row, "UserName")
            };
        }
    }
}
