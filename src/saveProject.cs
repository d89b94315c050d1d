/*
 * Saves project configuration text to disk and reports the outcome to the web side. SaveData asks
 * for a target file through a save dialog and records the result in filePath and statusCode.
 * ShowDialogAsync wraps it and packs those two fields into a SendSavePath. WriteProData instead
 * writes straight to a given path and stores its result in sendSavePath. statusCode and filePath
 * are shared instance state overwritten by each call, so they describe only the latest save.
 */
using IOConfigTool.util;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

public class SaveProject
{
    public string projectName;
    public string resultFile;
    public string filePath;
    public string statusCode;

    /// <summary>
    /// These strings are passed back to the web side as SendSavePath.status.
    /// </summary>
    public const string SAVE_PRO_SUCCESS = "OperateSuccessed";
    public const string SAVE_PRO_FAIL = "OperateFailed";
    public const string SAVE_PRO_Cancel = "OperateCancel";

    private WriteLog writeLog = new WriteLog();

    public SendSavePath sendSavePath;

    /// <summary>
    /// 彈出保存對話窗方法，並保存Config 檔；如果成功，則回傳對應的檔案路徑到Web
    /// </summary>
    /// <param name="data"></param>
    /// <param name="origin"></param>
    /// <returns></returns>
    public async Task<SendSavePath> ShowDialogAsync(string data, string origin)
    {
        await Task.Delay(1);
        // SaveData runs synchronously after the delay, so the returned task completes only once
        // the dialog has closed and any write has finished.
        SaveData(data);
        sendSavePath = new SendSavePath(filePath, statusCode, "saveProBtn", origin);
        return sendSavePath;
    }

    /// <summary>
    /// 彈出視窗保存Config 檔到本地C# 
    /// </summary>
    /// <param name="data"></param>
    public void SaveData(string data)
    {
        // Every path below sets statusCode, so no value from an earlier call survives. "[]" gives
        // failure, OK in the dialog gives success, any other dialog result gives cancel, and an
        // exception gives failure.
        try
        {
            //變數清空
            filePath = "";
            // 保存時傳入的Data 沒有值，保存失敗
            if (data == "[]")
            {
                // Only the exact text "[]" is treated as empty; an empty string or "[ ]" still
                // goes on to the dialog.
                writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CouplerProject_1"));
                statusCode = SAVE_PRO_FAIL;
            }
            // 系統彈出視窗
            else
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = TranslationManagerUtil.GenerateLog("CouplerProject_2") + "|*.txt";
                saveFileDialog.FilterIndex = 3;
                saveFileDialog.RestoreDirectory = true;
                // 產生對話框視窗使用者是否有點選OK
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // 取得儲存思檔名稱
                    resultFile = saveFileDialog.FileName;
                    // 儲存檔案
                    using (StreamWriter sw = File.CreateText(resultFile))
                    {
                        // File.CreateText replaces any existing content of the chosen file, and
                        // WriteLine adds a line break after the data.
                        sw.WriteLine(data);
                    }
                    writeLog.WriteLogInfo(TranslationManagerUtil.GenerateLog("CouplerProject_3"));
                    // 保存成功，傳回檔名
                    filePath = resultFile;
                    statusCode = SAVE_PRO_SUCCESS;
                }
                // 取消保存
                else
                {
                    statusCode = SAVE_PRO_Cancel;
                }
            }
        }
        catch (Exception ex)
        {
            writeLog.WriteLogError(ex);
            // Clearing filePath here means the web side receives an empty path together with the
            // failure status.
            filePath = "";
            statusCode = SAVE_PRO_FAIL;
        }
    }

    /// <summary>
    /// 從Web端儲存Config 文件到指定路徑
    /// </summary>
    /// <param name="data"></param>
    /// <param name="path"></param>
    /// <param name="origin"></param>
    public void WriteProData(string data, string path, string origin)
    {
        try
        {
            // 儲存路徑的檔案不存在，回傳失敗
            if (!File.Exists(path))
            {
                // Only existing files are written; a path that does not exist yet is refused with
                // a failure status rather than created.
                statusCode = SAVE_PRO_FAIL;
            }
            // 儲存Config 檔案
            else
            {
                // This StreamWriter constructor overwrites the file instead of appending, so the
                // old content is fully replaced.
                using (StreamWriter outputFile = new StreamWriter(path))
                {
                    outputFile.WriteLine(data);
                    outputFile.Close();
                    statusCode = SAVE_PRO_SUCCESS;
                }
            }
        }
        catch (Exception ex)
        {
            statusCode = SAVE_PRO_FAIL;
            writeLog.WriteLogError(ex);
        }

        // 回傳檔案路徑到Web 做後續動作
        sendSavePath = new SendSavePath(path, statusCode, "saveProBtn", origin);
    }
}

public class SendSavePath
{
    public string savePath { get; set; }
    public string status { get; set; }
    public string key { get; set; }
    public string origin { get; set; }
    /// <summary>
    /// Both callers in SaveProject pass "saveProBtn" as key and forward origin unchanged, so the
    /// web side can match the reply to its request.
    /// </summary>
    public SendSavePath(string savePath, string status, string key, string origin)
    {
        this.savePath = savePath;
        this.status = status;
        this.key = key;
        this.origin = origin;
    }
}
