/*
 * Each Cmd method hands a PtlParser request builder and a reply parser to Exchange, which builds
 * into the shared send buffer, moves the frame through TransData for the chosen transport, and
 * parses the reply where it landed. Values leave the parser lambdas through captured locals that
 * are copied to the caller's ref parameters afterwards. Large payloads go through TransPackets,
 * which slices them into numbered packets and requires each reply to confirm the packet number.
 * The Ethernet scan opens its own temporary socket, sends to many addresses and collects replies
 * until a quiet period; the serial and EtherCAT scans ask one coupler per exchange.
 */
using IOConfigTool;
using IOConfigTool.common;
using IOConfigTool.dto.coupler;
using IOConfigTool.dto.device;
using IOConfigTool.model;
using IOConfigTool.service;
using IOConfigTool.util;
using SCADAParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static SCADAParser.PtlParser;

namespace nsUdpComm
{
    /// <summary>
    /// 耦合器命令层：用PtlParser组帧/解析，按PublicPrarm.communicateType选择传输
    /// (以太网UdpSock、串口SerialService、EtherCAT EtherCATCommon)。
    /// Every Cmd method returns 0 on success and -1 on any failure (send, time-out, bad reply or a
    /// non-zero status byte). Each instance owns one UdpSock; its buffers serve all transports.
    /// </summary>
    public class UdpComm
    {
        /// <summary>
        /// The coupler listens on this UDP port; the scan has no port parameter of its own.
        /// </summary>
        public const ushort COUPLER_UDP_PORT = 50001;
        /// <summary>
        /// Data bytes per packet of the looped transfers (firmware, device C content, big file).
        /// It keeps every frame under the 1024-byte data limit and inside one EoE frame.
        /// </summary>
        public const int PKG_DATA_SIZE = 512;
        /// <summary>
        /// Port communication entries (tag, length, 28 bytes) per 0x14/05 frame: 17 × 30 = 510.
        /// </summary>
        private const int PORT_COMM_CONFIG_PER_PKG = PKG_DATA_SIZE / 30;

        /// <summary>
        /// Raised with a severity such as "Warn" or "Error" plus the log text, only when something
        /// is subscribed.
        /// </summary>
        public delegate void SendLogToweb(string type, string info);
        public static event SendLogToweb GetLogToweb;

        /// <summary>
        /// A builder writes one request frame at buffer[0] and reports its length in dataLen;
        /// lambdas bind each command's own arguments.
        /// </summary>
        private delegate ErrNo ReqBuilder(byte[] buffer, ref int dataLen);

        /// <summary>
        /// Its sendBuff and recvBuff are reused by every command of this instance, whatever the
        /// transport.
        /// </summary>
        private UdpSock udpSock = new UdpSock();
        private SerialService serialService = SerialService.serialServiceInstance;
        private EtherCATCommon etherCATCommon = EtherCATCommon.Instance;
        WriteLog writeLog = new WriteLog();

        /// <summary>
        /// The socket is created on the first call only; later calls just change the target, so
        /// one socket serves every request of this instance.
        /// </summary>
        public int UdpSocketInit(string ipAddr, ushort port)
        {
            if (udpSock.clientSocket == null)
            {
                return udpSock.CreateSocket(ipAddr, port);
            }
            udpSock.SetDstAddrIpPort(ipAddr, port);
            return 0;
        }

        public void UdpSetDstAddrIpPort(string ipAddr, ushort port)
        {
            // Same as UdpSocketInit, creating the socket if none exists yet, with the result
            // discarded.
            UdpSocketInit(ipAddr, port);
        }

        /// <summary>
        /// Sends sendLen bytes of udpSock.sendBuff. On success recvBuf holds the whole reply frame
        /// from index 0 and recvLen its length (serial: CRC removed; EtherCAT: the UDP payload).
        /// </summary>
        private int TransData(CommunicateType type, ComunicateFunction func, int sendLen, ref byte[] recvBuf, ref int recvLen, int timeOut)
        {
            // Every transport sends from the UDP socket's send buffer, so serial and EtherCAT
            // frames are built there too.
            byte[] sendBuf = udpSock.sendBuff;
            switch (type)
            {
                case CommunicateType.Ethernet:
                    // Serial and EtherCAT instead receive through the ref recvBuf they are handed,
                    // which Exchange also starts at recvBuff.
                    recvBuf = udpSock.recvBuff;
                    int ret;
                    if (func == ComunicateFunction.warn)
                    {
                        ret = udpSock.TransWarnDataToCoupler(sendBuf, sendLen, 0, ref recvBuf, ref recvLen, 0, timeOut);
                    }
                    else if (func == ComunicateFunction.scan)
                    {
                        // 任意源地址应答，超时重发（GETONE_RECV_TIMEOUT）
                        ret = udpSock.TransGetCouplerModuleDataToCoupler(sendBuf, sendLen, 0, ref recvBuf, ref recvLen, 0);
                    }
                    else
                    {
                        ret = udpSock.TransDataToCoupler(sendBuf, sendLen, 0, ref recvBuf, ref recvLen, 0, timeOut);
                    }
                    // Any non-zero socket result, whatever its value, becomes -1.
                    return ret == 0 ? 0 : -1;
                case CommunicateType.Serial:
                    // The serial link is never given less than its own common time-out.
                    int serialTimeOut = Math.Max(timeOut, (int)SerialService.SerialFuncNumTimeOut.common);
                    // Serial and EtherCAT report success as a positive count, Ethernet as 0; both
                    // become 0 here. A caller's time-out shorter than the serial common value is
                    // raised to it.
                    return serialService.TransDataUseSerialPort(sendBuf, sendLen, ref recvBuf, ref recvLen, serialTimeOut) > 0 ? 0 : -1;
                case CommunicateType.EtherCAT:
                    // Destination is the last EtherCATCommon.SetIP; the poll time is fixed there.
                    return etherCATCommon.TransDataToEcCoupler(sendLen, sendBuf, ref recvBuf, ref recvLen) > 0 ? 0 : -1;
                default:
                    // An unknown transport type fails without sending anything.
                    return -1;
            }
        }

        /// <summary>
        /// One request/reply: build into sendBuff, transfer, parse. A parser or builder that
        /// throws (bad TLV, bad parameter length) counts as a failure.
        /// </summary>
        private int Exchange(CommunicateType type, ComunicateFunction func, ReqBuilder build, Func<byte[], int, ErrNo> parse, int timeOut)
        {
            try
            {
                int sendLen = 0;
                // A failed build sends nothing.
                if (build(udpSock.sendBuff, ref sendLen) != ErrNo.SUCCESS)
                {
                    return -1;
                }
                byte[] recvBuf = udpSock.recvBuff;
                int recvLen = 0;
                if (TransData(type, func, sendLen, ref recvBuf, ref recvLen, timeOut) != 0)
                {
                    return -1;
                }
                // The parser sees only recvLen bytes; results must be copied out by the lambda
                // before the next exchange reuses the buffer.
                return parse(recvBuf, recvLen) == ErrNo.SUCCESS ? 0 : -1;
            }
            catch (Exception ex)
            {
                // The message and the full exception are both logged, while the caller sees only
                // -1.
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Except_1", ex.Message));
                writeLog.WriteLogError(ex);
                return -1;
            }
        }

        private int Exchange(ReqBuilder build, Func<byte[], int, ErrNo> parse, int timeOut)
        {
            // Reads the global transport type at call time; the common function sends Ethernet
            // requests through TransDataToCoupler.
            return Exchange(PublicPrarm.communicateType, ComunicateFunction.common, build, parse, timeOut);
        }

        /// <summary>
        /// Splits data into PKG_DATA_SIZE packets (at least one, possibly empty) and hands them to
        /// sendPkg(total, current 1-based, packet) in order; the first failure ends the transfer.
        /// delayTime is waited once after the first packet is acknowledged (flash erase).
        /// </summary>
        private int TransPackets(byte[] data, int maxPkgNum, int delayTime, bool showPersent, Func<int, int, byte[], int> sendPkg)
        {
            int dataLen = data == null ? 0 : data.Length;
            // Example: 1300 bytes give total 3 (512, 512, 276); null or empty data still gives one
            // packet with no data.
            int total = Math.Max(1, (dataLen + PKG_DATA_SIZE - 1) / PKG_DATA_SIZE);
            // Checked before anything is sent. Callers pass byte.MaxValue or ushort.MaxValue, so
            // their later casts of total and cur to byte or ushort stay in range.
            if (total > maxPkgNum)
            {
                return -1;
            }
            for (int cur = 1; cur <= total; cur++)
            {
                int offset = (cur - 1) * PKG_DATA_SIZE;
                // The last packet holds the remainder: offset 1024 of 1300 bytes gives 276.
                byte[] pkg = new byte[Math.Min(PKG_DATA_SIZE, dataLen - offset)];
                if (pkg.Length > 0)
                {
                    Array.Copy(data, offset, pkg, 0, pkg.Length);
                }
                if (sendPkg(total, cur, pkg) != 0)
                {
                    return -1;
                }
                // The wait falls between the first acknowledgement and the second packet.
                if (cur == 1 && delayTime > 0)
                {
                    Thread.Sleep(delayTime);
                }
                if (showPersent)
                {
                    // Integer percent: packet 1 of 3 gives 33, the last gives 100.
                    MainForm.mainForm.upgradPersent = cur * 100 / total;
                }
            }
            return 0;
        }

        public int CmdOneCouplerConfigInfo(ref CouplerConfigInfo couplerConfigInfo)
        {
            // Lambdas cannot capture ref parameters, so a local copy goes into the parser and is
            // copied back; later commands use the same pattern.
            CouplerConfigInfo info = couplerConfigInfo;
            // ComunicateFunction.scan only changes the Ethernet path; serial and EtherCAT ignore
            // func.
            int ret = Exchange(PublicPrarm.communicateType, ComunicateFunction.scan,
                ReqGetCouplerInfo,
                (b, l) => RspGetCouplerInfoParse(b, l, ref info), UdpSock.GETONE_RECV_TIMEOUT);
            // Copied back whether or not the exchange succeeded.
            couplerConfigInfo = info;
            return ret;
        }

        /// <summary>
        /// 以太网扫描：scanType 1 向每个IP段的每个地址单播 0xFF；scanType 0 在 localIP 所在网卡上广播
        /// 255.255.255.255。应答收集到 SCAN_RECV_TIMEOUT 内无新应答为止，按上报的IP排序、去重。
        /// </summary>
        public int CmdScanConfigInfo(ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict, ref List<string> ipList, string localIP, int scanType, List<IPAddressInfo> ipAddressInfos)
        {
            // A separate socket, so the scan leaves this instance's target and buffers untouched.
            UdpSock scanSock = new UdpSock();
            // Keyed by the reported IP string; a coupler that answers twice keeps its first reply.
            SortedDictionary<string, CouplerConfigInfo> found = new SortedDictionary<string, CouplerConfigInfo>(new IPAddressComparer());
            try
            {
                List<string> dstList = new List<string>();
                IPAddress bindAddr = IPAddress.Any;
                if (scanType == 0)
                {
                    dstList.Add(IPAddress.Broadcast.ToString());
                    // The broadcast leaves through the adapter chosen on the page.
                    if (!IPAddress.TryParse(localIP, out bindAddr))
                    {
                        bindAddr = IPAddress.Any;
                    }
                }
                else
                {
                    foreach (IPAddressInfo range in ipAddressInfos)
                    {
                        // Range bounds are decimal text; int.Parse throws on bad text, and the
                        // outer catch turns that into -1. Example: preAddress 192.168.1 with 10 to
                        // 12 gives three targets.
                        int last = int.Parse(range.lastEndAddress);
                        for (int n = int.Parse(range.lastStartAddress); n <= last; n++)
                        {
                            dstList.Add(range.preAddress + "." + n);
                        }
                    }
                }

                // The first target only seeds the socket, since each send below resets the
                // destination. An empty range list ends in -1, either here or at the sentCnt
                // check.
                if (scanSock.CreateSocket(dstList.Count > 0 ? dstList[0] : string.Empty, COUPLER_UDP_PORT) < 0)
                {
                    return -1;
                }
                // Broadcast is switched on only for scanType 0 and explicitly off for the unicast
                // sweep.
                scanSock.clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, scanType == 0);
                // Binding to the page's local IP picks the outgoing adapter; port 0 lets the
                // system choose a local port.
                scanSock.clientSocket.Bind(new IPEndPoint(bindAddr, 0));

                int sendLen = 0;
                // One request frame is built once and sent unchanged to every target; the
                // builder's result is not checked.
                ReqScanConfig(scanSock.sendBuff, ref sendLen);
                int sentCnt = 0;
                foreach (string dstIp in dstList)
                {
                    scanSock.SetDstAddrIpPort(dstIp, COUPLER_UDP_PORT);
                    // A failed or short send skips that target without ending the scan.
                    if (scanSock.SendData(scanSock.sendBuff, 0, sendLen) == sendLen)
                    {
                        sentCnt++;
                    }
                }
                if (sentCnt == 0)
                {
                    return -1;
                }

                // -2 (no datagram within SCAN_RECV_TIMEOUT) ends the collection. Other receive
                // errors (e.g. a port-unreachable report on Windows) skip one datagram, at most
                // one per request sent.
                int errCnt = 0;
                while (true)
                {
                    int recvLen = scanSock.RecieveCouplerModuleData(ref scanSock.recvBuff, 0, scanSock.recvBuff.Length, UdpSock.SCAN_RECV_TIMEOUT);
                    // Example: after 3 sends, the fourth receive error that is not a time-out ends
                    // collection, as does the first -2.
                    if (recvLen == -2 || (recvLen < 0 && ++errCnt > sentCnt))
                    {
                        break;
                    }
                    if (recvLen < 0)
                    {
                        continue;
                    }
                    try
                    {
                        CouplerConfigInfo info = null;
                        if (RspScanConfigParse(scanSock.recvBuff, recvLen, ref info) != ErrNo.SUCCESS)
                        {
                            continue;
                        }
                        // The key comes from the address inside the reply, not from the datagram's
                        // sender.
                        string ip = new IPAddress(info.ipAddr).ToString();
                        if (!found.ContainsKey(ip))
                        {
                            found.Add(ip, info);
                        }
                    }
                    catch (Exception ex)
                    {
                        string log = TranslationManagerUtil.GenerateLog("Except_1", ex.Message);
                        writeLog.WriteLogInfo(log);
                        GetLogToweb?.Invoke("Warn", log);
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("Except_1", ex.Message));
                writeLog.WriteLogError(ex);
                return -1;
            }
            finally
            {
                // Closing in finally covers the early returns and exceptions too.
                if (scanSock.clientSocket != null)
                {
                    scanSock.Close();
                }
            }

            // Entries overwrite existing keys in the caller's dictionary, and ipList gets them in
            // sorted order; ipList is not cleared first.
            foreach (KeyValuePair<string, CouplerConfigInfo> kvp in found)
            {
                couplerConfigInfoDict[kvp.Key] = kvp.Value;
                ipList.Add(kvp.Key);
            }
            return 0;
        }

        /// <summary>
        /// 串口扫描：重新打开 comName，询问串口上的一个耦合器；没有应答即为失败。键为串口名。
        /// </summary>
        public int CmdScanConfigInfo(ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict, string comName)
        {
            // The port is closed and reopened with comName before asking; an open failure returns
            // -1 without any exchange.
            serialService.Close();
            if (serialService.SerialPortInit(comName) < 0)
            {
                return -1;
            }
            CouplerConfigInfo info = null;
            int ret = Exchange(CommunicateType.Serial, ComunicateFunction.common,
                ReqScanConfig,
                (b, l) => RspScanConfigParse(b, l, ref info), (int)SerialService.SerialFuncNumTimeOut.common);
            if (ret < 0)
            {
                return -1;
            }
            // Keyed by port name, because a serial coupler has no scanned IP to key by.
            couplerConfigInfoDict[comName] = info;
            return 0;
        }

        /// <summary>
        /// EtherCAT扫描：按从站号依次询问 ethernetAddressDic 中的每个耦合器（EoE），键为其IP。
        /// One slave that does not answer fails the scan.
        /// </summary>
        public int CmdByEtherCATScanConfigInfo(ref Dictionary<string, CouplerConfigInfo> couplerConfigInfoDict)
        {
            if (EtherCATCommon.ethernetAddressDic.Count == 0)
            {
                return -1;
            }
            // Ordered by slave number, so couplers are asked in that order whatever the
            // dictionary's own order.
            foreach (KeyValuePair<int, IOConfigTool.model.EtherCAT.EcEthernet> slave in EtherCATCommon.ethernetAddressDic.OrderBy(s => s.Key))
            {
                // Must come before the exchange, because TransData sends EtherCAT frames to the IP
                // last set here.
                etherCATCommon.SetIP(slave.Value.ip);
                CouplerConfigInfo info = null;
                int ret = Exchange(CommunicateType.EtherCAT, ComunicateFunction.common,
                    ReqScanConfig,
                    (b, l) => RspScanConfigParse(b, l, ref info), UdpSock.RECV_TIMEOUT);
                if (ret < 0)
                {
                    string log = TranslationManagerUtil.GenerateLog("CouplerConnect_13", slave.Value.ip);
                    writeLog.WriteLogInfo(log);
                    GetLogToweb?.Invoke("Error", log);
                    // Couplers already added to the dictionary stay there even though the scan
                    // returns -1.
                    return -1;
                }
                couplerConfigInfoDict[slave.Value.ip] = info;
            }
            return 0;
        }

        /// <summary>
        /// ioInfoList is null unless the reply carries module data (begin and end not 0).
        /// </summary>
        public int CmdGetIOBaseInfo(int moduleIdx, ref int moduleIdxBegin, ref int moduleIdxEnd, ref List<IOBaseInfo> ioInfoList)
        {
            int begin = 0, end = 0;
            List<IOBaseInfo> list = null;
            int ret = Exchange((byte[] b, ref int l) => ReqGetIOModuleInfo(b, ref l, moduleIdx),
                (b, l) => RspGetIOModuleInfoParse(b, l, ref begin, ref end, ref list), UdpSock.RECV_TIMEOUT);
            moduleIdxBegin = begin;
            moduleIdxEnd = end;
            // begin and end are still copied on failure, but the list is dropped.
            ioInfoList = ret == 0 ? list : null;
            return ret;
        }

        /// <summary>
        /// status is the coupler's status byte (0 = OK); callers judge it themselves.
        /// </summary>
        public int CmdSetModuleParaInfo(int moduleIdx, ParaDiagAlertInfo[] paraInfo, int paraNum, ref int status)
        {
            // status starts from the caller's value, so it comes back unchanged when the parser
            // does not write it; the module index is discarded.
            int idx = 0, sts = status;
            int ret = Exchange((byte[] b, ref int l) => ReqSetIOModulePara(b, ref l, moduleIdx, paraInfo, paraNum),
                (b, l) => RspSetIOModuleParaParse(b, l, ref idx, ref sts), UdpSock.RECV_TIMEOUT);
            status = sts;
            return ret;
        }

        public int CmdAttributeSetting(int moduleIdx, AttributeSettingInfo attrSettingInfo)
        {
            int idx = 0, status = -1;
            int ret = Exchange((byte[] b, ref int l) => ReqAttributeSetting(b, ref l, moduleIdx, attrSettingInfo),
                (b, l) => RspAttributeSettingParse(b, l, ref idx, ref status), UdpSock.RECV_TIMEOUT);
            // Success needs both a good exchange and a zero status byte from the coupler.
            return (ret == 0 && status == 0) ? 0 : -1;
        }

        /// <summary>
        /// 上行过程数据：数据（不含3字节帧头）从 buf[0] 开始，len 为数据长度。
        /// </summary>
        public int CmdReqUploadData(ref byte[] buf, ref int len)
        {
            return ReqProcessData(ReqUploadData, RspUploadDataParse, buf, ref len);
        }

        /// <summary>
        /// 读取下行过程数据（模组C值，0x0D），格式同 CmdReqUploadData。
        /// </summary>
        public int CmdReqDownloadData(ref byte[] buf, ref int len)
        {
            return ReqProcessData(ReqGetDownloadData, RspGetDownloadDataParse, buf, ref len);
        }

        private delegate ErrNo SegmentParser(byte[] buffer, int dataLen, ref int dataSegIdx, ref int dataSegLen);

        /// <summary>
        /// 过程数据请求：应答中的数据段复制到 dst[0..]，len 为数据段长度。
        /// </summary>
        private int ReqProcessData(ReqBuilder build, SegmentParser parse, byte[] dst, ref int len)
        {
            int segIdx = 0, segLen = 0;
            int ret = Exchange(build,
                (b, l) =>
                {
                    ErrNo err = parse(b, l, ref segIdx, ref segLen);
                    if (err == ErrNo.SUCCESS)
                    {
                        // Copies segLen bytes from the segment start to dst[0]; a dst too small
                        // makes Array.Copy throw, which Exchange's catch reports as -1.
                        Array.Copy(b, segIdx, dst, 0, segLen);
                    }
                    return err;
                }, UdpSock.RECV_TIMEOUT);
            if (ret == 0)
            {
                // len is left unchanged on failure.
                len = segLen;
            }
            return ret;
        }

        public int CmdSetDownloadData(byte[] data, int len)
        {
            return Exchange((byte[] b, ref int l) => ReqDownloadData(b, ref l, data, len),
                (b, l) => RspDownloadDataParse(b, l), UdpSock.RECV_TIMEOUT);
        }

        /// <summary>
        /// 告警查询：返回整帧（09 len 记录…），由 PackageWarningData 解析。
        /// </summary>
        public int CmdReqWarnMsg(ref byte[] recvBuf, ref int recvLen)
        {
            byte[] dst = recvBuf;
            int frameLen = 0;
            int ret = Exchange(PublicPrarm.communicateType, ComunicateFunction.warn,
                ReqWarnMsg,
                (b, l) =>
                {
                    // The whole frame, header included, is copied, so dst must hold at least the
                    // frame length.
                    Array.Copy(b, 0, dst, 0, l);
                    frameLen = l;
                    return ErrNo.SUCCESS;
                }, UdpSock.RECV_TIMEOUT);
            if (ret == 0)
            {
                recvLen = frameLen;
            }
            return ret;
        }

        public int CmdReqDiagMsg(int moduleIdx, ref ParaDiagAlertInfo[] paraInfo, ref int paraInfoNum)
        {
            int idx = 0;
            // The parser may replace the array and set the entry count; both go back to the
            // caller.
            ParaDiagAlertInfo[] info = paraInfo;
            int num = paraInfoNum;
            int ret = Exchange((byte[] b, ref int l) => ReqDiagMsg(b, ref l, moduleIdx),
                (b, l) => RspDiagMsgParse(b, l, ref idx, ref info, ref num), UdpSock.RECV_TIMEOUT);
            paraInfo = info;
            paraInfoNum = num;
            return ret;
        }

        public int CmdStartDebugTakeOver(CouplerDebugMode mode)
        {
            int status = -1;
            int ret = Exchange((byte[] b, ref int l) => ReqDebugTakeOver(b, ref l, mode),
                (b, l) => RspDebugTakeOverParse(b, l, ref status), UdpSock.RECV_TIMEOUT);
            return (ret == 0 && status == 0) ? 0 : -1;
        }

        /// <summary>
        /// xbusStatus: 0 = XBus not in OP, otherwise OP.
        /// </summary>
        public int CmdGetXBusSatusOfCoupler(ref int xbusStatus)
        {
            int status = xbusStatus;
            int ret = Exchange(ReqGetXBusStatusOfCoupler,
                (b, l) => RspGetXBusStatusOfCoupler(b, l, ref status), UdpSock.RECV_TIMEOUT);
            xbusStatus = status;
            return ret;
        }

        public int CmdSaveIOModuleIdsInfo(List<byte[]> ioDeviceList)
        {
            int status = -1;
            int ret = Exchange((byte[] b, ref int l) => ReqSaveIOMudulesInfo(b, ioDeviceList, ref l),
                (b, l) => RspSaveIOMudulesInfoParse(b, l, ref status), UdpSock.RECV_SAVE_TOPOLOGY_TIMEOUT);
            return (ret == 0 && status == 0) ? 0 : -1;
        }

        public int CmdSaveXBFTopology(byte XBFTopologyCount, byte[] nodeListBytes)
        {
            int status = -1;
            int ret = Exchange((byte[] b, ref int l) => ReqSaveXBFTopologyNew(b, XBFTopologyCount, nodeListBytes, ref l),
                (b, l) => RspSaveXBFTopologyParse(b, l, ref status), UdpSock.RECV_SAVE_TOPOLOGY_TIMEOUT);
            return (ret == 0 && status == 0) ? 0 : -1;
        }

        public int CmdRebootCoupler()
        {
            int status = -1;
            int ret = Exchange(ReqRebootCoupler,
                (b, l) => RspRebootCouplerParse(b, l, ref status), UdpSock.RECV_TIMEOUT);
            return (ret == 0 && status == 0) ? 0 : -1;
        }

        public int CmdGetTopologyOfXBF(int ioModuleCountOfXbus, ref TopologyConvertedInfo topologyInfo)
        {
            TopologyConvertedInfo info = topologyInfo;
            int ret = Exchange(ReqGetTopologyOfXBF,
                (b, l) => RspGetTopologyOfXBF(ioModuleCountOfXbus, b, l, ref info), UdpSock.GET_XBF_TOPOLOGY_TIMEOUT);
            topologyInfo = info;
            return ret;
        }

        /// <summary>
        /// 耦合器/IO模块固件升级（0x08），moduleIdx 0 为耦合器。每包应答须回显当前包序号（从1开始）。
        /// Drives the upgrade bar: upgradPersent per packet, then the result and END.
        /// </summary>
        public int CmdUpgradeFirmware(byte[] fileArr, int moduleIdx, int delayTime, int timeOut)
        {
            // Packets are numbered up to ushort.MaxValue and drive the progress bar.
            int ret = TransPackets(fileArr, ushort.MaxValue, delayTime, true, (total, cur, pkg) =>
            {
                int idx = 0, curPkgNum = 0;
                int sts = Exchange((byte[] b, ref int l) => ReqFirmwareUpgrade(b, ref l, moduleIdx, total, cur, pkg, pkg.Length),
                    (b, l) => RspFirmwareUpgradeParse(b, l, ref idx, ref curPkgNum), timeOut);
                // The reply must echo this packet's number, or the upgrade stops.
                return (sts == 0 && curPkgNum == cur) ? 0 : -1;
            });
            // Result and END are set on success and failure alike, so the bar always leaves the
            // upgrading state.
            MainForm.mainForm.upgradPersentRet = ret;
            MainForm.mainForm.upgradingFile = MainForm.UPGRAD_STATUS.END;
            return ret;
        }

        public int CmdGetSwitchConnectionStatus(CouplerDTO.SwitchLocationInfo location)
        {
            ushort errorCode = 0;
            // errorCode is read but not returned; only the exchange result decides success.
            return Exchange((byte[] b, ref int l) => ReqSwitchConnectionStatus(b, location, ref l),
                (b, l) => RspSwitchConnectionStatusParse(b, l, ref errorCode), UdpSock.RECV_TIMEOUT);
        }

        /// <summary>
        /// 兼容节点设备C内容，分包发送（总包数/当前包为1字节，最多255包）；应答的已接收包数须等于当前包序号。
        /// </summary>
        public int CmdSetCompatibleNodeDeviceCContent(CouplerDTO.SwitchLocationInfo location, byte[] data)
        {
            // The 255-packet limit keeps the byte casts of total and cur exact.
            return TransPackets(data, byte.MaxValue, 0, false, (total, cur, pkg) =>
            {
                ushort received = 0, errorCode = 0;
                int sts = Exchange((byte[] b, ref int l) => ReqSetCompatibleNodeDeviceCContent(b, location, (byte)total, (byte)cur, pkg, pkg.Length, ref l),
                    (b, l) => RspSetCompatibleNodeDeviceCContentParse(b, l, ref received, ref errorCode), UdpSock.RECV_TIMEOUT);
                // The coupler's count of received packets must equal the current number, so a lost
                // or repeated packet fails the transfer.
                return (sts == 0 && received == cur) ? 0 : -1;
            });
        }

        public int CmdSetSwitchBaudrateMapping(CouplerDTO.SwitchLocationInfo location, int compatibleNodeRateParamId, List<BaudrateMappingDTO> baudrateMappings)
        {
            ushort errorCode = 0;
            return Exchange((byte[] b, ref int l) => ReqSwitchBaudrateMapping(b, location, compatibleNodeRateParamId, baudrateMappings, ref l),
                (b, l) => RspSwitchBaudrateMappingParse(b, l, ref errorCode), UdpSock.RECV_TIMEOUT);
        }

        public int CmdSetSwitchPortInitConfig(CouplerDTO.SwitchLocationInfo location, ParaDiagAlertInfo[] paraInfo, int paraNum)
        {
            ushort errorCode = 0;
            return Exchange((byte[] b, ref int l) => ReqSwitchPortInitConfig(b, location, paraInfo, paraNum, ref l),
                (b, l) => RspSwitchPortInitConfigParse(b, l, ref errorCode), UdpSock.RECV_TIMEOUT);
        }

        /// <summary>
        /// 端口通讯配置，每帧最多 PORT_COMM_CONFIG_PER_PKG 项；分包信息字节为当前包序号（从1开始）。
        /// </summary>
        public int CmdSetSwitchPortCommConfig(CouplerDTO.SwitchLocationInfo location, List<NodePortCommConfigDTO> nodePortCommConfigDTOs)
        {
            // Example: 40 entries at 17 per frame give 3 frames of 17, 17 and 6; an empty list
            // still sends one frame with no entries.
            int pkgNum = Math.Max(1, (nodePortCommConfigDTOs.Count + PORT_COMM_CONFIG_PER_PKG - 1) / PORT_COMM_CONFIG_PER_PKG);
            for (int cur = 1; cur <= pkgNum; cur++)
            {
                int start = (cur - 1) * PORT_COMM_CONFIG_PER_PKG;
                List<NodePortCommConfigDTO> part = nodePortCommConfigDTOs.GetRange(start, Math.Min(PORT_COMM_CONFIG_PER_PKG, nodePortCommConfigDTOs.Count - start));
                ushort errorCode = 0;
                // Only the current packet number is sent, as one byte; no total goes with it.
                int ret = Exchange((byte[] b, ref int l) => ReqSwitchPortCommConfig(b, location, (byte)cur, part, ref l),
                    (b, l) => RspSwitchPortCommConfigParse(b, l, ref errorCode), UdpSock.RECV_TIMEOUT);
                if (ret < 0)
                {
                    // Frames sent before the failure are not undone.
                    return -1;
                }
            }
            return 0;
        }

        public int CmdSwitchBigFileTransfer(CouplerDTO.SwitchLocationInfo location, byte[] data)
        {
            // Unlike the other loops, total and cur go to the builder uncast.
            return TransPackets(data, ushort.MaxValue, 0, false, (total, cur, pkg) =>
            {
                ushort received = 0, errorCode = 0;
                int sts = Exchange((byte[] b, ref int l) => ReqSwitchBigFileTransfer(b, location, total, cur, pkg, pkg.Length, ref l),
                    (b, l) => RspSwitchBigFileTransferParse(b, l, ref received, ref errorCode), UdpSock.RECV_TIMEOUT);
                return (sts == 0 && received == cur) ? 0 : -1;
            });
        }

        /// <summary>
        /// 交换机固件升级（0x14/07）；进度写入 upgradPersent，结束状态由 OpenUpgradeFile 设置。
        /// </summary>
        public int CmdSwitchFirmwareUpgrade(CouplerDTO.SwitchLocationInfo location, byte[] firmwareData, int delayTime)
        {
            return TransPackets(firmwareData, ushort.MaxValue, delayTime, true, (total, cur, pkg) =>
            {
                ushort received = 0, errorCode = 0;
                // The ushort.MaxValue limit keeps these casts exact; each packet waits for the
                // longer upgrade time-out.
                int sts = Exchange((byte[] b, ref int l) => ReqSwitchFirmwareUpgrade(b, location, (ushort)total, (ushort)cur, pkg, pkg.Length, ref l),
                    (b, l) => RspSwitchFirmwareUpgradeParse(b, l, ref received, ref errorCode), UdpSock.UPGRADE_RECV_TIMEOUT);
                return (sts == 0 && received == cur) ? 0 : -1;
            });
        }

        public int CmdSwitchSoftReboot(CouplerDTO.SwitchLocationInfo location)
        {
            ushort errorCode = 0;
            // errorCode is read but not returned; only the exchange result decides success.
            return Exchange((byte[] b, ref int l) => ReqSwitchSoftReboot(b, location, ref l),
                (b, l) => RspSwitchSoftRebootParse(b, l, ref errorCode), UdpSock.RECV_TIMEOUT);
        }

        public int CmdGetSwitchBasicInfo(CouplerDTO.SwitchLocationInfo location, ref SwitchBasicInfo switchBasicInfo)
        {
            SwitchBasicInfo info = switchBasicInfo;
            int ret = Exchange((byte[] b, ref int l) => ReqSwitchBasicInfo(b, location, ref l),
                (b, l) => RspSwitchBasicInfoParse(b, l, ref info), UdpSock.RECV_TIMEOUT);
            // Copied back whether or not the exchange succeeded.
            switchBasicInfo = info;
            return ret;
        }
    }
}
