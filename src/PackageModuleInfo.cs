/*
 * Turns per-module parameter data into configuration-setting objects for analog input and output,
 * digital input, output and mixed modules, and for dynamically described parameter lists; it also
 * reads a module's serial code and version text. Each Package method first asks the shared
 * lower-computer parser for the module's current data, but only when the system is online. If that
 * read returns a negative status, or the system is offline, the values come from the XML defaults
 * instead. Results land in public fields of this instance, and later calls overwrite them, so a
 * caller reads a field right after the matching call. SetLowerComputerMsg must run before any call
 * made while online, because every online path dereferences the stored parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IOConfigTool;
using IOConfigTool.model.module;
using IOConfigTool.util;
using static IOConfigTool.ParseXML;
using static ProjectStruc;
using IOConfigTool.dto.device;
using IOConfigTool.model.xml;

/// <summary>
/// Holds one result field per module kind. Calls on one instance overwrite each other's results and
/// share the temporary channel lists and the paraDiagAlertInfo field.
/// </summary>
public class PackageModuleInfo
{
    /// <summary>
    /// 下位机信息解析类
    /// </summary>
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    /// <summary>
    /// 诊断告警参数集合
    /// </summary>
    private SCADAParser.ParaDiagAlertInfo[] paraDiagAlertInfo;
    /// <summary>
    /// 写日志类
    /// </summary>
    private WriteLog writeLog = new WriteLog();
    /// <summary>
    /// 参数组合
    /// </summary>
    public Dictionary<string, string> keyValuePairsConfig = new Dictionary<string, string>();
    /// <summary>
    /// 模块状态-在线
    /// </summary>
    public const string SysStatusOnline = "4"; // 在线
    /// <summary>
    ///  模拟量输入-电流配置集合
    /// </summary>
    List<ConfigSettingData.AnalogInputChannel> analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
    /// <summary>
    /// 模拟量输入-电流配置数据
    /// </summary>
    public ConfigSettingData.AnalogInputElecConfigSetting analogInputElecConfigSetting;
    /// <summary>
    /// 模拟量输入-电压配置数据
    /// </summary>
    public ConfigSettingData.AnalogInputVoltConfigSetting analogInputVoltConfigSetting;
    /// <summary>
    /// 模拟量输出-电流配置集合
    /// </summary>
    List<ConfigSettingData.AnalogOutputChannel> analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
    /// <summary>
    /// 模拟量输出-电流配置数据
    /// </summary>
    public ConfigSettingData.AnalogOutputElecConfigSetting analogOutputElecConfigSetting;
    /// <summary>
    /// 模拟量输出-电压配置数据
    /// </summary>
    public ConfigSettingData.AnalogOutputVoltConfigSetting analogOutputVoltConfigSetting;
    /// <summary>
    /// 数字量输入集合
    /// </summary>
    List<ConfigSettingData.DigitalChannel> digitalChannel = new List<ConfigSettingData.DigitalChannel>();
    /// <summary>
    /// 数字量输入配置数据
    /// </summary>
    public ConfigSettingData.DigitInputConfigSetting digitalInputConfigSetting;
    /// <summary>
    /// 数字量输出配置数据
    /// </summary>
    public ConfigSettingData.DigitOutputConfigSetting digitalOutputConfigSetting;
    /// <summary>
    /// 数字量混合配置数据
    /// </summary>
    public ConfigSettingData.DigitMixtureConfigSetting digitalMixtureConfigSetting;
    /// <summary>
    /// Starts non-null, so a reader sees an empty setting before any call. PackageDynamicConfigPara
    /// replaces it with a fresh object on every call rather than appending to it.
    /// </summary>
    public ConfigSettingData.DynamicConfigSetting dynamicConfigSetting = new ConfigSettingData.DynamicConfigSetting();

    /// <summary>
    /// Stores the parser that every online path queries through GetIOModuleInfo, IOInfoList and
    /// GetSwitchBasicInfo. It must be called before any method runs while Program.SysIsOnline is
    /// true, otherwise those paths dereference a null field. The field keeps the object reference
    /// passed in; the ref modifier does not tie it to the caller's variable after return.
    /// </summary>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        analysisLowerComputerMsg = analysisLCMsg;
    }

    /// <summary>
    /// 模拟量输入-电流
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageAnalogInputElec(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // Status stays 0 when offline. The branch below tests SysIsOnline itself, so this 0 never
        // selects the online path on its own.
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        // Both lists come from the module's XML description, one entry per channel. A missing key
        // makes the dictionary indexer throw KeyNotFoundException.
        List<IOModuleConfigInfo> ioModuleConfigInfosRangeSelect = xmlIOInfo.setIoModuleConfigInfoDic["RangeSelect"];
        List<IOModuleConfigInfo> ioModuleConfigInfosFilter = xmlIOInfo.setIoModuleConfigInfoDic["Filter"];
        // When the range and filter lists differ in length nothing is built, and
        // analogInputElecConfigSetting keeps whatever an earlier call left in it.
        if (!(ioModuleConfigInfosRangeSelect.Count == ioModuleConfigInfosFilter.Count))
        {
        }
        else
        {
            int channelCount = ioModuleConfigInfosRangeSelect.Count;
            // Offline or after a failed read, each channel pairs its XML default filter with its
            // XML default range, in that argument order; the online branch uses the same order.
            if (getIoStatus < 0 || Program.SysIsOnline == false)
            {
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    analogInputChannel.Add(new ConfigSettingData.AnalogInputChannel(ioModuleConfigInfosFilter[channelIndex].defaultValue, ioModuleConfigInfosRangeSelect[channelIndex].defaultValue));
                }
                analogInputElecConfigSetting = new ConfigSettingData.AnalogInputElecConfigSetting("analogInputElec", analogInputChannel);
                // The setting object keeps the list it was given. A fresh list is therefore
                // created for the next call instead of clearing the one the setting now holds.
                analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
            }
            else
            {
                // With module index 0 and a successful online read, nothing is built and the
                // previous setting stays in the field.
                if (moduleIdx != 0)
                {
                    // 搜索模块的在线信息
                    if (analysisLowerComputerMsg.IOInfoList == null)
                    {
                        // No module data was parsed, so the setting gets an empty channel list
                        // rather than the XML defaults.
                        analogInputElecConfigSetting = new ConfigSettingData.AnalogInputElecConfigSetting("analogInputElec", analogInputChannel);
                        analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
                        return;
                    }
                    // Only the first entry of IOInfoList is used, which holds the data from the
                    // GetIOModuleInfo call just made. The array is also stored in the shared
                    // paraDiagAlertInfo field, replacing any earlier module's values.
                    paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                    for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                    {
                        // Parameters are laid out ranges first, then filters. With 4 channels,
                        // channel 2 takes its range from index 2 and its filter from index 6, so
                        // the array must hold at least 2 × channelCount entries.
                        analogInputChannel.Add(new ConfigSettingData.AnalogInputChannel(paraDiagAlertInfo[channelIndex + channelCount].value.ToString(), paraDiagAlertInfo[channelIndex].value.ToString()));
                    }

                    analogInputElecConfigSetting = new ConfigSettingData.AnalogInputElecConfigSetting("analogInputElec", analogInputChannel);
                    analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
                }
            }
        }
    }

    /// <summary>
    /// 模拟量输入-电压
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageAnalogInputVolt(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // Same flow as PackageAnalogInputElec, but the result goes to analogInputVoltConfigSetting
        // under the type name analogInputVolt.
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosRangeSelect = xmlIOInfo.setIoModuleConfigInfoDic["RangeSelect"];
        List<IOModuleConfigInfo> ioModuleConfigInfosFilter = xmlIOInfo.setIoModuleConfigInfoDic["Filter"];
        if (!(ioModuleConfigInfosRangeSelect.Count == ioModuleConfigInfosFilter.Count))
        {
        }
        else
        {
            int channelCount = ioModuleConfigInfosRangeSelect.Count;
            if (getIoStatus < 0 || Program.SysIsOnline == false)
            {
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    analogInputChannel.Add(new ConfigSettingData.AnalogInputChannel(ioModuleConfigInfosFilter[channelIndex].defaultValue, ioModuleConfigInfosRangeSelect[channelIndex].defaultValue));
                }
                // Shares the analogInputChannel list with the current variant. Each path ends by
                // replacing that list so the next call starts empty.
                analogInputVoltConfigSetting = new ConfigSettingData.AnalogInputVoltConfigSetting("analogInputVolt", analogInputChannel);
                analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
            }
            else
            {
                if (moduleIdx != 0)
                {
                    // 搜索模块的在线信息
                    if (analysisLowerComputerMsg.IOInfoList == null)
                    {
                        analogInputVoltConfigSetting = new ConfigSettingData.AnalogInputVoltConfigSetting("analogInputVolt", analogInputChannel);
                        analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
                        return;
                    }
                    paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                    for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                    {
                        // Same ranges-then-filters layout: with 2 channels, ranges sit at indices
                        // 0 and 1 and filters at 2 and 3.
                        analogInputChannel.Add(new ConfigSettingData.AnalogInputChannel(paraDiagAlertInfo[channelIndex + channelCount].value.ToString(), paraDiagAlertInfo[channelIndex].value.ToString()));
                    }

                    analogInputVoltConfigSetting = new ConfigSettingData.AnalogInputVoltConfigSetting("analogInputVolt", analogInputChannel);
                    analogInputChannel = new List<ConfigSettingData.AnalogInputChannel>();
                }
            }
        }
    }

    /// <summary>
    /// 模块量输出-电流
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageAnalogOutputElec(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosRangeSelect = xmlIOInfo.setIoModuleConfigInfoDic["RangeSelect"];
        // Output modules pair RangeSelect with TemplateValue instead of Filter. The two counts
        // must match for anything to be built.
        List<IOModuleConfigInfo> ioModuleConfigInfosTempValue = xmlIOInfo.setIoModuleConfigInfoDic["TemplateValue"];
        if (!(ioModuleConfigInfosRangeSelect.Count == ioModuleConfigInfosTempValue.Count))
        {
        }
        else
        {
            int channelCount = ioModuleConfigInfosRangeSelect.Count;

            if (getIoStatus < 0 || Program.SysIsOnline == false)
            {
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    // Offline channels get an empty string as their third value, since the XML
                    // supplies no default for it here.
                    analogOutputChannel.Add(new ConfigSettingData.AnalogOutputChannel(ioModuleConfigInfosTempValue[channelIndex].defaultValue, ioModuleConfigInfosRangeSelect[channelIndex].defaultValue, ""));
                }
                // Only the first TemplateMode entry is read. The key must exist and hold at least
                // one entry, otherwise the offline path throws.
                string tempMode = xmlIOInfo.setIoModuleConfigInfoDic["TemplateMode"][0].defaultValue;
                analogOutputElecConfigSetting = new ConfigSettingData.AnalogOutputElecConfigSetting("analogOutputElec", tempMode, analogOutputChannel);
                analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
            }
            else
            {
                if (moduleIdx != 0)
                {
                    // 搜索模块的在线信息
                    if (analysisLowerComputerMsg.IOInfoList == null)
                    {
                        // Without parsed data, both the mode and the channel list are empty.
                        analogOutputElecConfigSetting = new ConfigSettingData.AnalogOutputElecConfigSetting("analogOutputElec", "", analogOutputChannel);
                        analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
                        return;
                    }
                    paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                    for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                    {
                        // For n channels, ranges sit at 0..n-1, the mode at n, template values at
                        // n+1..2n and third values at 2n+1..3n. With n = 4, channel 1 reads range
                        // 1, template value 6 and third value 10, so the array needs at least 3n +
                        // 1 entries.
                        analogOutputChannel.Add(new ConfigSettingData.AnalogOutputChannel(paraDiagAlertInfo[channelIndex + channelCount + 1].value.ToString(), paraDiagAlertInfo[channelIndex].value.ToString(), paraDiagAlertInfo[channelIndex + 2 * channelCount + 1].value.ToString()));
                    }

                    // The mode sits at index channelCount, between the range block and the
                    // template-value block.
                    analogOutputElecConfigSetting = new ConfigSettingData.AnalogOutputElecConfigSetting("analogOutputElec", paraDiagAlertInfo[channelCount].value.ToString(), analogOutputChannel);
                    analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
                }
            }
        }
    }

    /// <summary>
    /// 模拟量输出-电压
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageAnalogOutputVolt(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // Mirrors PackageAnalogOutputElec, writing analogOutputVoltConfigSetting with type
        // analogOutputVolt and the same parameter layout.
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosRangeSelect = xmlIOInfo.setIoModuleConfigInfoDic["RangeSelect"];
        List<IOModuleConfigInfo> ioModuleConfigInfosTempValue = xmlIOInfo.setIoModuleConfigInfoDic["TemplateValue"];
        if (!(ioModuleConfigInfosRangeSelect.Count == ioModuleConfigInfosTempValue.Count))
        {
        }
        else
        {
            int channelCount = ioModuleConfigInfosRangeSelect.Count;

            if (getIoStatus < 0 || Program.SysIsOnline == false)
            {
                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    analogOutputChannel.Add(new ConfigSettingData.AnalogOutputChannel(ioModuleConfigInfosTempValue[channelIndex].defaultValue, ioModuleConfigInfosRangeSelect[channelIndex].defaultValue, ""));
                }
                string tempMode = xmlIOInfo.setIoModuleConfigInfoDic["TemplateMode"][0].defaultValue;
                analogOutputVoltConfigSetting = new ConfigSettingData.AnalogOutputVoltConfigSetting("analogOutputVolt", tempMode, analogOutputChannel);
                analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
            }
            else
            {
                if (moduleIdx != 0)
                {
                    // 搜索模块的在线信息
                    if (analysisLowerComputerMsg.IOInfoList == null)
                    {
                        // As in the current variant, no parsed data gives an empty mode and an
                        // empty channel list.
                        analogOutputVoltConfigSetting = new ConfigSettingData.AnalogOutputVoltConfigSetting("analogOutputVolt", "", analogOutputChannel);
                        analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
                        return;
                    }
                    paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                    for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                    {
                        // Same index arithmetic as the current-output variant: with n = 2, ranges
                        // are at 0 and 1, the mode at 2, template values at 3 and 4, and third
                        // values at 5 and 6.
                        analogOutputChannel.Add(new ConfigSettingData.AnalogOutputChannel(paraDiagAlertInfo[channelIndex + channelCount + 1].value.ToString(), paraDiagAlertInfo[channelIndex].value.ToString(), paraDiagAlertInfo[channelIndex + 2 * channelCount + 1].value.ToString()));
                    }
                    analogOutputVoltConfigSetting = new ConfigSettingData.AnalogOutputVoltConfigSetting("analogOutputVolt", paraDiagAlertInfo[channelCount].value.ToString(), analogOutputChannel);
                    analogOutputChannel = new List<ConfigSettingData.AnalogOutputChannel>();
                }
            }
        }
    }

    /// <summary>
    /// 数字量输入
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageDigitInput(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosFilterTime = xmlIOInfo.setIoModuleConfigInfoDic["FilterTime"];
        // Anything other than exactly one FilterTime entry leaves digitalInputConfigSetting
        // unchanged.
        if (!(ioModuleConfigInfosFilterTime.Count == 1)) // 按照计划应该有8个通道，但是摸底有一个通道
        {
        }
        else
        {
            int channelCount = ioModuleConfigInfosFilterTime.Count;
            if (getIoStatus < 0 || Program.SysIsOnline == false)
            {
                // Digital input carries a single module-wide filter time, not per-channel data.
                digitalInputConfigSetting = new ConfigSettingData.DigitInputConfigSetting("digitInput", ioModuleConfigInfosFilterTime[0].defaultValue);
            }
            else
            {
                if (moduleIdx != 0)
                {
                    // 搜索模块的在线信息
                    if (analysisLowerComputerMsg.IOInfoList == null)
                    {
                        // No parsed data gives an empty filter time.
                        digitalInputConfigSetting = new ConfigSettingData.DigitInputConfigSetting("digitInput", "");
                        return;
                    }
                    paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;
                    // The filter time is the first parameter in the module's online data.
                    digitalInputConfigSetting = new ConfigSettingData.DigitInputConfigSetting("digitInput", paraDiagAlertInfo[0].value.ToString());
                }
            }
        }
    }

    /// <summary>
    /// 数字量输出
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageDigitOutput(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // Starts at -1, unlike the other methods. Offline, the SysIsOnline test below already
        // picks the default path, so this starting value does not change the branch taken.
        int getIoStatus = -1;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosClearHoldSet = xmlIOInfo.setIoModuleConfigInfoDic["ClearHoldSet"];
        // TemplateMode is read before the online/offline split, so the key must exist even when
        // the values come from the device.
        string tempMode = xmlIOInfo.setIoModuleConfigInfoDic["TemplateMode"][0].defaultValue;
        // The channel count follows the ClearHoldSet list. Unlike the analog methods, there is no
        // count comparison that can skip building.
        int channelCount = ioModuleConfigInfosClearHoldSet.Count;
        if (getIoStatus < 0 || Program.SysIsOnline == false)
        {
            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
            {
                digitalChannel.Add(new ConfigSettingData.DigitalChannel(ioModuleConfigInfosClearHoldSet[channelIndex].defaultValue));
            }
            digitalOutputConfigSetting = new ConfigSettingData.DigitOutputConfigSetting("digitOutput", tempMode, digitalChannel);
            digitalChannel = new List<ConfigSettingData.DigitalChannel>();
        }
        else
        {
            if (moduleIdx != 0)
            {
                // 搜索模块的在线信息
                if (analysisLowerComputerMsg.IOInfoList == null)
                {
                    // Without parsed data, the XML mode is still used but the channel list is
                    // empty.
                    digitalOutputConfigSetting = new ConfigSettingData.DigitOutputConfigSetting("digitOutput", tempMode, digitalChannel);
                    digitalChannel = new List<ConfigSettingData.DigitalChannel>();
                    return;
                }
                paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    // The mode is at index 0 and channels at 1..n: with 8 channels, channel 0
                    // reads index 1 and channel 7 reads index 8.
                    digitalChannel.Add(new ConfigSettingData.DigitalChannel(paraDiagAlertInfo[channelIndex + 1].value.ToString()));
                }
                // Online, the mode comes from the device rather than from the XML default read
                // above.
                digitalOutputConfigSetting = new ConfigSettingData.DigitOutputConfigSetting("digitOutput", paraDiagAlertInfo[0].value.ToString(), digitalChannel);
                digitalChannel = new List<ConfigSettingData.DigitalChannel>();
            }
        }
    }

    /// <summary>
    /// 数字量混合
    /// </summary>
    /// <param name="moduleIdx">模块索引（站号）</param>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口</param>
    /// <param name="moduleStatus">模块在线状态</param>
    /// <param name="xmlIOInfo">XML解析数据</param>
    public void PackageDigitMixture(int moduleIdx, string ipAddr, ushort port, string moduleStatus, ParseXML.IOModuleInfo xmlIOInfo)
    {
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
        List<IOModuleConfigInfo> ioModuleConfigInfosClearHoldSet = xmlIOInfo.setIoModuleConfigInfoDic["ClearHoldSet"];
        // FilterTime and TemplateMode are both read up front, so both keys must exist on either
        // path.
        string filterTime = xmlIOInfo.setIoModuleConfigInfoDic["FilterTime"][0].defaultValue;
        string tempMode = xmlIOInfo.setIoModuleConfigInfoDic["TemplateMode"][0].defaultValue;
        int channelCount = ioModuleConfigInfosClearHoldSet.Count;
        // Unlike the other methods, the channel list is replaced before use, so leftovers from an
        // earlier call never reach this result.
        digitalChannel = new List<ConfigSettingData.DigitalChannel>();
        if (getIoStatus < 0 || Program.SysIsOnline == false)
        {
            for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
            {
                digitalChannel.Add(new ConfigSettingData.DigitalChannel(ioModuleConfigInfosClearHoldSet[channelIndex].defaultValue));
            }
            digitalMixtureConfigSetting = new ConfigSettingData.DigitMixtureConfigSetting("digitMixture", filterTime, tempMode, digitalChannel);
            digitalChannel = new List<ConfigSettingData.DigitalChannel>();
        }
        else
        {
            if (moduleIdx != 0)
            {
                // 搜索模块的在线信息
                if (analysisLowerComputerMsg.IOInfoList == null)
                {
                    digitalMixtureConfigSetting = new ConfigSettingData.DigitMixtureConfigSetting("digitMixture", filterTime, tempMode, digitalChannel);
                    digitalChannel = new List<ConfigSettingData.DigitalChannel>();
                    return;
                }
                paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;

                for (int channelIndex = 0; channelIndex < channelCount; channelIndex++)
                {
                    // The filter time is at index 0, the mode at 1 and channels from 2 onward.
                    // With 4 channels the channels use indices 2..5, so the array needs
                    // channelCount + 2 entries.
                    digitalChannel.Add(new ConfigSettingData.DigitalChannel(paraDiagAlertInfo[channelIndex + 2].value.ToString()));
                }
                digitalMixtureConfigSetting = new ConfigSettingData.DigitMixtureConfigSetting("digitMixture", paraDiagAlertInfo[0].value.ToString(), paraDiagAlertInfo[1].value.ToString(), digitalChannel);
                digitalChannel = new List<ConfigSettingData.DigitalChannel>();
            }
        }
    }

    /// <summary>
    /// 动态配置参数的解析
    /// </summary>
    /// <param name="moduleIdx"></param>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="xmlIOInfo"></param>
    public void PackageDynamicConfigPara(int moduleIdx, string ipAddr, ushort port, ParseXML.IOModuleInfo xmlIOInfo)
    {
        int getIoStatus = 0;
        if (Program.SysIsOnline)
            getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);

        // This method walks configInfoList, the module's full parameter list, rather than reading
        // fixed keys.
        List<ParseXML.IOModuleConfigInfo> configInfoList = xmlIOInfo.configInfoList;

        // A fresh object on each call drops earlier entries. With module index 0 and a good online
        // read, it stays empty apart from its type.
        dynamicConfigSetting = new ConfigSettingData.DynamicConfigSetting();
        dynamicConfigSetting.type = "dynamicParams";
        // Defaults are used when offline, when the read failed, when no module data was parsed, or
        // when the XML lists more parameters than the device returned. Because of short-circuit
        // evaluation, the paraInfo count is only read once the read has succeeded and IOInfoList
        // is non-null.
        if (!(getIoStatus >= 0 && Program.SysIsOnline && analysisLowerComputerMsg.IOInfoList != null) || configInfoList.Count > analysisLowerComputerMsg.IOInfoList[0].paraInfo.Count())
        {
            List<string> listBitMask = new List<string>();
            for (int i = 0; i < configInfoList.Count; i++)
            {
                ParseXML.IOModuleConfigInfo io = configInfoList[i];
                // Entries whose name contains SN or PCB are left out of the list; GetModuleSN
                // reads the serial separately.
                if (io.paraName.Contains("SN") || io.paraName.Contains("PCB"))
                {
                    continue;
                }
                string type = "input";
                // There are three cases. An enum type of default gives an input field; one
                // containing select gives a select; one containing checkBox gives a checkBox plus
                // a bit list. Any other enum type adds no entry.
                if (io.enumType != "default")
                {
                    if (io.enumType.Contains("select"))
                    {
                        type = "select";
                        dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, io.defaultValue));
                    }
                    else if (io.enumType.Contains("checkBox"))
                    {
                        type = "checkBox";
                        // The default string is parsed as a 32-bit integer and split into bits
                        // according to the data type. A non-numeric default makes Convert.ToInt32
                        // throw.
                        listBitMask = ConvertUtil.TransParaValueToBit(Convert.ToInt32(io.defaultValue), io.dataType);
                        dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, io.defaultValue, listBitMask));
                    }
                }
                else
                {
                    dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, io.defaultValue));
                }
            }
        }
        else
        {
            if (moduleIdx != 0)
            {
                List<string> listBitMask = new List<string>();
                // This local array shadows the paraDiagAlertInfo field, so this method leaves the
                // field untouched.
                SCADAParser.ParaDiagAlertInfo[] paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;
                // Index i addresses both lists, so the XML parameter order must match the device's
                // parameter order. Skipped SN and PCB entries still use up their index, which
                // keeps the two lists aligned.
                for (int i = 0; i < configInfoList.Count; i++)
                {
                    IOModuleConfigInfo io = configInfoList[i];
                    if (io.paraName.Contains("SN") || io.paraName.Contains("PCB"))
                    {
                        continue;
                    }
                    string type = "input";
                    string value = "";
                    if (io.enumType != "default")
                    {
                        if (io.enumType.Contains("select"))
                        {
                            type = "select";

                            // ConvertUtil formats the raw value using its byte length and the XML
                            // data type.
                            value = ConvertUtil.TransParaValueToStr(paraDiagAlertInfo[i].valueLen, paraDiagAlertInfo[i].value, io.dataType);
                            dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, value));
                        }
                        else if (io.enumType.Contains("checkBox"))
                        {
                            type = "checkBox";
                            // For check boxes, the bit list and the formatted value both come from
                            // the same raw device value.
                            listBitMask = ConvertUtil.TransParaValueToBit(paraDiagAlertInfo[i].value, io.dataType);
                            value = ConvertUtil.TransParaValueToStr(paraDiagAlertInfo[i].valueLen, paraDiagAlertInfo[i].value, io.dataType);

                            dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, value, listBitMask));
                        }
                    }
                    else
                    {
                        value = ConvertUtil.TransParaValueToStr(paraDiagAlertInfo[i].valueLen, paraDiagAlertInfo[i].value, io.dataType);
                        dynamicConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(io.enumType, type, io.paraName, io.id, value));
                    }
                }
            }
        }
    }

    /// <summary>
    /// 从设备的通信配置参数对应接口
    /// </summary>
    /// <param name="xmlIOInfo"></param>
    /// <returns></returns>
    public ConfigSettingData.DynamicConfigSetting PackageCommunicateConfigPara(CompatibleNodeXMLInfo xmlIOInfo)
    {
        // Works only from XML defaults and never queries the device. A null input returns an
        // object with its type set and no entries.
        ConfigSettingData.DynamicConfigSetting communicateConfigSetting = new ConfigSettingData.DynamicConfigSetting();
        communicateConfigSetting.type = "dynamicParams";

        if (xmlIOInfo != null)
        {
            var communicateConfigInfos = xmlIOInfo.communicateConfigInfos;
            List<string> listBitMask = new List<string>();
            // Follows the same select, checkBox and input rules as the offline dynamic path, but
            // SN and PCB entries are not filtered out here.
            for (int i = 0; i < communicateConfigInfos.Count; i++)
            {
                string type = "input";
                if (communicateConfigInfos[i].enumType != "default")
                {
                    if (communicateConfigInfos[i].enumType.Contains("select"))
                    {
                        type = "select";
                        communicateConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(communicateConfigInfos[i].enumType, type, communicateConfigInfos[i].paraName, communicateConfigInfos[i].id, communicateConfigInfos[i].defaultValue));
                    }
                    else if (communicateConfigInfos[i].enumType.Contains("checkBox"))
                    {
                        type = "checkBox";
                        listBitMask = ConvertUtil.TransParaValueToBit(Convert.ToInt32(communicateConfigInfos[i].defaultValue), communicateConfigInfos[i].dataType);
                        communicateConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(communicateConfigInfos[i].enumType, type, communicateConfigInfos[i].paraName, communicateConfigInfos[i].id, communicateConfigInfos[i].defaultValue, listBitMask));
                    }
                }
                else
                {
                    communicateConfigSetting.data.Add(new ConfigSettingData.DynamicConfigInfo(communicateConfigInfos[i].enumType, type, communicateConfigInfos[i].paraName, communicateConfigInfos[i].id, communicateConfigInfos[i].defaultValue));
                }
            }
        }



        return communicateConfigSetting;
    }
    /// <summary>
    /// 读取模块的SN 和版本号
    /// </summary>
    /// <param name="moduleIdx"></param>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    public void GetModuleSN(int moduleIdx, string ipAddr, ushort port, IOModuleObject iOModuleObject, ref string snCode, ref string versionInfoModule, ParseXML.IOModuleInfo xmlIOInfo)
    {
        // snCode and versionInfoModule are written only on the online paths. Offline, the caller's
        // values come back unchanged.
        int getIoStatus = 0;
        SwitchBasicInfo switchBasicInfo = null;
        if (Program.SysIsOnline)
        {
            // Switches are read through GetSwitchBasicInfo using a location; other modules are
            // read through GetIOModuleInfo by index.
            if(xmlIOInfo.basicInfo.productType == (int)IOConfigTool.common.ModuleProductType.SWITCH)  // 交换机是2
            {
                CouplerDTO.SwitchLocationInfo switchLocationInfo = new CouplerDTO.SwitchLocationInfo();
                // If the object is not a SwitchModuleObject, the location keeps its default field
                // values.
                if(iOModuleObject is SwitchModuleObject switchModule)
                {
                    switchLocationInfo.ParentStationNum = switchModule.ParentNodeID;
                    switchLocationInfo.ParentPortNum = switchModule.ParentPortNum;
                    switchLocationInfo.SwitchStationNum = (byte)switchModule.logicStationNum;
                }
                getIoStatus = analysisLowerComputerMsg.GetSwitchBasicInfo(ipAddr, port, switchLocationInfo, ref switchBasicInfo);
                if (getIoStatus < 0 || Program.SysIsOnline == false || switchBasicInfo == null)
                {
                    snCode = "";
                    versionInfoModule = "";
                }
                else
                {
                    int count = switchBasicInfo.paraInfoList.Count;
                    // With seven or fewer parameters the serial stays as passed in, but the
                    // version is still set.
                    if (count > 7)
                    {
                        string snHighHex = string.Empty; // 创建字符串对象，用于接收十进制转十六进制的值
                        string snLowHex = string.Empty; // 创建字符串对象，用于接收十进制转十六进制的值
                        // The serial comes from the sixth- and fifth-last parameters. Each is
                        // written as uppercase hex padded to 8 digits, and the high part drops its
                        // first 4 characters. For example, high 0x1234 gives 00001234, trimmed to
                        // 1234, and low 0xABCDEF01 gives ABCDEF01, so the serial is 1234ABCDEF01,
                        // 12 characters long.
                        snHighHex = switchBasicInfo.paraInfoList[count - 6].value.ToString("X").PadLeft(8, '0');
                        snLowHex = switchBasicInfo.paraInfoList[count - 5].value.ToString("X").PadLeft(8, '0');
                        snCode = snHighHex.Remove(0, 4) + snLowHex;
                    }
                    // For switches, the version bytes come from the vision field.
                    versionInfoModule = TransCouplerVersionInfoToHexString(switchBasicInfo.vision);
                }
            }
            else
            {
                getIoStatus = analysisLowerComputerMsg.GetIOModuleInfo(moduleIdx, ipAddr, port);
                List<IOModuleConfigInfo> sourceDataList = xmlIOInfo.configInfoList;
                if (getIoStatus < 0 || Program.SysIsOnline == false || analysisLowerComputerMsg.IOInfoList == null)
                {
                    snCode = "";
                    versionInfoModule = "";
                }
                else
                {
                    // With module index 0, neither output is written.
                    if (moduleIdx != 0)
                    {
                        // For IO modules, the version text is built from the vendorId bytes.
                        versionInfoModule = TransCouplerVersionInfoToHexString(analysisLowerComputerMsg.IOInfoList[0].vendorId);
                        SCADAParser.ParaDiagAlertInfo[] paraDiagAlertInfo = analysisLowerComputerMsg.IOInfoList[0].paraInfo;
                        int count = paraDiagAlertInfo.Length;
                        string snHighHex = string.Empty; // 创建字符串对象，用于接收十进制转十六进制的值
                        string snLowHex = string.Empty; // 创建字符串对象，用于接收十进制转十六进制的值
                        // Uses the same high/low rule as the switch path. The array needs at least
                        // six entries, since no count check comes before the indexing.
                        snHighHex = paraDiagAlertInfo[count - 6].value.ToString("X").PadLeft(8, '0');
                        snLowHex = paraDiagAlertInfo[count - 5].value.ToString("X").PadLeft(8, '0');
                        snCode = snHighHex.Remove(0, 4) + snLowHex;
                        // A serial that is not exactly 12 characters is cleared and logged; this
                        // happens, for example, when a value needs more than 8 hex digits and
                        // padding leaves it longer.
                        if (snCode == "" || snCode.Length != 12)
                        {
                            snCode = "";
                            // The device id is read as little-endian, then used to find the module
                            // in the loaded configuration so its name can appear in the log
                            // message.
                            uint staticNodeId = SCADAParser.IndianTrans.LEToUInt(analysisLowerComputerMsg.IOInfoList[0].deviceId);
                            string nowModuleName = Program.configXml.FindIoModuleById(staticNodeId).basicInfo.deviceName;
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Attribute_6", nowModuleName));
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// 将版本信息转为字符串
    /// </summary>
    /// <param name="versionInfo"></param>
    /// <returns></returns>
    private string TransCouplerVersionInfoToHexString(byte[] versionInfo)
    {
        string strVersionInfo = "";
        // An empty array gives an empty string. A null array would throw when Length is read.
        if (versionInfo.Length == 0)
        {
            return "";
        }
        // Bytes are written last to first, each as two-digit lowercase hex, joined by dots: {0x01,
        // 0x02, 0x0A} gives 0a.02.01.
        for (int i = versionInfo.Length - 1; i >= 0; i--)
        {
            if (i == 0)
            {
                strVersionInfo += $"{versionInfo[i]:x2}";
            }
            else
            {
                strVersionInfo += $"{versionInfo[i]:x2}" + ".";
            }
        }
        return strVersionInfo;
    }
}
