using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// First dialog of a category: shows its known and checked word counts and lets the user
    /// choose learning (Dialog.Ok) or checking (Dialog.No).
    /// </summary>
    public partial class MyLearnStartPage : UserControl
    {
        public int wordKnown;
        public int wordChecked;

        public MyLearnStartPage(string moduleCode, string categoryCode, string categoryName)
        {
            InitializeComponent();

            CloseBtn.Click += (s, a) => { Dialog.Close(); };
            LearnBtn.Click += (s, a) => { Dialog.Ok(); };
            CheckBtn.Click += (s, a) => { Dialog.No(); };

            if ("CUSTOM".equals(moduleCode))
            {
                CategoryNameLbl.Content = LanguageResources.Resources.Own + " / " + categoryName;
            }
            else
            {
                CategoryNameLbl.Content = moduleCode + " / " + categoryName;
            }

            // The same counts as MyLearnUtil.recalculateCategories keeps for a category: known
            // words (unknown ones left out) and checked words (unchecked ones left out).
            wordKnown = AppUtil.sysDataDb.getLearnWordCount(moduleCode, categoryCode, null, null, true, true, true, false, true, true, -1, -1, true, true);
            wordChecked = AppUtil.sysDataDb.getLearnWordCount(moduleCode, categoryCode, null, null, true, true, true, true, true, false, -1, -1, true, true);
            WordKnownLbl.Content = LanguageResources.Resources.Known_words + ": " + wordKnown;
            WordCheckedLbl.Content = LanguageResources.Resources.Checked_words + ": " + wordChecked;
        }

        public CategoryListItem CategoryListItem { get; set; }

        /// <summary>
        /// Must be set before any button is clicked; the caller maps Ok to learning and No to
        /// checking.
        /// </summary>
        public ICustomContentDialog Dialog { get; set; }
    }
}
