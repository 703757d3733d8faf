namespace Meltalix.HealthChecker.Model
{
    /// <summary>
    /// 被检测服务类型
    /// </summary>
    public enum ServiceTypeEnum
    {
        /// <summary>
        /// Socket服务端
        /// </summary>
        SocketServer = 0,

        /// <summary>
        /// 消息队列
        /// </summary>
        MQ,

        /// <summary>
        /// 任务中心
        /// </summary>
        Job,
    }
}
