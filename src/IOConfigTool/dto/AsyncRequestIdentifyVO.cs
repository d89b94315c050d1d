/*
 * Pairs a string key with an IdentifyData payload. The empty constructor leaves both null, and the
 * other stores the given references.
 */
namespace IOConfigTool.dto
{
    /// <summary>
    /// 闪烁或者停止闪烁
    /// </summary>
    public class AsyncRequestIdentifyVO
    {
        public string key { get; set; }
        public IdentifyData data { get; set; }

       public AsyncRequestIdentifyVO() { }

       public AsyncRequestIdentifyVO(string key, IdentifyData data) 
        {
            this.key = key;
            this.data = data;
        }
    }
}
