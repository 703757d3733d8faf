using Meltalix.Core.DataAccess;
using Meltalix.YeeOffice.CommonDal.Entity.Core;
using Meltalix.YeeOffice.Constants.ConfigServer;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;

namespace Meltalix.YeeOffice.CommonDal.Dal
{
    /// <summary>
    /// Reads of the core database, whose connection strings come from the AuthCenter config group.
    /// </summary>
    public class CoreDB : DalBase
    {
        internal static MeltalixMySqlConnection GetReadConnection()
        {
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
            DataRowCollection rows = GetTenantRows("SELECT TenantID, TenantName FROM Tenant WHERE TenantID = @TenantID", tenantID);
            if (rows.Count == 0)
            {
                return null;
            }
            return new TenantInfo()
            {
                TenantID = GetLong(rows[0], "TenantID"),
                TenantName = GetString(rows[0], "TenantName")
            };
        }

        public static List<TenantDBInfo> GetTenantDBInfo(long tenantID)
        {
            List<TenantDBInfo> list = new List<TenantDBInfo>();
            foreach (DataRow row in GetTenantRows("SELECT TenantID, DBName, AppKey, ReadDBConn, WriteDBConn FROM TenantDB WHERE TenantID = @TenantID", tenantID))
            {
                list.Add(new TenantDBInfo()
                {
                    TenantID = GetLong(row, "TenantID"),
                    DBName = GetString(row, "DBName"),
                    AppKey = GetString(row, "AppKey"),
                    ReadDBConn = GetString(row, "ReadDBConn"),
                    WriteDBConn = GetString(row, "WriteDBConn")
                });
            }
            return list;
        }

        public static List<TenantAppInfo> GetTenantAppInfo(long tenantID)
        {
            List<TenantAppInfo> list = new List<TenantAppInfo>();
            foreach (DataRow row in GetTenantRows("SELECT TenantID, AppID, AppKey, AppName FROM TenantApp WHERE TenantID = @TenantID", tenantID))
            {
                list.Add(new TenantAppInfo()
                {
                    TenantID = GetLong(row, "TenantID"),
                    AppID = GetLong(row, "AppID"),
                    AppKey = GetString(row, "AppKey"),
                    AppName = GetString(row, "AppName")
                });
            }
            return list;
        }

        public static List<TenantAppInstallInfo> GetTenantAppInstallInfo(long tenantID)
        {
            List<TenantAppInstallInfo> list = new List<TenantAppInstallInfo>();
            foreach (DataRow row in GetTenantRows("SELECT TenantID, AppID, AppKey, Installed FROM TenantAppInstall WHERE TenantID = @TenantID", tenantID))
            {
                list.Add(new TenantAppInstallInfo()
                {
                    TenantID = GetLong(row, "TenantID"),
                    AppID = GetLong(row, "AppID"),
                    AppKey = GetString(row, "AppKey"),
                    Installed = GetDateTime(row, "Installed")
                });
            }
            return list;
        }

        public static List<TenantAPIMapping> GetTenantApiInfo(long tenantID)
        {
            List<TenantAPIMapping> list = new List<TenantAPIMapping>();
            foreach (DataRow row in GetTenantRows("SELECT TenantID, AppKey, ApiUrl FROM TenantAPIMapping WHERE TenantID = @TenantID", tenantID))
            {
                list.Add(new TenantAPIMapping()
                {
                    TenantID = GetLong(row, "TenantID"),
                    AppKey = GetString(row, "AppKey"),
                    ApiUrl = GetString(row, "ApiUrl")
                });
            }
            return list;
        }

        public static List<TenantDomainInfo> GetTenantDomainInfo(long tenantID)
        {
            List<TenantDomainInfo> list = new List<TenantDomainInfo>();
            foreach (DataRow row in GetTenantRows("SELECT TenantID, Domain FROM TenantDomain WHERE TenantID = @TenantID", tenantID))
            {
                list.Add(new TenantDomainInfo()
                {
                    TenantID = GetLong(row, "TenantID"),
                    Domain = GetString(row, "Domain")
                });
            }
            return list;
        }

        /// <summary>
        /// Null when the tenant has no administrator.
        /// </summary>
        public static TenantSPAdminInfo GetTenantAdminInfo(long tenantID)
        {
            DataRowCollection rows = GetTenantRows("SELECT TenantID, AccountID, LoginName FROM TenantSPAdmin WHERE TenantID = @TenantID", tenantID);
            if (rows.Count == 0)
            {
                return null;
            }
            return new TenantSPAdminInfo()
            {
                TenantID = GetLong(rows[0], "TenantID"),
                AccountID = GetLong(rows[0], "AccountID"),
                LoginName = GetString(rows[0], "LoginName")
            };
        }

        private static DataRowCollection GetTenantRows(string sql, long tenantID)
        {
            DataSet ds = MeltalixMySqlHelper.GetDataSet(GetReadConnection(), CommandType.Text, sql, new MySqlParameter("@TenantID", tenantID));
            return ds.Tables[0].Rows;
        }
    }
}
