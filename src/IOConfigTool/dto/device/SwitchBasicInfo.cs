/*
 * Converts a switch's basic information between bytes and objects. Parse(byte[]) walks tagged TLV
 * entries into deviceID, vision, reserver and a parameter list, while the Parse overload taking
 * three numbers builds the same object from those numbers and a raw TLV parameter block. Both
 * routes decode parameters with ParseConfigInfoFromTLV. ToBytes goes the other way, writing three
 * 4-byte fields followed by the parameters re-encoded through ConfigInfoListToTLV, and the three
 * Get…AsUInt methods read the 4-byte fields back as little-endian numbers.
 */
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IOConfigTool.dto.device
{
    public class SwitchBasicInfo
    {

        public const int DEVICE_ID_LEN = 4;
        public const int VERSION_LEN = 4;
        public const int RESERVED_LEN = 4;
        /// <summary>
        /// ToBytes always emits at least these 12 bytes, zero-filled where a field is missing or
        /// not exactly 4 bytes long.
        /// </summary>
        public const int MIN_DATA_LEN = DEVICE_ID_LEN + VERSION_LEN + RESERVED_LEN; // 12字节

        /// <summary>
        /// 获取或设置交换机的设备ID
        /// </summary>
        public byte[] deviceID { get; set; }
        /// <summary>
        /// 获取或设置交换机版本号
        /// </summary>
        public byte[] vision { get; set; }
        /// <summary>
        /// 获取或设置保留字段
        /// </summary>
        public byte[] reserver { get; set; }
        /// <summary>
        /// 获取或设置交换机的配置属性列表
        /// 每个ConfigInfo包含bussId(标识符)、value(值)和valueLen(值长度)
        /// </summary>
        public List<ConfigInfo> paraInfoList { get; set; }

        /// <summary>
        /// 从TLV格式的字节数组中解析交换机基本信息
        /// </summary>
        /// <param name="data">包含交换机基本信息的字节数组</param>
        /// <returns>解析后的交换机基本信息对象，包含deviceID、vision、reserver和可选的paraInfoList</returns>
        /// <exception cref="ArgumentException">当TLV数据无效时抛出异常</exception>
        public static SwitchBasicInfo Parse(byte[] data)
        {
            // The first tag byte of each entry selects the field, and entries are handled in
            // stream order, so a later entry of the same kind overwrites an earlier one.
            TLVPackage cpTLV = new TLVPackage(1);

            List<TLVEntity> tlvList = cpTLV.Parse(data, data.Length);
            SwitchBasicInfo baseInfo = new SwitchBasicInfo();
            // paraInfoAppear becomes 1 after a parameter block, and until a device ID entry resets
            // it, any later vendor, reserved or parameter entry throws. Example: device ID,
            // parameters, vendor fails on the third entry, while device ID, parameters, device ID,
            // vendor parses.
            int paraInfoAppear = 0;
            foreach (TLVEntity tlv in tlvList)
            {
                switch ((SwitchBaseInfoCmdType)tlv.Tag[0])
                {
                    case SwitchBaseInfoCmdType.DEVICE_ID_CMD:
                        {
                            paraInfoAppear = 0;
                            baseInfo.deviceID = tlv.Value;

                            // Values up to 32 bytes pass; 33 or more throw.
                            if (tlv.Value.Length > 32)
                            {
                                throw new ArgumentException("deviceNameLen is invalid");
                            }
                            break;
                        }

                    case SwitchBaseInfoCmdType.VENDOR_ID_CMD:
                        {
                            // The vendor entry is stored in vision and may be at most 32 bytes.
                            if (tlv.Value.Length > 32
                                || paraInfoAppear != 0)
                            {
                                throw new ArgumentException("vendorName is invalid");
                            }
                            baseInfo.vision = tlv.Value;
                            break;
                        }

                    case SwitchBaseInfoCmdType.RESEVER_CMD:
                        {
                            baseInfo.reserver = tlv.Value;

                            // The reserved value must stay under 64 bytes: 63 passes, 64 throws.
                            if (tlv.Value.Length >= 64
                                || paraInfoAppear != 0)
                            {
                                throw new ArgumentException("moduleIdx is invalid");
                            }
                            break;
                        }

                    case SwitchBaseInfoCmdType.PARA_INFO_CMD:
                        {
                            // The nested block may not exceed GlobalVar.MAX_PARA_DATA_LEN and is
                            // decoded into ConfigInfo entries.
                            if (tlv.Value.Length > GlobalVar.MAX_PARA_DATA_LEN
                                || paraInfoAppear != 0)
                            {
                                throw new ArgumentException("para buf len is invalid");
                            }

                            baseInfo.paraInfoList = ParseConfigInfoFromTLV(tlv.Value, tlv.Value.Length);
                            paraInfoAppear = 1;
                            break;
                        }

                    default:
                        {
                            // Any tag byte outside the four known commands aborts the whole parse.
                            throw new ArgumentException("ModuleIOInfoParse tlv value tag is invalid");
                        }
                }
            }

            // Fields whose tags never appeared stay null, paraInfoList included; ToBytes then
            // writes zeros for the three fixed fields and no parameters.
            return baseInfo;
        }

        /// <summary>
        /// 从TLV数据中解析配置信息列表
        /// </summary>
        /// <param name="tlvData">TLV格式的数据</param>
        /// <param name="dataLen">数据长度</param>
        /// <returns>解析后的配置信息列表</returns>
        private static List<ConfigInfo> ParseConfigInfoFromTLV(byte[] tlvData, int dataLen)
        {
            List<ConfigInfo> configList = new List<ConfigInfo>();

            // The nested block uses the parameterless TLVPackage, and each entry becomes one
            // ConfigInfo in stream order.
            TLVPackage cpTLV = new TLVPackage();
            List<TLVEntity> tlvList = cpTLV.Parse(tlvData, dataLen);

            foreach (TLVEntity tlv in tlvList)
            {
                ConfigInfo config = new ConfigInfo();

                // 解析bussId（Tag）
                if (tlv.Tag != null && tlv.Tag.Length > 0)
                {
                    // Only the first tag byte is kept as bussId.
                    config.bussId = tlv.Tag[0];
                }

                // 解析值长度（Length）
                config.valueLen = tlv.LengthValue;

                // 解析值（Value）
                if (tlv.Value != null && tlv.Value.Length > 0)
                {
                    // Length picks the decoding: 1 reads an unsigned byte (0–255), 2 a signed
                    // 16-bit integer and 4 a signed 32-bit integer through BitConverter in machine
                    // byte order, and any other length becomes UTF-8 text. Text of exactly 1, 2 or
                    // 4 bytes therefore comes back as a number, and an empty value leaves value 0
                    // and valueString null.
                    if (config.valueLen == 1)
                    {
                        config.value = tlv.Value[0];
                    }
                    else if (config.valueLen == 2)
                    {
                        // Example on a little-endian machine: bytes FF FF give -1, not 65535.
                        config.value = BitConverter.ToInt16(tlv.Value, 0);
                    }
                    else if (config.valueLen == 4)
                    {
                        config.value = BitConverter.ToInt32(tlv.Value, 0);
                    }
                    else
                    {
                        // 对于字符串类型或其他长度，直接存储字符串
                        config.valueString = Encoding.UTF8.GetString(tlv.Value);
                    }
                }

                configList.Add(config);
            }

            return configList;
        }

        /// <summary>
        /// 将配置信息列表转换为TLV格式的字节数组
        /// </summary>
        /// <param name="configList">配置信息列表</param>
        /// <returns>转换后的字节数组，如果configList为null或empty则返回null</returns>
        private byte[] ConfigInfoListToTLV(List<ConfigInfo> configList)
        {
            // A null or empty list gives null, which ToBytes checks before appending.
            if (configList == null || configList.Count == 0)
                return null;

            TLVPackage cpTLV = new TLVPackage();
            List<TLVEntity> tlvList = new List<TLVEntity>();

            foreach (ConfigInfo config in configList)
            {
                TLVEntity tlv = new TLVEntity();

                // 设置Tag（bussId）
                tlv.Tag = new byte[] { (byte)config.bussId };

                // 设置Length（valueLen）
                tlv.Length = new byte[] { (byte)config.valueLen };

                // 设置Value
                if (config.valueLen > 0)
                {
                    // Text takes priority. Its UTF-8 bytes are cut or padded with zeros to
                    // valueLen, the length written, so the following parameters stay in place.
                    if (!string.IsNullOrEmpty(config.valueString))
                    {
                        // 如果是字符串，直接转换
                        byte[] text = Encoding.UTF8.GetBytes(config.valueString);
                        Array.Resize(ref text, config.valueLen);
                        tlv.Value = text;
                    }
                    else
                    {
                        // 根据长度转换值
                        if (config.valueLen == 1)
                        {
                            // Only the low 8 bits are kept: value 300 is written as 44.
                            tlv.Value = new byte[] { (byte)config.value };
                        }
                        else if (config.valueLen == 2)
                        {
                            // The cast to short keeps the low 16 bits; BitConverter emits them in
                            // machine byte order, the order ParseConfigInfoFromTLV reads them in.
                            tlv.Value = BitConverter.GetBytes((short)config.value);
                        }
                        else if (config.valueLen == 4)
                        {
                            tlv.Value = BitConverter.GetBytes(config.value);
                        }
                    }
                }
                else
                {
                    // A zero length still produces an entry, with an empty value.
                    tlv.Value = new byte[0];
                }

                tlvList.Add(tlv);
            }

            // 使用SCADAParser构建TLV数据
            return cpTLV.Construct(tlvList);
        }

        /// <summary>
        /// 从原始参数解析交换机基本信息
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        /// <param name="version">版本号</param>
        /// <param name="reserved">保留字段</param>
        /// <param name="configParams">配置参数数据</param>
        /// <param name="configParamsLen">配置参数长度</param>
        /// <returns>解析后的交换机基本信息对象</returns>
        public static SwitchBasicInfo Parse(uint deviceId, uint version, uint reserved, byte[] configParams, int configParamsLen)
        {
            SwitchBasicInfo basicInfo = new SwitchBasicInfo();

            // 转换设备ID为字节数组
            basicInfo.deviceID = BitConverter.GetBytes(deviceId);
            // Reversing on big-endian machines makes each field little-endian, the order the
            // Get…AsUInt methods read. Example: deviceId 0x01020304 becomes 04 03 02 01, and
            // GetDeviceIdAsUInt returns 0x01020304 again.
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(basicInfo.deviceID);

            // 转换版本号为字节数组
            basicInfo.vision = BitConverter.GetBytes(version);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(basicInfo.vision);

            // 转换保留字段为字节数组
            basicInfo.reserver = BitConverter.GetBytes(reserved);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(basicInfo.reserver);

            // 解析配置参数
            if (configParams != null && configParamsLen > 0)
            {
                // The block is parsed only when a buffer and a positive length are both given.
                basicInfo.paraInfoList = ParseConfigInfoFromTLV(configParams, configParamsLen);
            }
            else
            {
                // An empty list rather than null, unlike Parse(byte[]) without a parameter entry,
                // so callers of this overload can iterate at once.
                basicInfo.paraInfoList = new List<ConfigInfo>();
            }

            return basicInfo;
        }

        /// <summary>
        /// 将交换机基本信息对象转换为字节数组，配置参数部分使用TLV编码
        /// </summary>
        /// <returns>包含交换机基本信息的byte数组</returns>
        public byte[] ToBytes()
        {
            // Layout: 4 bytes deviceID, 4 bytes vision, 4 bytes reserver, then the TLV parameter
            // block. Example: all three fields set and no parameters give exactly 12 bytes.
            List<byte> bytes = new List<byte>();

            // 添加设备ID（4字节）
            if (deviceID != null && deviceID.Length == DEVICE_ID_LEN)
            {
                bytes.AddRange(deviceID);
            }
            else
            {
                // A missing field, or one not exactly 4 bytes long, becomes four zero bytes so
                // later fields keep their offsets; a 32-byte device ID from Parse(byte[]) is
                // therefore written as zeros.
                bytes.AddRange(new byte[DEVICE_ID_LEN]);
            }

            // 添加版本号（4字节）
            if (vision != null && vision.Length == VERSION_LEN)
            {
                bytes.AddRange(vision);
            }
            else
            {
                bytes.AddRange(new byte[VERSION_LEN]);
            }

            // 添加保留字段（4字节）
            if (reserver != null && reserver.Length == RESERVED_LEN)
            {
                bytes.AddRange(reserver);
            }
            else
            {
                bytes.AddRange(new byte[RESERVED_LEN]);
            }

            // 如果有配置参数，转换为TLV格式并添加
            if (paraInfoList != null && paraInfoList.Count > 0)
            {
                // A null result appends nothing, leaving only the 12-byte header.
                byte[] tlvData = ConfigInfoListToTLV(paraInfoList);
                if (tlvData != null)
                {
                    bytes.AddRange(tlvData);
                }
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// 获取设备ID（转换为uint类型）
        /// </summary>
        /// <returns>设备ID的uint值</returns>
        public uint GetDeviceIdAsUInt()
        {
            // Returns 0 when the field is missing or not 4 bytes, so 0 also stands for an unusable
            // field.
            if (deviceID == null || deviceID.Length != DEVICE_ID_LEN)
                return 0;
            // The stored bytes are little-endian; on big-endian machines a copy is reversed so
            // deviceID itself stays unchanged.
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(deviceID, 0);
            else
            {
                byte[] temp = new byte[DEVICE_ID_LEN];
                Array.Copy(deviceID, temp, DEVICE_ID_LEN);
                Array.Reverse(temp);
                return BitConverter.ToUInt32(temp, 0);
            }
        }

        /// <summary>
        /// 获取版本号（转换为uint类型）
        /// </summary>
        /// <returns>版本号的uint值</returns>
        public uint GetVersionAsUInt()
        {
            // Same rule as the device ID: 0 when absent or not 4 bytes, little-endian otherwise.
            if (vision == null || vision.Length != VERSION_LEN)
                return 0;
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(vision, 0);
            else
            {
                byte[] temp = new byte[VERSION_LEN];
                Array.Copy(vision, temp, VERSION_LEN);
                Array.Reverse(temp);
                return BitConverter.ToUInt32(temp, 0);
            }
        }

        /// <summary>
        /// 获取保留字段（转换为uint类型）
        /// </summary>
        /// <returns>保留字段的uint值</returns>
        public uint GetReservedAsUInt()
        {
            // Same rule again, and the reversal works on a copy so reserver is not modified.
            if (reserver == null || reserver.Length != RESERVED_LEN)
                return 0;
            if (BitConverter.IsLittleEndian)
                return BitConverter.ToUInt32(reserver, 0);
            else
            {
                byte[] temp = new byte[RESERVED_LEN];
                Array.Copy(reserver, temp, RESERVED_LEN);
                Array.Reverse(temp);
                return BitConverter.ToUInt32(temp, 0);
            }
        }
    }
}
