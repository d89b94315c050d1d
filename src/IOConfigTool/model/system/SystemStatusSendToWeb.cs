/*
 * Key and value string pair. The only constructor needs both, so there is no parameterless form.
 */
namespace IOConfigTool.model.system
{
    public class SystemStatusSendToWeb
    {
        public string key { get; set; }
        public string value { get; set; }
        public SystemStatusSendToWeb(string keyValue,string valueStatus) { 
            key = keyValue;
            value = valueStatus;
        }
    }
}
