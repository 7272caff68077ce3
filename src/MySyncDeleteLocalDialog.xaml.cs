/*
 * Shows a confirmation dialog that wipes the locally synced data. The user must retype a random
 * four-digit number before OK does anything. After that it empties every sync table and
 * `sync_deleted`, resets the stored `DEV_UP_ID` upload marker to 0, and refreshes the main page
 * and learn panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MySyncDeleteLocalDialog : UserControl
    {
        private ICustomContentDialog Dialog { get; set; }
        private string RandomStr { get; set; }

        public MySyncDeleteLocalDialog()
        {
            InitializeComponent();
            // The dialog wraps this control with `DialogMode.None`, so the OK and Cancel buttons
            // below are the only ways this code closes it.
            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, DialogMode.None);

            Random rnd = new Random();
            // `Next(8990)` returns 0 to 8989, so `rs` is always four digits from 1000 to 9989; for
            // example, 3821 gives 4821.
            int rs = 1000 + rnd.Next(8990);
            RandomStr = rs.toString();
            ChaptaTextView.Content = RandomStr;

            OkButton.Click += (s, e) =>
            {
                // On a mismatch the error repeats the number and returns before `Dialog.Close()`,
                // so the dialog stays open for another try.
                if(false==RandomStr.equals(ChaptaEditText.Text)) {
                    MyUtilBase.msgError(LanguageResources.Resources.Please_enter_the_following_characters_ + " " + RandomStr);
                    return;
                }


                // Each sync table entry has its own `db`. `sync_deleted` is cleared on each
                // entry's database, so each database that holds a sync table also loses its
                // pending delete records.
                MyVector sv = new MySyncTables().syncTableV;
                for (int i=0; i < sv.Count; i++)
                {
                    MySyncTable st = (MySyncTable)sv[i];
                    String sql = "DELETE FROM "+st.table;
                    st.db.execSQL(sql);
                    sql = "DELETE FROM sync_deleted";
                    st.db.execSQL(sql);
                }

                long DEV_UP_ID = MyUtilBase.stringToLong(AppUtil.sysDataDb.getProperty("DEV_UP_ID", "0"));
                // The property is written back only when it is positive. A stored "57" becomes
                // "0", while 0 or a negative value is left untouched.
                if (DEV_UP_ID > 0)
                {
                    DEV_UP_ID = 0;
                    AppUtil.sysDataDb.setProperty("DEV_UP_ID", DEV_UP_ID + "");
                }
                MyUtil.myToast(LanguageResources.Resources.Ok);
                MyUtil.post(() =>
                {
                    try
                    {
                        // `mustRefresh` is set before `handleNeedRefresh` runs, so that call sees
                        // the flag. Any exception in this chain is reported through `msgError`.
                        AppUIUtil.myLearnPlayPanel.mustRefresh = true;
                        MyPageSwitcher.BackToMainPage();
                        AppUtil.mainPageInstance.loadMainPanel();
                        AppUIUtil.myLearnPlayPanel.handleNeedRefresh();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                });
                Dialog.Close();
            };

            CancelButton.Click += (s, e) =>
            {
                Dialog.Close();
            };
        }


        public void show()
        {
            // The dialog is shown through `MyUtil.post` rather than directly from the caller.
            MyUtil.post(() =>
            {
                Dialog.Show();
            });
        }
    }
}
