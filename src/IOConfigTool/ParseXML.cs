/*
 * Loads a device catalogue from an XML file and turns it into lookup tables that other code reads
 * through static fields. InitXmlDoc loads the file and then runs the coupler, module,
 * compatible-node, library and warning parsers in that order. Each parser fills static
 * dictionaries and lists, and the module parsers share helpers for basic data, channels,
 * configuration parameters, diagnosis, reserve data and warnings. Display texts come from
 * TranslationManagerUtil, using keys built from device names and IDs. The Find and Get methods
 * read the filled tables, and Dispose replaces every static collection with an empty one so the
 * next InitXmlDoc starts from nothing.
 */
using CCWin.SkinClass;
using IOConfigTool.common;
using IOConfigTool.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using static CCWin.SkinClass.Conversion;

namespace IOConfigTool
{
    /// <summary>
    /// The loaded XmlDocument, the log writer and the fallback structure text belong to each
    /// instance, but all results go into static collections. Every caller therefore sees the output
    /// of the last InitXmlDoc until Dispose runs. Calling InitXmlDoc twice without Dispose adds the
    /// same device IDs again, and Dictionary.Add throws on a repeated key.
    /// </summary>
    public class ParseXML : IDisposable
    {
        /// <summary>
        /// Couplers keyed by the DeviceID text read as hexadecimal, so "1A" is stored under 26.
        /// ParseCouplerData fills this together with couplerInfoDicType, which holds the same
        /// objects keyed by DeviceName.
        /// </summary>
        public static Dictionary<uint, CouplerInfo> couplerInfoDicID = new Dictionary<uint, CouplerInfo>();

        /// <summary>
        /// The same coupler objects keyed by DeviceName. A name repeated in the file makes
        /// Dictionary.Add throw, and ParseCouplerData then stops with only the couplers added
        /// before it.
        /// </summary>
        public static Dictionary<string, CouplerInfo> couplerInfoDicType = new Dictionary<string, CouplerInfo>();

        /// <summary>
        /// Module descriptions keyed by the hexadecimal DeviceIdent value. Both ParseModuleData and
        /// ParseCompatibleNode add here, so an ID must be unique across the Modules and
        /// CompatibleNodes sections taken together.
        /// </summary>
        public static Dictionary<uint, IOModuleInfo> ioModuleInfoDicID = new Dictionary<uint, IOModuleInfo>();

        /// <summary>
        /// The same IOModuleInfo objects keyed by DeviceName. Names follow the same uniqueness rule
        /// as the ID table, across both sections.
        /// </summary>
        public static Dictionary<string, IOModuleInfo> ioModuleInfoDicType = new Dictionary<string, IOModuleInfo>();

        /// <summary>
        /// Data held only by compatible nodes: baud mapping, communication parameters,
        /// communication nodes and init bytes. It uses the same hexadecimal device ID as
        /// ioModuleInfoDicID, so one ID reaches both parts of a compatible node.
        /// </summary>
        public static Dictionary<uint, IOConfigTool.model.xml.CompatibleNodeXMLInfo> compatibleNodeInfoDicByID = new Dictionary<uint, IOConfigTool.model.xml.CompatibleNodeXMLInfo>();

        /// <summary>
        /// The compatible-node data again, keyed by device name to match ioModuleInfoDicType.
        /// </summary>
        public static Dictionary<string, IOConfigTool.model.xml.CompatibleNodeXMLInfo> compatibleNodeInfoDicByName = new Dictionary<string, IOConfigTool.model.xml.CompatibleNodeXMLInfo>();

        /// <summary>
        /// Global warning texts from the root WarningData section, keyed by each entry's idx
        /// attribute. InitXmlDoc replaces the whole dictionary with the one ParseModuleWarnInfo
        /// returns.
        /// </summary>
        public static Dictionary<string, WarningData> warnInfoDic = new Dictionary<string, WarningData>();

        /// <summary>
        /// Option tables of Dynamic modules, appended by ParseDynamicConfigInfo.
        /// IOModuleConfigInfo.enumType holds the enumType string of the matching entry, so a
        /// parameter's options are found by comparing those two strings.
        /// </summary>
        public static List<DynamicConfigEnum> dynamicConfigEnumDicList = new List<DynamicConfigEnum>();
        /// <summary>
        /// Option tables of compatible-node communication parameters, appended by
        /// ParseCommunicateConfigInfo under keys of the form deviceName_id_type.
        /// </summary>
        public static List<DynamicConfigEnum> communicateConfigEnumList = new List<DynamicConfigEnum>();

        /// <summary>
        /// Groups for the module library, appended by ParseModuleLibraryData. The order is Coupler,
        /// Digital, Analog, Function, Extend, ValveTerminal, and Sensor last.
        /// </summary>
        public static List<dto.ModuleLibraryVO> moduleLibraryVOS = new List<IOConfigTool.dto.ModuleLibraryVO>();


        /// <summary>
        /// Receives the messages of the parsers that log instead of throwing, which are
        /// ParseCouplerData and ParseDiagInfo. InitXmlDoc also writes here when a step fails.
        /// </summary>
        private WriteLog writeLog = new WriteLog();

        /// <summary>
        ///     1. configData xml文件
        /// </summary>
        private XmlDocument xmlDocument = new XmlDocument();

        /// <summary>
        /// Full path of the file last loaded by InitXmlDoc, chosen from the equipment series. It is
        /// static and so is shared by all instances.
        /// </summary>
        public static string configPath;

        /// <summary>
        ///     2. 方法赋值
        /// </summary>
        private string IOStrucData = "";
        /// <summary>
        /// One option table for a configuration parameter. enumType is the lookup key that
        /// IOModuleConfigInfo.enumType points to. paramsType is "select", "checkBox" or empty, and
        /// paramsEnum maps each option key to its translated text.
        /// </summary>
        public class DynamicConfigEnum
        {
            /// <summary>
            /// 枚舉參數類型名稱
            /// </summary>
            public string enumType { get; set; }
            /// <summary>
            /// 參數類型名稱值、需要轉成para_e01的格式（用於其他組件獲取）
            /// </summary>
            public string paramsType { get; set; }

            /// <summary>
            /// key:參數key、value：參數值翻譯
            /// </summary>
            public Dictionary<int, string> paramsEnum{ get; set; }

            /// <summary>
            /// Stores the three values as passed. paramsEnumDic can be null when
            /// ParseDynamicConfigInfo finds neither Enum nor CheckBox values under a
            /// ConfigValueEnum node.
            /// </summary>
            public DynamicConfigEnum(string enumTypeName,string paramsTypeName,Dictionary<int, string> paramsEnumDic)
            {
                this.enumType = enumTypeName;
                this.paramsType = paramsTypeName;
                this.paramsEnum = paramsEnumDic;
            }
        }

        /// <summary>
        ///     释放资源
        /// </summary>
        public void Dispose()
        {
            // Each collection is replaced rather than cleared. A reference taken to an old
            // dictionary before Dispose still shows the old contents.
            couplerInfoDicID = new Dictionary<uint, CouplerInfo>();
            couplerInfoDicType = new Dictionary<string, CouplerInfo>();
            ioModuleInfoDicID = new Dictionary<uint, IOModuleInfo>();
            ioModuleInfoDicType = new Dictionary<string, IOModuleInfo>();
            compatibleNodeInfoDicByID = new Dictionary<uint, IOConfigTool.model.xml.CompatibleNodeXMLInfo>();
            compatibleNodeInfoDicByName = new Dictionary<string, IOConfigTool.model.xml.CompatibleNodeXMLInfo>();
            warnInfoDic = new Dictionary<string, WarningData>();
            dynamicConfigEnumDicList = new List<DynamicConfigEnum>();
            communicateConfigEnumList = new List<DynamicConfigEnum>();
            // A new XmlDocument drops the loaded tree, so InitXmlDoc must run again before any
            // parser that reads xmlDocument.
            xmlDocument = new XmlDocument();
            // IOStrucData and configPath are not reset here; they keep their values until the next
            // InitXmlDoc overwrites them.
            moduleLibraryVOS = new List<dto.ModuleLibraryVO>();
        }

        /// <summary>
        ///     配置XML初始化
        /// </summary>
        public void InitXmlDoc()
        {
            // ParseCouplerData catches its own errors, so a bad coupler section does not stop the
            // later steps. An exception from any other step ends InitXmlDoc at that point. The
            // tables filled before it keep their partial contents, and the later tables, including
            // warnInfoDic, stay unfilled.
            try
            {
                // The XB6S series loads ConfigData.xml. Any other series S loads ConfigData_S.xml
                // from the config folder under the startup directory, for example
                // ConfigData_XB6X.xml.
                if (PublicPrarm.equipmentSeries == "XB6S")
                {
                    configPath = Application.StartupPath + "\\config\\ConfigData.xml";
                }
                else
                {
                    configPath = Application.StartupPath + "\\config\\ConfigData_"+PublicPrarm.equipmentSeries+".xml";

                }
                
                // XmlDocument.Load throws if the file is missing or malformed, and the catch below
                // then reports it before any step runs. IOStrucData is read before the parsers
                // because ParseBasicInfo falls back to it for modules without their own
                // StructData. If that node is absent, SelectSingleNode returns null and .InnerText
                // throws, which also ends in the catch.
                xmlDocument.Load(configPath);
                //1.获取产品信息方法赋值
                IOStrucData = xmlDocument.SelectSingleNode("/XB6SModuleInfo/IOStrucData").InnerText;
                //2.获取耦合器信息
                ParseCouplerData();
                //3.获取产品信息
                ParseModuleData();
                //4.获取兼容器模块信息
                ParseCompatibleNode();
                //5.获取上下文模块配置文件
                ParseModuleLibraryData();
                //6.获取报警信息
                warnInfoDic = ParseModuleWarnInfo();
            }
            catch (Exception ex)
            {
                // The log gets the full exception text with its stack trace. The user only sees
                // the translated XML_1 message.
                writeLog.WriteLogInfo(ex.ToString());
                MessageBox.Show(TranslationManagerUtil.GenerateLog("XML_1"));
            }
        }

        #region 獲取兼容器

        /// <summary>
        ///获取兼容器节点下面的
        /// </summary>
        public void ParseCompatibleNode()
        {
            // The CompatibleNodes section is optional. Without it the method logs and returns, and
            // nothing is added.
            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/CompatibleNodes") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_3"));
                return;
            }

            // Each Module is parsed into an IOModuleInfo exactly as ParseModuleData does it, plus
            // a CompatibleNodeXMLInfo for the extra sections. Both objects are then registered
            // under the same ID and name.
            var nodeDevices = xmlDocument.SelectSingleNode("/XB6SModuleInfo/CompatibleNodes").SelectNodes("Module");
            for (var i = 0; i < nodeDevices.Count; i++)
            {
                // Both objects are created fresh for each node. A node skipped by the continue
                // below is never registered in any table.
                IOModuleInfo ioModuleInfo = new IOModuleInfo();
                IOConfigTool.model.xml.CompatibleNodeXMLInfo compatibleNodeXMLInfo = new IOConfigTool.model.xml.CompatibleNodeXMLInfo();
                var nodeModule = nodeDevices[i];
                if (nodeModule.Name == "Module")
                {
                    // A Module without ProductInfo is logged and skipped. This continue is the one
                    // path that leaves a node out of the tables.
                    if (nodeModule.SelectSingleNode("ProductInfo") == null)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_4"));
                        continue;
                    }
                    // The DeviceName/Value node must exist. If it is absent, SelectSingleNode
                    // returns null and .InnerText throws NullReferenceException, which propagates
                    // to InitXmlDoc.
                    if (nodeModule.SelectSingleNode("ProductInfo") != null &&
                        nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText != null)
                    {
                        //1. 基本信息
                        ioModuleInfo.basicInfo = ParseBasicInfo(nodeModule);
                        //2. 通道信息
                        ioModuleInfo.channelInfo = ParseChannelInfo(nodeModule);
                        //3. 配置参数
                        ParseConfigInfo(nodeModule, ref ioModuleInfo.configInfoList, ref ioModuleInfo.configInfoDic,
                            ref ioModuleInfo.setIoModuleConfigInfoDic);
                        // 判斷是有诊断信息，先默认都是XB6S的解析
                        //XB6X获取不到DiagnosisInfo，所以現在暫時跟XB6S相同的算法解析
                        if (PublicPrarm.equipmentSeries == "XB6S")
                        {
                            // Diagnosis is read only for XB6S; for other series diagnosisInfos
                            // stays null. The ProductInfo node is passed, so ParseDiagInfo looks
                            // for ProductInfo/DiagnosisInfo/DiagnosisValue.
                            ioModuleInfo.diagnosisInfos = ParseDiagInfo(nodeModule.SelectSingleNode("ProductInfo"));
                        }
                            

                        //5. 保留信息
                        ioModuleInfo.reserveInfoDic = ParseReserveInfo(nodeModule);

                        //6. configID和config值的map集合
                        ioModuleInfo.configIDValuePairDic = ParseConfigIDValueDic(nodeModule);

                        //7. 模块报警信息
                        ioModuleInfo.warningInfoDic = ParseWarningInfoDic(nodeModule);

                        //8. 通道报警信息
                        ioModuleInfo.channelWarningInfoDic = ParseChannelWarningInfoDic(nodeModule);




                        //9. 波特率映射表
                        System.Xml.XmlNode mappingBaudModule = nodeModule.SelectSingleNode("ProductInfo/BaudRateMapping");
                        // Each extra section is optional. When a section is absent, the matching
                        // CompatibleNodeXMLInfo member keeps its initial value.
                        if (mappingBaudModule != null)
                        {
                            compatibleNodeXMLInfo.mappingBaudInfo = ParseCompatibleNodeXMLInfo(mappingBaudModule);
                        }


                        //10. 兼容器通信配置参数
                        System.Xml.XmlNode comConfigInfo = nodeModule.SelectSingleNode("ProductInfo/CommunicateConfigInfo");
                        if (comConfigInfo != null)
                        {
                            // deviceName must already be set, which is why this runs after
                            // ParseBasicInfo. The node's commConfigValueGroupDic is passed in, so
                            // groups from every CommunicateConfigItem of this node collect in that
                            // one dictionary.
                            compatibleNodeXMLInfo.communicateConfigInfos = ParseCommunicateConfigInfo(ioModuleInfo.basicInfo.deviceName, comConfigInfo, compatibleNodeXMLInfo.commConfigValueGroupDic);
                        }

                        //11. 兼容器通信节点
                        System.Xml.XmlNode comNodeInfo = nodeModule.SelectSingleNode("ProductInfo/CommunicateNodeInfo");
                        if (comNodeInfo != null)
                        {
                            compatibleNodeXMLInfo.communicateNodeInfos = ParseCommunicateNodeInfo(comNodeInfo);
                        }

                        //12. 设备初始化文件
                        System.Xml.XmlNode initFileInfo = nodeModule.SelectSingleNode("ProductInfo/InitFile");
                        if (initFileInfo != null)
                        {
                            // The InitFile text is decoded and converted to bytes in
                            // ParseDevieInitFileBytes, and the result is stored for this node.
                            compatibleNodeXMLInfo.initFileBytes = ParseDevieInitFileBytes(initFileInfo);
                        }
                    }
                }
                // Dictionary.Add throws ArgumentException on an ID or name that already exists,
                // including one added earlier by ParseModuleData. Nothing in this method catches
                // it.
                ioModuleInfoDicID.Add(ioModuleInfo.basicInfo.deviceID, ioModuleInfo);
                ioModuleInfoDicType.Add(ioModuleInfo.basicInfo.deviceName, ioModuleInfo);
                compatibleNodeInfoDicByID.Add(ioModuleInfo.basicInfo.deviceID, compatibleNodeXMLInfo);
                compatibleNodeInfoDicByName.Add(ioModuleInfo.basicInfo.deviceName, compatibleNodeXMLInfo);
            }
        }
        /// <summary>
        /// Reads EffectiveID and then one MappingBaudItem per child, in document order.
        /// Convert.ToByte throws FormatException on non-numeric text and OverflowException above
        /// 255, so every byte field must hold 0 to 255.
        /// </summary>
        public IOConfigTool.model.xml.MappingBaudlInfo ParseCompatibleNodeXMLInfo(XmlNode nodeModule)
        {
            //1. 初始化
            IOConfigTool.model.xml.MappingBaudlInfo mappingBaudlInfo = new IOConfigTool.model.xml.MappingBaudlInfo();
            //2. 解析基本数据
            mappingBaudlInfo.EffectiveID = (byte)CCWin.SkinClass.Conversion.ToInt32(nodeModule.SelectSingleNode("EffectiveID").InnerText);

            var nodeListData = nodeModule.SelectNodes("MappingBaudItem");
            for (var i = 0; i < nodeListData.Count; i++)
            {
                IOConfigTool.model.xml.MappingBaudItem mappingBaudItem = new IOConfigTool.model.xml.MappingBaudItem();
                mappingBaudItem.ID = Convert.ToByte(nodeListData[i].SelectSingleNode("ID").InnerText);
                mappingBaudItem.ValueType = Convert.ToByte(nodeListData[i].SelectSingleNode("ValueType").InnerText);
                mappingBaudItem.NodeBaudEnumValue = Convert.ToByte(nodeListData[i].SelectSingleNode("NodeBaudEnumValue").InnerText);
                mappingBaudItem.ParentBaudEnumValue = Convert.ToByte(nodeListData[i].SelectSingleNode("ParentBaudEnumValue").InnerText);
                // BaudNumValue is the only item field read as a 32-bit unsigned number, so it can
                // hold a full baud rate such as 115200.
                mappingBaudItem.BaudNumValue = Convert.ToUInt32(nodeListData[i].SelectSingleNode("BaudNumValue").InnerText);
                mappingBaudlInfo.mappingBaudItems.Add(mappingBaudItem);
            }

            return mappingBaudlInfo;

        }

        /// <summary>
        /// 解析兼容器通信配置参数
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="nodeModule"></param>
        /// <param name="commConfigDroupDic"></param>
        /// <returns></returns>
        public List<IOModuleConfigInfo> ParseCommunicateConfigInfo(string deviceName,XmlNode nodeModule,Dictionary<int, IOConfigTool.model.xml.CommConfigValueGroup> commConfigDroupDic)
        {
            // Builds one IOModuleConfigInfo per CommunicateConfigItem. As side effects it fills
            // the caller's group dictionary and appends option tables to
            // communicateConfigEnumList. With no items it returns an empty list.
            List<IOModuleConfigInfo> ioModuleConfigInfoList = new List<IOModuleConfigInfo>(); 

            //2. 获取兼容器通信配置参数
            var configValues = nodeModule.SelectNodes("CommunicateConfigItem");
            if (configValues != null && configValues.Count > 0)
            {
                // The select type is fixed to Single, so option keys take the form
                // CommunicateConfig_device_id_key, never the _Common_ form.
                var enumSelectType = "Single";
                for (var i = 0; i < configValues.Count; i++)
                {
                    IOModuleConfigInfo ioModuleConfigInfo = new IOModuleConfigInfo();
                    ioModuleConfigInfo.id = ToInt32(configValues[i].SelectSingleNode("ID").InnerText);
                    ioModuleConfigInfo.dataType = configValues[i].SelectSingleNode("DataType").InnerText;
                    // For communication parameters the default is a group ID taken from
                    // DefaultValueGroupID. It points into the ConfigValueGroup dictionary filled
                    // below, not to a literal value.
                    ioModuleConfigInfo.defaultValue = configValues[i].SelectSingleNode("DefaultValueGroupID").InnerText;
                    // Translation key example: device "N" with ID 4 gives "CommunicateConfig_N_4".
                    ioModuleConfigInfo.paraName =
                        TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" +deviceName+"_"+ ioModuleConfigInfo.id);
                    ioModuleConfigInfo.paraEnName = configValues[i].SelectSingleNode("ParamEnName").InnerText;
                    // The length comes from the data type name, for example UINT16 gives 2.
                    // Unlisted types give -1.
                    ioModuleConfigInfo.valueLen = GetValueLenByteDataType(ioModuleConfigInfo.dataType);
                    ioModuleConfigInfo.enumType = "default";
                    var type = "select";
                    var configEnum = GetCommunicateConfigEnumDic(configValues[i], deviceName,
                        ioModuleConfigInfo.id.ToString(), enumSelectType, ref type);
                    // With Enum or CheckBox values present, enumType becomes deviceName_id_type,
                    // for example "N_4_select", and the appended table uses the same string.
                    // Otherwise enumType stays "default".
                    if (configEnum != null)
                    {
                        ioModuleConfigInfo.enumType = deviceName + "_" + ioModuleConfigInfo.id +
                                                      "_" + type;
                        communicateConfigEnumList.Add(new DynamicConfigEnum(ioModuleConfigInfo.enumType, type,
                            configEnum));
                    }

                    var enumTypeNode = configValues[i].SelectSingleNode("EnumTypeId");
                    // An EnumTypeId child overrides the key and points to a shared table named
                    // deviceName_ConfigValueEnum_<EnumTypeId>_select. The item's own table, if
                    // any, has already been appended above.
                    if (enumTypeNode != null)
                    {
                        type = "select";
                        ioModuleConfigInfo.enumType = deviceName + "_ConfigValueEnum_" + enumTypeNode.InnerText +
                                                     "_" + type;
                    }

                    ioModuleConfigInfoList.Add(ioModuleConfigInfo);

                    //3. 解析通信配置值索引组
                    var configValuesGroup = configValues[i].SelectNodes("ConfigValueGroup");
                    // Groups from every item go into one dictionary keyed by group ID. IDs must be
                    // unique across all items of the node, or Dictionary.Add throws.
                    if (configValuesGroup != null && configValuesGroup.Count > 0)
                    {

                        for (var j = 0; j < configValuesGroup.Count; j++)
                        {
                            IOConfigTool.model.xml.CommConfigValueGroup commConfigValueGroup = new IOConfigTool.model.xml.CommConfigValueGroup();
                            commConfigValueGroup.ID = Convert.ToInt32(configValuesGroup[j].SelectSingleNode("ID").InnerText);
                            commConfigValueGroup.Name = configValuesGroup[j].SelectSingleNode("GroupName").InnerText;
                            commConfigValueGroup.EnName = configValuesGroup[j].SelectSingleNode("GroupEnName").InnerText;
                            // GroupValues must exist, because ParseCommConfigInfos reads its
                            // ConfigValue children.
                            commConfigValueGroup.commConfigInfos = ParseCommConfigInfos(configValuesGroup[j].SelectSingleNode("GroupValues"));
                            commConfigDroupDic.Add(commConfigValueGroup.ID, commConfigValueGroup);
                        }
                    }
                }
                
            }

            return ioModuleConfigInfoList;
        }


        /// <summary>
        /// 解析兼容器通信配置参数值组
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public List<IOConfigTool.model.xml.CommConfigInfo> ParseCommConfigInfos(XmlNode nodeModule)
        {
            // Each ConfigValue gives an entry with ID from its ID attribute and the raw inner text
            // as Value. With no ConfigValue children the result is an empty list, not null.
            List< IOConfigTool.model.xml.CommConfigInfo> commConfigInfoList = new List<IOConfigTool.model.xml.CommConfigInfo>();
            var commonConfigInfoValues = nodeModule.SelectNodes("ConfigValue");
            if (commonConfigInfoValues != null && commonConfigInfoValues.Count > 0)
            {
               
                for (var i = 0; i < commonConfigInfoValues.Count; i++)
                {
                    IOConfigTool.model.xml.CommConfigInfo ioModuleConfigInfo = new IOConfigTool.model.xml.CommConfigInfo();
                    ioModuleConfigInfo.ID = Convert.ToInt32(commonConfigInfoValues[i].Attributes["ID"].InnerText);
                    ioModuleConfigInfo.Value = commonConfigInfoValues[i].InnerText;
                    commConfigInfoList.Add(ioModuleConfigInfo);
                    
                }
            }

            return commConfigInfoList;
        }


        /// <summary>
        /// 解析兼容器通信节点
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public List<IOConfigTool.model.xml.CommunicateNodeInfo> ParseCommunicateNodeInfo(XmlNode nodeModule)
        {
            // Each NodeItem gives its ID and the parameters read from its ParamInfo child, which
            // must be present. Returns an empty list when there are no NodeItem children.
            List<IOConfigTool.model.xml.CommunicateNodeInfo> communicateNodeInfoList = new List<IOConfigTool.model.xml.CommunicateNodeInfo>();
            var comNodeInfos = nodeModule.SelectNodes("NodeItem");
            if (comNodeInfos!=null&&comNodeInfos.Count>0)
            {
                for (int i = 0; i < comNodeInfos.Count; i++)
                {
                    IOConfigTool.model.xml.CommunicateNodeInfo communicateNodeInfo = new IOConfigTool.model.xml.CommunicateNodeInfo();
                    communicateNodeInfo.ID = Convert.ToInt32(comNodeInfos[i].SelectSingleNode("ID").InnerText);
                    communicateNodeInfo.nodeParams = ParseNodeParams(comNodeInfos[i].SelectSingleNode("ParamInfo"));
                    communicateNodeInfoList.Add(communicateNodeInfo);
                }
            }

            return communicateNodeInfoList;
        }

        /// <summary>
        /// 解析节点参数
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public List<IOConfigTool.model.xml.NodeParam> ParseNodeParams(XmlNode nodeModule)
        {
            // Reads each ParamValue's ID, Name, EnName, DataType and DataValue. DataValue stays a
            // string and is not converted according to DataType here.
            List<IOConfigTool.model.xml.NodeParam> nodeParamList = new List<IOConfigTool.model.xml.NodeParam>();
            var paramValues = nodeModule.SelectNodes("ParamValue");
            if (paramValues != null && paramValues.Count > 0)
            {
                for (int i = 0; i < paramValues.Count; i++)
                {
                    IOConfigTool.model.xml.NodeParam nodeParam = new IOConfigTool.model.xml.NodeParam();
                    nodeParam.ID = Convert.ToInt32(paramValues[i].SelectSingleNode("ID").InnerText);
                    nodeParam.Name = paramValues[i].SelectSingleNode("Name").InnerText;
                    nodeParam.EnName = paramValues[i].SelectSingleNode("EnName").InnerText;
                    nodeParam.DataType = paramValues[i].SelectSingleNode("DataType").InnerText;
                    nodeParam.DataValue = paramValues[i].SelectSingleNode("DataValue").InnerText;
                    nodeParamList.Add(nodeParam);
                }
            }

            return nodeParamList;
        }

        /// <summary>
        /// The InitFile text is decrypted first, and only the decrypted text is turned into bytes.
        /// Swapping the two steps would hand the encoded text to the byte conversion.
        /// </summary>
        public byte[] ParseDevieInitFileBytes(XmlNode nodeModule)
        {
            //1. 加密解密三期规则 转换
            string initFileInfo = nodeModule.InnerText;
            initFileInfo = JsonCryptoUtil.Decrypt( initFileInfo);//临时加密解密算法
            return DeviceInitDataUtil.GetDeviceInitDataBytes(initFileInfo);
        }

        #endregion

        #region 獲取模塊

        /// <summary>
        ///     解析节点:Couplers
        /// </summary>
        public void ParseCouplerData()
        {
            // Every exception in this method, including the one thrown below, lands in this
            // method's own catch and is only logged. Couplers parsed before the failure stay in
            // the tables, and InitXmlDoc continues with the modules.
            try
            {
                if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/Couplers") == null)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_2"));
                    // This throw only jumps to the catch at the end of this method. The missing
                    // section surfaces again in ParseModuleLibraryData, which throws out to
                    // InitXmlDoc.
                    throw new Exception(TranslationManagerUtil.GenerateLog("XML_1"));
                }

                var nodeDevices = xmlDocument.SelectSingleNode("/XB6SModuleInfo/Couplers").SelectNodes("Device");
                for (var i = 0; i < nodeDevices.Count; i++)
                {
                    model.ModuleLibrary libraryDevice = new model.ModuleLibrary();
                    var coupler = new CouplerInfo();
                    var nodeModule = nodeDevices[i];
                    // Fields are read from child nodes; all except SupportXBF, MasterType,
                    // OtherParameters, DiagnosisInfo and ChannelInfo are required. DeviceID is
                    // parsed with NumberStyles.HexNumber, which does not accept a "0x" prefix;
                    // "1A" becomes 26.
                    if (nodeModule.Name == "Device")
                    {
                        //配置值的对象集合
                        var configDataObjects =
                            new Dictionary<int, CouplerConfigData>();
                        // The same parameter objects are indexed by ID and by Name. Both must be
                        // unique within one coupler, or Add throws and the catch ends the loop.
                        var configDataObjectsname =
                            new Dictionary<string, CouplerConfigData>();
                        var warningDataDic =
                            new Dictionary<string, WarningData>();

                        //1.初始化基本数据
                        coupler.deviceID = uint.Parse(nodeModule.SelectSingleNode("DeviceID").InnerText,
                            System.Globalization.NumberStyles.HexNumber);
                        coupler.deviceName = nodeModule.SelectSingleNode("DeviceName").InnerText;
                        coupler.versionInfo = nodeModule.SelectSingleNode("VersionInfo").InnerText;
                        coupler.deviceType = nodeModule.SelectSingleNode("CouplerTypeValue").InnerText;
                        // Display name from the translation key Basic_<DeviceName>_Name.
                        coupler.CouplerNameDes = TranslationManagerUtil.GeneratepRrarmName("Basic_" + coupler.deviceName + "_Name");
                        coupler.protocol = nodeModule.SelectSingleNode("ProtocolValue").InnerText;
                        XmlNode supportXBFNode = nodeModule.SelectSingleNode("SupportXBF");

                        // A missing SupportXBF node means false. When present, bool.Parse accepts
                        // only "true" or "false" in any letter case and throws on other text.
                        coupler.supportXBF = supportXBFNode!=null? bool.Parse(supportXBFNode.InnerText):false;

                        XmlNode masterType = nodeModule.SelectSingleNode("MasterType");

                        // Without a MasterType node, the coupler gets the number derived from
                        // ModuleMasterType.XBus.
                        coupler.masterType = masterType != null ? ToInt32(masterType.InnerText) : ToInt32(IOConfigTool.common.ModuleMasterType.XBus);
                        coupler.communicateType = ToInt32(nodeModule.SelectSingleNode("CommunicateType").InnerText);
                        
                        coupler.byteAlignment = ToInt32(nodeModule.SelectSingleNode("ByteAlignment").InnerText);
                        coupler.strucData = nodeModule.SelectSingleNode("StructureData").InnerText;
                        coupler.electricUse = nodeModule.SelectSingleNode("ElectricValue").InnerText;
                        //2.额定电压消耗
                        coupler.voltageUse = nodeModule.SelectSingleNode("PowerValue").InnerText;


                        coupler.mac = nodeModule.SelectSingleNode("CouplerMac").InnerText;
                        coupler.ip = nodeModule.SelectSingleNode("CouplerIP").InnerText;
                        // Gateway and mask are fixed values set here, not read from the file.
                        coupler.gateway = "192.168.0.1";
                        coupler.mask = "255.255.255.0";
                        // OtherParameters is optional. Without it both parameter dictionaries stay
                        // empty but are still assigned below, so they are never null for a parsed
                        // coupler.
                        if (nodeModule.SelectSingleNode("OtherParameters") != null)
                        {
                            // 3.解析配置参数的节点,OtherParameters在<CouplerType>节点下面
                            var configValues = nodeModule.SelectNodes("OtherParameters/ParametersValue");
                            for (var j = 0; j < configValues.Count; j++)
                            {
                                var configData = new CouplerConfigData();
                                configData.name = configValues[j].SelectSingleNode("Name").InnerText;
                                configData.id = ToInt32(configValues[j].SelectSingleNode("ID").InnerText);
                                configData.dataLen = ToInt32(configValues[j].SelectSingleNode("DataLen").InnerText);
                                // The default value stays text; DataLen gives its length as a
                                // number.
                                configData.value = configValues[j].SelectSingleNode("DefaultValue").InnerText;
                                configDataObjects.Add(configData.id, configData);
                                configDataObjectsname.Add(configData.name, configData);
                            }
                        }

                        // 4.诊断信息
                        if (PublicPrarm.equipmentSeries == "XB6S")
                        {
                            // Coupler diagnosis is read from the Device node itself, that is
                            // Device/DiagnosisInfo/DiagnosisValue, and only for XB6S. Otherwise
                            // diagInfos stays null.
                            if(nodeModule.SelectSingleNode("DiagnosisInfo") != null)
                            {
                                coupler.diagInfos = ParseDiagInfo(nodeModule);
                            }
                        }


                        // 5.通道信息
                        var nodeChannelInfo = nodeModule.SelectSingleNode("ChannelInfo");
                        if (nodeChannelInfo != null)
                        {
                            coupler.channelInfo = ParseCouplerChannelInfo(nodeModule);
                        }
                        else
                        {
                            // Without a ChannelInfo node the coupler still gets empty up and down
                            // lists instead of null, and downOrUp is set to 3.
                            coupler.channelInfo = new IOModuleChannelInfo();
                            //实例化对象
                            coupler.channelInfo.upChannelInfoList = new List<ChannelInfoObject>();
                            coupler.channelInfo.downChannelInfoList = new List<ChannelInfoObject>();
                            coupler.channelInfo.downOrUp = 3;
                        }

                        // 6.其他属性值，为动态数据分析准备
                        coupler.maxUpDataLen = ToInt32(nodeModule.SelectSingleNode("MaxUpDataLen").InnerText);
                        coupler.maxDownDataLen = ToInt32(nodeModule.SelectSingleNode("MaxDownDataLen").InnerText);
                        coupler.maxXBusTransmissionDataLen =
                            ToInt32(nodeModule.SelectSingleNode("MaxXBusTransmissionDataLen").InnerText);



                        coupler.upProcedureDataLen = ToInt32(nodeModule.SelectSingleNode("UpProcedureDataLen").InnerText);
                        coupler.downProcedureDataLen = ToInt32(nodeModule.SelectSingleNode("DownProcedureDataLen").InnerText);


                        // The parameter dictionaries are attached last. A coupler whose parsing
                        // fails earlier never reaches the Add calls below.
                        coupler.configDataDicId = configDataObjects;
                        coupler.configDataDicName = configDataObjectsname;

                    }
                    // Add throws on a repeated ID or name, and the catch then ends the loop for
                    // all remaining couplers.
                    couplerInfoDicID.Add(coupler.deviceID, coupler);
                    couplerInfoDicType.Add(coupler.deviceName, coupler);
                    
                }
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo(ex.ToString());
            }
        }

        /// <summary>
        ///13. 解析通道
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public IOModuleChannelInfo ParseCouplerChannelInfo(XmlNode nodeModule)
        {
            //1. 声明容器
            IOModuleChannelInfo moduleChannelInfo = new IOModuleChannelInfo();
            // The coupler channel layout takes ByteOffset and BitOffset from the file for each
            // channel instead of computing them.
            var channelInfoObjects = new List<ChannelInfoObject>();
            var channelInfoDownObjects = new List<ChannelInfoObject>();
            // Once ChannelInfo exists, ChannelInfo/DownOrUp is required.
            moduleChannelInfo.downOrUp = ToInt32(nodeModule.SelectSingleNode("ChannelInfo/DownOrUp").InnerText);
            //2. 解析上行通道
            var upNodeChannelInfos = nodeModule.SelectNodes("ChannelInfo/Upload/ChannelInfo");
            if (upNodeChannelInfos != null && upNodeChannelInfos.Count > 0)
            {
                var length = upNodeChannelInfos.Count;
                for (var i = 0; i < length; i++)
                {
                    var oneNode = upNodeChannelInfos[i];
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = ToInt32(oneNode.SelectSingleNode("ID").InnerText);
                    channelInfo.dataType = oneNode.SelectSingleNode("DataType").InnerText;
                    var bitSize = ToInt32(oneNode.SelectSingleNode("Bitsize").InnerText);
                    // Byte length is Bitsize divided by 8 with integer division, and at least 1.
                    // So 16 bits gives 2, 12 bits gives 1, and 1 bit gives 0, raised to 1.
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.name = oneNode.SelectSingleNode("Name").InnerText;
                    channelInfo.enName = oneNode.SelectSingleNode("EnName").InnerText;
                    channelInfo.byteOffset = ToInt32(oneNode.SelectSingleNode("ByteOffset").InnerText);
                    channelInfo.bitOffset = ToInt32(oneNode.SelectSingleNode("BitOffset").InnerText);
                    // The data length is overwritten for every channel, so it ends as the last
                    // channel's ByteOffset plus its length. Channels at offset 0 (2 bytes) and
                    // offset 2 (4 bytes) give 6. This is the full size only when channels are
                    // listed in rising offset order.
                    channelInfoObjects.Add(channelInfo);
                    //更新首尾下行通道数据长度
                    moduleChannelInfo.upChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                }
            }

            //3. 解析下行通道
            var downNodeChannelInfos = nodeModule.SelectNodes("ChannelInfo/Download/ChannelInfo");
            if (downNodeChannelInfos != null && downNodeChannelInfos.Count > 0)
            {
                var length = downNodeChannelInfos.Count;
                for (var i = 0; i < length; i++)
                {
                    var oneNode = downNodeChannelInfos[i];
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = ToInt32(oneNode.SelectSingleNode("ID").InnerText);
                    channelInfo.dataType = oneNode.SelectSingleNode("DataType").InnerText;
                    var bitSize = ToInt32(oneNode.SelectSingleNode("Bitsize").InnerText);
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.name = oneNode.SelectSingleNode("Name").InnerText;
                    channelInfo.enName = oneNode.SelectSingleNode("EnName").InnerText;
                    channelInfo.byteOffset = ToInt32(oneNode.SelectSingleNode("ByteOffset").InnerText);
                    channelInfo.bitOffset = ToInt32(oneNode.SelectSingleNode("BitOffset").InnerText);
                    // 节点上的值中的BOOL类型，没有最大最小值，这里处理默认值
                    if (channelInfo.dataType == "BOOL")
                    {
                        channelInfo.minValue = "0";
                        channelInfo.maxValue = "1";
                    }
                    else
                    {
                        // Download channels that are not BOOL must have MinValue and MaxValue
                        // nodes. Upload channels get no range at all.
                        channelInfo.minValue = oneNode.SelectSingleNode("MinValue").InnerText;
                        channelInfo.maxValue = oneNode.SelectSingleNode("MaxValue").InnerText;
                    }

                    channelInfoDownObjects.Add(channelInfo);
                    //更新首尾下行通道数据长度
                    moduleChannelInfo.downChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                }
            }

            //4. 赋值
            moduleChannelInfo.upChannelInfoList = channelInfoObjects;
            moduleChannelInfo.downChannelInfoList = channelInfoDownObjects;
            return moduleChannelInfo;
        }

        /// <summary>
        ///     解析节点:Modules
        /// </summary>
        public void ParseModuleData()
        {
            // The Modules section is optional: logged and skipped.
            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/Modules") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_3"));
                return;
            }

            var nodeDevices = xmlDocument.SelectSingleNode("/XB6SModuleInfo/Modules").SelectNodes("Module");
            // Each Module becomes one IOModuleInfo registered in both module tables. Modules
            // without ProductInfo are logged and left out.
            for (var i = 0; i < nodeDevices.Count; i++)
            {
                
                //1. 声明对象
                IOModuleInfo ioModuleInfo = new IOModuleInfo();
                var nodeModule = nodeDevices[i];
                if (nodeModule.Name == "Module")
                {
                    if (nodeModule.SelectSingleNode("ProductInfo") == null)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_4"));
                        continue;
                    }
                    if (nodeModule.SelectSingleNode("ProductInfo") != null &&
                        nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText != null)
                    {
                        //1. 基本信息
                        ioModuleInfo.basicInfo = ParseBasicInfo(nodeModule);
                        //2. 通道信息
                        ioModuleInfo.channelInfo = ParseChannelInfo(nodeModule);
                        //3. 配置参数
                        ParseConfigInfo(nodeModule, ref ioModuleInfo.configInfoList, ref ioModuleInfo.configInfoDic,
                            ref ioModuleInfo.setIoModuleConfigInfoDic);

                        //3.1 switch通信配置参数
                        System.Xml.XmlNode communicateConfigNode = nodeModule.SelectSingleNode("ProductInfo/CommunicateConfigInfo");
                        if (communicateConfigNode!=null)
                        {
                            // Only modules with a CommunicateConfigInfo node get
                            // communicateConfigInfos; for all others it stays null.
                            ioModuleInfo.communicateConfigInfos = ParseSwitchCommunicateConfigInfo(communicateConfigNode, ioModuleInfo.basicInfo.deviceName);
                        }
                        
                        
                        // 判斷是有诊断信息，先默认都是XB6S的解析，XB6X獲取不到DiagnosisInfo，所以現在暫時跟XB6S相同的算法解析
                        if (PublicPrarm.equipmentSeries == "XB6S")
                        {
                            // For XB6S only, diagnosis comes from ProductInfo/DiagnosisInfo. Other
                            // series leave diagnosisInfos null.
                            ioModuleInfo.diagnosisInfos = ParseDiagInfo(nodeModule.SelectSingleNode("ProductInfo"));
                        }
                           

                        //5. 保留信息
                        ioModuleInfo.reserveInfoDic = ParseReserveInfo(nodeModule);

                        //6. configID和config值的map集合
                        ioModuleInfo.configIDValuePairDic = ParseConfigIDValueDic(nodeModule);

                        //7. 模块报警信息
                        ioModuleInfo.warningInfoDic = ParseWarningInfoDic(nodeModule);

                        //8. 通道报警信息
                        ioModuleInfo.channelWarningInfoDic = ParseChannelWarningInfoDic(nodeModule);


                    }
                }
                // Unlike the coupler parser, nothing here catches an exception. A repeated ID or
                // name ends InitXmlDoc before compatible nodes, the library and the global
                // warnings are parsed.
                ioModuleInfoDicID.Add(ioModuleInfo.basicInfo.deviceID, ioModuleInfo);
                ioModuleInfoDicType.Add(ioModuleInfo.basicInfo.deviceName, ioModuleInfo);
            }
        }

        /// <summary>
        ///     9.解析基本数据
        /// </summary>
        /// <returns></returns>
        public IOModuleBasicInfo ParseBasicInfo(XmlNode nodeModule)
        {
            //1. 初始化对象
            var ioModuleBasicInfo = new IOModuleBasicInfo();
            //2. 解析基本数据
            var nodeStructData = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/StructData");
            // Modules without their own StructData share IOStrucData, which InitXmlDoc reads from
            // the document root. If this runs before InitXmlDoc, IOStrucData is still the empty
            // string.
            if (nodeStructData != null)
            {
                ioModuleBasicInfo.structData = nodeStructData.InnerText;
            }
            else
            {
                ioModuleBasicInfo.structData = IOStrucData;
            }

            // Each of these SelectSingleNode results is used directly, so a missing node throws
            // NullReferenceException.
            ioModuleBasicInfo.vendorID = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/VendorIdent/Value")
                .InnerText;
            // Hexadecimal, as for couplers: "00FF" gives 255.
            ioModuleBasicInfo.deviceID = uint.Parse(
                nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceIdent/Value").InnerText,
                System.Globalization.NumberStyles.HexNumber);
            ioModuleBasicInfo.deviceType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/Value")
                .InnerText;
            ioModuleBasicInfo.deviceProtocolType = nodeModule
                .SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProtocolType").InnerText;
            //兼容C01SP的模块,coupler没有这个数据,需要处理为空
            var nodeMasterType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/MasterType");
            // MasterType and ProductType are optional here and default to 0.
            ioModuleBasicInfo.masterType = nodeMasterType != null ? ToInt32(nodeMasterType.InnerText) : 0;
            var productType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProductType");
            ioModuleBasicInfo.productType = productType != null ? ToInt32(productType.InnerText) : 0;
            ioModuleBasicInfo.vendorName = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/VendorName/Value")
                .InnerText;
            ioModuleBasicInfo.deviceName = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value")
                .InnerText;
            var productName = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ProductName");
            ioModuleBasicInfo.productName = productName == null ? string.Empty : productName.InnerText;
            ioModuleBasicInfo.softwareVersion = nodeModule
                .SelectSingleNode("ProductInfo/BasicInfo/SoftwareVersion/Value").InnerText;
            ioModuleBasicInfo.hardwareVersion = nodeModule
                .SelectSingleNode("ProductInfo/BasicInfo/HardwareVersion/Value").InnerText;
            ioModuleBasicInfo.protocolName = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ProtocolName/Value")
                .InnerText;
            ioModuleBasicInfo.protocolVersion = nodeModule
                .SelectSingleNode("ProductInfo/BasicInfo/ProtocolVersion/Value").InnerText;
            ioModuleBasicInfo.extensionArea = nodeModule
                .SelectSingleNode("ProductInfo/BasicInfo/ExtensionArea/Value").InnerText;
            ioModuleBasicInfo.ioModuleShowType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ModuleShowType")
                .InnerText;
            //模块的电流消耗
            var electricUse = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/CurrentConsumption");
            // CurrentConsumption is required and stored as a number, unlike the coupler's
            // electricUse, which stays text.
            ioModuleBasicInfo.electricUse = ToInt32(electricUse.InnerText);
            //模块类型,Digital or Analog
            ioModuleBasicInfo.moduleType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ModuleType").InnerText;
            var masterCountNode = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProductType");
            ioModuleBasicInfo.extendInterfaceCount = masterCountNode == null ? 0 : ToInt32(masterCountNode.InnerText);
            return ioModuleBasicInfo;
        }

        /// <summary>
        ///     10. 解析模块数字量模拟量通道
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public IOModuleChannelInfo ParseDigitalAnalogChannelInfo(XmlNode nodeModule)
        {
            //1. 声明容器
            IOModuleChannelInfo moduleChannelInfo = new IOModuleChannelInfo();
            // Digital and Analog channels are generated from one template node per section. Each
            // template yields SameTypeNum channels with consecutive IDs.
            var channelInfoDic = new Dictionary<string, ChannelInfoObject>();
            var channelInfoObjects = new List<ChannelInfoObject>();
            var channelInfoDownObjects = new List<ChannelInfoObject>();
            // DownOrUp is required for Digital and Analog modules.
            moduleChannelInfo.downOrUp = ToInt32(nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownOrUp").InnerText);
            //2. 解析上行数字量
            if (nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/UpDigitalQuantity") != null)
            {
                var upNode =
                    nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/UpDigitalQuantity/ChannelInfo");
                //2.1 获取同类型的总个数
                var sameTypeNum = ToInt32(upNode.SelectSingleNode("SameTypeNum").InnerText);
                // A SameTypeNum of 0 still yields one channel, here and in the three sections
                // below.
                if (sameTypeNum == 0) sameTypeNum = 1;
                
                var id = ToInt32(upNode.SelectSingleNode("ID").InnerText);
                //左边的数字量上行从0开始
                for (var j = 0; j < sameTypeNum; j++)
                {
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = id;
                    channelInfo.dataType = upNode.SelectSingleNode("DataType").InnerText;
                    // Names are the translated XML_5 text plus the ID minus one, padded to two
                    // digits. ID 1 with SameTypeNum 3 gives IDs 1, 2 and 3 with suffixes 00, 01
                    // and 02. Digital channels get no dataLen or byteOffset, so both stay 0.
                    channelInfo.name = TranslationManagerUtil.GeneratepRrarmName("XML_5") + (channelInfo.id -1).ToString().PadLeft(2, '0');
                    channelInfoObjects.Add(channelInfo);
                    id++;
                }
            }


            //3. 解析下行数字量
            if (nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownDigitalQuantity") != null)
            {
                var downNode =
                    nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownDigitalQuantity/ChannelInfo");
                //2.1 获取同类型的总个数
                var sameTypeNum = ToInt32(downNode.SelectSingleNode("SameTypeNum").InnerText);
                if (sameTypeNum == 0) sameTypeNum = 1;
                
                var id = ToInt32(downNode.SelectSingleNode("ID").InnerText);
                //数字量下行从0开始
                for (var j = 0; j < sameTypeNum; j++)
                {
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = id;
                    channelInfo.dataType = downNode.SelectSingleNode("DataType").InnerText;
                    // Outputs use the same numbering with the XML_6 text.
                    channelInfo.name = TranslationManagerUtil.GeneratepRrarmName("XML_6") + (channelInfo.id- 1).ToString().PadLeft(2, '0');
                    channelInfoDownObjects.Add(channelInfo);
                    id++;
                }
            }


            //4. 解析上行模拟量
            if (nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/UpAnalogQuantity") != null)
            {
                var upNode = nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/UpAnalogQuantity/ChannelInfo");
                //2.1 获取同类型的总个数
                var sameTypeNum = ToInt32(upNode.SelectSingleNode("SameTypeNum").InnerText);
                if (sameTypeNum == 0) sameTypeNum = 1;
                
                var id = ToInt32(upNode.SelectSingleNode("ID").InnerText);
                // Analog offsets start again at 0 and are packed back to back. With Bitsize 16
                // each channel takes 2 bytes, so four channels sit at 0, 2, 4 and 6, and
                // upChannelDataLen ends at 8.
                var byteOffset = 0;
                //模拟量上行从0开始
                for (var j = 0; j < sameTypeNum; j++)
                {
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = id;
                    var bitSize = ToInt32(upNode.SelectSingleNode("Bitsize").InnerText);
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.dataType = upNode.SelectSingleNode("DataType").InnerText;
                    channelInfo.name = TranslationManagerUtil.GeneratepRrarmName("XML_5") + (channelInfo.id - 1).ToString().PadLeft(2, '0');
                    channelInfo.byteOffset = byteOffset;
                    // Analog inputs are appended after any digital inputs in the same
                    // upChannelInfoList. upChannelDataLen counts only the analog bytes.
                    channelInfoObjects.Add(channelInfo);
                    //更新首尾下行通道数据长度
                    moduleChannelInfo.upChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                    byteOffset = byteOffset + channelInfo.dataLen;//指向下一个的格式
                    id++;
                }
            }


            //5. 解析下行模拟量
            if (nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownAnalogQuantity") != null)
            {
                var downNode =
                    nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownAnalogQuantity/ChannelInfo");
                //2.1 获取同类型的总个数
                var sameTypeNum = ToInt32(downNode.SelectSingleNode("SameTypeNum").InnerText);
                if (sameTypeNum == 0) sameTypeNum = 1;
                
                var id = ToInt32(downNode.SelectSingleNode("ID").InnerText);
                var byteOffset = 0;
                //模拟量下行从0开始
                for (var j = 0; j < sameTypeNum; j++)
                {
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = id;
                    var bitSize = ToInt32(downNode.SelectSingleNode("Bitsize").InnerText);
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.dataType = downNode.SelectSingleNode("DataType").InnerText;
                    channelInfo.name = TranslationManagerUtil.GeneratepRrarmName("XML_6") + (channelInfo.id - 1).ToString().PadLeft(2, '0');
                    // 节点上的值中的BOOL类型，没有最大最小值，这里处理默认值
                    if (channelInfo.dataType == "BOOL")
                    {
                        channelInfo.minValue = "0";
                        channelInfo.maxValue = "1";
                    }
                    else
                    {
                        // All copies share the template's MinValue and MaxValue, so every analog
                        // output of the module gets the same range.
                        channelInfo.minValue = downNode.SelectSingleNode("MinValue").InnerText;
                        channelInfo.maxValue = downNode.SelectSingleNode("MaxValue").InnerText;
                    }

                    channelInfo.byteOffset = byteOffset;
                    channelInfoDownObjects.Add(channelInfo);

                    //更新首尾下行通道数据长度
                    moduleChannelInfo.downChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                    byteOffset = byteOffset + channelInfo.dataLen;//指向下一个的格式
                    id++;
                }
            }


            //6. 赋值
            moduleChannelInfo.upChannelInfoList = channelInfoObjects;
            moduleChannelInfo.downChannelInfoList = channelInfoDownObjects;
            return moduleChannelInfo;
        }

        /// <summary>
        ///     解析动态模块通道
        /// </summary>
        /// <returns></returns>
        public IOModuleChannelInfo ParseDynamicChannelInfo(XmlNode nodeModule)
        {
            //1. 声明容器
            IOModuleChannelInfo moduleChannelInfo = new IOModuleChannelInfo();
            var channelInfoDic = new Dictionary<string, ChannelInfoObject>();
            var channelInfoObjects = new List<ChannelInfoObject>();
            var channelInfoDownObjects = new List<ChannelInfoObject>();
            moduleChannelInfo.downOrUp = ToInt32(nodeModule.SelectSingleNode("ProductInfo/ChannelInfo/DownOrUp").InnerText);
            //注意：设备id为0的表示:预留值
            var id = 0;
            var byteOffset = 0;
            string deviceName = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText;
            string device = deviceName;
            // When the name contains PublicPrarm.C01SPDevice, translation keys use
            // <series>-<C01SPDevice> instead of the full device name. All such variants therefore
            // share one text.
            if (deviceName.Contains(PublicPrarm.C01SPDevice))
            {
                device = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice;
            }
            //2. 解析上行通道
            var upNodeChannelInfos = nodeModule.SelectNodes("ProductInfo/ChannelInfo/Upload/ChannelInfo");
            // Dynamic channels come with ID, ByteOffset and BitOffset from the file. Only the byte
            // length is computed.
            if (upNodeChannelInfos != null && upNodeChannelInfos.Count > 0)
            {
                var length = upNodeChannelInfos.Count;
                for (var i = 0; i < length; i++)
                {
                    var oneNode = upNodeChannelInfos[i];
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = ToInt32(oneNode.SelectSingleNode("ID").InnerText);
                    channelInfo.dataType = oneNode.SelectSingleNode("DataType").InnerText;
                    var bitSize = ToInt32(oneNode.SelectSingleNode("Bitsize").InnerText);
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.enName = oneNode.SelectSingleNode("EnName").InnerText;
                    channelInfo.byteOffset = ToInt32(oneNode.SelectSingleNode("ByteOffset").InnerText);
                    channelInfo.bitOffset = ToInt32(oneNode.SelectSingleNode("BitOffset").InnerText);
                    // ID 0 marks a reserved channel. It is not added to the list, but the length
                    // line below still runs, so a reserved channel at the end still extends
                    // upChannelDataLen.
                    if (channelInfo.id != 0)
                    {
                        if (deviceName.Contains(PublicPrarm.C01SPDevice))
                        {
                            // For C01SP devices the name is the translated
                            // Upload_<series>-<C01SPDevice> text followed by a space and the ID.
                            // For other devices the ID is part of the key, as in Upload_M_3.
                            channelInfo.name =
                             TranslationManagerUtil.GeneratepRrarmName("Upload_" + device) + " " + channelInfo.id.ToString();
                        }
                        else
                        {
                            channelInfo.name =
                            TranslationManagerUtil.GeneratepRrarmName("Upload_" + device + "_" + channelInfo.id.ToString());
                        }
                        channelInfoObjects.Add(channelInfo);
                    }

                    //更新首尾下行通道数据长度
                    moduleChannelInfo.upChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                }
            }

            //3. 解析下行通道
            var downNodeChannelInfos = nodeModule.SelectNodes("ProductInfo/ChannelInfo/Download/ChannelInfo");
            if (downNodeChannelInfos != null && downNodeChannelInfos.Count > 0)
            {
                var length = downNodeChannelInfos.Count;
                for (var i = 0; i < length; i++)
                {
                    var oneNode = downNodeChannelInfos[i];
                    var channelInfo = new ChannelInfoObject();
                    channelInfo.id = ToInt32(oneNode.SelectSingleNode("ID").InnerText);
                    channelInfo.dataType = oneNode.SelectSingleNode("DataType").InnerText;
                    var bitSize = ToInt32(oneNode.SelectSingleNode("Bitsize").InnerText);
                    var byteCount = bitSize / 8;
                    channelInfo.dataLen = byteCount > 0 ? byteCount : 1;
                    channelInfo.enName = oneNode.SelectSingleNode("EnName").InnerText;
                    channelInfo.byteOffset = ToInt32(oneNode.SelectSingleNode("ByteOffset").InnerText);
                    channelInfo.bitOffset = ToInt32(oneNode.SelectSingleNode("BitOffset").InnerText);
                    // 节点上的值中的BOOL类型，没有最大最小值，这里处理默认值
                    if (channelInfo.dataType == "BOOL")
                    {
                        channelInfo.minValue = "0";
                        channelInfo.maxValue = "1";
                    }
                    else
                    {
                        channelInfo.minValue = oneNode.SelectSingleNode("MinValue").InnerText;
                        channelInfo.maxValue = oneNode.SelectSingleNode("MaxValue").InnerText;
                    }

                    // Reserved download channels with ID 0 are handled the same way: left out of
                    // the list, but counted in downChannelDataLen.
                    if (channelInfo.id != 0)
                    {
                        if (deviceName.Contains(PublicPrarm.C01SPDevice))
                        {
                            channelInfo.name =
                            TranslationManagerUtil.GeneratepRrarmName("Download_" + device) + " " + channelInfo.id.ToString();
                        }
                        else
                        {
                            channelInfo.name =
                            TranslationManagerUtil.GeneratepRrarmName("Download_" + device + "_" + channelInfo.id.ToString());
                        }
                        
                        channelInfoDownObjects.Add(channelInfo);
                    }

                    //更新首尾下行通道数据长度
                    moduleChannelInfo.downChannelDataLen =
                        channelInfo.byteOffset + channelInfo.dataLen;
                }
            }

            //4. 赋值
            moduleChannelInfo.upChannelInfoList = channelInfoObjects;
            moduleChannelInfo.downChannelInfoList = channelInfoDownObjects;
            return moduleChannelInfo;
        }

        /// <summary>
        ///     10. 解析模块通道
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public IOModuleChannelInfo ParseChannelInfo(XmlNode nodeModule)
        {
            // Chooses the channel parser by ModuleType. Any other value returns null, so
            // channelInfo is null for such modules.
            var moduleType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ModuleType").InnerText;
            if (moduleType == "Digital" || moduleType == "Analog")
            {
                return ParseDigitalAnalogChannelInfo(nodeModule);
            }
            if (moduleType == "Dynamic")
            {
                return ParseDynamicChannelInfo(nodeModule);
            }

            return null;
        }

        /// <summary>
        ///     11. 解析配置参数
        /// </summary>
        /// <param name="nodeModule"></param>
        public void ParseConfigInfo(XmlNode nodeModule,
            ref List<IOModuleConfigInfo> ioModuleConfigInfoList,
            ref Dictionary<int, IOModuleConfigInfo> ioModuleConfigInfoDic,ref Dictionary<string,List<IOModuleConfigInfo>> setIoModuleConfigInfoDic)
        {
            // Same dispatch for configuration parameters. For any other ModuleType the three ref
            // arguments keep the values they were passed.
            var moduleType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ModuleType").InnerText;
            if (moduleType == "Digital" || moduleType == "Analog")
            {
                ParseDigitalAnalogConfigInfo(nodeModule, ref ioModuleConfigInfoList, ref ioModuleConfigInfoDic,ref setIoModuleConfigInfoDic);
            }

            if (moduleType == "Dynamic")
            {
                ParseDynamicConfigInfo(nodeModule, ref ioModuleConfigInfoList, ref ioModuleConfigInfoDic,ref setIoModuleConfigInfoDic);
                
            }
        }


        /// <summary>
        ///     12. 解析数字量模拟量配置参数
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public void ParseDigitalAnalogConfigInfo(XmlNode nodeModule,
            ref List<IOModuleConfigInfo> ioModuleConfigInfoList,
            ref Dictionary<int, IOModuleConfigInfo> ioModuleConfigInfoDic,ref Dictionary<string,List<IOModuleConfigInfo>> setIoModuleConfigInfoDic)
        {
                
            // Builds three views of the parameters: a flat list in document order, a dictionary by
            // ID, and groups keyed by a name derived from the English parameter name.
            var ioModuleConfigInfos = new List<IOModuleConfigInfo>();
            var configInfoDicById = new Dictionary<int, IOModuleConfigInfo>();
            List<IOModuleConfigInfo> tempModuleConfigInfosList = new List<IOModuleConfigInfo>();
            var keyValueDic = new Dictionary<string, List<IOModuleConfigInfo>>();

            var configValues = nodeModule.SelectNodes("ProductInfo/ConfigInfo/ConfigValue");
            var count = configValues.Count;
            if (count > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    // A new group list is started for each ConfigValue node, so each node's copies
                    // form one group.
                    tempModuleConfigInfosList = new List<IOModuleConfigInfo>();
                    var paraEnName = "";
                    var configValueNode = configValues[i];
                    //1. 获取支持子通道数
                    var sameTypeNum = ToInt32(configValueNode.SelectSingleNode("SameTypeNum").InnerText);
                    if (sameTypeNum == 0) sameTypeNum = 1;
                    //2. 这个条数量的段
                    var id = ToInt32(configValueNode.SelectSingleNode("ID").InnerText);
                    // Each node expands to SameTypeNum parameters with IDs ID, ID+1 and so on, all
                    // with the same texts and range. ID 10 with SameTypeNum 4 gives IDs 10 to 13.
                    for (var j = 0; j < sameTypeNum; j++)
                    {
                        var ioModuleConfigInfo = new IOModuleConfigInfo();
                        ioModuleConfigInfo.id = id;
                        ioModuleConfigInfo.dataType = configValueNode.SelectSingleNode("DataType").InnerText;
                        ioModuleConfigInfo.defaultValue = configValueNode.SelectSingleNode("DefaultValue").InnerText;
                        ioModuleConfigInfo.minValue = configValueNode.SelectSingleNode("MinValue").InnerText;
                        ioModuleConfigInfo.maxValue = configValueNode.SelectSingleNode("MaxValue").InnerText;
                        ioModuleConfigInfo.paraEnName = configValueNode.SelectSingleNode("Value").InnerText;
                        ioModuleConfigInfo.paraName =
                            TranslationManagerUtil.GeneratepRrarmName(ioModuleConfigInfo.paraEnName);
                        // Here the length comes from ByteLen, not from the data type.
                        ioModuleConfigInfo.valueLen = ToInt32(configValueNode.SelectSingleNode("ByteLen").InnerText);
                        id++;
                        // IDs from different nodes must not overlap after expansion. IDs 10 to 13
                        // from one node and 12 from another make Add throw.
                        configInfoDicById.Add(ioModuleConfigInfo.id, ioModuleConfigInfo);
                        ioModuleConfigInfos.Add(ioModuleConfigInfo);
                        tempModuleConfigInfosList.Add(ioModuleConfigInfo);
                        paraEnName = ioModuleConfigInfo.paraEnName;
                    }
                    // Joins the words without spaces and drops the last word, for example "Filter
                    // Time Ch" becomes "FilterTime" and "Filter Ch" becomes "Filter"; a single word
                    // stays as it is.
                    var paraEnNameSplit = paraEnName.Split(' ');
                    paraEnName = "";
                    for(int ii = 0; ii < paraEnNameSplit.Length; ii++)
                    {
                        paraEnName += paraEnNameSplit[ii];
                        if (paraEnNameSplit.Length <= 2)
                        {
                            break;
                        }
                        if (ii == (paraEnNameSplit.Length - 2))
                        {
                            break;
                        }
                    }
                    // Two nodes whose names reduce to the same key make Add throw
                    // ArgumentException, and nothing in this class catches it before InitXmlDoc.
                    // For example, "Filter Time Ch" and "Filter Time Out" both give FilterTime.
                    keyValueDic.Add(paraEnName, tempModuleConfigInfosList);
                }
            }

            // The ref outputs are replaced even when no ConfigValue exists, so the caller gets
            // empty containers rather than null.
            ioModuleConfigInfoList = ioModuleConfigInfos;
            ioModuleConfigInfoDic = configInfoDicById;
            setIoModuleConfigInfoDic = keyValueDic;
        }

        //根据数据类型获取数据长度
        public int GetValueLenByteDataType(string dataType)
        {
            // Byte widths by exact, case-sensitive type name. "uint8", null or any unlisted name
            // returns -1.
            if (dataType == "UINT8" || dataType == "BOOL" || dataType == "INT8" || dataType == "BYTE")
            {
                return 1;
            }
            if (dataType == "UINT16" || dataType == "INT16")
            {
                return 2;
            }
            if (dataType == "UINT32" || dataType == "INT32")
            {
                return 4;
            }

            return -1;
        }

        //根据提供的configNode获取对应的enum
        public Dictionary<int, string> GetConfigEnumDic(XmlNode configNode, string deviceName, string id,string enumSelectType,
            ref string type)
        {
            // type is cleared first, so a caller sees an empty string together with the null
            // return when neither section has values.
            type = "";
            Dictionary<int, string> result = new Dictionary<int, string>();
            //1. 获取配置参数的值
            var configEnum = configNode.SelectNodes("Enum/Value");
            // Enum/Value is checked first. CheckBox/Value is read only when there are no Enum
            // values, so a node with both yields only a "select" table.
            if (configEnum != null && configEnum.Count > 0)
            {
                for (var i = 0; i < configEnum.Count; i++)
                {
                    var node = configEnum[i];
                    // Each value needs a key attribute. Without it the indexer returns null and
                    // .Value throws NullReferenceException, and a repeated key makes Add throw.
                    var configId = ToInt32(node.Attributes["key"].Value);
                    var configInfo = string.Empty;
                    // The Public form is Config_<device>_Common_<id>_<key>, the other form
                    // Config_<device>_<id>_<key>. Device D, id 5 and key 2 give
                    // Config_D_Common_5_2 or Config_D_5_2.
                    if (enumSelectType == "Public")
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("Config_" + deviceName + "_Common_"+id + "_" + configId);
                    }
                    else
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("Config_" + deviceName + "_" + id + "_" + configId);
                    }
                    result.Add(configId, configInfo);
                }
                type = "select";
                return result;
            }

            //2. 获取配置参数的的checkBox
            configEnum = null;
            configEnum = configNode.SelectNodes("CheckBox/Value");
            if (configEnum != null && configEnum.Count > 0)
            {
                for (var i = 0; i < configEnum.Count; i++)
                {
                    var node = configEnum[i];
                    var configId = ToInt32(node.Attributes["key"].Value);
                    var configInfo = string.Empty;
                    if (enumSelectType == "Public")
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("Config_" + deviceName + "_Common_" + id + "_" + configId);
                    }
                    else
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("Config_" + deviceName + "_" + id + "_" + configId);
                    }
                    result.Add(configId, configInfo);
                }
                type = "checkBox";
                return result;
            }

            return null;

        }

        //根据提供的configNode获取对应的enum
        public Dictionary<int, string> GetCommunicateConfigEnumDic(XmlNode configNode, string deviceName, string id, string enumSelectType,
            ref string type)
        {
            // Works like GetConfigEnumDic but with the CommunicateConfig_ prefix, so device D, id
            // 5 and key 2 give CommunicateConfig_D_5_2.
            type = "";
            Dictionary<int, string> result = new Dictionary<int, string>();
            //1. 获取配置参数的值
            var configEnum = configNode.SelectNodes("Enum/Value");
            if (configEnum != null && configEnum.Count > 0)
            {
                for (var i = 0; i < configEnum.Count; i++)
                {
                    var node = configEnum[i];
                    var configId = ToInt32(node.Attributes["key"].Value);
                    var configInfo = string.Empty;
                    if (enumSelectType == "Public")
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" + deviceName + "_Common_" + id + "_" + configId);
                    }
                    else
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" + deviceName + "_" + id + "_" + configId);
                    }
                    result.Add(configId, configInfo);
                }
                type = "select";
                return result;
            }

            //2. 获取配置参数的的checkBox
            configEnum = null;
            configEnum = configNode.SelectNodes("CheckBox/Value");
            if (configEnum != null && configEnum.Count > 0)
            {
                for (var i = 0; i < configEnum.Count; i++)
                {
                    var node = configEnum[i];
                    var configId = ToInt32(node.Attributes["key"].Value);
                    var configInfo = string.Empty;
                    if (enumSelectType == "Public")
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" + deviceName + "_Common_" + id + "_" + configId);
                    }
                    else
                    {
                        configInfo =
                       TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" + deviceName + "_" + id + "_" + configId);
                    }
                    result.Add(configId, configInfo);
                }
                type = "checkBox";
                return result;
            }

            return null;

        }
        //根据提供的configNode获取CheckBox的值数组
        public Dictionary<int, string> GetConfigCheckBoxDic(XmlNode configNode)
        {
            // The option text is the raw inner text of each CheckBox value, not a translation.
            // Returns null when there are no values.
            Dictionary<int, string> result = new Dictionary<int, string>();
            //2. 获取配置参数的的checkBox
            var configCheckBox = configNode.SelectNodes("CheckBox/Value");
            if (configCheckBox != null && configCheckBox.Count > 0)
            {
                for (var i = 0; i < configCheckBox.Count; i++)
                {
                    var node = configCheckBox[i];
                    var configId = ToInt32(node.Attributes["key"].Value);
                    var configInfo = node.InnerText;
                    result.Add(configId, configInfo);
                }

                return result;
            }

            return null;
        }
        /// <summary>
        ///     13. 解析动态模块配置参数
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <param name="ioModuleConfigInfoList"></param>
        /// <param name="ioModuleConfigInfoDic"></param>
        public void ParseDynamicConfigInfo(XmlNode nodeModule,
            ref List<IOModuleConfigInfo> ioModuleConfigInfoList,
            ref Dictionary<int, IOModuleConfigInfo> ioModuleConfigInfoDic,ref Dictionary<string,List<IOModuleConfigInfo>> setIoModuleConfigInfoDic)
        {
            // Dynamic modules get one parameter per ConfigValue, with no SameTypeNum expansion.
            // setIoModuleConfigInfoDic is never assigned here, so it keeps what the caller passed,
            // which is null for a new IOModuleInfo.
            var ioModuleConfigInfos = new List<IOModuleConfigInfo>();
            var configInfoDicById = new Dictionary<int, IOModuleConfigInfo>();

            string deviceName= nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText;
            string device = deviceName;
            // The C01SP substitution affects only translation keys. The enumType keys below use
            // the raw VendorIdent and DeviceName.
            if (deviceName.Contains(PublicPrarm.C01SPDevice))
            {
                device = PublicPrarm.equipmentSeries+"-"+ PublicPrarm.C01SPDevice;
            }

            //1. 获取配置参数枚举类型
            var enumNode = nodeModule.SelectNodes("ProductInfo/ConfigInfo/ConfigValueEnum");
            if (enumNode != null)
            {
                // Shared option tables use the Public (_Common_) form of translation keys.
                var enumSelectType = "Public";
                for (var i = 0; i < enumNode.Count; i++)
                {
                    var type = "select";
                    //获取枚舉Id
                    var enumListNode = enumNode[i].SelectSingleNode("Enum");
                    // Each ConfigValueEnum needs an Enum child with an Id attribute. That Id names
                    // the table, even when its options come from CheckBox values.
                    string enumId = enumListNode.Attributes["Id"].Value;
                    var configEnum = GetConfigEnumDic(enumNode[i], device, enumId, enumSelectType, ref type);
                   

                    // With vendor V, device M, Id 3 and a select table, the key is
                    // V_M_ConfigValueEnum_3_select. When no values are found, type comes back
                    // empty, and an entry whose key ends in "_" is added with a null table.
                    var enumTypeKey =
                        nodeModule.SelectSingleNode("ProductInfo/BasicInfo/VendorIdent/Value").InnerText + "_"+ deviceName + "_ConfigValueEnum_"+ enumId +"_" + type;
                    dynamicConfigEnumDicList.Add(new DynamicConfigEnum(enumTypeKey, type, configEnum));
                }
            }

            //2. 获取配置参数
            var configValues = nodeModule.SelectNodes("ProductInfo/ConfigInfo/ConfigValue");
            if (configValues != null)
            {
                var count = configValues.Count;
                if (count > 0)
                {
                    // Per-parameter tables use the Single form of translation keys.
                    var enumSelectType = "Single";
                    for (var i = 0; i < count; i++)
                    {
                        var configValueNode = configValues[i];
                        var ioModuleConfigInfo = new IOModuleConfigInfo();
                        ioModuleConfigInfo.id = ToInt32(configValueNode.SelectSingleNode("ID").InnerText);
                        ioModuleConfigInfo.dataType = configValueNode.SelectSingleNode("DataType").InnerText;
                        ioModuleConfigInfo.defaultValue = configValueNode.SelectSingleNode("DefaultValue").InnerText;
                        ioModuleConfigInfo.minValue = configValueNode.SelectSingleNode("MinValue").InnerText;
                        ioModuleConfigInfo.maxValue = configValueNode.SelectSingleNode("MaxValue").InnerText;
                        // Display names come from Config_<device>_<ID>, where device is the
                        // substituted C01SP name when that applies.
                        ioModuleConfigInfo.paraName =
                            TranslationManagerUtil.GeneratepRrarmName("Config_" + device + "_" + ioModuleConfigInfo.id);
                        ioModuleConfigInfo.paraEnName = configValueNode.SelectSingleNode("EnName").InnerText;
                        // Length is derived from the data type, and is -1 for unlisted types.
                        ioModuleConfigInfo.valueLen = GetValueLenByteDataType(ioModuleConfigInfo.dataType);
                        ioModuleConfigInfo.enumType = "default";
                        //根据枚举值获取配置值的枚举信息
                        var type = "select";
                        var configEnum = GetConfigEnumDic(configValueNode, device,
                            ioModuleConfigInfo.id.ToString(), enumSelectType, ref type);
                        // A parameter with its own options gets enumType vendor_device_ID_type,
                        // for example V_M_7_checkBox. The table is appended under that same
                        // string.
                        if (configEnum != null)
                        {
                            ioModuleConfigInfo.enumType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/VendorIdent/Value").InnerText + "_"+ nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText + "_"+configValueNode.SelectSingleNode("ID").InnerText +"_" + type;
                            dynamicConfigEnumDicList.Add(new DynamicConfigEnum(ioModuleConfigInfo.enumType, type,
                                configEnum));
                        }

                        var enumTypeNode = configValueNode.SelectSingleNode("EnumTypeId");
                        // EnumTypeId links the parameter to a shared table. With EnumTypeId 3 the
                        // key becomes V_M_ConfigValueEnum_3_select, which equals the key of shared
                        // table 3 when that table was built from Enum values.
                        if (enumTypeNode != null)
                        {
                            type = "select";
                            ioModuleConfigInfo.enumType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/VendorIdent/Value").InnerText + "_" + nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText + "_ConfigValueEnum_" + enumTypeNode.InnerText +  "_" + type;
                        }

                        // Parameter IDs must be unique within the module, or Add throws.
                        configInfoDicById.Add(ioModuleConfigInfo.id, ioModuleConfigInfo);
                        ioModuleConfigInfos.Add(ioModuleConfigInfo);
                    }
                }

                // Assigned inside the null check, so with no ConfigValue nodes the caller still
                // receives empty containers.
                ioModuleConfigInfoList = ioModuleConfigInfos;
                ioModuleConfigInfoDic = configInfoDicById;
            }
        }

        /// <summary>
        /// 解析switch模块通信配置参数
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public List<IOModuleConfigInfo> ParseSwitchCommunicateConfigInfo(XmlNode nodeModule, string deviceName)
        {
            // Switch communication parameters are a plain list with names from
            // CommunicateConfig_<device>_<ID>. No option tables or groups are built, and enumType
            // stays unset.
            List<IOModuleConfigInfo> ioModuleConfigInfoList = new List<IOModuleConfigInfo>();
            var comConfigInfos = nodeModule.SelectNodes("ConfigValue");
            if (comConfigInfos != null && comConfigInfos.Count > 0)
            {
                for (int i = 0; i < comConfigInfos.Count; i++)
                {
                    var comConfigInfo = comConfigInfos[i];
                    IOModuleConfigInfo ioModuleConfigInfo = new IOModuleConfigInfo();
                    ioModuleConfigInfo.id = ToInt32(comConfigInfo.SelectSingleNode("ID").InnerText);
                    ioModuleConfigInfo.dataType = comConfigInfo.SelectSingleNode("DataType").InnerText;
                    ioModuleConfigInfo.defaultValue = comConfigInfo.SelectSingleNode("DefaultValue").InnerText;
                    ioModuleConfigInfo.minValue = comConfigInfo.SelectSingleNode("MinValue").InnerText;
                    ioModuleConfigInfo.maxValue = comConfigInfo.SelectSingleNode("MaxValue").InnerText;
                    ioModuleConfigInfo.paraName =
                        TranslationManagerUtil.GeneratepRrarmName("CommunicateConfig_" + deviceName + "_" + ioModuleConfigInfo.id);
                    ioModuleConfigInfo.paraEnName = comConfigInfo.SelectSingleNode("EnName").InnerText;
                    ioModuleConfigInfo.valueLen = GetValueLenByteDataType(ioModuleConfigInfo.dataType);
                    ioModuleConfigInfoList.Add(ioModuleConfigInfo);
                }

                return ioModuleConfigInfoList;
            }
            // Returns null rather than an empty list when there is no ConfigValue child.
            return null;
        }
        /// <summary>
        ///     12. 解析诊断信息
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public List<IOConfigTool.model.DiagInfo> ParseDiagInfo(XmlNode nodeModule)
        {
            try
            {
                // Entries are read from DiagnosisInfo/DiagnosisValue below the node passed in:
                // ProductInfo for modules, the Device node for couplers.
                var diagInfoList = new List<IOConfigTool.model.DiagInfo>();
                //暫時使用這個方式獲取DiagnosisInfo，後來改成SelectSingleNode("DiagnosisInfo")
                var diagEnumNodes = nodeModule.SelectNodes("DiagnosisInfo/DiagnosisValue");
                var length = diagEnumNodes.Count;
                if (length > 0)
                {
                    for (var i = 0; i < length; i++)
                    {
                        var diagInfo = new IOConfigTool.model.DiagInfo();
                        var node = diagEnumNodes[i];
                        diagInfo.id = ToInt32(node.SelectSingleNode("ID").InnerText);
                        diagInfo.dataType = node.SelectSingleNode("DataType").InnerText;
                        // The display name follows position, not ID. The third DiagnosisValue uses
                        // DiagnosisInfo_3 whatever its ID is.
                        diagInfo.diagName = TranslationManagerUtil.GeneratepRrarmName("DiagnosisInfo_" + (i + 1));
                        diagInfo.diagEnName = node.SelectSingleNode("EnName").InnerText;
                        diagInfo.defaultValue = node.SelectSingleNode("DefaultValue").InnerText;
                        diagInfoList.Add(diagInfo);
                    }
                }

                return diagInfoList;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing ID child, discards the whole list. Only the
                // message is logged, and the caller gets null.
                writeLog.WriteLogInfo(ex.Message);
                return null;
            }
        }

        /// <summary>
        ///     解析报警信息
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public Dictionary<string, IOModeleWarningInfo> ParseWarningInfoDic(XmlNode nodeModule)
        {
            // There are three outcomes. No WarningInfo gives a log entry and an empty dictionary;
            // WarningInfo without ModuleWarningInfo gives null; otherwise there is one entry per
            // Value, keyed by its idx.
            var warningDataDic = new Dictionary<string, IOModeleWarningInfo>();

            if (nodeModule.SelectSingleNode("ProductInfo/WarningInfo") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_7"));
                return warningDataDic;
            }

            if (nodeModule.SelectSingleNode("ProductInfo/WarningInfo/ModuleWarningInfo") == null)
                return null;
            var moduleWarningInfo =
                nodeModule.SelectSingleNode("ProductInfo/WarningInfo/ModuleWarningInfo").SelectNodes("Value");
            var warnlength = moduleWarningInfo.Count;
            for (var i = 0; i < warnlength; i++)
            {
                var oneWarn = new IOModeleWarningInfo();
                var warnCode = moduleWarningInfo[i].Attributes["idx"].Value;
                oneWarn.warningCode = warnCode;
                // The warning code is also the translation key for its text.
                oneWarn.warningContent = TranslationManagerUtil.GeneratepRrarmName(warnCode);
                // A repeated idx makes Add throw.
                warningDataDic.Add(warnCode, oneWarn);
            }

            return warningDataDic;
        }

        /// <summary>
        ///     解析通道报警信息
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public Dictionary<string, IOModeleWarningInfo> ParseChannelWarningInfoDic(XmlNode nodeModule)
        {
            // Same three outcomes as ParseWarningInfoDic for ChannelWarningInfo.
            var warningDataDic = new Dictionary<string, IOModeleWarningInfo>();
            if (nodeModule.SelectSingleNode("ProductInfo/WarningInfo") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_7"));
                return warningDataDic;
            }

            if (nodeModule.SelectSingleNode("ProductInfo/WarningInfo/ChannelWarningInfo") == null)
                return null;
            var channelWarningNodes =
                nodeModule.SelectSingleNode("ProductInfo/WarningInfo/ChannelWarningInfo").SelectNodes("Value");
            var warnlength = channelWarningNodes.Count;
            for (var i = 0; i < warnlength; i++)
            {
                var oneWarn = new IOModeleWarningInfo();
                var warnCode = channelWarningNodes[i].Attributes["idx"].Value;
                oneWarn.warningCode = warnCode;
                // Unlike module warnings, the content here is the Value text itself, not a
                // translation.
                oneWarn.warningContent = channelWarningNodes[i].InnerText;
                warningDataDic.Add(warnCode, oneWarn);
            }

            return warningDataDic;
        }

        /// <summary>
        ///  14. 解析数据保留区
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public Dictionary<int, IOModuleReserveInfo> ParseReserveInfo(XmlNode nodeModule)
        {
            // One entry per ReserveValue, keyed by ID. An empty section gives an empty dictionary.
            var moduleReserveDic = new Dictionary<int, IOModuleReserveInfo>();
            var nodeReserves = nodeModule.SelectNodes("ProductInfo/ReserveInfo/ReserveValue");
            if (nodeReserves == null)
            {
                return moduleReserveDic;
            }
            var configValues = nodeReserves ;

            var length = configValues.Count;
            if (length > 0)
            {
                for (var i = 0; i < length; i++)
                {
                    var ioModuleResInfo = new IOModuleReserveInfo();
                    var configValueNode = configValues[i];
                    ioModuleResInfo.id = ToInt32(configValueNode.SelectSingleNode("ID").InnerText);
                    ioModuleResInfo.dataType = configValueNode.SelectSingleNode("DataType").InnerText;
                    // SameTypeNum is stored as read, so 0 stays 0, unlike the channel and
                    // configuration parsers, which raise it to 1.
                    ioModuleResInfo.repeateTypeNum =
                        ToInt32(configValueNode.SelectSingleNode("SameTypeNum").InnerText);
                    ioModuleResInfo.defaultValue = configValueNode.SelectSingleNode("DefaultValue").InnerText;
                    ioModuleResInfo.minValue = configValueNode.SelectSingleNode("MinValue").InnerText;
                    ioModuleResInfo.maxValue = configValueNode.SelectSingleNode("MaxValue").InnerText;
                    var value = configValueNode.SelectSingleNode("Value").InnerText;
                    moduleReserveDic.Add(ioModuleResInfo.id, ioModuleResInfo);
                }
            }

            return moduleReserveDic;
        }

        /// <summary>
        ///  解析模块警示信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, WarningData> ParseModuleWarnInfo()
        {
            // Reads the root WarningData section. A missing section gives a log entry and an empty
            // dictionary.
            var warningDataDic = new Dictionary<string, WarningData>();
            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/WarningData") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_8"));
                return warningDataDic;
            }

            var nodeWarnings = xmlDocument.SelectSingleNode("/XB6SModuleInfo/WarningData").SelectNodes("Value");
            var length = nodeWarnings.Count;
            for (var i = 0; i < length; i++)
            {
                var warningData = new WarningData();
                var warnCode = nodeWarnings[i].Attributes["idx"].Value;
                // The idx value is both the dictionary key and the translation key. type is not
                // set, so it keeps the default 0.
                warningData.content = TranslationManagerUtil.GeneratepRrarmName(warnCode);
                warningDataDic.Add(warnCode, warningData);
            }

            return warningDataDic;
        }

        /// <summary>
        ///     15. 解析当前设备的config值的map集合
        /// </summary>
        /// <param name="nodeModule"></param>
        /// <returns></returns>
        public Dictionary<int, int> ParseConfigIDValueDic(XmlNode nodeModule)
        {
            // Default configuration values: the idx attribute is the config ID, and the inner text
            // is the value as a number.
            var configIdValuePairDic = new Dictionary<int, int>();
            var defaultConfigDatas =
                nodeModule.SelectNodes("ProductInfo/ConfigInfo/ConfigData/Value");
            if (defaultConfigDatas == null)
            {
                return configIdValuePairDic;
            }

            var length = defaultConfigDatas.Count;
            for (var i = 0; i < length; i++)
            {
                // idx "3" with text "1" adds 3 mapped to 1. A repeated idx makes Add throw.
                var configId = ToInt32(defaultConfigDatas[i].Attributes["idx"].Value);
                var configValue = ToInt32(defaultConfigDatas[i].InnerText);
                configIdValuePairDic.Add(configId, configValue);
            }

            return configIdValuePairDic;
        }


        /// <summary>
        ///     解析节点:Library
        /// </summary>
        public void ParseModuleLibraryData()
        {

            // Reads the sections straight from xmlDocument and does not use the tables filled by
            // the other parsers.
            dto.ModuleLibraryVO couplerVo = new IOConfigTool.dto.ModuleLibraryVO();

            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/Couplers") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_2"));
                // Unlike the coupler parser, this throw is not caught here. It reaches
                // InitXmlDoc's catch, and ParseModuleWarnInfo does not run.
                throw new Exception("请导入正确的配置文件！");
            }

            var nodeDevices = xmlDocument.SelectSingleNode("/XB6SModuleInfo/Couplers").SelectNodes("Device");
            for (var i = 0; i < nodeDevices.Count; i++)
            {
                IOConfigTool.model.ModuleLibrary libraryDevice = new model.ModuleLibrary();
                var nodeModule = nodeDevices[i];
                if (nodeModule.Name == "Device")
                {
                    // Coupler entries get the hexadecimal DeviceID, isMainExtend true, type
                    // "coupler" and DeviceName as label.
                    libraryDevice.deviceID = uint.Parse(nodeModule.SelectSingleNode("DeviceID").InnerText, System.Globalization.NumberStyles.HexNumber);
                    libraryDevice.isMainExtend = true;
                    libraryDevice.type = "coupler";
                    libraryDevice.label = nodeModule.SelectSingleNode("DeviceName").InnerText;
                    libraryDevice.couplerType = nodeModule.SelectSingleNode("CouplerTypeValue").InnerText;
                }

                couplerVo.data.Add(libraryDevice);
            }

            couplerVo.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Coupler");
            couplerVo.type = "Coupler";
            // The coupler group is the first entry of moduleLibraryVOS.
            moduleLibraryVOS.Add(couplerVo);


            //拓展模块
            IOConfigTool.dto.ModuleLibraryVO functionVO = new IOConfigTool.dto.ModuleLibraryVO();
            IOConfigTool.dto.ModuleLibraryVO analogVO = new IOConfigTool.dto.ModuleLibraryVO();
            IOConfigTool.dto.ModuleLibraryVO digitalVO = new IOConfigTool.dto.ModuleLibraryVO();
            IOConfigTool.dto.ModuleLibraryVO extendVO = new IOConfigTool.dto.ModuleLibraryVO();
            IOConfigTool.dto.ModuleLibraryVO valveVO = new IOConfigTool.dto.ModuleLibraryVO();
            IOConfigTool.dto.ModuleLibraryVO sensorVO = new IOConfigTool.dto.ModuleLibraryVO();
            // Labels are set for every group, but each group's type is set only when a module is
            // added to it.
            extendVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Extend");
            digitalVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Digital");
            analogVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Analog");
            functionVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Function");
            valveVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_ValveTerminal");
            sensorVO.label = TranslationManagerUtil.GeneratepRrarmName("ModuleType_Sensor");

            // Without a Modules section, none of the five groups added below is appended. The
            // sensor group is still added at the end.
            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/Modules") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_3"));
            }
            else
            {
                var moduleNodes = xmlDocument.SelectSingleNode("/XB6SModuleInfo/Modules").SelectNodes("Module");
                for (var i = 0; i < moduleNodes.Count; i++)
                {
                    IOConfigTool.model.ModuleLibrary moduleLibrary = new IOConfigTool.model.ModuleLibrary();
                    var nodeModule = moduleNodes[i];
                    if (nodeModule.Name == "Module")
                    {
                        if (nodeModule.SelectSingleNode("ProductInfo") == null)
                        {
                            writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_4"));
                            continue;
                        }

                        if (nodeModule.SelectSingleNode("ProductInfo") != null &&
                            nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText != null)
                        {
                            //1. 基本信息
                            var protocolType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProtocolType").InnerText;
                            // ProductType and MasterType are required here, unlike in
                            // ParseBasicInfo, where they default to 0. A missing node throws out
                            // to InitXmlDoc.
                            var productType = (ModuleProductType)ToInt32(nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProductType").InnerText);
                            var masterType = (ModuleMasterType)ToInt32(nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/MasterType").InnerText);

                            var extendInterfaceCountNode = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ExtendInterfaceCount");
                            int extendInterfaceCount = (extendInterfaceCountNode == null)? 0 :  ToInt32(extendInterfaceCountNode.InnerText);
                            // isExtend is true only when ExtendInterfaceCount exists and is above
                            // 0.
                            if (extendInterfaceCount > 0)
                            {
                                moduleLibrary.isExtend = true;
                            }
                            else
                            {
                                moduleLibrary.isExtend = false;
                            }
                            // XBF gives false, and XBus gives false for SWITCH products and true
                            // for the rest. Any other master type leaves isMainExtend as the new
                            // ModuleLibrary has it.
                            if (masterType ==  ModuleMasterType.XBF)
                            {
                                moduleLibrary.isMainExtend = false;
                            }
                           else if(masterType == ModuleMasterType.XBus)
                            {
                                if (productType == ModuleProductType.SWITCH)
                                {
                                    moduleLibrary.isMainExtend = false;
                                }
                                else
                                {
                                    moduleLibrary.isMainExtend = true;
                                }
                            }
                            
                            moduleLibrary.deviceID = uint.Parse(
                                           nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceIdent/Value").InnerText,
                                           System.Globalization.NumberStyles.HexNumber);
                            moduleLibrary.label = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText;
                            moduleLibrary.type = "module";
                            // Modules are grouped by ProtocolType. A module with an unlisted
                            // ProtocolType is left out of the library but stays in the module
                            // tables.
                            if (protocolType == "Dynamic")
                            {
                                // C01SP variants collapse into one entry. The first label
                                // containing <series>-<C01SPDevice> is renamed to exactly that and
                                // added, and every later variant then finds that label in the
                                // Function group and is skipped.
                                if (moduleLibrary.label.Contains(PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice) && functionVO.data.Exists(v=>v.label == PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice))
                                {
                                    continue;
                                }
                                if (moduleLibrary.label.Contains(PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice))
                                {
                                    moduleLibrary.label = PublicPrarm.equipmentSeries + "-" + PublicPrarm.C01SPDevice;
                                }
                                
                                functionVO.type = "module";
                                functionVO.data.Add(moduleLibrary);
                            }
                            else if (protocolType == "Analog")
                            {
                                analogVO.type = "module";
                                analogVO.data.Add(moduleLibrary);
                            }
                            else if (protocolType == "Digital")
                            {
                                digitalVO.type = "module";
                                digitalVO.data.Add(moduleLibrary);
                            }
                            else if (protocolType == "Extend")
                            {
                                extendVO.type = "module";
                                extendVO.data.Add(moduleLibrary);
                            }
                            else if (protocolType == "ValveTerminal")
                            {
                                valveVO.type = "module";
                                valveVO.data.Add(moduleLibrary);
                            }
                            else if (protocolType == "Sensor")
                            {
                                sensorVO.type = "module";
                                sensorVO.data.Add(moduleLibrary);
                            }
                        }


                    }
                }
                // The five groups are appended in this fixed order, each one even when empty.
                moduleLibraryVOS.Add(digitalVO);
                moduleLibraryVOS.Add(analogVO);
                moduleLibraryVOS.Add(functionVO);
                moduleLibraryVOS.Add(extendVO);
                moduleLibraryVOS.Add(valveVO);
            }

            // Compatible nodes are optional. When absent, the sensor group holds only sensor
            // modules from Modules.
            if (xmlDocument.SelectSingleNode("/XB6SModuleInfo/CompatibleNodes") == null)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_3"));
                // The sensor group still holds the sensor modules collected from Modules.
                moduleLibraryVOS.Add(sensorVO);
                return;
            }

            var compatibleNodes = xmlDocument.SelectSingleNode("/XB6SModuleInfo/CompatibleNodes").SelectNodes("Module");
            for (var i = 0; i < compatibleNodes.Count; i++)
            {
                IOConfigTool.model.ModuleLibrary moduleLibrary = new IOConfigTool.model.ModuleLibrary();
                var nodeModule = compatibleNodes[i];
                if (nodeModule.Name == "Module")
                {
                    if (nodeModule.SelectSingleNode("ProductInfo") == null)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("XML_4"));
                        continue;
                    }

                    if (nodeModule.SelectSingleNode("ProductInfo") != null &&
                        nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText != null)
                    {
                        //1. 基本信息
                        var protocolType = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProtocolType").InnerText;
                        // ProductType and MasterType are required here as well.
                        var productType = (ModuleProductType)ToInt32(nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/ProductType").InnerText);
                        var masterType = (ModuleMasterType)ToInt32(nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceType/MasterType").InnerText);

                        var extendInterfaceCountNode = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/ExtendInterfaceCount");
                        int extendInterfaceCount = (extendInterfaceCountNode == null) ? 0 : ToInt32(extendInterfaceCountNode.InnerText);
                        if (extendInterfaceCount > 0)
                        {
                            moduleLibrary.isExtend = true;
                        }
                        else
                        {
                            moduleLibrary.isExtend = false;
                        }
                        if (masterType == ModuleMasterType.XBF)
                        {
                            moduleLibrary.isMainExtend = false;
                        }
                        else if (masterType == ModuleMasterType.XBus)
                        {
                            if (productType == ModuleProductType.SWITCH)
                            {
                                moduleLibrary.isMainExtend = false;
                            }
                            else
                            {
                                moduleLibrary.isMainExtend = true;
                            }
                        }

                        moduleLibrary.deviceID = uint.Parse(
                                       nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceIdent/Value").InnerText,
                                       System.Globalization.NumberStyles.HexNumber);
                        moduleLibrary.label = nodeModule.SelectSingleNode("ProductInfo/BasicInfo/DeviceName/Value").InnerText;
                        // The sensor group's type is set for every compatible node, but only
                        // Sensor nodes are added. They get type "sensorNode", which sets them
                        // apart from the "module" entries.
                        sensorVO.type = "module";
                        if (protocolType == "Sensor")
                        {
                            moduleLibrary.type = "sensorNode";
                            sensorVO.data.Add(moduleLibrary);
                        }
                    }
                }
            }
            // The sensor group is always the last group appended.
            moduleLibraryVOS.Add(sensorVO);
        }
        #endregion
        #region 外部主动调用获取节点设备信息的方法


        /// <summary>
        ///     通过设备id获取耦合器对象
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public CouplerInfo FindCouplerById(uint deviceId)
        {
            // Returns null for an unknown ID, before InitXmlDoc, and after Dispose.
            if (couplerInfoDicID.ContainsKey(deviceId)) return couplerInfoDicID[deviceId];
            return null;
        }

        /// <summary>
        ///     通过设备类型名称获取耦合器对象
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public CouplerInfo FindCouplerByDeviceName(string deviceName)
        {
            // Name lookup uses the default string comparer, so it is exact and case-sensitive.
            if (couplerInfoDicType.ContainsKey(deviceName)) return couplerInfoDicType[deviceName];
            return null;
        }

        /// <summary>
        ///     通过设备id扩展模块
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public IOModuleInfo FindIoModuleById(uint deviceId)
        {
            // Covers modules and compatible nodes alike, since both are registered in this table.
            if (ioModuleInfoDicID.ContainsKey(deviceId)) return ioModuleInfoDicID[deviceId];
            return null;
        }

        /// <summary>
        ///     通过设备id扩展模块
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public IOModuleInfo FindIoModuleByDeviceName(string deviceName)
        {
            // Exact, case-sensitive lookup by DeviceName over modules and compatible nodes.
            if (ioModuleInfoDicType.ContainsKey(deviceName)) return ioModuleInfoDicType[deviceName];
            return null;
        }

        /// <summary>
        ///     获取模块的报警信息通过报警码
        /// </summary>
        /// <param name="warnCode"></param>
        /// <returns></returns>
        public string GetWarningContentById(string warnCode)
        {
            // Returns "WarnNone" when the code is unknown.
            if (warnInfoDic.ContainsKey(warnCode))
                return warnInfoDic[warnCode].content;
            return "WarnNone";
        }

        /// <summary>
        ///     获取模块的报警信息通过ioModule的模块的id，和报警码
        /// </summary>
        /// <returns></returns>
        public string GetModuleWarningContentById(uint id, string warnCode)
        {
            // The indexer throws KeyNotFoundException for an unknown module ID. A null warning
            // table returns "", and a code missing from a non-null table returns "WarnNone", so
            // callers can tell the cases apart.
            if (ioModuleInfoDicID[id].warningInfoDic == null)
                return "";

            if (ioModuleInfoDicID[id].warningInfoDic.ContainsKey(warnCode))
                return ioModuleInfoDicID[id].warningInfoDic[warnCode].warningContent;
            return "WarnNone";
        }

        /// <summary>
        ///     获取模块的通道报警信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="warnCode"></param>
        /// <returns></returns>
        public string GetChannelWarningContentById(uint id, string warnCode)
        {
            // Same behaviour as GetModuleWarningContentById, for the channel warning table.
            if (ioModuleInfoDicID[id].channelWarningInfoDic == null)
                return "";
            if (ioModuleInfoDicID[id].channelWarningInfoDic.ContainsKey(warnCode))
                return ioModuleInfoDicID[id].channelWarningInfoDic[warnCode].warningContent;
            return "WarnNone";
        }


        #endregion


        #region 配置json解析数据的类

        /// <summary>
        ///     配置工具耦合的类
        /// </summary>
        public class CouplerInfo
        {
            //1.总线协议的设备id
            public uint deviceID { get; set; }

            //2.设备名称string
            public string deviceName { get; set; }

            //3.软件版本
            public string versionInfo { get; set; }

            //4.耦合器的类型：主站、从站
            public string deviceType { get; set; }

            /// <summary>
            /// Translated display name from the key Basic_&lt;DeviceName&gt;_Name.
            /// </summary>
            public string CouplerNameDes { get; set; }


            //5.总线协议类型
            public string protocol { get; set; }


            /// <summary>
            /// CommunicateType read as a number.
            /// </summary>
            public int communicateType { get; set; }

            /// <summary>
            /// ByteAlignment read as a number.
            /// </summary>
            public int byteAlignment { get; set; }

            /// <summary>
            /// StructureData text, kept as read.
            /// </summary>
            public string strucData { get; set; }

            /// <summary>
            /// ElectricValue text, not converted to a number; voltageUse likewise holds the
            /// PowerValue text.
            /// </summary>
            public string electricUse { get; set; }
            public string voltageUse { get; set; }

            /// <summary>
            /// CouplerMac text as read; ip below holds CouplerIP.
            /// </summary>
            public string mac { get; set; }

            public string ip { get; set; }

            /// <summary>
            /// Fixed values assigned by ParseCouplerData, not read from the file.
            /// </summary>
            public string gateway { get; set; }
            public string mask { get; set; }

            /// <summary>
            /// UpProcedureDataLen and DownProcedureDataLen read as numbers.
            /// </summary>
            public int upProcedureDataLen { get; set; }
            public int downProcedureDataLen { get; set; }

            /// <summary>
            /// Required limits read from MaxUpDataLen, MaxDownDataLen and
            /// MaxXBusTransmissionDataLen.
            /// </summary>
            public int maxUpDataLen { get; set; }

            public int maxDownDataLen { get; set; }

            public int maxXBusTransmissionDataLen { get; set; }

            /// <summary>
            /// 扩展模块时是否支持xbf
            /// </summary>
            public bool supportXBF { get; set; }

            /// <summary>
            /// 主站类型 1000 2000 3000 
            /// </summary>
            public  int masterType { get; set; }

            /// <summary>
            /// 通道数据
            /// </summary>
            public IOModuleChannelInfo channelInfo { get; set; }


            /// <summary>
            /// 耦合器参数信息key：配置id
            /// </summary>
            public Dictionary<int, CouplerConfigData> configDataDicId { get; set; }

            /// <summary>
            /// 耦合器参数信息key：配置name
            /// </summary>
            public Dictionary<string, CouplerConfigData> configDataDicName { get; set; }

            /// <summary>
            /// 耦合器参数诊断信息
            /// </summary>
            public List<IOConfigTool.model.DiagInfo> diagInfos { get; set; }

            /// <summary>
            ///     通过id获取配置值
            /// </summary>
            /// <param name="id"></param>
            /// <returns></returns>
            public CouplerConfigData GetConfigValueById(int id)
            {
                // configDataDicId is set for every coupler that ParseCouplerData parses fully. On
                // a CouplerInfo built elsewhere it stays null unless assigned, and ContainsKey
                // would then throw.
                if (configDataDicId.ContainsKey(id)) return configDataDicId[id];
                return null;
            }

            /// <summary>
            ///     通过配置名称获取配置值的id
            /// </summary>
            /// <param name="name"></param>
            /// <returns></returns>
            public CouplerConfigData GetConfigValueByName(string name)
            {
                // Exact, case-sensitive lookup by the parameter's Name text, with the same null
                // rule as GetConfigValueById.
                if (configDataDicName.ContainsKey(name)) return configDataDicName[name];
                return null;
            }
        }

        /// <summary>
        ///     耦合器的参数信息
        /// </summary>
        public class CouplerConfigData
        {
            //1.参数名称
            public string name { get; set; }

            //2.参数Id
            public int id { get; set; }

            //3.参数值长度
            public int dataLen { get; set; }

            //4.参数值
            public string value { get; set; }
        }

        /// <summary>
        ///     警示信息
        /// </summary>
        public class WarningData
        {
            //1.警示类型 :警示0 or 预警1
            public int type { get; set; }

            //2.报警内容
            public string content { get; set; }
        }

        /// <summary>
        ///     解析XB6S扩展模块的类
        /// </summary>
        public class IOModuleInfo
        {
            //1.模块基本信息
            public IOModuleBasicInfo basicInfo { get; set; }

            //2.通道信息
            public IOModuleChannelInfo channelInfo { get; set; }

            //3.配置参数信息集合，按照id排序
            public Dictionary<int, IOModuleConfigInfo> configInfoDic;

            //4.配置参数信息集合，原始数据
            public List<IOModuleConfigInfo> configInfoList;

            //5.诊断信息集合
            public List<IOConfigTool.model.DiagInfo> diagnosisInfos { get; set; }

            //6.模块报警信息
            public Dictionary<string, IOModeleWarningInfo> warningInfoDic { get; set; }

            //7.通道报警信息
            public Dictionary<string, IOModeleWarningInfo> channelWarningInfoDic { get; set; }

            /// <summary>
            /// Filled by ParseReserveInfo, keyed by ReserveValue ID.
            /// </summary>
            public Dictionary<int, IOModuleReserveInfo> reserveInfoDic { get; set; }

            /// <summary>
            /// Default configuration values from ConfigData/Value, mapping config ID to a number.
            /// </summary>
            public Dictionary<int, int> configIDValuePairDic { get; set; }

            //10.配置参数信息集合，按照ID分组
            public Dictionary<string,List<IOModuleConfigInfo>> setIoModuleConfigInfoDic;

            //11.兼容器通信配置参数
            public List<IOModuleConfigInfo> communicateConfigInfos;

            /// <summary>
            /// configInfoDic, configInfoList and setIoModuleConfigInfoDic are fields so that
            /// ParseConfigInfo can pass them by ref. configInfoDic stays null for modules whose
            /// ModuleType is not Digital, Analog or Dynamic, and this method then throws
            /// NullReferenceException.
            /// </summary>
            public IOModuleConfigInfo GetConfigValueById(int id)
            {
                if (configInfoDic.ContainsKey(id)) return configInfoDic[id];
                return null;
            }
        }

        /// <summary>
        ///     sxml扩展模块的基本信息
        /// </summary>
        public class IOModuleBasicInfo
        {
            /// <summary>
            /// VendorIdent text. It also prefixes the enumType keys of Dynamic modules.
            /// </summary>
            public string vendorID { get; set; }

            /// <summary>
            /// Parsed from DeviceIdent as hexadecimal; the key of ioModuleInfoDicID.
            /// </summary>
            public uint deviceID { get; set; }

            public string deviceType { get; set; }

            /// <summary>
            /// ProtocolType text. ParseModuleLibraryData groups modules by the same node.
            /// </summary>
            public string deviceProtocolType { get; set; }

            public string vendorName { get; set; }

            public string deviceName { get; set; }

            public string productName { get; set; }

            public string softwareVersion { get; set; }

            public string hardwareVersion { get; set; }

            public string protocolName { get; set; }

            public string protocolVersion { get; set; }

            public string extensionArea { get; set; }

            public string ioModuleShowType { get; set; }

            /// <summary>
            /// CurrentConsumption as a number.
            /// </summary>
            public int electricUse { get; set; }

            /// <summary>
            /// Digital, Analog or Dynamic selects the channel and configuration parsers; other
            /// values leave channelInfo null.
            /// </summary>
            public string moduleType { get; set; }

            /// <summary>
            /// 0 when the MasterType node is absent.
            /// </summary>
            public int masterType { get; set; }

            public int productType { get; set; }

            /// <summary>
            /// The module's own StructData, or the document-wide IOStrucData when it has none.
            /// </summary>
            public string structData { get; set; }

            /// <summary>
            /// 可扩展从站模块数量
            /// </summary>
            public int extendInterfaceCount { get; set; }
        }

        /// <summary>
        ///     分析扩展模块的通道实体类
        /// </summary>
        public class IOModuleChannelInfo
        {
            /// <summary>
            /// DownOrUp read as a number; couplers without ChannelInfo get 3.
            /// </summary>
            public int downOrUp { get; set; }
            public List<ChannelInfoObject> upChannelInfoList { get; set; }

            /// <summary>
            /// End offset of the last up channel processed: byteOffset plus dataLen.
            /// </summary>
            public int upChannelDataLen { get; set; }

            public List<ChannelInfoObject> downChannelInfoList { get; set; }

            /// <summary>
            /// End offset of the last down channel processed. For Dynamic modules this includes
            /// reserved channels with ID 0.
            /// </summary>
            public int downChannelDataLen { get; set; }
        }

        /// <summary>
        /// One channel entry. Digital channels set only id, name and dataType. Analog channels add
        /// dataLen and a packed byteOffset, while coupler and Dynamic channels take their offsets
        /// and enName from the file.
        /// </summary>
        public class ChannelInfoObject
        {
            //内部临时变量Type
            public string type { get; set; }

            public int id { get; set; }
            public string name { get; set; }

            public string enName { get; set; }
            public string dataType { get; set; }

            /// <summary>
            /// Length in bytes: Bitsize divided by 8, at least 1.
            /// </summary>
            public int dataLen { get; set; }

            /// <summary>
            /// Start byte, read from the file or packed from 0 for analog channels.
            /// </summary>
            public int byteOffset { get; set; }

            /// <summary>
            /// Bit position from BitOffset; 0 for Digital and Analog channels.
            /// </summary>
            public int bitOffset { get; set; }

            /// <summary>
            /// "0" and "1" for BOOL download channels, MinValue and MaxValue text for other
            /// download channels, and unset for upload channels.
            /// </summary>
            public string minValue { get; set; }

            public string maxValue { get; set; }
        }

        /// <summary>
        ///     模块的配置参数信息
        /// </summary>
        public class IOModuleConfigInfo
        {
            public int id { get; set; }

            public string dataType { get; set; }

            /// <summary>
            /// Default value as text. For compatible-node communication parameters it holds a
            /// ConfigValueGroup ID.
            /// </summary>
            public string defaultValue { get; set; }

            public string minValue { get; set; }

            public string maxValue { get; set; }

            public string paraName { get; set; }

            /// <summary>
            /// English name, from the Value node for Digital and Analog modules and from EnName or
            /// ParamEnName elsewhere.
            /// </summary>
            public string paraEnName { get; set; }

            /// <summary>
            /// ByteLen for Digital and Analog modules, otherwise derived from the data type, with
            /// -1 for unlisted types.
            /// </summary>
            public int valueLen { get; set; }

            //配置参数的枚举类型
            public string enumType { get; set; }
        }

        /// <summary>
        ///     模块的报警信息
        /// </summary>
        public class IOModeleWarningInfo
        {
            //警报码
            public string warningCode { get; set; }

            //警报内容
            public string warningContent { get; set; }
        }

        /// <summary>
        ///     模块保留配置参数信息
        /// </summary>
        public class IOModuleReserveInfo
        {
            /// <summary>
            /// ReserveValue ID, also the key in reserveInfoDic.
            /// </summary>
            public int id { get; set; }

            public string dataType { get; set; }

            /// <summary>
            /// SameTypeNum as read, without raising 0 to 1.
            /// </summary>
            public int repeateTypeNum { get; set; }

            public string defaultValue { get; set; }

            public string minValue { get; set; }

            public string maxValue { get; set; }
        }

        #endregion
    }
}
