/*
 * Extension methods on an app context that construct its metadata and tenant services; each call
 * builds a new instance, with no caching between calls.
 */
using Meltalix.YeeOffice.Context;
using Meltalix.YeeOffice.Identity;
using Meltalix.YeeOffice.Metadata.Services;

namespace Meltalix.YeeOffice.Metadata
{
    public static class DefaultContext
    {
        #region IMetadataService

        public static IMetadataService GetMetadataService(this IAppContext appContext)
        {
            return new MetadataService(appContext);
        }

        #endregion

        /// <summary>
        /// The tenant service over this context's database list.
        /// </summary>
        public static TenantService GetTenantService(this IAppContext appContext)
        {
            // Only the context's tenant database list is passed here, not the whole context as
            // with the metadata service.
            return new TenantService(appContext.TenantDBList);
        }
    }
}
