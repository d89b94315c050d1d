/*
 * Groups a list of ModuleLibrary entries under a label and a type string.
 */
using System.Collections.Generic;

namespace IOConfigTool.dto
{
    public class ModuleLibraryVO
    {
        public string label { get; set; }
        public string type { get; set; }
        public List<IOConfigTool.model.ModuleLibrary> data { get; set; }

        /// <summary>
        /// Creates an empty list so a new object can be filled directly.
        /// </summary>
        public ModuleLibraryVO() 
        {
            data = new List<IOConfigTool.model.ModuleLibrary>();
        }

        /// <summary>
        /// Stores the given list itself.
        /// </summary>
        public ModuleLibraryVO(string label, string type, List<model.ModuleLibrary> data) 
        {
            this.label = label;
            this.type = type;
            this.data = data;
        }
    }
}
