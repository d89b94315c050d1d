using IOConfigTool.model.coupler;

namespace IOConfigTool.dto.device
{
    /// <summary>
    /// 耦合器数据传输对象，用于描述耦合器之间的端口连接关系和拓扑结构信息
    /// </summary>
    public class CouplerDTO
    {
        /// <summary>
        /// 交换机连接位置信息结构体
        /// </summary>
        public struct SwitchLocationInfo
        {
            /// <summary>
            /// 父级节点ID
            /// </summary>
            public byte ParentStationNum;

            /// <summary>
            /// 父级节点端口ID，即当前子节点连接到父级节点指定的端口ID
            /// </summary>
            public byte ParentPortNum;

            /// <summary>
            /// 交换机节点ID
            /// </summary>
            public byte SwitchStationNum;

            /// <summary>
            /// 交换机节点端口ID，指当前交换机节点对应端口连接下一个子节点交换机
            /// </summary>
            public byte TargetPortNum;
        }
    }
}
