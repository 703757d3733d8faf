namespace Meltalix.HealthChecker.Model
{
    /// <summary>
    /// 检测状态
    /// </summary>
    public enum LogStatusEnum
    {
        /// <summary>
        /// 监控成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 监控出错
        /// </summary>
        Error,

        /// <summary>
        /// 正在进行延时检测
        /// </summary>
        DelayCheck,
    }
}
