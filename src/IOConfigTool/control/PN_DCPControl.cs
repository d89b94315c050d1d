/*
 * Runs three PROFINET DCP exchanges over a pcap capture adapter: scanning for devices, setting a
 * device's network parameters and setting its device name. Each command picks the adapter by
 * index, writes two bytes into the shared ProfinetCommon.reqRespect array, and builds a request
 * with a ProfinetDCPUtil helper. It then sends the request through a new ProfinetCommon and parses
 * the answer. Failures inside the try block are logged with a translated message and returned as
 * -1, and success returns 0.
 */
using IOConfigTool.common;
using IOConfigTool.util;

using SharpPcap;
using SharpPcap.LibPcap;

using System;
using System.Collections.Generic;

using static IOConfigTool.util.ProfinetDCPUtil;

namespace IOConfigTool.control
{
    public class PN_DCPControl
    {
        /// <summary>
        /// Each command writes its translated failure messages through this logger.
        /// </summary>
        private WriteLog writeLog = new WriteLog();

        /// <summary>
        /// 角色IO-controller 批量识别profinet设备
        /// </summary>
        /// <param name="NetworkAdapterNum">pc网卡id</param>
        /// <param name="profinetDeviceInfos">识别到的结果</param>
        /// <returns></returns>
        public int CmdDeviceIdentification(int NetworkAdapterNum, ref List<model.profinet.ProfinetDeviceInfo> profinetDeviceInfos)
        {
            // The identify request goes to this fixed address instead of a device MAC, and its
            // replies come back as a dictionary of byte arrays keyed by string.
            string destinationMac = "01-0E-CF-00-00-00";
            //获取网卡设备

            LibPcapLiveDeviceList interfaces = LibPcapLiveDeviceList.Instance;
            // An empty adapter list fails early with its own log entry.
            if (interfaces.Count == 0)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_4"));
                return -1; //没有可用网卡
            }
            // The index is used before the try block, so an index outside the list throws to the
            // caller instead of being logged and returned as -1.
            LibPcapLiveDevice networkDevice = interfaces[NetworkAdapterNum];
            try
            {
                //打包数据
                ProfinetCommon.reqRespect[0] = 0xfe;
                // Both bytes live in a static array that every command and every ProfinetCommon
                // instance share. Each command therefore sets them right before building its
                // request, and the last values written are the ones in effect.
                ProfinetCommon.reqRespect[1] = 0xff;
                // An identify request fits in 16 bytes; the two set commands use 48.
                byte[] dataPackage = new byte[16];
                // The helper fills dataPackage in place and reports problems through ErrNo rather
                // than by throwing.
                ErrNo ret = ReqDeviceIdentification(dataPackage);
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_5", ret.ToString()));
                    return -1;
                }

                //传输数据包
                ProfinetCommon profinetCommon = new ProfinetCommon();
                // Identify waits with a timeout of 500, compared with 300 for the set commands.
                int timeOut = 500;
                Dictionary<string, byte[]> recPackageList = new Dictionary<string, byte[]>();
                // Replies are collected into recPackageList; a negative return means the exchange
                // itself failed.
                int readret = profinetCommon.TransDataToPNCouplerIdentify(destinationMac, dataPackage, networkDevice, timeOut, ref recPackageList);
                if (readret < 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_6"));
                    return -1;
                }
                //解析数据
                ret = ReqDeviceIdentificationPrase(recPackageList, ref profinetDeviceInfos);
                // The parser fills the caller's list through ref; a parse error is logged with its
                // ErrNo and returned as -1.
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_7", ret.ToString()));
                    return -1;
                }
            }
            catch (Exception e)
            {
                //log
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_8", e.Message));
                // Exceptions from building, sending or parsing are logged with their message and
                // reduced to -1.
                return -1;
            }

            return 0;
        }
        
        /// <summary>
        /// 角色IO-controller 设置设备网口参数
        /// </summary>
        /// <param name="destinationMac"></param>
        /// <param name="NetworkAdapterNum"></param>
        /// <param name="NetworkPremertersBuf"></param>
        /// <returns></returns>
        public int CmdSetDeviceNetworkParameters(string destinationMac,int NetworkAdapterNum, byte[] NetworkPremertersBuf)
        {
            //获取网卡设备

            LibPcapLiveDeviceList interfaces = LibPcapLiveDeviceList.Instance;
            if (interfaces.Count == 0)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_4"));
                return -1; //没有可用网卡
            }
            LibPcapLiveDevice networkDevice = interfaces[NetworkAdapterNum];

            try
            {
                //打包数据
                ProfinetCommon.reqRespect[0] = 0xfe;
                // The network and name commands write the same two bytes, so only the request body
                // built next differs between them.
                ProfinetCommon.reqRespect[1] = 0xfd;
                // NetworkPremertersBuf is packed into a 48-byte request; the helper returns an
                // ErrNo when it cannot be packed.
                byte[] dataPackage = new byte[48];
                ErrNo ret = ReqSetNetWorkParameters(dataPackage, NetworkPremertersBuf);
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_12", ret.ToString()));
                    return -1;
                }

                //传输数据包
                ProfinetCommon profinetCommon = new ProfinetCommon();
                int timeOut = 300;
                // The single reply is read into a 2048-byte buffer, and ResSetNetWorkParameters
                // then checks it for the device's answer.
                byte[] readBuf = new byte[2048];
                int readret = profinetCommon.TransDataToPNCoupler(destinationMac, dataPackage, networkDevice, timeOut, ref readBuf);
                if (readret < 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_14"));
                    return -1;
                }
                //解析数据
                ret = ResSetNetWorkParameters(readBuf);
                // A reply that arrives but reports failure gets its own log key, separate from a
                // transport failure.
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_13", ret.ToString()));
                    return -1;
                }
            }
            catch (Exception e)
            {
                //log
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_15", e.Message));
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// 角色IO-controller 向设备下发设备名称
        /// </summary>
        /// <param name="destinationMac"></param>
        /// <param name="NetworkAdapterNum"></param>
        /// <param name="deviceNameBuf"></param>
        /// <returns></returns>
        public int CmdSetDeviceName(string destinationMac, int NetworkAdapterNum, byte[] deviceNameBuf)
        {
            //获取网卡设备
            LibPcapLiveDeviceList interfaces = LibPcapLiveDeviceList.Instance;
            if (interfaces.Count == 0)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProScan_4"));
                return -1; //没有可用网卡
            }
            LibPcapLiveDevice networkDevice = interfaces[NetworkAdapterNum];

            try
            {
                //打包数据
                ProfinetCommon.reqRespect[0] = 0xfe;
                ProfinetCommon.reqRespect[1] = 0xfd;
                byte[] dataPackage = new byte[48];
                // The name bytes are packed into the 48-byte request by the helper, which reports
                // through ErrNo if that fails.
                ErrNo ret = ReqSetDeviceNameParameters(dataPackage, deviceNameBuf);
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_16", ret.ToString()));
                    return -1;
                }

                //传输数据包
                ProfinetCommon profinetCommon = new ProfinetCommon();
                int timeOut = 300;
                byte[] readBuf = new byte[2048];
                int readret = profinetCommon.TransDataToPNCoupler(destinationMac, dataPackage, networkDevice, timeOut, ref readBuf);
                if (readret < 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_18"));
                    return -1;
                }
                //解析数据
                ret = ResSetDeviceNameParameters(readBuf);
                // Each stage uses its own log key, so the log shows whether building, sending or
                // parsing failed.
                if (ret != ErrNo.SUCCESS)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_17", ret.ToString()));
                    return -1;
                }
            }
            catch (Exception e)
            {
                //log
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProSet_19", e.Message));
                return -1;
            }

            return 0;
        }
    }
}
