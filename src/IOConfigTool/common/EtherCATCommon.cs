/*
 * Wraps a native EtherCAT master so the tool can reach couplers: it opens and closes the master,
 * configures it, reads and requests slave states, and reads or sets a slave's EoE network
 * parameters. A single shared instance holds the destination IP, the chosen source IP and MAC, and
 * the opened flag. Two static maps link slave numbers to Ethernet address entries and back again.
 * TransDataToEcCoupler wraps a UDP payload in UDP, IP and Ethernet headers, sends it as one EoE
 * frame to the slave found for the destination IP, and then polls up to one second for a matching
 * reply. SetIP, SetSourceIP and a filled reverse map are needed before that call.
 */
using IOConfigTool.model.EtherCAT;
using IOConfigTool.util;

using nsUdpComm;

using Soem;
using Soem.EOEHelper;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;

using static IOConfigTool.util.ErrorManagement;
using static IOConfigTool.util.UDPPacketBuilderUtil;

namespace IOConfigTool.common
{
    public delegate void SendOnceDelegate(ushort numOfSlave);

    public class EtherCATCommon
    {
        /// <summary>
        /// Maps a slave number to its Ethernet address entry; SetSourceIP reads it, and
        /// TransDataToEcCoupler takes the slave's mac from it. The reverse map below must be
        /// rebuilt or kept in step whenever this changes.
        /// </summary>
        public static Dictionary<int, EcEthernet> ethernetAddressDic = new Dictionary<int, EcEthernet>();
        /// <summary>
        /// Maps an entry's ip back to its slave number; lookups go through FindKeyByIp, so an IP
        /// missing from here is treated as unknown even if ethernetAddressDic holds it.
        /// </summary>
        private static Dictionary<string, int> ipToKeyDic = new Dictionary<string, int>();

        public const int STATE_NONE = 0x00;
        public const int STATE_INIT = 0x01;
        public const int STATE_PRE_OP = 0x02;
        public const int STATE_BOOT = 0x03;
        public const int STATE_SAFE_OP = 0x04;
        public const int STATE_OPERATIONAL = 0x08;
        /// <summary>
        /// STATE_ACK and STATE_ERROR hold the same value, 0x10.
        /// </summary>
        public const int STATE_ACK = 0x10;
        public const int STATE_ERROR = 0x10;
        /// <summary>
        /// Slave number 0; TransDataToEcCoupler refuses an id of 0 along with an unknown IP.
        /// </summary>
        public const int ALL_SLAVES = 0;
        private string destIPAddress;
        private string sourceIPAddress;
        private string sourceMacAddress;
        private string destMac;
        public string GetnetworkInterfac() { return networkInterfaceEnabled; }
        /// <summary>
        /// One instance is created when the class is first used, and the constructor is private, so
        /// every caller shares the same addresses and opened state.
        /// </summary>
        public static EtherCATCommon Instance //声明一个EtherCATCommon类的静态变量
        {
            get { return _ecCommonInstance; }
        }

        private static readonly EtherCATCommon _ecCommonInstance = new EtherCATCommon();

        /// <summary>
        /// True between a successful InitEtherCAT and EtherCATClose; it stops the native master
        /// from being opened or closed twice.
        /// </summary>
        private bool ecInited = false;

        /// <summary>
        /// UDP destination port written into every packet built by TransDataToEcCoupler.
        /// </summary>
        private ushort destPort = UdpComm.COUPLER_UDP_PORT;

        /// <summary>
        /// Fixed UDP source port written into every outgoing packet.
        /// </summary>
        private ushort sourcePort = 34981;

        /// <summary>
        /// Timeout handed to the native EoE get and set IP calls, in whatever unit those calls use.
        /// </summary>
        public int ETHERCAT_REC_TIMEOUT = 500000;

        /// <summary>
        /// Timeout handed to each EoE send and each receive attempt.
        /// </summary>
        public int EOE_REC_TIMEOUT = 700000;

        /// <summary>
        /// Adapter name used when the source IP is chosen; it stays empty until SetNetworkInterface
        /// is called.
        /// </summary>
        private string networkInterfaceEnabled = string.Empty;

        /// <summary>
        /// 私有构造函数,防止外部实例化对象
        /// </summary>
        private EtherCATCommon()
        {
        }

        /// <summary>
        /// 设置EtherCAT 地址
        /// </summary>
        public void SetIP(string ip)
        {
            destIPAddress = ip;
        }

        /// <summary>
        /// 设置主站IP地址
        /// </summary>
        public ErrorCode SetSourceIP()
        {
            // The selector gets the address table and the adapter name, and returns a MAC, an IP
            // and a status code together.
            var (mac, ip, code) =
                SourceIpSelectorUtil.SelectSourceIp(ethernetAddressDic, networkInterfaceEnabled);

            // On failure the earlier source addresses stay in place, so a later send still uses
            // them.
            if (code == ErrorCode.Success)
            {
                sourceIPAddress = ip;
                sourceMacAddress = mac;
            }
            return code;
        }

        public void SetNetworkInterface(string nif)
        {
            networkInterfaceEnabled = nif;
        }

        /// <summary>
        /// Opens the native master once. A positive result marks it opened and returns
        /// EcInitSuccess. Zero or negative returns EcInitFail with the flag unchanged, so a retry
        /// can try again. Any call while already open returns EcInited without touching the
        /// adapter.
        /// </summary>
        public ErrorCode InitEtherCAT(string nif)
        {
            if (ecInited == false)
            {
                var res = EtherCAT.Open(nif);
                if (res > 0)
                {
                    ecInited = true;
                    return ErrorCode.EcInitSuccess;
                }
                else
                {
                    return ErrorCode.EcInitFail;
                }
            }

            return ErrorCode.EcInited;
        }

        /// <summary>
        /// EtherCAT主站关闭
        /// </summary>
        public void EtherCATClose()
        {
            // Close runs only when the master is open, and clearing the flag lets InitEtherCAT
            // open it again.
            if (ecInited == true)
            {
                EtherCAT.Close();
                ecInited = false;
            }
        }

        /// <summary>
        /// 配置EtherCAT主站
        /// </summary>
        /// <returns>返回配置结果</returns>
        public int EcConfig()
        {
            return EtherCAT.Config();
        }

        /// <summary>
        /// 更新EtherCAT耦合器状态
        /// </summary>
        /// <returns></returns>
        public int UpdateEcCouplerState()
        {
            return EtherCAT.UpdateState();
        }

        /// <summary>
        /// 设置EtherCAT耦合器状态
        /// </summary>
        public int SetEcCouplerState(int numOfSlave, int state)
        {
            return EtherCAT.RequestState(numOfSlave, state);
        }

        /// <summary>
        /// 设置EtherCAT耦合器状态
        /// </summary>
        public int SetEcCouplerState(string ipAddress, int state)
        {
            // An IP that is not in the reverse map fails here; slave 0 would be ALL_SLAVES.
            int? key = FindKeyByIp(ipAddress);
            if (key == null)
            {
                return -1;
            }
            // Convert.ToUInt16 throws OverflowException for keys above 65535.
            ushort id = Convert.ToUInt16(key);
            return EtherCAT.RequestState(id, state);
        }

        /// <summary>
        /// 获取EtherCAT耦合器状态
        /// </summary>
        public int GetEcCouplerState(int numOfSlave)
        {
            return EtherCAT.GetState(numOfSlave);
        }

        /// <summary>
        /// 获取EtherCAT耦合器状态
        /// </summary>
        public int GetEcCouplerState(string ipAddress)
        {
            int? key = FindKeyByIp(ipAddress);
            if (key == null)
            {
                return -1;
            }
            ushort id = Convert.ToUInt16(key);
            return EtherCAT.GetState(id);
        }

        /// <summary>
        /// 获取EtherCAT耦合器数量
        /// </summary>
        /// <returns>返回 EtherCAT耦合器数量</returns>
        public int GetSlaveCount()
        {
            return EtherCAT.GetSlaveCount();
        }

        /// <summary>
        /// 获取EtherCAT slave节点的名称
        /// </summary>
        public string GetSlaveName(int numOfSlave)
        {
            // The native call writes the name into a builder sized for 256 characters.
            StringBuilder sb = new StringBuilder(256);
            EtherCAT.GetName(numOfSlave, sb);
            return sb.ToString();
        }

        /// <summary>
        /// 获取EtherCAT耦合器IP地址
        /// </summary>
        public int GetSlaveNetworkPrarm(ushort numOfSlave, ref EoeNetworkParam eoeNetWorkPrarm)
        {
            // offset 值需为0
            return EtherCAT.EOEGetIP(numOfSlave, 0x00, eoeNetWorkPrarm, ETHERCAT_REC_TIMEOUT);
        }

        /// <summary>
        /// 设置EtherCAT耦合器网络参数
        /// </summary>
        public int SetSlaveNetworkPrarm(ushort numOfSlave, EoeNetworkParam eoeNetWorkPrarm)
        {
            // Uses offset 0 and the same timeout as the read.
            return EtherCAT.EOESetIP(numOfSlave, 0x00, eoeNetWorkPrarm, ETHERCAT_REC_TIMEOUT);
        }

        /// <summary>
        /// 发送EoE数据
        /// </summary>
        /// <param name="numOfSlave"></param>
        /// <param name="dataSize"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EoeSend(ushort numOfSlave, int dataSize, byte[] data)
        {
            // offset 值需为0
            return EtherCAT.EOESend(numOfSlave, 0x00, dataSize, data, EOE_REC_TIMEOUT);
        }

        /// <summary>
        /// 接收EoE数据
        /// </summary>
        /// <param name="numOfSlave"></param>
        /// <param name="dataSize"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EoeReceive(ushort numOfSlave, ref int dataSize, ref byte[] data)
        {
            // offset 值需为0
            int code = EtherCAT.EOERecv(numOfSlave, 0x00, ref dataSize, data, EOE_REC_TIMEOUT);
            Debug.WriteLine($"EtherCAT.EOERecv {code}");
            return code;
        }

        /// <summary>
        /// 向耦合器发送数据
        /// </summary>
        /// <param name="dataSize">发送数据大小</param>
        /// <param name="sendBuf">UDP数据区（不包含以太网头、IP头）</param>
        /// <param name="receivedBuf">接收到的UDP数据区</param>
        /// <param name="receLen">接收数据长度</param>
        /// <returns>执行结果</returns>
        public int TransDataToEcCoupler(int dataSize, byte[] sendBuf, ref byte[] receivedBuf, ref int receLen)
        {
            // Every frame goes out at a fixed 972 bytes: the built packet is copied to the front
            // and the rest stays zero. A packet longer than 972 bytes makes Array.Copy throw.
            byte[] dataBuf = new byte[972];
            // Only the first dataSize bytes of sendBuf become the payload; a dataSize larger than
            // sendBuf throws.
            byte[] tmpBuf = new byte[dataSize];
            Array.Copy(sendBuf, 0, tmpBuf, 0, dataSize);
            // Convert.ToUInt16 turns a null lookup into 0, so an IP that is missing from the
            // reverse map reaches the check below as id 0.
            ushort id = Convert.ToUInt16(FindKeyByIp(destIPAddress));

            // Both an unknown IP and slave 0 return -1 without sending anything.
            if (id <= 0)
            {
                return -1;
            }
            // The source IP and MAC come from SetSourceIP, the destination IP from SetIP, and the
            // destination MAC from the slave's entry in ethernetAddressDic.
            byte[] udpDataBuf = BuildFullUdpPacket(sourceIPAddress, sourcePort, destIPAddress, destPort, tmpBuf);
            byte[] buf = BuildEoeWithUdp(sourceMacAddress, ethernetAddressDic[id].mac, udpDataBuf);
            Array.Copy(buf, 0, dataBuf, 0, buf.Length);
            int ret = EoeSend(id, 972, dataBuf);
            // A negative send result is returned as is, and no reply is awaited.
            if (ret < 0)
            {
                //发送失败
                return ret;
            }
            // Polls until 1000 ms of wall-clock time have passed, sleeping 1 ms between receives.
            // A single receive can block for up to EOE_REC_TIMEOUT, so the total wait can run past
            // one second.
            DateTime startTime = DateTime.Now;
            while (DateTime.Now - startTime < TimeSpan.FromMilliseconds(1000))
            {
                Thread.Sleep(1);
                // A new buffer on each try keeps bytes from an earlier frame out of the next
                // parse.
                byte[] recvBuf = new byte[1024];
                // Each receive is given the whole buffer size; the last one overwrote receLen.
                receLen = 1024;
                ret = EoeReceive(id, ref receLen, ref recvBuf);
                // An empty receive is skipped before ret is checked, so a negative code with no
                // data does not end the loop.
                if (receLen <= 0)
                {
                    continue;
                }
                // Parsing happens before ret is checked, so receivedBuf and receLen may already
                // have changed when a negative code is returned.
                ParseUdpPacket(recvBuf, ref receLen, ref receivedBuf);
                if (ret < 0)
                {
                    return ret;
                }
                else
                {
                    if (ret == 0)
                    {
                        //无数据
                        continue;
                    }
                    else if (sendBuf[0] == receivedBuf[0])
                    {
                        // A frame counts as the answer only when its first byte equals the first
                        // byte sent; other frames are dropped and polling goes on. Example: a
                        // request starting with byte 5 ends the wait at the first frame whose
                        // parsed data also starts with 5.
                        return ret;
                    }
                }
            }
            // -1 is also returned when no matching reply arrives within the window.
            return -1;
        }
        /// <summary>
        /// 初始化 EtherCAT ELH 资源 ;将EtherCAT IP地址转换为以太网ID
        /// </summary>
        public void InitializeReverseIndex()
        {
            // Rebuilds the reverse map from scratch. If two entries share an ip, ToDictionary
            // throws ArgumentException before the assignment, so the old map stays in place.
            ipToKeyDic = ethernetAddressDic.ToDictionary(pair => pair.Value.ip, pair => pair.Key);
        }

        /// <summary>
        /// 通过EtherCAT IP地址获取以太网ID
        /// </summary>
        /// <returns></returns>
        private int? FindKeyByIp(string ip)
        {
            if (ipToKeyDic.TryGetValue(ip, out int key))
            {
                return key;
            }
            return null;
        }

        /// <summary>
        /// 添加EtherCAT ELH
        /// </summary>
        public static void AddEthernetAddress(int key, EcEthernet ethernet)
        {
            // An existing key that is re-added has its old IP taken out of the reverse map.
            if (ethernetAddressDic.TryGetValue(key, out EcEthernet old))
            {
                ipToKeyDic.Remove(old.ip);
            }
            ethernetAddressDic[key] = ethernet;
            // The new ip always points at this key, taking it over from any other key that had the
            // same ip.
            ipToKeyDic[ethernet.ip] = key;
        }

        /// <summary>
        /// 移除EtherCAT ELH
        /// </summary>
        /// <returns></returns>
        public static bool RemoveEthernetAddress(int key)
        {
            // Removes the entry in both maps and returns true; returns false when the key was
            // absent, leaving both maps untouched.
            if (ethernetAddressDic.TryGetValue(key, out EcEthernet ethernet))
            {
                ethernetAddressDic.Remove(key);
                ipToKeyDic.Remove(ethernet.ip);
                return true;
            }
            return false;
        }
    }
}
