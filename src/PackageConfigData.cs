/*
 * Turns a coupler scan into the project tree the web side shows, and serves lookups into it. A
 * scan entry point (Ethernet, serial or EtherCAT) fills raw coupler data through the
 * lower-computer helper and reads XBF topology where the XML catalogue allows it.
 * PackageProcessModuleConfigs then builds one CouplerObject per coupler with its XBus modules
 * under "port0", lays out process-data offsets, grafts any XBF tree, logs checks and stores
 * everything in scanDevice. BuildModuleIndexes then fills dictionaries over scanDevice for the
 * Get...Fast lookups, and the update methods edit the same objects in place. SetLowerComputerMsg
 * must run before any scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.NetworkInformation;
using CCWin.SkinClass;
using SCADAParser;
using System.Text.Json;
using Newtonsoft.Json;
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.model;
using IOConfigTool.model.coupler;
using IOConfigTool.model.module;
using IOConfigTool.dto.coupler;
using IOConfigTool.util;

public class PackageConfigData : IDisposable
{
    /// <summary>
    /// The XML device catalogue is taken from Program when the instance is created. Every coupler
    /// and module id lookup in this class goes through it, and an id missing from it aborts or
    /// skips the item, depending on the caller.
    /// </summary>
    private ParseXML configXml = Program.configXml;
    /// <summary>
    /// Set only through SetLowerComputerMsg. Every scan, reboot and topology method dereferences
    /// it, so it must be assigned before those are called.
    /// </summary>
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    private WriteLog writeLog = new WriteLog();
    /// <summary>
    /// Scratch list used while a scan result is assembled. PackageProcessModuleConfigs hands it to
    /// scanDevice and then replaces the field with an empty list, so after a successful scan the
    /// data lives only in scanDevice.data.
    /// </summary>
    public List<ProjectStruc.StructObject> strucObjectList = new List<ProjectStruc.StructObject>();
    /// <summary>
    /// Current scan result. Every lookup and update method reads only data[0], the single "project"
    /// entry whose modules are the couplers.
    /// </summary>
    public ProjectStruc.ScanDevice scanDevice;
    /// <summary>
    /// The four lookup tables map a string key to the owning coupler and the module object. The
    /// keys are the web id, "mac*webId", "ip*webId" and "ip*stationNumber" for alarms. They hold
    /// the same object references as scanDevice, so in-place edits are seen through both.
    /// </summary>
    private Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)> moduleIdIndex;
    private Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)> macModuleIndex;
    private Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)> ipModuleIndex;
    private Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)> warnModuleIndex;
    /// <summary>
    /// False until BuildModuleIndexes succeeds; each public lookup rebuilds the tables on demand
    /// while it is false.
    /// </summary>
    private bool indexBuilt = false;
    /// <summary>
    /// Only a warning threshold: a coupler reporting more modules than this logs a warning, but
    /// every reported module is still processed.
    /// </summary>
    private int MAX_MODULE_NUM = 32;

    /// <summary>
    /// SendARP and inet_addr are the Windows IP helper and Winsock exports used by GetMacBySendARP.
    /// </summary>
    [DllImport("Iphlpapi.dll")]
    private static extern int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);

    [DllImport("Ws2_32.dll")]
    private static extern Int32 inet_addr(string ip);

    /// <summary>
    /// IPs of the couplers in the current scan, in dictionary order. It is rebuilt by each
    /// PackageProcessModuleConfigs and edited in place by UpdateCouplerIpByMacAndModuleId.
    /// </summary>
    public List<string> ipList = new List<string>();

    public bool configStatus = false;

    /// <summary>
    /// Drops the lookup tables and swaps in an empty ScanDevice, so the next lookup tries to
    /// rebuild the indexes from that empty result.
    /// </summary>
    public void Dispose()
    {
        ClearModuleIndexes();
        scanDevice = new ProjectStruc.ScanDevice();
    }

    /// <summary>
    /// Static event shared by all instances. The first argument is a level such as "Info", "Warn"
    /// or "Error" and the second is an already translated message; every raise uses ?.Invoke, so
    /// having no subscriber is fine.
    /// </summary>
    public delegate void SendLogToweb(string type, string info);
    public static event SendLogToweb GetLogToweb;

    /// <summary>
    /// The ref parameter is only read; the field keeps a reference to the same helper object the
    /// caller holds.
    /// </summary>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        this.analysisLowerComputerMsg = analysisLCMsg;
    }

    public enum IOMatchedStatus
    {
        MATCHED,            // 匹配正确
        NOT_MATCHED,        // 不匹配
        REAL_MORE,          // 实际比数据保存的多
        REAL_LESS           // 实际比数据保存的少
    }

    /// <summary>
    /// Resolves the MAC of a host on the local segment by ARP. SendARP writes the six MAC bytes
    /// into the Int64 in memory order, so on little-endian Windows byte b0 is the least
    /// significant. The hex string therefore reads "b5b4b3b2b1b0", and the loop takes two digits at
    /// a time from the right to produce "b0:b1:b2:b3:b4:b5". The SendARP return code is not
    /// checked; if macInfo stays 0 the result is "00:00:00:00:00:00".
    /// </summary>
    public static string GetMacBySendARP(string remoteIP)
    {
        StringBuilder macAddress = new StringBuilder();

        try
        {
            Int32 remote = inet_addr(remoteIP);

            Int64 macInfo = new Int64();
            Int32 length = 6;
            SendARP(remote, 0, ref macInfo, ref length);

            // PadLeft restores leading zero digits so there are always 12 hex digits for the six
            // two-character Substring calls below.
            string macHex = Convert.ToString(macInfo, 16).PadLeft(12, '0').ToUpper();

            int x = 12;
            for (int i = 0; i < 6; i++)
            {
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
            // On an exception, returns whatever pairs were already appended, possibly an empty
            // string.
            return macAddress.ToString();
        }
    }

    /// <summary>
    /// Finds an interface on this machine that is up and owns the given IP, and returns its
    /// physical address bytes. Returns null when no interface matches or enumeration throws; the
    /// error only goes to the console.
    /// </summary>
    private static byte[] GetMacAddress(System.Net.IPAddress ipAddress)
    {
        byte[] macAddress = null;

        try
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in interfaces)
            {
                if (ni.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation info in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.Equals(ipAddress))
                        {
                            macAddress = ni.GetPhysicalAddress().GetAddressBytes();
                            break;
                        }
                    }
                }

                // The inner break only leaves the address loop; this check ends the interface loop
                // once a match has been found.
                if (macAddress != null)
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error getting MAC address: " + ex.Message);
        }

        return macAddress;
    }

    /// <summary>
    /// Ethernet scan step. "ScanFailed" is the helper's failure sentinel; any other string counts
    /// as success, and the found couplers are left in couplerConfigInfoDict. On failure, scanDevice
    /// records the failure with the current strucObjectList and returnMsg gets a translated
    /// message.
    /// </summary>
    private int PackageScanCouplers(ref string returnMsg, string localIP, int scanType, 
        List<IOConfigTool.model.IPAddressInfo> ipAddressInfos, ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict)
    {
        string couplerInfoByScanRet = analysisLowerComputerMsg.GetCouplerInfoByScan(localIP, scanType, 
                    ipAddressInfos, ref couplerConfigInfoDict);
        if (couplerInfoByScanRet == "ScanFailed")
        {
            scanDevice = new ProjectStruc.ScanDevice(couplerInfoByScanRet, strucObjectList);
            returnMsg = TranslationManagerUtil.GenerateLog("CouplerScan_12");
            return -1;
        }

        return 0;
    }
    
    /// <summary>
    /// Serial variant that scans the given COM port name, with the same sentinel and return
    /// contract as the Ethernet overload.
    /// </summary>
    public int PackageScanCouplers(ref string returnMsg, string comName, ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict)
    {
        string couplerInfoByScanRet = analysisLowerComputerMsg.GetCouplerInfoByScan(comName, ref couplerConfigInfoDict);
        if (couplerInfoByScanRet == "ScanFailed")
        {
            scanDevice = new ProjectStruc.ScanDevice(couplerInfoByScanRet, strucObjectList);
            returnMsg = TranslationManagerUtil.GenerateLog("Serial_20_ScanNull");
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// EtherCAT variant of the scan step, with the same sentinel handling and -1 on failure.
    /// </summary>
    public int PackageByEtherCATScanCouplers(ref string returnMsg, ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict)
    {
        string couplerInfoByScanRet = analysisLowerComputerMsg.GetCouplerInfoByEtherCATScan(ref couplerConfigInfoDict);
        if (couplerInfoByScanRet == "ScanFailed")
        {
            scanDevice = new ProjectStruc.ScanDevice(couplerInfoByScanRet, strucObjectList);
            returnMsg = TranslationManagerUtil.GenerateLog("EcCouplerScanNone");
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Maps any non-zero result from the helper's reboot call to -1.
    /// </summary>
    public int PackageRebootCoupler(string localIP, ushort port)
    {
        int ret = analysisLowerComputerMsg.RebootCoupler(localIP, port);
        if (ret != 0)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Compares the module ids read from a coupler with the ids saved in it, position by position.
    /// An empty saved list counts as matched. If the common prefix differs, the result is
    /// NOT_MATCHED and the log names every saved module. If the prefix agrees but the lengths
    /// differ, the result is REAL_MORE or REAL_LESS and the log names only the surplus or missing
    /// modules. Example: real [A,B,C] against saved [A,B] gives REAL_MORE, listing C. Any id absent
    /// from the catalogue ends the check as NOT_MATCHED, with its hex id logged.
    /// </summary>
    public IOMatchedStatus CheckModuleIdsMatched(List<byte[]> couplerRealIds, List<byte[]> couplerSavedIds, string comunicatePrarm)
    {
        string strInfo = "";
        if (couplerSavedIds.Count == 0)
        {
            strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_27", comunicatePrarm);
            GetLogToweb?.Invoke("Info", strInfo);
            writeLog.WriteLogInfo(strInfo);

            return IOMatchedStatus.MATCHED;
        }

        string strInfoInDetail = "";
        IOMatchedStatus matched = IOMatchedStatus.MATCHED;
        // Only the overlapping positions are compared here; the entries beyond minCount decide
        // between REAL_MORE and REAL_LESS below.
        int minCount = Math.Min(couplerRealIds.Count, couplerSavedIds.Count);
        for (int i = 0; i < minCount; i++)
        {
            // Each id entry must hold at least four bytes; bytes after the fourth are not
            // compared.
            if (couplerRealIds[i][0] != couplerSavedIds[i][0] ||
                couplerRealIds[i][1] != couplerSavedIds[i][1] ||
                couplerRealIds[i][2] != couplerSavedIds[i][2] ||
                couplerRealIds[i][3] != couplerSavedIds[i][3])
            {
                matched = IOMatchedStatus.NOT_MATCHED;
                break;
            }
        }
        // A full match needs both an equal prefix and equal counts; an equal prefix with unequal
        // counts falls into the else branch.
        if (matched == IOMatchedStatus.MATCHED && couplerRealIds.Count == couplerSavedIds.Count)
        {
            strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_33", comunicatePrarm);
            GetLogToweb?.Invoke("Info", strInfo);
            writeLog.WriteLogInfo(strInfo);
            return IOMatchedStatus.MATCHED;
        }
        else
        {
            if (matched == IOMatchedStatus.NOT_MATCHED)
            {
                for (int i = 0; i < couplerSavedIds.Count; i++)
                {
                    // Saved ids are decoded little-endian into the catalogue id used to look up
                    // the module name for the message.
                    uint moduleId = IndianTrans.LEToUInt(couplerSavedIds[i]);
                    ParseXML.IOModuleInfo ioModuleInfo = configXml.FindIoModuleById(moduleId);
                    if (ioModuleInfo == null)
                    {
                        strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_34", comunicatePrarm, moduleId.ToString("x8"));
                        GetLogToweb?.Invoke("Error", strInfo);
                        writeLog.WriteLogInfo(strInfo);
                        return IOMatchedStatus.NOT_MATCHED;
                    }

                    strInfoInDetail = strInfoInDetail + ioModuleInfo.basicInfo.deviceName + " ";
                }
            
                // When the listed names contain the C01SP device name, a different message is used
                // that also carries the equipment series.
                if (strInfoInDetail.Contains(PublicPrarm.C01SPDevice))
                {
                    strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_35", comunicatePrarm, 
                        PublicPrarm.equipmentSeries, strInfoInDetail);
                }
                else
                {
                    strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_36", comunicatePrarm, 
                        strInfoInDetail);
                }
                GetLogToweb?.Invoke("Error", strInfo);
                writeLog.WriteLogInfo(strInfo);

                return IOMatchedStatus.NOT_MATCHED;
            }
            else if (couplerRealIds.Count > couplerSavedIds.Count)
            {
                // Surplus modules are the real entries past the saved count; each must be in the
                // catalogue for the message to be built.
                for (int i = couplerSavedIds.Count; i < couplerRealIds.Count; i++)
                {
                    uint moduleId = IndianTrans.LEToUInt(couplerRealIds[i]);
                    ParseXML.IOModuleInfo ioModuleInfo = configXml.FindIoModuleById(moduleId);
                    if (ioModuleInfo == null)
                    {
                        strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_34", comunicatePrarm, moduleId.ToString("x8"));
                        GetLogToweb?.Invoke("Error", strInfo);
                        writeLog.WriteLogInfo(strInfo);
                        return IOMatchedStatus.NOT_MATCHED;
                    }

                    strInfoInDetail = strInfoInDetail + ioModuleInfo.basicInfo.deviceName + " ";
                }

                strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_37", comunicatePrarm, strInfoInDetail);
                GetLogToweb?.Invoke("Error", strInfo);
                writeLog.WriteLogInfo(strInfo);
                return IOMatchedStatus.REAL_MORE;
            }
            else if (couplerRealIds.Count < couplerSavedIds.Count)
            {
                for (int i = couplerRealIds.Count; i < couplerSavedIds.Count; i++)
                {
                    uint moduleId = IndianTrans.LEToUInt(couplerSavedIds[i]);
                    ParseXML.IOModuleInfo ioModuleInfo = configXml.FindIoModuleById(moduleId);
                    if (ioModuleInfo == null)
                    {
                        strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_34", comunicatePrarm, moduleId.ToString("x8"));
                        GetLogToweb?.Invoke("Error", strInfo);
                        writeLog.WriteLogInfo(strInfo);
                        return IOMatchedStatus.NOT_MATCHED;
                    }

                    strInfoInDetail = strInfoInDetail + ioModuleInfo.basicInfo.deviceName + " ";
                }

                strInfo = TranslationManagerUtil.GenerateLog("CouplerScan_38", comunicatePrarm, strInfoInDetail);
                GetLogToweb?.Invoke("Error", strInfo);
                writeLog.WriteLogInfo(strInfo);
                return IOMatchedStatus.REAL_LESS;
            }

            return IOMatchedStatus.NOT_MATCHED;
        }
    }

    /// <summary>
    /// Logs, per coupler IP, whether the topology read now matches the one stored on the coupler.
    /// No stored topology is logged as info and skipped. A stored topology with nothing read now is
    /// an error; otherwise CompareNodeInfo decides. Results go only to the logs; nothing is
    /// returned or changed.
    /// </summary>
    private void CheckXBFModuleIdsMatched(Dictionary<string, TopologyConvertedInfo> topologyInfoDict)
    {
        foreach (var kvp in topologyInfoDict)
        {
            string couplerIP = kvp.Key;
            TopologyConvertedInfo topologyInfo = kvp.Value;
            
            if (topologyInfo.HistoryNodeInfo == null)
            {
                string notSavedInfo = TranslationManagerUtil.GenerateLog("XBFTopology_NoSaved", couplerIP);
                GetLogToweb?.Invoke("Info", notSavedInfo);
                writeLog.WriteLogInfo(notSavedInfo);
                continue;
            }
            
            // The check above already continues when nothing is stored, so here only the current
            // read can be missing.
            if (topologyInfo.CurrentNodeInfo == null && topologyInfo.HistoryNodeInfo != null)
            {
                string lostInfo = TranslationManagerUtil.GenerateLog("XBFTopology_Lost", couplerIP);
                GetLogToweb?.Invoke("Error", lostInfo);
                writeLog.WriteLogInfo(lostInfo);
                continue;
            }
            
            bool isMatched = CompareNodeInfo(topologyInfo.CurrentNodeInfo, topologyInfo.HistoryNodeInfo, couplerIP);
            if (isMatched)
            {
                string matchedInfo = TranslationManagerUtil.GenerateLog("XBFTopology_Matched", couplerIP);
                GetLogToweb?.Invoke("Info", matchedInfo);
                writeLog.WriteLogInfo(matchedInfo);
            }
            else
            {
                // XBF拓扑不一致只记录日志，不影响匹配状态和后续配置流程
                string notMatchedInfo = TranslationManagerUtil.GenerateLog("XBFTopology_NotMatched", couplerIP);
                GetLogToweb?.Invoke("Error", notMatchedInfo);
                writeLog.WriteLogInfo(notMatchedInfo);
            }
        }
    }
    
    /// <summary>
    /// Recursively counts a node plus every node under all its ports; null gives 0. Example: a root
    /// whose single port holds two leaf nodes gives 3.
    /// </summary>
    private int CountAllNodes(NodeInfo nodeInfo)
    {
        if (nodeInfo == null)
            return 0;
            
        int count = 1; // 当前节点
        
        if (nodeInfo.PortInfoDic != null)
        {
            foreach (var port in nodeInfo.PortInfoDic.Values)
            {
                if (port.NodeInfoList != null)
                {
                    foreach (var subNode in port.NodeInfoList)
                    {
                        count += CountAllNodes(subNode);
                    }
                }
            }
        }
        
        return count;
    }
    
    /// <summary>
    /// Deep comparison of a current and a stored topology node. Checks run in order: presence,
    /// NodeID, NodeType, product id bytes, port dictionary presence and size. Then, for each
    /// current port, it checks that the port exists in history, its NetworkNum and NodeCount, and
    /// finally its child list through CompareNodeInfoList, which calls back here for each child.
    /// The first difference is written to the log file and ends the walk with false.
    /// </summary>
    private bool CompareNodeInfo(NodeInfo current, NodeInfo history, string ip)
    {
        if (current == null && history == null)
            return true;
            
        if (current == null || history == null)
        {
            string missingInfo = TranslationManagerUtil.GenerateLog("XBFTopology_NodeMissing", ip);
            writeLog.WriteLogInfo(missingInfo);
            return false;
        }
        
        if (current.NodeID != history.NodeID)
        {
            string diffInfo = TranslationManagerUtil.GenerateLog("XBFTopology_NodeIDDiff", ip, current.NodeID.ToString(), history.NodeID.ToString());
            writeLog.WriteLogInfo(diffInfo);
            return false;
        }
        
        if (current.NodeType != history.NodeType)
        {
            string diffInfo = TranslationManagerUtil.GenerateLog("XBFTopology_NodeTypeDiff", ip, current.NodeType.ToString(), history.NodeType.ToString());
            writeLog.WriteLogInfo(diffInfo);
            return false;
        }
        
        if (!CompareByteArrays(current.NodeProductID, history.NodeProductID))
        {
            string diffInfo = TranslationManagerUtil.GenerateLog("XBFTopology_ProductIDDiff", ip);
            writeLog.WriteLogInfo(diffInfo);
            return false;
        }
        
        // Two nodes without ports are equal once the checks above have passed.
        if (current.PortInfoDic == null && history.PortInfoDic == null)
            return true;
            
        if (current.PortInfoDic == null || history.PortInfoDic == null)
        {
            string missingInfo = TranslationManagerUtil.GenerateLog("XBFTopology_PortMissing", ip);
            writeLog.WriteLogInfo(missingInfo);
            return false;
        }
        
        // The port keys of both sides are joined with "、" so the log shows which ports each side
        // has.
        if (current.PortInfoDic.Count != history.PortInfoDic.Count)
        {
            string currentPorts = string.Join("、", current.PortInfoDic.Keys);
            string historyPorts = string.Join("、", history.PortInfoDic.Keys);
            string mismatchInfo = TranslationManagerUtil.GenerateLog("XBFTopologyNodePortMismatch", ip, currentPorts, historyPorts);
            writeLog.WriteLogInfo(mismatchInfo);
            return false;
        }
        
        foreach (var portKvp in current.PortInfoDic)
        {
            int portNum = portKvp.Key;
            PortInfo currentPort = portKvp.Value;
            
            // Ports are matched by key, not by enumeration order, so the two dictionaries may list
            // the same ports in any order.
            if (!history.PortInfoDic.ContainsKey(portNum))
            {
                string notFoundInfo = TranslationManagerUtil.GenerateLog("XBFTopology_PortNotFound", ip, portNum.ToString());
                writeLog.WriteLogInfo(notFoundInfo);
                return false;
            }
            
            PortInfo historyPort = history.PortInfoDic[portNum];
            
            // The path grows as the walk descends, e.g. "ip/Port1", then "ip/Port1/Node2", then
            // "ip/Port1/Node2/Port3". It only serves to locate differences in log messages.
            string portPath = $"{ip}/Port{portNum}";
            
            if (currentPort.NetworkNum != historyPort.NetworkNum || 
                currentPort.NodeCount != historyPort.NodeCount)
            {
                string diffInfo = TranslationManagerUtil.GenerateLog("XBFTopology_PortAttrDiff", portPath);
                writeLog.WriteLogInfo(diffInfo);
                return false;
            }
            
            if (!CompareNodeInfoList(currentPort.NodeInfoList, historyPort.NodeInfoList, portPath))
            {
                return false;
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Compares the child lists under one port. A length difference is logged with the names of the
    /// surplus or missing nodes, taken from past the end of the shorter list. Equal lengths are
    /// then checked as a multiset of product ids, with no log on failure. Finally the lists are
    /// compared node by node in order through CompareNodeInfo, with the path extended by "/NodeN",
    /// where N is the 1-based position.
    /// </summary>
    private bool CompareNodeInfoList(List<NodeInfo> currentList, List<NodeInfo> historyList, string path)
    {
        if (currentList == null && historyList == null)
            return true;
            
        if (currentList == null || historyList == null)
        {
            string missingInfo = TranslationManagerUtil.GenerateLog("XBFTopology_SubNodeListMissing", path);
            writeLog.WriteLogInfo(missingInfo);
            return false;
        }
        
        if (currentList.Count != historyList.Count)
        {
            if (currentList.Count > historyList.Count)
            {
                // Extra nodes are the current entries past the stored count. Each product id is
                // read from the first four bytes and shown by its catalogue name, or as hex when
                // the catalogue does not know it.
                var extraNodes = currentList.Skip(historyList.Count).Select(n => {
                    uint productId = BitConverter.ToUInt32(n.NodeProductID, 0);
                    ParseXML.IOModuleInfo moduleInfo = Program.configXml.FindIoModuleById(productId);
                    string deviceName = moduleInfo?.basicInfo?.deviceName ?? productId.ToString("X");
                    
                    return TranslationManagerUtil.GenerateLog("XBFTopology_NodeInfoFormat", deviceName);
                }).ToList();
                
                // 生成拼接分隔符
                string separator = TranslationManagerUtil.GenerateLog("XBFTopology_ListSeparator");
                
                // Split('/')[0] is the coupler IP at the start of the path. The text after the
                // last "Port" is the innermost port number: for "ip/Port1/Node2/Port3" it is "3".
                string extraInfo = TranslationManagerUtil.GenerateLog("XBFTopologySubNodeExtra", new string[] {
                    path.Split('/')[0],
                    path.Substring(path.LastIndexOf("Port") + 4), // 直接获取Port后面的数字部分
                    string.Join(separator, extraNodes)
                });
                writeLog.WriteLogInfo(extraInfo);
            }
            else
            {
                // Missing nodes are the stored entries past the current count, named the same way
                // as extra nodes above.
                var missingNodes = historyList.Skip(currentList.Count).Select(n => {
                    uint productId = BitConverter.ToUInt32(n.NodeProductID, 0);
                    ParseXML.IOModuleInfo moduleInfo = configXml.FindIoModuleById(productId);
                    string deviceName = moduleInfo?.basicInfo?.deviceName ?? productId.ToString("X");
                    
                    return TranslationManagerUtil.GenerateLog("XBFTopology_NodeInfoFormat", deviceName);
                }).ToList();
                
                // 生成拼接分隔符
                string separator = TranslationManagerUtil.GenerateLog("XBFTopology_ListSeparator");
                
                string missingInfo = TranslationManagerUtil.GenerateLog("XBFTopologySubNodeMissing", new string[] {
                    path.Split('/')[0],
                    path.Substring(path.LastIndexOf("Port") + 4), // 直接获取Port后面的数字部分
                    string.Join(separator, missingNodes)
                });
                writeLog.WriteLogInfo(missingInfo);
            }
            return false;
        }
        
        // Counts nodes per product id on each side. Equal counts for every id mean both lists hold
        // the same devices regardless of order; this is tested before the ordered walk below.
        var currentDevices = currentList.GroupBy(n => 
            BitConverter.ToUInt32(n.NodeProductID, 0)
        ).ToDictionary(g => g.Key, g => g.Count());
        
        var historyDevices = historyList.GroupBy(n => 
            BitConverter.ToUInt32(n.NodeProductID, 0)
        ).ToDictionary(g => g.Key, g => g.Count());
        
        if (currentDevices.Count != historyDevices.Count)
        {
            return false;
        }
        
        foreach (var kvp in currentDevices)
        {
            if (!historyDevices.ContainsKey(kvp.Key) || historyDevices[kvp.Key] != kvp.Value)
            {
                return false;
            }
        }
        
        // The ordered walk requires every position to match, so the same devices in a different
        // order still fail here.
        for (int i = 0; i < currentList.Count; i++)
        {
            string currentPath = $"{path}/Node{i+1}";
            if (!CompareNodeInfo(currentList[i], historyList[i], currentPath))
            {
                return false;
            }
        }
        
        return true;
    }
    
    /// <summary>
    /// Element-wise byte comparison: two nulls are equal, and a null against a non-null array is
    /// not.
    /// </summary>
    private bool CompareByteArrays(byte[] arr1, byte[] arr2)
    {
        if (arr1 == null && arr2 == null)
            return true;
            
        if (arr1 == null || arr2 == null)
            return false;
            
        if (arr1.Length != arr2.Length)
            return false;
            
        for (int i = 0; i < arr1.Length; i++)
        {
            if (arr1[i] != arr2[i])
                return false;
        }
        
        return true;
    }



    /// <summary>
    /// Builds the scan result from raw coupler data and optional XBF topology. For each coupler it
    /// resolves the XML entry, copies network settings, collects parameters and builds one
    /// IOModuleObject per reported module into "port0" while laying out offsets. It then grafts any
    /// XBF topology, warns about size limits and checks saved ids. An id unknown to the catalogue
    /// returns -1 at once, with returnMsg set; scanDevice then stays the empty object created at
    /// the start. On success, scanDevice holds one "project" entry and the indexes are rebuilt.
    /// </summary>
    public int PackageProcessModuleConfigs(ref string returnMsg, 
        Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict,
        Dictionary<string, TopologyConvertedInfo> topologyInfoDict)
    {
        scanDevice = new ProjectStruc.ScanDevice();
        List<ProjectStruc.CouplerObject> coupler = new List<ProjectStruc.CouplerObject>();
        strucObjectList = new List<ProjectStruc.StructObject>();
        ipList = new List<string>();
        // 1-based coupler counter that prefixes every web id, so the first coupler is "1*1" and
        // its modules are "1*2", "1*3" and so on.
        int CouplerNumOffset = 0;
        foreach (KeyValuePair<string, CouplerConfigInfo> kvp in couplerConfigInfoDict)
        {
            CouplerNumOffset++;

            CouplerConfigInfo configInfo = kvp.Value;

            ProjectStruc.CouplerObject c = new ProjectStruc.CouplerObject();
            // IP, gateway and mask bytes become strings here. c.ip then keys topologyInfoDict, the
            // IP indexes and ipList.
            c.ip = AnalysisMsgUtil.GetIPPretermerFromBytes(configInfo.ipAddr);
            c.gateway = AnalysisMsgUtil.GetIPPretermerFromBytes(configInfo.gwAddr);
            c.mask = AnalysisMsgUtil.GetIPPretermerFromBytes(configInfo.maskAddr);
            c.macAddr = AnalysisMsgUtil.GetMACFromBytes(configInfo.macAddr, true);
            c.deviceID = IndianTrans.LEToUInt(configInfo.deviceId);
            ParseXML.CouplerInfo couplerInfo = configXml.FindCouplerById(c.deviceID);
            if (couplerInfo == null)
            {
                returnMsg = TranslationManagerUtil.GenerateLog("CouplerScan_25", c.deviceID.ToString("X4"));
                writeLog.WriteLogInfo(returnMsg);
                return -1;
            }
            c.label = couplerInfo.deviceName;
            // Only couplers with communicateType 1 get their IP as the initial display name; the
            // others start with an empty name.
            c.name = couplerInfo.communicateType == 1 ? c.ip : "";
            c.byteOrder = configInfo.byteOrder;
            c.slaveNum = configInfo.ioModuleNum.ToString();
            c.couplerType = couplerInfo.deviceType;
            // Couplers with communicateType 0 are named in messages by the current COM port name,
            // the others by IP.
            string ipOrComName = couplerInfo.communicateType == 0 ? PublicPrarm.comName : c.ip;
            if (configInfo.ioModuleNum > MAX_MODULE_NUM)
            {
                GetLogToweb?.Invoke("Warn", TranslationManagerUtil.GenerateLog("CouplerScan_39", ipOrComName, c.slaveNum));
            }

            Dictionary<string, string> paraInfoKV = new Dictionary<string, string>();
            // Parameters are keyed by the XML name of their bussId. Ids not in the XML are
            // dropped, and on duplicate names the first value wins. Entries whose XML dataLen is
            // 32 use the string value; the others use the numeric value.
            for (int i = 0; i < configInfo.paraInfo.Length; i++)
            {
                int bussId = configInfo.paraInfo[i].bussId;
                if (couplerInfo.configDataDicId.ContainsKey(bussId))
                {
                    string key = couplerInfo.configDataDicId[bussId].name;
                    if (!paraInfoKV.ContainsKey(key))
                    {
                        string value = couplerInfo.configDataDicId[bussId].dataLen == 32 ? configInfo.paraInfo[i].valueString.ToString() : configInfo.paraInfo[i].value.ToString();
                        paraInfoKV.Add(key, value);
                    }
                }
            }

            c.couplerName = couplerInfo.deviceName;
            c.versionInfo = couplerInfo.versionInfo;

            // 结构信息
            string[] deviceStructData = couplerInfo.strucData.Split('*');
            // strucData must hold three '*'-separated decimals. The A, Q and X totals start from
            // the coupler's own values, and each module's three values are added in the loop. Too
            // few parts or a non-number throws out of this method.
            decimal structInfo_A = Decimal.Parse(deviceStructData[0]);
            decimal structInfo_Q = Decimal.Parse(deviceStructData[1]);
            decimal structInfo_X = Decimal.Parse(deviceStructData[2]);

            // 耦合器类型
            string deviceType = couplerInfo.deviceType;
            string couplerNameDes = couplerInfo.CouplerNameDes;
            
            string couplerElec = couplerInfo.electricUse.ToString();

            // The coupler's own up and down lengths sit at the start of the process image, so
            // module offsets begin right after them.
            int upProcedureDataLenMax = couplerInfo.upProcedureDataLen;
            int downProcedureDataLenMax = couplerInfo.downProcedureDataLen;
            
            // 检查模式控制位使能参数，如果为0则兼容旧版本
            if (paraInfoKV.ContainsKey("enableCtrlWord") && paraInfoKV["enableCtrlWord"] == "0")
            {
                upProcedureDataLenMax = 0;  // 上行帧模式控制位长度设为0
            }
            
            // Totals and running offsets. The up total starts at the coupler's up length, while
            // the down total starts at 0. The four offset counters are advanced by
            // SaveModuelProcedureDataBytes. Example: with a coupler up length of 2, a 12-channel
            // digital input module takes 2 bytes at up offset 2, and the next module starts at 4.
            int upProcedureDataLen = upProcedureDataLenMax;                  // 上行过程数据长度
            int downProcedureDataLen = 0;                                    // 下行过程数据长度
            int upProcedureDataCount = upProcedureDataLenMax;                // 上行过程数据偏移
            int downProcedureDataCount = downProcedureDataLenMax;            // 下行过程数据偏移
            int couplerUpProcedureDataCount = upProcedureDataLenMax;         // 上位机上行过程数据偏移
            int couplerDownProcedureDataCount = downProcedureDataLenMax;     // 上位机下行过程数据偏移
            int moduleNum = 0;

            List<byte[]> moduleIdList = new List<byte[]>();
            List<ProjectStruc.IOModuleObject> extendModuleList = new List<ProjectStruc.IOModuleObject>();
            // 与IO模块通信；获取IO模块信息
            if (configInfo.desInfo == null || configInfo.desInfo.Length == 0)
            {
                moduleNum = 0;
            }
            else
            {
                // A null or empty desInfo yields a coupler with no modules and skips the loop.
                moduleNum = configInfo.desInfo.Length;
            }
            // Modules arrive in physical order, so station numbers run in opposite directions.
            // With 3 modules, j=0 gives phy 1 and logic 3, and j=2 gives phy 3 and logic 1.
            for (int j = 0; j < moduleNum; j++)
            {
                ProjectStruc.IOModuleObject m = new ProjectStruc.IOModuleObject();
                uint moduleId = IndianTrans.LEToUInt(configInfo.desInfo[j].deviceId);
                ParseXML.IOModuleInfo xmlIOInfo = configXml.FindIoModuleById(moduleId);
                // An unknown module id aborts the whole scan result, not just this coupler, even
                // when earlier couplers were already built.
                if (xmlIOInfo == null)
                {
                    returnMsg = TranslationManagerUtil.GenerateLog("CouplerScan_26", moduleId.ToString("X4"));
                    writeLog.WriteLogInfo(returnMsg);
                    return -1;
                }
                m.deviceID = moduleId;
                m.label = xmlIOInfo.basicInfo.deviceName;
                m.ip = c.ip;
                m.versionInfoModule = AnalysisMsgUtil.ParseSoftwareVersionToString(xmlIOInfo.basicInfo.softwareVersion);
                m.macAddr = c.macAddr;
                m.moduleElec = xmlIOInfo.basicInfo.electricUse.ToString() + "mA";
                m.logicStationNum = moduleNum - j;        // 扫描获取的IO模块顺序和逻辑站号相反
                m.phyStationNum = j + 1;
                // Module web ids continue after the coupler's own "*1": the first module of the
                // second coupler is "2*2". These ids become moduleIdIndex keys and the prefixes of
                // XBF children created later.
                m.id = $"{CouplerNumOffset}*{j + 2}";
                m.type = "module";
                
                if (xmlIOInfo.basicInfo.extendInterfaceCount > 0)
                {
                    m.isExtend = true;
                }
                else
                {
                    m.isExtend = false;
                }

                // 耦合器下面的模块全部改为主扩展模式
                if (xmlIOInfo.basicInfo.masterType == 1)
                {
                    // XBus模块，不需要主扩展模式
                    m.isMainExtend = false;
                }
                else
                {
                    // XBF模块需要主扩展模式
                    if (xmlIOInfo.basicInfo.productType == (int)ModuleProductType.SWITCH)
                    {
                        // 交换机模块，不需要主扩展模式
                        m.isMainExtend = false;
                    }
                    else
                    {
                        // 非交换机XBF模块，需要主扩展模式
                        m.isMainExtend = true;
                    }
                }
                m.isMainExtend = true;
                m.isExtend = false;

                // The display name is the catalogue device name followed by a translated suffix.
                m.name = xmlIOInfo.basicInfo.deviceName + TranslationManagerUtil.GenerateLog("CouplerConnect_15");
                m.childrenNum = 0;
                m.strucDataModule = xmlIOInfo.basicInfo.structData;

                m.extendInterfaceCount = xmlIOInfo.basicInfo.extendInterfaceCount;
                m.xmlIOInfo = xmlIOInfo;    // 临时
                m.productType = (ModuleProductType)xmlIOInfo.basicInfo.productType;
                // Assigns this module's sizes and offsets from the catalogue and advances the four
                // counters passed by ref. Call order therefore equals address order in the process
                // image.
                SaveModuelProcedureDataBytes(couplerInfo, ref m, xmlIOInfo, 
                    ref upProcedureDataCount, ref downProcedureDataCount, 
                    ref couplerUpProcedureDataCount, ref couplerDownProcedureDataCount);

                // Each module's structData must also hold three '*'-separated decimals, which are
                // added onto the coupler totals.
                structInfo_A = structInfo_A + Decimal.Parse(xmlIOInfo.basicInfo.structData.Split('*')[0]);
                structInfo_Q = structInfo_Q + Decimal.Parse(xmlIOInfo.basicInfo.structData.Split('*')[1]);
                structInfo_X = structInfo_X + Decimal.Parse(xmlIOInfo.basicInfo.structData.Split('*')[2]);

                // The sizes come from SaveModuelProcedureDataBytes; a module type other than
                // Digital, Analog or Dynamic gets none assigned there.
                upProcedureDataLen += m.upLoadDataSize;
                downProcedureDataLen += m.downLoadDataSize;

                extendModuleList.Add(m);
                // The raw id bytes from desInfo are kept in module order for
                // CheckModuleIdsMatched.
                moduleIdList.Add(configInfo.desInfo[j].deviceId);

            }

            // The coupler's own web id is always "N*1". Lookups treat a two-part id ending in "1"
            // as the coupler itself.
            c.id = CouplerNumOffset + "*1";
            c.type = "coupler";
            c.isMainExtend = true;
            c.isExtend = false;

            // An electricUse of "NA" is shown as it is; any other value gets an "mA" suffix.
            c.couplerElec = couplerInfo.electricUse == "NA" ? couplerInfo.electricUse : couplerInfo.electricUse + "mA";
            c.strucData = couplerInfo.strucData;
            
            // 设置协议类型基本信息
            c.masterType = couplerInfo.masterType;
            
            //耦合器的过程数据偏移量
            c.upLoadDataOffset = 0;
            c.downLoadDataOffset = 0;
            // The coupler's own slot starts at offset 0. Its up size is the length after the
            // enableCtrlWord adjustment, while its down size is taken straight from the XML.
            c.upLoadDataSize = upProcedureDataLenMax;
            c.downLoadDataSize = couplerInfo.downProcedureDataLen;
            
            // 设置过程数据基本信息
            c.couplerUpProcedureDataCount = couplerUpProcedureDataCount;
            // After the loop these counters hold the next free offsets, and
            // CalculateModuleOffsetMapping continues XBF offsets from them.
            c.couplerDownProcedureDataCount = couplerDownProcedureDataCount;
            c.upProcedureDataCount = upProcedureDataCount;
            c.downProcedureDataCount = downProcedureDataCount;
            c.versionInfo = AnalysisMsgUtil.GetVisionStringFromBytes(configInfo.versionInfo, true);
            
            c.paraInfoKV = paraInfoKV;
            // "com3" becomes "3". Replace is case-sensitive, so an upper-case "COM" prefix is
            // kept, and a null comName gives "".
            c.serialPort = PublicPrarm.comName?.Replace("com", "") ?? "";

            // XBus modules always go under the key "port0". ProcessXBFTopologyData may replace
            // this dictionary or hang XBF ports under a root module.
            c.extends.Add("port0", extendModuleList);
            
            // XBF拓扑信息已在外层预处理完成
            if (topologyInfoDict != null && topologyInfoDict.ContainsKey(c.ip))
            {
                // Topology is grafted only when a current node was read; a topology that exists
                // only in storage leaves the coupler as built.
                TopologyConvertedInfo topologyInfo = topologyInfoDict[c.ip];
                if (topologyInfo.CurrentNodeInfo != null)
                {
                    // 处理XBF拓扑数据，整合到couplerObj中
                    // 使用module.phyStationNum，module.id
                    ProcessXBFTopologyData(ref c, topologyInfo.CurrentNodeInfo, c.ip);
                }
            }
            
            coupler.Add(c);
            ipList.Add(c.ip);

            // 判断各个组装导出，合理数据范围提示
            if (upProcedureDataLen > couplerInfo.maxUpDataLen)
            {
                // The limit checks only log errors to the web; the coupler is kept and processing
                // goes on. The totals compared are the sums built above, with the coupler's up
                // length included and its down length not.
                GetLogToweb?.Invoke("Error", TranslationManagerUtil.GenerateLog("CouplerScan_28", c.ip));
            }
            if (downProcedureDataLen > couplerInfo.maxDownDataLen)
            {
                GetLogToweb?.Invoke("Error", TranslationManagerUtil.GenerateLog("CouplerScan_29", c.ip));
            }
            if ((upProcedureDataLen + downProcedureDataLen) > couplerInfo.maxXBusTransmissionDataLen)
            {
                GetLogToweb?.Invoke("Error", TranslationManagerUtil.GenerateLog("CouplerScan_30", c.ip));
            }

            // Module ids are checked against the saved list only for XBus couplers, and the
            // returned status is used for nothing but the logs.
            if (couplerInfo.masterType == Conversion.ToInt32(ModuleMasterType.XBus
                ))
            {
                CheckModuleIdsMatched(moduleIdList, configInfo.ioModulesIdList, ipOrComName);
            }

            // The topology comparison covers every entry of topologyInfoDict and only writes logs.
            if (topologyInfoDict != null && topologyInfoDict.Count > 0)
            {
                CheckXBFModuleIdsMatched(topologyInfoDict);
            }
        }

        GetLogToweb?.Invoke("Info", TranslationManagerUtil.GenerateLog("CouplerScan_31", couplerConfigInfoDict.Count.ToString()));
        // All couplers go into a single StructObject of type "project", which the lookups later
        // read as scanDevice.data[0].
        strucObjectList.Add(new ProjectStruc.StructObject(TranslationManagerUtil.GeneratepRrarmName("Main_5"), "project", coupler));

        scanDevice = new ProjectStruc.ScanDevice("ScanSuccessed", strucObjectList);
        // The indexes are built from scanDevice, so this call must follow the assignment above.
        BuildModuleIndexes();
        // The local list and the strucObjectList field are replaced, while scanDevice keeps the
        // old references.
        coupler = new List<ProjectStruc.CouplerObject>();
        strucObjectList = new List<ProjectStruc.StructObject>();
        CouplerNumOffset = 0;

        return 0;
    }
    
    /// <summary>
    /// Grafts an XBF topology onto a coupler. The root node is either the coupler itself, whose
    /// ports then replace couplerObj.extends, or a module found in "port0" by logical station
    /// number, whose extends receive the ports. Offsets for all non-switch nodes are computed
    /// first, and the module tree is built with them afterwards. Any exception is written to the
    /// log, and the coupler keeps what it had.
    /// </summary>
    private void ProcessXBFTopologyData(ref ProjectStruc.CouplerObject couplerObj, NodeInfo nodeInfo, string couplerIP)
    {
        try
        {
            if (nodeInfo.PortInfoDic == null || nodeInfo.PortInfoDic.Count == 0)
            {
                return;
            }
            
            Dictionary<string, List<ProjectStruc.IOModuleObject>> extendModuleDic = new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
            byte phyStationNum = 0;
            string rootWebID = string.Empty;
            // A non-coupler root with no "port0" module of the same logical station number leaves
            // rootModuleObj null. Reading its fields below then throws, which lands in the catch.
            ProjectStruc.IOModuleObject rootModuleObj = couplerObj.extends["port0"].FirstOrDefault(m => m.logicStationNum == nodeInfo.LogstationNum);
            
            if (nodeInfo.NodeType == TopologyVar.NodeTypeCoupler) {
                phyStationNum = nodeInfo.PhystationNum;
                rootWebID = couplerObj.id;
            } else {
                phyStationNum = (byte)rootModuleObj.phyStationNum;
                rootWebID = rootModuleObj.id;
            }
            
            var couplerInfo = configXml.FindCouplerById(couplerObj.deviceID);
            // Collection, offset mapping and tree building must run in this order, because
            // MergeTopologyInfo reads its offsets from offsetMap by key.
            var moduleInfoList = CollectModuleInfoFromTopology(nodeInfo, couplerInfo.byteAlignment);

            // Besides returning the map, this call moves the coupler's device-side up and down
            // counters past the XBF data.
            var offsetMap = CalculateModuleOffsetMapping(moduleInfoList, couplerObj);
            
            MergeTopologyInfo(nodeInfo, couplerIP, phyStationNum, rootWebID, offsetMap, ref extendModuleDic, ref couplerObj);
            
            // An empty result, for example when every node was skipped, leaves the existing
            // extends untouched.
            if (extendModuleDic.Count > 0) {
                switch (nodeInfo.NodeType) {
                    case TopologyVar.NodeTypeCoupler:
                        couplerObj.extends = extendModuleDic;
                        break;
                    default:
                        if (couplerObj.extends.Count > 0 && rootModuleObj!=null) {
                            
                            rootModuleObj.extends = extendModuleDic;
                        }
                        break;
                }
                
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProcessXBFTopologySuccess", couplerIP, nodeInfo.PortInfoDic.Count.ToString()));
            }
        }
        catch (Exception ex)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ProcessXBFTopologyException", couplerIP, ex.Message));
        }
    }
    
    /// <summary>
    /// Builds the "portN" lists for the children of one node. Each child's moduleIndex is its
    /// 1-based position in the port list, counted even when a child is skipped, so ids keep their
    /// positions. CreateXBFModuleObject calls back here for children that have ports, which makes
    /// the walk recursive. Example ids: root "1*1", port 2, third node gives "1*1*2*3"; that node's
    /// first child on port 1 gives "1*1*2*3*1*1".
    /// </summary>
    public void MergeTopologyInfo(NodeInfo nodeInfo, string couplerIP, byte rootPhyNum, string webRootID, 
        Dictionary<string, ModuleInfoForOffset> offsetMap, 
        ref Dictionary<string, List<ProjectStruc.IOModuleObject>> extendModuleDic,  
        ref ProjectStruc.CouplerObject couplerObj)
    {
        // The ref dictionary is always replaced with a new one, and ports with no usable children
        // get no key.
        extendModuleDic = new Dictionary<string, List<ProjectStruc.IOModuleObject>>();

        if (nodeInfo.PortInfoDic != null && nodeInfo.PortInfoDic.Count > 0)
        {
            // 遍历端口信息，构建扩展数据
            foreach (var portKvp in nodeInfo.PortInfoDic)
            {
                int portNumber = portKvp.Key;
                string portKey = "port" + portNumber.ToString();

                PortInfo portInfo = portKvp.Value;
                
                if (portInfo.NodeInfoList != null && portInfo.NodeInfoList.Count > 0)
                {
                    List<ProjectStruc.IOModuleObject> moduleList = new List<ProjectStruc.IOModuleObject>();
                    
                    int moduleIndex = 1;
                    
                    foreach (NodeInfo subNodeInfo in portInfo.NodeInfoList)
                    {
                        // 创建XBF模块对象并设置所有属性
                        ProjectStruc.IOModuleObject moduleObj = CreateXBFModuleObject(
                            subNodeInfo, couplerIP, portNumber, rootPhyNum, webRootID, moduleIndex, offsetMap, ref couplerObj);
                        
                        if (moduleObj != null)
                        {
                            moduleList.Add(moduleObj);
                        }
                        
                        moduleIndex++;
                    }
                    
                    if (moduleList.Count > 0)
                    {
                        // 使用端口号作为扩展接口标识
                        extendModuleDic.Add(portKey, moduleList);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// 创建XBF模块对象
    /// </summary>
    private ProjectStruc.IOModuleObject CreateXBFModuleObject(NodeInfo nodeInfo,string couplerIP, 
        int portNumber, byte rootPhyNum,  string webRootID,  int moduleIndex,  Dictionary<string, ModuleInfoForOffset> offsetMap, ref ProjectStruc.CouplerObject couplerObj)
    {
        try
        {
            // 获取模块基本信息
            uint moduleDeviceId = IndianTrans.LEToUInt(nodeInfo.NodeProductID);
            var xmlIOInfo = configXml.FindIoModuleById(moduleDeviceId);
            if (xmlIOInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XBFModuleNotFound", couplerIP, moduleDeviceId.ToString("X")));
                return null;
            }
            
            // The key "parentPort*NodeID" has to equal the key CollectModuleInfoRecursive built
            // for the same node; otherwise offsetInfo stays null.
            string uniqueKey = $"{nodeInfo.ParentPortNum}*{nodeInfo.NodeID}";
            // A node counts as a switch when either the topology node type or the catalogue
            // product type says so. Switches get no process-data offsets and are built as
            // SwitchModuleObject.
            bool isSpecialModule = nodeInfo.NodeType == TopologyVar.NodeTypeSwitch || xmlIOInfo.basicInfo.productType == (int)ModuleProductType.SWITCH; // 交换机需要标记出来
            ModuleInfoForOffset offsetInfo = null;
            // TryGetValue is used only to fill offsetInfo, which is why the branch body is empty.
            if (!isSpecialModule && offsetMap.TryGetValue(uniqueKey, out offsetInfo))
            {
            }
            
            // 创建模块对象
            ProjectStruc.IOModuleObject moduleObj;
            if (isSpecialModule)
            {
                SwitchModuleObject switchModuleObj = new SwitchModuleObject();
                // A switch records the root's physical station number and its own parent port.
                switchModuleObj.ParentNodeID = rootPhyNum;
                switchModuleObj.ParentPortNum = nodeInfo.ParentPortNum;
                
                moduleObj = switchModuleObj;
            }
            else
            {
                moduleObj = new ProjectStruc.IOModuleObject();
            }
            
            
            // 设置基本属性
            moduleObj.deviceID = moduleDeviceId;
            moduleObj.logicStationNum = nodeInfo.LogstationNum;
            moduleObj.phyStationNum = nodeInfo.PhystationNum;
            moduleObj.macAddr = couplerObj.macAddr;
            moduleObj.ip = couplerIP;
            moduleObj.label = xmlIOInfo.basicInfo.deviceName;
            moduleObj.versionInfoModule = AnalysisMsgUtil.ParseSoftwareVersionToString(xmlIOInfo.basicInfo.softwareVersion);
            moduleObj.strucDataModule = xmlIOInfo.basicInfo.structData;
            // The web id is the parent id, then "*" and the port number, then "*" and the 1-based
            // position in that port's list.
            moduleObj.id = webRootID + "*" + portNumber.ToString() + "*" + moduleIndex.ToString();
            moduleObj.type = "module";
            moduleObj.moduleName = xmlIOInfo.basicInfo.deviceName;
            moduleObj.name = xmlIOInfo.basicInfo.deviceName;
            moduleObj.extendInterfaceCount = xmlIOInfo.basicInfo.extendInterfaceCount;
            
            // 添加主模块类型标记
            moduleObj.masterType = (ModuleMasterType)xmlIOInfo.basicInfo.masterType;
            moduleObj.productType = isSpecialModule ? ModuleProductType.SWITCH : (ModuleProductType)xmlIOInfo.basicInfo.productType;
            
            // 标记传感器节点
            if (xmlIOInfo.basicInfo.deviceProtocolType == "Sensor")
            {
                moduleObj.type = "sensorNode"; // 标记为传感器节点
            }

            if (xmlIOInfo.basicInfo.extendInterfaceCount > 0)
            {
                moduleObj.isExtend = true;
            }
            else
            {
                moduleObj.isExtend = false;
            }

            if (xmlIOInfo.basicInfo.masterType == 1)
            {
                // XBus模块，不需要主扩展模式
                moduleObj.isMainExtend = false;
            }
            else
            {
                // XBF模块需要主扩展模式
                if (xmlIOInfo.basicInfo.productType == (int)ModuleProductType.SWITCH)
                {
                    // 交换机模块，不需要主扩展模式
                    moduleObj.isMainExtend = false;
                }
                else
                {
                    // 非交换机XBF模块，需要主扩展模式
                    moduleObj.isMainExtend = true;
                }
            }
            
            // 设置从拓扑数据中获取的拨码号
            moduleObj.dialNumber = nodeInfo.DialNumber;
            
            var couplerInfo = configXml.FindCouplerById(couplerObj.deviceID);
            if (couplerInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CouplerScan_25", couplerObj.deviceID.ToString("X2")));
                return null;
            }
                
            // 设置过程数据偏移量
            if (isSpecialModule == false)
            {
                // Non-switch nodes copy their device-side and web-side offsets and sizes from
                // offsetMap. A null offsetInfo throws here, and the catch turns that into a logged
                // null.
                moduleObj.upLoadDataOffset = offsetInfo.UpOffset;
                moduleObj.downLoadDataOffset = offsetInfo.DownOffset;
                moduleObj.upLoadDataOffsetToWeb = offsetInfo.UpOffsetToWeb;
                moduleObj.downLoadDataOffsetToWeb = offsetInfo.DownOffsetToWeb;
                moduleObj.upLoadDataSize = offsetInfo.UpDataLength;
                moduleObj.downLoadDataSize = offsetInfo.DownDataLength;
                moduleObj.upLoadDataSizeToWeb = offsetInfo.UpDataLengthToweb;
                moduleObj.downLoadDataSizeToWeb = offsetInfo.DownDataLengthToweb;
            }

            // 递归构建端口下的子模块信息
            if (nodeInfo.PortInfoDic != null && nodeInfo.PortInfoDic.Count > 0)
            {
                // Children are built by recursing with this module's id as the parent id. The
                // extension count then becomes the number of ports actually present on the node.
                Dictionary<string, List<ProjectStruc.IOModuleObject>> subExtendModuleDic = new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
                
                // 递归处理子模块的端口信息
                MergeTopologyInfo(nodeInfo, couplerIP, rootPhyNum, moduleObj.id, 
                    offsetMap, ref subExtendModuleDic, ref couplerObj);
                
                moduleObj.extends = subExtendModuleDic;
                moduleObj.extendInterfaceCount = nodeInfo.PortInfoDic.Count;
            }
            else
            {
                moduleObj.extends = new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
            }

            // 设置其他属性
            moduleObj.childrenNum = 0;
            moduleObj.moduleElec = xmlIOInfo.basicInfo.electricUse.ToString() + "mA";
            moduleObj.snCode = "";
            moduleObj.xmlIOInfo = xmlIOInfo;
            
            return moduleObj;
        }
        catch (Exception ex)
        {
            // A failure skips only this node; MergeTopologyInfo drops null results and moves on to
            // the next position.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CreateXBFModuleException", couplerIP, ex.Message));
            return null;
        }
    }
    
    /// <summary>
    /// 从拓扑节点信息中收集模块数据
    /// </summary>
    /// <param name="nodeInfo"></param>
    /// <param name="byteAlignment"></param>
    /// <returns></returns>
    private List<ModuleInfoForOffset> CollectModuleInfoFromTopology(NodeInfo nodeInfo, int byteAlignment)
    {
        // Starts from the root's ports, so the root node itself is never collected.
        List<ModuleInfoForOffset> moduleInfoList = new List<ModuleInfoForOffset>();
        
        if (nodeInfo.PortInfoDic != null)
        {
            foreach (var portKvp in nodeInfo.PortInfoDic)
            {
                int portNum = portKvp.Key;
                PortInfo portInfo = portKvp.Value;
                
                if (portInfo.NodeInfoList != null)
                {
                    foreach (NodeInfo subNode in portInfo.NodeInfoList)
                    {
                        CollectModuleInfoRecursive(subNode, portNum, moduleInfoList, byteAlignment);
                    }
                }
            }
        }
        
        return moduleInfoList;
    }
    
    /// <summary>
    /// 递归收集模块信息
    /// </summary>
    /// <param name="nodeInfo"></param>
    /// <param name="portNumber"></param>
    /// <param name="moduleInfoList"></param>
    private void CollectModuleInfoRecursive(NodeInfo nodeInfo, int portNumber, List<ModuleInfoForOffset> moduleInfoList, int byteAlignment)
    {
        // 获取模块的过程数据信息
        uint moduleDeviceId = IndianTrans.LEToUInt(nodeInfo.NodeProductID);
        var ioModuleInfo = configXml.FindIoModuleById(moduleDeviceId);
        // A node whose product id is unknown is skipped together with its whole subtree, since the
        // return comes before the recursion.
        if (ioModuleInfo == null) return;

        bool isSpecialModule = nodeInfo.NodeType == TopologyVar.NodeTypeSwitch || ioModuleInfo.basicInfo.productType == (int)ModuleProductType.SWITCH; // 交换机需要标记出来
        
        //XML获取过程数据长度，并按字节对齐要求对齐
        int upProcedureDataLen = 0, downProcedureDataLen =0 ;
        int upProcedureDataLenToWeb = 0, downProcedureDataLenToWeb = 0;

        // The four locals start at 0, so any direction the module does not use stays 0 in the
        // collected entry.
        CalculateModuelProcedureDataBytesLen(byteAlignment, ioModuleInfo, ref upProcedureDataLen,
            ref downProcedureDataLen, ref upProcedureDataLenToWeb, ref downProcedureDataLenToWeb);
        // 交换机没有实际的偏移地址值，后面的子模块无需计算偏移地址
        if (isSpecialModule == false)
        {
            // portNumber is the top-level port, passed down unchanged. Every node in a subtree
            // shares it, both in its key and in its sort position.
            string uniqueKey = $"{portNumber}*{nodeInfo.NodeID}";
            ModuleInfoForOffset moduleInfo = new ModuleInfoForOffset
            {
                UniqueKey = uniqueKey,
                PortNum = portNumber,
                DialNumber = nodeInfo.DialNumber,
                NodeInfo = nodeInfo,
                UpDataLength = upProcedureDataLen,
                UpDataLengthToweb = upProcedureDataLenToWeb,
                DownDataLength = downProcedureDataLen,
                DownDataLengthToweb = downProcedureDataLenToWeb
            };
            moduleInfoList.Add(moduleInfo);
        }
        
        // 递归处理子模块
        if (nodeInfo.PortInfoDic != null)
        {
            // Switch nodes are not recorded, but their children still are.
            foreach (var portKvp in nodeInfo.PortInfoDic)
            {
                PortInfo subPortInfo = portKvp.Value;
                
                if (subPortInfo.NodeInfoList != null)
                {
                    foreach (NodeInfo subNode in subPortInfo.NodeInfoList)
                    {
                        CollectModuleInfoRecursive(subNode, portNumber, moduleInfoList, byteAlignment);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// 计算模块偏移量映射
    /// </summary>
    /// <param name="moduleInfoList"></param>
    /// <param name="couplerObj"></param>
    /// <returns></returns>
    private Dictionary<string, ModuleInfoForOffset> CalculateModuleOffsetMapping(List<ModuleInfoForOffset> moduleInfoList, ProjectStruc.CouplerObject couplerObj)
    {
        // Assigns offsets in order of top-level port, then dial number, regardless of tree shape.
        // Example: the coupler counters stand at up 6 and down 4. Module A (port 1, dial 1) has up
        // 2 and down 0; module B (port 1, dial 2) has up 4 and down 2. A then gets up 6 and down
        // 4, B gets up 8 and down 4, and the coupler counters end at up 12 and down 6.
        Dictionary<string, ModuleInfoForOffset> offsetMap = new Dictionary<string, ModuleInfoForOffset>();
        
        // 按端口号和拨码顺序排序
        List<ModuleInfoForOffset> sortedModules = moduleInfoList.OrderBy(m => m.PortNum).ThenBy((m => m.DialNumber)).ToList();
        
        // 初始化偏移量
        int upOffset = couplerObj.upProcedureDataCount;
        int downOffset = couplerObj.downProcedureDataCount;
        int upOffsetToWeb = couplerObj.couplerUpProcedureDataCount;
        int downOffsetToWeb = couplerObj.couplerDownProcedureDataCount;
        
        // 为每个模块分配偏移量
        foreach (var moduleInfo in sortedModules)
        {
            // The map stores the list entries themselves, so the offsets set next are visible
            // through it. A duplicate key keeps the last module.
            offsetMap[moduleInfo.UniqueKey] = moduleInfo;
            moduleInfo.UpOffset = upOffset;
            moduleInfo.DownOffset = downOffset;
            moduleInfo.UpOffsetToWeb = upOffsetToWeb;
            moduleInfo.DownOffsetToWeb = downOffsetToWeb;
            // 更新偏移量
            upOffset += moduleInfo.UpDataLength;
            upOffsetToWeb += moduleInfo.UpDataLengthToweb;
            downOffset += moduleInfo.DownDataLength;
            downOffsetToWeb += moduleInfo.DownDataLengthToweb;
        }
        
        // Only the device-side counters are written back; the coupler's web-side counters stay at
        // their pre-XBF values.
        couplerObj.upProcedureDataCount = upOffset;
        couplerObj.downProcedureDataCount = downOffset;
        
        return offsetMap;
    }
    
    /// <summary>
    /// Reads XBF topology over TCP port 50001 for every coupler whose catalogue entry supports it,
    /// passing the number of XBus modules. Couplers missing from the catalogue, without XBF support
    /// or whose read fails are logged and left out of the result. An exception for one coupler,
    /// including a duplicate IP on Add, is logged and the loop continues.
    /// </summary>
    public int PackageGetXBFTopologyInfo(Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict, 
        ref Dictionary<string, TopologyConvertedInfo> topologyInfoDict)
    {
        topologyInfoDict = new Dictionary<string, TopologyConvertedInfo>();
        
        // 遍历所有发现的耦合器
        foreach (var kvp in couplerConfigInfoDict)
        {
            string couplerIP = AnalysisMsgUtil.GetIPPretermerFromBytes(kvp.Value.ipAddr);
            ushort port = 50001; // TCP服务器端口，固定为50001
            
            // 获取耦合器信息
            uint couplerId = IndianTrans.LEToUInt(kvp.Value.deviceId);
            ParseXML.CouplerInfo couplerInfo = configXml.FindCouplerById(couplerId);
            if (couplerInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("GetXBFTopologyNoCouplerInfo", couplerIP, couplerId.ToString("X")));
                continue;
            }
            
            // 检查耦合器是否支持XBF拓扑功能
            if (!couplerInfo.supportXBF)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("GetXBFTopologyNotSupported", couplerIP));
                continue;
            }
            
            // 创建拓扑信息对象
            TopologyConvertedInfo topologyInfo = new TopologyConvertedInfo();
            
            try
            {
                // A coupler without desInfo ends the whole method with -1, keeping the entries
                // already added; the callers shown ignore this return value.
                if (kvp.Value.desInfo == null)
                {
                    return -1;
                }
                // 获取XBF拓扑信息
                int result = analysisLowerComputerMsg.GetTopologyOfXBF(couplerIP, port, 
                    kvp.Value.desInfo.Length, ref topologyInfo);
                
                if (result == 0)
                {
                    // 直接添加到结果字典
                    topologyInfoDict.Add(couplerIP, topologyInfo);
                    // The entry is added even when CurrentNodeInfo is null, so a stored topology
                    // can still be compared later.
                    if (topologyInfo.CurrentNodeInfo != null) {
                        string topologyInfoLog = TranslationManagerUtil.GenerateLog("CouplerHasXBFTopology", couplerIP);
                        GetLogToweb?.Invoke("Info", topologyInfoLog);
                        writeLog.WriteLogInfo(topologyInfoLog);
                    }
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("GetXBFTopologyFailed", couplerIP));
                }
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("GetXBFTopologyException", couplerIP, ex.Message));
            }
        }
        
        return 0;
    }
    
    /// <summary>
    /// Ethernet entry point: scan, read topology, build the result. Only a scan failure or an error
    /// from PackageProcessModuleConfigs gives -1, and the system step becomes online only on
    /// success.
    /// </summary>
    public int PackageConfigObjectsByScan(ref string returnMsg, string localIP, int scanType, 
        List<IOConfigTool.model.IPAddressInfo> ipAddressInfos)
    {
        // 第一步：扫描耦合器
        Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict = new Dictionary<string, CouplerConfigInfo>();
        if (PackageScanCouplers(ref returnMsg, localIP, scanType, ipAddressInfos, 
            ref couplerConfigInfoDict) == -1)
        {
            return -1;
        }

        // 第二步：获取XBF拓扑
        Dictionary<string, TopologyConvertedInfo> topologyInfoDict = new Dictionary<string, TopologyConvertedInfo>();
        PackageGetXBFTopologyInfo(couplerConfigInfoDict, ref topologyInfoDict);
        
        // 第三步: 处理所有耦合器
        int result = PackageProcessModuleConfigs(ref returnMsg, 
            couplerConfigInfoDict, topologyInfoDict);
        if (result == 0) {
            Program.sysStepStatus = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
        }

        return result;
    }
    
    /// <summary>
    /// Serial entry point with the same three steps. ipList is cleared first, so a failed scan
    /// leaves it empty.
    /// </summary>
    public int PackageConfigObjectsByScan(ref string returnMsg, string comName)
    {
        ipList.Clear();
        // 第一步：扫描耦合器
        Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict = new Dictionary<string, CouplerConfigInfo>();
        if (PackageScanCouplers(ref returnMsg, comName, ref 
            couplerConfigInfoDict) == -1)
        {
            return -1;
        }
        
        // 第二步：获取XBF拓扑
        Dictionary<string, TopologyConvertedInfo> topologyInfoDict = new Dictionary<string, TopologyConvertedInfo>();
        PackageGetXBFTopologyInfo(couplerConfigInfoDict, ref topologyInfoDict);
        
        // 第三步: 处理所有耦合器
        int result = PackageProcessModuleConfigs(ref returnMsg, 
            couplerConfigInfoDict, topologyInfoDict);
        if (result == 0) {
            Program.sysStepStatus = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
        }
        return result;
    }
    
    /// <summary>
    /// EtherCAT entry point with the same three steps and the same online-on-success rule.
    /// </summary>
    public int PackageConfigObjectsByEtherCATScan(ref string returnMsg)
    {
        // 第一步：扫描耦合器
        Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict = new Dictionary<string, CouplerConfigInfo>();
        if (PackageByEtherCATScanCouplers(ref returnMsg, ref 
            couplerConfigInfoDict) == -1)
        {
            return -1;
        }

        // 第二步：获取XBF拓扑
        Dictionary<string, TopologyConvertedInfo> topologyInfoDict = new Dictionary<string, TopologyConvertedInfo>();
        PackageGetXBFTopologyInfo(couplerConfigInfoDict, ref topologyInfoDict);
        
        // 第三步: 处理所有耦合器
        int result = PackageProcessModuleConfigs(ref returnMsg, 
            couplerConfigInfoDict, topologyInfoDict);
        if (result == 0) {
            Program.sysStepStatus = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
        }
        return result;
    }

    /// <summary>
    /// Sets one XBus module's sizes and offsets and advances the running offsets. The direction
    /// flag is "0" for down, "1" for up and "2" for both; Dynamic modules ignore it and always set
    /// both. A digital size is ceil(channels/8), so 12 channels give 2 bytes and 5 give 1. With
    /// byteAlignment 1 the web size is rounded up to even (1 becomes 2, 3 becomes 4). Web offsets
    /// advance by that padded size, device offsets by the raw size. Other module types change
    /// nothing.
    /// </summary>
    public void SaveModuelProcedureDataBytes(ParseXML.CouplerInfo couplerInfo, ref ProjectStruc.IOModuleObject moduleObj, 
        ParseXML.IOModuleInfo xmlIOInfo, ref int moduleUpDataOffset, ref int moduleDownDataOffset,
            ref int moduleUpDataOffsetToWeb, ref int moduleDownDataOffsetToWeb)
    {
        string downChannelFlagStr = "0", upChannelFlagStr = "1", allChannelFlagStr = "2";
        string upOrDownChannelFlag = xmlIOInfo.channelInfo.downOrUp.ToString();
        if ( xmlIOInfo.basicInfo.moduleType == "Digital")
        {
            // 数字量模块，每个通道占1bit，按字节向上取整
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                // Dividing by 8.0 keeps the fraction, so Math.Ceiling rounds a partial byte up.
                moduleObj.downLoadDataSize = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.downChannelInfoList.Count / 8.0));
                moduleObj.downLoadDataOffset = moduleDownDataOffset;
                moduleDownDataOffset = moduleDownDataOffset + moduleObj.downLoadDataSize;

                if (couplerInfo.byteAlignment == 1) {
                    // Adding size % 2 pads an odd size by one byte and leaves an even size
                    // unchanged.
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
                } else {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
                }
                moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
                moduleDownDataOffsetToWeb = moduleDownDataOffsetToWeb + moduleObj.downLoadDataSizeToWeb;
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.upLoadDataSize = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.upChannelInfoList.Count / 8.0));
                moduleObj.upLoadDataOffset = moduleUpDataOffset;
                moduleUpDataOffset = moduleUpDataOffset + moduleObj.upLoadDataSize;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
                } else {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
                }

                moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
                moduleUpDataOffsetToWeb = moduleUpDataOffsetToWeb + moduleObj.upLoadDataSizeToWeb;
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Analog")
        {
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.downLoadDataSize = xmlIOInfo.channelInfo.downChannelDataLen;
                moduleObj.downLoadDataOffset = moduleDownDataOffset;
                moduleDownDataOffset = moduleDownDataOffset + moduleObj.downLoadDataSize;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
                } else {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
                }

                moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
                moduleDownDataOffsetToWeb = moduleDownDataOffsetToWeb + moduleObj.downLoadDataSizeToWeb;
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.upLoadDataSize = xmlIOInfo.channelInfo.upChannelDataLen;
                moduleObj.upLoadDataOffset = moduleUpDataOffset;
                moduleUpDataOffset = moduleUpDataOffset + moduleObj.upLoadDataSize;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
                } else {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
                }

                moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
                moduleUpDataOffsetToWeb = moduleUpDataOffsetToWeb + moduleObj.upLoadDataSizeToWeb;
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Dynamic")
        {
            moduleObj.upLoadDataSize = xmlIOInfo.channelInfo.upChannelDataLen;
            moduleObj.downLoadDataSize = xmlIOInfo.channelInfo.downChannelDataLen;

            moduleObj.upLoadDataOffset = moduleUpDataOffset;
            moduleUpDataOffset = moduleUpDataOffset + moduleObj.upLoadDataSize;
            
            moduleObj.downLoadDataOffset = moduleDownDataOffset;
            moduleDownDataOffset = moduleDownDataOffset + moduleObj.downLoadDataSize;

            if (couplerInfo.byteAlignment == 1) {
                moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
                moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
            } else {
                moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
                moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
            }

            moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
            moduleUpDataOffsetToWeb = moduleUpDataOffsetToWeb + moduleObj.upLoadDataSizeToWeb;

            moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
            moduleDownDataOffsetToWeb = moduleDownDataOffsetToWeb + moduleObj.downLoadDataSizeToWeb;
        }
    }

    /// <summary>
    /// Applies the same size rules as SaveModuelProcedureDataBytes but only returns the lengths,
    /// for XBF offset planning. It writes only the refs for directions the module uses, so callers
    /// must zero them first.
    /// </summary>
    public void CalculateModuelProcedureDataBytesLen(int byteAlignment, ParseXML.IOModuleInfo xmlIOInfo, 
        ref int moduleUpDataLen, ref int moduleDownDataLen,
        ref int moduleUpDataLenToWeb, ref int moduleDownDataLenToWeb)
    {
        // 允许偏移量按字节对齐，目前只有上位机对齐
        string downChannelFlagStr = "0", upChannelFlagStr = "1", allChannelFlagStr = "2";
        string upOrDownChannelFlag = xmlIOInfo.channelInfo.downOrUp.ToString();
        if (xmlIOInfo.basicInfo.moduleType == "Digital")
        {
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleDownDataLen = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.downChannelInfoList.Count / 8.0));
                if (byteAlignment == 1) {
                    moduleDownDataLenToWeb = moduleDownDataLen + (moduleDownDataLen % 2);
                } else {
                    moduleDownDataLenToWeb = moduleDownDataLen;
                }
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleUpDataLen = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.upChannelInfoList.Count / 8.0));

                if (byteAlignment == 1) {
                    moduleUpDataLenToWeb = moduleUpDataLen + (moduleUpDataLen % 2);
                } else {
                    moduleUpDataLenToWeb = moduleUpDataLen;
                }
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Analog")
        {
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleDownDataLen = xmlIOInfo.channelInfo.downChannelDataLen;
                if (byteAlignment == 1) {
                    moduleDownDataLenToWeb = moduleDownDataLen + (moduleDownDataLen % 2);
                } else {
                    moduleDownDataLenToWeb = moduleDownDataLen;
                }
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleUpDataLen = xmlIOInfo.channelInfo.upChannelDataLen;
                if (byteAlignment == 1) {
                    moduleUpDataLenToWeb = moduleUpDataLen + (moduleUpDataLen % 2);
                } else {
                    moduleUpDataLenToWeb = moduleUpDataLen;
                }
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Dynamic")
        {
            moduleUpDataLen = xmlIOInfo.channelInfo.upChannelDataLen;
            moduleDownDataLen = xmlIOInfo.channelInfo.downChannelDataLen;

            if (byteAlignment == 1) {
                moduleDownDataLenToWeb = moduleDownDataLen + (moduleDownDataLen % 2);
                moduleUpDataLenToWeb = moduleUpDataLen + (moduleUpDataLen % 2);
            } else {
                moduleDownDataLenToWeb = moduleDownDataLen;
                moduleUpDataLenToWeb = moduleUpDataLen;
            }
        }
    }

    /// <summary>
    /// Applies the same size rules but places the module at the given offsets without advancing any
    /// counter; the caller owns the offset bookkeeping.
    /// </summary>
    public void SetModuleProcedureDataProperties(ParseXML.CouplerInfo couplerInfo, ref ProjectStruc.IOModuleObject moduleObj, ParseXML.IOModuleInfo xmlIOInfo, 
        int moduleUpDataOffset, int moduleDownDataOffset,
        int moduleUpDataOffsetToWeb, int moduleDownDataOffsetToWeb)
    {
        string downChannelFlagStr = "0", upChannelFlagStr = "1", allChannelFlagStr = "2";
        string upOrDownChannelFlag = xmlIOInfo.channelInfo.downOrUp.ToString();
        if (xmlIOInfo.basicInfo.moduleType == "Digital")
        {
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.downLoadDataSize = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.downChannelInfoList.Count / 8.0));
                moduleObj.downLoadDataOffset = moduleDownDataOffset;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
                } else {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
                }

                moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.upLoadDataSize = Conversion.ToInt32(Math.Ceiling(xmlIOInfo.channelInfo.upChannelInfoList.Count / 8.0));
                moduleObj.upLoadDataOffset = moduleUpDataOffset;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
                } else {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
                }

                moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Analog")
        {
            if (upOrDownChannelFlag == downChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.downLoadDataSize = xmlIOInfo.channelInfo.downChannelDataLen;
                moduleObj.downLoadDataOffset = moduleDownDataOffset;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
                } else {
                    moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
                }

                moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
            }

            if (upOrDownChannelFlag == upChannelFlagStr || upOrDownChannelFlag == allChannelFlagStr)
            {
                moduleObj.upLoadDataSize = xmlIOInfo.channelInfo.upChannelDataLen;
                moduleObj.upLoadDataOffset = moduleUpDataOffset;

                if (couplerInfo.byteAlignment == 1) {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
                } else {
                    moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
                }
                
                moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
            }
        }

        if (xmlIOInfo.basicInfo.moduleType == "Dynamic")
        {
            moduleObj.downLoadDataSize = xmlIOInfo.channelInfo.downChannelDataLen;
            moduleObj.upLoadDataSize = xmlIOInfo.channelInfo.upChannelDataLen;

            moduleObj.upLoadDataOffset = moduleUpDataOffset;
            moduleObj.downLoadDataOffset = moduleDownDataOffset;

            if (couplerInfo.byteAlignment == 1) {
                moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize + (moduleObj.upLoadDataSize % 2);
                moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize + (moduleObj.downLoadDataSize % 2);
            } else {
                moduleObj.upLoadDataSizeToWeb = moduleObj.upLoadDataSize;
                moduleObj.downLoadDataSizeToWeb = moduleObj.downLoadDataSize;
            }

            moduleObj.upLoadDataOffsetToWeb = moduleUpDataOffsetToWeb;
            moduleObj.downLoadDataOffsetToWeb = moduleDownDataOffsetToWeb;
        }
    }
    
    /// <summary>
    /// This updates the serial number and version of the module found by MAC plus web id. An empty
    /// MAC, a missing tree or a coupler id ending in "*1" (the lookup sets only the coupler)
    /// returns -1.
    /// </summary>
    public int SetModuleByMacAndModuleIdSN(string macAddr, string moduleIdx, string snCode, string versionModule)
    {
        if (macAddr != "" && scanDevice != null && scanDevice.data != null)
        {
            ProjectStruc.CouplerObject couplerObjTemp = null;
            ProjectStruc.IOModuleObject moduleObjTemp = null;
            
            // 使用索引快速查找模块
            int result = GetModuleByMacAndModuleIdFast(macAddr, moduleIdx, ref couplerObjTemp, ref moduleObjTemp);
            if (result == 0 && moduleObjTemp != null)
            {
                // 更新模块信息
                moduleObjTemp.snCode = snCode;
                moduleObjTemp.versionInfoModule = versionModule;
                return 0;
            }
            
            // 未找到匹配的模块
            return -1;
        }

        return -1;
    }
    
    /// <summary>
    /// Copies display names from an edited coupler list onto the scan result. Couplers match by IP,
    /// and modules by port key and list position; a module name is taken only when the ids at that
    /// position agree. Only direct entries of each port list are renamed, not nested XBF children.
    /// Returns 0 even when nothing matched.
    /// </summary>
    public int SetCouplerAndModuleRename(List<ProjectStruc.CouplerObject> couplerObjects)
    {
        if (scanDevice != null && scanDevice.data != null && couplerObjects != null)
        {
            // 更新所有匹配的元素属性
            foreach (ProjectStruc.CouplerObject couplerObj in couplerObjects)
            {
                for (int i = 0; i < scanDevice.data[0].modules.Count; i++)
                {
                    ProjectStruc.CouplerObject deviceCouplerObj = scanDevice.data[0].modules[i];
                    if (deviceCouplerObj.ip == couplerObj.ip)
                    {
                        // 更新耦合器信息
                        scanDevice.data[0].modules[i].name = couplerObj.name;

                        // 更新耦合器下面的模块名称
                        foreach (var kvp in couplerObj.extends)
                        {
                            string key = kvp.Key;
                            List<ProjectStruc.IOModuleObject> newModuleObjects = kvp.Value;
                            if (deviceCouplerObj.extends.ContainsKey(key))
                            {
                                List<ProjectStruc.IOModuleObject> extendModuleObjects = deviceCouplerObj.extends[key];
                                // Positions beyond the shorter of the two lists are ignored.
                                for (int j = 0; j < Math.Min(newModuleObjects.Count, extendModuleObjects.Count); j++) {
                                    if (newModuleObjects[j].id == extendModuleObjects[j].id) {
                                        scanDevice.data[0].modules[i].extends[key][j].name = newModuleObjects[j].name;
                                    }
                                }
                            }
                        }
                        // Only the first coupler with this IP is updated.
                        break;
                    }
                }
            }
            
            return 0;
        }

        return -1;
    }

    /// <summary>
    /// Translates the alarm texts of each coupler and of the modules directly in its port lists;
    /// nested XBF children are not visited. warnDataCode supplies the content, and warnTypeName is
    /// translated as a key. A channel name of the form "name index" has only its first word
    /// translated and the index kept. Returns -1 only when there is no scan data.
    /// </summary>
    public int UpdateModuleWarnInfo()
    {
        if (scanDevice != null && scanDevice.data != null)
        {
            foreach (ProjectStruc.CouplerObject deviceCouplerObj in scanDevice.data[0].modules)
            {
                foreach (ProjectStruc.DeviceWarnInfo deviceWarnInfo in deviceCouplerObj.warnInfos)
                {
                    deviceWarnInfo.warnContent = TranslationManagerUtil.GeneratepRrarmName(deviceWarnInfo.warnDataCode);
                    string warnTypeNameStr = deviceWarnInfo.warnTypeName;
                    string[] warnChannelNameStrs = deviceWarnInfo.warnChannleName.Split(' ');
                    // More than one part means the name contained a space. The name is rebuilt
                    // from the first two words, so any further words are dropped.
                    if (warnChannelNameStrs.Count() > 1) {
                        string warnChannelNameStr = warnChannelNameStrs[0];
                        string channelIdxStr = warnChannelNameStrs[1];
                        deviceWarnInfo.warnChannleName = TranslationManagerUtil.GeneratepRrarmName(warnChannelNameStr) +" "+ channelIdxStr;
                    }
                    
                    deviceWarnInfo.warnTypeName = TranslationManagerUtil.GeneratepRrarmName(warnTypeNameStr);
                }

                foreach (var kvp in deviceCouplerObj.extends)
                {
                    List<ProjectStruc.IOModuleObject> extendModuleObjects = kvp.Value;
                    foreach(ProjectStruc.IOModuleObject deviceModuleObj in extendModuleObjects)
                    {
                        foreach (ProjectStruc.DeviceWarnInfo deviceWarnInfo in deviceModuleObj.warnInfos)
                        {
                            deviceWarnInfo.warnContent = TranslationManagerUtil.GeneratepRrarmName(deviceWarnInfo.warnDataCode);
                            string warnTypeNameStr = deviceWarnInfo.warnTypeName;
                            string[] warnChannelNameStrs = deviceWarnInfo.warnChannleName.Split(' ');
                            if (warnChannelNameStrs.Count() > 1) {
                                string warnChannelNameStr = warnChannelNameStrs[0];
                                string channelIdxStr = warnChannelNameStrs[1];
                                deviceWarnInfo.warnChannleName = TranslationManagerUtil.GeneratepRrarmName(warnChannelNameStr) +" "+ channelIdxStr;
                            }
                            deviceWarnInfo.warnTypeName = TranslationManagerUtil.GeneratepRrarmName(warnTypeNameStr);
                        }
                    }
                }
            }
            return 0;
        }

        return -1;
    }

    /// <summary>
    /// Finds the first coupler with this MAC, changes its IP, mask and gateway, and replaces the
    /// old IP in ipList. Returns -1 if no coupler has the MAC or the old IP is not in ipList. The
    /// index keys built from the IP are not changed here; RebuildModuleIndexes refreshes them.
    /// </summary>
    public int UpdateCouplerIpByMacAndModuleId(string macAddr, string ip, string mask, string gw)
    {
        if (scanDevice != null && scanDevice.data != null)
        {
            // 更新所有匹配的元素属性
            string oldIp = "";
            foreach (ProjectStruc.CouplerObject deviceCouplerObj in scanDevice.data[0].modules)
            {
                if (deviceCouplerObj.macAddr == macAddr)
                {
                    oldIp = deviceCouplerObj.ip;
                    deviceCouplerObj.ip = ip;
                    deviceCouplerObj.mask = mask;
                    deviceCouplerObj.gateway = gw;
                    break;
                }
            }

            if (oldIp == "")
            {
                return -1;
            }
            
            for (int i = 0; i < ipList.Count; i++)
            {
                if (ipList[i] == oldIp)
                {
                    // The entry is replaced in place, so the order of ipList is kept.
                    ipList[i] = ip;
                    return 0;
                }
            }

            return -1;
        }

        return -1;
    }

    /// <summary>
    /// Adds one module and all its descendants to the tables under their coupler. The alarm key
    /// uses the physical station number for XBus masters and the logical one for XBF masters; any
    /// other master type gives "ip*-1". Modules with either station number at 0 stay out of the
    /// alarm table. Later entries overwrite earlier ones with the same key.
    /// </summary>
    private void BuildModuleIndexRecursive(ProjectStruc.CouplerObject coupler, ProjectStruc.IOModuleObject module)
    {
        // 按模块ID建立索引
        if (!string.IsNullOrEmpty(module.id))
        {
            moduleIdIndex[module.id] = (coupler, module);
        }
        
        // 按MAC地址和模块ID建立索引
        if (!string.IsNullOrEmpty(coupler.macAddr) && !string.IsNullOrEmpty(module.id))
        {
            string macKey = coupler.macAddr + "*" + module.id;
            macModuleIndex[macKey] = (coupler, module);
        }

        // 按IP和模块ID建立索引
        if (!string.IsNullOrEmpty(coupler.ip) && !string.IsNullOrEmpty(module.id))
        {
            string ipKey = coupler.ip + "*" + module.id;
            ipModuleIndex[ipKey] = (coupler, module);
        }

        // 按IP和模块告警地址建立索引
        if (module.phyStationNum > 0 && module.logicStationNum > 0) 
        {
            int useStationNum = -1;
            switch (module.masterType) 
            {
                case ModuleMasterType.XBus:
                    useStationNum = module.phyStationNum;
                    break;
                case ModuleMasterType.XBF:
                    useStationNum = module.logicStationNum;
                    break;
                default:
                    break;
            }
            
            string warnAddrKey = string.Format("{0}*{1}", coupler.ip, useStationNum);
            warnModuleIndex[warnAddrKey] = (coupler, module);
        }
        
        // 递归构建子模块索引
        if (module.extends != null)
        {
            foreach (var extend in module.extends)
            {
                foreach (var subModule in extend.Value)
                {
                    BuildModuleIndexRecursive(coupler, subModule);
                }
            }
        }
    }
    
    /// <summary>
    /// 构建模块索引
    /// </summary>
    private void BuildModuleIndexes()
    {
        // Without scan data, indexBuilt stays false, so each lookup retries the build and then
        // returns -1. Fresh dictionaries are made on every build, so entries from a previous scan
        // do not linger.
        if (scanDevice?.data == null || scanDevice.data.Count == 0)
        {
            indexBuilt = false;
            return;
        }
        
        // 初始化索引
        moduleIdIndex = new Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)>();
        macModuleIndex = new Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)>();
        ipModuleIndex = new Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)>();
        warnModuleIndex = new Dictionary<string, (ProjectStruc.CouplerObject, ProjectStruc.IOModuleObject)>();
        
        // 遍历所有耦合器和模块，建立索引
        foreach (var coupler in scanDevice.data[0].modules)
        {
            foreach (var extend in coupler.extends)
            {
                foreach (var module in extend.Value)
                {
                    BuildModuleIndexRecursive(coupler, module);
                }
            }
        }
        
        indexBuilt = true;
        // The logged count is the number of distinct web ids.
        writeLog.WriteLogInfo($"模块索引构建完成：{moduleIdIndex.Count} 个模块");
    }
    
    /// <summary>
    /// 根据模块ID快速查找模块
    /// </summary>
    public int GetModuleByModuleIdFast(string webModuleID, ref ProjectStruc.CouplerObject couplerObj, ref ProjectStruc.IOModuleObject moduleObj)
    {
        // Lazy build: the first lookup after a scan or a clear builds the tables.
        if (!indexBuilt)
        {
            BuildModuleIndexes();
        }
        
        if (!indexBuilt)
            return -1;
            
        // 直接从索引中查找
        if (moduleIdIndex != null && moduleIdIndex.ContainsKey(webModuleID))
        {
            var (coupler, module) = moduleIdIndex[webModuleID];
            couplerObj = coupler;
            moduleObj = module;
            return 0;
        }
        
        return -1;
    }
    
    /// <summary>
    /// 根据MAC地址和模块ID快速查找模块
    /// </summary>
    public int GetModuleByMacAndModuleIdFast(string macAddr, string moduleIdx, ref ProjectStruc.CouplerObject couplerObj, ref ProjectStruc.IOModuleObject moduleObj)
    {
        if (!indexBuilt)
        {
            BuildModuleIndexes();
        }
        
        if (!indexBuilt)
            return -1;
            
        // 特殊处理根节点——"1"
        if (moduleIdx.Split('*').Length == 2 && moduleIdx.Split('*')[1] == "1")
        {
            // A two-part id whose second part is "1", such as "2*1", names a coupler. Only
            // couplerObj is set, moduleObj keeps its incoming value, and the coupler is chosen by
            // MAC alone, not by the first part of the id.
            foreach (var coupler in scanDevice.data[0].modules)
            {
                if (coupler.macAddr == macAddr)
                {
                    couplerObj = coupler;
                    return 0;
                }
            }
            
            return -1;
        }

        // 构建查找键
        string key = macAddr + "*" + moduleIdx;
        
        // 直接从索引中查找
        if (macModuleIndex != null && macModuleIndex.ContainsKey(key))
        {
            var (coupler, module) = macModuleIndex[key];
            couplerObj = coupler;
            moduleObj = module;
            return 0;
        }
        
        return -1;
    }
    
    /// <summary>
    /// 根据IP地址和模块ID快速查找模块
    /// </summary>
    public int GetModuleByIpAndModuleIdFast(string ipAddr, string moduleIdx, ref ProjectStruc.CouplerObject couplerObj, ref ProjectStruc.IOModuleObject moduleObj)
    {
        if (!indexBuilt)
        {
            BuildModuleIndexes();
        }
        
        if (!indexBuilt)
            return -1;
        
        // 特殊处理根节点——"1"
        if (moduleIdx.Split('*').Length == 2 && moduleIdx.Split('*')[1] == "1")
        {
            // Same coupler rule as the MAC lookup, with the coupler chosen by IP alone.
            foreach (var coupler in scanDevice.data[0].modules)
            {
                if (coupler.ip == ipAddr)
                {
                    couplerObj = coupler;
                    return 0;
                }
            }
            
            return -1;
        }
        
        // 构建查找键
        string key = ipAddr + "*" + moduleIdx;
        
        // 直接从索引中查找
        if (ipModuleIndex != null && ipModuleIndex.ContainsKey(key))
        {
            var (coupler, module) = ipModuleIndex[key];
            couplerObj = coupler;
            moduleObj = module;
            return 0;
        }
        
        return -1;
    }

    /// <summary>
    /// 根据IP和模块地址快速查找模块
    /// </summary>
    public int GetModuleByIpAndWarnModuleIdFast(string ipAddr, string warnModuleIdx, ref ProjectStruc.CouplerObject couplerObj, ref ProjectStruc.IOModuleObject moduleObj)
    {
        if (!indexBuilt)
        {
            BuildModuleIndexes();
        }
        
        if (!indexBuilt)
            return -1;
        
        // 构建查找键
        string key;
        
        // 特殊处理根节点——"0"
        if (warnModuleIdx == "0")
        {
            // Alarm index "0" selects the coupler itself; other values are station numbers that
            // must match the keys built in BuildModuleIndexRecursive.
            foreach (var coupler in scanDevice.data[0].modules)
            {
                if (coupler.ip == ipAddr)
                {
                    couplerObj = coupler;
                    return 0;
                }
            }
            return -1;
        }
        else
        {
            key = ipAddr + "*" + warnModuleIdx;
        }
        
        
        // 直接从索引中查找
        if (warnModuleIndex != null && warnModuleIndex.ContainsKey(key))
        {
            var (coupler, module) = warnModuleIndex[key];
            couplerObj = coupler;
            moduleObj = module;
            return 0;
        }
        
        return -1;
    }
    
    /// <summary>
    /// 强制重建索引（当设备列表发生变化时调用）
    /// </summary>
    public void RebuildModuleIndexes()
    {
        // Clearing the flag first means a build that finds no data leaves the tables marked
        // unusable.
        indexBuilt = false;
        BuildModuleIndexes();
    }
    
    /// <summary>
    /// 获取指定IP下的所有模块
    /// </summary>
    public List<ProjectStruc.IOModuleObject> GetAllModulesByIp(string ipAddr)
    {
        if (!indexBuilt)
        {
            BuildModuleIndexes();
        }
        
        if (!indexBuilt)
            return null;
        
        List<ProjectStruc.IOModuleObject> result = new List<ProjectStruc.IOModuleObject>();
        
        // 从IP索引中查找所有属于该耦合器的模块
        if (ipModuleIndex != null)
        {
            // Keys are "ip*id", so the "*" after the IP keeps one IP from matching a longer one
            // that merely starts with it. The result is empty when nothing matches, and null only
            // when no index could be built.
            var matchingModules = ipModuleIndex
                .Where(kv => kv.Key.StartsWith(ipAddr + "*"))
                .Select(kv => kv.Value.Item2)
                .ToList();
            result.AddRange(matchingModules);
        }
        
        return result;
    }
    
    /// <summary>
    /// 清除所有索引（通讯断开时调用）
    /// </summary>
    public void ClearModuleIndexes()
    {
        // warnModuleIndex is not cleared here, but with indexBuilt false the next lookup rebuilds
        // all four tables before any of them is used.
        moduleIdIndex?.Clear();
        macModuleIndex?.Clear();
        ipModuleIndex?.Clear();
        indexBuilt = false;
    }
}
