/*
 * Holds a status and an info message, both as text; the empty constructor leaves them null.
 */
namespace IOConfigTool.dto
{
    public class BridgeResponseVO
    {
        public string status { get; set; }
        public string infoMsg { get; set; }

        public BridgeResponseVO(){ }

        public BridgeResponseVO(string status, string infoMsg) 
        {
            this.status = status;
            this.infoMsg = infoMsg;
        }
    }
}
