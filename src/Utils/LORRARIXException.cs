using System;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Base exception of the Lantedor Unit Certification Tool.
    /// </summary>
    public class LORRARIXException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LORRARIXException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
