/*
 * Downloads the site's module XML and then its price XML on a BackgroundWorker while the dialog
 * shows short status text. The constructor makes the dialog the site's stop interface and picks
 * the title from forceRefresh. DoJob starts the worker, and when it completes, the result of
 * Refresh goes to end. end removes the link to the site, reloads both XML sets only on success and
 * closes the dialog with Cancel in every case. Cancel only sets _isStopped, which Refresh checks
 * after each download.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MyDownloadXMLRefreshDialog : UserControl, MyStopInterface
    {
        private bool _isStopped = false;
        private bool displayIOException;
        private MyDownloadSite site;
        private bool forceRefresh;

        public ICustomContentDialog Dialog { get; set; }

        public MyDownloadXMLRefreshDialog()
        {
            InitializeComponent();
        }

        public MyDownloadXMLRefreshDialog(MyDownloadSite site, bool forceRefresh, bool displayIOException)
        {
            this.site = site;
            this.forceRefresh = forceRefresh;
            this.displayIOException = displayIOException;
            site.stopInterface = this;

            InitializeComponent();

            if (forceRefresh)
            {
                Title.Content = LanguageResources.Resources.Refresh;
            }
            else
            {
                Title.Content = LanguageResources.Resources.Check_updates;
            }

            // Cancelling here does not call end. The dialog stays open until the worker completes,
            // and end runs once.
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

        /// <summary>
        /// Only sets the flag; the stop takes effect when Refresh next checks it.
        /// </summary>
        public void stopTheProcess()
        {
            this._isStopped = true;
        }

        /// <summary>
        /// Only the listed keys produce text. loadAndimportXML, and any key not listed, leave
        /// message0 empty, so the label is blanked.
        /// </summary>
        public void displayMessage(String message1, String message2, String message3, Object obj)
        {
            String message0 = "";

            if ("loadAndimportXML".equals(message1))
            {
                // nothing
            }
            else if ("getHttpUrlData".equals(message1))
            {
                // The size appears only when message3 has content, e.g. "120" gives the Download
                // text followed by "  (120 KByte)"; otherwise the label is cleared.
                if (!MyUtilBase.isEmpty(message3)) {
                    message0 = LanguageResources.Resources.Download + "  (" + message3 + " KByte)";
                }
            }
            else if ("importXML".equals(message1))
            {
                // Only the START phase of an import shows text; other phases blank the label.
                if ("START".equals(message2))
                {
                    message0 = LanguageResources.Resources.Import;
                }
            }
            else if ("refreshDb".equals(message1))
            {
                message0 = LanguageResources.Resources.Refresh + ": " + message2;
            }
            else if ("CLEAR".equals(message1))
            {
                message0 = "";
            }
            else if ("REQUEST_TO_STOP".equals(message1))
            {
                message0 = "Request to stop...";
            }
            else if ("UPLOAD_PROGRESS".equals(message1))
            {
                message0 = "Uploading... " + message2;
            }
            else if ("DOWNLOAD_PROGRESS".equals(message1))
            {
                message0 = "Downloading... " + message2;
            }

            MyUtil.post(() => {
                StatusLabel.Text = message0;
            });
        }

        public void end(bool ok)
        {
            site.stopInterface = null;
            this._isStopped = true;

            if (ok)
            {
                site.loadModuleXML();
                site.loadPriceXML();
            }

            // Dialog.Cancel runs inside MyUtil.post, and a failure there is shown in a message box
            // instead of being ignored.
            MyUtil.post(() => {
                try
                {
                    Dialog.Cancel();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            });
        }

        public void StartHttpRequest()
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.DoWork += delegate (object sender, DoWorkEventArgs args)
            {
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
                // The module XML download honours forceRefresh, but the price XML download is
                // always called with true.
                site.downloadModuleXML(forceRefresh);

                // Refresh checks the stop flag only after each download call returns. A stopped
                // run returns false, so end skips the XML reload.
                if (isStoppedProcess())
                {
                    return false;
                }

                // Clears the status text left by the previous download before the next step.
                displayMessage("CLEAR", "", "", null);

                site.downloadPriceXML(true);

                if (isStoppedProcess())
                {
                    return false;
                }

                displayMessage("CLEAR", "", "", null);

                return true;
            }
            catch (Exception e)
            {
                // The error box appears only when displayIOException was set. Either way the
                // failure returns false, and end still closes the dialog.
                if (displayIOException)
                {
                    MyUtil.msgError(LanguageResources.Resources.Refresh,
                            LanguageResources.Resources.An_error_has_occurred_while_downloading_this_file_ + "\n" +
                            LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_ +
                            "\n\n(" + MyUtil.getExceptionMessage(e) + ")", null);
                }

                return false;
            }
        }
    }
}
