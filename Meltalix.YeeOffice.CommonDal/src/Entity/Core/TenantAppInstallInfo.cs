using System;

namespace Meltalix.YeeOffice.CommonDal.Entity.Core
{
    /// <summary>
    /// An app the tenant has installed.
    /// </summary>
    public class TenantAppInstallInfo
    {
        public long TenantID { get; set; }

        public long AppID { get; set; }

        public string AppKey { get; set; }

        public DateTime Installed { get; set; }
    }
}
