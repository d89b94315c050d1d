namespace IOConfigTool.common
{
    public enum ModuleMasterType
    {
        XBus = 0,            // XBus主机
        XBF = 1,            // XBF主机
        IP_IO = 2           // IP IO主机
    }

    public enum ModuleProductType
    {
        /// <summary>
        /// Implicit numbering gives GATEWAY 1, SWITCH 2 and XBF_COUPLER 3, unlike NodeType.
        /// </summary>
        IO = 0,
        GATEWAY,             // 网关
        SWITCH,              // XBF交换机
        XBF_COUPLER          // XBF耦合器
    }
}
