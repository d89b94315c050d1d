/*
 * Carries a request key and a PopUpWindowInfo; both start null.
 */
using IOConfigTool.model;

namespace IOConfigTool.dto.web.xml
{
    public class InitConfigDataXmlResVO
    {
        public string key { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public InitConfigDataXmlResVO()
        {
            
        }
    }
}
