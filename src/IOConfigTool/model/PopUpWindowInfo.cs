/*
 * Status and message pair. EtherCatService returns it with status OperateFailed or
 * OperateSuccessed and the logged text as the message.
 */
namespace IOConfigTool.model
{
    public class PopUpWindowInfo
    {
        /// <summary>
        /// 操作状态
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 弹窗信息
        /// </summary>
        public string infoMsg { get; set; }

        public PopUpWindowInfo() { }
        public PopUpWindowInfo(string statusValue, string infoMsgValue)
        {
            status = statusValue;
            infoMsg = infoMsgValue;
        }
    }
}
