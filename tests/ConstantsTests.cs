/*
 * Pins the exact text of core and tenant cache keys built from a tenant id plus a name or second
 * id, and checks that two keys built from the same pair of numbers stay distinct.
 */
using Meltalix.YeeOffice.Constants.Cache;
using Xunit;

namespace Backend.Tests
{
    public class ConstantsTests
    {
        [Fact]
        public void CacheKeysFollowTheirFormats()
        {
            Assert.Equal("Core_TenantInfo_5", CoreCache.CacheKey_Core(5, "TenantInfo"));
            Assert.Equal("Tenant_5_TenantLocation_LocationList", TenantCache.CacheKey_GetLocationList(5));
            Assert.Equal("Tenant_5_MerchantBaseGroup_IDALL", TenantCache.CacheKey_GetGroupIDAll(5));
            Assert.Equal("Tenant_5_MerchantBaseGroup_7", TenantCache.CacheKey_GetGroupIDByUserID(5, 7));
            Assert.Equal("Tenant_5_TenantOrganization_ByStatus", TenantCache.CacheKey_GetOrganizationByStatus(5));
            // Argument order differs here: the call passes 7 then 5, and the expected key puts 5
            // in the tenant slot and 7 at the end.
            Assert.Equal("Tenant_5_TenantModuleAuthority_7", TenantCache.CacheKey_HasModuleAuthority(7, 5));
        }

        [Fact]
        public void UserListByStatusKeyDiffersFromUserGroupKey()
        {
            Assert.NotEqual(TenantCache.CacheKey_GetUserGroupInfoByID(5, 1), TenantCache.CacheKey_GetUserListByStatus(5, 1));
        }
    }
}
