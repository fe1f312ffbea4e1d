/*
 * Holds one network interface's description, MAC address, IPv4 address and optional IPv6 address,
 * as filled in by GetNetworkInterfaceList. Every value is set through its property in the
 * constructor and can be replaced later.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Lantedor.UnitCertificationTool.CertificationTestEngine.Decoding
{
    public class NicInfo
    {
        private string m_name;
        private PhysicalAddress m_macAddress;
        private IPAddress m_ip;
        private IPAddress m_ipv6;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public PhysicalAddress MACAddress
        {
            get { return m_macAddress; }
            set { m_macAddress = value; }
        }

        public IPAddress IP
        {
            get { return m_ip; }
            set { m_ip = value; }
        }

        public IPAddress IPV6
        {
            get { return m_ipv6; }
            set { m_ipv6 = value; }
        }

        /// <summary>
        /// The IPv6 argument may be null when the interface had no IPv6 unicast address.
        /// </summary>
        public NicInfo(string name, PhysicalAddress mac, IPAddress ip, IPAddress ipv6)
        {
            Name = name;
            MACAddress = mac;
            IP = ip;
            IPV6 = ipv6;
        }
    }
}
