/*
 * Parses one test-suite block of a log into a name, a description and a list of TestLogTest
 * entries, each built from the lines between a pair of separator lines. GetDifferences compares
 * the suite with an earlier one. Suites with different names give a single suite-level Difference,
 * while suites with the same name are compared test by test by Name. Equality and hashing rest
 * only on the suite name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Sections
{
    public class TestLogSuite : TestLogSection
    {
        /// <summary>
        /// Filled once by Build during construction; Tests hands out a read-only view of it.
        /// </summary>
        readonly List<TestLogTest> m_testLogTests;

        [LogField(Token = " Test Suite")]
        public string SuiteName { get; }

        [LogField(Token = " Description")]
        public string SuiteDescription { get; internal set; }

        public IList<TestLogTest> Tests
        {
            get { return m_testLogTests.AsReadOnly(); }
        }

        public TestLogSuite(string rawText)
        {
            m_testLogTests = new List<TestLogTest>();
            // The raw text needs at least two non-empty lines, or indexing below throws; the first
            // line gives the name and the second gives the description.
            var splittedText = rawText.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            SuiteName = splittedText[0].Replace(":   ", "");
            SuiteDescription = splittedText[1].Replace(" Description:  ", "");
            // Build splits the text again and collects the tests.
            Build(rawText);
        }

        public override List<Difference> GetDifferences(TestLogSection previous)
        {
            // Any section that is not a suite is left to the base comparison.
            TestLogSuite otherTestSuite = previous as TestLogSuite;

            if (otherTestSuite == null)
            {
                return base.GetDifferences(previous);
            }

            List<Difference> tDifferences = new List<Difference>();
            // Equals compares only SuiteName, so a renamed suite gives one Difference(previous,
            // this) and no per-test detail.
            if (!Equals(previous))
            {
                tDifferences.Add(new Difference(previous, this));
            }
            else
            {
                // Tests are matched by Name only: a removed test goes in as Difference(null,
                // oldTest) and an added one as Difference(newTest, null).
                var tRemovedTests = otherTestSuite.Tests.Where(test => !Tests.Any(currentTest => test.Name.Equals(currentTest.Name))).ToList();
                var addedTests = Tests.Where(test => !otherTestSuite.Tests.Any(otherTest => test.Name.Equals(otherTest.Name))).ToList();
                var commonTests = Tests.Where(test => otherTestSuite.Tests.Any(otherTest => test.Name.Equals(otherTest.Name))).ToList();

                tDifferences.AddRange(tRemovedTests.Select(test => new Difference(null, test)));
                tDifferences.AddRange(addedTests.Select(test => new Difference(test, null)));
                // Same-named tests differ when their Status differs, since TestLogTest equality
                // checks Name and Status; with duplicate names each current test is compared with
                // the first earlier match.
                tDifferences.AddRange(commonTests
                    .Select(test => new { test, otherTest = otherTestSuite.Tests.FirstOrDefault(t => t.Name.Equals(test.Name)) })
                    .Where(a => !a.test.Equals(a.otherTest))
                    .Select(a => new Difference(a.test, a.otherTest)));

            }

            return tDifferences;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            return obj.GetType() == GetType() && Equals((TestLogSuite)obj);
        }

        public override int GetHashCode()
        {
            // Uses only the name, which keeps the hash consistent with Equals.
            return SuiteName?.GetHashCode() ?? 0;
        }

        protected bool Equals(TestLogSuite other)
        {
            return string.Equals(SuiteName, other.SuiteName);
        }

        /// <summary>
        /// A separator opens a block and the next separator closes it; the closing separator line
        /// is itself appended to the block. For the lines S, A, S, S, B, S this gives two tests,
        /// A+S and B+S. Lines between a closing separator and the next opening one are skipped, and
        /// an unclosed last block is dropped.
        /// </summary>
        private void Build(string rawText)
        {
            var splittedText = rawText.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            var builder = new System.Text.StringBuilder();
            var addLine = false;
            foreach (var line in splittedText)
            {
                if (addLine)
                {
                    builder.AppendLine(line);
                }

                if (line == Utils.Logging.LoggerHelpers.TestCaseSeperator && addLine)
                {
                    m_testLogTests.Add(new TestLogTest(builder.ToString()));
                    builder.Clear();
                    addLine = false;
                }
                else if (line == Utils.Logging.LoggerHelpers.TestCaseSeperator)
                {
                    addLine = true;
                }
            }
        }
    }
}
