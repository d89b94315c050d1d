// Jobs that need no device (issue 11), each from the program's start through the WebView2 stand-in:
// project files, language, the catalogue's maps, the manual, this machine's adapters and the window
// buttons. The save dialog is not clicked in a test: a save is written through
// SaveProject.WriteProData (the write to a chosen path), and a project is opened by the path the
// program is started with (MainForm(string) → WebViewNavigationCompleted, as for openAndCreatePro)
// and through the open dialog, typed with xdotool (EthernetMonitorTests.Pick).
using IOConfigTool.model.system;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace IOConfigTool.Tests
{
    public class ProjectAndWindowTests
    {
        /// <summary>The page's project list as saveProBtn sends it: one project with a coupler and a module.</summary>
        private const string PageProjects = "[{\"label\":\"Line A\",\"type\":\"project\",\"modules\":[{\"deviceID\":4097,\"label\":\"XB6S-ET100\",\"id\":\"1*1\","
            + "\"type\":\"coupler\",\"ip\":\"127.0.0.1\",\"extends\":{\"port0\":[{\"deviceID\":8193,\"id\":\"1*2\",\"type\":\"module\",\"label\":\"XB6S-DI08\"}]}}]}]";

        private static Dictionary<string, string> Texts(string language) =>
            JsonConvert.DeserializeObject<LanguageModel>(File.ReadAllText(Path.Combine(ProgramRun.OutputDir, "locales", language + ".enc"))).Logs;

        [Fact]
        public void ProjectSavedToAFileOpensWhenTheProgramStartsWithItAndCloses()
        {
            // The SaveProject is created in the test process, so its sendSavePath keeps the
            // outcome of the write made during the prepare step and can be checked after the
            // program has started.
            var save = new SaveProject();
            // The program is started with the relative path project.txt; the run folder is its
            // working directory, so the path resolves to the file written in the prepare step.
            using (var p = new ProgramRun("project.txt", dir =>
            {
                string file = Path.Combine(dir, "project.txt");
                // The file is created empty first because WriteProData fails when no file is at
                // the path, as the next test shows; without this line the save would report
                // OperateFailed.
                File.WriteAllText(file, "");
                save.WriteProData(PageProjects, file, "toolbar");
                // An empty recent-projects file is left on purpose: the open through the dialog
                // must still work and then write the path into it, which is checked below.
                File.WriteAllText(Path.Combine(dir, "recent_projects.json"), "");
            }))
            {
                // By now the constructor has waited for the navigated line, and the prepare step
                // ran before the program was started, so the save result is already set.
                Assert.Equal("OperateSuccessed", save.sendSavePath.status);
                // WaitFor passes over every post line until one contains the proData key. The rest
                // of that line after "post " is parsed as the message with its data array.
                JObject opened = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"proData\""));
                // Single throws unless exactly one project was loaded from the file.
                JToken project = opened["data"].Single();
                Assert.Equal("Line A", (string)project["label"]);
                // The module id inside port0 shows that the nested extends structure came through
                // the save and the load, not only the top-level label.
                Assert.Equal("1*2", (string)project["modules"][0]["extends"]["port0"][0]["id"]);
                Assert.Contains("\"label\":\"Line A\"", p.Bridge("getProjectInfo", ""));

                // the open dialog: cancelled, the project stays; the file picked opens though the recent-projects file is empty
                p.Page("openProBtn", "");
                EthernetMonitorTests.Pick(p, "x", "Escape");
                // Waiting for a post line with data makes sure the program has handled the
                // cancelled dialog before the project is read back.
                p.WaitFor("post {\"key\":", 30, "\"data\":");
                Assert.Contains("\"label\":\"Line A\"", p.Bridge("getProjectInfo", ""));
                p.Page("openProBtn", "");
                // The full path inside the run folder is typed, so the same saved file is opened
                // again through the dialog.
                EthernetMonitorTests.Pick(p, Path.Combine(p.Dir, "project.txt"));
                Assert.Equal("Line A", (string)JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"proData\""))["data"].Single()["label"]);
                // Opening through the dialog records the path in recent_projects.json, which was
                // empty before.
                Assert.Contains("project.txt", File.ReadAllText(Path.Combine(p.Dir, "recent_projects.json")));

                p.Page("closeProBtn", "");
                // Closing posts warnStatus with an empty array, so the warning list is cleared
                // together with the project.
                Assert.Equal("[]", JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"warnStatus\""))["data"].ToString(Formatting.None));
                Assert.DoesNotContain("Line A", p.Bridge("getProjectInfo", ""));
            }
        }

        [Fact]
        public void SaveFailsWithNothingToSaveOrNoFileAtThePath()
        {
            var save = new SaveProject();
            // A fresh Guid in the name means that no file exists at this path.
            string missing = Path.Combine(Path.GetTempPath(), "ioct-missing-" + Guid.NewGuid().ToString("N") + ".txt");
            // WriteProData does not create a missing file: it reports OperateFailed and the path
            // still does not exist afterwards.
            save.WriteProData(PageProjects, missing, "");
            Assert.Equal("OperateFailed", save.sendSavePath.status);
            Assert.False(File.Exists(missing));

            using (var p = new ProgramRun())
            {
                // An empty project list from the page gives nothing to save. The reply fails with
                // an empty savePath, and a LogInfo post follows with the CouplerProject_4 text.
                p.Page("saveProBtn", new object[0]);
                JObject reply = JObject.Parse(p.WaitFor("post ", 30, "\"key\":\"saveProBtn\""));
                Assert.Equal("OperateFailed", (string)reply["status"]);
                Assert.Equal("", (string)reply["savePath"]);
                // The English text is expected because the program starts in English, as
                // ProgramStartTests checks through getInitSoftLanguage.
                Assert.Contains(Texts("en")["CouplerProject_4"], p.WaitFor("post ", 30, "\"key\":\"LogInfo\""));
            }
        }

        [Fact]
        public void CreateProBtnStartsASecondProgramWindow()
        {
            // The second program is started by its file name alone (mono runs it): it takes --debug
            // from the environment, so its logging reads source file names from the stack trace.
            string options = Environment.GetEnvironmentVariable("MONO_ENV_OPTIONS");
            // The earlier value is kept in options and restored in the outer finally, so later
            // tests see the environment unchanged even when an assertion fails.
            Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", "--debug");
            try
            {
                using (var p = new ProgramRun())
                {
                    // A marker file with a unique name in the run folder lets the finally block
                    // find both programs by their working directory and no other process.
                    string marker = "ioct-run-" + Guid.NewGuid().ToString("N");
                    File.WriteAllText(Path.Combine(p.Dir, marker), "");
                    try
                    {
                        // createProBtn answers with an empty string. The test then waits up to 60
                        // seconds for another navigated line on the output it reads.
                        Assert.Equal("", p.Bridge("createProBtn", "new"));
                        p.WaitFor("navigated ", 60);
                    }
                    finally
                    {
                        // both programs run in p.Dir (the marker is found through their working directory)
                        foreach (Process run in Process.GetProcesses().Where(r => File.Exists("/proc/" + r.Id + "/cwd/" + marker)))
                            run.Kill();
                    }
                }
            }
            finally
            {
                // Passing a null value removes the variable again when it was unset before the
                // test.
                Environment.SetEnvironmentVariable("MONO_ENV_OPTIONS", options);
            }
        }

        [Fact]
        public void LanguageSwitchTurnsTheTextsAndPicksTheManualOfTheLanguage()
        {
            Dictionary<string, string> en = Texts("en"), cn = Texts("cn");
            // Only the English manual is deleted before the start, so the first openIntroduction
            // fails with ManualNotExist while the Chinese one stays in place.
            using (var p = new ProgramRun(prepare: dir => File.Delete(Path.Combine(dir, "help", "IOConfig Tool User Manual for On site IO Configuration Tool.pdf"))))
            {
                JObject manual = JObject.Parse(p.Bridge("openIntroduction", ""));
                Assert.Equal("OperateFailed", (string)manual["status"]);
                Assert.Equal(en["ManualNotExist"], (string)manual["infoMsg"]);

                // The reply carries the new language and a popup whose text already comes from the
                // Chinese table.
                JObject switched = JObject.Parse(p.Bridge("switchLanguageType", new { languageType = "cn" }));
                Assert.Equal("cn", (string)switched["languageType"]);
                Assert.Equal(cn["SwitchLanguageSuccess"], (string)switched["popUpWindow"]["infoMsg"]);
                Assert.Equal("cn", (string)JObject.Parse(p.Bridge("getInitSoftLanguage", ""))["languageType"]);
                // The catalogue's enum texts follow the language. Entry 0 of this select is the
                // Chinese text here, while in English it reads Off, as the next test checks.
                JToken filter = JArray.Parse(p.Bridge("getDynamicConfigMap", "")).Single(m => (string)m["enumType"] == "0001_XB6S-CNT01_2_select");
                Assert.Equal(cn["Config_XB6S-CNT01_2_0"], (string)filter["paramsEnum"]["0"]);

                // the Chinese manual is there: opened, or refused by the machine (no PDF viewer), never missing
                manual = JObject.Parse(p.Bridge("openIntroduction", ""));
                // Either outcome is accepted, but ManualNotExist is not, which shows that the
                // Chinese file was found.
                Assert.Contains((string)manual["infoMsg"], new[] { cn["OpenManualSuccess"], cn["OpenManualFail"] });
            }
        }

        [Fact]
        public void ConfigMapsAndModuleSerialComeFromTheCatalogueAndSettings()
        {
            using (var p = new ProgramRun())
            {
                JArray dynamic = JArray.Parse(p.Bridge("getDynamicConfigMap", ""));
                // Assert.Equal compares the sequences in order, so the order in which the
                // catalogue yields these three maps is part of the check.
                Assert.Equal(new[] { "0001_XB6S-CNT01_ConfigValueEnum_1_select", "0001_XB6S-CNT01_2_select", "0001_XB6S-CNT01_3_checkBox" },
                    dynamic.Select(m => (string)m["enumType"]));
                // Formatting.None gives compact JSON, so the string comparison also fixes the
                // order of the keys and their exact texts.
                Assert.Equal("{\"0\":\"Off\",\"1\":\"1 ms\",\"2\":\"10 ms\"}", dynamic[1]["paramsEnum"].ToString(Formatting.None));
                Assert.Equal("checkBox", (string)dynamic[2]["paramsType"]);

                JToken communicate = JArray.Parse(p.Bridge("getCommunicateConfigMap", "")).Single();
                Assert.Equal("XB6S-TS01_1_select", (string)communicate["enumType"]);
                Assert.Equal("{\"1\":\"9600 8N1\",\"2\":\"115200 8N1\"}", communicate["paramsEnum"].ToString(Formatting.None));

                Assert.Equal("XB6S", (string)JObject.Parse(p.Bridge("getModuleSerial", ""))["moduleSerial"]);
            }
        }

        [Fact]
        public void EthernetAdaptersAreThisMachinesIPv4AddressesWithoutLoopback()
        {
            // The expected list is built in the test process on the same machine: each
            // non-loopback IPv4 address paired with its adapter name. An adapter with two
            // addresses gives two entries.
            List<string> expected = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(a => a.GetIPProperties().UnicastAddresses
                    .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(u.Address))
                    .Select(u => u.Address + " " + a.Name))
                .ToList();
            using (var p = new ProgramRun())
            {
                JObject reply = JObject.Parse(p.Bridge("getIPAddr", "ethernet"));
                JArray adapters = (JArray)reply["data"];
                // Both sides are sorted, so the order of the program's list is not checked here;
                // only its label and name pairs are.
                Assert.Equal(expected.OrderBy(a => a), adapters.Select(a => (string)a["label"] + " " + (string)a["name"]).OrderBy(a => a));
                // Indexes run from 1 to the adapter count in the order the program lists them, as
                // strings.
                Assert.Equal(Enumerable.Range(1, adapters.Count).Select(i => i.ToString()), adapters.Select(a => (string)a["index"]));
                // The status depends only on whether any address was found: with none, the empty
                // list comes back as OperateFailed.
                Assert.Equal(expected.Count > 0 ? "OperateSuccessed" : "OperateFailed", (string)reply["status"]);
            }
        }

        [Fact]
        public void WindowButtonsMaximizeMinimizeAndClose()
        {
            using (var p = new ProgramRun())
            {
                Assert.Equal("{\"status\":\"ClickMaxSuccessed\"}", p.Bridge("maxBtn", ""));
                Assert.Equal("", p.Bridge("minBtn", ""));
                Assert.Equal("", p.Bridge("closeBtn", ""));
                // closeBtn answers with an empty string first; the process must then end within 15
                // seconds.
                Assert.True(p.HasExited(15000), "closeBtn left the program running");
            }
        }
    }
}
