/*
 * Composes cache key strings for core data.
 */
namespace Meltalix.YeeOffice.Constants.Cache
{
    public class CoreCache
    {
        public static string CacheKey_Core(object key, string type)
        {
            // Type comes first: key 42 with type "User" gives "Core_User_42".
            return string.Format("Core_{0}_{1}", type, key);
        }
    }
}
