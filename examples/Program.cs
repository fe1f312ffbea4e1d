// Certifies a unit: pings it, runs the connectivity suite, then reads the test log back.
// Usage: Example.exe <ip> <port> <user> <password> [log folder]
using System;
using System.IO;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Configurable;

namespace Example
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // With fewer than four arguments the program prints its usage and exits with code 1
            // before building anything; the fifth argument is optional.
            if (args.Length < 4)
            {
                Console.Error.WriteLine("Usage: Example.exe <ip> <port> <user> <password> [log folder]");
                return 1;
            }

            // The port goes through int.Parse, so a non-numeric second argument throws
            // FormatException instead of returning an exit code.
            var configuration = new TestSessionConfiguration
            {
                ConfigurableParameters = GlobalConfigurableParameters.GetInstance(),
                UnitConfig = new UnitConfig { IPAddress = args[0], HttpPort = int.Parse(args[1]), UserName = args[2], Password = args[3] },
                LogPrefix = "Example",
            };
            // Without a fifth argument the log goes to a "logs" folder under the current working
            // directory.
            string logFolder = args.Length > 4 ? args[4] : Path.Combine(Directory.GetCurrentDirectory(), "logs");

            var engine = new TestEngine(configuration, logFolder, "Example certification", null, null);
            var suite = new BasicConnectivityTestSuite(engine);
            // The suite runs only the tests added to it, here just ValidateConnectivity.
            suite.AddTest(suite.ValidateConnectivity);
            engine.AddTestSuite(suite);
            engine.OrderTestSuites();
            // The handler is attached before Run, so it prints "suite / test: status" for each
            // test that completes during the run.
            engine.TestCompleted += (sender, result) => Console.WriteLine($"{result.SuiteName} / {result.Name}: {result.Status}");

            try
            {
                // A ping that throws PingException ends the program with code 2, so the suite
                // never runs.
                await engine.PingCamera();
            }
            catch (PingException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            await engine.Run();

            var analyzer = new TestFileAnalyzer();
            // The analyzer reads the file at the logger's path only after Run has finished.
            analyzer.Build(engine.Logger.FilePath);
            Console.WriteLine($"Log: {analyzer.FilePath}");
            Console.WriteLine($"Unit {analyzer.Header.CameraIpAddress}:{analyzer.Header.CameraHttpPort}, {analyzer.Header.Date} {analyzer.Header.Time}");
            Console.WriteLine($"Executed: {analyzer.Summary.TestsExecutedCount}, successful: {analyzer.Summary.TestsSuccessfulCount}, " +
                $"with warnings: {analyzer.Summary.TestsSuccessfulWithWarningsCount}, not supported: {analyzer.Summary.TestsNotSupportedCount}, " +
                $"failed: {analyzer.Summary.TestsFailedCount}, stopped: {analyzer.Summary.TestsStoppedCount}");
            // The exit code is 0 once the summary is printed, whatever the statuses of the tests.
            return 0;
        }
    }
}
