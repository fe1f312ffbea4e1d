using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Configurable;
using UnitStandIn;
using Xunit;

// The engine's options and the trace capture are program-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantedor.UnitCertificationTool.Tests
{
    /// <summary>The unit stand-in on a free port, and engines that reach it.</summary>
    public sealed class UnitFixture : IDisposable
    {
        public const string User = "admin";
        public const string Password = "secret";

        public UnitFixture()
        {
            // Binding to port 0 lets the system pick a free port, which is read back and released
            // before the server takes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Unit = new UnitServer(Port, User, Password);
        }

        public int Port { get; }

        public UnitServer Unit { get; }

        /// <summary>Parameters loaded from the defaults file, with a short ping delay.</summary>
        public static GlobalConfigurableParameters Parameters(params string[] nameValues)
        {
            var parameters = new GlobalConfigurableParameters();
            // Set before the pairs, so a pair naming the same key overrides it.
            parameters.SetValue("General.PingRetryDelay", "10");
            // Takes names and values in alternating pairs: ("A", "1", "B", "2") sets A to 1 and B
            // to 2; an odd count makes the last read go out of range.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                parameters.SetValue(nameValues[i], nameValues[i + 1]);
            }
            return parameters;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lantedor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public TestEngine CreateEngine(IImmutableConfigurableParameters parameters = null, string password = Password, string logFolder = null)
        {
            var configuration = new TestSessionConfiguration
            {
                ConfigurableParameters = parameters ?? Parameters(),
                UnitConfig = new UnitConfig { IPAddress = "127.0.0.1", HttpPort = Port, UserName = User, Password = password },
                LogPrefix = "Test",
            };
            return new TestEngine(configuration, logFolder ?? NewFolder(), "Tests", null, null);
        }

        public void Dispose()
        {
            Unit.Dispose();
        }
    }
}
