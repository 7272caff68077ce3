/*
 * Handles program registration and licensing state. It reads and caches whether the program runs
 * as freeware or shareware and creates or collects per-module registration records. It also
 * validates e-mail addresses, product numbers and registration codes. The product number and the
 * host name are turned into checksum strings, and a registration code is accepted only if it
 * equals the code rebuilt from them. Several static methods go through the static myReg, which the
 * constructor assigns, so an instance must exist before those methods are used.
 */
using System;

namespace TormeNia.Main
{
    public class MyRegUtil
    {
        /// <summary>
        /// Full version string; getProgramVersion trims it for display, and new records store it
        /// untouched as maxProgramVersion.
        /// </summary>
        public const string programVersion = "4.5.0";
        /// <summary>
        /// When true, addSharewares gives new records twice the module's unregistered-day
        /// allowance.
        /// </summary>
        public static bool CD_VERSION;
        /// <summary>
        /// Shared by all static methods; each new MyRegUtil instance replaces it with a fresh
        /// MyReg.
        /// </summary>
        public static MyReg myReg;
        /// <summary>
        /// Cache for isPrgRegModeShareware; null means the stored mode has not been read since the
        /// last change.
        /// </summary>
        private static bool? _isPrgRegModeShareware = null;
        /// <summary>
        /// Lazily built by getInstalledRecords and then reused as is; the shown code does not clear
        /// it.
        /// </summary>
        public static MyVector installedRecordsV;

        /// <summary>
        /// Static methods that read myReg depend on this constructor (or other code) having
        /// assigned it first.
        /// </summary>
        public MyRegUtil()
        {
            myReg = new MyReg();
        }

        public static string getProgramVersion()
        {
            // A trailing ".0" is dropped, so "4.5.0" shows as "4.5", while "4.5.1" is returned
            // unchanged.
            if (programVersion.endsWith(".0")) return programVersion.substring(0, programVersion.length() - 2);
            return programVersion;
        }

        public static string getPrgRegMode()
        {
            // An absent SFMODE property is read as "FW", so freeware is the default mode.
            return AppUtil.sysDataDb.getProperty("SFMODE", "FW");
        }

        private static void setPrgRegMode(string textStr)
        {
            AppUtil.sysDataDb.setProperty("SFMODE", textStr);
        }

        public static MyRegRecord getPrgRecord()
        {
            return myReg.getRecord(MyModule.getPrgSharewareType());
        }

        public static void setPrgRegModeFreeware()
        {
            setPrgRegMode("FW");
            // Clearing the cache makes the next isPrgRegModeShareware call re-read the stored
            // mode; the private setter alone does not do this.
            _isPrgRegModeShareware = null;
        }

        public static void setPrgRegModeShareware()
        {
            setPrgRegMode("SW");
            _isPrgRegModeShareware = null;
        }

        /// <summary>
        /// Only the exact value "SW" counts as shareware; any other stored value, including the
        /// "FW" default, gives false.
        /// </summary>
        public static bool isPrgRegModeShareware()
        {
            if (!_isPrgRegModeShareware.HasValue)
            {
                var a = getPrgRegMode();
                if ("SW".equals(a))
                    _isPrgRegModeShareware = true;
                else
                    _isPrgRegModeShareware = false;
            }

            return _isPrgRegModeShareware.Value;
        }

        /// <summary>
        /// A missing record for the program's shareware type is treated as not registered rather
        /// than failing.
        /// </summary>
        public static bool isPrgRegistered()
        {
            var record = getPrgRecord();
            if (record != null && myReg.isRegistered(record))
                return true;
            return false;
        }

        public static string getSharewareName(string shareware)
        {
            return getSharewareName(shareware, AppUtil.isAndroid(), MyModule.getPrgSharewareRegLevel());
        }

        public static string getSharewareName(string shareware, int reglevel)
        {
            return getSharewareName(shareware, AppUtil.isAndroid(), reglevel);
        }

        /// <summary>
        /// Picks a display name from the download site's module list in three passes: a module
        /// whose language matches the current UI language, then an "en" module, then the first
        /// module. Only non-empty sharewareName values count. If the list is empty or the fallback
        /// module has no name, the incoming shareware string itself is returned.
        /// </summary>
        public static string getSharewareName(string shareware, bool isAndroid, int reglevel)
        {
            var prgTitleName = shareware;
            var downloadSite = MyDownloadSite.getDownloadSiteForModuleCode("");
            var dbs = MyDbUtil.getDbsForShareware(shareware);
            var moduleCodeV = new MyVector(dbs.size());
            for (var i = 0; i < dbs.size(); i++)
            {
                var db = (MyDb)dbs.get(i);
                moduleCodeV.add(db.getDbModuleCode());
            }

            // The module XML is loaded before modules are queried for this shareware.
            downloadSite.loadModuleXML();
            MyVector moduleV;

            moduleV = downloadSite.getModulesForShareware(shareware);

            if (moduleV.size() > 0)
            {
                var sharewareNameWasTaken = false;
                for (var j = 0; j < moduleV.size(); j++)
                {
                    var module = (MyModule)moduleV.get(j);
                    if (!MyUtilBase.isEmpty(module.sharewareName) && MyLanguageUtil.getCurLanguageCode().equals(module.lang))
                    {
                        prgTitleName = module.sharewareName;
                        sharewareNameWasTaken = true;
                        break;
                    }
                }

                if (!sharewareNameWasTaken)
                    for (var j = 0; j < moduleV.size(); j++)
                    {
                        var module = (MyModule)moduleV.get(j);
                        if (!MyUtilBase.isEmpty(module.sharewareName) && "en".equals(module.lang))
                        {
                            prgTitleName = module.sharewareName;
                            sharewareNameWasTaken = true;
                            break;
                        }
                    }

                // Last resort: only the first module is checked, and the input string is kept if
                // that module has no name.
                if (!sharewareNameWasTaken)
                {
                    var module = (MyModule)moduleV.get(0);
                    if (!MyUtilBase.isEmpty(module.sharewareName)) prgTitleName = module.sharewareName;
                }
            }

            return prgTitleName;
        }


        /// <summary>
        /// Builds trial records from one DateTime.Now value, so maxDate and lastDate match on every
        /// record made in a single call.
        /// </summary>
        public void addSharewares()
        {
            var d = DateTime.Now;
            var dbV = MyDbUtil.getDbs(true, false);
            for (var i = 0; i < dbV.size(); i++)
            {
                var db = (MyDb)dbV.get(i);
                var sharewareType = db.getSharewareType();
                // The primary type gets a record only when none exists yet, so calling this again
                // leaves existing trial state alone.
                if (db.isSharewareModule() && !myReg.isExistShareware(sharewareType))
                {
                    var sharewareRecord = myReg.getRecord(sharewareType, true);
                    sharewareRecord.maxDate = d;
                    sharewareRecord.lastDate = d;
                    sharewareRecord.suspended = false;
                    sharewareRecord.days = db.getSharewareUnregDays();
                    // For example, 30 unregistered days become 60 when CD_VERSION is set;
                    // startDays below copies whichever value was chosen.
                    if (CD_VERSION) sharewareRecord.days = 2 * db.getSharewareUnregDays();
                    sharewareRecord.host1 = MyUtil.getHostName();
                    sharewareRecord.host2 = MyUtil.getHostName2();
                    sharewareRecord.productNumber = "";
                    sharewareRecord.userName = "";
                    sharewareRecord.userEmail = "";
                    sharewareRecord.startDays = sharewareRecord.days;
                    sharewareRecord.counter = 0;
                    sharewareRecord.maxProgramVersion = programVersion;
                    sharewareRecord.string1Str = "";
                    sharewareRecord.string2Str = "";
                    sharewareRecord.salesperson = "";
                    sharewareRecord.expirationDate = null;
                    // The record is corrected before updateRecord stores it under its type.
                    myReg.correctRecord(sharewareRecord);
                    myReg.updateRecord(sharewareType);
                }

                // Extension types are not checked with isExistShareware, so every call rewrites
                // all of these fields for them, including the dates and day counts.
                if (db.isSharewareModuleExt())
                {
                    var extSharewareTypeV = db.getSharewareTypeExtV();
                    for (var j = 0; j < extSharewareTypeV.size(); j++)
                    {
                        sharewareType = (string)extSharewareTypeV.get(j);
                        var sharewareRecord = myReg.getRecord(sharewareType, true);
                        sharewareRecord.maxDate = d;
                        sharewareRecord.lastDate = d;
                        sharewareRecord.suspended = false;
                        sharewareRecord.days = db.getSharewareUnregDays();
                        if (CD_VERSION) sharewareRecord.days = 2 * db.getSharewareUnregDays();
                        sharewareRecord.host1 = MyUtil.getHostName();
                        sharewareRecord.host2 = MyUtil.getHostName2();
                        sharewareRecord.productNumber = "";
                        sharewareRecord.userName = "";
                        sharewareRecord.userEmail = "";
                        sharewareRecord.startDays = sharewareRecord.days;
                        sharewareRecord.counter = 0;
                        sharewareRecord.maxProgramVersion = programVersion;
                        sharewareRecord.string1Str = "";
                        sharewareRecord.string2Str = "";
                        sharewareRecord.salesperson = "";
                        sharewareRecord.expirationDate = null;
                        myReg.correctRecord(sharewareRecord);
                        myReg.updateRecord(sharewareType);
                    }
                }
            }
        }


        /// <summary>
        /// Collects the program's own record first, then each database's primary and extension
        /// records. contains() keeps any record from being added twice when types overlap.
        /// </summary>
        public static MyVector getInstalledRecords()
        {
            if (installedRecordsV == null)
            {
                var v = new MyVector();

                var sharewareType = MyModule.getPrgSharewareType();
                var record = myReg.getRecord(sharewareType);
                if (record != null && !v.contains(record)) v.add(record);

                var dbV = MyDbUtil.getDbs(true, false);
                for (var i = 0; i < dbV.size(); i++)
                {
                    var db = (MyDb)dbV.get(i);
                    if (db != null && db.isSharewareModule())
                    {
                        sharewareType = db.getSharewareType();
                        // The true flag passed here differs from the plain lookup used for the
                        // program's own record above.
                        var sharewareRecord = myReg.getRecord(sharewareType, true);
                        if (sharewareRecord != null && !v.contains(sharewareRecord)) v.add(sharewareRecord);
                    }

                    if (db != null && db.isSharewareModuleExt())
                    {
                        var extSharewareTypeV = db.getSharewareTypeExtV();
                        for (var j = 0; j < extSharewareTypeV.size(); j++)
                        {
                            sharewareType = (string)extSharewareTypeV.get(j);
                            var sharewareRecord = myReg.getRecord(sharewareType, true);
                            if (sharewareRecord != null && !v.contains(sharewareRecord)) v.add(sharewareRecord);
                        }
                    }
                }

                installedRecordsV = v;
            }

            return installedRecordsV;
        }

        /// <summary>
        /// Returns every record in myReg, sorted, with the program's own record moved to the front
        /// when it is present.
        /// </summary>
        public static MyVector getAllRecords()
        {
            var v = new MyVector();

            foreach (var entry in myReg.recordHashMap) v.add(entry.Value);

            MyUtilBase.sortVectorOneDimension(v, true);

            var prgRecord = getPrgRecord();
            if (v.contains(prgRecord))
            {
                v.remove(prgRecord);
                v.insertElementAt(prgRecord, 0);
            }

            return v;
        }

        public static string checkEmail(string emailStr, string language)
        {
            if (MyUtilBase.isEmpty(emailStr)) return MyUtil.fordit("You_must_fill_in_the_email_field_");
            if (emailStr.indexOf("@") == -1) return MyUtil.fordit("The_email_field_must_contain_a_AT_character_");
            if (emailStr.indexOf(".") == -1)
                return MyUtil.fordit("The_email_field_must_contain_a___character_");
            if (emailStr.indexOf(" ") != -1)
                return MyUtil.fordit("There_is_a_wrong_character_in_the_email_field_");
            return "";
        }

        /// <summary>
        /// Checks a product number in three steps: length, a known prefix, and a checksum. Each
        /// failure shows its own error box and returns false, but empty input returns false
        /// silently.
        /// </summary>
        public bool isProductNumberOk(string cdNumberStr)
        {
            if (MyUtilBase.isEmpty(cdNumberStr)) return false;

            if (cdNumberStr.length() < 6)
            {
                MyUtilBase.msgError(MyUtil.fordit("This product number is not valid or has an incorrect format!"));
                return false;
            }

            var prefixStr = "";
            var mainStr = "";
            var indexChar = cdNumberStr.indexOf("-");
            if (indexChar != -1)
            {
                prefixStr = cdNumberStr.substring(0, indexChar);
                // With a dash, mainStr keeps the dash itself, so its digit pairs sit at offsets 1,
                // 5 and 9.
                mainStr = cdNumberStr.substring(indexChar);
            }
            else
            {
                // Without a dash, the first two characters are taken as the prefix.
                prefixStr = cdNumberStr.substring(0, 2);
                mainStr = cdNumberStr.substring(2);
            }

            // The prefix is looked up with a dash appended; if no shareware type matches it, the
            // number is rejected.
            if (getSharewareTypes(prefixStr + "-").sharewareTypeV.size() == 0)
            {
                MyUtilBase.msgError(MyUtil.fordit("This product number has an incorrect format!"));
                return false;
            }

            // Eight-character numbers starting with "CD" use the older layout: six characters
            // followed by a two-digit checksum computed over those six.
            if (cdNumberStr.startsWith("CD") && cdNumberStr.length() == 8)
            {
                var checkSumStr = MyUtilBase.right(cdNumberStr, 2);
                var testStr = getOldCDNumberCheckSumStr(cdNumberStr.substring(0, 6));
                if (!checkSumStr.equals(testStr))
                {
                    MyUtilBase.msgError(MyUtil.fordit("This product number is not valid or has an incorrect format!"));
                    return false;
                }
            }
            else
            {
                var testStr = "";
                if (mainStr.length() >= 12)
                {
                    // For "XX-12A-34B-56C", mainStr is "-12A-34B-56C", giving "123456".
                    // getSecretStr rebuilds the full number from prefix and digits, and the result
                    // must equal the input exactly, checksum letters included.
                    testStr = mainStr.substring(1, 3) + mainStr.substring(5, 7) + mainStr.substring(9, 11);
                    var i = MyUtilBase.stringToInt(testStr);
                    testStr = getSecretStr(prefixStr, i);
                }

                // If mainStr is shorter than 12 characters, testStr stays empty and this
                // comparison fails.
                if (!cdNumberStr.equals(testStr))
                {
                    MyUtilBase.msgError(MyUtil.fordit("This product number is not valid or has an incorrect format!"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The code must start with "REG" and must equal the code rebuilt from the product number
        /// and the computer checksum with the non-3x weights. Each failure reports its reason
        /// through an error box.
        /// </summary>
        public static bool isRegCodeOk(string cdNumberStr, string computerCheckSumStr, string cdRegCodeStr)
        {
            if ("".equals(cdRegCodeStr))
            {
                MyUtilBase.msgError(MyUtil.fordit("You_must_fill_in_this_field_") + " - " +
                                    MyUtil.fordit("Product_number"));
                return false;
            }

            if (!"REG".equals(MyUtilBase.left(cdRegCodeStr, 3)))
            {
                MyUtilBase.msgError(MyUtil.fordit("The registration code must begin with 'REG' characters!"));
                return false;
            }

            if (cdNumberStr.length() != 8 && cdRegCodeStr.length() != 15)
            {
                // Fifteen matches getSecretStr's output with a "REG" prefix: 3 + 1 + 3 + 1 + 3 + 1
                // + 3 characters.
                MyUtilBase.msgError(MyUtil.fordit("The registration code has to be made up of 15 characters!"));
                return false;
            }

            var testStr = getRegCodeStr(cdNumberStr, computerCheckSumStr, false);
            if (!cdRegCodeStr.equals(testStr))
            {
                MyUtilBase.msgError(MyUtil
                    .fordit("The registration code is incorrect or it does not belong to the given product number and verification value!") +
                                    MyUtil.fordit("Please, verify if the filling in of your data was correct!"));
                return false;
            }

            return true;
        }

        public static string fixCDNumber(string cdNumberStr)
        {
            cdNumberStr = cdNumberStr.trim().toUpperCase();

            if (cdNumberStr.indexOf("-") != -1)
            {
                var s = "";
                var v = MyUtilBase.tokenizeWithDelims(cdNumberStr, "-", false);
                for (var i = 0; i < v.size(); i++)
                {
                    var token = (string)v.get(i);
                    if (i != 0 && token.length() == 3)
                    {
                        var c1 = token[0].ToString();
                        var c2 = token[1].ToString();
                        var c3 = token[2].ToString();
                        if (c1.equals("O")) c1 = "0";
                        if (c1.equals("I")) c1 = "1";
                        if (c1.equals("L")) c1 = "1";

                        if (c2.equals("O")) c2 = "0";
                        if (c2.equals("I")) c2 = "1";
                        if (c2.equals("L")) c2 = "1";

                        if (c3.equals("0")) c3 = "O";
                        if (c3.equals("1")) c3 = "I";

                        token = c1 + c2 + c3;
                    }

                    s += token;
                }

                cdNumberStr = s;
            }

            return cdNumberStr;
        }

        public static MyRegWebProductNumber.SharewareTypes getSharewareTypes()
        {
            // Uses the product number stored in the CDNUM property.
            return getSharewareTypes(AppUtil.sysDataDb.getProperty("CDNUM"));
        }

        public static MyRegWebProductNumber.SharewareTypes getSharewareTypes(string cdNumberStr)
        {
            // Null is treated as an empty product number, so the lookup always receives a non-null
            // upper-case string.
            if (cdNumberStr == null) cdNumberStr = "";
            cdNumberStr = cdNumberStr.toUpperCase();
            return MyRegWebProductNumber.getSharewareTypes(cdNumberStr);
        }

        public static string getComputerCheckSumStr()
        {
            return getComputerCheckSumStr(MyUtil.getHostName());
        }

        /// <summary>
        /// Appends a fixed filler string and keeps 20 characters, so short inputs are padded and
        /// only the first 20 characters of long ones count. Each character code is multiplied by a
        /// weight chosen by position modulo 10, and the sum is masked with 999999 to fit six digits
        /// before formatting with the "V" prefix.
        /// </summary>
        public static string getComputerCheckSumStr(string text)
        {
            text = MyUtilBase.left("" + text + "12y32e67h37k95lv14bn75z", 20);

            var i = 0;
            var sum = 0;
            var length = text.Length;
            var primes = new[] { 5573, 34, 275, 8913, 176, 35, 211, 522, 418, 3345 };
            for (i = 0; i < length; i++)
            {
                var c = text[i];
                sum += c * primes[i % 10];
            }

            sum = sum & 999999;

            return getSecretStr("V", sum);
        }

        /// <summary>
        /// Weights each character code plus 55 by 55 to 58, cycling every four positions. The sum
        /// modulo 99 falls in 0 to 98 and is zero-padded to two digits, so 7 becomes "07".
        /// </summary>
        public static string getOldCDNumberCheckSumStr(string text)
        {
            int i;
            int sum = 0, length = text.length();
            for (i = 0; i < length; i++)
            {
                int c = text[i];
                sum += ((c + 55) * ((i % 4) + 55));
            }

            sum %= 99;

            return MyUtilBase.padL("" + sum + "", 2, "0");
        }

        /// <summary>
        /// The weighted sum is masked with 999, which bounds it to 0 to 999, and padded to three
        /// digits. Each digit then maps to a letter from 'A' to 'J', so a sum of 42 gives "042" and
        /// then "AEC".
        /// </summary>
        public static string getCheckSumStr(string text)
        {
            int i;
            int sum = 0, length = text.length();
            var primes = new[] { 22, 36, 272, 19, 3, 111, 375, 91, 46, 911 };
            for (i = 0; i < length; i++)
            {
                int c = text[i];
                sum += (c * primes[i % 10]);
            }

            sum = sum & 999;

            var s = MyUtilBase.padL("" + sum + "", 3, "0");
            var n1 = s[0] - '0';
            var n2 = s[1] - '0';
            var n3 = s[2] - '0';

            return ((char)(n1 + 65)) + "" + ((char)(n2 + 65)) + "" + ((char)(n3 + 65));
        }

        /// <summary>
        /// Builds an old-layout number: prefix plus the value padded to four digits, plus its
        /// two-digit checksum. With prefix "CD" the result has the eight characters that
        /// isProductNumberOk checks in its old-layout branch.
        /// </summary>
        public static string getTestOldCDNumberStr(string prefixStr, int i)
        {
            string s;
            string cdNumberStr;
            s = MyUtilBase.padL("" + i + "", 4, "0");
            cdNumberStr = prefixStr + s;
            return cdNumberStr + getOldCDNumberCheckSumStr(cdNumberStr);
        }

        /// <summary>
        /// Formats prefix-ddX-ddX-ddX, where the dd pairs are the six-digit zero-padded value and
        /// each X is one letter of the checksum over prefix plus digits. For i = 42 the digit pairs
        /// are "00", "00" and "42".
        /// </summary>
        public static string getSecretStr(string prefixStr, int i)
        {
            string s;
            string checkSumStr;
            s = MyUtilBase.padL("" + i + "", 6, "0");
            checkSumStr = getCheckSumStr(prefixStr + s);
            return prefixStr + "-" + s.substring(0, 2) + checkSumStr.substring(0, 1) + "-" + s.substring(2, 4) +
                   checkSumStr.substring(1, 2) + "-" + s.substring(4, 6) + checkSumStr.substring(2, 3);
        }

        /// <summary>
        /// Works like getComputerCheckSumStr, with is3x choosing one of two weight tables, and
        /// formats the result with the "REG" prefix.
        /// </summary>
        private static string getRegCodeStr(string text, bool is3x)
        {
            text = MyUtilBase.left("" + text + "12y32e67h37k95lv14bn75z", 20);

            var i = 0;
            var sum = 0;
            var length = text.Length;
            int[] primes;
            if (is3x)
                primes = new[] { 1200, 510, 1380, 99, 4215, 56, 88, 99, 4801, 576 };
            else
                primes = new[] { 3756, 77, 5785, 679, 2589, 77, 76, 7432, 88, 954 };
            for (i = 0; i < length; i++)
            {
                var c = text[i];
                sum += c * primes[i % 10];
            }

            sum = sum & 999999;

            return getSecretStr("REG", sum);
        }

        /// <summary>
        /// The product number and the computer checksum are joined before hashing, so a code is
        /// tied to both values.
        /// </summary>
        public static string getRegCodeStr(string cdNumberStr, string computerCheckSumStr, bool is3x)
        {
            return getRegCodeStr(cdNumberStr + "" + computerCheckSumStr, is3x);
        }

        public string badRegCode()
        {
            return MyUtil.fordit("Invalid registration code.");
        }

        /// <summary>
        /// Returns two translated lines separated by a newline: the module's version first, then
        /// the version the code was issued for.
        /// </summary>
        public string badVersionRegCode(string regVersionFullStr, string regModuleVersionFullStr)
        {
            return MyUtil.fordit("Current version of module:") + " " + regModuleVersionFullStr + "\n" +
                   MyUtil.fordit("Version of registration code:") + " " + regVersionFullStr;
        }

        public string thankYouForPurchasing()
        {
            return MyUtil.fordit("Thank_you_for_purchasing_this_tormenia_hu_shareware_plug_in_");
        }

        public string Remaining_number_of_days_until_probation_period_is_over()
        {
            return MyUtil.fordit("Days remaining from the trial period:");
        }

        public string Sorry_but_the_probation_period_of_this_module_is_over()
        {
            return MyUtil.fordit("Sorry, the trial period of this plug-in has expired.");
        }

        public string This_plug_in_has_been_suspended()
        {
            return MyUtil.fordit("This plug-in is turned off. You can turn on this plug-in from the menu.");
        }
    }
}
