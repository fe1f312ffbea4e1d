using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Null-safe helpers on sequences.
    /// </summary>
    public static class EnumerableExtras
    {
        /// <summary>
        /// True when the sequence is not null and holds an element.
        /// </summary>
        public static bool Any<T>(IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }

    /// <summary>
    /// Stability of a test.
    /// </summary>
    public enum TestStability
    {
        Fluctuating,
    }

    /// <summary>
    /// Generator of the test coverage.
    /// </summary>
    public static class TestCoverageGenerator
    {
        /// <summary>
        /// Identifier of a constraint that a test satisfies.
        /// </summary>
        public enum TestConstraintId
        {
        }
    }

    /// <summary>
    /// Builds the output of a test.
    /// </summary>
    public class TestOutputBuilder
    {
        private readonly StringBuilder m_builder = new StringBuilder();

        /// <summary>
        /// Appends a line.
        /// </summary>
        public TestOutputBuilder AppendLine(string line)
        {
            m_builder.AppendLine(line);
            return this;
        }

        /// <summary>
        /// The output built so far.
        /// </summary>
        public override string ToString()
        {
            return m_builder.ToString();
        }
    }
}
