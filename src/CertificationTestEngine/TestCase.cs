#nullable enable

using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>
	/// Test case information used for custom test case features
	/// </summary>
	public class TestCase
	{
		/// <summary>
		/// Test suite name
		/// </summary>
		public string TestSuiteName { get; private set; }

		/// <summary>
		/// Test case name
		/// </summary>
		public string Name => TestDescription?.Name ?? string.Empty;

		/// <summary>
		/// Details of the test case in case the test case is considered NotSupported
		/// </summary>
		public string? Details { get; set; }

		/// <summary>
		/// The number of telnet commands sent
		/// </summary>
		public string? TelnetTrace { get; set; }

		/// <summary>
		/// Test case description
		/// </summary>
		public TestDescription TestDescription { get; set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public TestCase(string testSuiteName, TestDescription testDescription)
		{
			// Name falls back to an empty string when TestDescription is null.
			TestSuiteName = testSuiteName;
			TestDescription = testDescription;
			// Details starts empty rather than null, so a mock result built before any details are
			// set carries an empty string.
			Details = string.Empty;
		}

		/// <summary>
		/// Get a Mock Test Result
		/// </summary>
		/// <returns> The mock result</returns>
		public AbsTestResult GetMockTestResult()
		{
			// Create a Test result
			TestResult res = new TestResult(TestSuiteName, TestDescription)
			{
				Details = Details,
				TelnetTrace = TelnetTrace,
				Status = ResultStatus.NotAvailable
			};
			// The mock runs nothing and reports NotAvailable. Details and TelnetTrace are taken
			// from this case as they are at the time of the call.
			return res;
		}
	}
}
