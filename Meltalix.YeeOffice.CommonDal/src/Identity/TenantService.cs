using Meltalix.YeeOffice.CommonDal.Entity.Core;
using System.Collections.Generic;
using System.Linq;

namespace Meltalix.YeeOffice.Identity
{
    /// <summary>
    /// Looks up a tenant's databases by the app they belong to.
    /// </summary>
    public class TenantService
    {
        private List<TenantDBInfo> _TenantDBList;

        public TenantService(List<TenantDBInfo> tenantDBList)
        {
            _TenantDBList = tenantDBList;
        }

        /// <summary>
        /// Null when no database of the tenant belongs to the app.
        /// </summary>
        public TenantDBInfo GetDbMappingByAppKey(string appKey)
        {
            return _TenantDBList.FirstOrDefault(item => item.AppKey == appKey);
        }
    }
}
