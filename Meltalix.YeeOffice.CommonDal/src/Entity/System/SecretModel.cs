using System;

namespace Meltalix.YeeOffice.CommonDal.Entity.System
{
    /// <summary>
    /// The content of a decrypted user token, read from its JSON.
    /// </summary>
    public class SecretModel
    {
        public long TenantID { get; set; }

        public long UserID { get; set; }

        public DateTime Expired { get; set; }
    }
}
