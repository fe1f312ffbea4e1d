/*
 * Keeps configuration values as strings by name and converts them to the asked type on each read;
 * a later SetValue for the same name overwrites the earlier value.
 */
using System.Collections.Generic;
using Lantedor.UnitCertificationTool.Utils.Configurable.CustomTypes;

namespace Lantedor.UnitCertificationTool.Utils.Configurable
{
    /// <summary>
    /// Configurable parameters kept by name.
    /// </summary>
    public abstract class AbstractConfigurableParameters : IImmutableConfigurableParameters
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        /// <summary>Sets the value of a parameter.</summary>
        public void SetValue(string name, string value)
        {
            m_values[name] = value;
        }

        /// <inheritdoc />
        public string GetString(string name)
        {
            // An unknown name gives null instead of throwing, and GetInt, GetBoolean and
            // GetIPv4Block all read through here.
            return m_values.TryGetValue(name, out string value) ? value : null;
        }

        /// <inheritdoc />
        public int GetInt(string name)
        {
            // A missing name passes null to int.Parse, which throws ArgumentNullException, and
            // text such as "abc" throws FormatException; GetBoolean fails the same way.
            return int.Parse(GetString(name));
        }

        /// <inheritdoc />
        public bool GetBoolean(string name)
        {
            return bool.Parse(GetString(name));
        }

        /// <inheritdoc />
        public IPv4Block GetIPv4Block(string name)
        {
            // An unknown name still gives a block, whose Value is empty.
            return new IPv4Block(GetString(name));
        }
    }
}
