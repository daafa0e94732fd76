/*
 * Result envelopes that carry a code, message, result, error list, status and a total record
 * count, with static factories for the usual success and error shapes. Success factories set Code
 * "0" and never touch Status, so it keeps its default, Success, because that member is 0. Error
 * factories always set Status to Error.
 */
namespace Ellano.Platform.Data
{
    using System.Collections.Generic;

    /// <summary>
    /// Several names share a value: Success and Successful are both 0, and Error, Failed and
    /// Failure are all 2. A status therefore compares equal under any of its names, and
    /// Enum.ToString may return either alias.
    /// </summary>
    public enum ResponseStatus
    {
        Success = 0,
        Successful = 0,
        ValidationError = 1,
        Error = 2,
        Failed = 2,
        Failure = 2
    }

    /// <summary>
    /// This non-generic form keeps Result as a string and has no success factory, so a success
    /// instance has to be built with an object initializer.
    /// </summary>
    public class SelectResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string Result { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public ResponseStatus Status { get; set; }
        public long TotalRecords { get; set; }

        public static SelectResponse CreateErrorResponse(string code, string message)
        {
            return new SelectResponse { Code = code, Message = message, Status = ResponseStatus.Error };
        }
    }

    public class SelectResponse<T>
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public ResponseStatus Status { get; set; }
        public long TotalRecords { get; set; }

        public static SelectResponse<T> CreateSuccessResponse(string message, T result, long totalRecords)
        {
            return new SelectResponse<T> { Code = "0", Message = message, Result = result, TotalRecords = totalRecords };
        }

        public static SelectResponse<T> CreateErrorResponse(string code, string message)
        {
            return new SelectResponse<T> { Code = code, Message = message, Status = ResponseStatus.Error };
        }
    }

    public class ActionResponse
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public ResponseStatus Status { get; set; }
        public long TotalRecords { get; set; }

        /// <summary>
        /// result defaults to null, so a success without a payload needs only a message.
        /// </summary>
        public static ActionResponse CreateSuccessResponse(string message, object result = null)
        {
            return new ActionResponse { Code = "0", Message = message, Result = result };
        }

        public static ActionResponse CreateErrorResponse(string code, string message)
        {
            return new ActionResponse { Code = code, Message = message, Status = ResponseStatus.Error };
        }

        /// <summary>
        /// With no code argument, this overload uses "417"; Errors holds the individual messages
        /// and Message the summary.
        /// </summary>
        public static ActionResponse CreateErrorResponse(string message, IEnumerable<string> errors)
        {
            return new ActionResponse { Code = "417", Message = message, Errors = errors, Status = ResponseStatus.Error };
        }
    }

    public class ActionResponse<T>
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public T Result { get; set; }
        public IEnumerable<string> Errors { get; set; }
        public ResponseStatus Status { get; set; }
        public long TotalRecords { get; set; }

        public static ActionResponse<T> CreateSuccessResponse(string message, T result)
        {
            return new ActionResponse<T> { Code = "0", Message = message, Result = result };
        }

        public static ActionResponse<T> CreateErrorResponse(string code, string message)
        {
            return new ActionResponse<T> { Code = code, Message = message, Status = ResponseStatus.Error };
        }

        /// <summary>
        /// Unlike the other error factories, this one leaves Message null, so the details exist
        /// only in Errors.
        /// </summary>
        public static ActionResponse<T> CreateErrorResponse(string code, IEnumerable<string> errors)
        {
            return new ActionResponse<T> { Code = code, Errors = errors, Status = ResponseStatus.Error };
        }
    }
}
