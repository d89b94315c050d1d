using System.Diagnostics;
using System.Reflection;
using System;
using IOConfigTool;
using log4net;

/// <summary>
/// Static wrappers over three named log4net loggers; each name must match a logger in the log4net
/// configuration.
/// </summary>
public class LoggerHelper
{
    //信息日志
    private static readonly ILog LogInfo = LogManager.GetLogger("LogInfo");
    //错误日志
    private static readonly ILog LogError = LogManager.GetLogger("LogError");
    //监测日志
    private static readonly ILog LogMonitor = LogManager.GetLogger("LogMonitor");

    /// <summary>
    /// 记录错误日志.
    /// </summary>
    /// <param name="errorMsg">错误消息.</param>
    public static void Error(string errorMsg, Exception ex = null)
    {
        // The exception is passed only when one is given, so its stack trace gets logged.
        if (ex != null)
        {
            LogError.Error(errorMsg, ex);
        }
        else
        {
            LogError.Error(errorMsg);
        }
    }

    /// <summary>
    /// 记录普通信息日志.
    /// </summary>
    /// <param name="msg">消息.</param>
    public static void Info(string msg, Exception ex = null)
    {
        //产生异常
        if (ex != null)
        {
            LogInfo.Info(msg, ex);
        }
        else
        {
            LogInfo.Info(msg);
        }
    }

    /// <summary>
    /// 监测界面日志.
    /// </summary>
    /// <param name="msg">消息.</param>
    public static void Monitor(string msg)
    {
        LogMonitor.Info(msg);
    }

    /// <summary>
    /// 记录该方法信息
    /// </summary>
    public static string TraceMethodInfo()
    {
        // Skips two frames, this method and its caller, to report the caller's caller. File name
        // and line number are available only when debug symbols are present; otherwise the file
        // name is empty and the line number 0. Without a caller's caller nothing is reported.
        StackFrame sf = new StackTrace(2, true).GetFrame(0);
        if (sf == null)
        {
            return string.Empty;
        }

        // Keeps only the last path segment, e.g. "C:\src\A.cs" becomes "A.cs".
        string[] files = (sf.GetFileName() ?? string.Empty).Split('\\');
        string file = files[0];
        if (files.Length > 1)
        {
            file = files[files.Length - 1];
        }

        return string.Format("{0}:{1}|{2}|", file, sf.GetFileLineNumber(), sf.GetMethod().Name);
    }
}
