using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void settingsDatabaseIsCreatedAtFirstStartAndKeepsPropertiesAcrossReopen()
        {
            TestProgram.start();
            Assert.StartsWith(TestProgram.home, MyDbUtil.getConfigSysDataDbPath());
            AppUtil.sysDataDb.setProperty("SYNC_AUTO", "ON");
            MySysDataDbSQL reopened = new MySysDataDbSQL(MyDbUtil.getConfigSysDataDbPath());
            Assert.Equal("ON", reopened.getProperty("SYNC_AUTO"));
        }

        [Fact]
        public void downloadedWordListIsOpened()
        {
            TestProgram.downloadModules();
            Assert.NotNull(MyDbUtil.getWordDb("A1"));
        }
    }
}
