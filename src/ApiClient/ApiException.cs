using System;

namespace ApiClient
{
    /// <summary>
    /// A licence service request that failed or was answered with an error.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message)
            : base(message)
        {
        }

        public ApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
