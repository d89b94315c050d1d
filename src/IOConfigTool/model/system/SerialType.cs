/*
 * Carries a single moduleSerial string, which is null until set.
 */
namespace IOConfigTool.model.system
{
    public class SerialType
    {
        public string moduleSerial { get; set; }
        public SerialType() { }
    }
}
