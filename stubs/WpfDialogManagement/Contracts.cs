// Stand-in for the Technewlogic.WpfDialogManagement library (not to be had here): the dialog
// interfaces of its Contracts namespace, with only the members the program uses.
using System;

namespace Technewlogic.WpfDialogManagement.Contracts
{
    public interface IDialog
    {
        Action Ok { get; set; }
        Action Cancel { get; set; }
        Action Yes { get; set; }
        Action No { get; set; }
        string YesText { get; set; }
        string NoText { get; set; }
        void Show();
        void Close();
    }

    public interface IMessageDialog : IDialog
    {
    }

    public interface ICustomContentDialog : IDialog
    {
    }
}
