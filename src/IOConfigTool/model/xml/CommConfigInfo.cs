/*
 * Pairs an integer ID with a text value.
 */
namespace IOConfigTool.model.xml
{
    public class CommConfigInfo
    {
        public int ID { get; set; }
        public string Value { get; set; }
    }
}
