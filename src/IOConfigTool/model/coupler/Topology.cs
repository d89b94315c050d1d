/*
 * Defines topology data at two levels. Node is the flat 10-byte record that Node.Parse reads from
 * raw bytes. NodeInfo and PortInfo form a tree: each NodeInfo owns PortInfo entries by port
 * number, and each PortInfo lists the NodeInfo objects on that port. TopologyConverterUtil builds
 * that tree from Node lists.
 */
using System;
using System.Collections.Generic;

namespace IOConfigTool.model.coupler
{
    /// <summary>
    /// A tree node; ParentNodeID and the port numbers tie it to its parent, and PortInfoDic holds
    /// its child ports.
    /// </summary>
    public class NodeInfo
    {
        public byte NodeID { get; set; }               // 节点ID
        public byte PhystationNum { get; set; }        // 物理站号
        public byte LogstationNum { get; set; }        // 逻辑站号
        public byte NodeType { get; set; }             // 节点类型
        public byte DialNumber { get; set; }           // 拨号数值
        public byte Reserve { get; set; }              // 保留字段
        public byte[] NodeProductID { get; set; }      // 产品号
        public byte ParentPortNum { get; set; }        // 父节点端口
        public byte SwitchPortNum { get; set; }        // 交换机端口（如果没有则默认为255）
        public byte ParentNodeID { get; set; }         // 父节点ID
        public Dictionary<int, PortInfo> PortInfoDic { get; set; }    // 子端口 <端口号, 子端口配置>

        public NodeInfo()
        {
            NodeID = 0;                // 节点ID
            NodeType = 0;              // 节点类型
            DialNumber = 0;            // 拨号数值
            Reserve = 0;               // 保留字段
            // Four bytes, the same product ID width that Node.Parse reads.
            NodeProductID = new byte[4]; // 产品号
            ParentPortNum = 0;         // 父节点端口
            // The converter treats exactly 255 as not attached through a switch port.
            SwitchPortNum = 255;       // 交换机端口（如果没有则默认为255）
            ParentNodeID = 0;          // 父节点ID
            PortInfoDic = new Dictionary<int, PortInfo>(); // 初始化字典
        }
    }

    public class Node
    {
        public byte[] NodeProductID { get; set; }  // 产品ID
        public byte NodeType { get; set; }         // 节点类型
        public byte PhystationNum { get; set; }     // 物理站号
        public byte LogstationNum { get; set; }     // 逻辑站号
        public byte ParentPortNum { get; set; }     // 父节点端口
        public byte SwitchPortNum { get; set; }     // 交换机端口
        public byte DialNumber { get; set; }        // 拨号数值
        /// <summary>
        /// 主要由IO核心板卡获取的拓扑信息，解析模块拓扑id的方法
        /// </summary>
        public static List<Node> Parse(byte[] dataBytes)
        {
            List<Node> result = new List<Node>();
            // Null or empty input yields an empty list, not null.
            if (dataBytes == null || dataBytes.Length == 0) return result;

            // 单个模块长度为10字节
            if (dataBytes.Length % 10 != 0)
            {
                // Any length not a multiple of 10 yields null, which callers must tell apart from
                // the empty list: 25 bytes return null, while 20 bytes give two nodes.
                return null;
            }

            int nodeCount = dataBytes.Length / 10;
            for (int i = 0; i < nodeCount; i++)
            {
                // Record i starts at byte i*10, so the second record's node type is at index 14.
                int startIndex = i * 10; // 当前模块的起始索引
                Node node = new Node();

                // 解析产品ID
                node.NodeProductID = new byte[4];
                // Copies bytes 0-3 into a new array, so the node does not share storage with
                // dataBytes.
                Array.Copy(dataBytes, startIndex, node.NodeProductID, 0, 4);

                // 解析其他字段
                node.NodeType = dataBytes[startIndex + 4];
                node.PhystationNum = dataBytes[startIndex + 5];
                node.LogstationNum = dataBytes[startIndex + 6];
                node.ParentPortNum = dataBytes[startIndex + 7];
                node.SwitchPortNum = dataBytes[startIndex + 8];
                node.DialNumber = dataBytes[startIndex + 9];
                result.Add(node);
            }

            return result;
        }
    }

    /// <summary>
    /// XBUS模块信息节点，用于存储硬件所有挂载的模块信息
    /// </summary>
    public class PortInfo
    {
        public byte NetworkNum { get; set; }               // 网络通道
        public byte NodeCount { get; set; }                // 节点数量
        public List<NodeInfo> NodeInfoList { get; set; }   // 节点列表

        // 构造函数
        public PortInfo()
        {
            NetworkNum = 0;
            NodeCount = 0;
            NodeInfoList = new List<NodeInfo>();
        }

        /// <summary>
        /// nodeCount is stored as given, not derived from the list.
        /// </summary>
        public PortInfo(byte networkNum, byte nodeCount, List<NodeInfo> nodeInfoList)
        {
            NetworkNum = networkNum;
            NodeCount = nodeCount;
            NodeInfoList = nodeInfoList;
        }
    }
}
