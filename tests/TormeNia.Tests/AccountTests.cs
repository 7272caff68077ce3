using System;
using System.IO;
using System.Linq;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class AccountTests
    {
        /// <summary>A settings database created as AppUtil.initSysProperties creates one, in a file of its own.</summary>
        internal static MySysDataDbSQL createSettingsDb()
        {
            TestProgram.start();
            string dir = Path.Combine(TestProgram.home, "settings-dbs");
            Directory.CreateDirectory(dir);
            // A GUID file name gives each call an empty database of its own, so no test sees
            // another's settings.
            MySysDataDbSQL db = new MySysDataDbSQL(Path.Combine(dir, Guid.NewGuid().ToString("N") + ".db"), true);
            db.createDb("MySysData", "MySysData", null);
            db.myInit();
            return db;
        }

        /// <summary>Runs a test that sets other settings databases, then puts the main one back.</summary>
        internal static void withOwnSettingsDbs(Action test)
        {
            TestProgram.start();
            MySysDataDbSQL main = AppUtil.sysDataDb;
            try
            {
                test();
            }
            finally
            {
                // This runs in finally, so the main database comes back even when an assertion
                // inside test throws, and later tests keep the shared settings.
                AppUtil.sysDataDb = main;
            }
        }

        internal static string newEmail()
        {
            // Ten hex digits of a new GUID make an address that no earlier test has registered on
            // the server.
            return "user-" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@test.example";
        }

        /// <summary>
        /// What MyRegCodeLoginDialog.checkAndSave and checkAndSave2 do with the typed login data
        /// (beneath their progress dialogs): the properties, REG_GET_EMAIL, then REG_USER.
        /// </summary>
        internal static MyRegWeb saveLogin(string email, string password, string name)
        {
            AppUtil.sysDataDb.setProperty("USEREMAIL", email);
            AppUtil.sysDataDb.setProperty("USERNAME", name);
            AppUtil.sysDataDb.setProperty("USERPW", MyRegWeb.getEncryptedEmailPassword(password));
            AppUtil.sysDataDb.setProperty("EMAIL_RANDOM", "");
            MyRegWeb regWeb = new MyRegWeb(email, password, name);
            regWeb.listEmail();
            // getErrors is the assertion message, so a failure shows the server's error text.
            Assert.False(regWeb.isError(), regWeb.getErrors());
            regWeb.registerUser("");
            Assert.False(regWeb.isError(), regWeb.getErrors());
            return regWeb;
        }

        [Fact]
        public void loginDataCreatesTheAccountAndReadsItBackWithTheDecryptedPassword()
        {
            withOwnSettingsDbs(() =>
            {
                // MyRegCodeLoginDialog's form and progress dialogs are left to the running program.
                AppUtil.sysDataDb = createSettingsDb();
                string email = newEmail();
                MyRegWeb unknown = new MyRegWeb(email, "", "");
                unknown.listEmail();
                Assert.False(unknown.isError());
                Assert.Null(unknown.emailObject);

                MyRegWeb created = saveLogin(email, "Geheim-ä1", "Jürgen Müller & Co");
                created.listProductNumbers();
                Assert.False(created.isError());
                Assert.Equal(0, created.productNumberV.size());

                // MySharewareDialog.checkLogin: the stored login, with the server's password decrypted and compared.
                MyRegWeb stored = MyRegWeb.getDefRegWeb();
                stored.listEmail();
                Assert.Equal(email, stored.emailObject.email);
                Assert.Equal("Jürgen Müller & Co", stored.emailObject.fullname);
                // The password kept in the settings, read back through getDefRegWeb, must equal
                // the typed one. It must also equal the server's copy, checked on the next line.
                Assert.Equal("Geheim-ä1", stored.password);
                Assert.Equal(stored.password, stored.emailObject.password);

                MyRegWeb wrong = new MyRegWeb(email, "geheim-ä1", "Jürgen Müller & Co");
                wrong.listEmail();
                Assert.NotEqual(wrong.password, wrong.emailObject.password);

                saveLogin(email, "Neu-2", "Jürgen Müller & Co");
                stored = MyRegWeb.getDefRegWeb();
                stored.listEmail();
                Assert.Equal("Neu-2", stored.emailObject.password);
            });
        }

        [Fact]
        public void withNoLoginSavedTheAccountIsEmptyAndFeedItemsForEmptyEmailsAreKept()
        {
            withOwnSettingsDbs(() =>
            {
                AppUtil.sysDataDb = createSettingsDb();
                MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                Assert.Equal("", regWeb.email);
                Assert.Equal("", regWeb.password);

                MyDownloadBlog blog = MyDownloadBlog.getDefSite();
                // This blog's condition asks for an empty e-mail. With no login saved it must stay
                // in myBlogV.
                blog.importXML("<source><blog><code>newcomers</code><condition emailempty=\"yes\"/></blog></source>");
                Assert.Equal("newcomers", ((MyBlog)blog.myBlogV.get(0)).code);
            });
        }

        [Fact]
        public void registrationIsRefusedByTheServerAndNothingGetsRegistered()
        {
            TestProgram.downloadModules();
            // The word database A1 comes from the downloaded modules, which is why downloadModules
            // runs first.
            string sharewareType = MyDbUtil.getWordDb("A1").getSharewareType();
            Assert.Equal("ENDEA1", sharewareType);
            withOwnSettingsDbs(() =>
            {
                AppUtil.sysDataDb = createSettingsDb();
                MyRegWeb regWeb = saveLogin(newEmail(), "pw-reg", "Reg User");
                MyVector registered = regWeb.registerAll();
                Assert.Equal(0, registered.size());
                Assert.Equal(0, regWeb.productNumberV.size());

                // The error message box of registerProductNumber is left to the running program.
                Assert.ThrowsAny<Exception>(() => regWeb.registerProductNumber("PCENDEA1-12A-34B-56C"));
                Assert.Contains("PCENDEA1-12A-34B-56C", regWeb.getErrors());
                Assert.False(MyRegUtil.myReg.isRegistered(sharewareType));
            });
        }

        [Fact]
        public void productNumberListGivesSharewareTypesAndFreeLicences()
        {
            TestProgram.start();
            MyRegWeb regWeb = new MyRegWeb("", "", "");
            // This is parsed locally, with no server call. The percent-encoded string1 must come
            // out decoded, as checked for b1, and lookups by product number ignore case, as the
            // lower- and upper-case calls below show.
            regWeb.importXML(
                "<productnumber productnumber=\"PCENDEB1-12A-34B-56C\" reglevel=\"1\" licensenumber=\"0\" salesperson=\"\" string1=\"module_code%3DB1\" expirationdate=\"\" createdate=\"2024-01-02 10:00:00\" requestdate=\"\">\n"
                + "<computer computer=\"OTHER-PC\" computerchecksum=\"1234\" host1=\"other-host\" host2=\"other-device\" platform=\"PC\" ossystem=\"Unix\" createdate=\"2024-01-02 10:00:00\"/>\n"
                + "</productnumber>\n"
                + "<productnumber productnumber=\"xpcendea2-99z\" reglevel=\"1\" licensenumber=\"3\" expirationdate=\"2030-12-31\"></productnumber>\n", true);
            Assert.False(regWeb.isError());
            Assert.Equal(2, regWeb.productNumberV.size());

            MyRegWebProductNumber b1 = regWeb.getProductNumber("pcendeb1-12a-34b-56c");
            Assert.Equal("ENDEB1", b1.getSharewareTypes().sharewareTypeV.get(0));
            Assert.Equal("module_code=B1", b1.string1Str);
            Assert.False(b1.isThisCoumputer());
            Assert.Null(b1.expirationDate);
            Assert.Equal(1, b1.getAvailableLicenseNumber());

            MyRegWebProductNumber a2 = regWeb.getProductNumber("XPCENDEA2-99Z");
            Assert.Equal("ENDEA2", a2.getSharewareTypes().sharewareTypeV.get(0));
            Assert.Equal(new DateTime(2030, 12, 31), a2.expirationDate);
            Assert.Equal(3, a2.getAvailableLicenseNumber());
            Assert.Same(b1, regWeb.getProductNumbersForShareware("ENDEB1", true).get(0));
        }

        [Fact]
        public void forgottenPasswordIsSentToTheServerInClearText()
        {
            withOwnSettingsDbs(() =>
            {
                AppUtil.sysDataDb = createSettingsDb();
                string email = newEmail();
                saveLogin(email, "vergessen-7", "Forgetful");

                // MySharewareDialog.forgotPassword once its confirmation dialog is answered; the dialogs are left to the running program.
                MyRegWeb regWeb = MyRegWeb.getDefRegWeb();
                regWeb.listEmail();
                // The password sent is the server's copy read by listEmail, as in the dialog's
                // forgotten-password path.
                regWeb.password = regWeb.emailObject.password;
                regWeb.sendEmail(LanguageResources.Resources.Forgotten_password, LanguageResources.Resources.Your_current_password_is_ + " " + regWeb.password);
                Assert.False(regWeb.isError(), regWeb.getErrors());

                string mail = Directory.GetFiles(Path.Combine(TestProgram.serverData, "received"), "email-*")
                    .Select(f => System.IO.File.ReadAllText(f)).Single(t => t.Contains("email=" + email + "\n"));
                Assert.Contains("subject=" + LanguageResources.Resources.Forgotten_password + "\n", mail);
                Assert.Contains("vergessen-7", mail);
            });
        }
    }
}
