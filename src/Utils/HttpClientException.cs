using System;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// A request to the unit that failed.
    /// </summary>
    public class HttpClientException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HttpClientException(string details, Exception innerException = null) : base(details, innerException)
        {
            Details = details;
        }

        /// <summary>
        /// What went wrong.
        /// </summary>
        public string Details { get; }
    }
}
