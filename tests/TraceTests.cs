/*
 * Checks the network trace capture and the saving and reloading of TestOptions against the unit
 * from UnitFixture. TestOptions keeps its single instance in a private static field, reached here
 * by reflection: the constructor deletes the user's options file and clears that field so
 * TestOptions.Instance is built afresh, and Dispose deletes any file the test wrote, writes the
 * user's bytes back and puts the old instance back. The capture tests record on the loopback
 * interface and read the resulting pcap files byte by byte.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.UnitCertificationTool.CertificationTestEngine;
using Lantedor.UnitCertificationTool.Utils;
using Lantedor.UnitCertificationTool.Utils.Logging;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    /// <summary>Each test starts as the program does with no options file; the user's file and the options are put back after.</summary>
    public sealed class TraceTests : IClassFixture<UnitFixture>, IDisposable
    {
        private static readonly FieldInfo s_instance = typeof(TestOptions).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly string s_file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lantedor_inc", "TestOptions.opt");
        private readonly UnitFixture m_unit;
        /// <summary>
        /// Field initializers run before the constructor body, so the old instance and the user's
        /// file are captured before they are cleared and deleted.
        /// </summary>
        private readonly object m_options = s_instance.GetValue(null);
        private readonly byte[] m_userFile = File.Exists(s_file) ? File.ReadAllBytes(s_file) : null;

        public TraceTests(UnitFixture unit)
        {
            m_unit = unit;
            File.Delete(s_file);
            s_instance.SetValue(null, null);
        }

        public void Dispose()
        {
            File.Delete(s_file);
            if (m_userFile != null)
            {
                File.WriteAllBytes(s_file, m_userFile);
            }
            s_instance.SetValue(null, m_options);
            // Keeps the logger's UTC setting in step with the restored options; with no earlier
            // instance it falls back to false.
            GlobalLogger.UseLogFormatDateTimeUTC = ((TestOptions)m_options)?.LogFormatDateTimeUTC ?? false;
        }

        [TestSuiteDescription(Name = "Traced", Description = "Connectivity, and a test that fails after asking the unit")]
        private class TracedSuite : BasicConnectivityTestSuite
        {
            public TracedSuite(TestEngine engine) : base(engine)
            {
            }

            [TestDescription(Name = "Fail After Asking", Description = "Asks the unit, then fails")]
            public async Task<AbsTestResult> FailAfterAsking(CancellationToken cancellationToken)
            {
                // Talks to the unit first so this test's trace holds its traffic, then forces a
                // failure whatever the check returned.
                AbsTestResult result = await ValidateConnectivity(cancellationToken);
                result.Status = ResultStatus.Failure;
                return result;
            }
        }

        [Fact]
        public async Task SessionKeepsTheTracesOfTheSetupAndTheFailedTest()
        {
            TestOptions options = TestOptions.Instance;
            options.CaptureNetworkTraces = true;
            options.CaptureNetworkInterfaceName = "lo";
            options.NetworkTracesSaveLocation = UnitFixture.NewFolder();
            TestEngine engine = m_unit.CreateEngine();
            var suite = new TracedSuite(engine);
            suite.AddTest(suite.ValidateConnectivity);
            suite.AddTest(suite.FailAfterAsking);
            engine.AddTestSuite(suite);
            engine.OrderTestSuites();

            await engine.Run();

            // The assertion demands exactly two files, named suite, underscore, then test or
            // "Setup": the passing connectivity test must leave none.
            string folder = Path.Combine(options.NetworkTracesSaveLocation, engine.SessionName);
            Assert.Equal(new[] { "Traced_Fail After Asking.pcap", "Traced_Setup.pcap" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
            Assert.NotEqual(0, UnitPackets(Path.Combine(folder, "Traced_Fail After Asking.pcap")));
        }

        [Fact]
        public void OptionsStartFromDefaultsThenReadTheSavedValuesBack()
        {
            TestOptions defaults = TestOptions.Instance;
            // Defaults live under the user's personal folder in GUCT; building them also creates
            // the logs and Certification folders.
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GUCT");
            Assert.Equal(Path.Combine(user, "traces"), defaults.NetworkTracesSaveLocation);
            Assert.True(Directory.Exists(Path.Combine(user, "logs")) && Directory.Exists(Path.Combine(user, "Certification")));
            Assert.Equal("Loopback", defaults.InterfaceNames["lo"]);
            Assert.Equal(NetworkTraceRecorder.OperationalInterfacePcapName, defaults.CaptureNetworkInterfaceName);

            string logs = Path.Combine(UnitFixture.NewFolder(), "logs");
            defaults.TestLogSaveLocation = logs;
            defaults.CaptureNetworkInterfaceName = "lo";
            defaults.Save();
            // Clearing the field makes the next Instance read the saved file rather than return
            // the same object.
            s_instance.SetValue(null, null);

            TestOptions read = TestOptions.Instance;
            Assert.NotSame(defaults, read);
            Assert.Equal("lo", read.CaptureNetworkInterfaceName);
            // The test never creates this folder itself; NewFolder made only its parent.
            Assert.True(Directory.Exists(logs));
        }

        [Fact]
        public void OptionsTurnTheCaptureOffWhenDumpcapListsNoInterface()
        {
            TestOptions.Instance.CaptureNetworkTraces = true;
            TestOptions.Instance.Save();
            s_instance.SetValue(null, null);
            // Only log text written after this length is searched, so lines from earlier tests
            // cannot satisfy the final check.
            long logLength = new FileInfo(GlobalLogger.LogFilePath).Length;
            string path = Environment.GetEnvironmentVariable("PATH");
            // PATH points at an empty folder, so the interface-listing tool cannot be found when
            // the options reload; PATH is process-wide, hence restored in finally.
            Environment.SetEnvironmentVariable("PATH", UnitFixture.NewFolder());
            try
            {
                Assert.False(TestOptions.Instance.CaptureNetworkTraces);
                Assert.Null(TestOptions.Instance.InterfaceNames);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.Contains("FAILURE: Could not detect network interfaces", File.ReadAllText(GlobalLogger.LogFilePath).Substring((int)logLength));
        }

        [Fact]
        public void RecorderHoldsThePacketSentAsSoonAsItIsCapturing()
        {
            var unit = new IPEndPoint(IPAddress.Loopback, m_unit.Port);
            using (var udp = new UdpClient())
            {
                udp.Send(new byte[1], 1, unit); // before any capture, so that the sends below go at once

                // Twice: once warm, a Start that returned before dumpcap captured would miss the packet.
                for (int run = 0; run < 2; run++)
                {
                    string pcap = Path.Combine(UnitFixture.NewFolder(), "one.pcap");
                    using (var recorder = new NetworkTraceRecorder(pcap))
                    {
                        // The filter keeps only datagrams on the unit's port, so the file should
                        // hold exactly the one byte sent next.
                        recorder.Start("lo", "udp port " + m_unit.Port, CancellationToken.None);
                        udp.Send(new byte[1], 1, unit);
                        recorder.Stop();
                    }

                    // Global header, then one record: its header, Ethernet, IPv4, UDP and the byte sent.
                    Assert.Equal(24 + 16 + 14 + 20 + 8 + 1, new FileInfo(pcap).Length);
                }
            }
        }

        /// <summary>Packets of the pcap file (Ethernet, IPv4, TCP) to or from the unit's port.</summary>
        private int UnitPackets(string pcap)
        {
            byte[] bytes = File.ReadAllBytes(pcap);
            int count = 0;
            // Records start after the 24-byte global header; each has a 16-byte header whose
            // captured length at offset 8 gives the step to the next record, and a truncated
            // header ends the walk.
            for (int record = 24; record + 16 <= bytes.Length; record += 16 + BitConverter.ToInt32(bytes, record + 8))
            {
                /// <summary>
                /// Skips the record header and the 14-byte Ethernet header; the low nibble of the
                /// first IPv4 byte is the header length in 32-bit words, so 0x45 gives 5 * 4 = 20
                /// and TCP starts 20 bytes later.
                /// </summary>
                int ip = record + 16 + 14;
                int tcp = ip + (bytes[ip] & 15) * 4;
                /// <summary>
                /// Ports are big-endian, source then destination: port 8080 is stored as 0x1F,
                /// 0x90, giving 31 &lt;&lt; 8 | 144 = 8080.
                /// </summary>
                if ((bytes[tcp] << 8 | bytes[tcp + 1]) == m_unit.Port || (bytes[tcp + 2] << 8 | bytes[tcp + 3]) == m_unit.Port)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
