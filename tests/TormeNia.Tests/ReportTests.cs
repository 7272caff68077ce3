using System;
using System.Reflection;
using System.Threading;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class ReportTests
    {
        // The update XML compared in MyUpdateChecker's background work; the completion
        // (MyUtil.post → MyUpdateDialog) is left to the running program, so it is held back here.
        [Fact]
        public void updateIsOfferedOnlyForANewerVersion()
        {
            TestProgram.start();
            Assert.False(checkUpdate(MyRegUtil.getProgramVersion()));
            Assert.True(checkUpdate("4.4"));
            Assert.False(checkUpdate("4.10"));
        }

        private static bool checkUpdate(string currentVersion)
        {
            MyUpdateChecker checker = new MyUpdateChecker();
            HeldBackContext context = new HeldBackContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                checker.CheckUpdate("http://www.vocabtrainer.example/download_de/module/de_update.xml", currentVersion);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.True(context.completed.WaitOne(20000));
            return (bool)typeof(MyUpdateChecker).GetProperty("HasNewVersion", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(checker);
        }

        private class HeldBackContext : SynchronizationContext
        {
            public ManualResetEvent completed = new ManualResetEvent(false);

            public override void Post(SendOrPostCallback d, object state)
            {
                completed.Set();
            }
        }

        // The log that MyErrorReportPage sends as logfilecontent; the page and its post
        // (WebClient.UploadValues inside its Send handler) are left to the running program.
        [Fact]
        public void errorLogRecordsTheExceptionAndItsCause()
        {
            TestProgram.start();
            MyUtil.errorLog("dl-report", new InvalidOperationException("dl-outer", new ArgumentException("dl-inner")));
            string log = System.IO.File.ReadAllText(MyUtil.getErrorLogName());
            Assert.Contains("Title: dl-report", log);
            Assert.Contains("Exception message: dl-outer", log);
            Assert.Contains("----Inner Exception----\nException message: dl-inner", log.Replace("\r\n", "\n"));
        }
    }
}
