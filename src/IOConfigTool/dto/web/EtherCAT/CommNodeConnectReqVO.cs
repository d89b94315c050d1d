/*
 * Carries only a request key, which starts null.
 */
namespace IOConfigTool.dto.web.EtherCAT
{
    public class CommNodeConnectReqVO
    {
        public string key { get; set; }

        public CommNodeConnectReqVO()
        {
            
        }
    }
}
