/*
 * Takes parameter settings sent by a web front end as JSON text, which may hold several top-level
 * objects, and sends them to a module through the AnalysisLowerComputerMsg supplied by
 * SetLowerComputerMsg. Each Package method pulls nested brace-balanced objects out with one regex
 * and flattens chosen module and channel fields into listValue in a fixed order.
 * FormatParaInfoToCoupler then finds the module's station index and XML description and pairs each
 * value with the config entry at the same position. SendDynamicParasToCoupler follows a similar
 * path, but takes parameter ids from the request and checks each value with TransValueToInt and
 * CheckParamValid. Most paths report their outcome by replacing statusCode, info and the public
 * popUpWindow. Shared fields such as listValue, tempList and ipAddr are rebuilt on each request,
 * so overlapping calls on one instance would interfere.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using IOConfigTool;
using IOConfigTool.util;
using IOConfigTool.common;

/// <summary>
/// 处理前端设置的参数，进行封装
/// </summary>
public class PackageSetModuleInfo
{
    /// <summary>
    /// 请求参数数量
    /// </summary>
    private int paraNum;
    /// <summary>
    /// 调用DLL成功与否
    /// </summary>
    private int retValue;
    /// <summary>
    /// 模块参数对象
    /// </summary>
    private SCADAParser.ParaDiagAlertInfo[] paraDiagAlertInfo;
    /// <summary>
    /// 解析XML对象
    /// </summary>
    private ParseXML configXml = Program.configXml;
    /// <summary>
    /// 分析协议对象
    /// </summary>
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    /// <summary>
    /// 端口号
    /// </summary>
    private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
    /// <summary>
    /// 下载模块参数对象
    /// </summary>
    private List<SCADAParser.ParaDiagAlertInfo> tempList = new List<SCADAParser.ParaDiagAlertInfo>();
    /// <summary>
    /// 弹出框对象
    /// </summary>
    public IOConfigTool.model.PopUpWindowInfo popUpWindow;
    /// <summary>
    /// 状态码
    /// </summary>
    private string statusCode;
    /// <summary>
    /// 提示信息
    /// </summary>
    private string info;
    /// <summary>
    /// 保存数据
    /// </summary>
    private List<string> listData = new List<string>();
    /// <summary>
    /// 保存模块数值
    /// </summary>
    private List<string> listValue = new List<string>();
    /// <summary>
    /// 滤波时间
    /// </summary>
    private string filterTimeValue;
    /// <summary>
    /// template模式下拉框
    /// </summary>
    private string templateModeValue;
    /// <summary>
    /// IP地址
    /// </summary>
    private string ipAddr;
    /// <summary>
    /// 写日志对象
    /// </summary>
    private WriteLog writeLog = new WriteLog();
    /// <summary>
    /// 调用DLL
    /// </summary>
    /// <param name="analysisLCMsg">DLL对象</param>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        // Only the reference is stored; the ref modifier has no further effect here. This must be
        // called before any Package or Send method, since each of them calls SetModulePara on this
        // field, and a null field would throw NullReferenceException.
        analysisLowerComputerMsg = analysisLCMsg;
    }
    /// <summary>
    /// 将字符串转换为hex
    /// </summary>
    public String ToHexString(String valueStr)
    {
        // With UTF-8 encoding, a non-ASCII character gives several bytes, and each byte becomes
        // two hex digits.
        Byte[] allByte = Encoding.UTF8.GetBytes(valueStr);
        StringBuilder stringBuilder = new StringBuilder();
        foreach (Byte vByte in allByte)
        {
            // The "X2" format gives two uppercase digits and keeps a leading zero. So "AB" becomes
            // "4142", and a byte of 0x0A becomes "0A".
            stringBuilder.AppendFormat("{0:X2}", vByte);
        }
        return stringBuilder.ToString();
    }
    /// <summary>
    /// 将值转换为byte数组
    /// </summary>
    public Byte[] EncodeToByte(String hex)
    {
        // Integer division drops a trailing odd digit. "4142" gives two bytes, 0x41 and 0x42,
        // while "414" gives only one byte, 0x41.
        int len = hex.Length / 2;
        Byte[] bytes = new Byte[len];
        // Each two-character slice is parsed as base 16, and a pair that is not hex throws
        // FormatException from Convert.ToByte.
        for (int i = 0; i < len; i++) bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return bytes;
    }
    /// <summary>
    /// 组包模块成功后，填充模块参数对象
    /// </summary>
    /// <param name="moduleStatus"></param>状态
    /// <param name="moduleName"></param>设备名
    /// <param name="macAddr"></param>mac地址
    /// <param name="moduleIdx"></param>模块号
    public int FormatParaInfoToCoupler(string moduleStatus, string moduleName, string macAddr, string webModuldID, ref int moduleIdx)
    {
        ProjectStruc.IOModuleObject ioModule = null;
        ProjectStruc.CouplerObject couplerObject = null;

        // Looks the module up in the loaded project by MAC address and the front end's module id.
        // A result of 0 means it was found, and ioModule is filled.
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, webModuldID, ref couplerObject, ref ioModule) == 0)
        {
            // When the module is found, the project's label replaces the name sent by the front
            // end, so the XML lookup below uses the project's name.
            moduleName = ioModule.label;
            // The index sent to the device depends on the bus type: the physical station number
            // for XBus, the logical one for XBF. For any other type, moduleIdx keeps the caller's
            // value, which is -1 in every caller here.
            if (ioModule.masterType == ModuleMasterType.XBus)
            {
                moduleIdx = ioModule.phyStationNum;
            }
            else if (ioModule.masterType == ModuleMasterType.XBF)
            {
                moduleIdx = ioModule.logicStationNum;
            }
        }
        else
        {
            // When the module is not in the project, the name from the request is used after
            // FormatModuleName normalizes it, and moduleIdx stays as passed in.
            moduleName = FormatModuleName(moduleName);
        }
        // The XML description lists the module's configurable parameters in order. Its
        // configInfoList supplies the id and value length for each value sent.
        ParseXML.IOModuleInfo iOModuleInfo = configXml.FindIoModuleByDeviceName(moduleName);
        // With no XML description, the failure popup and log entry are set and -1 is returned.
        // Callers then return without sending, so popUpWindow keeps this failure.
        if (iOModuleInfo == null)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_1");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return -1;
        }

        int count = iOModuleInfo.configInfoList.Count;
        // More values than the XML entries cannot be paired by position, so the request is
        // rejected. Fewer values are accepted, and only the first entries are used. Example: 4
        // channels with rangeSelect and filterLevel give 8 values; a module with 8 or more entries
        // passes, and one with 6 fails.
        if (listValue.Count > count)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_5");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return -1;
        }
        // A single record variable is refilled on each pass and then added to tempList.
        SCADAParser.ParaDiagAlertInfo tempInfo = new SCADAParser.ParaDiagAlertInfo();
        // A fresh list is made, so records from an earlier call on this instance are never sent
        // again.
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();
        for (int i = 0; i < listValue.Count; i++)
        {
            // Value i goes with config entry i. The order in which the caller filled listValue
            // must therefore match the parameter order in the XML.
            tempInfo.bussId = iOModuleInfo.configInfoList[i].id;
            // Convert.ToInt32 throws FormatException on text that is not numeric. That exception
            // is not caught here or in the Package methods, so it reaches their caller. A null
            // string converts to 0.
            tempInfo.value = Convert.ToInt32(listValue[i]);
            tempInfo.valueLen = iOModuleInfo.configInfoList[i].valueLen;
            tempList.Add(tempInfo);
        }
        // Returning 0 tells the caller that tempList now holds one record per value and is ready
        // to send.
        return 0;
    }
    /// <summary>
    /// 组包模拟量输入模块数据
    /// </summary>
    /// <param name="returnMsg">返回消息</param>
    public void PackageAnalogVoltInputModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" stops the request at once with the "SetIOConfig_2" message. Nothing is
        // parsed or sent, and unlike the later failures, nothing is written to the web log.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        // Resetting the three lists drops data left by earlier calls. FormatParaInfoToCoupler
        // reads listValue directly from the field.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuldID = string.Empty;

        // This .NET balancing-group pattern matches one outermost {...} with properly nested
        // braces. Each "{" pushes onto the "open" group, each "}" pops from it, and (?(open)(?!))
        // fails the match if any brace is still open. For "{a{b}c}{d}" it yields "{a{b}c}" and
        // "{d}".
        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        // Line breaks are removed before matching, and each top-level object in returnMsg is then
        // handled on its own.
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            // The "data" field of each request object is matched again with the same pattern,
            // giving one match per module object.
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                // Each module overwrites moduleName, ipAddr, macAddr and webModuldID. When several
                // modules are present, only the last one's identity is used, while the channels of
                // all modules are gathered into listData.
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                macAddr = moduleJson["macAddr"].ToString();
                webModuldID = moduleJson["id"].ToString();
                // The module's own "data" field holds one object per channel, and each is kept as
                // raw JSON text.
                MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                foreach (Match channelmatch in Channelstr)
                {
                    listData.Add(channelmatch.Value);
                }              
            }
        }
        // All rangeSelect values are added first, one per channel, in channel order.
        string[] strData = listData.ToArray();
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["rangeSelect"].ToString());
        }
        // The filterLevel values follow. With 4 channels, listValue becomes range0 to range3 and
        // then filter0 to filter3, which pair with XML entries 0 to 7.
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["filterLevel"].ToString());
        }
        // This stays -1 when the module is not in the project or has an unrecognized bus type.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuldID, ref moduleIdx) == -1)
        {
            return;
        }
        // The prepared records are copied into the field array, along with their count, for the
        // call to the device.
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        // ret starts at 1, and success requires the call to change it. A call that leaves ret
        // untouched therefore counts as a failure.
        int ret = 1;
        // Sends to the IP of the last module read, on the coupler UDP port held in the port field.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // After the call, the count is zeroed and the field gets a new 1024-element array, so the
        // records just sent are not kept on the instance.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空

        // A negative return or an unchanged ret both give the "SetIOConfig_3" failure, which is
        // shown and written to the web log.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        // On success only the popup is set, and nothing is logged.
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }

    /// <summary>
    /// 组包模拟量输入(电流)模块数据
    /// </summary>
    /// <param name="returnMsg">返回消息</param>
    public void PackageAnalogElecInputModule(string returnMsg, string moduleStatus)
    {
        // Same early exit as the other Package methods. A status of "1" ends the call before
        // anything is parsed.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        // Only the first top-level object is read. If returnMsg holds no braced object at all,
        // matchString[0] throws ArgumentOutOfRangeException.
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        JObject jsonResult = (JObject)JsonConvert.DeserializeObject(matchString[0].Value);
        MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
        // Only the first module of that object is used, whereas the voltage variant walks every
        // module.
        JObject moduleJson = (JObject)JsonConvert.DeserializeObject(matchData[0].Value);
        moduleName = moduleJson["label"].ToString();
        ipAddr = moduleJson["ip"].ToString();
        macAddr = moduleJson["macAddr"].ToString();
        string webModuldID = moduleJson["id"].ToString();
        // The lists are reset only after the identity fields are read. A parse error above leaves
        // the previous call's lists in place.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();
        MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);

        foreach (Match match in Channelstr)
        {
            listData.Add(match.Value);
        }
        string[] strData = listData.ToArray();
        // Channel ordering is the same as in the voltage input method. With 2 channels, listValue
        // becomes range0, range1, filter0, filter1.
        foreach (string str in strData)
        {
            JObject channelJson = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(channelJson["rangeSelect"].ToString());
        }
        foreach (string str in strData)
        {
            JObject channelJson = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(channelJson["filterLevel"].ToString());
        }
        // Starts at -1 so that a module outside the project is sent with that index.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuldID, ref moduleIdx) == -1)
        {
            return;
        }
        // The prepared records go into the shared field array and count before sending.
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // ret starts at 1 before the call, so only a call that changes it can succeed.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // Reallocating the field array clears the records just sent.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空

        // Same failure test as elsewhere: a negative return or ret still 1.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        // Success sets only the popup, with no log entry.
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }
    /// <summary>
    /// 组包模拟量输出模块配置
    /// </summary>
    /// <param name="returnMsg">返回消息</param>
    public void PackageAnalogVoltOutputModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" refuses the request with "SetIOConfig_2" before anything is parsed.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuleID = string.Empty;

        // Resets the shared lists before parsing, so earlier values cannot leak into this request.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();
        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        // Walks every top-level object and every module, as the voltage input method does.
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                macAddr = moduleJson["macAddr"].ToString();
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                webModuleID = moduleJson["id"].ToString();
                // templateMode is read per module, and a later module overwrites it. Only one
                // template value is ever sent.
                templateModeValue = moduleJson["templateMode"].ToString();
                MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                foreach (Match channelmatch in Channelstr)
                {
                    listData.Add(channelmatch.Value);
                }
            }
        }
        // listValue is built in this order: every rangeSelect, then the single templateMode, then
        // every exceptionSetting, then every presetValue. With 2 channels that gives range0,
        // range1, templateMode, exc0, exc1, preset0, preset1, which is 7 values against XML
        // entries 0 to 6.
        string[] strData = listData.ToArray();
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["rangeSelect"].ToString());
        }
        // The module-level template value sits between the range block and the exception block, so
        // its XML entry must come right after the range entries.
        listValue.Add(templateModeValue);
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["exceptionSetting"].ToString());
        }
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            // An empty preset is sent as "0", because Convert.ToInt32 in FormatParaInfoToCoupler
            // would throw FormatException on empty text. A missing presetValue key makes the
            // indexer return null, and ToString then throws NullReferenceException.
            if (jsonResult["presetValue"].ToString() == "")
            {
                listValue.Add("0");
            }
            else
            {
                listValue.Add(jsonResult["presetValue"].ToString());
            }
        }
        // The index stays -1 when the module is not in the project.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuleID, ref moduleIdx) == -1)
        {
            return;
        }
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // Sends all the packed records in one call to the last module's IP address.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // The field array is replaced after use, so the sent records are not kept.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空
        // Failure when the call returns a negative value or leaves ret at 1.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        // Success message only; nothing is logged.
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }
    /// <summary>
    /// 组包模拟量输出模块配置
    /// </summary>
    /// <param name="returnMsg">返回消息</param>
    public void PackageAnalogElecOutputModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" ends the call with "SetIOConfig_2".
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuleID = string.Empty;

        // Fresh lists for this request.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();
        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        // Every top-level object and every module are scanned. Identity and templateMode come from
        // the last module, while channels come from all of them.
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                macAddr = moduleJson["macAddr"].ToString();
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                webModuleID = moduleJson["id"].ToString();
                templateModeValue = moduleJson["templateMode"].ToString();
                MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                foreach (Match channelmatch in Channelstr)
                {
                    listData.Add(channelmatch.Value);
                }
            }
        }
        // The layout is the same as for voltage output. With 3 channels, listValue holds 3 ranges,
        // the template mode, 3 exception settings and 3 presets, which is 10 values.
        string[] strData = listData.ToArray();
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["rangeSelect"].ToString());
        }
        // The single template value goes between the range block and the exception block.
        listValue.Add(templateModeValue);
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["exceptionSetting"].ToString());
        }
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            // An empty preset becomes "0" so that the integer conversion later succeeds.
            if (jsonResult["presetValue"].ToString() == "")
            {
                listValue.Add("0");
            }
            else
            {
                listValue.Add(jsonResult["presetValue"].ToString());
            }
        }
        // The index stays -1 unless the project lookup finds the module.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuleID, ref moduleIdx) == -1)
        {
            return;
        }
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // ret is 1 before this call, and only a change to it counts as success.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // The field array is cleared by reallocation after the call.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空
        // Failure is shown and logged; otherwise the success popup follows.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }

    #region
    /// <summary>
    /// 组包数字量输入模块数据
    /// </summary>
    /// <param name="returnMsg">返回消息</param>
    public void PackageDigitInputModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" refuses the request before anything is parsed.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuleID = string.Empty;
        // The shared lists are reset for this request.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();

        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                macAddr = moduleJson["macAddr"].ToString();
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                webModuleID = moduleJson["id"].ToString();
                // filterTime is a module-level field, and the last module read supplies the value
                // sent.
                filterTimeValue = moduleJson["filterTime"].ToString();
                // Only this method checks for "data" before reading it, so a module without
                // channel objects is accepted here.
                if (moduleJson.ContainsKey("data"))
                {
                    MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                    foreach (Match channelmatch in Channelstr)
                    {
                        listData.Add(channelmatch.Value);
                    }
                }

            }
        }
        string[] strData = listData.ToArray();
        // listValue receives only the filter time, so one record, paired with the first XML entry,
        // is sent.
        listValue.Add(filterTimeValue);
        // Starts at -1 for modules not found in the project.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuleID, ref moduleIdx) == -1)
        {
            return;
        }
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // Sends the single filter-time record.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // The field array is reallocated once the call returns.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空
        // A negative return or an unchanged ret gives the logged failure.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }
    /// <summary>
    /// 组包数字量输出模块配置
    /// </summary>
    /// <param name="returnMsg"></param>
    public void PackageDigitOutputModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" ends the request with "SetIOConfig_2".
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuleID = string.Empty;
        // Fresh lists for this request.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();

        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                macAddr = moduleJson["macAddr"].ToString();
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                webModuleID = moduleJson["id"].ToString();
                // The last module read supplies the template mode that is sent.
                templateModeValue = moduleJson["templateMode"].ToString();
                MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                foreach (Match channelmatch in Channelstr)
                {
                    listData.Add(channelmatch.Value);
                }
            }
        }
        string[] strData = listData.ToArray();
        // The template mode comes first, then one exceptionSetting per channel. With 8 channels
        // that gives 9 values, paired with XML entries 0 to 8.
        listValue.Add(templateModeValue);
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["exceptionSetting"].ToString());
        }
        // Stays -1 unless the project lookup sets a station index.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuleID, ref moduleIdx) == -1)
        {
            return;
        }
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // ret starts at 1, so an unchanged ret counts as failure below.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // Reallocating clears the records just sent.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空
        // Failure is shown and logged.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }
    /// <summary>
    /// 组包数字量混合模块配置
    /// </summary>
    /// <param name="returnMsg"></param>
    public void PackageDigitMixtureModule(string returnMsg, string moduleStatus)
    {
        // A status of "1" refuses the request.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        string macAddr = string.Empty;
        string moduleName = string.Empty;
        string webModuleID = string.Empty;
        // The shared lists are reset so that only this request's values are paired.
        listData = new List<string>();
        listValue = new List<string>();
        tempList = new List<SCADAParser.ParaDiagAlertInfo>();

        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                macAddr = moduleJson["macAddr"].ToString();
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                webModuleID = moduleJson["id"].ToString();
                templateModeValue = moduleJson["templateMode"].ToString();
                // Both module-level values come from the last module read.
                filterTimeValue = moduleJson["filterTime"].ToString();
                MatchCollection Channelstr = Regex.Matches(moduleJson["data"].ToString(), Pattern);
                foreach (Match channelmatch in Channelstr)
                {
                    listData.Add(channelmatch.Value);
                }
            }
        }
        string[] strData = listData.ToArray();
        // The order is filterTime, then templateMode, then one exceptionSetting per channel. With
        // 4 channels that gives 6 values, paired with XML entries 0 to 5.
        listValue.Add(filterTimeValue);
        listValue.Add(templateModeValue);
        foreach (string str in strData)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(str);
            listValue.Add(jsonResult["exceptionSetting"].ToString());
        }
        // The index stays -1 for a module that is not in the project.
        int moduleIdx = -1;
        if (FormatParaInfoToCoupler(moduleStatus, moduleName, macAddr, webModuleID, ref moduleIdx) == -1)
        {
            return;
        }
        paraDiagAlertInfo = tempList.ToArray();
        paraNum = tempList.Count;
        int ret = 1;
        // Sends the packed records to the last module's IP address.
        retValue = analysisLowerComputerMsg.SetModulePara(moduleIdx, paraDiagAlertInfo, paraNum, ipAddr, port, ref ret);
        paraNum = 0;
        // The field array is replaced after use.
        paraDiagAlertInfo = new SCADAParser.ParaDiagAlertInfo[1024];//使用完paraDiagAlertInfo需要清空
        // Failure when the return is negative or ret is still 1.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }
    #endregion

    #region

    /// <summary>
    /// 检查参数是否在范围内
    /// </summary>
    /// <param name="paraValue"></param>
    /// <param name="xmlIOConfig"></param>
    public bool CheckParamValid(int paraValue, ParseXML.IOModuleConfigInfo xmlIOConfig, string oriValue)
    {
        // The dataType prefix picks the comparison. Min and max are stored as text in the XML and
        // are parsed on each call, and unparsable text throws FormatException, which is not caught
        // here.
        if (xmlIOConfig.dataType.StartsWith("UINT"))
        {
            // Convert.ToUInt32 throws OverflowException if the XML bound is negative.
            uint maxValue = Convert.ToUInt32(xmlIOConfig.maxValue);
            uint minValue = Convert.ToUInt32(xmlIOConfig.minValue);
            // The cast reinterprets the bits, so -1 becomes 4294967295. This undoes the way
            // TransValueToInt(string) stores values above int.MaxValue.
            uint paraF = (uint)paraValue;

            // The minus check on the original text is needed because the cast would turn "-1" into
            // 4294967295, which would pass a maximum of 4294967295. A null oriValue throws
            // NullReferenceException here.
            if (oriValue.Contains("-") || oriValue.Contains("-"))
            {
                return false;
            }
            // Both bounds are inclusive. With min 0 and max 100, a value of 100 passes and 101
            // fails.
            if (paraF < minValue || paraF > maxValue)
            {
                return false;
            }
        }
        else if (xmlIOConfig.dataType.StartsWith("INT"))
        {
            // Signed bounds, so negative values are compared as they are.
            int maxValue = Convert.ToInt32(xmlIOConfig.maxValue);
            int minValue = Convert.ToInt32(xmlIOConfig.minValue);
            int paraF = paraValue;
            if (paraF < minValue || paraF > maxValue)
            {
                return false;
            }
        }
        else if (xmlIOConfig.dataType.StartsWith("BOOL"))
        {
            // A BOOL accepts only 0 or 1.
            if (paraValue != 0 && paraValue != 1)
            {
                return false;
            }
        }
        // Any other type, such as BYTE, passes without a range check.
        return true;
    }
    /// <summary>
    /// checkbox值转换
    /// 前端下发的值满足：
    /// 1.每个枚举里的值对应的位都置1，其它位都置0
    /// </summary>
    /// <param name="cbValueList"></param>
    /// <returns></returns>
    public int TransValueToInt(List<string> cbValueList, string dataType)
    {
        // Each entry is a bit position, and the result sets exactly those bits. ["0","3"] gives 1
        // | 8 = 9. A duplicate entry sets the same bit again and changes nothing, and an empty
        // list gives 0.
        if (dataType == "UINT16")
        {
            ushort paraValue = 0;
            for (int i = 0; i < cbValueList.Count; i++)
            {
                // Allowed positions are 0 to 15. Text that is not numeric throws FormatException,
                // which this method does not catch.
                if (Convert.ToInt32(cbValueList[i]) >= 16 ||
                    Convert.ToInt32(cbValueList[i]) < 0)
                {
                    statusCode = "OperateFailed";
                    info = TranslationManagerUtil.GenerateLog("SetIOConfig_7");
                    popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
                    // A valid result is always between 0 and 65535, so -1 cannot be mistaken for a
                    // packed value.
                    return -1;
                }
                // The ushort cast keeps the OR within 16 bits. ["15"] gives 32768.
                paraValue |= (ushort)(1 << Convert.ToInt32(cbValueList[i]));
            }
            return paraValue;
        }
        else if (dataType == "BYTE")
        {
            // For BYTE, positions 0 to 7 are allowed and the result is at most 255. ["7"] gives
            // 128, and ["0","1","2"] gives 7.
            ushort paraValue = 0;
            for (int i = 0; i < cbValueList.Count; i++)
            {
                if (Convert.ToInt32(cbValueList[i]) >= 8 ||
                                    Convert.ToInt32(cbValueList[i]) < 0)
                {
                    statusCode = "OperateFailed";
                    info = TranslationManagerUtil.GenerateLog("SetIOConfig_7");
                    popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
                    return -1;
                }
                paraValue |= (byte)(1 << Convert.ToInt32(cbValueList[i]));
            }
            return paraValue;
        }
        // Any other dataType returns -1 without changing the popup.
        return -1;
    }
    /// <summary>
    /// 转换
    /// </summary>
    /// <param name="paraValue"></param>
    /// <returns></returns>
    public int TransValueToInt(string paraValue)
    {
        try
        {
            // A leading minus is parsed as a signed Int32, so "-5" gives -5. A null paraValue
            // throws NullReferenceException here, inside the try.
            if (paraValue.StartsWith("-"))
            {
                return Convert.ToInt32(paraValue);
            }
            else
            {
                // Other text is parsed as UInt32, and the cast keeps the 32-bit pattern.
                // "4294967295" gives -1, and "2147483648" gives int.MinValue. CheckParamValid
                // casts back to uint for UINT types.
                uint paraValueU32 = Convert.ToUInt32(paraValue);
                return (int)paraValueU32;
            }
        }
        catch (Exception ex)
        {
            // Any parse failure, whether a format error, an overflow or a null, puts "Except_1"
            // with the exception message into the popup.
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("Except_1", ex.Message);
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            // Rethrowing lets SendDynamicParasToCoupler stop the request, and that method then
            // replaces the popup with its own message.
            throw;
        }
    }

    /// <summary>
    /// 发送动态模块参数到分布式模块
    /// </summary>
    /// <param name="returnMsg"></param>

    public void SendDynamicParasToCoupler(string returnMsg, string moduleStatus)
    {
        // A status of "1" refuses the request before anything is parsed.
        if (moduleStatus == "1")
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        // Unlike the Package methods, this path builds its records in local lists and leaves
        // listValue and tempList untouched.
        List<ConfigSettingData.DynamicConfigInfo> dynamicParaList = new List<ConfigSettingData.DynamicConfigInfo>();
        List<SCADAParser.ParaDiagAlertInfo> paraDiagAlertInfoList = new List<SCADAParser.ParaDiagAlertInfo>();
        string strId = string.Empty;

        string moduleName = string.Empty;
        string macStr = string.Empty;

        //获取数据
        string Pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";
        MatchCollection matchString = Regex.Matches(returnMsg.Replace("\r\n", ""), Pattern);
        // The break below stops after the first module of each top-level object. When there are
        // several top-level objects, the first module of the last one wins.
        foreach (Match match in matchString)
        {
            JObject jsonResult = (JObject)JsonConvert.DeserializeObject(match.Value);
            MatchCollection matchData = Regex.Matches(jsonResult["data"].ToString(), Pattern);
            foreach (Match moduleMatch in matchData)
            {
                JObject moduleJson = (JObject)JsonConvert.DeserializeObject(moduleMatch.Value);
                moduleName = moduleJson["label"].ToString();
                ipAddr = moduleJson["ip"].ToString();
                strId = moduleJson["id"].ToString();
                macStr = moduleJson["macAddr"].ToString();
                // The module's "data" array is turned directly into typed parameter entries, each
                // carrying an id, a value text and, for checkboxes, a list of bit positions.
                dynamicParaList = JsonConvert.DeserializeObject<List<ConfigSettingData.DynamicConfigInfo>>(moduleJson["data"].ToString());
                break;
            }

        }
        // With no parameters, the "SetIOConfig_6" message names the module and nothing is sent or
        // logged.
        if (dynamicParaList.Count <= 0)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_6", moduleName);
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }

        // Stays -1 when the module is not in the project.
        int idx = -1;
        ProjectStruc.IOModuleObject ioModule = null;
        ProjectStruc.CouplerObject couplerObject = null;

        ParseXML.IOModuleInfo iOModuleInfo = null;

        // Same project lookup as in FormatParaInfoToCoupler, by MAC address and the front end's
        // id.
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macStr, strId, ref couplerObject, ref ioModule) == 0)
        {
            moduleName = ioModule.label;
            if (ioModule.masterType == ModuleMasterType.XBus)
            {
                idx = ioModule.phyStationNum;
            }
            else if (ioModule.masterType == ModuleMasterType.XBF)
            {
                idx = ioModule.logicStationNum;
            }
            else
            {
                // A project module whose bus type is neither XBus nor XBF returns without changing
                // the popup, so popUpWindow still shows the previous request's result.
                return;
            }
        }
        else
        {
            moduleName = FormatModuleName(moduleName);
        }
        // The XML description supplies type, range and length for each parameter, matched by
        // position.
        iOModuleInfo = configXml.FindIoModuleByDeviceName(moduleName);
        if (iOModuleInfo == null)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_1", moduleName);
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            return;
        }
        // One record variable is refilled on each pass and added to the list.
        SCADAParser.ParaDiagAlertInfo tempParaInfo = new SCADAParser.ParaDiagAlertInfo();
        for (int i = 0; i < dynamicParaList.Count; i++)
        {
            try
            {
                // A parameter whose XML enumType contains "checkBox" takes its value from the bit
                // positions in checkBoxList, packed according to dataType. Other parameters parse
                // their paraValue text.
                if (iOModuleInfo.configInfoList[i].enumType.Contains("checkBox"))
                {
                    tempParaInfo.value = TransValueToInt(dynamicParaList[i].checkBoxList, iOModuleInfo.configInfoList[i].dataType);
                }
                else
                {
                    tempParaInfo.value = TransValueToInt(dynamicParaList[i].paraValue);
                }
            }
            catch (Exception)
            {
                //获取数值失败
                statusCode = "OperateFailed";
                // Any conversion exception is reported with the parameter's name and its XML min
                // and max. It is logged, and nothing is sent.
                info = TranslationManagerUtil.GenerateLog("SetIOConfig_8", iOModuleInfo.configInfoList[i].paraName, iOModuleInfo.configInfoList[i].minValue, iOModuleInfo.configInfoList[i].maxValue);
                popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
                writeLog.SetWebLogBarMsg("Error", info);
                return;
            }
            // The id comes from the request, not from the XML entry, while the value length still
            // comes from the XML entry at the same position.
            tempParaInfo.bussId = dynamicParaList[i].paraId;
            tempParaInfo.valueLen = iOModuleInfo.configInfoList[i].valueLen;
            // The packed value is checked against XML entry i, and the original text is passed in
            // for the minus-sign check. The first parameter that fails stops the whole request.
            if (!CheckParamValid(tempParaInfo.value, iOModuleInfo.configInfoList[i], dynamicParaList[i].paraValue))
            {
                statusCode = "OperateFailed";
                info = TranslationManagerUtil.GenerateLog("SetIOConfig_8", iOModuleInfo.configInfoList[i].paraName, iOModuleInfo.configInfoList[i].minValue, iOModuleInfo.configInfoList[i].maxValue);
                popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
                writeLog.SetWebLogBarMsg("Error", info);
                return;
            }
            // Only parameters that pass are added, so the list is either complete or never sent.
            paraDiagAlertInfoList.Add(tempParaInfo);
        }
        SCADAParser.ParaDiagAlertInfo[] paraInfo = paraDiagAlertInfoList.ToArray();
        int paraCnt = paraDiagAlertInfoList.Count;
        int ret = 1;
        // Sends all checked parameters in one call. ret starts at 1 and must be changed for the
        // call to count as a success.
        retValue = analysisLowerComputerMsg.SetModulePara(idx, paraInfo, paraCnt, ipAddr, this.port, ref ret);

        // Failure when the return is negative or ret was left at 1. It is shown and logged.
        if (retValue < 0 || ret == 1)
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_3");
            popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        // Success sets only the popup.
        statusCode = "OperateSuccessed";
        info = TranslationManagerUtil.GenerateLog("SetIOConfig_4");
        popUpWindow = new IOConfigTool.model.PopUpWindowInfo(statusCode, info);
    }

    public string FormatModuleName(string oldString)
    {
        string devName = string.Empty;
        // Only a name equal to the series and the C01SP device joined by a hyphen is changed:
        // "-32Bytes" is appended so that it matches that device's XML name. Every other name is
        // returned unchanged.
        if (oldString == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice)
        {
            devName = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice + "-32Bytes";
        }
        else
        {
            devName = oldString;
        }
        return devName;
    }
    #endregion
}
