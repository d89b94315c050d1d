/*
 * Rebuilds the flat Node lists of a topology into NodeInfo trees, one for the current nodes and
 * one for the history nodes. The first coupler or gateway becomes the root, and nodes not behind a
 * switch are grouped into its ports. Each switch-type node gets child ports from the
 * switch-attached nodes of the same port. Node IDs come from one static counter that each tree
 * conversion resets and every new NodeInfo advances, so IDs depend on call order.
 */
using IOConfigTool.dto.coupler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IOConfigTool.model.coupler
{
    public class TopologyConverterUtil
    {
        private const byte NODE_TYPE_COUPLER = 1;
        private const byte NODE_TYPE_GATEWAY = 2;
        private const byte NODE_TYPE_SWITCH = 3;
        private const byte NODE_TYPE_IO = 4;
        private const byte NODE_TYPE_SENSOR = 5;

        /// <summary>
        /// Shared by all calls and post-incremented for each NodeInfo created; being a byte, it
        /// wraps from 255 to 0 in unchecked arithmetic.
        /// </summary>
        private static byte currentNodeID = 1; // 初始值为 1

        /// <summary>
        /// 将Topology对象转换为转换后的对象结构
        /// </summary>
        public static TopologyConvertedInfo ConvertTopologyObject(int ioModuleCountOfXbus, Topology topology)
        {
            TopologyConvertedInfo topologyConvertedInfo = new TopologyConvertedInfo();

            // Each call resets the counter, so both trees use the same ID range: with
            // ioModuleCountOfXbus 3, both roots get ID 3. A null topology throws here.
            topologyConvertedInfo.CurrentNodeInfo = ConvertToNodeInfo(ioModuleCountOfXbus, topology.CurrentNodes);
            topologyConvertedInfo.HistoryNodeInfo = ConvertToNodeInfo(ioModuleCountOfXbus, topology.HistoryNodes);

            return topologyConvertedInfo;
        }

        /// <summary>
        /// 将Node列表转换为NodeInfo对象（耦合器或网关）
        /// </summary>
        private static NodeInfo ConvertToNodeInfo(int ioModuleCountOfXbus, List<Node> nodes)
        {
            if (nodes == null || nodes.Count == 0) return null;

            // 查找顶级节点（耦合器或网关）
            var rootNode = nodes.FirstOrDefault(n => n.NodeType == NODE_TYPE_COUPLER || n.NodeType == NODE_TYPE_GATEWAY);
            // The root is the first coupler or gateway in list order; without one the result is
            // null.
            if (rootNode == null) return null;

            // 构建顶级NodeInfo对象
            currentNodeID = (byte)ioModuleCountOfXbus;
            var nodeInfo = new NodeInfo
            {
                NodeID = currentNodeID++,
                PhystationNum = rootNode.PhystationNum,
                LogstationNum = rootNode.LogstationNum,
                NodeType = rootNode.NodeType,
                DialNumber = rootNode.DialNumber,
                Reserve = 0,
                NodeProductID = rootNode.NodeProductID,
                PortInfoDic = new Dictionary<int, PortInfo>()
            };

            // 处理子节点
            var childNodes = nodes.Where(n => n != rootNode).ToList();
            // Direct nodes (SwitchPortNum 255) are grouped by zero-based parent port. The root was
            // removed above by reference, so only that one instance is excluded.
            var parentPortNodes = childNodes
                .Where(n => n.SwitchPortNum == 255)
                .GroupBy(n => n.ParentPortNum)
                .OrderBy(g => g.Key)
                .ToDictionary(g => g.Key, g => g.ToList());

            var switchNodes = childNodes.Where(n => n.SwitchPortNum != 255).ToList();

            foreach (var kvp in parentPortNodes)
            {
                // Hardware ports are zero-based and tree ports one-based: ParentPortNum 0 becomes
                // port 1.
                var portNum = (byte)(kvp.Key + 1);
                var portNodes = kvp.Value;

                // 匹配交换机连接到当前端口的节点
                var connectedSwitchNodes = switchNodes
                    .Where(n => n.ParentPortNum + 1 == portNum)
                    .ToList();

                // 合并所有属于当前端口的节点
                var allPortNodes = portNodes.Concat(connectedSwitchNodes).ToList();

                // Switch-attached nodes reach the tree only through ports with at least one direct
                // node, since only those groups are looped over.
                var portInfo = BuildPortInfo(portNum, allPortNodes, nodes, nodeInfo.NodeID);
                if (portInfo != null)
                {
                    nodeInfo.PortInfoDic[portNum] = portInfo;
                }
            }

            return nodeInfo;
        }

        /// <summary>
        /// 构建端口信息
        /// </summary>
        /// <param name="portNum">端口号</param>
        /// <param name="portNodes">当前端口的所有节点</param>
        /// <param name="allNodes">所有节点（用于查找交换机等）</param>
        /// <param name="parentNodeID">父节点ID</param>
        /// <returns>端口信息</returns>
        private static PortInfo BuildPortInfo(byte portNum, List<Node> portNodes, List<Node> allNodes, byte parentNodeID = 0)
        {
            var portInfo = new PortInfo
            {
                NetworkNum = portNum,
                NodeInfoList = new List<NodeInfo>()
            };

            // 处理当前端口的直接子节点
            var regularNodes = portNodes
                .Where(n => n.SwitchPortNum == 255)
                .OrderBy(n => n.PhystationNum)
                .ToList();

            // Direct nodes go in PhystationNum order, and a switch's children take their IDs right
            // after it. With the root at 3, a switch at station 1 with two children and a node at
            // station 2 get IDs 4, 5, 6 and 7.
            foreach (var node in regularNodes)
            {
                var nodeInfo = ConvertNodeToNodeInfoWithID(node, portNum);
                nodeInfo.ParentNodeID = parentNodeID;
                portInfo.NodeInfoList.Add(nodeInfo);
                // 交换机节点需要递归处理其子节点
                if (node.NodeType == NODE_TYPE_SWITCH)
                {
                    // 获取该交换机的所有子节点（通过SwitchPortNum匹配）
                    var switchChildNodes = portNodes
                        .Where(n => n.SwitchPortNum != 255)
                        .GroupBy(n => n.SwitchPortNum)
                        .OrderBy(g => g.Key);

                    // Children are picked by port alone, not by switch, so each switch on this
                    // port receives its own freshly converted copies of all of them.
                    nodeInfo.PortInfoDic = new Dictionary<int, PortInfo>();
                    foreach (var switchGroup in switchChildNodes)
                    {
                        var switchPortNum = (byte)(switchGroup.Key + 1);
                        var switchNodes = switchGroup.OrderBy(n => n.PhystationNum).ToList();

                        var switchPortInfo = new PortInfo
                        {
                            NetworkNum = switchPortNum,
                            NodeCount = (byte)switchNodes.Count,
                            NodeInfoList = new List<NodeInfo>()
                        };

                        foreach (var switchNode in switchNodes)
                        {
                            var switchNodeInfo = ConvertNodeToNodeInfoWithID(switchNode, switchPortNum);
                            switchNodeInfo.ParentNodeID = nodeInfo.NodeID;
                            switchPortInfo.NodeInfoList.Add(switchNodeInfo);
                        }

                        nodeInfo.PortInfoDic[switchPortNum] = switchPortInfo;
                    }
                }
            }

            // Counts direct nodes only; switch children are counted in the switch's own ports.
            portInfo.NodeCount = (byte)portInfo.NodeInfoList.Count;
            return portInfo;
        }

        /// <summary>
        /// 将单个Node转换为NodeInfo
        /// </summary>
        private static NodeInfo ConvertNodeToNodeInfoWithID(Node node, byte portNum)
        {
            // ParentPortNum is made one-based. SwitchPortNum keeps 255 as the no-switch marker and
            // is otherwise shifted, so values 0 and 2 become 1 and 3. The product ID array is
            // shared with the source Node, not copied.
            var nodeInfo = new NodeInfo
            {
                NodeID = currentNodeID++,
                PhystationNum = node.PhystationNum,
                LogstationNum = node.LogstationNum,
                NodeType = node.NodeType,
                DialNumber = node.DialNumber,
                Reserve = 0,
                NodeProductID = node.NodeProductID,
                ParentPortNum = (byte)(node.ParentPortNum + 1),
                SwitchPortNum = node.SwitchPortNum == 255 ? node.SwitchPortNum : (byte)(node.SwitchPortNum + 1),
                ParentNodeID = 0,
                PortInfoDic = new Dictionary<int, PortInfo>()
            };

            return nodeInfo;
        }
    }
}
