// The device catalogue (config/ConfigData.xml beside the exe) as the program itself loads it: the
// program starts from the test output folder (settings, language file, catalogue, as
// Program.InitResource reads them from Application.StartupPath) and the page stand-in (stubs/WebView2)
// asks for the module library, which ParseXML.InitXmlDoc builds last from the catalogue. A failed load
// (XML_1) or a missing language key opens a modal box instead, and the page never answers.
using IOConfigTool.dto;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace IOConfigTool.Tests
{
    public class CatalogueTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>Reads lines until one starts with <paramref name="prefix"/>; null on timeout or end.</summary>
        private static string ReadUntil(Process program, string prefix, List<string> seen)
        {
            DateTime end = DateTime.Now + Wait;
            while (DateTime.Now < end)
            {
                Task<string> line = program.StandardOutput.ReadLineAsync();
                if (!line.Wait(end - DateTime.Now) || line.Result == null)
                    return null;
                seen.Add(line.Result);
                if (line.Result.StartsWith(prefix))
                    return line.Result.Substring(prefix.Length);
            }
            return null;
        }

        [Fact]
        public void ProgramLoadsTheCatalogueIntoTheModuleLibrary()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var start = new ProcessStartInfo("mono", "--debug IOConfigTool.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            var seen = new List<string>();
            using (Process program = Process.Start(start))
            {
                try
                {
                    Assert.True(ReadUntil(program, "navigated ", seen) != null, "no page: " + string.Join("\n", seen));
                    program.StandardInput.WriteLine("Bridge.Func {\"type\":\"getModuleLibraryInfo\",\"data\":\"\"}");
                    string reply = ReadUntil(program, "return ", seen);
                    Assert.True(reply != null, "no reply: " + string.Join("\n", seen));

                    List<ModuleLibraryVO> library = JsonConvert.DeserializeObject<List<ModuleLibraryVO>>(reply);
                    Assert.Equal("Coupler", library[0].label);
                    Assert.Equal(new uint[] { 0x1001, 0x1002, 0x1003, 0x1004 }, library[0].data.Select(d => d.deviceID));
                    uint[] modules = library.Skip(1).SelectMany(g => g.data).Select(d => d.deviceID).OrderBy(id => id).ToArray();
                    Assert.Equal(new uint[] { 0x2001, 0x2002, 0x2003, 0x2004, 0x2005, 0x2006, 0x2007, 0x2008, 0x3001, 0x4001 }, modules);
                    Assert.Equal("sensorNode", library.Last().data.Single().type);
                }
                finally
                {
                    if (!program.HasExited)
                        program.Kill();
                }
            }

            // a catalogue without compatible nodes still lists the sensor modules under Modules
            using (var run = new ProgramRun(prepare: folder =>
            {
                string path = Path.Combine(folder, "config", "ConfigData.xml");
                var doc = new XmlDocument();
                doc.Load(path);
                XmlNode nodes = doc.SelectSingleNode("/XB6SModuleInfo/CompatibleNodes");
                nodes.ParentNode.RemoveChild(nodes);
                doc.SelectSingleNode("/XB6SModuleInfo/Modules/Module[ProductInfo/BasicInfo/DeviceIdent/Value='2001']/ProductInfo/BasicInfo/DeviceType/ProtocolType").InnerText = "Sensor";
                doc.Save(path);
            }))
            {
                List<ModuleLibraryVO> library = JsonConvert.DeserializeObject<List<ModuleLibraryVO>>(run.Bridge("getModuleLibraryInfo", ""));
                Assert.Equal(0x2001u, library.Last().data.Single().deviceID);
            }
        }
    }
}
