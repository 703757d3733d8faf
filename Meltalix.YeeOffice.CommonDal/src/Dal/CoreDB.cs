/*
 * Reads tenant records from the core database. Each public method passes a one-table SELECT,
 * filtered by @TenantID, to GetTenantRows. That method runs the query on the read connection and
 * maps every row with the given lambda. The single-record lookups take the first mapped row and
 * the others return the whole list. GetReadConnection asks ConfigClient for the connection string
 * on each call, so this class keeps no connection state.
 */
using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.CommonDal.Entity.Core;
using Meltalix.YeeOffice.Constants.ConfigServer;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Meltalix.YeeOffice.CommonDal.Dal
{
    /// <summary>
    /// Reads of the core database, whose connection strings come from the AuthCenter config group.
    /// </summary>
    public class CoreDB : DalBase
    {
        internal static MeltalixMySqlConnection GetReadConnection()
        {
            // The connection string is read from the AuthCenter config group under the
            // read-connection key on every call.
            return MeltalixMySqlHelper.GetConnection(Meltalix.ConfigClient.ConfigClient.Instance.GetValue(AuthCenterConst.AC_GROUP_NAME, AuthCenterConst.AC_DB_READ_CONNECTION));
        }

        internal static MeltalixMySqlConnection GetWriteConnection()
        {
            return MeltalixMySqlHelper.GetConnection(Meltalix.ConfigClient.ConfigClient.Instance.GetValue(AuthCenterConst.AC_GROUP_NAME, AuthCenterConst.AC_DB_WRITE_CONNECTION));
        }

        /// <summary>
        /// Null when the tenant does not exist.
        /// </summary>
        public static TenantInfo GetTenantInfo(long tenantID)
        {
            // FirstOrDefault returns null for an unknown tenant; if several rows matched, only the
            // first would be kept.
            return GetTenantRows("SELECT TenantID, TenantName FROM Tenant WHERE TenantID = @TenantID", tenantID, row => new TenantInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                TenantName = GetString(row, "TenantName")
            }).FirstOrDefault();
        }

        public static List<TenantDBInfo> GetTenantDBInfo(long tenantID)
        {
            // A tenant can have several databases, so all rows are returned; an empty list means
            // none are registered.
            return GetTenantRows("SELECT TenantID, DBName, AppKey, ReadDBConn, WriteDBConn FROM TenantDB WHERE TenantID = @TenantID", tenantID, row => new TenantDBInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                DBName = GetString(row, "DBName"),
                AppKey = GetString(row, "AppKey"),
                ReadDBConn = GetString(row, "ReadDBConn"),
                WriteDBConn = GetString(row, "WriteDBConn")
            });
        }

        public static List<TenantAppInfo> GetTenantAppInfo(long tenantID)
        {
            // One entry per TenantApp row of this tenant, in the order the query returns them.
            return GetTenantRows("SELECT TenantID, AppID, AppKey, AppName FROM TenantApp WHERE TenantID = @TenantID", tenantID, row => new TenantAppInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                AppID = GetLong(row, "AppID"),
                AppKey = GetString(row, "AppKey"),
                AppName = GetString(row, "AppName")
            });
        }

        public static List<TenantAppInstallInfo> GetTenantAppInstallInfo(long tenantID)
        {
            // Installed is mapped through GetDateTime, the DalBase helper.
            return GetTenantRows("SELECT TenantID, AppID, AppKey, Installed FROM TenantAppInstall WHERE TenantID = @TenantID", tenantID, row => new TenantAppInstallInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                AppID = GetLong(row, "AppID"),
                AppKey = GetString(row, "AppKey"),
                Installed = GetDateTime(row, "Installed")
            });
        }

        public static List<TenantAPIMapping> GetTenantApiInfo(long tenantID)
        {
            // Each mapping pairs an AppKey with the ApiUrl to call for this tenant.
            return GetTenantRows("SELECT TenantID, AppKey, ApiUrl FROM TenantAPIMapping WHERE TenantID = @TenantID", tenantID, row => new TenantAPIMapping()
            {
                TenantID = GetLong(row, "TenantID"),
                AppKey = GetString(row, "AppKey"),
                ApiUrl = GetString(row, "ApiUrl")
            });
        }

        public static List<TenantDomainInfo> GetTenantDomainInfo(long tenantID)
        {
            return GetTenantRows("SELECT TenantID, Domain FROM TenantDomain WHERE TenantID = @TenantID", tenantID, row => new TenantDomainInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                Domain = GetString(row, "Domain")
            });
        }

        /// <summary>
        /// Null when the tenant has no administrator.
        /// </summary>
        public static TenantSPAdminInfo GetTenantAdminInfo(long tenantID)
        {
            // As with GetTenantInfo, no row gives null and only the first row is used.
            return GetTenantRows("SELECT TenantID, AccountID, LoginName FROM TenantSPAdmin WHERE TenantID = @TenantID", tenantID, row => new TenantSPAdminInfo()
            {
                TenantID = GetLong(row, "TenantID"),
                AccountID = GetLong(row, "AccountID"),
                LoginName = GetString(row, "LoginName")
            }).FirstOrDefault();
        }

        /// <summary>
        /// Runs the query for one tenant on the read connection and maps each row.
        /// </summary>
        private static List<T> GetTenantRows<T>(string sql, long tenantID, Func<DataRow, T> map)
        {
            // Each caller's SQL names @TenantID, the one parameter this method adds.
            DataSet ds = MeltalixMySqlHelper.GetDataSet(GetReadConnection(), CommandType.Text, sql, new MySqlParameter("@TenantID", tenantID));
            // A SELECT with no matching rows still yields an empty first table, so the result is
            // an empty list rather than null.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(map).ToList();
        }
    }
}
