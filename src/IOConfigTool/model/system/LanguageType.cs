/*
 * Carries a single languageType string, which is null until set.
 */
namespace IOConfigTool.model.system
{
    public class LanguageType
    {
        //当前的系统语言Language
        public string languageType { get; set; }
        public LanguageType() { }
    }
}
