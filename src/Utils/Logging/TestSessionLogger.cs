using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lantedor.UnitCertificationTool.CertificationTestEngine;

namespace Lantedor.UnitCertificationTool.Utils.Logging
{
    /// <summary>
    /// Writes the test log of a session: its header, its summary, then each suite with its setup and its tests.
    /// The file's first line is the validation code that <see cref="TestFileAnalyzer"/> checks.
    /// </summary>
    public class TestSessionLogger : ILogger
    {
        private const string Filler = "..........";

        private readonly LogInformation m_logInformation;
        private readonly int m_maximumNumberOfRetriesPerTest;
        private readonly HashSet<LogSupportedOutputType> m_outputTypes;
        private readonly StringBuilder m_sessionText = new StringBuilder();
        private StringBuilder m_suiteText;
        private StringBuilder m_testCaseText;

        /// <summary>
        /// Constructor
        /// </summary>
        public TestSessionLogger(LogInformation logInformation, string logFolder, string logPrefix, string unitIp,
            int maximumNumberOfRetriesPerTest, HashSet<LogSupportedOutputType> outputTypes)
        {
            m_logInformation = logInformation;
            m_maximumNumberOfRetriesPerTest = maximumNumberOfRetriesPerTest;
            m_outputTypes = outputTypes;
            FilePath = Path.Combine(logFolder, LoggerHelpers.GenerateSessionName(logPrefix, unitIp, GlobalLogger.GetDateTime()) + ".txt");
        }

        /// <summary>
        /// Path of the test log.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Begins the text of a test suite.
        /// </summary>
        public void CreateTestSuite(string name, string description)
        {
            m_suiteText = new StringBuilder();
        }

        /// <summary>
        /// Logs the outcome of a suite's setup.
        /// </summary>
        public void LogTestSuiteSetupEvent(string setupName, ResultStatus status, string details, int testNumber)
        {
            CurrentText.AppendLine(setupName + " " + Filler + " " + status);
            Log(details, 0);
        }

        /// <summary>
        /// Ends the suite and adds it to the session's text.
        /// </summary>
        public void EndCurrentTestSuite(string name, string description, string requirement)
        {
            m_sessionText.AppendLine(LoggerHelpers.TestSuiteSeparator);
            m_sessionText.AppendLine(" Test Suite:   " + name);
            m_sessionText.AppendLine(" Description:  " + description);
            if (!string.IsNullOrEmpty(requirement))
            {
                m_sessionText.AppendLine(" Requirement:  " + requirement);
            }
            m_sessionText.Append(m_suiteText);
            m_suiteText = null;
        }

        /// <summary>
        /// Begins the details of a test case.
        /// </summary>
        public void CreateTestCase()
        {
            m_testCaseText = new StringBuilder();
        }

        /// <summary>
        /// Ends the test case: adds its line, enclosed between two separators, to the current suite.
        /// </summary>
        /// <param name="append">True to add the details logged since <see cref="CreateTestCase"/> below its line.</param>
        public void EndCurrentTestCase(string name, string description, int number, ResultStatus status, double elapsedSeconds, bool append)
        {
            StringBuilder details = m_testCaseText;
            m_testCaseText = null;
            CurrentText.AppendLine(LoggerHelpers.TestCaseSeperator);
            CurrentText.AppendLine(number + ". " + name + " " + Filler + " " + status);
            Log("Description: " + description);
            Log($"Elapsed time: {elapsedSeconds:0.000} s");
            if (append && details != null)
            {
                CurrentText.Append(details);
            }
            CurrentText.AppendLine(LoggerHelpers.TestCaseSeperator);
        }

        /// <summary>
        /// Begins a test case when a test starts.
        /// </summary>
        public void OnTestEvent(TestEventInfo eventInfo)
        {
            if (eventInfo.EventType == TestEventType.EvtTestStarted)
            {
                CreateTestCase();
            }
        }

        /// <summary>
        /// Writes the test log: header, summary of the statistics, then the suites.
        /// </summary>
        public void EndSession(TestStatistics statistics, string firmwareVersion)
        {
            if (!m_outputTypes.Contains(LogSupportedOutputType.Text))
            {
                return;
            }

            var content = new StringBuilder();
            content.AppendLine("Lantedor Unit Certification Tool - Test Log");
            AppendField(content, "Certification", m_logInformation.CertificationName);
            AppendField(content, "Version", m_logInformation.Version);
            AppendField(content, "Log Prefix", m_logInformation.UnitInformation.LogPrefix);
            AppendField(content, "Camera IP Address", m_logInformation.UnitInformation.Ip);
            AppendField(content, "Camera Http Port", m_logInformation.UnitInformation.HttpPort.ToString());
            AppendField(content, "Use HTTPS", m_logInformation.UnitInformation.UseHttps.ToString());
            AppendField(content, "Camera Https Port", m_logInformation.UnitInformation.HttpsPort.ToString());
            AppendField(content, "Product Type", m_logInformation.UnitInformation.ProductType);
            AppendField(content, "Firmware Version", firmwareVersion);
            AppendField(content, "Test Coverage", m_logInformation.TestCoverage);
            AppendField(content, "Maximum Retries Per Test", m_maximumNumberOfRetriesPerTest.ToString());
            AppendField(content, "Date", m_logInformation.LogDate);
            AppendField(content, "Time", m_logInformation.LogTime);
            content.AppendLine(LoggerHelpers.SectionSeparator);
            AppendCount(content, "Executed", statistics.GetCurrentTestNumber());
            AppendCount(content, "Successful", statistics.TestsPassed);
            AppendCount(content, "Successful with warnings", statistics.TestsPassedWithWarnings.Count);
            AppendCount(content, "Successful with retries", statistics.TestsPassedWithRetries.Count);
            AppendCount(content, "Not supported", statistics.TestsNotSupported);
            AppendCount(content, "Failed", statistics.TestsFailed.Count);
            AppendCount(content, "Stopped", statistics.TestsStopped);
            content.AppendLine(LoggerHelpers.SectionSeparator);
            content.Append(m_sessionText);

            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            string text = content.ToString();
            File.WriteAllText(FilePath, text.GetHashCode() + Environment.NewLine + text);
        }

        /// <inheritdoc />
        public void Log(string message, int indentLvl = 0)
        {
            LogAppend(message, indentLvl);
            CurrentText.AppendLine();
        }

        /// <inheritdoc />
        public void LogAppend(string message, int indentLvl = 0)
        {
            // Each details line begins with a tab, so that none reads as a separator or a field of the log.
            string indent = new string('\t', indentLvl + 1);
            string[] lines = (message ?? "").TrimEnd('\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            CurrentText.Append(indent + string.Join(Environment.NewLine + indent, lines));
        }

        /// <inheritdoc />
        public void LogFailure(string message, int indentLvl = 0)
        {
            Log("FAILURE: " + message, indentLvl);
        }

        /// <inheritdoc />
        public void LogWarning(string message, int indentLvl = 0)
        {
            Log("WARNING: " + message, indentLvl);
        }

        /// <inheritdoc />
        public void LogInfo(string message, int indentLvl = 0)
        {
            Log("INFO: " + message, indentLvl);
        }

        /// <inheritdoc />
        public void LogSuccess(string message, int indentLvl = 0)
        {
            Log("SUCCESS: " + message, indentLvl);
        }

        /// <inheritdoc />
        public void LogNotSupported(string message, int indentLvl = 0)
        {
            Log("NOT SUPPORTED: " + message, indentLvl);
        }

        /// <inheritdoc />
        public void LogTelnetTrace(string trace)
        {
            Log("Telnet trace:");
            Log(trace, 1);
        }

        /// <summary>The text that the details go to: the open test case, else the open suite, else the session.</summary>
        private StringBuilder CurrentText => m_testCaseText ?? m_suiteText ?? m_sessionText;

        private static void AppendField(StringBuilder content, string name, string value)
        {
            content.AppendLine(name + LoggerHelpers.FieldValueSeparator + value);
        }

        private static void AppendCount(StringBuilder content, string name, int count)
        {
            content.AppendLine(name + new string('.', 32 - name.Length) + "\t" + count);
        }
    }
}
