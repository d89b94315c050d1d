/*
 * Converts between the raw IP, MAC and version bytes of device messages and their display strings,
 * and checks whether the packet-capture library can be loaded. Each byte-to-string converter reads
 * only the leading bytes it needs, so a longer array is accepted and a shorter one simply gives a
 * shorter string.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using SharpPcap;

namespace IOConfigTool.util
{
    /// <summary>
    /// 下位机报文中的IP/MAC/版本等字节与字符串之间的转换
    /// </summary>
    public static class AnalysisMsgUtil
    {
        /// <summary>
        /// 4字节IP(数组顺序) 转为 "a.b.c.d"
        /// </summary>
        public static string GetIPPretermerFromBytes(byte[] ip)
        {
            return string.Join(".", ip.Take(4));
        }

        /// <summary>
        /// 6字节MAC 转为大写字符串, withColon为true时以':'分隔
        /// </summary>
        public static string GetMACFromBytes(byte[] mac, bool withColon)
        {
            // Example: {0x00,0x1B,0x2C,0x3D,0x4E,0x5F} gives "00:1B:2C:3D:4E:5F", or
            // "001B2C3D4E5F" when withColon is false.
            return string.Join(withColon ? ":" : "", mac.Take(6).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 4字节版本 转为 "xx.xx.xx.xx", reverse为true时从最后一个字节开始(小端)
        /// </summary>
        public static string GetVisionStringFromBytes(byte[] ver, bool reverse)
        {
            // Unlike the MAC, the hex here is lowercase and every byte is printed, e.g.
            // {0x02,0x00,0x01,0x0A} with reverse gives "0a.01.00.02".
            return string.Join(".", (reverse ? ver.Reverse() : ver).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// 设备库中的软件版本(如 "1.0.2") 转为与设备读取版本相同的格式 "01.00.02"
        /// </summary>
        public static string ParseSoftwareVersionToString(string xmlSoftwareVersion)
        {
            // A leading V or v is dropped and each part must fit in a byte, e.g. "V1.0.10" gives
            // "01.00.0a". A part above 255 or one that is not a number makes Convert.ToByte throw.
            return string.Join(".", xmlSoftwareVersion.TrimStart('V', 'v').Split('.').Select(s => Convert.ToByte(s).ToString("x2")));
        }

        /// <summary>
        /// "a.b.c.d" 转为4字节(网络字节序)
        /// </summary>
        public static byte[] ConvertToBase(string ipv4)
        {
            // IPAddress.Parse throws FormatException when the string is not a valid address.
            return IPAddress.Parse(ipv4).GetAddressBytes();
        }

        /// <summary>
        /// MAC字符串(分隔符为':'、'-'或无) 转为6字节
        /// </summary>
        public static byte[] ConvertToBaseMac(string mac)
        {
            return PhysicalAddress.Parse(mac.Replace(":", "").Replace("-", "").ToUpper()).GetAddressBytes();
        }

        /// <summary>
        /// MAC字符串 转为 PhysicalAddress.Parse 可用的大写 "XX-XX-XX-XX-XX-XX"
        /// </summary>
        public static string GetMacFromString(string mac)
        {
            // Goes through the bytes and back, e.g. "00:1b:2c:3d:4e:5f" gives "00-1B-2C-3D-4E-5F".
            return BitConverter.ToString(ConvertToBaseMac(mac));
        }

        /// <summary>
        /// 抓包驱动(Npcap/libpcap)是否可以加载
        /// </summary>
        public static bool IsNpcapInstalled()
        {
            // Reading Pcap.Version loads the native capture library. The three load errors listed
            // below mean the library is absent and give false; any other exception still
            // propagates.
            try
            {
                return !string.IsNullOrEmpty(Pcap.Version);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is TypeInitializationException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
