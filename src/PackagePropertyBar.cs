/*
 * Builds the display data for a property panel from JSON describing a selected coupler or IO
 * module. Each public method parses its JSON and then tries sources in a fixed order. First it
 * checks the live configuration in Program.getPackageConfigData, but only once
 * Program.sysStepStatus has reached StepNum.Dis_Coupler. Next it checks the opened project's data
 * in OpenProject.proDataList, and last the catalogue entries from the XML configuration. The first
 * source that matches fills couplerPropertyBar or modulePropertyBar, which callers read after the
 * call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using IOConfigTool;
using IOConfigTool.util;

/// <summary>
/// 打包属性栏文件
/// </summary>
public class PackagePropertyBar
{
    /// <summary>
    /// Written only when PackageCouplerProperty returns 0; on a -1 return it keeps whatever the
    /// previous call stored.
    /// </summary>
    public PackagePropertyBar.CouplerPropertyBar couplerPropertyBar;

    /// <summary>
    /// Replaced on every PackageIOModuleProperty call except when xmlIOInfo is null, where the
    /// previous value stays.
    /// </summary>
    public PackagePropertyBar.IOModulePropertyBar modulePropertyBar;

    public string ipCouplerInner;

    public string couplerTypeValue;

    public string gatewayCoupler;

    public string idCouplerInner;

    public string inputByteCoupler;

    public string gwCoupler;

    public string maskCoupler;

    public string outputByteCoupler;

    public string powerCoupler;

    public string protocolCoupler;

    readonly WriteLog writeLog = new WriteLog();

    /// <summary>
    /// Read from Program.configXml once, when the instance is created, so a later reassignment of
    /// Program.configXml does not reach this instance.
    /// </summary>
    readonly ParseXML configXml = Program.configXml;

    /// <summary>
    /// 耦合器属性
    /// </summary>
    public int PackageCouplerProperty(String data)
    {
        // Expects a JSON array whose first element describes the coupler; any later elements are
        // ignored, and an empty array gives -1 without touching couplerPropertyBar.
        var jArray = JArray.Parse(data);

        if (jArray.Count == 0)
            return -1;

        var couplerInfo = (JObject)jArray[0];

        // The "id" and "label" keys must be present, since a missing key gives null and ToString
        // then throws; "macAddr" and "moduleIONum" fall back to an empty string and 0.
        var idCoupler = (couplerInfo["id"]).ToString();
        var label = (couplerInfo["label"]).ToString();
        var couplerMacAddr = (couplerInfo["macAddr"]) == null ? string.Empty : (couplerInfo["macAddr"]).ToString();
        var moduleIONum = (couplerInfo["moduleIONum"]) == null ? 0 : CCWin.SkinClass.Conversion.ToInt32(couplerInfo["moduleIONum"]);

        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_9", Program.sysStepStatus.ToString(), OpenProject.proDataList.Count.ToString()));

        // Looked up before the branches, but only the last fallback rejects a null result; the
        // earlier branches build the bar without a description when the label has no catalogue
        // match.
        var couplerXmlInfo = configXml.FindCouplerByDeviceName(label);

        // 获取配置信息
        if (Program.sysStepStatus >= StepNum.Dis_Coupler)
        {
            ProjectStruc.IOModuleObject vIOModule = null;
            ProjectStruc.CouplerObject vCoupler = null;
            // A return of 0 means the coupler was found in the live configuration. The bar then
            // takes every field from that object except the MAC, which comes from the incoming
            // JSON, and couplerName is null when the label has no catalogue match.
            if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(couplerMacAddr, idCoupler, ref vCoupler, ref vIOModule) == 0)
            {
                couplerPropertyBar = new PackagePropertyBar.CouplerPropertyBar(vCoupler.label, couplerXmlInfo?.CouplerNameDes, vCoupler.versionInfo, vCoupler.strucData, vCoupler.couplerElec, vCoupler.ip, couplerMacAddr, vCoupler.slaveNum);

                return 0;
            }
        }

        if (OpenProject.proDataList.Count > 0)
        {
            ProjectStruc.CouplerObject couplerObject = null;
            ProjectStruc.IOModuleObject iOModule = null;
            // 从配置文件中找匹配的属性
            var code = OpenProject.FindCouplerAndIoModuleById(idCoupler, idCoupler, ref couplerObject, ref iOModule);
            if (code == 0)
            {
                if (couplerObject.ip != null && couplerObject.ip != "")
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Attribute_5", couplerObject.ip));
                    couplerPropertyBar = new PackagePropertyBar.CouplerPropertyBar(couplerObject.label, couplerXmlInfo?.CouplerNameDes, couplerObject.versionInfo, couplerObject.strucData, couplerObject.couplerElec, couplerObject.ip, couplerMacAddr, couplerObject.slaveNum);
                    return 0;
                }
            }

            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_14", idCoupler, idCoupler));
        }

        // Catalogue fallback, reached when neither the live nor the project lookup produced a bar.
        if (couplerXmlInfo == null)
            return -1;

        var ipFromConfig = string.Empty;

        var macFromConfig = couplerXmlInfo.mac;

        // An "ip" key in the JSON takes precedence over the catalogue IP, but the MAC here always
        // comes from the catalogue, unlike the earlier branches.
        if (couplerInfo.ContainsKey("ip"))
        {
            ipFromConfig = (couplerInfo["ip"]).ToString();
        }
        else
        {
            ipFromConfig = couplerXmlInfo.ip;
        }

        // The catalogue current gets a unit suffix unless it is "NA"; for example "120" becomes
        // "120mA" while "NA" stays "NA".
        var couplerElec = couplerXmlInfo.electricUse == "NA" ? couplerXmlInfo.electricUse : (couplerXmlInfo.electricUse + "mA");
        // In this path the slave-count column shows moduleIONum from the JSON, so it reads "0"
        // when the key is absent.
        couplerPropertyBar = new PackagePropertyBar.CouplerPropertyBar(label, couplerXmlInfo.CouplerNameDes, couplerXmlInfo.versionInfo, couplerXmlInfo.strucData, couplerElec, ipFromConfig, macFromConfig, moduleIONum.ToString());
        return 0;
    }

    /// <summary>
    /// IO模块属性
    /// </summary>
    public void PackageIOModuleProperty(String data, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // Unlike the coupler method, data here is a single JSON object, and its "id", "label" and
        // "moduleIONum" keys must be present.
        var jObject = JObject.Parse(data);

        var idModule = jObject["id"].ToString();

        var labelModule = jObject["label"].ToString();

        var ModuleIoNum = CCWin.SkinClass.Conversion.ToInt32(jObject["moduleIONum"]);

        var logicStation = string.Empty;

        // "**" marks a data direction with no offset or length; each value stays "**" unless a
        // live or project module fills it. logicStation likewise stays empty.
        var mDownORUp = "**";

        var mDownDataOffset = "**";

        var mDownDataLength = "**";

        var mUpDataOffset = "**";

        var mUpDataLength = "**";

        // Returns before modulePropertyBar is written, so the panel keeps the previous module's
        // data.
        if (xmlIOInfo == null)
            return;

        // The version starts from the catalogue and is replaced by the module's own version when a
        // live or project module is found.
        var versionInfoModule = AnalysisMsgUtil.ParseSoftwareVersionToString(xmlIOInfo.basicInfo.softwareVersion);

        var _moduleElec = xmlIOInfo.basicInfo.electricUse.ToString() + "mA";

        var _moduleName = labelModule + TranslationManagerUtil.GenerateLog("CouplerConnect_15");

        var _strucDataModule = xmlIOInfo.basicInfo.structData;

        var _dialNumber = "NA";

        if (Program.sysStepStatus >= StepNum.Dis_Coupler)
        {
            ProjectStruc.IOModuleObject iOModuleObject = null;
            ProjectStruc.CouplerObject couplerObject = null;
            // 从耦合器中找模块
            if (Program.getPackageConfigData.GetModuleByModuleIdFast(idModule, ref couplerObject, ref iOModuleObject) == 0)
            {
                if (iOModuleObject != null)
                {
                    logicStation = iOModuleObject.logicStationNum.ToString();
                    versionInfoModule = iOModuleObject.versionInfoModule;
                    mDownORUp = iOModuleObject.xmlIOInfo.channelInfo.downOrUp.ToString();
                    // downOrUp code 0 fills the download pair, 1 fills the upload pair and 2 fills
                    // both; any other code leaves all four as "**". For example, code "1" gives
                    // download offset and length "**" and real upload values.
                    if (mDownORUp == "2" || mDownORUp == "0")
                    {
                        mDownDataOffset = iOModuleObject.downLoadDataOffsetToWeb.ToString();
                        mDownDataLength = iOModuleObject.downLoadDataSizeToWeb.ToString();
                    }

                    if (mDownORUp == "2" || mDownORUp == "1")
                    {
                        mUpDataOffset = iOModuleObject.upLoadDataOffsetToWeb.ToString();
                        mUpDataLength = iOModuleObject.upLoadDataSizeToWeb.ToString();
                    }

                    if (xmlIOInfo.basicInfo.masterType == (int)IOConfigTool.common.ModuleMasterType.XBF && xmlIOInfo.basicInfo.productType != (int)IOConfigTool.common.ModuleProductType.SWITCH)
                    {
                        // Printed as uppercase hex, so 26 becomes "1A". This requires dialNumber
                        // to hold a value, and applies only to XBF master-type modules whose
                        // product type is not SWITCH.
                        _dialNumber = iOModuleObject.dialNumber.Value.ToString("X");
                    }
                    else
                    {
                        _dialNumber = "NA";
                    }
                }

                modulePropertyBar = new PackagePropertyBar.IOModulePropertyBar(labelModule, _moduleName, versionInfoModule, _strucDataModule, _moduleElec, logicStation, mDownORUp, mDownDataOffset, mDownDataLength, mUpDataOffset, mUpDataLength, _dialNumber);
                return;
            }
        }

        if (OpenProject.proDataList.Count > 0)
        {
            ProjectStruc.CouplerObject couplerObject = null;
            ProjectStruc.IOModuleObject iOModule = null;
            // 从配置文件中找模块
            var code = OpenProject.FindCouplerAndIoModuleById(idModule, idModule, ref couplerObject, ref iOModule);
            if (code == 0)
            {
                // A project module is used only when it exists and its coupler has a non-empty IP.
                if (iOModule != null && couplerObject.ip != null && couplerObject.ip != "")
                {
                    logicStation = iOModule.logicStationNum.ToString();
                    versionInfoModule = iOModule.versionInfoModule;
                    // Stores the passed catalogue info on the project module object itself, so
                    // later readers of that object see it.
                    iOModule.xmlIOInfo = xmlIOInfo;
                    mDownORUp = iOModule.xmlIOInfo.channelInfo.downOrUp.ToString();
                    // Same direction mapping as the live branch, written as one chain; the dial
                    // number stays "NA" on this path.
                    if (mDownORUp == "2")
                    {
                        mDownDataOffset = iOModule.downLoadDataOffsetToWeb.ToString();
                        mDownDataLength = iOModule.downLoadDataSizeToWeb.ToString();
                        mUpDataOffset = iOModule.upLoadDataOffsetToWeb.ToString();
                        mUpDataLength = iOModule.upLoadDataSizeToWeb.ToString();
                    }
                    else if (mDownORUp == "1")
                    {
                        mUpDataOffset = iOModule.upLoadDataOffsetToWeb.ToString();
                        mUpDataLength = iOModule.upLoadDataSizeToWeb.ToString();
                    }
                    else if (mDownORUp == "0")
                    {
                        mDownDataOffset = iOModule.downLoadDataOffsetToWeb.ToString();
                        mDownDataLength = iOModule.downLoadDataSizeToWeb.ToString();
                    }

                    modulePropertyBar = new PackagePropertyBar.IOModulePropertyBar(labelModule, _moduleName, versionInfoModule, _strucDataModule, _moduleElec, logicStation, mDownORUp, mDownDataOffset, mDownDataLength, mUpDataOffset, mUpDataLength, _dialNumber);
                    return;
                }
            }
        }

        // Catalogue-only result: empty logic station, "**" offsets and lengths, and a dial number
        // of "NA".
        modulePropertyBar = new PackagePropertyBar.IOModulePropertyBar(labelModule, _moduleName, versionInfoModule, _strucDataModule, _moduleElec, logicStation, mDownORUp, mDownDataOffset, mDownDataLength, mUpDataOffset, mUpDataLength, _dialNumber);
    }

    /// <summary>
    /// Value holder for the coupler panel; the constructor assigns each argument to the property of
    /// the same position.
    /// </summary>
    public class CouplerPropertyBar
    {
        public string label { get; set; }

        public string couplerName { get; set; }

        public string versionInfo { get; set; }

        public string strucData { get; set; }

        public string couplerElec { get; set; }

        public string ip { get; set; }

        public string macAddr { get; set; }

        public string slaveNum { get; set; }

        public CouplerPropertyBar(string labelValue, string couplerNameValue, string versionInfoValue, string strucDataValue, string couplerElecValue, string ipValue, string macAddrValue, string slaveNumValue)
        {
            this.label = labelValue;
            this.couplerName = couplerNameValue;
            this.versionInfo = versionInfoValue;
            this.strucData = strucDataValue;
            this.couplerElec = couplerElecValue;
            this.ip = ipValue;
            this.macAddr = macAddrValue;
            this.slaveNum = slaveNumValue;
        }
    }

    /// <summary>
    /// Value holder for the module panel; snCode is not set by the constructor and so stays null.
    /// </summary>
    public class IOModulePropertyBar
    {
        public string label { get; set; }

        public string moduleName { get; set; }

        public string versionInfoModule { get; set; }

        public string strucDataModule { get; set; }

        public string moduleElec { get; set; }

        public string dialNumber { get; set; }

        public string logicStation { get; set; }

        public string snCode { get; set; }

        public string downORUp { get; set; }

        public string downDataOffset { get; set; }

        public string downDataLength { get; set; }

        public string upDataOffset { get; set; }

        public string upDataLength { get; set; }

        public IOModulePropertyBar(string labelValue, string moduleNameValue, string versionInfoModuleValue, string strucDataModuleValue, string moduleElecValue, string logicSta, string mDownOrUp, string mDownDataOffset, string mDownDataLength, string mUpDataOffset, string mUpDataLength, string dialNumber)
        {
            label = labelValue;
            moduleName = moduleNameValue;
            versionInfoModule = versionInfoModuleValue;
            strucDataModule = strucDataModuleValue;
            moduleElec = moduleElecValue;
            logicStation = logicSta;
            downORUp = mDownOrUp;
            downDataOffset = mDownDataOffset;
            downDataLength = mDownDataLength;
            upDataOffset = mUpDataOffset;
            upDataLength = mUpDataLength;
            this.dialNumber = dialNumber;
        }
    }
}
