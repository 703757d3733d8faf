/*
 * Holds the tenant and user identity from a SecretModel. It fetches tenant data only when a
 * property is first read, then keeps the result in a private field for the life of the instance.
 * Most properties query CoreDB by the secret's TenantID. BaseDBConn picks one entry out of
 * TenantDBList, and CurrentUserInfo queries the tenant database through that entry's connection
 * strings. So the first read of CurrentUserInfo can load TenantDBList and BaseDBConn before the
 * user lookup runs.
 */
using Meltalix.YeeOffice.CommonDal.Dal;
using Meltalix.YeeOffice.CommonDal.Entity.Core;
using Meltalix.YeeOffice.CommonDal.Entity.Tenant;
using Meltalix.YeeOffice.Constants.ConfigServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Meltalix.YeeOffice.Context
{
    public class AppContext : IAppContext
    {
        /// <summary>
        /// The secret is stored as given and its Expired value is not checked here; ContextFactory
        /// does that check before calling this constructor.
        /// </summary>
        public AppContext(Meltalix.YeeOffice.CommonDal.Entity.System.SecretModel secret)
        {
            _Secret = secret;
        }

        /// <summary>
        /// Builds a secret from bare IDs with Expired set to DateTime.MaxValue, so this context
        /// never counts as expired; other SecretModel fields keep their defaults.
        /// </summary>
        public AppContext(long tenantID, long userID)
        {
            _Secret = new Meltalix.YeeOffice.CommonDal.Entity.System.SecretModel() {
                TenantID = tenantID,
                UserID = userID,
                Expired = DateTime.MaxValue
            };
        }

        private static LogHelper log = LogHelper.GetLogger(typeof(AppContext));
        /// <summary>
        /// Supplies TenantID and UserID to every load below; if it is null, each of those loads
        /// throws NullReferenceException.
        /// </summary>
        private Meltalix.YeeOffice.CommonDal.Entity.System.SecretModel _Secret = null;

        /// <summary>
        /// Cache fields, each null until its property is first read. A loader that returns null
        /// leaves the field null, so the next read queries again.
        /// </summary>
        private UserInfo _CurrentUserInfo = null;
        private TenantInfo _Tenant = null;
        private List<TenantDBInfo> _TenantDBLists = null;
        private List<TenantAppInstallInfo> _TenantAppInstallInfo = null;
        private TenantDBInfo _BaseDBConn = null;
        private List<TenantAppInfo> _Apps = null;
        private List<TenantAPIMapping> _ApiMapping = null;
        private List<TenantDomainInfo> _Domains = null;
        private TenantSPAdminInfo _Admin = null;

        /// <summary>
        /// 当前租户的安装的应用列表
        /// </summary>
        public List<TenantAppInstallInfo> TenantAppInstallInfo
        {
            get
            {
                if (_TenantAppInstallInfo == null)
                {
                    // Later reads return this same list instance, so a change a caller makes to it
                    // is seen by every other reader of this context.
                    _TenantAppInstallInfo = CoreDB.GetTenantAppInstallInfo(_Secret.TenantID);
                }
                return _TenantAppInstallInfo;
            }
        }

        /// <summary>
        /// 融云应用数据库连接串
        /// </summary>
        public TenantDBInfo BaseDBConn
        {
            get
            {
                if (_BaseDBConn == null)
                {
                    // First throws InvalidOperationException when no entry's DBName equals
                    // SystemBaseVariable.MERCHANTBASE_CONN_NAME; reading TenantDBList here also
                    // triggers its load if needed.
                    _BaseDBConn = TenantDBList.First(item => item.DBName == SystemBaseVariable.MERCHANTBASE_CONN_NAME);
                }
                return _BaseDBConn;
            }
        }

        /// <summary>
        /// 核心数据库里租户信息
        /// </summary>
        public TenantInfo Tenant
        {
            get
            {
                if (_Tenant == null)
                {
                    _Tenant = CoreDB.GetTenantInfo(_Secret.TenantID);
                }
                return _Tenant;
            }
        }
        /// <summary>
        /// 当前租户的数据库列表，包含融云数据库和应用数据库
        /// </summary>
        public List<TenantDBInfo> TenantDBList
        {
            get
            {
                if (_TenantDBLists == null)
                {
                    _TenantDBLists = CoreDB.GetTenantDBInfo(_Secret.TenantID);
                }
                return _TenantDBLists;
            }
        }
        /// <summary>
        ///  当前用户信息
        /// </summary>
        public UserInfo CurrentUserInfo
        {
            get
            {
                if (_CurrentUserInfo == null)
                {
                    // Builds a tenant database instance from BaseDBConn's read and write
                    // connection strings and the tenant ID, then looks the user up by
                    // _Secret.UserID.
                    _CurrentUserInfo = TenantDB.CreateInstance(BaseDBConn.ReadDBConn, BaseDBConn.WriteDBConn, _Secret.TenantID).UserInfo_Get_ByToken(_Secret.UserID);
                    // When no user is found nothing is cached, so every read repeats the lookup.
                    if (_CurrentUserInfo != null)
                    {
                        // The loaded user is stamped with this context's tenant ID and read
                        // connection string before it is cached, so the returned UserInfo carries
                        // both.
                        _CurrentUserInfo.TenantID = _Secret.TenantID;
                        _CurrentUserInfo.ReadDBConnection = this.BaseDBConn.ReadDBConn;
                    }
                }
                return _CurrentUserInfo;
            }
        }

        /// <summary>
        /// 当前租户的应用列表
        /// </summary>
        public List<TenantAppInfo> Apps
        {
            get
            {
                if (_Apps == null)
                {
                    // Like the other CoreDB-backed properties, the list is fetched once per
                    // context by TenantID and reused afterwards.
                    _Apps = CoreDB.GetTenantAppInfo(_Secret.TenantID);
                }
                return _Apps;
            }
        }

        /// <summary>
        /// 获取当前租户的应用授权列表
        /// </summary>
        public List<TenantAPIMapping> ApiMapping
        {
            get
            {
                if (_ApiMapping == null)
                {
                    _ApiMapping = CoreDB.GetTenantApiInfo(_Secret.TenantID);
                }
                return _ApiMapping;
            }
        }

        /// <summary>
        /// 当前租户域名列表
        /// </summary>
        public List<TenantDomainInfo> Domains
        {
            get
            {
                if (_Domains == null)
                {
                    _Domains = CoreDB.GetTenantDomainInfo(_Secret.TenantID);
                }
                return _Domains;
            }
        }

        /// <summary>
        /// 获取当前租户的超级管理员信息
        /// </summary>
        public TenantSPAdminInfo Admin
        {
            get
            {
                if (_Admin == null)
                {
                    // Loaded by TenantID on first read; a null result is fetched again on the next
                    // read.
                    _Admin = CoreDB.GetTenantAdminInfo(_Secret.TenantID);
                }
                return _Admin;
            }
        }
    }
}
