/*
 * Shared constants for the config server protocol: request method names, the separators used to
 * build and split request and response text, and the default poll interval. MakeCombinedKey builds
 * the TranID that ConfigClient.GetConfig sends.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Meltalix.ConfigClient
{
    internal class Common
    {
        public const string Server_ConfigServer = "ConfigServer";
        
        public const string Method_GetConfig = "GetConfig";
        public const string Method_GetConfigByGroup = "GetConfigByGroup";
        public const string Method_GetConfigUpdates = "GetConfigUpdates";
        public const string Method_CheckUpdates = "CheckUpdates";
        public const string Method_AddConfig = "AddConfig";
        public const string Method_UpdateConfig = "UpdateConfig";
        public const string Method_RemoveConfig = "RemoveConfig";
        public const string Method_GetConfigGroups = "GetConfigGroups";
        public const string Method_GetConfigKeysByGroup = "GetConfigKeysByGroup";
        public const string Method_UpdateCache = "UpdateCache";

        public const string Config_ConfigCheckFrequency = "ConfigCheckFrequency";

        /// <summary>
        /// Separates key and group in MakeCombinedKey.
        /// </summary>
        public const string StringSplit_Key = "/";
        /// <summary>
        /// Separates fields inside one entry: group, key and hash in check requests, group and key
        /// in their replies.
        /// </summary>
        public const string StringSplit_Word = ",";
        /// <summary>
        /// Ends each entry in a check request or reply.
        /// </summary>
        public const string StringSplit_Config = ";";

        /// <summary>
        /// Passed to Thread.Sleep by the poller, so it is in milliseconds: one check every 60
        /// seconds.
        /// </summary>
        public const int Default_CheckFrequency = 60000;

        private static MD5 md5 = MD5.Create();

        /// <summary>
        /// Key comes first: group "db" and key "conn" give "conn/db".
        /// </summary>
        public static string MakeCombinedKey(string group, string key)
        {
            return string.Format("{0}{1}{2}", key, Common.StringSplit_Key, group);
        }
    }
}
