/*
 * Builds socket responses. Every factory returns a new SocketResponse whose Status is a
 * SocketResponseStatusEnum number. Some factories also set a Message, or a JSON payload through
 * SetData. SocketResponse<T> copies a received response and parses its Data into T, so callers get
 * a typed payload. SocketResponseEventArgs carries one response to RequestCompleted handlers.
 */
using System;

namespace Meltalix.Core.SocketModel
{
    /// <summary>
    /// The answer to a SocketRequest: Status 0 is success, Data is a JSON payload.
    /// </summary>
    public class SocketResponse : SocketMessage
    {
        public int Status { get; set; }

        public string Message { get; set; }

        public bool IsSuccess
        {
            // Only Status 0 counts as success; every other code, including custom ones from
            // ExceptionResponse, is a failure.
            get { return Status == (int)SocketResponseStatusEnum.Success; }
        }

        public static SocketResponse SuccessResponse()
        {
            return new SocketResponse { Status = (int)SocketResponseStatusEnum.Success };
        }

        public static SocketResponse SuccessResponse(object data)
        {
            var response = SuccessResponse();
            response.SetData(data);
            return response;
        }

        public static SocketResponse ErrorResponse(Exception exception)
        {
            // Reflection wraps a handler's exception; the message of the inner one is the useful one.
            var inner = exception.InnerException ?? exception;
            // For example, an exception wrapping one whose message is "bad id" gives Status 1 with
            // Message "bad id".
            return ErrorResponse(inner.Message);
        }

        public static SocketResponse ErrorResponse(string message)
        {
            // Status 1, with no Data set.
            return new SocketResponse { Status = (int)SocketResponseStatusEnum.Error, Message = message };
        }

        public static SocketResponse ExceptionResponse(int status, string message)
        {
            return new SocketResponse { Status = status, Message = message };
        }

        public static SocketResponse MethodNotFoundResponse(string method)
        {
            // For example, the method "Foo" gives Status 2 and Message "Method not found: Foo".
            return ExceptionResponse((int)SocketResponseStatusEnum.MethodNotFound, "Method not found: " + method);
        }

        public static SocketResponse HostUnreachableResponse()
        {
            return Describe(SocketResponseStatusEnum.HostUnreachable);
        }

        public static SocketResponse InvalidResponse()
        {
            return Describe(SocketResponseStatusEnum.InvalidResponse);
        }

        private static SocketResponse Describe(SocketResponseStatusEnum status)
        {
            // The message is the enum value's Description text; for example, HostUnreachable gives
            // Status 3 and Message "Host unreachable".
            return ExceptionResponse((int)status, ObjectBase.GetEnumDescription(status, true));
        }
    }

    /// <summary>
    /// A response whose JSON Data is parsed as T.
    /// </summary>
    public class SocketResponse<T>
    {
        /// <summary>
        /// This is a separate copy, not a subclass, so changes here do not reach the original
        /// response.
        /// </summary>
        public SocketResponse(SocketResponse response)
        {
            Status = response.Status;
            Message = response.Message;
            Method = response.Method;
            TranID = response.TranID;
            // Null or empty Data gives default(T); malformed JSON makes Newtonsoft throw here.
            Data = response.ParseData<T>();
        }

        public int Status { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        public string Method { get; set; }

        public string TranID { get; set; }

        public bool IsSuccess
        {
            get { return Status == (int)SocketResponseStatusEnum.Success; }
        }
    }

    public class SocketResponseEventArgs : EventArgs
    {
        public SocketResponse Response { get; set; }
    }
}
