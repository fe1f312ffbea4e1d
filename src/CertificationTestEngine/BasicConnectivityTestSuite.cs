/*
 * Runs one connectivity test against the unit. It sends an HTTP GET for a single parameter and
 * passes when any response body comes back. Setup and teardown do no work.
 */
#nullable enable

using Lantedor.UnitCertificationTool.Utils;

using System;
using System.Threading;
using System.Threading.Tasks;
using ThreadTask = System.Threading.Tasks.Task;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine
{
	/// <summary>Test Suite for Connectivity</summary>
	[TestSuiteDescription(Name = "Connectivity", Description = "Test Suite for Connectivity")]
	public class BasicConnectivityTestSuite : CameraTestSuite
	{
    #region Constants
    public String GET_PARAMETER_CGI = "/api/param.cgi?";
    public String GET_PARAMETER_REQUEST = "req=<paramPath>";
    public String GET_MULTI_PARAMETER_DELIMITER = "&";
    #endregion

    /// <summary>Constructor</summary>
    public BasicConnectivityTestSuite(TestEngine engine) : base(engine)
		{
		}

		/// <summary>Implement the test setup</summary>
		public override async ThreadTask SetupAsync(CancellationToken cancellationToken)
		{
			await ThreadTask.Yield();
		}

		/// <summary>Implement the test teardown</summary>
		public override async ThreadTask TearDownAsync()
		{
			await ThreadTask.Yield();
		}

    /// <summary>This test checks if the device responds to Http requests.</summary>
    /// <returns></returns>
    [TestDescription(Name = "Validate Connectivity", Description = "This test checks if the device responds to Http requests.")]
    public async Task<AbsTestResult> ValidateConnectivity(CancellationToken cancellationToken)
		{
      TestResult res = BuildTestResult();
      // A new client is built from the unit configuration on each run, so changes to the IP,
      // ports, credentials or HTTPS settings take effect on the next test.
      HttpClient httpClient = new HttpClient(m_engine.GetUnitConfig().IPAddress, m_engine.GetUnitConfig().HttpPort, m_engine.GetUnitConfig().UserName, m_engine.GetUnitConfig().Password, m_engine.GetUnitConfig().UseHttps, m_engine.GetUnitConfig().HttpsPort, m_engine.AcceptSelfSignedCertificate);

      string cgi = GET_PARAMETER_CGI;
      // The request is the CGI path followed by the query, with the placeholder swapped for the
      // parameter path, giving "/api/param.cgi?req=Network.1.MacAddress".
      string parameter = GET_PARAMETER_REQUEST.Replace("<paramPath>", "Network.1.MacAddress");
      try
      {
        await httpClient.SendGetRequest(cgi, parameter);
        string res_string = httpClient.GetResponse();
        // Request and Response are only recorded after the send returns, so a throwing request
        // leaves both unset on the result.
        res.Request = cgi + parameter;
        res.Response = res_string;

        // Only the length is checked: any non-empty body counts as success, whatever value it
        // holds.
        if (res_string.Length > 0)
        {
          res.Status = ResultStatus.Success;
          res.Details = "Communication established with unit at address " + m_engine.GetUnitConfig().IPAddress;
            }
        else
        {
          res.Status = ResultStatus.Failure;
          res.Details = "Communication Test Failed.\nInvalid IP Address or User/Pass.";
        }
      }
      catch
      {
        res.Status = ResultStatus.Failure;
        res.Details = "Communication Test Failed.\nInvalid IP Address or User/Pass.";
      }

      return res;
    }
  }
}
