namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// A domain name bound to a tenant.
    /// </summary>
    public class TenantDomainInfo
    {
        public long TenantID { get; set; }

        public string Domain { get; set; }
    }
}
