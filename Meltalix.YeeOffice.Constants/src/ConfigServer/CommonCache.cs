/*
 * Names the common cache configuration group and its setting for how long tenant data stays
 * cached.
 */
namespace Meltalix.YeeOffice.Constants.ConfigServer
{
    public class CommonCache
    {
        public const string CC_GROUP_NAME = "CommonCache";

        /// <summary>
        /// 租户缓存数据的时间，以秒为单位
        /// </summary>
        public const string CC_TENANT_CACHE_SECOND = "TenantCacheSecond";
    }
}
