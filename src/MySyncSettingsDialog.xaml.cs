/*
 * Edits the automatic sync setting and opens the two data-deletion dialogs. The radio buttons
 * start from the stored `SYNC_AUTO` value. OK writes the choice back and, when sync changes from
 * OFF to ON, sets `SYNC_AUTO_ASK` and opens `MySyncStartDialog`. Close discards radio changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MySyncSettingsDialog : UserControl
    {
        private ICustomContentDialog Dialog { get; set; }

        public MySyncSettingsDialog()
        {
            InitializeComponent();
            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, DialogMode.None);

            String s_auto = AppUtil.sysDataDb.getProperty("SYNC_AUTO", "OFF");
            bool on = false;
            // Only an exact "ON" counts as enabled; a missing or any other value shows as Off.
            if (s_auto.equals("ON")) on = true;
            SyncOnRadioButton.IsChecked = on;
            SyncOffRadioButton.IsChecked = !on;

            CloseBtn.Click += (s, e) =>
            {
                Dialog.Close();
            };
            DeleteLocalDataButton.Click += (s, e) =>
            {
                // The delete dialog is shown first and this settings dialog is closed; the delete
                // dialog does not reopen it.
                MySyncDeleteLocalDialog diLoc = new MySyncDeleteLocalDialog();
                diLoc.show();
                Dialog.Close();
            };
            DeleteServerDataButton.Click += (s, e) =>
            {
                MySyncDeleteServerDialog siSer = new MySyncDeleteServerDialog();
                siSer.show();
                Dialog.Close();
            };
            OkButton.Click += (s, e) =>
            {
                // The old value must be read before the write below, or the OFF-to-ON check could
                // never pass.
                String bef_sync = AppUtil.sysDataDb.getProperty("SYNC_AUTO", "OFF");
                String str;
                if (SyncOnRadioButton.IsChecked.Value) str = "ON";
                else str = "OFF";
                AppUtil.sysDataDb.setProperty("SYNC_AUTO", str);

                // The start dialog opens only when the stored value was exactly "OFF" and On is
                // now chosen. Re-saving ON, or switching ON to OFF, only updates `SYNC_AUTO`.
                if (bef_sync.equals("OFF"))
                {
                    if (SyncOnRadioButton.IsChecked.Value)
                    {
                        AppUtil.sysDataDb.setProperty("SYNC_AUTO_ASK", "YES");
                        MySyncStartDialog d = new MySyncStartDialog(false);
                        d.show();
                    }
                }

                Dialog.Close();
            };
        }
        public void show()
        {
            MyUtil.post(() =>
            {
                Dialog.Show();
            });
        }


    }
}
