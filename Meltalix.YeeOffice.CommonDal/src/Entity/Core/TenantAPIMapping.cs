namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// The address at which an app's API is served for a tenant.
    /// </summary>
    public class TenantAPIMapping
    {
        public long TenantID { get; set; }

        public string AppKey { get; set; }

        public string ApiUrl { get; set; }
    }
}
