/*
 * Logs info and error entries through LoggerHelper and pushes log messages to the main form's
 * WebView2 page as JSON. SetWebLogBarMsg stamps the text with the current date and long time,
 * wraps it under the key "LogInfo" in logDataList, then starts the post without waiting for it.
 * Nothing is posted once the main form is disposed.
 */
using Newtonsoft.Json;
using System;
using Microsoft.Web.WebView2.Core;
using System.Text.Json;
using IOConfigTool;

public class WriteLog
{
    public string infoMsg;
    public string errorMsg;

    public static string logToWeb;
    public void WriteLogInfo(string msg)
    {
        // The caller's method description from TraceMethodInfo is prefixed directly to the message
        // text, with no separator added.
        infoMsg = LoggerHelper.TraceMethodInfo();
        LoggerHelper.Info(infoMsg + msg, null);
    }

    public void WriteLogError(Exception ex)
    {
        // When StackTrace is null, for example on an exception that was never thrown,
        // concatenation leaves just a leading space before the message.
        errorMsg = ex.StackTrace + " " + ex.Message;
        LoggerHelper.Error(errorMsg, null);
    }

    private LogData logData;
    public LogInfo logDataList;

    public class LogInfo
    {
        public string key { get; set; }
        public LogData data { get; set; }

        public LogInfo(string keyValue, LogData logDatas)
        {
            key = keyValue;
            data = logDatas;
        }
    }

    public class LogData
    {
        public string logType { get; set; }
        public string dayTime { get; set; }
        public string hourTime { get; set; }
        public string log { get; set; }

        public LogData(string logTypeValue, string dayTimeValue, string hourTimeValue, string logValue)
        {
            logType = logTypeValue;
            dayTime = dayTimeValue;
            hourTime = hourTimeValue;
            log = logValue;
        }
    }

    /// <summary>
    /// Because this is async void, SetWebLogBarMsg returns before the message is sent and cannot
    /// observe failures.
    /// </summary>
    private async void PostLogToWebAsync()
    {
        if (!MainForm.mainForm.IsDisposed)
        {
            // Serialized before the await, so a later SetWebLogBarMsg call that replaces
            // logDataList does not change this message.
            string logJson = System.Text.Json.JsonSerializer.Serialize(logDataList);
            // Ensures CoreWebView2 is initialized before it is dereferenced; the null argument
            // requests the default environment.
            await MainForm.mainForm.webView.EnsureCoreWebView2Async(null);
            MainForm.mainForm.webView.CoreWebView2.PostWebMessageAsJson(logJson);
        }
    }

    public void SetWebLogBarMsg(string logType, string log)
    {
        string datetime = DateTime.Now.ToString("yyyy-MM-dd");
        string timeWatch = DateTime.Now.ToLongTimeString();

        string key = "LogInfo";
        logData = new LogData(logType, datetime, timeWatch, log);
        logDataList = new LogInfo(key, logData);

        PostLogToWebAsync();
    }

}
