using System;

namespace TormeNia.Main
{
    /// <summary>
    /// Builds the background action that refreshes the news feed, hides expired items and shows one
    /// due item as a popup.
    /// </summary>
    class MyBlogCheckThread
    {
        public static bool wasBlogCheck = false;

        public MyBlogCheckThread()
        {
        }

        public Action GetMyBlogCheckThread()
        {
            return new Action(delegate
            {
                try
                {
                    // Without the system database there is nothing to read or mark, so the run
                    // ends quietly.
                    if (AppUtil.sysDataDb == null)
                    {
                        return;
                    }

                    DateTime time = DateTime.Now;

                    MyDownloadBlog downloadBlog = MyDownloadBlog.getDefSite();
                    // The feed is downloaded at most once a day unless the extra module is
                    // present, in which case every run downloads it.
                    if (!downloadBlog.isTodayFreshed() || SpecUtil.isWithExtraModule())
                    {
                        downloadBlog.downloadXML(false);
                    }

                    MyBlog startBlog = null;

                    MyDataStore store = AppUtil.sysDataDb.getBlogs();
                    for (int i = 0; i < store.getRowCount(); i++)
                    {
                        MyBlog blog = new MyBlog(store, i);

                        if (blog.isVisible && blog.valid_to_datetime != null && MyUtilBase.compare(blog.valid_to_datetime, time) < 0)
                        {
                            blog.isVisible = false;
                            AppUtil.sysDataDb.setBlogVisible(blog.id, false);
                        }

                        // An item hidden in the expiry step above is skipped here in the same
                        // pass, because isVisible was already cleared on the in-memory copy.
                        if (blog.isVisible && !blog.isRead && blog.popup_from_datetime != null && MyUtilBase.compare(time, blog.popup_from_datetime) > 0)
                        {
                            bool popOk = true;

                            // An item with a popup start but no popup end stays eligible for as
                            // long as it is visible and unread.
                            if (blog.popup_to_datetime != null && MyUtilBase.compare(blog.popup_to_datetime.Value, time) < 0)
                            {
                                popOk = false;
                            }
                            if (blog.popup_days_from_install > 0)
                            {
                                string installDateTime = AppUtil.sysDataDb.getProperty("INSTALL_DATETIME");
                                if (!MyUtilBase.isEmpty(installDateTime))
                                {
                                    var salesDateTime = MyUtilBase.getInstallDateTime(installDateTime);
                                    // Held back while fewer whole days than
                                    // popup_days_from_install have passed; a missing or unparsable
                                    // install time does not hold the item back.
                                    if (salesDateTime != null && MyUtilBase.getDateDiffInDay(salesDateTime.Value, time) < blog.popup_days_from_install)
                                    {
                                        popOk = false;
                                    }
                                }
                            }
                            if (blog.popup_days_from_last_install > 0)
                            {
                                string installLastDateTime = AppUtil.sysDataDb.getProperty("INSTALL_LAST_DATETIME");
                                if (!MyUtilBase.isEmpty(installLastDateTime))
                                {
                                    var salesDateTime = MyUtilBase.getInstallDateTime(installLastDateTime);
                                    if (salesDateTime != null && MyUtilBase.getDateDiffInDay(salesDateTime.Value, time) < blog.popup_days_from_last_install)
                                    {
                                        popOk = false;
                                    }
                                }
                            }

                            if (popOk)
                            {
                                startBlog = blog;
                            }
                        }
                    }

                    // If several rows qualify, the last one in store order wins, since each match
                    // overwrites startBlog; at most one popup is shown per run.
                    if (startBlog != null)
                    {
                        MyBlog final_startBlog = startBlog;

                        MyUtil.post(delegate
                        {
                            try
                            {
                                // Re-checked on the UI thread so an item already marked read by
                                // the time this runs is not shown twice; the read flag is saved
                                // before the popup opens.
                                if (!final_startBlog.isRead)
                                {
                                    AppUtil.sysDataDb.setBlogRead(final_startBlog.id, true);
                                    final_startBlog.isRead = true;

                                    MyUtil.msgInfo(final_startBlog.title, "<html>" + final_startBlog.text);
                                }
                            }
                            catch (Exception e)
                            {
                                MyUtilBase.msgError(e.Message);
                            }
                        });
                    }
                }
                catch (InvalidOperationException)
                {
                    // スレッド同時実行エラーは無視
                }
                catch (Exception e)
                {
                    MyUtilBase.msgError(e.Message);
                }

                return;
            });
        }
    }
}
