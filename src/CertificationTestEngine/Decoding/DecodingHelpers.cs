/*
 * Pulls an SDP block and an RTSP stream address out of captured trace text, and lists the local
 * network interfaces that have an IPv4 address. ExtractSdpAndStreamUri drives the three extractors
 * in order: it finds the SDP, tries its a=control value, then tries a "Content Base:" line of the
 * whole trace, and finally builds a default RTSP address from the camera IP.
 * GetNetworkInterfaceList turns each qualifying adapter into a NicInfo. GetXmlGraphPath only picks
 * between two fixed graph file names.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding
{
    public class DecodingHelpers
    {
        /// <summary>
        /// Returns true only when an SDP was found and the final URI is absolute with an IPv4 or
        /// IPv6 literal host; an absolute URI with a DNS host name yields false even though it is
        /// passed out.
        /// </summary>
        public static bool ExtractSdpAndStreamUri(string telnetTrace, IPAddress ipAddress, out string strSdp, out Uri streamUri)
        {
            // Starts as the relative "/" so the out parameter is set on the early return and the
            // IsAbsoluteUri checks below have a value to test.
            streamUri = new Uri("/", UriKind.RelativeOrAbsolute);

            strSdp = ExtractSdp(telnetTrace);

            // Without an SDP nothing else is tried, and streamUri stays "/".
            if (strSdp == "")
            {
                return false;
            }

            // Extract stream Uri from content-type attribute.
            try
            {
                // An empty or relative control value such as a track name leaves the URI relative,
                // so the Content Base step runs next; a parse exception is swallowed and streamUri
                // keeps its earlier value.
                streamUri = new Uri(ExtractUriFromSDP(strSdp), UriKind.RelativeOrAbsolute);
            }
            catch (Exception e) when (e is ArgumentException
                                      || e is ArgumentNullException
                                      || e is UriFormatException)
            {
            }

            // Extract stream Uri from Control field if no absolute uri was found.
            try
            {
                if (!streamUri.IsAbsoluteUri)
                {
                    // Searches the whole trace, not only the SDP text.
                    streamUri = new Uri(ExtractContentBaseUri(telnetTrace), UriKind.RelativeOrAbsolute);
                }
            }
            catch (Exception e) when (e is ArgumentException
                                      || e is ArgumentNullException
                                      || e is UriFormatException)
            {
            }

            // Get IPEndpoint from Camera.
            if (!streamUri.IsAbsoluteUri)
            {
                string addressString = (ipAddress.AddressFamily == AddressFamily.InterNetworkV6) ?
                    "[" + ipAddress.ToString() + "]" :
                    ipAddress.ToString();
                streamUri = new Uri("rtsp://" + addressString + ":554/", UriKind.RelativeOrAbsolute);
            }

            // The fallback address is always an IP literal, so only a URI taken from the SDP or
            // Content Base can fail this test.
            if (streamUri.IsAbsoluteUri
                && (streamUri.HostNameType == UriHostNameType.IPv4 || streamUri.HostNameType == UriHostNameType.IPv6))
            {
                return true;
            }
            
            return false; //Could not find stream Uri.
        }

        public static string ExtractSdp(string output)
        {
            // Will match the following SDP:
            // v=0
            // o=- 1*20DIGIT 1*20DIGIT IN IP[456] [-_#.%a-zA-Z0-9]*
            // s=[\w()].*
            // i=[\w()].*
            // u=\S+ (Optional)
            // e=\S+ Optional
            // p=\+\s+ Optional
            // (b=\w+:\d+ Optional
            // t=\d+ \d+
            // a=control:rtsp:[\w()].* Optional)
            // c=IN IP[456] \d+.\d+.\d+.\d+
            // a=rtpmap:\d+ \w+/\d+

            string regexSDPStr = "(v=[0-9]\\r?\\n([a-z]=.*\\r?\\n)+)";
            // Finds the first "v=" line with a single digit and extends over every following line
            // of the form lowercase letter, "=", text, newline; the match ends at the first line
            // that breaks the pattern or lacks a newline.
            Match sdpMatch = Regex.Match(output, regexSDPStr);
            if (sdpMatch.Success)
                return sdpMatch.ToString();

            return ""; //Could not find SDP.
        }

        public static string ExtractUriFromSDP(string sdp)
        {
            string controlStr = "a=control:.*";
            // Only the first a=control line in the SDP is used; "." does not match "\n" but can
            // include a trailing "\r", which the replacements remove.
            Match controlMatch = Regex.Match(sdp, controlStr);
            if (controlMatch.Success)
                return controlMatch.ToString().Replace("a=control:", "").Replace("\r", "").Replace("\n", "");

            return ""; //Could not find control (or aggregate control) attribute in SDP.
        }

        public static string ExtractContentBaseUri(string output)
        {
            //Content Base: rtsp://10.0.0.93/onvif-media/media.amp	///
            string regexStrRtspStreamUri = "Content Base:.*";
            Match streamUriMatch = Regex.Match(output, regexStrRtspStreamUri);
            if (streamUriMatch.Success)
            {
                var responseContentBase = streamUriMatch.ToString().Replace("Content Base:", "");
                int index = responseContentBase.IndexOf("\t///", StringComparison.Ordinal);
                // The check is "> 0", so a marker at position 0 leaves the whole text, marker
                // included, as the result.
                if (index > 0)
                {
                    return responseContentBase.Substring(0, index);
                }

                return responseContentBase;
            }

            return "";
        }

        /// <summary>
        /// Get path to XML graph for CertifUnit.
        /// </summary>
        /// <param name="isUdp">True, for UDP graph. False, for TCP graph.</param>
        /// <returns>XML graph file name</returns>
        public static string GetXmlGraphPath(bool isUdp)
        {
            return isUdp ? "LantedorUnitCertificationUDPGraph.xml" : "LantedorUnitCertificationGraph.xml";
        }

        /// <summary>
        /// Includes only interfaces that report IPv4 support, expose IPv4 properties and carry at
        /// least one unicast IPv4 address; an interface that throws NetworkInformationException is
        /// skipped and the scan goes on.
        /// </summary>
        public static List<NicInfo> GetNetworkInterfaceList()
        {
            List<NicInfo> nicInfoList = new List<NicInfo>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                try
                {
                    if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                    {
                        if (networkInterface.GetIPProperties().GetIPv4Properties() != null)
                        {
                            string name = networkInterface.Description;
                            IPAddress ipAddress = null;
                            IPAddress ipv6 = null;

                            // When an interface has several addresses of one family, the last one
                            // listed wins; the IPv6 value stays null if there is none.
                            foreach (var unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddress = unicastAddress.Address;
                                }
                                else if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetworkV6)
                                {
                                    ipv6 = unicastAddress.Address;
                                }
                            }

                            // Interfaces with only IPv6 addresses are left out of the list.
                            if (ipAddress != null)
                            {
                                // Retrieve MAC Address
                                PhysicalAddress physicalAddress = networkInterface.GetPhysicalAddress();

                                NicInfo nicInfo = new NicInfo(name, physicalAddress, ipAddress, ipv6);
                                nicInfoList.Add(nicInfo);
                            }
                        }
                    }
                }
                catch (NetworkInformationException)
                {
                    // Some network interfaces may throw an exception, probably disconnected interface.  
                }
            }

            return nicInfoList;
        }
    }
}
