namespace Meltalix.HealthChecker.Dal
{
    /// <summary>
    /// 系统定义的常量
    /// </summary>
    public static class Consts
    {
        /// <summary>
		/// MySQL数据库名
        /// </summary>
        public const string DB_Name = "Meltalix_jobcenter";
		
		/// <summary>
        /// 存储过程:查询健康检测配置
        /// </summary>
        public const string P_Select_HealthCheckDefinition = "Select_HealthCheckDefinition";
		
		/// <summary>
        /// 存储过程:添加健康检测日志
        /// </summary>
        public const string P_Add_HealthCheckLog = "Add_HealthCheckLog";
		
		/// <summary>
        /// 存储过程:更新已检测时间
        /// </summary>
        public const string P_Update_HealthCheckDelayCheck = "Update_HealthCheckDelayCheck";

		/// <summary>
        /// 存储过程:查询告警
        /// </summary>
        public const string P_UpdateSelect_HealthCheckNotification = "UpdateSelect_HealthCheckNotification";
		
		/// <summary>
        /// 存储过程:更新已通知
        /// </summary>
        public const string P_Update_HealthCheckNotified = "Update_HealthCheckNotified";

		/// <summary>
        /// 存储过程:清理日志历史
        /// </summary>
        public const string P_Delete_HealthCheckCleanning = "Delete_HealthCheckCleanning";
    }

}
