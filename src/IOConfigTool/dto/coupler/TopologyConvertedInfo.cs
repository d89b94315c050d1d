/*
 * Pairs two NodeInfo results, one for the current topology and one for the history; either can be
 * null, so readers check each before use.
 */
using IOConfigTool.model.coupler;

namespace IOConfigTool.dto.coupler
{
    /// <summary>
    /// 网络拓扑结构转换信息对象，用于存储当前和历史网络拓扑结构的解析结果
    /// </summary>
    public class TopologyConvertedInfo
    {
        /// <summary>
        /// 获取或设置当前网络拓扑结构的转换信息
        /// </summary>
        public NodeInfo CurrentNodeInfo { get; set; }

        /// <summary>
        /// 获取或设置历史网络拓扑结构的转换信息
        /// </summary>
        public NodeInfo HistoryNodeInfo { get; set; }

        /// <summary>
        /// 创建一个空的网络拓扑结构转换信息对象
        /// </summary>
        public TopologyConvertedInfo()
        {
            // Both start null; nothing here creates a default NodeInfo.
            CurrentNodeInfo = null;
            HistoryNodeInfo = null;
        }

        /// <summary>
        /// 创建一个新的网络拓扑结构转换信息对象
        /// </summary>
        /// <param name="currentNodeInfo">当前节点转换信息</param>
        /// <param name="historyNodeInfo">历史节点转换信息</param>
        public TopologyConvertedInfo(NodeInfo currentNodeInfo, NodeInfo historyNodeInfo)
        {
            // Stores the references as given, so the caller's NodeInfo objects are shared, not
            // copied.
            CurrentNodeInfo = currentNodeInfo;
            HistoryNodeInfo = historyNodeInfo;
        }
    }
}
