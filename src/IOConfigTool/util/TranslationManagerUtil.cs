/*
 * Holds the current language's message templates in a static dictionary and formats log and UI
 * texts from them. LoadLanguageFile must run first: it reads <startup>\locales\<language>.enc,
 * decrypts it to JSON and replaces the dictionary with the model's Logs map. The GenerateLog
 * overloads then look up a key and fill its {0}, {1}… placeholders with the given strings, showing
 * a message box when the key is missing.
 */
using IOConfigTool.common;
using IOConfigTool.model.system;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace IOConfigTool.util
{
    public static class TranslationManagerUtil
    {
        /// <summary>
        /// 加载语言
        /// </summary>
        public static int LoadLanguageFile(string languageType)
        {
            try
            {
                // 构建语言文件的完整路径
                string languageFilePath = Application.StartupPath + "\\locales\\" + languageType + ".enc";

                // 检查文件是否存在
                if (!File.Exists(languageFilePath))
                {
                    // A missing file leaves the previous dictionary and curLanguageType unchanged.
                    MessageBox.Show("Not Found Language File! ");
                    return ReturnResult.BadR;
                }
                // 读取json
                string jsonStr = JsonCryptoUtil.Decrypt(File.ReadAllText(languageFilePath));
                // The dictionary is cleared after decryption succeeds but before parsing, so a
                // failed parse leaves it empty and every later lookup reports a missing key.
                languageDic.Clear();
                // 解析json到对象
                LanguageModel codeModel = JsonConvert.DeserializeObject<LanguageModel>(jsonStr);
                // The field is pointed at a new dictionary rather than refilled, so code holding
                // the old reference keeps the old texts.
                languageDic = codeModel.Logs;
                PublicPrarm.curLanguageType = languageType;
                return ReturnResult.goodR;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogInfo("Load Language file Exception, Exception message:" + ex.Message);
                return ReturnResult.BadR;
            }
        }

        /// <summary>
        /// 生成参数名称
        /// </summary>
        public static string GeneratepRrarmName(string key)
        {
            // 检查字典是否包含指定的键
            if (!languageDic.ContainsKey(key))
            {
                // A missing key returns the key itself instead of an empty string, so a label
                // still shows something. string.Format runs with no arguments but still parses
                // braces, so literal braces in a template must be doubled.
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return key;
            }

            // 使用字典的值作为格式字符串，并传递参数
            return string.Format(languageDic[key]);
        }

        /// <summary>
        /// 生成日志
        /// </summary>
        public static string GenerateLog(string key)
        {
            // 检查字典是否包含指定的键
            if (!languageDic.ContainsKey(key))
            {
                // A missing key shows a blocking message box and returns an empty string, which
                // callers then log and display as an empty message.
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }

            // 使用字典的值作为格式字符串，并传递参数
            return string.Format(languageDic[key]);
        }
        /// <summary>
        /// 生成日志(日志需要一个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1)
        {
            // 检查字典是否包含指定的键
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }

            // 使用字典的值作为格式字符串，并传递参数
            return string.Format(languageDic[key], value_1);
        }
        /// <summary>
        /// 生成日志(日志需要两个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2);
        }
        /// <summary>
        /// 生成日志(日志需要三个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2, string value_3)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2, value_3);
        }
        /// <summary>
        /// 生成日志(日志需要四个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2, string value_3, string value_4)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2, value_3, value_4);
        }
        /// <summary>
        /// 生成日志(日志需要五个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2, string value_3, string value_4, string value_5)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2, value_3, value_4, value_5);
        }
        /// <summary>
        /// 生成日志(日志需要六个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2, string value_3, string value_4, string value_5, string value_6)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2, value_3, value_4, value_5, value_6);
        }
        /// <summary>
        /// 生成日志(日志需要七个参数替换)
        /// </summary>
        public static string GenerateLog(string key, string value_1, string value_2, string value_3, string value_4, string value_5, string value_6, string value_7)
        {
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], value_1, value_2, value_3, value_4, value_5, value_6, value_7);
        }
        /// <summary>
        /// 生成日志(参数数组替换)
        /// </summary>
        public static string GenerateLog(string key, params string[] values)
        {
            // Overload resolution prefers the fixed-arity versions, so this params form is used
            // only for eight or more strings or an explicit array. A template with more
            // placeholders than values throws FormatException to the caller, and extra values are
            // ignored. Example: "{0} added, {1} skipped" with "3" and "1" gives "3 added, 1
            // skipped".
            if (!languageDic.ContainsKey(key))
            {
                MessageBox.Show("Not Found The Key Of Log! Key: " + key);
                return string.Empty;
            }
            return string.Format(languageDic[key], values);
        }
        /// <summary>
        /// Shared by all callers and replaced wholesale on each successful load. It starts empty,
        /// so any lookup before the first load fails.
        /// </summary>
        public static Dictionary<string, string> languageDic = new Dictionary<string, string>();

        /// <summary>
        /// The field has the same name as its type; the WriteLog.WriteLogInfo call above uses this
        /// instance.
        /// </summary>
        private static WriteLog WriteLog = new WriteLog();
    }
}
