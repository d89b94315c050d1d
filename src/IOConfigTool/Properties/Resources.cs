using System.Drawing;

namespace IOConfigTool.Properties
{
    /// <summary>
    /// Placeholder art: the project's images (splash backgrounds, window icons) are not in the
    /// repository, so each resource is a blank, fully transparent image made in code.
    /// displayType 1 uses the plain pair, displayType 2 the "_neu" pair (MainForm).
    /// </summary>
    internal static class Resources
    {
        private static Bitmap backgroundImage;
        private static Bitmap backgroundImageNeu;
        private static Icon softwareLogoIcon;
        private static Icon softwareLogoNeuIcon;

        /// <summary>启动背景图（加载网页前显示）</summary>
        internal static Bitmap BackgroundImage => backgroundImage ?? (backgroundImage = new Bitmap(1, 1));

        internal static Bitmap BackgroundImage_neu => backgroundImageNeu ?? (backgroundImageNeu = new Bitmap(1, 1));

        /// <summary>软件图标（窗体和任务栏）</summary>
        internal static Icon softwareLogo => softwareLogoIcon ?? (softwareLogoIcon = BlankIcon());

        internal static Icon softwareLogo_neu => softwareLogoNeuIcon ?? (softwareLogoNeuIcon = BlankIcon());

        private static Icon BlankIcon()
        {
            using (var bitmap = new Bitmap(32, 32))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
