/*
 * Shows a prompt for users who already bought a product, with a localized title, button texts and
 * an HTML-rendered explanation. Cancel closes it. The register button closes it and starts a quick
 * registration, handing over a worker that reloads the main panel afterwards.
 */
using System;
using System.Windows;
using MahApps.Metro;
using LanguageResources;
using System.Windows.Threading;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;
using TormeNia.Main;
using System.ComponentModel;


namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MyPayDownloadRegisteredDialog.xaml
    /// </summary>
    public partial class MyPayDownloadRegisteredDialog : UserControl
    {
        /// <summary>
        /// Designer-only constructor: Dialog stays unset here, so show() needs the two-argument
        /// constructor.
        /// </summary>
        public MyPayDownloadRegisteredDialog()
        {
            InitializeComponent();
        }

        ICustomContentDialog Dialog;
        Action DownloadRunnable;
        MyModulePrice ModulePrice { get; set; }

        public MyPayDownloadRegisteredDialog(MyModulePrice modulePrice, Action downloadRunnable)
        {
            InitializeComponent();

            this.ModulePrice = modulePrice;
            this.DownloadRunnable = downloadRunnable;

            Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

            Title.Content = MyUtil.fordit("Registration (and activation)");
            RegisterButton.Content = MyUtil.fordit("Registration (and activation)");
            CancelButton.Content = MyUtil.fordit("Cancel");

            string infoS = MyUtil.fordit("If you have already purchased this product please press the 'Registration (and activation)' button to register and download the product.");

            // The message is wrapped in a minimal HTML body before MyDocument.fromHtml renders it
            // into InfoLabel.
            MyDocument.fromHtml("<html><body>" + infoS + "</body></html>", InfoLabel); 

            CancelButton.Click += (object s, RoutedEventArgs e) => 
            {
                Dialog.Close();
            };

            RegisterButton.Click += (object s, RoutedEventArgs e) =>
            {
                registerAndDownload();
            };

        }

        /// <summary>
        /// Builds the follow-up work before closing, so the registration step receives it ready to
        /// run.
        /// </summary>
        public void registerAndDownload()
        {
            try
            {
                var downloadRunnable = new BackgroundWorker();
                // The worker's only job is to hand loadMainPanel to MyUtil.post; failures inside
                // that posted call are reported through MyUtil.msgError rather than escaping.
                downloadRunnable.DoWork += (object s, DoWorkEventArgs e) =>
                {
                    MyUtil.post(() =>
                    {
                        try
                        {
                            AppUtil.mainPageInstance.loadMainPanel();
                        }
                        catch (Exception exc)
                        {
                            MyUtil.msgError(exc);
                        }
                    });
                };

                // The dialog is closed before quickRegistration is called, so it is no longer
                // shown during registration.
                Dialog.Close();
                MySharewareDialog.quickRegistration(downloadRunnable);
            }
            catch (Exception exc)
            {
                MyUtil.msgError(exc);
            }
        }

        public void show()
        {
            Dialog.Show();
        }
    }
}
