/*
 * Shows a confirmation dialog that asks for server-side sync data to be deleted. It uses the same
 * four-digit retype check as the local delete dialog. It deletes nothing itself: OK only stores
 * `MySync.DEV_UP_ID_RESTORE_WITH_DELETE_SYNC` as `DEV_UP_ID` and clears `SYNC_ASK_FOR_DELETE`,
 * leaving the actual work to whichever sync code reads these properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MySyncDeleteServerDialog : UserControl
    {
        private ICustomContentDialog Dialog { get; set; }
        private string RandomStr { get; set; }

        public MySyncDeleteServerDialog()
        {
            InitializeComponent();
            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, DialogMode.None);

            Random rnd = new Random();
            // `rs` is always between 1000 and 9989, so the code the user must type is four digits.
            int rs = 1000 + rnd.Next(8990);
            RandomStr = rs.toString();
            ChaptaTextView.Content = RandomStr;

            OkButton.Click += (s, e) =>
            {
                // A wrong entry shows the expected number and keeps the dialog open; nothing is
                // written.
                if(false==RandomStr.equals(ChaptaEditText.Text)) {
                    MyUtilBase.msgError(LanguageResources.Resources.Please_enter_the_following_characters_ + " " + RandomStr);
                    return;
                }

                long DEV_UP_ID = MySync.DEV_UP_ID_RESTORE_WITH_DELETE_SYNC;
                // The value is stored as a string, like every property in `sysDataDb`.
                AppUtil.sysDataDb.setProperty("DEV_UP_ID", DEV_UP_ID+"");
                // An empty string is written rather than the property being removed.
                AppUtil.sysDataDb.setProperty("SYNC_ASK_FOR_DELETE", "");

                MyUtil.myToast(LanguageResources.Resources.Ok);
                Dialog.Close();
            };

            CancelButton.Click += (s, e) =>
            {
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
