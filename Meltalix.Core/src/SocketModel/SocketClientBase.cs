namespace Meltalix.Core.SocketModel
{
    /// <summary>
    /// Base of the classes whose static handlers a socket server hosts; it answers the health
    /// check that every such service must pass.
    /// </summary>
    public class SocketClientBase
    {
        public static SocketResponse _HealthCheck(SocketRequest request)
        {
            return SocketResponse.SuccessResponse();
        }
    }
}
