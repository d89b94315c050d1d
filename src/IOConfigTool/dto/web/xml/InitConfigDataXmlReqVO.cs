/*
 * Carries only a request key, which starts null.
 */
namespace IOConfigTool.dto.web.xml
{
    public class InitConfigDataXmlReqVO
    {
        public string key { get; set; }

        public InitConfigDataXmlReqVO()
        {
            
        }
    }
}
