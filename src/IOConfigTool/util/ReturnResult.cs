namespace IOConfigTool.util
{
    /// <summary>
    /// 函数返回结果: 成功为0, 失败为负数
    /// </summary>
    public static class ReturnResult
    {
        public const int goodR = 0;
        public const int BadR = -1;
    }
}
