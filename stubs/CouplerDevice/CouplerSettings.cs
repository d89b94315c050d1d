// Stand-in for the coupler device hardware: the settings file (couplers.json) that says what each
// stand-in coupler reports at start, read with DataContractJsonSerializer. It runs no constructor,
// so an absent key is 0/null (the engine reads a null switchPort/channel as 255, a null address as
// 0.0.0.0). IDs are hex text without "0x", as in the device catalogue (src/config/ConfigData.xml).
using System.Collections.Generic;

namespace CouplerStandIn
{
    public class SettingsFile
    {
        public List<CouplerSettings> couplers;
    }

    /// <summary>One coupler: its network identity, own parameters and what hangs below it.</summary>
    public class CouplerSettings
    {
        public string deviceId;
        /// <summary>127.0.0.x: the console host answers UDP on ip:50001; else only serial/EoE. Absent = 0.0.0.0</summary>
        public string ip;
        public string gateway;
        public string mask;
        public string mac;
        /// <summary>reported version, hex text of a 32-bit value ("01000000" → 01.00.00.00)</summary>
        public string version;
        public int byteOrder;
        /// <summary>the coupler the console host serves on --serial</summary>
        public bool serial;
        /// <summary>the coupler's own process data bytes (at offset 0 of the images)</summary>
        public int upLen;
        public int downLen;
        /// <summary>initial input image, hex text (rest zero)</summary>
        public string inputs;
        public List<ParamSettings> @params;
        public List<ParamSettings> diag;
        public List<string> savedIds;
        public List<WarningSettings> warnings;
        /// <summary>XBus modules in physical order: station 1, 2, …</summary>
        public List<DeviceSettings> modules;
        /// <summary>XBF topology (current nodes), root coupler first; addressed by logical station</summary>
        public List<DeviceSettings> xbf;
    }

    /// <summary>An IO module, switch or sensor node.</summary>
    public class DeviceSettings
    {
        public string deviceId;
        public string version;
        public int upLen;
        public int downLen;
        public List<ParamSettings> @params;
        public List<ParamSettings> diag;
        // XBF node fields: type 1 coupler, 2 gateway, 3 switch, 4 IO, 5 sensor
        public int type;
        public int phys;
        public int log;
        public int parentPort;
        public int? switchPort;
        public int dial;
    }

    /// <summary>One parameter or diagnosis value: len 1, 2 or 4 with value; len 32 with text.</summary>
    public class ParamSettings
    {
        public int id;
        public int len;
        public long value;
        public string text;
    }

    /// <summary>A warning record: station (0 = coupler), channel (255 = whole module), code "0x0101".</summary>
    public class WarningSettings
    {
        public int module;
        public int? channel;
        public string code;
    }
}
