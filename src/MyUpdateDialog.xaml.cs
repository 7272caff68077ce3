/*
 * Offers an available update by showing the current and new version and an HTML description; on OK
 * it downloads the file at the given URL into a fixed folder under the user profile.
 * StartUpdateProcess clears that folder on a BackgroundWorker and begins an asynchronous download.
 * The download's ProgressChanged and Completed handlers update the label and finish up. A
 * successful download is started and the application shut down, while an error or cancellation
 * deletes the folder and closes the dialog. Cancel stops a running download through the shared
 * webClient field.
 */
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MyUpdateDialog
    {
        private ICustomContentDialog Dialog { get; set; }
        private System.Net.WebClient webClient;
        string FileName { get; set; }
        System.Uri FileUri { get; set; }
        string TempPath { get; set; }

        public MyUpdateDialog()
        {
            InitializeComponent();
        }

        public MyUpdateDialog(
            string text,
            string url,
            string currentVersion,
            string newVersion)
        {
            InitializeComponent();

            ProcessLabel.Visibility = System.Windows.Visibility.Collapsed;
            ProcessProgressbar.Visibility = System.Windows.Visibility.Collapsed;

            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this);

            VersionName.Content = currentVersion + " -> " + newVersion;

            MyDocument.fromHtml(text, Description);

            ProcessLabel.Content = "";

            FileUri = new System.Uri(url);

            // FileName keeps only the last path segment, e.g. an AbsolutePath of "/a/b/setup.exe"
            // gives "setup.exe"; the file is saved and later started under this name.
            FileName = FileUri.AbsolutePath;

            int n = FileName.LastIndexOf("/");

            if (n != -1)
            {
                FileName = FileName.substring(n + 1);
            }

            TempPath =
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile) +
                File.separator +
                "EnglishWordLearningUpdater";

            OkButton.Click +=
                (s, e) => {
                    ProcessLabel.Visibility = System.Windows.Visibility.Visible;
                    ProcessProgressbar.Visibility = System.Windows.Visibility.Visible;

                    // OK stays disabled until Completed re-enables it, so a second click cannot
                    // start another download meanwhile.
                    OkButton.IsEnabled = false;

                    StartUpdateProcess();
                };

            CancelButton.Click +=
                (s, e) => {
                    CancelEvent();
                };
        }

        public void Show() {
            Dialog.Show();
        }

        private void CancelEvent()
        {
            ProcessLabel.Visibility = System.Windows.Visibility.Collapsed;
            ProcessProgressbar.Visibility = System.Windows.Visibility.Collapsed;

            // webClient is set only once DownloadFile has run, so before OK it is null and only
            // the dialog is closed.
            if(webClient != null)
            {
                webClient.CancelAsync();
            }

            Dialog.Close();
        }

        private void StartUpdateProcess() {
            var bw = new System.ComponentModel.BackgroundWorker();

            bw.DoWork +=
            (s, e) => {

                // Removes any earlier download; the empty catch covers the case where the folder
                // does not exist yet, since Directory.Delete throws then.
                try {
                    System.IO.Directory.Delete(TempPath, true);
                }
                catch { }

                System.IO.Directory.CreateDirectory(TempPath);

                DownloadFile();
            };

            bw.RunWorkerAsync();
        }

        void DownloadFile()
        {
            // The client is kept in the webClient field so CancelEvent can reach it.
            using (var Client = webClient = new MyWebClient(10000))
            {
                webClient.DownloadFileCompleted +=
                    new System.ComponentModel.AsyncCompletedEventHandler(Completed);

                webClient.DownloadProgressChanged += ProgressChanged;

                try
                {
                    webClient.DownloadFileAsync(FileUri, TempPath + File.separator + FileName);
                }
                catch(System.Exception e)
                {
                    System.Windows.MessageBox.Show(e.Message);
                }
            }
        }

        void ProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // Byte counts are shown in megabytes with two decimals, e.g. 1572864 bytes gives
            // "1.50".
            string str = string.Format("{0} MB's / {1} MB's",
                    (e.BytesReceived / 1024d / 1024d).ToString("0.00"),
                    (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"));

            MyUtil.post(() => {
                    ProcessLabel.Content = "Downloading... " + str + " (" + e.ProgressPercentage + " %)";
                }
            );
        }

        void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            MyUtil.post(() => { 
                // Hidden rather than Collapsed keeps the bar's layout space; OK is re-enabled in
                // every outcome.
                ProcessProgressbar.Visibility = System.Windows.Visibility.Hidden;
                OkButton.IsEnabled = true;
            });

            if (e.Cancelled || e.Error != null)
            {
                MyUtil.post(
                    () => {
                        System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(TempPath);

                        if (directory.Exists)
                        {
                            directory.Delete(true);
                        }

                        // A cancelled download closes without a message; only a real error is
                        // shown to the user.
                        if (!e.Cancelled)
                        {
                            System.Windows.MessageBox.Show(e.Error.Message);
                        }

                        Dialog.Close();
                    }
                );

                return;
            }

            MyUtil.post(()=> {
                // Starts the downloaded file and then ends this application.
                System.Diagnostics.Process.Start(TempPath + File.separator + FileName);
                System.Windows.Application.Current.Shutdown();
            });
        }
    }
}
