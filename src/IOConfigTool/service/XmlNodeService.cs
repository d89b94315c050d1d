/*
 * Maintains the module list in the shared configuration XML (the Module children of its
 * CompatibleNodes element) and the resource folders next to it. Module packages arrive as ZIP
 * files. ParseZipFileByExtension unpacks each one into a temporary folder and groups the extracted
 * paths by extension. The add and replace paths then copy the .enc, .svg and .png files into the
 * language, SVG and icon folders, import the Module node of the first .xml file into the target
 * document, and save it. Modules are matched on the text of DeviceName/Value, ignoring case. Each
 * method that reads or edits modules loads the config file afresh, so no XML state survives
 * between calls; the only shared field is the logger.
 */
using IOConfigTool.common;
using IOConfigTool.common.base_class;
using IOConfigTool.model.xml;
using IOConfigTool.util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace IOConfigTool.service
{
    /// <summary>
    /// Every public method except ParseZipFileByExtension catches its own exceptions and reports
    /// failure through its return value.
    /// </summary>
    public class XmlNodeService
    {
        #region 添加模块
        /// <summary>
        /// 批量一键添加模块
        /// </summary>
        public int BatchAddModules(List<string> sourceXmlPaths)
        {
            // strLogInfo and infoType are reused for every message. Each branch sets the severity,
            // builds the localized text from a translation key, then writes it both to the log
            // file and to the web log bar.
            string strLogInfo = string.Empty;
            string infoType = ProdEventType.infoType;
            try
            {
                // 1. 检查目标文件
                string targetPath = PublicPrarm.sourcesPath + PublicPrarm.configPath;
                // Paths are joined by plain concatenation, so the PublicPrarm parts must already
                // carry their separators. A missing target file aborts the whole batch before any
                // zip is opened.
                if(!File.Exists(targetPath))
                {
                    infoType = ProdEventType.errorType;
                    strLogInfo = TranslationManagerUtil.GenerateLog("TargetXmlFileNotExist", targetPath);
                    writeLog.WriteLogInfo(strLogInfo);
                    writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    return ReturnResult.BadR;
                }

                // 2. 加载目标文档
                XmlDocument targetDoc = new XmlDocument();
               
                // Malformed XML makes Load throw, which reaches the outer catch and returns BadR
                // with nothing unpacked or changed.
                targetDoc.Load(targetPath);

                // 3. 查找目标节点
                XmlNode targetCompatibleNodes = targetDoc.SelectSingleNode("//CompatibleNodes");
                // Only the first CompatibleNodes element anywhere in the document is used, and
                // every imported module is appended to it.
                if (targetCompatibleNodes == null)
                {
                    infoType = ProdEventType.errorType;
                    strLogInfo = TranslationManagerUtil.GenerateLog("NotFindTargetNode");
                    writeLog.WriteLogInfo(strLogInfo);
                    writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    return ReturnResult.BadR;
                }

                // 4. 批量添加模块
                int addedCount = 0;
                // addedCount decides whether the document is saved at the end; duplicateCount only
                // feeds the final summary message.
                int duplicateCount = 0;

                // Sources are handled in list order. A missing zip, a package without a Module
                // node or a duplicate is logged and skipped, while an exception inside the
                // per-file try ends the batch.
                foreach (var sourcePath in sourceXmlPaths)
                {
                    if (!File.Exists(sourcePath))
                    {
                        infoType = ProdEventType.errorType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("SourceXmlFileNotExist", sourcePath);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                        continue;
                    }

                    string TempPath = string.Empty; 
                    // ParseZipFileByExtension fills TempPath even when it throws. This call sits
                    // outside the per-file try, so a damaged zip or an entry path outside the
                    // extraction folder raises to the outer catch, which returns BadR without
                    // saving modules added earlier in the batch.
                    Dictionary<string, List<string>> files = ParseZipFileByExtension(sourcePath, ref TempPath);

                    // 5.1 复制资源文件
                    if (files.ContainsKey(".enc"))
                    {
                        // Resources are copied with overwrite on, before the XML is examined, so a
                        // package whose module later proves to be a duplicate still replaces
                        // same-named files. Only the file name is kept, so two entries with one
                        // name in different zip folders land on the same destination and the later
                        // one wins.
                        string languagePath = PublicPrarm.sourcesPath + PublicPrarm.languagePath;
                        foreach (var fileName in files[".enc"])
                        {
                            string destPath = languagePath + Path.GetFileName(fileName);
                            File.Copy(fileName, destPath, true);
                        }
                    }
                    if (files.ContainsKey(".svg"))
                    {
                        string svgsPath = PublicPrarm.sourcesPath + PublicPrarm.svgPath;
                        foreach (var fileName in files[".svg"])
                        {
                            string destPath = svgsPath + Path.GetFileName(fileName);
                            File.Copy(fileName, destPath, true);
                        }
                    }
                    if (files.ContainsKey(".png"))
                    {
                        string moduleIconsPath = PublicPrarm.sourcesPath + PublicPrarm.moduleIconsPath;
                        foreach (var fileName in files[".png"])
                        {
                            string destPath = moduleIconsPath + Path.GetFileName(fileName);
                            File.Copy(fileName, destPath, true);
                        }
                    }

                    // Declared outside the try so the catch can name the file in its log line.
                    string xmlFileName = string.Empty;

                    // A package with no .xml entry makes files[".xml"] throw KeyNotFoundException,
                    // handled by the catch below like any load error. Only the first .xml entry,
                    // in the zip's entry order, is used.
                    try
                    {
                        // 5.2 加载xml文档
                        xmlFileName = files[".xml"][0];
                        var sourceDoc = new XmlDocument();
                        
                        sourceDoc.Load(xmlFileName);
                        // 5.3 取源配置
                        XmlNode sourceModuleNode = sourceDoc.SelectSingleNode("//Module");
                        // Only the first Module element of the source document is imported. When
                        // there is none, the package is skipped, and the finally below still
                        // removes its temp folder because finally runs on continue.
                        if (sourceModuleNode == null)
                        {
                            infoType = ProdEventType.errorType;
                            strLogInfo = TranslationManagerUtil.GenerateLog("NotFindModuleNode", xmlFileName);
                            writeLog.WriteLogInfo(strLogInfo);
                            writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                            continue;
                        }

                        XmlNode deviceNameNode = sourceModuleNode.SelectSingleNode(".//DeviceName/Value");
                        // A missing DeviceName/Value yields an empty name, which IsModuleExists
                        // never reports as existing, so such modules are always appended.
                        string deviceName = deviceNameNode?.InnerText ?? "";
                        // 5.3 检查是否已存在
                        if (IsModuleExists(targetCompatibleNodes, deviceName))
                        {
                            // Earlier imports in this batch are already appended to
                            // targetCompatibleNodes, so two packages with the same DeviceName in
                            // one batch add the first and count the second as a duplicate.
                            infoType = ProdEventType.warnType;
                            strLogInfo = TranslationManagerUtil.GenerateLog("ModuleNodeHasExisted", deviceName);
                            writeLog.WriteLogInfo(strLogInfo);
                            writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                            duplicateCount++;
                            continue;
                        }
                        // 5.4 添加模块
                        XmlNode importedNode = targetDoc.ImportNode(sourceModuleNode, true);
                        // ImportNode with deep=true copies the module and all its descendants into
                        // the target document's ownership. AppendChild only accepts nodes owned by
                        // targetDoc, so the source node cannot be appended directly.
                        targetCompatibleNodes.AppendChild(importedNode);
                        addedCount++;

                       
                        infoType = ProdEventType.infoType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("ImportModuleSuccess", deviceName);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    }
                    catch (Exception ex)
                    {
                        // Any error here stops the batch. Modules already appended are saved first
                        // so earlier imports are kept, then BadR is returned and the remaining
                        // sources are not processed.
                        writeLog.WriteLogInfo("Exception: " + xmlFileName + ": " + ex.Message);
                        // 已添加的模块先保存
                        if (addedCount > 0)
                        {
                            targetDoc.Save(targetPath);
                        }
                        return ReturnResult.BadR;
                    }
                    finally
                    {
                        // 5.5删除临时文件
                        if (Directory.Exists(TempPath))
                        {
                            // This finally runs after success, continue and return alike, so each
                            // package's extraction folder is removed. A delete failure is
                            // swallowed so it cannot turn an import into an error.
                            try
                            {
                                Directory.Delete(TempPath, true);
                            }
                            catch { /* 忽略删除错误 */ }
                        }
                      
                    }
                  
                }

                // 6. 保存目标文档
                if (addedCount > 0)
                {
                    // The file is rewritten only when something was added; a batch of only
                    // duplicates or skipped files leaves it untouched but still returns goodR.
                    // Example: three zips, one new, one duplicate, one missing gives addedCount 1
                    // and duplicateCount 1; the file is saved and the summary reports 1 and 1.
                    targetDoc.Save(targetPath);
                }
                infoType = ProdEventType.infoType;
                strLogInfo = TranslationManagerUtil.GenerateLog("ImportFinished",addedCount.ToString(), duplicateCount.ToString());
                writeLog.WriteLogInfo(strLogInfo);
                writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                return ReturnResult.goodR;
            }
            catch (Exception ex)
            {
                // Reached by failures outside the per-file try, such as an unreadable target
                // document or a zip that cannot be unpacked; nothing is saved on this path.
                writeLog.WriteLogInfo("BatchAddModulesFail: " + ex.Message);
                return ReturnResult.BadR;
            }
        }

        /// <summary>
        /// 确定目标模板中是否存在相同名字的模块
        /// </summary>
        private bool IsModuleExists(XmlNode compatibleNodes, string deviceName)
        {
            // Empty names never match, so nameless modules cannot block an import. Otherwise the
            // names are compared ignoring case, so "ABC-01" matches "abc-01".
            if (string.IsNullOrEmpty(deviceName)) return false;

            // SelectNodes("Module") takes only direct children. The DeviceName lookup uses .//, so
            // it finds the first DeviceName/Value at any depth inside each module.
            XmlNodeList existingModules = compatibleNodes.SelectNodes("Module");
            foreach (XmlNode existingModule in existingModules)
            {
                XmlNode existingDeviceNameNode = existingModule.SelectSingleNode(".//DeviceName/Value");
                string existingDeviceName = existingDeviceNameNode?.InnerText ?? "";
                if (existingDeviceName.Equals(deviceName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region 替换模块
        /// <summary>
        /// 替换模块
        /// </summary>
        public int ReplaceModuleByDeviceName(string zipPath, string deviceName)
        {
            string strLogInfo = string.Empty;
            string infoType = ProdEventType.infoType;
            try
            {
                // Resources are copied before the target file or the package XML is checked, so a
                // replace that returns BadR later can still have overwritten language, SVG and
                // icon files.
                string TempPath = string.Empty;
                Dictionary<string, List<string>> files = ParseZipFileByExtension(zipPath, ref TempPath);
                if (files.ContainsKey(".enc"))
                {
                    string languagePath = PublicPrarm.sourcesPath + PublicPrarm.languagePath;
                    foreach (var fileName in files[".enc"])
                    {
                        string destPath = languagePath + Path.GetFileName(fileName);
                        File.Copy(fileName, destPath, true);
                    }
                }
                if (files.ContainsKey(".svg"))
                {
                    string svgsPath = PublicPrarm.sourcesPath + PublicPrarm.svgPath;
                    foreach (var fileName in files[".svg"])
                    {
                        string destPath = svgsPath + Path.GetFileName(fileName);
                        File.Copy(fileName, destPath, true);
                    }
                }
                if (files.ContainsKey(".png"))
                {
                    string moduleIconsPath = PublicPrarm.sourcesPath + PublicPrarm.moduleIconsPath;
                    foreach (var fileName in files[".png"])
                    {
                        string destPath = moduleIconsPath + Path.GetFileName(fileName);
                        File.Copy(fileName, destPath, true);
                    }
                }

                string targetPath = PublicPrarm.sourcesPath + PublicPrarm.configPath;
                // files[".xml"] throws KeyNotFoundException when the package has no XML, and the
                // outer catch turns that into BadR. When both files are missing, each gets its own
                // message before returning.
                string sourcePath = files[".xml"][0];
                if (!File.Exists(targetPath) || !File.Exists(sourcePath))
                {
                    if (!File.Exists(targetPath))
                    {
                        infoType = ProdEventType.errorType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("TargetXmlFileNotExist", targetPath);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    }
                    if (!File.Exists(sourcePath)) 
                    {
                        infoType = ProdEventType.errorType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("SourceXmlFileNotExist", sourcePath);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    }
                   
                    return ReturnResult.BadR;
                }


                // 加载XML文件
                var targetDoc = new XmlDocument();
                
                targetDoc.Load(targetPath);

                XmlDocument sourceDoc = new XmlDocument();
               
                sourceDoc.Load(sourcePath);

                // 获取目标和原模块节点
                XmlNode targetCompatibleNodes = targetDoc.SelectSingleNode("//CompatibleNodes");
                XmlNode sourceModuleNode = sourceDoc.SelectSingleNode("//Module");

                // Both missing nodes are reported before returning, each under its own key.
                if (targetCompatibleNodes == null || sourceModuleNode == null )
                {
                    if (targetCompatibleNodes == null)
                    {
                        infoType = ProdEventType.errorType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("NotFindTargetNode");
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    }
                    if (sourceModuleNode == null)
                    {
                        infoType = ProdEventType.errorType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("NotFindModuleNode", sourcePath);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                    }

                    return ReturnResult.BadR;
                }
                // 删除目标文件中与deviceName同名的Module节点
                XmlNodeList existingModules = targetCompatibleNodes.SelectNodes("Module");
                // The module to remove is chosen by the deviceName argument, not by the DeviceName
                // inside the package, so the appended module may carry a different name. Only the
                // first case-insensitive match is removed and the loop stops there; if nothing
                // matches, the package's module is simply added.
                foreach (XmlNode module in existingModules)
                {
                    XmlNode deviceNode = module.SelectSingleNode(".//DeviceName/Value");
                    string deviceNodeName = deviceNode?.InnerText ?? "";
                    if (deviceNodeName.Equals(deviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        targetCompatibleNodes.RemoveChild(module);
                        break;
                    }
                }

                // 创建新节点并导入到目标文档
                var importedModuleNode = targetDoc.ImportNode(sourceModuleNode, true);
                // The replacement goes to the end of CompatibleNodes, not to the removed module's
                // position.
                targetCompatibleNodes.AppendChild(importedModuleNode);

                // 保存修改后的文件
                targetDoc.Save(targetPath);
                // 删除临时目录
                if (Directory.Exists(TempPath))
                {
                    // The extraction folder is deleted here, after the save; the earlier returns
                    // and the catch do not delete it.
                    try
                    {
                        Directory.Delete(TempPath, true);
                    }
                    catch { /* 忽略删除错误 */ }
                }
                infoType = ProdEventType.infoType;
                strLogInfo = TranslationManagerUtil.GenerateLog("UpdateModuleSuccess", deviceName);
                writeLog.WriteLogInfo(strLogInfo);
                writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                return ReturnResult.goodR;
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo("ReplaceModuleByDeviceName: " + ex.Message);
                return ReturnResult.BadR;
            }
        }
        #endregion
        #region 删除模块
        /// <summary>
        /// 根据deviceName删除模块
        /// </summary>
        public bool RemoveModuleByDeviceName(string deviceName)
        {
            string strLogInfo = string.Empty;
            string infoType = ProdEventType.infoType;
            string targetPath = PublicPrarm.sourcesPath + PublicPrarm.configPath;
            try
            {
                // A missing config file or an empty name returns false without any log entry, as
                // does a document without CompatibleNodes.
                if (!File.Exists(targetPath) || string.IsNullOrEmpty(deviceName)) return false;

                // 加载XML文件
                XmlDocument doc = new XmlDocument();
                
                doc.Load(targetPath);

                // 定位CompatibleNodes节点
                XmlNode compatibleNodes = doc.SelectSingleNode("//CompatibleNodes");
                if (compatibleNodes == null) return false;

                // 查找并删除目标Module节点
                XmlNodeList moduleNodes = compatibleNodes.SelectNodes("Module");
                // Stops at the first case-insensitive match: that module is removed, the file is
                // saved at once and true is returned, so later modules with the same name stay.
                foreach (XmlNode moduleNode in moduleNodes)
                {
                    XmlNode deviceNameNode = moduleNode.SelectSingleNode(".//DeviceName/Value");
                    string deviceNodeName = deviceNameNode?.InnerText ?? "";
                    if (deviceNodeName.Equals(deviceName, StringComparison.OrdinalIgnoreCase))
                    {
                        // 删除节点
                        compatibleNodes.RemoveChild(moduleNode);
                        doc.Save(targetPath);

                        infoType = ProdEventType.infoType;
                        strLogInfo = TranslationManagerUtil.GenerateLog("DeleteModuleSuccess", deviceName);
                        writeLog.WriteLogInfo(strLogInfo);
                        writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                        return true;
                    }
                }

                // No match is reported at info level with the NotFindModuleNode text and the name,
                // then false is returned.
                infoType = ProdEventType.infoType;
                strLogInfo = TranslationManagerUtil.GenerateLog("NotFindModuleNode", deviceName);
                writeLog.WriteLogInfo(strLogInfo);
                writeLog.SetWebLogBarMsg(infoType, strLogInfo);
                return false;
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo("Exception: " + ex.Message);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// 获取已存在的模块名称列表
        /// </summary>
        public List<CompatibleNodeInfo> GetExistingModuleNames()
        {
            List<CompatibleNodeInfo> compatibleNodes = new List<CompatibleNodeInfo>();
            string targetPath = PublicPrarm.sourcesPath + PublicPrarm.configPath;
            try
            {
                // Returns null, not an empty list, when the config file is missing or any
                // exception occurs. An empty list means the file exists but has no named modules.
                if (!File.Exists(targetPath)) return null;

                XmlDocument doc = new XmlDocument();
               
                doc.Load(targetPath);

                // 使用XPath查找所有Module节点
                XmlNodeList moduleNodes = doc.SelectNodes("//CompatibleNodes/Module");
                // This XPath takes the Module children of every CompatibleNodes element in the
                // document, whereas the editing methods use only the first one.
                foreach (XmlNode module in moduleNodes)
                {
                    XmlNode compatibleNode = module.SelectSingleNode(".//DeviceName/Value");
                    XmlNode productCode = module.SelectSingleNode(".//DeviceIdent/Value");
                    // Modules with a missing or empty DeviceName are left out of the list.
                    if (compatibleNode != null && !string.IsNullOrEmpty(compatibleNode.InnerText))
                    {
                        string name = compatibleNode.InnerText;
                        // DeviceIdent is parsed as hexadecimal without a prefix, so "1A2B" gives
                        // 6699 and a missing node gives 0. Text that is not plain hex, such as
                        // "0x1A2B", throws FormatException, and the catch then returns null for
                        // the whole list.
                        uint code = uint.Parse(productCode?.InnerText ?? "0", System.Globalization.NumberStyles.HexNumber);
                        compatibleNodes.Add(new CompatibleNodeInfo(code, name));
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo("Exception: " + ex.Message);
                return null;
            }
            return compatibleNodes;
        }
        /// <summary>
        /// 从zip包拿出所需的文件出来
        /// </summary>
        /// <param name="zipFilePath">ZIP文件路径</param>
        /// <param name="extractPath">解压路径（可选）</param>
        /// <returns>按后缀名分类的文件名称字典</returns>
        public Dictionary<string, List<string>> ParseZipFileByExtension(string zipFilePath, ref string TempPath, string extractPath = null)
        {
            // Reports bad input by throwing instead of returning a code, so callers need their own
            // try blocks.
            if (string.IsNullOrEmpty(zipFilePath))
                throw new ArgumentException("ZIP文件路径不能为空");

            if (!File.Exists(zipFilePath))
                throw new FileNotFoundException("ZIP文件不存在: " + zipFilePath);

            // With no extractPath, a new folder with a random name under the system temp path is
            // created, and the callers in this class delete it recursively when done. When a path
            // is passed, that folder is used and is what TempPath reports.
            bool isTempDirectory = (extractPath == null);
            if (isTempDirectory)
            {
                extractPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(extractPath);
            }

            // Keys compare ignoring case and extensions are lowercased as well, so ".XML" and
            // ".xml" share one list.
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            try
            {
                string extractRoot = Path.GetFullPath(extractPath);
                // extractRoot ends with a separator so the prefix check below cannot accept a
                // sibling folder whose name only begins with the same text.
                if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    extractRoot += Path.DirectorySeparatorChar;

                using (var archive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        // Entries with an empty Name are directory entries; folders are instead
                        // created on demand for the files beneath them.
                        if (string.IsNullOrEmpty(entry.Name))
                            continue;

                        string extension = Path.GetExtension(entry.Name).ToLower();
                        // Files without an extension are grouped under a fixed placeholder key.
                        if (string.IsNullOrEmpty(extension))
                            extension = "无扩展名";

                        string entryPath = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                        string destinationPath = Path.GetFullPath(Path.Combine(extractPath, entryPath));
                        // Each entry is resolved to a full path that must stay inside extractRoot.
                        // An entry such as "../a.xml" resolves outside it and throws IOException,
                        // and files extracted before it stay on disk.
                        if (!destinationPath.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("ZIP条目路径超出解压目录: " + entry.FullName);

                        string destinationDir = Path.GetDirectoryName(destinationPath);
                        if (!Directory.Exists(destinationDir))
                            Directory.CreateDirectory(destinationDir);

                        // Overwrite is on, so two entries resolving to one path leave the later
                        // file on disk while the result list holds that path twice.
                        entry.ExtractToFile(destinationPath, true);

                        if (!result.ContainsKey(extension))
                            result[extension] = new List<string>();

                        result[extension].Add(destinationPath);
                    }
                }

                return result;
            }
            finally
            {
                // Assigned in finally so the caller learns the folder even when extraction throws;
                // as a ref parameter, the caller's variable is already updated when the exception
                // reaches it.
                TempPath = extractPath;
            }
        }
        /// <summary>
        /// 初始化configdata.xml文件
        /// </summary>
        public int InitConfigDataXml()
        {
            try
            {
                // Restores defaults in two steps. The backup config overwrites the live config,
                // then every file directly inside the local backup folder is copied into the
                // language folder, overwriting same-named files.
                string sourcePath = PublicPrarm.sourcesPath + PublicPrarm.configbackupFilePath + PublicPrarm.configPath;
                string destPath = PublicPrarm.sourcesPath + PublicPrarm.configPath;
                string localSourcePath = PublicPrarm.sourcesPath + PublicPrarm.localbackupFilePath;
                string destLocalPath = PublicPrarm.sourcesPath + PublicPrarm.languagePath;

                if (File.Exists(sourcePath))
                {
                    File.Copy(sourcePath, destPath, true); // 第3个参数true表示覆盖已存在的文件
                }
                else
                {
                    return ReturnResult.BadR;
                }
                // This check runs after the config has already been restored, so a missing local
                // backup folder returns BadR with the restored config in place. Subfolders are not
                // copied.
                if (Directory.Exists(localSourcePath))
                {
                    string[] files = Directory.GetFiles(localSourcePath);
                    foreach (string localfilePath in files)
                    {
                        string destFile = destLocalPath + Path.GetFileName(localfilePath);
                        File.Copy(localfilePath, destFile, true);
                    }
                }
                else
                {
                    return ReturnResult.BadR;
                }

                return 1;
            }
            catch (Exception ex)
            {
                writeLog.WriteLogInfo("InitConfigDataXml: " + ex.Message);
                return ReturnResult.BadR;
            }
        }
        /// <summary>
        /// One logger instance shared by every method of this service.
        /// </summary>
        private WriteLog writeLog = new WriteLog();
    }
}
