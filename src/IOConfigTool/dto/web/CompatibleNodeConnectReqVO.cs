/*
 * Carries a request key with a CompatibleNodeConnectInfo payload; both start null.
 */
using IOConfigTool.model.compatibleNode;

namespace IOConfigTool.dto.web
{
    public class CompatibleNodeConnectReqVO
    {
        public string key { get; set; }

        public CompatibleNodeConnectInfo data { get; set; }

        public CompatibleNodeConnectReqVO()
        {
            
        }
    }
}
