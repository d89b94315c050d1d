/*
 * Pairs a parameter ID and a stated length with one NodePortCommConfig record.
 */
namespace IOConfigTool.dto.device
{
    public class NodePortCommConfigDTO
    {
        public int ParamID { get; set; }

        public int nodePortCommConfigLen { get; set; }

        public NodePortCommConfig nodePortCommConfig { get; set; }
    }
}
