/*
 * Wraps a ScanDeviceVO with an integer result code and a return message. The empty constructor
 * leaves ret at 0 and both references null.
 */
namespace IOConfigTool.dto
{
    public class ScanDeviceMessageVO
    {
        public ScanDeviceVO scanDeviceVO { get; set; }
        public int ret { get; set; }
        public string returnMsg { get; set; }

        public ScanDeviceMessageVO() { }

        public ScanDeviceMessageVO(ScanDeviceVO scanDeviceVO, int ret, string returnMsg) 
        {
            this.scanDeviceVO = scanDeviceVO;
            this.ret = ret;
            this.returnMsg = returnMsg;
        }
    }
}
