/*
 * Lets the user start a sync now and set two stored preferences, SYNC_AUTO and SYNC_AUTO_ASK in
 * AppUtil.sysDataDb. The constructor loads both into checkboxes. Both buttons save them back
 * through mainClickCommand, and OK also closes the dialog and starts a sync.
 */
namespace TormeNia.Main
{
    public partial class MySyncStartDialog
    {
        private Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog { get; set; }

        public MySyncStartDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When withAsk is false the ask checkbox is hidden, but its stored value is still loaded
        /// and saved on either button.
        /// </summary>
        public MySyncStartDialog(bool withAsk)
        {
            InitializeComponent();

            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this);

            string strSyncAuto = AppUtil.sysDataDb.getProperty("SYNC_AUTO", "OFF");

            bool bSyncAuto = false;

            // Only the exact string "ON" turns auto sync on; any other stored value, including the
            // "OFF" default, leaves it off.
            if ("ON".equals(strSyncAuto))
            {
                bSyncAuto = true;
            }

            SyncOnCheckBox.IsChecked = bSyncAuto;

            // When auto sync is already on, its checkbox is hidden but stays checked, so saving
            // writes "ON" again.
            if (bSyncAuto)
            {
                SyncOnCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            }

            string strAutoAsk = AppUtil.sysDataDb.getProperty("SYNC_AUTO_ASK", "YES");

            if ("YES".equals(strAutoAsk))
            {
                SyncAutoAskCheckBox.IsChecked = true;
            }
            else
            {
                SyncAutoAskCheckBox.IsChecked = false;
            }

            // Writes the value just read straight back, so a missing key is stored as the "YES"
            // default as soon as the dialog is built.
            AppUtil.sysDataDb.setProperty("SYNC_AUTO_ASK", strAutoAsk);

            if (!withAsk)
            {
                SyncAutoAskCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            }

            CancelButton.Click += (s, e) => {
                mainClickCommand();

                Dialog.Close();
            };

            // Settings are saved first. The close is handed to MyUtil.post, while startSync(false)
            // is called directly within this click.
            OkButton.Click += (s, e) => {
                mainClickCommand();

                MyUtil.post(() => {
                    Dialog.Close();
                });

                MySyncDisplayThread.startSync(false);
            };
        }

        private void mainClickCommand()
        {
            string strAuto;

            if (SyncOnCheckBox.IsChecked.Value)
            {
                strAuto = "ON";
            }
            else
            {
                strAuto = "OFF";
            }

            AppUtil.sysDataDb.setProperty("SYNC_AUTO", strAuto);

            string strSyncAutoAsk;

            if (SyncAutoAskCheckBox.IsChecked.Value)
            {
                strSyncAutoAsk = "YES";
            }
            else
            {
                strSyncAutoAsk = "NO";
            }

            AppUtil.sysDataDb.setProperty("SYNC_AUTO_ASK", strSyncAutoAsk);
        }

        public void show()
        {
            MyUtil.post(() => { Dialog.Show();});
        }
    }
}
