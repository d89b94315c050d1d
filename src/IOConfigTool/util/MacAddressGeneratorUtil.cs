/*
 * Produces addresses for EtherCAT slaves that have none: random, locally administered unicast
 * MACs, and sequential IPv4 addresses taken from the chosen adapter's /24 that also fall inside
 * that adapter's subnet mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace IOConfigTool.util
{
    /// <summary>
    /// 为未设置网络参数的EtherCAT从站生成MAC和IP
    /// </summary>
    public static class MacAddressGeneratorUtil
    {
        /// <summary>
        /// One shared instance, so every call draws from the same random sequence.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// 生成count个互不相同的本地管理单播MAC, 格式 "XX:XX:XX:XX:XX:XX"
        /// </summary>
        public static HashSet<string> GenerateUniqueMacAddresses(int count)
        {
            HashSet<string> macs = new HashSet<string>();
            byte[] mac = new byte[6];
            // Duplicates are absorbed by the set, so the loop runs until count distinct values
            // exist. A count of 0 or less returns an empty set.
            while (macs.Count < count)
            {
                random.NextBytes(mac);
                // Clearing bit 0 makes the address unicast and setting bit 1 marks it locally
                // administered, e.g. a random 0x37 becomes 0x36.
                mac[0] = (byte)((mac[0] & 0xFC) | 0x02);    //本地管理地址, 单播
                macs.Add(AnalysisMsgUtil.GetMACFromBytes(mac, true));
            }
            return macs;
        }

        /// <summary>
        /// 在网卡nif的IPv4地址所在的 x.y.z.0/24 中按顺序生成IP(跳过 .0 .1 .255 和网卡自身地址, 且在网卡网段内);
        /// 网卡没有IPv4地址时返回空表
        /// </summary>
        public static List<string> GenerateUniqueIPAddresses(string nif, int count)
        {
            List<string> ips = new List<string>();
            NetworkInterface adapter = SourceIpSelectorUtil.FindAdapter(nif);
            // Only the adapter's first IPv4 address is used. A missing adapter also gives an empty
            // list.
            UnicastIPAddressInformation local = adapter == null ? null : SourceIpSelectorUtil.GetIPv4Addresses(adapter).FirstOrDefault();
            if (local == null)
            {
                return ips;
            }
            uint own = SourceIpSelectorUtil.ToUInt32(local.Address);
            uint mask = SourceIpSelectorUtil.ToUInt32(local.IPv4Mask);
            // Host parts run from 2 to 254, so at most 253 addresses less the adapter's own are
            // possible, and fewer than count may be returned.
            for (uint host = 2; host < 255 && ips.Count < count; host++)
            {
                uint candidate = (own & 0xFFFFFF00) | host;
                if (candidate != own && (candidate & mask) == (own & mask))
                {
                    // The value is written back with its highest byte first.
                    ips.Add(new IPAddress(new[] { (byte)(candidate >> 24), (byte)(candidate >> 16), (byte)(candidate >> 8), (byte)candidate }).ToString());
                }
            }
            return ips;
        }
    }
}
