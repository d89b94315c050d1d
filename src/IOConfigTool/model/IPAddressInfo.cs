/*
 * Holds preAddress, lastStartAddress and lastEndAddress as strings. The only constructor sets all
 * three, so there is no parameterless one.
 */
namespace IOConfigTool.model
{
    public class IPAddressInfo
    {
        public string preAddress { get; set; }
        public string lastStartAddress { get; set; }
        public string lastEndAddress { get; set; }

        public IPAddressInfo(string preIP, string lastStartIP, string lastEndIP)
        {
            preAddress = preIP;
            lastStartAddress = lastStartIP;
            lastEndAddress = lastEndIP;
        }
    }
}
