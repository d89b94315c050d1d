/*
 * Pairs a string key with a ProfinetDeviceConfig as data. The empty constructor leaves both null,
 * and the other stores the given references unchanged.
 */
namespace IOConfigTool.dto
{
    public  class AsyncRequestSetPNConfigVO
    {
        public string key { get; set; }
        public IOConfigTool.model.profinet.ProfinetDeviceConfig data { get; set; }

        public AsyncRequestSetPNConfigVO() { }

        public AsyncRequestSetPNConfigVO(string key, IOConfigTool.model.profinet.ProfinetDeviceConfig data) 
        {
            this.key = key;
            this.data = data;
        }
    }
}
