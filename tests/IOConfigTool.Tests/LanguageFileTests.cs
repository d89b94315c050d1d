// The language files src/locales/en.enc and cn.enc against the code: every key that a
// GenerateLog("…") or GeneratepRrarmName("…") call in src/ asks for must be in both files (a missing
// key pops a modal box), and its text must pass string.Format with the fewest arguments any of its
// calls passes (a higher index or a stray brace throws FormatException in the program).
using IOConfigTool.model.system;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace IOConfigTool.Tests
{
    public class LanguageFileTests
    {
        private static readonly string Src = FindSrc();

        private static string FindSrc()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "src", "IOConfigTool.csproj")))
                    return Path.Combine(dir.FullName, "src");
            }
            throw new DirectoryNotFoundException("no src/IOConfigTool.csproj above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>Key → fewest format arguments passed by any call with that literal key.</summary>
        private static Dictionary<string, int> KeysUsedByCode()
        {
            var used = new Dictionary<string, int>();
            foreach (string file in Directory.GetFiles(Src, "*.cs", SearchOption.AllDirectories))
            {
                string code = File.ReadAllText(file);
                foreach (Match m in Regex.Matches(code, @"\bGenerate(?:Log|pRrarmName)\s*\(\s*""([^""\\]+)""\s*([,)])"))
                {
                    int args = m.Groups[2].Value == ")" ? 0 : CountArgs(code, m.Index + m.Length);
                    string key = m.Groups[1].Value;
                    used[key] = used.TryGetValue(key, out int n) ? Math.Min(n, args) : args;
                }
            }
            return used;
        }

        /// <summary>Counts the arguments from <paramref name="i"/> to the closing bracket; a lone
        /// <c>new string[] { … }</c> (the params overload) counts its elements.</summary>
        private static int CountArgs(string code, int i)
        {
            int start = i, depth = 0, args = 1;
            for (; ; i++)
            {
                char c = code[i];
                if (c == '"' || c == '\'')
                {
                    for (i++; code[i] != c; i++)
                        if (code[i] == '\\') i++;
                }
                else if (c == '/' && code[i + 1] == '/') i = code.IndexOf('\n', i);
                else if (c == '(' || c == '[' || c == '{') depth++;
                else if (c == ')' || c == ']' || c == '}')
                {
                    if (depth-- == 0) break;
                }
                else if (c == ',' && depth == 0) args++;
            }
            string arg = code.Substring(start, i - start).Trim();
            if (args == 1 && Regex.IsMatch(arg, @"^new\s+string\s*\[\s*\]\s*\{"))
                return CountArgs(code, code.IndexOf('{', start) + 1);
            return args;
        }

        [Fact]
        public void EveryKeyTheCodeUsesIsInBothFilesWithAFormatItsCallsCanFill()
        {
            Dictionary<string, int> used = KeysUsedByCode();
            Assert.Contains("XML_1", used.Keys);
            var faults = new List<string>();
            foreach (string lang in new[] { "en", "cn" })
            {
                string path = Path.Combine(Src, "locales", lang + ".enc");
                Dictionary<string, string> logs = JsonConvert.DeserializeObject<LanguageModel>(File.ReadAllText(path)).Logs;
                foreach (KeyValuePair<string, int> key in used.OrderBy(k => k.Key))
                {
                    if (!logs.TryGetValue(key.Key, out string text))
                    {
                        faults.Add($"{lang}: missing {key.Key}");
                        continue;
                    }
                    try
                    {
                        string.Format(text, new object[key.Value]);
                    }
                    catch (FormatException)
                    {
                        faults.Add($"{lang}: {key.Key} = \"{text}\" does not format with {key.Value} argument(s)");
                    }
                }
            }
            Assert.True(faults.Count == 0, string.Join(Environment.NewLine, faults));
        }
    }
}
