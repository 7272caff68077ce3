/*
 * A dialog content control whose close button confirms the hosting dialog, and whose checkbox
 * saves "YES" or "NO" to the system data store under the property name passed in.
 */
namespace TormeNia.Main
{
    using System.Windows;
    using System.Windows.Controls;
    using TormeNia;
    using Technewlogic.WpfDialogManagement;
    using Technewlogic.WpfDialogManagement.Contracts;

    public partial class QuickInformationPage : UserControl
    {

         /// <summary>
         /// Must be set before CloseBtn is clicked, because the click handler calls Ok on it.
         /// </summary>
         public ICustomContentDialog Dialog { get; set; }

        public QuickInformationPage(string propertyStr)
        {
            InitializeComponent();

            {

                CloseBtn.Click += (s, e) =>
                {
                    Dialog.Ok();
                };

                // Each toggle writes a value right away, so unchecking stores "NO" rather than
                // leaving the property unchanged.
                askCheckBox.Checked += (s, e) =>
                {
                    AppUtil.sysDataDb.setProperty( propertyStr,"YES");
                };

                askCheckBox.Unchecked += (s, e) =>
                {
                    AppUtil.sysDataDb.setProperty(propertyStr, "NO");
                };

             }

         
         }

    }
}
