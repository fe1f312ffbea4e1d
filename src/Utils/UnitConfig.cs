namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// How to reach the unit under test.
    /// </summary>
    public class UnitConfig
    {
        /// <summary>Address of the unit</summary>
        public string IPAddress { get; set; }

        /// <summary>HTTP port of the unit</summary>
        public int HttpPort { get; set; } = 80;

        /// <summary>HTTPS port of the unit</summary>
        public int HttpsPort { get; set; } = 443;

        /// <summary>True when the unit is reached over HTTPS</summary>
        public bool UseHttps { get; set; }

        /// <summary>User name</summary>
        public string UserName { get; set; }

        /// <summary>Password</summary>
        public string Password { get; set; }

        /// <summary>Firmware version reported by the unit</summary>
        public string FirmwareVersion { get; set; }

        /// <summary>Product type of the unit</summary>
        public string ProductType { get; set; }
    }
}
