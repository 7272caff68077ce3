/*
 * Static helpers for the WPF application: error logging to an appended text file, error, info and
 * yes/no dialogs, a cached host identity, the end-of-line string, a font list and a browser
 * launcher. msgError writes the log entry first and then queues its dialog on the UI thread
 * through post, as msgInfo does, and the yes/no and OK dialogs start the given BackgroundWorker
 * when a button is pressed. Host names, end-of-line string and log file name are computed once and
 * kept in static fields; the host identity and a random ID are also stored in AppUtil.sysDataDb
 * under "HNAME" and "RANDOM".
 */
using TormeNia;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main
{
    public class MyUtil : MyUtilBase
    {
        /// <summary>
        /// Holds the arguments of an error message waiting in nextMsgErrorV.
        /// </summary>
        public class NextMsgErrorObj
        {
            public string title;
            public string message2;
            public Exception e;
            public NextMsgErrorObj(string title, string message2, Exception e)
            {
                this.title = title;
                this.message2 = message2;
                this.e = e;
            }
        }

        /// <summary>
        /// Holds the title and text of an info message waiting in nextMsgInfoV; a listener or
        /// button text is not kept.
        /// </summary>
        public class NextMsgInfoObj
        {
            public string title;
            public string message2;
            public NextMsgInfoObj(string title, string message2)
            {
                this.title = title;
                this.message2 = message2;
            }
        }

        private static string internalUserHomeStr;
        private static string internalRunDirStr;
        public const string COPY = "COPY";
        public const string CUT = "CUT";
        public const string PASTE = "PASTE";
        /// <summary>
        /// Empty means not yet chosen; getErrorLogName then fills in the default path.
        /// </summary>
        private static string errorLogName = "";
        public static string installPath = ".";
        /// <summary>
        /// Null until getHostName runs; once set it is not recomputed, even when empty.
        /// </summary>
        private static string hostName = null;
        private static string hostName2 = null;
        private static string eolStr = null;

        public MyUtil()
        {
        }

        public static string fordit(string key)
        {
            return AppUtil.bibleDiscovery.fordit(key);
        }

        /// <summary>
        /// Makes sure the errorlog directory exists under the data directory, then stores fileName
        /// as given, without combining it with that directory.
        /// </summary>
        public static void setErrorLogName(string fileName)
        {
            DirectoryInfo dir = new DirectoryInfo(MyDbUtil.getDataDirModePath() + MyUtilBase.fileSeparator() + "errorlog");
            if (!dir.Exists)
            {
                dir.Create();
            }
            errorLogName = fileName;
        }

        /// <summary>
        /// With the default installPath "." and a separator "/", the first call sets and keeps
        /// "./errorlog/errorLog.log".
        /// </summary>
        public static string getErrorLogName()
        {
            if (MyExtensions.equals("", errorLogName))
            {
                errorLogName = MyUtil.installPath + MyUtilBase.fileSeparator() + "errorlog" + MyUtilBase.fileSeparator() + "errorLog.log";
            }
            return errorLogName;
        }

        public static void errorLog(Exception e)
        {
            MyUtil.errorLog("", "", "", e);
        }

        public static void errorLog(string title, Exception e)
        {
            MyUtil.errorLog(title, "", "", e);
        }

        /// <summary>
        /// Appends one entry: a star line, the date, a block of machine and OS details only when
        /// the file did not exist before, the title, message, program version and OS version, then
        /// the exception message and stack trace and those of each inner exception in turn, ending
        /// with a blank line. A null or empty fileName means the default log.
        /// </summary>
        public static void errorLog(string title, string message, string fileName, Exception e)
        {
            if ((fileName == null) || MyExtensions.equals("", fileName))
            {
                fileName = MyUtil.getErrorLogName();
            }
            bool b = false;
            try
            {
                FileInfo file = new FileInfo(fileName);
                if (file.Exists)
                {
                    b = true;
                }
            }
            catch (Exception e1)
            {
                MyUtilBase.printStackTrace(e1);
            }
            // The writer appends and creates the file if needed; an exception from opening it is
            // not caught here and reaches the caller.
            StreamWriter bw = new StreamWriter(fileName, true);
            try
            {
                bw.WriteLine("********************");
                bw.WriteLine("Date: " + DateTime.Now.ToString(MyUtilBase.getLocalSystemDateTimeFormatter()));
                try
                {
                    if (!b)
                    {
                        string a2 = "MachineName";
                        string b2 = System.Environment.MachineName;
                        bw.WriteLine("" + a2 + ": " + b2 + "");
                        a2 = "OSVersion";
                        b2 = MyExtensions.toString(System.Environment.OSVersion);
                        bw.WriteLine("" + a2 + ": " + b2 + "");
                        a2 = "OSVersion.Platform";
                        b2 = MyExtensions.toString(System.Environment.OSVersion.Platform);
                        bw.WriteLine("" + a2 + ": " + b2 + "");
                        a2 = "ServicePack";
                        b2 = MyExtensions.toString(System.Environment.OSVersion.ServicePack);
                        bw.WriteLine("" + a2 + ": " + b2 + "");
                        bw.WriteLine("-----------");
                    }
                }
                catch (Exception e2)
                {
                    MyUtilBase.printStackTrace(e2);
                }
                bw.WriteLine("Title: " + title + "");
                bw.WriteLine("Message: " + message + "");
                bw.WriteLine("Program version:   v" + MyRegUtil.getProgramVersion());
                try
                {
                    bw.WriteLine("OS Version: " + MyExtensions.toString(System.Environment.OSVersion.Platform) + " " + MyExtensions.toString(System.Environment.OSVersion.Version));
                }
                catch
                {
                }
                if (e != null)
                {
                    bw.WriteLine("Exception message: " + e.Message);
                    bw.WriteLine("Exception: " + e.StackTrace);
                    printStackTrace(e);
                    Exception inside = e.InnerException;
                    while (inside != null)
                    {
                        bw.WriteLine("----Inner Exception----");
                        bw.WriteLine("Exception message: " + inside.Message);
                        bw.WriteLine("Exception: " + inside.StackTrace);
                        inside = inside.InnerException;
                    }
                }
                bw.WriteLine("");
                bw.Close();
            }
            catch (Exception e1)
            {
                printStackTrace(e1);
            }
            finally
            {
                // Closes the writer also when a write above threw.
                if (bw != null)
                {
                    bw.Close();
                    bw = null;
                }
            }
        }

        /// <summary>
        /// Strips leading bracketed tags whose '[' is at index 0 or 1, cutting after the first ']',
        /// then trims. "[A] [B] text" gives " [B] text", where '[' now sits at index 1, so "[B]"
        /// goes too and " text" trims to "text". Stops when no ']' is left; null gives "".
        /// </summary>
        public static string getExceptionMessageStart(string message)
        {
            if (message == null)
            {
                return "";
            }
            bool toCont = true;
            while (toCont)
            {
                int ind1 = MyExtensions.indexOf(message, "[");
                if ((ind1 == 0) || (ind1 == 1))
                {
                    int ind2 = MyExtensions.indexOf(message, "]");
                    if (ind2 == -1)
                    {
                        toCont = false;
                    }
                    else
                    {
                        message = MyExtensions.substring(message, ind2 + 1);
                    }
                }
                else
                {
                    toCont = false;
                }
            }
            return message.Trim();
        }

        public static string getExceptionMessage(Exception e)
        {
            return e.Message;
        }

        /// <summary>
        /// Gives only the stack trace, without the message.
        /// </summary>
        public static string getExceptionFullText(Exception e)
        {
            if (e == null)
            {
                return "";
            }
            return e.StackTrace;
        }
        static bool isMsgErrorDisplaying = false;
        static MyVector nextMsgErrorV = new MyVector();
        /// <summary>
        /// Takes the oldest queued error and shows it through msgError, so queued errors come out
        /// in order.
        /// </summary>
        static void nextMsgError()
        {
            if (nextMsgErrorV.Count > 0)
            {
                MyUtil.NextMsgErrorObj nextObj = (MyUtil.NextMsgErrorObj)nextMsgErrorV[0];
                nextMsgErrorV.RemoveAt(0);
                MyUtil.msgError(nextObj.title, nextObj.message2, nextObj.e);
            }
        }

        public static void msgError(Exception e)
        {
            MyUtil.msgError(LanguageResources.Resources.Error + " !", "", e);
        }

        public static void msgError(string message, Exception e)
        {
            MyUtil.msgError(LanguageResources.Resources.Error + " !", message, e);
        }

        public static void msgError(string title, string message)
        {
            MyUtil.msgError(title, message, null);
        }

        /// <summary>
        /// Logs on the calling thread, even when e is null, then shows on the UI thread either the
        /// error report page with title and message joined by CRLF, when there is an exception, or
        /// a plain error message box.
        /// </summary>
        public static void msgError(string title, string message2, Exception e)
        {
            MyUtil.errorLog(title, e);
            post(() =>
            {
                if (e != null)
                {
                    MyErrorReportPage p = new MyErrorReportPage();
                    p.Show(title + "\r\n" + message2, e);
                    return;
                }
                System.Windows.MessageBox.Show(message2, title, MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        /// <summary>
        /// Re-shows the oldest queued info message with no listener.
        /// </summary>
        static void nextMsgInfo()
        {
            if (nextMsgInfoV.Count > 0)
            {
                MyUtil.NextMsgInfoObj nextObj = (MyUtil.NextMsgInfoObj)nextMsgInfoV[0];
                nextMsgInfoV.RemoveAt(0);
                MyUtil.msgInfo(nextObj.title, nextObj.message2);
            }
        }

        public static void msgYesNo(string title, string message, BackgroundWorker yesListener)
        {
            MyUtil.msgYesNo(title, message, yesListener, null);
        }

        public static void msgYesNo(string title, string message, BackgroundWorker yesListener, BackgroundWorker noListener)
        {
            MyUtil.msgYesNo(title, message, yesListener, noListener, null, null);
        }

        /// <summary>
        /// A title that is null, empty or "**" gives a dialog without a title, and null or empty
        /// button texts fall back to the localized Yes and No.
        /// </summary>
        public static void msgYesNo(string title, string message, BackgroundWorker yesListener, BackgroundWorker noListener, string yesText, string noText)
        {
            Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog;
            TextBlock tb = new TextBlock();
            tb.Text = message;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Width = 400;
            if ((title == null) || MyExtensions.equals(title, "") || MyExtensions.equals(title, "**"))
            {
                Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(tb, Technewlogic.WpfDialogManagement.DialogMode.YesNo);
            }
            else
            {
                Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(tb, title, Technewlogic.WpfDialogManagement.DialogMode.YesNo);
            }
            if (yesText == null || MyExtensions.equals(yesText, ""))
            {
                Dialog.YesText = LanguageResources.Resources.Yes;
            }
            else
            {
                Dialog.YesText = yesText;
            }
            if (noText == null || MyExtensions.equals(noText, ""))
            {
                Dialog.NoText = LanguageResources.Resources.No;
            }
            else
            {
                Dialog.NoText = noText;
            }
            Dialog.Yes = () =>
            {
                // yesListener must not be null; the dialog closes itself after this action. A
                // worker that is already busy makes RunWorkerAsync throw.
                yesListener.RunWorkerAsync();
            };
            // Without a no listener the dialog is closed here; with one, only the worker is
            // started.
            Dialog.No = () =>
            {
                if (noListener == null)
                {
                    Dialog.Close();
                }
                else
                {
                    noListener.RunWorkerAsync();
                }
            };
            Dialog.Show();
        }

        /// <summary>
        /// Same title rules as msgYesNo; OK starts okListener when given, otherwise closes the
        /// dialog.
        /// </summary>
        public static void msgErrorOnlyOkButton(string title, string message, BackgroundWorker okListener)
        {
            Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog;
            TextBlock tb = new TextBlock();
            tb.Text = message;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Width = 400;
            if ((title == null) || MyExtensions.equals(title, "") || MyExtensions.equals(title, "**"))
            {
                Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(tb, Technewlogic.WpfDialogManagement.DialogMode.Ok);
            }
            else
            {
                Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(tb, title, Technewlogic.WpfDialogManagement.DialogMode.Ok);
            }
            Dialog.Ok = () =>
            {
                if (okListener != null)
                {
                    okListener.RunWorkerAsync();
                }
                else
                {
                    Dialog.Close();
                }
            };
            Dialog.Show();
        }

        static bool isMsgInfoDisplaying = false;
        static MyVector nextMsgInfoV = new MyVector();
        public static void msgInfo(string message, BackgroundWorker closeEvent)
        {
            MyUtil.msgInfo("", message, closeEvent);
        }

        public static void msgInfo(string message)
        {
            MyUtil.msgInfo("", message, null);
        }
        public static void msgInfo(string title, string message)
        {
            MyUtil.msgInfo(title, message, null);
        }

        public static void msgInfo(string title, string message, BackgroundWorker okListener)
        {
            MyUtil.msgInfo(title, message, okListener, null);
        }

        public static void msgInfo(string title,  string message, BackgroundWorker okListener, string okText)
        {
            // While isMsgInfoDisplaying is true, only title and message are queued; otherwise the
            // dialog is built later on the UI thread.
            if (isMsgInfoDisplaying)
            {
                MyUtil.nextMsgInfoV.Add(new MyUtil.NextMsgInfoObj(title, message));
            }
            else
            {
                post(() =>
                    {
						MyAlertDialog d = new MyAlertDialog(okListener);
						// Text starting with "<html>" is rendered through MyDocument.fromHtml into
						// the message area; anything else is shown as plain text.
						if (MyExtensions.startsWith(message, "<html>"))
						{
							MyDocument.fromHtml(message, d.Message);
						}
						else
						{
							d.Message.Text = message;
						}
						// An empty title shows the localized Information heading; null does not
						// match this test and is passed on.
						d.Title.Content = title == "" ? LanguageResources.Resources.Information : title;
						d.Show();
					}
				);
            }
        }

		public static string getSdcardDir()
		{
			return "";
		}

        /// <summary>
        /// Computed once per process. A stored "HNAME" value is kept if it equals either device ID,
        /// ignoring case, or the random ID; otherwise it is replaced by the first device ID, or by
        /// the Windows one when the first is empty. An empty stored value takes the first device
        /// ID. Any replacement is trimmed and saved back.
        /// </summary>
        public static string getHostName()
        {
            if (MyUtil.hostName == null)
            {
                try
                {
                    bool save = false;
                    hostName = AppUtil.sysDataDb.getProperty("HNAME");
                    string hostname2 = SpecUtil.getDeviceId(true, false);
                    string hostnameWin = SpecUtil.getDeviceId(false, true);
                    if (!MyUtilBase.isEmpty(hostName))
                    {
                        if (!MyExtensions.equalsIgnoreCase(hostName, hostname2) && !MyExtensions.equalsIgnoreCase(hostName, hostnameWin))
                        {
                            string hostName1Temp = getHostNameRandomID();
                            if (!MyExtensions.equals(hostName, hostName1Temp))
                            {
                                save = true;
                                if (!MyUtilBase.isEmpty(hostname2))
                                {
                                    hostName = hostname2;
                                }
                                else
                                {
                                    hostName = hostnameWin;
                                }
                            }
                        }
                    }
                    if (MyUtilBase.isEmpty(hostName))
                    {
                        save = true;
                        hostName = hostname2;
                    }
                    if (save)
                    {
                        hostName = MyExtensions.trim(hostName);
                        AppUtil.sysDataDb.setProperty("HNAME", hostName);
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged and keeps whatever was assigned so far; a null result
                    // becomes "NOHOST" below.
                    MyUtil.errorLog(e);
                }
            }
            if (MyUtil.hostName == null)
            {
                MyUtil.hostName = "NOHOST";
            }
            return MyUtil.hostName;
        }

        /// <summary>
        /// A failure or null gives "", which is cached too, since only null triggers a new lookup.
        /// </summary>
        public static string getHostName2()
        {
            if (MyUtil.hostName2 == null)
            {
                try
                {
                    hostName2 = SpecUtil.getDeviceId(false, true);
                }
                catch (Exception e)
                {
                    MyUtil.errorLog(e);
                }
                if (hostName2 == null)
                {
                    hostName2 = "";
                }
            }
            return hostName2;
        }

        /// <summary>
        /// Creates the stored "RANDOM" value once if missing: rnd.Next(8000000) gives 0 to 7999999,
        /// so the number is from 1000000 to 8999999, for example 1000000 + 2345678 = 3345678.
        /// Numbers containing "66", such as 1660000, are drawn again.
        /// </summary>
        public static string getHostNameRandomID()
        {
            string x = AppUtil.sysDataDb.getProperty("RANDOM");
            if (MyUtilBase.isEmpty(x))
            {
                Random rnd = new Random();
                do
                {
                    x = "" + (1000000 + rnd.Next(8000000));
                }
                while (MyExtensions.indexOf(x, "66") != -1) ;
                AppUtil.sysDataDb.setProperty("RANDOM", x);
            }
            return x;
        }

        public static string getComputerName()
        {
                return System.Environment.MachineName;
        }

        /// <summary>
        /// Clears the cache so the next getEndOfLine checks the platform again.
        /// </summary>
        public static void reloadEndOfLine()
        {
            MyUtil.eolStr = null;
        }

        /// <summary>
        /// Gives "\r\n" on Windows and "\n" elsewhere, cached after the first call.
        /// </summary>
        public static string getEndOfLine()
        {
            if (eolStr == null)
            {
                if (MyUtil.eolStr == null
                || MyExtensions.equals("", MyUtil.eolStr))
				{
                    if (MyUtilBase.isWindowsPlatform())
                    {
						MyUtil.eolStr = "\r\n";
					}
					else
					{
						MyUtil.eolStr = "\n";
					}
				}
            }
            return MyUtil.eolStr;
        }

        /// <summary>
        /// Empty URLs are ignored; only text starting with "http", which includes "https", goes to
        /// Process.Start, and anything else shows an error.
        /// </summary>
        public static void callInternetBrowser(string url)
        {
            if (!MyUtilBase.isEmpty(url))
            {
                if (MyExtensions.startsWith(url, "http"))
                {
                    System.Diagnostics.Process.Start(url);
                }
                else
                {
                    MyUtilBase.msgError("Cannot open the browser, because the URL is not valid!");
                }
            }
        }

        /// <summary>
        /// The eight fixed names come first, followed by the entries of AppUtil.fontCodeV in order
        /// when that list exists.
        /// </summary>
        public static string[] getAvailableFontFamilyNames()
        {
            MyVector v = new MyVector();
            v.add("Default");
            v.add("System default");
            v.add("Gentium");
            v.add("Sans");
            v.add("Serif");
            v.add("Monospace");
            v.add("Galatia SIL");
            v.add("Ezra SIL");
            if (AppUtil.fontCodeV != null)
            {
                for (int i = 0; i < AppUtil.fontCodeV.size(); i++)
                {
                    v.add(AppUtil.fontCodeV.get(i));
                }
            }
            return MyUtilBase.vectorToStringArray(v);
        }
		
		public static void myToastInit()
		{			
		}
		
		public static void myToast(string title)
		{
            AppUtil.bibleDiscovery.AddNotification(title);
		}
		
		public static void println(string text)
		{
		}

        /// <summary>
        /// Goes from the current culture name through its LCID to the region, for example "en-US"
        /// to "US"; a neutral or invariant culture has no region and RegionInfo throws.
        /// </summary>
        public static string getCountry()
        {
            return new System.Globalization.RegionInfo(new System.Globalization.CultureInfo(System.Threading.Thread.CurrentThread.CurrentCulture.Name).LCID).Name;
        }

        /// <summary>
        /// Returns at once; the callback runs later on the UI thread at Background priority, after
        /// pending input and rendering work, so its effect is not visible when post returns. Needs
        /// Application.Current to exist.
        /// </summary>
        public static void post(System.Action callBack)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                (System.Action) delegate()
                {
                    callBack();
                }
            );
        }

        /// <summary>
        /// True when the caller runs on the thread that owns the application's dispatcher, the
        /// thread that post targets.
        /// </summary>
        public static bool isInMainThread()
        {
            if (Application.Current.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                return true;
            }
            return false;
        }
    }
}
