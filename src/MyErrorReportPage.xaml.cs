/*
 * Reports an exception to the user in a dialog and can post the report to a web endpoint. Show
 * fills a text box with a generated report covering the machine, the OS, the exception message and
 * the stack trace. The user may optionally attach an email address. Send uploads the text together
 * with the current error log, encoded as base64, on a background progress dialog.
 * AppUtil.errorOnApp stays true from Show until Close or the send callback. The buttons only act
 * once Show has wired their handlers.
 */
using TormeNia;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    public partial class MyErrorReportPage : UserControl
    {
        /// <summary>
        /// Folder that is compressed into zipFile when the error log is too large to send as plain
        /// text.
        /// </summary>
        private string zipFilePath = MyDbUtil.getUserHomePath() + File.separator + "errorlog";

        /// <summary>
        /// Temporary archive in the user home folder, removed before each send and again after an
        /// upload returns.
        /// </summary>
        private string zipFile = MyDbUtil.getUserHomePath() + File.separator + "errorlog.zip";

        public MyErrorReportPage()
        {
            InitializeComponent();

            // The email box starts disabled. Checking the box prefills it from the stored
            // USEREMAIL property when one is set, and unchecking clears it so no address is
            // posted.
            emailTb.IsEnabled = false;
            sendEmailAddress.Checked += (o, e) =>
            {
                String userEmail = AppUtil.sysDataDb.getProperty("USEREMAIL");
                if (!MyUtilBase.isEmpty(userEmail))
                {
                    emailTb.Text = userEmail;
                }
                emailTb.IsEnabled = true;
            };

            sendEmailAddress.Unchecked += (o, e) =>
            {
                emailTb.Text = "";
                emailTb.IsEnabled = false;
            };
        }

        /// <summary>
        /// Sets the error flag, creates a dialog hosting this control, wires Close and Send, fills
        /// in the generated report and shows the dialog.
        /// </summary>
        public void Show(Exception exception)
        {
            AppUtil.errorOnApp = true;

            ICustomContentDialog dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, Technewlogic.WpfDialogManagement.DialogMode.None);

            CloseButton.Click += (o, e) =>
            {
                AppUtil.errorOnApp = false;
                dialog.Close();
            };

            SendButton.Click += (o, e) =>
            {
                // Clears any archive left from an earlier attempt, since
                // ZipFile.CreateFromDirectory throws when the destination file already exists.
                System.IO.File.Delete(zipFile);

                String errorTxtPath = MyUtil.getErrorLogName();
                FileInfo errorFile = new FileInfo(errorTxtPath);

                String logfilebase64str = "";
                String logfiletype = "";
                // When no log file exists, both strings stay empty and the log fields are left out
                // of the POST.
                if (errorFile.Exists)
                {
                    // if filesize > 1M, zip, else text
                    if (errorFile.Length > 1 * 1024 * 1024)
                    {
                        // The threshold is 1,048,576 bytes. A 2 MB log sends the whole zipped
                        // errorlog folder as "zip", while a 500 KB log sends its own bytes as
                        // "txt".
                        ZipFile.CreateFromDirectory(zipFilePath, zipFile);
                        byte[] ba = System.IO.File.ReadAllBytes(zipFile);
                        logfilebase64str = Convert.ToBase64String(ba);
                        logfiletype = "zip";
                    }
                    else
                    {
                        byte[] ba = System.IO.File.ReadAllBytes(errorFile.FullName);
                        logfilebase64str = Convert.ToBase64String(ba);
                        logfiletype = "txt";
                    }
                }

                // The message and email are read here on the UI thread, before job runs inside the
                // progress dialog.
                String message = Message.Text;
                String email;
                if (sendEmailAddress.IsChecked.Value)
                {
                    email = emailTb.Text;
                }
                else
                    email = "";

                // Any exception during the upload is logged rather than thrown, and local cleanup
                // only runs after UploadValues returns.
                Action job = () =>
                {
                    using (WebClient myWC = new WebClient())
                    {
                        try
                        {
                            String httpUrl = MyHomePageUtil.getMyHomePage(false) + "/index.php?option=com_mzscontent&tmpl=component&code=bugreport.php";

                            //message replaceAll newLIne
                            message = MyUtilBase.replaceAll(message, "\r\n", "<br>");
                            message = MyUtilBase.replaceAll(message, "\n", "<br>");
                            // Once line breaks have become <br>, the text is base64 encoded with
                            // the project helper before it goes into the form.
                            message = MyUtilBase.officialStringToBase64(message);
                            NameValueCollection myNVC = new NameValueCollection();
                            myNVC["message"] = message;
                            myNVC["email"] = email;

                            if (!MyUtilBase.isEmpty(logfilebase64str))
                            {
                                myNVC["logfilecontent"] = logfilebase64str;
                                myNVC["logfiletype"] = logfiletype;
                            }
                            myNVC["language"] = MyLanguageUtil.getCurLanguageCode();
                            myNVC["programtype"] = AppUtil.getProgramType();
                            myNVC["programname"] = AppUtil.getProgramNameStr();
                            myNVC["programversion"] = "4.5.0";
                            // Posts all fields as a form-encoded POST; the response body is not
                            // read.
                            myWC.UploadValues(httpUrl, "POST", myNVC);

                            // Cleanup errors are swallowed so that a finished upload is not logged
                            // as a failure.
                            try
                            {
                                if (System.IO.File.Exists(zipFile))
                                {
                                    System.IO.File.Delete(zipFile);
                                }

                            }
                            catch { }

                            try
                            {
                                // After the log has been sent it is deleted, so the next report
                                // carries only errors written after this one.
                                System.IO.File.Delete(errorTxtPath);
                            }
                            catch { }
                        }
                        catch (Exception exception1)
                        {
                            MyUtil.errorLog(exception1);
                        }
                    }
                };

                // The completion action given to the progress dialog, which clears the error flag
                // and closes the report dialog just as the Close button does.
                Action callback = () =>
                {
                    AppUtil.errorOnApp = false;
                    dialog.Close();

                };

                // Sets the current thread's UI culture to the application culture before the
                // progress dialog is created and shown with the localized Send title.
                System.Threading.Thread.CurrentThread.CurrentUICulture = TormeNiaMain.cultureInfo;
                MyProgressDialog myBackGroundWorker = new MyProgressDialog(false, job, callback, null);
                myBackGroundWorker.showDialog(LanguageResources.Resources.Send);

            };

            // The text is set after the handlers are wired, so Send posts the generated report
            // along with any edits the user makes.
            Message.Text = GenerateErrorMessage(exception);
            dialog.Show();
        }

        public void Show(string message, Exception exception)
        {
            // Show overwrites Message.Text, so the caller's text is prepended afterwards. For
            // example, "Load failed" produces "Load failed\r\n********************...".
            Show(exception);
            Message.Text = message + "\r\n" + Message.Text;
        }

        /// <summary>
        /// Generate Error Message and return for copy or send website
        /// </summary>
        private String GenerateErrorMessage(Exception ex)
        {
            var messageBuilder = new System.Text.StringBuilder();
            // The outer try makes sure whatever text was built so far is still returned if a later
            // step throws.
            try
            {
                messageBuilder.append("********************").append("\r\n");
                messageBuilder.append("Date: " + DateTime.Now.ToString(MyUtilBase.getLocalSystemDateTimeFormatter())).append("\r\n");
                // The environment section has its own try, so a failure there only drops that
                // section while the message and stack trace are still added.
                try
                {
                    String columnName = "MachineName";
                    String value = Environment.MachineName;
                    messageBuilder.append(columnName + ": " + value).append("\r\n");

                    columnName = "OSVersion";
                    value = Environment.OSVersion.toString();
                    messageBuilder.append(columnName + ": " + value).append("\r\n");

                    columnName = "OSVersion.Platform";
                    value = Environment.OSVersion.Platform.toString();
                    messageBuilder.append(columnName + ": " + value).append("\r\n");

                    columnName = "ServicePack";
                    value = Environment.OSVersion.ServicePack.toString();
                    messageBuilder.append(columnName + ": " + value).append("\r\n");

                    messageBuilder.append("-----------").append("\r\n");
                }
                catch (Exception exx)
                {
                    MyUtilBase.printStackTrace(exx);
                }

                messageBuilder.append("Message: " + ex.Message).append("\r\n");
                messageBuilder.append("Program version:   " + "v" + MyRegUtil.getProgramVersion()).append("\r\n");
                try
                {
                    messageBuilder.append("OS Version: " + Environment.OSVersion.Platform.toString() + " " + Environment.OSVersion.Version.toString()).append("\r\n");
                }
                catch { }
                // The stack trace line is added only for a non-null exception.
                if (ex != null)
                {
                    messageBuilder.append("Exception: " + ex.StackTrace).append("\r\n");
                }
            }
            catch (Exception ex1)
            {
                MyUtilBase.printStackTrace(ex1);
            }

            // Every entry ends with "\r\n", which the send step turns into <br>.
            return messageBuilder.toString();
        }
    }
}
