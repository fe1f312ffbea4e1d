/*
 * Provides two suites for the engine tests. ScriptedSuite's setup asks the unit for its firmware
 * version over HTTP and stores it, then throws the exception given to its constructor, if any, so
 * a test can make setup fail after the unit was reached. Its three tests are driven by the public
 * flags and by a counter kept on the instance. SecondSuite holds one test that builds a default
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils;

namespace Lantedor.UnitCertificationTool.Tests
{
    /// <summary>A suite whose setup reads the unit's firmware version, or throws what the test asks.</summary>
    [TestSuiteDescription(Name = "Scripted", Description = "Suite driven by the tests", Order = 2)]
    public class ScriptedSuite : CameraTestSuite
    {
        /// <summary>
        /// Counts calls to Flaky on this instance and is never reset, so only the first call fails
        /// and any later call on the same suite passes.
        /// </summary>
        private int m_flakyTries;

        public ScriptedSuite(TestEngine engine, Exception setupException = null) : base(engine)
        {
            SetupException = setupException;
            AddTest(WaitsForAbort);
            AddTest(NeedsParameter);
            AddTest(Flaky);
        }

        public Exception SetupException { get; }

        public bool AbortInTest { get; set; }

        public bool TimesOutInTest { get; set; }

        public override async Task SetupAsync(CancellationToken cancellationToken)
        {
            HttpClient client = m_engine.GetHttpClient();
            await client.SendGetRequest("/api/param.cgi?", "req=Properties.Firmware.Version");
            // Keeps the text after the first '=' with spaces trimmed, so a reply of "name=abc "
            // yields "abc"; a reply without '=' makes the index throw.
            CameraFirmwareVersion = client.GetResponse().Split('=')[1].Trim();
            // Checked only after the version is stored, so a failing setup still leaves the
            // version set.
            if (SetupException != null)
            {
                throw SetupException;
            }
        }

        [TestDescription(Name = "Flaky", Order = 1)]
        public async Task<AbsTestResult> Flaky(CancellationToken cancellationToken)
        {
            await Task.Yield();
            Log("Try of the flaky test");
            return BuildTestResult(++m_flakyTries == 1 ? ResultStatus.Failure : ResultStatus.Success);
        }

        [TestDescription(Name = "Needs Parameter", Order = 2, RequiredConfigurableParameters = new[] { "Custom.Missing" })]
        public Task<AbsTestResult> NeedsParameter(CancellationToken cancellationToken)
        {
            return Task.FromResult<AbsTestResult>(BuildTestResult());
        }

        [TestDescription(Name = "Waits For Abort", Order = 3)]
        public async Task<AbsTestResult> WaitsForAbort(CancellationToken cancellationToken)
        {
            // Aborts the engine, then waits on the test's token, so the wait ends early only if
            // the abort cancels that token.
            if (AbortInTest)
            {
                m_engine.Abort();
                await Task.Delay(10000, cancellationToken);
            }
            // Waits on its own token that cancels after 10 ms, so the delay ends in a
            // TaskCanceledException that the engine's token did not cause.
            if (TimesOutInTest)
            {
                await Task.Delay(10000, new CancellationTokenSource(10).Token);
            }
            return BuildTestResult();
        }
    }

    /// <summary>A suite that only ever passes.</summary>
    [TestSuiteDescription(Name = "Second", Description = "Another suite", Order = 3)]
    public class SecondSuite : CameraTestSuite
    {
        public SecondSuite(TestEngine engine) : base(engine)
        {
            AddTest(Passes);
        }

        [TestDescription(Name = "Passes")]
        public Task<AbsTestResult> Passes(CancellationToken cancellationToken)
        {
            return Task.FromResult<AbsTestResult>(BuildTestResult());
        }
    }
}
