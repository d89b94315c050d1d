using System.Collections.Generic;

namespace SCADAParser
{
    /// <summary>
    /// Describes one module: its station number and a 4-byte device ID.
    /// </summary>
    public class ModuleDesInfo
    {
        /// <summary>
        /// 物站号
        /// </summary>
        public uint stationNo;
        /// <summary>
        /// 模块Id
        /// </summary>
        public byte[] deviceId;

        public ModuleDesInfo()
        {
            stationNo = 0;
            deviceId = new byte[GlobalVar.DEVICE_ID_LEN];
        }
    }

    /// <summary>
    /// Everything read from one coupler. The arrays are sized from GlobalVar.
    /// </summary>
    public class CouplerConfigInfo
    {
        /// <summary>
        /// 供应商ID
        /// </summary>
        public byte[] vendorId;
        /// <summary>
        /// 设备ID
        /// </summary>
        public byte[] deviceId;
        /// <summary>
        /// IP地址
        /// </summary>
        public byte[] ipAddr;
        /// <summary>
        /// 网关地址
        /// </summary>
        public byte[] gwAddr;
        /// <summary>
        /// 掩码地址
        /// </summary>
        public byte[] maskAddr;
        /// <summary>
        /// Mac地址
        /// </summary>
        public byte[] macAddr;
        /// <summary>
        /// 版本信息
        /// </summary>
        public byte[] versionInfo;
        /// <summary>
        /// 硬件版本信息
        /// </summary>
        public byte[] hwversionInfo;
        /// <summary>
        /// 字节序
        /// </summary>
        public int byteOrder;
        /// <summary>
        /// IO模块数量
        /// </summary>
        public int ioModuleNum;
        public ParaDiagAlertInfo[] paraInfo;
        public ModuleDesInfo[] desInfo;

        // 保存耦合器下的模块设备id
        public List<byte[]> ioModulesIdList;

        public CouplerConfigInfo()
        {
            vendorId = new byte[GlobalVar.VENDOR_ID_LEN];
            deviceId = new byte[GlobalVar.DEVICE_ID_LEN];
            ipAddr = new byte[GlobalVar.IP_ADDR_LEN];
            gwAddr = new byte[GlobalVar.IP_ADDR_LEN];
            maskAddr = new byte[GlobalVar.IP_ADDR_LEN];
            macAddr = new byte[GlobalVar.MAC_ADDR_LEN];
            // This only sizes the array for 64 entries; every element starts as null.
            paraInfo = new ParaDiagAlertInfo[GlobalVar.MAX_MODULE_LEN];
            ioModuleNum = 0;
            // gwAddr and maskAddr use IP_ADDR_LEN, but desInfo and hwversionInfo stay null here.
            versionInfo = new byte[GlobalVar.VERSION_INFO_LEN];

            ioModulesIdList = new List<byte[]>();
        }
    }

    /// <summary>
    /// 模块基本信息
    /// </summary>
    public struct ModuleBaseInfo
    {
        /// <summary>
        /// 供应商ID
        /// </summary>
        public byte[] vendorId;
        /// <summary>
        /// 设备ID
        /// </summary>
        public byte[] deviceId;
        /// <summary>
        /// IP地址
        /// </summary>
        public byte[] ipAddr;
        /// <summary>
        /// Mac地址
        /// </summary>
        public byte[] macAddr;
        /// <summary>
        /// IO模块数量
        /// </summary>
        public int ioModuleNum;
        /// <summary>
        /// 版本信息
        /// </summary>
        public byte[] versionInfo;
        /// <summary>
        /// 字节序
        /// </summary>
        public int byteOrder;
        /// <summary>
        /// 模块参数信息
        /// </summary>
        public ParaDiagAlertInfo[] paraInfo;

        /// <summary>
        /// A parameterless struct constructor needs C# 10 or later, and default(ModuleBaseInfo) or
        /// array elements skip it, leaving the arrays null.
        /// </summary>
        public ModuleBaseInfo()
        {
            vendorId = new byte[GlobalVar.VENDOR_ID_LEN];
            deviceId = new byte[GlobalVar.DEVICE_ID_LEN];
            ipAddr = new byte[GlobalVar.IP_ADDR_LEN];
            macAddr = new byte[GlobalVar.MAC_ADDR_LEN];
            paraInfo = new ParaDiagAlertInfo[GlobalVar.MAX_MODULE_LEN];
            ioModuleNum = 0;
            versionInfo = new byte[GlobalVar.VERSION_INFO_LEN];
            byteOrder = 0;
        }
    }

    /// <summary>
    /// 模块基本信息
    /// </summary>
    public struct IOBaseInfo
    {
        /// <summary>
        /// 供应商ID
        /// </summary>
        public byte[] vendorId;
        /// <summary>
        /// 设备ID
        /// </summary>
        public byte[] deviceId;
        /// <summary>
        /// 设备名称长度
        /// </summary>
        public int deviceNameLen;
        /// <summary>
        /// 模块索引
        /// </summary>
        public int moduleIdx;
        /// <summary>
        /// 模块参数信息
        /// </summary>
        public ParaDiagAlertInfo[] paraInfo;

        /// <summary>
        /// The ID buffers here are MAX_NAME_LEN (32) bytes, not the 4 used in ModuleBaseInfo.
        /// </summary>
        public IOBaseInfo()
        {
            vendorId = new byte[GlobalVar.MAX_NAME_LEN];
            deviceId = new byte[GlobalVar.MAX_NAME_LEN];
            paraInfo = new ParaDiagAlertInfo[GlobalVar.MAX_MODULE_LEN];
            deviceNameLen = 0;
            moduleIdx = 0;
        }
    }
}
