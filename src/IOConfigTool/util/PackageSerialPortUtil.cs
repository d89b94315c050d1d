using IOConfigTool.model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;

namespace IOConfigTool.util
{
    /// <summary>
    /// 获取本机可用串口列表（getSerialPorts）。The web sends index back as serialPort and the program
    /// opens "com" + index, so index is the number at the end of the system's port name
    /// ("COM3" → "3", "/dev/ttyUSB7" → "7"); a port whose name ends in no number is left out.
    /// </summary>
    public class PackageSerialPortUtil
    {
        private WriteLog writeLog = new WriteLog();

        /// <summary>
        /// null when the ports cannot be listed, else the ports ordered by index (may be empty).
        /// </summary>
        public List<SerialPortInfo> GetSerialPortInfo()
        {
            string[] portNames;
            try
            {
                portNames = SerialPort.GetPortNames();
            }
            catch (Exception ex)
            {
                writeLog.WriteLogError(ex);
                return null;
            }

            List<SerialPortInfo> serialPortInfos = new List<SerialPortInfo>();
            foreach (string portName in portNames.Distinct())
            {
                Match match = Regex.Match(portName, @"(\d+)$");
                if (!match.Success)
                {
                    continue;
                }
                string index = int.Parse(match.Value).ToString();
                serialPortInfos.Add(new SerialPortInfo("COM" + index, portName, index));
            }
            return serialPortInfos.OrderBy(p => int.Parse(p.index)).ToList();
        }
    }
}
