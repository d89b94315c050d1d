/*
 * String labels for the Info, Warn and Error kinds of log-bar message.
 */
namespace IOConfigTool.common.base_class
{
    /// <summary>
    /// 日志栏消息类型(与WriteLog.SetWebLogBarMsg的类型一致)
    /// </summary>
    public static class ProdEventType
    {
        public const string infoType = "Info";
        public const string warnType = "Warn";
        public const string errorType = "Error";
    }
}
