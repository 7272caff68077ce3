/*
 * Downloads an XML update manifest on a background thread and reads its description, update URL
 * and version attribute. It then decides whether that version is newer than the running one. On
 * completion, the work of showing MyUpdateDialog is passed to MyUtil.post, and the dialog appears
 * only when a newer version was found. Any failure during the check means no dialog.
 */
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace TormeNia.Main
{
    public class UpdateChecker
    {
        #region Properties

        /// <summary>
        /// These properties are written in DoWork and read later in RunWorkerCompleted.
        /// </summary>
        private string Info { get; set; }
        private string UpdateUrl { get; set; }
        private string NewVersion { get; set; }
        private bool HasNewVersion { get; set; }
        #endregion

        public UpdateChecker()
        {
        }

        /// <summary>
        /// Program aktualizalasanak ellenorzese
        /// Az elerheto verzio frissitesenek informacioit, aktualis verziot+frissitett verziot, es a letoltes url-jet jeleniti meg
        /// </summary>
        /// <param name="url"></param>
        /// <param name="currentVersion"></param>
        public void CheckUpdate(string url, string currentVersion)
        {
            System.ComponentModel.BackgroundWorker backgroundWorker1 = new System.ComponentModel.BackgroundWorker();

            backgroundWorker1.DoWork += delegate
            {
                try
                {
                    WebRequest wr = WebRequest.Create(url);
                    wr.Method = "GET";

                    string results = "";
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(wr.GetResponse().GetResponseStream()))
                    {
                        results = sr.ReadToEnd();
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(results);

                    // A missing element leaves the indexer returning null, so InnerText throws.
                    // The catch below then treats the check as "no update".
                    Info = xmlDoc.SelectNodes("/app/description")[0].InnerText;
                    UpdateUrl = xmlDoc.SelectNodes("/app/update-url")[0].InnerText;
                    NewVersion = xmlDoc.SelectNodes("/app")[0].Attributes["version"].Value;

                    // Versions are compared numerically when both parse as System.Version, so 1.10
                    // counts as newer than 1.9. Otherwise an ordinal string compare is used.
                    System.Version current, available;
                    if (System.Version.TryParse(currentVersion, out current) && System.Version.TryParse(NewVersion, out available))
                        HasNewVersion = current < available;
                    else
                        HasNewVersion = currentVersion.CompareTo(NewVersion) < 0;
                }
                catch
                {
                    // Network, HTTP, XML and missing-node errors all end here.
                    HasNewVersion = false;
                }
            };

            backgroundWorker1.RunWorkerCompleted += delegate
            {
                MyUtil.post(new MethodInvoker(delegate
                {
                    if (HasNewVersion)
                    {
                        MyUpdateDialog UpdateForm = new MyUpdateDialog(Info, UpdateUrl, currentVersion, NewVersion);
                        UpdateForm.Show();
                    }
                }));
            };

            // The call returns at once, and the check finishes asynchronously.
            backgroundWorker1.RunWorkerAsync();
        }
    }
}
