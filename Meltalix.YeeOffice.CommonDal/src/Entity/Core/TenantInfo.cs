namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// A row of the core Tenant table.
    /// </summary>
    public class TenantInfo
    {
        public long TenantID { get; set; }

        public string TenantName { get; set; }
    }
}
