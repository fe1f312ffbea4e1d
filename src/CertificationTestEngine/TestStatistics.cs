using System.Collections.Generic;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Counts of the results of a session, by status.
    /// </summary>
    public class TestStatistics
    {
        /// <summary>Number of tests passed</summary>
        public int TestsPassed { get; private set; }

        /// <summary>Tests passed with warnings, as "suite - test"</summary>
        public List<string> TestsPassedWithWarnings { get; } = new List<string>();

        /// <summary>Tests passed on a retry, as "suite - test"</summary>
        public List<string> TestsPassedWithRetries { get; } = new List<string>();

        /// <summary>Number of tests not supported</summary>
        public int TestsNotSupported { get; private set; }

        /// <summary>Tests failed, as "suite - test"</summary>
        public List<string> TestsFailed { get; } = new List<string>();

        /// <summary>Number of tests stopped</summary>
        public int TestsStopped { get; private set; }

        /// <summary>Outcome of the ping of the unit</summary>
        public PingStatistics PingStats { get; set; }

        /// <summary>Counts a test passed.</summary>
        public void IncrementTestsPassed()
        {
            TestsPassed++;
        }

        /// <summary>Counts a test passed with warnings.</summary>
        public void IncrementTestsPassedWithWarnings(string suiteName, string testName)
        {
            TestsPassedWithWarnings.Add(suiteName + " - " + testName);
        }

        /// <summary>Counts a test passed on a retry.</summary>
        public void IncrementTestsPassedWithRetries(string suiteName, string testName)
        {
            TestsPassedWithRetries.Add(suiteName + " - " + testName);
        }

        /// <summary>Counts a test not supported.</summary>
        public void IncrementTestsNotSupported()
        {
            TestsNotSupported++;
        }

        /// <summary>Counts a test failed.</summary>
        public void IncrementTestsFailed(string suiteName, string testName)
        {
            TestsFailed.Add(suiteName + " - " + testName);
        }

        /// <summary>Counts a test stopped.</summary>
        public void IncrementTestsStopped()
        {
            TestsStopped++;
        }

        /// <summary>Number of the results counted so far.</summary>
        public int GetCurrentTestNumber()
        {
            return TestsPassed + TestsPassedWithWarnings.Count + TestsPassedWithRetries.Count + TestsNotSupported +
                TestsFailed.Count + TestsStopped;
        }
    }
}
