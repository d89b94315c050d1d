/*
 * Carries a request key with a CompatibleNodeInfo payload; both start null.
 */
using IOConfigTool.model.xml;

namespace IOConfigTool.dto.web.xml
{
    public class UpdateNodeXmlReqVO
    {
        public string key { get; set; }

        public CompatibleNodeInfo data { get; set; }

        public UpdateNodeXmlReqVO()
        {
            
        }
    }
}
