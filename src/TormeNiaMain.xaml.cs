using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Technewlogic.WpfDialogManagement;

namespace TormeNia.Main
{
    /// <summary>
    /// The main window: shows one page at a time and gives the pages the services an Android
    /// activity gave them (translations, notices, keeping the screen on, private files).
    /// </summary>
    public partial class TormeNiaMain : Window
    {
        public static DialogManager myDialogManager;
        // The UI culture of the stored LANGUAGE (MyLanguageUtil.setResourceLanguage), which worker threads adopt.
        public static CultureInfo cultureInfo;

        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        private DispatcherTimer notificationTimer;

        public TormeNiaMain()
        {
            InitializeComponent();
            new AppUtil(this);
            AppUIUtil.InitApp(this);
        }

        public void Navigate(UserControl nextPage)
        {
            PageHost.Content = nextPage;
        }

        public string fordit(string key)
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            string text = LanguageResources.Resources.ResourceManager.GetString(key, culture);
            // Many keys are the phrase itself, and a resource name writes every character that a
            // name can't hold as "_": "Download size" is Download_size.
            text = text ?? LanguageResources.Resources.ResourceManager.GetString(Regex.Replace(key, @"\W", "_"), culture);
            return text ?? key;
        }

        public void loadSearchPanel()
        {
            MyPageSwitcher.BackToSearchPage();
        }

        public void AddNotification(string title)
        {
            if (notificationTimer == null)
            {
                notificationTimer = new DispatcherTimer(TimeSpan.FromSeconds(2.5), DispatcherPriority.Normal, (s, e) =>
                {
                    notificationTimer.Stop();
                    NotificationBorder.Visibility = Visibility.Collapsed;
                }, Dispatcher);
            }
            NotificationText.Text = title;
            NotificationBorder.Visibility = Visibility.Visible;
            notificationTimer.Stop();
            notificationTimer.Start();
        }

        public void addFlagKeepScreenOn()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED);
        }

        public void clearFlagKeepScreenOn()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }

        private static string getPrivateFilePath(string fileName)
        {
            return Path.Combine(MyDbUtil.getDataDirModePath(), fileName);
        }

        public BinaryReader openFileInput(string fileName)
        {
            return new BinaryReader(System.IO.File.OpenRead(getPrivateFilePath(fileName)));
        }

        public BinaryWriter openFileOutput(string fileName)
        {
            return new BinaryWriter(System.IO.File.Create(getPrivateFilePath(fileName)));
        }

        public void deleteFile(string fileName)
        {
            System.IO.File.Delete(getPrivateFilePath(fileName));
        }
    }
}
