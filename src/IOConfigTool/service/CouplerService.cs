/*
 * Queries and configures couplers and the switch and compatible nodes behind them, mostly by
 * calling AnalysisLowerComputerMsg with a coupler address and the UDP port held in the class.
 * GetCouplerStatusOfXBUS_OP and GetUploadConfigDataInfo build status objects that carry the
 * outcome back to the web side. GetAllTopologyInfo reads each coupler's configuration, fetches XBF
 * topology when any coupler supports it, processes the module configs and then validates them.
 * Several methods read or write shared static state (Program.configXml, Program.SysIsOnline,
 * PublicPrarm.communicateType and timerEnable, ParseXML.compatibleNodeInfoDicByID), so their
 * results depend on what other code has already loaded or set there.
 */
using static ConfigSettingData;
using static ManualConfiguration;
using Newtonsoft.Json;
using PacketDotNet;
using static IOConfigTool.ParseXML;
using static ProjectStruc;
using SCADAParser;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using IOConfigTool.dto;
using IOConfigTool.model;
using IOConfigTool.dto.coupler;
using IOConfigTool.dto.device;
using IOConfigTool.model.coupler;
using IOConfigTool.model.xml;
using IOConfigTool.util;
using IOConfigTool.common;

namespace IOConfigTool.service
{
    public class CouplerService
    {
        /// <summary>
        /// Bus states reported per coupler; the int value, not the name, is what goes into
        /// CouplerStatusOfXBUS.couplerStatusOfXBUS.
        /// </summary>
        public enum XBusStatus
        {
            IsNotOP = 0,
            IsOP = 1,
            /// <summary>
            /// Used both when the whole system is offline and when a single coupler query fails.
            /// </summary>
            OffOnline = 2,
        }

        private WriteLog writeLog = new WriteLog();
        private EtherCatService etherCatService = EtherCatService.Instance;
        private AnalysisLowerComputerMsg analysisLowerComputerMsg = new AnalysisLowerComputerMsg();
        private ManualConfiguration manualConfiguration = new ManualConfiguration();

        /// <summary>
        /// UDP port used by every device call in this class.
        /// </summary>
        private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;

        /// <summary>
        /// Returns one status entry per address in ipList, in the same order. If
        /// Program.SysIsOnline is false, no coupler is queried and every entry is marked OffOnline.
        /// A null list throws inside the try and yields an Error response with an empty entry list.
        /// </summary>
        public CouplerStatusOfXBUSVO GetCouplerStatusOfXBUS_OP(List<string> ipList)
        {
            CouplerStatusOfXBUSVO couplerStatusOfXBUSVO = new CouplerStatusOfXBUSVO();

            string infoMsgType = string.Empty; // 日志级别，比如：Error、Warn、Info
            string infoMsg = string.Empty; // 日志内容

            try
            {
                // An empty list yields a Warn response and no entries.
                if (ipList.Count == 0)
                {
                    infoMsgType = "Warn";
                    infoMsg = "当前无在线设备, 无法获取！";
                }
                else
                {
                    for (int couplerIndex = 0; couplerIndex < ipList.Count; couplerIndex++)
                    {
                        CouplerStatusOfXBUS couplerStatusOfXBUS = new CouplerStatusOfXBUS();

                        couplerStatusOfXBUS.couplerIP = ipList[couplerIndex];
                        // The ID is only the position in ipList, so the same coupler gets a
                        // different ID if the list order changes.
                        couplerStatusOfXBUS.couplerID = couplerIndex;

                        //当前网络离线无法查询
                        if (!Program.SysIsOnline)
                        {
                            couplerStatusOfXBUS.couplerStatusOfXBUS = (int)XBusStatus.OffOnline;
                            couplerStatusOfXBUS.message = "设备离线";
                        }
                        else
                        {
                            int status = -1;

                            // The status is returned through the ref argument; a negative return
                            // code means the query itself failed.
                            int ret = analysisLowerComputerMsg.GetXBusSatusOfCoupler(ipList[couplerIndex], port, ref status);

                            if (ret < 0)
                            {
                                couplerStatusOfXBUS.couplerStatusOfXBUS = (int)XBusStatus.OffOnline;
                                couplerStatusOfXBUS.message = "通信异常";
                            }
                            else
                            {
                                // Only status 0 maps to IsNotOP; any other value, including -1 if
                                // the call leaves it unchanged, maps to IsOP.
                                couplerStatusOfXBUS.couplerStatusOfXBUS = status == 0 ? (int)XBusStatus.IsNotOP : (int)XBusStatus.IsOP;
                                couplerStatusOfXBUS.message = status == 0 ? "未进入OP" : "已进入OP";
                            }
                        }

                        couplerStatusOfXBUSVO.couplerStatusOfXBusInfos.Add(couplerStatusOfXBUS);
                    }

                    // Success is reported even when some or all entries are marked offline, since
                    // per-coupler problems are recorded in each entry's message.
                    infoMsgType = "Success";
                    infoMsg = "获取耦合器和模块通讯状态成功！";
                }
            }
            catch (Exception ex)
            {
                infoMsgType = "Error";
                infoMsg = "获取耦合器和模块通讯状态失败！";

                writeLog.WriteLogInfo(string.Format("{0}: {1}", infoMsg, ex.Message));
            }
            // Built after the try/catch, so a failure part way through still returns the entries
            // added before the exception.
            couplerStatusOfXBUSVO.responseInfoToWeb = new ResponseInfoToWeb(infoMsgType, infoMsg);
            return couplerStatusOfXBUSVO;
        }

        /// <summary>
        /// Lists capture devices that have at least one IPv4 address. Returns an empty list when
        /// there are none, but null when enumeration throws, so callers must handle both.
        /// </summary>
        public List<IPv4Info> GetNetWorkInfos()
        {
            List<IPv4Info> ipv4Infos = new List<IPv4Info>();

            try
            {
                LibPcapLiveDeviceList devices = SharpPcap.LibPcap.LibPcapLiveDeviceList.Instance;
                for (int i = 0; i < devices.Count; i++)
                {
                    IPv4Info iPv4Info = new IPv4Info();
                    // Index is the position in the full device list, so devices skipped below
                    // leave gaps; for example, if device 1 has no IPv4 address, the result holds
                    // indexes 0 and 2.
                    iPv4Info.index = i.ToString();
                    //要显示的ip的标签 ip | ip (只取IPv4; Linux下libpcap还列出硬件地址, 其ipAddress为null); 没有IPv4的网卡不显示
                    foreach (PcapAddress address in devices[i].Addresses)
                    {
                        if (address.Addr.ipAddress?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            iPv4Info.label += (iPv4Info.label == null ? "" : " | ") + address.Addr.ipAddress;
                        }
                    }
                    if (iPv4Info.label == null)
                    {
                        continue;
                    }
                    iPv4Info.name = devices[i].Interface.FriendlyName;
                    iPv4Info.id = devices[i].Name; ;
                    ipv4Infos.Add(iPv4Info);
                }
                return ipv4Infos;
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Except_1", ex.Message));
                return null;
            }
        }


        /// <summary>
        /// Deserializes the uploaded structure list, checks every coupler's type and address, and
        /// calls UploadConfig when they are consistent. The first failure sets status to
        /// OperateFailed and ends processing. The final message is also sent to the web log bar,
        /// except when a module has no IP, which returns directly.
        /// </summary>
        public ManualReturnMsg GetUploadConfigDataInfo(string data, string operatekey)
        {
            string status = string.Empty;
            string infoMsg = string.Empty;
            string weblogType = string.Empty;
            string weblogMsg = string.Empty;


            ManualReturnMsg manualReturnMsg = new ManualReturnMsg();

            // Malformed JSON throws here and is not caught in this method; the literal "null"
            // gives null and is handled below.
            List<StructObject> configStruct
                = JsonConvert.DeserializeObject<List<StructObject>>(data);

            if (configStruct == null || configStruct.Count <= 0)
            {
                status = "OperateFailed";
                infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_2");

                manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
            }
            else
            {
                foreach (StructObject structObject in configStruct)
                {
                    string ipOrSerial = string.Empty;
                    bool ethernetFlag = false;
                    bool serialFlag = false;
                    bool etherCATFlag = false;

                    //通信模式选择以耦合器通信模式优先
                    if (PublicPrarm.communicateType == CommunicateType.EtherCAT)
                    {
                        // In EtherCAT mode every module needs a discovered address, so the counts
                        // must match exactly. This break leaves the outer loop directly.
                        if (EtherCATCommon.ethernetAddressDic.Count != structObject.modules.Count)
                        {
                            status = "OperateFailed";
                            infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_4");

                            manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
                            break;
                        }
                    }
                    // i is incremented before use, so the first module reads entry 1 of
                    // ethernetAddressDic, the second entry 2, and so on.
                    int i = 0;
                    foreach (CouplerObject couplerObject in structObject.modules)
                    {
                        i++;
                        string couplerName = couplerObject.label;
                        // The coupler type is looked up by the module's label in the loaded
                        // configuration XML.
                        CouplerInfo couplerInfo = Program.configXml.FindCouplerByDeviceName(couplerName);
                        if (couplerInfo == null)
                        {
                            status = "OperateFailed";
                            infoMsg = TranslationManagerUtil.GenerateLog("Serial_22_NotGetCouplerInfo", couplerName);

                            manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
                            // This break leaves only the module loop; the status check after the
                            // loop carries the failure out of the outer loop.
                            break;
                        }
                        if (PublicPrarm.communicateType == CommunicateType.EtherCAT)
                        {
                            couplerObject.ip = EtherCATCommon.ethernetAddressDic[i].ip;
                        }
                        // Checked for every communication type, so even serial couplers need an IP
                        // here.
                        if (couplerObject.ip == null || couplerObject.ip == string.Empty)
                        {
                            status = "OperateFailed";
                            infoMsg = TranslationManagerUtil.GenerateLog("ManualGetIP");

                            manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
                            return manualReturnMsg;
                        }
                        // The global communication type and ipOrSerial are overwritten by each
                        // module, so after the loop they reflect the last module only.
                        if (couplerInfo.communicateType == (int)CommunicateType.Ethernet)
                        {
                            PublicPrarm.communicateType = CommunicateType.Ethernet;
                            ipOrSerial = couplerObject.ip;

                            ethernetFlag = true;
                        }
                        else if (couplerInfo.communicateType == (int)CommunicateType.EtherCAT)
                        {
                            PublicPrarm.communicateType = CommunicateType.EtherCAT;
                            ipOrSerial = couplerObject.ip;
                            etherCATFlag = true;
                        }
                        else
                        {
                            PublicPrarm.communicateType = CommunicateType.Serial;
                            ipOrSerial = couplerObject.serialPort;

                            serialFlag = true;
                        }
                    }
                    // 未找到耦合器信息，结束上传
                    if (status == "OperateFailed")
                    {
                        break;
                    }

                    //确保当前只支持一种协议
                    if ((ethernetFlag && serialFlag) || (ethernetFlag && etherCATFlag) || (serialFlag && etherCATFlag))
                    {
                        status = "OperateFailed";
                        infoMsg = TranslationManagerUtil.GenerateLog("Serial_23_ProtocolConflict");

                        manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
                        break;
                    }

                    // ipOrSerial is empty when the structure has no modules or the last one is
                    // serial without a port; for example, an empty modules list ends here with
                    // Serial_24.
                    if (ipOrSerial != string.Empty && ipOrSerial != null)
                    {
                        // UploadConfig fills manualReturnMsg through the ref argument, which
                        // decides the status written to the web log below.
                        manualConfiguration.UploadConfig(configStruct, ref manualReturnMsg);
                    }
                    else
                    {
                        status = "OperateFailed";
                        infoMsg = TranslationManagerUtil.GenerateLog("Serial_24_SetCommunicationParam");

                        manualReturnMsg = new ManualReturnMsg(operatekey, status, infoMsg);
                        break;
                    }
                }
            }

            // Only the status OperateSuccessed is logged as Info; everything else is logged as
            // Error.
            weblogType = manualReturnMsg.status == "OperateSuccessed" ? "Info" : "Error";
            weblogMsg = manualReturnMsg.infoMsg;
            writeLog.SetWebLogBarMsg(weblogType, weblogMsg);

            return manualReturnMsg;
        }

        /// <summary>
        /// Reads each module's coupler configuration, optionally fetches XBF topology, processes
        /// the module configs and validates the result against curStructData. consistented is set
        /// to false only when validation fails; communication or processing failures log and return
        /// with it still true.
        /// </summary>
        public void GetAllTopologyInfo(StructDataVO curStructData, ref bool consistented)
        {
            string infoMsg = string.Empty;
            consistented = true;

            #region 解析配置数据(解析串口、解析ETC等信息)
            ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
            string infoMsgType = string.Empty;

            Dictionary<string, CouplerConfigInfo> couplerConfigInfosDic = new Dictionary<string, CouplerConfigInfo>();

  
                // In serial mode comName is rebuilt from each module's serialPort, so the last
                // module's port remains in PublicPrarm.comName.
                foreach (CouplerObjectVO couplerObject in curStructData.modules)
                {
                    if (PublicPrarm.communicateType == CommunicateType.Serial)
                        PublicPrarm.comName = "com" + couplerObject.serialPort;
                    CouplerConfigInfo couplerConfigInfo = new CouplerConfigInfo();
                    // strIp only labels the error message; the query below always uses
                    // couplerObject.ip.
                    string strIp = PublicPrarm.communicateType == CommunicateType.Serial ? PublicPrarm.comName : couplerObject.ip;

                    int ret = analysisLowerComputerMsg.GetOneCouplerConfigInfo(couplerObject.ip, port, ref couplerConfigInfo);



                    // One unreachable coupler stops the whole read; configs already collected are
                    // dropped.
                    if (ret < 0)
                    {
                        infoMsg = TranslationManagerUtil.GenerateLog("CouplerConnect_13", strIp);

                        writeLog.WriteLogInfo(infoMsg);
                        return;
                    }

                    // Dictionary.Add throws on a duplicate key, so two modules with the same IP
                    // raise an exception that this method does not catch.
                    couplerConfigInfosDic.Add(couplerObject.ip, couplerConfigInfo);
                }


            Dictionary<string, TopologyConvertedInfo> topologyConverteds = null;
            bool isSupportXBF = false;
            foreach (var item in couplerConfigInfosDic.Values)
            {
                // deviceId is converted with LEToUInt before the lookup by ID.
                uint deviceId = SCADAParser.IndianTrans.LEToUInt(item.deviceId);
                CouplerInfo couplerInfo = Program.configXml.FindCouplerById(deviceId);
                // An unknown device ID counts as not supporting XBF; one supporting coupler is
                // enough to fetch topology for all.
                if (couplerInfo?.supportXBF ?? false)
                {
                    isSupportXBF = true;
                    break;
                }
            }

            // Without XBF support topologyConverteds stays null and is passed as null to the
            // processing step.
            if (isSupportXBF)
            {
                //获取耦合器拓扑
                Program.getPackageConfigData.PackageGetXBFTopologyInfo(couplerConfigInfosDic, ref topologyConverteds);
            }
           

                string resultMeg = "";

                // A nonzero return stops before validation, with resultMeg as the logged message.
                if (Program.getPackageConfigData.PackageProcessModuleConfigs(ref resultMeg, couplerConfigInfosDic, topologyConverteds) != 0)
                {
                    infoMsg = resultMeg;

                    writeLog.WriteLogInfo(infoMsg);
                    return;
                }
            #endregion

            // Compares the requested structure with scanDevice, read after the processing step
            // above.
            ConfigValidationResult validationResult = manualConfiguration.ValidateCouplerConfiguration(curStructData, Program.getPackageConfigData.scanDevice);
            if (!validationResult.IsValid)
            {
                consistented = false;
                infoMsgType = "Error";
                infoMsg = validationResult.ErrorMessage;
                writeLog.WriteLogInfo(infoMsg);
                writeLog.SetWebLogBarMsg(infoMsgType, infoMsg);
            }
        }

        /// <summary>
        /// Loads the language file, then rebuilds Program.configXml while the timer flag is held
        /// off. Returns 0 on success and -1 if loading or rebuilding fails.
        /// </summary>
        public int SwitchLanguage(string LanguageType)
        {
            int result = TranslationManagerUtil.LoadLanguageFile(LanguageType);

            if (result < 0)
            {
                return -1;
            }

            try
            {
                bool timerFlag = false;

                // The flag is cleared only if it was set, and timerFlag records that so it can be
                // restored afterwards.
                if (PublicPrarm.timerEnable)
                {
                    timerFlag = true;

                    PublicPrarm.timerEnable = false;
                }

                // The old parser is disposed before a new one is created and initialized, so the
                // configuration data is reloaded after the language file.
                Program.configXml.Dispose();
                Program.configXml = new ParseXML();
                Program.configXml.InitXmlDoc();

                // Waits 200 ms before the timer flag is restored.
                Thread.Sleep(200);

                // Restored only if it was on before and nothing else has turned it back on
                // meanwhile.
                if (!PublicPrarm.timerEnable && timerFlag)
                {
                    PublicPrarm.timerEnable = true;
                }

                return 0;
            }
            catch (Exception)
            {
                // An exception here skips the restore, so the timer flag stays off.
                return -1;
            }
        }

        /// <summary>
        /// Sends the init file bytes stored for deviceID to the node at the given switch location;
        /// compatibleNodeInfoDicByID must hold an entry for deviceID.
        /// </summary>
        public int SetCompatibleNodeDeviceInitData(string ip, uint deviceID, CouplerDTO.SwitchLocationInfo switchLocationInfo)
        {
            byte[] binConfigBuff = ParseXML.compatibleNodeInfoDicByID[deviceID].initFileBytes;

            return analysisLowerComputerMsg.SetCompatibleNodeDeviceCContent(ip, port, switchLocationInfo, binConfigBuff);
        }

        /// <summary>
        /// Converts the stored baud mapping items for deviceID into DTOs and sends them with the
        /// mapping's EffectiveID in one call.
        /// </summary>
        public int SetCompatibleNodeBaudMapping(string ip, uint deviceID, CouplerDTO.SwitchLocationInfo switchLocationInfo)
        {
            MappingBaudlInfo mappingBaud = ParseXML.compatibleNodeInfoDicByID[deviceID].mappingBaudInfo;

            int effectiveID = mappingBaud.EffectiveID;
            List<MappingBaudItem> mappingCollection = mappingBaud.mappingBaudItems;

            List<BaudrateMappingDTO> baudrateMappings = new List<BaudrateMappingDTO>();

            // One DTO per mapping item, in the stored order.
            for (int i = 0; i < mappingCollection.Count; i++)
            {
                BaudrateMappingDTO baudrateMappingDTO = new BaudrateMappingDTO();
                baudrateMappingDTO.ParamID = mappingCollection[i].ID;
                baudrateMappingDTO.BaudrateInfoLen = 7; // 字节长度
                BaudrateInfo baudrate = new BaudrateInfo();
                baudrate.RateValueType = mappingCollection[i].ValueType;
                baudrate.NodeEnum = mappingCollection[i].NodeBaudEnumValue;
                baudrate.SwitchEnum = mappingCollection[i].ParentBaudEnumValue;
                baudrate.BaudrateValue = mappingCollection[i].BaudNumValue;
                baudrateMappingDTO.BaudrateInfo = baudrate;

                baudrateMappings.Add(baudrateMappingDTO);
            }

            return analysisLowerComputerMsg.SetSwitchBaudrateMapping(ip, port, switchLocationInfo, effectiveID, baudrateMappings);
        }

        /// <summary>
        /// Sends the switch port's communication parameters, taking IDs, types and lengths from the
        /// parent module and values from a stored value group. Returns -1 without sending if the
        /// parent module has no communication config entries.
        /// </summary>
        public int SetSwitchInitConfig(string ip, uint deviceID, CouplerDTO.SwitchLocationInfo switchLocationInfo, IOModuleObject switchModuleObject, List<DynamicConfigInfo> commConfigValueInfos)
        {
            // The parent module is looked up by the switch module's own deviceID, not by the
            // deviceID argument.
            IOModuleInfo parentModuleInfo = Program.configXml.FindIoModuleById(switchModuleObject.deviceID);
            if (parentModuleInfo.communicateConfigInfos == null || parentModuleInfo.communicateConfigInfos.Count <= 0)
            {
                return -1;
            }

            List<IOModuleConfigInfo> confgParams = parentModuleInfo.communicateConfigInfos;

            // Only the first entry's paraValue is used, as the key of the value group; an empty
            // list throws here.
            int paramIndex = Convert.ToInt32(commConfigValueInfos[0].paraValue);
            // Values are matched to parameters by position, so this group needs at least as many
            // entries as confgParams.
            List<CommConfigInfo> commConfigInfos = ParseXML.compatibleNodeInfoDicByID[deviceID].commConfigValueGroupDic[paramIndex].commConfigInfos;

            ParaDiagAlertInfo[] paraDiagAlertInfos = new ParaDiagAlertInfo[confgParams.Count];

            for (int i = 0; i < confgParams.Count; i++)
            {
                paraDiagAlertInfos[i].bussId = confgParams[i].id;
                // The string value is converted according to the parameter's data type, and
                // valueLen is that type's length.
                paraDiagAlertInfos[i].value = (int)ConvertUtil.StringToInt(commConfigInfos[i].Value, confgParams[i].dataType);
                paraDiagAlertInfos[i].valueLen = (byte)ConvertUtil.GetLength(confgParams[i].dataType);
                paraDiagAlertInfos[i].valueString = commConfigInfos[i].Value;
            }

            // The array length is passed as the parameter count.
            return analysisLowerComputerMsg.SetSwitchPortInitConfig(ip, port, switchLocationInfo, paraDiagAlertInfos, paraDiagAlertInfos.Length);
        }

        /// <summary>
        /// Builds one fixed-layout node port config per communicate node of deviceID and sends them
        /// together to the switch port.
        /// </summary>
        public int SetCompatibleNodeParamValue(string ip, uint deviceID, CouplerDTO.SwitchLocationInfo switchLocationInfo)
        {
            List<CommunicateNodeInfo> communicateNodes = ParseXML.compatibleNodeInfoDicByID[deviceID].communicateNodeInfos;

            List<NodePortCommConfigDTO> nodePortCommConfigDTOs = new List<NodePortCommConfigDTO>();

            for (int i = 0; i < communicateNodes.Count; i++)
            {
                // Reset for each node because nodeParams are read strictly by position.
                int startIndex = 0;
                NodePortCommConfigDTO nodePortCommConfigDTO = new NodePortCommConfigDTO();
                nodePortCommConfigDTO.ParamID = communicateNodes[i].ID;
                // 28 bytes matches the fields below: two bytes, two ushorts, one byte, two
                // ushorts, one byte (12 bytes) plus four uints (16 bytes).
                nodePortCommConfigDTO.nodePortCommConfigLen = 28;
                NodePortCommConfig nodePortCommConfig = new NodePortCommConfig();
                // Each node needs at least twelve params in this order; a value out of range for
                // its target type makes Convert throw.
                nodePortCommConfig.Target_ID = Convert.ToByte(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.ReadFc = Convert.ToByte(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.ReadAdd = Convert.ToUInt16(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.ReadCnt = Convert.ToUInt16(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.WriteFc = Convert.ToByte(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.WriteAdd = Convert.ToUInt16(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.WriteCnt = Convert.ToUInt16(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.RWType = Convert.ToByte(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.DefaultValue = Convert.ToUInt32(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.CycleTime = Convert.ToUInt32(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.NodeState = Convert.ToUInt32(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfig.reserved = Convert.ToUInt32(communicateNodes[i].nodeParams[startIndex++].DataValue);
                nodePortCommConfigDTO.nodePortCommConfig = nodePortCommConfig;

                nodePortCommConfigDTOs.Add(nodePortCommConfigDTO);
            }

            return analysisLowerComputerMsg.SetSwitchPortCommConfig(ip, port, switchLocationInfo, nodePortCommConfigDTOs);
        }

        /// <summary>
        /// Returns the switch connection status code from AnalysisLowerComputerMsg unchanged.
        /// </summary>
        public int GetConnectStatueOfComNode(string ip, CouplerDTO.SwitchLocationInfo switchLocationInfo)
        {
            return analysisLowerComputerMsg.GetSwitchConnectionStatus(ip, port, switchLocationInfo);
        }


        /// <summary>
        /// Requests a soft reboot of the switch at the given location and returns the result code
        /// unchanged.
        /// </summary>
        public int SetSwitchSoftRebot(string ip, CouplerDTO.SwitchLocationInfo switchLocationInfo)
        {
            return analysisLowerComputerMsg.SetSwitchSoftReboot(ip, port, switchLocationInfo);
        }
    }
}
