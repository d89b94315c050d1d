/*
 * Toggles the main form between maximized and normal and stores a log line naming the executable
 * in logValue. It sets formStatus to the same success status in either case.
 */
using IOConfigTool;
using IOConfigTool.util;

public class Maximize
{
    public const string SUCCESS_CLICK_MAX = "ClickMaxSuccessed";
    public FormStatus formStatus;
    public string logValue;

    public void MaximizeForm()
    {
        // Any state other than Maximized, including Minimized, goes to Maximized.
        if (MainForm.mainForm.WindowState == System.Windows.Forms.FormWindowState.Maximized)
        {
            MainForm.mainForm.WindowState = System.Windows.Forms.FormWindowState.Normal;

            logValue = "IOConfigTool.exe" + TranslationManagerUtil.GenerateLog("FormOperate_4");
        }
        else
        {
            MainForm.mainForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;

            logValue = "IOConfigTool.exe" + TranslationManagerUtil.GenerateLog("FormOperate_5");
        }

        formStatus = new FormStatus(SUCCESS_CLICK_MAX);
    }

    public class FormStatus
    {
        public FormStatus(string statusValue)
        {
            this.status = statusValue;
        }
        public string status { get; set; }
    }
}
