/*
 * Computes the coupler summary the web page shows, and pushes network and parameter settings from
 * the web page down to a coupler. SendToWebCouplerConfigParaWithJson parses a JSON array whose
 * first element is the coupler and whose later elements are its modules. It sums process-data
 * bytes, current and size through the recursive helpers, then takes address and parameters from
 * the web data, the opened project or the XML coupler definition, and stores the result in
 * couplerConfig. If that path throws, it reruns SendToWebCouplerConfigPara, which pulls
 * brace-delimited objects out with a balancing-group regex. SendAttrInfoToCoupler and
 * SendToCouplerParaInfo send through the AnalysisLowerComputerMsg given to SetLowerComputerMsg, so
 * that call must come first.
 */
using IOConfigTool;
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json;
using IOConfigTool.common;
using IOConfigTool.model;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using CCWin.SkinClass;
using static ProjectStruc;
using static Newtonsoft.Json.JsonConvert;
using static IOConfigTool.ParseXML;
using IOConfigTool.util;

/// <summary>
/// 执行web发送过来耦合器的一些操作
/// </summary>
public class PackageAttrSetting
{
    /// <summary>
    /// 耦合器属性设置结构体
    /// </summary>
    private AttributeSettingInfo attrSettingInfo;

    /// <summary>
    /// 报文参数值个数
    /// </summary>
    public const int XML_PARAMETERS_VALUE_NUM = 4;

    /// <summary>
    /// C#端返回的状态码
    /// </summary>
    private string statusCode;

    /// <summary>
    /// C#端返回的信息
    /// </summary>    
    private string info;

    public PackageConfigData packageConfigData;
    /// <summary>
    /// Holds the status code and message from the last SendToCouplerParaInfo call. It is replaced
    /// on each failure or success path of that method.
    /// </summary>
    public PopUpWindowInfo popUpWindow;

    /// <summary>
    /// Channel to the device, set only by SetLowerComputerMsg. Both sending methods dereference it,
    /// so it must be set before either is called.
    /// </summary>
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    /// <summary>
    /// Most recently built coupler summary. It is shared by the SendToWeb methods and wrapped into
    /// couplerConfig.
    /// </summary>
    private AttrSetting attrSetting;
    /// <summary>
    /// Parameter key/value pairs for the current call. Both SendToWeb methods reset it on entry,
    /// and SendToCouplerParaInfo overwrites it with the values parsed from the web.
    /// </summary>
    private Dictionary<string,string> paraInfoKVDic = new Dictionary<string, string>();
    /// <summary>
    /// xml配置文件对象
    /// </summary>
    ParseXML configXml = Program.configXml;
    WriteLog writeLog = new WriteLog();
    /// <summary>
    /// Output of the two SendToWeb methods. On any early return (unknown coupler, unknown module,
    /// empty JSON) it keeps whatever value an earlier call left.
    /// </summary>
    public CouplerConfigData couplerConfig;

    private string ipAddr;
    private string macAddr;
    private string idCouplerOuter;
    private string labelCoupler;
    /// <summary>
    /// Return value of the last SetModulePara call; a negative value is treated as a failed send.
    /// </summary>
    private int retValue;

    /// <summary>
    /// Stores the given reference for later sends. The ref modifier only passes the existing object
    /// in; nothing is written back to the caller.
    /// </summary>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        analysisLowerComputerMsg = analysisLCMsg;
    }

    /// <summary>
    /// db版本
    /// 发送耦合器配置参数到wbe
    /// </summary>
    public void SendToWebCouplerConfigPara(string moduleName, string moduleStatus, string allModules)
    {
        // Running totals for the module scan: byte counts are summed per module, size and width
        // come from the '*'-separated structure strings, and expandModuleNum raises the current
        // limit checked later.
        int outputByteNum = 0;
        int inputByteNum = 0;
        int electric = 0;
        decimal size = 0;
        decimal width = 0;
        decimal weight = 0;
        int expandModuleNum = 0;

        //IP地址、mac地址与子网掩码
        string ip, mask, gateway, mac;
        // Serial port number taken from the port name by removing the lowercase text "com". For
        // example, "com3" becomes "3"; Replace is case-sensitive, so "COM3" would stay unchanged.
        string serialPortNum = PublicPrarm.comName.Replace("com", "");

        // Fresh dictionary so that the XML fallback's Add loop cannot hit keys left over from a
        // previous call.
        paraInfoKVDic = new Dictionary<string, string>();

        string couplerID = "";
        //根据文件名查找XML耦合器字典中是否存该耦合器信息
        CouplerInfo findCouplerInfo = configXml.FindCouplerByDeviceName(moduleName);
        // An unknown coupler is only logged. The method then ends without building couplerConfig.
        if (findCouplerInfo == null)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_8", moduleName));
        }
        else
        {
            // 获取耦合器id, 通过id获取耦合器对象
            string regex = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";//匹配{}和里面的内容
            // The balancing groups match each outermost {...} together with any nested braces. For
            // "{a{b}}{c}" this yields "{a{b}}" and "{c}". Line breaks are removed first, so a JSON
            // array of objects gives one match per top-level element.
            MatchCollection matches = Regex.Matches(allModules.Replace("\r\n", ""), regex);
            // A single object is taken to be the coupler alone, so no module bytes, current or
            // size are added.
            if (matches.Count == 1)
            {
                foreach (Match m in matches)
                {
                    // Only the coupler's id, label and optional MAC are read here; couplerID is
                    // later used for the project lookups.
                    Newtonsoft.Json.Linq.JObject json = (Newtonsoft.Json.Linq.JObject) JsonConvert.DeserializeObject(m.Value);
                    couplerID = json["id"].ToString();
                    idCouplerOuter = json["id"].ToString();
                    labelCoupler = json["label"].ToString();
                    macAddr = "";
                    if (json.ContainsKey("macAddr"))
                    {
                        macAddr = json["macAddr"].ToString();
                    }
                }
            }
            else
            {
                // Module ids are expected in the form "<prefix>*<n>". An id without '*' makes
                // Split('*')[1] throw, and that exception is not caught inside this method.
                foreach (Match m in matches)
                {
                    Newtonsoft.Json.Linq.JObject json = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(m.Value);
                    string moduleID = json["id"].ToString();
                    string deviceName = json["label"].ToString();
                    // Only the coupler's own object (id "<n>*1") sets the coupler's id, MAC and label.
                    if (moduleID.Split('*')[1] == "1")
                    {
                        couplerID = moduleID;
                        macAddr = "";
                        if (json.ContainsKey("macAddr"))
                        {
                            macAddr = json["macAddr"].ToString();
                        }
                        idCouplerOuter = json["id"].ToString();
                        labelCoupler = json["label"].ToString();
                    }
                    // extendPowerModuleNum is read from any object that carries it, so a later
                    // object overwrites an earlier one.
                    if (json.ContainsKey("extendPowerModuleNum"))
                    {
                        expandModuleNum = Conversion.ToInt32(json["extendPowerModuleNum"].ToString());
                    }
                    // Module lookups use macAddr, which only the coupler's object sets. If a
                    // module comes before the coupler in the array, it is looked up with the MAC
                    // left from an earlier call.
                    if (moduleID.Split('*')[1] != "1")
                    {
                        ProjectStruc.IOModuleObject moduleOject = null;
                        ProjectStruc.CouplerObject couplerObject = null;

                        //按mac地址和模块id查找节点，找到返回0
                        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, moduleID, ref couplerObject, ref moduleOject) == 0)
                        {
                            // A module found in the package configuration uses its stored label;
                            // otherwise the web label goes through FormatModuleName before the XML
                            // lookup.
                            deviceName = moduleOject.label;
                        }
                        else
                        {
                        deviceName = FormatModuleName(deviceName);
                        }
                        IOModuleInfo foundIOModuleInfo = configXml.FindIoModuleByDeviceName(deviceName);

                        // One module missing from the XML aborts the whole method, leaving
                        // couplerConfig unchanged.
                        if (foundIOModuleInfo == null)
                        {
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_2", json["label"].ToString()));
                            return;
                        }
                        int convertOutputByteNum = 0;
                        int convertInputByteNum = 0;
                        // Digital modules count channels, while Analog and Dynamic modules use the
                        // declared data lengths. Any other type adds 0 bytes but still adds its
                        // current and size.
                        switch (foundIOModuleInfo.basicInfo.moduleType)
                        {
                            //数字量模块
                            case "Digital":

                                // Digital byte count is the channel count divided by 8 and rounded
                                // up: 12 output channels give ceil(1.5) = 2 bytes, 8 give 1.
                                convertOutputByteNum = Conversion.ToInt32(Math.Ceiling((double)foundIOModuleInfo.channelInfo.downChannelInfoList.Count / 8));
                                convertInputByteNum = Conversion.ToInt32(Math.Ceiling((double)foundIOModuleInfo.channelInfo.upChannelInfoList.Count / 8));

                                break;
                            //模拟量模块   
                            case "Analog":

                                convertOutputByteNum = foundIOModuleInfo.channelInfo.downChannelDataLen;
                                convertInputByteNum = foundIOModuleInfo.channelInfo.upChannelDataLen;

                                break;
                            //动态器件
                            case "Dynamic":
                                convertOutputByteNum = foundIOModuleInfo.channelInfo.downChannelDataLen;
                                convertInputByteNum = foundIOModuleInfo.channelInfo.upChannelDataLen;
                                break;
                        }
                        // With byteAlignment 1, each module's byte count is padded to an even
                        // number before it is added: 3 becomes 3 + 1 = 4, while 2 stays 2.
                        if (findCouplerInfo.byteAlignment == 1)
                        {
                            outputByteNum += convertOutputByteNum + convertOutputByteNum % 2;
                            inputByteNum += convertInputByteNum + convertInputByteNum % 2;
                        }
                        else
                        {
                            outputByteNum += convertOutputByteNum;
                            inputByteNum += convertInputByteNum;
                        }
                        electric += foundIOModuleInfo.basicInfo.electricUse;
                        // The first '*' field of the module's structure string is added to size;
                        // width and weight come only from the coupler.
                        size += decimal.Parse(foundIOModuleInfo.basicInfo.structData.Split('*')[0]);
                    }
                }
            }
            //加过程数据
            inputByteNum += findCouplerInfo.upProcedureDataLen;
            // The coupler's own process data is added once, after all modules.
            outputByteNum += findCouplerInfo.downProcedureDataLen;

            // The coupler's strucData is read as "size*width*weight" and needs at least three
            // '*'-separated numeric fields, or Parse or the index throws.
            width += decimal.Parse(findCouplerInfo.strucData.Split('*')[1]);
            size += decimal.Parse(findCouplerInfo.strucData.Split('*')[0]);
            weight += decimal.Parse(findCouplerInfo.strucData.Split('*')[2]);

            // 转换结构体数据
            string structuralDataString = ((int)size + 10) + "*" + ((int)width + 100) + "*" + ((int)weight);
            //获取参数获取配置报文中ID
            string deviceType = findCouplerInfo.deviceType;
            string protocol = findCouplerInfo.protocol;
            string voltageUse = findCouplerInfo.voltageUse;
            string electricUse = electric.ToString();
            // After this log, the address source is chosen in order: the package configuration
            // when the system step is at or past ParameterConfig and the coupler is found, then
            // the opened project, then the XML defaults.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_9",Program.sysStepStatus.ToString(),OpenProject.proDataList.Count.ToString()));
            //判断系统是在配置模式还是文件模式
            if (Program.sysStepStatus >= SysStepStatus.ParameterConfig)
            {
                //配置模式下，获取配置区配置页面修改后的地址
                ProjectStruc.IOModuleObject moduleOject = null;
                ProjectStruc.CouplerObject couplerObject = null;

                //按mac地址和模块id查找节点，找到返回0
                if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, couplerID, ref couplerObject, ref moduleOject) == 0)
                {
                    // Address and parameters come from the package-configuration node.
                    // paraInfoKVDic now refers to that node's own dictionary, not a copy.
                    ip = couplerObject.ip;
                    mac = macAddr;
                    gateway = couplerObject.gateway;
                    mask = couplerObject.mask;
                    paraInfoKVDic = couplerObject.paraInfoKV;
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_10", moduleName));
                    // The current limit is 2000 plus 2000 per extension power module. With one
                    // extension module, a warning is shown only above 4000.
                    if (electric > 2000 + (expandModuleNum * 2000))
                    {
                        writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
                    }
                    if (couplerObject.paraInfoKV.ContainsKey("enableCtrlWord"))
                    {
                        // When the control word is disabled ("0"), the coupler's own process data
                        // is subtracted again. Only this branch does so; the project and XML
                        // branches keep it.
                        if (couplerObject.paraInfoKV["enableCtrlWord"] == 0.ToString())
                        {
                            inputByteNum -= findCouplerInfo.upProcedureDataLen;
                            outputByteNum -= findCouplerInfo.downProcedureDataLen;
                        }
                    }

                    attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
                    couplerConfig = new CouplerConfigData(moduleName, attrSetting);
                    return;
                }

            }
            //设备区是按照概要设计区进行配置的
            if (OpenProject.proDataList.Count > 0)
            {
                ProjectStruc.CouplerObject couplerOject = null;
                ProjectStruc.IOModuleObject moduleOject = null;
                int findCode = 0;
                // couplerID is passed as both the coupler id and the module id.
                findCode = OpenProject.FindCouplerAndIoModuleById(couplerID, couplerID, ref couplerOject, ref moduleOject);
                // A project coupler that is found but has no IP falls through to the XML defaults.
                if (findCode == 0 && couplerOject.ip != null && couplerOject.ip != "")
                {
                    ip = couplerOject.ip;
                    mac = couplerOject.macAddr;
                    gateway = couplerOject.gateway;
                    mask = couplerOject.mask;
                    paraInfoKVDic = couplerOject.paraInfoKV;
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_13", moduleName));
                    if (electric > 2000 + (expandModuleNum * 2000))
                    {
                        writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
                    }
                    attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
                    couplerConfig = new CouplerConfigData(moduleName, attrSetting);
                    return;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_14",couplerID,couplerID));
                }
            }

            //都没有取XML里面的参数信息

            ip = findCouplerInfo.ip;
            mac = findCouplerInfo.mac;
            gateway = "192.168.0.1";
            mask = "255.255.255.0";
            // Copies each XML parameter's default value. Add would throw on a duplicate key, and
            // the reset at the top of the method keeps the dictionary empty before this loop.
            foreach (var kvp in findCouplerInfo.configDataDicName)
            {
                paraInfoKVDic.Add(kvp.Key, kvp.Value.value);
            }
            if (electric > 2000 + (expandModuleNum * 2000))
            {
                writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
            }
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_15", moduleName));
            attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
            couplerConfig = new CouplerConfigData(moduleName, attrSetting);
            return;
        }
    }

    /// <summary>
    /// 发送耦合器配置参数到wbe
    /// </summary>
    public void SendToWebCouplerConfigParaWithJson(string moduleName, string moduleStatus, string allModules)
    {
        // Same totals as the file-based version. Here size is also passed to the recursive helpers
        // as their width total.
        int outputByteNum = 0;
        int inputByteNum = 0;
        int electric = 0;
        decimal size = 0;
        decimal width = 0;
        decimal weight = 0;
        int expandModuleNum = 0;

        //IP地址、mac地址与子网掩码
        string ip, mask, gateway, mac;
        string serialPortNum = PublicPrarm.comName.Replace("com", "");

        paraInfoKVDic = new Dictionary<string, string>();

        //根据文件名查找XML耦合器字典中是否存该耦合器信息
        CouplerInfo findCouplerInfo = configXml.FindCouplerByDeviceName(moduleName);
        // An unknown coupler is logged and the method returns before any parsing, so the fallback
        // is not tried.
        if (findCouplerInfo == null)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_8", moduleName));
            return;
        }
        
        // Any exception inside this block, including a null module lookup in the helpers, is
        // logged. The whole request is then retried with the regex-based method.
        try
        {
            // 解析JSON数据
            JArray jsonArray = JArray.Parse(allModules);
            if (jsonArray.Count == 0)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Debug_9"));
                return;
            }
            
            // 获取第一个元素（耦合器信息）
            CouplerObject couplerJson = JsonConvert.DeserializeObject<CouplerObject>(jsonArray[0].ToString());
            if (couplerJson == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Debug_10"));
                return;
            }
            
            // Stays empty, so the project lookup and its failure log receive an empty module id.
            string moduleIdJSONtmp = string.Empty;
            string coupleridJSONtmp = couplerJson.id;
            idCouplerOuter = couplerJson.id;
            labelCoupler = couplerJson.label;
            // A missing MAC becomes "" in the macAddr field; the local mac assigned later for
            // ParameterConfig reads the property directly and can still be null.
            macAddr = couplerJson.macAddr ?? "";
            expandModuleNum = couplerJson.extendPowerModuleNum;
            
            if (jsonArray.Count == 1)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Debug_11"));
            }
            else
            {
                // 构建模块层次结构（使用兼容版本）
                List<IOModuleObject> safeModuleList = new List<IOModuleObject>();
                // Starts at 1 to skip the coupler. Elements that deserialize to null are dropped.
                for (int i = 1; i < jsonArray.Count; i++)
                {
                    IOModuleObject moduleJson = JsonConvert.DeserializeObject<IOModuleObject>(jsonArray[i].ToString());
                    if (moduleJson != null)
                    {
                        safeModuleList.Add(moduleJson);
                    }
                }
                
                writeLog.WriteLogInfo($"开始计算模块过程数据，模块数量: {safeModuleList.Count}");
                
                // 使用递归函数计算所有模块的过程数据
                CalculateModulesProcessDataRecursively(safeModuleList, ref inputByteNum, ref outputByteNum, ref electric, ref size, findCouplerInfo);
            }
            
            // 加过程数据
            inputByteNum += findCouplerInfo.upProcedureDataLen;
            outputByteNum += findCouplerInfo.downProcedureDataLen;

            // strucData must hold at least three numeric '*'-separated fields; a failure here also
            // lands in the catch and its fallback.
            width += decimal.Parse(findCouplerInfo.strucData.Split('*')[1]);
            size += decimal.Parse(findCouplerInfo.strucData.Split('*')[0]);
            weight += decimal.Parse(findCouplerInfo.strucData.Split('*')[2]);

            // 转换结构体数据
            string structuralDataString = ((int)size + 10) + "*" + ((int)width + 100) + "*" + ((int)weight);
            
            // 获取参数获取配置报文中ID
            string deviceType = findCouplerInfo.deviceType;
            string protocol = findCouplerInfo.protocol;
            string voltageUse = findCouplerInfo.voltageUse;
            string electricUse = electric.ToString();
            
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_9", Program.sysStepStatus.ToString(), OpenProject.proDataList.Count.ToString()));
            
            // 判断系统是在配置模式还是文件模式
            if (Program.sysStepStatus >= SysStepStatus.ParameterConfig)
            {
                //配置模式下，使用web发送过来的耦合器地址
                ip = couplerJson.ip;
                mac = couplerJson.macAddr;
                gateway = couplerJson.gateway;
                mask = couplerJson.mask;
                // A missing paraInfoKV becomes an empty dictionary, so the enableCtrlWord check
                // below cannot fail on null.
                paraInfoKVDic = couplerJson.paraInfoKV ?? new Dictionary<string, string>();
                
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_10", moduleName));
                if (electric > 2000 + (expandModuleNum * 2000))
                {
                    writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
                }
                
                // Same control-word rule as the file-based version: "0" removes the coupler's own
                // process data, and only in this branch.
                if (paraInfoKVDic.ContainsKey("enableCtrlWord") && paraInfoKVDic["enableCtrlWord"] == "0")
                {
                    inputByteNum -= findCouplerInfo.upProcedureDataLen;
                    outputByteNum -= findCouplerInfo.downProcedureDataLen;
                }

                attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
                couplerConfig = new CouplerConfigData(moduleName, attrSetting);
                return;
            }
            
            //设备区是按照概要设计区进行配置的
            if (OpenProject.proDataList.Count > 0)
            {
                ProjectStruc.CouplerObject couplerOject = null;
                ProjectStruc.IOModuleObject moduleOject = null;
                // The coupler id comes from the JSON, while the module id is the empty string set
                // above.
                int findCode = OpenProject.FindCouplerAndIoModuleById(coupleridJSONtmp, moduleIdJSONtmp, ref couplerOject, ref moduleOject);
                // A project coupler that is found but has no IP falls through to the XML defaults.
                if (findCode == 0 && couplerOject.ip != null && couplerOject.ip != "")
                {
                    ip = couplerOject.ip;
                    mac = couplerOject.macAddr;
                    gateway = couplerOject.gateway;
                    mask = couplerOject.mask;
                    paraInfoKVDic = couplerOject.paraInfoKV ?? new Dictionary<string, string>();
                    
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_13", moduleName));
                    if (electric > 2000 + (expandModuleNum * 2000))
                    {
                        writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
                    }
                    
                    attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
                    couplerConfig = new CouplerConfigData(moduleName, attrSetting);
                    return;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_14", coupleridJSONtmp, moduleIdJSONtmp));
                }
            }
            
            //都没有取XML里面的参数信息
            ip = findCouplerInfo.ip;
            mac = findCouplerInfo.mac;
            gateway = "192.168.0.1";
            mask = "255.255.255.0";
            // paraInfoKVDic is still the fresh dictionary from the top of this method here, so Add
            // starts from an empty set.
            foreach (var kvp in findCouplerInfo.configDataDicName)
            {
                paraInfoKVDic.Add(kvp.Key, kvp.Value.value);
            }
            
            if (electric > 2000 + (expandModuleNum * 2000))
            {
                writeLog.SetWebLogBarMsg("Warn", TranslationManagerUtil.GenerateLog("PrarmConfig_11", ip));
            }
            
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_15", moduleName));
            attrSetting = new AttrSetting(deviceType, electricUse, structuralDataString, protocol, voltageUse, serialPortNum, ip, mask, gateway, mac, outputByteNum.ToString(), inputByteNum.ToString(), paraInfoKVDic);
            couplerConfig = new CouplerConfigData(moduleName, attrSetting);
        }
        catch (Exception ex)
        {
            // JSON解析失败，回退到基于文件的方法
            writeLog.WriteLogError(ex);
            // Reruns with the same arguments. The regex-based method also accepts an array string,
            // because it pulls out each top-level {...} object.
            SendToWebCouplerConfigPara(moduleName, moduleStatus, allModules);
        }
    } 

    /// <summary>
    /// 递归计算模块进程数据
    /// </summary>
    private void CalculateModulesProcessDataRecursively(List<IOModuleObject> moduleList, 
        ref int totalInputBytes, ref int totalOutputBytes, ref int totalElectricUse, ref decimal totalWidth, 
        CouplerInfo selectedCoupler)
    {
        // Only top-level modules are looked up by id in the package configuration. Nested modules
        // under extends are handled by CalculateNestedModulesProcessData.
        foreach (IOModuleObject module in moduleList)
        {
            string deviceName = module.label;
            
            // 查找对应的设备信息
            IOModuleObject moduleOject = null;
            ProjectStruc.CouplerObject couplerObject = null;
            // Lookup by module id only, without a MAC. On success the stored label replaces the
            // web label.
            if (Program.getPackageConfigData.GetModuleByModuleIdFast(module.id, ref couplerObject, ref moduleOject) == 0)
            {
                deviceName = moduleOject.label;
            }
            else
            {
                deviceName = FormatModuleName(deviceName);
            }
            
            // A name missing from the XML yields null. CalculateSingleModuleProcessData then
            // dereferences it, and the outer catch switches to the file-based method.
            IOModuleInfo foundIOModuleInfo = configXml.FindIoModuleByDeviceName(deviceName);
            
            // 计算当前模块数据
            CalculateSingleModuleProcessData(foundIOModuleInfo, 
                ref totalInputBytes, ref totalOutputBytes, ref totalElectricUse, ref totalWidth, selectedCoupler);
            
            // 递归处理嵌套模块
            if (module.extends != null && module.extends.Count > 0)
            {
                // Modules attached to this one are added to the same totals through the ref
                // parameters.
                CalculateNestedModulesProcessData(module.extends, 
                    ref totalInputBytes, ref totalOutputBytes, ref totalElectricUse, ref totalWidth, selectedCoupler);
            }
        }
    }
    
    /// <summary>
    /// 计算嵌套模块的过程数据
    /// </summary>
    private void CalculateNestedModulesProcessData(Dictionary<string, List<IOModuleObject>> extends, 
        ref int totalInputBytes, ref int totalOutputBytes, ref int totalElectricUse, ref decimal totalWidth, 
        CouplerInfo selectedCoupler)
    {
        // Each key is a port and each value is the list of modules on it. The key is only used in
        // the log.
        foreach (var kvp in extends)
        {
            string portNumber = kvp.Key;
            List<IOModuleObject> extendModules = kvp.Value;
            
            writeLog.WriteLogInfo($"计算端口 {portNumber} 的模块，数量: {extendModules.Count}");
            
            foreach (IOModuleObject module in extendModules)
            {
                // 查找对应的设备信息
                string deviceName = FormatModuleName(module.label);
                IOModuleInfo foundIOModuleInfo = configXml.FindIoModuleByDeviceName(deviceName);
                
                // 计算当前模块数据
                CalculateSingleModuleProcessData(foundIOModuleInfo,
                    ref totalInputBytes, ref totalOutputBytes, ref totalElectricUse, ref totalWidth, selectedCoupler);
                
                // 递归处理更深层的嵌套模块
                if (module.extends != null && module.extends.Count > 0)
                {
                    // Recurses for each level of extends until a module has none. The totals keep
                    // accumulating through the ref parameters.
                    CalculateNestedModulesProcessData(module.extends,
                        ref totalInputBytes, ref totalOutputBytes, ref totalElectricUse, ref totalWidth, selectedCoupler);
                }
            }
        }
    }
    
    /// <summary>
    /// 计算单个模块的过程数据
    /// </summary>
    private void CalculateSingleModuleProcessData(IOModuleInfo selectedIOModule,
        ref int totalInputBytes, ref int totalOutputBytes, ref int totalElectricUse, ref decimal totalWidth, 
        CouplerInfo selectedCoupler)
    {
        // Per-module byte counts, filled by CalculateModuleBytesFromXml and then added to the
        // totals.
        int moduleInputBytes = 0;
        int moduleOutputBytes = 0;

        // 跳过交换机模块（productType=2的模块不占用物理空间）
        if (selectedIOModule.basicInfo.productType == (int)ModuleProductType.SWITCH)
        {
            // Switch modules add nothing at all: no bytes, current or width.
            writeLog.WriteLogInfo($"跳过交换机模块: {selectedIOModule.basicInfo.deviceName}");
            return;
        }

        // 从XML配置文件读取模块的过程数据长度
        CalculateModuleBytesFromXml(selectedIOModule, selectedCoupler, out moduleInputBytes, out moduleOutputBytes);
        
        // 累加到总数据
        totalInputBytes += moduleInputBytes;
        // Bytes are counted for every non-switch module, whatever its master type.
        totalOutputBytes += moduleOutputBytes;

        // 电流计算逻辑：只激活了模块的计算，电流计算逻辑和过程数据计算一样会进行所有逻辑
        if (selectedIOModule.basicInfo.masterType == (int)ModuleMasterType.XBus)
        {
            // Only modules whose master type is XBus add current and width.
            totalElectricUse += selectedIOModule.basicInfo.electricUse;
            
            // 宽度计算（占用总线的模块才计算宽度）
            if (!string.IsNullOrEmpty(selectedIOModule.basicInfo.structData))
            {
                string[] sizeInfo = selectedIOModule.basicInfo.structData.Split('*');
                // A missing or non-numeric width field is skipped rather than throwing, unlike the
                // decimal.Parse in the file-based version.
                if (sizeInfo.Length > 0 && decimal.TryParse(sizeInfo[0], out decimal moduleWidth))
                {
                    totalWidth += moduleWidth;
                }
            }
        }
        
        // Logs the module's current even when it was not added to the total.
        writeLog.WriteLogInfo($"模块 {selectedIOModule.basicInfo.deviceName}: 输入{moduleInputBytes}字节, 输出{moduleOutputBytes}字节, 电流{selectedIOModule.basicInfo.electricUse}mA");
    }
    
    /// <summary>
    /// 从XML配置文件读取模块的过程数据长度
    /// </summary>
    private void CalculateModuleBytesFromXml(IOModuleInfo selectedIOModule, CouplerInfo selectedCoupler, 
        out int inputBytes, out int outputBytes)
    {
        // Stays 0 for module types other than Digital, Analog and Dynamic.
        int convertOutputByteNum = 0;
        int convertInputByteNum = 0;

        // 根据模块类型计算字节数
        if (selectedIOModule.basicInfo.moduleType == "Digital")
        {
            // Rounds channels up to whole bytes: for example, 9 input channels give ceil(1.125) =
            // 2 bytes.
            convertOutputByteNum = Conversion.ToInt32(Math.Ceiling((double)selectedIOModule.channelInfo.downChannelInfoList.Count / 8));
            convertInputByteNum = Conversion.ToInt32(Math.Ceiling((double)selectedIOModule.channelInfo.upChannelInfoList.Count / 8));
        }
        else if (selectedIOModule.basicInfo.moduleType == "Analog")
        {
            convertOutputByteNum = selectedIOModule.channelInfo.downChannelDataLen;
            convertInputByteNum = selectedIOModule.channelInfo.upChannelDataLen;
        }
        else if (selectedIOModule.basicInfo.moduleType == "Dynamic")
        {
            convertOutputByteNum = selectedIOModule.channelInfo.downChannelDataLen;
            convertInputByteNum = selectedIOModule.channelInfo.upChannelDataLen;
        }

        // 字节对齐处理
        if (selectedCoupler.byteAlignment == 1)
        {
            // Pads an odd count to even when the coupler needs byte alignment: 5 gives 6, 4 stays
            // 4.
            outputBytes = convertOutputByteNum + convertOutputByteNum % 2;
            inputBytes = convertInputByteNum + convertInputByteNum % 2;
        }
        else
        {
            outputBytes = convertOutputByteNum;
            inputBytes = convertInputByteNum;
        }
    }

    /// <summary>
    /// 保存属性设置信息到配置结构体
    /// </summary>
    public int SendAttrInfoToCoupler(string data, string ipAddr, ushort port)
    {
        // Reads the new ip, mask, gateway and macAddr from the web JSON; a missing key gives a
        // null token and ToString then throws. The message goes to the ipAddr parameter, the
        // device's current address, not to the new ip.
        string deviceName, ip, mask, gateway, mac;

        Newtonsoft.Json.Linq.JObject obj = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(data);
        ip = obj["ip"].ToString();
        mask = obj["mask"].ToString();
        gateway = obj["gateway"].ToString();
        mac = obj["macAddr"].ToString();

        // 发送网络socket
        byte[] ipAddrByte = IOConfigTool.util.AnalysisMsgUtil.ConvertToBase(ip);//设备ip
        // The converted byte arrays are written into the attrSettingInfo field, so its values
        // remain after the call.
        byte[] maskAddrByte = IOConfigTool.util.AnalysisMsgUtil.ConvertToBase(mask);
        byte[] gatewayAddrByte = IOConfigTool.util.AnalysisMsgUtil.ConvertToBase(gateway);
        byte[] macAddrByte = IOConfigTool.util.AnalysisMsgUtil.ConvertToBaseMac(mac);
        attrSettingInfo.ipAddr = ipAddrByte;
        attrSettingInfo.maskAddr = maskAddrByte;
        attrSettingInfo.gatewayAddr = gatewayAddrByte;
        attrSettingInfo.port = port;
        attrSettingInfo.macAddr = macAddrByte;

        int moduleIdx = 0;
        // Always uses module index 0 and returns SetAttributeSetting's result directly to the
        // caller.
        return analysisLowerComputerMsg.SetAttributeSetting(moduleIdx, ipAddr, port, attrSettingInfo);
    }

    /// <summary>
    /// 解析字符串得出耦合器配置参数信息
    /// </summary>
    public void SendToCouplerParaInfo(string msgFromWeb, ushort port)
    {
        // Same balancing-group regex as the file-based method. Each level below takes only the
        // first top-level {...} object, and matches[0] throws if there is none.
        string regex = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";//匹配{}和里面的内容
        MatchCollection matches = Regex.Matches(msgFromWeb.Replace("\r\n", ""), regex);

        Newtonsoft.Json.Linq.JObject msgJson = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(matches[0].Value);
        // The message is nested: its "data" holds the coupler object, whose own "data" holds an
        // object with "modules".
        string data = msgJson["data"].ToString();
        MatchCollection couplerMatches = Regex.Matches(data.Replace("\r\n", ""), regex);
        Newtonsoft.Json.Linq.JObject couplerJson = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(couplerMatches[0].Value);
        string tmpIpAddr = couplerJson["ip"].ToString();
        string couplerId = couplerJson["id"].ToString();
        string ip;
        // ip is only used in the result messages: the coupler's IP over Ethernet, otherwise the
        // serial port name. The send below always uses tmpIpAddr.
        if (PublicPrarm.communicateType == CommunicateType.Ethernet)
        {
            ip = tmpIpAddr;
        }
        else
        {
            ip = PublicPrarm.comName;
        }


        string deviceName = couplerJson["label"].ToString();
        // Without paraInfoKV the operation fails with a popup before any other parsing.
        if (couplerJson["paraInfoKV"] == null)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_2");
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            return;
        }
        string paraInfoKV = couplerJson["paraInfoKV"].ToString();
        paraInfoKVDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(paraInfoKV);

        string couplerData = couplerJson["data"].ToString();
        MatchCollection couplerDataMatches = Regex.Matches(couplerData.Replace("\r\n", ""), regex);
        Newtonsoft.Json.Linq.JObject couplerDataJson = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(couplerDataMatches[0].Value);
        string modules = couplerDataJson["modules"].ToString();
        MatchCollection moduleMatches = Regex.Matches(modules.Replace("\r\n", ""), regex);
        Newtonsoft.Json.Linq.JObject module = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(moduleMatches[0].Value);

        //获取耦合器配置参数
        List<ParaDiagAlertInfo> allParaDiagAlertList = new List<ParaDiagAlertInfo>();
        ParaDiagAlertInfo paraDiagAlertInfo = new ParaDiagAlertInfo();

        CouplerInfo couplerInfo = configXml.FindCouplerByDeviceName(deviceName);
        if (couplerInfo == null)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("PrarmConfig_8", deviceName);
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            return;
        }
        // Every parameter defined for the coupler in the XML must appear in the web values; the
        // first missing one aborts. Extra keys from the web are ignored.
        foreach (var kvp in couplerInfo.configDataDicName)
        {
            if (!paraInfoKVDic.ContainsKey(kvp.Key))
            {
                statusCode = "OperateFailed";
                info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_3", kvp.Key);
                popUpWindow = new PopUpWindowInfo(statusCode, info);
                return;
            }
            paraDiagAlertInfo.bussId = kvp.Value.id;
            paraDiagAlertInfo.valueLen = kvp.Value.dataLen;
            // A data length of 32 marks a string value, which must pass the device-name check. Any
            // other length is converted to an int.
            if (paraDiagAlertInfo.valueLen == 32)
            {
                if (!DataCheckUtil.ValidateDeviceName(paraInfoKVDic[kvp.Key]))
                {
                    statusCode = "OperateFailed";
                    info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_4");
                    popUpWindow = new PopUpWindowInfo(statusCode, info);
                   
                    return;
                }
                paraDiagAlertInfo.valueString = paraInfoKVDic[kvp.Key];
            }
            else
            {
                paraDiagAlertInfo.value = Conversion.ToInt32(paraInfoKVDic[kvp.Key]);
            }
            allParaDiagAlertList.Add(paraDiagAlertInfo);
        }
        ParaDiagAlertInfo[] allParaDiagAlertInfoList = allParaDiagAlertList.ToArray();
        
        ProjectStruc.IOModuleObject moduleOject = null;
        ProjectStruc.CouplerObject couplerObject = null;
        //按mac地址和模块id查找节点，找到返回0
        int findRet = Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(couplerJson["macAddr"]?.ToString(), couplerId, ref couplerObject, ref moduleOject);
        if (findRet != 0)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_5");
            popUpWindow = new PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }

        // Starts at 1, which the check after the send treats as failure. Success needs
        // SetModulePara to return a non-negative value and change resultCode.
        int resultCode = 1;
        int moduleIdx = 0;
        //发送数据到耦合器
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, allParaDiagAlertInfoList, allParaDiagAlertInfoList.Length, tmpIpAddr, port, ref resultCode);
        if (retValue < 0 || resultCode == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_8", ip, deviceName);
            popUpWindow = new PopUpWindowInfo(statusCode, info);
        }
        else
        {
            // Only after a successful send are the web values saved into the coupler's node in the
            // package configuration.
            couplerObject.paraInfoKV = paraInfoKVDic;
            statusCode = "OperateSuccessed";
            info = TranslationManagerUtil.GenerateLog("SetCouplerConfig_9", ip, deviceName);
            popUpWindow = new PopUpWindowInfo(statusCode, info);
        }

    }

    /// <summary>
    /// 格式化确定变量名
    /// </summary>  
    public string FormatModuleName(string oldString)
    {
        // Only the exact label "<equipmentSeries>-<C01SPDevice>" is rewritten, with "-32Bytes"
        // appended; every other name is returned unchanged.
        string newString = string.Empty;
        if(oldString == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice)
        {
            newString = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice + "-32Bytes";
        }
        else
        {
            newString = oldString;
        }
        return newString;
    }

    /// <summary>
    /// 耦合器配置数据
    /// </summary>
    public class CouplerConfigData
    {
        /// <summary>
        /// 耦合器名称
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// 属性设置信息
        /// </summary>
        public AttrSetting data { get; set; }

        /// <summary>
        /// Pairs the coupler label with its summary; this is the object the SendToWeb methods leave
        /// in couplerConfig.
        /// </summary>
        public CouplerConfigData(string labelName, AttrSetting attrSetting)
        {
            label = labelName;
            data = attrSetting;
        }
    }

    /// <summary>
    /// 属性设置信息
    /// </summary>
    public class AttrSetting
    {
        /// <summary>
        /// 耦合器类型
        /// </summary>
        public string couplerType { get; set; }

        /// <summary>
        /// 电流
        /// </summary>
        public string electric { get; set; }

        /// <summary>
        /// 尺寸
        /// </summary>
        public string size { get; set; }
        /// <summary>
        /// 通讯协议
        /// </summary>
        public string protocol { get; set; }
        /// <summary>
        /// 电压
        /// </summary>
        public string power { get; set; }
        /// <summary>
        /// 串口号
        /// </summary>
        public string serialPort { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string ip { get; set; }

        /// <summary>
        /// 子网掩码
        /// </summary>
        public string mask { get; set; }

        /// <summary>
        /// 网关
        /// </summary>
        public string gateway { get; set; }

        /// <summary>
        /// MAC地址
        /// </summary>
        public string macAddr { get; set; }

        /// <summary>
        /// 输出字节数量
        /// </summary>
        public string outputByteNum { get; set; }

        /// <summary>
        /// 输入字节数量
        /// </summary>
        public string inputByteNum { get; set; }

        /// <summary>
        /// 耦合器配置参数
        /// </summary>
        public Dictionary<string, string> paraInfoKV { get; set; }

        /// <summary>
        /// All values are strings. Callers pass the coupler's deviceType as couplerType, voltageUse
        /// as power and the summed current as electric, with outputByteNum before inputByteNum.
        /// </summary>
        public AttrSetting
            (string couplerType,string electric,string size,  string protocol, string power, string serialPort,string ip, string mask, string gateway, string macAddr, string outputByteNum,string inputByteNum,Dictionary<string, string> paraInfoKV)
        {
            this.couplerType = couplerType;
            this.electric = electric;
            this.size = size;
            this.protocol = protocol;
            this.power = power;
            this.serialPort = serialPort;
            this.ip = ip;
            this.mask = mask;
            this.gateway = gateway;
            this.macAddr = macAddr;
            this.outputByteNum = outputByteNum;
            this.inputByteNum = inputByteNum;
            this.paraInfoKV = paraInfoKV;
        }
    }
}
