/*
 * Shows a form for creating a custom word-list category, or for renaming and re-describing an
 * existing one, and saves it through AppUtil.sysDataDb. The constructor stores the optional
 * background worker and existing category code, wires the button handlers, and fills the form
 * through loadForm. showDialog then wraps the control in a dialog, which the handlers close. On
 * save, a new category gets the next free "CODE<n>" code, and the worker, if one was given, is
 * started with the saved name and code.
 */
using LanguageResources;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MySearchNewCategoryDialog.xaml
    /// </summary>
    public partial class MySearchNewCategoryDialog : UserControl
    {
        /// <summary>
        /// Assigned only inside showDialog's posted callback; every button handler closes the
        /// dialog through it.
        /// </summary>
        public ICustomContentDialog Dialog { get; set; }

        /// <summary>
        /// Optional worker that is started after a successful save, receiving the category name and
        /// code.
        /// </summary>
        private BackgroundWorker OkRunnable { get; set; }

        /// <summary>
        /// Null or empty means a new category is being created; otherwise it is the code of the
        /// category being edited.
        /// </summary>
        private string OldCategoryCode { get; set; }

        public MySearchNewCategoryDialog()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Handlers are wired before loadForm runs, and loadForm reads OldCategoryCode, so both
        /// fields must be assigned first.
        /// </summary>
        public MySearchNewCategoryDialog(BackgroundWorker okRunnable, string old_category_code)
        {
            InitializeComponent();
            this.OkRunnable = okRunnable;
            this.OldCategoryCode = old_category_code;

            CancelButton.Click += (s, a) =>
            {

                Dialog.Close();

            };
            CloseBtn.Click += (s, a) =>
            {
                Dialog.Close();
            };
            // Saving stops with an error message if the name is empty, so nothing is written and
            // the dialog stays open.
            NewCategoryButton.Click += (s, a) =>
            {

                String name = NewCategoryNameEditText.Text;
                if (MyUtilBase.isEmpty(name))
                {
                    MyUtilBase.msgError(LanguageResources.Resources.You_must_fill_in_this_field_ + " (" + LanguageResources.Resources.Name + ")");
                    return;
                }

                String desc = NewCategoryDescEditText.Text;
                String category_code;
                // A new code is one more than the highest numeric suffix among existing custom
                // codes that start with "CODE". For example, CODE3 and CODE7 give CODE8, and no
                // matches give CODE1.
                if (MyUtilBase.isEmpty(OldCategoryCode))
                {
                    String code = "CODE";
                    int max_id = 0;
                    MyDataStore category_store = AppUtil.sysDataDb.getLearnCategories("CUSTOM", null);

                    for (int r = 0; r < category_store.getRowCount(); r++)
                    {
                        String _category_code = category_store.getStringValueAt(r, "category_code");
                        if (_category_code.startsWith(code))
                        {
                            // Skips the four characters of the "CODE" prefix so only the numeric
                            // suffix is parsed.
                            int id_num = MyUtilBase.stringToInt(_category_code.substring(4));
                            if (id_num > max_id)
                            {
                                max_id = id_num;
                            }
                        }
                    }
                    max_id++;

                    category_code = code + max_id;
                }
                else
                {
                    category_code = OldCategoryCode;
                }

                // The same update call serves both creation and editing; only category_code
                // differs.
                AppUtil.sysDataDb.updateLearnCategoryName(MyLearnProperties.CUSTOM, category_code, name, desc);

                // The worker runs asynchronously, so its completion may come after this dialog has
                // closed.
                if (this.OkRunnable != null)
                {
                    SearchResultListItemClass.BackgroundWorkerArgument arguments = new SearchResultListItemClass.BackgroundWorkerArgument();
                    arguments.Name = name;
                    arguments.CategoryCode = category_code;
                    OkRunnable.RunWorkerAsync(arguments);
                }
                Dialog.Close();

            };
            this.loadForm();
            successful = true;
        }

        private bool successful = false;

        public void showDialog()
        {

            // Creation and display are posted rather than run directly, so Dialog is set only once
            // the posted action executes.
            MyUtil.post(() =>
            {

                Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);
                Dialog.Show();

            });

        }

        public void loadForm()
        {
            Title.Content = LanguageResources.Resources.New_word_list_category;
            NewCategoryButton.Content = LanguageResources.Resources.New_category;

            // A new category's name defaults to a date string built from the current time.
            NewCategoryNameEditText.Text = MyUtilBase.getInstallDateString((Date)DateTime.Now);

            if (!MyUtilBase.isEmpty(OldCategoryCode))
            {
                NewCategoryButton.Content = LanguageResources.Resources.Modify;
                Title.Content = LanguageResources.Resources.Modify_word_list_category;

                MyDataStore store = AppUtil.sysDataDb.getLearnCategories("CUSTOM", OldCategoryCode);
                // If no stored row matches the code, the date-based default name and an empty
                // description stay in the form.
                if (store != null && store.getRowCount() > 0)
                {
                    NewCategoryNameEditText.Text = store.getStringValueAt(0, "name");
                    NewCategoryDescEditText.Text = store.getStringValueAt(0, "description");

                }
            }


        }
    }
}
