/*
 * Downloads, on a BackgroundWorker, each module that the site's download status marks as needed,
 * and shows progress text in the dialog. The constructor makes the dialog the site's stop
 * interface. DoJob starts the worker that runs Refresh, and the worker's completion passes the
 * result to end. end removes that link, reloads the site's module and price XML on success and
 * closes the dialog. The Cancel button and end both set the shared _isStopped flag, and Refresh
 * checks it before each module.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MyDownloadFileRefreshDialog : UserControl, MyStopInterface
    {
        private bool _isStopped = false;
        private bool displayIOException;
        private MyDownloadSite curSite;
        private bool forceRefresh;

        public ICustomContentDialog Dialog { get; set; }

        public MyDownloadFileRefreshDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The dialog registers itself as curSite.stopInterface before the UI exists, and end
        /// clears that link again; forceRefresh only chooses the title text here.
        /// </summary>
        public MyDownloadFileRefreshDialog(MyDownloadSite curSite, bool forceRefresh, bool displayIOException)
        {
            this.curSite = curSite;
            this.forceRefresh = forceRefresh;
            this.displayIOException = displayIOException;
            curSite.stopInterface = this;

            InitializeComponent();

            if (forceRefresh)
            {
                Title.Content = LanguageResources.Resources.Refresh;
            }
            else
            {
                Title.Content = LanguageResources.Resources.Check_updates;
            }

            // Cancel shows the stop request and then calls end(false) right away, so the dialog
            // closes before the worker finishes; when the worker completes, it calls end a second
            // time.
            CancelButton.Click += (object s, RoutedEventArgs e) => {
                displayMessage("REQUEST_TO_STOP", "", "", null);
                stopTheProcess();
            };
        }

        public void DoJob()
        {
            StartHttpRequest();
        }

        public bool isStoppedProcess()
        {
            return _isStopped;
        }

        public void stopTheProcess()
        {
            this._isStopped = true;
            end(false);
        }

        /// <summary>
        /// Turns the key in message1 into status text. STATUS blanks the label, and any key not
        /// listed falls back to message2 and message3 joined by three spaces, e.g. ("X", "a", "b")
        /// gives "a   b".
        /// </summary>
        public void displayMessage(String message1, String message2, String message3, Object obj)
        {
            String message = "";

            if ("DOWNLOAD".equals(message1))
            {
                message = message2 + "   " + message3;
            }
            else if ("NUZIP".equals(message1))
            {
                message = message2 + "   " + message3;
            }
            else if ("STATUS".equals(message1))
            {
                message = "";
            }
            else if ("REQUEST_TO_STOP".equals(message1))
            {
                message = "Request to stop...";
            }
            else if ("UPLOAD_PROGRESS".equals(message1))
            {
                message = "Uploading... " + message2;
            }
            else if ("DOWNLOAD_PROGRESS".equals(message1))
            {
                message = message2;
            }
            else if ("UNZIP_PROGRESS".equals(message1))
            {
                message = LanguageResources.Resources.Extract_process + message2;
            }
            else if ("DOWNLOAD_AND_UNZIP_SUCCESSFUL".equals(message1))
            {
                message = LanguageResources.Resources.Download_Extract_finished + message2;
            }
            else
            {
                message = message2 + "   " + message3;
            }

            MyUtil.post(() =>
            {
                StatusLabel.Text = message;
            });
        }

        /// <summary>
        /// Runs on cancel and on completion, so it can run twice after a cancel. Exceptions from
        /// the dialog calls are swallowed. Only ok reloads the module and price XML and closes with
        /// Cancel; otherwise the dialog closes with No.
        /// </summary>
        public void end(bool ok)
        {
            curSite.stopInterface = null;
            this._isStopped = true;

            if (ok)
            {
                curSite.loadModuleXML();
                curSite.loadPriceXML();

                MyUtil.println("All file has been downloaded successful.");

                try
                {
                    Dialog.Cancel();
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    Dialog.No();
                }
                catch
                {
                }
            }
        }

        public void StartHttpRequest()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs args)
            {
                // Refresh runs on the worker thread, and its Boolean result is unboxed in
                // RunWorkerCompleted and passed to end.
                args.Result = Refresh();
            };

            backgroundWorker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args)
            {
                end((Boolean)args.Result);
            };

            backgroundWorker.RunWorkerAsync();
        }

        public Boolean Refresh()
        {
            try
            {
                // Keeps the screen awake during the downloads. The finally block clears that flag
                // and reopens the databases on every exit, including early returns and caught
                // exceptions.
                AppUtil.bibleDiscovery.addFlagKeepScreenOn();

                MyDownloadStatus status = new MyDownloadStatus(this.curSite);

                for (int i = 0; i < status.needToDownloadModuleV.Count; i++)
                {
                    // Refresh checks the stop flag only before starting each module.
                    if (isStoppedProcess())
                    {
                        break;
                    }

                    MyModule moduleData = (MyModule)status.needToDownloadModuleV[i];
                    String realType = status.getModuleRealType(moduleData);
                    String moduleCode = status.getAssociatedModuleCode(moduleData);

                    // A wdic module has its associated code cleared before the canDownload check,
                    // and a wl module is downloaded whatever canDownload returns.
                    if ("wdic".equals(realType))
                    {
                        moduleCode = "";
                    }

                    bool downloadModule = status.canDownload(moduleCode);

                    if ("wl".equals(realType))
                    {
                        downloadModule = true;
                    }

                    if (downloadModule)
                    {
                        MyUtil.println("Starting download");

                        // The task runs synchronously on this worker thread. The first failed task
                        // returns false at once, so later modules are not downloaded and end
                        // closes with No.
                        MyDownloadTask downloadTask = new MyDownloadTask(this, moduleData, MyDbUtil.getDatabasePath());
                        downloadTask.run();

                        if (!downloadTask.success)
                        {
                            return false;
                        }
                    }
                }

                // Finishing the loop after a cancel still reports false, so the XML reload in end
                // is skipped.
                return !isStoppedProcess();
            }
            catch (Exception e)
            {
                // Any exception from the loop is reported through MyUtil.msgError and counts as
                // failure.
                MyUtil.msgError(e);
                return false;
            }
            finally
            {
                AppUtil.bibleDiscovery.clearFlagKeepScreenOn();
                MyDbUtil.openDatabases();
            }
        }
    }
}
