/*
 * Carries a request key and a PopUpWindowInfo; both start null.
 */
using IOConfigTool.model;

namespace IOConfigTool.dto.web.xml
{
    public class UpdateNodeXmlResVO
    {
        public string key { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public UpdateNodeXmlResVO()
        {
            
        }
    }
}
