/*
 * Carries only a request key, which starts null.
 */
using IOConfigTool.model.xml;

namespace IOConfigTool.dto.web.xml
{
    public class GetNodeXmlInfosReqVO
    {
        public string key { get; set; }

        public GetNodeXmlInfosReqVO()
        {
            
        }
    }
}
