/*
 * Turns each command from the web front end into a reply string. DealMsg takes an operation name
 * and its payload, serialises work through a shared mutex and a busy flag, and hands the payload
 * to one handler method. Most handlers pull flat JSON objects out of the payload with a
 * balanced-brace regex. They then find the target coupler or module through
 * Program.getPackageConfigData and the module XML, call one of the package builder objects to talk
 * to the hardware or build a view model, and serialise the result. Handlers leave their output in
 * the public fields returnToWebMsg, log and logType, which DealMsg clears first and logs last.
 * InitAllResource must run before any handler so the builders share one lower-computer parser and
 * one config-data object.
 */
using UdmapTool;
using CCWin.SkinClass;
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.control;
using IOConfigTool.dto;
using IOConfigTool.model;
using IOConfigTool.model.monitor;
using IOConfigTool.model.xml;
using IOConfigTool.service;
using IOConfigTool.util;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SCADAParser;
using SharpPcap;
using static ProjectStruc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static IOConfigTool.ParseXML;
using static PackageStatusMonitor;
using static ConfigSettingData;
using JsonSerializer = System.Text.Json.JsonSerializer;

/// <summary>
/// 解析 web 端数据包
/// </summary>
public class AnalysisMsg
{
    // 是否打开调试模式
    private enum DEBUG_STATUS
    {
        /// <summary>
        /// Reply codes for the debug buttons. System.Text.Json writes an enum as its number by
        /// default, so START_FAILED reaches the web as 0 and START_SUCCESS as 1.
        /// </summary>
        START_FAILED = 0,
        START_SUCCESS,
        STOP_SUCCESS,
    }

    /// <summary>
    /// Writes both to the log file (WriteLogInfo/WriteLogError) and to the web log bar
    /// (SetWebLogBarMsg); handlers pick one or both per outcome.
    /// </summary>
    private WriteLog writeLog = new WriteLog();//日志类
    private Minimize minimizeForm = new Minimize();
    private Maximize maximizeForm = new Maximize();
    private CloseWindow closeWindow = new CloseWindow();
    /// <summary>
    /// One parser instance that InitAllResource hands by ref to every package builder, so all of
    /// them decode lower-computer replies through the same object.
    /// </summary>
    public AnalysisLowerComputerMsg analysisLowerComputerMsg = new AnalysisLowerComputerMsg();
    /// <summary>
    /// Holds the scanned device and the coupler ipList used by the debug buttons; InitAllResource
    /// also gives this same instance to the status monitor and warning builders.
    /// </summary>
    public PackageConfigData packageConfigData = new PackageConfigData();
    private PackageModuleInfo packageModuleInfo = new PackageModuleInfo();
    private PackageSetModuleInfo packageSetModuleInfo = new PackageSetModuleInfo();

    private CouplerControl couplerControl = new CouplerControl();
    private ManualConfiguration manualConfiguration = new ManualConfiguration();
    private PackageStatusMonitor packageStatusMonitor = new PackageStatusMonitor();
    private PackageAttrSetting packageAttrSetting = new PackageAttrSetting();
    private PackageWarningData packageWarningData = new PackageWarningData();
    private PackageDiagData packageDiagData = new PackageDiagData();
    private PackageDebugAndTakeOver packageDebugAndTakeOver = new PackageDebugAndTakeOver();
    private PackageSoftwareVersion packageSoftwareVersion = new PackageSoftwareVersion();
    private PackagePropertyBar packagePropertyBar = new PackagePropertyBar();
    private PackageIPv4Addr packageIPv4Addr = new PackageIPv4Addr();

    /// <summary>
    /// Taken from the static serialServiceInstance, so this class and any other user of that
    /// property work with the same serial service; FormOperate closes it on window close.
    /// </summary>
    private SerialService serialService = SerialService.serialServiceInstance;
    /// <summary>
    /// The parsed module XML from Program; handlers resolve a web label or device ID to an
    /// IOModuleInfo through it.
    /// </summary>
    private ParseXML configXml = Program.configXml;
    public Dictionary<string, string> keyValuePairsConfig = new Dictionary<string, string>();

    private PopUpWindowInfo popUpWindow;
    /// <summary>
    /// Every UDP request this class sends to a coupler uses this one port; only the IP changes per
    /// call.
    /// </summary>
    private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
    public string getWebMsg;
    /// <summary>
    /// The reply for the current command. DealMsg sets it to an empty string before dispatch, so a
    /// handler that returns early without setting it produces an empty reply.
    /// </summary>
    public string returnToWebMsg;
    public static string logMsg;
    /// <summary>
    /// "Info", "Warn" or "Error"; DealMsg resets it to "Info", and several DealMsg branches pass it
    /// with log to the web log bar after the handler returns.
    /// </summary>
    public string logType;
    /// <summary>
    /// Text of the log line for the current command; DealMsg writes it to the log file after every
    /// handled command, even when it is still empty.
    /// </summary>
    public string log;
    public byte[] fileArr;
    public string dataInfo;
    public string fileName;
    public string filePath;

    /// <summary>
    /// Set by GetParaConfigInfo from the allModules key of the last JSON object and passed to the
    /// coupler parameter builder.
    /// </summary>
    public string allModules;
    public string openedPros;
    public string closePro;
    public string[] openedProNames;
    public string[] moduleData;
    public string moduleSaveUpData;
    public string moduleSaveDownData;
    /// <summary>
    /// Shared by several handlers and overwritten by each of them, so a handler that does not set
    /// it (for example GetDiagInfo while offline) reuses the address left by an earlier command.
    /// </summary>
    private string ipAddr;

    /// <summary>
    /// Kept between calls: if a requestVersion payload has neither version key, the previous
    /// version string is packaged again.
    /// </summary>
    public string versionData;
    /// <summary>
    /// Scratch values used only to build a PopUpWindowInfo in the same handler.
    /// </summary>
    private string statusCode;
    private string info;
    /// <summary>
    /// Used both as the file name launched by the createProBtn command and as text inside the
    /// window log messages.
    /// </summary>
    public const string softwareName = "IOConfigTool.exe";
    /// <summary>
    /// 本机IP地址，当通讯方式选择以太网时，需要记录本机IP地址
    /// </summary>
    public string localIPAddr;
    /// <summary>
    /// 本机在系统网络接口中的索引值
    /// </summary>
    public string localIPIndex;
    /// <summary>
    /// 工具包初始化
    /// </summary>
    public void InitAllResource()
    {
        // 工控机解析系统
        packageConfigData.SetLowerComputerMsg(ref analysisLowerComputerMsg);//工控机指令
        // Each builder receives the same parser by ref; a builder used before this runs has no
        // parser to decode coupler replies with.
        manualConfiguration.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageAttrSetting.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageDebugAndTakeOver.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageDiagData.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageModuleInfo.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageStatusMonitor.SetLowerComputerMsg(ref analysisLowerComputerMsg);
        packageSetModuleInfo.SetLowerComputerMsg(ref analysisLowerComputerMsg);

        // The status monitor and warning builders must see the same config data this class uses,
        // so that scanned couplers and IP lists are shared rather than separate copies.
        packageStatusMonitor.packageConfigData = packageConfigData;
        packageWarningData.packageConfigData = packageConfigData;
    }
    
    /// <summary>
    /// Builds the configuration page for one node. For a coupler it asks packageAttrSetting for
    /// coupler parameters; for an I/O module it resolves the module definition and station number
    /// and calls the matching packageModuleInfo builder, whose result is serialised into
    /// returnToWebMsg.
    /// </summary>
    public void GetParaConfigInfo(string data, string moduleStatus, string msgFromWeb)
    {
        // Balancing-group regex that matches each top-level {...} object, nested braces included.
        // For "{"a":1}{"b":{"c":2}}" it yields two matches, "{"a":1}" and "{"b":{"c":2}}". Line
        // breaks are removed first so multi-line payloads match too.
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);

        string macAddr = string.Empty;
        string deviceName = string.Empty;
        string label = string.Empty;
        string type = string.Empty;
        string moduleId = string.Empty;
        int modelIONum = 0;
        // Each object overwrites the same locals, so when the payload holds several objects the
        // values of the last one win; macAddr keeps an earlier value if the last object has no
        // macAddr key.
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            moduleId = jsonFromWeb?["id"].ToString();
            label = jsonFromWeb?["label"].ToString();
            type = jsonFromWeb?["type"].ToString();
            modelIONum = Conversion.ToInt32(jsonFromWeb?["moduleIONum"]);
            allModules = jsonFromWeb?["allModules"].ToString().Replace("\r\n", "");
            if (jsonFromWeb.ContainsKey("macAddr"))
            {
                macAddr = jsonFromWeb?["macAddr"].ToString();
            }
        }

        // The type key from the web decides the branch here; in the module branch type is later
        // replaced by the ioModuleShowType from the XML.
        if (type == "coupler")
        {
            packageAttrSetting.SendToWebCouplerConfigParaWithJson(label, moduleStatus, allModules);
            returnToWebMsg = JsonSerializer.Serialize(packageAttrSetting.couplerConfig);
            log = TranslationManagerUtil.GenerateLog("PrarmConfig_1", label);
        }
        else
        {
            // Second pass over the same matches: deviceName starts as the web label and the shared
            // ipAddr is set only from objects that carry an ip key.
            foreach (Match match in matches)
            {
                var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
                deviceName = jsonFromWeb?["label"].ToString();
                if (jsonFromWeb.ContainsKey("ip"))
                {
                    ipAddr = jsonFromWeb?["ip"].ToString();
                }
            }
            IOModuleInfo module = null;
            IOModuleObject tempModule = null;
            CouplerObject tempCoupler = null;
            int stationNum = -1;

            // Return value 0 means the MAC and module ID matched a module under a connected
            // coupler and tempModule/tempCoupler were filled; anything else leaves stationNum at
            // -1.
            int macMatch = Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, moduleId, ref tempCoupler, ref tempModule);
            // The station number sent to the module depends on the bus mode: XBus uses the
            // physical station number, XBF the logical one, and any other master type keeps -1.
            if (macMatch == 0)
            {
                deviceName = tempModule.label;
                // 不同总线模式下需要获取模块站号的方式也不同
                if (tempModule.masterType == ModuleMasterType.XBus)
                {
                    stationNum = tempModule.phyStationNum;
                }
                else if (tempModule.masterType == ModuleMasterType.XBF)
                {
                    stationNum = tempModule.logicStationNum;
                }
            }
            else
            {
                // No live module matched, so the label from the web is normalised with
                // FormatModuleName before it is looked up in the XML.
                deviceName = FormatModuleName(deviceName);
            }

            module = configXml.FindIoModuleByDeviceName(deviceName);
            // Without an XML definition no builder can be chosen, so the handler only logs and
            // returns, leaving the reply empty.
            if (module == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_2", label));
                return;
            }
            // Dispatch on the module's display type from the XML; each builder fills its own
            // property on packageModuleInfo, and that property is what gets serialised. A type not
            // listed here leaves the reply empty but still sets the log.
            type = module.basicInfo.ioModuleShowType;
            if (type == "AnalogInputElec")
            {
                packageModuleInfo.PackageAnalogInputElec(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.analogInputElecConfigSetting);
            }

            else if (type == "AnalogInputVolt")
            {
                packageModuleInfo.PackageAnalogInputVolt(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.analogInputVoltConfigSetting);
            }
            else if (type == "AnalogOutputElec")
            {
                packageModuleInfo.PackageAnalogOutputElec(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.analogOutputElecConfigSetting);
            }

            else if (type == "AnalogOutputVolt")
            {
                packageModuleInfo.PackageAnalogOutputVolt(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.analogOutputVoltConfigSetting);
            }

            else if (type == "DigitalInput")
            {
                packageModuleInfo.PackageDigitInput(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.digitalInputConfigSetting);
            }

            else if (type == "DigitalOutput")
            {
                packageModuleInfo.PackageDigitOutput(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.digitalOutputConfigSetting);
            }

            else if (type == "DigitalMixture")
            {
                packageModuleInfo.PackageDigitMixture(stationNum, ipAddr, port, moduleStatus, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.digitalMixtureConfigSetting);
            }

            else if (type == "Dynamic")
            {
                // The dynamic builder is the one variant that is not given moduleStatus.
                packageModuleInfo.PackageDynamicConfigPara(stationNum, ipAddr, port, module);
                returnToWebMsg = JsonSerializer.Serialize(packageModuleInfo.dynamicConfigSetting);
            }

            // The log shows a one-based station number: physical station 0 is logged as 1, and an
            // unmatched module (stationNum -1) is logged as 0.
            log = TranslationManagerUtil.GenerateLog("PrarmConfig_3", label, (Conversion.ToInt32(stationNum) + 1).ToString());
        }

    }

    /// <summary>
    /// Returns the communication parameter layout for a module type. The label from the web is
    /// normalised and resolved to an XML definition, and that definition's device ID selects a
    /// compatible-node entry that packageModuleInfo turns into a DynamicConfigSetting.
    /// </summary>
    public void GetCommunicateParaConfigInfo(string data, string moduleStatus, string msgFromWeb)
    {
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);

        string macAddr = string.Empty;
        string deviceName = string.Empty;
        string label = string.Empty;
        string type = string.Empty;
        string moduleId = string.Empty;
        int modelIONum = 0;
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            moduleId = jsonFromWeb?["id"].ToString();
            label = jsonFromWeb?["label"].ToString();
            type = jsonFromWeb?["type"].ToString();
            modelIONum = Conversion.ToInt32(jsonFromWeb?["moduleIONum"]);
            if (jsonFromWeb.ContainsKey("macAddr"))
            {
                macAddr = jsonFromWeb?["macAddr"].ToString();
            }
        }

        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            deviceName = jsonFromWeb?["label"].ToString();
            if (jsonFromWeb.ContainsKey("ip"))
            {
                ipAddr = jsonFromWeb?["ip"].ToString();
            }
        }

        // Unlike GetParaConfigInfo, no live MAC lookup is done here; only the web label is used to
        // pick the module type.
        deviceName = FormatModuleName(deviceName);
        IOModuleInfo module = configXml.FindIoModuleByDeviceName(deviceName);
        if (module == null)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_2", label));
            return;
        }
        //获取模块该XML中该模块兼容定义
        if(ParseXML.compatibleNodeInfoDicByID.ContainsKey(module.basicInfo.deviceID))
        {
            // The compatible-node table is keyed by device ID; its entry describes the
            // communication parameters that this module type supports.
            CompatibleNodeXMLInfo tempCompatibleInfo = ParseXML.compatibleNodeInfoDicByID[module.basicInfo.deviceID];
            DynamicConfigSetting tempConfigSetting = packageModuleInfo.PackageCommunicateConfigPara(tempCompatibleInfo);
            returnToWebMsg = JsonSerializer.Serialize(tempConfigSetting);
        }
        else
        {
            // A module type with no compatible-node entry gets no reply body.
            return;
        }
    }

    /// <summary>
    /// Sends a new IP configuration to a connected coupler. Each JSON object is checked for a valid
    /// IP; for objects with a mask key the coupler is looked up by MAC and module ID, and the whole
    /// raw payload is sent to its currently stored address.
    /// </summary>
    public void GetUpdateCouplerNetworkInfo(string data, string moduleStatus, string msgFromWeb)
    {
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);
        int sendresult = -1;
        string macAddr = string.Empty;
        string msg_SetIp = string.Empty;
        string moduleID = string.Empty;
        // Objects are handled one by one; the first invalid IP stops the handler with an error
        // popup, so objects after it are not processed.
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            
            macAddr = jsonFromWeb?["macAddr"].ToString();
            ipAddr = jsonFromWeb?["ip"].ToString();
            moduleID = jsonFromWeb?["id"].ToString();
            
            //判断IP地址合法性
            if (!IsValidAddress(ipAddr, ref msg_SetIp))
            {
                // msg_SetIp was filled by IsValidAddress with the reason for the rejection, and
                // that reason is used for the popup, the log and the web log bar.
                popUpWindow = new PopUpWindowInfo("OperateFailed", msg_SetIp);
                returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                logType = "Error";
                log = msg_SetIp;
                writeLog.SetWebLogBarMsg(logType, msg_SetIp);
                return;
            }
            //掩码合法性
            if (jsonFromWeb.ContainsKey("mask"))
            {                
                // Only objects with a mask key trigger a send; an object without it is validated
                // but produces no reply.
                IOModuleObject tempModule = null;
                CouplerObject tempCoupler = null;
                // 修改下位机耦合器ip都能直接下发，改为必须连接下发
                int macMatch = Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, moduleID, ref tempCoupler, ref tempModule);
                // The packet goes to the coupler's stored address, not to the new IP typed on the
                // web page, because the coupler is still reachable only at its current address. An
                // unmatched MAC/ID means the coupler is not connected and the change is refused.
                if (macMatch == 0)
                {
                    ipAddr = tempCoupler.ip;
                }
                else
                {
                    popUpWindow = new PopUpWindowInfo("OperateFailed", TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_4"));
                    returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                    logType = "Error";
                    log = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_5");
                    writeLog.SetWebLogBarMsg(logType, TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_4") + log);
                    return;
                }

                // The full raw payload is passed on, so SendAttrInfoToCoupler reads the new IP and
                // mask from it; a negative result means the send or the coupler reply failed.
                sendresult = packageAttrSetting.SendAttrInfoToCoupler(data, ipAddr, port);
                // A failed send sets the failure popup but does not return, so a later object in
                // the same payload could overwrite the reply.
                if (sendresult < 0)
                {
                    popUpWindow = new PopUpWindowInfo("OperateFailed", TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_4"));
                    returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                    logType = "Error";
                    log = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_6");
                    writeLog.SetWebLogBarMsg(logType, TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_4") + log);
                }
                else
                {
                    popUpWindow = new PopUpWindowInfo("OperateSuccessed", TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_7"));
                    returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                    log = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_8");

                }
                
            }
        }
    }
    //重启耦合器
    public void GetRebootCoupler(string data, string msgFromWeb)
    {
        // Restarts a coupler at the IP given in the payload; only the first JSON object is used.
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);

        string macAddr = string.Empty;
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头

            macAddr = jsonFromWeb?["macAddr"].ToString();
            ipAddr = jsonFromWeb?["ip"].ToString();
            // PackageRebootCoupler returning 0 counts as success; any other value is reported as a
            // failure naming the IP.
            if (Program.getPackageConfigData.PackageRebootCoupler(ipAddr, port) == 0)
            {
                popUpWindow = new PopUpWindowInfo("OperateSuccessed", TranslationManagerUtil.GenerateLog("Attribute_22"));
                returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("Attribute_23", ipAddr); ;
            }
            else
            {
                popUpWindow = new PopUpWindowInfo("OperateFailed", TranslationManagerUtil.GenerateLog("Attribute_25"));
                returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("Attribute_24", ipAddr);
            }
            // The break makes the handler act on the first JSON object only, even when more are
            // sent.
            break;
        }
    }


    /// <summary>
    /// Forwards the raw web message to packageAttrSetting, which sends the coupler's other
    /// parameters and leaves its outcome in its own popUpWindow.
    /// </summary>
    public void GetUpdateCouplerParaInfo(string data, string moduleStatus, string msgFromWeb)
    {
        // 配置系统会在耦合器的其他参数窗口下发信息
        packageAttrSetting.SendToCouplerParaInfo(msgFromWeb, port);
        // The builder's popup is returned as is, so its status and text decide what the web shows.
        returnToWebMsg = JsonSerializer.Serialize(packageAttrSetting.popUpWindow);
        // Log defaults to a generic failure at Error level and is replaced with the builder's own
        // message at Info level only when the popup status is "OperateSuccessed".
        log = TranslationManagerUtil.GenerateLog("SetCouplerConfig_1");
        logType = "Error";
        if (packageAttrSetting.popUpWindow.status == "OperateSuccessed")
        {
            log = packageAttrSetting.popUpWindow.infoMsg;
            logType = "Info";
        }
    }

    /// <summary>
    /// Writes I/O module parameters to a connected module. The module must match by MAC and module
    /// ID so its XML definition can be found by device ID; that definition's display type picks the
    /// packageSetModuleInfo method that parses and sends the raw web message.
    /// </summary>
    public void GetUpdateIOParaInfo(string data, string moduleStatus, string msgFromWeb)
    {
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);
        string macAddr = string.Empty;
        string moduleID = string.Empty;
        string deviceName = string.Empty;
        // Each JSON object is resolved and sent in turn; the reply and log left at the end are
        // those of the last object handled.
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头

            macAddr = jsonFromWeb?["macAddr"].ToString();
            ipAddr = jsonFromWeb?["ip"].ToString();
            deviceName = jsonFromWeb?["label"].ToString();
            moduleID = jsonFromWeb?["id"].ToString();
            
            IOModuleObject tempModule = null;
            CouplerObject tempCoupler = null;
            IOModuleInfo module = null;
            // 修改下位机耦合器ip都能直接下发，改为必须连接下发
            int macMatch = Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, moduleID, ref tempCoupler, ref tempModule);
            // The XML definition is looked up by the live module's device ID, not by the web
            // label, so the parameter layout matches the hardware actually found.
            if (macMatch == 0)
            {
                module = configXml.FindIoModuleById(tempModule.deviceID);
            }

            // 设置IO参数时增加匹配类型判断
            if (macMatch < 0 || module == null)
            {
                // Either the module is not under a connected coupler or its device ID is unknown
                // to the XML; the handler reports a failure with the label and stops.
                statusCode = "OperateFailed";
                info = TranslationManagerUtil.GenerateLog("SetIOConfig_1", deviceName);
                popUpWindow = new PopUpWindowInfo(statusCode, info);
                returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
                writeLog.SetWebLogBarMsg("Error", info);
                return;
            }

            // The parameter methods get the whole msgFromWeb, not the extracted object; an
            // unlisted display type sends nothing, but the previous popUpWindow of
            // packageSetModuleInfo is still serialised below.
            string type = module.basicInfo.ioModuleShowType;
            if (type == "AnalogInputElec")
            {
                packageSetModuleInfo.PackageAnalogElecInputModule(msgFromWeb, moduleStatus);
            }

            else if (type == "AnalogInputVolt")
            {
                packageSetModuleInfo.PackageAnalogVoltInputModule(msgFromWeb, moduleStatus);
            }

            else if (type == "AnalogOutputElec")
            {
                packageSetModuleInfo.PackageAnalogElecOutputModule(msgFromWeb, moduleStatus);
            }
            else if (type == "AnalogOutputVolt")
            {
                packageSetModuleInfo.PackageAnalogVoltOutputModule(msgFromWeb, moduleStatus);
            }
            else if (type == "DigitalInput")
            {
                packageSetModuleInfo.PackageDigitInputModule(msgFromWeb, moduleStatus);
            }
            else if (type == "DigitalOutput")
            {
                packageSetModuleInfo.PackageDigitOutputModule(msgFromWeb, moduleStatus);
            }

            else if (type == "DigitalMixture")
            {
                packageSetModuleInfo.PackageDigitMixtureModule(msgFromWeb, moduleStatus);
            }

            else if (type == "Dynamic")
            {
                packageSetModuleInfo.SendDynamicParasToCoupler(msgFromWeb, moduleStatus);
            }

            // Each packageSetModuleInfo method leaves its result in popUpWindow, which becomes the
            // reply.
            returnToWebMsg = JsonSerializer.Serialize(packageSetModuleInfo.popUpWindow);
            log = TranslationManagerUtil.GenerateLog("SetIOConfig_9", deviceName);
        }
    }

    /// <summary>
    /// 状态监视下载按钮
    /// </summary>
    /// <param name="dataObj"></param>
    /// <param name="moduleStatus"></param>

    public void GetStatusMonitorDownloadBtn(Newtonsoft.Json.Linq.JObject dataObj, string moduleStatus)
    {
        // Takes the already parsed JObject rather than the raw string; the status monitor sends
        // the downstream values (such as gateway outputs) and leaves an overall result in its
        // popUpWindow.
        packageStatusMonitor.SendDownDataToCoupler(dataObj);
        returnToWebMsg = JsonSerializer.Serialize(packageStatusMonitor.popUpWindow);   //询问系统状态监视所有功能都成功了
    }


    /// <summary>
    /// 获取报警信息
    /// </summary>
    /// <param name="data"></param>
    public void GetWarnInfo(string data, string moduleStatus, string msgFromWeb)
    {
        // An empty object is sent when the page is first opened; it is logged at Error level and
        // gets no reply.
        if (data == "{}")  //如果为空包说明是界面刚进入报警信息界面
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Switch_1");
            writeLog.WriteLogInfo(log);
            return;
        }
        string id = string.Empty;
        int moduleIONum = 0;
        string macAddr = string.Empty;
        string deviceName = string.Empty;
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);
        //这个包会回复一系列json包 因此每个json包都单独解析并发送
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            id = jsonFromWeb?["id"].ToString();
            deviceName = jsonFromWeb?["label"].ToString();
            moduleIONum = Conversion.ToInt32(jsonFromWeb?["moduleIONum"]);
            // The address is cleared for each object and refilled only when both ip and macAddr
            // are present, so an object without them leads to a request with an empty IP.
            ipAddr = "";

            if (jsonFromWeb.ContainsKey("ip") && jsonFromWeb.ContainsKey("macAddr"))
            {
                macAddr = jsonFromWeb?["macAddr"].ToString();
                ipAddr = jsonFromWeb?["ip"].ToString();
            }
        }

        // Uses id, label and IP of the last object; the warning data object fills warnData, which
        // is sent back as the reply.
        packageWarningData.SendWebGetWarningInfo(ipAddr, deviceName, id);
        returnToWebMsg = JsonSerializer.Serialize(packageWarningData.warnData);
        log = TranslationManagerUtil.GenerateLog("Warn_1", deviceName, id);
    }

    /// <summary>
    /// 接收诊断信息
    /// </summary>
    /// <param name="data"></param>
    public void GetDiagInfo(string data, string moduleStatus, string msgFromWeb)
    {
        // Reads diagnostics for one module. The module id, label and (when online) MAC and IP are
        // read from the payload, packageDiagData fills a list of DiagInfo, and a DiagDataVO with a
        // status and that list is returned.
        int modelIONum = 0;
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);

        string macAddr = string.Empty;
        string deviceName = string.Empty;
        string id = string.Empty;

        DiagDataVO diagDataVO = new DiagDataVO();
        diagDataVO.status = "OperateFailed";
        //这个包会回复一系列json包 因此每个json包都单独解析并发送
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            id = jsonFromWeb?["id"].ToString();
            deviceName = jsonFromWeb?["label"].ToString();
            modelIONum = Conversion.ToInt32(jsonFromWeb?["moduleIONum"]);

            // MAC and IP are read only while the system is online; offline, ipAddr keeps whatever
            // an earlier command stored.
            if (Program.SysIsOnline)
            {
                macAddr = jsonFromWeb?["macAddr"].ToString();
                ipAddr = jsonFromWeb?["ip"].ToString();
            }
        }

        List<DiagInfo> diagInfos = new List<DiagInfo>();
        // PackageDiagInfo是获取总线模式的诊断接口，在1byte-64word模式下没有诊断接口
        // 获取模块诊断信息的传入参数是模块ID
        int packageResult = packageDiagData.PackageDiagInfo(id, deviceName, macAddr, ipAddr, moduleStatus, ref diagInfos);
        // moduleStatus "1" marks offline: the request above has still been made, but the status is
        // forced to failure and an offline message is shown in the web log bar.
        if(moduleStatus == "1")//离线情况
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            diagDataVO.status = "OperateFailed";
            writeLog.SetWebLogBarMsg(logType, log);
        }
        else
        {
            // A negative result from PackageDiagInfo means no diagnostics could be read; that
            // failure goes only to the log file, while success is also shown in the web log bar.
            if(packageResult < 0)
            {
                logType = "Error";
                log = TranslationManagerUtil.GenerateLog("Diag_1",id, deviceName);
                diagDataVO.status = "OperateFailed";
            }
            else
            {
                logType = "Info";
                log = TranslationManagerUtil.GenerateLog("Diag_2",id, deviceName);
                diagDataVO.status = "OperateSuccessed";
                writeLog.SetWebLogBarMsg(logType, log);
            }
        }
        // Whatever list PackageDiagInfo left, even one filled before a failure, is returned to the
        // web.
        if (diagInfos != null)
        {
            diagDataVO.diagInfos = diagInfos;
        }
        returnToWebMsg = JsonSerializer.Serialize(diagDataVO);
    }


    /// <summary>
    /// 处理调试按钮
    /// </summary>
    public void GetStartDebugBtn()
    {
        // 开启up实时值采集调试模式
        if (packageConfigData.ipList.Count == 0)
        {
            // No coupler IPs are known, so there is nothing to switch into debug mode; replies 0
            // (START_FAILED).
            returnToWebMsg = JsonSerializer.Serialize(DEBUG_STATUS.START_FAILED);//返回结果信息填充
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Debug_1");
        }
        else
        {
            // Offline with known couplers, the handler returns without reply or log, leaving
            // DealMsg's empty values.
            if (!Program.SysIsOnline)
                return;

            bool debug_error_flag = false;
            // Debug mode is opened on each coupler in ipList order; the first coupler that returns
            // -1 stops the loop, so couplers before it stay in debug mode while the reply reports
            // failure.
            for (int index = 0; index < packageConfigData.ipList.Count; index++)
            {
                if (packageDebugAndTakeOver.PackageMsgSendToWeb(SCADAParser.PtlParser.CouplerDebugMode.OPEN_DEBUG, packageConfigData.ipList[index]) == -1)
                {
                    debug_error_flag = true;
                    returnToWebMsg = JsonSerializer.Serialize(DEBUG_STATUS.START_FAILED);//返回结果信息填充
                    log = TranslationManagerUtil.GenerateLog("Debug_2", packageConfigData.ipList[index]);
                    break;
                }
            }

            // PublicPrarm.debugged records whether debug mode was opened on every coupler; on
            // success the reply is 1 (START_SUCCESS).
            if (!debug_error_flag)
            {
                returnToWebMsg = JsonSerializer.Serialize(DEBUG_STATUS.START_SUCCESS);//返回结果信息填充
                log = TranslationManagerUtil.GenerateLog("Debug_3");
                PublicPrarm.debugged = true;
            }
            else
                PublicPrarm.debugged = false;
        }
        // Error, success and single-coupler failure all end in the web log bar, with the logType
        // set earlier or DealMsg's default "Info".
        writeLog.SetWebLogBarMsg(logType, log);

        return;
    }

    /// <summary>
    /// 停止up实时值采集调试模式
    /// </summary>
    public void GetStopDebugBtn()
    {
        // 关闭up实时值采集调试模式
        if (packageConfigData.ipList.Count == 0)
        {
            // Mirror of GetStartDebugBtn for closing debug mode; with no coupler IPs the reply is
            // 0 (START_FAILED).
            returnToWebMsg = JsonSerializer.Serialize(DEBUG_STATUS.START_FAILED);//返回结果信息填充
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Debug_6");
        }
        else
        {
            // Offline, nothing is sent and no reply or log is produced.
            if (!Program.SysIsOnline)
                return;

            bool debug_error_flag = false;
            // Close requests go to each coupler in order and stop at the first one returning -1;
            // on that path no reply value is set here, so the reply stays as DealMsg left it.
            for (int index = 0; index < packageConfigData.ipList.Count; index++)
            {
                if (packageDebugAndTakeOver.PackageMsgSendToWeb(SCADAParser.PtlParser.CouplerDebugMode.CLOSE_DEBUG, packageConfigData.ipList[index]) == -1)
                {
                    debug_error_flag = true;
                    logType = "Error";
                    log = TranslationManagerUtil.GenerateLog("Debug_7", packageConfigData.ipList[index]);
                    break;
                }
            }
            // On success the reply is 1 (START_SUCCESS) and debugged is cleared; after a failure
            // debugged stays true because at least one coupler may still be in debug mode.
            if (!debug_error_flag)
            {
                returnToWebMsg = JsonSerializer.Serialize(DEBUG_STATUS.START_SUCCESS);//返回结果信息填充
                log = TranslationManagerUtil.GenerateLog("Debug_8");
                PublicPrarm.debugged = false;
            }
            else
                PublicPrarm.debugged = true;
        }

        writeLog.SetWebLogBarMsg(logType, log);
    }

    /// <summary>
    /// 加载打开升级包的按钮
    /// </summary>
    public void GetUpgradVesionBtn(string data, string moduleStatus, string msgFromWeb)
    {
        // Packages version information for the upgrade page from the versionInfo or
        // versionInfoModule key in the payload.
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            // Within one object versionInfo takes precedence over versionInfoModule; across
            // objects the last one that has either key wins.
            if (jsonFromWeb.ContainsKey("versionInfo"))
            {
                versionData = jsonFromWeb?["versionInfo"].ToString();
            }
            else if (jsonFromWeb.ContainsKey("versionInfoModule"))
            {
                versionData = jsonFromWeb?["versionInfoModule"].ToString();
            }
        }
        // PackageVersion fills softwareVersion, which is serialised as the reply.
        packageSoftwareVersion.PackageVersion(versionData);
        returnToWebMsg = JsonSerializer.Serialize(packageSoftwareVersion.softwareVersion);
        log = TranslationManagerUtil.GenerateLog("UpgradeInfo_5");
    }

    /// <summary>
    /// 加载打开属性栏的按钮
    /// </summary>
    public void GetAttributeBtn(string data, string moduleStatus, string msgFromWeb)
    {
        // This payload is parsed as one JSON object, not split with the brace regex; missing keys
        // become empty strings instead of null.
        var jsonFromWeb = JObject.Parse(data);
        string moduleID = (jsonFromWeb["id"] == null) ? string.Empty : jsonFromWeb["id"].ToString();
        // 添加了Mac地址字段
        string macAddr = (jsonFromWeb["macAddr"] == null) ? string.Empty : jsonFromWeb["macAddr"].ToString();
        string deviceName = (jsonFromWeb["label"] == null) ? string.Empty : jsonFromWeb["label"].ToString();
        string AllModules = (jsonFromWeb["allModules"] == null) ? string.Empty : jsonFromWeb["allModules"].ToString();
        // Without a module ID there is nothing to show, so no reply is produced.
        if (moduleID == string.Empty)
        {
            return;
        }

        //当为耦合器的时候
        if (AllModules != "")
        {
            // A non-empty allModules list marks the node as a coupler, whose property bar is built
            // from that list.
            packagePropertyBar.PackageCouplerProperty(AllModules);
            returnToWebMsg = JsonSerializer.Serialize(packagePropertyBar.couplerPropertyBar);
            log = TranslationManagerUtil.GenerateLog("Attribute_1");
        }
        else//模块
        {

            string snCode = "";
            string versionInfoModule = "";
            IOModuleObject tempModule = null;
            CouplerObject tempCoupler = null;
            IOModuleInfo module = null;

            // The module is found by module ID alone so that a changed MAC address still resolves
            // to the same configured module.
            int macMatch = Program.getPackageConfigData.GetModuleByModuleIdFast(moduleID, ref tempCoupler, ref tempModule);
            // 查找配置系统中该模块ID代表的具体模块，防止mac地址发生变化
            if (macMatch == 0)
            {
                // The XML definition is looked up by the stored module label; without it the
                // property bar cannot be built and the handler returns with no reply.
                module = configXml.FindIoModuleByDeviceName(tempModule.label);
                if (module == null)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Attribute_2", deviceName));
                    return;
                }
                // A stored SN and version are used as the starting values and may be replaced by
                // the values GetModuleSN reads from the hardware below.
                if (tempModule.snCode != null && tempModule.snCode != "")
                {
                    snCode = tempModule.snCode;
                    versionInfoModule = tempModule.versionInfoModule;
                }
                // 获取模块信息时传入的站号，是可读的站号
                int stationNum = -1;
                // 不同总线模式下需要获取模块站号的方式也不同
                if (tempModule.masterType == ModuleMasterType.XBus)
                {
                    stationNum = tempModule.phyStationNum;
                }
                else if (tempModule.masterType == ModuleMasterType.XBF)
                {
                    stationNum = tempModule.logicStationNum;
                }
                // 获取当前mac地址对应的模块的sn码，获取的同时会更新版本信息
                packageModuleInfo.GetModuleSN(stationNum, tempCoupler.ip, port, tempModule, ref snCode, ref versionInfoModule, module);

                // The SN and version just read are written back by MAC and module ID; -1 means no
                // matching module, which is only logged.
                if (Program.getPackageConfigData.SetModuleByMacAndModuleIdSN(macAddr, moduleID, snCode, versionInfoModule) == -1) 
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Attribute_3", deviceName));
            }
            else
            {
                // 不存在这个mac地址所代表的模块，则通过模块名字查找模块型号
                deviceName = FormatModuleName(deviceName);
                // The module is not under a connected coupler, so the type comes from the
                // normalised label and snCode stays empty.
                module = configXml.FindIoModuleByDeviceName(deviceName);
            }

            // 因为sn值是实时获取的，所以需要将sn值传下去
            packagePropertyBar.PackageIOModuleProperty(data, module);
            // The live SN overwrites whatever the property bar builder put there, so the web shows
            // the value read just now (or an empty string when no module was matched).
            if (packagePropertyBar.modulePropertyBar != null)
            {
                packagePropertyBar.modulePropertyBar.snCode = snCode;
            }
            returnToWebMsg = JsonSerializer.Serialize(packagePropertyBar.modulePropertyBar);
            log = TranslationManagerUtil.GenerateLog("Attribute_4");
        }
    }

    /// <summary>
    /// 保存按钮
    /// </summary>
    /// <param name="data"></param>
    public void GetSaveIOModuleIdsInfo(string data, string msgFromWeb)
    {
        // An empty object means nothing was selected; the command is logged as an error and gets
        // no reply.
        if (data == "{}")
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Attribute_7");
            writeLog.WriteLogInfo(log);
            return;
        }
        string macAddr = string.Empty;
        string deviceName = string.Empty;
        string moduleId = string.Empty;
        BridgeResponseVO bridgeResponseVO;
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);

        // MAC, label and ID come from the last JSON object in the payload.
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头

            macAddr = jsonFromWeb?["macAddr"].ToString();
            deviceName = jsonFromWeb?["label"].ToString();
            moduleId = jsonFromWeb?["id"].ToString();
        }

        // Saving the topology is refused for this one device type, with a Warn log and no reply
        // body.
        if (deviceName == "XB6C-M32002")
        {
            logType = "Warn";
            log = TranslationManagerUtil.GenerateLog("SaveTopologyFuncNotSupport", deviceName);
            return;
        }

        bridgeResponseVO = new BridgeResponseVO();
        // ManualConfiguration writes the module ID list to the coupler and fills status and
        // infoMsg on the response object passed by ref.
        manualConfiguration.SaveIOModuleIdsToCoupler(macAddr, moduleId, ref bridgeResponseVO);

        popUpWindow = new PopUpWindowInfo(bridgeResponseVO.status, bridgeResponseVO.infoMsg);
        returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
        log = TranslationManagerUtil.GenerateLog("Attribute_8", deviceName);

        // Only the status "OperateFailed" turns the log into an error that includes the coupler's
        // infoMsg; other statuses keep the save message.
        if (bridgeResponseVO.status == "OperateFailed")
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Attribute_9", deviceName, bridgeResponseVO.infoMsg);
        }
        return; 
    }

    /// <summary>
    /// Returns the module library list parsed from the XML.
    /// </summary>
    public void GettModuleLibraryInfo()
    {
        List<ModuleLibraryVO> result = ParseXML.moduleLibraryVOS;
        if (result == null || result.Count <= 0)
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Attribute_30");
        }
        // The list is serialised even when missing or empty: System.Text.Json writes null as
        // "null" and an empty list as "[]", so the web gets that together with the error log.
        returnToWebMsg = JsonSerializer.Serialize(result);
    }

    /// <summary>
    /// 处理进制数切换按钮
    /// </summary>
    public void SwitchNumberSystem(string data, string moduleStatus, string msgFromWeb)
    {
        // Switches the display base of a module's channel values on the status monitor page; as in
        // GetWarnInfo, an empty object is only logged.
        if (data == "{}")  //如果为空包说明是界面刚进入报警信息界面
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Switch_1");
            writeLog.WriteLogInfo(log);
            return;
        }

        // With no module info yet cached by the status monitor there is nothing to switch, so a
        // failure popup is returned.
        if (PackageStatusMonitor.staticModuleInfoDic.Count == 0) //新开一个项目显示界面时，需关闭重新打开一个耦合器才能更改进制数
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Switch_2");
            statusCode = "OperateFailed";
            info = log;
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
            return;
        }

        string macAddr = "";
        string refPatt = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matches = Regex.Matches(data.Replace("\r\n", ""), refPatt);
 
        string mac = string.Empty;
        string id = string.Empty;
        string numberSystemAll = string.Empty;
        string channelType = string.Empty;
        int isSingle = 0;
        ChannelData channelData = new ChannelData();

        // isSingle is 1 when numberSystemAll is empty; only then are channelType and channelData
        // read for the single channel. A non-empty numberSystemAll gives 0 and switches everything
        // to that base.
        foreach (Match match in matches)
        {
            var jsonFromWeb = JsonConvert.DeserializeObject(match.Value) as Newtonsoft.Json.Linq.JObject;//头
            mac = jsonFromWeb?["macAddr"].ToString();
            id = jsonFromWeb?["id"].ToString();
            numberSystemAll = jsonFromWeb?["numberSystemAll"].ToString();
            // 空意味着都是批量进制切换
            isSingle = numberSystemAll != "" ? 0 : 1;

            if (isSingle == 1)
            {
                channelType = jsonFromWeb?["channelType"].ToString();
                channelData = JsonConvert.DeserializeObject<ChannelData>(jsonFromWeb?["channelData"].ToString());
            }

        }

        // Maps the web control type to the direction the status monitor uses: "UP" for input
        // channels, "DOWN" for the output controls listed in GetChannelType, and empty otherwise.
        channelType = GetChannelType(channelType);
        // 整体进制切换时，切换上行模块，切换下行模块
        string couplerIdx = id.Split('*')[0] + "*1";
        // The coupler index keeps the part of id before the first '*' and adds "*1"; for id "3*5"
        // it is "3*1". A negative result means the switch failed.
        int result = packageStatusMonitor.SetModulePublicInfo(ref macAddr, couplerIdx, id, isSingle, numberSystemAll, channelType, channelData);

        if (result < 0)
        {
            logType = "Error";
            log = TranslationManagerUtil.GenerateLog("Switch_2");
            statusCode = "OperateFailed";
            info = log;
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
        }
        else
        {
            logType = "Info";
            log = TranslationManagerUtil.GenerateLog("Switch_3");
            statusCode = "OperateSuccessed";
            info = log;
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            returnToWebMsg = JsonSerializer.Serialize(popUpWindow);
        }
    }

    /// <summary>
    /// Window buttons: minimise and close reply with nothing, maximise replies with the new form
    /// status.
    /// </summary>
    public void FormOperate(string operateName)
    {
        if (operateName == "minBtn")
        {
            minimizeForm.MinimizeForm();
            log = TranslationManagerUtil.GenerateLog("FormOperate_1", softwareName);
        }
        else if (operateName == "maxBtn")
        {
            maximizeForm.MaximizeForm();
            returnToWebMsg = JsonSerializer.Serialize(maximizeForm.formStatus);
            log = TranslationManagerUtil.GenerateLog("FormOperate_2", maximizeForm.logValue);
        }
        else if (operateName == "closeBtn")
        {
            // On serial communication the port is closed before the window closes.
            if (PublicPrarm.communicateType == CommunicateType.Serial)
            {
                serialService.Close();
            }
            closeWindow.CloseForm();
            log = TranslationManagerUtil.GenerateLog("FormOperate_3", softwareName);

        }
    }

    //解析Web数据(公共接口)
    public async void DealMsg(string operateName, string data, Newtonsoft.Json.Linq.JObject dataObj, string moduleStatus, string msgFromWeb)
    {

        // Clearing these first means each command starts with an empty reply and log, so leftovers
        // from a previous command are not returned.
        returnToWebMsg = "";
        logType = "Info";
        log = "";
        try {

            // Window buttons are handled before the mutex, so they work even while another command
            // holds the busy state.
            if (operateName == "minBtn" || operateName == "maxBtn" || operateName == "closeBtn")
            {
                FormOperate(operateName);
                return;
            }
            // The mutex makes commands run one after another. The method has no await, so it runs
            // to the end on the calling thread, and ReleaseMutex happens on the thread that
            // acquired it, as a Mutex requires.
            Program.sockSendLock.WaitOne();
            // A command arriving while another is marked busy gets {"status":"busy"}; the mutex is
            // released before returning so later commands are not blocked.
            if(Program.workStatus == Program.WORK_STATUS.BUSY)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("OperateBusy", operateName));
                returnToWebMsg = "{\"status\":\"busy\"}";
                Program.sockSendLock.ReleaseMutex();
                return;
            }
            // The busy flag stays set for the whole dispatch and is reset to IDLE at the end or in
            // the catch block.
            Program.workStatus = Program.WORK_STATUS.BUSY;
            // Dispatch by operation name; an unknown name runs no handler but still logs the empty
            // log and releases the lock.
            if (operateName == "getCommunicateConfigInfo")
            {
                GetCommunicateParaConfigInfo(data, moduleStatus, msgFromWeb);
            }
            else if (operateName == "singleModuleInfo")//单个模块信息
            {
                PublicPrarm.curPageIndex = PageIndex.Config;
                GetParaConfigInfo(data, moduleStatus, msgFromWeb);
            }
            else if (operateName == "uploadNetworkData")  //保存耦合器网络配置
            {
                GetUpdateCouplerNetworkInfo(data, moduleStatus, msgFromWeb);
                // For the upload and switch commands the handler's logType and log are also shown
                // in the web log bar once the handler finishes.
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "uploadOtherParametersData")  //保存耦合器其他参数配置
            {
                GetUpdateCouplerParaInfo(data, moduleStatus, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }

            else if (operateName == "uploadConfigData")  //保存IO模块参数配置
            {
                GetUpdateIOParaInfo(data, moduleStatus, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "receiveStatusData")  //状态监视界面
            {
                //这里支持修改网关输出值
                GetStatusMonitorDownloadBtn(dataObj, moduleStatus);
            }
            else if (operateName == "numberSystemSwitch")  //切换十六进制和二进制
            {
                SwitchNumberSystem(data, moduleStatus, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "getWarnData")  //报警
            {
                PublicPrarm.curPageIndex = PageIndex.Warn;
                GetWarnInfo(data, moduleStatus, msgFromWeb);
            }
            else if (operateName == "getDiagData") //诊断
            {
                // Diagnostics are served only for the XB6S series; for any other series this
                // command leaves the reply empty.
                if(PublicPrarm.equipmentSeries == "XB6S")
                {
                    PublicPrarm.curPageIndex = PageIndex.Diag;
                    GetDiagInfo(data, moduleStatus, msgFromWeb);
                }
            }
            else if (operateName == "debugBtn") //开启调试开关
            {
                GetStartDebugBtn();
            }
            else if (operateName == "debugingBtn")  //关闭调试开关
            {
                GetStopDebugBtn();
            }
            else if (operateName == "requestVersion")  //升级包
            {
                PublicPrarm.curPageIndex = PageIndex.Upgrade;
                GetUpgradVesionBtn(data, moduleStatus, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "getAttributes")  // 获取模块属性栏信息
            {
                GetAttributeBtn(data, moduleStatus, msgFromWeb);
            }
            else if (operateName == "saveIOModuleIds")  // 手动保存拓扑信息
            {
                GetSaveIOModuleIdsInfo(data, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "getProjectInfo") //获取项目信息
            {
                // A scanned device takes precedence over opened project data; the whole serialised
                // JSON goes through FormatModuleName, so suffixed device names inside it are
                // normalised. With neither present the reply stays empty.
                if (packageConfigData.scanDevice != null)
                {
                    returnToWebMsg = FormatModuleName(JsonSerializer.Serialize(packageConfigData.scanDevice));
                }
                else if (OpenProject.proDataList.Count > 0)
                {
                    SendProData sendProData = new SendProData("proData", OpenProject.proDataList);
                    returnToWebMsg = FormatModuleName(JsonSerializer.Serialize(sendProData));
                }
                log = TranslationManagerUtil.GenerateLog("Attribute_16");
            }
            else if (operateName == "createProBtn") //启动一个新的工具栏
            {
                // Only payloads longer than two characters launch a new instance; "{}" (length 2)
                // does nothing.
                if (data.Length > 2)
                {
                    Process p = new Process();
                    p.StartInfo.FileName = softwareName;
                    // EnableRaisingEvents must be set for Exited to fire, and ProcessExited then
                    // disposes the Process object.
                    p.EnableRaisingEvents = true;
                    p.Exited += new EventHandler(ProcessExited);
                    p.Start();
                    log = TranslationManagerUtil.GenerateLog("Attribute_17", softwareName);
                }
            }
            else if (operateName == "getIPAddr")  // 上位机获取本机地址
            {
                // "ethernet" lists the local IPv4 interfaces; "profinet" and "ethercat" need Npcap
                // to list adapters; any other value leaves the reply empty.
                if(data == "ethernet")
                {
                    packageIPv4Addr.SendIPAddrToWeb();
                    returnToWebMsg = JsonSerializer.Serialize(PackageIPv4Addr.IPv4ToWeb);
                }
                else if(data == "profinet" || data == "ethercat")
                {
                    //是否安装npcap软件，没有安装直接返回报错内容
                    if (!AnalysisMsgUtil.IsNpcapInstalled())
                    {
                        // Without Npcap an empty adapter list is returned with status
                        // "OperateFailed" and an explanatory message.
                        IPv4SendToWeb tempIPv4SendToWeb = new IPv4SendToWeb("OperateFailed", new List<IPv4Info>(), TranslationManagerUtil.GenerateLog("CheckNpcapInstalled"));
                        returnToWebMsg = JsonSerializer.Serialize(tempIPv4SendToWeb);
                    }
                    else
                    {
                        IPv4SendToWeb tempIPv4SendToWeb = couplerControl.GetPNNetworkInfos();
                        returnToWebMsg = JsonSerializer.Serialize(tempIPv4SendToWeb);
                    }
                }
                log = TranslationManagerUtil.GenerateLog("Attribute_19");
            }

            else if (operateName == "getSerialPorts")  // 获取当前上位机的可用串口
            {
                PackageSerialPortUtil packageSerialPortUtil = new PackageSerialPortUtil();
                List<SerialPortInfo> serialPortInfos = packageSerialPortUtil.GetSerialPortInfo();
                SerialPortToWeb serialPortToWeb;
                // The first argument tells the web whether a port list was obtained: 1 for a
                // non-null list, 0 for null.
                if(serialPortInfos != null)
                    serialPortToWeb = new SerialPortToWeb(1, serialPortInfos);
                else
                    serialPortToWeb = new SerialPortToWeb(0, serialPortInfos);
                returnToWebMsg = JsonSerializer.Serialize(serialPortToWeb);
                log = TranslationManagerUtil.GenerateLog("Serial_3_GetSerialList");
            }

            else if (operateName == "getSoftwareVersion")  //获取当前工控机软件的版本信息
            {
                // 对外版本
                Program.SoftwareInfo softwareInfo = new Program.SoftwareInfo();
                // The version shown to users is this fixed string, not read from the assembly.
                softwareInfo.version = "v2.0.5_6";
                returnToWebMsg = JsonSerializer.Serialize(softwareInfo);
                log = TranslationManagerUtil.GenerateLog("Attribute_20");
            }
            else if (operateName == "getDynamicConfigMap") //获取XML中的映射关系
            {
                // These mapping tables come from statically imported members and are sent
                // unchanged.
                returnToWebMsg = JsonSerializer.Serialize(dynamicConfigEnumDicList);
                log = TranslationManagerUtil.GenerateLog("Attribute_21");
            }
            else if (operateName == "getCommunicateConfigMap") //获取XML中的映射关系
            {
                returnToWebMsg = JsonSerializer.Serialize(communicateConfigEnumList);
            }
            else if (operateName == "rebootCoupler")  //重启耦合器功能
            {
                GetRebootCoupler(data, msgFromWeb);
                writeLog.SetWebLogBarMsg(logType, log);
            }
            else if (operateName == "getModuleLibraryInfo")  // 获取模块库信息
            {
                GettModuleLibraryInfo();
            }
            else if (operateName == "switchLanguageType")  // 切换软件语言类型
            {
                // The language and introduction commands only serialise what couplerControl
                // returns and set no log text.
                returnToWebMsg = JsonSerializer.Serialize(couplerControl.SwitchLanguageType(data));            }
            else if (operateName == "openIntroduction")
            {
                PopUpWindowInfo popUpWindowInfo = couplerControl.OpenIntroduction();
                returnToWebMsg = JsonSerializer.Serialize(popUpWindowInfo);            }
            else if (operateName == "getInitSoftLanguage")
            {
                returnToWebMsg = JsonSerializer.Serialize(couplerControl.GetInitLanguageType());            }
            else if (operateName == "getModuleSerial")
            {
                returnToWebMsg = JsonSerializer.Serialize(couplerControl.GetInitModuleSerial());
            }

            // Every dispatched command ends here: the log is written, the busy flag cleared and
            // the mutex released, in that order.
            writeLog.WriteLogInfo(log);
            Program.workStatus = Program.WORK_STATUS.IDLE;
            Program.sockSendLock.ReleaseMutex();
        }
        catch(Exception ex)
        {
            // Any exception from a handler, such as a missing JSON key, becomes the reply text and
            // is logged, and the lock and busy flag are released so later commands are not
            // blocked.
            returnToWebMsg = ex.Message;
            writeLog.WriteLogError(ex);
            Program.workStatus = Program.WORK_STATUS.IDLE;
            Program.sockSendLock.ReleaseMutex();
        }

    }
    
    /// <summary>
    /// Exited handler for instances started by createProBtn; it disposes the Process object once
    /// the child exits.
    /// </summary>
    public void ProcessExited(object sender, EventArgs e)
    {
        (sender as Process)?.Dispose();
    }
    /// <summary>
    /// 模块名称格式化，兼容修改名称的模块
    /// </summary>
    /// <param name="oldString"></param>
    /// <returns></returns>
    public string FormatModuleName(string oldString)
    {
        // Normalises device names that carry a byte-size suffix. With device name D and series S,
        // "S-D-64Bytes" (or -32, -128, -255) becomes "S-D", while exactly "S-D" becomes
        // "S-D-32Bytes". Any other string is returned unchanged.
        string ret = string.Empty;
        // Strings containing "D-" have each known size suffix removed wherever it occurs, so a
        // serialised JSON text can be normalised in one call.
        if (oldString.Contains(PublicPrarm.C01SPDevice + "-"))
        {
            if (oldString.Contains(PublicPrarm.C01SPDevice + "-32Bytes"))
            {
                oldString = oldString.Replace(PublicPrarm.C01SPDevice + "-32Bytes", PublicPrarm.C01SPDevice);
            }
            if (oldString.Contains(PublicPrarm.C01SPDevice + "-64Bytes"))
            {
                oldString = oldString.Replace(PublicPrarm.C01SPDevice + "-64Bytes", PublicPrarm.C01SPDevice);
            }
            if (oldString.Contains(PublicPrarm.C01SPDevice + "-128Bytes"))
            {
                oldString = oldString.Replace(PublicPrarm.C01SPDevice + "-128Bytes", PublicPrarm.C01SPDevice);
            }
            if (oldString.Contains(PublicPrarm.C01SPDevice + "-255Bytes"))
            {
                oldString = oldString.Replace(PublicPrarm.C01SPDevice + "-255Bytes", PublicPrarm.C01SPDevice);
            }
            ret = oldString;
        }
        else
        {
            // Only an exact match of series plus device gains the "-32Bytes" suffix; longer
            // strings are left alone.
            if(oldString == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice)
            {
                ret = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice + "-32Bytes";
            }
            else
            {
                ret = oldString;
            }
        }
        return ret;
    }
    /// <summary>
    /// 检查设置的ip是否合法
    /// </summary>
    /// <param name="ipToCheck"></param>
    /// <returns></returns>
    public bool IsValidAddress(string ipToCheck, ref string msgSetIp)
    {
        // Rejects addresses that do not parse, IPv4 addresses whose last byte is 0 or 255, and
        // addresses whose first byte is 0; msgSetIp receives the matching reason.
        IPAddress ip;
        if (!IPAddress.TryParse(ipToCheck, out ip))
        {
            msgSetIp = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_1");
            return false;
        }
        byte[] ipBytes = ip.GetAddressBytes();
        if ((ipBytes.Length == 4 && (ipBytes[3] >= 255 || ipBytes[3] <= 0)))
        {
            msgSetIp = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_2");
            return false;
        }
        if (ipBytes[0] < 1)
        {
            msgSetIp = TranslationManagerUtil.GenerateLog("SetCouplerNetworkConfig_3");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Maps a web control name to a channel direction for SwitchNumberSystem.
    /// </summary>
    private string GetChannelType(string channelTypeFromWeb)
    {
        string channelType = string.Empty;
        if (channelTypeFromWeb == "InputChannel")
        {
            channelType = "UP";
        }
        else if (channelTypeFromWeb == "BoolDropBox" || channelTypeFromWeb == "TwoByteElecBox"
             || channelTypeFromWeb == "TwoByteVoltBox" || channelTypeFromWeb == "TwoByteVoltBox" || channelTypeFromWeb == "DynamicChannel" || channelTypeFromWeb == "AnalogOutputElec")
        {
            channelType = "DOWN";
        }

        // Names not listed above give an empty string.
        return channelType;
    }



}
