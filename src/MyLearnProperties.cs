/*
 * Holds the settings of one learning mode, loads them from the application's property store and
 * saves them back, and orders a list of word codes for a session. Each setting is stored under a
 * key made of the current learnMode plus a suffix, and getDefault computes a default for every
 * suffix from the mode, the module code and the screen size. fillParametersFromSavedParameters
 * sets learnMode first and then reads each key, passing its default along as the fallback.
 * saveParameters writes each field through setPropertyValue, which deletes a key instead of
 * storing it when the value equals its default, and resetParameters deletes all keys of the
 * current mode. makePlayItemWordCodeV trims a data store's rows by their display counts and
 * returns their word codes in the chosen order.
 */
using System;

using System.Windows;
using LanguageResources;
using System.Windows.Controls;
using TormeNia.Main;
using Microsoft.Win32;

namespace TormeNia.Main {
    /// <summary>
    /// Instances are plain holders of public fields that any caller may change; the static cur*
    /// fields below are shared by every instance.
    /// </summary>
    public class MyLearnProperties {
        public static String CUSTOM = "CUSTOM";
        /// <summary>
        /// Read by getDefault(key) and setPropertyValue to choose the module-dependent default, so
        /// it must be set before saving if a module-dependent default is to be recognised.
        /// </summary>
        public static String curModuleCode;
        public static String curCategoryCode;
        public static String curCategoryName;
        public static String curSubCategoryCode;

        /// <summary>
        /// Prefix of every stored key and the selector for every mode-specific default; the values
        /// getDefault knows are those listed in getLearnModeV.
        /// </summary>
        public String learnMode = "LEARN";

        /// <summary>
        /// The initial values of the fields below hold only until fillParametersFromSavedParameters
        /// overwrites them, and several differ from what getDefault returns (imageSize "0" here,
        /// while getDefault yields "M" or "L").
        /// </summary>
        public bool enhuWordMode = true;
        public bool enhuExampleMode = true;
        public bool isExampleCheck;
        public bool displayUnknown = true;
        public bool displayKnown;
        public bool displayChecked = true;
        public bool displayUnchecked = true;
        /// <summary>
        /// Zero means no row limit in makePlayItemWordCodeV, because both trimming steps there run
        /// only when this is greater than zero.
        /// </summary>
        public int displayUnknownCount;
        public bool displayCheckedExample = true;
        public bool displayUncheckedExample = true;
        public String orderType = "";
        public bool withRepeat5 = true;
        public bool withGame5 = true;
        public int repeatEnWordCount = 2;
        public int repeatHuWordCount = 2;
        public int repeatEnExampleCount = 2;
        public int repeatHuExampleCount = 2;
        public int repeatMinutes = 0;
        public bool hideEnText = false;
        public bool hideHuText = false;
        public bool withStepToNextWord = true;
        public String imageSize = "0";
        public String textSize = "S";

        /// <summary>
        /// The wait fields stay at -1 until fillParametersFromSavedParameters reads them;
        /// getDefault yields values from 1000 to 5000 for them.
        /// </summary>
        public int waitBeforeWordRepeats = -1;
        public int firstWaitBetweenEnHuWords = -1;
        public int waitBetweenEnHuWords = -1;
        public int waitBeforeExampleRepeats = -1;
        public int firstWaitBetweenEnHuExamples = -1;
        public int waitBetweenEnHuExamples = -1;

        public Date startTime;

        public MyLearnProperties() {
        }

        /// <summary>
        /// True only for LEARN, LEARNQUICK and LEARNEXAMPLE.
        /// </summary>
        public bool isLearn() {
            if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNQUICK", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode)) {
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// True only for CHECK, CHECKWRITE and CHECKEXAMPLE.
        /// </summary>
        public bool isCheck() {
            if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// True for the six pair, choose, write, tell and recognizer modes. LEARNCAR is in
        /// getLearnModeV but matches none of isLearn, isCheck and isGame, so all three return false
        /// for it.
        /// </summary>
        public bool isGame() {
            if (MyExtensions.equals("LEARNPAIR", learnMode) || MyExtensions.equals("LEARNCHOOSE", learnMode) || MyExtensions.equals("LEARNWRITE", learnMode) ||
                MyExtensions.equals("LEARNTELL", learnMode) || MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode) || MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Builds a new vector of the 13 mode strings on each call, check modes first and then
        /// learn modes.
        /// </summary>
        public static MyVector getLearnModeV() {
            MyVector v = new MyVector();
            v.add("CHECK");
            v.add("CHECKWRITE");
            v.add("CHECKEXAMPLE");
            v.add("LEARN");
            v.add("LEARNQUICK");
            v.add("LEARNEXAMPLE");
            v.add("LEARNCAR");
            v.add("LEARNWRITE");
            v.add("LEARNCHOOSE");
            v.add("LEARNPAIR");
            v.add("LEARNTELL");
            v.add("LEARNRECOGNIZER_WORD");
            v.add("LEARNRECOGNIZER_EXAMPLE");
            return v;
        }

        /// <summary>
        /// Uses the shared static curModuleCode as the module code.
        /// </summary>
        public String getDefault(String key) {
            return getDefault(key, curModuleCode);
        }

        /// <summary>
        /// Maps a setting key to its default string. A key matches a branch only when it is the
        /// current learnMode followed by that branch's suffix, so a key carrying another mode's
        /// prefix, or an unknown suffix, falls through and returns "". Booleans come out as
        /// "YES"/"NO" and numbers as decimal strings, the same forms saveParameters writes. That
        /// lets setPropertyValue recognise defaults by string equality.
        /// </summary>
        public String getDefault(String key, String module_code) {
            // Returned unchanged when no branch matches.
            String ans = "";
            if (MyExtensions.equals(key, learnMode + "_ENHUMODE")) {
                // Example: learnMode "CHECK" and key "CHECK_ENHUMODE" gives "NO"; "LEARN_ENHUMODE"
                // in mode LEARN gives "YES".
                ans = "YES";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "NO";
                }
            }//if _ENHUMODE
            else if (MyExtensions.equals(key, learnMode + "_ISEXAMPLECHECK")) {
                ans = "NO";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "YES";
                }
            }
            else if (MyExtensions.equals(key, learnMode + "_ENHUEXAMPLEMODE")) {
                // In the three check modes the answer is "NO", except for modules "A1" and "A2",
                // where the inner test restores "YES". Example: mode CHECKEXAMPLE with module "B1"
                // gives "NO", and with "A2" gives "YES".
                ans = "YES";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "NO";
                    if (MyExtensions.equals("A1", module_code) || MyExtensions.equals("A2", module_code)) {
                        ans = "YES";
                    }
                }
            }
            else if (MyExtensions.equals(key, learnMode + "_REPEATENWORDCOUNT")) {
                // Starts at "2", which LEARN, LEARNCAR and any unlisted mode keep; each listed
                // mode replaces it. Example: LEARNEXAMPLE gives "3" and CHECKEXAMPLE gives "0".
                ans = "2";
                if (MyExtensions.equals("CHECK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNEXAMPLE", learnMode)) {
                    ans = "3";
                }
                else if (MyExtensions.equals("LEARNWRITE", learnMode)) {
                    ans = "2";
                }
                else if (MyExtensions.equals("CHECKWRITE", learnMode)) {
                    // CHECKWRITE gets 0 English word repeats here but 2 Hungarian word repeats in
                    // the next branch.
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "2";
                }
                else if (MyExtensions.equals("LEARNPAIR", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNTELL", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "0";
                }
            }//if _REPEATENWORDCOUNT
            else if (MyExtensions.equals(key, learnMode + "_REPEATHUWORDCOUNT")) {
                // Same shape as the English word count; LEARNRECOGNIZER_WORD differs, giving "0"
                // here against "1" there.
                ans = "2";
                if (MyExtensions.equals("CHECK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNEXAMPLE", learnMode)) {
                    ans = "3";
                }
                else if (MyExtensions.equals("LEARNWRITE", learnMode)) {
                    ans = "2";
                }
                else if (MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "2";
                }
                else if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "2";
                }
                else if (MyExtensions.equals("LEARNPAIR", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNTELL", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "0";
                }
            }//if _REPEATHUWORDCOUNT
            else if (MyExtensions.equals(key, learnMode + "_REPEATENEXAMPLECOUNT")) {
                // LEARNEXAMPLE is the outlier with "7"; the pair, tell and word-recognizer modes
                // give "0".
                ans = "2";
                if (MyExtensions.equals("CHECK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNEXAMPLE", learnMode)) {
                    ans = "7";
                }
                else if (MyExtensions.equals("LEARNWRITE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNPAIR", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNTELL", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "1";
                }
            }//if _REPEATENEXAMPLECOUNT
            else if (MyExtensions.equals(key, learnMode + "_REPEATHUEXAMPLECOUNT")) {
                // Every listed mode gives "1" or "0", so "2" is kept only by LEARN, LEARNCAR and
                // unlisted modes.
                ans = "2";
                if (MyExtensions.equals("CHECK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNEXAMPLE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNWRITE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "1";
                }
                else if (MyExtensions.equals("LEARNPAIR", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNTELL", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode)) {
                    ans = "0";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "0";
                }
            }//if _REPEATHUEXAMPLECOUNT
            else if (MyExtensions.equals(key, learnMode + "_REPEATMINUTES")) {
                ans = "0";
            }
            else if (MyExtensions.equals(key, learnMode + "_WITHSTEPTONEXTWORD")) {
                // The result is "YES" for every mode.
                ans = "YES";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "YES";
                }
            }//if _WITHSTEPTONEXTWORD
            else if (MyExtensions.equals(key, learnMode + "_IMAGESIZE")) {
                // The screen-size check sets the base value, then the mode check below overrides
                // it. Example: LEARNCHOOSE on a screen passing isMin10Inch ends with "M", and
                // LEARNCAR on any screen ends with "L".
                ans = "M";
                if (SpecUtil.isMin10Inch()) {
                    ans = "L";
                }
                else if (SpecUtil.isMin7Inch()) {
                    ans = "M";
                }
                if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "M";
                }
                else if (MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "L";
                }
            }//if _IMAGESIZE
            else if (MyExtensions.equals(key, learnMode + "_TEXTSIZE")) {
                // Example: on a screen that passes isMin7Inch but not isMin10Inch the value is
                // "M", unless the mode is LEARNCAR, which always gets "L".
                ans = "S";
                if (SpecUtil.isMin10Inch()) {
                    ans = "L";
                }
                else if (SpecUtil.isMin7Inch()) {
                    ans = "M";
                }
                if (MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "L";
                }

            }
            else if (MyExtensions.equals(key, learnMode + "_DISPLAYUNKNOWN")) {
                // Only CHECK and CHECKWRITE get "NO"; CHECKEXAMPLE keeps "YES".
                ans = "YES";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "NO";
                }
            }//if _DISPLAYUNKNOWN
            else if (MyExtensions.equals(key, learnMode + "_DISPLAYKNOWN")) {
                // "YES" for the three check modes and both recognizer modes, "NO" for the rest.
                ans = "NO";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "YES";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode) || MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "YES";
                }
            }//if _DISPLAYKNOWN
            else if (MyExtensions.equals(key, learnMode + "_DISPLAYCHECKED")) {
                // "YES" only for CHECKEXAMPLE and the two recognizer modes.
                ans = "NO";
                if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "YES";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode) || MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "YES";
                }
            }//if _DISPLAYCHECKED
            else if (MyExtensions.equals(key, learnMode + "_DISPLAYUNKNOWNCOUNT")) {
                // 150 rows for most modes and 0 (no limit) for CHECK and CHECKWRITE.
                // fillParametersFromSavedParameters also forces 0 whenever displayKnown is true.
                ans = "150";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "0";
                }
            }//if _DISPLAYUNKNOWNCOUNT
            else if (MyExtensions.equals(key, learnMode + "_DISPLAYCHECKEDEXAMPLE")) {
                // "NO" only for CHECKEXAMPLE.
                ans = "YES";
                if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "NO";
                }
            }//if _DISPLAYCHECKEDEXAMPLE
            else if (MyExtensions.equals(key, learnMode + "_ORDER")) {
                // The result is "RANDOM" for every mode; "ABC" and "TIME" reach orderType only
                // through a stored value.
                ans = "RANDOM";
                if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "RANDOM";
                }
            }//if _ORDER
            else if (MyExtensions.equals(key, learnMode + "_WITHREPEAT5")) {
                // Only LEARN, LEARNEXAMPLE and modes outside the list keep "YES".
                // fillParametersFromSavedParameters also forces the field false for the check
                // modes and LEARNCAR, whatever is stored.
                ans = "YES";
                if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNWRITE", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNCHOOSE", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNPAIR", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNTELL", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_WORD", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNRECOGNIZER_EXAMPLE", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("CHECK", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("CHECKWRITE", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "NO";
                }
            }//if _WITHREPEAT5
            else if (MyExtensions.equals(key, learnMode + "_WITHGAME5")) {
                // "NO" only for LEARNQUICK, LEARNCAR and CHECKEXAMPLE. LEARNCAR is forced false on
                // load anyway.
                ans = "YES";
                if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "NO";
                }
                else if (MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                    ans = "NO";
                }
            }//if _WITHGAME5
            else if (MyExtensions.equals(key, learnMode + "_WAIT_BEFORE_WORD_REPEATS")) {
                // LEARN, LEARNEXAMPLE and LEARNCAR get the longer value (2000 against 1000).
                ans = "1000";
                if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode) || MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "2000";
                }
            }//if _WAIT_BEFORE_WORD_REPEATS
            else if (MyExtensions.equals(key, learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_WORDS")) {
                // Three tiers: 5000 for LEARN, LEARNEXAMPLE and LEARNCAR, 2000 for LEARNQUICK, and
                // 1000 for all other modes.
                ans = "1000";
                if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode) || MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "5000";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "2000";
                }
            }//if _FIRST_WAIT_BETWEEN_EN_HU_WORDS
            else if (MyExtensions.equals(key, learnMode + "_WAIT_BETWEEN_EN_HU_WORDS")) {
                ans = "1000";
                if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode) || MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "3000";
                }
            }//if _WAIT_BETWEEN_EN_HU_WORDS
            else if (MyExtensions.equals(key, learnMode + "_WAIT_BEFORE_EXAMPLE_REPEATS")) {
                // 3500 for LEARN, LEARNEXAMPLE and LEARNCAR, 1000 otherwise.
                ans = "1000";
                if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode) || MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "3500";
                }
            }//if _WAIT_BEFORE_EXAMPLE_REPEATS
            else if (MyExtensions.equals(key, learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_EXAMPLES")) {
                // Three tiers as for the first word wait: 5000, 3000 for LEARNQUICK, and 1500
                // otherwise.
                ans = "1500";
                if (MyExtensions.equals("LEARN", learnMode) || MyExtensions.equals("LEARNEXAMPLE", learnMode) || MyExtensions.equals("LEARNCAR", learnMode)) {
                    ans = "5000";
                }
                else if (MyExtensions.equals("LEARNQUICK", learnMode)) {
                    ans = "3000";
                }
            }//if _FIRST_WAIT_BETWEEN_EN_HU_EXAMPLES
            else if (MyExtensions.equals(key, learnMode + "_WAIT_BETWEEN_EN_HU_EXAMPLES")) {
                ans = "1500";
            }
            else if (MyExtensions.equals(key, learnMode + "_HIDEENTEXT")) {
                ans = "NO";
            }
            else if (MyExtensions.equals(key, learnMode + "_HIDEHUTEXT")) {
                ans = "NO";
            }
            return ans;
        }

        /// <summary>
        /// Looks up the key in the shared property store, passing the mode default as the second
        /// argument so an unstored key falls back to it.
        /// </summary>
        public String getPropertyValue(String key, String module_code) {
            return AppUtil.sysDataDb.getProperty(key, getDefault(key, module_code));
        }

        /// <summary>
        /// Loads every field for the given mode. The parameter shadows the field, so the keys are
        /// built from the argument, and getDefault reads the field.
        /// </summary>
        public void fillParametersFromSavedParameters(String learnMode, String module_code) {
            // Must run before any lookup, because getDefault only matches keys prefixed with
            // this.learnMode. Without it, keys would miss their branch and get "" as their
            // default.
            this.learnMode = learnMode;

            String str = getPropertyValue(learnMode + "_ENHUMODE", module_code);
            // The YES/NO strings are turned into booleans and the counts into ints through
            // MyUtilBase.
            this.enhuWordMode = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_ISEXAMPLECHECK", module_code);
            this.isExampleCheck = MyUtilBase.stringToBoolean(str);

            str = getPropertyValue(learnMode + "_ENHUEXAMPLEMODE", module_code);
            this.enhuExampleMode = MyUtilBase.stringToBoolean(str);

            str = getPropertyValue(learnMode + "_REPEATENWORDCOUNT", module_code);
            this.repeatEnWordCount = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_REPEATHUWORDCOUNT", module_code);
            this.repeatHuWordCount = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_REPEATENEXAMPLECOUNT", module_code);
            this.repeatEnExampleCount = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_REPEATHUEXAMPLECOUNT", module_code);
            this.repeatHuExampleCount = MyUtilBase.stringToInt(str);

            str = getPropertyValue(learnMode + "_REPEATMINUTES", module_code);
            this.repeatMinutes = MyUtilBase.stringToInt(str);


            str = getPropertyValue(learnMode + "_WITHSTEPTONEXTWORD", module_code);
            this.withStepToNextWord = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_IMAGESIZE", module_code);
            // The size and order values are kept as their raw strings ("S", "M", "L" for sizes, or
            // "RANDOM" and the like for order).
            this.imageSize = str;
            str = getPropertyValue(learnMode + "_TEXTSIZE", module_code);
            this.textSize = str;

            str = getPropertyValue(learnMode + "_DISPLAYUNKNOWN", module_code);
            this.displayUnknown = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_DISPLAYKNOWN", module_code);
            this.displayKnown = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_DISPLAYCHECKED", module_code);
            this.displayChecked = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_DISPLAYUNKNOWNCOUNT", module_code);
            this.displayUnknownCount = MyUtilBase.stringToInt(str);
            // Showing known words removes the row limit. Example: in CHECK, displayKnown defaults
            // to YES, so displayUnknownCount becomes 0 and makePlayItemWordCodeV keeps every row.
            if (this.displayKnown) {
                this.displayUnknownCount = 0;
            }
            str = getPropertyValue(learnMode + "_DISPLAYCHECKEDEXAMPLE", module_code);
            this.displayCheckedExample = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_ORDER", module_code);
            this.orderType = str;
            str = getPropertyValue(learnMode + "_WITHREPEAT5", module_code);
            this.withRepeat5 = MyUtilBase.stringToBoolean(str);
            // Overrides whatever was stored, so in the check modes and LEARNCAR withRepeat5 is
            // always false after loading.
            if (MyExtensions.equals("CHECK", learnMode) || MyExtensions.equals("CHECKWRITE", learnMode) || MyExtensions.equals("CHECKEXAMPLE", learnMode)) {
                this.withRepeat5 = false;
            }//if
            else if (MyExtensions.equals("LEARNCAR", learnMode)) {
                this.withRepeat5 = false;
            }
            str = getPropertyValue(learnMode + "_WITHGAME5", module_code);
            this.withGame5 = MyUtilBase.stringToBoolean(str);
            // LEARNCAR likewise always loads with withGame5 false.
            if (MyExtensions.equals("LEARNCAR", learnMode)) {
                this.withGame5 = false;
            }

            // The six wait values are parsed in the same way as the counts.
            str = getPropertyValue(learnMode + "_WAIT_BEFORE_WORD_REPEATS", module_code);
            this.waitBeforeWordRepeats = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_WORDS", module_code);
            this.firstWaitBetweenEnHuWords = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_WAIT_BETWEEN_EN_HU_WORDS", module_code);
            this.waitBetweenEnHuWords = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_WAIT_BEFORE_EXAMPLE_REPEATS", module_code);
            this.waitBeforeExampleRepeats = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_EXAMPLES", module_code);
            this.firstWaitBetweenEnHuExamples = MyUtilBase.stringToInt(str);
            str = getPropertyValue(learnMode + "_WAIT_BETWEEN_EN_HU_EXAMPLES", module_code);
            this.waitBetweenEnHuExamples = MyUtilBase.stringToInt(str);


            str = getPropertyValue(learnMode + "_HIDEENTEXT", module_code);
            this.hideEnText = MyUtilBase.stringToBoolean(str);
            str = getPropertyValue(learnMode + "_HIDEHUTEXT", module_code);
            this.hideHuText = MyUtilBase.stringToBoolean(str);
        }

        /// <summary>
        /// Stores only values that differ from the default and deletes the key otherwise, so later
        /// changes to a default reach every user who never changed that setting. Example: in mode
        /// CHECK, "CHECK_ENHUMODE" set to "NO" equals the default and is removed, while "YES" is
        /// written.
        /// </summary>
        public void setPropertyValue(String key, String value) {
            // The default comes from the shared curModuleCode, not from the module used when
            // loading, so the module-dependent example-mode default is judged against
            // curModuleCode.
            String def = getDefault(key, curModuleCode);
            if (def != null && MyExtensions.equals(def, value)) {
                AppUtil.sysDataDb.removeProperty(key);
                return;
            }
            AppUtil.sysDataDb.setProperty(key, value);
        }

        /// <summary>
        /// Writes every loaded field back under the current learnMode, so learnMode must already
        /// name the intended mode, usually through fillParametersFromSavedParameters. Values forced
        /// on load are written too. Example: in LEARN with displayKnown true, displayUnknownCount
        /// is 0, which differs from the default "150", so "0" is stored.
        /// </summary>
        public void saveParameters() {
            // Booleans go out as "YES"/"NO" through getYesNoStr, matching getDefault's forms.
            String str = getYesNoStr(this.enhuWordMode);
            setPropertyValue(learnMode + "_ENHUMODE", str);
            str = getYesNoStr(this.isExampleCheck);
            setPropertyValue(learnMode + "_ISEXAMPLECHECK", str);
            str = getYesNoStr(this.enhuExampleMode);
            setPropertyValue(learnMode + "_ENHUEXAMPLEMODE", str);

            // String concatenation gives the plain decimal form, e.g. 2 becomes "2", which
            // compares equal to getDefault's "2".
            str = "" + this.repeatEnWordCount;
            setPropertyValue(learnMode + "_REPEATENWORDCOUNT", str);
            str = "" + this.repeatHuWordCount;
            setPropertyValue(learnMode + "_REPEATHUWORDCOUNT", str);
            str = "" + this.repeatEnExampleCount;
            setPropertyValue(learnMode + "_REPEATENEXAMPLECOUNT", str);
            str = "" + this.repeatHuExampleCount;
            setPropertyValue(learnMode + "_REPEATHUEXAMPLECOUNT", str);

            str = "" + this.repeatMinutes;
            setPropertyValue(learnMode + "_REPEATMINUTES", str);

            str = getYesNoStr(this.withStepToNextWord);
            setPropertyValue(learnMode + "_WITHSTEPTONEXTWORD", str);
            // Size and order strings are written as they are held, so a value loaded from a
            // default round-trips unchanged and its key is removed again.
            str = this.imageSize;
            setPropertyValue(learnMode + "_IMAGESIZE", str);
            str = this.textSize;
            setPropertyValue(learnMode + "_TEXTSIZE", str);

            str = getYesNoStr(this.displayUnknown);
            setPropertyValue(learnMode + "_DISPLAYUNKNOWN", str);
            str = getYesNoStr(this.displayKnown);
            setPropertyValue(learnMode + "_DISPLAYKNOWN", str);
            str = getYesNoStr(this.displayChecked);
            setPropertyValue(learnMode + "_DISPLAYCHECKED", str);
            str = getYesNoStr(this.displayCheckedExample);
            setPropertyValue(learnMode + "_DISPLAYCHECKEDEXAMPLE", str);
            str = "" + this.displayUnknownCount;
            setPropertyValue(learnMode + "_DISPLAYUNKNOWNCOUNT", str);
            str = this.orderType;
            setPropertyValue(learnMode + "_ORDER", str);
            str = getYesNoStr(this.withRepeat5);
            setPropertyValue(learnMode + "_WITHREPEAT5", str);
            str = getYesNoStr(this.withGame5);
            setPropertyValue(learnMode + "_WITHGAME5", str);

            // The wait fields are saved as loaded, including -1 if they were never filled.
            str = "" + this.waitBeforeWordRepeats;
            setPropertyValue(learnMode + "_WAIT_BEFORE_WORD_REPEATS", str);
            str = "" + this.firstWaitBetweenEnHuWords;
            setPropertyValue(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_WORDS", str);
            str = "" + this.waitBetweenEnHuWords;
            setPropertyValue(learnMode + "_WAIT_BETWEEN_EN_HU_WORDS", str);
            str = "" + this.waitBeforeExampleRepeats;
            setPropertyValue(learnMode + "_WAIT_BEFORE_EXAMPLE_REPEATS", str);
            str = "" + this.firstWaitBetweenEnHuExamples;
            setPropertyValue(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_EXAMPLES", str);
            str = "" + this.waitBetweenEnHuExamples;
            setPropertyValue(learnMode + "_WAIT_BETWEEN_EN_HU_EXAMPLES", str);

            str = getYesNoStr(this.hideEnText);
            setPropertyValue(learnMode + "_HIDEENTEXT", str);
            str = getYesNoStr(this.hideHuText);
            setPropertyValue(learnMode + "_HIDEHUTEXT", str);
        }

        /// <summary>
        /// Deletes the stored keys of the current learnMode only; the fields in memory keep their
        /// values until fillParametersFromSavedParameters runs again. Every key that method reads
        /// is in this list, so the next load takes each value through its default.
        /// </summary>
        public void resetParameters() {
            AppUtil.sysDataDb.removeProperty(learnMode + "_ENHUMODE");
            AppUtil.sysDataDb.removeProperty(learnMode + "_ENHUEXAMPLEMODE");
            AppUtil.sysDataDb.removeProperty(learnMode + "_ISEXAMPLECHECK");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATCOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATENWORDCOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATHUWORDCOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATENEXAMPLECOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATHUEXAMPLECOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_REPEATMINUTES");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WITHSTEPTONEXTWORD");
            AppUtil.sysDataDb.removeProperty(learnMode + "_IMAGESIZE");
            AppUtil.sysDataDb.removeProperty(learnMode + "_TEXTSIZE");
            AppUtil.sysDataDb.removeProperty(learnMode + "_DISPLAYUNKNOWN");
            AppUtil.sysDataDb.removeProperty(learnMode + "_DISPLAYKNOWN");
            AppUtil.sysDataDb.removeProperty(learnMode + "_DISPLAYCHECKED");
            AppUtil.sysDataDb.removeProperty(learnMode + "_DISPLAYCHECKEDEXAMPLE");
            AppUtil.sysDataDb.removeProperty(learnMode + "_DISPLAYUNKNOWNCOUNT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_ORDER");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WITHREPEAT5");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WITHGAME5");
            AppUtil.sysDataDb.removeProperty(learnMode + "_EXAMPLEPLAY");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WAIT_BEFORE_WORD_REPEATS");
            AppUtil.sysDataDb.removeProperty(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_WORDS");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WAIT_BETWEEN_EN_HU_WORDS");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WAIT_BEFORE_EXAMPLE_REPEATS");
            AppUtil.sysDataDb.removeProperty(learnMode + "_FIRST_WAIT_BETWEEN_EN_HU_EXAMPLES");
            AppUtil.sysDataDb.removeProperty(learnMode + "_WAIT_BETWEEN_EN_HU_EXAMPLES");
            AppUtil.sysDataDb.removeProperty(learnMode + "_HIDEENTEXT");
            AppUtil.sysDataDb.removeProperty(learnMode + "_HIDEHUTEXT");
        }

        /// <summary>
        /// Same as the two-argument form with withoutNewerWords false, so only the count trim and
        /// the ordering apply.
        /// </summary>
        public MyVector makePlayItemWordCodeV(MyDataStore ds) {
            return makePlayItemWordCodeV(ds, false);
        }

        /// <summary>
        /// Returns the word codes of ds in the order chosen by orderType. Rows are removed from the
        /// passed store itself, so the caller's store is smaller afterwards. The store is read
        /// through its "displayed", "word_code" and "displayed_datetime" columns.
        /// </summary>
        public MyVector makePlayItemWordCodeV(MyDataStore ds, bool withoutNewerWords) {
            //checking those ones only capable of displaying whose displayed numbers are min
            if (withoutNewerWords && this.displayUnknownCount > 0 && ds.getRowCount() > this.displayUnknownCount) {
                // Collects every row's display count, with a null count taken as 0, so the counts
                // can be sorted and a threshold picked.
                MyVector vnum = new MyVector(ds.getRowCount());
                int dispColumn = ds.getColumnNumber("displayed");
                for (int i = 0; i < ds.getRowCount(); i++) {
                    int d = (int)MyUtilBase.isNull(ds.getIntegerValueAt(i, dispColumn), (Integer)0);
                    vnum.add((int)d);
                }
                MyUtilBase.sortVectorOneDimension(vnum);
                // Takes the count at index rowCount minus displayUnknownCount of the sorted list.
                // Example: 200 rows and a limit of 150 read index 50.
                int minElem = (int)vnum.get(ds.getRowCount() - this.displayUnknownCount);
                // Thresholds of 10 or less remove nothing. 11 and 12 are used as they are, and
                // larger ones are pulled halfway toward 10. Example: 20 becomes (20 + 10) / 2 =
                // 15, so rows displayed fewer than 15 times are dropped.
                if (minElem > 10) {
                    if (minElem > 12) {
                        minElem = (minElem + 10) / 2;
                    }
                    // Walks backward so that removing a row does not shift the indices still to be
                    // visited.
                    for (int i = ds.getRowCount() - 1; i >= 0; i--) {
                        if ((int)MyUtilBase.isNull(ds.getIntegerValueAt(i, dispColumn), (Integer)0) < minElem) {
                            ds.removeRow(i);
                        }
                    }
                }
            }

            if (this.displayUnknownCount > 0) {
                // Cuts from the end, keeping the first displayUnknownCount rows in the store's
                // current order. Example: 180 rows with a limit of 150 lose their last 30.
                while (ds.getRowCount() > this.displayUnknownCount) {
                    ds.removeRow(ds.getRowCount() - 1);
                }
            }

            MyVector w = new MyVector();
            // Date strings for now and for one and two days back; a row whose displayed_datetime
            // starts with any of them counts as recently shown.
            String todayStr = MyUtilBase.getInstallDateString(MyUtilBase.getTodayNow());
            String yesterdayStr = MyUtilBase.getInstallDateString(MyUtilBase.getDateAfterNDay(MyUtilBase.getTodayNow(), -1));
            String bYesterdayStr = MyUtilBase.getInstallDateString(MyUtilBase.getDateAfterNDay(MyUtilBase.getTodayNow(), -2));

            // The seed is the low 16 bits of the current time value, so the random order differs
            // between calls made at different moments.
            Random random2 = new Random((int)(MyUtilBase.getTodayNow().getTime() & 0xFFFFL));
            MyVector vi = new MyVector(w.size());
            int wordCodeColumn = ds.getColumnNumber("word_code");
            int dispDatetimecolumn = ds.getColumnNumber("displayed_datetime");
            // Fills w with the word codes and vi with one sort key per row, in step with each
            // other.
            for (int i = 0; i < ds.getRowCount(); i++) {
                String wordCode = ds.getStringValueAt(i, wordCodeColumn);
                w.add(wordCode);
                String displayedDatetime = ds.getStringValueAt(i, dispDatetimecolumn);
                bool shift = false;
                // shift is only set for a non-empty displayed_datetime, so an empty value never
                // gets the recent-row prefix.
                if (!MyUtilBase.isEmpty(displayedDatetime)) {
                    if (MyExtensions.startsWith(displayedDatetime, todayStr) || MyExtensions.startsWith(displayedDatetime, yesterdayStr) || MyExtensions.startsWith(displayedDatetime, bYesterdayStr)) {
                        shift = true;
                    }
                }

                if (MyExtensions.equals("ABC", orderType)) {
                    String ss = wordCode;
                    if (shift) {
                        if (MyUtilBase.isEmpty(displayedDatetime)) {
                            ss = wordCode;
                        }
                        else {
                            ss = displayedDatetime + wordCode;
                        }
                        ss = "\uFFFF" + ss;
                    }
                    vi.add(ss);
                }
                else if (MyExtensions.equals("RANDOM", orderType)) {
                    // Fixed-width key from 0 to 9999, zero-padded so string order matches numeric
                    // order. Example: 0.1234 gives 1234 and then "001234". Two rows can draw the
                    // same key.
                    String s = MyUtilBase.strZero((int)(MyExtensions.nextDouble(random2) * 10000), 6);
                    if (shift) {
                        if (MyUtilBase.isEmpty(displayedDatetime)) {
                            s = wordCode;
                        }
                        else {
                            s = displayedDatetime + wordCode;
                        }
                        s = "\uFFFF" + s;
                    }
                    vi.add(s);
                }
                else if (MyExtensions.equals("TIME", orderType)) {
                    String s = "\uFFFF" + displayedDatetime + wordCode;
                    if (MyUtilBase.isEmpty(displayedDatetime)) {
                        s = wordCode;
                    }
                    vi.add(s);
                }
            }//for i
            // Receives the keys and the word codes together; w is returned as the ordered result.
            MyUtilBase.sort2VectorsOneDimension(vi, w);

            return w;
        }
        /// <summary>
        /// Produces the "YES"/"NO" strings that getDefault uses, so saved booleans can match their
        /// defaults.
        /// </summary>
        public static String getYesNoStr(bool b) {
            if (b) {
                return "YES";
            }
            else {
                return "NO";
            }
        }
    }//end class
}//end namespace
