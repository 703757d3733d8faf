namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// A database of a tenant; AppKey is the key of the app whose database it is.
    /// </summary>
    public class TenantDBInfo
    {
        public long TenantID { get; set; }

        public string DBName { get; set; }

        public string AppKey { get; set; }

        public string ReadDBConn { get; set; }

        public string WriteDBConn { get; set; }
    }
}
