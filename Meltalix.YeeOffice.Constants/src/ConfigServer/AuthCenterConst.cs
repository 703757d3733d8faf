/*
 * Names the auth center's configuration group and its settings: separate read and write database
 * connections, the user token lifetime and the encryption key.
 */
namespace Meltalix.YeeOffice.Constants.ConfigServer
{
    public static class AuthCenterConst
    {
        public const string AC_GROUP_NAME = "AuthCenter";

        public const string AC_DB_READ_CONNECTION = "ReadDBConn";

        public const string AC_DB_WRITE_CONNECTION = "WriteDBConn";

        /// <summary>
        /// 用户登录令牌的存活时间，以秒为单位
        /// </summary>
        public const string AC_TOKEN_USER_LIVE_SECOND = "UTokenLiveSecond";

        /// <summary>
        /// 认证过程中做加密解密使用的密钥
        /// </summary>
        public const string AC_SECRET_DES_KEY = "DESKey";
    }
}
