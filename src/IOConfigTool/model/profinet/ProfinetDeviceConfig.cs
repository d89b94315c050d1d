/*
 * Holds a PROFINET device's MAC, IP, mask, gateway, name and ID as plain strings, with no format
 * checks. SetPnDevConfigReqInfo carries one of these in a request.
 */
using System;

namespace IOConfigTool.model.profinet
{
    public class ProfinetDeviceConfig
    {
        /// <summary>
        /// mac物理地址
        /// </summary>
        public String macAddress { get; set; }
        /// <summary>
        /// ip地址
        /// </summary>
        public String ipAddress { get; set; }
        /// <summary>
        /// 掩码
        /// </summary>
        public String mask { get; set; }
        /// <summary>
        /// 网关
        /// </summary>
        public String gateway { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public String deviceName { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public String deviceID { get; set; }

        public ProfinetDeviceConfig() { }
        /// <summary>
        /// Arguments run MAC, IP, mask, gateway, name, then ID. Every one is a string, so arguments
        /// passed in the wrong order still compile and are stored as given.
        /// </summary>
        public ProfinetDeviceConfig(string macAddress, string ipAddress, string mask, string gateway, string deviceName, string deviceID)
        {
            this.macAddress = macAddress;
            this.ipAddress = ipAddress;
            this.mask = mask;
            this.gateway = gateway;
            this.deviceName = deviceName;
            this.deviceID = deviceID;
        }
    }
}
