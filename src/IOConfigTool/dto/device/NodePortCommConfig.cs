/*
 * Converts one node port's communication settings to and from a fixed 28-byte record and packs
 * lists of them back to back. ToBytes writes the twelve fields in declaration order, multi-byte
 * ones through IndianTrans helpers, then checks the total against NodePortCommConfigLen. FromBytes
 * reads the same offsets from any start offset, decoding multi-byte numbers as little-endian. The
 * list overload concatenates records, so in a packed buffer the record of the i-th non-null item
 * begins at i × 28.
 */
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IOConfigTool.dto.device
{
    /// <summary>
    /// 节点端口通讯参数对象，用于描述设备的读写参数配置信息
    /// </summary>
    public class NodePortCommConfig
    {
        /// <summary>
        /// Byte offsets: 0 Target_ID, 1 ReadFc, 2–3 ReadAdd, 4–5 ReadCnt, 6 WriteFc, 7–8 WriteAdd,
        /// 9–10 WriteCnt, 11 RWType, 12–15 DefaultValue, 16–19 CycleTime, 20–23 NodeState, 24–27
        /// reserved; both ToBytes and FromBytes depend on this total.
        /// </summary>
        private const int NodePortCommConfigLen = 28;

        /// <summary>
        /// 获取或设置目标设备ID
        /// </summary>
        public byte Target_ID { get; set; }

        /// <summary>
        /// 获取或设置读功能码
        /// </summary>
        public byte ReadFc { get; set; }

        /// <summary>
        /// 获取或设置读地址
        /// </summary>
        public ushort ReadAdd { get; set; }

        /// <summary>
        /// 获取或设置读数量
        /// </summary>
        public ushort ReadCnt { get; set; }

        /// <summary>
        /// 获取或设置写功能码
        /// </summary>
        public byte WriteFc { get; set; }

        /// <summary>
        /// 获取或设置写地址
        /// </summary>
        public ushort WriteAdd { get; set; }

        /// <summary>
        /// 获取或设置写数量
        /// </summary>
        public ushort WriteCnt { get; set; }

        /// <summary>
        /// 获取或设置读写方式标志
        /// </summary>
        public byte RWType { get; set; }

        /// <summary>
        /// 获取或设置默认值
        /// </summary>
        public uint DefaultValue { get; set; }

        /// <summary>
        /// 获取或设置周期时间
        /// </summary>
        public uint CycleTime { get; set; }

        /// <summary>
        /// 获取或设置节点状态
        /// </summary>
        public uint NodeState { get; set; }

        /// <summary>
        /// 获取或设置保留字段
        /// </summary>
        public uint reserved { get; set; }

        /// <summary>
        /// 将通讯参数对象转换为字节数组
        /// </summary>
        /// <returns>包含通讯参数的byte数组</returns>
        public byte[] ToBytes()
        {
            // Bytes are appended in wire order, so moving any step here changes the layout
            // FromBytes expects.
            List<byte> bytes = new List<byte>();
            
            // 目标设备ID（1字节）
            bytes.Add(Target_ID);

            // 读功能码（1字节）
            bytes.Add(ReadFc);

            // 读地址（小端序，2字节）
            byte[] ushortBytes = new byte[2];
            // One 2-byte buffer is reused for all four ushort fields; AddRange copies its contents
            // each time, so refilling it does not alter bytes already added.
            IndianTrans.UShortToLE(ReadAdd, ushortBytes);
            bytes.AddRange(ushortBytes);

            // 读数量（小端序，2字节）
            IndianTrans.UShortToLE(ReadCnt, ushortBytes);
            bytes.AddRange(ushortBytes);

            // 写功能码（1字节）
            bytes.Add(WriteFc);

            // 写地址（小端序，2字节）
            IndianTrans.UShortToLE(WriteAdd, ushortBytes);
            bytes.AddRange(ushortBytes);

            // 写数量（小端序，2字节）
            IndianTrans.UShortToLE(WriteCnt, ushortBytes);

            bytes.AddRange(ushortBytes);

            // 读写类型（1字节）
            bytes.Add(RWType);

            // 默认值（小端序，4字节）
            byte[] uintBytes = new byte[4];
            // Likewise one 4-byte buffer serves the four uint fields in turn.
            IndianTrans.UIntToLE(DefaultValue, uintBytes);
            bytes.AddRange(uintBytes);

            // 循环时间（小端序，4字节）
            IndianTrans.UIntToLE(CycleTime, uintBytes);
            bytes.AddRange(uintBytes);

            // 通讯状态（小端序，4字节）
            IndianTrans.UIntToLE(NodeState, uintBytes);
            bytes.AddRange(uintBytes);

            // 保留字段（小端序，4字节）
            IndianTrans.UIntToLE(reserved, uintBytes);
            bytes.AddRange(uintBytes);

            byte[] rt = bytes.ToArray();

            // Guards the layout: a field added or removed without updating NodePortCommConfigLen
            // makes every call throw instead of producing a record of the wrong size.
            if(NodePortCommConfigLen != rt.Length)
            {
                throw new Exception("Generate NodePortCommConfig Bytes Error!");
            }

            return rt;
        }


        /// <summary>
        /// 将多个通讯参数对象转换为字节数组
        /// </summary>
        /// <param name="configs">通讯参数对象列表</param>
        /// <returns></returns>
        public static byte[] ToBytes(List<NodePortCommConfig> configs)
        {
            // Null or empty input yields an empty array, not null.
            if (configs == null || configs.Count == 0)
                return new byte[0];

            List<byte> allBytes = new List<byte>();
            
            foreach (var config in configs)
            {
                // Null entries are skipped without a placeholder, so the output has 28 bytes per
                // non-null config: three items with one null give 56 bytes, and the items after
                // the null shift forward.
                if (config != null)
                {
                    allBytes.AddRange(config.ToBytes());
                }
            }

            return allBytes.ToArray();
        }

        /// <summary>
        /// 从字节数组解析通讯参数
        /// </summary>
        /// <param name="data">包含通讯参数的字节数组</param>
        /// <param name="offset">起始偏移量</param>
        /// <returns></returns>
        public static NodePortCommConfig FromBytes(byte[] data, int offset = 0)
        {
            // The whole record must fit after the offset: with a 56-byte buffer, offset 28 is
            // accepted and offset 29 throws.
            if (data == null || data.Length < offset + NodePortCommConfigLen)
                throw new ArgumentException("数据长度不足，需要至少28字节");

            NodePortCommConfig config = new NodePortCommConfig();
            // currentOffset advances by each field's width; the reserved field is read at offset +
            // 24 and takes the final 4 bytes.
            int currentOffset = offset;

            // 目标设备ID（1字节）
            config.Target_ID = data[currentOffset];
            currentOffset += 1;

            // 读功能码（1字节）
            config.ReadFc = data[currentOffset];
            currentOffset += 1;

            // 读地址（小端序，2字节）
            byte[] readAddBytes = new byte[2];
            Array.Copy(data, currentOffset, readAddBytes, 0, 2);
            // Reversed only on big-endian machines, so the value is read as little-endian on any
            // host: bytes 34 12 give 0x1234.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(readAddBytes);
            config.ReadAdd = BitConverter.ToUInt16(readAddBytes, 0);
            currentOffset += 2;

            // 读数量（小端序，2字节）
            byte[] readCntBytes = new byte[2];
            Array.Copy(data, currentOffset, readCntBytes, 0, 2);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(readCntBytes);
            config.ReadCnt = BitConverter.ToUInt16(readCntBytes, 0);
            currentOffset += 2;

            // 写功能码（1字节）
            config.WriteFc = data[currentOffset];
            currentOffset += 1;

            // 写地址（小端序，2字节）
            byte[] writeAddBytes = new byte[2];
            Array.Copy(data, currentOffset, writeAddBytes, 0, 2);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(writeAddBytes);
            config.WriteAdd = BitConverter.ToUInt16(writeAddBytes, 0);
            currentOffset += 2;

            // 写数量（小端序，2字节）
            byte[] writeCntBytes = new byte[2];
            Array.Copy(data, currentOffset, writeCntBytes, 0, 2);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(writeCntBytes);
            config.WriteCnt = BitConverter.ToUInt16(writeCntBytes, 0);
            currentOffset += 2;

            // 读写类型（1字节）
            config.RWType = data[currentOffset];
            currentOffset += 1;

            // 默认值（小端序，4字节）
            byte[] defaultValueBytes = new byte[4];
            Array.Copy(data, currentOffset, defaultValueBytes, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(defaultValueBytes);
            // Example: bytes E8 03 00 00 give 1000.
            config.DefaultValue = BitConverter.ToUInt32(defaultValueBytes, 0);
            currentOffset += 4;

            // 循环时间（小端序，4字节）
            byte[] cycleTimeBytes = new byte[4];
            Array.Copy(data, currentOffset, cycleTimeBytes, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(cycleTimeBytes);
            config.CycleTime = BitConverter.ToUInt32(cycleTimeBytes, 0);
            currentOffset += 4;

            // 通讯状态（小端序，4字节）
            byte[] nodeStateBytes = new byte[4];
            Array.Copy(data, currentOffset, nodeStateBytes, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(nodeStateBytes);
            config.NodeState = BitConverter.ToUInt32(nodeStateBytes, 0);
            currentOffset += 4;

            // 保留字段（小端序，4字节）
            byte[] reservedBytes = new byte[4];
            Array.Copy(data, currentOffset, reservedBytes, 0, 4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(reservedBytes);
            config.reserved = BitConverter.ToUInt32(reservedBytes, 0);

            return config;
        }
    }
}
