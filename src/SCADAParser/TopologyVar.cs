namespace SCADAParser
{
    /// <summary>
    /// Layout of one 10-byte node record in topology data. Each offset is the sum of the widths of
    /// the fields before it.
    /// </summary>
    public class TopologyVar
    {
        /// <summary>
        /// 节点产品ID
        /// </summary>
        public const int NodeProductIDLen = 4;

        /// <summary>
        /// 节点类型
        /// </summary>
        public const int NodeTypeLen = 1;

        /// <summary>
        /// 物站号
        /// </summary>
        public const int PhystationNumLen = 1;

        /// <summary>
        /// 逻站号
        /// </summary>
        public const int LogstationNumLen = 1;

        /// <summary>
        /// 父端口号
        /// </summary>
        public const int ParentPortNumLen = 1;

        /// <summary>
        /// 交换机端口号
        /// </summary>
        public const int SwitchPortNumLen = 1;

        /// <summary>
        /// 拨码地址
        /// </summary>
        public const int DialNumberLen = 1;

        //Node节点字段总长度
        public const int NodeTotalLen = 10;

        /// <summary>
        /// 节点产品ID相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_NodeProductIDOffset = 0;

        /// <summary>
        /// 节点类型相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_NodeTypeOffset = NodeProductIDLen;

        /// <summary>
        /// 物站号相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_PhystationNumOffset = NodeProductIDLen + NodeTypeLen;

        /// <summary>
        /// 逻站号相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_LogstationNumOffset = NodeProductIDLen + NodeTypeLen + PhystationNumLen;

        /// <summary>
        /// 父端口号相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_ParentPortNumOffset = NodeProductIDLen + NodeTypeLen + PhystationNumLen + LogstationNumLen;

        /// <summary>
        /// 交换机端口号相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_SwitchPortNumOffset = NodeProductIDLen + NodeTypeLen + PhystationNumLen + LogstationNumLen + ParentPortNumLen;

        /// <summary>
        /// 拨码地址相对于节点域数据起始位置偏移
        /// </summary>
        public const int Node_DialNumberOffset = NodeProductIDLen + NodeTypeLen + PhystationNumLen + LogstationNumLen + ParentPortNumLen + SwitchPortNumLen;

        /// <summary>
        /// Values for the node type byte at offset 4.
        /// </summary>
        public const byte NodeTypeCoupler = 1;      // 耦合器
        public const byte NodeTypeGateway = 2;      // 网关
        public const byte NodeTypeSwitch = 3;       // 交换机
        public const byte NodeTypeIO = 4;           // IO
        public const byte NodeTypeSensor = 5;       // sensor
    }
}
