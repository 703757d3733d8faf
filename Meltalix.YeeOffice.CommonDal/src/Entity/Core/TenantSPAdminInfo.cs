namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// The super administrator account of a tenant.
    /// </summary>
    public class TenantSPAdminInfo
    {
        public long TenantID { get; set; }

        public long AccountID { get; set; }

        public string LoginName { get; set; }
    }
}
