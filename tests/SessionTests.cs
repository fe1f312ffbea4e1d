/*
 * Runs whole sessions against the shared unit and checks what the engine reports through its
 * events, statistics, LastTestResult and the log read back by TestFileAnalyzer. Cases cover a
 * normal ping and run, a unit that rejects the credentials or no longer answers, retries and a
 * missing parameter, a suite whose setup throws, an abort and a timeout inside a test, and copying
 * listed assemblies from the parent folder. Each run uses a fresh engine, and handlers are
 * attached before Run so every event of the session is seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.CertificationTestEngine.Sections;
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

        /// <summary>
        /// Parses the log and picks one test by suite and test name; Single throws if either is
        /// missing or repeated.
        /// </summary>
        private static TestLogTest LoggedTest(TestEngine engine, string suite, string test)
        {
            var analyzer = new TestFileAnalyzer();
            analyzer.Build(engine.Logger.FilePath);
            return analyzer.Suites.Single(s => s.SuiteName == suite).Tests.Single(t => t.Name == test);
        }

        [Fact]
        public async Task SessionPingsRunsAndWritesTheLog()
        {
            TestEngine engine = m_unit.CreateEngine();
            var connectivity = new BasicConnectivityTestSuite(engine);
            connectivity.AddTest(connectivity.ValidateConnectivity);
            // SecondSuite is added first, but ordering puts Connectivity ahead, as the recorded
            // events show.
            engine.AddTestSuite(new SecondSuite(engine));
            engine.AddTestSuite(connectivity);
            engine.OrderTestSuites();
            var events = new List<string>();
            engine.TestSessionStarted += (s, e) => events.Add("session started");
            engine.TestSuiteStarted += (s, info) => events.Add("suite started " + info);
            engine.TestStarted += (s, info) => events.Add("test started");
            // Passes reports empty details, which leaves a trailing space in its event string.
            engine.TestCompleted += (s, result) => events.Add("completed " + result.Name + " " + result.Status + " " + result.Details);
            engine.TestSuiteCompleted += (s, info) => events.Add("suite completed " + info);
            engine.TestSessionEnded += (s, e) => events.Add("session ended");
            int progress = 0;
            engine.ProgressMade += (s, name, percentage) => progress++;

            // Pinging before Run is expected to set the ping status to OK.
            await engine.PingCamera();
            await engine.Run();

            Assert.Equal(PingStatus.OK, engine.Statistics.PingStats.Status);
            Assert.Equal(new[]
            {
                "session started", "suite started Connectivity", "test started", "completed Validate Connectivity Success Communication established with unit at address 127.0.0.1",
                "suite completed Connectivity", "suite started Second", "test started", "completed Passes Success ",
                "suite completed Second", "session ended",
            }, events);
            Assert.True(progress > 0);
            Assert.Equal(2, engine.Statistics.TestsPassed);
            var analyzer = new TestFileAnalyzer();
            analyzer.Build(engine.Logger.FilePath);
            Assert.Equal("127.0.0.1", analyzer.Header.CameraIpAddress);
            Assert.Equal(m_unit.Port.ToString(), analyzer.Header.CameraHttpPort);
            Assert.Equal(Helpers.GetAssemblyFileVersion(), analyzer.Header.Version);
            Assert.Equal(2, analyzer.Summary.TestsExecutedCount);
            Assert.Equal(2, analyzer.Summary.TestsSuccessfulCount);
            Assert.Equal(new[] { "Connectivity", "Second" }, analyzer.Suites.Select(s => s.SuiteName));
            TestLogTest test = analyzer.Suites[0].Tests.Single();
            Assert.Equal((1, "Validate Connectivity", "Success"), (test.Number, test.Name, test.Status));
            // This unit reports no firmware version, so the log carries the fallback text.
            Assert.Contains("Firmware Version:\tThe unit did not report a firmware version.", File.ReadAllText(engine.Logger.FilePath));
        }

        [Fact]
        public async Task UnitThatDoesNotAnswerFailsThePingAndTheConnectivityTest()
        {
            // Disposed right away, so its unit no longer answers, while the other engine reaches a
            // live unit with a wrong password.
            var stopped = new UnitFixture();
            stopped.Dispose();
            foreach (TestEngine engine in new[] { m_unit.CreateEngine(password: "wrong"), stopped.CreateEngine() })
            {
                var failures = new List<PingStatistics>();
                int started = 0, ended = 0;
                engine.PingStarted += (s, stats) => started++;
                engine.PingFailed += (s, stats, e) => failures.Add(stats);
                engine.PingEnded += (s, stats) => ended++;
                var connectivity = new BasicConnectivityTestSuite(engine);
                connectivity.AddTest(connectivity.ValidateConnectivity);
                engine.AddTestSuite(connectivity);

                // Ping failures surface as a PingException carrying the statistics of every
                // attempt.
                PingException ping = await Assert.ThrowsAsync<PingException>(engine.PingCamera);
                await engine.Run();

                // One start and one end bracket three failed attempts, each raising PingFailed.
                Assert.Equal((1, 3, 1), (started, failures.Count, ended));
                Assert.Equal(3, ping.Stats.Errors.Count);
                Assert.Equal(ResultStatus.Failure, engine.LastTestResult.Status);
                // Both causes give the same details, with a bare newline.
                Assert.Equal("Communication Test Failed.\nInvalid IP Address or User/Pass.", engine.LastTestResult.Details);
                Assert.Equal("Failure", LoggedTest(engine, "Connectivity", "Validate Connectivity").Status);
            }
        }

        [Fact]
        public async Task RetriedTestPassesWithRetriesAndMissingParameterFails()
        {
            // One retry allows Flaky to fail once and still end as SuccessWithRetries.
            TestEngine engine = m_unit.CreateEngine(UnitFixture.Parameters("GUCT.MaximumNumberOfRetriesPerTest", "1"));
            engine.AddTestSuite(new ScriptedSuite(engine));
            engine.OrderTestSuites();
            var results = new List<AbsTestResult>();
            engine.TestCompleted += (s, result) => results.Add(result);

            await engine.Run();

            Assert.Equal(new[] { ("Flaky", ResultStatus.SuccessWithRetries), ("Needs Parameter", ResultStatus.Failure), ("Waits For Abort", ResultStatus.Success) },
                results.Select(r => (r.Name, r.Status)));
            // Passed, passed with retries and failed are counted separately: Waits For Abort,
            // Flaky and Needs Parameter.
            Assert.Equal((1, 1, 1), (engine.Statistics.TestsPassed, engine.Statistics.TestsPassedWithRetries.Count, engine.Statistics.TestsFailed.Count));
            string log = File.ReadAllText(engine.Logger.FilePath);
            Assert.Contains("Firmware Version:\t5.51.1", log);
            // The missing parameter's name is written to the log.
            Assert.Contains("Custom.Missing", log);
            Assert.Equal("SuccessWithRetries", LoggedTest(engine, "Scripted", "Flaky").Status);
        }

        [Fact]
        public async Task SetupFailureMarksEveryTestFailedOrNotSupported()
        {
            foreach (ResultStatus status in new[] { ResultStatus.Failure, ResultStatus.NotSupported })
            {
                TestEngine engine = m_unit.CreateEngine();
                // The exception passed to the suite makes its setup fail, so none of its tests
                // gets to run normally.
                engine.AddTestSuite(new ScriptedSuite(engine, new TestCaseException(status, "The unit has no stream")));
                var results = new List<AbsTestResult>();
                engine.TestCompleted += (s, result) => results.Add(result);
                string failedSuite = null;
                engine.TestSuiteFailedDelegate += (s, info) => failedSuite = info;

                await engine.Run();

                Assert.Equal(3, results.Count);
                Assert.All(results, r => Assert.Equal(status, r.Status));
                Assert.All(results, r => Assert.Contains("The unit has no stream", r.Details));
                // Only a Failure setup counts the three tests as failed and raises
                // TestSuiteFailedDelegate; the message arrives padded, hence the Trim.
                Assert.Equal(status == ResultStatus.Failure ? 3 : 0, engine.Statistics.TestsFailed.Count);
                Assert.Equal(status == ResultStatus.Failure ? "The unit has no stream" : null, failedSuite?.Trim());
                Assert.Equal(status.ToString(), LoggedTest(engine, "Scripted", "Flaky").Status);
            }
        }

        [Fact]
        public async Task AbortCancelsTheRunningTestAndSkipsTheNextSuites()
        {
            TestEngine engine = m_unit.CreateEngine();
            engine.AddTestSuite(new SecondSuite(engine));
            // The abort inside a scripted test cancels it and skips SecondSuite, so the log holds
            // only the scripted suite.
            engine.AddTestSuite(new ScriptedSuite(engine) { AbortInTest = true });
            engine.OrderTestSuites();

            await engine.Run();

            Assert.Equal(ResultStatus.Cancelled, engine.LastTestResult.Status);
            Assert.Equal(1, engine.Statistics.TestsStopped);
            var analyzer = new TestFileAnalyzer();
            analyzer.Build(engine.Logger.FilePath);
            Assert.Equal("Scripted", analyzer.Suites.Single().SuiteName);
            Assert.Equal(1, analyzer.Summary.TestsStoppedCount);
            Assert.Contains("Tests Stopped", File.ReadAllText(engine.Logger.FilePath));

            // A fresh engine; a timeout inside a test is reported as an unexpected
            // TaskCanceledException and a Failure, unlike the user abort above.
            engine = m_unit.CreateEngine();
            engine.AddTestSuite(new ScriptedSuite(engine) { TimesOutInTest = true });
            engine.OrderTestSuites();
            await engine.Run();
            Assert.Equal(("Waits For Abort", "Scripted", ResultStatus.Failure), (engine.LastTestResult.Name, engine.LastTestResult.SuiteName, engine.LastTestResult.Status));
            Assert.Contains("FAILURE: Encountered unexpected exception: TaskCanceledException", File.ReadAllText(engine.Logger.FilePath));
        }

        [Fact]
        public void CopyRequiredAssembliesCopiesTheListedFilesFromTheParentFolder()
        {
            string parent = UnitFixture.NewFolder();
            // The engine is run from a bin folder whose parent holds the file named in
            // Assemblies.dep next to a comment line.
            string folder = Directory.CreateDirectory(Path.Combine(parent, "bin")).FullName;
            File.WriteAllText(Path.Combine(parent, "OpenCv.dll"), "library");
            File.WriteAllLines(Path.Combine(folder, "Assemblies.dep"), new[] { "// OpenCV", "OpenCv.dll" });
            string current = Directory.GetCurrentDirectory();
            try
            {
                // CopyRequiredAssemblies works from the current directory, which is process-wide
                // and therefore restored in the finally block.
                Directory.SetCurrentDirectory(folder);
                TestEngine.CopyRequiredAssemblies();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
            Assert.Equal("library", File.ReadAllText(Path.Combine(folder, "OpenCv.dll")));
        }
    }
}
