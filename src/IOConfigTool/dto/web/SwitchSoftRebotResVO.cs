/*
 * Carries a request key and a PopUpWindowInfo; both start null.
 */
using IOConfigTool.model;

namespace IOConfigTool.dto.web
{
    public class SwitchSoftRebotResVO
    {
        public string key { get; set; }

        public PopUpWindowInfo popUpWindow { get; set; }

        public SwitchSoftRebotResVO()
        {
            
        }
    }
}
