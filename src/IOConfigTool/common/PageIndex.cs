/*
 * Numbers pages from Home at 0 upward; None (-1) stands for no page.
 */
namespace IOConfigTool.common
{
    /// <summary>
    /// 页面枚举
    /// </summary>
    public enum PageIndex
    {
        None = -1,
        Home = 0,
        Config = 1,
        Status = 2,
        Warn = 3,
        Diag = 4,
        Upgrade = 5
    }

    
}
