/*
 * Plain holder of six settable values, an int id and five strings, with no checks on any of them.
 */
namespace IOConfigTool.model
{
    public class DiagInfo
    {
        public int id { get; set; }
        public string diagName { get; set; }
        public string diagEnName { get; set; }
        public string dataType { get; set; }
        public string dataValue { get; set; }
        public string defaultValue { get; set; }
        public DiagInfo() { }
        /// <summary>
        /// Fills every property in parameter order. The parameterless form leaves id at 0 and all
        /// the strings null.
        /// </summary>
        public DiagInfo(int id, string diagName, string diagEnName,string dataType, string dataValue, string defaultValue)
        {
            this.id = id;
            this.diagName = diagName;
            this.diagEnName = diagEnName;
            this.dataType = dataType;
            this.dataValue = dataValue;
            this.defaultValue = defaultValue;
        }
    }
}
