/*
 * Returns absolute expiry times for cache entries, computed from local time now: 600 seconds ahead
 * for tenant data, 60 seconds ahead otherwise.
 */
using System;

namespace Meltalix.YeeOffice.Metadata.CacheConstants
{
    public class CacheTime
    {
        /// <summary>
        /// 设置缓存时间10分钟
        /// 刚读取到的缓存数据10分钟内不要实现更新作用 
        /// </summary>
        /// <returns></returns>
        public static DateTime GetTenantCacheTime()
        {
            return DateTime.Now.AddSeconds(600);
        }
        public static DateTime GetOneMinutes()
        {
            return DateTime.Now.AddSeconds(60);
        }
    }
}
