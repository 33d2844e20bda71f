using System;

namespace ApiClient
{
    /// <summary>
    /// The licence does not allow what was asked.
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }
    }
}
