/*
 * Downloads short blog messages from a list of XML feeds and stores them in the system data
 * database. A start URL returns a list of blog feed URLs with dates, held in the parallel vectors
 * urlV and urlDateV. fillStartUrlRefreshValues compares that list with the copy saved at the last
 * refresh and marks in urlRefreshV which feeds need fetching. downloadXML fetches those feeds, and
 * optionally one extra server query, into one text; importXML parses it into MyBlog objects in
 * myBlogV, dropping blogs whose condition elements do not match this program. refreshDb then
 * writes myBlogV to the database, and refreshProperty saves the feed list, time and program
 * version so the next run can skip unchanged feeds or a second refresh on the same day.
 */
using System;
using System.Text;

namespace TormeNia.Main
{
    /**
     * Letoltendo blogok
     */
    public class MyDownloadBlog
    {
        /// <summary>
        /// URL of the XML list of blog feeds; when it is empty, the urlV passed to the constructor
        /// is used as the feed list.
        /// </summary>
        public string startUrl;
        /// <summary>
        /// Feed URLs to fetch; index i matches index i of urlDateV and urlRefreshV.
        /// </summary>
        public MyVector urlV;
        /// <summary>
        /// Date of each feed in urlV, possibly null; myInit pads it with nulls so it is at least as
        /// long as urlV.
        /// </summary>
        public MyVector urlDateV;
        /// <summary>
        /// One boolean per urlV entry, rebuilt by fillStartUrlRefreshValues; true means the feed is
        /// fetched in downloadXML, false means its date has not changed since the last refresh.
        /// </summary>
        public MyVector urlRefreshV;
        /// <summary>
        /// Optional progress and stop handler: importXML and refreshDb check it for null before
        /// use, and it is passed to every getHttpUrlData call.
        /// </summary>
        MyStopInterface stopInterface;

        /// <summary>
        /// Blogs produced by the last importXML call, replaced at the start of each import and read
        /// by refreshDb.
        /// </summary>
        public MyVector myBlogV;

        /// <summary>
        /// Only the start URL is stored; the feed list itself is downloaded later, when
        /// fillStartUrlRefreshValues finds urlV empty.
        /// </summary>
        public MyDownloadBlog(string startUrl)
        {
            this.startUrl = startUrl;
            myInit();
        }

        /// <summary>
        /// With a fixed feed list and no start URL, no feed list is downloaded; myInit fills
        /// urlDateV with nulls, so getStartUrlXML writes today's date for every feed.
        /// </summary>
        public MyDownloadBlog(MyVector urlV)
        {
            this.urlV = urlV;
            myInit();
        }

        /// <summary>
        /// Makes both vectors non-null and pads urlDateV with nulls up to the length of urlV, so
        /// later index access by urlV position cannot run past urlDateV. Example: urlV with 3 URLs
        /// and a null urlDateV gives an urlDateV of [null, null, null]. myBlogV is reset to empty
        /// either way.
        /// </summary>
        public void myInit()
        {
            if (urlV == null)
            {
                urlV = new MyVector();
            }
            if (urlDateV == null)
            {
                urlDateV = new MyVector();
            }
            for (int a = urlDateV.size(); a < urlV.size(); a++)
            {
                urlDateV.add(null);
            }

            myBlogV = new MyVector();
        }

        /// <summary>
        /// Builds the default instance, whose start URL is the home page plus "/download", a
        /// language suffix and "/module/blogs.xml". The suffix comes from the first matching
        /// version flag in the order shown; with no flag set it is empty. Example: home page H with
        /// the RU flag gives H + "/download_ru/module/blogs.xml", and with no flag, H +
        /// "/download/module/blogs.xml".
        /// </summary>
        public static MyDownloadBlog getDefSite()
        {
            string module = "";
            string url = MyHomePageUtil.getMyHomePage(/*useServerLogin: */false);
            if (AppConstants.isENRU_VERSION)
            {
                module = "_ru";
            }
            else if (AppConstants.isENDE_VERSION)
            {
                module = "_de";
            }
            else if (AppConstants.isENSK_VERSION)
            {
                module = "_sk";
            }
            else if (AppConstants.isDEHU_VERSION)
            {
                // For this version the home page is replaced by a fixed host, so only this branch
                // changes both the host and the suffix.
                url = "http://www.blog-server.example";

                module = "_dehu";
            }
            MyDownloadBlog downloadBlog = new MyDownloadBlog(url + "/download" + module + "/module/blogs.xml");
            return downloadBlog;
        }

        /// <summary>
        /// Discards the current lists and rebuilds them from the start URL. With an empty start URL
        /// both lists stay empty; a null download is handled by importStartUrl as an empty
        /// document, which also leaves them empty.
        /// </summary>
        private void downloadStartUrl()
        {
            urlV = new MyVector();
            urlDateV = new MyVector();
            if (!MyUtilBase.isEmpty(startUrl))
            {
                string xmlStr = MyUtilBase.getHttpUrlData(startUrl, "UTF-8", stopInterface);
                importStartUrl(xmlStr, urlV, urlDateV);
            }
        }

        /// <summary>
        /// Parses a feed list and appends, for each start tag named blog, its url attribute to urlV
        /// and its date to urlDateV in the same step, so both vectors stay aligned by index. Other
        /// tags and text are ignored, and null input gives no entries. The same method reads both
        /// the downloaded list and the list saved by refreshProperty, which getStartUrlXML writes
        /// in this same blog url/date form.
        /// </summary>
        private static void importStartUrl(string xmlStr, MyVector urlV, MyVector urlDateV)
        {
            if (xmlStr == null)
            {
                xmlStr = "";
            }
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isDecodeHtml = true;
            htmlParser.parse(xmlStr);

            for (int i = 0; i < htmlParser.elemV.size(); i++)
            {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (!elem.isText && elem.isStartTag)
                {
                    if ("blog".Equals(elem.tagName))
                    {
                        string url = elem.getAttributeValue("url");
                        string dateStr = elem.getAttributeValue("date");
                        DateTime? date = null;
                        // An empty date attribute is not parsed and stays without a value.
                        if (!MyUtilBase.isEmpty(dateStr))
                        {
                            date = MyUtilBase.getInstallDateTime(dateStr);
                        }
                        // When the date is missing or did not parse, today's date passed through
                        // getOnlyDate is used. A feed without a date therefore compares equal to a
                        // saved entry only when that entry was also saved on the same day, so it
                        // is fetched again on a later day.
                        if (!date.HasValue)
                        {
                            date = DateTime.Now;
                            date = MyUtilBase.getOnlyDate(date.Value);
                        }
                        urlV.add(url);
                        urlDateV.add(date);
                    }
                }
            }
        }

        /**
         * Feltolti az UrlRefreshV erteket, aminek megfeleloen fognak a letoltesenel az egyes URL-eknel refreshelni vagy nem.    
         * 
         * @return Tartalmaz-e bejegyzest; TRUE, ha legalabb egy is van.
         */
        private bool fillStartUrlRefreshValues(bool forceRefresh)
        {
            // The feed list is downloaded only when a start URL exists and the list is still
            // empty, so a second call within the same run reuses the list already loaded.
            if (!MyUtilBase.isEmpty(startUrl) && urlV.size() == 0)
            {
                downloadStartUrl();
            }
            // Every feed starts marked for fetching; only the comparison below can clear a flag.
            urlRefreshV = new MyVector();
            for (int i = 0; i < urlV.size(); i++)
            {
                urlRefreshV.add(true);
            }

            // A forced refresh keeps every flag true. Otherwise each entry of the saved list whose
            // URL is also in the current list and has an equal date clears that feed's flag.
            // Example: saved feed A with date D1 and current A with D1 gives false; current A with
            // D2 stays true; a URL missing from the saved list stays true.
            if (!forceRefresh)
            {
                string xmlStr = getRefreshLastXML();
                if (xmlStr != null)
                {
                    MyVector prevUrlV = new MyVector();
                    MyVector prevUrlDateV = new MyVector();
                    importStartUrl(xmlStr, prevUrlV, prevUrlDateV);
                    for (int preInd = 0; preInd < prevUrlV.size(); preInd++)
                    {
                        string prevUrl = (string)(prevUrlV.get(preInd));
                        DateTime? prevDate = (DateTime?)(prevUrlDateV.get(preInd));
                        // Null dates on both sides are replaced by the same fixed fallback date,
                        // so a feed that had no date in both lists counts as unchanged.
                        if (prevDate == null)
                        {
                            prevDate = MyUtilBase.getDate(2000, 1, 1);
                        }
                        // indexOf returns the first match, so when a URL appears twice in urlV
                        // only its first position can be marked unchanged.
                        int ind = urlV.indexOf(prevUrl);
                        if (ind != -1)
                        {
                            DateTime? date = (DateTime?)(urlDateV.get(ind));
                            if (date == null)
                            {
                                date = MyUtilBase.getDate(2000, 1, 1);
                            }
                            // Equals on two nullable dates compares the date values they hold.
                            if (prevDate.Equals(date))
                            {
                                urlRefreshV.set(ind, false);
                            }
                        }
                    }
                }
            }

            // The result is true when at least one feed is marked for fetching; an empty feed list
            // returns false.
            bool hasTrueValue = false;
            for (int refreshInd = 0; refreshInd < urlRefreshV.size(); refreshInd++)
            {
                if (((bool)(urlRefreshV.get(refreshInd))))
                {
                    hasTrueValue = true;
                    break;
                }
            }
            return hasTrueValue;
        }

        /// <summary>
        /// Serializes the feed list into the blog url/date XML form that importStartUrl parses, one
        /// blog element per urlV entry. urlDateV may be null or shorter than urlV; the missing
        /// dates, like null ones, become today's date, so every written entry has a date. Example:
        /// two URLs and one date give two blog lines, the second dated today.
        /// </summary>
        public static string getStartUrlXML(MyVector urlV, MyVector urlDateV)
        {
            StringBuilder buff = new StringBuilder();
            buff.append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            buff.append("\n");
            buff.append("<source>");
            buff.append("\n");
            for (int i = 0; i < urlV.size(); i++)
            {
                string url = (string)(urlV.get(i));
                string dateStr = "";
                DateTime? date = null;
                // size() - 1 >= i is true exactly when index i exists in urlDateV.
                if (urlDateV != null && urlDateV.size() - 1 >= i)
                {
                    date = (DateTime?)(urlDateV.get(i));
                }
                if (!date.HasValue)
                {
                    date = DateTime.Now;
                    date = MyUtilBase.getOnlyDate(date.Value);
                }
                dateStr = MyUtilBase.getInstallDateTimeString(date);
                // The URL and date string are inserted into the attribute text as they are.
                buff.append("<blog url=\"" + url + "\" date=\"" + dateStr + "\" />");
                buff.append("\n");
            }
            buff.append("</source>");
            buff.append("\n");

            return buff.toString();
        }

        /// <summary>
        /// Reads the feed list XML that refreshProperty saved, in the form getStartUrlXML writes.
        /// </summary>
        public string getRefreshLastXML()
        {
            return AppUtil.sysDataDb.getProperty("BLOG_REFRESH_LAST_XML", "");
        }

        /// <summary>
        /// Returns null when the property is empty, and also when getInstallDateTime gives no value
        /// for the stored text.
        /// </summary>
        public System.DateTime? getRefreshDate()
        {
            DateTime? refreshDate = null;
            string refreshDateStr = AppUtil.sysDataDb.getProperty("BLOG_REFRESH_DATETIME", "");
            if (!MyUtilBase.isEmpty(refreshDateStr))
            {
                refreshDate = MyUtilBase.getInstallDateTime(refreshDateStr);
            }

            return refreshDate;
        }

        /// <summary>
        /// The version string refreshProperty saved at the last refresh, empty before any refresh.
        /// </summary>
        public string getRefreshPrgVersion()
        {
            return AppUtil.sysDataDb.getProperty("BLOG_REFRESH_PRGVERSION", "");
        }

        /// <summary>
        /// Counts as refreshed only when the last refresh date is today and the saved version
        /// equals the version string hard-coded here, the same one refreshProperty writes. A build
        /// with a different hard-coded version therefore refreshes again even when a refresh
        /// already ran today.
        /// </summary>
        public bool isTodayFreshed()
        {
            bool ret = true;
            if (!MyUtilBase.isToday(getRefreshDate()))
            {
                ret = false;
            }
            else
            {
                string prgVersion = getRefreshPrgVersion();
                if (!MyExtensions.equals("4.5.0", prgVersion))
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Normal refresh without forcing; the daily check in the other overload can still return
        /// early.
        /// </summary>
        public void downloadXML()
        {
            downloadXML(false);
        }

        /// <summary>
        /// Runs one full refresh: decide which feeds to fetch, download them, parse the result and
        /// update the database and properties. A saved version different from the hard-coded one
        /// forces a full refresh. With the extra module the same-day check is skipped and one
        /// server query is added; without it, an unforced call returns early if a refresh already
        /// ran today.
        /// </summary>
        public void downloadXML(bool forceRefresh)
        {
            StringBuilder buff = new StringBuilder();
            string prgVersion = getRefreshPrgVersion();
            if (!MyExtensions.equals("4.5.0", prgVersion))
            {
                forceRefresh = true;
            }
            // Adds one pass to the download loop beyond the feed list; that last pass sends the
            // server query instead of fetching a feed.
            int extraModuleNum = 0;
            if (SpecUtil.isWithExtraModule())
            {
                extraModuleNum = 1;
            }
            else
            {
                if (!forceRefresh)
                {
                    if (isTodayFreshed())
                    {
                        return;
                    }
                }
            }
            // Must run before the loop, which reads urlRefreshV at every feed index; it also
            // downloads the feed list when it is empty.
            fillStartUrlRefreshValues(forceRefresh);
            // siteNum counts every request sent, successful or not, including the extra server
            // query; fetchedNum counts only feed downloads that returned data.
            int siteNum = 0;
            int fetchedNum = 0;
            // fillStartUrlRefreshValues has already downloaded the start list if it was empty, so
            // this only fires when that download also yielded nothing, and then it tries once
            // more. The refresh flags are rebuilt together with that download.
            if (!MyUtilBase.isEmpty(startUrl) && urlV.size() == 0)
            {
                fillStartUrlRefreshValues(forceRefresh);
            }
            // Example: 3 feeds and the extra module give i from 0 to 3, where i = 3 sends the
            // server query; without the module the loop runs from 0 to 2.
            for (int i = 0; i < urlV.size() + extraModuleNum; i++)
            {
                if (i < urlV.size())
                {
                    if (((bool)(urlRefreshV.get(i))))
                    {
                        string url = (string)(urlV.get(i));
                        string xmlStr = MyUtilBase.getHttpUrlData(url, "UTF-8", stopInterface);
                        if (xmlStr != null)
                        {
                            // Responses are appended one after another with a newline; importXML
                            // walks tags in order, so the joined text needs no single root
                            // element.
                            buff.append("\n" + xmlStr);
                            fetchedNum++;
                        }
                        siteNum++;
                    }
                }
                else
                {
                    // The server query carries the account email, the encrypted password, the
                    // language, the platform and the program type, each URL-encoded.
                    MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                    string myUrl = "";
                    myUrl += MyHomePageUtil.getMyHomePage(/*useServerLogin:*/false) + "/";
                    myUrl += "index.php?option=com_mzscontent&tmpl=component&code=blogs";
                    myUrl += "&operation=BLOGS";
                    myUrl += "&email=" + MyUtilBase.getURLEncoded(regWeb.email);
                    myUrl += "&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(regWeb.password));
                    myUrl += "&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode());
                    myUrl += "&platform=" + MyUtilBase.getURLEncoded(MyRegWeb.getPlatformStr());
                    myUrl += "&program_type=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType());
                    string xmlStr = MyUtilBase.getHttpUrlData(myUrl, "UTF-8", stopInterface);
                    if (xmlStr != null)
                    {
                        // Anything before the first "<source" is cut off so only the source
                        // element and what follows is appended; without that text the whole
                        // response is kept.
                        int sourceStart = xmlStr.IndexOf("<source");
                        if (sourceStart != -1)
                        {
                            xmlStr = xmlStr.Substring(sourceStart);
                        }
                        buff.append("\n" + xmlStr);
                    }
                    siteNum++;
                }
            }
            string xml = buff.toString();
            // When nothing was fetched the import is skipped and myBlogV keeps its earlier
            // content, which after construction is the empty vector from myInit.
            if (!MyUtilBase.isEmpty(xml))
            {
                importXML(xml);
            }
            // If every listed feed was fetched (fetchedNum at least urlV.size()), the downloaded set
            // counts as complete, so refreshDb may delete stored messages missing from it. When
            // some feeds were skipped as unchanged, deleting is avoided, because their messages
            // were never downloaded in this run.
            if (fetchedNum >= urlV.size())
            {
                forceRefresh = true;
            }
            // siteNum is zero when every feed was unchanged and no server query was sent; then
            // only the properties are updated, so the refresh still counts as done today.
            if (siteNum > 0)
            {
                refreshDb(forceRefresh);
            }
            else
            {
                refreshProperty();
            }
        }

        /// <summary>
        /// Parses blog XML into MyBlog objects in myBlogV, tracking the last start tag (condElem)
        /// and the blog being built (myBlog). Text after a start tag goes into the blog field named
        /// by that tag. A condition element that fails sets myBlog to null, which discards that
        /// blog: its later text is ignored and its end tag adds nothing. A blog end tag adds the
        /// current blog to myBlogV, and any end tag clears condElem, so text between elements goes
        /// into no field.
        /// </summary>
        public void importXML(string xmlStr)
        {
            if (xmlStr == null)
            {
                xmlStr = "";
            }
            myBlogV = new MyVector();

            // Language used by the lang and notlang checks below.
            string lang = MyLanguageUtil.getMainLanguage();  // a szotar nyelve
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isDecodeHtml = true;
            htmlParser.parse(xmlStr);

            MyHtmlElement condElem = null;
            MyBlog myBlog = null;
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "START", "", null);
            }
            for (int i = 0; i < htmlParser.elemV.size(); i++)
            {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (elem.isText)
                {
                    // Text is used only while a start tag is pending, a blog is open and the text
                    // is not empty; the tag's own language and platform attributes must also pass.
                    if (condElem != null && myBlog != null && !MyUtilBase.isEmpty(elem.text))
                    {
                        string condLang = condElem.getAttributeValue("lang");
                        string condNotLang = condElem.getAttributeValue("notLang");
                        if (MyDownloadSite.isLangOk(condLang, condNotLang, lang))
                        {
                            string condPlatform = condElem.getAttributeValue("platform");
                            string condNotPlatform = condElem.getAttributeValue("notPlatform");
                            if (MyDownloadSite.isPlatformOk(condPlatform, condNotPlatform))
                            {
                                // Text after a tag not named here, such as blog, source or
                                // condition, goes into no field. A later text for the same tag
                                // overwrites the earlier value.
                                if ("code".Equals(condElem.tagName))
                                {
                                    myBlog.code = elem.text;
                                }
                                else if ("title".Equals(condElem.tagName))
                                {
                                    myBlog.title = elem.text;
                                }
                                else if ("subtitle".Equals(condElem.tagName))
                                {
                                    myBlog.subtitle = elem.text;
                                }
                                else if ("text".Equals(condElem.tagName))
                                {
                                    myBlog.text = elem.text;
                                }
                                else if ("valid_to_datetime".Equals(condElem.tagName))
                                {
                                    // Date and number fields are converted by MyUtilBase; what an
                                    // unparsable text yields is up to those methods.
                                    myBlog.valid_to_datetime = MyUtilBase.getInstallDateTime(elem.text);
                                }
                                else if ("is_visible".Equals(condElem.tagName))
                                {
                                    myBlog.isVisible = MyUtilBase.stringToBoolean(elem.text);
                                }
                                else if ("popup_from_datetime".Equals(condElem.tagName))
                                {
                                    myBlog.popup_from_datetime = MyUtilBase.getInstallDateTime(elem.text);
                                }
                                else if ("popup_to_datetime".Equals(condElem.tagName))
                                {
                                    myBlog.popup_to_datetime = MyUtilBase.getInstallDateTime(elem.text);
                                }
                                else if ("popup_days_from_install".Equals(condElem.tagName))
                                {
                                    myBlog.popup_days_from_install = MyUtilBase.stringToInt(elem.text);
                                }
                                else if ("popup_days_from_last_install".Equals(condElem.tagName))
                                {
                                    myBlog.popup_days_from_last_install = MyUtilBase.stringToInt(elem.text);
                                }
                                // After a text element with the tag name cdata the pending tag is
                                // cleared, so further text before the next start tag is not
                                // assigned to the same field.
                                if ("cdata".Equals(elem.tagName))
                                {
                                    condElem = null;
                                }
                            }
                        }
                    }
                }
                else if (elem.isStartTag)
                {
                    // Every start tag becomes the pending tag, including blog, source and
                    // condition.
                    condElem = elem;

                    if (MyExtensions.equals(elem.tagName, "blog"))
                    {
                        // A new blog start replaces any blog not yet closed, so an earlier blog
                        // without its end tag is lost.
                        myBlog = new MyBlog();
                    }
                    else if (MyExtensions.equals(elem.tagName, "source"))
                    {
                        // The source element's maxexpirationdate attribute is passed on only when
                        // it is present and parses to a value.
                        string maxExpirationDateStr = elem.getAttributeValue("maxexpirationdate");
                        if (!MyUtilBase.isEmpty(maxExpirationDateStr))
                        {
                            DateTime? maxExpirationDate = null;
                            maxExpirationDate = MyUtilBase.getInstallDateTime(maxExpirationDateStr);
                            if (maxExpirationDate.HasValue)
                            {
                                SpecUtil.setExtraModulesExpirationdate(maxExpirationDate);
                            }
                        }
                    }
                    else if (MyExtensions.equals(elem.tagName, "condition"))
                    {
                        string condStr = elem.getAttributeValue("lang");
                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isLangOk(condStr, null, lang))
                        {
                            myBlog = null;
                            condElem = null;
                        }
                        else
                        {
                            condStr = elem.getAttributeValue("notlang");
                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isLangOk(null, condStr, lang))
                            {
                                myBlog = null;
                                condElem = null;
                            }
                            else
                            {
                                condStr = elem.getAttributeValue("prglang");
                                if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isPrgLangOk(condStr, null))
                                {
                                    myBlog = null;
                                    condElem = null;
                                }
                                else
                                {
                                    condStr = elem.getAttributeValue("notprglang");
                                    if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isPrgLangOk(null, condStr))
                                    {
                                        myBlog = null;
                                        condElem = null;
                                    }
                                    else
                                    {
                                        condStr = elem.getAttributeValue("hostlang");
                                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isHostLangOk(condStr, null))
                                        {
                                            myBlog = null;
                                            condElem = null;
                                        }
                                        else
                                        {
                                            condStr = elem.getAttributeValue("nothostlang");
                                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isHostLangOk(null, condStr))
                                            {
                                                myBlog = null;
                                                condElem = null;
                                            }
                                            else
                                            {
                                                condStr = elem.getAttributeValue("locale");
                                                if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isLocaleOk(condStr, null))
                                                {
                                                    myBlog = null;
                                                    condElem = null;
                                                }
                                                else
                                                {
                                                    condStr = elem.getAttributeValue("notlocale");
                                                    if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isLocaleOk(null, condStr))
                                                    {
                                                        myBlog = null;
                                                        condElem = null;
                                                    }
                                                    else
                                                    {
                                                        condStr = elem.getAttributeValue("platform");
                                                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isPlatformOk(condStr, null))
                                                        {
                                                            myBlog = null;
                                                            condElem = null;
                                                        }
                                                        else
                                                        {
                                                            condStr = elem.getAttributeValue("notplatform");
                                                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isPlatformOk(null, condStr))
                                                            {
                                                                myBlog = null;
                                                                condElem = null;
                                                            }
                                                            else
                                                            {
                                                                condStr = elem.getAttributeValue("minimumprogramversion");
                                                                // The minimum version checks apply only on the
                                                                // matching platform; the blog is dropped when
                                                                // compare of the hard-coded program version against
                                                                // the attribute is negative. The maximum checks
                                                                // below drop it when that result is positive.
                                                                if (!MyUtilBase.isEmpty(condStr) && AppUtil.isPC() && MyUtilBase.compare("4.5.0", condStr) < 0)
                                                                {
                                                                    myBlog = null;
                                                                    condElem = null;
                                                                }
                                                                else
                                                                {
                                                                    condStr = elem.getAttributeValue("minimumandroidprogramversion");
                                                                    if (!MyUtilBase.isEmpty(condStr) && AppUtil.isAndroid() && MyUtilBase.compare("4.5.0", condStr) < 0)
                                                                    {
                                                                        myBlog = null;
                                                                        condElem = null;
                                                                    }
                                                                    else
                                                                    {
                                                                        condStr = elem.getAttributeValue("minimumiosprogramversion");
                                                                        if (!MyUtilBase.isEmpty(condStr) && AppUtil.isIOS() && MyUtilBase.compare("4.5.0", condStr) < 0)
                                                                        {
                                                                            myBlog = null;
                                                                            condElem = null;
                                                                        }
                                                                        else
                                                                        {
                                                                            condStr = elem.getAttributeValue("maximumprogramversion");
                                                                            if (!MyUtilBase.isEmpty(condStr) && AppUtil.isPC() && MyUtilBase.compare("4.5.0", condStr) > 0)
                                                                            {
                                                                                myBlog = null;
                                                                                condElem = null;
                                                                            }
                                                                            else
                                                                            {
                                                                                condStr = elem.getAttributeValue("maximumandroidprogramversion");
                                                                                if (!MyUtilBase.isEmpty(condStr) && AppUtil.isAndroid() && MyUtilBase.compare("4.5.0", condStr) > 0)
                                                                                {
                                                                                    myBlog = null;
                                                                                    condElem = null;
                                                                                }
                                                                                else
                                                                                {
                                                                                    condStr = elem.getAttributeValue("maximumiosprogramversion");
                                                                                    if (!MyUtilBase.isEmpty(condStr) && AppUtil.isIOS() && MyUtilBase.compare("4.5.0", condStr) > 0)
                                                                                    {
                                                                                        myBlog = null;
                                                                                        condElem = null;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        condStr = elem.getAttributeValue("email");
                                                                                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isEmailOk(condStr, null))
                                                                                        {
                                                                                            myBlog = null;
                                                                                            condElem = null;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            condStr = elem.getAttributeValue("notemail");
                                                                                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isEmailOk(null, condStr))
                                                                                            {
                                                                                                myBlog = null;
                                                                                                condElem = null;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                condStr = elem.getAttributeValue("country");
                                                                                                if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isCountryOk(condStr, null))
                                                                                                {
                                                                                                    myBlog = null;
                                                                                                    condElem = null;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    condStr = elem.getAttributeValue("notcountry");
                                                                                                    if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isCountryOk(null, condStr))
                                                                                                    {
                                                                                                        myBlog = null;
                                                                                                        condElem = null;
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        condStr = elem.getAttributeValue("country3");
                                                                                                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isCountry3Ok(condStr, null))
                                                                                                        {
                                                                                                            myBlog = null;
                                                                                                            condElem = null;
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            condStr = elem.getAttributeValue("notcountry3");
                                                                                                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isCountry3Ok(null, condStr))
                                                                                                            {
                                                                                                                myBlog = null;
                                                                                                                condElem = null;
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                condStr = elem.getAttributeValue("moduledownloaded");
                                                                                                                if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isModuleDownloadedOk(condStr, null))
                                                                                                                {
                                                                                                                    myBlog = null;
                                                                                                                    condElem = null;
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    condStr = elem.getAttributeValue("notmoduledownloaded");
                                                                                                                    if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isModuleDownloadedOk(null, condStr))
                                                                                                                    {
                                                                                                                        myBlog = null;
                                                                                                                        condElem = null;
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        condStr = elem.getAttributeValue("moduleregistered");
                                                                                                                        if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isModuleRegisteredOk(condStr, null))
                                                                                                                        {
                                                                                                                            myBlog = null;
                                                                                                                            condElem = null;
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            condStr = elem.getAttributeValue("notmoduleregistered");
                                                                                                                            if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isModuleRegisteredOk(null, condStr))
                                                                                                                            {
                                                                                                                                myBlog = null;
                                                                                                                                condElem = null;
                                                                                                                            }
                                                                                                                            else
                                                                                                                            {
                                                                                                                                condStr = elem.getAttributeValue("sharewareregistered");
                                                                                                                                if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isSharewareRegisteredOk(condStr, null))
                                                                                                                                {
                                                                                                                                    myBlog = null;
                                                                                                                                    condElem = null;
                                                                                                                                }
                                                                                                                                else
                                                                                                                                {
                                                                                                                                    condStr = elem.getAttributeValue("notsharewareregistered");
                                                                                                                                    if (!MyUtilBase.isEmpty(condStr) && !MyDownloadSite.isSharewareRegisteredOk(null, condStr))
                                                                                                                                    {
                                                                                                                                        myBlog = null;
                                                                                                                                        condElem = null;
                                                                                                                                    }
                                                                                                                                    else
                                                                                                                                    {
                                                                                                                                        // emailempty="yes" keeps the blog only if no email
                                                                                                                                        // is registered, "no" only if one is; the comparison
                                                                                                                                        // ignores case and other values keep the blog.
                                                                                                                                        condStr = elem.getAttributeValue("emailempty");
                                                                                                                                        if (!MyUtilBase.isEmpty(condStr))
                                                                                                                                        {
                                                                                                                                            MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                                                                                                                                            if (MyExtensions.equalsIgnoreCase("yes", condStr))
                                                                                                                                            {
                                                                                                                                                if (!MyUtilBase.isEmpty(regWeb.email))
                                                                                                                                                {
                                                                                                                                                    myBlog = null;
                                                                                                                                                    condElem = null;
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                            else if (MyExtensions.equalsIgnoreCase("no", condStr))
                                                                                                                                            {
                                                                                                                                                if (MyUtilBase.isEmpty(regWeb.email))
                                                                                                                                                {
                                                                                                                                                    myBlog = null;
                                                                                                                                                    condElem = null;
                                                                                                                                                }
                                                                                                                                            }
                                                                                                                                        }
                                                                                                                                    }
                                                                                                                                }
                                                                                                                            }
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (elem.isEndTag)
                {
                    // Only a blog that no condition discarded is added.
                    if (MyExtensions.equals(elem.tagName, "blog"))
                    {
                        if (myBlog != null)
                        {
                            myBlogV.add(myBlog);
                            // A stop request returns after the current blog is added, keeping the
                            // blogs collected so far and skipping the END message.
                            if (stopInterface != null && stopInterface.isStoppedProcess())
                            {
                                return;
                            }
                            myBlog = null;
                        }
                    }
                    // Every end tag, not just blog, clears the pending tag.
                    condElem = null;
                }
            }
            // The END message is sent only when the whole element list was processed.
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "END", "", null);
            }
        }

        /// <summary>
        /// Writes myBlogV to the database inside a lock on MyCon.syncVar, so it never overlaps
        /// other code that locks the same object. For a blog whose code is already stored (id above
        /// 0), the stored read state is kept, and a blog marked visible takes its stored
        /// visibility, so a blog the user hid stays hidden. With forceRefresh, every stored blog
        /// whose code is not in myBlogV is then deleted. Any exception rolls back and reports the
        /// code of the blog being handled, and refreshProperty is then skipped.
        /// </summary>
        public void refreshDb(bool forceRefresh)
        {
            lock (MyCon.syncVar)
            {
                MySysDataDbSQL sql = AppUtil.sysDataDb;
                MyBlog myBlog = null;
                try
                {
                    // With no parsed blogs and no forcing, the database is left as is and only the
                    // properties are updated. Example: myBlogV empty with forceRefresh true skips
                    // the write loop, and the deletion pass removes every stored blog.
                    if (myBlogV.size() > 0 || forceRefresh)
                    {
                        for (int i = 0; i < myBlogV.size(); i++)
                        {
                            myBlog = (MyBlog)(myBlogV.get(i));
                            int myId = -1;

                            // The code is the key that links a parsed blog to its stored row.
                            myId = sql.getBlogId(myBlog.code);
                            if (myId > 0)
                            {
                                myBlog.isRead = sql.isBlogRead(myId);
                                if (myBlog.isVisible)
                                {
                                    myBlog.isVisible = sql.isBlogVisible(myId);
                                }
                            }

                            // The stored id, or -1 when none was found, is passed to setBlog
                            // together with all fields of the blog.
                            myId = sql.setBlog(myId, myBlog.code, myBlog.title, myBlog.subtitle, myBlog.text, myBlog.received_datetime, myBlog.valid_to_datetime, myBlog.isRead, myBlog.isVisible, myBlog.popup_from_datetime, myBlog.popup_to_datetime, myBlog.popup_days_from_install, myBlog.popup_days_from_last_install);

                            // A stop request rolls back and returns before refreshProperty, so the
                            // next run does not count this refresh as done.
                            if (stopInterface != null && stopInterface.isStoppedProcess())
                            {
                                sql.rollbackTransaction();
                                return;
                            }
                        }
                        if (forceRefresh)
                        {
                            MyDataStore dataStore = sql.getBlogs();
                            if (dataStore != null && dataStore.getRowCount() > 0)
                            {
                                for (int i = 0; i < dataStore.getRowCount(); i++)
                                {
                                    string code = dataStore.getStringValueAt(i, "code");
                                    bool foundCode = false;
                                    for (int j = 0; j < myBlogV.size(); j++)
                                    {
                                        myBlog = (MyBlog)(myBlogV.get(j));
                                        // A parsed blog with a null code never matches, so it
                                        // keeps no stored row from deletion.
                                        if (myBlog.code != null && MyExtensions.equals(myBlog.code, code))
                                        {
                                            foundCode = true;
                                            break;
                                        }
                                    }
                                    if (!foundCode)
                                    {
                                        int blogId = (int)dataStore.getIntegerValueAt(i, "id");
                                        sql.deleteBlog(blogId);
                                    }
                                }
                            }
                        }
                    }
                    // Runs only after the database steps finished without an exception or a stop.
                    refreshProperty();
                }
                catch (Exception e)
                {
                    sql.rollbackTransaction();
                    // myBlog is reused by the deletion loop, so an error there reports the code of
                    // the last blog compared.
                    string code = myBlog != null ? myBlog.code : "";
                    if (code == null)
                    {
                        code = "";
                    }
                    MyUtil.msgError(code, e);
                }
            }
        }

        /// <summary>
        /// Saves the current feed list with its dates, the current time and the hard-coded version.
        /// fillStartUrlRefreshValues compares against the list, isTodayFreshed reads the time and
        /// version, and downloadXML reads the version.
        /// </summary>
        public void refreshProperty()
        {
            string xmlStr = getStartUrlXML(urlV, urlDateV);
            AppUtil.sysDataDb.setProperty("BLOG_REFRESH_LAST_XML", xmlStr);
            System.DateTime date = System.DateTime.Now;
            AppUtil.sysDataDb.setProperty("BLOG_REFRESH_DATETIME", MyUtilBase.getInstallDateTimeString(date));
            AppUtil.sysDataDb.setProperty("BLOG_REFRESH_PRGVERSION", "4.5.0");
        }
    }
}
