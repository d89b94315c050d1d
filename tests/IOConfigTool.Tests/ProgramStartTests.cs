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
        }
    }
}
