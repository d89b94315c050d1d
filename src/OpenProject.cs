/*
 * Lets the user pick a saved project file, splits its text into top-level JSON objects and
 * deserializes each one into a project structure. MainPageFirstShowDialogAsync replaces the static
 * proDataList with the result and records each project as recently opened.
 * OpenNewProjectShowDialog starts another instance of the executable on the chosen file.
 * FindCouplerAndIoModuleById later searches the first entry of proDataList.
 */
using IOConfigTool;
using IOConfigTool.util;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

public class OpenProject
{
    public string savePath = Application.StartupPath + "\\project\\";
    public string file;
    public string line;
    public string returnLine;
    public string filePath;
    public string proName; //当前打开的项目名称
    public string allOpenedPro;//打开的全部项目
    public string[] openedPros;  //一次打开的全部项目
    /// <summary>
    /// Static, so it is shared by every instance and read by FindCouplerAndIoModuleById; it is
    /// replaced only after a file has been read.
    /// </summary>
    public static List<ProjectStruc.StructObject> proDataList = new List<ProjectStruc.StructObject>();
    public ProjectStruc.StructObject obj;
    public bool isOpenNewWindow;

    //以下字段为分组选项需要传回前端的数据字段
    public string labelPro;      //分组名称
    public string typePro;       //分组类型（提供值：Coupler、EtherCAT）
    public SendProData sendProData;//要向Web端传回的项目数据

    public async Task<SendProData> MainPageFirstShowDialogAsync()
    {
        // Awaiting a short delay hands an incomplete task back to the caller before the dialog
        // opens.
        await Task.Delay(1);
        try
        {
            // The balancing groups match brace-balanced blocks at the outermost level, so
            // "{a{b}}{c}" yields the two matches "{a{b}}" and "{c}".
            string pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";//匹配正则表达式花括号对
            // Line breaks are removed before matching. A cancelled dialog (empty string) or a file
            // that cannot be read (null) keeps the loaded projects and returns no project data.
            string pro = SelectAndGetPro(false);
            if (string.IsNullOrEmpty(pro))
            {
                return new SendProData();
            }
            MatchCollection matches = Regex.Matches(pro.Replace("\r\n", ""), pattern);//去除换行符，匹配格式化后的json文件
            sendProData = new SendProData();
            // Rebuilt from scratch, so projects from a previously opened file are dropped.
            proDataList = new List<ProjectStruc.StructObject>();

            //一次性可以打开多个项目
            foreach (Match match in matches)
            {
                // If an object fails to deserialize, the catch logs the error. proDataList keeps
                // the projects added so far, and the empty SendProData created above is returned.
                ProjectStruc.StructObject structObj = JsonConvert.DeserializeObject<ProjectStruc.StructObject>(match.Value);
                //添加最近打开项目的缓存
                proDataList.Add(structObj);
                //添加最近打开项目
                packageRecentPro.AddRecentProject(structObj.label, file);
            }
           
            sendProData = new SendProData("proData", proDataList);
        }
        catch (System.Exception ex)
        {
            writeLog.WriteLogError(ex);
        }
        return sendProData;
    }

    public async Task<SendProData> OpenNewProjectShowDialog()
    {
        await Task.Delay(1);
        try
        {
            string pattern = @"\{(?:[^{}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}";//匹配正则表达式花括号对
            // A failed read gives null, which makes Replace throw. The catch logs it, and
            // isOpenNewWindow stays false, so no process starts.
            MatchCollection matches = Regex.Matches(SelectAndGetPro(true).Replace("\r\n", ""), pattern);//去除换行符，匹配格式化后的json文件
        }
        catch (System.Exception ex)
        {
            writeLog.WriteLogError(ex);
        }

        // isOpenNewWindow is true only after SelectAndGetPro(true) has read the file. The path is
        // quoted so that spaces stay inside one argument, and the returned sendProData is whatever
        // that field already held.
        if (isOpenNewWindow)
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = @"IOConfigTool.exe";
            startInfo.Arguments = "\"" + file + "\"";
            System.Diagnostics.Process.Start(startInfo);
        }

        return sendProData;
    }

    //读取本地项目
    public string SelectAndGetPro(bool openNew)
    {
        // Returns the file text on success, null if reading fails and an empty string if the
        // dialog is not confirmed.
        file = "";
        string fileContent = "";
        isOpenNewWindow = false;

        OpenFileDialog fileDialog = new OpenFileDialog();
        fileDialog.Multiselect = false;
        fileDialog.Title = TranslationManagerUtil.GenerateLog("Export_2");
        fileDialog.Filter = TranslationManagerUtil.GenerateLog("Export_3") + "|*.*";
        if (fileDialog.ShowDialog() == DialogResult.OK)
        {
            file = fileDialog.FileName;
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    // ReadToEnd returns all remaining text, which is empty for an empty file, so
                    // the loop body runs once and returns.
                    while ((fileContent = sr.ReadToEnd()) != null)//读取项目文件的全部内容
                    {
                        if (openNew == true)
                        {
                            isOpenNewWindow = true;
                        }
                        return fileContent;
                    }
                }
            }
            catch (System.Exception ex)
            {
                writeLog.WriteLogError(ex);
                isOpenNewWindow = false;
                return null;
            }
        }
        else
        {
            isOpenNewWindow = false;
        }
        return fileContent;
    }

    //从当前工程搜寻所有module
    public static int FindCouplerAndIoModuleById(string couplerIdx, string moduleIdx,
        ref ProjectStruc.CouplerObject projCouplerData, ref ProjectStruc.IOModuleObject projModuleData)
    {
        // Returns 0 once the coupler is found, even if no module matches, and -1 when no project
        // is loaded or the coupler is absent; only the first project is searched.
        if (proDataList.Count == 0)
        {
            return -1;
        }

        var proStruct = proDataList[0];
        foreach (var coupler in proStruct.modules)
        {
            if (coupler.id == couplerIdx)
            {
                projCouplerData = coupler;
                foreach (var extend in coupler.extends)
                {
                    foreach (var module in extend.Value)
                    {
                        if (module.id == moduleIdx)
                        {
                            projModuleData = module;
                            // This break leaves only the current extend's list, so the search
                            // continues through later extends and a later match overwrites
                            // projModuleData.
                            break;
                        }
                    }
                }
                return 0;
            }
        }
        return -1;
    }
    /// <summary>
    /// 写日志类,自动把相关日志记录到EXE下log目录
    /// </summary>
    WriteLog writeLog = new WriteLog();

    PackageRecentPro packageRecentPro = new PackageRecentPro();
}

/// <summary>
/// 发向Web端的项目数据
/// </summary>
public class SendProData
{
    /// <summary>
    /// 文件的名称标识
    /// </summary>
    public string key { get; set; }

    /// <summary>
    /// 项目数据
    /// </summary>
    public List<ProjectStruc.StructObject> data { get; set; }

    public SendProData(string keyValue, List<ProjectStruc.StructObject> proData)
    {
        this.key = keyValue;
        this.data = proData;
    }

    /// <summary>
    /// Leaves key and data null; MainPageFirstShowDialogAsync returns such an instance when the
    /// dialog is cancelled or the file cannot be read.
    /// </summary>
    public SendProData()
    {
    }
}
