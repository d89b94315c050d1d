/*
 * Pairs a languageType string with a popup. The constructor always creates the popup, but its
 * status and message start out null.
 */
namespace IOConfigTool.model.system
{
    public class ResponseLanguageType
    {
        //当前的系统语言Language
        public string languageType { get; set; }
        public PopUpWindowInfo popUpWindow { get; set; }
        public ResponseLanguageType()
        {
            popUpWindow = new PopUpWindowInfo();
        }
    }
}
