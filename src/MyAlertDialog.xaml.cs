using System.ComponentModel;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Message dialog with a title and an Ok button. Ok closes it and then runs okListener, if
    /// one was given.
    /// </summary>
    public partial class MyAlertDialog : UserControl
    {
        private ICustomContentDialog Dialog;

        public MyAlertDialog() : this(null)
        {
        }

        public MyAlertDialog(BackgroundWorker okListener)
        {
            InitializeComponent();
            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, DialogMode.Ok);
            Dialog.Ok = () =>
            {
                Dialog.Close();
                if (okListener != null)
                {
                    okListener.RunWorkerAsync();
                }
            };
        }

        public void Show()
        {
            Dialog.Show();
        }
    }
}
