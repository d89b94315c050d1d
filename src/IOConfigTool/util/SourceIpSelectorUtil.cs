/*
 * Picks, from the IPv4 addresses of a capture adapter, one that lies in the same subnet as
 * EtherCAT slaves, judged by masking both addresses with each slave's own mask. FindAdapter maps
 * the capture device name to a NetworkInterface and GetIPv4Addresses keeps its IPv4 unicast
 * addresses. SameSubnet compares the masked host-order integers from ToUInt32. SelectSourceIp
 * needs every slave in the table to match one local address, while IsInSameSubnet checks a single
 * coupler against the adapter that EtherCATCommon names.
 */
using IOConfigTool.common;
using IOConfigTool.model.EtherCAT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using static IOConfigTool.util.ErrorManagement;

namespace IOConfigTool.util
{
    /// <summary>
    /// EtherCAT 主站源地址选择: 从主站网卡的IPv4地址中选出与从站同网段的一个
    /// </summary>
    public static class SourceIpSelectorUtil
    {
        /// <summary>
        /// 选择网卡nif上与所有从站(ip/mask)同网段的IPv4地址及网卡MAC("XX:XX:XX:XX:XX:XX")
        /// </summary>
        public static (string mac, string ip, ErrorCode code) SelectSourceIp(Dictionary<int, EcEthernet> table, string nif)
        {
            // An empty or unknown adapter name gives null and goes straight to the no-subnet
            // error.
            NetworkInterface adapter = FindAdapter(nif);
            if (adapter != null)
            {
                foreach (UnicastIPAddressInformation addr in GetIPv4Addresses(adapter))
                {
                    if (table.Values.All(ec => SameSubnet(addr.Address, ec.ip, ec.mask)))
                    {
                        // 无链路地址的网卡(如回环)按全0 MAC
                        byte[] mac = adapter.GetPhysicalAddress().GetAddressBytes();
                        return (AnalysisMsgUtil.GetMACFromBytes(mac.Length == 6 ? mac : new byte[6], true), addr.Address.ToString(), ErrorCode.Success);
                    }
                }
            }
            // mac and ip are null whenever the code is not Success.
            return (null, null, ErrorCode.ERROR_NO_DEST_SUBNET_IP);
        }

        /// <summary>
        /// 从站的IP/掩码所在网段中是否有EtherCAT网卡的IPv4地址
        /// </summary>
        public static bool IsInSameSubnet(EcCouplerInfo info)
        {
            NetworkInterface adapter = FindAdapter(EtherCATCommon.Instance.GetnetworkInterfac());
            return adapter != null
                && GetIPv4Addresses(adapter).Any(addr => SameSubnet(addr.Address, info.ecCouplerIP, info.ecCouplerMask));
        }

        /// <summary>
        /// 由抓包设备名找网卡: Linux 下名称即Id ("eth0"), Windows 下为 "\Device\NPF_{GUID}", Id 为 "{GUID}"
        /// </summary>
        public static NetworkInterface FindAdapter(string nif)
        {
            if (string.IsNullOrEmpty(nif))
            {
                return null;
            }
            // The first interface matching either test wins; the suffix test ignores case, the
            // exact Id test does not.
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => nif == n.Id || nif.EndsWith("_" + n.Id, StringComparison.OrdinalIgnoreCase));
        }

        public static IEnumerable<UnicastIPAddressInformation> GetIPv4Addresses(NetworkInterface adapter)
        {
            return adapter.GetIPProperties().UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>
        /// IPv4 转为主机序整数
        /// </summary>
        public static uint ToUInt32(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static bool SameSubnet(IPAddress local, string ip, string mask)
        {
            // An unparsable slave IP or mask counts as a different subnet, so one bad table entry
            // makes SelectSourceIp fail.
            if (!IPAddress.TryParse(ip, out IPAddress remote) || !IPAddress.TryParse(mask, out IPAddress netmask))
            {
                return false;
            }
            uint m = ToUInt32(netmask);
            return (ToUInt32(local) & m) == (ToUInt32(remote) & m);
        }
    }
}
