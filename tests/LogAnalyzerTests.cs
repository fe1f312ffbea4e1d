/*
 * Runs short sessions on the shared unit and checks that TestFileAnalyzer reads the resulting log
 * back: header, summary counts and per-test lines, from the plain file and from a gzip-compressed
 * copy. It also checks that a log missing its first line, with edited content or at a missing path
 * is refused, and that two logs of the same unit can be compared while logs of different units
 * cannot. Session is the common path: it adds the suites, orders them, runs the engine and parses
 * its log file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.CertificationTestEngine.Sections;
using Lantedor.UnitCertificationTool.Utils;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    public class LogAnalyzerTests : IClassFixture<UnitFixture>
    {
        private readonly UnitFixture m_unit;

        public LogAnalyzerTests(UnitFixture unit)
        {
            m_unit = unit;
        }

        /// <summary>
        /// Suites are passed as factories because each suite's constructor needs the engine;
        /// ordering happens before Run, and the log is parsed only after Run returns.
        /// </summary>
        private async Task<TestFileAnalyzer> Session(TestEngine engine, params Func<TestEngine, TestSuite>[] suites)
        {
            foreach (Func<TestEngine, TestSuite> suite in suites)
            {
                engine.AddTestSuite(suite(engine));
            }
            engine.OrderTestSuites();
            await engine.Run();
            var analyzer = new TestFileAnalyzer();
            analyzer.Build(engine.Logger.FilePath);
            return analyzer;
        }

        /// <summary>
        /// A suite runs only the tests added to it, so the single connectivity test is added
        /// explicitly.
        /// </summary>
        private static TestSuite Connectivity(TestEngine engine)
        {
            var suite = new BasicConnectivityTestSuite(engine);
            suite.AddTest(suite.ValidateConnectivity);
            return suite;
        }

        [Fact]
        public async Task LogReadsBackAsWrittenAlsoGzipped()
        {
            // One retry lets the scripted Flaky test pass on its second attempt.
            TestEngine engine = m_unit.CreateEngine(UnitFixture.Parameters("GUCT.MaximumNumberOfRetriesPerTest", "1"));
            TestFileAnalyzer analyzer = await Session(engine, e => new ScriptedSuite(e), Connectivity);
            string gzipped = engine.Logger.FilePath + ".gz";
            // The using blocks dispose the GZipStream before Build reads the copy, which completes
            // the compressed data.
            using (FileStream file = File.Create(gzipped))
            using (var gzip = new GZipStream(file, CompressionMode.Compress))
            {
                byte[] content = File.ReadAllBytes(engine.Logger.FilePath);
                gzip.Write(content, 0, content.Length);
            }
            var fromGzip = new TestFileAnalyzer();
            fromGzip.Build(gzipped);

            TestStatistics statistics = engine.Statistics;
            foreach (TestFileAnalyzer read in new[] { analyzer, fromGzip })
            {
                Assert.Equal("127.0.0.1", read.Header.CameraIpAddress);
                Assert.Equal(GlobalLoggerDate(), read.Header.Date);
                // Of four tests, Validate Connectivity and Waits For Abort count as successful and
                // Needs Parameter as failed, while Flaky's SuccessWithRetries falls into none of
                // the six counts.
                Assert.Equal((4, 2, 0, 0, 1, 0), (read.Summary.TestsExecutedCount, read.Summary.TestsSuccessfulCount,
                    read.Summary.TestsSuccessfulWithWarningsCount, read.Summary.TestsNotSupportedCount, read.Summary.TestsFailedCount, read.Summary.TestsStoppedCount));
                Assert.Equal((statistics.GetCurrentTestNumber(), statistics.TestsPassed, statistics.TestsFailed.Count),
                    (read.Summary.TestsExecutedCount, read.Summary.TestsSuccessfulCount, read.Summary.TestsFailedCount));
                // Connectivity comes first although the scripted suite was passed first, because
                // OrderTestSuites reorders them; numbers run on across suites.
                Assert.Equal(new[] { "1 Validate Connectivity Success", "2 Flaky SuccessWithRetries", "3 Needs Parameter Failure", "4 Waits For Abort Success" },
                    read.Suites.SelectMany(s => s.Tests).Select(t => $"{t.Number} {t.Name} {t.Status}"));
            }
        }

        private static string GlobalLoggerDate()
        {
            // Formatted as a long date string, the form the header's Date is expected to hold.
            return Lantedor.UnitCertificationTool.Utils.Logging.GlobalLogger.GetDateTime().ToLongDateString();
        }

        [Fact]
        public async Task LogWithoutValidationCodeOrChangedOrMissingIsRefused()
        {
            TestEngine engine = m_unit.CreateEngine();
            await Session(engine, Connectivity);
            string[] lines = File.ReadAllLines(engine.Logger.FilePath);

            // Dropping the first line is expected to remove the validation code.
            File.WriteAllLines(engine.Logger.FilePath, lines.Skip(1));
            Exception missing = Assert.Throws<Exception>(() => new TestFileAnalyzer().Build(engine.Logger.FilePath));
            Assert.Equal("Cannot build TestFileAnalyzer. The validation code is missing.", missing.Message);

            // Changing every Success to Failure keeps the code line but breaks its match with the
            // content.
            File.WriteAllLines(engine.Logger.FilePath, lines.Select(line => line.Replace("Success", "Failure")));
            Exception changed = Assert.Throws<Exception>(() => new TestFileAnalyzer().Build(engine.Logger.FilePath));
            Assert.Equal("Cannot build TestFileAnalyzer. The file was changed since it's creation.", changed.Message);

            // A missing path surfaces as FileNotFoundException, not as the generic refusal.
            Assert.Throws<FileNotFoundException>(() => new TestFileAnalyzer().Build(engine.Logger.FilePath + ".missing"));
        }

        [Fact]
        public async Task DifferencesBetweenAnEarlierAndALaterLog()
        {
            TestFileAnalyzer earlier = await Session(m_unit.CreateEngine(), Connectivity, e => new ScriptedSuite(e));
            // With a wrong password connectivity fails, and SecondSuite replaces ScriptedSuite,
            // giving one changed, one added and one removed entry.
            TestFileAnalyzer later = await Session(m_unit.CreateEngine(password: "wrong"), Connectivity, e => new SecondSuite(e));

            var differences = earlier.GetDifferences(later);

            Assert.Equal(3, differences.Count);
            Assert.Equal("Second", ((TestLogSuite)differences.Single(d => d.Reason == Difference.DifferenceReason.Added).LatestTest).SuiteName);
            Assert.Equal("Scripted", ((TestLogSuite)differences.Single(d => d.Reason == Difference.DifferenceReason.Removed).PreviousTest).SuiteName);
            Difference changed = differences.Single(d => d.Reason == Difference.DifferenceReason.Changed);
            Assert.Equal("Success", ((TestLogTest)changed.PreviousTest).Status);
            Assert.Equal("Failure", ((TestLogTest)changed.LatestTest).Status);

            var otherUnit = new TestSessionConfiguration
            {
                ConfigurableParameters = UnitFixture.Parameters(),
                UnitConfig = new UnitConfig { IPAddress = "localhost", HttpPort = m_unit.Port },
            };
            // A session without suites is enough, since only the header matters for this
            // comparison.
            TestFileAnalyzer other = await Session(new TestEngine(otherUnit, UnitFixture.NewFolder(), "Tests", null, null));
            Assert.Equal("Cannot compare these log files, the devices are different.", Assert.Throws<Exception>(() => earlier.GetDifferences(other)).Message);
        }
    }
}
