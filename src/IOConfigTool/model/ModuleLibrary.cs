/*
 * Plain settable holder for a label, a coupler type, a type, two extension flags and a numeric
 * deviceID, with no checks between them.
 */
namespace IOConfigTool.model
{
    public class ModuleLibrary
    {
        public string label { get; set; }
        public uint deviceID { get; set; }
        public string couplerType { get; set; }
        public string type { get; set; }
        public bool isExtend { get; set; }
        public bool isMainExtend { get; set; }

        public ModuleLibrary() { }
        /// <summary>
        /// deviceID is not a parameter here, so it stays 0 unless it is set afterwards.
        /// </summary>
        public ModuleLibrary(string label, string couplerType, string type, bool isExtend, bool isMainExtend)
        {
            this.label = label;
            this.couplerType = couplerType;
            this.type = type;
            this.isExtend = isExtend;
            this.isMainExtend = isMainExtend;
        }
    }
}
