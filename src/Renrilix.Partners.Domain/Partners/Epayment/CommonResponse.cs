/*
 * Generic result wrapper holding a data value, a Result status and an optional message; the
 * shorter constructors fill in defaults so callers state only what differs.
 */
namespace Renrilix.Partners.Domain.Partners.Epayment
{
    public enum Result
    {
        Ok,
        Success,
        Error,
        FailResult,
        ApplicationFault
    }

    public class CommonResponse<T>
    {
        /// <summary>
        /// Success shape: Status Ok and no message.
        /// </summary>
        public CommonResponse(T data) : this(data, null, Result.Ok)
        {
        }

        /// <summary>
        /// Failure shape: Data is default(T), null for classes and 0 or false for value types.
        /// </summary>
        public CommonResponse(string errorMessage, Result status) : this(default(T), errorMessage, status)
        {
        }

        public CommonResponse(T data, string errorMessage, Result status)
        {
            Data = data;
            Message = errorMessage;
            Status = status;
        }

        public T Data { get; }
        public Result Status { get; }
        public string Message { get; }
    }
}
