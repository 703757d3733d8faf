namespace Meltalix.YeeOffice.CommonDal.Entity.Tenant
{
    /// <summary>
    /// A user of a tenant's MerchantBase database. ReadDBConnection is not a column; the context
    /// sets it to the database the user was read from.
    /// </summary>
    public class UserInfo
    {
        public long TenantID { get; set; }

        public long AccountID { get; set; }

        public string LoginName { get; set; }

        public string UserName { get; set; }

        public string ReadDBConnection { get; set; }
    }
}
