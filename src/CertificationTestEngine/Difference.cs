using Lantedor.UnitCertificationTool.CertificationTestEngine.Sections;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Representation of a difference between to tests. Can be an Add, a Changed, or a Remove.
    /// </summary>
    public class Difference
    {
        /// <summary>
        /// Reason for the difference.
        /// </summary>
        public enum DifferenceReason
        {
            Added,
            Changed,
            Removed,
        }

        /// <summary>
        /// Gets the reason for the difference.
        /// </summary>
        public DifferenceReason Reason { get; }

        /// <summary>
        /// Null when the test is Added.
        /// </summary>
        public TestLogSection PreviousTest { get; }

        /// <summary>
        /// Null when the test is Removed.
        /// </summary>
        public TestLogSection LatestTest { get; }

        /// <summary>
        /// Reason follows from which side is null. If both are null, the result is Added.
        /// </summary>
        public Difference(TestLogSection previous, TestLogSection latest)
        {
            PreviousTest = previous;
            LatestTest = latest;

            if (previous == null)
            {
                Reason = DifferenceReason.Added;
            }
            else if(latest == null)
            {
                Reason = DifferenceReason.Removed;
            }
            else
            {
                Reason = DifferenceReason.Changed;
            }
        }
    }
}
