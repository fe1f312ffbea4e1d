using System.Collections.Generic;
using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Status of the ping of the unit.
    /// </summary>
    public enum PingStatus
    {
        /// <summary>
        /// FAILED is the first member, so it is the default value. A new PingStatistics reports
        /// FAILED until Status is set.
        /// </summary>
        FAILED,
        OK,
        ABORTED,
    }

    /// <summary>
    /// Progress of the ping of the unit.
    /// </summary>
    public class PingStatistics
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PingStatistics(string cgiCommand, int maximumRetries, int retryDelay)
        {
            // The values are stored as given. RetryDelay is in milliseconds, so 500 waits half a
            // second between two tries.
            CgiCommand = cgiCommand;
            MaximumRetries = maximumRetries;
            RetryDelay = retryDelay;
        }

        /// <summary>The request sent to the unit</summary>
        public string CgiCommand { get; }

        /// <summary>Number of tries allowed</summary>
        public int MaximumRetries { get; }

        /// <summary>Delay between two tries, in milliseconds</summary>
        public int RetryDelay { get; }

        /// <summary>Number of failed tries</summary>
        public int Retries { get; set; }

        /// <summary>Status of the ping</summary>
        public PingStatus Status { get; set; }

        /// <summary>What went wrong at each failed try</summary>
        public List<string> Errors { get; } = new List<string>();

        /// <summary>Records what went wrong at a try.</summary>
        public void AddError(string error)
        {
            // Errors keeps every failed try in order, but PingException quotes only the last one.
            Errors.Add(error);
        }
    }

    /// <summary>
    /// The unit did not answer the ping.
    /// </summary>
    public class PingException : GUCTException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PingException(PingStatistics stats)
            : base($"The unit did not answer the ping ({stats.CgiCommand}): {stats.Status} after {stats.Retries} failed tries." +
                  (stats.Errors.Count > 0 ? " Last error: " + stats.Errors[stats.Errors.Count - 1] : ""))
        {
            // The statistics are kept so a caller catching the exception can still read Retries
            // and the full Errors list.
            Stats = stats;
        }

        /// <summary>The ping's progress</summary>
        public PingStatistics Stats { get; }
    }
}
