using Lantedor.UnitCertificationTool.Utils.Configurable.CustomTypes;

namespace Lantedor.UnitCertificationTool.Utils.Configurable
{
    /// <summary>
    /// Read access to the configurable parameters, by name.
    /// </summary>
    public interface IImmutableConfigurableParameters
    {
        /// <summary>Gets the value of a parameter, null when it is not defined.</summary>
        string GetString(string name);

        /// <summary>Gets the value of a parameter as an integer.</summary>
        int GetInt(string name);

        /// <summary>Gets the value of a parameter as a boolean.</summary>
        bool GetBoolean(string name);

        /// <summary>Gets the value of a parameter as a block of IPv4 addresses.</summary>
        IPv4Block GetIPv4Block(string name);
    }
}
