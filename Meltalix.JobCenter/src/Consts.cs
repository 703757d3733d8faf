/*
 * Shared string names for the job center, kept as constants so callers use one spelling. They
 * cover the ConfigClient group and key pairs for the database connection, the error notification
 * numbers and the maintenance window, plus the database name and the names used for database
 * calls.
 */
namespace Meltalix.JobCenter
{
    public class Consts
    {

        /// <summary>
        /// 数据库链接的ConfigGroup
        /// </summary>
        public const string CONFIG_GROUP_MYSQLCONNECTION = "MySQLConnection";

        /// <summary>
        /// 数据库链接的ConfigKey
        /// </summary>
        public const string CONFIG_KEY_Meltalix_JOBCENTER = "Meltalix_jobcenter";

        /// <summary>
        /// Group and key read by JobDispatcher.Sendmsg. The value is a list of numbers separated by
        /// commas or pipes, and it replaces the built-in default when it is not empty.
        /// </summary>
        public const string CONFIG_GROUP_JOBSERVER = "JobServer";

        public const string CONFIG_KEY_SYSTEMERRORNOTIFICATION = "SystemErrorNotification";

        /// <summary>
        /// This holds the same text as CONFIG_KEY_Meltalix_JOBCENTER, but it is a separate
        /// constant, so changing one does not change the other.
        /// </summary>
        public const string DB_Name = "Meltalix_jobcenter";

        /// <summary>
        /// Group and key that JobDispatcher reads as a MaintenanceModel with StartTime and EndTime.
        /// </summary>
        public const string CONFIG_GROUP = "Platform";
        public const string CONFIG_KEY_SystemMaintenanceTime = "SystemMaintenanceTime";

        /// <summary>
        /// Each value equals its constant's name. Several match JobCenterManager methods that the
        /// dispatcher calls, such as JobServer_AutoInactive and JobDefinition_UpdateNextRun.
        /// </summary>
        public class Proc {
            /// <summary>
            /// 更新任务日志为Processed in JobDefinition
            /// </summary>
            public const string JobDefinition_UpdateForAddJobLog = "JobDefinition_UpdateForAddJobLog";
            public const string JobDefinition_ScheduleForNextRun = "JobDefinition_ScheduleForNextRun";
            public const string JobDefinition_SelectNotProcessed = "JobDefinition_SelectNotProcessed";
            public const string JobDefinition_SelectForSchedule = "JobDefinition_SelectForSchedule";
            public const string JobDefinition_UpdateNextRun = "JobDefinition_UpdateNextRun";
            public const string JobLog_Complete = "JobLog_Complete";
            public const string JobLog_Request = "JobLog_Request";
            public const string JobLog_Start = "JobLog_Start";
            public const string JobLog_UpdateProgress = "JobLog_UpdateProgress";
            public const string JobLog_ProcessErrors = "JobLog_ProcessErrors";
            public const string JobLog_AddJobRetry = "JobLog_AddJobRetry";
            public const string JobLog_Notified = "JobLog_Notified";
            public const string JobServer_Register = "JobServer_Register";
            public const string JobServer_Update = "JobServer_Update";
            public const string JobServer_AutoInactive = "JobServer_AutoInactive"; 
        }

        /// <summary>
        /// Here names and values can differ: P_Add_JobLog holds Add_JobLog, and casing varies
        /// below. Refer to the constant rather than retyping the string.
        /// </summary>
        public const string P_Add_JobLog = "Add_JobLog";
        public const string P_Select_GetAvailableServers = "Select_GetAvailableServers";
        public const string P_Select_AllJobServer_Page = "P_Select_AllJobServer_Page";
        public const string P_Select_JobLog_Page = "P_Select_JobLog_Page";
        public const string P_Insert_JobLog = "P_Insert_JobLog";

        public const string P_Select_JobDefinition_Page = "P_Select_JobDefinition_Page";
        public const string P_insert_Jobdefinition = "P_insert_Jobdefinition";
        public const string P_update_Jobdefinition = "P_update_Jobdefinition";
        public const string p_select_JobDefinition_ByPrimaryKey = "p_select_JobDefinition_ByPrimaryKey";
    }
}
