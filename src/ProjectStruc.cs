/*
 * Defines the data model for a scanned device tree and its warnings. A ScanDevice holds a list of
 * StructObject entries, and each StructObject holds its couplers in modules. Each CouplerObject
 * maps string keys to lists of IOModuleObject, and an IOModuleObject has the same extends
 * dictionary, so modules can nest to any depth. ExtendableModuleObject and ExtendModuleObject form
 * a separate one-level parent and children pair. Warnings are kept as DeviceWarnInfo lists on
 * couplers and IO modules, and couplers carry two fixed-size byte buffers for upload and download
 * procedure data.
 */
using IOConfigTool;
using Newtonsoft.Json;
using IOConfigTool.common;
using IOConfigTool.util;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Forms;

public class ProjectStruc
{
    /// <summary>
    /// Byte length of each coupler's upProcedureData and downProcedureData buffer; every
    /// CouplerObject built by its constructor allocates two arrays of this size, 2048 bytes in
    /// total.
    /// </summary>
    public const int PROCEDURE_DATA_LEN = 1024;
    private WriteLog writeLog = new WriteLog();

    public ProjectStruc()
    {
    }

    /// <summary>
    /// 儲存擴充模組物件
    /// </summary>
    public class ExtendModuleObject
    {
        public string label { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public uint deviceID { get; set; }
        public string macAddr { get; set; }
        public string ip { get; set; }
        public string versionInfoModule { get; set; }
        public string strucDataModule { get; set; }
        public string moduleName { get; set; }
        public string name { get; set; }
        public string childrenNum { get; set; }
        public string moduleElec { get; set; }
        public bool isExtend { get; set; }
        public bool isMainExtend { get; set; }
        public string logicStation { get; set; }
        public string snCode { get; set; }

        /// <summary>
        /// Sets only label, id and type; every other property keeps its default (null strings,
        /// false flags, 0 deviceID) until assigned.
        /// </summary>
        public ExtendModuleObject(string labelValue, string idValue, string typeValue)
        {
            label = labelValue;
            id = idValue;
            type = typeValue;
        }

        public ExtendModuleObject()
        {
        }
    }

    /// <summary>
    /// 可擴充模組物件
    /// </summary>
    public class ExtendableModuleObject
    {
        public string label { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public bool isExtend { get; set; }
        public bool isMainExtend { get; set; }
        /// <summary>
        /// The attribute belongs to System.Text.Json, so it removes the child list from output only
        /// when that serializer writes this type.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public List<ExtendModuleObject> childModuleObjects { get; set; }
        /// <summary>
        /// 可擴充模組物件初始化
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="idValue"></param>
        /// <param name="typeValue"></param>
        /// <param name="isExtendValue"></param>
        /// <param name="isMainExtendValue"></param>
        /// <param name="childModuleObject"></param>
        public ExtendableModuleObject(string moduleName, string idValue, string typeValue, bool isExtendValue, bool isMainExtendValue, List<ExtendModuleObject> childModuleObject)
        {
            label = moduleName;
            id = idValue;
            type = typeValue;
            isExtend = isExtendValue;
            isMainExtend = isMainExtendValue;
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // are seen through this object.
            childModuleObjects = childModuleObject;
        }
    }

    public class DeviceWarnInfo
    {
        public int warnStatus = 0;  // 當前異常(0:無異常；1:中等異常；2:重大異常)
        public int warnType = 0;    // 當前異常類型
        public string warnTypeName = "";
        public string warnDataCode = "0x0000";  // 異常代碼
        public string warnContent = ""; // 當前異常描述
        public string warnChannleName = "";

        /// <summary>
        /// 檢查Warn訊息是否重複
        /// </summary>
        /// <param name="warnInfo"></param>
        /// <returns></returns>
        public bool CheckWarnIsRepeated(DeviceWarnInfo warnInfo)
        {
            // Only warnType and warnDataCode are compared; warnStatus, content, channel and type
            // name are ignored. For example, two entries with type 2 and code "0x0010" on
            // different channels count as repeated. The string comparison is ordinal and
            // case-sensitive, so "0x001A" and "0x001a" are treated as different codes.
            if (warnType == warnInfo.warnType && warnDataCode == warnInfo.warnDataCode)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Resets every field except warnStatus, which keeps its last value. Because type goes back
        /// to 0 and code to "0x0000", a cleared entry is reported as repeated against any other
        /// cleared or newly built entry.
        /// </summary>
        public void Clear()
        {
            warnType = 0;
            warnDataCode = "0x0000";
            warnContent = "";
            warnChannleName = "";
            warnTypeName = "";
        }

        /// <summary>
        /// Repeats the field initializer values, so a new instance and a cleared one hold the same
        /// type, code and text fields.
        /// </summary>
        public DeviceWarnInfo()
        {
            warnType = 0;
            warnDataCode = "0x0000";
            warnContent = "";
            warnChannleName = "";
            warnTypeName = "";
        }
    }
    /// <summary>
    /// 耦合器物件
    /// </summary>
    public class CouplerObject
    {
        public uint deviceID { get; set; }
        public string macAddr { get; set; }
        public string label { get; set; }
        public string versionInfo { get; set; }
        public string strucData { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string couplerType { get; set; }
        public string slaveNum { get; set; }
        public string couplerName { get; set; }
        public string couplerElec { get; set; }
        public string serialPort { get; set; }
        public string ip { get; set; }
        public string gateway { get; set; }
        public string mask { get; set; }
        public string powerUse { get; set; }
        public bool isMainExtend { get; set; }
        public bool isExtend { get; set; }
        
        // load and download data use
        public int upProcedureDataCount { get; set; }
        public int couplerUpProcedureDataCount { get; set; }
        public int downProcedureDataCount { get; set; }
        public int couplerDownProcedureDataCount { get; set; }
        public int extendPowerModuleNum { get; set; }
        public int byteOrder { get; set; }
        // GateWay 類型
        public int masterType { get; set; }
        public Dictionary<string, string> paraInfoKV { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public List<DeviceWarnInfo> warnInfos;
        //雙重物件
        public Dictionary<string, List<IOModuleObject>> extends { get; set; }
        /// <summary>
        /// These size and offset values, like warnInfos, are public fields rather than properties,
        /// and System.Text.Json leaves fields out of its output unless field inclusion is turned
        /// on.
        /// </summary>
        public int upLoadDataSize;
        public int upLoadDataOffset;
        public int downLoadDataSize;
        public int downLoadDataOffset;
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public byte[] upProcedureData;
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public byte[] downProcedureData;

        /// <summary>
        /// Allocates every collection and both procedure buffers, so a coupler made here never
        /// starts with a null list, dictionary or array; the buffers start zero-filled at
        /// PROCEDURE_DATA_LEN bytes each.
        /// </summary>
        public CouplerObject()
        {
            paraInfoKV = new Dictionary<string, string>();
            warnInfos = new List<DeviceWarnInfo>();
            extends = new Dictionary<string, List<IOModuleObject>>();
            upProcedureData = new byte[PROCEDURE_DATA_LEN];
            downProcedureData = new byte[PROCEDURE_DATA_LEN];
        }
    }
    /// <summary>
    /// 結構物件
    /// </summary>
    public class StructObject
    {
        public string label { get; set; }
        public string type { get; set; }
        //雙重物件
        public List<CouplerObject> modules { get; set; }

        /// <summary>
        /// 結構物件初始化
        /// </summary>
        /// <param name="strucName"></param>
        /// <param name="typeValue"></param>
        /// <param name="couplers"></param>
        public StructObject(string strucName, string typeValue, List<CouplerObject> couplers)
        {
            label = strucName;
            type = typeValue;
            // Keeps the caller's list reference as-is; no copy is made, and a null argument leaves
            // modules null.
            modules = couplers;
        }

        /// <summary>
        /// Leaves label, type and modules null, so an instance built this way must be filled before
        /// modules is read.
        /// </summary>
        public StructObject()
        {
        }
    }
    
    /// <summary>
    /// IO模組物件
    /// </summary>
    public class IOModuleObject
    {
        public uint deviceID { get; set; }
        public string macAddr { get; set; }
        public string ip { get; set; }
        public string label { get; set; }
        public string versionInfoModule { get; set; }
        public string strucDataModule { get; set; }
        public string id { get; set; }
        public string type { get; set; }
        public string moduleName { get; set; }
        public string name { get; set; }
        public int childrenNum { get; set; }
        public string moduleElec { get; set; }
        public bool isExtend { get; set; }
        public bool isMainExtend { get; set; }
        public string snCode { get; set; }
        public int logicStationNum { get; set; }
        public int phyStationNum { get; set; }
        public ModuleMasterType masterType { get; set; }
        public int extendInterfaceCount { get; set; }
        public ModuleProductType productType { get; set; }
        public byte? dialNumber { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public List<DeviceWarnInfo> warnInfos;
        public int upLoadDataSize;
        public int upLoadDataOffset;
        public int downLoadDataSize;
        public int downLoadDataOffset;
        public int upLoadDataSizeToWeb;
        public int upLoadDataOffsetToWeb;
        public int downLoadDataSizeToWeb;
        public int downLoadDataOffsetToWeb;
        [System.Text.Json.Serialization.JsonIgnore] // 序列化時忽略此屬性
        public ParseXML.IOModuleInfo xmlIOInfo;
        //雙重物件
        public Dictionary<string, List<IOModuleObject>> extends { get; set; }

        /// <summary>
        /// IO 模組物件初始化
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="macAddr"></param>
        /// <param name="ip"></param>
        /// <param name="label"></param>
        /// <param name="versionInfoModule"></param>
        /// <param name="strucDataModule"></param>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <param name="moduleName"></param>
        /// <param name="childrenNum"></param>
        /// <param name="moduleElec"></param>
        /// <param name="isExtend"></param>
        /// <param name="isMainExtend"></param>
        /// <param name="logicStationNum"></param>
        public IOModuleObject(uint deviceID, string macAddr, string ip, string label, string versionInfoModule, string strucDataModule,
                       string id, string type, string moduleName, int childrenNum, string moduleElec,
                       bool isExtend, bool isMainExtend, int logicStationNum)
        {
            this.deviceID = deviceID;
            this.macAddr = macAddr;
            this.ip = ip;
            this.label = label;
            this.versionInfoModule = versionInfoModule;
            this.strucDataModule = strucDataModule;
            this.id = id;
            this.type = type;
            this.moduleName = moduleName;
            this.childrenNum = childrenNum;
            this.moduleElec = moduleElec;
            this.isExtend = isExtend;
            this.isMainExtend = isMainExtend;
            this.logicStationNum = logicStationNum;
            // dialNumber is a nullable byte: this constructor sets it to 0, while the
            // parameterless one leaves it null, so readers have to handle both states.
            this.dialNumber = 0x00;
            warnInfos = new List<DeviceWarnInfo>();
            // Both collections are created here, so modules built with this constructor can take
            // nested modules and warnings right away.
            extends = new Dictionary<string, List<IOModuleObject>>();
        }

        /// <summary>
        /// Creates only warnInfos; extends and dialNumber stay null, so code that adds nested
        /// modules to an instance made this way must allocate the dictionary first.
        /// </summary>
        public IOModuleObject()
        {
            warnInfos = new List<DeviceWarnInfo>();
        }
    }
    /// <summary>
    /// 掃描設備物件
    /// </summary>
    public class ScanDevice
    {
        public string status { get; set; }
        //雙重物件
        public List<StructObject> data { get; set; }

        /// <summary>
        /// 掃描設備物件初始化
        /// </summary>
        /// <param name="statusValue"></param>
        /// <param name="strucObjects"></param>
        public ScanDevice(string statusValue, List<StructObject> strucObjects)
        {
            status = statusValue;
            // Stores the given list reference directly; the parameterless constructor below leaves
            // status and data null.
            data = strucObjects;
        }

        public ScanDevice()
        {
        }
    }
}
