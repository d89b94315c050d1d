/*
 * Describes one parameter by ID, names and DataType, with DataValue always kept as text.
 */
namespace IOConfigTool.model.xml
{
    public class NodeParam
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string EnName { get; set; }
        public string DataType { get; set; }
        public string DataValue { get; set; } 
    }
}
