/*
 * Holds the name of the registration database connection and the registration domain name, which
 * is a Chinese literal rather than an ASCII key.
 */
namespace Meltalix.YeeOffice.Constants.ConfigServer
{
    public class SystemBaseVariable
    {

        /// <summary>
        /// 注册库连接名称
        /// </summary>
        public const string MERCHANTBASE_CONN_NAME = "MerchantBase";

        /// <summary>
        /// 注册域名称
        /// </summary>
        public const string MERCHANTBASE_DOMAIN_NAME = "注册域";
    }
}
