/*
 * Read-only view of a tenant's data and its current user, implemented by AppContext, where each
 * property loads on first read.
 */
using Meltalix.YeeOffice.CommonDal.Entity.Core;
using Meltalix.YeeOffice.CommonDal.Entity.Tenant;
using System.Collections.Generic;

namespace Meltalix.YeeOffice.Context
{
    public interface IAppContext
    {
        TenantInfo Tenant { get; }
        UserInfo CurrentUserInfo { get; }
        List<TenantDBInfo> TenantDBList { get; }
        List<TenantAppInstallInfo> TenantAppInstallInfo { get; }
        List<TenantAppInfo> Apps { get; }
        List<TenantAPIMapping> ApiMapping { get; }
        List<TenantDomainInfo> Domains { get; }
        TenantSPAdminInfo Admin { get; }
    }
}
