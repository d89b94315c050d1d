/*
 * Wraps one UdpComm command object so callers can query and configure couplers, their IO modules
 * and attached switches over Ethernet, EtherCAT or a serial port. Most public methods first
 * re-target the link using the global PublicPrarm.communicateType and the given address, then
 * issue one Cmd call on udpCl and return its status, some logging failures first. Replies land
 * either in ref arguments or in this instance's public fields (IOInfoList,
 * upLoadData/upLoadDataLen, downLoadData/downLoadDataLen, paraInfoNum), so a caller reads those
 * fields after the matching Get call. Every call goes through the same udpCl, so each one
 * re-targets the link that the previous call left set.
 */
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.dto.coupler;
using IOConfigTool.dto.device;
using IOConfigTool.model;
using IOConfigTool.service;
using IOConfigTool.util;
using log4net.Plugin;
using Newtonsoft.Json;
using nsUdpComm;
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static SCADAParser.PtlParser;

public class AnalysisLowerComputerMsg
{
    /// <summary>
    /// The single command channel used by every method here; its target is changed in place before
    /// each command rather than a new channel being created per device.
    /// </summary>
    public UdpComm udpCl = new UdpComm();

    /// <summary>
    /// Shared singleton; serial setup done here (close, init) affects any other user of the same
    /// instance.
    /// </summary>
    private SerialService serialService = SerialService.serialServiceInstance;
    private EtherCatService ethercatService = EtherCatService.Instance;

    /// <summary>
    /// Shared singleton whose IP is overwritten by InitParamByCommunicateType and
    /// GetOneCouplerConfigInfo whenever the link type is EtherCAT.
    /// </summary>
    private EtherCATCommon etherCATCommon = EtherCATCommon.Instance;

    public List<SCADAParser.CouplerConfigInfo> couplerConfigInfoList = new List<SCADAParser.CouplerConfigInfo>();//收到的耦合器信息

    /// <summary>
    /// Filled through a ref argument by GetIOModuleInfo; it holds whatever the most recent module
    /// query produced.
    /// </summary>
    public List<SCADAParser.IOBaseInfo> IOInfoList;//收到的设备信息

    /// <summary>
    /// Fixed 2048-byte receive buffer for GetUpChannelData; only the first upLoadDataLen bytes are
    /// meaningful after a call.
    /// </summary>
    public byte[] upLoadData = new byte[2048];//收到的上行数据

    public int upLoadDataLen;

    /// <summary>
    /// Fixed 2048-byte receive buffer for GetDownChannelData; valid length is in downLoadDataLen.
    /// SetChannelData takes its own buffer and does not use this field.
    /// </summary>
    public byte[] downLoadData = new byte[2048];//收到的下行数据

    public int downLoadDataLen;

    public SCADAParser.ParaDiagAlertInfo[] paraInfo;

    /// <summary>
    /// Entry count written by GetDiagData alongside the array it returns through its ref argument.
    /// </summary>
    public int paraInfoNum;

    public string returnToWebMsg;

    private WriteLog writeLog = new WriteLog();

    /// <summary>
    /// 存储接收到的警告数据结构
    /// </summary>
    public class RecvedWarnData
    {
        /// <summary>
        /// Address of the coupler that sent this warning reply, taken from the IP list iterated in
        /// GetWarnData.
        /// </summary>
        public string ip { get; set; }

        public byte[] recvBuf { get; set; }

        public int recvLen { get; set; }

        /// <summary>
        /// The buffer is stored by reference, not copied; GetWarnData allocates a fresh array per
        /// IP so entries never share a buffer.
        /// </summary>
        public RecvedWarnData(string ipValue, byte[] recvBufValue, int recvLenValue)
        {
            this.ip = ipValue;
            this.recvBuf = recvBufValue;
            this.recvLen = recvLenValue;
        }
    }

    /// <summary>
    /// 获取指定IP地址的MAC地址
    /// </summary>
    /// <param name="dest">IP地址的整数表示</param>
    /// <param name="host">本机IP地址的整数表示</param>
    /// <param name="mac">返回的MAC地址</param>
    /// <param name="length">MAC地址长度</param>
    /// <returns>找到双方的MAC地址，就为零，否则为非零</returns>
    [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
    private static extern int SendARP(int dest, int host, ref long mac, ref int length);

    /// <summary>
    ///     把字符串转换为unsigned long对象
    /// </summary>
    /// <param name="ip"></param>
    /// <returns></returns>
    [DllImport("Ws2_32.dll", EntryPoint = "inet_addr")]
    private static extern int inet_addr(string ip);

    /// <summary>
    /// A negative init status is only written to the log; nothing is returned, so callers go on to
    /// send their command regardless.
    /// </summary>
    public void SetDstCouplerIpPort(string ipAddr, UInt16 port)
    {
        int sts = udpCl.UdpSocketInit(ipAddr, port);
        if (sts < 0)
        {
            this.writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("UdpSocketInitFail"));
        }
    }

    /// <summary>
    /// Only Ethernet and EtherCAT have cases; for Serial or any other type the switch does nothing,
    /// and the port argument is used only on the Ethernet path.
    /// </summary>
    public void InitParamByCommunicateType(CommunicateType communicateType, string ipAddr, UInt16 port)
    {
        switch (communicateType)
        {
            case CommunicateType.Ethernet:
                //UDP通讯
                SetDstCouplerIpPort(ipAddr, port);
                break;
            case CommunicateType.EtherCAT:
                etherCATCommon.SetIP(ipAddr);
                break;
        }
    }

    /// <summary>
    /// 通过IP端口读取耦合器配置信息
    /// </summary>
    /// <param name="ipAddr">IP地址</param>
    /// <param name="port">端口号</param>
    /// <param name="CouplerConfigInfo">耦合器配置信息</param>
    /// <returns>0:表示连接成功，其他表示连接失败</returns>
    public int GetOneCouplerConfigInfo(string ipAddr, UInt16 port, ref SCADAParser.CouplerConfigInfo CouplerConfigInfo)
    {
        string activeIpOrCom = string.Empty;

        //根据通讯类型，设置通讯参数
        if (PublicPrarm.communicateType == CommunicateType.Ethernet)
        {
            //UDP通讯
            SetDstCouplerIpPort(ipAddr, port);
            activeIpOrCom = ipAddr;
        }
        else if (PublicPrarm.communicateType == CommunicateType.Serial)
        {
            // The port is closed before being reopened on PublicPrarm.comName, so each call starts
            // from a freshly initialised serial link; ipAddr and port are not used on this path.
            serialService.Close();
            //串口通讯
            serialService.SerialPortInit(PublicPrarm.comName);
            activeIpOrCom = PublicPrarm.comName;

        }
        else if (PublicPrarm.communicateType == CommunicateType.EtherCAT)
        {
            //EtherCAT通讯
            etherCATCommon.SetIP(ipAddr);
            activeIpOrCom = ipAddr;

        }

        // The command fills the ref struct; only -1 is treated as failure, so any other status,
        // including other negatives, makes this method return 0.
        int sts = udpCl.CmdOneCouplerConfigInfo(ref CouplerConfigInfo);
        if (sts == -1)
        {
            // On failure the message goes both to the web log bar with status "Error" and to the
            // log file.
            string status = "Error";
            string log = TranslationManagerUtil.GenerateLog("CouplerConnect_16");
            writeLog.SetWebLogBarMsg(status, log);
            writeLog.WriteLogInfo(log);
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 根据IP扫描耦合器
    /// </summary>
    /// <param name="localIP"></param>
    /// <param name="scanType"></param>
    /// <param name="ipAddressInfos"></param>
    /// <param name="couplerConfigInfoDict"></param>
    /// <returns></returns>
    public string GetCouplerInfoByScan(string localIP, int scanType, List<IPAddressInfo> ipAddressInfos, ref Dictionary<string, SCADAParser.CouplerConfigInfo> couplerConfigInfoDict)
    {
        // Returns a status string rather than a code; the result dictionary is filled through the
        // ref argument.
        string status = "ScanSuccessed";
        List<string> ipList = new List<string>();

        // The scan fills both the coupler dictionary and the list of responding IPs.
        int scanSts = udpCl.CmdScanConfigInfo(ref couplerConfigInfoDict, ref ipList, localIP, scanType, ipAddressInfos);

        // A scan counts as failed either on -1 or when no IP answered, so a scan that completes
        // with no couplers found still reports "ScanFailed".
        if (scanSts == -1 || ipList.Count == 0)
        {
            string log = TranslationManagerUtil.GenerateLog("CouplerScan_13");
            writeLog.WriteLogInfo(log);
            status = "ScanFailed";
        }

        return status;
    }

    /// <summary>
    /// 根据串口扫描耦合器
    /// </summary>
    /// <param name="comName"></param>
    /// <param name="couplerConfigInfoDict"></param>
    /// <returns></returns>
    public string GetCouplerInfoByScan(string comName, ref Dictionary<string, SCADAParser.CouplerConfigInfo> couplerConfigInfoDict)
    {
        string status = "ScanSuccessed";

        // Unlike the IP scan, only a -1 status marks failure here; there is no check on how many
        // couplers were found.
        int scanSts = udpCl.CmdScanConfigInfo(ref couplerConfigInfoDict, comName);

        if (scanSts == -1)
        {
            string log = TranslationManagerUtil.GenerateLog("Serial_19_ScanFailed", comName);
            writeLog.WriteLogInfo(log);
            status = "ScanFailed";
        }

        return status;
    }

    /// <summary>
    /// EtherCAT variant of the scan: takes no address, fills the dictionary through the ref
    /// argument and reports "ScanFailed" only when the command returns -1.
    /// </summary>
    public string GetCouplerInfoByEtherCATScan(ref Dictionary<string, SCADAParser.CouplerConfigInfo> couplerConfigInfoDict)
    {
        string status = "ScanSuccessed";

        int scanSts = udpCl.CmdByEtherCATScanConfigInfo(ref couplerConfigInfoDict);

        if (scanSts == -1)
        {
            string log = TranslationManagerUtil.GenerateLog("ConnectToCouplerFail");
            writeLog.WriteLogInfo(log);
            status = "ScanFailed";
        }

        return status;
    }

    /// <summary>
    /// 获取IO模块的基本信息
    /// </summary>
    /// <param name="moduleIdx">IO模块的序号</param>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <returns></returns>
    public int GetIOModuleInfo(int moduleIdx, string ipAddr, UInt16 port)
    {
        // Re-targets the link from the global link type before the query, so a serial session uses
        // whatever port is already open.
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);

        int moduleIdxBegin, moduleIdxEnd;
        moduleIdxBegin = 0;
        moduleIdxEnd = 0;
        // The reply is written into the shared IOInfoList field, so the result is read from that
        // field after this returns, not from the return value. moduleIdxBegin and moduleIdxEnd
        // are reset to 0 and then discarded.
        return udpCl.CmdGetIOBaseInfo(moduleIdx, ref moduleIdxBegin, ref moduleIdxEnd, ref IOInfoList);
    }

    /// <summary>
    /// The device-side result is passed back through status, separately from the returned command
    /// code, which is handed back unchanged.
    /// </summary>
    public int SetModulePara(int moduleIdx, SCADAParser.ParaDiagAlertInfo[] paraInfo, int paraNum, string ipAddr, UInt16 port, ref int status)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        return udpCl.CmdSetModuleParaInfo(moduleIdx, paraInfo, paraNum, ref status);
    }
    public int SetAttributeSetting(int moduleIdx, string ipAddr, UInt16 port, SCADAParser.AttributeSettingInfo attrSettingInfo)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        return udpCl.CmdAttributeSetting(moduleIdx, attrSettingInfo);
    }

    /// <summary>
    /// The reply goes into the upLoadData and upLoadDataLen fields, so read them after this returns
    /// and before another call overwrites them.
    /// </summary>
    public int GetUpChannelData(string ipAddr, UInt16 port)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        return udpCl.CmdReqUploadData(ref this.upLoadData, ref this.upLoadDataLen);
    }

    public int GetDownChannelData(string ipAddr, UInt16 port)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);

        // Fills downLoadData and downLoadDataLen on this instance; the return value is the command
        // status only.
        return udpCl.CmdReqDownloadData(ref this.downLoadData, ref this.downLoadDataLen);
    }

    /// <summary>
    /// Sends the caller's own buffer; the parameters hide the fields of the same names, so those
    /// fields are not touched.
    /// </summary>
    public int SetChannelData(string ipAddr, UInt16 port, byte[] downLoadData, int downLoadDataLen)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        return udpCl.CmdSetDownloadData(downLoadData, downLoadDataLen);
    }

    public int GetWarnData(ref List<RecvedWarnData> warnDataList)
    {
        // Warnings are always requested on the fixed coupler UDP port, whatever port other calls
        // used.
        UInt16 port = UdpComm.COUPLER_UDP_PORT;

        // Polls each configured IP in order. Stops at the first -1 and returns it; entries already
        // added stay in the list. Example: with three IPs where the second fails, the list gains
        // one entry and -1 is returned.
        foreach (var ip in Program.getPackageConfigData.ipList)
        {
            byte[] recvBuf = new byte[2048];

            if (PublicPrarm.communicateType == CommunicateType.Serial)
            {
                // On serial the port is reopened only if it is not already open, and the same
                // serial link is used for every IP in the list.
                if (!serialService.GetSerialPortStatus())
                {
                    serialService.SerialPortInit(PublicPrarm.comName);
                }
            }
            else
            {
                InitParamByCommunicateType(PublicPrarm.communicateType, ip, port);
            }
            int recvLen = 0;
            if (udpCl.CmdReqWarnMsg(ref recvBuf, ref recvLen) == -1)
            {
                return -1;
            }
            // Records recvLen with the buffer, since only that many of the 2048 bytes hold reply
            // data.
            RecvedWarnData tempData = new RecvedWarnData(ip, recvBuf, recvLen);
            warnDataList.Add(tempData);
        }

        return 0;
    }

    public int GetDiagData(int moduleIdx, string ipAddr, UInt16 port, ref SCADAParser.ParaDiagAlertInfo[] cparaInfo)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // The entry count is written to the paraInfoNum field while the entries come back through
        // cparaInfo.
        return udpCl.CmdReqDiagMsg(moduleIdx, ref cparaInfo, ref paraInfoNum);
    }

    public int DebugOrTakeOver(CouplerDebugMode mode, string ipAddr, UInt16 port)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Switches the coupler into the given debug or take-over mode and returns the command
        // status unchanged.
        return udpCl.CmdStartDebugTakeOver(mode);
    }

    public int GetXBusSatusOfCoupler(string ipAddr, UInt16 port, ref int xbusStatus)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        return udpCl.CmdGetXBusSatusOfCoupler(ref xbusStatus);
    }

    public int SetSaveIOModuleIdsInfo(string ipAddr, UInt16 port, List<Byte[]> ioDeviceList)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Only -1 is treated as failure and reported to both the web log bar and the log file; any
        // other status returns 0.
        int sts = udpCl.CmdSaveIOModuleIdsInfo(ioDeviceList);

        if (sts == -1)
        {

            string log = TranslationManagerUtil.GenerateLog("Attribute_12");
            writeLog.SetWebLogBarMsg("Error", log);
            writeLog.WriteLogInfo(log);
            return -1;
        }
        return 0;
    }

    public int SetSaveXBFTopology(string ipAddr, UInt16 port, byte XBFTopologyCount, Byte[] nodeListBytes)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Sends the node count and the packed node bytes in one command; failure handling matches
        // the IO module save above.
        int sts = udpCl.CmdSaveXBFTopology(XBFTopologyCount, nodeListBytes);
        if (sts == -1)
        {
            string log = TranslationManagerUtil.GenerateLog("SaveXBFTopologyFail");
            writeLog.SetWebLogBarMsg("Error", log);
            writeLog.WriteLogInfo(log);
            return -1;
        }
        return 0;
    }

    public int RebootCoupler(string ipAddr, UInt16 port)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Returns the command status unchanged, with no logging.
        return udpCl.CmdRebootCoupler();
    }

    public int GetTopologyOfXBF(string ipAddr, UInt16 port, int ioModuleCountOfXbus,ref TopologyConvertedInfo topologyInfo)
    {
        // The link is set up once, before the retries, not again per attempt.
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        int tryTimes = 0;
        int sts = -1;

        // tryTimes runs 0, 1, 2, giving at most three attempts; the loop stops at the first status
        // of 0 or more, and otherwise the last failing status is returned.
        while (tryTimes <= 2)
        {
            sts = udpCl.CmdGetTopologyOfXBF(ioModuleCountOfXbus,ref topologyInfo);
            if (sts >= 0)
            {
                break;
            }
            tryTimes++;
        }
        return sts;
    }

    /// <summary>
    /// 获取交换机的连接状态
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int GetSwitchConnectionStatus(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Any negative status collapses to -1 and any non-negative one to 0, so callers cannot see
        // the exact code.
        int sts = udpCl.CmdGetSwitchConnectionStatus(location);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 设置交换机与固件协议流兼容设备的节点物理层协议D内容
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int SetCompatibleNodeDeviceCContent(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, Byte[] data)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Same mapping as the other switch commands: negative becomes -1, everything else 0, with
        // no logging.
        int sts = udpCl.CmdSetCompatibleNodeDeviceCContent(location, data);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 设置交换机波特率映射
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int SetSwitchBaudrateMapping(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, int compatibleNodeRateParamId, List<BaudrateMappingDTO> baudrateMappings)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Sends the rate parameter id and the whole mapping list in one command; negative results
        // become -1.
        int sts = udpCl.CmdSetSwitchBaudrateMapping(location, compatibleNodeRateParamId, baudrateMappings);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 配置交换机初始化配置
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int SetSwitchPortInitConfig(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, ParaDiagAlertInfo[] paraInfo, int paraNum)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // paraNum tells the command how many entries of paraInfo to send.
        int sts = udpCl.CmdSetSwitchPortInitConfig(location, paraInfo, paraNum);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 配置交换机端口通讯设置
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int SetSwitchPortCommConfig(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, List<NodePortCommConfigDTO> nodePortCommConfigDTOs)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Sends the full list of port settings in one command; negative results become -1 without
        // logging.
        int sts = udpCl.CmdSetSwitchPortCommConfig(location, nodePortCommConfigDTOs);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 交换机大文件传输
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    public int SetSwitchBigFileTransfer(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, Byte[] data)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // The whole byte array is handed to one command call; negative results become -1.
        int sts = udpCl.CmdSwitchBigFileTransfer(location, data);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 交换机固件升级
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <param name="firmwareData"></param>
    /// <returns></returns>
    public int SetSwitchFirmwareUpgrade(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, Byte[] firmwareData, int delayTime)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Only -1 counts as failure here and is logged; other negative statuses return 0, unlike
        // the other switch commands which map every negative to -1.
        int sts = udpCl.CmdSwitchFirmwareUpgrade(location, firmwareData, delayTime);
        if (sts == -1)
        {
            string log = TranslationManagerUtil.GenerateLog("SwitchFirmwareUpgrade_Fail");
            writeLog.WriteLogInfo(log);
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 交换机软重启
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public int SetSwitchSoftReboot(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Negative status becomes -1; no log entry is written.
        int sts = udpCl.CmdSwitchSoftReboot(location);
        if (sts < 0)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// 获取交换机的基础信息
    /// </summary>
    /// <param name="ipAddr"></param>
    /// <param name="port"></param>
    /// <param name="location"></param>
    /// <param name="switchBasicInfo"></param>
    /// <returns></returns>
    public int GetSwitchBasicInfo(string ipAddr, UInt16 port, CouplerDTO.SwitchLocationInfo location, ref SwitchBasicInfo switchBasicInfo)
    {
        InitParamByCommunicateType(PublicPrarm.communicateType, ipAddr, port);
        // Fills switchBasicInfo through the ref argument; only -1 is treated as failure and
        // reported to both the web log bar and the log file.
        int sts = udpCl.CmdGetSwitchBasicInfo(location, ref switchBasicInfo);
        if (sts == -1)
        {
            string log = TranslationManagerUtil.GenerateLog("SwitchBasicInfo_Fail");
            writeLog.SetWebLogBarMsg("Error", log);
            writeLog.WriteLogInfo(log);
            return -1;
        }
        return 0;
    }
}
