/*
 * Starts the WPF application on an STA thread and shows the TormeNiaMain window. Exceptions that
 * reach the UI dispatcher unhandled open an error report page.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using LanguageResources;
using TormeNia.Main;

namespace TormeNia.Main
{
    public partial class App : System.Windows.Application
    {
        [STAThread]
        static void Main()
        {
            App app = new App();
            app.Run(new TormeNiaMain());
        }

        private App()
        {
            InitializeComponent();
            this.Dispatcher.UnhandledException +=
            new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MyErrorReportPage errorReport = new MyErrorReportPage();
            errorReport.Show(e.Exception);
            // Marking the exception handled keeps the application running after the report is
            // shown.
            e.Handled = true;
        }
    }
}
