using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using System.Windows.Forms;

/// <summary>
/// 打包最近项目文件
/// </summary>
public class PackageRecentPro
{
    /// <summary>
    /// Stored next to the executable, so the list is shared by every user of that install.
    /// </summary>
    private string recentProjectsFilePath = Application.StartupPath + "\\recent_projects.json";
    private const int MaxRecentProjects = 5;

    /// <summary>
    /// 获取最近打开项目
    /// </summary>
    /// <returns></returns>
    public List<RecentProject> GetRecentProjects()
    {
        // A missing file is not an error and gives an empty list, as does an empty file or one
        // containing JSON null.
        if (!File.Exists(recentProjectsFilePath))
        {
            return new List<RecentProject>();
        }

        var json = File.ReadAllText(recentProjectsFilePath);
        return JsonConvert.DeserializeObject<List<RecentProject>>(json) ?? new List<RecentProject>();
    }

    /// <summary>
    /// Keeps the list unique by path, newest first, with at most MaxRecentProjects entries.
    /// Reopening a listed project moves it to the top with the new name.
    /// </summary>
    public void AddRecentProject(string projectName, string filePathValue)
    {
        var recentProjects = GetRecentProjects();
        // 移除已存在的相同路径项目
        recentProjects.RemoveAll(rp => rp.filePath == filePathValue);
        // 添加新项目到列表首部
        recentProjects.Insert(0, new RecentProject(projectName, filePathValue));
        // 限制最大项目数量
        recentProjects = recentProjects.Take(MaxRecentProjects).ToList();
        // 写入文件
        var json = JsonConvert.SerializeObject(recentProjects, Formatting.Indented);
        File.WriteAllText(recentProjectsFilePath, json);
    }
}

/// <summary>
/// Property names are the JSON keys in the file, so renaming them breaks existing files.
/// </summary>
public class RecentProject
{
    public string proName { get; set; }

    public string filePath { get; set; }

    public RecentProject(string proNameValue, string filePathValue)
    {
        proName = proNameValue;
        filePath = filePathValue;
    }
}
