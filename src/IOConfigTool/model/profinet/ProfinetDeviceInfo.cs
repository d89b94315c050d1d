using System;

namespace IOConfigTool.model.profinet
{
    /*
     PN发现返回的设备结构体info
     device info responese 44        7602         0006             0000     00CB  
     06020398DAB1 0101 00000002c001 0202 06010306fb01ed0a140404c001da030a46534c2d313942422d43500504c0a800050602ffff0000 0101 04000600230d 04 24627265616d53616d706c6573
     */
    public class ProfinetDeviceInfo
    {
        /// <summary>
        /// 设备MAC地址
        /// </summary>
        public Byte[] deviceMacAdd;
        /// <summary>
        /// 设备IP地址,设备IP地址占用4位，设备IP地址为C0A800 05
        /// </summary>
        public Byte[] deviceIP;
        /// <summary>
        /// 设备网关地址
        /// </summary>
        public Byte[] deviceGateway;
        /// <summary>
        /// 设备端口掩码
        /// </summary>
        public Byte[] deviceMask;
        /// <summary>
        /// 设备类型，一般不变
        /// </summary>
        public Byte[] deviceType;
        /// <summary>
        /// 设备名称
        /// </summary>
        public Byte[] deviceName;
        /// <summary>
        /// 设备ID
        /// </summary>
        public Byte[] deviceID;
        /// <summary>
        /// 设备供应商
        /// </summary>
        public Byte[] deviceVendor;
        /// <summary>
        /// 设备角色
        /// </summary>
        public Byte[] deviceRole;
        /// <summary>
        /// 设备Instance
        /// </summary>
        public Byte[] deviceInstance;
        /// <summary>
        /// 设备供应商信息
        /// </summary>
        public Byte[] deviceManufacturer;
        /// <summary>
        /// 设备支持的工业通信协议，由供应商开发，一般不变
        /// </summary>
        public Byte[] deviceOptions;
    }
}
