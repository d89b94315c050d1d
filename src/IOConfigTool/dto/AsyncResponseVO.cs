/*
 * Holds a single string key and nothing else.
 */
using IOConfigTool.model.EtherCAT;

namespace IOConfigTool.dto
{
    public class AsyncResponseVO
    {
        public string key { get; set; }
    }
}
