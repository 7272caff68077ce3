using System;
using System.IO;
using TormeNia.Main;
using File = TormeNia.Main.File;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TormeNia.Tests
{
    /// <summary>
    /// Starts the program's own pieces as its start does, beneath the windows: a fresh user home,
    /// the settings database through AppUtil.initSysProperties, and the stand-in web server,
    /// reached through the proxy properties that AppUtil.setInternetProxy installs.
    /// </summary>
    public static class TestProgram
    {
        private static StandInServer.Server server;
        public static string home;
        public static string serverData;

        public static void start()
        {
            if (server != null)
            {
                return;
            }
            // test.runsettings gives the tests a home of their own; each run starts it empty.
            home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!home.EndsWith("tormenia-tests-home"))
            {
                throw new InvalidOperationException("The tests run with test.runsettings, not in the user's own home.");
            }
            if (Directory.Exists(home))
            {
                Directory.Delete(home, true);
            }
            Directory.CreateDirectory(home);
            serverData = Path.Combine(home, "serverdata");
            copy(Path.Combine(repoRoot(), "stubs", "server", "data"), serverData);
            server = new StandInServer.Server(0, serverData);
            server.Start();

            // What TormeNiaMain and AppUIUtil.InitApp do before the first window is shown.
            new AppUtil(null);
            MyUtil.setErrorLogName(MyDbUtil.getUserHomePath() + File.separator + "errorlog" + File.separator + "errorlog.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(MyDbUtil.getInstallTemp2_Path()));
            AppUtil.initSysProperties();
            MyDbUtil.openDatabases();
            AppUtil.sysDataDb.setProperty("http.proxyHost", "127.0.0.1");
            AppUtil.sysDataDb.setProperty("http.proxyPort", server.Port.ToString());
            AppUtil.setInternetProxy(true);
        }

        /// <summary>
        /// Brings the word lists in as the program's refresh dialogs do (AppUIUtil.runWithDownloadCheck):
        /// the site's catalogue and prices, MyDownloadStatus, a MyDownloadTask per file, then
        /// MyDbUtil.openDatabases. Returns the status that decided what to download.
        /// </summary>
        public static MyDownloadStatus downloadModules()
        {
            start();
            MyDownloadSite site = MyDownloadSite.getDownloadSiteForModuleCode("MIN");
            site.stopInterface = new StopRecorder();
            site.downloadModuleXML(false);
            site.downloadPriceXML(true);
            site.loadModuleXML();
            site.loadPriceXML();
            MyDownloadStatus status = new MyDownloadStatus(site);
            foreach (MyModule module in status.needToDownloadModuleV)
            {
                MyDownloadTask task = new MyDownloadTask(new StopRecorder(), module, MyDbUtil.getDatabasePath());
                task.run();
                Assert.True(task.success, module.downloadUrl);
            }
            MyDbUtil.openDatabases();
            return status;
        }

        private static string repoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "server", "data")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        private static void copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                System.IO.File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }

    /// <summary>The stop interface the program's dialogs give to downloads, recording what they report.</summary>
    public class StopRecorder : MyStopInterface
    {
        public System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
        public bool stopped;

        public bool isStoppedProcess()
        {
            return stopped;
        }

        public void stopTheProcess()
        {
            stopped = true;
        }

        public void displayMessage(string message1, string message2 = null, string message3 = null, object _object = null)
        {
            messages.Add(message1 + "|" + message2 + "|" + message3);
        }
    }
}
