using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    public class SessionTests : IClassFixture<UnitFixture>
    {
        private readonly UnitFixture m_unit;

        public SessionTests(UnitFixture unit)
        {
            m_unit = unit;
        }

        [Fact]
        public async Task SessionPingsRunsAndWritesTheLog()
        {
            TestEngine engine = m_unit.CreateEngine();
            var suite = new BasicConnectivityTestSuite(engine);
            suite.AddTest(suite.ValidateConnectivity);
            engine.AddTestSuite(suite);
            engine.OrderTestSuites();

            await engine.PingCamera();
            await engine.Run();

            Assert.Equal(PingStatus.OK, engine.Statistics.PingStats.Status);
            Assert.Equal(ResultStatus.Success, engine.LastTestResult.Status);
            Assert.Equal("Validate Connectivity", engine.LastTestResult.Name);
            Assert.Equal(1, engine.Statistics.TestsPassed);
            var analyzer = new TestFileAnalyzer();
            analyzer.Build(engine.Logger.FilePath);
            Assert.Equal("Success", Assert.Single(Assert.Single(analyzer.Suites).Tests).Status);
        }
    }
}
