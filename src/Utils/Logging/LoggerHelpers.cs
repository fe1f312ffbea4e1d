using System;

namespace Lantedor.UnitCertificationTool.Utils.Logging
{
    /// <summary>
    /// Names and separators of the test log.
    /// </summary>
    public static class LoggerHelpers
    {
        /// <summary>Separates a field's name from its value.</summary>
        public const string FieldValueSeparator = ":\t";

        /// <summary>Line that begins each test suite.</summary>
        public static readonly string TestSuiteSeparator = new string('=', 80);

        /// <summary>Line before and after each test case.</summary>
        public static readonly string TestCaseSeperator = new string('-', 80);

        /// <summary>Line that ends a section.</summary>
        public static readonly string SectionSeparator = new string('*', 80);

        /// <summary>
        /// Builds the name of a test session from its prefix, the unit's address and its start.
        /// </summary>
        public static string GenerateSessionName(string logPrefix, string unitIp, DateTime start)
        {
            return (string.IsNullOrEmpty(logPrefix) ? "" : logPrefix + "_") + unitIp + "_" + start.ToString("yyyy-MM-dd_HH-mm-ss");
        }
    }

    /// <summary>
    /// Fixed parts of the log's messages.
    /// </summary>
    public static class LogMsg
    {
        /// <summary>Ends the section of a message.</summary>
        public static readonly string END_OF_SECTION = LoggerHelpers.SectionSeparator + Environment.NewLine;
    }
}
