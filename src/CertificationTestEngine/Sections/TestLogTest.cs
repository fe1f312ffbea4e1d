/*
 * Parses the first line of a test block into a number, a name and a status. The first token, with
 * its dots removed, is the number, the last token is the status, and the tokens after the first
 * and before the last two form the name. Equality and hashing use Name and Status but not Number.
 */
using System.Linq;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Sections
{
    public class TestLogTest : TestLogSection
    {
        public int Number { get; private set; }

        public string Name { get; private set; }

        public string Status { get; private set; }

        public TestLogTest(string rawText)
        {
            Build(rawText);
        }

        protected bool Equals(TestLogTest other)
        {
            // Number is ignored, so the same test renumbered in a later log still counts as equal.
            return string.Equals(Name, other.Name) && string.Equals(Status, other.Status);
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
            return obj.GetType() == GetType() && Equals((TestLogTest)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Status != null ? Status.GetHashCode() : 0);
            }
        }

        private void Build(string rawText)
        {
            // Empty raw text leaves no lines, and the indexing throws; for the line "12. a b c d
            // e" the six tokens give Number 12, Status "e" and Name "a b c".
            var splittedText = rawText.Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.RemoveEmptyEntries);
            var splittedLine = splittedText[0].Split(new[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);
            int number;

            // A first token that is not numeric after removing dots leaves Number at 0.
            if (splittedLine.Length != 0 && int.TryParse(splittedLine[0].Replace(".", ""), out number))
            {
                Number = number;
            }

            if (splittedLine.Length > 2)
            {
                Status = splittedLine.Last();
            }

            // GetRange takes Length - 3 tokens from index 1, so the last two tokens never join the
            // name; a line of three tokens sets Status and leaves Name null.
            if (splittedLine.Length > 3)
            {
                Name = string.Join(" ", splittedLine.ToList().GetRange(1, splittedLine.Length - 3));
            }
        }
    }
}
