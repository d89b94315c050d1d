/*
 * Holds the language code strings; PublicPrarm defaults to Chinese.
 */
namespace IOConfigTool.common
{
    public class LanguageTypeConst
    {
        public const string Chinese = "cn";
        public const string English = "en";
    }
}
