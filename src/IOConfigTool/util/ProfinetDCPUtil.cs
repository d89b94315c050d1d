/*
 * Builds and parses PROFINET DCP frames for three controller operations: identify every device,
 * set a device's IP parameters, and set its station name. Request builders clear the caller's
 * buffer and fill it from the FrameID onward: PackHeader writes a 12-byte DCP header, then for Set
 * requests PackBlockHeader writes a block header followed by its data. Parsers take whole received
 * frames, find the DCP part past an optional VLAN tag, check the FrameID, ServiceID and
 * ServiceType, then walk the blocks. A shared counter gives each request a new Xid, and every
 * multi-byte field is big-endian.
 */
using IOConfigTool.common;
using IOConfigTool.model.profinet;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IOConfigTool.util
{
    /// <summary>
    /// PROFINET DCP 报文组包与解析 (IO-controller 角色: Identify 全部设备, Set IP 参数, Set 设备名称)
    /// 组包缓冲区从 FrameID 开始 (以太网头由 ProfinetCommon 添加); 解析输入为收到的整帧 (含以太网头)
    /// </summary>
    public static class ProfinetDCPUtil
    {
        /// <summary>
        /// 错误机制, 0 为成功
        /// </summary>
        public enum ErrNo
        {
            SUCCESS = 0,
            INPUT_PARA_INVALID = -1,
            /// <summary>
            /// Frame, block or buffer shorter than the fields being read or written.
            /// </summary>
            DATA_LEN_INVALID = -2,
            FRAME_ID_INVALID = -3,      // FrameID/ServiceID 与请求不符
            SERVICE_FAILED = -4,        // ServiceType 不是成功应答 (如 05: 不支持该请求)
            BLOCK_ERROR = -5,           // 设置应答中的 BlockError 不为 0
            /// <summary>
            /// No frames were given, every frame was rejected, or a Set response held no matching
            /// result block.
            /// </summary>
            NO_VALID_ADTA = -6,
            /// <summary>
            /// An Identify block length is below 2 or runs past the end of the block data.
            /// </summary>
            PARSE_ERROR = -7,
        }

        /// <summary>
        /// A response must carry the same ServiceID as its request.
        /// </summary>
        private const byte SERVICE_ID_SET = 0x04;
        private const byte SERVICE_ID_IDENTIFY = 0x05;
        /// <summary>
        /// Requests send ServiceType 0, and a response is accepted only with ServiceType 1.
        /// </summary>
        private const byte SERVICE_TYPE_REQUEST = 0x00;
        private const byte SERVICE_TYPE_SUCCESS = 0x01;

        private const byte OPTION_IP = 0x01;
        private const byte OPTION_DEVICE = 0x02;
        private const byte OPTION_CONTROL = 0x05;
        /// <summary>
        /// Used with suboption FF in the Identify request to mean every option.
        /// </summary>
        private const byte OPTION_ALL = 0xFF;

        /// <summary>
        /// Suboption numbers are read per option, so the same value means different things under
        /// IP, device and control.
        /// </summary>
        private const byte SUB_IP_MAC = 0x01;
        private const byte SUB_IP_PARAMETER = 0x02;
        private const byte SUB_DEVICE_TYPE = 0x01;       // TypeOfStation (供应商设备类型字符串)
        private const byte SUB_DEVICE_NAME = 0x02;       // NameOfStation
        private const byte SUB_DEVICE_ID = 0x03;         // VendorID + DeviceID
        private const byte SUB_DEVICE_ROLE = 0x04;
        private const byte SUB_DEVICE_OPTIONS = 0x05;
        private const byte SUB_DEVICE_INSTANCE = 0x07;
        private const byte SUB_DEVICE_OEM_ID = 0x08;
        /// <summary>
        /// The suboption under which a Set response reports the result for each block that was set.
        /// </summary>
        private const byte SUB_CONTROL_RESPONSE = 0x04;

        /// <summary>
        /// BlockQualifier: 1 = 永久保存, 0 = 临时
        /// </summary>
        private const ushort QUALIFIER_PERMANENT = 0x0001;
        /// <summary>
        /// 设备在 0 ~ 因子*10ms 内随机延时应答, 0x80 约 1.28s, 在约 2s 的接收窗口内
        /// </summary>
        private const ushort RESPONSE_DELAY_FACTOR = 0x0080;
        /// <summary>
        /// 每个请求递增, 应答带回同一个 Xid
        /// </summary>
        private static int xid = 0;

        /// <summary>
        /// 组 Identify All 请求(16字节): FrameID FEFE, ServiceID 05, ServiceType 00, Xid, ResponseDelay, DCPDataLength 4, 块 FF FF 00 00
        /// </summary>
        public static ErrNo ReqDeviceIdentification(byte[] buffer)
        {
            // Needs 16 bytes: the 12-byte header plus the 4-byte selector block.
            if (buffer == null || buffer.Length < 16)
            {
                return ErrNo.INPUT_PARA_INVALID;
            }
            // Clearing first leaves the selector block's length bytes, and any tail of a larger
            // buffer, at zero.
            Array.Clear(buffer, 0, buffer.Length);
            // DCPDataLength 4 covers only the FF FF 00 00 block. Identify is the only request here
            // sent with a nonzero response delay.
            PackHeader(buffer, 0xFE, 0xFE, SERVICE_ID_IDENTIFY, RESPONSE_DELAY_FACTOR, 4);
            buffer[12] = OPTION_ALL;
            buffer[13] = 0xFF;
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// 解析 Identify 应答: key 为源MAC, value 为整帧; 每个有效应答生成一个 ProfinetDeviceInfo
        /// </summary>
        public static ErrNo ReqDeviceIdentificationPrase(Dictionary<string, byte[]> recPackageList, ref List<ProfinetDeviceInfo> profinetDeviceInfos)
        {
            if (recPackageList == null || recPackageList.Count == 0)
            {
                return ErrNo.NO_VALID_ADTA;
            }
            // A null list is created, and an existing list is appended to rather than cleared.
            if (profinetDeviceInfos == null)
            {
                profinetDeviceInfos = new List<ProfinetDeviceInfo>();
            }
            // 单个应答无效时跳过, 不影响其他设备; 全部无效时返回最后一个错误
            ErrNo ret = ErrNo.NO_VALID_ADTA;
            int found = 0;
            // Keys are source MACs, so at most one frame per MAC is parsed. Dictionary order
            // decides which error counts as the last.
            foreach (byte[] frame in recPackageList.Values)
            {
                // A fresh object per frame, so a partly filled object from a frame that failed is
                // simply dropped.
                ProfinetDeviceInfo info = new ProfinetDeviceInfo();
                ErrNo frameRet = ParseIdentifyResponse(frame, info);
                if (frameRet != ErrNo.SUCCESS)
                {
                    ret = frameRet;
                    continue;
                }
                profinetDeviceInfos.Add(info);
                found++;
            }
            return found > 0 ? ErrNo.SUCCESS : ret;
        }

        /// <summary>
        /// 组 Set IP 参数请求: FrameID FEFD, ServiceID 04, 块 01 02, BlockLength 14, BlockQualifier, IP(4) 掩码(4) 网关(4)
        /// networkPara 为 12 字节 IP、掩码、网关 (网络字节序); 其余字节补 0
        /// </summary>
        public static ErrNo ReqSetNetWorkParameters(byte[] buffer, byte[] networkPara)
        {
            // 30 bytes = 12 header bytes + 6 block-header bytes (option, suboption, length,
            // qualifier) + 12 address bytes.
            if (buffer == null || networkPara == null || networkPara.Length < 12 || buffer.Length < 30)
            {
                return ErrNo.INPUT_PARA_INVALID;
            }
            Array.Clear(buffer, 0, buffer.Length);
            // DCPDataLength 18 is the 4 bytes of option, suboption and length plus BlockLength 14,
            // and BlockLength 14 is 2 qualifier bytes plus 12 data bytes. Set requests send 0 in
            // the response-delay field.
            PackHeader(buffer, 0xFE, 0xFD, SERVICE_ID_SET, 0, 18);
            PackBlockHeader(buffer, 12, OPTION_IP, SUB_IP_PARAMETER, 14);
            // Data starts at offset 18, just after the block header, and only the first 12 bytes
            // of networkPara are used.
            Array.Copy(networkPara, 0, buffer, 18, 12);
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// 解析 Set IP 参数应答
        /// </summary>
        public static ErrNo ResSetNetWorkParameters(byte[] frame)
        {
            return ParseSetResponse(frame, OPTION_IP, SUB_IP_PARAMETER);
        }

        /// <summary>
        /// 组 Set 设备名称请求: 块 02 02, BlockLength 2+n, BlockQualifier, 名称, n 为奇数时补 1 字节
        /// </summary>
        public static ErrNo ReqSetDeviceNameParameters(byte[] buffer, byte[] deviceName)
        {
            if (buffer == null || deviceName == null || deviceName.Length == 0)
            {
                return ErrNo.INPUT_PARA_INVALID;
            }
            // BlockLength counts the 2 qualifier bytes plus the name.
            int blockLen = 2 + deviceName.Length;
            // Example: a 3-byte name gives blockLen 5 and dcpDataLen 4 + 5 + 1 = 10 (one pad
            // byte), 22 bytes in all. A 2-byte name gives 4 and 8 with no pad, 20 bytes in all.
            int dcpDataLen = 4 + blockLen + (blockLen % 2);
            // Checked before the clear, so a buffer that is too small is left untouched.
            if (12 + dcpDataLen > buffer.Length)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            Array.Clear(buffer, 0, buffer.Length);
            PackHeader(buffer, 0xFE, 0xFD, SERVICE_ID_SET, 0, (ushort)dcpDataLen);
            PackBlockHeader(buffer, 12, OPTION_DEVICE, SUB_DEVICE_NAME, (ushort)blockLen);
            // After an odd-length name, the pad byte stays zero from the clear.
            Array.Copy(deviceName, 0, buffer, 18, deviceName.Length);
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// 解析 Set 设备名称应答
        /// </summary>
        public static ErrNo ResSetDeviceNameParameters(byte[] frame)
        {
            return ParseSetResponse(frame, OPTION_DEVICE, SUB_DEVICE_NAME);
        }

        /// <summary>
        /// FrameID(2) ServiceID ServiceType(请求) Xid(4) ResponseDelay/Reserved(2) DCPDataLength(2), 大端
        /// </summary>
        private static void PackHeader(byte[] buffer, byte frameIdHi, byte frameIdLo, byte serviceId, ushort responseDelay, ushort dcpDataLen)
        {
            // Interlocked gives concurrent requests distinct values. Reading the int result as
            // uint means that past int.MaxValue the sequence carries on without an exception.
            uint curXid = (uint)Interlocked.Increment(ref xid);
            buffer[PN_MsgConst.FrameID_POS] = frameIdHi;
            buffer[PN_MsgConst.FrameID_POS + 1] = frameIdLo;
            buffer[PN_MsgConst.ServiceID_POS] = serviceId;
            buffer[PN_MsgConst.ServiceType_POS] = SERVICE_TYPE_REQUEST;
            // High 16 bits then low 16 bits, which is the 32-bit Xid in big-endian order.
            PutUInt16(buffer, PN_MsgConst.Xid_POS, (ushort)(curXid >> 16));
            PutUInt16(buffer, PN_MsgConst.Xid_POS + 2, (ushort)curXid);
            PutUInt16(buffer, PN_MsgConst.ResponseDelay_POS, responseDelay);
            PutUInt16(buffer, PN_MsgConst.DCPDataLen_POS, dcpDataLen);
        }

        /// <summary>
        /// Set 请求块头: Option Suboption BlockLength(含 BlockQualifier) BlockQualifier
        /// </summary>
        private static void PackBlockHeader(byte[] buffer, int pos, byte option, byte suboption, ushort blockLen)
        {
            buffer[pos + PN_MsgConst.Block_Option_POS] = option;
            buffer[pos + PN_MsgConst.Block_Suboption_POS] = suboption;
            PutUInt16(buffer, pos + PN_MsgConst.Block_Len_POS, blockLen);
            // Every Set block is marked permanent (1) and never temporary.
            PutUInt16(buffer, pos + PN_MsgConst.BlockQualifier_POS, QUALIFIER_PERMANENT);
        }

        /// <summary>
        /// 一个 Identify 应答整帧: FrameID FEFF, ServiceID 05, ServiceType 01, 其后为块
        /// </summary>
        private static ErrNo ParseIdentifyResponse(byte[] frame, ProfinetDeviceInfo info)
        {
            int pos = GetDcpOffset(frame);
            // The length check reaches through DCPDataLength, so every header field read below
            // exists.
            if (pos < 0 || frame.Length < pos + PN_MsgConst.DCPDataLen_POS + PN_MsgConst.DCPDataLen_Len)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            // FEFF is the FrameID of an Identify response, while the request uses FEFE.
            if (frame[pos] != 0xFE || frame[pos + 1] != 0xFF || frame[pos + PN_MsgConst.ServiceID_POS] != SERVICE_ID_IDENTIFY)
            {
                return ErrNo.FRAME_ID_INVALID;
            }
            if (frame[pos + PN_MsgConst.ServiceType_POS] != SERVICE_TYPE_SUCCESS)
            {
                return ErrNo.SERVICE_FAILED;
            }
            // PNdentifyResponseInfo 从 ServiceID 开始解析
            byte[] data = SubArray(frame, pos + PN_MsgConst.ServiceID_POS, frame.Length - pos - PN_MsgConst.ServiceID_POS);
            PNdentifyResponseInfo response;
            try
            {
                response = PNdentifyResponseInfo.Parse(data);
            }
            catch (ArgumentException)
            {
                // A length problem reported by Parse as ArgumentException becomes
                // DATA_LEN_INVALID, and any other exception type propagates.
                return ErrNo.DATA_LEN_INVALID;
            }
            // 很多设备不带 MAC 块, 先取以太网源地址
            info.deviceMacAdd = SubArray(frame, 6, 6);
            return ParseIdentifyBlocks(response.blockDataArray, info);
        }

        /// <summary>
        /// Identify 应答块: Option Suboption BlockLength BlockInfo(2) 数据(BlockLength-2), 长度为奇数时补 1 字节
        /// </summary>
        private static ErrNo ParseIdentifyBlocks(byte[] blocks, ProfinetDeviceInfo info)
        {
            int pos = 0;
            // Stops once fewer than 4 bytes remain, so trailing bytes shorter than a block header
            // are ignored.
            while (pos + 4 <= blocks.Length)
            {
                byte option = blocks[pos + PN_MsgConst.Block_Option_POS];
                byte suboption = blocks[pos + PN_MsgConst.Block_Suboption_POS];
                int blockLen = GetUInt16(blocks, pos + PN_MsgConst.Block_Len_POS);
                // BlockLength includes the 2-byte BlockInfo. A length below 2, or a block that
                // runs past the array, fails the whole response.
                if (blockLen < 2 || pos + 4 + blockLen > blocks.Length)
                {
                    return ErrNo.PARSE_ERROR;
                }
                byte[] value = new byte[blockLen - 2];
                // The value skips the 4-byte block header and the 2-byte BlockInfo.
                Array.Copy(blocks, pos + 4 + 2, value, 0, value.Length);

                // A MAC block shorter than 6 bytes is passed over, so the source-address MAC is
                // kept.
                if (option == OPTION_IP && suboption == SUB_IP_MAC && value.Length >= 6)
                {
                    info.deviceMacAdd = SubArray(value, 0, 6);
                }
                else if (option == OPTION_IP && suboption == SUB_IP_PARAMETER)
                {
                    if (value.Length < 12)
                    {
                        return ErrNo.DATA_LEN_INVALID;
                    }
                    info.deviceIP = SubArray(value, 0, 4);
                    info.deviceMask = SubArray(value, 4, 4);
                    info.deviceGateway = SubArray(value, 8, 4);
                }
                else if (option == OPTION_DEVICE)
                {
                    // Device suboptions not listed below, and any option other than IP or device,
                    // are skipped.
                    switch (suboption)
                    {
                        case SUB_DEVICE_TYPE: info.deviceType = value; break;
                        case SUB_DEVICE_NAME: info.deviceName = value; break;
                        case SUB_DEVICE_ID:
                            if (value.Length < 4)
                            {
                                return ErrNo.DATA_LEN_INVALID;
                            }
                            // The first 2 bytes are the vendor ID and the next 2 the device ID.
                            info.deviceVendor = SubArray(value, 0, 2);
                            info.deviceID = SubArray(value, 2, 2);
                            break;
                        case SUB_DEVICE_ROLE: info.deviceRole = value; break;
                        case SUB_DEVICE_OPTIONS: info.deviceOptions = value; break;
                        case SUB_DEVICE_INSTANCE: info.deviceInstance = value; break;
                        case SUB_DEVICE_OEM_ID: info.deviceManufacturer = value; break;
                    }
                }
                // Example: a name block with BlockLength 7 (BlockInfo plus a 5-byte name) moves
                // pos on by 4 + 7 + 1 = 12 bytes.
                pos += 4 + blockLen + (blockLen % 2);
            }
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Set 应答: FrameID FEFD, ServiceID 04, ServiceType 01, 块 05 04 (Control/Response): 被设置的 Option Suboption + BlockError
        /// </summary>
        private static ErrNo ParseSetResponse(byte[] frame, byte option, byte suboption)
        {
            int pos = GetDcpOffset(frame);
            // 12 bytes covers the DCP header up to and including DCPDataLength.
            if (pos < 0 || frame.Length < pos + 12)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            if (frame[pos] != 0xFE || frame[pos + 1] != 0xFD || frame[pos + PN_MsgConst.ServiceID_POS] != SERVICE_ID_SET)
            {
                return ErrNo.FRAME_ID_INVALID;
            }
            if (frame[pos + PN_MsgConst.ServiceType_POS] != SERVICE_TYPE_SUCCESS)
            {
                return ErrNo.SERVICE_FAILED;
            }
            int dcpDataLen = GetUInt16(frame, pos + PN_MsgConst.DCPDataLen_POS);
            int blockPos = pos + 12;
            int end = blockPos + dcpDataLen;
            // 7 is the smallest Control/Response block: 4 header bytes plus option, suboption and
            // BlockError.
            if (dcpDataLen < 7 || end > frame.Length)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            // Blocks other than the matching response are stepped over with the same odd-length
            // padding as in Identify.
            while (blockPos + 4 <= end)
            {
                int blockLen = GetUInt16(frame, blockPos + PN_MsgConst.Block_Len_POS);
                // The block must echo the option and suboption that were set, so a result for some
                // other setting is not taken. Example: 05 04 00 03 01 02 00 answers Set IP with
                // BlockError 0.
                if (frame[blockPos] == OPTION_CONTROL && frame[blockPos + 1] == SUB_CONTROL_RESPONSE && blockLen >= 3 && blockPos + 7 <= end
                    && frame[blockPos + 4] == option && frame[blockPos + 5] == suboption)
                {
                    // Any nonzero BlockError is reported as BLOCK_ERROR, whatever its value.
                    return frame[blockPos + 6] == 0 ? ErrNo.SUCCESS : ErrNo.BLOCK_ERROR;
                }
                blockPos += 4 + blockLen + (blockLen % 2);
            }
            return ErrNo.NO_VALID_ADTA;
        }

        /// <summary>
        /// DCP 数据在整帧中的起始位置: 带 VLAN 标签(8100)时为 18, 否则为 14; 帧过短返回 -1
        /// </summary>
        private static int GetDcpOffset(byte[] frame)
        {
            if (frame == null || frame.Length < 14)
            {
                return -1;
            }
            // Bytes 12 and 13 hold the EtherType. 0x8100 means a 4-byte VLAN tag comes before the
            // real EtherType, which moves the DCP data 4 bytes further in.
            return (frame[12] == 0x81 && frame[13] == 0x00) ? 18 : 14;
        }

        private static void PutUInt16(byte[] buffer, int pos, ushort value)
        {
            // Big-endian, high byte first: 0x1234 is written as 12 34.
            buffer[pos] = (byte)(value >> 8);
            buffer[pos + 1] = (byte)value;
        }

        private static int GetUInt16(byte[] buffer, int pos)
        {
            return (buffer[pos] << 8) | buffer[pos + 1];
        }

        private static byte[] SubArray(byte[] src, int pos, int len)
        {
            byte[] dst = new byte[len];
            // Array.Copy throws ArgumentException if pos + len runs past the end of src.
            Array.Copy(src, pos, dst, 0, len);
            return dst;
        }
    }
}
