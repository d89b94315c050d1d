// Stand-in for the EoE parameter block of the Soem wrapper (native SOEM master, not available from
// any registry): the IP settings an EtherCAT slave carries for Ethernet over EtherCAT. Only the
// members IOConfigTool uses. A class, since the callers pass it by value and read it back filled.
namespace Soem.EOEHelper
{
    public class EoeNetworkParam
    {
        public bool MacSet { get; set; }
        public bool IpSet { get; set; }
        public bool SubnetSet { get; set; }
        public bool DefaultGatewaySet { get; set; }
        public bool DNSIpSet { get; set; }
        public bool DNSNameSet { get; set; }

        public byte[] MAC { get; set; } = new byte[6];
        public string Ip { get; set; } = "0.0.0.0";
        public string Subnet { get; set; } = "0.0.0.0";
        public string DefaultGateway { get; set; } = "0.0.0.0";
        public string DNSIp { get; set; } = "0.0.0.0";
        public string DNSName { get; set; } = string.Empty;
    }
}
