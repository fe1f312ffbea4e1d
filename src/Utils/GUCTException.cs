using System;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Base exception of the Lantedor Unit Certification Tool.
    /// </summary>
    public class GUCTException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GUCTException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
