namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// An app available to a tenant.
    /// </summary>
    public class TenantAppInfo
    {
        public long TenantID { get; set; }

        public long AppID { get; set; }

        public string AppKey { get; set; }

        public string AppName { get; set; }
    }
}
