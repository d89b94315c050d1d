/*
 * Bridges JSON requests from the web page to coupler, PROFINET DCP and EtherCAT operations, and
 * returns response objects that echo the request key together with a popup status
 * ("OperateSuccessed" or "OperateFailed") and a message. The PROFINET methods share pnDeviceDic: a
 * scan fills it and records the adapter number in PublicPrarm.profinetDevCommunicateNetworkNum,
 * and the set methods later look devices up by MAC and send on that adapter, so a scan has to come
 * first. The compatible-node and switch methods find the owning coupler through the package
 * configuration and send numbered commands to its IP. The EtherCAT methods all work through the
 * shared EtherCatService instance, closing it before each new initialisation on a pcap adapter.
 * The language, series and manual methods read global PublicPrarm state.
 */
using IOConfigTool.common;
using IOConfigTool.dto;
using static IOConfigTool.dto.device.CouplerDTO;
using IOConfigTool.dto.EtherCAT;
using IOConfigTool.dto.web;
using IOConfigTool.dto.web.EtherCAT;
using IOConfigTool.model;
using IOConfigTool.model.EtherCAT;
using IOConfigTool.model.module;
using IOConfigTool.model.profinet;
using IOConfigTool.model.system;
using IOConfigTool.service;
using IOConfigTool.util;
using static ManualConfiguration;
using Newtonsoft.Json;
using static ProjectStruc;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using static IOConfigTool.util.TranslationManagerUtil;

namespace IOConfigTool.control
{
    public class CouplerControl
    {
        /// <summary>
        /// Scan results keyed by the MAC string that PNIdentifyDataToObject writes. Each scan
        /// clears and refills it. The set methods read it through the indexer, so a MAC that was
        /// not in the last scan throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, ProfinetDeviceConfig> pnDeviceDic = new Dictionary<string, ProfinetDeviceConfig>();
        /// <summary>
        /// Each CouplerControl gets its own CouplerService. The EtherCAT service below is the
        /// process-wide Instance, so its session state is shared with every other user of that
        /// singleton.
        /// </summary>
        private CouplerService couplerService = new CouplerService();
        private EtherCatService etherCatService = EtherCatService.Instance;
        /// <summary>
        /// Only OnlineTopologyCheck uses this object. It collects warning state while it judges the
        /// topology.
        /// </summary>
        private PackageWarningData packageWarningData = new PackageWarningData();

        /// <summary>
        /// Feeds both the web log bar (SetWebLogBarMsg) and the log written by WriteLogInfo. Not
        /// every handler writes to both.
        /// </summary>
        private WriteLog writeLog = new WriteLog();


        /// <summary>
        /// Pass-through to the service for the given list of currently connected coupler IPs.
        /// </summary>
        public CouplerStatusOfXBUSVO GetCouplerStatusOfXbus(List<string> curConnectedIPList)
        {
            return couplerService.GetCouplerStatusOfXBUS_OP(curConnectedIPList);
        }

        /// <summary>
        /// Forwards the uploaded configuration data to the service. A null result becomes a failed
        /// message that still carries operateKey, so the page can match it to its request.
        /// </summary>
        public async Task<ManualReturnMsg> GetCouplerConfigInfoAsync(string data, string operateKey)
        {
            // The 1 ms delay makes the method return an unfinished task to its caller. The
            // synchronous service work then runs as a continuation, and the other async handlers
            // here begin the same way.
            await Task.Delay(1);
            ManualReturnMsg returnMsg = couplerService.GetUploadConfigDataInfo(data, operateKey);
            if (returnMsg == null)
            {
                return new ManualReturnMsg(operateKey, "OperateFailed", GenerateLog("CouplerConnect_1"), null);
            }
            if (returnMsg.status == "OperateSuccessed")
            {
                // The global timer flag is switched on only after a successful upload. A failure
                // leaves it as it was.
                PublicPrarm.timerEnable = true;
            }
            return returnMsg;
        }
        /// <summary>
        /// Acts only while the global debugged flag is set. It then asks the web bridge's message
        /// analyser for the start-debug button.
        /// </summary>
        public void EnterDebuggingIsOrNo()
        {
            if (PublicPrarm.debugged)
            {
                Program.webBridge.analysisMsg.GetStartDebugBtn();     //getStartDeBugBtn
            }
        }
        /// <summary>
        /// Runs DCP identification on the adapter number in the request and turns the replies into
        /// device configs for the page. It also rebuilds pnDeviceDic and records the adapter that
        /// later set calls will use.
        /// </summary>
        public async Task<TaskObject> ProfinetDeviceScanAsync(string dataFromWeb)
        {
            // Clearing first means a failed identification leaves the dictionary empty, so stale
            // devices from an earlier scan cannot be configured.
            pnDeviceDic.Clear();
            await Task.Delay(1);
            string logType = string.Empty;
            string log = string.Empty;
            // Stays -1 when identification fails. The adapter number is stored only when the
            // method reaches its end.
            PublicPrarm.profinetDevCommunicateNetworkNum = -1;
            AsyncRequestIdentifyVO vo = JsonConvert.DeserializeObject<AsyncRequestIdentifyVO>(dataFromWeb);
            String responseStatus = "";
            PN_DCPControl pn_DCPControl = new PN_DCPControl();
            ProfinetDevicesScanResVO curVO = new ProfinetDevicesScanResVO();
            List<ProfinetDeviceInfo> profinetDeviceInfos = new List<ProfinetDeviceInfo>();
            curVO.key = vo.key;
            int NetworkAdapterNum = vo.data.networkNumber;
            // Fills profinetDeviceInfos by ref. A negative return ends the scan at once, and that
            // early exit skips the web log bar.
            int ret = pn_DCPControl.CmdDeviceIdentification(NetworkAdapterNum, ref profinetDeviceInfos);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("ProScan_1");
                responseStatus = "OperateFailed";
                curVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curVO), logType, log);
            }
            // Converts the raw identify data and fills pnDeviceDic by ref in the same pass. A null
            // list is treated as a failed scan.
            curVO.profinetDeviceConfigs = DataArrayToObjectUtil.PNIdentifyDataToObject(profinetDeviceInfos, ref pnDeviceDic);
            if (curVO.profinetDeviceConfigs != null)
            {
                logType = "Info";
                // The count comes from the dictionary, not from the returned list. For example,
                // three identified devices put "3" into the ProScan_2 message.
                log = GenerateLog("ProScan_2", pnDeviceDic.Values.Count.ToString());
                responseStatus = "OperateSuccessed";
            }
            else
            {
                logType = "Error";
                log = GenerateLog("ProScan_3");
                responseStatus = "OperateFailed";
            }
            writeLog.SetWebLogBarMsg(logType, log);

            // Recorded even when the conversion returned null, because only a negative identify
            // result takes the early exit.
            PublicPrarm.profinetDevCommunicateNetworkNum = NetworkAdapterNum;
            curVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curVO), logType, log);
        }
        /// <summary>
        /// Validates the requested IP, mask, gateway, MAC and name, then sends two separate DCP
        /// commands: network parameters first, then the device name. The second command is sent
        /// even when the first fails, and the overall status is a success only when both succeed.
        /// </summary>
        public async Task<TaskObject> SetProfinetDeviceConfigAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            SetPNConfigResponseVO curSetPNConfigResponseVO = new SetPNConfigResponseVO();
            AsyncRequestSetPNConfigVO requestSetPNConfigVO = JsonConvert.DeserializeObject<AsyncRequestSetPNConfigVO>(dataFromWeb);
            curSetPNConfigResponseVO.key = requestSetPNConfigVO.key;
            ProfinetDeviceConfig profinetDeviceConfig = requestSetPNConfigVO.data;
            // The requested name is kept aside because profinetDeviceConfig.deviceName is
            // overwritten after the network command. It is restored only if the name command
            // succeeds.
            string tempDeviceName = profinetDeviceConfig.deviceName;
            //恢复从界面获得的原始设备名称
            string tempOldDeviceName = pnDeviceDic[profinetDeviceConfig.macAddress].deviceName;
            /* 判断IP地址是否合法 */
            if (!DataCheckUtil.ValidateIPAddress(profinetDeviceConfig.ipAddress))
            {
                // On every validation failure the response carries the stored scan entry, not the
                // request, so the page reverts to the last known values of that device.
                logType = "Error";
                log = GenerateLog("ProSet_1");
                responseStatus = "OperateFailed";
                curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
            }
            /* 判断子网掩码是否合法 */
            if (!DataCheckUtil.ValidateSubnetMask(profinetDeviceConfig.mask))
            {
                logType = "Error";
                log = GenerateLog("ProSet_2");
                responseStatus = "OperateFailed";
                curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
            }
            /* 判断默认网关是否合法 */
            if (!DataCheckUtil.ValidateGateway(profinetDeviceConfig.ipAddress, profinetDeviceConfig.mask, profinetDeviceConfig.gateway))
            {
                logType = "Error";
                log = GenerateLog("ProSet_3");
                responseStatus = "OperateFailed";
                curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
            }
            // 设置网络参数
            /* 确定Mac地址 */
            if (profinetDeviceConfig.macAddress == string.Empty)
            {
                // An empty MAC reaches this point only if the dictionary lookups above already
                // found an entry under the empty key.
                logType = "Error";
                log = GenerateLog("ProSet_4");
                responseStatus = "OperateFailed";
                curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
            }
            /* 判断设备名称是否合法 */
            if (!DataCheckUtil.ValidateDeviceName(profinetDeviceConfig.deviceName))
            {
                logType = "Error";
                log = GenerateLog("ProSet_5");
                responseStatus = "OperateFailed";
                curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
            }
            //要发送的数据
            byte[] ipBytes = AnalysisMsgUtil.ConvertToBase(profinetDeviceConfig.ipAddress);
            // Each converted address must give at least four bytes, or Array.Copy throws
            // ArgumentException. Only the first four bytes of each are used.
            byte[] maskBytes = AnalysisMsgUtil.ConvertToBase(profinetDeviceConfig.mask);
            byte[] gatewayBytes = AnalysisMsgUtil.ConvertToBase(profinetDeviceConfig.gateway);
            // Fixed 12-byte block: IP at offsets 0–3, mask at 4–7 and gateway at 8–11, in that
            // order.
            byte[] networkBuf = new byte[12];
            Array.Copy(ipBytes, 0, networkBuf, 0, 4);
            Array.Copy(maskBytes, 0, networkBuf, 4, 4);
            Array.Copy(gatewayBytes, 0, networkBuf, 8, 4);
            // Encoded as ASCII, so any non-ASCII character would become '?'. ValidateDeviceName
            // has already screened the name.
            byte[] deviceNameBytes = System.Text.Encoding.ASCII.GetBytes(profinetDeviceConfig.deviceName);
            PN_DCPControl pn_DCPControl = new PN_DCPControl();
            // Turns the stored MAC text into the form the DCP command expects as its destination.
            string destMac = AnalysisMsgUtil.GetMacFromString(profinetDeviceConfig.macAddress);
            // Sends on the adapter recorded by the last scan. If that scan failed, the value is
            // still -1.
            int setNetPrarRet = pn_DCPControl.CmdSetDeviceNetworkParameters(destMac, PublicPrarm.profinetDevCommunicateNetworkNum, networkBuf);
            if (setNetPrarRet < 0)
            {
                logType = "Error";
                log = GenerateLog("ProSet_6", profinetDeviceConfig.macAddress);
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
            }
            else
            {
                logType = "Info";
                log = GenerateLog("ProSet_7", profinetDeviceConfig.macAddress);
                //此时设置一个原来的设备名称
                profinetDeviceConfig.deviceName = tempOldDeviceName;
                curSetPNConfigResponseVO.profinetDeviceConfig = profinetDeviceConfig;
                // The response and the dictionary now hold the same object. The name updates
                // further down therefore change both through either reference.
                pnDeviceDic[profinetDeviceConfig.macAddress] = profinetDeviceConfig;
            }
            writeLog.SetWebLogBarMsg(logType, log);
            writeLog.WriteLogInfo(log);


            // Sent whatever the network result was, with the name bytes taken from the request.
            int setDeviceNameRet = pn_DCPControl.CmdSetDeviceName(destMac, PublicPrarm.profinetDevCommunicateNetworkNum, deviceNameBytes);
            if (setDeviceNameRet < 0)
            {
                logType = "Error";
                log = GenerateLog("ProSet_8", profinetDeviceConfig.macAddress);
                // On failure the response points at the dictionary entry. That entry is either the
                // scan entry or, after a successful network command, the request object carrying
                // the old name.
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
            }
            else
            {
                logType = "Info";
                log = GenerateLog("ProSet_9", profinetDeviceConfig.macAddress);
                // Both statements write the same instance when the network command succeeded. When
                // it failed, the response object was set from the dictionary entry, which again
                // makes them one object.
                curSetPNConfigResponseVO.profinetDeviceConfig.deviceName = tempDeviceName;
                pnDeviceDic[profinetDeviceConfig.macAddress].deviceName = tempDeviceName;
            }
            writeLog.SetWebLogBarMsg(logType, log);
            writeLog.WriteLogInfo(log);
            // For example, network success with name failure gives "OperateFailed" and ProSet_10,
            // while the per-command outcomes were already written to both logs above.
            if (setNetPrarRet >= 0 && setDeviceNameRet >= 0)
            {
                logType = "Info";
                responseStatus = "OperateSuccessed";
                log = GenerateLog("ProSet_11", profinetDeviceConfig.macAddress);
            }
            else
            {
                logType = "Error";
                responseStatus = "OperateFailed";
                log = GenerateLog("ProSet_10", profinetDeviceConfig.macAddress);
            }
            curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
        }
        /// <summary>
        /// Sends only a new device name. Every other field comes from the stored scan entry, not
        /// from the request.
        /// </summary>
        public async Task<TaskObject> SetProfinetDeviceNameAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            SetPNConfigResponseVO curSetPNConfigResponseVO = new SetPNConfigResponseVO();
            AsyncRequestSetPNConfigVO requestSetPNConfigVO = JsonConvert.DeserializeObject<AsyncRequestSetPNConfigVO>(dataFromWeb);
            curSetPNConfigResponseVO.key = requestSetPNConfigVO.key;
            ProfinetDeviceConfig profinetDeviceConfig = requestSetPNConfigVO.data;
            PN_DCPControl pn_DCPControl = new PN_DCPControl();
            string tempDeviceName = profinetDeviceConfig.deviceName;
            byte[] deviceNameBytes = System.Text.Encoding.ASCII.GetBytes(profinetDeviceConfig.deviceName);
            // Only the name bytes were taken from the request; from here on the method works on
            // the scanned entry, whose name is still the old one. A MAC missing from the last scan
            // throws here.
            profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
            string destMac = AnalysisMsgUtil.GetMacFromString(profinetDeviceConfig.macAddress);
            int ret = pn_DCPControl.CmdSetDeviceName(destMac, PublicPrarm.profinetDevCommunicateNetworkNum, deviceNameBytes);
            if (ret < 0)
            {
                logType = "Error";
                responseStatus = "OperateFailed";
                // The messages are fixed text built with the MAC rather than GenerateLog keys.
                // Neither log is written.
                log = "设置失败! 下发耦合器(" + "MAC:" + profinetDeviceConfig.macAddress + ")设备名称数据失败！";
                curSetPNConfigResponseVO.profinetDeviceConfig = pnDeviceDic[profinetDeviceConfig.macAddress];
            }
            else
            {
                logType = "Info";
                responseStatus = "OperateSuccessed";
                log = "设置成功! " + "下发耦合器(" + "MAC:" + profinetDeviceConfig.macAddress + ")设备名称数据成功！";
                // The response takes the dictionary entry itself, so the name change on the next
                // line also appears in the response.
                curSetPNConfigResponseVO.profinetDeviceConfig = profinetDeviceConfig;
                pnDeviceDic[profinetDeviceConfig.macAddress].deviceName = tempDeviceName;
            }
            curSetPNConfigResponseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            return new TaskObject(System.Text.Json.JsonSerializer.Serialize(curSetPNConfigResponseVO), logType, log);
        }

        /// <summary>
        /// Reports success whenever the service returns a non-null adapter list, even an empty one.
        /// </summary>
        public IPv4SendToWeb GetPNNetworkInfos()
        {
            // The status is decided only by whether the service returned data, not by its
            // contents.
            IPv4SendToWeb networkNameList = new IPv4SendToWeb();
            networkNameList.data = couplerService.GetNetWorkInfos();
            if (networkNameList.data != null)
            {
                networkNameList.status = "OperateSuccessed";
            }
            else
            {
                networkNameList.status = "OperateFailed";
            }
            return networkNameList;
        }
        /// <summary>
        /// The flag starts true and is handed to the service by ref. The result is true unless the
        /// service sets it to false while collecting topology info.
        /// </summary>
        public bool TopologyCheck(StructDataVO curStructData)
        {
            bool topologyState = true;
            couplerService.GetAllTopologyInfo(curStructData, ref topologyState);
            return topologyState;
        }
        /// <summary>
        /// Same pattern as TopologyCheck, but the judgement comes from the package warning data for
        /// the online structure.
        /// </summary>
        public bool OnlineTopologyCheck(StructDataVO curStructData)
        {
            bool topologyState = true;
            packageWarningData.JudgeCouplerWarnInfos(curStructData, ref topologyState);
            return topologyState;
        }

        /// <summary>
        /// Finds the coupler that owns the switch module, then sends five steps to the coupler IP
        /// in a fixed order: device init data, switch init config, parameter values, baud mapping,
        /// and finally a connection-status query. The first negative return stops the sequence with
        /// a step-specific logged message. Only a full pass reports success.
        /// </summary>
        public async Task<TaskObject> InitCompatibleNodeConnect(CompatibleNodeConnectReqVO requestVO, SwitchModuleObject switchModuleObject)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            // Starts from the type's default, then each location field is filled from the switch
            // module and the request.
            SwitchLocationInfo switchLocationInfo = default(SwitchLocationInfo);
            CompatibleNodeConnectResVO responseVO = new CompatibleNodeConnectResVO();
            responseVO.key = requestVO.key;
            switchLocationInfo.ParentStationNum = switchModuleObject.ParentNodeID;
            switchLocationInfo.ParentPortNum = switchModuleObject.ParentPortNum;
            // The cast keeps only the low byte, so station numbers above 255 wrap.
            switchLocationInfo.SwitchStationNum = (byte)switchModuleObject.logicStationNum;
            // The page numbers ports from 1 and the device from 0. For example, portNumConnected 3
            // gives TargetPortNum 2, while 0 gives 255 under the default unchecked conversion.
            switchLocationInfo.TargetPortNum = (byte)(requestVO.data.portNumConnected - 1);
            IOModuleObject IoModuleObject = null;
            CouplerObject couplerObj = null;
            // Returns -1 when the module id is not in the package config. Otherwise it fills
            // couplerObj by ref, and its IP is the target of every command below.
            if (Program.getPackageConfigData.GetModuleByModuleIdFast(switchModuleObject.id, ref couplerObj, ref IoModuleObject) == -1)
            {
                logType = "Error";
                log = GenerateLog("FindCouplerInfo");
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            // The same device ID from the request's module library goes to every configuration
            // step.
            UInt32 deviceID = requestVO.data.moduleLibrary.deviceID;
            int ret = couplerService.SetCompatibleNodeDeviceInitData(couplerObj.ip, deviceID, switchLocationInfo);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("SetDeviceInitDataFail", couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString());
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            // Commands are spaced 200 ms apart, so a complete run spends at least 800 ms in these
            // pauses.
            await Task.Delay(200);
            ret = couplerService.SetSwitchInitConfig(couplerObj.ip, deviceID, switchLocationInfo, switchModuleObject, requestVO.data.commConfiginfos);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("SetSwitchInitCommConfigFail", couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString());
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            await Task.Delay(200);
            ret = couplerService.SetCompatibleNodeParamValue(couplerObj.ip, deviceID, switchLocationInfo);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("SetCompatibleNodeParamValueFail", couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString());
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            await Task.Delay(200);
            ret = couplerService.SetCompatibleNodeBaudMapping(couplerObj.ip, deviceID, switchLocationInfo);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("SetBaudMappingFail", couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString());
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            await Task.Delay(200);
            // A negative result fails the whole operation, even though all configuration writes
            // before it succeeded. Both this message and the success message add the module label.
            ret = couplerService.GetConnectStatueOfComNode(couplerObj.ip, switchLocationInfo);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("GetConnectStatueOfComNodeFail",
                    couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString(), requestVO.data.moduleLibrary.label);
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            logType = "Info";
            log = GenerateLog("InitCompatibleNodeConnectSuccess",
                couplerObj.ip, switchModuleObject.id, requestVO.data.portNumConnected.ToString(), requestVO.data.moduleLibrary.label);
            responseStatus = "OperateSuccessed";
            writeLog.WriteLogInfo(log);
            responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
        }

        /// <summary>
        /// Locates the owning coupler as InitCompatibleNodeConnect does, then sends a soft reboot
        /// for the switch at its location. TargetPortNum keeps its default because no port is
        /// involved.
        /// </summary>
        public async Task<TaskObject> SetSwitchSoftRebot(SwitchSoftRebotReqVO requestVO, SwitchModuleObject switchModuleObject)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            SwitchLocationInfo switchLocationInfo = default(SwitchLocationInfo);
            SwitchSoftRebotResVO responseVO = new SwitchSoftRebotResVO();
            responseVO.key = requestVO.key;
            switchLocationInfo.ParentStationNum = switchModuleObject.ParentNodeID;
            switchLocationInfo.ParentPortNum = switchModuleObject.ParentPortNum;
            switchLocationInfo.SwitchStationNum = (byte)switchModuleObject.logicStationNum;
            IOModuleObject IoModuleObject = null;
            CouplerObject couplerObj = null;
            // A missing module gives the same FindCouplerInfo failure as in the connect sequence,
            // and nothing is sent.
            if (Program.getPackageConfigData.GetModuleByModuleIdFast(switchModuleObject.id, ref couplerObj, ref IoModuleObject) == -1)
            {
                logType = "Error";
                log = GenerateLog("FindCouplerInfo");
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }

            // A negative return is a failure. Both outcomes go to the log file with the coupler
            // IP, module id and label.
            int ret = couplerService.SetSwitchSoftRebot(couplerObj.ip, switchLocationInfo);
            if (ret < 0)
            {
                logType = "Error";
                log = GenerateLog("SetSwitchSoftRebotFail",
                    couplerObj.ip, switchModuleObject.id, switchModuleObject.label);
                responseStatus = "OperateFailed";
                writeLog.WriteLogInfo(log);
                responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
            }
            logType = "Info";
            log = GenerateLog("SetSwitchSoftRebotSuccess",
                couplerObj.ip, switchModuleObject.id, switchModuleObject.label);
            responseStatus = "OperateSuccessed";
            writeLog.WriteLogInfo(log);
            responseVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            return new TaskObject(System.Text.Json.JsonSerializer.Serialize(responseVO), logType, log);
        }

        /**
         * 切换语言
         */
        public ResponseLanguageType SwitchLanguageType(String dataFromWeb)
        {
            // Reads the requested language type from the JSON and asks the service to apply it.
            PopUpWindowInfo popUpWindowInfo = new PopUpWindowInfo();
            ResponseLanguageType responseLanguageType = new ResponseLanguageType();
            LanguageType languageType = Newtonsoft.Json.JsonConvert.DeserializeObject<LanguageType>(dataFromWeb);
            // The response echoes the requested language even when the switch fails.
            responseLanguageType.languageType = languageType.languageType;
            int result = couplerService.SwitchLanguage(languageType.languageType);
            if (result >= 0)
            {
                popUpWindowInfo.infoMsg = TranslationManagerUtil.GenerateLog("SwitchLanguageSuccess");
                popUpWindowInfo.status = "OperateSuccessed";
                // The global flag is raised only when the service returns zero or more.
                PublicPrarm.switchLanguage = true;
            }
            else
            {
                popUpWindowInfo.infoMsg = TranslationManagerUtil.GenerateLog("SwitchLanguageFail");
                popUpWindowInfo.status = "OperateFailed";
            }
            responseLanguageType.popUpWindow = popUpWindowInfo;
            return responseLanguageType;
        }

        /**
         * 获得初始化语言
         */
        public ResponseLanguageType GetInitLanguageType()
        {
            PopUpWindowInfo popUpWindowInfo = new PopUpWindowInfo();
            ResponseLanguageType responseLanguageType = new ResponseLanguageType();
            // The normal path reports the current global language with a success popup.
            try
            {
                responseLanguageType.languageType = PublicPrarm.curLanguageType;
                popUpWindowInfo.infoMsg = TranslationManagerUtil.GenerateLog("SwitchLanguageSuccess");
                popUpWindowInfo.status = "OperateSuccessed";
                responseLanguageType.popUpWindow = popUpWindowInfo;
                return responseLanguageType;
            }
            catch (Exception)
            {
                // The fallback reports Chinese but attaches no popup, so popUpWindow keeps
                // whatever the response constructor gave it.
                responseLanguageType.languageType = LanguageTypeConst.Chinese;
                popUpWindowInfo.infoMsg = TranslationManagerUtil.GenerateLog("SwitchLanguageFail");
                popUpWindowInfo.status = "OperateFailed";
                return responseLanguageType;
            }
        }

        /**
         * 获得模块型号 
         */
        public SerialType GetInitModuleSerial()
        {
            // Returns null instead of an object when reading the global series fails.
            SerialType moduleSerial = new SerialType();
            try
            {
                moduleSerial.moduleSerial = PublicPrarm.equipmentSeries;
                return moduleSerial;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the help PDF for the current language with the shell's default viewer. Any
        /// exception becomes an OpenManualFail popup.
        /// </summary>
        public PopUpWindowInfo OpenIntroduction()
        {
            PopUpWindowInfo responseVO = new PopUpWindowInfo();
            try
            {
                string manualPath = string.Empty;
                // Only Chinese and English have a manual. For any other language the path stays
                // empty, File.Exists returns false for it, and the result is ManualNotExist.
                switch (PublicPrarm.curLanguageType)
                {
                    case LanguageTypeConst.Chinese:
                        manualPath = Application.StartupPath + "\\help\\IOConfigTool实点IO配置工具用户手册.pdf";
                        break;
                    case LanguageTypeConst.English:
                        manualPath = Application.StartupPath + "\\help\\IOConfig Tool User Manual for On site IO Configuration Tool.pdf";
                        break;
                }
                if (!File.Exists(manualPath))
                {
                    responseVO.status = "OperateFailed";
                    responseVO.infoMsg = TranslationManagerUtil.GenerateLog("ManualNotExist");
                    return responseVO;
                }
                // UseShellExecute lets the operating system open the PDF with its associated
                // program instead of starting it as an executable.
                Process.Start(new ProcessStartInfo(manualPath) { UseShellExecute = true });
                responseVO.status = "OperateSuccessed";
                responseVO.infoMsg = TranslationManagerUtil.GenerateLog("OpenManualSuccess");
                return responseVO;
            }
            catch (Exception)
            {
                responseVO.status = "OperateFailed";
                responseVO.infoMsg = TranslationManagerUtil.GenerateLog("OpenManualFail");
                return responseVO;
            }
        }

        #region EtherCAT
        /// <summary>
        /// Closes any running EtherCAT session, then starts a manual-connect session on the pcap
        /// adapter chosen by index. When that works, it builds the reverse index and picks a local
        /// IP on the target subnet. Exceptions, including a bad adapter index, become a failed
        /// popup that is also logged.
        /// </summary>
        public async Task<EtherCATInitResVO> EterCATInitAsync(string dataFromWeb)
        {
            EtherCATInitResVO etherCATInitResVO = new EtherCATInitResVO();
            try
            {
                await Task.Delay(1);
                EtherCATInitReqVO vo = JsonConvert.DeserializeObject<EtherCATInitReqVO>(dataFromWeb);
                etherCATInitResVO.key = vo.key;
                // Indexes the live pcap device list. An out-of-range number throws and is caught
                // below.
                string nicName = LibPcapLiveDeviceList.Instance[vo.data.networkNumber].Name;
                etherCatService.EtherCATServiceClose();
                ErrorManagement.ErrorCode ret = etherCatService.InitEtherCATOfManualConnect(nicName);
                // Negative error codes mean failure. Zero or above counts as success.
                if (ret < 0)
                {
                    etherCATInitResVO.popUpWindow.status = "OperateFailed";
                }
                else
                {
                    etherCATInitResVO.popUpWindow.status = "OperateSuccessed";
                    // Both steps run only after a successful init. A missing same-subnet IP
                    // returns early, without the default message and without writing the log.
                    etherCatService.InitializeReverseIndex();
                    ErrorManagement.ErrorCode isHasSameSubnetIP = etherCatService.SetServerLocalIP();
                    if (isHasSameSubnetIP != ErrorManagement.ErrorCode.Success)
                    {
                        etherCATInitResVO.popUpWindow.status = "OperateFailed";
                        etherCATInitResVO.popUpWindow.infoMsg = GenerateLog("NotHasDestSubnetIP");
                        return etherCATInitResVO;
                    }
                }
                // The text comes from the error code in both the success and the failure case.
                etherCATInitResVO.popUpWindow.infoMsg = ErrorManagement.GetDefaultMessage(ret);
                writeLog.WriteLogInfo(etherCATInitResVO.popUpWindow.infoMsg);
                return etherCATInitResVO;
            }
            catch (Exception ex)
            {
                etherCATInitResVO.popUpWindow.status = "OperateFailed";
                etherCATInitResVO.popUpWindow.infoMsg =
                    ErrorManagement.GetDefaultMessage(ErrorManagement.ErrorCode.ERROR_EXCEPTION) + ": " + ex.Message;
                writeLog.WriteLogInfo(etherCATInitResVO.popUpWindow.infoMsg);
                return etherCATInitResVO;
            }
        }

        /// <summary>
        /// Closes the current EtherCAT session and reinitialises it on the chosen adapter. The
        /// service fills ecCouplerInfos by ref and returns the popup itself. There is no try block,
        /// so an exception here faults the returned task.
        /// </summary>
        public async Task<EthercatDevicesScanResVO> EterCATDeviceScanAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            EthercatDevicesScanResVO etherCATDevicesScanResVO = new EthercatDevicesScanResVO();
            List<EcCouplerInfo> ecCouplerInfos = new List<EcCouplerInfo>();
            AsyncRequestIdentifyVO vo = JsonConvert.DeserializeObject<AsyncRequestIdentifyVO>(dataFromWeb);
            etherCATDevicesScanResVO.key = vo.key;
            string nicName = LibPcapLiveDeviceList.Instance[vo.data.networkNumber].Name;
            etherCatService.EtherCATServiceClose();
            etherCATDevicesScanResVO.popUpWindow = etherCatService.InitEtherCAT(nicName, ref ecCouplerInfos);
            etherCATDevicesScanResVO.ecCouplerInfos = ecCouplerInfos;
            return etherCATDevicesScanResVO;

        }

        /// <summary>
        /// Runs the checks in a fixed order: empty MAC, strict MAC format, MAC clash, IP, mask,
        /// gateway, same subnet, IP clash. Only then are the settings written to the slave. Every
        /// early exit echoes the request's coupler info, so the page keeps what the user typed.
        /// </summary>
        public async Task<EthercatConfigResVO> SetEtherCATDeviceConfigAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            EthercatConfigResVO setEcConfigResVO = new EthercatConfigResVO();
            EthercatConfigReqVO requestVO = JsonConvert.DeserializeObject<EthercatConfigReqVO>(dataFromWeb);
            EcCouplerInfo ecCouplerInfo = requestVO.data;
            setEcConfigResVO.key = requestVO.key;
            if (ecCouplerInfo.ecCouplerMac == string.Empty)
            {
                logType = "Error";
                log = GenerateLog("ProSet_4");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            if (!DataCheckUtil.IsStrictValidMacAddress(ecCouplerInfo.ecCouplerMac))
            {
                logType = "Error";
                log = GenerateLog("MacError");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            // Uniqueness is checked by the service against its known couplers, after the format
            // checks have passed.
            if (etherCatService.MacIsExist(ecCouplerInfo))
            {
                logType = "Error";
                log = GenerateLog("MacConflict");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            if (!DataCheckUtil.ValidateIPAddress(ecCouplerInfo.ecCouplerIP))
            {
                logType = "Error";
                log = GenerateLog("ProSet_1");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }

            if (!DataCheckUtil.ValidateSubnetMask(ecCouplerInfo.ecCouplerMask))
            {
                logType = "Error";
                log = GenerateLog("ProSet_2");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }

            if (!DataCheckUtil.ValidateGateway(ecCouplerInfo.ecCouplerIP, ecCouplerInfo.ecCouplerMask, ecCouplerInfo.ecCouplerGateway))
            {
                logType = "Error";
                log = GenerateLog("ProSet_3");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            // On failure the message names the coupler's serial number, so the user can tell which
            // entry was rejected.
            if (!SourceIpSelectorUtil.IsInSameSubnet(ecCouplerInfo))
            {
                logType = "Error";
                log = GenerateLog("SetEthernetParamIllegality", ecCouplerInfo.serialNum.ToString());
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            if (etherCatService.IPIsExist(ecCouplerInfo))
            {
                logType = "Error";
                log = GenerateLog("IPConflict");
                responseStatus = "OperateFailed";
                setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
                return setEcConfigResVO;
            }
            // Convert.ToUInt16 throws OverflowException when serialNum is outside 0–65535.
            // SetSlaveInfo may update ecCouplerInfo by ref, and that version is what the response
            // returns.
            int result = etherCatService.SetSlaveInfo(Convert.ToUInt16(ecCouplerInfo.serialNum), ref ecCouplerInfo);
            if (result < 0)
            {
                logType = "Error";
                responseStatus = "OperateFailed";
                log = GenerateLog("SetEcNetWorkPrarmErr", ecCouplerInfo.serialNum.ToString());

            }
            else
            {
                logType = "Error";
                responseStatus = "OperateSuccessed";
                log = GenerateLog("SetEcNetWorkPrarmSuccess", ecCouplerInfo.serialNum.ToString());
            }
            setEcConfigResVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
            setEcConfigResVO.ecCouplerInfo = ecCouplerInfo;
            return setEcConfigResVO;
        }
        /// <summary>
        /// Passes the requested slave state to the service by ref and returns whatever the service
        /// left in it. Exceptions are logged and reported as a failed popup.
        /// </summary>
        public async Task<EcCouplerStateResVO> SetEtherCATDeviceStateAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            EcCouplerStateResVO ecCouplerStateVO = new EcCouplerStateResVO();
            try
            {
                EcCouplerStateReqVO requestVO = JsonConvert.DeserializeObject<EcCouplerStateReqVO>(dataFromWeb);
                SlaveState slaveState = requestVO.data;
                ecCouplerStateVO.key = requestVO.key;
                // A negative result is a failure. In both cases the message names the slave's IP.
                int result = etherCatService.SetEcCouplerState(ref slaveState);
                if (result < 0)
                {
                    logType = "Error";
                    responseStatus = "OperateFailed";
                    log = GenerateLog("SetEcStateErr", slaveState.ip);
                }
                else
                {
                    logType = "Info";
                    responseStatus = "OperateSuccessed";
                    log = GenerateLog("SetEcStateSuccess", slaveState.ip);
                }
                ecCouplerStateVO.slaveState = slaveState;
                ecCouplerStateVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return ecCouplerStateVO;
            }
            catch (Exception ex)
            {
                ecCouplerStateVO.popUpWindow = new PopUpWindowInfo("OperateFailed",
                    ErrorManagement.GetDefaultMessage(ErrorManagement.ErrorCode.ERROR_EXCEPTION) + ": " + ex.Message);
                writeLog.WriteLogInfo(ecCouplerStateVO.popUpWindow.infoMsg);
                return ecCouplerStateVO;
            }

        }

        /// <summary>
        /// Reads the current state of the slave at the given IP. Zero or above is the state value
        /// and is written into curState. A negative value is an error and leaves curState as the
        /// page sent it.
        /// </summary>
        public async Task<EcCouplerStateResVO> GetEtherCATDeviceStateAsync(string dataFromWeb)
        {
            await Task.Delay(1);
            string logType = "Info";
            string log = string.Empty;
            string responseStatus = string.Empty;
            EcCouplerStateResVO ecCouplerStateVO = new EcCouplerStateResVO();
            try
            {
                EcCouplerStateReqVO requestVO = JsonConvert.DeserializeObject<EcCouplerStateReqVO>(dataFromWeb);
                SlaveState slaveState = requestVO.data;
                ecCouplerStateVO.key = requestVO.key;
                int result = etherCatService.GetEcCouplerState(slaveState.ip);
                if (result < 0)
                {
                    logType = "Error";
                    responseStatus = "OperateFailed";
                    log = GenerateLog("GetEcStateErr", slaveState.ip);
                }
                else
                {
                    // For example, a result of 8 makes curState 8 in the echoed slave state.
                    slaveState.curState = result;
                    logType = "Info";
                    responseStatus = "OperateSuccessed";
                    log = GenerateLog("GetEcStateSuccess",
                        slaveState.ip);
                }
                ecCouplerStateVO.slaveState = slaveState;
                ecCouplerStateVO.popUpWindow = new PopUpWindowInfo(responseStatus, log);
                return ecCouplerStateVO;
            }
            catch (Exception ex)
            {
                ecCouplerStateVO.popUpWindow = new PopUpWindowInfo("OperateFailed",
                    ErrorManagement.GetDefaultMessage(ErrorManagement.ErrorCode.ERROR_EXCEPTION) + ": " + ex.Message);
                writeLog.WriteLogInfo(ecCouplerStateVO.popUpWindow.infoMsg);
                return ecCouplerStateVO;
            }
        }

        #endregion

    }
}
