/*
 * Holds configuration group names and key names as string constants, so lookups that use them
 * depend on this exact spelling.
 */
namespace Meltalix.YeeOffice.Metadata.Constants
{
    public class ConfigConstants
    {
        /// <summary>
        /// 日志配置组
        /// </summary>
        public const string ConfigGroup_AdminWeb = "AdminWeb";
        public const string ConfigKey_BaseRead = "ReadDBConn";
        /// <summary>
        /// 工作流配置组
        /// </summary>
        public const string ConfigGroup = "Flowcraft";
        public const string Config_WorkFlowAppKey = "WorkFlowAppKey";
    }
}
