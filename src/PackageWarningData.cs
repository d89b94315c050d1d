/*
 * Turns warning frames received from couplers into warning lists kept on the scanned coupler and
 * I/O module objects, and builds the status and detail payloads for a web page.
 * RefreshSendWebWarningStatus pulls frames from the shared message analyser and groups them by
 * host. It decodes each four-byte record, adds new warnings through AddWarns, then drops warnings
 * no longer reported through EliminateWarns, logging each change via RefWarnInfoLog. It and
 * ClearAllWarnDataInfo hold Program.sockSendLock while they change the shared warnInfos lists,
 * which SendWebGetWarningInfo and JudgeCouplerWarnInfos later read. A static helper resolves a MAC
 * address with a Win32 ARP request.
 */
using CCWin.SkinClass;
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.dto;
using IOConfigTool.util;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// 获取警告信息类
/// </summary>
public class PackageWarningData
{
    /// <summary>
    /// Win32 SendARP: sends an ARP request for the destination address and writes the resolved
    /// hardware address into the 64-bit buffer, with length giving its size in bytes.
    /// </summary>
    [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
    private static extern int SendARP(int dest, int host, ref Int64 mac, ref int length);

    /// <summary>
    /// Winsock inet_addr: converts a dotted IPv4 string into the 32-bit network-order value that
    /// SendARP expects.
    /// </summary>
    [DllImport("Ws2_32.dll", EntryPoint = "inet_addr")]
    private static extern int inet_addr(string ip);

    /// <summary>
    /// 获取MAC地址
    /// </summary>
    /// <param name="remoteIP"></param>
    /// <returns></returns>
    public static string GetMacBySendARP(string remoteIP)
    {
        StringBuilder macAddress = new StringBuilder();
        try
        {
            int remote = inet_addr(remoteIP);
            Int64 macInfo = 0;
            int length = 6;
            // The return code is not checked, so an unresolved address leaves macInfo at its
            // initial value and is formatted like any other.
            SendARP(remote, 0, ref macInfo, ref length);
            // The six MAC bytes sit in the low bytes of the Int64 in memory order, so the hex text
            // lists them last-byte-first; padding to 12 digits keeps leading zero bytes.
            string macHex = Convert.ToString(macInfo, 16).PadLeft(12, '0').ToUpper();
            // Reads the hex pairs from the right end back to the left, reversing them into memory
            // order. Example: bytes 0A 1B 2C 3D 4E 5F give the value 0x5F4E3D2C1B0A, text
            // "5F4E3D2C1B0A", and output "0A:1B:2C:3D:4E:5F".
            int x = 12;
            for (int i = 0; i < 6; i++)
            {
                // The last pair gets no trailing colon.
                if (i == 5)
                {
                    macAddress.Append(macHex.Substring(x - 2, 2));
                }
                else
                {
                    macAddress.Append(macHex.Substring(x - 2, 2) + ":");
                }
                x -= 2;
            }
            return macAddress.ToString();
        }
        catch
        {
            // Any exception returns whatever was built so far, possibly an empty string.
            return macAddress.ToString();
        }
    }

    //接收数据包文
    public byte[] recvBuf = new byte[1024];

    //分析下位机数据
    AnalysisLowerComputerMsg analysisLowerComputerMsg = Program.getAnalysisLCMsg;

    /// <summary>
    /// Holds the scanned device tree (couplers with their I/O modules), whose warnInfos lists this
    /// class adds to and removes from.
    /// </summary>
    public PackageConfigData packageConfigData = Program.getPackageConfigData;

    WriteLog writeLog = new WriteLog();

    /// <summary>
    /// Source of the warning texts looked up by warning code, per module type or generic.
    /// </summary>
    ParseXML configXml = Program.configXml;

    /// <summary>
    /// 警告信息包文
    /// </summary>
    public string macAddr;
    public int warnType;
    public SCADAParser.ParaDiagAlertInfo[] paraInfo;
    public int moduleIdx;
    public string[] moduleData;
    public int recvLen;
    /// <summary>
    /// Output of SendWebGetWarningInfo, replaced on every call.
    /// </summary>
    public WarnData warnData;
    /// <summary>
    /// Output of RefreshSendWebWarningStatus and ClearAllWarnDataInfo: the ids of the devices
    /// touched by this pass.
    /// </summary>
    public WarnStatus warnStatus;
    public int retValue = -1;
    public string logType;
    /// <summary>
    /// Overwritten by RefWarnInfoLog with the last formatted log line.
    /// </summary>
    public string log;
    public string writeWarnLogInfo;
    public string getWarnString;

    /// <summary>
    /// 获取警告信息状态（刷新发送网页显示）
    /// </summary>
    /// <returns></returns>
    public int RefreshSendWebWarningStatus()
    {
        try
        {
            // The same mutex guards ClearAllWarnDataInfo, so a clear can't run while warnings are
            // being merged; the finally block releases it on every return path.
            Program.sockSendLock.WaitOne();
            Stopwatch sw = Stopwatch.StartNew(); // 创建计时Stopwatch类
            bool isSendWebWarnInfo = false; //是否发送网页	 
            List<AnalysisLowerComputerMsg.RecvedWarnData> recvedWarnDatas = new List<AnalysisLowerComputerMsg.RecvedWarnData>();
            List<string> handlingWarnDeviceIds = new List<string>();
            // A negative result means no frames could be fetched, and the method reports -1
            // without touching any stored warnings.
            int ret = analysisLowerComputerMsg.GetWarnData(ref recvedWarnDatas);
            if (ret < 0)
            {
                return -1;
            }
            else
            {
                // Without scan data there are no objects to attach warnings to, so the pass ends
                // as "no change".
                if (packageConfigData.scanDevice == null || packageConfigData.scanDevice.data == null)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnProcessSkippedNoDevice"));
                    return 0;
                }
                //获取唯一IP的警告列表
                var grpWarnInfos = recvedWarnDatas.GroupBy(w => w.ip.Split(':')[0]).ToList();
                foreach (var w in grpWarnInfos)
                {
                    // Each host is handled in full, adds then removals, before the next host,
                    // because removal compares against only this host's collected warnings.
                    string ip = w.Key;
                    //本次函数所有设备及模块告警信息[主站ID，模块号][警告类型，警告信息]
                    //模块号为0对应主站（AS网关设备警告）
                    Dictionary<int, List<ProjectStruc.DeviceWarnInfo>> allDevicesWarnInfos = new Dictionary<int, List<ProjectStruc.DeviceWarnInfo>>();
                    foreach (var item in w)
                    {
                        // Overwrites the shared recvBuf field with the current frame on every
                        // item.
                        recvBuf = item.recvBuf;
                        recvLen = item.recvLen;
                        // The first byte must be the warning message type; anything else is logged
                        // and skipped.
                        if (recvBuf.Length == 0 || recvBuf[0] != (byte)SCADAParser.PtlParser.TransMsgType.WARNING_MSG)
                        {
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnCouplerNoData"));
                            continue;
                        }
                        // The body after the header must be non-empty and a whole number of 4-byte
                        // records. Example: recvLen = header length + 8 gives two records, while +
                        // 6 is rejected.
                        if (recvBuf.Length <= SCADAParser.MsgConst.MSG_HEAD_LEN || (recvLen - SCADAParser.MsgConst.MSG_HEAD_LEN) % 4 != 0)
                        {
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnCouplerDataFrameError"));
                            continue;
                        }
                        byte[] subBuf = new byte[recvLen - SCADAParser.MsgConst.MSG_HEAD_LEN];
                        Array.Copy(recvBuf, SCADAParser.MsgConst.MSG_HEAD_LEN, subBuf, 0, recvLen - SCADAParser.MsgConst.MSG_HEAD_LEN);
                        // Each record is: byte 0 protocol module id (0 means the coupler), byte 1
                        // warning type, bytes 2 and 3 the warning code, low byte first.
                        var warnItems = subBuf.Length / 4;
                        for (int i = 0; i < warnItems; i++)
                        {
                            int protocolId = subBuf[0 + 4 * i];
                            int warnType = subBuf[1 + 4 * i].ToInt32();
                            // Prints the high byte before the low one. Example: bytes 2 and 3 of
                            // 0x34 and 0x12 give "0x1234".
                            string warnDataCode = $"0x{ subBuf[3 + 4 * i].ToString("x2").ToUpper() }{ subBuf[2 + 4 * i].ToString("x2").ToUpper()}";
                            string warnChannelName = "ModuleWarn";
                            string warnTypeName = TranslationManagerUtil.GenerateLog("Warn_4");

                            // A zero code marks an empty slot, not a warning.
                            if (warnDataCode == "0x0000")
                            {
                                continue;
                            }
                            // Type 0xFF is a whole-module warning under the default names; any
                            // other value is a channel number. Example: type 3 gives a channel
                            // name built from "03".
                            if (warnType != 0xFF)
                            {
                                warnTypeName = TranslationManagerUtil.GenerateLog("Warn_5");
                                warnChannelName = TranslationManagerUtil.GenerateLog("Warn_6", warnType.ToString().PadLeft(2, '0'));
                            }
                            string warnContext = "";
                            //如果是设备的警告类型
                            ProjectStruc.IOModuleObject curIOModuleObject = null;
                            ProjectStruc.CouplerObject curCouplerObject = null;
                            // Finds the coupler for this host and, for a non-zero id, the module
                            // with that protocol id; records whose device isn't in the scan are
                            // skipped.
                            int findRet = packageConfigData.GetModuleByIpAndWarnModuleIdFast(ip, "" + protocolId, ref curCouplerObject, ref curIOModuleObject);
                            if (findRet != 0)
                            {
                                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnModuleNotFoundByID", protocolId.ToString()));
                                continue;
                            }

                            // Module warnings first try the text defined for that module type.
                            if (protocolId != 0 && curIOModuleObject != null)
                            {
                                var moduleInfoWarns = configXml.FindIoModuleByDeviceName(curIOModuleObject.label);
                                warnContext = configXml.GetModuleWarningContentById(moduleInfoWarns.basicInfo.deviceID, warnDataCode);
                            }
                            // Falls back to the generic text for the coupler (id 0), or when the
                            // module-specific lookup gives "WarnNone" or nothing.
                            if (warnContext == "WarnNone" || warnContext == "" || protocolId == 0)
                            {
                                warnContext = configXml.GetWarningContentById(warnDataCode);
                            }
                            // warnStatus 1 marks an active warning.
                            ProjectStruc.DeviceWarnInfo deviceWarn = new ProjectStruc.DeviceWarnInfo
                            {
                                warnStatus = 1,
                                warnType = warnType,
                                warnDataCode = warnDataCode,
                                warnContent = warnContext,
                                warnChannleName = warnChannelName,
                                warnTypeName = warnTypeName
                            };

                            //当前通道添加告警信息，后续进行消除警告判别
                            AddWarnsToTemporaryCollection(allDevicesWarnInfos, protocolId, deviceWarn);
                            //处理具体的警告内容
                            bool isAdd = AddWarns(ip, curIOModuleObject, curCouplerObject, handlingWarnDeviceIds, deviceWarn);
                            if (isAdd)
                            {
                                isSendWebWarnInfo = true;
                            }
                        }
                    }
                    // Runs after all frames for the host. If none of them was valid, the
                    // collection is empty and every stored warning of this coupler and its modules
                    // is cleared.
                    bool isEliminate = EliminateWarns(ip, allDevicesWarnInfos);
                    if (isEliminate)
                    {
                        isSendWebWarnInfo = true;
                    }
                }
                //只要切换语言，就需要获取警告数据
                if (PublicPrarm.switchLanguage)
                {
                    isSendWebWarnInfo = true;
                    PublicPrarm.switchLanguage = false;
                    Program.getPackageConfigData.UpdateModuleWarnInfo();
                }
                if (!isSendWebWarnInfo)
                {
                    //无警告数据变更 不发送网页
                    return 0;
                }
                else
                {
                    // Lists every device that got at least one record this pass, even when that
                    // warning was already stored.
                    warnStatus = new WarnStatus("warnStatus", handlingWarnDeviceIds);
                    return 1;
                }
            }
        }
        catch (Exception e)
        {
            writeLog.WriteLogError(e);
            // Any exception is logged and reported as -1; warnings merged before the failure stay
            // applied.
            return -1;
        }
        finally
        {
            Program.sockSendLock.ReleaseMutex();
        }
    }

    /// <summary>
    /// 把特定警告机制，添加到当前警告信息集合中
    /// </summary>
    /// <param name="allDevicesWarnInfos"></param>
    /// <param name="moudleID"></param>
    /// <param name="curWarnInfo"></param>
    public void AddWarnsToTemporaryCollection(Dictionary<int, List<ProjectStruc.DeviceWarnInfo>> allDevicesWarnInfos, int moudleID, ProjectStruc.DeviceWarnInfo curWarnInfo)
    {
        //将告警模块信息添加到本函数中设备告警集合中 key表示设备编号&value=设备警告信息（可能有多个警告）
        if (!allDevicesWarnInfos.ContainsKey(moudleID))
        {
            // The first warning for a module id creates its list.
            List<ProjectStruc.DeviceWarnInfo> warnInfos = new List<ProjectStruc.DeviceWarnInfo>();
            warnInfos.Add(curWarnInfo);
            allDevicesWarnInfos.Add(moudleID, warnInfos);
        }
        else
        {
            //主-站警告添加到设备集合中
            //添加到每个设备中的警告是唯一的
            if (allDevicesWarnInfos[moudleID].FindIndex(w => w.warnType == curWarnInfo.warnType && w.warnDataCode == curWarnInfo.warnDataCode) == -1)
            {
                allDevicesWarnInfos[moudleID].Add(curWarnInfo);
            }
        }
    }

    /// <summary>
    /// 添加警告信息
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="IoModuleObject"></param>
    /// <param name="couplerObj"></param>
    /// <param name="sendToWebStatus"></param>
    /// <param name="deviceWarn"></param>
    public bool AddWarns(string ip, ProjectStruc.IOModuleObject IoModuleObject, ProjectStruc.CouplerObject couplerObj, List<string> sendToWebStatus, ProjectStruc.DeviceWarnInfo deviceWarn)
    {
        // The warning goes to the module when one was found, otherwise to the coupler (protocol id
        // 0). Returns true only when something new was stored, which is what triggers a page
        // refresh.
        bool isAdd = false;
        if (IoModuleObject != null)
        {
            // The device id is recorded for the status payload whether or not the warning is new.
            if (!sendToWebStatus.Contains(IoModuleObject.id))
            {
                sendToWebStatus.Add(IoModuleObject.id);
            }
            // Same identity as elsewhere: warning type plus code. An already stored warning is
            // neither duplicated nor logged again.
            if (IoModuleObject.warnInfos.FindIndex(w => w.warnType == deviceWarn.warnType && w.warnDataCode == deviceWarn.warnDataCode) == -1)
            {
                IoModuleObject.warnInfos.Add(deviceWarn);
                isAdd = true;
                RefWarnInfoLog(IoModuleObject.id, couplerObj, deviceWarn, 1);
            }
        }
        else
        {
            if (!sendToWebStatus.Contains(couplerObj.id))
            {
                sendToWebStatus.Add(couplerObj.id);
            }
            if (couplerObj.warnInfos.FindIndex(w => w.warnType == deviceWarn.warnType && w.warnDataCode == deviceWarn.warnDataCode) == -1)
            {
                couplerObj.warnInfos.Add(deviceWarn);
                isAdd = true;
                RefWarnInfoLog(couplerObj.id, couplerObj, deviceWarn, 1);

            }
        }
        return isAdd;
    }

    /// <summary>
    /// 消除警告信息，并写入日记记录
    /// </summary>
    private bool EliminateDeviceWarns(List<ProjectStruc.DeviceWarnInfo> deviceWarnInfos, int protocolModuleId, Dictionary<int, List<ProjectStruc.DeviceWarnInfo>> allDevicesWarnInfos, ProjectStruc.CouplerObject couplerObj, string logModuleId)
    {
        // Returns true when at least one stored warning was removed.
        bool isDelete = false;
        // The device reported nothing this cycle, so all of its stored warnings are cleared, each
        // logged with status 0 before removal.
        if (!allDevicesWarnInfos.ContainsKey(protocolModuleId))
        {
            //处理消除警告
            if (deviceWarnInfos.Count > 0)
            {
                var rmList = deviceWarnInfos.ToList();
                foreach (var rm in rmList)
                {
                    RefWarnInfoLog(logModuleId, couplerObj, rm, 0);
                }
                deviceWarnInfos.Clear();
                isDelete = true;
            }
        }
        else
        {
            //  处理设备上的警告
            var rmList = deviceWarnInfos.ToList();
            foreach (var d in rmList)
            {
                // A stored warning survives only if the same type and code was reported again this
                // cycle.
                if (!allDevicesWarnInfos[protocolModuleId].Exists(w => w.warnType == d.warnType && w.warnDataCode == d.warnDataCode))
                {
                    RefWarnInfoLog(logModuleId, couplerObj, d, 0);

                    deviceWarnInfos.Remove(d);
                    isDelete = true;
                }
            }
        }
        return isDelete;
    }

    /// <summary>
    /// 指定IP探测警告信息，允许消除警告
    /// </summary>
    /// <param name="ip"></param>
    /// <param name="allDevicesWarnInfos"></param>
    /// <returns></returns>
    public bool EliminateWarns(string ip, Dictionary<int, List<ProjectStruc.DeviceWarnInfo>> allDevicesWarnInfos)
    {
        bool isDelete = false; // 是否发送网页	
        ProjectStruc.CouplerObject curCouplerObject = null;
        ProjectStruc.IOModuleObject curIOModuleObject = null;
        // Protocol id "0" selects the coupler for this host; without it, neither coupler nor
        // module warnings are cleared for this host.
        int findRet = Program.getPackageConfigData.GetModuleByIpAndWarnModuleIdFast(ip, "0", ref curCouplerObject, ref curIOModuleObject);
        if (findRet != 0)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnCouplerNotFoundByIP", ip));
            return false;
        }

        //耦合器收发数据
        bool couplerCleared = EliminateDeviceWarns(curCouplerObject.warnInfos, 0, allDevicesWarnInfos, curCouplerObject, curCouplerObject.id);
        if (couplerCleared)
        {
            isDelete = true;
        }

        //模块收发数据
        var curModules = packageConfigData.GetAllModulesByIp(ip);
        foreach (var ioModule in curModules)
        {
            int protocolId = -1;
            // The collected keys are protocol ids, so each module must map to the same number the
            // device sends: the physical station number for XBus, the logical one for XBF.
            if (ioModule.masterType == ModuleMasterType.XBus)
            {
                protocolId = ioModule.phyStationNum;
            }
            else if (ioModule.masterType == ModuleMasterType.XBF)
            {
                protocolId = ioModule.logicStationNum;
            }
            // For any other master type protocolId stays -1. That never matches a key (keys come
            // from one byte, 0 to 255), so all of that module's warnings are cleared.
            bool moduleCleared = EliminateDeviceWarns(ioModule.warnInfos, protocolId, allDevicesWarnInfos, curCouplerObject, ioModule.id);
            if (moduleCleared)
            {
                isDelete = true;
            }
        }

        return isDelete;
    }

    /// <summary>
    /// 写网页和日志信息
    /// </summary>
    public void RefWarnInfoLog(string webModuleId, ProjectStruc.CouplerObject curCouplerObject, ProjectStruc.DeviceWarnInfo deviceWarn, int warnStatus)
    {
        string webLogMsgInfo = string.Empty;
        string webMsgType = string.Empty;
        string addressInfo = string.Empty;
        // Status 1 logs a warning being raised (web type "Warn"); any other value logs it being
        // cleared ("Info").
        if (warnStatus == 1)
        {
            webLogMsgInfo = TranslationManagerUtil.GenerateLog("Warn_9");
            webMsgType = "Warn";
        }
        else
        {
            webLogMsgInfo = TranslationManagerUtil.GenerateLog("Warn_10");
            webMsgType = "Info";
        }

        // The address in the message is the coupler IP on Ethernet, otherwise the serial port
        // name.
        if (PublicPrarm.communicateType == CommunicateType.Ethernet)
        {
            addressInfo = curCouplerObject.ip;
        }
        else
        {
            addressInfo = PublicPrarm.comName;
        }
        // An id of exactly two '*'-separated parts whose second part is "1" is taken as a coupler,
        // and its own label is used without a module lookup.
        if (webModuleId.Split('*').Length == 2 && webModuleId.Split('*')[1] == "1")
        {
            log = TranslationManagerUtil.GenerateLog("Warn_11", addressInfo, curCouplerObject.label, webModuleId, webLogMsgInfo, deviceWarn.warnContent);
            writeLog.SetWebLogBarMsg(webMsgType, log);
            writeLog.WriteLogInfo(log);
        }
        else
        {
            ProjectStruc.CouplerObject moduleCouplerObject = null;
            ProjectStruc.IOModuleObject curIOModuleObject = null;
            // Any other id is resolved to its module; if the lookup fails the change is logged as
            // not found and not shown on the page.
            int findRet = packageConfigData.GetModuleByModuleIdFast(webModuleId, ref moduleCouplerObject, ref curIOModuleObject);
            if (findRet != 0)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnModuleNotFoundByID", webModuleId));
                return;
            }
            if (curIOModuleObject != null)
            {
                // Whole-module warnings (type 0xFF) use the format without a channel; channel
                // warnings add the channel name.
                if (deviceWarn.warnType == 0xFF)
                {
                    log = TranslationManagerUtil.GenerateLog("Warn_11", addressInfo, curIOModuleObject.label, curIOModuleObject.id, webLogMsgInfo, deviceWarn.warnContent);
                }
                else
                {
                    log = TranslationManagerUtil.GenerateLog("Warn_12", addressInfo, curIOModuleObject.label, curIOModuleObject.id, deviceWarn.warnChannleName, webLogMsgInfo, deviceWarn.warnContent);
                }
                writeLog.SetWebLogBarMsg(webMsgType, log);
                writeLog.WriteLogInfo(log);
                return;
            }
            // Reached when the id resolves but gives no module object.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("WarnModuleLogNotFound", webModuleId.ToString()));
            return;
        }
    }

    /// <summary>
    /// 发送网页获取警告信息
    /// </summary>
    public void SendWebGetWarningInfo(string ip, string moduleName, string webModuleIdx)
    {
        // Always ends with warnData set, holding an empty list when there is no scan data or the
        // id can't be resolved.
        List<WarnInfo> warnInfos = new List<WarnInfo>();
        if (packageConfigData.scanDevice == null || packageConfigData.scanDevice.data == null)
        {
            warnData = new WarnData("warningData", warnInfos);
            return;
        }


        ProjectStruc.CouplerObject curCouplerObject = null;
        ProjectStruc.IOModuleObject curIOModuleObject = null;
        int findRet = packageConfigData.GetModuleByIpAndModuleIdFast(ip, webModuleIdx, ref curCouplerObject, ref curIOModuleObject);
        if (findRet == 0)
        {
            //判断是不是耦合器
            if (webModuleIdx.Split('*').Length == 2 && webModuleIdx.Split('*')[1] == "1")
            {
                if (curCouplerObject.warnInfos.Count > 0)
                {
                    foreach (var deviceWarn in curCouplerObject.warnInfos)
                    {
                        // Coupler warnings are reported with channel "ModuleWarn" and module index
                        // "0", matching protocol id 0 for the coupler.
                        warnInfos.Add(new WarnInfo("1", deviceWarn.warnTypeName, deviceWarn.warnDataCode, deviceWarn.warnContent, "ModuleWarn", curCouplerObject.ip, curCouplerObject.macAddr, moduleName, "0"));
                    }
                }
            }
            else
            {
                //判断是不是模块
                int protocolId = -1;
                if (curIOModuleObject.masterType == ModuleMasterType.XBus)
                {
                    protocolId = curIOModuleObject.phyStationNum;
                }
                else if (curIOModuleObject.masterType == ModuleMasterType.XBF)
                {
                    protocolId = curIOModuleObject.logicStationNum;

                }
                //这种情况是模块情况
                if (curIOModuleObject != null && curIOModuleObject.warnInfos.Count > 0)
                {
                    foreach (var deviceWarn in curIOModuleObject.warnInfos)
                    {
                        warnInfos.Add(new WarnInfo("1", deviceWarn.warnTypeName, deviceWarn.warnDataCode, deviceWarn.warnContent, deviceWarn.warnChannleName, curCouplerObject.ip, curCouplerObject.macAddr, moduleName, protocolId.ToString()));
                    }
                }
            }
        }
        warnData = new WarnData("warningData", warnInfos);
    }


    /// <summary>
    /// 警告信息数据类
    /// </summary>
    public class WarnInfo
    {
        /// <summary>
        /// Each WarnSendWebGetWarningInfo entry sets id to "1".
        /// </summary>
        public string id { get; set; }
        public string warningType { get; set; }
        public string warningCode { get; set; }
        public string warningContent { get; set; }
        public string warningChannel { get; set; }
        public string ip { get; set; }
        public string macAddr { get; set; }
        public string moduleName { get; set; }

        public string moduleIdx { get; set; }

        public WarnInfo(string idValue, string warningTypeValue, string warningCodeValue,
            string warningContentValue, string warningChannelValue, string ipValue, string macValue,
            string moduleNameValue, string moduleIdxValue)
        {
            id = idValue;
            warningType = warningTypeValue;
            warningCode = warningCodeValue;
            warningContent = warningContentValue;
            warningChannel = warningChannelValue;
            ip = ipValue;
            macAddr = macValue;
            moduleName = moduleNameValue;
            moduleIdx = moduleIdxValue;
        }
    }

    /// <summary>
    /// Pairs the fixed key "warningData" with the warnings of one device.
    /// </summary>
    public class WarnData
    {
        public string key { get; set; }
        public List<WarnInfo> data { get; set; }

        public WarnData(string keyValue, List<WarnInfo> warnInfos)
        {
            key = keyValue;
            data = warnInfos;

        }
    }
    /// <summary>
    /// Pairs the fixed key "warnStatus" with the ids of devices that have warnings to show.
    /// </summary>
    public class WarnStatus
    {
        public string key { get; set; }
        public List<string> data { get; set; }

        public WarnStatus(string keyValue, List<string> warnStatus)
        {
            key = keyValue;
            data = warnStatus;
        }
    }
    /// <summary>
    /// 判断警告信息是否一致，刷新网页
    /// </summary>
    /// <param name="curStructData"></param>
    /// <param name="consistented"></param>
    public void JudgeCouplerWarnInfos(StructDataVO curStructData, ref bool consistented)
    {
        // Sets consistented to false when any matched coupler holds warnings. Raises an "Error"
        // page message only when a coupler goes from no warnings on the previous call to some on
        // this one, using PublicPrarm.couplerWarnsArr as per-coupler memory.
        string addressInfo = string.Empty;
        consistented = true; //默认校验一致
        if (packageConfigData.scanDevice == null || packageConfigData.scanDevice.data == null)
        {
            return;
        }
        // The flag index follows the order of curStructData.modules, so couplerWarnsArr must have
        // at least that many slots. A coupler with no scanned match keeps its previous flag.
        int curArrIdx = 0;
        foreach (CouplerObjectVO curStructModule in curStructData.modules)
        {
            // Only the first scanned data entry is searched, matching couplers by IP.
            foreach (ProjectStruc.CouplerObject curCouplerObject in packageConfigData.scanDevice.data[0].modules)
            {
                if (curCouplerObject.ip == curStructModule.ip)
                {
                    if (curCouplerObject.warnInfos.Count <= 0)
                    {
                        PublicPrarm.couplerWarnsArr[curArrIdx] = false; //本次无警告
                        break;
                    }
                    else
                    {
                        if (!PublicPrarm.couplerWarnsArr[curArrIdx])
                        {
                            addressInfo = curStructModule.ip;
                            if (PublicPrarm.communicateType == CommunicateType.Ethernet)
                            {
                                addressInfo = curStructModule.ip;
                            }
                            else
                            {
                                addressInfo = curCouplerObject.serialPort;
                            }
                            // Repeated calls while a warning persists don't repeat this message,
                            // because the flag is already true.
                            writeLog.SetWebLogBarMsg("Error", TranslationManagerUtil.GenerateLog("Checke_5", addressInfo)); //产生报警信息
                        }
                        consistented = false;
                        PublicPrarm.couplerWarnsArr[curArrIdx] = true; //本次有警告
                    }
                }
            }
            curArrIdx++;
        }
    }

    /// <summary>
    /// 断开设备重置模块告警信息
    /// </summary>
    public void ClearAllWarnDataInfo()
    {
        try
        {
            // Same mutex as RefreshSendWebWarningStatus, so clearing can't interleave with a
            // merge.
            Program.sockSendLock.WaitOne();
            if (packageConfigData.scanDevice == null || packageConfigData.scanDevice.data == null)
            {
                warnStatus = new WarnStatus("warnStatus", new List<string>());
                return;
            }
            // Clears coupler and module warnings of the first scanned data entry. Unlike
            // EliminateDeviceWarns, nothing is logged for the removed warnings.
            foreach (var module in packageConfigData.scanDevice.data[0].modules)
            {
                module.warnInfos.Clear();
                var modules = packageConfigData.GetAllModulesByIp(module.ip);
                foreach (var ioModule in modules)
                {
                    ioModule.warnInfos.Clear();
                }
            }
            // An empty status list replaces the previous one after clearing.
            warnStatus = new WarnStatus("warnStatus", new List<string>());
        }
        finally
        {
            Program.sockSendLock.ReleaseMutex();
        }
    }
}
