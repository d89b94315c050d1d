/*
 * Pairs a request key with a SlaveState payload; the parameterless constructor leaves both null,
 * and the other assigns them as given.
 */
using IOConfigTool.model.EtherCAT;

namespace IOConfigTool.dto.EtherCAT
{
    public class EcCouplerStateReqVO
    {
        public string key { get; set; }

        public SlaveState data { get; set; }

        public EcCouplerStateReqVO()
        {

        }

        public EcCouplerStateReqVO(string key, SlaveState data)
        {
            this.key = key;
            this.data = data;
        }
    }
}
