/*
 * Holds the test counts for each outcome of a log summary section, filled through the base class
 * using the LogField tokens and this class's ParseLogFieldAttribute override. Add accumulates
 * another summary's counts into this one. Equality compares all six counts.
 */
using System;
using System.Linq;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Sections
{
    public class TestLogSummary : TestLogSection
    {

        public TestLogSummary(string rawText) : base(rawText)
        {
        }

        [LogField(Token = "Executed")]
        public int TestsExecutedCount { get; internal set; }
        [LogField(Token = "Successful")]
        public int TestsSuccessfulCount { get; internal set; }
        [LogField(Token = "Successful with warnings")]
        public int TestsSuccessfulWithWarningsCount { get; internal set; }
        [LogField(Token = "Not supported")]
        public int TestsNotSupportedCount { get; internal set; }
        [LogField(Token = "Failed")]
        public int TestsFailedCount { get; internal set; }
        [LogField(Token = "Stopped")]
        public int TestsStoppedCount { get; internal set; }

        /// <summary>
        /// Two summaries are equal only when all six counts match.
        /// </summary>
        protected bool Equals(TestLogSummary other)
        {
            return TestsExecutedCount == other.TestsExecutedCount && TestsSuccessfulCount == other.TestsSuccessfulCount && TestsSuccessfulWithWarningsCount == other.TestsSuccessfulWithWarningsCount && TestsNotSupportedCount == other.TestsNotSupportedCount && TestsFailedCount == other.TestsFailedCount && TestsStoppedCount == other.TestsStoppedCount;
        }

        /// <summary>
        /// Adds in place field by field, e.g. 3 executed plus 5 executed leaves 8; the other
        /// summary is not changed.
        /// </summary>
        public void Add(TestLogSummary other)
        {
            TestsExecutedCount += other.TestsExecutedCount;
            TestsSuccessfulCount += other.TestsSuccessfulCount;
            TestsSuccessfulWithWarningsCount += other.TestsSuccessfulWithWarningsCount;
            TestsNotSupportedCount += other.TestsNotSupportedCount;
            TestsFailedCount += other.TestsFailedCount;
            TestsStoppedCount += other.TestsStoppedCount;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((TestLogSummary)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // TestsStoppedCount is left out of the hash; equal summaries still hash alike, and
                // only the spread of hash values is affected.
                var hashCode = TestsExecutedCount;
                hashCode = (hashCode * 397) ^ TestsSuccessfulCount;
                hashCode = (hashCode * 397) ^ TestsSuccessfulWithWarningsCount;
                hashCode = (hashCode * 397) ^ TestsNotSupportedCount;
                hashCode = (hashCode * 397) ^ TestsFailedCount;
                return hashCode;
            }
        }

        protected override string ParseLogFieldAttribute(string rawText)
        {
            if (rawText == null)
            {
                return null;
            }

            // Keeps the last piece after splitting on dots, so "Failed ..... 3" yields " 3" with
            // its leading space; text that is empty or made only of dots leaves no pieces, and
            // Last throws InvalidOperationException.
            return rawText.Split(new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries).Last();
        }
    }
}
