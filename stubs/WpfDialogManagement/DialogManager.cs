// Stand-in for the Technewlogic.WpfDialogManagement library (not to be had here): DialogManager and
// DialogMode, as the program calls them. Dialogs are laid over the parent's content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Technewlogic.WpfDialogManagement.Contracts;
using Technewlogic.WpfDialogManagement.DialogProviders;

namespace Technewlogic.WpfDialogManagement
{
    public enum DialogMode { None, Ok, YesNo, Confirmation }

    public class DialogManager
    {
        private readonly ContentControl parent;
        private readonly Dispatcher dispatcher;
        private Grid host;

        public DialogManager(ContentControl parent, Dispatcher dispatcher)
        {
            this.parent = parent;
            this.dispatcher = dispatcher;
        }

        public IMessageDialog CreateMessageDialog(string message, DialogMode dialogMode)
        {
            return new OverlayDialog(this, message, null, dialogMode);
        }

        public IMessageDialog CreateMessageDialog(string message, string caption, DialogMode dialogMode)
        {
            return new OverlayDialog(this, message, caption, dialogMode);
        }

        public ICustomContentDialog CreateCustomContentDialog(object content)
        {
            return new OverlayDialog(this, content, null, DialogMode.None);
        }

        public ICustomContentDialog CreateCustomContentDialog(object content, DialogMode dialogMode)
        {
            return new OverlayDialog(this, content, null, dialogMode);
        }

        public ICustomContentDialog CreateCustomContentDialog(object content, string caption, DialogMode dialogMode)
        {
            return new OverlayDialog(this, content, caption, dialogMode);
        }

        internal Dispatcher Dispatcher { get { return dispatcher; } }

        // The parent's content is moved into a grid once, so that dialog layers can lie on top of it.
        internal void addLayer(UIElement layer)
        {
            if (host == null)
            {
                object content = parent.Content;
                host = new Grid();
                parent.Content = host;
                if (content != null)
                {
                    host.Children.Add((UIElement)content);
                }
            }
            host.Children.Add(layer);
        }

        internal void removeLayer(UIElement layer)
        {
            host.Children.Remove(layer);
        }
    }
}
