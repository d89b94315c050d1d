/*
 * Static values shared by the whole program: state flags, the current language, page and
 * communication type, and folder paths under the program folder. GetConfigIni reloads four of
 * these fields from appSettings.
 */
using System;
using System.Configuration;

namespace IOConfigTool.common
{
    public static class PublicPrarm
    {
        public static bool timerEnable = false;
        public static bool consistented = true;
        public static bool debugged = false;
        public static bool switchLanguage = false;
        public static string equipmentSeries = string.Empty;
        public static string C01SPDevice = string.Empty;
        public static string curLanguageType = LanguageTypeConst.Chinese;
        public static int profinetDevCommunicateNetworkNum = -1;
        public static int displayType = 0;
        public static string comName = string.Empty;
        public static CommunicateType communicateType = CommunicateType.Serial;
        public static PageIndex curPageIndex = PageIndex.None;
        /// <summary>
        /// Ends in a backslash, so a relative path from below can be appended to it directly.
        /// </summary>
        public static string sourcesPath = System.Windows.Forms.Application.StartupPath + "\\";
        /// <summary>
        /// These paths are relative to sourcesPath, the program's folder.
        /// </summary>
        public static string configPath = "config\\ConfigData.xml";
        public static string svgPath = "build\\moudules\\NODE\\";
        public static string moduleIconsPath = "build\\coupler\\node_icon\\";
        public static string languagePath = "locales\\";
        public static string configbackupFilePath = "backupFile\\";
        public static string localbackupFilePath = "backupFile\\locales\\";
        public static bool[] couplerWarnsArr = null;
        public static void GetConfigIni()
        {
            // RefreshSection makes the next read come from the file rather than the cached
            // section, so edits made while the program runs are picked up.
            ConfigurationManager.RefreshSection("appSettings");
            equipmentSeries = ConfigurationManager.AppSettings["equipmentSeries"];
            C01SPDevice = ConfigurationManager.AppSettings["C01SPDevice"];
            // A missing key sets the field to null here, replacing the Chinese default.
            curLanguageType = ConfigurationManager.AppSettings["curLanguageType"];
            // A missing displayType key yields null, which Convert.ToInt32 turns into 0. A
            // non-numeric value throws FormatException.
            displayType = Convert.ToInt32(ConfigurationManager.AppSettings["displayType"]);
        }
    }
}
