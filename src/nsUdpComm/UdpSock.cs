/*
 * Wraps one IPv4 UDP socket for request/reply exchanges with a single device whose IP text and
 * port are kept in the object. Callers create the socket with CreateSocket, may retarget it with
 * SetDstAddrIpPort, and then use the Trans* methods. Each of those sends one datagram through
 * SendData and reads the reply through one of three receive variants, which differ in how they
 * filter the sender, check the reply type and report a time-out. Socket errors are caught, logged
 * and turned into negative return codes. UpgradeData is a plain holder of three strings.
 */
using IOConfigTool.util;
using SCADAParser;
using System;
using System.Net;
using System.Net.Sockets;

namespace nsUdpComm
{
    public class UpgradeData
    {
        public string key { get; set; }
        public string data { get; set; }
        public string upgradeStatus { get; set; }
        public UpgradeData(string keyValue, string dataValue, string upgradeStatusValue)
        {
            key = keyValue;
            data = dataValue;
            upgradeStatus = upgradeStatusValue;
        }
    }
    public class UdpSock
    {
        /// <summary>
        /// Time-outs are in milliseconds, the unit Socket.ReceiveTimeout takes; GETONE_RECV_TIMEOUT
        /// is the default for RecieveCouplerModuleData.
        /// </summary>
        public const int RECV_TIMEOUT = 500;
        public const int RECV_SAVE_TOPOLOGY_TIMEOUT = 3000;
        public const int SCAN_RECV_TIMEOUT = 500;
        public const int GETONE_RECV_TIMEOUT = 5000;
        public const int GET_XBF_TOPOLOGY_TIMEOUT = 2000;
        public const int UPGRADE_RECV_TIMEOUT = 1500;
        public Socket clientSocket;
        /// <summary>
        /// Target address as text. It is parsed on every send and compared as text against each
        /// reply's sender address, so it must be written exactly as IPAddress.ToString prints it.
        /// </summary>
        private string ipStr;
        private ushort udpPort;
        /// <summary>
        /// Destination for SendTo, rebuilt from ipStr and udpPort on every send. The receive
        /// methods use a local of the same name, so this field is never overwritten by a reply's
        /// sender.
        /// </summary>
        EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
        public byte[] recvBuff = new byte[2 * 1024];
        public byte[] sendBuff = new byte[2 * 1024];
        WriteLog writeLog = new WriteLog();
        public int CreateSocket(string ipAddr, ushort port)
        {
            // The target is stored before the socket is created, so it is kept even when creation
            // fails and -1 is returned.
            ipStr = ipAddr;
            udpPort = port;
            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // This 10 ms time-out is only a starting value. Every receive method sets its own
                // time-out before reading.
                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10);
            }
            catch (Exception ex)
            {
                this.writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CreateSocketFailed"));
                this.writeLog.WriteLogError(ex);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Changing the target needs no new socket, since SendData builds the endpoint from these
        /// fields on each call.
        /// </summary>
        public void SetDstAddrIpPort(string ipAddr, ushort port)
        {
            ipStr = ipAddr;
            udpPort = port;
        }
        /// <summary>
        /// Returns the byte count on success, 0 when the datagram came from an address other than
        /// ipStr, and -1 on an empty read, a time-out or any other socket error. TransDataToCoupler
        /// relies on the 0 to count a foreign datagram as one failed attempt rather than aborting.
        /// </summary>
        public int RecieveData(ref byte[] buffer, int offset, int bufLen, int timeOut)
        {
            int recvLen = -1;
            try
            {
                clientSocket.ReceiveTimeout = timeOut;
                EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
                // At most bufLen bytes are written starting at offset. A datagram larger than that
                // raises a SocketException, which ends in the -1 branch.
                recvLen = clientSocket.ReceiveFrom(buffer, offset, bufLen, SocketFlags.None, ref remotePoint);
                if (recvLen <= 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DataNotReceived", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                string peerIp = ((System.Net.IPEndPoint)remotePoint).Address.ToString();
                if (peerIp != ipStr)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DstIPError", ipStr, peerIp));
                    return 0;
                }
                return recvLen;
            }
            catch (SocketException ex)
            {
                if(ex.SocketErrorCode == SocketError.TimedOut)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedTimeOut", ipStr, Convert.ToString(udpPort)));
                    writeLog.WriteLogError(ex);
                    return -1;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedException", ipStr, Convert.ToString(udpPort), ex.ToString()));
                    return -1;
                }
            }
        }
        /// <summary>
        /// Unlike RecieveData, a datagram from the wrong sender returns -1, not 0, and is checked
        /// before the length. A reply is also rejected unless it is a warning message.
        /// </summary>
        public int RecieveWarnData(ref byte[] buffer, int offset, int bufLen, int timeout)
        {
            int recvLen = -1;
            try
            {
                clientSocket.ReceiveTimeout = timeout;
                EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
                recvLen = clientSocket.ReceiveFrom(buffer, offset, bufLen, SocketFlags.None, ref remotePoint);
                System.Net.IPEndPoint IPRemotePoint = remotePoint as System.Net.IPEndPoint;
                if (this.ipStr != IPRemotePoint.Address.ToString())
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DataNotReceived", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                if (recvLen > 0)
                {
                    // The type byte is read from buffer[0] regardless of offset. Any other type is
                    // logged as a time-out and gives -1.
                    if(buffer[0] != (byte)PtlParser.TransMsgType.WARNING_MSG)
                    {
                        writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedTimeOut", ipStr, Convert.ToString(udpPort)));
                        return -1;
                    }
                    return recvLen;
                }
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedTimeOut", ipStr, Convert.ToString(udpPort)));
                return recvLen = -1;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedTimeOut", ipStr, Convert.ToString(udpPort)));
                    writeLog.WriteLogError(ex);
                    return -1;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedException", ipStr, Convert.ToString(udpPort), ex.ToString()));
                    return -1;
                }
            }
        }

        /// <summary>
        /// Discards every datagram already queued on the socket, so a late reply from an earlier
        /// exchange is not taken as the answer to the next request. Each queued datagram is read
        /// whole into a 2048-byte scratch array.
        /// </summary>
        private void ClearUdpBuffer()
        {
            while (this.clientSocket.Available > 0)
            {
                byte[] discarded = new byte[2048];
                this.clientSocket.Receive(discarded, discarded.Length, SocketFlags.None);
            }
        }

        /// <summary>
        /// Accepts a datagram from any sender with no type check. A time-out returns -2, kept apart
        /// from the -1 of other failures so TransGetCouplerModuleDataToCoupler can tell when to
        /// send again.
        /// </summary>
        public int RecieveCouplerModuleData(ref byte[] buffer, int offset, int bufLen, int timeout = GETONE_RECV_TIMEOUT)
        {
            int recvLen = -1;
            try
            {
                this.clientSocket.ReceiveTimeout = timeout;
                EndPoint remotePoint = new IPEndPoint(IPAddress.Any, 0);
                recvLen = this.clientSocket.ReceiveFrom(buffer, offset, bufLen, SocketFlags.None, ref remotePoint);
 
                if (recvLen <= 0)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DataNotReceived", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                return recvLen;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedTimeOut", ipStr, Convert.ToString(udpPort)));
                    writeLog.WriteLogError(ex);
                    return -2;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("ReceivedException", ipStr, Convert.ToString(udpPort), ex.ToString()));
                    return -1;
                }
            }
        }

        /// <summary>
        /// Returns dataLen only when the whole datagram went out. A send shorter than dataLen, an
        /// unparsable ipStr or any socket error gives -1.
        /// </summary>
        public int SendData(byte[] buffer, int offset, int dataLen)
        {
            int sendLen = -1;
            try 
            {
                // IPAddress.Parse throws on null or malformed text; the bare catch turns that into
                // a logged -1 before anything is sent.
                remotePoint = new IPEndPoint(IPAddress.Parse(ipStr), udpPort);
            }
            catch
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("IPAddressError", ipStr, Convert.ToString(udpPort)));
                return -1;
            }
            try
            {
                sendLen = clientSocket.SendTo(buffer, offset, dataLen, SocketFlags.None, remotePoint);
                if (sendLen <= 0 || sendLen != dataLen)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("NotSendData", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                return sendLen;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SendTimeOut", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SendException", ipStr, Convert.ToString(udpPort), ex.ToString()));
                    return -1;
                }
            }
        }

        /// <summary>
        /// Follows the same steps and return codes as SendData.
        /// </summary>
        public int SendUpgradeData(byte[] buffer, int offset, int dataLen)
        {
            int sendLen = -1;
            try
            {
                remotePoint = new IPEndPoint(IPAddress.Parse(ipStr), udpPort);
            }
            catch
            {
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("IPAddressError", ipStr, Convert.ToString(udpPort)));
                return -1;
            }
            try
            {
                sendLen = clientSocket.SendTo(buffer, offset, dataLen, SocketFlags.None, remotePoint);
                if (sendLen <= 0 || sendLen != dataLen)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("NotSendData", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                return sendLen;
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SendTimeOut", ipStr, Convert.ToString(udpPort)));
                    return -1;
                }
                else
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("SendException", ipStr, Convert.ToString(udpPort), ex.ToString()));
                    return -1;
                }
            }
        }
        public int Close()
        {
            clientSocket.Close();
            return 0;
        }
        /// <summary>
        /// Drains stale datagrams, sends the request, then reads until a reply's first byte matches
        /// the request's first byte. For example, a request starting 0x05 accepts the first reply
        /// from ipStr whose byte at recvOffset is 0x05; on success it sets recvLen and returns 0.
        /// </summary>
        public int TransDataToCoupler(byte[] sendBuf, int sendLen, int sendOffset, ref byte[] recvBuf, ref int recvLen, int recvOffset, int timeOut)
        {
            ClearUdpBuffer();
            int revCnt = 0;
            int recvTotalLen = 0;
            int ret = SendData(sendBuf, sendOffset, sendLen);
            // A send length other than sendLen, or a SendData failure, ends the exchange before
            // any read.
            if (ret < 0 || ret != sendLen)
            {
                return -1;
            }
            while (revCnt < 10)
            {
                // Each read may fill the whole rest of recvBuf after recvOffset, and each one
                // waits up to timeOut.
                recvTotalLen = RecieveData(ref recvBuf, recvOffset, recvBuf.Length - recvOffset, timeOut);
                if (recvTotalLen < 0)
                {
                    // A time-out or socket error (-1) stops at once. Only foreign-sender (0) and
                    // wrong-type replies use up the ten attempts.
                    return recvTotalLen;
                }

                if (recvTotalLen <= 0 || sendBuf[sendOffset] != recvBuf[recvOffset])
                {
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("DataReceivedError", ipStr, sendBuf[sendOffset].ToString("X"), recvBuf[recvOffset].ToString("X")));
                }
                else break;
                revCnt++;
            }
            // Ten reads without a matching reply fail like a time-out.
            if (revCnt >= 10)
            {
                return -1;
            }
            // recvLen is written only on this path. On the failure returns the caller's value is
            // left unchanged.
            recvLen = recvTotalLen;
            return 0;
        }
        /// <summary>
        /// Makes a single drained send and read. The reply must be a warning message from ipStr,
        /// and it is not matched against the request's first byte.
        /// </summary>
        public int TransWarnDataToCoupler(byte[] sendBuf, int sendLen, int sendOffset, ref byte[] recvBuf, ref int recvLen, int recvOffset, int timeout)
        {
            ClearUdpBuffer();
            int recvTotalLen = 0;
            int ret = SendData(sendBuf, sendOffset, sendLen);
            if (ret < 0 || ret != sendLen)
            {
                return -1;
            }
            recvTotalLen = RecieveWarnData(ref recvBuf, recvOffset, recvBuf.Length - recvOffset, timeout);
            if (recvTotalLen < 0)
            {
                return recvTotalLen;
            }
            recvLen = recvTotalLen;
            return 0;
        }

        /// <summary>
        /// Makes up to retryTimes send/receive rounds without draining the socket first. Only a
        /// receive time-out (-2) leads to another send; a send failure or other receive error
        /// returns at once. With the default of 2 and the 5000 ms receive default, the worst case
        /// is two sends and about ten seconds of waiting.
        /// </summary>
        public int TransGetCouplerModuleDataToCoupler(byte[] sendBuf, int sendLen, int sendOffset, ref byte[] recvBuf, ref int recvLen, int recvOffset, int retryTimes = 2)
        {
            while (retryTimes > 0)
            {
                retryTimes--;
                int ret = SendData(sendBuf, sendOffset, sendLen);
                if (ret < 0 || ret != sendLen)
                {
                    return -1;
                }
                int recvTotalLen = RecieveCouplerModuleData(ref recvBuf, recvOffset, recvBuf.Length - recvOffset);
                if (recvTotalLen < 0)
                {
                    if (recvTotalLen == -2)
                    {
                        continue;
                    }
                    return recvTotalLen;
                }
                recvLen = recvTotalLen;
                return 0;
            }
            // Reached when every round timed out, or at once when retryTimes starts at zero or
            // below. The -2 code is never returned to the caller.
            return -1;
        }
    }
}
