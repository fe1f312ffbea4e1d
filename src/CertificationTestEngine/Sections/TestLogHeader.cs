/*
 * Fills typed properties of a test-log section from its plain text by reflection. The base
 * constructor splits the text into non-empty lines. For each property marked with
 * LogFieldAttribute, it takes the first line that starts with the attribute's token, keeps the
 * text after the last field-value separator, strips tabs and assigns the result. TestLogHeader
 * also takes its title from the first line. Two headers count as equal when their camera IP
 * addresses match, and GetDifferences relies on this to report one Difference per mismatching
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static System.Environment;

// ReSharper disable once CheckNamespace
namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Sections
{
    public class TestLogHeader : TestLogSection
    {
        /// <summary>
        /// The base constructor runs Build before this body runs. rawText must contain
        /// Environment.NewLine, because IndexOf returns -1 otherwise and Substring then throws.
        /// </summary>
        public TestLogHeader(string rawText) : base(rawText)
        {
            Title = rawText.Substring(0, rawText.IndexOf(NewLine, StringComparison.Ordinal));
        }

        public string Title { get; }

        [LogField(Token = "Version")]
        public string Version { get; internal set; }

        [LogField(Token = "Camera IP Address")]
        public string CameraIpAddress { get; internal set; }

        [LogField(Token = "Camera Http Port")]
        public string CameraHttpPort { get; internal set; }

        [LogField(Token = "Use HTTPS")]
        public string CameraUseHttps { get; internal set; }

        [LogField(Token = "Camera Https Port")]
        public string CameraHttpsPort { get; internal set; }

        [LogField(Token = "Date")]
        public string Date { get; internal set; }

        [LogField(Token = "Time")]
        public string Time { get; internal set; }

        protected bool Equals(TestLogHeader other)
        {
            // Only the IP address is compared, so headers with different versions, ports or dates
            // still count as equal.
            return string.Equals(CameraIpAddress, other.CameraIpAddress);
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
            // The exact runtime type must match, so a derived section never equals a plain
            // TestLogHeader.
            return obj.GetType() == GetType() && Equals((TestLogHeader) obj);
        }

        public override int GetHashCode()
        {
            // The hash uses the same single field as Equals, so equal headers hash alike; a null
            // address hashes to 0.
            return CameraIpAddress?.GetHashCode() ?? 0;
        }
    }

    public abstract class TestLogSection
    {
        protected TestLogSection()
        {
            
        }

        protected TestLogSection(string rawText)
        {
            Build(rawText);
        }

        public virtual List<Difference> GetDifferences(TestLogSection other)
        {
            var result = new List<Difference>();

            // Equals is virtual, so a derived override such as TestLogHeader's decides whether a
            // Difference is reported; at most one entry is returned.
            if (!Equals(other))
            {
                result.Add(new Difference(this, other));
            }

            return result;
        }

        private void Build(string rawText)
        {
            // Empty lines are dropped, so blank separators in the log never become candidate
            // values.
            var splitRawText = rawText.Split(new[] {NewLine}, StringSplitOptions.RemoveEmptyEntries);

            foreach (var propertyInfo in GetType().GetProperties())
            {
                // ReSharper disable once PossibleNullReferenceException

                if (propertyInfo.GetCustomAttributes(typeof(LogFieldAttribute), true) is LogFieldAttribute[] attributes && attributes.Any())
                {
                    // Only the first attribute's token is used. It is a prefix match and the first
                    // matching line wins, so a token that prefixes another line's label would pick
                    // that line.
                    var filteredRawText = splitRawText.FirstOrDefault(line => line.StartsWith(attributes.First().Token));
                    var parsedValue = ParseLogFieldAttribute(filteredRawText);
                    // When no line carries the token, the property keeps its default value.
                    if (parsedValue != null)
                    {
                        // Only tab characters are trimmed; surrounding spaces stay in the value.
                        parsedValue = parsedValue.Trim('\t');
                        if (propertyInfo.CanWrite)
                        {
                            // The value is converted to the property type; every property shown
                            // here is a string. Read-only properties such as Title are skipped.
                            propertyInfo.SetValue(this, Convert.ChangeType(parsedValue, propertyInfo.PropertyType));
                        }
                    }
                }
            }
        }

        protected virtual string ParseLogFieldAttribute(string rawText)
        {
            if (rawText == null)
            {
                return null;
            }

            // The value is the text after the last separator. For example, a line of label,
            // separator and 1.2 yields 1.2. A line without the separator is returned whole.
            return rawText.Split(new[] { Utils.Logging.LoggerHelpers.FieldValueSeparator }, StringSplitOptions.None).Last();
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class LogFieldAttribute : Attribute
    {
        public string Token { get; set; }
    }
}
