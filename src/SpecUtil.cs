using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace TormeNia.Main
{
    /**
     * Platform-specific helpers (PC)
     */
    public static class SpecUtil
    {
        /// <summary>
        /// (true, false): the computer's DNS host name; (false, true): its Windows (NetBIOS) name.
        /// </summary>
        public static string getDeviceId(bool dnsHostName, bool windowsName)
        {
            if (dnsHostName)
            {
                return System.Net.Dns.GetHostName();
            }
            if (windowsName)
            {
                return Environment.MachineName;
            }
            return "";
        }

        public static string getHtmlDeviceId()
        {
            return MyUtilBase.htmlEncode(MyUtil.getHostName());
        }

        /// <summary>
        /// Extra modules are those with their own download site (from a module's start url or a
        /// licence record), added to MyDownloadSite.siteV after the edition's own site.
        /// </summary>
        public static bool isWithExtraModule()
        {
            return MyDownloadSite.siteV.size() > 1;
        }

        public static void setExtraModulesExpirationdate(DateTime? date)
        {
            AppUtil.sysDataDb.setProperty("EXTRA_MODULES_EXPIRATIONDATE", MyUtilBase.getInstallDateTimeString(date));
        }

        // WPF units are 1/96 inch.
        private static double getScreenInch()
        {
            double width = SystemParameters.PrimaryScreenWidth;
            double height = SystemParameters.PrimaryScreenHeight;
            return Math.Sqrt(width * width + height * height) / 96.0;
        }

        public static bool isMin10Inch()
        {
            return getScreenInch() >= 10.0;
        }

        public static bool isMin7Inch()
        {
            return getScreenInch() >= 7.0;
        }

        /// <summary>
        /// Decodes image bytes (PNG, JPEG...) into a frozen bitmap; null bytes give null.
        /// </summary>
        public static BitmapSource convertByteArrayToBitmapSource(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }
            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
