// Stand-in for the Technewlogic.WpfDialogManagement library (not to be had here): the dialog that
// DialogManager creates, shown as a dimmed layer over the parent with the buttons of its DialogMode;
// each button runs its action and closes the dialog.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Technewlogic.WpfDialogManagement.Contracts;

namespace Technewlogic.WpfDialogManagement.DialogProviders
{
    public class OverlayDialog : IMessageDialog, ICustomContentDialog
    {
        private readonly DialogManager manager;
        private readonly object content;
        private readonly string caption;
        private readonly DialogMode mode;
        private Grid layer;
        private ContentControl body;

        public Action Ok { get; set; }
        public Action Cancel { get; set; }
        public Action Yes { get; set; }
        public Action No { get; set; }
        public string YesText { get; set; }
        public string NoText { get; set; }

        internal OverlayDialog(DialogManager manager, object content, string caption, DialogMode mode)
        {
            this.manager = manager;
            this.content = content;
            this.caption = caption;
            this.mode = mode;
        }

        public void Show()
        {
            manager.Dispatcher.Invoke(new Action(() =>
            {
                if (layer != null)
                {
                    return;
                }
                StackPanel box = new StackPanel { Margin = new Thickness(15) };
                if (!string.IsNullOrEmpty(caption))
                {
                    box.Children.Add(new TextBlock { Text = caption, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) });
                }
                object shown = content is string ? new TextBlock { Text = (string)content, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 } : content;
                body = new ContentControl { Content = shown };
                box.Children.Add(body);
                StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                if (mode == DialogMode.Ok)
                {
                    addButton(buttons, "OK", () => run(Ok));
                }
                else if (mode == DialogMode.YesNo || mode == DialogMode.Confirmation)
                {
                    addButton(buttons, YesText ?? "Yes", () => run(Yes));
                    addButton(buttons, NoText ?? "No", () => run(No));
                }
                if (buttons.Children.Count > 0)
                {
                    box.Children.Add(buttons);
                }
                layer = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
                layer.Children.Add(new Border
                {
                    Child = box,
                    Background = SystemColors.WindowBrush,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                });
                manager.addLayer(layer);
            }));
        }

        public void Close()
        {
            manager.Dispatcher.Invoke(new Action(() =>
            {
                if (layer == null)
                {
                    return;
                }
                manager.removeLayer(layer);
                // The content is released, so that the dialog can be shown again.
                body.Content = null;
                layer = null;
            }));
        }

        private void addButton(Panel buttons, string text, Action click)
        {
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(5, 10, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += (s, e) => click();
            buttons.Children.Add(button);
        }

        // A button runs its action, if it has one, and then closes the dialog (a second Close of
        // an action that closes it itself does nothing).
        private void run(Action action)
        {
            if (action != null)
            {
                action();
            }
            Close();
        }
    }
}
