using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.UnitCertificationTool.Utils.Logging
{
    /// <summary>
    /// What the header of a test log tells.
    /// </summary>
    public class LogInformation
    {
        /// <summary>Name of the certification</summary>
        public string CertificationName { get; set; }

        /// <summary>Version of the tool</summary>
        public string Version { get; set; }

        /// <summary>The unit under test</summary>
        public UnitInformation UnitInformation { get; } = new UnitInformation();

        /// <summary>Date of the session</summary>
        public string LogDate { get; set; }

        /// <summary>Time of the session</summary>
        public string LogTime { get; set; }

        /// <summary>Test coverage of the session</summary>
        public string TestCoverage { get; set; }
    }

    /// <summary>
    /// The unit under test, as the log tells it.
    /// </summary>
    public class UnitInformation
    {
        /// <summary>Prefix of the log</summary>
        public string LogPrefix { get; set; }

        /// <summary>Address of the unit</summary>
        public string Ip { get; set; }

        /// <summary>HTTP port of the unit</summary>
        public int HttpPort { get; set; }

        /// <summary>True when the unit is reached over HTTPS</summary>
        public bool UseHttps { get; set; }

        /// <summary>HTTPS port of the unit</summary>
        public int HttpsPort { get; set; }

        /// <summary>Product type of the unit</summary>
        public string ProductType { get; set; }
    }

    /// <summary>
    /// The forms in which the test log is written.
    /// </summary>
    public enum LogSupportedOutputType
    {
        /// <summary>The text file that TestFileAnalyzer reads</summary>
        Text,
    }

    /// <summary>
    /// Helpers of <see cref="LogSupportedOutputType"/>.
    /// </summary>
    public static class LogSupportedOutputTypeHelpers
    {
        /// <summary>
        /// Reads output types from a list such as "Text" or "Text,Other".
        /// </summary>
        public static HashSet<LogSupportedOutputType> ExtractLogSupportedOutputTypesFromArgument(string argument)
        {
            return new HashSet<LogSupportedOutputType>((argument ?? "")
                .Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(type => (LogSupportedOutputType)Enum.Parse(typeof(LogSupportedOutputType), type, true)));
        }
    }

    /// <summary>
    /// Logger of the data that the tests measure.
    /// </summary>
    public class TestsDataLogger
    {
    }
}
