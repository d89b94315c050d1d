/*
 * Uploads a coupler configuration edited in the web page and checks it against what the couplers
 * report. It can also save a coupler's module list or node topology back to the coupler.
 * UploadConfig reads each coupler through analysisLowerComputerMsg, fetches topology only when a
 * coupler supports XBF, lets Program.getPackageConfigData process the replies into scanDevice, and
 * then runs the three-level validation: coupler, port, then module subtree.
 * SaveIOModuleIdsToCoupler finds a coupler by MAC and module id, flattens its tree into fixed-size
 * nodes or collects module IDs, and sends them. Results go back through ref reply objects and the
 * infoMsg and statusCode fields, while PublicPrarm, Program.configXml and scanDevice hold the
 * state these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.dto.coupler;
using IOConfigTool.dto;
using IOConfigTool.model.coupler;
using IOConfigTool.util;
using static IOConfigTool.Program;

public class ManualConfiguration
{
    /// <summary>
    /// Every coupler read and write in this class goes through this object. SetLowerComputerMsg
    /// replaces the instance created here with the caller's.
    /// </summary>
    AnalysisLowerComputerMsg analysisLowerComputerMsg = new AnalysisLowerComputerMsg();
    PackageStatusMonitor packageStatusMonitor = new PackageStatusMonitor();
    public string infoMsg;
    WriteLog writeLog = new WriteLog();
    /// <summary>
    /// Taken from Program.configXml when the instance is constructed. Both ValidateModuleRecursive
    /// overloads read Program.configXml directly instead.
    /// </summary>
    private ParseXML configXml = Program.configXml;
    /// <summary>
    /// The same port is passed to every coupler request in UploadConfig and
    /// SaveIOModuleIdsToCoupler.
    /// </summary>
    ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
    public ManualReturnMsg manualReturnMsg;
    /// <summary>
    /// UploadConfig sets this field on every exit path. SaveIOModuleIdsToCoupler declares a local
    /// of the same name, so it leaves the field unchanged.
    /// </summary>
    public string statusCode = "";
    /// <summary>
    /// UploadConfig returns this list, not the web input, as the reply data on failures from the
    /// coupler read, processing and validation steps.
    /// </summary>
    public List<ProjectStruc.StructObject> strucObject = new List<ProjectStruc.StructObject>();

    private string couplersFromWeb;
    private string proNameFromWeb;
    private string proTypeFromWeb;

    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        // Only the reference is stored. Later calls then use the caller's analyzer and whatever
        // state it keeps.
        analysisLowerComputerMsg = analysisLCMsg;
    }

#region API接口
    /// <summary>
    /// Windows IP Helper call. It returns 0 on success and writes up to length bytes of the
    /// resolved hardware address into mac.
    /// </summary>
    [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
    static extern int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);

    /// <summary>
    /// Converts a dotted IPv4 string into the 32-bit network-order form that SendARP expects as its
    /// destination.
    /// </summary>
    [DllImport("Ws2_32.dll", EntryPoint = "inet_addr")]
    static extern Int32 inet_addr(string ip);
    /// <summary>
    /// 用ARP协议获得MAC(所有OS有效，只要可PING)
    /// </summary>
    /// <param name="remoteIP"></param>
    /// <returns></returns>
    public static string GetMacBySendARP(string remoteIP) {
        StringBuilder macAddress = new StringBuilder();
        try
        {
            // A string that is not a valid IPv4 address gives INADDR_NONE, so SendARP fails and
            // the method returns an empty string.
            Int32 remote = inet_addr(remoteIP);
            Int64 macinfo = new Int64();
            // The buffer size in bytes, which is the six bytes of an Ethernet address held in the
            // low part of macinfo.
            Int32 len = 6;

            int res = SendARP(remote, 0, ref macinfo, ref len);
            // No answer gives an empty string, as a failure below does.
            if (res != 0) {
                return macAddress.ToString();
            }
            // The six address bytes sit in memory order in the Int64. On little-endian hardware
            // the first byte is the least significant, so it ends up in the last two hex digits.
            // PadLeft keeps leading zero bytes in their positions.
            string macSrc = Convert.ToString(macinfo, 16).PadLeft(12, '0').ToUpper();
            int x = 12;

            // Reads the hex string from the end, two characters at a time, so bytes come out in
            // wire order. Example: macinfo 0x554433221100 gives macSrc "554433221100" and the
            // result "00:11:22:33:44:55". The colon is omitted only after the sixth pair.
            for (int i = 0; i < 6; i++) {
                if (i == 5) {
                    macAddress.Append(macSrc.Substring(x - 2, 2));
                }
                else {
                    macAddress.Append(macSrc.Substring(x - 2, 2) + ":");
                }
                x -= 2;
            }

            return macAddress.ToString();
        }
        catch {
            // Any exception, such as the native library not loading, returns the builder's
            // contents, which are normally still empty.
            return macAddress.ToString();
        }
    }



    /// <summary>
    /// Returns true at the first coupler whose little-endian device ID maps to an XML entry with
    /// supportXBF set. An ID missing from the XML counts as false through the null-conditional, and
    /// an empty dictionary gives false.
    /// </summary>
    private bool NeedXBFTopology(Dictionary<string, SCADAParser.CouplerConfigInfo> couplerConfigs)
    {
        foreach (var couplerInfo in couplerConfigs.Values) {
            uint deviceId = SCADAParser.IndianTrans.LEToUInt(couplerInfo.deviceId);
            var couplerXmlInfo = configXml.FindCouplerById(deviceId);
            if (couplerXmlInfo?.supportXBF == true) {
                return true;
            }
        }
        return false;
    }

    //进行配置项校验
    public ConfigValidationResult ValidateCouplerConfiguration(ProjectStruc.StructObject webConfig, ProjectStruc.ScanDevice deviceData)
    {
        // Validation starts as valid and stops at the first failure. The returned result then
        // comes from whichever level failed.
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        string comNameOrIp = string.Empty;//通讯方式

        // Only the first scanned data entry is compared. Its module list holds the couplers as the
        // devices reported them.
        if (deviceData?.data?[0]?.modules == null) {
            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_6");
            return result;
        }

        var deviceCouplers = deviceData.data[0].modules;
        foreach (var webCoupler in webConfig.modules) {
            //判断控制通讯方式是否是串口通讯
            if (PublicPrarm.communicateType == CommunicateType.Serial) {
                comNameOrIp = PublicPrarm.comName;
                // In serial mode the web coupler is changed in place to this address, so the match
                // below looks for a scanned coupler with the same address. The serial port name is
                // then used only in messages.
                webCoupler.ip = "0.0.0.0";
            }
            else {
                comNameOrIp = webCoupler.ip;
            }
            // Couplers are paired by address. If several scanned couplers share one, the first in
            // scan order is used.
            var deviceCoupler = deviceCouplers.FirstOrDefault(d => d.ip == webCoupler.ip);

            if (deviceCoupler == null) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_6");
                return result;
            }
            // The string comparison is ordinal and case-sensitive, so labels differing only in
            // case fail here.
            if (webCoupler.label != deviceCoupler.label) {
                //编辑的电脑通讯方式和现场的耦合器供应商名称不匹配。
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_9", comNameOrIp);
                return result;
            }

            // A coupler whose ports and modules don't match ends the loop. Later web couplers are
            // not checked.
            var moduleResult = ValidateModuleConfiguration(webCoupler, deviceCoupler);
            if (!moduleResult.IsValid)
                return moduleResult;
        }
        return result;
    }


    //进行配置项校验
    public ConfigValidationResult ValidateCouplerConfiguration(StructDataVO webConfig, ProjectStruc.ScanDevice deviceData)
    {
        // Same steps as the other overload, including the in-place address change in serial mode.
        // Only the type of the web project object differs, and the module check is chosen by the
        // web coupler's type.
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        string comNameOrIp = string.Empty;//通讯方式

        if (deviceData?.data?[0]?.modules == null) {
            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_6");
            return result;
        }

        var deviceCouplers = deviceData.data[0].modules;
        foreach (var webCoupler in webConfig.modules) {
            //判断控制通讯方式是否是串口通讯
            if (PublicPrarm.communicateType == CommunicateType.Serial) {
                comNameOrIp = PublicPrarm.comName;
                webCoupler.ip = "0.0.0.0";
            }
            else {
                comNameOrIp = webCoupler.ip;
            }
            var deviceCoupler = deviceCouplers.FirstOrDefault(d => d.ip == webCoupler.ip);

            if (deviceCoupler == null) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_6");
                return result;
            }
            if (webCoupler.label != deviceCoupler.label) {
                //编辑的电脑通讯方式和现场的耦合器供应商名称不匹配。
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_9", comNameOrIp);
                return result;
            }

            var moduleResult = ValidateModuleConfiguration(webCoupler, deviceCoupler);
            if (!moduleResult.IsValid)
                return moduleResult;
        }
        return result;
    }


    public ConfigValidationResult ValidateModuleConfiguration(IOConfigTool.dto.CouplerObjectVO webCoupler, ProjectStruc.CouplerObject deviceCoupler)
    {
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        // Computed once per coupler and used only as the location part of mismatch messages.
        string comNameOrIp = PublicPrarm.communicateType == CommunicateType.Serial ? PublicPrarm.comName : webCoupler.ip;
        // A missing port dictionary on either side counts as having no ports. Two couplers without
        // extensions therefore pass the port checks.
        var webPortDict = webCoupler.extends ?? new Dictionary<string, List<IOModuleObjectVO>>();
        var devicePortDict = deviceCoupler.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();

        // Port counts are compared first. Because dictionary keys are unique, equal counts plus
        // the per-port lookup below prove both sides have exactly the same port keys.
        if (webPortDict.Count != devicePortDict.Count) {
            string webPortKeys = string.Join("、", webPortDict.Keys);
            string devicePortKeys = string.Join("、", devicePortDict.Keys);

            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortMismatch", webCoupler.id.ToString(), webCoupler.label, webPortKeys, devicePortKeys);
            writeLog.WriteLogInfo(result.ErrorMessage);
            return result;
        }

        foreach (var portEntry in webPortDict) {
            string portKey = portEntry.Key;
            var webModules = portEntry.Value;

            if (!devicePortDict.ContainsKey(portKey)) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortNotHave", webCoupler.id, webCoupler.label, portKey);
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            // Each port needs the same module count before labels are compared. Otherwise the
            // message lists the difference in labels.
            var deviceModules = devicePortDict[portKey];
            if (webModules.Count != deviceModules.Count) {

                result.IsValid = false;
                var webLabels = webModules.Select(m => m.label).ToList();
                var deviceLabels = deviceModules.Select(m => m.label).ToList();

                if (webModules.Count > deviceModules.Count) {
                    // Where is lazy, and ToList drives it in web order. Each web label removes one
                    // matching device label, and a label with nothing left to remove is reported
                    // missing. Example: web [A, A, B] and device [A, B] give missing [A].
                    var missing = webLabels.Where(label => !deviceLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceMissing", webCoupler.label, portKey, string.Join("、", missing), comNameOrIp, webCoupler.id);
                }
                else {
                    // The same multiset difference the other way round. Device labels with no web
                    // label left to cancel them are reported as extra.
                    var extra = deviceLabels.Where(label => !webLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceExtra", webCoupler.label, portKey, string.Join("、", extra), comNameOrIp, webCoupler.id);
                }
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }
            // With the counts equal, the labels are compared as multisets through per-label
            // counts, so order doesn't matter at this stage.
            var webLabelCount = webModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());

            // Device labels containing the C01SP device name all collapse into one key, the series
            // and device name joined by "-". Two such device variants become one key with count 2.
            // Web labels are not collapsed, so the web side must already use that joined label.
            var deviceLabelCount = deviceModules.GroupBy(m => {
                //检查模组标签是否以特定的设备前缀结尾
                if (m.label.Contains(PublicPrarm.C01SPDevice)) {
                    // 返回"系列-设备类型"
                    return PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice;
                }
                else
                    return m.label; // 返回原始标签
            })
                .ToDictionary(g => g.Key, g => g.Count());
            // A different number of distinct labels is an early mismatch. Together with the
            // per-label count check below, this makes the two label multisets equal.
            if (webLabelCount.Count != deviceLabelCount.Count) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", comNameOrIp, webCoupler.id, webCoupler.label, portKey);
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            foreach (var kvp in webLabelCount) {
                if (!deviceLabelCount.ContainsKey(kvp.Key) || deviceLabelCount[kvp.Key] != kvp.Value) {
                    result.IsValid = false;
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", comNameOrIp, webCoupler.id, webCoupler.label, portKey);
                    writeLog.WriteLogInfo(result.ErrorMessage);
                    return result;
                }
            }
            // Passed to each top-level module. The recursive check drops it unless that module is
            // a switch.
            string parentModuleInfo = TranslationManagerUtil.GenerateLog("ParentModuleInfo", webCoupler.label, portKey);
            // Modules are paired by index, so order matters from here on. Two ports with the same
            // labels in a different order pass the counts above and are then compared position by
            // position.
            for (int i = 0; i < webModules.Count; i++) {
                var moduleResult = ValidateModuleRecursive(parentModuleInfo, webModules[i], deviceModules[i], comNameOrIp);
                if (!moduleResult.IsValid)
                    return moduleResult;
            }
        }
        return result;
    }



    public ConfigValidationResult ValidateModuleConfiguration(ProjectStruc.CouplerObject webCoupler, ProjectStruc.CouplerObject deviceCoupler)
    {
        // Same checks and order as the other overload. Here both trees use
        // ProjectStruc.IOModuleObject, so the recursion goes to the ProjectStruc overload of
        // ValidateModuleRecursive, which takes the master type from the XML.
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        string comNameOrIp = PublicPrarm.communicateType == CommunicateType.Serial ? PublicPrarm.comName : webCoupler.ip;
        var webPortDict = webCoupler.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
        var devicePortDict = deviceCoupler.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();

        if (webPortDict.Count != devicePortDict.Count) {
            string webPortKeys = string.Join("、", webPortDict.Keys);
            string devicePortKeys = string.Join("、", devicePortDict.Keys);

            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortMismatch", webCoupler.id.ToString(), webCoupler.label, webPortKeys, devicePortKeys);
            writeLog.WriteLogInfo(result.ErrorMessage);
            return result;
        }
        foreach (var portEntry in webPortDict) {
            string portKey = portEntry.Key;
            var webModules = portEntry.Value;

            if (!devicePortDict.ContainsKey(portKey)) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortNotHave", webCoupler.id, webCoupler.label, portKey);
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }
            var deviceModules = devicePortDict[portKey];
            if (webModules.Count != deviceModules.Count) {
                //模块数量不匹配
                result.IsValid = false;
                var webLabels = webModules.Select(m => m.label).ToList();
                var deviceLabels = deviceModules.Select(m => m.label).ToList();

                if (webModules.Count > deviceModules.Count) {
                    // Each web label cancels one device label, and uncancelled web labels are the
                    // missing ones. Example: web [A, B, C] and device [B] give missing [A, C].
                    var missing = webLabels.Where(label => !deviceLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceMissing", webCoupler.label, portKey, string.Join("、", missing), comNameOrIp, webCoupler.id);
                }
                else {
                    var extra = deviceLabels.Where(label => !webLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceExtra", webCoupler.label, portKey, string.Join("、", extra), comNameOrIp, webCoupler.id);
                }
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            //模块类型不匹配
            var webLabelCount = webModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());

            // Same collapsing of C01SP device labels as in the other overload. Web labels stay
            // unchanged.
            var deviceLabelCount = deviceModules.GroupBy(m => {
                //检查模组标签是否以特定的设备前缀结尾
                if (m.label.Contains(PublicPrarm.C01SPDevice)) {
                    // 返回"系列-设备类型"
                    return PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice;
                }
                else
                    return m.label; // 返回原始标签
            })
                .ToDictionary(g => g.Key, g => g.Count());
            if (webLabelCount.Count != deviceLabelCount.Count) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", comNameOrIp, webCoupler.id, webCoupler.label, portKey);
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            foreach (var kvp in webLabelCount) {
                if (!deviceLabelCount.ContainsKey(kvp.Key) || deviceLabelCount[kvp.Key] != kvp.Value) {
                    result.IsValid = false;
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", comNameOrIp, webCoupler.id, webCoupler.label, portKey);
                    writeLog.WriteLogInfo(result.ErrorMessage);
                    return result;
                }
            }
            //模块类型判断结束
            string parentModuleInfo = TranslationManagerUtil.GenerateLog("ParentModuleInfo", webCoupler.label, portKey);
            for (int i = 0; i < webModules.Count; i++) {
                var moduleResult = ValidateModuleRecursive(parentModuleInfo, webModules[i], deviceModules[i], comNameOrIp);
                if (!moduleResult.IsValid)
                    return moduleResult;
            }
        }
        return result;
    }





    private ConfigValidationResult ValidateModuleRecursive(string parentModuleInfo, ProjectStruc.IOModuleObject webModule, ProjectStruc.IOModuleObject deviceModule, string communicateHead)
    {
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        // Labels are used as the comparison key here, unlike the VO overload, which compares
        // device IDs.
        string webModuleInfo = webModule.label;
        string deviceModuleInfo = deviceModule.label;
        // 检查设备模块的标签是否以特定的设备前缀结尾
        if (deviceModuleInfo.Contains(PublicPrarm.C01SPDevice)) {
            // 如果包含，则创建一个新的标签，格式为"系列-设备类型"
            deviceModuleInfo = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice;
        }

        // The parent location is kept only when this module is a switch. Errors raised at a switch
        // name where it hangs, and errors raised at other modules carry no location.
        if (webModule.productType != ModuleProductType.SWITCH) {
            parentModuleInfo = string.Empty;
        }

        // 获取设备的主类型
        ModuleMasterType masterType = (ModuleMasterType)Program.configXml.FindIoModuleById(deviceModule.deviceID).basicInfo.masterType;
        // 检查设备主类型是否为IP_IO模块或者模块产品类型是否为SWITCH
        if (masterType == ModuleMasterType.IP_IO || webModule.productType == ModuleProductType.SWITCH) {
            // 检查网页模块标签与设备模块标签是否一致
            if (webModuleInfo != deviceModuleInfo) {
                // 除标签外，其他信息不符，请先申请白名单。
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_7", deviceModuleInfo, webModuleInfo, communicateHead) + parentModuleInfo;
                return result;
            }
        }

        // Missing extension dictionaries count as empty. A web leaf matches a device leaf, but a
        // leaf does not match a module that has ports.
        var webExtends = webModule.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
        var deviceExtends = deviceModule.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
        if (webExtends.Count != deviceExtends.Count) {
            //除标签外，其他信息不符，请先申请白名单。
            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_8", webModule.id, webModule.label, communicateHead) + parentModuleInfo;
            return result;
        }
        // Leaf modules need no further checks.
        if (webExtends.Count == 0) {
            return result;
        }
        foreach (var portEntry in webExtends) {
            string portKey = portEntry.Key;
            var webModules = portEntry.Value;

            // As at the coupler level, equal port counts plus this lookup mean both modules have
            // the same port keys.
            if (!deviceExtends.ContainsKey(portKey)) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortNotHave", webModule.id, webModule.label, portKey) + parentModuleInfo;
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            var deviceModules = deviceExtends[portKey];
            if (webModules.Count != deviceModules.Count) {

                result.IsValid = false;
                var webLabels = webModules.Select(m => m.label).ToList();
                var deviceLabels = deviceModules.Select(m => m.label).ToList();

                if (webModules.Count > deviceModules.Count) {
                    // Same multiset difference as at the coupler level. Each web label removes one
                    // device label, and labels that remove nothing are missing.
                    var missing = webLabels.Where(label => !deviceLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceMissing", webModule.label, portKey, string.Join("、", missing), communicateHead, webModule.id) + parentModuleInfo;
                }
                else {
                    var extra = deviceLabels.Where(label => !webLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceExtra", webModule.label, portKey, string.Join("、", extra), communicateHead, webModule.id) + parentModuleInfo;
                }
                return result;
            }

            var webLabelCount = webModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());

            // Unlike at the coupler level, child labels are grouped as they are, without
            // collapsing C01SP device names.
            var deviceLabelCount = deviceModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());

            if (webLabelCount.Count != deviceLabelCount.Count) {

                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", communicateHead, webModule.id, webModule.label, portKey) + parentModuleInfo;
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            foreach (var kvp in webLabelCount) {
                if (!deviceLabelCount.ContainsKey(kvp.Key) || deviceLabelCount[kvp.Key] != kvp.Value) {

                    result.IsValid = false;
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", communicateHead, webModule.id, webModule.label, portKey) + parentModuleInfo;
                    return result;
                }
            }
            // Children of this module are located by this module's label and port. The location
            // stays on their messages only if they are switches.
            string parentModuleInfoExtends = TranslationManagerUtil.GenerateLog("ParentModuleInfo", webModule.label, portKey);
            // Depth-first and paired by index. The first failing descendant's result is returned
            // unchanged.
            for (int i = 0; i < webModules.Count; i++) {
                var moduleResult = ValidateModuleRecursive(parentModuleInfoExtends, webModules[i], deviceModules[i], communicateHead);
                if (!moduleResult.IsValid)
                    return moduleResult;
            }
        }
        return result;
    }


    /// <summary>
    /// The web tree's view-object form of the check. Identity is compared by device ID, the master
    /// type comes from the web module itself, and messages add a space before the parent location.
    /// </summary>
    private ConfigValidationResult ValidateModuleRecursive(string parentModuleInfo, IOModuleObjectVO webModule, ProjectStruc.IOModuleObject deviceModule, string communicateHead)
    {
        ConfigValidationResult result = new ConfigValidationResult { IsValid = true };
        string webModuleInfo = webModule.label;
        // The device label is not collapsed here for C01SP devices, because this overload compares
        // device IDs instead of labels.
        string deviceModuleInfo = deviceModule.label;


        if (webModule.productType != ModuleProductType.SWITCH) {
            parentModuleInfo = string.Empty;
        }

        // 获取设备的主类型
        ModuleMasterType masterType = (ModuleMasterType)webModule.masterType;
        // 检查设备主类型是否为IP_IO模块或者模块产品类型是否为SWITCH
        if (masterType == ModuleMasterType.IP_IO || webModule.productType == ModuleProductType.SWITCH) {
            // 检查网页模块与设备模块的设备ID是否一致
            if (webModule.deviceID != deviceModule.deviceID) {
                // Only for the message. The web module's name is looked up in the XML by its own
                // device ID, so both sides show readable names.
                webModuleInfo = Program.configXml.FindIoModuleById(webModule.deviceID).basicInfo.deviceName;
                // 除标签外，其他信息不符，请先申请白名单。
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_7", deviceModuleInfo, webModuleInfo, communicateHead) + " " + parentModuleInfo;
                return result;
            }
        }

        var webExtends = webModule.extends ?? new Dictionary<string, List<IOModuleObjectVO>>();
        var deviceExtends = deviceModule.extends ?? new Dictionary<string, List<ProjectStruc.IOModuleObject>>();
        // Missing extensions count as empty, as in the other overload, so only the leaf/non-leaf
        // shape and the port count are compared here.
        if (webExtends.Count != deviceExtends.Count) {
            //除标签外，其他信息不符，请先申请白名单。
            result.IsValid = false;
            result.ErrorMessage = TranslationManagerUtil.GenerateLog("CouplerConnect_8", webModule.id, webModule.label, communicateHead) + " " + parentModuleInfo;
            return result;
        }
        if (webExtends.Count == 0) {
            return result;
        }
        foreach (var portEntry in webExtends) {
            string portKey = portEntry.Key;
            var webModules = portEntry.Value;

            if (!deviceExtends.ContainsKey(portKey)) {
                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortNotHave", webModule.id, webModule.label, portKey) + " " + parentModuleInfo;
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            var deviceModules = deviceExtends[portKey];
            if (webModules.Count != deviceModules.Count) {

                result.IsValid = false;
                var webLabels = webModules.Select(m => m.label).ToList();
                var deviceLabels = deviceModules.Select(m => m.label).ToList();

                if (webModules.Count > deviceModules.Count) {
                    // Each web label cancels one device label, and what is left uncancelled is
                    // missing. Example: web [X, Y] and device [Y] give missing [X].
                    var missing = webLabels.Where(label => !deviceLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceMissing", webModule.label, portKey, string.Join("、", missing), communicateHead, webModule.id) + " " + parentModuleInfo;
                }
                else {
                    var extra = deviceLabels.Where(label => !webLabels.Remove(label)).ToList();
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyPortDeviceExtra", webModule.label, portKey, string.Join("、", extra), communicateHead, webModule.id) + " " + parentModuleInfo;
                }
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }
            var webLabelCount = webModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());
            // Grouped by raw label on both sides. Children are then paired by index in the
            // recursion below.
            var deviceLabelCount = deviceModules.GroupBy(m => m.label)
                .ToDictionary(g => g.Key, g => g.Count());
            if (webLabelCount.Count != deviceLabelCount.Count) {

                result.IsValid = false;
                result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", communicateHead, webModule.id, webModule.label, portKey) + " " + parentModuleInfo;
                writeLog.WriteLogInfo(result.ErrorMessage);
                return result;
            }

            foreach (var kvp in webLabelCount) {
                if (!deviceLabelCount.ContainsKey(kvp.Key) || deviceLabelCount[kvp.Key] != kvp.Value) {

                    result.IsValid = false;
                    result.ErrorMessage = TranslationManagerUtil.GenerateLog("TopologyModuleTypeNotMatch", communicateHead, webModule.id, webModule.label, portKey) + " " + parentModuleInfo;
                    return result;
                }
            }
            string parentModuleInfoExtends = TranslationManagerUtil.GenerateLog("ParentModuleInfo", webModule.label, portKey);
            for (int i = 0; i < webModules.Count; i++) {
                // The recursion stays in the view-object overload, because the web children here
                // are IOModuleObjectVO.
                var moduleResult = ValidateModuleRecursive(parentModuleInfoExtends, webModules[i], deviceModules[i], communicateHead);
                if (!moduleResult.IsValid)
                    return moduleResult;
            }
        }
        return result;
    }




    /// <summary>
    /// Reply sent back for a web action. The key names the action, as in "uploadConfigBtn", status
    /// is a status code string, and data is an optional project list.
    /// </summary>
    public class ManualReturnMsg
    {
        public string key { get; set; }
        public string status { get; set; }
        public string infoMsg { get; set; }
        public List<ProjectStruc.StructObject> data { get; set; }

        public ManualReturnMsg() { }

        public ManualReturnMsg(string key, string status, string infomMsg, List<ProjectStruc.StructObject> data = null)
        {
            this.key = key;
            this.status = status;
            this.infoMsg = infomMsg;
            this.data = data;
        }
    }
    /// <summary>
    /// Every validator creates this valid and sets ErrorMessage only when it marks the result
    /// invalid.
    /// </summary>
    public class ConfigValidationResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
    }


    /// <summary>
    /// Reads every coupler in the single web project, processes their replies, validates the web
    /// tree against the scanned one, then renames and initialises modules and marks the system
    /// online. Each failure sets statusCode, infoMsg and the ref reply, writes a log entry and
    /// returns.
    /// </summary>
    public void UploadConfig(List<ProjectStruc.StructObject> structObjectsFromWeb, ref ManualReturnMsg manualReturnMsg)
    {
        string comName = string.Empty;
        string ip = string.Empty;
        string label = string.Empty;
        string comNameOrIp = string.Empty;
        string key = "uploadConfigBtn";
        // Exactly one project object is accepted. Zero or several fail before any coupler is
        // contacted.
        if (structObjectsFromWeb.Count != 1) {
            statusCode = "OperateFailed";
            infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_4");
            manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, null);
            writeLog.WriteLogInfo(infoMsg);
            return;
        }

        //判断控制通讯方式如果是串口通讯，则串口通讯的设备配置数量不能大于1
        if (PublicPrarm.communicateType == CommunicateType.Serial) {
            // Serial mode sets PublicPrarm.comName from a coupler's port in the loop below, so
            // only one coupler can be handled per upload.
            if (structObjectsFromWeb[0].modules.Count != 1) {
                statusCode = "OperateFailed";
                infoMsg = TranslationManagerUtil.GenerateLog("Serial_25_ConfigureCount");
                manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, null);
                writeLog.WriteLogInfo(infoMsg);
                return;
            }
        }

        var structObject = structObjectsFromWeb[0];
        // Couplers are keyed by IP in couplerConfigs, and Dictionary.Add throws on a duplicate
        // key. This check turns that into an error message. Example: IPs [a, b, a] fail at the
        // third entry and name a.
        if (PublicPrarm.communicateType != CommunicateType.Serial) {
            List<string> couplerIps = new List<string>();
            foreach (var module in structObject.modules) {
                if (couplerIps.Contains(module.ip)) {
                    //有重复的耦合器控制IP，不能进行设置，设置失败
                    // 判断 IP 地址是否重复
                    statusCode = "OperateFailed";
                    infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_5", module.ip);
                    manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, null);
                    writeLog.WriteLogInfo(infoMsg);
                    return;
                }
                couplerIps.Add(module.ip);
            }
        }

        var couplerConfigs = new Dictionary<string, SCADAParser.CouplerConfigInfo>();
        
        Dictionary<string, TopologyConvertedInfo> xbfTopologyMap = null;


        foreach (var couplerInfo in structObject.modules) {
            if (PublicPrarm.communicateType == CommunicateType.Serial) {
                // A coupler on serialPort 3 sets the global name "com3". Later messages and the
                // validator read this value.
                PublicPrarm.comName = "com" + couplerInfo.serialPort;
            }
            // 发送数据到指定EthernetCoupler
            SCADAParser.CouplerConfigInfo couplerConfigInfo = new SCADAParser.CouplerConfigInfo();
            string comNameOrIpTemp = PublicPrarm.communicateType == CommunicateType.Serial ? PublicPrarm.comName : couplerInfo.ip;
            // The IP is passed even in serial mode. A negative result aborts the whole upload,
            // even when earlier couplers were read successfully.
            int resIp = analysisLowerComputerMsg.GetOneCouplerConfigInfo(couplerInfo.ip, port, ref couplerConfigInfo);
            if (resIp < 0) {
                statusCode = "OperateFailed";
                infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_13", comNameOrIpTemp);
                //单个耦合器配置返回数据接口
                manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, strucObject);
                writeLog.WriteLogInfo(infoMsg);
                return;
            }
            couplerConfigs.Add(couplerInfo.ip, couplerConfigInfo);
        }

        // Topology is requested only when some coupler's XML entry supports XBF. Otherwise null is
        // passed on as the topology map.
        if (NeedXBFTopology(couplerConfigs)) {
            Program.getPackageConfigData.PackageGetXBFTopologyInfo(couplerConfigs, ref xbfTopologyMap);
        }

        string errorMsg = "";
        // Any nonzero return fails the upload with the text the call placed in errorMsg. The
        // validation below reads getPackageConfigData.scanDevice, which is compared only after
        // this step.
        if (Program.getPackageConfigData.PackageProcessModuleConfigs(ref errorMsg, couplerConfigs, xbfTopologyMap) != 0) {
            statusCode = "OperateFailed";
            infoMsg = errorMsg;
            manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, strucObject);
            writeLog.WriteLogInfo(infoMsg);
            return;
        }

        try {
            var result = ValidateCouplerConfiguration(structObject, Program.getPackageConfigData.scanDevice);
            if (!result.IsValid) {
                statusCode = "OperateFailed";
                infoMsg = result.ErrorMessage;
                manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, strucObject);
                writeLog.WriteLogInfo(infoMsg);
                return;
            }
        }
        catch (Exception e) {
            throw e;
        }

        //通过扫描回复设备统一去统一系统后续使用的信息结构体 封装响应的数据结构体
        if (Program.getPackageConfigData.SetCouplerAndModuleRename(structObject.modules) == -1) {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CouplerConnect_10", label));
        }


        // The ref errorMsg is reused here. Its text becomes part of the failure message, and this
        // failure reply carries no data.
        int resModuleParam = packageStatusMonitor.InitModulePublicInfo(ref errorMsg, Program.getPackageConfigData.scanDevice);
        if (resModuleParam == -1) {
            statusCode = "OperateFailed";
            infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_11", errorMsg);
            manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, null);
            writeLog.WriteLogInfo(infoMsg);
            return;
        }

        //将配置成功的状态设置为STEP_ONLINE     
        Program.sysStepStatus = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
        statusCode = "OperateSuccessed";
        infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_12");
        writeLog.WriteLogInfo(infoMsg);
        // The success reply carries the scanned device tree rather than the web input, so the page
        // shows what the couplers reported.
        manualReturnMsg = new ManualReturnMsg(key, statusCode, infoMsg, Program.getPackageConfigData.scanDevice.data);
    }

    public void SaveIOModuleIdsToCoupler(string macAddr, string webModuleId, ref BridgeResponseVO bridgeResponseVO)
    {
        // This local shadows the class field, which is why the field keeps its previous value
        // after this method.
        string statusCode = string.Empty;
        List<byte[]> moduleIds = new List<byte[]>();
        
        // 根据MAC地址和模块ID找到目标耦合器
        ProjectStruc.IOModuleObject ioConvertDevice = null;
        ProjectStruc.CouplerObject coupler = null;
        // Any nonzero return means no coupler or module matched the MAC and module id. Nothing is
        // sent.
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, webModuleId, ref coupler, ref ioConvertDevice) != 0) {
            statusCode = "OperateFailed";
            infoMsg = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_5");
            bridgeResponseVO = new BridgeResponseVO(statusCode, infoMsg);
            writeLog.WriteLogInfo(infoMsg);
            return;
        }

            //判断是否是XBF设备
            bool IsXBFDevice = coupler.masterType == (int)ModuleMasterType.XBF;

            List<byte[]> topologyData = new List<byte[]>();
            bool needsXBFTopology = false;
            bool isValid_result = true;
            // 拓扑节点数量：XBF耦合器与网关路径各自设置
            byte nodeNum = 0;

            if (IsXBFDevice)
            {
                // 将耦合器及其下挂设备转换为节点列表并序列化
                List<Node> xbFTopologyNodes = ConvertCouplerToNodeList(coupler);
                // An empty list, for example after a conversion exception, leaves needsXBFTopology
                // false. The send step then reports BuildXBFTopologyFail.
                if (xbFTopologyNodes != null && xbFTopologyNodes.Count > 0)
                {
                    byte[] levelNetData = SerializeNodeList(xbFTopologyNodes);
                    // The node count is sent as one byte. Convert.ToByte throws OverflowException
                    // above 255 nodes.
                    nodeNum = Convert.ToByte(xbFTopologyNodes.Count);
                    topologyData.Clear();
                    topologyData.Add(levelNetData);
                    needsXBFTopology = true;
                }
            }
            else
            {
                // 耦合器只允许一个扩展端口
                if (coupler.extends != null && coupler.extends.Count > 1)
                {
                    statusCode = "OperateFailed";
                    infoMsg = TranslationManagerUtil.GenerateLog("XBusPortCountError", coupler.extends.Count.ToString());
                    writeLog.WriteLogInfo(infoMsg);
                    bridgeResponseVO = new BridgeResponseVO(statusCode, infoMsg);
                    return;
                }
                if (coupler.extends != null && coupler.extends.Count == 1)
                {
                    List<Node> gatewayNodes = new List<Node>();
                    foreach (var couplerChildDevice in coupler.extends)
                    {
                        // A key like "port1" gives 0 and "port3" gives 2. byte.Parse throws on
                        // keys that aren't "port" followed by a number.
                        byte parentPortNum = (byte)(byte.Parse(couplerChildDevice.Key.Replace("port", "")) - 1);
                        foreach (ProjectStruc.IOModuleObject childDevice in couplerChildDevice.Value)
                        {
                            //命令参数 固定字节 是模块id的长度
                            byte[] deviceData = new byte[4];
                            SCADAParser.IndianTrans.UIntToLE(childDevice.deviceID, deviceData);
                            moduleIds.Add(deviceData);

                            // 处理网关类型的拓扑连接
                            if (IsGatewayWithXBFDevices(childDevice))
                            {
                                needsXBFTopology = true;
                                byte switchPortNum = 255;
                                Node gatewayNode = ConvertModuleToNode(childDevice, parentPortNum, switchPortNum);
                                if (gatewayNode != null)
                                {
                                    gatewayNodes.Add(gatewayNode);
                                    AddModuleAndChildrenToNodeList(gatewayNodes, childDevice, parentPortNum);
                                }
                            }
                        }
                    }
                    // Only gateway subtrees become nodes on this path. The node count is the
                    // number of those nodes, not the number of module IDs.
                    if (gatewayNodes.Count > 0)
                    {
                        nodeNum = Convert.ToByte(gatewayNodes.Count);
                        byte[] levelNetData = SerializeNodeList(gatewayNodes);
                        topologyData.Clear();
                        topologyData.Add(levelNetData);
                    }
                }
            }

            // Stays -1 unless a send happens. Success is decided by isValid_result, not by this
            // value.
            int ret = -1;
            if (IsXBFDevice)
            {
                // On the XBF path only the topology is sent. A build that produced no nodes is a
                // failure of its own.
                if (needsXBFTopology && topologyData.Count > 0)
                {
                    ret = analysisLowerComputerMsg.SetSaveXBFTopology(coupler.ip, port, nodeNum, topologyData[0]);

                    if (ret < 0)
                    {
                        isValid_result = false;
                        infoMsg = TranslationManagerUtil.GenerateLog("SaveXBFTopologyFail");
                        writeLog.WriteLogInfo(infoMsg);
                    }
                    else
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SaveXBFTopologySuccess", coupler.ip));
                    }
                }
                else
                {
                    isValid_result = false;
                    infoMsg = TranslationManagerUtil.GenerateLog("BuildXBFTopologyFail");
                    writeLog.WriteLogInfo(infoMsg);
                }
            }
            else
            {
                // 保存模块ID到耦合器
                if (moduleIds.Count > 0)
                {
                    ret = analysisLowerComputerMsg.SetSaveIOModuleIdsInfo(coupler.ip, port, moduleIds);
                    if (ret < 0)
                    {
                        isValid_result = false;
                        infoMsg = TranslationManagerUtil.GenerateLog("Attribute_10");
                        writeLog.WriteLogInfo(infoMsg);
                    }
                    else
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SaveTraditionalIOSuccess"));
                    }
                }
                // 处理网关类型的拓扑连接
                if (needsXBFTopology && topologyData.Count > 0)
                {
                    ret = analysisLowerComputerMsg.SetSaveXBFTopology(coupler.ip, port, nodeNum, topologyData[0]);

                    if (ret < 0)
                    {
                        isValid_result = false;
                        infoMsg = TranslationManagerUtil.GenerateLog("SaveXBFTopologyFail");
                        writeLog.WriteLogInfo(infoMsg);
                    }
                    else
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SaveXBFTopologySuccess", coupler.ip));
                    }
                }
                
                // A coupler with no child modules and no gateway subtree has nothing to save and
                // is reported as a failure.
                if (moduleIds.Count == 0 && !needsXBFTopology) {
                    isValid_result = false;
                    infoMsg = TranslationManagerUtil.GenerateLog("NoModulesToSave");
                    writeLog.WriteLogInfo(infoMsg);
                }
            }

            // 设置返回状态
            if (isValid_result == true)
            {
                statusCode = "OperateSuccessed";
                if (IsXBFDevice) {
                    infoMsg = TranslationManagerUtil.GenerateLog("SaveXBFTopologySuccess", coupler.ip);
                }
                else if (needsXBFTopology && moduleIds.Count > 0) {
                    infoMsg = TranslationManagerUtil.GenerateLog("SaveMixedTopologySuccess");
                }
                else if (needsXBFTopology) {
                    infoMsg = TranslationManagerUtil.GenerateLog("SaveXBFTopologySuccess", coupler.ip);
                }
                else {
                    infoMsg = TranslationManagerUtil.GenerateLog("Attribute_11");
                }
            }
            else
            {
                statusCode = "OperateFailed";
                // A generic message is used only when no step set infoMsg.
                if (string.IsNullOrEmpty(infoMsg)) {
                    infoMsg = TranslationManagerUtil.GenerateLog("SaveTopologyFail");
                }
            }

            writeLog.WriteLogInfo(infoMsg);
            bridgeResponseVO = new BridgeResponseVO(statusCode, infoMsg);
        
    }


    private bool IsGatewayWithXBFDevices(ProjectStruc.IOModuleObject moduleObj)
    {
        // True only for a gateway that has at least one child in any port. The inner loop returns
        // at its first element.
        try {
            // 检查是否为网关类型
            if (moduleObj.productType != ModuleProductType.GATEWAY)
                return false;

            // 检查是否有扩展模块
            if (moduleObj.extends == null || moduleObj.extends.Count == 0)
                return false;

            // 检查扩展模块中是否有下挂设备
            foreach (var portGroup in moduleObj.extends) {
                foreach (var childModule in portGroup.Value) {
                    return true;
                }
            }
            return false;
        }
        catch (Exception ex) {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CheckGatewayXBFException", ex.Message));
            return false;
        }
    }


    /// <summary>
    /// XBF couplers and switches map to their node types. Every other product type returns the
    /// moduleId passed in, and so does an exception.
    /// </summary>
    private byte DetermineNodeTypeFromExistingFields(byte moduleId, ProjectStruc.IOModuleObject moduleObj)
    {
        try {
            // 根据产品类型确定节点类型
            switch (moduleObj.productType) {
                case ModuleProductType.XBF_COUPLER:
                    return (byte)NodeType.COUPLER; // XBF耦合器
                case ModuleProductType.SWITCH:
                    return (byte)NodeType.SWITCH; // Switch
                case ModuleProductType.IO:
                default:
                    return moduleId;
            }
        }
        catch (Exception ex) {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DetermineNodeTypeException", ex.Message));
            return moduleId;
        }
    }


    /// <summary>
    /// 将CouplerObject及其所有扩展模块转换为网络节点列表
    /// 用于将配置文件中的层级结构转换为设备可以解析的扁平化节点格式
    /// </summary>
    /// <param name="couplerObj">要转换的耦合器对象，包含所有子模块信息</param>
    /// <returns>包含所有模块节点的列表，如果转换失败则返回空列表</returns>
    private List<Node> ConvertCouplerToNodeList(ProjectStruc.CouplerObject couplerObj)
    {
        // The coupler node comes first, then each module in depth-first pre-order, port by port in
        // dictionary order.
        List<Node> nodes = new List<Node>();
        
        try {
            // 添加耦合器本身作为NodeNum=0的节点
            Node couplerNode = ConvertCouplerToNode(couplerObj);
            // If the coupler node can't be built, the list starts directly with the module nodes.
            if (couplerNode != null) {
                nodes.Add(couplerNode);
            }

            // 递归转换所有扩展模块为子节点
            if (couplerObj.extends != null) {
                foreach (var portKvp in couplerObj.extends) {
                    // The port number is 0-based, for example "port2" gives 1, as for a gateway.
                    byte parentPortNum = (byte)(byte.Parse(portKvp.Key.Replace("port", "")) - 1);
                    foreach (var module in portKvp.Value) {
                        // The module on the coupler's port is a node too, followed by its subtree.
                        Node moduleNode = ConvertModuleToNode(module, parentPortNum, 255);
                        if (moduleNode != null) {
                            nodes.Add(moduleNode);
                            AddModuleAndChildrenToNodeList(nodes, module, parentPortNum);
                        }
                    }
                }
            }


            return nodes;
        }
        catch (Exception ex) {
            // Any exception discards the nodes built so far. The caller then treats the empty list
            // as a failed build.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ConvertCouplerToNodeListError", ex.Message));
            return new List<Node>();
        }
    }


    /// <summary>
    /// 将CouplerObject转换为网络节点
    /// </summary>
    private Node ConvertCouplerToNode(ProjectStruc.CouplerObject couplerObj)
    {
        try {
            // The coupler node always has station numbers, parent port and dial number 0 and
            // switch port 255. Only its product ID varies.
            var node = new Node {
                NodeProductID = new byte[4],
                NodeType = (byte)NodeType.COUPLER, // 耦合器固定为1
                PhystationNum = 0,
                LogstationNum = 0,
                ParentPortNum = 0,
                SwitchPortNum = 255,
                DialNumber = 0
            };

            // The coupler's device ID fills the four-byte product ID that SerializeNodeList writes
            // first for each node.
            SCADAParser.IndianTrans.UIntToLE(couplerObj.deviceID,node.NodeProductID);
            return node;
        }
        catch (Exception ex) {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ConvertCouplerToNodeError", ex.Message));
            return null;
        }
    }


    /// <summary>
    /// 递归将模块的所有下挂模块添加到节点列表
    /// </summary>
    private void AddModuleAndChildrenToNodeList(List<Node> nodes, ProjectStruc.IOModuleObject moduleObj, byte parentPortNum)
    {
        try {
            // Leaf modules add nothing. Recursion ends at modules without extensions.
            if (moduleObj.extends != null && moduleObj.extends.Count > 0) {
                foreach (var portKvp in moduleObj.extends) {
                    // Below a switch, children inherit the port the switch hangs on, while any
                    // other module passes its own port index down. Example: a switch on coupler
                    // port index 0 with a child on "port3" gives that child ParentPortNum 0 and
                    // SwitchPortNum 2.
                    if (moduleObj.productType != ModuleProductType.SWITCH) {
                        parentPortNum = (byte)(Convert.ToByte(portKvp.Key.Replace("port", "")) - 1);
                    }
                    foreach (var childModule in portKvp.Value) {
                        byte switchPortNum = 255;
                        // Under a gateway the switch port is 255. Under any other module it is the
                        // port index, so a child on an IO module's "port1" gets ParentPortNum 0
                        // and SwitchPortNum 0.
                        if (moduleObj.productType == ModuleProductType.GATEWAY) {
                            switchPortNum = 255;
                        }
                        else {
                            switchPortNum = (byte)(Convert.ToByte(portKvp.Key.Replace("port", "")) - 1);
                        }
                        // A child whose XML entry is missing comes back null. It and its whole
                        // subtree are left out of the list.
                        Node childNode = ConvertModuleToNode(childModule, parentPortNum, switchPortNum);
                        if (childNode != null) {
                            childNode.SwitchPortNum = switchPortNum;
                            nodes.Add(childNode);
                            // The parent port value after any change for this port is passed down.
                            // Grandchildren under a chain of switches therefore keep the port of
                            // the first non-switch ancestor.
                            AddModuleAndChildrenToNodeList(nodes, childModule, parentPortNum);
                        }
                    }
                }
            }
        }
        catch (Exception ex) {
            // An exception stops this subtree. Nodes already added stay in the list, so the
            // topology can be partial.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("AddModuleToNodeListError", ex.Message));
        }
    }
    

    /// <summary>
    /// 将IOModuleObject转换为网络节点
    /// </summary>
    private Node ConvertModuleToNode(ProjectStruc.IOModuleObject moduleObj, byte parentPortNum, byte switchPortNum)
    {
        try {
            // Modules are looked up in the XML by device ID. An unknown ID is logged and gives
            // null, which makes callers skip the module.
            var moduleInfo = configXml.FindIoModuleById(moduleObj.deviceID);
            if (moduleInfo == null) {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ModuleDeviceNotFound", moduleObj.deviceID.ToString()));
                return null;
            }

            var node = new Node {
                NodeProductID = new byte[4]
            };
            // The product ID comes from the XML entry that was found, written into a new four-byte
            // array.
            SCADAParser.IndianTrans.UIntToLE(moduleInfo.basicInfo.deviceID, node.NodeProductID);
            
            // 根据产品类型确定节点类型
            switch (moduleObj.productType) {
                case ModuleProductType.GATEWAY:
                    node.NodeType = (byte)NodeType.GATAWAY; // Gateway
                    break;
                case ModuleProductType.SWITCH:
                    node.NodeType = (byte)NodeType.SWITCH; // Switch
                    break;
                case ModuleProductType.IO:
                default:
                    // Modules other than gateways and switches become sensor nodes when their type
                    // string is "sensorNode" and IO nodes otherwise.
                    node.NodeType = moduleObj.type == "sensorNode" ? (byte)NodeType.SENSOR : (byte)NodeType.IO; // 传感器节点或IO设备
                    break;
            }
            
            node.PhystationNum = (byte)(moduleObj.phyStationNum);
            node.LogstationNum = (byte)(moduleObj.logicStationNum);
            node.ParentPortNum = parentPortNum;
            node.SwitchPortNum = switchPortNum;
            // A module without a dial number is sent with 255 in that byte.
            node.DialNumber = moduleObj.dialNumber.HasValue ? moduleObj.dialNumber.Value : (byte)255;
            
            return node;
        }
        catch (Exception ex) {
            writeLog.WriteLogInfo(ex.Message);
            return null;
        }
    }

    /// <summary>
    /// 直接序列化节点列表
    /// </summary>
    /// <param name="nodes">节点列表</param>
    /// <returns>序列化后的字节数组</returns>
    private byte[] SerializeNodeList(List<Node> nodes)
    {
        try {
            // Null or empty input gives an empty array. SaveIOModuleIdsToCoupler never sends in
            // that case, because it sends only when it built at least one node.
            if (nodes == null || nodes.Count == 0)
                return new byte[0];

            // Each node takes 10 bytes: the 4-byte product ID followed by six single-byte fields,
            // in list order. For example, 3 nodes give 30 bytes, and the receiver gets the node
            // count separately.
            var data = new List<byte>();

            // 按照共用体描述的格式序列化每个节点
            foreach (var node in nodes) {
                // NodeProductID: 4字节模块识别号
                data.AddRange(node.NodeProductID);
                
                // NodeType: 节点类型
                data.Add(node.NodeType);
                
                // PhystationNum: 物理组号
                data.Add(node.PhystationNum);
                
                // LogstationNum: 逻辑组号  
                data.Add(node.LogstationNum);
                
                // ParentPortNum: 父节点端口号
                data.Add(node.ParentPortNum);

                // SwitchPortNum: 交换机端口号
                data.Add(node.SwitchPortNum);

                // DialNumber: 拨码开关编号
                data.Add(node.DialNumber);
            }

            return data.ToArray();
        }
        catch (Exception ex) {
            // An exception, such as a node without a product ID array, discards the whole buffer
            // and returns an empty array.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SerializeNodeListError", ex.Message));
            return new byte[0];
        }
    }
    #endregion

}
