/*
 * Builds and unpacks raw Ethernet/IPv4/UDP frames by hand. BuildFullUdpPacket lays out a 20-byte
 * IPv4 header and an 8-byte UDP header in network byte order, each with its one's-complement
 * checksum, and BuildEoeWithUdp prepends a 14-byte Ethernet header. ParseUdpPacket reverses this:
 * it checks that the frame is IPv4 carrying UDP, finds the UDP header from the IP header length
 * and returns the payload. No state is kept between calls.
 */
using IOConfigTool.common;
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace IOConfigTool.util
{
    public class UDPPacketBuilderUtil
    {
        /// <summary>
        /// 创建带有IP和UDP头部的EOE数据包
        /// </summary>
        /// <param name="sourceMac">源MAC地址</param>
        /// <param name="destMac">目标MAC地址</param>
        /// <param name="udpData">UDP负载数据（包含EtherCAT帧）</param>
        /// <returns>完整的以太网数据包</returns>
        public static byte[] BuildEoeWithUdp(
      string sourceMac,
      string destMac,
      byte[] udpData)
        {
            // 计算总长度：14(Ethernet头) + 数据长度
            byte[] packet = new byte[udpData.Length + 14];

            // 1. 以太网帧头（14字节）
            byte[] ethHeader = new byte[14];
            // Only the first six bytes of each converted address are copied, destination first, as
            // Ethernet orders them.
            byte[] sourceMacBytes = AnalysisMsgUtil.ConvertToBaseMac(sourceMac);
            byte[] destMacBytes = AnalysisMsgUtil.ConvertToBaseMac(destMac);

            Array.Copy(destMacBytes, 0, ethHeader, 0, 6); // 目标MAC地址
            Array.Copy(sourceMacBytes, 0, ethHeader, 6, 6); // 源MAC地址
            // EtherType 0x0800 marks an IPv4 payload, which ParseUdpPacket checks, so udpData has
            // to begin with an IP header such as BuildFullUdpPacket produces.
            ethHeader[12] = 0x08; // IP协议类型
            ethHeader[13] = 0x00;

            // 合并
            Array.Copy(ethHeader, 0, packet, 0, 14);
            // Example: a 38-byte IP/UDP packet becomes a 52-byte frame, with the data starting at
            // offset 14.
            Array.Copy(udpData, 0, packet, 14, udpData.Length);

            return packet;
        }

        /// <summary>
        /// 构建完整的UDP数据包（包含IP和UDP头部）
        /// </summary>
        /// <param name="sourceIp">源IP地址</param>
        /// <param name="sourcePort">源端口</param>
        /// <param name="destIp">目标IP地址</param>
        /// <param name="destPort">目标端口</param>
        /// <param name="payload">负载数据</param>
        /// <returns>完整的UDP数据包</returns>
        public static byte[] BuildFullUdpPacket(
      string sourceIp,
      ushort sourcePort,
      string destIp,
      ushort destPort,
      byte[] payload)
        {

            // 构建IP头部
            byte[] ipHeader = BuildIpHeader(
                sourceIp,
                destIp,
                (ushort)(20 + 8 + payload.Length)); // 20(IP头)+8(UDP头)+数据长度

            // 构建UDP头部
            byte[] udpHeader = BuildUdpHeader(
                sourcePort,
                destPort,
                (ushort)(8 + payload.Length)); // 8(UDP头)+数据长度

            // 计算UDP校验和
            ushort udpChecksum = CalculateUdpChecksum(
                ipHeader,
                udpHeader,
                payload,
                IPAddress.Parse(sourceIp),
                IPAddress.Parse(destIp));

            // 设置UDP校验和
            udpHeader[6] = (byte)(udpChecksum >> 8);
            // The checksum is written big-endian into bytes 6–7 only after it is computed, since
            // the sum skips that field of a header built with zeros.
            udpHeader[7] = (byte)(udpChecksum & 0xFF);

            // The layout is IP header, then UDP header, then payload. Example: a 10-byte payload
            // gives IP total length 38, UDP length 18 and a 38-byte array. Both lengths are cast
            // to ushort, so payloads over 65507 bytes would wrap the length fields.
            byte[] fullPacket = new byte[ipHeader.Length + udpHeader.Length + payload.Length];
            Array.Copy(ipHeader, 0, fullPacket, 0, ipHeader.Length);
            Array.Copy(udpHeader, 0, fullPacket, ipHeader.Length, udpHeader.Length);
            Array.Copy(payload, 0, fullPacket, ipHeader.Length + udpHeader.Length, payload.Length);

            return fullPacket;
        }

        #region 辅助方法

        // 构建IP头部
        private static byte[] BuildIpHeader(string sourceIp, string destIp, ushort totalLength)
        {
            // Fixed values: no options (IHL 5, so 20 bytes), identification 0, Don't Fragment set,
            // TTL 64 and protocol 17 for UDP.
            byte[] header = new byte[20];

            // 版本和头部长度
            header[0] = 0x45; // Version(4) + IHL(5)
            header[1] = 0x00; // TOS

            // 总长度
            header[2] = (byte)(totalLength >> 8);
            header[3] = (byte)(totalLength & 0xFF);

            // 标识符、标志和片偏移
            header[4] = 0x00;
            header[5] = 0x00;
            header[6] = 0x40; // 标志（DF）
            header[7] = 0x00;

            // TTL
            header[8] = 0x40; 

            // 协议（UDP）
            header[9] = 17;

            // 校验和（先设为0）
            header[10] = 0x00;
            // The checksum bytes must be zero when the sum below runs; the result is then stored
            // in them.
            header[11] = 0x00;

            // 源IP地址
            byte[] sourceBytes = IPAddress.Parse(sourceIp).GetAddressBytes();
            // IPv4 addresses are expected; exactly four bytes are copied from each.
            Array.Copy(sourceBytes, 0, header, 12, 4);

            // 目的IP地址
            byte[] destBytes = IPAddress.Parse(destIp).GetAddressBytes();
            Array.Copy(destBytes, 0, header, 16, 4);

            // 计算IP校验和
            ushort checksum = CalculateChecksum(header, 0, 20);
            header[10] = (byte)(checksum >> 8);
            header[11] = (byte)(checksum & 0xFF);

            return header;
        }

        // 构建UDP头部
        private static byte[] BuildUdpHeader(ushort sourcePort, ushort destPort, ushort length)
        {
            // All fields are big-endian. The checksum is left zero for BuildFullUdpPacket to fill.
            byte[] header = new byte[8];

            // 源端口
            header[0] = (byte)(sourcePort >> 8);
            header[1] = (byte)(sourcePort & 0xFF);

            // 目的端口
            header[2] = (byte)(destPort >> 8);
            header[3] = (byte)(destPort & 0xFF);

            // 长度（UDP头+数据）
            header[4] = (byte)(length >> 8);
            header[5] = (byte)(length & 0xFF);

            // 校验和（先设为0）
            header[6] = 0x00;
            header[7] = 0x00;

            return header;
        }

        // 计算UDP校验和（包括伪头部）
        private static ushort CalculateUdpChecksum(
            byte[] ipHeader,
            byte[] udpHeader,
            byte[] payload,
            IPAddress sourceIp,
            IPAddress destIp)
        {
            // 构建伪头部
            byte[] pseudoHeader = new byte[12];
            // The 12-byte pseudo header holds source, destination, a zero byte, protocol 17 and
            // the UDP length. It is summed along with the header and payload but never sent.
            Array.Copy(sourceIp.GetAddressBytes(), 0, pseudoHeader, 0, 4);
            Array.Copy(destIp.GetAddressBytes(), 0, pseudoHeader, 4, 4);
            pseudoHeader[9] = 17; // UDP协议号
            pseudoHeader[10] = (byte)((udpHeader.Length + payload.Length) >> 8);
            pseudoHeader[11] = (byte)((udpHeader.Length + payload.Length) & 0xFF);

            uint sum = 0;

            // 伪头部
            for (int i = 0; i < pseudoHeader.Length; i += 2)
            {
                sum += (uint)((pseudoHeader[i] << 8) + pseudoHeader[i + 1]);
            }

            // UDP头部（ignore checksum位置）
            for (int i = 0; i < udpHeader.Length; i += 2)
            {
                // Bytes 6–7 are the checksum field, skipped so the result does not depend on what
                // it holds.
                if (i == 6) continue; // 跳过校验和字段
                sum += (uint)((udpHeader[i] << 8) + (i + 1 < udpHeader.Length ? udpHeader[i + 1] : 0));
            }

            // 负载
            for (int i = 0; i < payload.Length; i += 2)
            {
                // An odd-length payload is padded with a zero low byte in its last word.
                sum += (uint)((payload[i] << 8) + (i + 1 < payload.Length ? payload[i + 1] : 0));
            }

            // 将进位加到低16位
            while ((sum >> 16) != 0)
            {
                // Carries above 16 bits are folded back in until none remain; for example 0x12345
                // becomes 0x2345 + 0x1 = 0x2346, and its complement is the checksum.
                sum = (sum & 0xFFFF) + (sum >> 16);
            }

            // 取反得到校验和
            return (ushort)(~sum);
        }
        // 通用校验和计算方法
        private static ushort CalculateChecksum(byte[] data, int offset, int length)
        {
            // Used for the IP header while its checksum bytes are still zero. Run over a header
            // that already holds a correct checksum, the same sum gives 0.
            uint sum = 0;

            // 对每2字节求和
            for (int i = offset; i < offset + length; i += 2)
            {
                sum += (uint)((data[i] << 8) + ((i + 1 < offset + length) ? data[i + 1] : 0));
            }

            // 将高16位加到低16位
            while ((sum >> 16) != 0)
            {
                sum = (sum & 0xFFFF) + (sum >> 16);
            }

            // 对结果取反
            return (ushort)(~sum);
        }

        #endregion

        #region 解析方法
       /// <summary>
       /// 解析UDP数据包
       /// </summary>
        public static void ParseUdpPacket(byte[] eoePacket, ref int receLen, ref byte[] payload)
        {
            const int ETHERNET_HEADER_SIZE = 14;
            const int IP_HEADER_MIN_SIZE = 20;
            const int UDP_HEADER_SIZE = 8;

            // Every rejection sets receLen to 1 and payload to an empty array. A frame shorter
            // than 42 bytes (14 + 20 + 8) is rejected first.
            if (eoePacket == null || eoePacket.Length < ETHERNET_HEADER_SIZE + IP_HEADER_MIN_SIZE + UDP_HEADER_SIZE)
            {
                receLen = 1;
                payload = new byte[0];
                return;
            }
            // 跳过以太网头部（14字节）
            int ipStart = ETHERNET_HEADER_SIZE;

            // 验证以太网类型是否为IP (0x0800)
            if (eoePacket[12] != 0x08 || eoePacket[13] != 0x00)
            {
                receLen = 1;
                payload = new byte[0];
                return;
            }

            // 解析IP头部长度（第1个字节低4位，单位为4字节）
            int ipHeaderLengthBytes = (eoePacket[ipStart] & 0x0F) * 4;

            // 验证IP协议是否为UDP (17)
            if (eoePacket[ipStart + 9] != 17)
            {
                receLen = 1;
                payload = new byte[0];
                return;
            }

            // 确定UDP头部的起始位置
            int udpStart = ipStart + ipHeaderLengthBytes;

            // The IHL nibble sets the header size, so 0x45 gives 5 × 4 = 20 bytes. IP options push
            // the UDP header further in, which the minimum-size check above does not cover.
            if (eoePacket.Length < udpStart + UDP_HEADER_SIZE)
            {
                receLen = 1;
                payload = new byte[0];
                return;
            }

            // 提取UDP头部及数据
            byte[] udpHeaderBytes = new byte[eoePacket.Length - udpStart];
            // Everything from the UDP header to the end of the frame is copied; the struct mapping
            // reads only its first eight bytes.
            Buffer.BlockCopy(eoePacket, udpStart, udpHeaderBytes, 0, udpHeaderBytes.Length);

            UdpHeader udpHeader = ByteArrayToStructure<UdpHeader>(udpHeaderBytes);

            // 字节序转换（网络字节序到主机字节序）
            udpHeader.SourcePort = (ushort)IPAddress.NetworkToHostOrder((short)udpHeader.SourcePort);
            udpHeader.DestinationPort = (ushort)IPAddress.NetworkToHostOrder((short)udpHeader.DestinationPort);
            // Fields arrive big-endian, and NetworkToHostOrder swaps them on little-endian hosts.
            // The checksum is neither converted nor verified.
            udpHeader.Length = (ushort)IPAddress.NetworkToHostOrder((short)udpHeader.Length);

            // The payload size comes from the UDP length field, not from the frame size, so
            // trailing frame bytes are dropped. Example: length bytes 0x00 0x12 give 18, so 10
            // payload bytes are returned. A length of 8 or less gives the empty result, and a
            // length larger than the bytes present makes BlockCopy throw to the caller.
            int udpPayloadLength = udpHeader.Length - UDP_HEADER_SIZE;
            if (udpPayloadLength > 0)
            {
                payload = new byte[udpPayloadLength];
                Buffer.BlockCopy(udpHeaderBytes, UDP_HEADER_SIZE, payload, 0, udpPayloadLength);
                receLen = payload.Length;
            }
            else
            {
                receLen = 1;
                payload = new byte[0];
            }


        }

        // 字节数组到结构体的转换方法
        private static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pinning keeps the array from moving while Marshal reads it, and freeing in finally
            // ends the pin even if reading throws. The array must be at least as large as T.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// UDP头部结构
        /// </summary>
        public struct UdpHeader
        {
            /// <summary>
            /// Four ushorts in declaration order make eight bytes matching the UDP header layout,
            /// so raw bytes map straight onto the fields. Values stay in network order until
            /// converted.
            /// </summary>
            public ushort SourcePort;
            public ushort DestinationPort;
            public ushort Length;
            public ushort Checksum;
        }

        #endregion
    }
}
