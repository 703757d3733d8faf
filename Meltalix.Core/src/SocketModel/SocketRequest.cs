namespace Meltalix.Core.SocketModel
{
    /// <summary>
    /// One call to a socket service.
    /// </summary>
    public class SocketRequest : SocketMessage
    {
    }
}
