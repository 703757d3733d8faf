/*
 * Cache key format with two placeholders, filled through string formatting.
 */
namespace Meltalix.YeeOffice.Metadata.CacheConstants
{
   public class MetadataKey
    {
        public const string GetListByTenantIDAndCategoryIDKey= "MetaDataGetByTenantIDAndCategoryID_{0}_{1}";
    }
}
