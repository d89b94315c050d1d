namespace IOConfigTool.common
{
    /// <summary>
    /// 节点号类型
    /// </summary>
    public enum NodeType : byte
    {
        /// <summary>
        /// Backed by byte and starting at 1, so later members count up 2 to 5.
        /// </summary>
        COUPLER   = 0x01,     //耦合器
        GATAWAY,   //网关
        SWITCH,   //交换机
        IO,       //IO
        SENSOR    //传感器
    }
}
