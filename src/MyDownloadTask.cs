/*
 * Downloads one module's zip archive, unpacks it and moves the recognised data files into the
 * destination folder, reporting each stage through a MyStopInterface. run drives the sequence: it
 * builds an absolute URL and calls download, which fetches the archive into a fixed temp file in
 * the user home folder. It then calls unzipAndMove, which extracts into the temp subfolder of the
 * destination and replaces existing files there. Between steps run checks the skip and stop flags,
 * and on stop, skip or failure it reports ERROR. success is set only after the archive has been
 * unpacked and deleted.
 */
using System;

namespace TormeNia.Main
{
    public class MyDownloadTask
    {
        public MyDownloadTask(MyStopInterface downloadItemLayout, MyModule myModule, string destDir)
        {
            this.downloadItemLayout = downloadItemLayout;
            this.myModule = myModule;
            this.destDir = destDir;
            // unzipAndMove empties this folder and extracts into it before moving files up into
            // destDir.
            this.tempDir = destDir + System.IO.Path.DirectorySeparatorChar + "temp";
        }

        /// <summary>
        /// Set by download and later read by run for unzipping and cleanup; it stays null until
        /// download runs.
        /// </summary>
        public string TempZipFileName { get; set; }

        public void run()
        {
            try
            {
                downloadItemLayout.displayMessage("STATUS", "RUNNING");

                string remoteFilePath = null;
                // A URL without an http or https scheme is treated as relative to the site's home
                // page.
                if (myModule.downloadUrl.IndexOf("http://") == -1 && myModule.downloadUrl.IndexOf("https://") == -1)
                {
                    remoteFilePath = MyHomePageUtil.getMyHomePage(false) + "/" + myModule.downloadUrl;
                }
                else
                {
                    remoteFilePath = myModule.downloadUrl;
                }

                // Every stage re-checks the skip and stop flags, so a stop between stages skips
                // the remaining stages and ends in the ERROR branch below.
                if (!needSkip && !downloadItemLayout.isStoppedProcess())
                {
                    // Blocks on the async download through .Result. download catches its own
                    // errors and returns false instead of throwing.
                    if (!download(remoteFilePath).Result)
                    {
                        downloadItemLayout.displayMessage("STATUS", "ERROR");
                        return;
                    }
                }

                if (!needSkip && !downloadItemLayout.isStoppedProcess())
                {
                    downloadItemLayout.displayMessage("UNZIP_PROGRESS");
                    MyUtil.println("Unzipping: " + tempDir);

                    // The folder must exist because unzipAndMove lists its files before
                    // extracting.
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(tempDir);
                    if (!di.Exists)
                    {
                        di.Create();
                    }

                    if (!unzipAndMove(TempZipFileName, tempDir, destDir))
                    {
                        downloadItemLayout.displayMessage("STATUS", "ERROR");
                        return;
                    }

                    downloadItemLayout.displayMessage("DOWNLOAD_AND_UNZIP_SUCCESSFUL");
                }

                if (!needSkip && !downloadItemLayout.isStoppedProcess())
                {
                    System.IO.FileInfo tempZipFile = new System.IO.FileInfo(TempZipFileName);
                    tempZipFile.Delete();

                    downloadItemLayout.displayMessage("STATUS", "OK");
                    success = true;
                }

                // On stop or skip, the partly downloaded archive is removed (any failure is
                // ignored) and the item is marked ERROR.
                if (needSkip || downloadItemLayout.isStoppedProcess())
                {
                    try
                    {
                        if (TempZipFileName != null && !"".Equals(TempZipFileName))
                        {
                            System.IO.FileInfo tempZipFile = new System.IO.FileInfo(TempZipFileName);
                            if (tempZipFile != null)
                            {
                                if (tempZipFile.Exists)
                                {
                                    tempZipFile.Delete();
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    downloadItemLayout.displayMessage("STATUS", "ERROR");
                }
            }
            catch (Exception e)
            {
                downloadItemLayout.displayMessage("STATUS", "ERROR");
                MyUtilBase.msgErrorWithReport(LanguageResources.Resources.An_error_has_occurred_while_downloading_this_file_ + " (" + myModule.downloadUrl + ")" + "\n" + LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_ + "\n\n" + "(" + MyUtil.getExceptionMessage(e) + ")", e);
            }
            finally
            {
                // needSkip is reset at the end of every run, whether it succeeded or failed.
                needSkip = false;
            }

            MyUtil.println("Download and unzip done");
        }

        /// <summary>
        /// Progress callbacks set the UI culture so the localized labels match the app, forward
        /// stop requests to stopTheProcess, and show sizes in KB; for example, 2,560,000 bytes
        /// shows as 2500 KB. A WebException is rethrown as IOException so that download reports it
        /// as a connection problem.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> downloadFile(string urlStr, string tempZipFileName, MyStopInterface stopInterface, MyModule myModule)
        {
            using (MyWebClient webClient = new MyWebClient(10000))
            {
                try
                {
                    webClient.DownloadProgressChanged += (sender, e) =>
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = TormeNiaMain.cultureInfo;

                        if (stopInterface.isStoppedProcess())
                            stopInterface.stopTheProcess();

                        string message = "\n" + LanguageResources.Resources.File_name + ": " + myModule.moduleName;
                        message += "\n" + LanguageResources.Resources.Download_size + ": " + (int)(e.TotalBytesToReceive / 1024d) + " KB";
                        message += "\n" + LanguageResources.Resources.Download + ": " + (int)(e.BytesReceived / 1024d) + " KB    " + e.ProgressPercentage + "% ";

                        stopInterface.displayMessage("DOWNLOAD_PROGRESS", message, "", null);
                    };

                    await webClient.DownloadFileTaskAsync(new Uri(urlStr), tempZipFileName);

                    MyUtil.println("The download method finished ");
                    return true;
                }
                catch (System.Net.WebException wex)
                {
                    throw new System.IO.IOException(wex.Message, wex);
                }
            }
        }

        public async System.Threading.Tasks.Task<bool> download(string urlStr)
        {
            try
            {
                // Every download reuses the same temp file name, and any leftover copy is deleted
                // first; FileInfo.Delete does nothing when the file is missing.
                TempZipFileName = MyDbUtil.getUserHomePath() + System.IO.Path.DirectorySeparatorChar + "downloadtemp.temp";

                System.IO.FileInfo tempZipFile = new System.IO.FileInfo(TempZipFileName);
                tempZipFile.Delete();

                MyUtil.println("Start download: " + TempZipFileName);

                await downloadFile(urlStr, TempZipFileName, this.downloadItemLayout, myModule);
            }
            catch(System.IO.IOException ioex)
            {
                MyUtilBase.msgErrorWithReport(LanguageResources.Resources.An_error_has_occurred_while_downloading_this_file_ + " (" + myModule.downloadUrl + ")" + "\n" + LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_ + "\n\n" + "(" + MyUtil.getExceptionMessage(ioex) + ")", ioex);
                
                return false;
            }
            catch (Exception e)
            {
                downloadItemLayout.displayMessage("STATUS", "ERROR");
                MyUtil.msgError(e);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Clears loose files from the temp folder first so that only this archive's contents are
        /// found, then extracts. Only top-level files ending in .wl, .audx, .imgx or .wdic are
        /// moved; any others stay in the temp folder.
        /// </summary>
        public bool unzipAndMove(string zipFileName, string tempDir, string moveDir)
        {
            try
            {
                MyUtil.println("Start unzip: " + zipFileName);

                try
                {
                    var delFiles = System.IO.Directory.GetFiles(tempDir);
                    foreach (var delfile in delFiles)
                    {
                        System.IO.FileInfo delFileInfo = new System.IO.FileInfo(delfile);
                        delFileInfo.Delete();
                    }
                }
                catch
                {
                }

                System.IO.Compression.ZipFile.ExtractToDirectory(zipFileName, tempDir);
                
                var files = System.IO.Directory.GetFiles(tempDir);

                // An archive that yields no top-level files counts as a failure.
                if (files.Length == 0)
                {
                    MyUtilBase.msgError("Can't unzip downloaded file: \nFROM " + zipFileName + "\nTO " + moveDir + "/" + unzipFileName + "\n\n" + LanguageResources.Resources.An_error_has_occurred_while_downloading_this_file_ + "\n" + LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_);
                    return false;
                }

                for (int i = 0; i < files.Length; ++i)
                {
                    if (files[i].EndsWith(".wl") || files[i].EndsWith(".audx") || files[i].EndsWith(".imgx") || files[i].EndsWith(".wdic"))
                    {
                        System.IO.FileInfo unzippedFile = new System.IO.FileInfo(files[i]);

                        if (needSkip || downloadItemLayout.isStoppedProcess())
                            break;

                        System.IO.FileInfo toFile = new System.IO.FileInfo(moveDir + System.IO.Path.DirectorySeparatorChar + unzippedFile.Name);

                        // Before overwriting, an existing database at the target path is opened to
                        // read its code and then closed. Its entries in MyDbUtil's wl and dict
                        // caches are set to null while their index positions are kept, and any
                        // error in this step is ignored.
                        var db = MyDbUtil.getDbFromFileName(toFile.FullName);
                        string dbModuleCode = null;
                        if (db != null)
                        {
                            try
                            {
                                dbModuleCode = db.getDbModuleCode();
                                db.close();

                                int modIndex = MyDbUtil.wlCodeV.indexOf(dbModuleCode);
                                if (modIndex != -1)
                                {
                                    MyDbUtil.wlCodeV.setElementAt(null, modIndex);
                                    MyDbUtil.wlV.setElementAt(null, modIndex);
                                }

                                modIndex = MyDbUtil.dictCodeV.indexOf(dbModuleCode);
                                if (modIndex != -1)
                                {
                                    MyDbUtil.dictCodeV.setElementAt(null, modIndex);
                                    MyDbUtil.dictV.setElementAt(null, modIndex);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // The existing target is deleted first because File.Move fails when the
                        // destination already exists.
                        toFile.Delete();
                        System.IO.File.Move(unzippedFile.FullName, toFile.FullName);
                    }

                    // A stop ends the loop early but still returns true; run then sees the stop
                    // and reports ERROR.
                    if (needSkip || downloadItemLayout.isStoppedProcess())
                        break;
                }
                
                return true;
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }

            return false;
        }

        public string destDir;
        public string tempDir;
        public MyModule myModule;
        public bool success;
        private long downloadLenghtOfFile;
        private long unzipLenghtOfFile;
        private long downloadBytesCount;
        private long unzipBytesCount;
        private string unzipFileName;
        private MyStopInterface downloadItemLayout;
        private bool needSkip;
    }
}
