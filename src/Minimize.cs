/*
 * Minimizes the main form through the static MainForm.mainForm reference.
 */
using IOConfigTool;

public class Minimize
{
    public void MinimizeForm()
    {
        MainForm.mainForm.WindowState = System.Windows.Forms.FormWindowState.Minimized;
    }
}
