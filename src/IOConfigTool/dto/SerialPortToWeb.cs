/*
 * Carries an integer status with a list of SerialPortInfo entries.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class SerialPortToWeb
    {
        public int status { get; set; }
        public List<IOConfigTool.model.SerialPortInfo> serialPortInfos { get; set; }

        /// <summary>
        /// Unlike several similar types here, the list is not created, so it is null until
        /// assigned.
        /// </summary>
        public SerialPortToWeb() 
        {
        }

        public SerialPortToWeb(int status, List<model.SerialPortInfo> serialPortInfos) 
        {
            this.status = status;
            this.serialPortInfos = serialPortInfos; 
        }
    }
}
