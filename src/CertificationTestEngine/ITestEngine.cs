using System.Threading.Tasks;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
    /// <summary>
    /// Runs a certification session against a unit.
    /// </summary>
    public interface ITestEngine
    {
        /// <summary>Adds a suite to the session.</summary>
        void AddTestSuite(TestSuite suite);

        /// <summary>Orders the suites and their tests.</summary>
        void OrderTestSuites();

        /// <summary>Checks that the unit answers.</summary>
        Task PingCamera();

        /// <summary>Runs the suites and writes the test log.</summary>
        Task Run();

        /// <summary>Aborts the run.</summary>
        void Abort();
    }
}
