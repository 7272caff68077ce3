/*
 * Tests a download site's module catalogue and price list: fetching the XML, reading it back into
 * module and price objects, and asking MyDownloadStatus which modules still need downloading. Some
 * tests write their own catalogue or price XML with testSite into a folder served under the home
 * page URL, and then download from there. What MyDownloadStatus reports depends on file times and
 * registration state, so a test that changes a file time sets it back in a finally block.
 */
using System;
using System.IO;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void downloadedWordListIsOpened()
        {
            // Once the modules are downloaded, the A1 word list can be opened.
            TestProgram.downloadModules();
            Assert.NotNull(MyDbUtil.getWordDb("A1"));
        }

        [Fact]
        public void catalogueIsStoredAndReadBackWithTheModuleFields()
        {
            TestProgram.start();
            MyDownloadSite site = MyDownloadSite.getDownloadSiteForModuleCode("MIN");
            // Sites in this file get a StopRecorder as their stopInterface before
            // downloadModuleXML runs, as testSite does too.
            site.stopInterface = new StopRecorder();
            // downloadModuleXML stores the catalogue and loadModuleXML parses it into module
            // objects, so this order is needed before reading any module field.
            site.downloadModuleXML(true);
            site.loadModuleXML();

            Assert.True(site.isTodayFreshedModule());
            // The first module listed for the ENDEA1 shareware type is A1.
            MyModule module = (MyModule)site.getModulesForShareware("ENDEA1").get(0);
            Assert.Equal("A1", module.moduleCode);
            // getModuleRealType turns the catalogue entry into the status's own type code, here
            // "wl".
            Assert.Equal("wl", new MyDownloadStatus(site).getModuleRealType(module));
            Assert.False(module.isFree);
            Assert.Equal(new DateTime(2024, 1, 1), (DateTime)module.moduleDate);
            Assert.Equal("download_de/module/ENDE_A1.zip", module.downloadUrl);
            Assert.Contains("<b>A1</b>", module.moduleDescription);
            // A float in megabytes, so a narrow range is checked instead of an exact value.
            Assert.InRange(module.getDownloadSizeMB(), 0.005f, 0.006f);
        }

        [Fact]
        public void wordListIsNeededAgainWhenOlderThanTheCatalogue()
        {
            TestProgram.downloadModules();
            MyDownloadSite site = MyDownloadSite.getDownloadSiteForModuleCode("MIN");
            // Right after downloading, the status lists nothing to fetch.
            Assert.Equal(0, new MyDownloadStatus(site).needToDownloadModuleV.size());

            string wl = MyDbUtil.getModuleFileName("A1");
            try
            {
                // Backdate the word list so it is older than its catalogue entry; a new
                // MyDownloadStatus compares the two and lists A1 again.
                System.IO.File.SetLastWriteTime(wl, new DateTime(2023, 12, 31, 23, 0, 0));
                MyDownloadStatus status = new MyDownloadStatus(site);
                Assert.Equal("A1", ((MyModule)status.needToDownloadModuleV.get(0)).moduleCode);
                Assert.True(status.isNeedToRefresh("MIN"));
                // A refresh alone is offered, not forced (AppUIUtil.runWithDownloadCheck2).
                Assert.False(status.mustDownload("A1"));
            }
            finally
            {
                // A current file time makes A1 up to date again for later tests.
                System.IO.File.SetLastWriteTime(wl, DateTime.Now);
            }
        }

        // G5: audio and images of a level module only when free or registered; the tests run unregistered.
        [Fact]
        public void paidAudioOfALevelModuleIsNotOfferedUnregistered()
        {
            // Two module families. For B1, the word list and the free images are offered, but the
            // paid audio is not while unregistered. The DLX family is not under that rule, so its
            // paid audio is still offered.
            MyDownloadSite site = testSite("modules.xml",
                "<modules>\n"
                + "<module code=\"B1\" type=\"WL\" shareware=\"ENDEB1\" free=\"N\" date=\"2024-01-01 00:00:00\" size=\"1000\" url=\"b1.zip\"/>\n"
                + "<module code=\"B1_AUDIO\" type=\"AUDX\" shareware=\"ENDEB1\" free=\"N\" date=\"2024-01-01 00:00:00\" size=\"1000\" url=\"b1a.zip\"/>\n"
                + "<module code=\"B1_IMG\" type=\"IMGX\" shareware=\"ENDEB1\" free=\"Y\" date=\"2024-01-01 00:00:00\" size=\"1000\" url=\"b1i.zip\"/>\n"
                + "<module code=\"DLX\" type=\"WL\" shareware=\"ENDEDLX\" free=\"N\" date=\"2024-01-01 00:00:00\" size=\"1000\" url=\"x.zip\"/>\n"
                + "<module code=\"DLX_AUDIO\" type=\"AUDX\" shareware=\"ENDEDLX\" free=\"N\" date=\"2024-01-01 00:00:00\" size=\"1000\" url=\"xa.zip\"/>\n"
                + "</modules>\n");
            site.downloadModuleXML(true);

            MyDownloadStatus status = new MyDownloadStatus(site);
            Assert.False(status.isRegistered("B1"));
            // The expected array follows catalogue order with B1_AUDIO left out.
            Assert.Equal(new[] { "B1", "B1_IMG", "DLX", "DLX_AUDIO" }, codes(status.needToDownloadModuleV));
            Assert.True(status.isNeedToDownload("B1"));
            // This is true here, with B1, DLX and DLX_AUDIO in the list.
            Assert.True(status.isNeedToDownloadNotA1A2B1B2TOURECON());
        }

        // The price list, read as MyLearnSharewareDialog.loadBuy/loadBuy2 read it; filling the shop URL and
        // opening the browser (startWebBuy behind MySharewareDialog.checkLogin) is left to the running program.
        [Fact]
        public void priceListOffersThePackageForPurchase()
        {
            TestProgram.start();
            MyDownloadSite site = MyDownloadSite.getDownloadSiteForModuleCode("");
            // Download the price list at most once a day; loadPriceXML then reads the stored copy
            // either way.
            if (!site.isTodayFreshedPrice())
            {
                site.downloadPriceXML(true);
            }
            site.loadPriceXML();

            MyModulePrice price = (MyModulePrice)site.downloadedPriceV.get(0);
            Assert.True(price.hasValidBuy());
            Assert.Equal("ENDEA1", (string)price.sharewareTypeV.get(0));
            // The package is not registered, so buying it is what the dialog would offer.
            Assert.False(MyRegUtil.myReg.isRegistered("ENDEA1"));
            Assert.Equal("<b>Englisch A1</b>", price.title);
            Assert.Equal(2, price.getValidBuys().size());
            MyModulePriceBuy buy = price.getFirstValidBuy();
            // Of the two valid buys, the first formats its price with two decimals and the
            // currency.
            Assert.Equal("9.90 EUR", buy.getPriceStr(false, false));
            // The stored buy URL still holds the bracketed placeholders and the XML-escaped
            // ampersand.
            Assert.Contains("email=[EMAIL]&amp;name=[FULLNAME]", buy.buy);
        }

        [Fact]
        public void buysForOtherPlatformsOrWithoutShopAreNotValid()
        {
            // In the first price, on PC, the Google buy fails its platform while PayPal and
            // ShareIt pass, giving two valid buys with PayPal first in XML order. In the second
            // price, the web buy with notplatform PC fails, and the other has no url, so neither
            // is valid.
            MyDownloadSite site = testSite("prices.xml",
                "<prices>\n"
                + "<price sharewaretypes=\"ENDEB1,ENDEB2\"><title>B</title>\n"
                + "<buy type=\"Google\" url=\"http://shop/g\" platform=\"ANDROID\" price=\"1\"/>\n"
                + "<buy type=\"PayPal\" url=\"http://shop/p\" platform=\"PC\" price=\"2\"/>\n"
                + "<buy type=\"ShareIt\" url=\"http://shop/s\" notplatform=\"ANDROID\" price=\"3\"/>\n"
                + "</price>\n"
                + "<price sharewaretypes=\"ENDEB2\"><title>C</title>\n"
                + "<buy type=\"web\" url=\"http://shop/w\" notplatform=\"PC\" price=\"4\"/>\n"
                + "<buy type=\"web\" price=\"5\"/>\n"
                + "</price>\n"
                + "</prices>\n");
            site.downloadPriceXML(true);

            MyModulePrice several = (MyModulePrice)site.downloadedPriceV.get(0);
            Assert.Equal(2, several.sharewareTypeV.size());
            Assert.Equal(2, several.getValidBuys().size());
            Assert.Equal("PayPal", several.getFirstValidBuy().buyType);
            Assert.False(((MyModulePrice)site.downloadedPriceV.get(1)).hasValidBuy());
        }

        // A test-local download site whose folder the stand-in serves from its copy of the data.
        internal static MyDownloadSite testSite(string fileName, string xml)
        {
            // Write the XML under the server data folder, then point a DLTEST site at the matching
            // path under the home page URL, so the site's download methods fetch this file.
            TestProgram.start();
            string dir = Path.Combine(TestProgram.serverData, "download_dltest", "module");
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, fileName), xml);
            MyDownloadSite site = new MyDownloadSite(-1, -1, "DLTEST", MyHomePageUtil.getMyHomePage(false) + "/download_dltest/module/", "");
            site.stopInterface = new StopRecorder();
            return site;
        }

        /// <summary>
        /// Module codes in list order, so an array comparison checks both the members and their
        /// order.
        /// </summary>
        private static string[] codes(MyVector moduleV)
        {
            string[] ret = new string[moduleV.size()];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = ((MyModule)moduleV.get(i)).moduleCode;
            }
            return ret;
        }
    }
}
