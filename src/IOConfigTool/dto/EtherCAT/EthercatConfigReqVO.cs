/*
 * Pairs a request key with one EcCouplerInfo payload; the parameterless constructor leaves both
 * null, and the other assigns them as given.
 */
using IOConfigTool.model.EtherCAT;

namespace IOConfigTool.dto.EtherCAT
{
    public class EthercatConfigReqVO
    {
        public string key { get; set; }

        public EcCouplerInfo data { get; set; }

        public EthercatConfigReqVO()
        {

        }

        public EthercatConfigReqVO(string key, EcCouplerInfo data)
        {
            this.key = key;
            this.data = data;
        }
    }
}
