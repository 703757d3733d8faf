/*
 * Builds tenant-scoped string cache keys; every helper passes a fixed type segment and a key
 * segment to CacheKey_Tenant, so all keys share one format.
 */
namespace Meltalix.YeeOffice.Constants.Cache
{
    /// <summary>
    /// 所有租户缓存的KEY集中于此
    /// </summary>
    public static class TenantCache
    {
        /// <summary>
        /// Key format is Tenant_{tenantID}_{type}_{key}; for example tenant 5, type
        /// "TenantLocation", key "LocationList" gives "Tenant_5_TenantLocation_LocationList".
        /// </summary>
        public static string CacheKey_Tenant(object key, string type, long tenantID)
        {
            // The key is formatted through string.Format, so numeric IDs appear as their decimal
            // text and a null key leaves the last segment empty.
            return string.Format("Tenant_{0}_{1}_{2}", tenantID, type, key);
        }
        /// <summary>
        /// Uses the fixed key "IDALL" under the same type that per-user group keys use.
        /// </summary>
        public static string CacheKey_GetGroupIDAll(long tenantID)
        {
            return CacheKey_Tenant("IDALL", "MerchantBaseGroup", tenantID);
        }
        public static string CacheKey_GetGroupIDByUserID(long tenantID, long userID)
        {
            // For user 7 in tenant 5 this gives "Tenant_5_MerchantBaseGroup_7", which cannot
            // collide with the "IDALL" key because a long never formats as "IDALL".
            return CacheKey_Tenant(userID, "MerchantBaseGroup", tenantID);
        }
        public static string CacheKey_GetLocationList(long tenantID)
        {
            return CacheKey_Tenant("LocationList", "TenantLocation", tenantID);
        }
        public static string CacheKey_GetOrganizationByStatus(long tenantID)
        {
            return CacheKey_Tenant("ByStatus", "TenantOrganization", tenantID);
        }
        public static string CacheKey_GetUserGroupInfoByID(long tenantID, long id)
        {
            return CacheKey_Tenant(id, "TenantUserGroupInfo", tenantID);
        }
        public static string CacheKey_GetUserListByStatus(long tenantID, int status)
        {
            // Each status value gets its own entry; status 1 in tenant 5 gives
            // "Tenant_5_TenantUserListByStatus_1".
            return CacheKey_Tenant(status, "TenantUserListByStatus", tenantID);
        }
        /// <summary>
        /// The parameters come userID first, then tenantID, unlike the other helpers.
        /// </summary>
        public static string CacheKey_HasModuleAuthority(long userID, long tenantID)
        {
            return CacheKey_Tenant(userID, "TenantModuleAuthority", tenantID);
        }
    }
}
