/*
 * Holds three strings describing a serial port, with no checks on them.
 */
namespace IOConfigTool.model
{
    public class SerialPortInfo
    {
        public string comName { get; set; }
        public string comCaption { get; set; }

        public string index { get; set; }

        public SerialPortInfo()
        {

        }

        /// <summary>
        /// labelValue goes to comName and nameValue to comCaption, so the parameter names do not
        /// match the properties they fill.
        /// </summary>
        public SerialPortInfo(string labelValue, string nameValue, string indexValue)
        {
            comName = labelValue;
            comCaption = nameValue;
            index = indexValue;
        }
    }
}
