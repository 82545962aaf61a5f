using System;

namespace WeldaVio.SDK
{
    /// <summary>
    /// An answer of the API that is not a success.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }

    /// <summary>
    /// An answer that is not a success and whose body the API typed, such as an OperationResult.
    /// </summary>
    public class ApiException<TResult> : ApiException
    {
        public ApiException(string message, int statusCode, string response, TResult result)
            : base(message, statusCode, response)
        {
            Result = result;
        }

        public TResult Result { get; }
    }
}
