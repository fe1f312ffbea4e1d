using System;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Configurable;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// What a test session needs: the unit, the configurable parameters and the log's prefix.
    /// </summary>
    public class TestSessionConfiguration
    {
        /// <summary>Identifier of the session</summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        /// <summary>The configurable parameters of the session</summary>
        public IImmutableConfigurableParameters ConfigurableParameters { get; set; }

        /// <summary>The unit under test</summary>
        public UnitConfig UnitConfig { get; set; }

        /// <summary>Prefix of the session's name and log</summary>
        public string LogPrefix { get; set; }

        /// <summary>Test coverage of the session</summary>
        public string TestCoverage { get; set; }
    }
}
