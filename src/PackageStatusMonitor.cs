/*
 * Serves the web monitor page for couplers and the I/O modules under them, in both directions. On
 * a refresh it pulls the latest input and output images through AnalysisLowerComputerMsg and
 * copies them into the coupler object's upProcedureData and downProcedureData buffers. It then
 * cuts out each module's slice by offset and size, decodes every channel from the XML channel
 * configuration and the coupler's byteOrder, and formats the value in that channel's number
 * system. The result is a StatusData in statusDatas. On a write, SendDownDataToCoupler validates
 * the web value, patches the matching bytes of the coupler's output image and sends the whole
 * image; the outcome is left in popUpWindow. SetLowerComputerMsg must run before any refresh or
 * write. InitModulePublicInfo fills the static staticModuleInfoDic, which holds per-module and
 * per-channel number systems and which the refresh paths index directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCADAParser;
using IOConfigTool;
using IOConfigTool.util;
using IOConfigTool.common;
using CCWin.SkinClass;
using model = IOConfigTool.model;

/// <summary>
/// Instance state is the last result (statusDatas, popUpWindow) plus the channel source.
/// Number-system preferences live in the static dictionary, shared by every instance.
/// </summary>
public class PackageStatusMonitor
{
    /// <summary>
    /// Writes to the log file (WriteLogInfo) and to the web log bar (SetWebLogBarMsg).
    /// </summary>
    private WriteLog writeLog = new WriteLog();

    /// <summary>
    /// Each refresh replaces this with whatever analysisLowerComputerMsg.upLoadData holds, so the
    /// initial 1024-byte array is only a placeholder until the first refresh.
    /// </summary>
    public byte[] upLoadDataToWeb = new byte[1024];
    /// <summary>
    /// Replaced by analysisLowerComputerMsg.downLoadData in RefreshProcedureDataSendToWeb, the same
    /// way upLoadDataToWeb is.
    /// </summary>
    public byte[] downLoadDataToWeb = new byte[1024];
    /// <summary>
    /// Port passed to GetUpChannelData and GetDownChannelData when reading images. The same
    /// constant as modulePort, but kept as a separate field.
    /// </summary>
    private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;

    /// <summary>
    /// Null until SetLowerComputerMsg is called; every refresh and SendDownDataToCoupler
    /// dereference it.
    /// </summary>
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    /// <summary>
    /// Captures the reference held by Program.configXml when the object is built. Some lookups
    /// below still read Program.configXml directly, so the two differ only if Program.configXml is
    /// reassigned later.
    /// </summary>
    private ParseXML configXml = Program.configXml;
    public PackageConfigData packageConfigData;
    /// <summary>
    /// Port used by SetChannelData when SendDownDataToCoupler pushes the output image.
    /// </summary>
    private ushort modulePort = nsUdpComm.UdpComm.COUPLER_UDP_PORT;

    /// <summary>
    /// Every return path of SendDownDataToCoupler sets this to a status code plus a translated
    /// message for the front end.
    /// </summary>
    public model.PopUpWindowInfo popUpWindow;
    /// <summary>
    /// Scratch values that SendDownDataToCoupler fills before wrapping them into popUpWindow.
    /// </summary>
    private string statusCode;
    private string info;

    /// <summary>
    /// Last view built for the web. The second StatusData argument is "replacePart" after
    /// RefreshUpDataSendToWeb (input group only) and "replaceAll" after the other two builders.
    /// </summary>
    public model.monitor.StatusData statusDatas;

    /// <summary>
    /// Compared with channelInfo.downOrUp.ToString(), so the integer 0 means the module only has
    /// output channels, 1 only input channels, and 2 both.
    /// </summary>
    public const string onlyDownloadData = "0";
    public const string onlyUploadData = "1";
    public const string bothDownloadAndUploadData = "2";

    /// <summary>
    /// Keys of the channel groups stored per module in staticModuleInfoDic, and the type argument
    /// that selects a group in GetModulePublicInfo and SetModulePublicInfo.
    /// </summary>
    public const string CHANNEL_TYPE_UP = "UP";
    public const string CHANNEL_TYPE_DOWN = "DOWN";

    /// <summary>
    /// Keyed by coupler id. Each StaticModuleInfo holds publicModuleDic keyed by module id, in
    /// which the coupler is also registered under its own id, and each module keeps its DOWN/UP
    /// channel groups with a number system per channel.
    /// </summary>
    public static Dictionary<string, model.monitor.StaticModuleInfo> staticModuleInfoDic = new Dictionary<string, model.monitor.StaticModuleInfo>();

    /// <summary>
    /// Only stores the reference; the ref modifier lets no change flow back to the caller here.
    /// </summary>
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        analysisLowerComputerMsg = analysisLCMsg;
    }

    //刷新上传数据
    public int RefreshUpDataSendToWeb(string moduleName, string moduleMacAddr, string webModuleID, string ipAddr)
    {
        // Refreshes only the input side of one module. Returns -1 when the module cannot be
        // resolved, when the coupler's XML entry is missing, or when the module is download-only;
        // otherwise 1, with statusDatas set. The final lookup indexes staticModuleInfoDic
        // directly, so InitModulePublicInfo must already have registered both ids or a
        // KeyNotFoundException is thrown.
        string logInfo = string.Empty;                                      //日志信息数据
        List<model.monitor.ChannelInfo> channelInfos = new List<model.monitor.ChannelInfo>();    //下发前端通道信息数据
        List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();     //下发前端通道数据
        string curDigitalInputData = string.Empty;                          //二进制形式数字量入口数据
        string curDigitalOutputData = string.Empty;                         //二进制形式数字量出口数据
        string upOrDown = string.Empty;                               //当前模块数据上下传类型
        // Selects the UP group when looking up each channel's number system.
        string changeType = CHANNEL_TYPE_UP;                            //当前下发模块上行数据
        string moduleType;                                            //当前耦合器下挂模块类型
        // Placeholder only; each branch below replaces it with the coupler's or module's XML
        // channel info.
        ParseXML.IOModuleChannelInfo curIoModuleChannelInfo = new ParseXML.IOModuleChannelInfo();
        // Both objects are filled through ref by GetModuleByMacAndModuleIdFast, which matches the
        // MAC address and the web module id.
        ProjectStruc.IOModuleObject moduleObj = null;
        ProjectStruc.CouplerObject couplerObj = null;

        //解析获取到要下发的目标模块(1.若是耦合器则解析出来为扫描时候的defaultCouplerID;2.若是下挂模块则解析耦合器和模块ID)
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(moduleMacAddr, webModuleID, ref couplerObj, ref moduleObj) == -1)
        {
            // Logs with the name as the caller passed it, before it may be replaced by the module
            // label below.
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName));
            return -1;
        }
        // couplerIdx and moduleIdx are the two keys into staticModuleInfoDic used for the
        // number-system lookups.
        string couplerIdx = string.Empty, moduleIdx = string.Empty;
        // The request targets the coupler itself when the web id equals the coupler's own id.
        if (webModuleID == couplerObj.id && couplerObj != null)                 //当下发范围为BK1120耦合器自身数据时
        {
            // Both keys are the coupler id, because InitModulePublicInfo registers the coupler in
            // its own publicModuleDic under that id.
            couplerIdx = couplerObj.id;
            moduleIdx = couplerObj.id;
            // The coupler's XML description is found by the caller's device name, not through the
            // coupler object.
            ParseXML.CouplerInfo curCouplerInfo = Program.configXml.FindCouplerByDeviceName(moduleName);
            if(curCouplerInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName));
                return -1;
            }
            upOrDown = curCouplerInfo.channelInfo.downOrUp.ToString();
            // A download-only coupler has no input channels to show, so refreshing is refused with
            // -1.
            if (upOrDown == onlyDownloadData)
            {
                return -1;
            }
            // The coupler is decoded like a dynamic module by the shared branch further down.
            moduleType = "Coupler";
            curIoModuleChannelInfo = curCouplerInfo.channelInfo;
        }
        else                                                                        //当下发范围为下挂在BK1120耦合器的模块数据时
        {
            // Child module branch: the coupler id is still the outer key and the module id is the
            // inner key.
            couplerIdx = couplerObj.id;
            moduleIdx = moduleObj.id;
            // The XML lookup uses the module's configured label rather than the name sent by the
            // caller.
            moduleName = moduleObj.label;           
            ParseXML.IOModuleInfo curIoModuleInfo = configXml.FindIoModuleByDeviceName(moduleName);
            upOrDown = curIoModuleInfo.channelInfo.downOrUp.ToString();
            // Download-only modules have nothing to refresh on the input side.
            if (upOrDown == onlyDownloadData)
            {
                return -1;
            }
            // The XML moduleType picks the decoding branch below. Any type other than Digital,
            // Analog or Dynamic leaves channelData empty, and an empty InputChannel group is sent.
            moduleType = curIoModuleInfo.basicInfo.moduleType;
            curIoModuleChannelInfo = curIoModuleInfo.channelInfo;
        }

        //正则匹配(2021.12.02.将ip地址订阅换成端口订阅,所以主站上传IO模块数据当前的端口号均为50001,无需正则匹配获取)
        int upLen = analysisLowerComputerMsg.GetUpChannelData(ipAddr, port);
        // GetUpChannelData returns -1 on failure. The buffer reference is taken either way, but it
        // is copied into the coupler only when a length came back.
        upLoadDataToWeb = analysisLowerComputerMsg.upLoadData;
        //将上传数据存到耦合器对象
        if (couplerObj.upProcedureDataCount > 0 && upLen != -1)
        {
            // Copies the first upProcedureDataCount bytes into the coupler's input image. If the
            // read failed, the previous image stays and is decoded again, so the web shows the
            // last known values.
            Array.Copy(upLoadDataToWeb, couplerObj.upProcedureData, couplerObj.upProcedureDataCount);
        }

        // Digital modules are exposed as one character per bit, lowest bit first.
        if (moduleType == "Digital")                                                //当前模块类型为DI、DO模块
        {
            // Each byte becomes 8 characters in reversed binary. For example 0x05 gives
            // "00000101", which reverses to "10100000", so channel 0 and channel 2 read 1. Byte k
            // supplies channels 8k to 8k+7.
            for (int i = 0; i < moduleObj.upLoadDataSize; i++)
            {
                //最低位在最左边，左边字节低位
                curDigitalInputData += new string(Convert.ToString(couplerObj.upProcedureData[moduleObj.upLoadDataOffset + i].ToInt32(), 2).PadLeft(8, '0').ToCharArray().Reverse().ToArray());
            }
            //格式化DI数据
            channelData = FormatOneWebDigitalInputChannelData(curIoModuleChannelInfo, curDigitalInputData, couplerIdx, moduleIdx, changeType);
        }
        // Analog input: the module's slice is copied out so that each channel's byteOffset is
        // relative to the start of the module.
        if (moduleType == "Analog")                                                 //当前模块类型为AI、AO模块
        {
            // Length comes from the module object, not from the XML upChannelDataLen.
            byte[] upReadBuff = new byte[moduleObj.upLoadDataSize];
            Array.Copy(couplerObj.upProcedureData, moduleObj.upLoadDataOffset, upReadBuff, 0, moduleObj.upLoadDataSize);
            //格式化Analog数据
            channelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.upChannelInfoList, couplerObj.byteOrder, upReadBuff, couplerIdx, moduleIdx, changeType);
        }
        // The coupler's own channels and dynamically configured modules share one decoder driven
        // by the XML channel list.
        if (moduleType == "Dynamic" || moduleType == "Coupler")                     //当前模块类型为动态配置模块或动态配置的耦合器
        {
            // The buffer is sized by the XML length while the copy below uses the object's size,
            // so upLoadDataSize must not exceed upChannelDataLen; any shortfall leaves trailing
            // zeros.
            byte[] upReadBuff = new byte[curIoModuleChannelInfo.upChannelDataLen];
            //格式化动态配置模块数据
            //先判断是否为耦合器自身模块
            if (moduleType == "Coupler")
            {
                // The coupler's own data sits at the coupler's upLoadDataOffset inside its image.
                Array.Copy(couplerObj.upProcedureData, couplerObj.upLoadDataOffset, upReadBuff, 0, couplerObj.upLoadDataSize);
            }
            else
            {
                //动态通道配置模块的整体数据偏移量
                Array.Copy(couplerObj.upProcedureData, moduleObj.upLoadDataOffset, upReadBuff, 0, moduleObj.upLoadDataSize);
            }


            // Decodes each channel at its byteOffset and dataLen with the coupler's byteOrder; see
            // FormatOneWebDynamicChannelData.
            channelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.upChannelInfoList, couplerObj.byteOrder, upReadBuff, couplerIdx, moduleIdx,changeType);
        }
        //设置上行通道数据
        channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
        //获取当前模块数据(BIN,DEC,HEX)的数值类型
        string currentModuleNumberSystemAll = staticModuleInfoDic[couplerIdx].publicModuleDic[moduleIdx].moduleNumberSystem;
        // "replacePart" because only the input group was rebuilt here.
        statusDatas = new model.monitor.StatusData("StatusData", "replacePart", currentModuleNumberSystemAll, channelInfos);

        // 1 signals a live refresh; GetDefaultProcedureData returns 0 for a zero-filled view.
        return 1;
    }

    /// <summary>
    /// Sets bit position in data when value is 1 and clears it for any other value. Example: data
    /// 0b00000100, position 1, value 1 gives 0b00000110; position 2, value 0 gives 0. Positions 8
    /// to 31 leave the byte unchanged, because the shifted mask truncates to 0x00 for the set and
    /// 0xFF for the clear.
    /// </summary>
    private void SetBinBit(ref byte data, int position, int value)
    {
        if (value == 1)
        {
            data |= (byte)(1 << position);
        }
        else
        {
            data &= (byte)~(1 << position);
        }
    }

    //发送动态配置模块下传数据到耦合器
    //用于中间下传参数的校验和下传以及限值的获取引用
    private void SendDynamicModuleDownDataToCoupler(string moduleType, string channelData, string channelId, ref ProjectStruc.CouplerObject couplerObj,ref ProjectStruc.IOModuleObject IoModuleObject, ParseXML.IOModuleChannelInfo channelInfo)
    {
        // channelId is 1-based as sent by the web; "0" or an id beyond downChannelInfoList throws
        // an ArgumentOutOfRangeException.
        int tmpChannelId = channelId.ToInt32() - 1;
        ParseXML.ChannelInfoObject curChannelInfoObj = channelInfo.downChannelInfoList[tmpChannelId];
        // Working copy of the channel's bytes, dataLen long.
        byte[] downOneChannel = new byte[curChannelInfoObj.dataLen];
        if (moduleType == "Coupler")
        {
            // The current bytes are read first so that a BOOL channel changes only its own bit and
            // keeps the other bits of a shared byte. The coupler uses downLoadDataOffset from the
            // coupler object.
            Array.Copy(couplerObj.downProcedureData, (couplerObj.downLoadDataOffset + curChannelInfoObj.byteOffset),
                downOneChannel, 0, curChannelInfoObj.dataLen);
        }
        else
        {
            // A child module's channel position is the module's downLoadDataOffset plus the
            // channel's byteOffset, both inside the coupler's output image.
            Array.Copy(couplerObj.downProcedureData, (IoModuleObject.downLoadDataOffset + curChannelInfoObj.byteOffset),
          downOneChannel, 0, curChannelInfoObj.dataLen);
        }
  
        // Multi-byte channels are encoded from the decimal text. byteOrder 0 takes the LE routines
        // and any other value the BE ones. A dataType starting with "INT" is parsed signed,
        // otherwise unsigned.
        if (curChannelInfoObj.dataLen > 1)
        {
            if (couplerObj.byteOrder == 0)
            {
                // Only lengths 4 and 2 are encoded; any other multi-byte length leaves the copied
                // bytes unchanged and writes them back as they were.
                if (curChannelInfoObj.dataLen == 4)
                {
                    if (curChannelInfoObj.dataType.StartsWith("INT"))
                    {
                        // Int32.Parse throws a FormatException or OverflowException on text it
                        // cannot fit; CheckParamValid has already range-checked the value in
                        // SendDownDataToCoupler.
                        IndianTrans.IntToLE(Int32.Parse(channelData), downOneChannel);
                    }
                    else
                    {
                        IndianTrans.UIntToLE(UInt32.Parse(channelData), downOneChannel);
                    }
                }
                    
                if (curChannelInfoObj.dataLen == 2)
                {
                    if (curChannelInfoObj.dataType.StartsWith("INT"))
                    {
                        IndianTrans.ShortToLE(Int16.Parse(channelData), downOneChannel);
                    }
                    else
                    {
                        IndianTrans.UShortToLE(UInt16.Parse(channelData), downOneChannel);
                    }
                }  
            }
            else
            {
                // Big-endian branch mirrors the little-endian one with the BE routines.
                if (curChannelInfoObj.dataLen == 4)     //大端
                {
                    if (curChannelInfoObj.dataType.StartsWith("INT"))
                    {
                        IndianTrans.IntToBE(Int32.Parse(channelData), downOneChannel);
                    }
                    else
                    {
                        IndianTrans.UIntToBE(UInt32.Parse(channelData), downOneChannel);
                    }
                }
                if (curChannelInfoObj.dataLen == 2)
                {
                    if (curChannelInfoObj.dataType.StartsWith("INT"))
                    {
                        IndianTrans.ShortToBE(Int16.Parse(channelData), downOneChannel);
                    }
                    else
                    {
                        IndianTrans.UShortToBE(UInt16.Parse(channelData), downOneChannel);
                    }
                }
            }
        }
        else
        {
            // Single-byte channel: BOOL updates the bit at bitOffset and keeps the other bits read
            // above; other types replace the whole byte.
            if (curChannelInfoObj.dataType == "BOOL")
            {
                SetBinBit(ref downOneChannel[0],curChannelInfoObj.bitOffset, channelData.ToInt32());
            }
            else
            {
                if (curChannelInfoObj.dataType.StartsWith("INT"))
                {
                    // The cast keeps the low 8 bits, so "-1" is stored as 0xFF.
                    downOneChannel[0] = (byte)(int.Parse(channelData));
                }
                else
                {
                    // uint.Parse rejects a minus sign; values above 255 are truncated by the cast,
                    // for example 300 becomes 44, so CheckParamValid's range check matters.
                    downOneChannel[0] = (byte)(uint.Parse(channelData));
                }
            }
        }

        // Writes the patched bytes back to the same position, changing
        // couplerObj.downProcedureData in place. Nothing is sent here; SendDownDataToCoupler sends
        // the whole image afterwards.
        if (moduleType == "Coupler")
        {
            Array.Copy(downOneChannel, 0, couplerObj.downProcedureData, (couplerObj.downLoadDataOffset + curChannelInfoObj.byteOffset), curChannelInfoObj.dataLen);
        }
        else
        {
            Array.Copy(downOneChannel, 0, couplerObj.downProcedureData, (IoModuleObject.downLoadDataOffset + curChannelInfoObj.byteOffset), curChannelInfoObj.dataLen);
        }
    }


    //发送配置下行数据到耦合器
    public void SendDownDataToCoupler(Newtonsoft.Json.Linq.JObject dataObj)
    {
        // Order of steps: offline check, deserialize, resolve the module, pick the channel config,
        // check the number-system format, convert to decimal, range-check, patch the output image,
        // then send the full image. Every rejection happens before the patch, so a rejected value
        // leaves the image untouched. A failed send leaves the patched value in the image.
        string logInfo = string.Empty;                                      //日志信息数据
        string logType = "Info";

        // Nothing is parsed or changed while no device is connected.
        if (Program.SysIsOnline == false)
        {
            //无法设置，未连接设备
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_2");
            writeLog.WriteLogInfo(info);
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
            return;
        }
        //获取下传前端数据
        model.monitor.WebCmdReceiveStatusData channelData = Newtonsoft.Json.JsonConvert.DeserializeObject<model.monitor.WebCmdReceiveStatusData>(dataObj["data"].ToString());
        string downData = channelData.channelData.data;                                 //下传的前端数据
        string channelId = channelData.channelData.id;                                  //下传前端数据所属通道ID
        string moduleName = channelData.label;                                          //下传前端数据所属模块名称
        string moduleID = channelData.id;                                               //下传前端数据所属模块ID
        string moduleMacAddr = channelData.macAddr;                                     //解析MAC地址

        ProjectStruc.IOModuleObject moduleObj = null;
        ProjectStruc.CouplerObject couplerObj = null;

        //解析获取到要下发的目标模块
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(moduleMacAddr, moduleID, ref couplerObj, ref moduleObj) == -1)
        {
            // An unresolved module stops the write with an OperateFailed pop-up and a log entry.
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName);
            logInfo = info;
            writeLog.WriteLogInfo(logInfo);
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
            return;
        }

        string moduleType = string.Empty;                                               //设置下行模块类型数据
        ParseXML.IOModuleChannelInfo channelInfo = new ParseXML.IOModuleChannelInfo();

        // Coupler detection here goes by id shape: exactly two '*' parts with "1" second. "3*1"
        // targets the coupler; "3*1*2" has three parts and is treated as a child module.
        if (couplerObj != null && moduleID.Split('*').Length == 2 && moduleID.Split('*')[1] == "1")             //当下发范围为BK1120耦合器自身数据时
        {

            ParseXML.CouplerInfo curCouplerInfo = Program.configXml.FindCouplerByDeviceName(moduleName);
            if (curCouplerInfo == null)
            {
                // Missing coupler XML entry: reported the same way as an unresolved module.
                info = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName);
                logInfo = info;
                writeLog.WriteLogInfo(logInfo);
                statusCode = "OperateFailed";                
                popUpWindow = new model.PopUpWindowInfo(statusCode, info);
                return;
            }
            moduleType = "Coupler";
            channelInfo = curCouplerInfo.channelInfo;
        }
        else                        //当下发范围为下挂在耦合器下的普通模块数据时
        {
            // For child modules the type and channel info come from the XML data attached to the
            // module object, not from a fresh lookup by name.
            moduleType = moduleObj.xmlIOInfo.basicInfo.moduleType;
            channelInfo = moduleObj.xmlIOInfo.channelInfo;
        }
     

        // Channel configuration for the 1-based channelId. It supplies the name, dataType and
        // limits used by every check below, even for Digital and Analog modules.
        ParseXML.ChannelInfoObject curChannelInfoObj = channelInfo.downChannelInfoList[channelId.ToInt32() - 1];
        //独立校验数据
        if (!NumberConvert.IsValid(channelData.channelData.numberSystem, downData))
        {
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_3", curChannelInfoObj.name, NumberConvert.FormBase(channelData.channelData.numberSystem).ToString());
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        //转换为十进制后校验数据
        if (channelData.channelData.numberSystem != "Decimal")
        {
            // Non-decimal input is converted by DataTypeJudge according to the channel's dataType.
            // A value that cannot be represented is reported with the channel's min and max.
            model.NumberSystemInfo numberSystemInfo = new model.NumberSystemInfo();
            if (!NumberConvert.DataTypeJudge(curChannelInfoObj.dataType, channelData.channelData.numberSystem, downData, ref numberSystemInfo))
            {
                statusCode = "OperateFailed";
                info = TranslationManagerUtil.GenerateLog("SetIOConfig_8", curChannelInfoObj.name, curChannelInfoObj.minValue, curChannelInfoObj.maxValue);
                popUpWindow = new model.PopUpWindowInfo(statusCode, info);
                writeLog.SetWebLogBarMsg("Error", info);
                return;
            }
            // From here on downData is always decimal text, which is what CheckParamValid and the
            // encoders expect.
            downData = numberSystemInfo.decimalNum;
        }

        //校验数据
        if (!CheckParamValid(downData, curChannelInfoObj))
        {
            // Out-of-range or malformed values stop here with the configured limits in the
            // message.
            statusCode = "OperateFailed";
            info = TranslationManagerUtil.GenerateLog("SetIOConfig_8", curChannelInfoObj.name, curChannelInfoObj.minValue, curChannelInfoObj.maxValue);
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
            writeLog.SetWebLogBarMsg("Error", info);
            return;
        }
        // Digital output: channels are packed 8 per byte, lowest bit first, matching the bit order
        // used when reading.
        if (moduleType == "Digital")                                                    //当前模块类型为DI、DO模块
        {
            // Example: channel 10 gives byte (10-1)/8 = 1 and bit (10-1)%8 = 1 within the module's
            // output region.
            int byteRegion = (channelId.ToInt32() - 1) / 8;
            int bitRegion = (channelId.ToInt32() - 1) % 8;
   
            byte curValue = couplerObj.downProcedureData[(moduleObj.downLoadDataOffset) + byteRegion];
            SetBinBit(ref curValue, bitRegion, downData.ToInt32());
            couplerObj.downProcedureData[(moduleObj.downLoadDataOffset) + byteRegion] = curValue;
        }
        if (moduleType == "Analog")
        {
            // Analog output always uses 2 bytes per channel at (n-1)*2, ignoring the channel's
            // byteOffset and dataLen. Example: channel 3 is at offset 4.
            int offset = (channelId.ToInt32() - 1) * 2;
            byte[] ch = new byte[2];
            Array.Copy(couplerObj.downProcedureData, (moduleObj.downLoadDataOffset + offset), ch, 0, 2);
            // byteOrder 0 puts the low byte first. Example: 1000 (0x03E8) is stored as E8 03.
            if (couplerObj.byteOrder == 0)
            {
                for (int i = 0; i < 2; i++)
                {
                    ch[i] = (byte)((downData.ToInt32() >> (8 * i)) & 0xFF);
                }
            }
            else
            {
                // Any other byteOrder stores the high byte first: 1000 becomes 03 E8. In both
                // orders only the low 16 bits are kept, so -1 becomes FF FF.
                int j = 0;
                for (int i = 1; i >= 0; i--)
                {
                    ch[i] = (byte)((downData.ToInt32() >> (8 * j)) & 0xFF);
                    j++;
                }
            }
            Array.Copy(ch, 0, couplerObj.downProcedureData, (moduleObj.downLoadDataOffset + offset), 2);
        }
        // Dynamic modules and the coupler itself are encoded from their XML channel layout.
        if (moduleType == "Dynamic" || moduleType == "Coupler")
        {
            SendDynamicModuleDownDataToCoupler(moduleType, downData, channelId, ref couplerObj, ref moduleObj, channelInfo);
        }
        //下发数据
        int retValue = analysisLowerComputerMsg.SetChannelData(couplerObj.ip, modulePort, couplerObj.downProcedureData, couplerObj.downProcedureDataCount);

        // Address text for the log only: the coupler IP over Ethernet, otherwise
        // PublicPrarm.comName.
        string ip = string.Empty;

        if (PublicPrarm.communicateType == CommunicateType.Ethernet)
        {
            ip = couplerObj.ip;
        }
        else
        {
            ip = PublicPrarm.comName;
        }
        // A negative return from SetChannelData counts as a failed send. The log quotes
        // channelData.channelData.value as received, not the converted downData.
        if (retValue < 0)
        {
            statusCode = "OperateFailed";
            logType = "Error";
            info = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_4");
            logInfo = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_5", ip, moduleName, channelData.channelData.value);
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
        }
        else
        {
            statusCode = "OperateSuccessed";
            logType = "Info";
            info = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_6");
            logInfo = TranslationManagerUtil.GenerateLog("SetMonitorPrarm_7", ip, moduleName, channelData.channelData.value);
            popUpWindow = new model.PopUpWindowInfo(statusCode, info);
        }
        // Both outcomes go to the web log bar and to the log file.
        writeLog.SetWebLogBarMsg(logType, logInfo);
        writeLog.WriteLogInfo(logInfo);
    }


    //下传参数有效性判断
    public bool CheckParamValid(string paraValue, ParseXML.ChannelInfoObject channelInfo)
    {
        //输入的值为小数和字符串也是非法值
        if (channelInfo.dataType.StartsWith("UINT"))
        {
            // UINT types: a decimal point or minus sign is rejected up front. The value is parsed
            // as UInt64, so text such as "5000000000" compares as larger than a 32-bit max instead
            // of overflowing.
            if (paraValue.Contains(".") || paraValue.Contains("-"))
            {
                return false;
            }

            // Limits come from the channel configuration and are converted to UInt32 for
            // comparison.
            UInt32 maxValue = Convert.ToUInt32(channelInfo.maxValue);
            UInt32 minValue = Convert.ToUInt32(channelInfo.minValue);
            UInt64 checkValue = Convert.ToUInt64(paraValue);

            if (checkValue < minValue || checkValue > maxValue)
            {
                return false;
            }
        }
        else if (channelInfo.dataType.StartsWith("INT"))
        {
            // INT types: the value is parsed as Int64 and compared with the Int32 limits, so a
            // value beyond the 32-bit range is rejected by the comparison rather than wrapping.
            Int32 maxValue = Convert.ToInt32(channelInfo.maxValue);
            Int32 minValue = Convert.ToInt32(channelInfo.minValue);
            Int64 checkValue = Convert.ToInt64(paraValue);

            if (checkValue < minValue || checkValue > maxValue)
            {
                return false;
            }
        }
        else if (channelInfo.dataType.StartsWith("BYTE"))
        {
            // BYTE types: same checks as UINT, but the value is parsed straight into UInt32.
            if (paraValue.Contains(".") || paraValue.Contains("-"))
            {
                return false;
            }

            UInt32 maxValue = Convert.ToUInt32(channelInfo.maxValue);
            UInt32 minValue = Convert.ToUInt32(channelInfo.minValue);
            UInt32 checkValue = Convert.ToUInt32(paraValue);

            if (checkValue < minValue || checkValue > maxValue)
            {
                return false;
            }
        }
        else if (channelInfo.dataType.StartsWith("BOOL"))
        {
            // BOOL accepts exactly "0" or "1"; text such as "01" or "true" is rejected.
            if (paraValue != "0" && paraValue != "1")
            {
                return false;
            }
        }
        // A dataType matching none of the four prefixes passes without any check.
        return true;
    }




    //格式化数字输入模块前端数据
    private List<model.monitor.ChannelData> FormatOneWebDigitalInputChannelData(ParseXML.IOModuleChannelInfo channelInfo, string data, string couplerIdx, string moduleIdx, string type)
    {
        // Builds one web entry per input channel from a bit string in which character i is channel
        // i.
        List<model.monitor.ChannelData> channelInfoList = new List<model.monitor.ChannelData>();

        for (int i = 0; i < channelInfo.upChannelInfoList.Count; i++)
        {
            model.NumberSystemInfo tmpNumberSystemInfo = new model.NumberSystemInfo();

            //解析数据
            ParseXML.ChannelInfoObject curChannelInfoObj = channelInfo.upChannelInfoList[i];
            // data must have at least as many characters as there are channels, or the index
            // throws. Each byte read from the image supplies 8 characters.
            NumberConvert.DataTypeJudge(curChannelInfoObj.dataType, data[i].ToString(), ref tmpNumberSystemInfo);
           
            //获取当前进制:BIN,DEC,HEX
            string curNumberSystem = GetModulePublicInfo(couplerIdx, moduleIdx, i, type);
            //根据当前模块数据(BIN,DEC,HEX)显示类型获取要显示的数值
            string webData = ChannelDataToWeb(curNumberSystem, tmpNumberSystemInfo);

            channelInfoList.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                curChannelInfoObj.dataType, webData, curNumberSystem));

        }
        return channelInfoList;
    }

    //格式化数字输出模块前端数据
    private List<model.monitor.ChannelData> FormatOneWebDigitalOutputChannelData(ParseXML.IOModuleChannelInfo channelInfo, string data, string couplerIdx, string moduleIdx, string type)
    {
        // Same as the input formatter but over downChannelInfoList, with the number system taken
        // from the DOWN group selected by type.
        List<model.monitor.ChannelData> channelInfoList = new List<model.monitor.ChannelData>();

        for (int i = 0; i < channelInfo.downChannelInfoList.Count; i++)
        {
            model.NumberSystemInfo tmpNumberSystemInfo = new model.NumberSystemInfo();

            ParseXML.ChannelInfoObject curChannelInfoObj = channelInfo.downChannelInfoList[i];
            NumberConvert.DataTypeJudge(curChannelInfoObj.dataType, data[i].ToString(), ref tmpNumberSystemInfo);
            string curNumberSystem = GetModulePublicInfo(couplerIdx, moduleIdx, i, type);
            string webData = ChannelDataToWeb(curNumberSystem, tmpNumberSystemInfo);
            channelInfoList.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                    curChannelInfoObj.dataType, webData, curNumberSystem));
        }
        return channelInfoList;
    }


    //格式化AI、AO、Dynamic等模块前端数据
    private List<model.monitor.ChannelData> FormatOneWebDynamicChannelData(List<ParseXML.ChannelInfoObject> xmlChannelInfoList, int byteOrder,
        byte[] data, string couplerIdx, string moduleIdx, string type)
    {
        // Decodes each channel from a module-relative byte buffer using the channel's byteOffset
        // and dataLen, in the reverse of SendDynamicModuleDownDataToCoupler. Each value is then
        // formatted in the channel's chosen number system.
        List<model.monitor.ChannelData> channelInfoList = new List<model.monitor.ChannelData>();
        for (int i = 0; i < xmlChannelInfoList.Count; i++)
        {
            model.NumberSystemInfo tmpNumberSystemInfo = new model.NumberSystemInfo();
            ParseXML.ChannelInfoObject curChannelInfoObj = xmlChannelInfoList[i];
            string curChannelData = string.Empty;
            // byteOffset + dataLen must fit inside data, or Array.Copy throws.
            byte[] buff = new byte[curChannelInfoObj.dataLen];
            //获取当前通道数据
            Array.Copy(data, curChannelInfoObj.byteOffset, buff, 0, curChannelInfoObj.dataLen);
            //数据按高低端转换
            if (curChannelInfoObj.dataLen > 1)
            {
                // byteOrder 0 selects the LE decoders, any other value the BE ones; "INT" prefixes
                // decode signed, others unsigned.
                if (byteOrder == 0)
                {
                    if (curChannelInfoObj.dataLen == 4)
                    {
                        if (curChannelInfoObj.dataType.StartsWith("INT"))
                        {
                            curChannelData = IndianTrans.LEToInt(buff).ToString();
                        }
                        else
                        {
                            curChannelData = IndianTrans.LEToUInt(buff).ToString();
                        }     
                    }
                    if (curChannelInfoObj.dataLen == 2)
                    {
                        if (curChannelInfoObj.dataType.StartsWith("INT"))
                        {
                            curChannelData = IndianTrans.LEToShort(buff).ToString();
                        }
                        else
                        {
                            curChannelData = IndianTrans.LEToUShort(buff).ToString();
                        }
                    }
                }
                else   //大端
                {
                    if (curChannelInfoObj.dataLen == 4)
                    {
                        if (curChannelInfoObj.dataType.StartsWith("INT"))
                        {
                            curChannelData = IndianTrans.BEToInt(buff).ToString();
                        }
                        else
                        {
                            curChannelData = IndianTrans.BEToUInt(buff).ToString();
                        }
                    }
                    if (curChannelInfoObj.dataLen == 2)
                    {
                        if (curChannelInfoObj.dataType.StartsWith("INT"))
                        {
                            curChannelData = IndianTrans.BEToShort(buff).ToString();
                        }
                        else
                        {
                            curChannelData = IndianTrans.BEToUShort(buff).ToString();
                        }
                    }
                }
            }
            else
            {
                if (curChannelInfoObj.dataType == "BOOL")
                {
                    // BOOL takes one bit. Example: buff[0] = 0x0A with bitOffset 3 gives (0x0A >>
                    // 3) & 1 = 1.
                    curChannelData = ((buff[0] >> curChannelInfoObj.bitOffset) & 1).ToString();
                }
                else
                {
                    if (curChannelInfoObj.dataType.StartsWith("INT"))
                    {
                        // Single-byte values are widened without sign extension in both branches,
                        // so 0xFF is shown as 255.
                        int tmp_1 = buff[0];
                        curChannelData = tmp_1.ToString();
                    }
                    else
                    {
                        uint tmp_2 = buff[0];
                        curChannelData = tmp_2.ToString();
                    }            
                }
            }
            //根据数据类型格式转换
            NumberConvert.DataTypeJudge(curChannelInfoObj.dataType, curChannelData, ref tmpNumberSystemInfo);
            //获取当前进制:BIN,DEC,HEX
            string curNumberSystem = GetModulePublicInfo(couplerIdx, moduleIdx, i, type);
            //根据当前模块数据(BIN,DEC,HEX)显示类型获取要显示的数值
            string webData = ChannelDataToWeb(curNumberSystem, tmpNumberSystemInfo);

            channelInfoList.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                curChannelInfoObj.dataType, webData, curNumberSystem));
        }
        return channelInfoList;
    }


    /// <summary>
    /// Builds a full "replaceAll" view with every channel at zero for a module that could not be
    /// read live, using XML only. Returns 0 on success and -1 when the XML entry is missing. Used
    /// as the fallback of RefreshProcedureDataSendToWeb.
    /// </summary>
    private int GetDefaultProcedureData(string moduleName, string webModuleID, int byteOrder)
    {

        string logInfo = string.Empty;                                                      //日志信息数据
        List<model.monitor.ChannelInfo> channelInfos = new List<model.monitor.ChannelInfo>();    //下发前端数据
        string curDigitalInputData = string.Empty, curDigitalOutputData = string.Empty;     //二进制形式要数字量入口数据和出口数据
        string moduleShowType = string.Empty;
        // The name is mapped through FormatModuleName before any XML lookup.
        moduleName = FormatModuleName(moduleName);
        string upOrDown = string.Empty;
        string moduleType = string.Empty;
        ParseXML.IOModuleChannelInfo channelInfo = null;

        string[] parseModuleId = webModuleID.Split('*');
        string parseCouplerId = string.Empty;
        string parseModuleIdx = string.Empty;

        // The ids are derived from the id text, because no coupler object is available here. "a*1"
        // is the coupler, with both keys equal to the whole id.
        if (parseModuleId.Length == 2 && parseModuleId[1] == "1")       //当下发范围为BK1120耦合器自身数据时
        {
            parseCouplerId = webModuleID;
            parseModuleIdx = webModuleID;
            ParseXML.CouplerInfo curCouplerInfo = configXml.FindCouplerByDeviceName(moduleName);
            if (curCouplerInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Warn_7", moduleName));
                return -1;
            }
            upOrDown = curCouplerInfo.channelInfo.downOrUp.ToString();
            moduleType = "Coupler";
            channelInfo = curCouplerInfo.channelInfo;
        }
        else        //当下发范围为下挂在BK1120耦合器的模块数据时
        {
            // For a child module the coupler key is the first two '*' parts. Example: "3*1*2"
            // gives coupler key "3*1" and module key "3*1*2".
            parseCouplerId = parseModuleId[0] + "*" + parseModuleId[1];
            parseModuleIdx = webModuleID;
            ParseXML.IOModuleInfo curIoModuleInfo = configXml.FindIoModuleByDeviceName(moduleName);
            if (curIoModuleInfo == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("PrarmConfig_2", moduleName));
                return -1;
            }

            upOrDown = curIoModuleInfo.channelInfo.downOrUp.ToString();
            moduleType = curIoModuleInfo.basicInfo.moduleType;
            channelInfo = curIoModuleInfo.channelInfo;

            if (moduleType == "Analog")
            {
                // Show type is read only for analog modules; it picks the output widget further
                // down.
                moduleShowType = curIoModuleInfo.basicInfo.ioModuleShowType;
            }
        }

        if (moduleType == "Digital")                                                    //当前模块类型为DI、DO模块
        {
            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
                // One "0" per input channel, so every channel displays zero.
                for (int i = 0; i < channelInfo.upChannelInfoList.Count; i++)
                {
                    //最低位在最左边，左边字节低位
                    curDigitalInputData += "0";
                }
                //格式化DI数据
                channelData = FormatOneWebDigitalInputChannelData(channelInfo, curDigitalInputData, parseCouplerId, parseModuleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            // Output side for modules marked download-only or both; "BoolDropBox" labels the
            // output group.
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
                for (int i = 0; i < channelInfo.downChannelInfoList.Count; i++)
                {
                    //最低位在最左边，左边字节低位
                    curDigitalOutputData += "0";
                }
                //格式化DO数据
                channelData = FormatOneWebDigitalOutputChannelData(channelInfo, curDigitalOutputData, parseCouplerId, parseModuleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("BoolDropBox", channelData));
            }
        }
        if (moduleType == "Analog")                                                 //当前模块类型为AI、AO模块
        {
            // Zero-filled buffers of the XML lengths are decoded, so every analog channel shows 0
            // in its current number system.
            int upDataLen = channelInfo.upChannelDataLen;
            int downDataLen = channelInfo.downChannelDataLen;

            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
                byte[] curReadBuff = new byte[upDataLen];
                //格式化Analog数据
                channelData = FormatOneWebDynamicChannelData(channelInfo.upChannelInfoList, byteOrder, curReadBuff, parseCouplerId, parseModuleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
                byte[] curReadBuff = new byte[downDataLen];
                //格式化Analog数据
                channelData = FormatOneWebDynamicChannelData(channelInfo.downChannelInfoList, byteOrder, curReadBuff, parseCouplerId, parseModuleIdx, changeType);
                // "AnalogOutputElec" selects "TwoByteElecBox"; "AnalogOutputVolt" and any other
                // show type select "TwoByteVoltBox".
                if (moduleShowType == "AnalogOutputElec")
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteElecBox", channelData));
                }
                else if (moduleShowType == "AnalogOutputVolt")
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteVoltBox", channelData));
                }
                else
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteVoltBox", channelData));
                }
            }
        }
        // Dynamic modules and the coupler get an "InputChannel" group and a "DynamicChannel"
        // group, decoded from zeroed buffers.
        if (moduleType == "Dynamic" || moduleType == "Coupler")  //当前模块类型为动态配置模块、动态配置的耦合器
        {     
            List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                byte[] curReadBuff = new byte[channelInfo.upChannelDataLen];
                channelData = FormatOneWebDynamicChannelData(channelInfo.upChannelInfoList, byteOrder, curReadBuff, parseCouplerId, parseModuleIdx, changeType);
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                byte[] curReadBuff = new byte[channelInfo.downChannelDataLen];
                List<model.monitor.ChannelData> tmpChannelData = FormatOneWebDynamicChannelData(channelInfo.downChannelInfoList, byteOrder, curReadBuff, parseCouplerId, parseModuleIdx, changeType );
                channelInfos.Add(new model.monitor.ChannelInfo("DynamicChannel", tmpChannelData));
            }
        }

        string currentModuleNumberSystemAll = string.Empty;
        // Unlike the live refresh paths, this falls back to "Decimal" when the coupler or module
        // is not registered, so it works before InitModulePublicInfo has run.
        if (staticModuleInfoDic.Count > 0 && staticModuleInfoDic.ContainsKey(parseCouplerId))
        {
            if (staticModuleInfoDic[parseCouplerId].publicModuleDic.ContainsKey(parseModuleIdx))
            {
                currentModuleNumberSystemAll = staticModuleInfoDic[parseCouplerId].publicModuleDic[parseModuleIdx].moduleNumberSystem;
            }
            else
            {
                currentModuleNumberSystemAll = "Decimal";
            }
        }
        else
        {
            currentModuleNumberSystemAll = "Decimal";
        }
        statusDatas = new model.monitor.StatusData("StatusData", "replaceAll", currentModuleNumberSystemAll, channelInfos);
        // 0 distinguishes this zero-filled view from a live refresh, which returns 1.
        return 0;
    }
    //刷新上传数据
    public int RefreshProcedureDataSendToWeb(string moduleName, string moduleMacAddr, string webModuleID, string ipAddr)
    {
        // Full live refresh of one module: reads both images, stores them in the coupler object,
        // and decodes input and output groups according to downOrUp. Returns 1, or the result of
        // GetDefaultProcedureData when the module cannot be resolved. Like RefreshUpDataSendToWeb,
        // it indexes staticModuleInfoDic directly at the end.
        string moduleShowType = string.Empty;
        List<model.monitor.ChannelInfo> channelInfos = new List<model.monitor.ChannelInfo>();    //下发前端数据
        string curDigitalInputData = string.Empty, curDigitalOutputData = string.Empty;     //二进制形式要数字量入口数据和出口数据
        string moduleType = string.Empty;                                                   //设置下行模块类型数据
        string upOrDown = string.Empty;
        ParseXML.IOModuleChannelInfo curIoModuleChannelInfo = new ParseXML.IOModuleChannelInfo();
        ProjectStruc.IOModuleObject moduleObj = null;
        ProjectStruc.CouplerObject couplerObj = null;
        string couplerIdx = string.Empty, moduleIdx = string.Empty;



        //解析获取到要下发的目标模块
        if (Program.getPackageConfigData.GetModuleByMacAndModuleIdFast(moduleMacAddr, webModuleID, ref couplerObj, ref moduleObj) == -1)
        {
            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName));
            // Falls back to a zero-filled view with little-endian decoding (0 or -1 returned).
            return GetDefaultProcedureData(moduleName, webModuleID, 0);
        }

        // Same coupler test as RefreshUpDataSendToWeb: the web id equals the coupler's own id.
        if (webModuleID == couplerObj.id && couplerObj != null)             //当下发范围为BK1120耦合器自身数据时
        {
            
            couplerIdx = couplerObj.id;
            moduleIdx = couplerObj.id;
            ParseXML.CouplerInfo curCouplerInfo = Program.configXml.FindCouplerByDeviceName(moduleName);
            if (curCouplerInfo == null)
            {
                // A missing coupler XML entry returns -1 without a fallback view.
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Warn_7", moduleName));
                return -1;
            }
            moduleType = "Coupler";
            upOrDown = curCouplerInfo.channelInfo.downOrUp.ToString();
            curIoModuleChannelInfo = curCouplerInfo.channelInfo;

        }
        else                    //当下发范围为下挂在耦合器下的普通模块数据时
        {
            // Resolution can succeed with no module object; that case also falls back to the
            // zero-filled view.
            if (moduleObj == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SetMonitorPrarm_2", moduleName));
                return GetDefaultProcedureData(moduleName, webModuleID, 0);
            }
            couplerIdx = couplerObj.id;
            moduleIdx = moduleObj.id;
            // The module label is used for the XML lookup, as in RefreshUpDataSendToWeb.
            moduleName = moduleObj.label;
            ParseXML.IOModuleInfo curIoModuleInfo = configXml.FindIoModuleByDeviceName(moduleName);
            upOrDown = curIoModuleInfo.channelInfo.downOrUp.ToString();
            moduleType = curIoModuleInfo.basicInfo.moduleType;
            curIoModuleChannelInfo = curIoModuleInfo.channelInfo;

            if (moduleType == "Analog")
            {
                moduleShowType = curIoModuleInfo.basicInfo.ioModuleShowType;
            }
        }

        //正则匹配(2021.12.02.将ip地址订阅换成端口订阅,所以主站上传IO模块数据当前的端口号均为50001,无需正则匹配获取
        int upLen = analysisLowerComputerMsg.GetUpChannelData(ipAddr, port);
        upLoadDataToWeb = analysisLowerComputerMsg.upLoadData;
        // The output image is read from the same port as the input image.
        int downLen = analysisLowerComputerMsg.GetDownChannelData(ipAddr, port);
        downLoadDataToWeb = analysisLowerComputerMsg.downLoadData;



        //将上传数据存到耦合器对象
        if (couplerObj.upProcedureDataCount > 0 && upLen != -1)
        {
            // Each image is copied into the coupler object only when its read succeeded and the
            // coupler expects data. Otherwise the last stored image is shown again.
            Array.Copy(upLoadDataToWeb, couplerObj.upProcedureData, couplerObj.upProcedureDataCount);
        }
        if (couplerObj.downProcedureDataCount > 0 && downLen != -1)
        {
            // Keeps downProcedureData in step with the device, so a later SendDownDataToCoupler
            // patches one channel on top of current outputs.
            Array.Copy(downLoadDataToWeb, couplerObj.downProcedureData, couplerObj.downProcedureDataCount);
        }

        if (moduleType == "Digital")            //当前模块类型为DI、DO模块
        {
            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();

                // Input bits: each byte is expanded lowest bit first, as in
                // RefreshUpDataSendToWeb.
                for (int i = 0; i < moduleObj.upLoadDataSize; i++)
                {
                    //最低位在最左边，左边字节低位
                    curDigitalInputData +=
                        new string(Convert.ToString(
                            couplerObj.upProcedureData[(moduleObj.upLoadDataOffset) + i].ToInt32(), 2)
                            .PadLeft(8, '0').ToCharArray().Reverse().ToArray());
                }
                //格式化DI数据
                channelData = FormatOneWebDigitalInputChannelData(curIoModuleChannelInfo, curDigitalInputData, couplerIdx, moduleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
                // Output bits use the module's downLoadDataOffset and downLoadDataSize in the
                // output image, with the same bit order that SendDownDataToCoupler writes.
                for (int i = 0; i < moduleObj.downLoadDataSize; i++)
                {
                    //最低位在最左边，左边字节低位
                    curDigitalOutputData +=
                        new string(Convert.ToString(
                            couplerObj.downProcedureData[(moduleObj.downLoadDataOffset) + i].ToInt32(), 2)
                            .PadLeft(8, '0').ToCharArray().Reverse().ToArray());
                }
                //格式化DO数据
                channelData = FormatOneWebDigitalOutputChannelData(curIoModuleChannelInfo, curDigitalOutputData, couplerIdx, moduleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("BoolDropBox", channelData));
            }
        }
        if (moduleType == "Analog")             //当前模块类型为AI、AO模块
        {
            List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                // Input slice length comes from the module object; channel offsets inside it come
                // from XML.
                byte[] upReadBuff = new byte[moduleObj.upLoadDataSize];
                Array.Copy(couplerObj.upProcedureData, moduleObj.upLoadDataOffset, upReadBuff, 0, moduleObj.upLoadDataSize);
                //格式化Analog数据
                channelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.upChannelInfoList, couplerObj.byteOrder, upReadBuff, couplerIdx, moduleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                List<model.monitor.ChannelData> tmpChannelData = new List<model.monitor.ChannelData>();
                byte[] downReadBuff = new byte[moduleObj.downLoadDataSize];
                // The output slice is decoded with the same byteOrder that the write path used to
                // encode it.
                Array.Copy(couplerObj.downProcedureData, moduleObj.downLoadDataOffset, downReadBuff, 0, moduleObj.downLoadDataSize);
                //格式化Analog数据
                tmpChannelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.downChannelInfoList, couplerObj.byteOrder, downReadBuff, couplerIdx, moduleIdx, changeType);
                // Widget choice for analog outputs matches GetDefaultProcedureData: "Elec" only
                // for AnalogOutputElec, "Volt" otherwise.
                if (moduleShowType == "AnalogOutputElec")
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteElecBox", tmpChannelData));
                }
                else if (moduleShowType == "AnalogOutputVolt")
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteVoltBox", tmpChannelData));
                }
                else
                {
                    channelInfos.Add(new model.monitor.ChannelInfo("TwoByteVoltBox", tmpChannelData));
                }
            }
        }
        if (moduleType == "Dynamic" || moduleType == "Coupler")                 //当前模块类型为动态配置模块或动态配置的耦合器
        {
            List<model.monitor.ChannelData> channelData = new List<model.monitor.ChannelData>();
            if (upOrDown == onlyUploadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_UP;
                // Buffers are sized from XML lengths and filled from object sizes, so the object
                // size must not exceed the XML length.
                byte[] upReadBuff = new byte[curIoModuleChannelInfo.upChannelDataLen];
                if (moduleType == "Coupler")
                {
                    Array.Copy(couplerObj.upProcedureData, couplerObj.upLoadDataOffset, upReadBuff, 0, couplerObj.upLoadDataSize);
                }
                else
                {
                    Array.Copy(couplerObj.upProcedureData, moduleObj.upLoadDataOffset, upReadBuff, 0, moduleObj.upLoadDataSize);
                }

                channelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.upChannelInfoList, couplerObj.byteOrder, upReadBuff, couplerIdx, moduleIdx, changeType);
                channelInfos.Add(new model.monitor.ChannelInfo("InputChannel", channelData));
            }
            if (upOrDown == onlyDownloadData || upOrDown == bothDownloadAndUploadData)
            {
                string changeType = CHANNEL_TYPE_DOWN;
                byte[] downReadBuff = new byte[curIoModuleChannelInfo.downChannelDataLen];
                if (moduleType == "Coupler")
                {
                    // The coupler's own output region starts at the coupler's downLoadDataOffset.
                    Array.Copy(couplerObj.downProcedureData, couplerObj.downLoadDataOffset, downReadBuff, 0, couplerObj.downLoadDataSize);
                }
                else
                {
                    Array.Copy(couplerObj.downProcedureData, moduleObj.downLoadDataOffset, downReadBuff, 0, moduleObj.downLoadDataSize);
                }
                //格式化动态配置模块数据
                List<model.monitor.ChannelData> tmpChannelData = FormatOneWebDynamicChannelData(curIoModuleChannelInfo.downChannelInfoList, couplerObj.byteOrder, downReadBuff,
                     couplerIdx, moduleIdx, changeType);
                //设置上行通道数据
                channelInfos.Add(new model.monitor.ChannelInfo("DynamicChannel", tmpChannelData));
            }
        }
        //获取当前模块数据(BIN,DEC,HEX)的数值类型
        string currentModuleNumberSystemAll = staticModuleInfoDic[couplerIdx].publicModuleDic[moduleIdx].moduleNumberSystem;
        // "replaceAll" because every group of the module was rebuilt.
        statusDatas = new model.monitor.StatusData("StatusData", "replaceAll", currentModuleNumberSystemAll, channelInfos);
        return 1;

    }

    /// <summary>
    /// Rebuilds the static number-system store from a scan result, with every module and channel
    /// reset to "Decimal". Returns 0 on success and -1 on null input or any exception, with
    /// returnMsg set only for the exception case. The dictionary is replaced before the null check,
    /// so even a -1 drops all earlier entries.
    /// </summary>
    public int InitModulePublicInfo(ref string returnMsg, ProjectStruc.ScanDevice scanDevice)
    {
        //全局初始化功能号和单位信息
        staticModuleInfoDic = new Dictionary<string, model.monitor.StaticModuleInfo>();    
        try
        {
            // Only scanDevice.data[0] is read; its modules list holds the couplers.
            if (scanDevice == null || scanDevice.data == null) return -1;
            foreach (ProjectStruc.CouplerObject coupler in scanDevice.data[0].modules)
            {
                model.monitor.StaticModuleInfo couplerStaticModuleInfo = new model.monitor.StaticModuleInfo();
                couplerStaticModuleInfo.coupleIndx = coupler.id;
                couplerStaticModuleInfo.macAddr = coupler.macAddr;
                couplerStaticModuleInfo.coupleIP = coupler.ip;
                couplerStaticModuleInfo.coupleName = coupler.label;
                couplerStaticModuleInfo.publicModuleDic = new Dictionary<string, model.PublicModuleInfo>();


                // The coupler itself is registered as a module keyed by its own id, which the
                // coupler branches of the refresh methods rely on.
                model.PublicModuleInfo bk1120Module = new model.PublicModuleInfo();
                bk1120Module.moduleID = coupler.id;
                bk1120Module.moduleName = coupler.label;
                bk1120Module.moduleDeviceID = coupler.deviceID;
                // All channels start in decimal until SetModulePublicInfo changes them.
                bk1120Module.moduleNumberSystem = "Decimal";
                bk1120Module.channelInfos = new List<model.monitor.ChannelInfo>();
                // The coupler's XML entry is found by deviceID here, whereas the refresh paths
                // look it up by device name.
                ParseXML.CouplerInfo curCouplerInfo = configXml.FindCouplerById(bk1120Module.moduleDeviceID);

                // The DOWN group is added before the UP group. Lookups go by key, so the order
                // only affects the position of each group in channelInfos.
                if (curCouplerInfo.channelInfo.downOrUp == (int)ChannelInfo.onlyDownloadData || curCouplerInfo.channelInfo.downOrUp == (int)ChannelInfo.bothDownloadAndUploadData)
                {
                    model.monitor.ChannelInfo downChannelInfo = new model.monitor.ChannelInfo();
                    downChannelInfo.data = new List<model.monitor.ChannelData>();
                    downChannelInfo.key = CHANNEL_TYPE_DOWN;
                    for (int i = 0; i < curCouplerInfo.channelInfo.downChannelInfoList.Count; i++)
                    {
                        ParseXML.ChannelInfoObject curChannelInfoObj = curCouplerInfo.channelInfo.downChannelInfoList[i];
                        // One entry per channel in XML order, so a channel's position in data
                        // equals its 0-based index in the XML list. That is the index
                        // GetModulePublicInfo receives.
                        downChannelInfo.data.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                            curChannelInfoObj.dataType, "Decimal"));
                    }
                    bk1120Module.channelInfos.Add(downChannelInfo);
                }
                if (curCouplerInfo.channelInfo.downOrUp == (int)ChannelInfo.onlyUploadData || curCouplerInfo.channelInfo.downOrUp == (int)ChannelInfo.bothDownloadAndUploadData)
                {
                    model.monitor.ChannelInfo upChannelInfo = new model.monitor.ChannelInfo();
                    upChannelInfo.data = new List<model.monitor.ChannelData>();
                    upChannelInfo.key = CHANNEL_TYPE_UP;
                    for (int i = 0; i < curCouplerInfo.channelInfo.upChannelInfoList.Count; i++)
                    {
                        ParseXML.ChannelInfoObject curChannelInfoObj = curCouplerInfo.channelInfo.upChannelInfoList[i];
                        upChannelInfo.data.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                            curChannelInfoObj.dataType, "Decimal"));
                    }
                    bk1120Module.channelInfos.Add(upChannelInfo);
                }

                

                // Dictionary.Add throws on a duplicate id; the catch below then returns -1, and
                // the couplers already added stay in the dictionary.
                couplerStaticModuleInfo.publicModuleDic.Add(bk1120Module.moduleID, bk1120Module);

                // extends maps a key to lists of child modules; all of them are registered in this
                // coupler's publicModuleDic.
                if (coupler.extends != null)
                {
                    foreach (KeyValuePair<string, List<ProjectStruc.IOModuleObject>> childModules in coupler.extends)
                    {
                        foreach (ProjectStruc.IOModuleObject childModule in childModules.Value)
                        {
                            ProcessModuleForPublicInfo(childModule, couplerStaticModuleInfo);
                        }
                    }
                }
                // The outer key is the coupler id, matching couplerIdx in the refresh methods.
                staticModuleInfoDic.Add(couplerStaticModuleInfo.coupleIndx, couplerStaticModuleInfo);
            }
        }
        catch (Exception ex)
        {
            returnMsg = TranslationManagerUtil.GenerateLog("CouplerScan_32");
            writeLog.WriteLogInfo(ex.ToString());
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Registers one module and, depth first, all of its nested children in the same coupler's
    /// publicModuleDic, so every module under a coupler is found by its id at a single level.
    /// </summary>
    private void ProcessModuleForPublicInfo(ProjectStruc.IOModuleObject moduleObject, model.monitor.StaticModuleInfo staticModuleInfo)
    {

        model.PublicModuleInfo tmpModuleInfo = new model.PublicModuleInfo();
        tmpModuleInfo.moduleID = moduleObject.id;
        tmpModuleInfo.moduleName = moduleObject.label;
        // The XML entry is found by label to get the deviceID, then fetched again by that id. A
        // label missing from the XML throws, which InitModulePublicInfo catches.
        tmpModuleInfo.moduleDeviceID = configXml.FindIoModuleByDeviceName(moduleObject.label).basicInfo.deviceID;
        tmpModuleInfo.moduleNumberSystem = "Decimal";
        tmpModuleInfo.channelInfos = new List<model.monitor.ChannelInfo>();
        ParseXML.IOModuleInfo tmpIOModuleInfo = configXml.FindIoModuleById(tmpModuleInfo.moduleDeviceID);

        // Channel groups are built the same way as for the coupler: DOWN first, then UP, every
        // channel set to "Decimal".
        if (tmpIOModuleInfo.channelInfo.downOrUp == (int)ChannelInfo.onlyDownloadData || tmpIOModuleInfo.channelInfo.downOrUp == (int)ChannelInfo.bothDownloadAndUploadData)
        {
            model.monitor.ChannelInfo downChannelInfo = new model.monitor.ChannelInfo();
            downChannelInfo.data = new List<model.monitor.ChannelData>();
            downChannelInfo.key = CHANNEL_TYPE_DOWN;
            for (int i = 0; i < tmpIOModuleInfo.channelInfo.downChannelInfoList.Count; i++)
            {
                ParseXML.ChannelInfoObject curChannelInfoObj = tmpIOModuleInfo.channelInfo.downChannelInfoList[i];
                downChannelInfo.data.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                    curChannelInfoObj.dataType, "Decimal"));
            }
            tmpModuleInfo.channelInfos.Add(downChannelInfo);
        }
        if (tmpIOModuleInfo.channelInfo.downOrUp == (int)ChannelInfo.onlyUploadData || tmpIOModuleInfo.channelInfo.downOrUp == (int)ChannelInfo.bothDownloadAndUploadData)
        {
            model.monitor.ChannelInfo upChannelInfo = new model.monitor.ChannelInfo();
            upChannelInfo.data = new List<model.monitor.ChannelData>();
            upChannelInfo.key = CHANNEL_TYPE_UP;
            for (int i = 0; i < tmpIOModuleInfo.channelInfo.upChannelInfoList.Count; i++)
            {
                ParseXML.ChannelInfoObject curChannelInfoObj = tmpIOModuleInfo.channelInfo.upChannelInfoList[i];
                upChannelInfo.data.Add(new model.monitor.ChannelData(curChannelInfoObj.name, curChannelInfoObj.id.ToString(),
                    curChannelInfoObj.dataType, "Decimal"));
            }
            tmpModuleInfo.channelInfos.Add(upChannelInfo);
        }
        
        // Module ids must be unique across the whole tree under one coupler, because they share
        // one dictionary.
        staticModuleInfo.publicModuleDic.Add(tmpModuleInfo.moduleID, tmpModuleInfo);

        // 如果有子模块，递归处理这些子模块
        if (moduleObject.extends != null)
        {
            foreach (KeyValuePair<string, List<ProjectStruc.IOModuleObject>> childModules in moduleObject.extends)
            {
                foreach (ProjectStruc.IOModuleObject childModule in childModules.Value)
                {
                    // Recursion follows nested extends to any depth.
                    ProcessModuleForPublicInfo(childModule, staticModuleInfo);
                }
            }
        }
        
    }

    /// <summary>
    /// numSysChangeType 0 sets the module-wide number system and every channel of every group; 1
    /// sets one channel in the group whose key equals type. Returns -1 only when the coupler is not
    /// registered. An unknown module id throws, and any other numSysChangeType changes nothing but
    /// returns 0.
    /// </summary>
    public int SetModulePublicInfo(ref string returnMsg, string couplerIndx, string moduleIndx, int numSysChangeType,
        string numberSystemAll, string type, model.monitor.ChannelData channelData)
    {
        if (staticModuleInfoDic.ContainsKey(couplerIndx))
        {

            if (staticModuleInfoDic[couplerIndx] != null)
            {
                // Because the module-wide update sits inside this loop, a module with no channel
                // groups keeps its old moduleNumberSystem.
                List<model.monitor.ChannelInfo> curChannelInfosData = staticModuleInfoDic[couplerIndx].publicModuleDic[moduleIndx].channelInfos;
                //修改通道数据相关信息
                for (int i = 0; i < curChannelInfosData.Count; i++)
                {
                    if (numSysChangeType == 0)  //修改全局
                    {
                        staticModuleInfoDic[couplerIndx].publicModuleDic[moduleIndx].moduleNumberSystem = numberSystemAll;
                        for (int j = 0; j < curChannelInfosData[i].data.Count; j++)
                        {
                            staticModuleInfoDic[couplerIndx].publicModuleDic[moduleIndx].channelInfos[i].data[j].numberSystem = numberSystemAll;
                        }
                    }

                    if (numSysChangeType == 1)  //修改局部
                    {
                        if (curChannelInfosData[i].key == type)
                        {
                            // The channel is addressed by its 1-based id minus one. Example: type
                            // "UP", id "3", "Hexadecimal" sets UP data[2]; the next refresh then
                            // calls GetModulePublicInfo with index 2 and ChannelDataToWeb returns
                            // the hexadecimal form.
                            staticModuleInfoDic[couplerIndx].publicModuleDic[moduleIndx].
                                channelInfos[i].data[System.Convert.ToInt32(channelData.id) - 1].numberSystem = channelData.numberSystem;
                        }
                    }
                }
            }
            // 0 is returned even when the stored entry is null and nothing was changed.
            return 0;

        }
        else
        {
            return -1;
        }
    }
    /// <summary>
    /// Clears the static store for every instance. Afterwards the live refresh methods throw when
    /// they index it, while GetDefaultProcedureData and GetModulePublicInfo fall back to "Decimal".
    /// </summary>
    public void ClearModulePublicInfo()
    {
        staticModuleInfoDic.Clear();
    }

    /// <summary>
    /// Matches "Binary", "Decimal" and "Hexadecimal" exactly; any other text, including an empty
    /// result from GetModulePublicInfo, yields the decimal form.
    /// </summary>
    public string ChannelDataToWeb(string curNumberSystem, model.NumberSystemInfo originalData)
    {
        string webData = string.Empty;
        switch (curNumberSystem)
        {
            case "Binary":
                webData = originalData.binaryNum;
                break;
            case "Decimal":
                webData = originalData.decimalNum;
                break;
            case "Hexadecimal":
                webData = originalData.hexadecimalNum;
                break;
            default:
                webData = originalData.decimalNum;
                break;
        }
        return webData;
    }

    /// <summary>
    /// channelID is the 0-based channel position inside the group whose key equals type. An unknown
    /// coupler or module gives "Decimal"; a known module with no group of that key gives an empty
    /// string. If several groups share the key, the last one wins.
    /// </summary>
    public string GetModulePublicInfo(string couplerIndx, string moduleIndx, int channelID, string type)
    {
        string currentChannelNumberSysteType = string.Empty;
        //获取初始化值
        if (staticModuleInfoDic.ContainsKey(couplerIndx))
        {
            if (staticModuleInfoDic[couplerIndx].publicModuleDic.ContainsKey(moduleIndx))
            {

                foreach (model.monitor.ChannelInfo channelInfo in staticModuleInfoDic[couplerIndx].publicModuleDic[moduleIndx].channelInfos)
                {
                    if (channelInfo.key == type)
                    {
                        // Throws when channelID is beyond the group's channel count.
                        currentChannelNumberSysteType = channelInfo.data[channelID].numberSystem;
                    }
                }
            }
            else
            {
                currentChannelNumberSysteType = "Decimal";
            }
            
        }
        else
        {
            currentChannelNumberSysteType = "Decimal";
        }
        return currentChannelNumberSysteType;
    }


    //返回数据对应的字节长度
    public int RefByteLen(String type)
    {
        // Byte widths by exact type name: BYTE 1, INT16/UINT16 2, INT32/UINT32 4. Any other name,
        // including BOOL, gives 0.
        if (type == "BYTE")
        {
            return 1;
        }
        else if (type == "INT16" || type == "UINT16")
        {
            return 2;
        }
        else if (type == "INT32" || type == "UINT32")
        {
            return 4;
        }
        return 0;
    }

    /// <summary>
    /// 貂鼠16路铁牛中文解析错误bug过滤修改
    /// </summary>
    /// <param name="oldString"></param>
    /// <returns></returns>
    public string FormatModuleName(string oldString)
    {
        // Only an exact match of equipmentSeries + "-" + C01SPDevice gains the "-32Bytes" suffix,
        // so it selects that XML entry. Every other name is returned unchanged.
        string curString = string.Empty;
        //铁牛16路的后面加上32Bytes
        if(oldString == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice)
        {
            curString = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice + "-32Bytes";
        }
        else
        {
            curString = oldString;
        }
        return curString;
    }
}
