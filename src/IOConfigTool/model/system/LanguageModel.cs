/*
 * Holds the Logs string map, which stays null until it is set, because the constructor creates
 * nothing.
 */
using System.Collections.Generic;

namespace IOConfigTool.model.system
{
    public class LanguageModel
    {
        /// <summary>
        /// 所有日志国际化的文本
        /// </summary>
        public Dictionary<string, string> Logs { get; set; }

        public LanguageModel() { }
    }
}
