/*
 * Builds the diagnosis list for one device. PackageDiagInfo first looks the device up by MAC
 * address and web module index to get its configured label and station number. When the system is
 * online, it reads live diagnosis values from the lower computer. It then takes the diagnosis
 * definitions for that label from the XML configuration and pairs them with the values. Each
 * resulting DiagInfo is appended to the caller's list. SetLowerComputerMsg must run before
 * PackageDiagInfo when online, because GetDiagData is called on that member.
 */
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.model;
using IOConfigTool.util;
using Newtonsoft.Json;
using static ProjectStruc;
using System;
using System.Collections.Generic;
using SCADAParser;

/// <summary>
/// object info sent to Web
/// </summary>
public class PackageDiagData
{
    public ParaDiagAlertInfo[] paraInfo;
    public int paraInfoNum;
    private WriteLog writeLog = new WriteLog();
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    public PopUpWindowInfo popUpWindow;
    /// <summary>
    /// Filled through ref by GetDiagData and read by position against the diagnosis definitions. It
    /// is kept between calls.
    /// </summary>
    ParaDiagAlertInfo[] curParaDiagAlertInfo;
    private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
    // 设置成员analysisLowerComputerMsg
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        analysisLowerComputerMsg = analysisLCMsg;
    }
    /// <summary>
    /// Taken from Program.configXml once, when the instance is created.
    /// </summary>
    private ParseXML configXml = Program.configXml;
    /// <summary>
    /// 读取诊断
    /// </summary>
    /// <param name="webModuleIdx"></param>
    /// <param name="moduleName"></param>
    /// <param name="macAddr"></param>
    /// <param name="ipAddr"></param>
    /// <param name="diagnosisInfosToWeb"></param>
    public int PackageDiagInfo(string webModuleIdx, string moduleName, string macAddr, string ipAddr, string moduleStatus, ref List<DiagInfo> diagnosisInfosToWeb)
    {
        try
        {
            // Stays -1 when the device is not found, or when a module's master type is neither
            // XBus nor XBF.
            int stationNum = -1;
            IOModuleObject module = null;
            CouplerObject coupler = null;
            if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(macAddr, webModuleIdx, ref coupler, ref module) == 0)//找设备
            {
                // An index with exactly two '*'-separated parts whose second part is "1" means the
                // coupler itself. For example, "3*1" uses the coupler label and station 0, while
                // "3*2" or "3" falls to the module branch.
                if (webModuleIdx.Split('*').Length == 2 && webModuleIdx.Split('*')[1] == "1")//主
                {
                    moduleName = coupler.label;
                    stationNum = 0;
                }
                else
                {
                    moduleName = module.label;
                    if (module.masterType == ModuleMasterType.XBus)
                    {
                        stationNum = module.phyStationNum;
                    }
                    else if (module.masterType == ModuleMasterType.XBF)
                    {
                        stationNum = module.logicStationNum;
                    }
                }
            }
            else //没找到(有可能是未配置设备)
            {
                // An unknown device keeps the name passed in, except for the one name that
                // FormatModuleName rewrites.
                moduleName = FormatModuleName(moduleName);
            }

            // 获取诊断数据
            int ret = -1;
            // When offline, ret stays -1 and no read is made, but the definitions below are still
            // added.
            if(Program.SysIsOnline)
            {
                ret = analysisLowerComputerMsg.GetDiagData(stationNum, ipAddr, port, ref curParaDiagAlertInfo);
            }
            List<DiagInfo> diagnosisInfosTemp = new List<DiagInfo>();
            // 获取诊断提示
            if (webModuleIdx.Split('*').Length == 2 && webModuleIdx.Split('*')[1] == "1")
            {
                diagnosisInfosTemp = configXml.FindCouplerByDeviceName(moduleName).diagInfos;
            }
            else
            {
                diagnosisInfosTemp = configXml.FindIoModuleByDeviceName(moduleName).diagnosisInfos;
            }
            if (diagnosisInfosTemp.Count > 0)
            {
                for (int i = 0; i < diagnosisInfosTemp.Count; i++)
                {
                    DiagInfo diagInfo = new DiagInfo();
                    diagInfo.id = diagnosisInfosTemp[i].id;
                    diagInfo.diagName = diagnosisInfosTemp[i].diagName;
                    diagInfo.diagEnName = diagnosisInfosTemp[i].diagEnName;
                    diagInfo.dataType = diagnosisInfosTemp[i].dataType;
                    diagInfo.defaultValue = diagnosisInfosTemp[i].defaultValue;
                    // With no read values, every entry shows its configured default.
                    if (curParaDiagAlertInfo == null)
                    {
                        diagInfo.dataValue = diagInfo.defaultValue;
                    }
                    else
                    {
                        // Entry i uses the i-th read value, whose raw bytes are turned into text
                        // using their length and the definition's data type.
                        diagInfo.dataValue = ConvertUtil.TransParaValueToStr(curParaDiagAlertInfo[i].valueLen, curParaDiagAlertInfo[i].value, diagInfo.dataType);
                    }
                    diagnosisInfosToWeb.Add(diagInfo);
                }
            }

            // Returns the GetDiagData result, so the list can be filled even when this is -1.
            return ret;
        }
        catch (Exception ex)
        {
            // Any exception is logged and reported as -1. Entries already appended to
            // diagnosisInfosToWeb stay in the list.
            writeLog.WriteLogError(ex);
            return -1;
        }
    }

    /// <summary>
    /// 特殊处理
    /// </summary>
    /// <param name="oldString"></param>
    /// <returns></returns>
    public string FormatModuleName(string oldString)
    {
        string moduleLabel = string.Empty;
        // Only the exact name equipmentSeries + "-" + C01SPDevice is changed, by appending
        // "-32Bytes". Every other name is returned as given.
        if (oldString == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice)
        {
            moduleLabel = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice + "-32Bytes";
        }else
        {
            moduleLabel = oldString;
        }
        return moduleLabel;
    }
}
