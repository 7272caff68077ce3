/*
 * Shows a progress dialog while an Action runs on a BackgroundWorker, then runs an optional
 * completion or cancel callback. showDialog creates the dialog through the main dialog manager and
 * starts the worker, both inside one MyUtil.post call. Normal completion goes through closeDialog,
 * which queues okRunnable and closes the dialog. The cancelled flag connects the Cancel button and
 * the completion handler, so at most one of okRunnable and stoppedRunnable runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MyProgressDialog : UserControl
    {
        private ICustomContentDialog Dialog { get; set; }

        private Action runRunnable;
        private Action okRunnable;
        private Action stoppedRunnable;
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Set once by the Cancel button. It blocks repeat clicks and makes the worker's completion
        /// skip closeDialog.
        /// </summary>
        private bool cancelled;

        public MyProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No cancel button and no completion or stop callbacks; only runRunnable runs.
        /// </summary>
        public MyProgressDialog(Action runRunnable) : this(false, runRunnable, null, null)
        {
        }

        /// <summary>
        /// stoppedRunnable is called when the user cancels.
        /// </summary>
        public MyProgressDialog(bool withCancelButton, Action runRunnable, Action okRunnable, Action stoppedRunnable)
        {
            InitializeComponent();

            this.runRunnable = runRunnable;
            this.okRunnable = okRunnable;
            this.stoppedRunnable = stoppedRunnable;

            if (withCancelButton)
            {
                // Cancel does not stop the worker; runRunnable keeps running while the dialog
                // closes and stoppedRunnable runs instead of okRunnable.
                CancelButton.Click += (object s, RoutedEventArgs e) => {
                    if (cancelled)
                    {
                        return;
                    }
                    cancelled = true;
                    // The dialog closes before stoppedRunnable runs, and an exception from that
                    // callback is reported, not rethrown.
                    Dialog.Close();
                    try
                    {
                        if (this.stoppedRunnable != null)
                        {
                            this.stoppedRunnable();
                        }
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                };
            }
            else
            {
                // Hidden keeps the button's layout space, unlike Collapsed.
                CancelButton.Visibility = Visibility.Hidden;
            }

            StatusLabel.Content = "";
        }

        public void showDialog(String title)
        {
            Title.Content = title;
            showDialog();
        }

        public void showDialog()
        {
            // Dialog is assigned only inside this posted action, so Cancel and closeDialog expect
            // showDialog to have run first.
            MyUtil.post(() => {
                 Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(
                    this,
                    Technewlogic.WpfDialogManagement.DialogMode.None);

                Dialog.Show();

                backgroundWorker = new BackgroundWorker();

                backgroundWorker.DoWork += delegate (object s, DoWorkEventArgs e)
                {
                    runRunnable();
                };

                backgroundWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e)
                {
                    // closeDialog runs okRunnable after normal completion; a cancelled dialog is
                    // already closed.
                    if (cancelled)
                    {
                        return;
                    }
                    // When runRunnable throws, the dialog closes, the error is reported, and
                    // okRunnable does not run.
                    if (e.Error != null)
                    {
                        Dialog.Close();
                        MyUtil.msgError(e.Error);
                        return;
                    }
                    closeDialog();
                };

                backgroundWorker.RunWorkerAsync();
            });
        }

        /// <summary>
        /// Public and not guarded by cancelled. It queues okRunnable through MyUtil.post but calls
        /// Dialog.Close directly, outside the posted action. An exception from okRunnable is
        /// reported by MyUtil.msgError.
        /// </summary>
        public void closeDialog()
        {
            MyUtil.post(() => {
                try
                {
                    if (okRunnable != null)
                    {
                        okRunnable();
                    }
                }
                catch (Exception ex)
                {
                    MyUtil.msgError(ex);
                }
            });

            Dialog.Close();
        }
    }
}
