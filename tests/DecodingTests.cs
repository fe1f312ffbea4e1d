using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Lantedor.Media.Common;
using Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding;
using Lantedor.UnitCertificationTool.Utils;
using Xunit;

namespace Lantedor.UnitCertificationTool.Tests
{
    public class DecodingTests
    {
        private static readonly StreamInformation Target =
            new StreamInformation("H264", "1920x1080", 30, 4000, 30, true, true);

        private static (ResultStatus, string) Validate(StreamInformation measured, StreamInformation expected = null)
        {
            var output = new StringBuilder();
            ResultStatus status = Validators.ValidateStreamValues(output, measured, expected ?? Target).Status;
            return (status, output.ToString());
        }

        private static StreamInformation Measured(string codec = "H264", string res = "1920x1080", double fps = 30,
            double kbps = 3900, double gop = 30, int rekeys = 0, int keys = 0)
        {
            return new StreamInformation(codec, res, fps, kbps, gop, true, true, rekeys + keys > 0, rekeys, keys);
        }

        [Fact]
        public void MatchingStreamSucceeds()
        {
            var (status, text) = Validate(Measured(fps: 29.5, gop: 31, rekeys: 3, keys: 3));

            Assert.Equal(ResultStatus.Success, status);
            Assert.Contains("Codec: Avc ... SUCCESS: codec matches.", text);
            Assert.Contains("Resolution: 1920x1080 ... SUCCESS: resolution matches.", text);
            Assert.Contains("FrameRate: 29.50 fps ... SUCCESS: acceptable according to target 30.00 fps.", text);
            Assert.Contains("Gop: 31.0 frames ... SUCCESS: acceptable according to target 30.0 frames.", text);
            Assert.Contains("BitRate: 3900.000 kbps... SUCCESS: acceptable according to target 4000.000 kbps.", text);
            Assert.Contains("SUCCESS: Unit is able to perform key rotations correctly.", text);
            Assert.DoesNotContain("WARNING", text);
        }

        [Fact]
        public void ValuesTooFarFromTargetOnlyWarn()
        {
            var cases = new[]
            {
                (Measured(fps: 23.9), "FrameRate: 23.90 fps ... WARNING: too far from target 30.00 fps."),
                (Measured(gop: 37), "Gop: 37.0 frames ... WARNING: too far from target 30.0 frames."),
                (Measured(kbps: 4801), "BitRate: 4801.000 kbps... WARNING: too far from target 4000.000 kbps."),
                (Measured(res: "1280x720"), "Resolution: 1280x720 ... WARNING: too far from target 1920x1080"),
                (Measured(rekeys: 1, keys: 2), "WARNING: No rekey command was attempted."),
                (Measured(rekeys: 4, keys: 3), "Rekey attemps: 4, keys in the stream: 3."),
            };
            foreach (var (measured, line) in cases)
            {
                var (status, text) = Validate(measured);
                Assert.Equal(ResultStatus.SuccessWithWarnings, status);
                Assert.Contains(line, text);
            }

            // Within the tolerances: 20% above the bit rate, 10% off the resolution.
            var (nearStatus, nearText) = Validate(Measured(kbps: 4800, res: "1740x975"));
            Assert.Equal(ResultStatus.Success, nearStatus);
            Assert.Contains("SUCCESS: acceptable according to target  1920x1080", nearText);
        }

        [Fact]
        public void WrongCodecNoFrameUnchangedKeyOrMissingSideFail()
        {
            var cases = new[]
            {
                (Measured(codec: "MJPEG"), "FAILURE: Codec does not match: expected: Avc. actual: MJpeg."),
                (Measured(fps: 0, kbps: 0, gop: 0), "FrameRate: 0.00 fps ... FAILURE: No frames were decoded."),
                (Measured(rekeys: 3, keys: 1), "FAILURE: Encryption key didn't change"),
            };
            foreach (var (measured, line) in cases)
            {
                var (status, text) = Validate(measured);
                Assert.Equal(ResultStatus.Failure, status);
                Assert.Contains(line, text);
            }

            var output = new StringBuilder();
            Assert.Equal(ResultStatus.Failure, Validators.ValidateStreamValues(output, Target, null).Status);
            Assert.Equal(ResultStatus.Failure, Validators.ValidateStreamValues(output, null, Target).Status);
            Assert.Contains("FAILURE: Not enough values to compare.", output.ToString());
        }

        [Fact]
        public void InvalidSideWarnsWithItsDetails()
        {
            var (status, text) = Validate(Measured(codec: "VP8"));
            Assert.Equal(ResultStatus.SuccessWithWarnings, status);
            Assert.Contains("MeasuredValues: encoding type is missing or unknown; ", text);
            Assert.DoesNotContain("Codec:", text);

            (status, text) = Validate(Measured(), new StreamInformation("H264", "1920*1080", 30));
            Assert.Equal(ResultStatus.SuccessWithWarnings, status);
            Assert.Contains("ExpectedValues: resolution is missing, malformed; ", text);
        }

        [Fact]
        public void AnalogNamesAndMjpegToleranceMatch()
        {
            foreach (var (name, size) in new[] { ("QCIF", "176x144"), ("cif", "352x240"), ("2CIF", "704x288"),
                ("4CIF", "704x576"), ("D1", "720x480"), ("ExtendedD1", "736x576"), ("VGA", "640x480") })
            {
                var (status, text) = Validate(new StreamInformation("H264", size, 25), new StreamInformation("H264", name, 25));
                Assert.Equal(ResultStatus.Success, status);
                Assert.Contains("SUCCESS: resolution matches.", text);
            }

            Assert.False(Validators.AreResolutionMatching("CIF", "704x576", false));
            Assert.DoesNotContain("resolution matches",
                Validate(new StreamInformation("H264", "1280x720", 30), new StreamInformation("H264", "ExtendedD1", 30)).Item2);
            Assert.True(Validators.AreResolutionMatching("1200x900", "1192x908", true));
            Assert.False(Validators.AreResolutionMatching("1200x900", "1191x900", true));
            Assert.False(Validators.AreResolutionMatching("1200x900", "1192x908", false));
        }

        [Fact]
        public void CodecNamesMapToEncodingTypes()
        {
            var names = new[] { "H264", "mjpeg", "MPEG4", "AAC", "G711", "HEVC", "MxPeg", "H265", "" };
            var types = new[] { EncodingType.Avc, EncodingType.MJpeg, EncodingType.Mpeg4, EncodingType.Aac,
                EncodingType.G711, EncodingType.Hevc, EncodingType.MxPeg, EncodingType.Unsupported, EncodingType.Unsupported };
            Assert.Equal(types, names.Select(Conversions.StringToEncodingType).ToArray());
        }

        private const string Describe = "DESCRIBE rtsp://10.0.0.93/media RTSP/1.0\r\nCSeq: 2\r\n\r\n" +
            "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Type: application/sdp\r\n";
        private const string Sdp = "v=0\r\no=- 1234 1 IN IP4 10.0.0.93\r\ns=Session\r\nt=0 0\r\n";

        [Fact]
        public void SdpAndStreamUriComeFromControlThenContentBaseThenAddress()
        {
            IPAddress ip = IPAddress.Parse("10.0.0.95");
            string trace = Describe + "\r\n" + Sdp + "a=control:rtsp://10.0.0.93/media.amp\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=control:trackID=1\r\n\r\n";
            Assert.True(DecodingHelpers.ExtractSdpAndStreamUri(trace, ip, out string sdp, out Uri uri));
            Assert.Equal(Sdp + "a=control:rtsp://10.0.0.93/media.amp\r\nm=video 0 RTP/AVP 96\r\na=control:trackID=1\r\n", sdp);
            Assert.Equal("rtsp://10.0.0.93/media.amp", uri.ToString());

            trace = Describe + "Content Base: rtsp://10.0.0.94/base/\t///\r\n\r\n" + Sdp + "a=control:*\r\n";
            Assert.True(DecodingHelpers.ExtractSdpAndStreamUri(trace, ip, out _, out uri));
            Assert.Equal("rtsp://10.0.0.94/base/", uri.ToString());

            trace = Describe + "\r\n" + Sdp + "a=control:*\r\n";
            Assert.True(DecodingHelpers.ExtractSdpAndStreamUri(trace, ip, out _, out uri));
            Assert.Equal("rtsp://10.0.0.95:554/", uri.ToString());
            Assert.True(DecodingHelpers.ExtractSdpAndStreamUri(trace, IPAddress.Parse("2001:db8::5"), out _, out uri));
            Assert.Equal("rtsp://[2001:db8::5]:554/", uri.ToString());

            Assert.False(DecodingHelpers.ExtractSdpAndStreamUri("RTSP/1.0 404 Not Found\r\nCSeq: 2\r\n\r\n", ip,
                out sdp, out _));
            Assert.Equal("", sdp);
        }

        [Fact]
        public void InterfacesWithIPv4AreListedWithTheirMac()
        {
            var nics = DecodingHelpers.GetNetworkInterfaceList();

            Assert.Contains(nics, n => IPAddress.IsLoopback(n.IP));
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                bool hasIPv4 = nic.GetIPProperties().UnicastAddresses
                    .Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                NicInfo listed = nics.SingleOrDefault(n => n.Name == nic.Description);
                Assert.Equal(hasIPv4, listed != null);
                Assert.Equal(nic.GetPhysicalAddress(), listed?.MACAddress ?? nic.GetPhysicalAddress());
                Assert.True(listed == null || listed.IP.AddressFamily == AddressFamily.InterNetwork);
            }
        }
    }
}
