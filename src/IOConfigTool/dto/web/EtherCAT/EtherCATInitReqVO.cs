/*
 * Pairs a request key with an IdentifyData payload; the parameterless constructor leaves both
 * null, and the other assigns them.
 */
using IOConfigTool.model.EtherCAT;

namespace IOConfigTool.dto.web.EtherCAT
{
    public class EtherCATInitReqVO
    {
        public string key { get; set; }

        public IdentifyData data { get; set; }

        public EtherCATInitReqVO()
        {

        }

        public EtherCATInitReqVO(string key, IdentifyData data)
        {
            this.key = key;
            this.data = data;
        }
    }
}
