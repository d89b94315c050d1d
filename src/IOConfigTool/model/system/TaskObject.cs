/*
 * Holds a response message, a log type and a log text as settable strings.
 */
namespace IOConfigTool.model.system
{
    public class TaskObject
    {
        public string responseMsg { get; set; }
        public string logType { get; set; }
        public string log { get; set; }

        public TaskObject() { }
        /// <summary>
        /// The respomseMsg argument fills responseMsg; the other two map by name.
        /// </summary>
        public TaskObject(string respomseMsg, string logType, string log) { 
            this.responseMsg = respomseMsg;
            this.logType = logType;
            this.log = log;    
        }

    }
}
