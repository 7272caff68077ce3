/*
 * Represents one download site whose folder URL holds a module catalogue and a price list as XML.
 * The static siteV list caches sites: getDefSite builds the edition's own site at index 0, and
 * getDownloadSiteForModuleCode finds other sites or adds them from the settings database. For each
 * site, downloadModuleXML and downloadPriceXML fetch a file, parse it into MyModule or
 * MyModulePrice objects and store the raw XML with a refresh date, while loadModuleXML and
 * loadPriceXML parse the stored copy without going online. Static condition checks test
 * comma-separated include and exclude lists against the language, platform, region, registration
 * and downloaded modules.
 */
using System;
using System.Globalization;

namespace TormeNia.Main
{
    /**
     * Letoltesi hely: modul- es arlista (katalogus) egy cimrol
     */
    public class MyDownloadSite
    {
        /// <summary>
        /// Appended to startUrl, so the two files must sit directly in the site's folder.
        /// </summary>
        private const string MODULE_XML = "modules.xml";
        private const string PRICE_XML = "prices.xml";

        // The edition's own site is always the first element.
        public static MyVector siteV = new MyVector().addAgain(getDefSite());

        /// <summary>
        /// The site's row in the settings database; zero or less means not yet known, and
        /// resolveDownloadId then looks it up by download_code.
        /// </summary>
        public int download_id;
        private string download_code;
        private string startUrl; // folder URL ending with "/", holding modules.xml and prices.xml
        /// <summary>
        /// Optional; when set, it receives progress messages and is polled between the fetch, parse
        /// and store steps.
        /// </summary>
        public MyStopInterface stopInterface;

        public MyVector downloadedModuleV = new MyVector(); // MyModule
        public MyVector downloadedPriceV = new MyVector(); // MyModulePrice

        // download_type and internal_video_file_name are not used by this program (always -1 and "").
        public MyDownloadSite(int download_id, int download_type, string download_code, string module_start_url, string internal_video_file_name)
        {
            this.download_id = download_id;
            this.download_code = download_code;
            this.startUrl = module_start_url;
        }

        /// <summary>
        /// The site of the current edition, e.g. homepage + "/download_de/module/" for ENDE, the
        /// folder of the blog list and the update XML.
        /// </summary>
        private static MyDownloadSite getDefSite()
        {
            // Each edition adds its suffix to the download folder; any other edition uses
            // "/download/module/" under the home page.
            string module = "";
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
                module = "_dehu";
            }
            string url = MyHomePageUtil.getMyHomePage(/*useServerLogin: */false) + "/download" + module + "/module/";
            // The id -1 makes resolveDownloadId look the row up by the program type code the first
            // time it is needed.
            return new MyDownloadSite(-1, -1, AppUtil.getProgramType(), url, "");
        }

        /// <summary>
        /// The edition's own site answers "", "MIN" and the level codes; other sites answer their
        /// own code. A site stored by an earlier download is taken back from the settings
        /// database. Null when no site is known.
        /// </summary>
        public static MyDownloadSite getDownloadSiteForModuleCode(string moduleCode)
        {
            if (moduleCode == null)
            {
                return null;
            }
            if ("".equals(moduleCode) || "MIN".equals(moduleCode) || MyDbUtil.isA1A2B1B2TOURECON(moduleCode))
            {
                return (MyDownloadSite)siteV.get(0);
            }
            // Starts at 1 because index 0, the edition's own site, was handled above; codes
            // compare case-sensitively.
            for (int i = 1; i < siteV.size(); i++)
            {
                MyDownloadSite site = (MyDownloadSite)siteV.get(i);
                if (string.Equals(moduleCode, site.download_code))
                {
                    return site;
                }
            }
            // No cached site has this code. A positive id means an earlier download stored this
            // site's row, so the site is rebuilt from its stored start URL and cached in siteV for
            // later calls.
            int download_id = AppUtil.sysDataDb.getDownloadId(moduleCode);
            if (download_id > 0)
            {
                MyDownloadSite site = new MyDownloadSite(download_id, -1, moduleCode, AppUtil.sysDataDb.getDownloadStartUrl(download_id), "");
                siteV.add(site);
                return site;
            }
            return null;
        }

        private bool isStopped()
        {
            return stopInterface != null && stopInterface.isStoppedProcess();
        }

        private void resolveDownloadId()
        {
            // A known id is kept, so the database is queried only while the id is unknown.
            if (download_id <= 0)
            {
                download_id = AppUtil.sysDataDb.getDownloadId(download_code);
            }
        }

        public void loadModuleXML()
        {
            resolveDownloadId();
            string xmlStr = null;
            // Without a stored row, xmlStr stays null and the import parses empty text; either way
            // the result replaces downloadedModuleV.
            if (download_id > 0)
            {
                xmlStr = AppUtil.sysDataDb.getDownloadDetail(download_id, "MODULE");
            }
            downloadedModuleV = importModuleXML(xmlStr);
        }

        public void loadPriceXML()
        {
            resolveDownloadId();
            string xmlStr = null;
            if (download_id > 0)
            {
                xmlStr = AppUtil.sysDataDb.getDownloadDetail(download_id, "PRICE");
            }
            downloadedPriceV = importPriceXML(xmlStr);
        }

        /// <summary>
        /// Downloads, imports and stores the module catalogue; without forceRefresh only when it
        /// was not refreshed today. A stop request leaves the stored catalogue unchanged.
        /// </summary>
        public void downloadModuleXML(bool forceRefresh)
        {
            // Without forceRefresh, a site already refreshed today is not fetched again.
            if (!forceRefresh && isTodayFreshedModule())
            {
                return;
            }
            string xmlStr = loadXML(MODULE_XML);
            // Checking after the fetch and again after the parse means a stopped run neither
            // writes the database nor replaces downloadedModuleV.
            if (isStopped())
            {
                return;
            }
            MyVector moduleV = importModuleXML(xmlStr);
            if (isStopped())
            {
                return;
            }
            // The raw XML is stored, not the parsed list, so loadModuleXML can parse it again
            // later without a download.
            refreshDb("MODULE", xmlStr);
            // Replaced only after the store step, so the list held always matches a catalogue that
            // reached the database.
            downloadedModuleV = moduleV;
        }

        public void downloadPriceXML(bool forceRefresh)
        {
            // Same steps as downloadModuleXML, applied to prices.xml and the PRICE detail.
            if (!forceRefresh && isTodayFreshedPrice())
            {
                return;
            }
            string xmlStr = loadXML(PRICE_XML);
            if (isStopped())
            {
                return;
            }
            MyVector priceV = importPriceXML(xmlStr);
            if (isStopped())
            {
                return;
            }
            refreshDb("PRICE", xmlStr);
            downloadedPriceV = priceV;
        }

        private string loadXML(string fileName)
        {
            // Example: startUrl ending in "/download_de/module/" gives that folder plus
            // "modules.xml".
            string url = startUrl + fileName;
            if (stopInterface != null)
            {
                stopInterface.displayMessage("loadAndimportXML", url, "", null);
            }
            // The response is read as UTF-8, and stopInterface is passed on so the fetch itself
            // can see a stop request.
            return MyUtilBase.getHttpUrlData(url, "UTF-8", stopInterface);
        }

        /// <summary>
        /// Stores the downloaded XML under the site's row of the download table (creating it on
        /// the first download) and records the day of the refresh.
        /// </summary>
        private void refreshDb(string detailType, string xmlStr)
        {
            if (stopInterface != null)
            {
                stopInterface.displayMessage("refreshDb", download_code, "", null);
            }
            // The id lookup, row write, detail write and refresh date run under MyCon.syncVar, so
            // other code that locks the same object cannot interleave with them.
            lock (MyCon.syncVar)
            {
                MySysDataDbSQL sql = AppUtil.sysDataDb;
                resolveDownloadId();
                // setDownload returns the row id, which is kept so later calls skip the lookup.
                download_id = sql.setDownload(download_id, download_code, startUrl);
                sql.setDownloadDetail(download_id, detailType, xmlStr);
                // The key joins the detail type and the site code, so each site keeps a separate
                // date for its modules and for its prices.
                sql.setProperty("DOWNLOAD_REFRESH_DATETIME_" + detailType + "_" + download_code, MyUtilBase.getInstallDateTimeString(DateTime.Now));
            }
        }

        private DateTime? getRefreshDate(string detailType)
        {
            DateTime? refreshDate = null;
            // A missing property comes back as "", which leaves the date null.
            string refreshDateStr = AppUtil.sysDataDb.getProperty("DOWNLOAD_REFRESH_DATETIME_" + detailType + "_" + download_code, "");
            if (!MyUtilBase.isEmpty(refreshDateStr))
            {
                refreshDate = MyUtilBase.getInstallDateTime(refreshDateStr);
            }
            return refreshDate;
        }

        public bool isTodayFreshedModule()
        {
            resolveDownloadId();
            // Needs both a stored row and a refresh date of today; a date from yesterday returns
            // false, so the next download without forceRefresh fetches again.
            return download_id > 0 && MyUtilBase.isToday(getRefreshDate("MODULE"));
        }

        public bool isTodayFreshedPrice()
        {
            resolveDownloadId();
            return download_id > 0 && MyUtilBase.isToday(getRefreshDate("PRICE"));
        }

        /// <summary>
        /// Parses &lt;module&gt; elements: attributes code, type, shareware, sharewarename, lang,
        /// free, date, size, url, name and a &lt;description&gt; child (text or CDATA).
        /// </summary>
        private MyVector importModuleXML(string xmlStr)
        {
            MyVector moduleV = new MyVector();
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "START", "", null);
            }
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isDecodeHtml = true;
            // A null xmlStr is parsed as empty text.
            htmlParser.parse(xmlStr == null ? "" : xmlStr);
            // module is the entry being filled and fieldElem the last child tag opened inside it;
            // text is taken only while both are set.
            MyModule module = null;
            MyHtmlElement fieldElem = null;
            for (int i = 0; i < htmlParser.elemV.size(); i++)
            {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (elem.isText)
                {
                    // Only non-blank text inside a description child counts, so the whitespace
                    // between tags is skipped; a later text in the same description overwrites an
                    // earlier one.
                    if (module != null && fieldElem != null && "description".Equals(fieldElem.tagName) && !MyUtilBase.isEmpty(elem.text.Trim()))
                    {
                        module.moduleDescription = elem.text.Trim();
                    }
                }
                else if (elem.isStartTag && "module".Equals(elem.tagName))
                {
                    module = new MyModule();
                    module.moduleCode = elem.getAttributeValue("code");
                    module.moduleType = elem.getAttributeValue("type");
                    module.sharewareType = elem.getAttributeValue("shareware");
                    module.sharewareName = elem.getAttributeValue("sharewarename");
                    module.lang = elem.getAttributeValue("lang");
                    // Only "Y", in any case, marks a module free; a missing attribute or any other
                    // value gives false.
                    module.isFree = MyExtensions.equalsIgnoreCase("Y", elem.getAttributeValue("free"));
                    string dateStr = elem.getAttributeValue("date");
                    if (!MyUtilBase.isEmpty(dateStr))
                    {
                        module.moduleDate = MyUtilBase.getInstallDateTime(dateStr);
                    }
                    long size;
                    // A missing or non-numeric size leaves downloadSize as it was instead of
                    // throwing.
                    if (long.TryParse(elem.getAttributeValue("size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out size))
                    {
                        module.downloadSize = size;
                    }
                    module.downloadUrl = elem.getAttributeValue("url");
                    module.moduleName = elem.getAttributeValue("name");
                    // The module is listed as soon as its start tag is read; description text that
                    // follows fills the same object.
                    moduleV.add(module);
                    fieldElem = null;
                    // A self-closed <module .../> has no children, so it is finished at once.
                    if (elem.isEndTag)
                    {
                        module = null;
                    }
                }
                else if (elem.isStartTag)
                {
                    // Any other start tag becomes the current field, whose text the next text
                    // element may fill.
                    fieldElem = elem;
                }
                else if (elem.isEndTag)
                {
                    if ("module".Equals(elem.tagName))
                    {
                        module = null;
                    }
                    // Every end tag clears the field, so text after </description> is not taken as
                    // a description.
                    fieldElem = null;
                }
            }
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "END", "", null);
            }
            return moduleV;
        }

        /// <summary>
        /// Parses &lt;price sharewaretypes="A,B"&gt; elements with &lt;title&gt; and
        /// &lt;description&gt; children (HTML as text or CDATA) and &lt;buy&gt; children with the
        /// attributes type, url, price, currency, vat, maintext, subtext, priceplustext, platform,
        /// notplatform.
        /// </summary>
        private MyVector importPriceXML(string xmlStr)
        {
            MyVector priceV = new MyVector();
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "START", "", null);
            }
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isDecodeHtml = true;
            htmlParser.parse(xmlStr == null ? "" : xmlStr);
            MyModulePrice price = null;
            MyHtmlElement fieldElem = null;
            for (int i = 0; i < htmlParser.elemV.size(); i++)
            {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (elem.isText)
                {
                    if (price != null && fieldElem != null && !MyUtilBase.isEmpty(elem.text.Trim()))
                    {
                        if ("title".Equals(fieldElem.tagName))
                        {
                            price.title = elem.text.Trim();
                        }
                        else if ("description".Equals(fieldElem.tagName))
                        {
                            price.priceDescription = elem.text.Trim();
                        }
                    }
                }
                else if (elem.isStartTag && "price".Equals(elem.tagName))
                {
                    price = new MyModulePrice();
                    // The listed types come from one comma-separated attribute, e.g.
                    // sharewaretypes="A,B" for two licence types.
                    price.sharewareTypeV = MyUtilBase.tokenize(elem.getAttributeValue("sharewaretypes"), ", ");
                    priceV.add(price);
                    fieldElem = null;
                }
                else if (elem.isStartTag && "buy".Equals(elem.tagName))
                {
                    // A buy element outside any price element is ignored.
                    if (price != null)
                    {
                        MyModulePriceBuy buy = new MyModulePriceBuy();
                        buy.buyType = elem.getAttributeValue("type");
                        buy.buy = elem.getAttributeValue("url");
                        buy.price = elem.getAttributeValue("price");
                        buy.currency = elem.getAttributeValue("currency");
                        buy.vat = elem.getAttributeValue("vat");
                        buy.buyMainText = elem.getAttributeValue("maintext");
                        buy.buySubText = elem.getAttributeValue("subtext");
                        buy.buyPricePlusText = elem.getAttributeValue("priceplustext");
                        buy.platform = elem.getAttributeValue("platform");
                        buy.notPlatform = elem.getAttributeValue("notplatform");
                        price.buyV.add(buy);
                    }
                    // Clears the field so text after a buy tag is not taken as a title or
                    // description.
                    fieldElem = null;
                }
                else if (elem.isStartTag)
                {
                    fieldElem = elem;
                }
                else if (elem.isEndTag)
                {
                    if ("price".Equals(elem.tagName))
                    {
                        price = null;
                    }
                    fieldElem = null;
                }
            }
            if (stopInterface != null)
            {
                stopInterface.displayMessage("importXML", "END", "", null);
            }
            return priceV;
        }

        public MyVector getModulesForShareware(string shareware)
        {
            MyVector moduleV = new MyVector();
            for (int i = 0; i < downloadedModuleV.size(); i++)
            {
                MyModule module = (MyModule)downloadedModuleV.get(i);
                // The shareware type compares exactly, with case; a null shareware matches modules
                // without a type.
                if (string.Equals(shareware, module.sharewareType))
                {
                    moduleV.add(module);
                }
            }
            return moduleV;
        }

        /// <summary>
        /// True when value is in cond (or cond is empty) and not in notCond.
        /// </summary>
        private static bool isValueOk(string cond, string notCond, string value)
        {
            // Each listed item is compared with the value case-insensitively.
            return isAnyOk(cond, notCond, item => MyExtensions.equalsIgnoreCase(item, value));
        }

        public static bool isLangOk(string cond, string notCond, string lang)
        {
            return isValueOk(cond, notCond, lang);
        }

        public static bool isPlatformOk(string cond, string notCond)
        {
            return isValueOk(cond, notCond, MyRegWeb.getPlatformStr());
        }

        public static bool isPrgLangOk(string cond, string notCond)
        {
            return isValueOk(cond, notCond, MyLanguageUtil.getCurLanguageCode());
        }

        public static bool isHostLangOk(string cond, string notCond)
        {
            return isValueOk(cond, notCond, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
        }

        public static bool isLocaleOk(string cond, string notCond)
        {
            return isValueOk(cond, notCond, MyLanguageUtil.getLocaleLanguage());
        }

        public static bool isEmailOk(string cond, string notCond)
        {
            return isValueOk(cond, notCond, MyRegWeb.getDefRegWeb().email);
        }

        public static bool isCountryOk(string cond, string notCond)
        {
            // Example: with the current region Germany, isCountryOk("DE,AT", "") is true and
            // isCountryOk("", "DE") is false.
            return isValueOk(cond, notCond, RegionInfo.CurrentRegion.TwoLetterISORegionName);
        }

        public static bool isCountry3Ok(string cond, string notCond)
        {
            // Compares the three-letter region name, e.g. "DEU" for Germany.
            return isValueOk(cond, notCond, RegionInfo.CurrentRegion.ThreeLetterISORegionName);
        }

        /// <summary>
        /// cond: at least one listed module's word list is on disk; notCond: none is.
        /// </summary>
        public static bool isModuleDownloadedOk(string cond, string notCond)
        {
            // Each listed item is a module code, turned into the path of that module's word list
            // file.
            return isAnyOk(cond, notCond, code => new File(MyDbUtil.getModuleFileName(code)).exists());
        }

        /// <summary>
        /// A module counts as registered when its loaded word list's licence type is registered.
        /// </summary>
        public static bool isModuleRegisteredOk(string cond, string notCond)
        {
            return isAnyOk(cond, notCond, code =>
            {
                MyWordLearningDbFile db = MyDbUtil.getWordDb(code);
                // A module whose word list is not loaded counts as not registered.
                return db != null && MyRegUtil.myReg.isRegistered(db.getSharewareType());
            });
        }

        public static bool isSharewareRegisteredOk(string cond, string notCond)
        {
            // Here the listed items are licence types, checked directly.
            return isAnyOk(cond, notCond, type => MyRegUtil.myReg.isRegistered(type));
        }

        /// <summary>
        /// An empty cond allows every value, and an empty notCond excludes none. Example with value
        /// "en": cond "de,en" matches, but notCond "en" also matches, so false; with value "fr",
        /// cond fails, so false; with both lists empty, true.
        /// </summary>
        private static bool isAnyOk(string cond, string notCond, Func<string, bool> test)
        {
            if (!MyUtilBase.isEmpty(cond) && !isAny(cond, test))
            {
                return false;
            }
            if (!MyUtilBase.isEmpty(notCond) && isAny(notCond, test))
            {
                return false;
            }
            return true;
        }

        // Condition lists are comma separated, e.g. lang="de,en".
        private static bool isAny(string listStr, Func<string, bool> test)
        {
            // The list is split by MyUtilBase.tokenize with ", " as the separator string, and the
            // first passing item ends the search.
            MyVector v = MyUtilBase.tokenize(listStr, ", ");
            for (int i = 0; i < v.size(); i++)
            {
                if (test((string)v.get(i)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
