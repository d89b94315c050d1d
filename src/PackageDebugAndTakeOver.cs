/*
 * Passes a coupler debug-mode request for one IP address to the lower-computer message handler on
 * the coupler UDP port. SetLowerComputerMsg must be called before PackageMsgSendToWeb.
 */
using IOConfigTool.common;
using static SCADAParser.PtlParser;

public class PackageDebugAndTakeOver
{
    private AnalysisLowerComputerMsg analysisLowerComputerMsg;
    private int ret;
    //对于需要下位机返回的消息，用以下内容
    public byte[] recvBuf = new byte[2048];
    private ushort port = nsUdpComm.UdpComm.COUPLER_UDP_PORT;
    // 设置成员analysisLowerComputerMsg
    public void SetLowerComputerMsg(ref AnalysisLowerComputerMsg analysisLCMsg)
    {
        this.analysisLowerComputerMsg = analysisLCMsg;
    }

    // 封装赋值后的数据包
    public int PackageMsgSendToWeb(CouplerDebugMode couplerDebugMode,string ipAddr)
    {
        ret = analysisLowerComputerMsg.DebugOrTakeOver(couplerDebugMode, ipAddr, port);
        // Only -1 counts as failure, so any other handler result is reported to the caller as 0.
        if (ret == -1)
        {
            return -1;
        }
        return 0;
    }
}
