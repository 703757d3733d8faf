/*
 * Status codes of socket responses. Their Description texts become the Message of responses built
 * by SocketResponse.Describe, and only 0 means success.
 */
using System.ComponentModel;

namespace Meltalix.Core.SocketModel
{
    public enum SocketResponseStatusEnum
    {
        [Description("Success")]
        Success = 0,

        [Description("Error")]
        Error = 1,

        [Description("Method not found")]
        MethodNotFound = 2,

        [Description("Host unreachable")]
        HostUnreachable = 3,

        [Description("Invalid response")]
        InvalidResponse = 4,

        [Description("Socket request exception")]
        Exception = 5
    }
}
