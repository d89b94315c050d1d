/*
 * Turns the PROFINET devices found by an Identify scan into the configuration objects sent to the
 * interface, formatting the MAC, IP, mask, gateway, name and device ID as strings. Each object is
 * also stored in the caller's dictionary under its colon-separated MAC.
 */
using IOConfigTool.model.profinet;
using System;
using System.Collections.Generic;
using System.Text;

namespace IOConfigTool.util
{
    /// <summary>
    /// 设备返回的字节数据 转为 发给界面的对象
    /// </summary>
    public static class DataArrayToObjectUtil
    {
        /// <summary>
        /// PROFINET Identify 结果转为界面配置对象; 同时按 macAddress 填入 pnDeviceDic (界面设置时按该 MAC 查找)
        /// 有设备缺少 MAC 时返回 null
        /// </summary>
        public static List<ProfinetDeviceConfig> PNIdentifyDataToObject(List<ProfinetDeviceInfo> profinetDeviceInfos, ref Dictionary<string, ProfinetDeviceConfig> pnDeviceDic)
        {
            if (profinetDeviceInfos == null || pnDeviceDic == null)
            {
                return null;
            }
            List<ProfinetDeviceConfig> configs = new List<ProfinetDeviceConfig>();
            foreach (ProfinetDeviceInfo info in profinetDeviceInfos)
            {
                // Returns null at the first device whose MAC is missing or not 6 bytes long;
                // objects for the devices before it are already in pnDeviceDic.
                if (info.deviceMacAdd == null || info.deviceMacAdd.Length != 6)
                {
                    return null;
                }
                // Name bytes are decoded as ASCII, and the device ID bytes print as uppercase hex
                // with no separators, e.g. {0x01,0x0A} gives "010A".
                ProfinetDeviceConfig config = new ProfinetDeviceConfig(
                    AnalysisMsgUtil.GetMACFromBytes(info.deviceMacAdd, true),
                    IPToString(info.deviceIP),
                    IPToString(info.deviceMask),
                    IPToString(info.deviceGateway),
                    info.deviceName == null ? string.Empty : Encoding.ASCII.GetString(info.deviceName),
                    // DeviceID 以十六进制显示, 与设备库 DeviceIdent 的写法一致
                    info.deviceID == null ? string.Empty : BitConverter.ToString(info.deviceID).Replace("-", ""));
                configs.Add(config);
                // The indexer overwrites, so when a MAC repeats, the last device's object is kept.
                pnDeviceDic[config.macAddress] = config;
            }
            return configs;
        }

        /// <summary>
        /// 设备未上报 IP 块时显示 0.0.0.0
        /// </summary>
        private static string IPToString(byte[] ip)
        {
            return (ip == null || ip.Length < 4) ? "0.0.0.0" : AnalysisMsgUtil.GetIPPretermerFromBytes(ip);
        }
    }
}
