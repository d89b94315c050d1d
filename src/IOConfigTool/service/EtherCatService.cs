/*
 * Drives EtherCAT coupler setup through one shared service instance. A scan opens the protocol
 * stack on a network interface, applies the configuration, counts the slaves, puts them all into
 * PRE-OP and then reads each slave's Ethernet-over-EtherCAT network parameters. Per-slave
 * addresses are cached in EtherCATCommon.ethernetAddressDic, keyed by slave number. InitEtherCAT
 * and InitEtherCATOfManualConnect rebuild that cache, SetSlaveInfo updates it after a write, and
 * InitEtherCATOfWarn, IPIsExist and MacIsExist compare against it. A background thread exchanges
 * process data in a loop until EtherCATServiceClose stops it and closes the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IOConfigTool.common;
using IOConfigTool.model.EtherCAT;
using IOConfigTool.model.system;
using IOConfigTool.util;
using static IOConfigTool.util.ErrorManagement;

namespace IOConfigTool.service
{
    public class EtherCatService
    {
        /// <summary>
        /// Created once, eagerly. The constructor is private, so every caller goes through Instance
        /// and shares the PDO thread, the PDOLive flag and the log writer.
        /// </summary>
        private static readonly EtherCatService _ecServiceInstance = new EtherCatService();
        private Thread pdoTransmissionThread;
        /// <summary>
        /// StartPDOTransmissionThread reads this to decide whether to start a thread,
        /// EtherCATServiceClose reads it to decide whether to stop one, and PDOTransmission tests
        /// it on every loop pass.
        /// </summary>
        private bool PDOLive = false;//标记PDO报文传输线程状态
        private WriteLog writeLog = new WriteLog();
        /// <summary>
        /// Every stack call here goes through this shared EtherCATCommon instance. The address
        /// cache is its static ethernetAddressDic, keyed by slave serial numbers starting at 1.
        /// </summary>
        private EtherCATCommon ecCommonSingleton = EtherCATCommon.Instance;
        private EtherCatService()
        {

        }

        public static EtherCatService Instance
        {
            get
            {
                return _ecServiceInstance;
            }
        }

        /*
         * 初始化协议栈，扫描从站
         */
        public model.PopUpWindowInfo InitEtherCAT(string nif, ref List<model.EtherCAT.EcCouplerInfo> ecCouplerInfos)
        {
            model.PopUpWindowInfo popUpWindow = new model.PopUpWindowInfo();
            try
            {
                //协议栈初始化
                ErrorManagement.ErrorCode errOfInitEc = ecCommonSingleton.InitEtherCAT(nif);
                string logMsg = string.Empty;
                if (errOfInitEc != ErrorManagement.ErrorCode.EcInitSuccess)
                {
                    logMsg = ErrorManagement.GetDefaultMessage(errOfInitEc);
                    //写日志
                    writeLog.WriteLogInfo(logMsg);
                    // 协议栈初始化失败
                    return new model.PopUpWindowInfo("OperateFailed", logMsg);
                }
                ecCommonSingleton.SetNetworkInterface(nif);

                //设置配置信息
                int retOfSetEcConfig = ecCommonSingleton.EcConfig();

                //获取从站数量
                int slaveCount = ecCommonSingleton.GetSlaveCount();
                // A count of zero or less ends the scan here, before any state change or cache
                // clearing, so the cache from an earlier scan survives.
                if (slaveCount <= 0)
                {
                    logMsg = TranslationManagerUtil.GenerateLog("EcNotFoundDevice");
                    //写日志
                    writeLog.WriteLogInfo(logMsg);
                    // 没搜索到从站
                    return new model.PopUpWindowInfo("OperateFailed", logMsg);
                }

                // 进入PREOP状态
                ecCommonSingleton.SetEcCouplerState(EtherCATCommon.ALL_SLAVES, EtherCATCommon.STATE_PRE_OP);
                // Refreshes the stack's view of slave states right after all slaves were asked to
                // enter PRE-OP. The network parameters are read only after this.
                ecCommonSingleton.UpdateEcCouplerState();

                // The cache is emptied so slaves from an earlier scan do not linger.
                // GetAllSlaveInfo then refills it for each slave whose parameters could be read.
                if (EtherCATCommon.ethernetAddressDic.Count > 0)
                {
                    EtherCATCommon.ethernetAddressDic.Clear();
                }
                // One generated MAC and one generated IP per slave serve as fallbacks. Slave i
                // takes item i - 1 of each list, so both lists must hold at least slaveCount
                // items.
                HashSet<string> macHash = MacAddressGeneratorUtil.GenerateUniqueMacAddresses(slaveCount);
                List<string> ipList = MacAddressGeneratorUtil.GenerateUniqueIPAddresses(nif, slaveCount);
                ecCouplerInfos = GetAllSlaveInfo(slaveCount, macHash.ToList(), ipList);
                logMsg = TranslationManagerUtil.GenerateLog("EcCouplerScanSuccess");

                popUpWindow = new model.PopUpWindowInfo("OperateSuccessed", logMsg);
                //写日志
                writeLog.WriteLogInfo(logMsg);
                return popUpWindow;
            }
            catch (Exception ex)
            {
                return new model.PopUpWindowInfo("OperateFailed", ex.Message);
            }
        }

        //警告自动弹出窗口的方法
        public int InitEtherCATOfWarn(string nif)
        {
            try
            {
                //协议栈初始化
                ErrorManagement.ErrorCode errOfInitEc = ecCommonSingleton.InitEtherCAT(nif);
                if (errOfInitEc != ErrorManagement.ErrorCode.EcInitSuccess)
                {
                    return -1;
                }
                ecCommonSingleton.SetNetworkInterface(nif);

                //设置配置信息
                int retOfSetEcConfig = ecCommonSingleton.EcConfig();

                //获取从站数量
                int slaveCount = ecCommonSingleton.GetSlaveCount();
                // For example, three cached entries but two slaves found gives -1 at once. With an
                // empty cache and no slaves this check passes, but GetAllSlaveInfo(0) returns
                // null, so the result is still -1.
                if (slaveCount != EtherCATCommon.ethernetAddressDic.Count)
                {
                    return -1;
                }
                //进入PREOP态
                ecCommonSingleton.SetEcCouplerState(EtherCATCommon.ALL_SLAVES, EtherCATCommon.STATE_PRE_OP);
                ecCommonSingleton.UpdateEcCouplerState();

                List<EcCouplerInfo> ecCouplerInfos = GetAllSlaveInfo(slaveCount);
                if (ecCouplerInfos != null)
                {
                    foreach (var ecCoupler in ecCouplerInfos)
                    {
                        // A slave reporting any zero or empty network field fails the check, even
                        // when its IP matches the cache.
                        if (ecCoupler.isEdited)
                        {
                            return -1;
                        }
                        // Slaves are matched by serial number, so a slave now at a position whose
                        // cached IP differs from its own also fails.
                        if (EtherCATCommon.ethernetAddressDic.ContainsKey(ecCoupler.serialNum))
                        {
                            if (EtherCATCommon.ethernetAddressDic[ecCoupler.serialNum].ip != ecCoupler.ecCouplerIP)
                            {
                                return -1;
                            }
                        }
                        else {
                            return -1;
                        }

                    }
                    return 1;
                }
                else {
                    return -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        //给手动连接EtherCAT从站电箱使用的方法
        public ErrorManagement.ErrorCode InitEtherCATOfManualConnect(string nif)
        {
            try
            {
                //协议栈初始化
                ErrorManagement.ErrorCode errOfInitEc = ecCommonSingleton.InitEtherCAT(nif);
                if (errOfInitEc != ErrorManagement.ErrorCode.EcInitSuccess)
                {
                    // Every init failure is reported as EcInitFail, whatever specific code the
                    // stack returned.
                    return ErrorManagement.ErrorCode.EcInitFail;
                }
                ecCommonSingleton.SetNetworkInterface(nif);

                //设置配置信息
                int retOfSetEcConfig = ecCommonSingleton.EcConfig();

                //获取从站数量
                int slaveCount = ecCommonSingleton.GetSlaveCount();
                if (slaveCount <= 0)
                {
                    return ErrorManagement.ErrorCode.ERROR_GETD_EVICE_ZERO;
                }

                //进入PREOP态
                ecCommonSingleton.SetEcCouplerState(EtherCATCommon.ALL_SLAVES, EtherCATCommon.STATE_PRE_OP);
                ecCommonSingleton.UpdateEcCouplerState();

                // Cleared before the read, so after any return below the cache holds at most what
                // this call wrote.
                if (EtherCATCommon.ethernetAddressDic.Count > 0)
                {
                    EtherCATCommon.ethernetAddressDic.Clear();
                }

                //ethernetAddressDic填充
                List<EcCouplerInfo> ecCouplerInfos = GetAllSlaveInfo(slaveCount);
                if (ecCouplerInfos != null)
                {
                    foreach (var ecCoupler in ecCouplerInfos)
                    {
                        // Stops at the first slave with a zero or empty network field. Slaves
                        // before it are already cached, so the cache is left partly filled.
                        if (ecCoupler.isEdited)
                        {
                            return ErrorManagement.ErrorCode.ERROR_NETWORK_PRAR_NOT_SET;
                        }
                        UpdateECAddreassTemp(ecCoupler);
                    }
                }
                else
                {
                    return ErrorManagement.ErrorCode.ERROR_DATA_NULL;
                }

                return ErrorManagement.ErrorCode.EcInitSuccess;
            }
            catch (Exception)
            {
                return ErrorManagement.ErrorCode.ERROR_EXCEPTION;
            }
        }
        /// <summary>
        /// Pass-through to the shared EtherCATCommon instance.
        /// </summary>
        public string GetnetworkInterfac() {
            return ecCommonSingleton.GetnetworkInterfac();
        }

        //EtherCAT资源关闭
        public void EtherCATServiceClose()
        {
            if (PDOLive)
            {
                ColsePDOTransmissionThread();
            }

            ecCommonSingleton.EtherCATClose();
        }

        //PDO报文传输线程启动
        public void StartPDOTransmissionThread()
        {
            if (!PDOLive) {
                pdoTransmissionThread = new Thread(PDOTransmission);
                // A background thread does not keep the process alive when the application exits.
                pdoTransmissionThread.IsBackground = true; // 设置为后台线程
                // Set before Start so the loop's first check in PDOTransmission already sees true.
                PDOLive = true;
                pdoTransmissionThread.Start();

            }            
        }

        //PDO传输线程关闭
        public void ColsePDOTransmissionThread() {
            // Thread.Abort stops a thread inside the native TransferPDO only when the call returns;
            // Join waits until the thread has ended, so the stack is not closed under it. Abort
            // throws if the thread was never started, so callers should check PDOLive first, as
            // EtherCATServiceClose does.
            pdoTransmissionThread.Abort();
            pdoTransmissionThread.Join();
            // Cleared only after the join, so StartPDOTransmissionThread cannot start a second
            // thread while the old one is still ending.
            PDOLive = false;
        }

        //PDO传输线程方法
        public void PDOTransmission() {
            // Each pass runs one TransferPDO exchange and then sleeps 10 ms, so a cycle lasts 10
            // ms plus the transfer time.
            while (PDOLive)
            {
                Soem.EtherCAT.TransferPDO();
                Thread.Sleep(10);
            }
        }

        //获取从站信息
        public List<model.EtherCAT.EcCouplerInfo> GetAllSlaveInfo(int slaveCount, List<string> macList, List<string> ipList)
        {
            List<model.EtherCAT.EcCouplerInfo> ecCouplerInfos = new List<model.EtherCAT.EcCouplerInfo>();
            for (int i = 1; i <= slaveCount; i++)
            {
                model.EtherCAT.EcCouplerInfo ecCouplerInfo = new model.EtherCAT.EcCouplerInfo();
                Soem.EOEHelper.EoeNetworkParam getParam = new Soem.EOEHelper.EoeNetworkParam();
                ecCouplerInfo.serialNum = i;
                ecCouplerInfo.ecCouplerName = ecCommonSingleton.GetSlaveName(i);
                // Convert.ToUInt16 throws OverflowException for a slave number above 65535.
                int retOfgetSlaveNetworkPrarm = ecCommonSingleton.GetSlaveNetworkPrarm(Convert.ToUInt16(i), ref getParam);

                if (retOfgetSlaveNetworkPrarm > 0)
                {
                    string mac = AnalysisMsgUtil.GetMACFromBytes(getParam.MAC, true);
                    bool isDefaultMAC = mac == "00:00:00:00:00:00";
                    bool isDefaultIP = string.IsNullOrWhiteSpace(getParam.Ip) || getParam.Ip == "0.0.0.0";
                    bool isDefaultSubnet = string.IsNullOrWhiteSpace(getParam.Subnet) || getParam.Subnet == "0.0.0.0";
                    bool isDefaultGateway = string.IsNullOrWhiteSpace(getParam.DefaultGateway) || getParam.DefaultGateway == "0.0.0.0";
                    ecCouplerInfo.ecCouplerMac = isDefaultMAC ? macList[i - 1] : mac;
                    ecCouplerInfo.ecCouplerIP = isDefaultIP ? ipList[i - 1] : getParam.Ip;
                    ecCouplerInfo.ecCouplerMask = isDefaultSubnet ? "255.255.255.0" : getParam.Subnet;
                    ecCouplerInfo.ecCouplerGateway = isDefaultGateway ? (string.Join(".", ecCouplerInfo.ecCouplerIP.Split('.').Take(3))) + ".1" : getParam.DefaultGateway;
                    ecCouplerInfo.isEdited = isDefaultMAC || isDefaultIP || isDefaultSubnet || isDefaultGateway;
                    // Only slaves whose parameters were read are cached here, fallbacks included,
                    // so the duplicate checks see them.
                    UpdateECAddreassTemp(ecCouplerInfo);
                }
                else {
                    // When the read fails, every field is a fallback and isEdited is set, but the
                    // slave is not added to the cache.
                    ecCouplerInfo.ecCouplerMac = macList[i - 1];
                    ecCouplerInfo.ecCouplerIP = ipList[i - 1];
                    ecCouplerInfo.ecCouplerMask = "255.255.255.0";
                    ecCouplerInfo.ecCouplerGateway = (string.Join(".", ecCouplerInfo.ecCouplerIP.Split('.').Take(3))) + ".1";
                    ecCouplerInfo.isEdited = true;
                }
                ecCouplerInfos.Add(ecCouplerInfo);
            }
            return ecCouplerInfos;
        }

        /// <summary>
        /// Read-only variant with no fallbacks and no cache writes. Returns null for a count of
        /// zero or less, or as soon as any slave's read fails, so callers get either all slaves or
        /// none.
        /// </summary>
        public List<model.EtherCAT.EcCouplerInfo> GetAllSlaveInfo(int slaveCount)
        {
            if (slaveCount <= 0)
            {
                return null;
            }
            List<model.EtherCAT.EcCouplerInfo> ecCouplerInfos = new List<model.EtherCAT.EcCouplerInfo>();
            for (int i = 1; i <= slaveCount; i++)
            {
                model.EtherCAT.EcCouplerInfo ecCouplerInfo = new model.EtherCAT.EcCouplerInfo();
                Soem.EOEHelper.EoeNetworkParam getParam = new Soem.EOEHelper.EoeNetworkParam();
                ecCouplerInfo.serialNum = i;
                ecCouplerInfo.ecCouplerName = ecCommonSingleton.GetSlaveName(i);
                int retOfgetSlaveNetworkPrarm = ecCommonSingleton.GetSlaveNetworkPrarm(Convert.ToUInt16(i), ref getParam);

                if (retOfgetSlaveNetworkPrarm > 0)
                {
                    string mac = AnalysisMsgUtil.GetMACFromBytes(getParam.MAC, true);
                    bool isDefaultMAC = mac == "00:00:00:00:00:00";
                    bool isDefaultIP = string.IsNullOrWhiteSpace(getParam.Ip) || getParam.Ip == "0.0.0.0";
                    bool isDefaultSubnet = string.IsNullOrWhiteSpace(getParam.Subnet) || getParam.Subnet == "0.0.0.0";
                    bool isDefaultGateway = string.IsNullOrWhiteSpace(getParam.DefaultGateway) || getParam.DefaultGateway == "0.0.0.0";
                    ecCouplerInfo.ecCouplerMac = mac;
                    ecCouplerInfo.ecCouplerIP = getParam.Ip;
                    ecCouplerInfo.ecCouplerMask = getParam.Subnet;
                    ecCouplerInfo.ecCouplerGateway = getParam.DefaultGateway;
                    ecCouplerInfo.isEdited = isDefaultMAC || isDefaultIP || isDefaultSubnet || isDefaultGateway;
                }
                else {
                    return null;
                }
                ecCouplerInfos.Add(ecCouplerInfo);
            }
            return ecCouplerInfos;
        }

        /*
         * 1、配置从站
         */

        //设置配置信息
        public int SetEcConfig()
        {
            return ecCommonSingleton.EcConfig();
        }

        //设置从站信息
        public int SetSlaveInfo(ushort NumOfSlave, ref EcCouplerInfo ecCouplerInfo)
        {
            Soem.EOEHelper.EoeNetworkParam setParam = new Soem.EOEHelper.EoeNetworkParam()
            {
                MacSet = true,
                IpSet = true,
                SubnetSet = true,
                DefaultGatewaySet = true,
                DNSIpSet = true,
                DNSNameSet = true,
                MAC = AnalysisMsgUtil.ConvertToBaseMac(ecCouplerInfo.ecCouplerMac),
                Ip = ecCouplerInfo.ecCouplerIP,
                Subnet = ecCouplerInfo.ecCouplerMask,
                DefaultGateway = ecCouplerInfo.ecCouplerGateway,
                DNSIp = ecCouplerInfo.ecCouplerIP,
                DNSName = ecCouplerInfo.ecCouplerName
            };
            int retOfSetSlaveNetworkPrarm = ecCommonSingleton.SetSlaveNetworkPrarm(NumOfSlave, setParam);
            // A negative stack result is returned as is and the cache is left untouched. Any other
            // result, zero included, caches the new values under ecCouplerInfo.serialNum and
            // returns 1, so NumOfSlave and serialNum should name the same slave.
            if (retOfSetSlaveNetworkPrarm < 0)
            {
                return retOfSetSlaveNetworkPrarm;
            }
            UpdateECAddreassTemp(ecCouplerInfo);
            return 1;
        }

        //获取一共有多少个从站
        public int GetSlaveCount()
        {
            return ecCommonSingleton.GetSlaveCount();
        }

        /// <summary>
        /// Upserts the cache entry keyed by serialNum. An unseen serial gets a new EcEthernet;
        /// otherwise the existing object's four fields are overwritten in place, so anything
        /// holding that object sees the change.
        /// </summary>
        public void UpdateECAddreassTemp(EcCouplerInfo ecCouplerInfo)
        {
            if (!EtherCATCommon.ethernetAddressDic.ContainsKey(ecCouplerInfo.serialNum))
            {

                EtherCATCommon.ethernetAddressDic.Add(ecCouplerInfo.serialNum, new EcEthernet(ecCouplerInfo.ecCouplerMac, ecCouplerInfo.ecCouplerIP, ecCouplerInfo.ecCouplerMask, ecCouplerInfo.ecCouplerGateway));
            }
            else
            {
                EtherCATCommon.ethernetAddressDic[ecCouplerInfo.serialNum].mac = ecCouplerInfo.ecCouplerMac;
                EtherCATCommon.ethernetAddressDic[ecCouplerInfo.serialNum].ip = ecCouplerInfo.ecCouplerIP;
                EtherCATCommon.ethernetAddressDic[ecCouplerInfo.serialNum].mask = ecCouplerInfo.ecCouplerMask;
                EtherCATCommon.ethernetAddressDic[ecCouplerInfo.serialNum].gateway = ecCouplerInfo.ecCouplerGateway;
            }

        }
        /*
         * 2、c#接口
         */

        //更新从站状态
        public int UpdateEcCouplerState()
        {
            return ecCommonSingleton.UpdateEcCouplerState();
        }
        /*
         * 切换状态
         */

        public int SetEcCouplerState(ref SlaveState slaveState)
        {
            // Requests the target state by IP, then always reads the current state back into
            // curState, even when the request failed, so the caller sees the state the stack
            // reports afterwards.
            int retOfSetEcCouplerState = ecCommonSingleton.SetEcCouplerState(slaveState.ip, slaveState.destState);
            slaveState.curState = ecCommonSingleton.GetEcCouplerState(slaveState.ip);
            return retOfSetEcCouplerState;
        }

        /// <summary>
        /// 切换从站状态
        /// </summary>
        /// <param name="slaveNum">从站序号</param>
        /// <param name="state">切换的状态</param>
        /// <returns>state:1，设置成功；小于0，设置失败</returns>
        public int SetEcCouplerState(int slaveNum, int state)
        {
            return ecCommonSingleton.SetEcCouplerState(slaveNum, state);
        }

        /// <summary>
        /// 切换从站状态
        /// </summary>
        /// <param name="ip">从站Ip</param>
        /// <param name="state">切换的状态</param>
        /// <returns>state:1，设置成功；小于0，设置失败</returns>
        public int SetEcCouplerState(string ip, int state) {
            return ecCommonSingleton.SetEcCouplerState(ip, state);
        }
        /*
         * 获取状态
         */

        //根据IP
        public int GetEcCouplerState(string ip)
        {
            return ecCommonSingleton.GetEcCouplerState(ip);
        }
        //根据序号
        public int GetEcCouplerState(int slaveNum)
        {
            return ecCommonSingleton.GetEcCouplerState(slaveNum);
        }


        /*
         * 判断IP是否存在
         */
        public bool IPIsExist(EcCouplerInfo ecCouplerInfo)
        {
            if (EtherCATCommon.ethernetAddressDic.Count <= 0)
            {
                return false;
            }
            foreach (var item in EtherCATCommon.ethernetAddressDic)
            {
                if (ecCouplerInfo.serialNum == item.Key)
                {
                    continue;
                }
                if (ecCouplerInfo.ecCouplerIP == item.Value.ip)
                {
                    return true;
                }
            }
            return false;
        }

        /*
         * 设置服务端IP端口
         */
        public ErrorManagement.ErrorCode SetServerLocalIP()
        {
            return ecCommonSingleton.SetSourceIP();
        }

        /*
         * 判断Mac是否存在
         */
        public bool MacIsExist(EcCouplerInfo ecCouplerInfo)
        {
            if (EtherCATCommon.ethernetAddressDic.Count <= 0)
            {
                return false;
            }
            foreach (var item in EtherCATCommon.ethernetAddressDic)
            {
                if (ecCouplerInfo.serialNum == item.Key)
                {
                    continue;
                }
                if (ecCouplerInfo.ecCouplerMac == item.Value.mac)
                {
                    return true;
                }
            }
            return false;
        }

        /*
         * 从站的顺序在协议栈中可能是乱序，但是Dic是按照key排序的，所以每次拿到的值都是同样按照序号进行排序
         * 如果从站的顺序出现的是乱序，此方法就可以根据IP的顺序重新在底层进行映射
         */
        public void InitializeReverseIndex() { 
            ecCommonSingleton.InitializeReverseIndex();
        }
    }
}
