namespace IOConfigTool.util
{
    /// <summary>
    /// 系统步骤: 设备已连接(在线)
    /// </summary>
    public static class StepNum
    {
        public const Program.SYSTEM_STEP_STATUS Dis_Coupler = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
    }

    /// <summary>
    /// 系统步骤: 参数配置模式(在线), 低于此为文件模式
    /// </summary>
    public static class SysStepStatus
    {
        public const Program.SYSTEM_STEP_STATUS ParameterConfig = Program.SYSTEM_STEP_STATUS.STEP_ONLINE;
    }
}
