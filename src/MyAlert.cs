using System;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement;

namespace TormeNia.Main
{
    /// <summary>
    /// A list of buttons under a title, in the manner of Android's AlertDialog.Builder. A click
    /// closes the dialog and then runs the button's action.
    /// </summary>
    public class MyAlert
    {
        private MyGeneralChooserPanel panel = new MyGeneralChooserPanel();

        public MyAlert(string title)
        {
            panel.Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(panel, DialogMode.None);
            panel.TitleLbl.Text = title;
        }

        private Button newButton(string text)
        {
            Button button = new Button();
            button.Style = (Style)AppUtil.bibleDiscovery.FindResource("LearnButton");
            button.Content = text;
            button.Click += (s, e) => { panel.Dialog.Close(); };
            panel.ButtonPanel.Children.Add(button);
            return button;
        }

        public void addButton(string text, Action onClick)
        {
            newButton(text).Click += (s, e) => { onClick(); };
        }

        public void addCancelButton()
        {
            newButton(LanguageResources.Resources.Cancel);
        }

        public void show()
        {
            panel.Dialog.Show();
        }
    }
}
