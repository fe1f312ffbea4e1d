namespace Lantedor.UnitCertificationTool.Utils.Configurable.CustomTypes
{
    /// <summary>
    /// A block of IPv4 addresses, such as "239.0.0.0/8".
    /// </summary>
    public class IPv4Block
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IPv4Block(string value)
        {
            Value = value ?? string.Empty;
        }

        /// <summary>The block, empty when unset.</summary>
        public string Value { get; }
    }
}
