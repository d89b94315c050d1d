/*
 * Data direction of a channel: download only, upload only, or both, with the fixed values 0 to 2.
 */
namespace IOConfigTool.util
{
    /// <summary>
    /// 通道数据方向(与channelInfo.downOrUp一致)
    /// </summary>
    public enum ChannelInfo
    {
        onlyDownloadData = 0,
        onlyUploadData = 1,
        bothDownloadAndUploadData = 2
    }
}
