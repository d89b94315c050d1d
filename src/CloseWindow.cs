/*
 * Closes the main form through the static MainForm.mainForm reference.
 */
using IOConfigTool;

public  class CloseWindow
{
    public  void CloseForm()
    {
        MainForm.mainForm.Close();
    }
}
