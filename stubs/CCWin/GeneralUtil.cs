// Stand-in for CCWin.SkinControl.GeneralUtil of the CSkin skin library (not served by any registry).
namespace CCWin.SkinControl
{
    public static class GeneralUtil
    {
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
