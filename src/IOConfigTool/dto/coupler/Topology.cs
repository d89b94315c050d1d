using IOConfigTool.model.coupler;
using System.Collections.Generic;

namespace IOConfigTool.dto.coupler
{
    /// <summary>
    /// 拓补结构图对象，用于存储当前网络拓扑结构信息
    /// </summary>
    public class Topology
    {
        /// <summary>
        /// 获取或设置当前节点列表
        /// </summary>
        public List<Node> CurrentNodes { get; set; }

        /// <summary>
        /// 获取或设置历史存储的节点列表
        /// </summary>
        public List<Node> HistoryNodes { get; set; }

        /// <summary>
        /// 创建一个空的拓扑结构图对象
        /// </summary>
        public Topology()
        {
            // Both lists stay null until they are set, so readers must check for null before
            // iterating.
            CurrentNodes = null;
            HistoryNodes = null;
        }

        /// <summary>
        /// 创建一个新的拓扑结构图对象
        /// </summary>
        /// <param name="currentNodes">当前节点列表</param>
        /// <param name="historyNodes">历史节点列表</param>
        public Topology(List<Node> currentNodes, List<Node> historyNodes)
        {
            CurrentNodes = currentNodes;
            HistoryNodes = historyNodes;
        }
    }
}
