/*
 * Tests the blog feed of the default site: downloading its XML into the system data database,
 * filtering feed items by their condition elements, and the background blog check that hides
 * expired items. All tests share the program state that TestProgram sets up. For that reason, a
 * test that changes a read flag or adds a row puts it back at its end or in a finally block.
 */
using System;
using System.Collections.Generic;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class BlogTests
    {
        [Fact]
        public void blogFeedIsImportedKeepingTheReadFlagAndDroppingStaleRows()
        {
            TestProgram.start();
            MySysDataDbSQL sql = AppUtil.sysDataDb;
            // The lookups by code below show that both feed items were stored, and isTodayFreshed
            // shows that the download was recorded for today.
            MyDownloadBlog.getDefSite().downloadXML(true);
            int welcome = sql.getBlogId("standin-welcome");
            Assert.True(welcome > 0);
            Assert.True(sql.getBlogId("standin-tips") > 0);
            Assert.Equal("Willkommen", sql.getBlogs(welcome, null).getStringValueAt(0, "title"));
            Assert.True(MyDownloadBlog.getDefSite().isTodayFreshed());

            // Keep the current flag so the last line can restore it, because the shared database
            // outlives this test.
            bool wasRead = sql.isBlogRead(welcome);
            sql.setBlogRead(welcome, true);
            // An id of -1 inserts a new row; its code is not in the feed, so the next download has
            // a row to drop.
            sql.setBlog(-1, "dl-stale", "Stale", "", "", DateTime.Now, null, false, true, null, null, 0, 0);
            // The second download must keep the read flag set above and still remove the row that
            // the feed does not list.
            MyDownloadBlog.getDefSite().downloadXML(true);
            Assert.True(sql.isBlogRead(welcome));
            // An id of zero or less means no row with that code is left.
            Assert.True(sql.getBlogId("dl-stale") <= 0);
            sql.setBlogRead(welcome, wasRead);
        }

        [Fact]
        public void feedItemsFailingTheirConditionsAreDropped()
        {
            TestProgram.downloadModules();
            MyDownloadBlog blog = MyDownloadBlog.getDefSite();
            // Condition attributes decide whether an item is kept, and platform attributes on a
            // field pick which variant of that field is used. As asserted below, "pc" and "fields"
            // survive while "android", "buyers" and "b2users" are dropped, so the test runs on PC,
            // unregistered for ENDEA1 and without B2 downloaded.
            blog.importXML("<source>"
                + "<blog><code>pc</code><condition platform=\"PC\" moduledownloaded=\"A1\" notsharewareregistered=\"ENDEA1\"/></blog>"
                + "<blog><code>android</code><condition notplatform=\"PC\"/></blog>"
                + "<blog><code>buyers</code><condition sharewareregistered=\"ENDEA1\"/></blog>"
                + "<blog><code>b2users</code><condition moduledownloaded=\"B2\"/></blog>"
                + "<blog><code>fields</code><title platform=\"ANDROID\">A</title><title notPlatform=\"ANDROID\">P</title></blog>"
                + "</source>");
            Assert.Equal(2, blog.myBlogV.size());
            Assert.Equal("pc", ((MyBlog)blog.myBlogV.get(0)).code);
            // "P" is the variant whose notPlatform excludes Android, so the second kept item took
            // that title.
            Assert.Equal("P", ((MyBlog)blog.myBlogV.get(1)).title);
        }

        [Fact]
        public void feedItemsInTheLanguageOfAGermanWindowsAreKept()
        {
            TestProgram.start();
            // Save the culture so the finally block can restore it for later tests on this thread.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under a German culture, lang="de" matches and lang="ru" does not.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                MyDownloadBlog blog = MyDownloadBlog.getDefSite();
                blog.importXML("<source><blog><code>de</code><condition lang=\"de\"/></blog><blog><code>ru</code><condition lang=\"ru\"/></blog></source>");
                Assert.Equal(1, blog.myBlogV.size());
                Assert.Equal("de", ((MyBlog)blog.myBlogV.get(0)).code);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        // The popup that MyBlogCheckThread chooses (MyUtil.post → msgInfo) is left to the running program:
        // with every item read it gets no further than hiding expired items.
        [Fact]
        public void blogCheckHidesExpiredItems()
        {
            TestProgram.start();
            MySysDataDbSQL sql = AppUtil.sysDataDb;
            MyDownloadBlog.getDefSite().downloadXML(false);
            List<int> unread = new List<int>();
            MyDataStore store = sql.getBlogs();
            // Mark every unread item as read and record which ones, so the check has nothing new
            // to show and the finally block can undo exactly those.
            for (int i = 0; i < store.getRowCount(); i++)
            {
                int id = (int)store.getIntegerValueAt(i, "id");
                if (!sql.isBlogRead(id))
                {
                    unread.Add(id);
                    sql.setBlogRead(id, true);
                }
            }
            // An end date one day before now makes this row expired; its returned id is used by
            // the assertion and the cleanup.
            int expired = sql.setBlog(-1, "dl-expired", "Old", "", "", DateTime.Now, DateTime.Now.AddDays(-1), true, true, null, null, 0, 0);
            try
            {
                // GetMyBlogCheckThread returns a delegate; invoking it runs the check on this
                // thread, so its effect can be asserted right after.
                new MyBlogCheckThread().GetMyBlogCheckThread()();
                Assert.False(sql.isBlogVisible(expired));
            }
            finally
            {
                // Remove the added row and clear only the flags this test set, so later tests see
                // the feed as it was.
                sql.deleteBlog(expired);
                unread.ForEach(id => sql.setBlogRead(id, false));
            }
        }
    }
}
