/*
 * Asks the user how to start a cloud sync. It shows local and cloud row counts for four tables,
 * and offers to keep local data, delete it, or keep it and force a full download. Counts are read
 * from two maps whose keys combine a language-version prefix with a table suffix. Deleting
 * requires typing a random four-digit code that appears only while that option is selected.
 * Confirming records the choice in sysDataDb properties, turns off the future delete prompt,
 * starts the sync and closes the dialog.
 */
using LanguageResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Technewlogic.WpfDialogManagement.Contracts;


namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MySyncAskStartDialog.xaml
    /// </summary>
    public partial class MySyncAskStartDialog : UserControl
    {
        /// <summary>
        /// Created in the constructor, so show can be called directly after construction.
        /// </summary>
        ICustomContentDialog Dialog { get; set; }

        /// <summary>
        /// The confirmation code the user must type before local data is deleted.
        /// </summary>
        String RandomStr;

        public MySyncAskStartDialog()
        {
            InitializeComponent();
        }

        public MySyncAskStartDialog(MyHashMap<String, int> syncCountMap, MyHashMap<String, int> localCountMap)
        {
            InitializeComponent();

            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

            String str = "";
            String languageCode;

            // Chooses the key prefix from the active language version flags; ENHU_ is used when no
            // other flag is set.
            if (AppConstants.isENRU_VERSION)
            {
                languageCode = "ENRU_";
            }
            else if (AppConstants.isENDE_VERSION)
            {
                languageCode = "ENDE_";
            }
            else if (AppConstants.isENSK_VERSION)
            {
                languageCode = "ENSK_";
            }
            else if (AppConstants.isDEHU_VERSION)
            {
                languageCode = "DEHU_";
            }
            else
            {
                languageCode = "ENHU_";
            }

            str += MyUtil.fordit("Locally stored data") + ": ";

            // Keys are prefix plus table suffix, for example "ENDE_" + "LW" gives "ENDE_LW";
            // tables 1 to 4 use the LW, LC, LCD and LST suffixes.
            str += "\n- " + MyUtil.fordit("Table") + " 1.: " + getCount(localCountMap, languageCode + "LW") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 2.: " + getCount(localCountMap, languageCode + "LC") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 3.: " + getCount(localCountMap, languageCode + "LCD") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 4.: " + getCount(localCountMap, languageCode + "LST") + " " + MyUtil.fordit("row(s)");

            str += "\n";
            str += "\n" + MyUtil.fordit("Synchronized data stored in the cloud") + ":";

            str += "\n- " + MyUtil.fordit("Table") + " 1.: " + getCount(syncCountMap, languageCode + "LW") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 2.: " + getCount(syncCountMap, languageCode + "LC") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 3.: " + getCount(syncCountMap, languageCode + "LCD") + " " + MyUtil.fordit("row(s)");
            str += "\n- " + MyUtil.fordit("Table") + " 4.: " + getCount(syncCountMap, languageCode + "LST") + " " + MyUtil.fordit("row(s)");



            syncInfoTextView.Text = str;

            Random rnd = new Random();
            // Next(8990) returns 0 to 8989, so the code ranges from 1000 to 9989 and always has
            // four digits.
            int num = 1000 + rnd.Next(8990);
            RandomStr = num.toString();
            chapta2TextView.Text = RandomStr;
            // The confirmation controls start hidden because the preserve option is checked by
            // default.
            chapta1TextView.Visibility = Visibility.Hidden;
            chapta2TextView.Visibility = Visibility.Hidden;
            chaptaEditText.Visibility = Visibility.Hidden;

            preserveLocalRadioButton.Content = MyUtil.fordit("Preserve all locally stored data") + " (" + MyUtil.fordit("It may cause data duplication") + ")";
            preserveLocalRadioButton.IsChecked = true;

            syncWithDownloadLocalRadioButton.Content = MyUtil.fordit("Preserve all locally stored data") + ". " + MyUtil.fordit("Refresh locally stored data") + ". (" + MyUtil.fordit("It may cause data duplication") + ")";

            CancelButton.Click += (s, e) =>
            {
                Dialog.Close();

            };


            OkButton.Click += (s, e) =>
            {
                // The options are checked in this order, and only the first checked one acts.
                if (deleteLocalRadioButton.IsChecked.Value)
                {
                    // The typed text must match the code exactly, with no trimming; on a mismatch,
                    // nothing is saved or synced and the dialog stays open.
                    if (!RandomStr.equals(chaptaEditText.Text))
                    {
                        MyUtilBase.msgError(LanguageResources.Resources.Please_enter_the_following_characters_ + " " + RandomStr);
                        return;
                    }

                    MySyncTables syncTables = new MySyncTables();
                    syncTables.deleteLocalData(true);


                }
                else if (preserveLocalRadioButton.IsChecked.Value)
                {
                    //Nothing
                }
                else if (syncWithDownloadLocalRadioButton.IsChecked.Value)
                {
                    // Stores the restore-with-full-download identifier as a string property, which
                    // the sync reads in place of the usual value.
                    long id = MySync.DEV_UP_ID_RESTORE_WITH_NO_UPLOAD_FULL_DOWNLOAD; AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + id);
                }


                // Written for every accepted choice, so the sync no longer asks about deleting
                // local data.
                AppUtil.sysDataDb.setProperty("SYNC_ASK_FOR_DELETE", "NOT_ASK");



                // The sync starts before the dialog is closed; the close is posted so it runs as a
                // separate dispatched action.
                MySyncDisplayThread.startSync(false);

                MyUtil.post(() =>
                {
                    Dialog.Close();
                });

            };

            // Only the delete option shows the confirmation code and its input box; the other two
            // options hide them again.
            deleteLocalRadioButton.Checked += (s, e) =>
            {
                chapta1TextView.Visibility = Visibility.Visible;
                chapta2TextView.Visibility = Visibility.Visible;
                chaptaEditText.Visibility = Visibility.Visible;

            };
            preserveLocalRadioButton.Checked += (s, e) =>
            {
                chapta1TextView.Visibility = Visibility.Hidden;
                chapta2TextView.Visibility = Visibility.Hidden;
                chaptaEditText.Visibility = Visibility.Hidden;
            };
            syncWithDownloadLocalRadioButton.Checked += (s, e) =>
            {
                chapta1TextView.Visibility = Visibility.Hidden;
                chapta2TextView.Visibility = Visibility.Hidden;
                chaptaEditText.Visibility = Visibility.Hidden;

            };



        }

        /// <summary>
        /// Returns 0 for a table missing from the map, so the summary always shows a number.
        /// </summary>
        private int getCount(MyHashMap<String, int> countMap, String code)
        {
            int count = 0;
            if (countMap.ContainsKey(code))
            {
                count = countMap[code];
            }
            return count;
        }

        /// <summary>
        /// Posts Show through MyUtil.post instead of calling it directly.
        /// </summary>
        public void show()
        {
            MyUtil.post(() =>
            {
                this.Dialog.Show();

            });
        }
    }
}
