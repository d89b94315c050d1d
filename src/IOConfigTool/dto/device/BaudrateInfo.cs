/*
 * Converts a baud rate entry to and from a 7-byte record made of three single-byte type fields and
 * the 4-byte BaudrateValue. The list overload concatenates records back to back, and FromBytes
 * reads one record at a given offset.
 */
using IOConfigTool.model;
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IOConfigTool.dto.device
{
    /// <summary>
    /// 波特率映射信息对象，用于描述设备端口的波特率配置信息
    /// </summary>
    public class BaudrateInfo
    {
        /// <summary>
        /// 波特率值类型
        /// </summary>
        public byte RateValueType { get; set; }
        /// <summary>
        /// 节点类型
        /// </summary>
        public byte NodeEnum { get; set; }
        /// <summary>
        /// 交换机参数设置类型
        /// </summary>
        public byte SwitchEnum { get; set; }
        /// <summary>
        /// 获取或设置波特率值，单位为bps
        /// </summary>
        public uint BaudrateValue { get; set; }

        /// <summary>
        /// 将波特率映射信息对象转换为字节数组
        /// </summary>
        /// <returns>包含波特率信息的byte数组</returns>
        public byte[] ToBytes()
        {
            // Layout: byte 0 RateValueType, 1 NodeEnum, 2 SwitchEnum, 3–6 BaudrateValue, the same
            // offsets FromBytes reads.
            byte[] rt = new byte[7];


            rt[0] = RateValueType;
            rt[1] = NodeEnum;
            rt[2] = SwitchEnum;

            byte[] temp = new byte[4];
            IndianTrans.UIntToLE(BaudrateValue, temp);
            Array.Copy(temp, 0, rt, 3, 4);

            return rt;

        }

        /// <summary>
        /// 将多个波特率映射信息对象转换为字节数组
        /// </summary>
        /// <param name="baudrateMappings">波特率映射信息对象列表</param>
        /// <returns></returns>
        public static byte[] ToBytes(List<BaudrateInfo> baudrateMappings)
        {
            // A null or empty list yields an empty array, not null.
            if (baudrateMappings == null || baudrateMappings.Count == 0)
                return new byte[0];

            List<byte> allBytes = new List<byte>();
            
            foreach (var mapping in baudrateMappings)
            {
                // Null entries are skipped without a placeholder, so the result holds 7 bytes per
                // non-null entry and later entries move forward.
                if (mapping != null)
                {
                    allBytes.AddRange(mapping.ToBytes());
                }
            }

            return allBytes.ToArray();
        }

        /// <summary>
        /// 从字节数组解析波特率映射信息
        /// </summary>
        /// <param name="data">包含波特率信息的字节数组</param>
        /// <param name="offset">起始偏移量</param>
        /// <returns></returns>
        public static BaudrateInfo FromBytes(byte[] data, int offset = 0)
        {
            // The record must fit: offset + 7 may not exceed the length, so a 14-byte buffer
            // accepts offsets 0 to 7.
            if (data == null || data.Length < offset + 7)
                throw new ArgumentException("数据长度不足，需要至少7字节");

            BaudrateInfo mapping = new BaudrateInfo
            {
                RateValueType = data[offset + 0],
                NodeEnum = data[offset + 1],
                SwitchEnum = data[offset + 2]
            };

            // 解析波特率值（小端序，4字节）
            byte[] baudrateBytes = new byte[4];
            Array.Copy(data, offset + 3, baudrateBytes, 0, 4);

            // Reversed only on big-endian machines, so the value is read as little-endian on any
            // host: bytes 00 C2 01 00 give 115200.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(baudrateBytes);
            mapping.BaudrateValue = BitConverter.ToUInt32(baudrateBytes, 0);

            return mapping;
        }
    }
}
