using System.Collections.Generic;

namespace IOConfigTool.dto
{
    /// <summary>
    /// Groups the nodes of one node type under a display label and a type identifier.
    /// </summary>
    public class StructDataVO
    {
        /// <summary>
        /// 节点类型标签，用于显示节点类型的名称
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// 节点类型标识，用于区分不同的节点类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 节点列表集合，包含该结构中所有节点的信息
        /// </summary>
        public List<CouplerObjectVO> modules { get; set; }

        /// <summary>
        /// 创建空的结构数据对象
        /// </summary>
        public StructDataVO()
        {
            // Starts with an empty list so deserialized or new objects never expose a null modules
            // collection.
            modules = new List<CouplerObjectVO>();
        }

        /// <summary>
        /// 创建新的结构数据对象
        /// </summary>
        /// <param name="label">节点类型显示名称</param>
        /// <param name="type">节点类型标识</param>
        /// <param name="modules">节点列表集合</param>
        public StructDataVO(string label, string type, List<CouplerObjectVO> modules)
        {
            this.label = label;
            this.type = type;
            // The list passed in is stored as it is; it may be null.
            this.modules = modules;
        }
    }
}
