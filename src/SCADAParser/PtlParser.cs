/*
 * Builds outgoing request frames and decodes reply frames for a coupler and for switches reached
 * through it, all as static methods over caller-owned byte arrays. Coupler frames carry a
 * TransMsgType code in byte 0, a 16-bit little-endian payload length in bytes 1–2 and the payload
 * from byte 3. Switch frames carry SWITCH_FUNC in byte 0, a SwitchSubFunc code in byte 1, the
 * length of everything from byte 4 on in bytes 2–3, and a four-byte location at bytes 4–7. Each
 * Req method fills the buffer and reports the byte count to send through dataLen; the matching Rsp
 * method checks the type byte and length, then decodes the payload, often by turning it into TLV
 * entities with TLVPackage and mapping each tag onto a result object. The only shared state is a
 * static log writer, and bad content comes back either as a negative ErrNo or as a thrown
 * ArgumentException, depending on the method.
 */
using IOConfigTool.dto.coupler;
using IOConfigTool.dto.device;
using IOConfigTool.model.coupler;
using IOConfigTool.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using static IOConfigTool.dto.device.CouplerDTO;

namespace SCADAParser
{
    public class PtlParser
    {
        /// <summary>
        /// Sub-function codes written to byte 1 of every SWITCH_FUNC request; each switch response
        /// parser compares byte 1 against the code it expects.
        /// </summary>
        public enum SwitchSubFunc : byte
        {
            CONNECTION_STATUS = 0x01,           // 交换机级联状态
            DEVICE_C_CONTENT = 0x02,            // 兼容节点设备所有C内容
            BAUDRATE_MAPPING = 0x03,            // 协议转换波特率映射
            PORT_INIT_CONFIG = 0x04,            // 交换机端口初始化配置
            PORT_COMM_CONFIG = 0x05,            // 交换机端口通讯配置
            BIG_FILE_TRANSFER = 0x06,           // 交换机待升级固件和设备C传小文件交互
            FIRMWARE_UPGRADE = 0x07,            // 交换机固件升级
            SOFT_REBOOT = 0x08,                 // 交换机软件重启
            GET_BASIC_INFO = 0x09,              // 获取交换机基本信息
        }
        /// <summary>
        /// 错误机制
        /// </summary>
        public enum ErrNo
        {
            /// <summary>
            /// Result codes returned by the Req and Rsp methods: zero is success and every failure
            /// value is negative.
            /// </summary>
            SUCCESS = 0,
            INPUT_PARA_INVALID = -1,
            DATA_LEN_INVALID = -2,
            CRC_VALUE_INVALID = -3,
            CMD_INVALID = -4,

            MSG_LEN_INVALID = -5,
            PARA_LEN_INVALID = -6,
            MODULE_IDX_INVALID = -7,

            NO_VALID_ADTA = -8,
            CONVERT_ERROR = -9,
            PARSE_ERROR = -10,
        }

        /// <summary>
        /// 调试模式
        /// </summary>
        public enum CouplerDebugMode
        {
            /// <summary>
            /// Written as the single payload byte of the START_DEBUG_TAKEOVER request by
            /// ReqDebugTakeOver.
            /// </summary>
            CLOSE_DEBUG = 0,
            OPEN_DEBUG = 1
        };


        /// <summary>
        /// 转义消息类型
        /// </summary>
        public enum TransMsgType
        {
            /// <summary>
            /// Message type codes placed in byte 0 of every frame; MsgInputParaCheck rejects a
            /// reply whose byte 0 differs from the type the caller expects.
            /// </summary>
            SCAN_CONFIG = 0xff,
            GET_COUPLER_INFO = 0x01,
            GET_IO_MODULE_INFO = 0x02,
            SET_IO_MODULE_PARA = 0x03,
            START_DEBUG_TAKEOVER = 0x04,
            UPLOAD_DATA_TRANS = 0x05,   //上传数据
            DOWNLOAD_DATA_TRANS = 0x06, //下载数据
            START_DIAG = 0x07,
            FIRMWARE_UPGRADE = 0x08,
            WARNING_MSG = 0x09, //告警消息
            LOG_MSG = 0x0a,//日志消息
            STATUS_QUERY = 0x0b,//状态查询
            ATTRIBUTE_SETTING = 0x0c,//属性设置
            DOWNLOAD_DATA_GET = 0x0d,//模组C值获取
            SAVE_IOMODULES_INFO = 0x0e,//保存IO模板
            REBOOT_COUPLER = 0x0f,//耦合器重启
            DET_XBUS_OP = 0x11, //拓扑状态检测
            GET_XBF_TOPOLOGY = 0x12, //获取拓扑树
            SAVE_XBF_TOPOLOGY = 0x13, //保存拓扑树
            /// <summary>
            /// Frames of this type use the switch header, with the sub-function in byte 1 and the
            /// length in bytes 2–3, instead of the coupler header.
            /// </summary>
            SWITCH_FUNC = 0x14,   // 交换机模块化功能

     
           
        }

        /// <summary>
        /// Shared by all calls; used to record rejected frames in the check helpers and in
        /// ReqFirmwareUpgrade.
        /// </summary>
        private static WriteLog writeLog = new WriteLog();

        /// <summary>
        /// 组织模块参数
        /// </summary>
        /// <param name="paraInfo">api原始参数</param>
        /// <param name="paraInfoNum">参数个数</param>
        /// <returns></returns>
        public static byte[] ModuleParaDiagAlertConstruct(ParaDiagAlertInfo[] paraInfo, int paraInfoNum)
        {
            // An empty array or a zero count yields an empty buffer. Otherwise only the first
            // paraInfoNum entries are encoded, so the count must not exceed paraInfo.Length. A
            // null array throws NullReferenceException here.
            if (paraInfo.Length == 0 || paraInfoNum == 0)
            {
                return new byte[0];
            }

            List<TLVEntity> paraList = new List<TLVEntity>();
            // Each entry becomes one TLV with a one-byte tag taken from bussId and a one-byte
            // length taken from valueLen; both are cast to byte, so only their low byte is kept.
            for (int i = 0; i < paraInfoNum; i++)
            {
                TLVEntity tlv = new TLVEntity();
                tlv.Tag = new byte[1];
                tlv.Tag[0] = (byte)paraInfo[i].bussId;
                tlv.Length = new byte[1];
                tlv.Length[0] = (byte)paraInfo[i].valueLen;
                // The value buffer is sized from valueLen before the switch fills it, so the
                // declared length and the value size agree for the 1, 2 and 4 byte cases.
                tlv.Value = new byte[paraInfo[i].valueLen];
                switch (paraInfo[i].valueLen)
                {
                    case 1:
                        tlv.Value[0] = (byte)paraInfo[i].value;
                        break;
                    // Two-byte and four-byte values are written with the IndianTrans helpers, the
                    // same helpers ModuleParaDiagAlertParse reads them back with.
                    case 2:
                        ushort tmpVal2 = (ushort)paraInfo[i].value;
                        IndianTrans.UShortToLE(tmpVal2, tlv.Value);
                        break;
                    case 4:
                        uint tmpVal4 = (uint)paraInfo[i].value;
                        IndianTrans.UIntToLE(tmpVal4, tlv.Value);
                        break;
                    // A 32-byte string field is written as the ASCII bytes of valueString copied
                    // into a zero-filled 32-byte array. A 5-character string gives 5 text bytes
                    // followed by 27 zero bytes. A string longer than 32 bytes makes Array.Copy
                    // throw.
                    case 32:
                        byte[] bArray = new byte[32];
                        byte[] bTmpArray = Encoding.ASCII.GetBytes(paraInfo[i].valueString);
                        Array.Copy(bTmpArray, 0, bArray, 0, bTmpArray.Length);
                        Array.Reverse(bTmpArray);
                        tlv.Value = bArray;
                        break;
                    // Any length other than 1, 2, 4 or 32 throws, so callers must set valueLen to
                    // one of these.
                    default:
                        throw new ArgumentException("para value len is invalid");
                }
                paraList.Add(tlv);
            }
            // Uses the same default TLVPackage settings as ModuleParaDiagAlertParse, which decodes
            // these buffers. The frame-level parsers use TLVPackage(1) instead.
            TLVPackage package = new TLVPackage();
            return package.Construct(paraList);
        }

        /// <summary>
        /// 解析模块参数
        /// </summary>
        /// <param name="paraBuf">api需求的格式</param>
        /// <param name="dataLen"></param>
        /// <returns></returns>
        public static ParaDiagAlertInfo[] ModuleParaDiagAlertParse(byte[] paraBuf, int dataLen)
        {
           
            // Splits the buffer into TLV entities with the default TLVPackage settings. Each
            // entity becomes one ParaDiagAlertInfo at the same index, so the output keeps the wire
            // order.
            TLVPackage package = new TLVPackage();
            List<TLVEntity> paraList = package.Parse(paraBuf, dataLen);
            ParaDiagAlertInfo[] paraInfo = new ParaDiagAlertInfo[paraList.Count];
            for (int i = 0; i < paraList.Count; i++)
            {
                paraInfo[i].bussId = paraList[i].Tag[0];
                paraInfo[i].valueLen = paraList[i].Length[0];
                // Rejects a TLV whose value is missing or shorter than its declared length before
                // any byte of it is indexed.
                if (paraList[i].Value == null || paraList[i].Value.Length < paraInfo[i].valueLen)
                {
                    throw new ArgumentException("para value len is invalid");
                }
                // The declared length picks the layout. Lengths 1, 2 and 4 hold only the value.
                // Lengths 3, 6 and 12 hold value, minimum and maximum, each 1, 2 or 4 bytes wide.
                // Length 32 is an ASCII string. For length 6, bytes 0–1 give the value, bytes 2–3
                // the minimum and bytes 4–5 the maximum.
                switch (paraInfo[i].valueLen)
                {
                    case 1:
                        paraInfo[i].value = paraList[i].Value[0];
                        break;
                    case 3:
                        paraInfo[i].value = paraList[i].Value[0];
                        paraInfo[i].minValue = paraList[i].Value[1];
                        paraInfo[i].maxValue = paraList[i].Value[2];
                        break;
                    case 2:
                        paraInfo[i].value = IndianTrans.LEToShort(paraList[i].Value);
                        break;
                    case 6:
                        paraInfo[i].value = IndianTrans.LEToShort(paraList[i].Value);
                        byte[] tmpArray = new byte[2];
                        // The same two-byte scratch array is reused for the minimum and then the
                        // maximum, so each field is converted before the next copy overwrites it.
                        Array.Copy(paraList[i].Value, 2, tmpArray, 0, 2);
                        paraInfo[i].minValue = IndianTrans.LEToShort(tmpArray);
                        Array.Copy(paraList[i].Value, 4, tmpArray, 0, 2);
                        paraInfo[i].maxValue = IndianTrans.LEToShort(tmpArray);
                        break;
                    case 4:
                        paraInfo[i].value = IndianTrans.LEToInt(paraList[i].Value);
                        break;
                    case 12:
                        paraInfo[i].value = IndianTrans.LEToInt(paraList[i].Value);
                        byte[] tmpArray4 = new byte[4];
                        // For the 12-byte form, bytes 4–7 give the minimum and bytes 8–11 the
                        // maximum.
                        Array.Copy(paraList[i].Value, 4, tmpArray4, 0, 4);
                        paraInfo[i].minValue = IndianTrans.LEToInt(tmpArray4);
                        Array.Copy(paraList[i].Value, 8, tmpArray4, 0, 4);
                        paraInfo[i].maxValue = IndianTrans.LEToInt(tmpArray4);
                        break;
                    case 32:
                        // Every zero byte is removed, so the padding added by
                        // ModuleParaDiagAlertConstruct disappears. A zero inside the text is
                        // removed as well.
                        paraInfo[i].valueString = Encoding.ASCII.GetString(paraList[i].Value).Replace("\0", "");
                        break;
                    // Any other declared length throws and aborts the whole parse, so one bad
                    // entry discards the entries already decoded.
                    default:
                        throw new ArgumentException("para value len is invalid");
                }
            }
            return paraInfo;
        }
        /// <summary>
        /// Decodes a count byte followed by that many 4-byte device IDs, the payload layout
        /// ReqSaveIOMudulesInfo writes after its header. With dataBuf[0] = 2 and dataLen 9, the IDs
        /// come from bytes 1–4 and 5–8. A count of 3 would need 13 bytes and throws. Bytes after
        /// the last ID are ignored.
        /// </summary>
        public static List<byte[]> IOModulesDeviceIdsParse(byte[] dataBuf, int dataLen)
        {

            List<byte[]> ioDeviceIdlList = new List<byte[]>();
            // dataLen must cover at least the count byte and must not go past the array, or
            // Array.Copy below could read out of range.
            if (dataBuf == null || dataLen < 1 || dataLen > dataBuf.Length)
            {
                throw new ArgumentException("IO modules len is invalid");
            }
            int count = dataBuf[0];
            if (1 + count * 4 > dataLen)
            {
                throw new ArgumentException("IO modules count is invalid");
            }

            for (int i=0;i< count; i++)
            {
                // Each ID is copied into its own array, so later changes to dataBuf do not alter
                // the returned list.
                byte[] bArray = new byte[4];
                Array.Copy(dataBuf, 1 + i * 4, bArray, 0, 4 );
                ioDeviceIdlList.Add(bArray);
            }

            return ioDeviceIdlList;
        }

        /// <summary>
        /// Each TLV becomes one ModuleDesInfo: the tag byte becomes stationNo and the value array
        /// is assigned as is, without a copy. Uses the default TLVPackage settings, so it is fed
        /// the nested buffer of a SLAVE_INFO tag, not a whole frame.
        /// </summary>
        public static ModuleDesInfo[] ModuleDesInfoParse(byte[] paraBuf, int dataLen)
        {
           
            TLVPackage package = new TLVPackage();
            List<TLVEntity> paraList = package.Parse(paraBuf, dataLen);
            ModuleDesInfo[] desInfo = new ModuleDesInfo[paraList.Count];
            for (int i = 0; i < paraList.Count; i++)
            {
                desInfo[i] = new ModuleDesInfo();
                desInfo[i].stationNo = paraList[i].Tag[0];
                desInfo[i].deviceId = paraList[i].Value;
            }

            return desInfo;
        }
        /// <summary>
        /// Decodes a scan-config or coupler-info payload into a CouplerConfigInfo. Unlike
        /// ModuleBaseInfoParse it throws ArgumentException on any bad tag or length instead of
        /// returning a code, and RspScanConfigParse and RspGetCouplerInfoParse let that exception
        /// reach their caller. Fields whose tag never appears keep their defaults, and a repeated
        /// tag overwrites the earlier value.
        /// </summary>
        public static CouplerConfigInfo ModuleConfigInfoParse(byte[] buffer, int dataLen)
        {

           
            TLVPackage package = new TLVPackage(1);
            List<TLVEntity> moduleTotalInfo = package.Parse(buffer, dataLen);

            CouplerConfigInfo modInfo = new CouplerConfigInfo();
            foreach (TLVEntity tlv in moduleTotalInfo)
            {
                // The tag byte is cast to ModuleConfigInfoCmdType; a byte that matches no listed
                // case falls to the default branch and throws.
                switch ((ModuleConfigInfoCmdType)tlv.Tag[0])
                {
                    case ModuleConfigInfoCmdType.DEVICE_ID_CMD:
                        modInfo.deviceId = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.VENDOR_ID_CMD:
                        modInfo.vendorId = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.IPADDR_CMD:
                        modInfo.ipAddr = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.GWADDR_CMD:
                        modInfo.gwAddr = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.MASKADDR_CMD:
                        modInfo.maskAddr = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.MACADDR_CMD:
                        modInfo.macAddr = tlv.Value;
                        break;
                    case ModuleConfigInfoCmdType.IO_MODULE_NUM_CMD:
                        // Only the first value byte is used, and an empty value throws
                        // IndexOutOfRangeException. A count above 64 is rejected.
                        modInfo.ioModuleNum = tlv.Value[0];
                        if (modInfo.ioModuleNum > 64)
                        {
                            throw new ArgumentException("ioModuleNum is invalid");
                        }
                        break;
                    case ModuleConfigInfoCmdType.VERSION_CMD:
                        // A declared length of exactly 4 is taken as versionInfo alone. Any other
                        // length must give at least 8 bytes: bytes 0–3 become versionInfo and
                        // bytes 4–7 become hwversionInfo. A 6-byte value therefore throws.
                        if (tlv.LengthValue == 4)
                        {
                            modInfo.versionInfo = tlv.Value;
                        }
                        else
                        {
                            if (tlv.Value == null || tlv.Value.Length < 8)
                            {
                                throw new ArgumentException("version len is invalid");
                            }
                            modInfo.versionInfo = new byte[4];
                            modInfo.hwversionInfo = new byte[4];
                            Array.Copy(tlv.Value, 0, modInfo.versionInfo, 0, 4);
                            Array.Copy(tlv.Value, 4, modInfo.hwversionInfo, 0, 4);
                        }

                        break;
                    case ModuleConfigInfoCmdType.BYTE_ORDER_CMD:
                        // Only 0 or 1 is kept: any received value above 1, for example 5, is
                        // stored as 1.
                        modInfo.byteOrder = tlv.Value[0];
                        //i don't know how to return , so just let second bit with data valid?
                        if (modInfo.byteOrder > 1)
                        {
                            modInfo.byteOrder = 1;
                        }
                        break;
                    case ModuleConfigInfoCmdType.SLAVE_INFO_CMD:
                        // The slave description block is capped at 1024 bytes, then decoded by
                        // ModuleDesInfoParse as a nested TLV list.
                        if (tlv.Value.Length > 1024)
                        {
                            throw new ArgumentException("des buf len is invalid");
                        }
                        modInfo.desInfo = ModuleDesInfoParse(tlv.Value, tlv.Value.Length);

                        break;
                    case ModuleConfigInfoCmdType.PARA_INFO_CMD:
                        // The parameter block is capped at GlobalVar.MAX_PARA_DATA_LEN and decoded
                        // as nested parameter TLVs. A bad entry inside it throws from
                        // ModuleParaDiagAlertParse.
                        if (tlv.Value.Length > GlobalVar.MAX_PARA_DATA_LEN)
                        {
                            throw new ArgumentException("para buf len is invalid");
                        }
                        modInfo.paraInfo = ModuleParaDiagAlertParse(tlv.Value, tlv.Value.Length);
                        break;
                    case ModuleConfigInfoCmdType.SAVE_IOMODULES_INFO_CMD:
                        // The value is the count-plus-IDs block that IOModulesDeviceIdsParse
                        // decodes, capped at 1024 bytes.
                        if (tlv.Value.Length > 1024)
                        {
                            throw new ArgumentException("IO modules len is invalid");
                        }
                        modInfo.ioModulesIdList = IOModulesDeviceIdsParse(tlv.Value, tlv.Value.Length);
                        break;
                    default:
                        throw new ArgumentException("ModuleDesInfoParse tlv tag is invalid"); 
                }
            }

            return modInfo;
        }
        /// <summary>
        /// Fills the caller's ModuleBaseInfo. Length problems are reported through the return code
        /// rather than thrown, and parsing goes on past them. Each field is assigned before its
        /// check, so an oversized value is still stored. Once ret becomes DATA_LEN_INVALID, later
        /// valid tags do not reset it. Empty number or byte-order values and bad nested parameters
        /// can still throw.
        /// </summary>
        public static ErrNo ModuleBaseInfoParse(byte[] buffer, int dataLen, ref ModuleBaseInfo modInfo)
        {
            TLVPackage package = new TLVPackage(1);
            List<TLVEntity> moduleTotalInfo = package.Parse(buffer, dataLen);
               
            ErrNo ret = ErrNo.SUCCESS;
            foreach (TLVEntity tlv in moduleTotalInfo)
            {
                switch ((ModuleBaseInfoCmdType)tlv.Tag[0])
                {
                    case ModuleBaseInfoCmdType.DEVICE_ID_CMD:
                        modInfo.deviceId = tlv.Value;
                        // The ID is already stored in modInfo when this check flags it as longer
                        // than GlobalVar.DEVICE_ID_LEN.
                        if (tlv.Value.Length > GlobalVar.DEVICE_ID_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.VENDOR_ID_CMD:
                        modInfo.vendorId = tlv.Value;
                        if (tlv.Value.Length > GlobalVar.VENDOR_ID_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.IPADDR_CMD:
                        modInfo.ipAddr = tlv.Value;
                        if (tlv.Value.Length > GlobalVar.IP_ADDR_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.MACADDR_CMD:
                        modInfo.macAddr = tlv.Value;
                        if (tlv.Value.Length > GlobalVar.MAC_ADDR_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.IO_MODULE_NUM_CMD:
                        modInfo.ioModuleNum = tlv.Value[0];
                        // More than 64 IO modules only flags the result; the out-of-range count
                        // stays in modInfo.
                        if (modInfo.ioModuleNum > 64)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.VERSION_CMD:
                        modInfo.versionInfo = tlv.Value;
                        if (tlv.Value.Length > GlobalVar.VERSION_INFO_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        break;
                    case ModuleBaseInfoCmdType.BYTE_ORDER_CMD:
                        // Clamped the same way as in ModuleConfigInfoParse, so only 0 or 1 is
                        // stored.
                        modInfo.byteOrder = tlv.Value[0];
                        //i don't know how to return , so just let second bit with data valid?
                        if (modInfo.byteOrder > 1)
                        {
                            modInfo.byteOrder = 1;
                        }
                        break;
                    case ModuleBaseInfoCmdType.PARA_INFO_CMD:
                        // An oversized parameter block is flagged and still decoded, so an
                        // exception from ModuleParaDiagAlertParse can follow the flag.
                        if (tlv.Value.Length > GlobalVar.MAX_PARA_DATA_LEN)
                        {
                            ret = ErrNo.DATA_LEN_INVALID;
                        }
                        modInfo.paraInfo = ModuleParaDiagAlertParse(tlv.Value, tlv.Value.Length);
                        break;
                    // Unknown tags are not fatal here; they only set DATA_LEN_INVALID, and the
                    // loop moves on to the next tag.
                    default:
                        ret = ErrNo.DATA_LEN_INVALID;
                        break;
                }
            }

            return ret;
        }
        /// <summary>
        /// 解析模组io信息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="dataLen"></param>
        /// <returns></returns>
        public static List<IOBaseInfo> ModuleIOInfoParse(byte[] buffer, int dataLen)
        {
            // Decodes a run of IO module records from TLVs. A DEVICE_ID tag starts a record,
            // VENDOR_ID and IO_MODULE_SEQ fill it, and PARA_INFO closes it and appends it to the
            // list. The sequence DEVICE_ID, VENDOR_ID, IO_MODULE_SEQ, PARA_INFO, DEVICE_ID,
            // PARA_INFO gives two records, while DEVICE_ID, PARA_INFO, PARA_INFO throws.
            TLVPackage package = new TLVPackage(1);
            List<TLVEntity> moduleTotalInfo = package.Parse(buffer, dataLen);
         
            // Placeholder that collects any fields arriving before the first DEVICE_ID. It is
            // added to the list only if a PARA_INFO tag arrives before any DEVICE_ID.
            IOBaseInfo ioInfo = new IOBaseInfo();
            List<IOBaseInfo> ioInfoList = new List<IOBaseInfo>();
            // 0 while a record is open, 1 after PARA_INFO has closed it. While it is 1, any
            // VENDOR_ID, IO_MODULE_SEQ or PARA_INFO tag throws until the next DEVICE_ID reopens a
            // record.
            int ioInfoComplete = 0 ;//完整性判断
            foreach (TLVEntity tlv in moduleTotalInfo)
            {
                switch ((IOBaseInfoCmdType)tlv.Tag[0])
                {
                    case IOBaseInfoCmdType.DEVICE_ID_CMD:
                        //开始信息
                        ioInfoComplete = 0;
                        // A new instance per record, so filling the next record never changes one
                        // already in the list.
                        ioInfo = new IOBaseInfo();
                        ioInfo.deviceId = tlv.Value;
                        // deviceNameLen is set to the ID length and must not exceed
                        // GlobalVar.MAX_NAME_LEN.
                        ioInfo.deviceNameLen = tlv.Value.Length;
                        if (ioInfo.deviceNameLen > GlobalVar.MAX_NAME_LEN)
                        {
                            throw new ArgumentException("deviceNameLen is invalid");
                        }
                        break;
                    case IOBaseInfoCmdType.VENDOR_ID_CMD:
                        if (tlv.Value.Length > GlobalVar.MAX_NAME_LEN || ioInfoComplete != 0)
                        {
                            throw new ArgumentException("vendorName is invalid");
                        }
                        ioInfo.vendorId = tlv.Value;
                        break;
                    case IOBaseInfoCmdType.IO_MODULE_SEQ_CMD:
                        // The index is stored before it is checked; valid indexes are 0 to 63.
                        ioInfo.moduleIdx = tlv.Value[0];
                        if (ioInfo.moduleIdx >= 64 || ioInfoComplete != 0)
                        {
                            throw new ArgumentException("moduleIdx is invalid");
                        }
                        break;
                    case IOBaseInfoCmdType.PARA_INFO_CMD:
                        if (tlv.Value.Length > GlobalVar.MAX_PARA_DATA_LEN || ioInfoComplete != 0)
                        {
                            throw new ArgumentException("para buf len is invalid");
                        }
                        ioInfo.paraInfo = ModuleParaDiagAlertParse(tlv.Value, tlv.Value.Length);
                        // This is the only place a record is added, so a trailing record without
                        // PARA_INFO is silently dropped.
                        ioInfoList.Add(ioInfo);
                        ioInfoComplete = 1;//强调一个IO信息的完整性，
                        break;
                    default:
                        // Any tag outside the four record tags throws and discards the records
                        // decoded so far.
                        throw new ArgumentException("ModuleIOInfoParse tlv value tag is invalid");
                        
                }
            }

            return ioInfoList;
        }
        /// <summary>
        /// Builds one TLV for each AttributSettingCmdType value from IP_ADDR up to but not
        /// including SETTING_END, in enum order, each with a two-byte length. An enum value in that
        /// range without a case below throws. The source arrays must hold at least 4, 4, 4 and 6
        /// bytes for IP, mask, gateway and MAC, or Array.Copy throws.
        /// </summary>
        public static byte[] ModuleAttributeSettingConstruct(AttributeSettingInfo attrSettingInfo)
        {
            
            List<TLVEntity> attributList = new List<TLVEntity>();
            for (AttributSettingCmdType i = AttributSettingCmdType.IP_ADDR; i < AttributSettingCmdType.SETTING_END; i++)
            {
                TLVEntity tlv = new TLVEntity();
                tlv.Tag = new byte[1];
                tlv.Tag[0] = (byte)i;
                tlv.Length = new byte[2];
                switch (i)
                {
                    case AttributSettingCmdType.IP_ADDR:
                        // The two Length bytes are set before Value is allocated because the
                        // allocation size comes from tlv.LengthValue; setting them in the other
                        // order would size Value from empty Length bytes.
                        tlv.Length[0] = 4;
                        tlv.Length[1] = 0;
                        tlv.Value = new byte[tlv.LengthValue];
                        Array.Copy(attrSettingInfo.ipAddr, 0, tlv.Value, 0, tlv.LengthValue);
                        break;
                    case AttributSettingCmdType.MASK_ADDR:
                        tlv.Length[0] = 4;
                        tlv.Length[1] = 0;
                        tlv.Value = new byte[tlv.LengthValue];
                        Array.Copy(attrSettingInfo.maskAddr, 0, tlv.Value, 0, tlv.LengthValue);
                        break;
                    case AttributSettingCmdType.GATEWAY_ADDR:
                        tlv.Length[0] = 4;
                        tlv.Length[1] = 0;
                        tlv.Value = new byte[tlv.LengthValue];
                        Array.Copy(attrSettingInfo.gatewayAddr, 0, tlv.Value, 0, tlv.LengthValue);
                        break;
                    case AttributSettingCmdType.PORT:
                        tlv.Length[0] = 2;
                        tlv.Length[1] = 0;
                        tlv.Value = new byte[tlv.LengthValue];
                        // The port is written into its 2-byte value with IndianTrans.UShortToLE,
                        // not copied from an array.
                        IndianTrans.UShortToLE(attrSettingInfo.port, tlv.Value);
                        break;
                    case AttributSettingCmdType.MAC_ADDR:
                        tlv.Length[0] = 6;
                        tlv.Length[1] = 0;
                        tlv.Value = new byte[tlv.LengthValue];
                        Array.Copy(attrSettingInfo.macAddr, 0, tlv.Value, 0, tlv.LengthValue);
                        break;
                    default:
                        throw new ArgumentException("attri type is invalid");
                }
                attributList.Add(tlv);
            }

            TLVPackage package = new TLVPackage(1);
            // Packs the entries with TLVPackage(1), the setting the frame-level parsers in this
            // class also use.
            return package.Construct(attributList);
        }
        /// <summary>
        /// Shared first check for coupler replies. It rejects a buffer shorter than the caller's
        /// dataLen, shorter than the 3-byte header, or whose byte 0 is not the expected type; all
        /// three are logged and return CMD_INVALID. The length field in the header is not compared
        /// with dataLen here, so each parser bounds its payload through MsgGetDataLen. A null
        /// buffer throws.
        /// </summary>
        private static ErrNo MsgInputParaCheck(byte[] buffer, int dataLen, TransMsgType type)
        {
            if (buffer.Length < dataLen
                || buffer.Length < 3
                || buffer[0] != (byte)type
                )
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SendDataCheck", type.ToString(), buffer[0].ToString(), dataLen.ToString(), buffer.Length.ToString()));
                return ErrNo.CMD_INVALID;
            } return ErrNo.SUCCESS;
        }


        /// <summary>
        /// Reads the 16-bit little-endian payload length from bytes 1–2: buffer[1] = 0x10 and
        /// buffer[2] = 0x01 give 0x0110 = 272. Built from two bytes, the value can never be
        /// negative, so the only failure is a length above 1024, which is logged and returned as
        /// -2. Callers test for values of zero or below, or for negatives, to catch it.
        /// </summary>
        private static int MsgGetDataLen(byte[] buffer)
        {
            int dataLen = ((buffer[2] << 8) | (buffer[1]));
            if (dataLen < 0 || dataLen > 1024)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedDataLenCheck", dataLen.ToString()));
                return -2;
            } return dataLen;
        }
        /// <summary>
        /// Same rule as MsgGetDataLen but reads bytes 2–3, because switch frames keep the
        /// sub-function in byte 1.
        /// </summary>
        private static int SwitchMsgGetDataLen(byte[] buffer)
        {
            int dataLen = ((buffer[3] << 8) | (buffer[2]));
            if (dataLen < 0 || dataLen > 1024)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedDataLenCheck", dataLen.ToString()));
                return -2;
            }
            return dataLen;
        }
        //构造扫描配置信息
        public static ErrNo ReqScanConfig(byte[] buffer, ref int dataLen)
        {
            // One of the few header-only requests that checks the buffer size first. It writes the
            // type and a zero payload length, so 3 bytes are sent.
            if (buffer.Length < 3)
            {
                return ErrNo.MSG_LEN_INVALID;
            }
            buffer[0] = (byte)TransMsgType.SCAN_CONFIG;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;
            return ErrNo.SUCCESS;
        }
        //解析扫描配置
        public static ErrNo RspScanConfigParse(byte[] buffer, int dataLen, ref CouplerConfigInfo modConfInfo)
        {
            //解析输入检测
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.SCAN_CONFIG);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // Rejects both an empty payload and the -2 returned for lengths above 1024.
            if (msgDataLen <= 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            // The payload is copied out of the frame starting after the 3-byte header. If the
            // length field exceeds what the buffer holds, Array.Copy throws.
            byte[] dataBuf = new byte[msgDataLen];
            Array.Copy(buffer, 3, dataBuf, 0, msgDataLen);
            // Exceptions from ModuleConfigInfoParse are not caught, so malformed content throws
            // out of this method instead of returning an ErrNo.
            modConfInfo = ModuleConfigInfoParse(dataBuf, msgDataLen);

            return ErrNo.SUCCESS;
        }
        //构造获取模组配置信息 
        public static ErrNo ReqGetCouplerInfo(byte[] buffer, ref int dataLen)
        {
            // Same 3-byte header-only frame as ReqScanConfig, differing only in the type code.
            if (buffer.Length < 3)
            {
                return ErrNo.MSG_LEN_INVALID;
            }
            buffer[0] = (byte)TransMsgType.GET_COUPLER_INFO;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;
            return ErrNo.SUCCESS;
        }
        //解析 获取模组配置信息
        public static ErrNo RspGetCouplerInfoParse(byte[] buffer, int dataLen, ref CouplerConfigInfo modConfInfo)
        {
          
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.GET_COUPLER_INFO);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            // Decoded the same way as the scan-config reply, including the uncaught exceptions
            // from ModuleConfigInfoParse.
            if (msgDataLen <= 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] dataBuf = new byte[msgDataLen];
            Array.Copy(buffer, 3, dataBuf, 0, msgDataLen);
            modConfInfo = ModuleConfigInfoParse(dataBuf, msgDataLen);
            return ErrNo.SUCCESS;
        }
        //构造获取模组io列表
        public static ErrNo ReqGetIOModuleInfo(byte[] buffer, ref int dataLen, int moduleIdx)
        {
            // The payload length is 1: the single byte is the module index, truncated to a byte.
            // The buffer is not checked and must hold 4 bytes.
            buffer[0] = (byte)TransMsgType.GET_IO_MODULE_INFO;
            buffer[1] = 1;
            buffer[2] = 0;
            buffer[3] = (byte)moduleIdx;
            dataLen = 4;
            return ErrNo.SUCCESS;
        }

        //解析 get模组对应io列表
        public static ErrNo RspGetIOModuleInfoParse(byte[] buffer, int dataLen,    ref int moduleIdxBegin, ref int moduleIdxEnd, ref List<IOBaseInfo> IOInfoList)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.GET_IO_MODULE_INFO);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // The payload needs more than the two index bytes: byte 3 is the first module index,
            // byte 4 the last, and the IO records follow from byte 5.
            if (msgDataLen <= 2)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            moduleIdxBegin = buffer[3];
            moduleIdxEnd = buffer[4];
            // A zero in either index returns SUCCESS with IOInfoList untouched, so the caller sees
            // whatever list it passed in.
            if(moduleIdxBegin == 0 || moduleIdxEnd  == 0)
            {
                return ErrNo.SUCCESS;
            }
            // Drops the two index bytes: a payload length of 40 leaves 38 bytes of IO records
            // copied from offset 5. Exceptions from ModuleIOInfoParse are not caught here.
            msgDataLen = msgDataLen - 2;
            byte[] dataBuf = new byte[msgDataLen];
            Array.Copy(buffer, 5, dataBuf, 0, msgDataLen);
            IOInfoList = ModuleIOInfoParse(dataBuf, msgDataLen);

            if (IOInfoList == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_7"));
                return ErrNo.SUCCESS;
            }

            return ErrNo.SUCCESS;
        }
        //构造设置模组参数
        public static ErrNo ReqSetIOModulePara(byte[] buffer, ref int dataLen, int moduleIdx, ParaDiagAlertInfo[] paraInfo, int paraNum)
        {
           
            // Layout: type, 2-byte length, module index at byte 3, parameter TLVs from byte 4.
            // Bytes 1–2 are filled last, once the TLV size is known. The buffer is not
            // size-checked.
            buffer[0] = (byte)TransMsgType.SET_IO_MODULE_PARA;
            buffer[3] = (byte)moduleIdx;
            // With no parameters, this returns an empty array and the payload is only the index
            // byte. Unsupported value lengths throw.
            byte[] paraBuf = ModuleParaDiagAlertConstruct(paraInfo, paraNum);
            Array.Copy(paraBuf, 0, buffer, 4, paraBuf.Length);
            byte[] tmp = new byte[2];
            // The length field counts the index byte plus the TLV bytes: 10 TLV bytes give a
            // length of 11 and a dataLen of 14.
            IndianTrans.UShortToLE((ushort)(1 + paraBuf.Length), tmp); //1是为了对应上
            Array.Copy(tmp, 0, buffer, 1, tmp.Length);
            dataLen = paraBuf.Length + 4;
            return ErrNo.SUCCESS;
        }
        //解析 设置模组参数应答
        public static ErrNo RspSetIOModuleParaParse(byte[] buffer, int dataLen, ref int moduleIdx, ref int status)
        {
            
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.SET_IO_MODULE_PARA);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            // Needs at least two payload bytes: the module index at byte 3 and the status at byte
            // 4. Unlike the attribute-setting reply, the index is not range-checked.
            if (msgDataLen <= 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            moduleIdx = buffer[3];
            status = buffer[4];

            return ErrNo.SUCCESS;
        }
        //构造开始/停止调试
        public static ErrNo ReqDebugTakeOver(byte[] buffer, ref int dataLen, CouplerDebugMode mode)
        {
          
            // The one-byte payload is the CouplerDebugMode value, so the frame is 4 bytes.
            buffer[0] = (byte)TransMsgType.START_DEBUG_TAKEOVER;
            buffer[1] = 1;
            buffer[2] = 0;
            buffer[3] = (byte)mode;
            dataLen = 4;
            return ErrNo.SUCCESS;
        }

        //解析 开始/停止调试 应答
        public static ErrNo RspDebugTakeOverParse(byte[] buffer, int dataLen, ref int status)
        {
           
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.START_DEBUG_TAKEOVER);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            // The `< 1` test rejects both an empty payload and the -2 overflow code. The status is
            // the first payload byte.
            if (msgDataLen < 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            status = buffer[3];

            return ErrNo.SUCCESS;
        }
        //构造检测 检测新增挂载IO 因为这个命令不需要校验，直接遍
        public static ErrNo ReqGetXBusStatusOfCoupler(byte[] buffer, ref int dataLen)
        {

            // Header-only request with a zero payload length, 3 bytes in all.
            buffer[0] = (byte)TransMsgType.DET_XBUS_OP;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;
            return ErrNo.SUCCESS;
        }

        //检测 检测新增挂载IO
        //应答返回0 表示不需要刷新耦合器， 1表示需要刷新
        //这里需要验证校验 
        public static ErrNo RspGetXBusStatusOfCoupler(byte[] buffer, int dataLen, ref int status)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.DET_XBUS_OP);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // At least one payload byte is needed for the status read from byte 3.
            if (msgDataLen < 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            status = buffer[3];

            return ErrNo.SUCCESS;
        }
        //构造上传转义数据  只传长度过来，我在外面分片
        public static ErrNo ReqUploadData(byte[] buffer, ref int dataLen)
        {
            // Header-only request with a zero payload length; the reply carries the data.
            buffer[0] = (byte)TransMsgType.UPLOAD_DATA_TRANS;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;

            return ErrNo.SUCCESS;
        }

        //解析 上传转义数据应答  这里需要验证校验 
        public static ErrNo RspUploadDataParse(byte[] buffer, int dataLen, ref int dataSegIdx, ref int dataSegLen)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.UPLOAD_DATA_TRANS);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // An empty payload is rejected here, while RspGetDownloadDataParse accepts one.
            if (msgDataLen <= 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            

            // No data is copied: the caller gets the offset 3 and the payload length and reads the
            // bytes from its own buffer. The method does not check that the buffer holds that many
            // bytes.
            dataSegIdx = 3;
            dataSegLen = msgDataLen;

            return ErrNo.SUCCESS;
        }

        //构造下载转义数据 
        public static ErrNo ReqDownloadData(byte[] buffer, ref int dataLen, byte[] downloadData, int downloadDataLen)
        {
           
            // The length field is downloadDataLen cast to 16 bits, the data follows from byte 3,
            // and 3 + downloadDataLen bytes are sent. The buffer must hold that many; nothing here
            // checks it.
            buffer[0] = (byte)TransMsgType.DOWNLOAD_DATA_TRANS;
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)downloadDataLen, tmp);
            Array.Copy(tmp, 0, buffer, 1, tmp.Length);
            Array.Copy(downloadData, 0, buffer, 3, downloadDataLen);
            dataLen = downloadDataLen + 3;

            return ErrNo.SUCCESS;
        }
        //解析 下载转义数据应答  这里需要验证校验   0结尾
        public static ErrNo RspDownloadDataParse(byte[] buffer, int dataLen)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.DOWNLOAD_DATA_TRANS);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // The acknowledgement must have an empty payload; any nonzero length, including the -2
            // overflow code, is rejected.
            if (msgDataLen != 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            return ErrNo.SUCCESS;
        }

        //构造 开始故障诊断 转义数据
        public static ErrNo ReqDiagMsg(byte[] buffer, ref int dataLen, int moduleIdx)
        {
           
            // The one-byte payload is the module index to diagnose.
            buffer[0] = (byte)TransMsgType.START_DIAG;
            buffer[1] = 1;
            buffer[2] = 0;
            buffer[3] = (byte)moduleIdx;
            dataLen = 4;
            return ErrNo.SUCCESS;
        }

        //解析 故障诊断 返回
        public static ErrNo RspDiagMsgParse(byte[] buffer, int dataLen, ref int moduleIdx, ref ParaDiagAlertInfo[] paraInfo, ref int paraInfoNum)
        {
          
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.START_DIAG);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // A payload of 0 or 1 byte returns SUCCESS without setting moduleIdx, paraInfo or
            // paraInfoNum, so the caller keeps its previous values.
            if (msgDataLen == 1 || msgDataLen == 0)
            {
                return ErrNo.SUCCESS;
            }
            else if (msgDataLen < 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            // Drops the module index byte: a payload of 13 leaves 12 bytes of parameter TLVs
            // copied from offset 4.
            msgDataLen--;
            moduleIdx = buffer[3];
            // The index is checked before any parameter parsing; only 0 to 63 are accepted.
            if (!(moduleIdx < 64))
            {
                return ErrNo.MODULE_IDX_INVALID;
            }
            byte[] dataBuf = new byte[msgDataLen];
            Array.Copy(buffer, 4, dataBuf, 0, msgDataLen);
            // Exceptions from ModuleParaDiagAlertParse are not caught; on success both outputs
            // come from the same decoded array.
            ParaDiagAlertInfo[] paraInfoDesTmp = ModuleParaDiagAlertParse(dataBuf, dataBuf.Length);
            paraInfo = paraInfoDesTmp;
            paraInfoNum = paraInfoDesTmp.Length;

            return ErrNo.SUCCESS;
        }

        //构造 模组升级发送数据 转义数据
        public static ErrNo ReqFirmwareUpgrade(byte[] buffer, ref int dataLen, int moduleIdx, int totalPkgNum, int curPkgIdx, byte[] pkgData, int pkgDataLen)
        {
            // Payload size is the chunk plus 1 index byte, 2 bytes of total packet count and 2
            // bytes of current packet index: a 256-byte chunk gives 261, so the frame is 264
            // bytes.
            int value = (pkgDataLen + 1 + 2 + 2);
            // Capacity is checked before anything is written, so a short buffer is left unchanged.
            if (buffer.Length < (value + 3))
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReqUpgradeCheckLen", value.ToString(), buffer.Length.ToString()));
                
                return ErrNo.DATA_LEN_INVALID;
            }
            buffer[0] = (byte)TransMsgType.FIRMWARE_UPGRADE;

            byte[] tmp = new byte[2];
            // Writes the same payload length as value into bytes 1–2.
            IndianTrans.UShortToLE((ushort)(pkgDataLen + 1 + 2 + 2), tmp);
            Array.Copy(tmp, 0, buffer, 1, tmp.Length);
            buffer[3] = (byte)moduleIdx;
            // Total and current packet numbers go into bytes 4–5 and 6–7 as 16-bit fields, and the
            // chunk follows from byte 8. Values above 65535 are cut to their low 16 bits by the
            // cast.
            IndianTrans.UShortToLE((ushort)(totalPkgNum), tmp);
            Array.Copy(tmp, 0, buffer, 4, tmp.Length);
            IndianTrans.UShortToLE((ushort)(curPkgIdx), tmp);
            Array.Copy(tmp, 0, buffer, 6, tmp.Length);
            Array.Copy(pkgData, 0, buffer, 8, pkgDataLen);
            dataLen = value + 3;

            return ErrNo.SUCCESS;
        }

        //解析 模组升级 回复
        public static ErrNo RspFirmwareUpgradeParse(byte[] buffer, int dataLen, ref int moduleIdx, ref int curPkgNum)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.FIRMWARE_UPGRADE);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // The reply payload must be exactly 3 bytes: the module index at byte 3 and a 2-byte
            // packet number at bytes 4–5.
            if (msgDataLen != (1 + 2))
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            moduleIdx = buffer[3];
            if (!(moduleIdx < 64))
            {
                return ErrNo.MODULE_IDX_INVALID;
            }

            byte[] curPkgIdxBuffer = new byte[2];
            Array.Copy(buffer, 4, curPkgIdxBuffer, 0, curPkgIdxBuffer.Length);
            // The packet number the coupler reports; despite the output's name, it is read from
            // the same 2-byte field the request uses for the current index.
            curPkgNum = IndianTrans.LEToUShort(curPkgIdxBuffer);

            return ErrNo.SUCCESS;
        }

        //解析 告警信息 返回
        public static ErrNo RspWarnMsgParse(byte[] buffer, ref int moduleIdx)
        {
            // Takes no dataLen, so MsgInputParaCheck is skipped and only the type byte is checked.
            // The buffer must hold the header and the whole payload, or indexing and Array.Copy
            // throw.
            if (buffer[0] != (byte)TransMsgType.WARNING_MSG)
            {
                return ErrNo.CMD_INVALID;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // More than 2 payload bytes are needed: the module index at byte 3 and one more byte
            // at byte 4 come before the TLVs.
            if (msgDataLen <= 2)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            // Skips both leading bytes: a payload of 10 leaves 8 bytes of TLVs copied from offset
            // 5.
            msgDataLen = msgDataLen - 1 - 1;
            moduleIdx = buffer[3];
            if (!(moduleIdx < 64))
            {
                return ErrNo.MODULE_IDX_INVALID;
            }
            byte[] dataBuf = new byte[msgDataLen];
            int index = 5;
            Array.Copy(buffer, index, dataBuf, 0, msgDataLen);
            ParaDiagAlertInfo[] paraInfoDesTmp = ModuleParaDiagAlertParse(dataBuf, dataBuf.Length);
            // The decoded parameters only decide the result: zero entries return PARA_LEN_INVALID,
            // and the entries themselves are not handed back.
            if (paraInfoDesTmp.Length == 0)
            {
                return ErrNo.PARA_LEN_INVALID;
            }

            return ErrNo.SUCCESS;
        }

        //发送告警消息
        public static ErrNo ReqWarnMsg(byte[] buffer, ref int dataLen)
        {
            // Header-only frame with a zero payload length, 3 bytes in all.
            buffer[0] = (byte)TransMsgType.WARNING_MSG;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Same layout as ReqSetIOModulePara: module index at byte 3, attribute TLVs from byte 4,
        /// and a length field of 1 plus the TLV bytes. If the attributes encode to N bytes, dataLen
        /// is N + 4. The buffer is not size-checked.
        /// </summary>
        public static ErrNo ReqAttributeSetting(byte[] buffer, ref int dataLen, int moduleIdx, AttributeSettingInfo attrSettingInfo)
        {
          
            buffer[0] = (byte)TransMsgType.ATTRIBUTE_SETTING;
            buffer[3] = (byte)moduleIdx;
            byte[] paraBuf = ModuleAttributeSettingConstruct(attrSettingInfo);
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)(1 + paraBuf.Length), tmp);   //1是为了对应上
            Array.Copy(tmp, 0, buffer, 1, tmp.Length);
            Array.Copy(paraBuf, 0, buffer, 4, paraBuf.Length);
            dataLen = paraBuf.Length + 4;
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Needs at least two payload bytes. The module index at byte 3 must be below 64, and the
        /// status follows at byte 4.
        /// </summary>
        public static ErrNo RspAttributeSettingParse(byte[] buffer, int dataLen, ref int moduleIdx, ref int status)
        {
           
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.ATTRIBUTE_SETTING);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            if (msgDataLen <= 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            moduleIdx = buffer[3];
            if (!(moduleIdx < 64))
            {
                return ErrNo.MODULE_IDX_INVALID;
            }
            status = buffer[4];
            return ErrNo.SUCCESS;
        }

        //构造获取模组C值
        public static ErrNo ReqGetDownloadData(byte[] buffer, ref int dataLen)
        {
            // Header-only frame; the coupler replies with the data.
            buffer[0] = (byte)TransMsgType.DOWNLOAD_DATA_GET;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;

            return ErrNo.SUCCESS;
        }

        //解析 获取模组c值
        public static ErrNo RspGetDownloadDataParse(byte[] buffer, int dataLen, ref int dataSegIdx, ref int dataSegLen)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.DOWNLOAD_DATA_GET);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            // Only the -2 overflow code is rejected, so an empty payload returns SUCCESS with
            // dataSegLen 0.
            if (msgDataLen < 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            // Like RspUploadDataParse, this returns only the offset and length; the caller reads
            // the data from its own buffer.
            dataSegIdx = 3;
            dataSegLen = msgDataLen;

            return ErrNo.SUCCESS;
        }

        //构造保存IO模板
        public static ErrNo ReqSaveIOMudulesInfo(byte[] buffer, List<byte[]> ioDeviceList, ref int dataLen)
        {
            
            buffer[0] = (byte)TransMsgType.SAVE_IOMODULES_INFO;
            buffer[1] = 0;
            buffer[2] = 0;
            // The count is stored as one byte, so a list above 255 entries wraps. Each entry must
            // have at least 4 bytes, and only its first 4 are copied.
            buffer[3] = (byte)ioDeviceList.Count; 
            for (int i=0;i< ioDeviceList.Count;i++)
            {
                Array.Copy(ioDeviceList[i], 0, buffer, 4 + i * 4, 4);
            }
            // Three IDs give a dataLen of 16 and a length field of 13: the count byte plus 12 ID
            // bytes.
            dataLen = 4 + ioDeviceList.Count * 4;
            //补上长度
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)(1 + ioDeviceList.Count * 4), tmp);   //1是为了对应上
            Array.Copy(tmp, 0, buffer, 1, tmp.Length);

            return ErrNo.SUCCESS;
        }

        //解析 保存IO模板应答 
        public static ErrNo RspSaveIOMudulesInfoParse(byte[] buffer, int dataLen, ref int success)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.SAVE_IOMODULES_INFO);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            if (msgDataLen < 0)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            success = buffer[3];


            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Writes a count byte at byte 3 and then the nodes back to back, each with its own length.
        /// Nodes of 5 and 7 bytes give a length field of 13 and a dataLen of 16. The count wraps
        /// above 255, and the buffer is not size-checked.
        /// </summary>
        public static ErrNo ReqSaveXBFTopology(byte[] buffer, List<byte[]> nodeInfoList, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SAVE_XBF_TOPOLOGY;
            buffer[1] = 0;
            buffer[2] = 0;
            buffer[3] = (byte)nodeInfoList.Count;
            int index = 4;
            for (int i = 0; i < nodeInfoList.Count; i++)
            {
                Array.Copy(nodeInfoList[i], 0, buffer, index, nodeInfoList[i].Length);
                index = index + nodeInfoList[i].Length;
            }
            //补上长度
            int bufferLen = 1 + nodeInfoList.Sum(x => x.Length);
            dataLen = 3 + bufferLen;
            byte[] tmpLen = new byte[2];
            IndianTrans.UShortToLE((ushort)bufferLen, tmpLen);
            Array.Copy(tmpLen, 0, buffer, 1, tmpLen.Length);
            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Takes an already serialized node list and its count. A null or empty list gives a
        /// payload of only the count byte: length field 1, dataLen 4.
        /// </summary>
        public static ErrNo ReqSaveXBFTopologyNew(byte[] buffer, byte XBFTopologyCount,byte[] nodeListBytes, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SAVE_XBF_TOPOLOGY;
            buffer[1] = 0;
            buffer[2] = 0;
            buffer[3] = XBFTopologyCount;
            if (nodeListBytes != null && nodeListBytes.Length != 0) {
                Array.Copy(nodeListBytes, 0, buffer, 4, nodeListBytes.Length);
            }
            int nodeListLen = nodeListBytes != null ? nodeListBytes.Length : 0;
            dataLen = 4 + nodeListLen;
            //补上长度
            int bufferLen = 1 + nodeListLen;
            byte[] tmpLen = new byte[2];
            IndianTrans.UShortToLE((ushort)bufferLen, tmpLen);
            Array.Copy(tmpLen, 0, buffer, 1, tmpLen.Length);
            return ErrNo.SUCCESS;
        }

        public static ErrNo RspSaveXBFTopologyParse(byte[] buffer, int dataLen, ref int success)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.SAVE_XBF_TOPOLOGY);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析

            int msgDataLen = MsgGetDataLen(buffer);
            // At least one payload byte is needed for the result read from byte 3.
            if (msgDataLen < 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            success = buffer[3];


            return ErrNo.SUCCESS;
        }

        //重启耦合器
        public static ErrNo ReqRebootCoupler(byte[] buffer, ref int dataLen)
        {
            // The payload is fixed: length 4, then four 'u' bytes, 7 bytes in all.
            buffer[0] = (byte)TransMsgType.REBOOT_COUPLER;
            buffer[1] = 4;
            buffer[2] = 0;
            buffer[3] = (byte)'u';
            buffer[4] = (byte)'u';
            buffer[5] = (byte)'u';
            buffer[6] = (byte)'u';
            dataLen = 7;

            return ErrNo.SUCCESS;
        }

        //重启耦合器返回结果
        public static ErrNo RspRebootCouplerParse(byte[] buffer, int dataLen, ref int status)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.REBOOT_COUPLER);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            int msgDataLen = MsgGetDataLen(buffer);
            // At least one payload byte is needed for the status read from byte 3.
            if (msgDataLen < 1)
            {
                return ErrNo.DATA_LEN_INVALID;
            }
            status = buffer[3];


            return ErrNo.SUCCESS;
        }

        //发送拓扑图获取命令
        public static ErrNo ReqGetTopologyOfXBF(byte[] buffer, ref int dataLen)
        {
            // Header-only request with a zero payload length, 3 bytes in all.
            buffer[0] = (byte)TransMsgType.GET_XBF_TOPOLOGY;
            buffer[1] = 0;
            buffer[2] = 0;
            dataLen = 3;

            return ErrNo.SUCCESS;
        }

        //解析拓扑图信息
        public static ErrNo RspGetTopologyOfXBF(int ioModuleCountOfXbus, byte[] buffer, int dataLen,ref TopologyConvertedInfo topologyInfo)
        {
            ErrNo ret = MsgInputParaCheck(buffer, dataLen, TransMsgType.GET_XBF_TOPOLOGY);
            if (ret != ErrNo.SUCCESS)
            {
                return ret;
            }
            //解析
            ushort msgDataLen = BitConverter.ToUInt16(buffer, 1);
            // Reads the length with BitConverter instead of MsgGetDataLen, so there is no 1024 cap
            // and the byte order follows the machine. As an unsigned value it fails this test only
            // when it is 0.
            if (msgDataLen <= 0)
            {
                return ErrNo.NO_VALID_ADTA;
            }

            // The buffer must hold 3 + msgDataLen bytes, or Array.Copy throws. The
            // ArgumentException from TopologyOfXBFParse for an unknown tag is not caught here
            // either.
            byte[] dataBuf = new byte[msgDataLen];
            Array.Copy(buffer, 3, dataBuf, 0, msgDataLen);
            Topology topolog = TopologyOfXBFParse(dataBuf, msgDataLen);
            if (topolog == null)
            {
                return ErrNo.PARSE_ERROR;
            }

          
            // The IO module count from the caller is passed with the parsed topology; a null
            // conversion result is reported as CONVERT_ERROR.
            topologyInfo = TopologyConverterUtil.ConvertTopologyObject(ioModuleCountOfXbus, topolog);
            if (topologyInfo == null)
            {
                return ErrNo.CONVERT_ERROR;
            }

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Decodes a topology payload with TLVPackage(1). The current and history tags each carry a
        /// node blob handed to Node.Parse, and any other tag throws ArgumentException. Exceptions
        /// are rethrown to the caller.
        /// </summary>
        public static Topology TopologyOfXBFParse(byte[] dataBuf, int dataLen)
        {
            try
            {
                // Both lists start null, so a missing or empty tag leaves its list null for the
                // caller to handle.
                Topology topology = new Topology
                {
                    CurrentNodes = null,
                    HistoryNodes = null
                };

                TLVPackage package = new TLVPackage(1);
                List<TLVEntity> topologyInfo = package.Parse(dataBuf, dataLen);

                foreach (TLVEntity tlv in topologyInfo)
                {
                    switch ((TopologyOfXBFCmdType)tlv.Tag[0])
                    {
                        case TopologyOfXBFCmdType.TOPOLOGY_CURRENT_CMD:
                            if (tlv.Value.Length != 0)
                            {
                                topology.CurrentNodes = IOConfigTool.model.coupler.Node.Parse(tlv.Value);
                            }
                            break;
                        case TopologyOfXBFCmdType.TOPOLOGY_HISTORY_CMD:
                            if (tlv.Value.Length != 0)
                            {
                                topology.HistoryNodes = IOConfigTool.model.coupler.Node.Parse(tlv.Value);
                            }
                            break;
                        default:
                            throw new ArgumentException(TranslationManagerUtil.GenerateLog("InvalidFunctionNum"));
                    }
                }
                return topology;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Switch frames count the bytes from byte 4 on in bytes 2–3, so dataLen is 4 + msgLen.
        /// Here msgLen is fixed at 5: the four location bytes at 4–7 plus one zeroed byte at 8,
        /// giving a dataLen of 9. The buffer is not size-checked.
        /// </summary>
        public static ErrNo ReqSwitchConnectionStatus(byte[] buffer, SwitchLocationInfo location, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;
            buffer[1] = (byte)SwitchSubFunc.CONNECTION_STATUS;

            // 固定值
            int msgLen = 5;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入兼容TLV消息长度
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            // 交换机级联状态报文
            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;
            Array.Clear(buffer, 8, 1);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// The reply must be exactly 4 bytes, the type, the sub-function and a 2-byte error code,
        /// or MSG_LEN_INVALID is returned. errorCode is set even when nonzero, so the caller gets
        /// the code with PARSE_ERROR. The buffer itself is not length-checked.
        /// </summary>
        public static ErrNo RspSwitchConnectionStatusParse(byte[] buffer, int dataLen, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.CONNECTION_STATUS)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 4)
            {
                return ErrNo.MSG_LEN_INVALID;
            }

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 2, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// Layout after the location: total packets at 8–9, current packet at 10–11, chunk length
        /// at 12–13 and the chunk from 14. The packet counters are single bytes widened to 16 bits.
        /// msgLen is 10 plus the chunk: a 200-byte chunk gives msgLen 210 and dataLen 214, and no
        /// chunk gives dataLen 14.
        /// </summary>
        public static ErrNo ReqSetCompatibleNodeDeviceCContent(byte[] buffer, CouplerDTO.SwitchLocationInfo location, byte totalPackets, byte currentPacket, byte[] packetData, int packetDataLen, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;
            buffer[1] = (byte)SwitchSubFunc.DEVICE_C_CONTENT;

            // 交换机兼容节点设备C内容传输
            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;

            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE(totalPackets, tmp);
            Array.Copy(tmp, 0, buffer, 8, 2);
            IndianTrans.UShortToLE(currentPacket, tmp);
            Array.Copy(tmp, 0, buffer, 10, 2);
            IndianTrans.UShortToLE((ushort)packetDataLen, tmp);
            Array.Copy(tmp, 0, buffer, 12, 2);
            if (packetData != null && packetDataLen > 0)
            {
                Array.Copy(packetData, 0, buffer, 14, packetDataLen);
            }

            // 固定值
            int msgLen = 14 + packetDataLen - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入原始C内容长度
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// The reply must be exactly 6 bytes: the received packet number at 2–3 and the error code
        /// at 4–5. Both outputs are set before the error code decides the result.
        /// </summary>
        public static ErrNo RspSetCompatibleNodeDeviceCContentParse(byte[] buffer, int dataLen, ref ushort receivedPacket, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.DEVICE_C_CONTENT)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 6)
            {
                return ErrNo.MSG_LEN_INVALID;
            }

            byte[] receivedPacketBuffer = new byte[2];
            Array.Copy(buffer, 2, receivedPacketBuffer, 0, 2);
            receivedPacket = IndianTrans.LEToUShort(receivedPacketBuffer);

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 4, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// After the location, byte 8 holds the rate parameter ID cut to one byte, bytes 9–10 the
        /// mapping TLV length, and the TLVs start at 11. msgLen is 7 plus the TLV bytes: 12 bytes
        /// give msgLen 19 and dataLen 23, and an empty mapping list gives dataLen 11.
        /// </summary>
        public static ErrNo ReqSwitchBaudrateMapping(byte[] buffer, CouplerDTO.SwitchLocationInfo location, int compatibleNodeRateParamId, List<BaudrateMappingDTO> baudrateMappings, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;           
            buffer[1] = (byte)SwitchSubFunc.BAUDRATE_MAPPING;

            // 协议转换波特率映射消息
            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;
            // 波特率映射
            buffer[8] = (byte)compatibleNodeRateParamId;
            // 通用TLV
            byte[] compatibleTLV = GetBaudrateMappingTLV(baudrateMappings);
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)compatibleTLV.Length, tmp);
            Array.Copy(tmp, 0, buffer, 9, 2);               
            Array.Copy(compatibleTLV, 0, buffer, 11, compatibleTLV.Length);

            // 固定值
            int msgLen = 11 + compatibleTLV.Length - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入原始C内容长度
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Same 4-byte error-code reply as the connection-status reply, with MSG_LEN_INVALID for a
        /// wrong length.
        /// </summary>
        public static ErrNo RspSwitchBaudrateMappingParse(byte[] buffer, int dataLen, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.BAUDRATE_MAPPING)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 4)
            {
                return ErrNo.MSG_LEN_INVALID;
            }

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 2, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// One TLV per mapping, with the ParamID byte as tag. The length byte comes from
        /// BaudrateInfoLen while the value comes from BaudrateInfo.ToBytes(), so BaudrateInfoLen
        /// has to match that byte count for each tag's length to describe its value. A null or
        /// empty list gives an empty block.
        /// </summary>
        private static byte[] GetBaudrateMappingTLV(List<BaudrateMappingDTO> baudrateMappings)
        {
            if (baudrateMappings == null || baudrateMappings.Count == 0)
            {
                return new byte[0];
            }

            List<TLVEntity> baudrateMappingList = new List<TLVEntity>();
            for (int i = 0; i < baudrateMappings.Count; i++)
            {
                TLVEntity tlv = new TLVEntity();
                tlv.Tag = new byte[1];
                tlv.Tag[0] = (byte)baudrateMappings[i].ParamID;
                tlv.Length = new byte[1];
                tlv.Length[0] = (byte)baudrateMappings[i].BaudrateInfoLen;
                tlv.Value = new byte[baudrateMappings[i].BaudrateInfoLen];
                tlv.Value = baudrateMappings[i].BaudrateInfo.ToBytes();

                baudrateMappingList.Add(tlv);
            }
            TLVPackage package = new TLVPackage();
            return package.Construct(baudrateMappingList);
        }

        /// <summary>
        /// After the location, bytes 8–9 hold the length of the parameter TLV block and the block
        /// starts at 10. msgLen is 6 plus the block: a 9-byte block gives msgLen 15 and dataLen 19.
        /// ModuleParaDiagAlertConstruct throws for a null array or an unsupported value length.
        /// </summary>
        public static ErrNo ReqSwitchPortInitConfig(byte[] buffer, CouplerDTO.SwitchLocationInfo location, ParaDiagAlertInfo[] paraInfo, int paraNum, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;           
            buffer[1] = (byte)SwitchSubFunc.PORT_INIT_CONFIG;

            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;
            
            Array.Clear(buffer, 8, 1);

            // 信息参数起始地址
            byte[] paraBuf = ModuleParaDiagAlertConstruct(paraInfo, paraNum);
            ushort paraBufLength = (ushort)(paraBuf != null ? paraBuf.Length : 0);

            // 端口初始化参数长度
            byte[] lenBuf = new byte[2];
            IndianTrans.UShortToLE(paraBufLength, lenBuf);
            Array.Copy(lenBuf, 0, buffer, 8, 2);

            if (paraBuf != null && paraBuf.Length != 0)
            {
                Array.Copy(paraBuf, 0, buffer, 10, paraBuf.Length);
            }

            // 固定值
            int msgLen = 10 + paraBufLength - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入兼容TLV消息长度
            IndianTrans.UShortToLE((ushort)msgLen, lenBuf);
            Array.Copy(lenBuf, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Same 4-byte error-code reply, except that a wrong length returns DATA_LEN_INVALID
        /// instead of the MSG_LEN_INVALID used by the connection-status and baud-rate replies.
        /// </summary>
        public static ErrNo RspSwitchPortInitConfigParse(byte[] buffer, int dataLen, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.PORT_INIT_CONFIG)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 4)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 2, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// Same arithmetic as the baud-rate mapping request: packet info byte at 8, TLV length at
        /// 9–10, TLVs from 11, msgLen 7 plus the TLV bytes. An empty configuration list gives
        /// dataLen 11.
        /// </summary>
        public static ErrNo ReqSwitchPortCommConfig(byte[] buffer, CouplerDTO.SwitchLocationInfo location, byte curpkgInfo, List<NodePortCommConfigDTO> nodePortCommConfigDTOs, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;           
            buffer[1] = (byte)SwitchSubFunc.PORT_COMM_CONFIG;

            // 端口参数设置    
            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;
            // 端口分包信息
            buffer[8] = curpkgInfo;
            // 通用TLV
            byte[] compatibleTLV = GetNodePortCommConfigTLV(nodePortCommConfigDTOs);
            ushort commTLVLength = (ushort)(compatibleTLV != null ? compatibleTLV.Length : 0);
            // 端口配置参数长度
            byte[] lenBuf = new byte[2];
            IndianTrans.UShortToLE(commTLVLength, lenBuf);
            Array.Copy(lenBuf, 0, buffer, 9, 2);
            if (compatibleTLV != null && compatibleTLV.Length != 0)
            {
                Array.Copy(compatibleTLV, 0, buffer, 11, compatibleTLV.Length);
            }

            // 固定值
            int msgLen = 11 + commTLVLength - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入兼容TLV消息长度
            IndianTrans.UShortToLE((ushort)msgLen, lenBuf);
            Array.Copy(lenBuf, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Same 4-byte error-code reply, with DATA_LEN_INVALID for a wrong length.
        /// </summary>
        public static ErrNo RspSwitchPortCommConfigParse(byte[] buffer, int dataLen, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.PORT_COMM_CONFIG)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 4)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 2, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// Builds the TLVs the same way as GetBaudrateMappingTLV, with nodePortCommConfigLen as the
        /// declared length and the bytes of nodePortCommConfig as the value.
        /// </summary>
        private static byte[] GetNodePortCommConfigTLV(List<NodePortCommConfigDTO> nodePortCommConfigDTOs)
        {
            if (nodePortCommConfigDTOs == null || nodePortCommConfigDTOs.Count == 0)
            {
                return new byte[0];
            }

            List<TLVEntity> nodePortCommConfigList = new List<TLVEntity>();
            for (int i = 0; i < nodePortCommConfigDTOs.Count; i++)
            {
                TLVEntity tlv = new TLVEntity();
                tlv.Tag = new byte[1];
                tlv.Tag[0] = (byte)nodePortCommConfigDTOs[i].ParamID;
                tlv.Length = new byte[1];
                tlv.Length[0] = (byte)nodePortCommConfigDTOs[i].nodePortCommConfigLen;
                tlv.Value = new byte[nodePortCommConfigDTOs[i].nodePortCommConfigLen];
                tlv.Value = nodePortCommConfigDTOs[i].nodePortCommConfig.ToBytes();

                nodePortCommConfigList.Add(tlv);
            }
            TLVPackage package = new TLVPackage();
            return package.Construct(nodePortCommConfigList);
        }

        /// <summary>
        /// Same layout and arithmetic as the device C content request, except that the packet
        /// counters are ints, cut to their low 16 bits.
        /// </summary>
        public static ErrNo ReqSwitchBigFileTransfer(byte[] buffer, CouplerDTO.SwitchLocationInfo location, int totalPackets, int currentPacket, byte[] packetData, int packetDataLen, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;          
            buffer[1] = (byte)SwitchSubFunc.BIG_FILE_TRANSFER;

            // 交换机文件传输    
            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = location.TargetPortNum;

            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)totalPackets, tmp);
            Array.Copy(tmp, 0, buffer, 8, 2);
            IndianTrans.UShortToLE((ushort)currentPacket, tmp);
            Array.Copy(tmp, 0, buffer, 10, 2);
            IndianTrans.UShortToLE((ushort)packetDataLen, tmp);
            Array.Copy(tmp, 0, buffer, 12, 2);
            if (packetData != null && packetDataLen > 0)
            {
                Array.Copy(packetData, 0, buffer, 14, packetDataLen);
            }

            // 固定值
            int msgLen = 14 + packetDataLen - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入原始C内容长度
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// The reply must be exactly 6 bytes: the received packet at 2–3 and the error code at 4–5,
        /// with DATA_LEN_INVALID for any other length.
        /// </summary>
        public static ErrNo RspSwitchBigFileTransferParse(byte[] buffer, int dataLen, ref ushort receivedPacket, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.BIG_FILE_TRANSFER)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 6)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] receivedPacketBuffer = new byte[2];
            Array.Copy(buffer, 2, receivedPacketBuffer, 0, 2);
            receivedPacket = IndianTrans.LEToUShort(receivedPacketBuffer);

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 4, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// Byte 7 is zero here instead of a target port, and the field order differs from the other
        /// chunked requests: chunk length at 8–9, total at 10–11, current at 12–13, chunk from 14.
        /// msgLen is 10 plus the chunk.
        /// </summary>
        public static ErrNo ReqSwitchFirmwareUpgrade(byte[] buffer, CouplerDTO.SwitchLocationInfo location, ushort totalPackets, ushort currentPacket, byte[] packetData, int packetDataLen, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;          
            buffer[1] = (byte)SwitchSubFunc.FIRMWARE_UPGRADE;

            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = 0;

            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)packetDataLen, tmp);
            Array.Copy(tmp, 0, buffer, 8, 2);
            IndianTrans.UShortToLE(totalPackets, tmp);
            Array.Copy(tmp, 0, buffer, 10, 2);
            IndianTrans.UShortToLE(currentPacket, tmp);
            Array.Copy(tmp, 0, buffer, 12, 2);
            if (packetData != null && packetDataLen > 0)
            {
                Array.Copy(packetData, 0, buffer, 14, packetDataLen);
            }

            // 固定值
            int msgLen = 14 + packetDataLen - 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入原始C内容长度
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Ignores dataLen and takes the length from bytes 2–3 through SwitchMsgGetDataLen, which
        /// needs at least 4 bytes. The received packet sits at 4–5 and the error code at 6–7. A
        /// received packet of 0 counts as failure even when the error code is 0.
        /// </summary>
        public static ErrNo RspSwitchFirmwareUpgradeParse(byte[] buffer, int dataLen, ref ushort receivedPacket, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.FIRMWARE_UPGRADE)
            {
                return ErrNo.CMD_INVALID;
            }

            //解析
            int msgDataLen = SwitchMsgGetDataLen(buffer);
            if (msgDataLen < 4)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] receivedPacketBuffer = new byte[2];
            Array.Copy(buffer, 4, receivedPacketBuffer, 0, 2);
            receivedPacket = IndianTrans.LEToUShort(receivedPacketBuffer);

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 6, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            if (receivedPacket == 0)
            {
                return ErrNo.PARSE_ERROR;
            }

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// The payload is only the location with byte 7 zeroed: msgLen 4, dataLen 8.
        /// </summary>
        public static ErrNo ReqSwitchSoftReboot(byte[] buffer, CouplerDTO.SwitchLocationInfo location, ref int dataLen)
        {
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;           
            buffer[1] = (byte)SwitchSubFunc.SOFT_REBOOT;

            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = 0;

            // 固定值
            int msgLen = 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入兼容TLV消息长度
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Same 4-byte error-code reply, with DATA_LEN_INVALID for a wrong length.
        /// </summary>
        public static ErrNo RspSwitchSoftRebootParse(byte[] buffer, int dataLen, ref ushort errorCode)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.SOFT_REBOOT)
            {
                return ErrNo.CMD_INVALID;
            }
            if (dataLen != 4)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] errorCodeBuffer = new byte[2];
            Array.Copy(buffer, 2, errorCodeBuffer, 0, 2);
            errorCode = IndianTrans.LEToUShort(errorCodeBuffer);

            return errorCode == 0 ? ErrNo.SUCCESS : ErrNo.PARSE_ERROR;
        }

        /// <summary>
        /// Same 8-byte frame as the soft reboot request, with a different sub-function.
        /// </summary>
        public static ErrNo ReqSwitchBasicInfo(byte[] buffer, CouplerDTO.SwitchLocationInfo location, ref int dataLen)
        {         
            buffer[0] = (byte)TransMsgType.SWITCH_FUNC;
            buffer[1] = (byte)SwitchSubFunc.GET_BASIC_INFO;

            buffer[4] = location.ParentStationNum;
            buffer[5] = location.ParentPortNum;
            buffer[6] = location.SwitchStationNum;
            buffer[7] = 0;

            // 固定值
            int msgLen = 4;
            // 转换成兼容TLV消息长度
            dataLen = 4 + msgLen;
            // 填入兼容TLV消息长度
            byte[] tmp = new byte[2];
            IndianTrans.UShortToLE((ushort)msgLen, tmp);
            Array.Copy(tmp, 0, buffer, 2, 2);

            return ErrNo.SUCCESS;
        }

        /// <summary>
        /// Takes the length from bytes 2–3 and needs at least 12 bytes, with lengths above 1024
        /// rejected through the -2 code. The payload from byte 4 goes to SwitchBasicInfo.Parse, and
        /// any exception there becomes DATA_LEN_INVALID with switchBasicInfo left as it was. The
        /// copy runs outside the try, so a buffer shorter than 4 plus the length still throws.
        /// </summary>
        public static ErrNo RspSwitchBasicInfoParse(byte[] buffer, int dataLen, ref SwitchBasicInfo switchBasicInfo)
        {
            if (buffer[0] != (byte)TransMsgType.SWITCH_FUNC || buffer[1] != (byte)SwitchSubFunc.GET_BASIC_INFO)
            {
                return ErrNo.CMD_INVALID;
            }

            int msgDataLen = SwitchMsgGetDataLen(buffer);
            if (msgDataLen < 12)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

            byte[] swtichData = new byte[msgDataLen];
            Array.Copy(buffer, 4, swtichData, 0, msgDataLen);
            try
            {
                switchBasicInfo = SwitchBasicInfo.Parse(swtichData);
                return ErrNo.SUCCESS;
            }
            catch (Exception)
            {
                return ErrNo.DATA_LEN_INVALID;
            }

        }
    }

}
