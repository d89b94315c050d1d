/*
 * Carries a request key with an IOModuleObject payload from ProjectStruc.
 */
using static ProjectStruc;

namespace IOConfigTool.dto.web
{
    public class SwitchSoftRebotReqVO
    {
        public string key { get; set; }

        public IOModuleObject data { get; set; }

        public SwitchSoftRebotReqVO()
        {
            
        }
    }
}
