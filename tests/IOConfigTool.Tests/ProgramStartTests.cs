using Xunit;

namespace IOConfigTool.Tests
{
    public class ProgramStartTests
    {
        /// <summary>Program.Main: settings, language, catalogue and the bridge are in place before MainForm loads the page.</summary>
        [Fact]
        public void StartShowsThePageAndTheBridgeAnswers()
        {
            using (var program = new ProgramRun())
            {
                Assert.Contains("\"version\":\"v2.0.5_6\"", program.Bridge("getSoftwareVersion", ""));
                Assert.Contains("\"languageType\":\"en\"", program.Bridge("getInitSoftLanguage", ""));
            }
            // without the program's symbols the logger finds no source file names, and the program still answers
            using (var program = new ProgramRun(prepare: dir => System.IO.File.Delete(System.IO.Path.Combine(dir, "IOConfigTool.pdb"))))
            {
                Assert.Contains("\"version\":\"v2.0.5_6\"", program.Bridge("getSoftwareVersion", ""));
            }
        }
    }
}
