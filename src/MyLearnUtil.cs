/*
 * Keeps a learner's stored progress in step with the downloaded word-module files. It also picks
 * words to study, masks example sentences and drives the audio queue for the learning screens.
 * Module files are reached through MyDbUtil and progress rows through AppUtil.sysDataDb.
 * checkAndUpdateCurrentDb rebuilds a module's progress rows from its file and then calls
 * recalculateCategories, which recounts the per-category totals from the word rows. The rebuild,
 * recount and custom-list save methods lock MyCon.syncVar, so they re-enter freely when they call
 * each other on one thread. Audio is a queue on MyPlayMp3: getReplaceOperationV and the
 * operation_PLAY_* methods add entries (mp3 data, WAIT:, US_SPEAK:, BR_SPEAK:, HU_SPEAK:), and
 * interpretNextPlayOperation takes them one at a time.
 */
namespace TormeNia.Main {
    using System;
    using System.Windows;

    /// <summary>
    /// Every member apart from the nested MyCategoryChooserInterface2 is static. The only state is
    /// the cached simple-word list and the three speech-error flags, and these are shared by all
    /// callers in the process.
    /// </summary>
    public class MyLearnUtil {
        /// <summary>
        /// Filled on the first call to getExampleWithOnlyStartCharacters2 and never rebuilt. The
        /// list is chosen once from AppConstants.isEN(), so a later change of that setting keeps
        /// the first list. Entries are lowercase because lookups lowercase the word first.
        /// </summary>
        private static MyVector simpleWordsV;
        
        /// <summary>
        /// Decides whether a word may be shown. It looks only in word-learning files (includeWL
        /// true, dictionaries off), and a word found in none of them gives false. A registered
        /// shareware type unlocks the whole module. Otherwise the word must be in the FREE
        /// category, or, when isSharewareModuleExt() holds, its category's is_free value must pass
        /// isRegistered.
        /// </summary>
        public static bool isWordAvailable(string word_code) {
            string module_code = getDbFileWordModuleCode(word_code, true, false);
            if (module_code != null) {
                // The module code came from the same word lookup, so this normally finds the file;
                // the null check guards a file that has since been unloaded.
                MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_code);
                if (learningDbFile != null) {
                    if (MyRegUtil.myReg.isRegistered(learningDbFile.getSharewareType())) {
                        return true;
                    }
                    string category_code = "FREE";
                    // Returns -1 when the word is not listed under FREE; any other row id counts
                    // as free, whatever the word's other categories are.
                    int row = learningDbFile.getCategoryDetailRowID(category_code, word_code);
                    if (row != -1) {
                        return true;
                    } else if (learningDbFile.isSharewareModuleExt()) {
                        // Without a category argument the lookup returns one detail row for the
                        // word. Only that row's category is checked, even if the word belongs to
                        // several categories.
                        row = learningDbFile.getCategoryDetailRowID(word_code);
                        if (row != -1) {
                            category_code = learningDbFile.englishCategoryDetailIndexDS.getStringValueAt(row, "CATEGORY_CODE");
                            row = learningDbFile.getCategoryCodeRowID(category_code);
                            if (row != -1) {
                                // The is_free cell is passed to isRegistered the same way a
                                // shareware type is, so the category unlocks when that value is
                                // registered. A missing category row (-1) falls through to false.
                                string is_free = learningDbFile.englishCategoryDS.getStringValueAt(row, "is_free");
                                if (MyRegUtil.myReg.isRegistered(is_free)) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Compares a module file with the stored progress rows and, when withRepair is set,
        /// rebuilds those rows from the file. With withRepair false it only reports whether a
        /// rebuild is needed. It returns false in every other case: the CUSTOM module, null input,
        /// a missing file, an exception, and also after a rebuild. Errors are shown through
        /// msgError and are not thrown.
        /// </summary>
        public static bool checkAndUpdateCurrentDb(string module_code, bool withRepair) {
            lock (MyCon.syncVar) {
                try {
                    if (module_code == null) {
                        MyUtilBase.msgError(MyUtil.fordit("Unexpected app error: empty module code for database check"));
                        return false;
                    } else if (!MyLearnProperties.CUSTOM.Equals(module_code)) {
                        MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_code);
                        if (learningDbFile == null) {
                            MyUtilBase.msgError(@$"{MyUtil.fordit("No_files_are_downloaded_for_the_selected_module_")} {module_code}");
                            return false;
                        } else {
                            // Word and category-detail counts are compared only for modules where
                            // isA1A2B1B2TOURECON holds. The category count and the module version
                            // are checked for every module.
                            bool is_a1a2b1b2 = MyDbUtil.isA1A2B1B2TOURECON(module_code);
                            bool need_repair = false;
                            int wordsize = learningDbFile.englishWordDS.getRowCount();
                            int learnWordsize = AppUtil.sysDataDb.getLearnWordCountByWordParentModule(module_code);
                            // Example: a file with 1200 words and 1199 stored learn-word rows sets
                            // need_repair for an A1A2B1B2 module. The same gap is ignored for any
                            // other module.
                            if (is_a1a2b1b2 && wordsize != learnWordsize) {
                                need_repair = true;
                            }
                            wordsize = learningDbFile.englishCategoryDS.getRowCount();
                            learnWordsize = AppUtil.sysDataDb.getLearnCategoryCount(module_code);
                            // A module file that gained or lost a category always forces a
                            // rebuild, whatever module group it is in.
                            if (wordsize != learnWordsize) {
                                need_repair = true;
                            }
                            wordsize = learningDbFile.englishCategoryDetailDS.getRowCount();
                            learnWordsize = AppUtil.sysDataDb.getLearnCategoryDetailCount(module_code, null, null);
                            if (is_a1a2b1b2 && wordsize != learnWordsize) {
                                need_repair = true;
                            }
                            string curModuleVersion = learningDbFile.getModuleVersion();
                            // The version that the last finished rebuild used is stored under
                            // REFRESH_VERSION_ plus the module code. A module that was never
                            // rebuilt has no such property and gets the default instead.
                            string lastModuleVersion = AppUtil.sysDataDb.getProperty(@$"REFRESH_VERSION_{learningDbFile.getModuleCode()}", "");
                            // This is the static object.Equals, so it handles nulls: two null
                            // versions count as equal, and a null against a value counts as
                            // different.
                            if (!Equals(lastModuleVersion, curModuleVersion)) {
                                need_repair = true;
                            }
                            // Check-only mode returns here, before any write, so it is safe to
                            // call repeatedly just to test the state.
                            if (!withRepair) {
                                return need_repair;
                            } else {
                                if (need_repair) {
                                    // All deletes and reinserts below run in one transaction. An
                                    // exception rolls back to the old rows in the catch block, and
                                    // the commit happens only at the very end.
                                    AppUtil.sysDataDb.beginTransaction();
                                    MyDataStore learnWordDS = AppUtil.sysDataDb.getLearnWordsByWordParentModule(module_code, false);
                                    int word_codeCol = learnWordDS.getColumnNumber("word_code");
                                    // Sorting by word_code is what makes the binaryFind lookups in
                                    // the loop below valid, so the sort column and the search
                                    // column must stay the same.
                                    learnWordDS.sort(word_codeCol, false);
                                    int displayedCol = learnWordDS.getColumnNumber("displayed");
                                    int displayed_datetimeCol = learnWordDS.getColumnNumber("displayed_datetime");
                                    int known_datetimeCol = learnWordDS.getColumnNumber("known_datetime");
                                    int checked_datetimeCol = learnWordDS.getColumnNumber("checked_datetime");
                                    int checked_countCol = learnWordDS.getColumnNumber("checked_count");
                                    int example_checked_datetimeCol = learnWordDS.getColumnNumber("example_checked_datetime");
                                    int example_checked_countCol = learnWordDS.getColumnNumber("example_checked_count");
                                    int example_checked_statusCol = learnWordDS.getColumnNumber("example_checked_status");
                                    int modify_dateCol = learnWordDS.getColumnNumber("modify_date");
                                    int mod_up_idCol = learnWordDS.getColumnNumber("mod_up_id");
                                    int mod_dev_idCol = learnWordDS.getColumnNumber("mod_dev_id");
                                    int word_codeColWI = learningDbFile.englishWordDS.getColumnNumber("WORD_CODE");
                                    int sizeWI = learningDbFile.englishWordDS.getRowCount();
                                    // Every parallel vector is sized to the file's word count,
                                    // because the loop appends exactly one entry per file word to
                                    // each of them.
                                    MyVector word_codeVWI = new MyVector(sizeWI);
                                    MyVector displayedV = new MyVector(sizeWI);
                                    MyVector displayed_datetimeV = new MyVector(sizeWI);
                                    MyVector known_datetimeV = new MyVector(sizeWI);
                                    MyVector checked_datetimeV = new MyVector(sizeWI);
                                    MyVector checked_countV = new MyVector(sizeWI);
                                    MyVector example_checked_datetimeV = new MyVector(sizeWI);
                                    MyVector example_checked_countV = new MyVector(sizeWI);
                                    MyVector example_checked_statusV = new MyVector(sizeWI);
                                    MyVector modify_dateV = new MyVector(sizeWI);
                                    MyVector mod_up_idV = new MyVector(sizeWI);
                                    MyVector mod_dev_idV = new MyVector(sizeWI);
                                    // First pass. For each word in the module file it collects the
                                    // values to write back: saved progress when a row exists,
                                    // defaults otherwise. The values are buffered because their
                                    // source rows are deleted before reinsertion, and the index
                                    // rowWI ties the twelve vectors together.
                                    for (int rowWI = 0; rowWI < sizeWI; rowWI++) {
                                        string word_code = learningDbFile.englishWordDS.getStringValueAt(rowWI, word_codeColWI);
                                        int displayed = 0;
                                        Date displayed_datetime = null;
                                        Date known_datetime = null;
                                        Date checked_datetime = null;
                                        Integer checked_count = (Integer)0;
                                        Date example_checked_datetime = null;
                                        Integer example_checked_count = (Integer)0;
                                        string example_checked_status = "";
                                        // A word with no saved row gets the current time as its
                                        // modify date and zero for mod_up_id and mod_dev_id, the
                                        // same values as a brand-new word.
                                        Date modify_date = MyUtilBase.getTodayNow();
                                        long mod_up_id = 0;
                                        int mod_dev_id = 0;
                                        // The size check skips the binary search when the module
                                        // has no stored progress at all, for example on the first
                                        // rebuild after a download.
                                        if (learnWordDS.getRowCount() != 0) {
                                            int row = MyUtilBase.binaryFind(learnWordDS, word_codeCol, word_code);
                                            if (row != -1) {
                                                // A null displayed cell reads as 0 through isNull
                                                // before the cast, so the cast never sees a null.
                                                displayed = (int)MyUtilBase.isNull(learnWordDS.getIntegerValueAt(row, displayedCol), 0);
                                                // Stored datetimes are text and are parsed back by
                                                // getInstallDateTime before they are buffered.
                                                displayed_datetime = MyUtilBase.getInstallDateTime(learnWordDS.getStringValueAt(row, displayed_datetimeCol));
                                                known_datetime = MyUtilBase.getInstallDateTime(learnWordDS.getStringValueAt(row, known_datetimeCol));
                                                checked_datetime = MyUtilBase.getInstallDateTime(learnWordDS.getStringValueAt(row, checked_datetimeCol));
                                                checked_count = learnWordDS.getIntegerValueAt(row, checked_countCol);
                                                if (checked_count == null) {
                                                    checked_count = (Integer)0;
                                                }
                                                // A checked date with a zero or null count is
                                                // normalised to a count of 1. Example:
                                                // checked_datetime set and checked_count null gives
                                                // 0 on the line above, then 1 here. A row with no
                                                // checked date keeps its count unchanged.
                                                if ((checked_datetime != null) && (checked_count == (Integer)0)) {
                                                    checked_count = (Integer)1;
                                                }
                                                example_checked_datetime = MyUtilBase.getInstallDateTime(learnWordDS.getStringValueAt(row, example_checked_datetimeCol));
                                                example_checked_count = learnWordDS.getIntegerValueAt(row, example_checked_countCol);
                                                if (example_checked_count == null) {
                                                    example_checked_count = (Integer)0;
                                                }
                                                // The example check follows the same rule: a date
                                                // with no count gives a count of 1.
                                                if ((example_checked_datetime != null) && (example_checked_count == (Integer)0)) {
                                                    example_checked_count = (Integer)1;
                                                }
                                                example_checked_status = learnWordDS.getStringValueAt(row, example_checked_statusCol);
                                                // A saved row's modify date replaces the current
                                                // time set above, so rows rebuilt without real
                                                // changes keep their old date.
                                                modify_date = MyUtilBase.getInstallDateTime(learnWordDS.getStringValueAt(row, modify_dateCol));
                                                mod_up_id = (long)MyUtilBase.isNull(learnWordDS.getLongValueAt(row, mod_up_idCol), 0L);
                                                mod_dev_id = (int)MyUtilBase.isNull(learnWordDS.getIntegerValueAt(row, mod_dev_idCol), 0);
                                            }
                                        }
                                        // All twelve vectors receive one entry each in the same
                                        // iteration, which keeps their indexes aligned for the
                                        // second pass.
                                        word_codeVWI.add(word_code);
                                        displayedV.add(displayed);
                                        displayed_datetimeV.add(displayed_datetime);
                                        known_datetimeV.add(known_datetime);
                                        checked_datetimeV.add(checked_datetime);
                                        checked_countV.add(checked_count);
                                        example_checked_datetimeV.add(example_checked_datetime);
                                        example_checked_countV.add(example_checked_count);
                                        example_checked_statusV.add(example_checked_status);
                                        modify_dateV.add(modify_date);
                                        mod_up_idV.add(mod_up_id);
                                        mod_dev_idV.add(mod_dev_id);
                                    }
                                    // Deletes every progress row of the module, including rows of
                                    // words that are no longer in the file. Only the buffered file
                                    // words are written back, so rows of removed words are gone
                                    // after this.
                                    AppUtil.sysDataDb.deleteLearnWordsByWordParentModule(module_code);
                                    // Second pass: each buffered word is rewritten through
                                    // setLearnWord in file order.
                                    for (int rowWI = 0; rowWI < word_codeVWI.size(); rowWI++) {
                                        string word_code = (string)word_codeVWI.get(rowWI);
                                        int displayed = (int)new Integer(displayedV.get(rowWI));
                                        Date displayed_datetime = new Date(displayed_datetimeV.get(rowWI));
                                        Date known_datetime = new Date(known_datetimeV.get(rowWI));
                                        Date checked_datetime = new Date(checked_datetimeV.get(rowWI));
                                        int checked_count = (int)new Integer(checked_countV.get(rowWI));
                                        Date example_checked_datetime = new Date(example_checked_datetimeV.get(rowWI));
                                        int example_checked_count = (int)new Integer(example_checked_countV.get(rowWI));
                                        string example_checked_status = (string)example_checked_statusV.get(rowWI);
                                        Date modify_date = new Date(modify_dateV.get(rowWI));
                                        Long mod_up_id = new Long(mod_up_idV.get(rowWI));
                                        Integer mod_dev_id = new Integer(mod_dev_idV.get(rowWI));
                                        bool doSet = true;
                                        // For modules outside the isA1A2B1B2TOURECON group, word
                                        // codes that MyUtilBase.compare places between 100000 and
                                        // 999999 inclusive are not written back. Their progress
                                        // rows therefore stay deleted after the rebuild.
                                        if (!is_a1a2b1b2) {
                                            if ((MyUtilBase.compare(word_code, @$"100000") >= 0) && (MyUtilBase.compare(word_code, @$"999999") <= 0)) {
                                                doSet = false;
                                            }
                                        }
                                        if (doSet) {
                                            AppUtil.sysDataDb.setLearnWord(module_code, word_code, displayed, displayed_datetime, known_datetime, checked_datetime, checked_count, example_checked_datetime, example_checked_count, example_checked_status, modify_date, mod_up_id, mod_dev_id);
                                        }
                                    }
                                    // Categories follow the same pattern of read, buffer, delete
                                    // and reinsert. They are keyed by category_code and driven by
                                    // the file's category list, so categories stored but missing
                                    // from the file are dropped.
                                    MyDataStore learnCategoryDS = AppUtil.sysDataDb.getLearnCategories(module_code, null);
                                    int category_codeColC = learnCategoryDS.getColumnNumber("category_code");
                                    // Sorted on the same column that binaryFind searches in the
                                    // loop below.
                                    learnCategoryDS.sort(category_codeColC, false);
                                    int order_numColC = learnCategoryDS.getColumnNumber("order_num");
                                    int knownColC = learnCategoryDS.getColumnNumber("known");
                                    int checkedColC = learnCategoryDS.getColumnNumber("checked");
                                    int example_checkedColC = learnCategoryDS.getColumnNumber("example_checked");
                                    int word_countColC = learnCategoryDS.getColumnNumber("word_count");
                                    int time_secColC = learnCategoryDS.getColumnNumber("time_sec");
                                    int time_sec_learnColC = learnCategoryDS.getColumnNumber("time_sec_learn");
                                    int time_sec_checkColC = learnCategoryDS.getColumnNumber("time_sec_check");
                                    int modify_dateColC = learnCategoryDS.getColumnNumber("modify_date");
                                    int mod_up_idColC = learnCategoryDS.getColumnNumber("mod_up_id");
                                    int mod_dev_idColC = learnCategoryDS.getColumnNumber("mod_dev_id");
                                    int category_codeColCI = learningDbFile.englishCategoryDS.getColumnNumber("CATEGORY_CODE");
                                    int sizeCI = learningDbFile.englishCategoryDS.getRowCount();
                                    MyVector category_codeVCI = new MyVector(sizeCI);
                                    MyVector order_numV = new MyVector(sizeCI);
                                    MyVector knownV = new MyVector(sizeCI);
                                    MyVector checkedV = new MyVector(sizeCI);
                                    MyVector example_checkedV = new MyVector(sizeCI);
                                    MyVector word_countV = new MyVector(sizeCI);
                                    MyVector time_secV = new MyVector(sizeCI);
                                    MyVector time_sec_learnV = new MyVector(sizeCI);
                                    MyVector time_sec_checkV = new MyVector(sizeCI);
                                    MyVector modify_dateV_C = new MyVector(sizeCI);
                                    MyVector mod_up_idV_C = new MyVector(sizeCI);
                                    MyVector mod_dev_idV_C = new MyVector(sizeCI);
                                    // Per-category counters and times start at zero, and saved
                                    // values replace them when the category already has a stored
                                    // row.
                                    for (int rowCI = 0; rowCI < sizeCI; rowCI++) {
                                        string category_code = learningDbFile.englishCategoryDS.getStringValueAt(rowCI, category_codeColCI);
                                        int order_num = 0;
                                        int known = 0;
                                        int @checked = 0;
                                        int example_checked = 0;
                                        int word_count = 0;
                                        int time_sec = 0;
                                        int time_sec_learn = 0;
                                        int time_sec_check = 0;
                                        Date modify_date = MyUtilBase.getTodayNow();
                                        long mod_up_id = 0;
                                        int mod_dev_id = 0;
                                        if (learnCategoryDS.getRowCount() != 0) {
                                            int row = MyUtilBase.binaryFind(learnCategoryDS, category_codeColC, category_code);
                                            if (row != -1) {
                                                order_num = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, order_numColC), 0);
                                                known = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, knownColC), 0);
                                                @checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, checkedColC), 0);
                                                example_checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, example_checkedColC), 0);
                                                word_count = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, word_countColC), 0);
                                                time_sec = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, time_secColC), 0);
                                                time_sec_learn = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, time_sec_learnColC), 0);
                                                time_sec_check = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, time_sec_checkColC), 0);
                                                modify_date = MyUtilBase.getInstallDateTime(learnCategoryDS.getStringValueAt(row, modify_dateColC));
                                                mod_up_id = (long)MyUtilBase.isNull(learnCategoryDS.getLongValueAt(row, mod_up_idColC), 0L);
                                                mod_dev_id = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, mod_dev_idColC), 0);
                                            }
                                        }
                                        category_codeVCI.add(category_code);
                                        order_numV.add(order_num);
                                        knownV.add(known);
                                        checkedV.add(@checked);
                                        example_checkedV.add(example_checked);
                                        word_countV.add(word_count);
                                        time_secV.add(time_sec);
                                        time_sec_learnV.add(time_sec_learn);
                                        time_sec_checkV.add(time_sec_check);
                                        modify_dateV_C.add(modify_date);
                                        mod_up_idV_C.add(mod_up_id);
                                        mod_dev_idV_C.add(mod_dev_id);
                                    }
                                    // The module's stored categories are removed here, then the
                                    // buffered ones are written back in file order.
                                    AppUtil.sysDataDb.deleteLearnCategory(module_code, null, false);
                                    for (int rowCI = 0; rowCI < category_codeVCI.size(); rowCI++) {
                                        string category_code = (string)category_codeVCI.get(rowCI);
                                        int order_num = (int)order_numV.get(rowCI);
                                        int known = (int)knownV.get(rowCI);
                                        int @checked = (int)checkedV.get(rowCI);
                                        int example_checked = (int)example_checkedV.get(rowCI);
                                        int word_count = (int)word_countV.get(rowCI);
                                        int time_sec = (int)time_secV.get(rowCI);
                                        int time_sec_learn = (int)time_sec_learnV.get(rowCI);
                                        int time_sec_check = (int)time_sec_checkV.get(rowCI);
                                        Date modify_date = new Date(modify_dateV_C.get(rowCI));
                                        long mod_up_id = (long)mod_up_idV_C.get(rowCI);
                                        int mod_dev_id = (int)mod_dev_idV_C.get(rowCI);
                                        // Only the order, counters, times, modify date and sync
                                        // ids carry over. The name-like arguments are written as
                                        // empty strings and nulls, and the counters are refreshed
                                        // by recalculateCategories afterwards anyway.
                                        AppUtil.sysDataDb.setLearnCategory(module_code, category_code, "", "", null, null, null, 0, "N", order_num, null, null, null, known, @checked, example_checked, word_count, time_sec, time_sec_learn, time_sec_check, modify_date, (Long)mod_up_id, (Integer)mod_dev_id);
                                    }
                                    MyDataStore learnCategoryDetailDS = AppUtil.sysDataDb.getLearnCategoryDetails(module_code, null, null, false);
                                    MyVector keyv = new MyVector().addAgain(1).addAgain(2);
                                    // Details are sorted on columns 1 and 2 as a composite key.
                                    // keyv is also the key of the binaryFind below, so vwher must
                                    // list its values in the same column order: category code,
                                    // then word code.
                                    learnCategoryDetailDS.sortNumColV(keyv, false);
                                    int mod_up_idColCD = learnCategoryDetailDS.getColumnNumber("mod_up_id");
                                    int mod_dev_idColCD = learnCategoryDetailDS.getColumnNumber("mod_dev_id");
                                    MyVector category_codeVCDI = new MyVector();
                                    MyVector word_codeVCDI = new MyVector();
                                    MyVector order_numVCDI = new MyVector();
                                    MyVector mod_up_idVCDI = new MyVector();
                                    MyVector mod_dev_idVCDI = new MyVector();
                                    int category_codeColCDI = learningDbFile.englishCategoryDetailDS.getColumnNumber("CATEGORY_CODE");
                                    int word_codeColCDI = learningDbFile.englishCategoryDetailDS.getColumnNumber("WORD_CODE");
                                    int order_numColCDI = learningDbFile.englishCategoryDetailDS.getColumnNumber("ORDER_NUM");
                                    // These vectors start empty, because the file's detail count
                                    // is read only here.
                                    int sizeCDI = learningDbFile.englishCategoryDetailDS.getRowCount();
                                    for (int rowCDI = 0; rowCDI < sizeCDI; rowCDI++) {
                                        string category_code = learningDbFile.englishCategoryDetailDS.getStringValueAt(rowCDI, category_codeColCDI);
                                        string word_code = learningDbFile.englishCategoryDetailDS.getStringValueAt(rowCDI, word_codeColCDI);
                                        int order_num = 0;
                                        // A file without an ORDER_NUM column gives -1 from
                                        // getColumnNumber, and then every detail gets order 0.
                                        if (order_numColCDI != -1) {
                                            order_num = (int)learningDbFile.englishCategoryDetailDS.getIntegerValueAt(rowCDI, order_numColCDI);
                                        }
                                        long mod_up_id = 0;
                                        int mod_dev_id = 0;
                                        // Only the sync ids carry over for details; all other
                                        // fields come from the file.
                                        if (learnCategoryDetailDS.getRowCount() != 0) {
                                            MyVector vwher = new MyVector(2);
                                            vwher.add(category_code);
                                            vwher.add(word_code);
                                            int row = MyUtilBase.binaryFind(learnCategoryDetailDS, keyv, vwher, false, false, null, -1, -1);
                                            if (row != -1) {
                                                mod_up_id = (long)MyUtilBase.isNull(learnCategoryDetailDS.getLongValueAt(row, mod_up_idColCD), 0L);
                                                mod_dev_id = (int)MyUtilBase.isNull(learnCategoryDetailDS.getIntegerValueAt(row, mod_dev_idColCD), 0);
                                            }
                                        }
                                        category_codeVCDI.add(category_code);
                                        word_codeVCDI.add(word_code);
                                        order_numVCDI.add(order_num);
                                        mod_up_idVCDI.add(mod_up_id);
                                        mod_dev_idVCDI.add(mod_dev_id);
                                    }
                                    // All details of the module are cleared before the file's
                                    // detail list is written back, so the stored details end up
                                    // matching the file row for row.
                                    AppUtil.sysDataDb.deleteLearnCategoryDetail(module_code, null, null, false);
                                    for (int rowCDI = 0; rowCDI < category_codeVCDI.size(); rowCDI++) {
                                        string category_code = (string)category_codeVCDI.get(rowCDI);
                                        string word_code = (string)word_codeVCDI.get(rowCDI);
                                        int order_num = (int)order_numVCDI.get(rowCDI);
                                        long mod_up_id = (long)mod_up_idVCDI.get(rowCDI);
                                        int mod_dev_id = (int)mod_dev_idVCDI.get(rowCDI);
                                        AppUtil.sysDataDb.setLearnCategoryDetail(module_code, category_code, word_code, order_num, null, (Long)mod_up_id, (Integer)mod_dev_id);
                                    }
                                    // The recount runs after the rebuild so that category totals
                                    // match the freshly written word rows. It works inside the
                                    // open transaction and re-enters the same lock.
                                    recalculateCategories(module_code);
                                    AppUtil.sysDataDb.updateLearnwordRowsDoNotNeedToSynchronize();
                                    // The version is stored last inside the transaction. A failure
                                    // anywhere earlier never reaches this line, so the next check
                                    // still reports need_repair.
                                    AppUtil.sysDataDb.setProperty(@$"REFRESH_VERSION_{learningDbFile.getModuleCode()}", curModuleVersion);
                                    AppUtil.sysDataDb.commitTransaction();
                                }
                            }
                        }
                    }
                } catch (System.Exception e) {
                    AppUtil.sysDataDb.rollbackTransaction();
                    MyUtil.msgError(e);
                }
                // Also reached after a successful rebuild, so with withRepair true callers get
                // false whether or not rows were rebuilt.
                return false;
            }
        }
        
        /// <summary>
        /// Recounts the category totals of one module. When module_code is empty it does so for
        /// every module that has stored categories, plus CUSTOM. With withTransaction set each
        /// module gets its own transaction, so modules finished before an error stay committed.
        /// Failures are reported through msgError and not thrown.
        /// </summary>
        public static void recalculateAllCategories(string module_code, bool withTransaction) {
            lock (MyCon.syncVar) {
                try {
                    MyVector module_codeV = new MyVector();
                    // module_code is reused as the loop variable. addUnique keeps CUSTOM from
                    // appearing twice when it is already among the stored modules.
                    if (MyUtilBase.isEmpty(module_code)) {
                        MyDataStore categoryModules = AppUtil.sysDataDb.getLearnCategoryModules();
                        for (int i = 0; i < categoryModules.getRowCount(); i++) {
                            module_code = categoryModules.getStringValueAt(i, 0);
                            module_codeV.addUnique(module_code);
                        }
                        module_codeV.addUnique(MyLearnProperties.CUSTOM);
                    } else {
                        module_codeV.addUnique(module_code);
                    }
                    for (int i = 0; i < module_codeV.size(); i++) {
                        module_code = (string)module_codeV.get(i);
                        if (withTransaction) {
                            AppUtil.sysDataDb.beginTransaction();
                        }
                        // recalculateCategories opens no transaction of its own, so with
                        // withTransaction false the caller's transaction, if any, is the only one.
                        recalculateCategories(module_code);
                        if (withTransaction) {
                            AppUtil.sysDataDb.commitTransaction();
                        }
                    }
                } catch (System.Exception e) {
                    if (withTransaction) {
                        AppUtil.sysDataDb.rollbackTransaction();
                    }
                    MyUtil.msgError(e);
                }
            }
        }
        
        /// <summary>
        /// Brings each category's known, checked, example_checked and word_count fields in line
        /// with live counts of the learn-word rows. It opens no transaction, so callers supply one
        /// when they need atomicity. A null code or a missing module file shows an error and
        /// returns before the cleanup at the end.
        /// </summary>
        public static void recalculateCategories(string module_code) {
            lock (MyCon.syncVar) {
                if (module_code == null) {
                    MyUtilBase.msgError(MyUtil.fordit("Unexpected app error: empty module code for database check"));
                    return;
                } else if (MyLearnProperties.CUSTOM.Equals(module_code)) {
                    // CUSTOM categories exist only in sysDataDb, so the stored rows are themselves
                    // the list to recount.
                    MyDataStore learnCategoryDS = AppUtil.sysDataDb.getLearnCategories(MyLearnProperties.CUSTOM, null);

                    int category_codeCol = learnCategoryDS.getColumnNumber("category_code");
                    int knownCol = learnCategoryDS.getColumnNumber("known");
                    int checkedCol = learnCategoryDS.getColumnNumber("checked");
                    int example_checkedCol = learnCategoryDS.getColumnNumber("example_checked");
                    int word_countCol = learnCategoryDS.getColumnNumber("word_count");
                    int size = learnCategoryDS.getRowCount();
                    for (int row = 0; row < size; row++) {
                        string category_code = learnCategoryDS.getStringValueAt(row, category_codeCol);
                        int known = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, knownCol), (Integer)0);
                        int @checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, checkedCol), (Integer)0);
                        int example_checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, example_checkedCol), (Integer)0);
                        int word_count = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, word_countCol), (Integer)0);

                        // The four getLearnWordCount calls differ only in their eighth, tenth and
                        // fourteenth flags. known clears the eighth flag, checked clears the
                        // tenth, example_checked clears the fourteenth, and word_count keeps all
                        // of them set.
                        int knownC = AppUtil.sysDataDb.getLearnWordCount(MyLearnProperties.CUSTOM, category_code, null, null, true, true, true, false, true, true, -1, -1, true, true);
                        int checkedC = AppUtil.sysDataDb.getLearnWordCount(MyLearnProperties.CUSTOM, category_code, null, null, true, true, true, true, true, false, -1, -1, true, true);
                        int example_checkedC = AppUtil.sysDataDb.getLearnWordCount(MyLearnProperties.CUSTOM, category_code, null, null, true, true, true, true, true, true, -1, -1, true, false);
                        int word_countC = AppUtil.sysDataDb.getLearnWordCount(MyLearnProperties.CUSTOM, category_code, null, null, true, true, true, true, true, true, -1, -1, true, true);
                        // A row is written only when at least one of the four values changed, so
                        // unchanged categories are not touched.
                        if ((known != knownC) || (@checked != checkedC) || (example_checked != example_checkedC) || (word_count != word_countC)) {
                            AppUtil.sysDataDb.updateLearnCategoryKnowChecked(MyLearnProperties.CUSTOM, category_code, knownC, checkedC, example_checkedC, word_countC);
                        }
                    }
                } else {
                    MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_code);
                    if (learningDbFile == null) {
                        MyUtilBase.msgError(@$"{MyUtil.fordit("No_files_are_downloaded_for_the_selected_module_")} {module_code}");
                        return;
                    }
                    MyDataStore learnCategoryDS = AppUtil.sysDataDb.getLearnCategories(module_code, null);

                    int category_codeCol = learnCategoryDS.getColumnNumber("category_code");
                    int knownCol = learnCategoryDS.getColumnNumber("known");
                    int checkedCol = learnCategoryDS.getColumnNumber("checked");
                    int example_checkedCol = learnCategoryDS.getColumnNumber("example_checked");
                    int word_countCol = learnCategoryDS.getColumnNumber("word_count");
                    // Stored categories are sorted by code so that each file category can be found
                    // by binaryFind. A file category with no stored row starts from zeros, and
                    // updateLearnCategoryKnowChecked is called for it as soon as any live count is
                    // non-zero.
                    learnCategoryDS.sort(category_codeCol, false);
                    int category_codeCol2 = learningDbFile.englishCategoryDS.getColumnNumber("CATEGORY_CODE");
                    int size2 = learningDbFile.englishCategoryDS.getRowCount();
                    // The file's category list drives this loop, so stored categories missing from
                    // the file are not recounted here.
                    for (int row2 = 0; row2 < size2; row2++) {
                        string category_code = learningDbFile.englishCategoryDS.getStringValueAt(row2, category_codeCol2);
                        int known = 0;
                        int @checked = 0;
                        int example_checked = 0;
                        int word_count = 0;

                        int row = MyUtilBase.binaryFind(learnCategoryDS, category_codeCol, category_code);
                        if (row != -1) {
                            known = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, knownCol), (Integer)0);
                            @checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, checkedCol), (Integer)0);
                            example_checked = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, example_checkedCol), (Integer)0);
                            word_count = (int)MyUtilBase.isNull(learnCategoryDS.getIntegerValueAt(row, word_countCol), (Integer)0);
                        }

                        int knownC = AppUtil.sysDataDb.getLearnWordCount(module_code, category_code, null, null, true, true, true, false, true, true, -1, -1, true, true);
                        int checkedC = AppUtil.sysDataDb.getLearnWordCount(module_code, category_code, null, null, true, true, true, true, true, false, -1, -1, true, true);
                        int example_checkedC = AppUtil.sysDataDb.getLearnWordCount(module_code, category_code, null, null, true, true, true, true, true, true, -1, -1, true, false);
                        int word_countC = AppUtil.sysDataDb.getLearnWordCount(module_code, category_code, null, null, true, true, true, true, true, true, -1, -1, true, true);
                        if ((known != knownC) || (@checked != checkedC) || (example_checked != example_checkedC) || (word_count != word_countC)) {
                            AppUtil.sysDataDb.updateLearnCategoryKnowChecked(module_code, category_code, knownC, checkedC, example_checkedC, word_countC);
                        }
                    }
                }

                // Runs after either branch on every call that got past the early returns: unused
                // custom detail rows are deleted first, then unused custom words.
                AppUtil.sysDataDb.deleteLearnCategoryDetailsUnusedCustom(true);
                AppUtil.sysDataDb.deleteLearnWordsUnusedCustom(true);
            }
        }
        
        /// <summary>
        /// Spreads learning time over the categories and keeps MIN_LEARN_TIME equal to the total of
        /// category times. A full recompute runs only when the current sum looks too low against
        /// the stored value; every other path just stores the current sum and returns. The
        /// recompute runs in one transaction and is rolled back on error.
        /// </summary>
        public static void recalculateCategoriesTimes() {
            lock (MyCon.syncVar) {
                try {
                    string s = AppUtil.sysDataDb.getProperty("MIN_LEARN_TIME");
                    // The parsed number is used only when the property is non-empty, because an
                    // empty property takes the first branch below.
                    int prevMinLearnTime = MyUtilBase.stringToInt(s);

                    // Current total of all category times, with a null cell read as 0.
                    int sum = (int)MyUtilBase.isNull(AppUtil.sysDataDb.getLearnCategoryTimeSum(null, null).getIntegerValueAt(0, 0), (Integer)0);
                    // With no stored value, the sum is simply stored during the first install day,
                    // or once the sum is above 3600. Otherwise the recompute below runs.
                    if (MyUtilBase.isEmpty(s)) {
                        if (AppUtil.getDaysFromFirstInstall() < 1) {
                            AppUtil.sysDataDb.setProperty("MIN_LEARN_TIME", @$"{sum}");
                            return;
                        } else if (sum > 3600) {
                            AppUtil.sysDataDb.setProperty("MIN_LEARN_TIME", @$"{sum}");
                            return;
                        }
                    } else if (sum >= (prevMinLearnTime / 2)) {
                        AppUtil.sysDataDb.setProperty("MIN_LEARN_TIME", @$"{sum}");
                        return;
                    }
                    AppUtil.sysDataDb.beginTransaction();
                    MyVector module_codeV = new MyVector();

                    MyDataStore categoryModules = AppUtil.sysDataDb.getLearnCategoryModules();
                    for (int i = 0; i < categoryModules.getRowCount(); i++) {
                        string module_code = categoryModules.getStringValueAt(i, 0);
                        module_codeV.addUnique(module_code);
                    }

                    // sum is reset here and rebuilt from the recomputed category times; it becomes
                    // the new MIN_LEARN_TIME at the end.
                    sum = 0;
                    for (int j = 0; j < module_codeV.size(); j++) {
                        string module_code = (string)module_codeV.get(j);
                        // Columns 1 and 2 of the sums for the marker category code give the known
                        // and checked time pools. These are shared out over the module's
                        // categories in proportion to their counts.
                        MyDataStore moduleSumDS = AppUtil.sysDataDb.getLearnStatSum(module_code, "**EMPTY_CATEGORY_CODE**");
                        int knownTimeSum = (int)MyUtilBase.isNull(moduleSumDS.getIntegerValueAt(0, 1), (Integer)0);
                        int checkedTimeSum = (int)MyUtilBase.isNull(moduleSumDS.getIntegerValueAt(0, 2), 0);

                        MyDataStore categoryDS = AppUtil.sysDataDb.getLearnCategories(module_code, "");
                        int learnedKnownSum = 0;
                        int learnedCheckedSum = 0;
                        // The first pass totals the known and checked counts over all of the
                        // module's categories; these totals are the denominators of the shares
                        // below.
                        for (int row = 0; row < categoryDS.getRowCount(); row++) {
                            int knownC = (int)MyUtilBase.isNull(categoryDS.getIntegerValueAt(row, "known"), (Integer)0);
                            int checkedC = (int)MyUtilBase.isNull(categoryDS.getIntegerValueAt(row, "checked"), (Integer)0);
                            learnedKnownSum += knownC;
                            learnedCheckedSum += checkedC;
                        }
                        for (int row = 0; row < categoryDS.getRowCount(); row++) {
                            string category_code = categoryDS.getStringValueAt(row, "category_code");
                            MyDataStore categorySumDS = AppUtil.sysDataDb.getLearnStatSum(module_code, category_code);
                            int knownTimeSumC = (int)MyUtilBase.isNull(categorySumDS.getIntegerValueAt(0, 1), (Integer)0);
                            int checkedTimeSumC = (int)MyUtilBase.isNull(categorySumDS.getIntegerValueAt(0, 2), (Integer)0);
                            int known = (int)MyUtilBase.isNull(categoryDS.getIntegerValueAt(row, "known"), (Integer)0);
                            int @checked = (int)MyUtilBase.isNull(categoryDS.getIntegerValueAt(row, "checked"), (Integer)0);

                            int knownTimeC = 0;
                            // Checking both values avoids a division by zero and gives categories
                            // with no known words no share. Example: a pool of 1000 and a category
                            // with 3 of 10 known words gives (int)(1000 * 0.3) = 300, and the cast
                            // drops any fraction.
                            if ((learnedKnownSum != 0) && (known != 0)) {
                                knownTimeC = (int)(knownTimeSum * ((float)known / (float)learnedKnownSum));
                            }

                            int checkedTimeC = 0;
                            if ((learnedCheckedSum != 0) && (@checked != 0)) {
                                checkedTimeC = (int)(checkedTimeSum * ((float)@checked / (float)learnedCheckedSum));
                            }

                            // time is the category's two shares plus its own known and checked
                            // sums. knownTimeC and checkedTimeC each end up as the share plus the
                            // category's own sum.
                            int time = knownTimeC + checkedTimeC;
                            knownTimeC += knownTimeSumC;
                            checkedTimeC += checkedTimeSumC;
                            time += knownTimeSumC + checkedTimeSumC;

                            sum += time;
                            AppUtil.sysDataDb.updateLearnCategoryTime(module_code, category_code, time, knownTimeC, checkedTimeC);
                        }
                    }

                    // Written inside the transaction, so a rollback also keeps the previous
                    // MIN_LEARN_TIME.
                    AppUtil.sysDataDb.setProperty("MIN_LEARN_TIME", @$"{sum}");

                    AppUtil.sysDataDb.commitTransaction();
                } catch (System.Exception e) {
                    AppUtil.sysDataDb.rollbackTransaction();
                    MyUtil.msgError(e);
                }
            }
        }
        
        /// <summary>
        /// Expands one placeholder operation into the concrete queue entries for the current word.
        /// The entries are WAIT:&lt;value&gt; strings, stored mp3 values, or *_SPEAK:&lt;text&gt;
        /// entries for speech synthesis. An unknown operation gives an empty vector, and waits with
        /// non-positive values are left out.
        /// </summary>
        public static MyVector getReplaceOperationV(MyLearnProperties learnProperties, MyWordData curWordData, string operation) {
            MyVector ret = new MyVector();

            if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BEFORE_WORD_REPEATS")) {
                if (learnProperties.waitBeforeWordRepeats > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBeforeWordRepeats}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_EN_HU_WORDS_FIRST_DIFF")) {
                // Example: a first wait of 1500 with a repeat wait of 500 gives WAIT:1000. A first
                // wait of 400 gives no entry.
                if (learnProperties.firstWaitBetweenEnHuWords - learnProperties.waitBeforeWordRepeats > 0) {
                    ret.add(@$"WAIT:{learnProperties.firstWaitBetweenEnHuWords - learnProperties.waitBeforeWordRepeats}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_EN_HU_WORDS")) {
                if (learnProperties.waitBetweenEnHuWords > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBetweenEnHuWords}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_HU_HU_WORDS")) {
                // The HU_HU gap uses the waitBetweenEnHuWords value, and the HU_HU example gap
                // below uses waitBetweenEnHuExamples in the same way.
                if (learnProperties.waitBetweenEnHuWords > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBetweenEnHuWords}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BEFORE_EXAMPLE_REPEATS")) {
                if (learnProperties.waitBeforeExampleRepeats > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBeforeExampleRepeats}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_EN_HU_EXAMPLES_FIRST_DIFF")) {
                if (learnProperties.firstWaitBetweenEnHuExamples - learnProperties.waitBeforeExampleRepeats > 0) {
                    ret.add(@$"WAIT:{learnProperties.firstWaitBetweenEnHuExamples - learnProperties.waitBeforeExampleRepeats}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_EN_HU_EXAMPLES")) {
                if (learnProperties.waitBetweenEnHuExamples > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBetweenEnHuExamples}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_WAIT_BETWEEN_HU_HU_EXAMPLES")) {
                if (learnProperties.waitBetweenEnHuExamples > 0) {
                    ret.add(@$"WAIT:{learnProperties.waitBetweenEnHuExamples}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_US_WORD_VOICE")) {
                // A stored mp3 value is queued as it is, and interpretNextPlayOperation plays it
                // only when it is a byte array. Without one, US_SPEAK:<word> hands the text to
                // speech synthesis.
                if (curWordData.us_word_mp3 != null) {
                    ret.add(curWordData.us_word_mp3);
                } else {
                    ret.add(@$"US_SPEAK:{curWordData.us_word}");
                }

            } else if (operation.StartsWith(@$"ADD_OPERATION_BR_WORD_VOICE")) {
                if (curWordData.br_word_mp3 != null) {
                    ret.add(curWordData.br_word_mp3);
                } else {
                    ret.add(@$"BR_SPEAK:{curWordData.br_word}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_HU_WORD_VOICE_NUMBER:")) {
                // The index follows the colon. Example: ADD_OPERATION_HU_WORD_VOICE_NUMBER:2 picks
                // the third entry. When hu_word_mp3V has fewer than three items, the third
                // hu_wordV text is spoken instead.
                int hu_word_number = MyUtilBase.stringToInt(operation.Substring(@$"ADD_OPERATION_HU_WORD_VOICE_NUMBER:".Length));
                if ((curWordData.hu_word_mp3V.size() > 0) && (hu_word_number <= curWordData.hu_word_mp3V.size() - 1)) {
                    ret.add(curWordData.hu_word_mp3V.get(hu_word_number));
                } else {
                    ret.add(@$"HU_SPEAK:{curWordData.hu_wordV.get(hu_word_number)}");
                }

            } else if (operation.Equals("ADD_OPERATION_HU_WORD_VOICES")) {
                for (int hu_word_number = 0; hu_word_number < curWordData.hu_wordV.size(); hu_word_number++) {
                    if (hu_word_number > 0) {
                        MyVector ret2 = getReplaceOperationV(learnProperties, curWordData, "ADD_OPERATION_WAIT_BETWEEN_HU_HU_WORDS");
                        ret.addAll(ret2);
                    }
                    if ((curWordData.hu_word_mp3V.size() > 0) && (hu_word_number <= curWordData.hu_word_mp3V.size() - 1)) {
                        ret.add(curWordData.hu_word_mp3V.get(hu_word_number));
                    } else {
                        ret.add(@$"HU_SPEAK:{curWordData.hu_wordV.get(hu_word_number)}");
                    }
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_US_EXAMPLE_VOICE_NUMBER:")) {
                // Same fallback as for meanings: the mp3 at that index when us_example_mp3V
                // reaches it, otherwise the example text for speech.
                int us_example_number = MyUtilBase.stringToInt(operation.Substring(@$"ADD_OPERATION_US_EXAMPLE_VOICE_NUMBER:".Length));
                if ((curWordData.us_example_mp3V.size() > 0) && (us_example_number <= curWordData.us_example_mp3V.size() - 1)) {
                    ret.add(curWordData.us_example_mp3V.get(us_example_number));
                } else {
                    ret.add(@$"US_SPEAK:{curWordData.us_exampleV.get(us_example_number)}");
                }
            } else if (operation.StartsWith(@$"ADD_OPERATION_HU_EXAMPLE_VOICE_NUMBER:")) {
                int hu_example_number = MyUtilBase.stringToInt(operation.Substring(@$"ADD_OPERATION_HU_EXAMPLE_VOICE_NUMBER:".Length));
                if ((curWordData.hu_example_mp3V.size() > 0) && (hu_example_number <= curWordData.hu_example_mp3V.size() - 1)) {
                    ret.add(curWordData.hu_example_mp3V.get(hu_example_number));
                } else {
                    ret.add(@$"HU_SPEAK:{curWordData.hu_exampleV.get(hu_example_number)}");
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Masks the text of an HTML example while keeping its markup. The string is parsed with
        /// entity decoding, each text element is masked by getExampleWithOnlyStartCharacters2, and
        /// each tag is copied through unchanged, in document order.
        /// </summary>
        public static string getExampleWithOnlyStartCharacters(string htmlText, bool isMainLang, bool isEasy) {
            MyHTMLParser htmlParser = new MyHTMLParser();
            htmlParser.isDecodeHtml = true;
            htmlParser.parse(htmlText);
            System.Text.StringBuilder ret = new System.Text.StringBuilder(htmlText.Length);
            for (int i = 0; i < htmlParser.elemV.size(); i++) {
                MyHtmlElement elem = htmlParser.getElem(i);
                if (elem.isText) {
                    ret.Append(getExampleWithOnlyStartCharacters2(elem.text, isMainLang, isEasy));
                } else {
                    ret.Append(elem.tagText);
                }
            }
            return ret.ToString();
        }
        
        /// <summary>
        /// Turns a sentence into a hint that shows only the first letters of each word, with
        /// underscores for the rest. Everything from the first { onward is dropped and the rest is
        /// trimmed. For the main language (isMainLang) the short words in simpleWordsV stay whole,
        /// and isEasy reveals more letters of long words.
        /// </summary>
        public static string getExampleWithOnlyStartCharacters2(string text, bool isMainLang, bool isEasy) {
            int goodPartIdx = text.IndexOf("{");
            if (goodPartIdx != -1) {
                text = text.Substring(0, goodPartIdx).Trim();
            }
            // The word list is built once, on the first call; see the field for what this means
            // for a later language change.
            if (simpleWordsV == null) {
                if (AppConstants.isEN()) {
                    simpleWordsV = new MyVector();
                    simpleWordsV.add("is");
                    simpleWordsV.add("are");
                    simpleWordsV.add("not");
                    simpleWordsV.add("to");
                    simpleWordsV.add("the");
                    simpleWordsV.add("a");
                    simpleWordsV.add("an");
                    simpleWordsV.add("of");
                    simpleWordsV.add("i");
                    simpleWordsV.add("you");
                    simpleWordsV.add("he");
                    simpleWordsV.add("she");
                    simpleWordsV.add("it");
                    simpleWordsV.add("we");
                    simpleWordsV.add("they");
                    simpleWordsV.add("me");
                    simpleWordsV.add("him");
                    simpleWordsV.add("her");
                    simpleWordsV.add("us");
                    simpleWordsV.add("them");
                    simpleWordsV.add("my");
                    simpleWordsV.add("your");
                    simpleWordsV.add("his");
                    simpleWordsV.add("her");
                    simpleWordsV.add("its");
                    simpleWordsV.add("our");
                    simpleWordsV.add("their");
                    simpleWordsV.add("sb");
                    simpleWordsV.add("sg");
                } else {
                    simpleWordsV = new MyVector();
                    simpleWordsV.add("ihnen");
                    simpleWordsV.add("ihr");
                    simpleWordsV.add("sich");
                    simpleWordsV.add("sie");
                    simpleWordsV.add("das");
                    simpleWordsV.add("dein");
                    simpleWordsV.add("dem");
                    simpleWordsV.add("den");
                    simpleWordsV.add("denen");
                    simpleWordsV.add("der");
                    simpleWordsV.add("deren");
                    simpleWordsV.add("derer");
                    simpleWordsV.add("des");
                    simpleWordsV.add("dessen");
                    simpleWordsV.add("dich");
                    simpleWordsV.add("die");
                    simpleWordsV.add("dies");
                    simpleWordsV.add("diese");
                    simpleWordsV.add("diesem");
                    simpleWordsV.add("diesen");
                    simpleWordsV.add("dieser");
                    simpleWordsV.add("dieses");
                    simpleWordsV.add("dir");
                    simpleWordsV.add("du");
                    simpleWordsV.add("er");
                    simpleWordsV.add("es");
                    simpleWordsV.add("es");
                    simpleWordsV.add("euch");
                    simpleWordsV.add("euer");
                    simpleWordsV.add("ich");
                    simpleWordsV.add("ihm");
                    simpleWordsV.add("ihn");
                    simpleWordsV.add("ihnen");
                    simpleWordsV.add("ihr");
                    simpleWordsV.add("mein");
                    simpleWordsV.add("mich");
                    simpleWordsV.add("mir");
                    simpleWordsV.add("sein");
                    simpleWordsV.add("sich");
                    simpleWordsV.add("sie");
                    simpleWordsV.add("uns");
                    simpleWordsV.add("unser");
                    simpleWordsV.add("wir");
                }
            }
            // Splits on spaces, line breaks, common punctuation and quote marks; the false flag is
            // passed to tokenizeWithDelims as it is.
            MyVector wordV = MyUtilBase.tokenizeWithDelims(text, " \r\n,;.!?'\"„”“", false);
            System.Text.StringBuilder ret = new System.Text.StringBuilder(text.Length);
            for (int i = 0; i < wordV.size(); i++) {
                string word = (string)wordV.get(i);
                // A literal (Br: token is always kept whole, in either language.
                if (@$"(Br:".Equals(word)) {
                    ret.Append(word);
                } else if (isMainLang && simpleWordsV.contains(word.ToLower())) {
                    ret.Append(word);
                } else {
                    // Letters shown depend on word length. The first letter is always shown. The
                    // second is shown from length 6 with isEasy, otherwise from length 8. The
                    // third is shown from length 10 with isEasy, otherwise from length 12.
                    // Example: teacher gives t______ normally and te_____ with isEasy.
                    for (int j = 0; j < word.Length; j++) {
                        char c = word[j];
                        if (j == 0) {
                            ret.Append(c);
                        } else if (isEasy && (j <= 1) && (word.Length >= 6)) {
                            ret.Append(c);
                        } else if ((j <= 1) && (word.Length >= 8)) {
                            ret.Append(c);
                        } else if (isEasy && (j <= 2) && (word.Length >= 10)) {
                            ret.Append(c);
                        } else if ((j <= 2) && (word.Length >= 12)) {
                            ret.Append(c);
                        } else if (MySearchSubPanel.initSearchDelimsStr.IndexOf(c) != -1) {
                            ret.Append(c);
                        } else if ((c >= '0') && (c <= '9')) {
                            ret.Append(c);
                        } else {
                            ret.Append('_');
                        }
                    }
                    // A single-space token gets a no-break space appended after it.
                    if (@$" ".Equals(word)) {
                        ret.Append("\u00A0");
                    }
                }
            }
            return ret.ToString();
        }
        
        /// <summary>
        /// Fills the list up to toSize through completeMyWordDataV and returns the word codes of
        /// all entries, the ones already there first. A null list is replaced by a new one, so a
        /// caller passing null gets only the codes back.
        /// </summary>
        public static MyVector completeMyWordDataAndGetWordCodeV(int toSize, MyVector last5MyWordData, string module_code, string category_code, string subcategory_code, MyVector exceptWordCodeV, bool onlyWithImage) {
            if (last5MyWordData == null) {
                last5MyWordData = new MyVector();
            }
            completeMyWordDataV(toSize, last5MyWordData, module_code, category_code, subcategory_code, exceptWordCodeV, onlyWithImage);
            MyVector ret = new MyVector();
            for (int i = 0; i < last5MyWordData.size(); i++) {
                MyWordData myWordData = (MyWordData)last5MyWordData.get(i);
                ret.add(myWordData.word_code);
            }
            return ret;
        }
        
        /// <summary>
        /// Appends MyWordData entries to last5MyWordData until it holds toSize items, trying up to
        /// seven ever looser getLearnWords queries. Filter flags, module and category carry over
        /// from one level to the next unless a level changes them. A list already at toSize is left
        /// untouched. exceptWordCodeV must be non-null whenever a level other than 5 or 6 finds a
        /// candidate that is not already in the list.
        /// </summary>
        public static void completeMyWordDataV(int toSize, MyVector last5MyWordData, string module_code, string category_code, string subcategory_code, MyVector exceptWordCodeV, bool onlyWithImage) {
            if (last5MyWordData.size() < toSize) {
                bool withShowRightKnown = true;
                bool withCheckWrongKnown = true;
                bool withExampleChecked = true;
                bool withoutCustomSkipedWord = true;
                bool withCustomLyingWord = true;
                bool withCustomRichText = true;

                // Row cap for the query. Levels 2, 3 and 7 raise it to 400 and level 4 sets 200,
                // which levels 5 and 6 keep.
                int limitC = 100;

                // The module of the first word already in the list is the preferred fallback
                // module. Failing that, the module code of the database returned by
                // MyDbUtil.getDb("B2") is used.
                string firstCustomModuleCode = null;
                if (last5MyWordData.size() > 0) {
                    firstCustomModuleCode = getDbFileWordModuleCode(((MyWordData)last5MyWordData.get(0)).word_code, true, false);
                }
                if (MyUtilBase.isEmpty(firstCustomModuleCode)) {
                    MyDb a1a2b1b2db = MyDbUtil.getDb("B2");
                    if (a1a2b1b2db != null) {
                        firstCustomModuleCode = a1a2b1b2db.getModuleCode();
                    }
                }
                // module_code falls back first to that module, then to
                // MyLearnProperties.curModuleCode. The resolved pair is saved so that level 4 can
                // restore it after level 3 has changed it.
                if (MyUtilBase.isEmpty(module_code)) {
                    module_code = firstCustomModuleCode;
                }
                if (MyUtilBase.isEmpty(module_code)) {
                    module_code = MyLearnProperties.curModuleCode;
                }
                string myLearnPropertiesCurModuleCode = module_code;
                string myLearnPropertiesCurCategoryCode = category_code;

                for (int levelc = 1; levelc <= 7; levelc++) {
                    if (last5MyWordData.size() >= toSize) {
                        break;
                    }
                    // Level 1 sets withCheckWrongKnown and withExampleChecked to false and every
                    // other flag to true.
                    if (levelc == 1) {
                        withShowRightKnown = true;
                        withCheckWrongKnown = false;
                        withExampleChecked = false;
                        withoutCustomSkipedWord = true;
                        withCustomLyingWord = true;
                        withCustomRichText = true;


                    } else if (levelc == 2) {
                        // Level 2 turns withExampleChecked on and withoutCustomSkipedWord off, and
                        // raises the cap to 400.
                        withShowRightKnown = true;
                        withCheckWrongKnown = false;
                        withExampleChecked = true;
                        withoutCustomSkipedWord = false;
                        withCustomLyingWord = true;
                        withCustomRichText = true;

                        limitC = 400;
                    } else if (levelc == 3) {

                        // Level 3 keeps the level-2 flags but switches to the fallback module. A
                        // registered module is used whole (category cleared); otherwise the
                        // module's free category is used. With no usable module or free category
                        // the level is skipped.
                        limitC = 400;

                        string module_codeC = module_code;
                        // Both checks replace a CUSTOM or empty module with firstCustomModuleCode,
                        // because CUSTOM itself has no module file or free category.
                        if (MyLearnProperties.CUSTOM.Equals(module_codeC)) {
                            module_codeC = firstCustomModuleCode;
                        }
                        if (MyUtilBase.isEmpty(module_codeC)) {
                            module_codeC = firstCustomModuleCode;
                        }
                        if (MyUtilBase.isEmpty(module_codeC)) {
                            continue;
                        } else {
                            if (MyRegUtil.myReg.isRegistered(module_codeC)) {
                                module_code = module_codeC;
                                category_code = null;
                            } else {
                                MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_codeC);
                                if (learningDbFile == null) {
                                    continue;
                                } else {
                                    int freeCategoryRowID = learningDbFile.getFreeCategoryCodeRowID();
                                    if (freeCategoryRowID == -1) {
                                        continue;
                                    } else {
                                        module_code = module_codeC;
                                        category_code = learningDbFile.englishCategoryDS.getStringValueAt(freeCategoryRowID, "CATEGORY_CODE");
                                    }
                                }
                            }
                        }
                    } else if (levelc == 4) {
                        // Level 4 goes back to the module and category resolved before the loop,
                        // caps at 200, and sets withExampleChecked and withoutCustomSkipedWord.
                        module_code = myLearnPropertiesCurModuleCode;
                        category_code = myLearnPropertiesCurCategoryCode;
                        limitC = 200;
                        withExampleChecked = true;
                        withoutCustomSkipedWord = true;

                    } else if (levelc == 5) {
                        // Level 5 also sets withCheckWrongKnown and is one of the two levels that
                        // ignore exceptWordCodeV.
                        withShowRightKnown = true;
                        withCheckWrongKnown = true;

                    } else if (levelc == 6) {
                        // Level 6 repeats the level-3 switch to the fallback module, with the
                        // level-5 flags still in force.
                        string module_codeC = module_code;
                        if (MyLearnProperties.CUSTOM.Equals(module_codeC)) {
                            module_codeC = firstCustomModuleCode;
                        }
                        if (MyUtilBase.isEmpty(module_codeC)) {
                            module_codeC = firstCustomModuleCode;
                        }
                        if (MyUtilBase.isEmpty(module_codeC)) {
                            continue;
                        } else {
                            if (MyRegUtil.myReg.isRegistered(module_codeC)) {
                                module_code = module_codeC;
                                category_code = null;
                            } else {
                                MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_codeC);
                                if (learningDbFile == null) {
                                    continue;
                                } else {
                                    int freeCategoryRowID = learningDbFile.getFreeCategoryCodeRowID();
                                    if (freeCategoryRowID == -1) {
                                        continue;
                                    } else {
                                        module_code = module_codeC;
                                        category_code = learningDbFile.englishCategoryDS.getStringValueAt(freeCategoryRowID, "CATEGORY_CODE");
                                    }
                                }
                            }
                        }

                    } else if (levelc == 7) {
                        // Level 7 raises the cap to 400 on whatever module and category level 6
                        // left. It is the only level that ignores onlyWithImage.
                        limitC = 400;
                    }

                    MyDataStore learnV = AppUtil.sysDataDb.getLearnWords(module_code, category_code, subcategory_code, null, withShowRightKnown, withCheckWrongKnown, withExampleChecked, withoutCustomSkipedWord, withCustomLyingWord, withCustomRichText, -1, -1, true, true, true, limitC);
                    // Rows are shuffled so that repeated calls pick different words from the same
                    // query result.
                    MyUtilBase.shuffle(learnV.rowDatas);
                    // At levels 2 and 3, rows for which MyKnownRules.canLevelUpMax holds are
                    // removed. The loop runs backwards so that removals don't shift rows it has
                    // not visited yet.
                    if ((levelc == 2) || (levelc == 3)) {
                        for (int i = learnV.getRowCount() - 1; i >= 0; i--) {
                            if (MyKnownRules.canLevelUpMax(learnV, i)) {
                                learnV.removeRow(i);
                            }
                        }
                    }
                    for (int i = 0; i < learnV.getRowCount(); i++) {
                        if (last5MyWordData.size() >= toSize) {
                            break;
                        }
                        string word_code = learnV.getStringValueAt(i, "word_code");
                        bool had = false;
                        // A word already in the list is skipped at every level.
                        for (int j = 0; j < last5MyWordData.size(); j++) {
                            if (((MyWordData)last5MyWordData.get(j)).word_code.Equals(word_code)) {
                                had = true;
                                break;
                            }
                        }
                        if (!had) {
                            // exceptWordCodeV is honoured at every level except 5 and 6.
                            if ((levelc != 5) && (levelc != 6)) {
                                for (int j = 0; j < exceptWordCodeV.size(); j++) {
                                    if (((string)exceptWordCodeV.get(j)).Equals(word_code)) {
                                        had = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!had) {
                            // At levels 1 to 4 a word whose displayed_datetime starts with today's
                            // date string is skipped; from level 5 on, such words may come back.
                            if (levelc <= 4) {
                                string last_displayed_datetime = learnV.getStringValueAt(i, "displayed_datetime");
                                string today_str = MyUtilBase.getInstallDateString(MyUtilBase.getTodayNow());
                                if ((!MyUtilBase.isEmpty(last_displayed_datetime)) && last_displayed_datetime.StartsWith(today_str)) {
                                    had = true;
                                }
                            }
                        }
                        if (!had) {
                            MyWordData wordData = new MyWordData(word_code, false, false);
                            // A word is added only if initFull succeeds. Outside level 7,
                            // onlyWithImage also drops words without an image. initForSpeach
                            // prepares the word's audio before it joins the list.
                            if (wordData.initFull()) {
                                if (((!(levelc == 7)) && onlyWithImage) && (!wordData.hasImage())) {
                                } else {
                                    wordData.initForSpeach();
                                    last5MyWordData.add(wordData);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs the operation at the head of playOperationV and removes it only when it was
        /// understood. An unknown entry stays at the head and false is returned. A stopped player
        /// gives true without taking anything, and an empty queue gives false.
        /// </summary>
        public static bool interpretNextPlayOperation(MyPlayMp3 myPlayMp3) {
            if (myPlayMp3.isStoppedPlaying) {
                return true;
            } else if (myPlayMp3.playOperationV.size() > 0) {
                object operation = myPlayMp3.playOperationV.get(0);
                if (interpretNextPlayOperation(myPlayMp3, operation)) {
                    myPlayMp3.playOperationV.removeAt(0);
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
        
        /// <summary>
        /// byte[] entries are played as mp3 data and strings are dispatched by prefix. STOP is
        /// consumed without further action, and any other object type is refused.
        /// </summary>
        private static bool interpretNextPlayOperation(MyPlayMp3 myPlayMp3, object operationO) {
            if (operationO is byte[]) {
                byte[] operation = (byte[])operationO;
                myPlayMp3.playMp3Bytes(operation);
                return true;
            } else if (operationO is string) {
                string operation = (string)operationO;
                if (operation.StartsWith("WAIT")) {
                    operation_PLAY_WAIT(myPlayMp3, operation);
                    return true;
                } else if (operation.StartsWith("US_SPEAK")) {
                    operation_US_speakTTS(myPlayMp3, operation);
                    return true;
                } else if (operation.StartsWith("BR_SPEAK")) {
                    operation_BR_speakTTS(myPlayMp3, operation);
                    return true;
                } else if (operation.StartsWith("HU_SPEAK")) {
                    operation_HU_speakTTS(myPlayMp3, operation);
                    return true;
                } else if (operation.Equals("STOP")) {
                    return true;
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
        
        /// <summary>
        /// Example: WAIT:1500 skips WAIT plus the colon, five characters in all, and yields 1500.
        /// </summary>
        public static void operation_PLAY_WAIT(MyPlayMp3 myPlayMp3, string operation) {
            int delayMillis = MyUtilBase.stringToInt(operation.Substring(@$"WAIT".Length + 1));
            operation_PLAY_WAIT(myPlayMp3, delayMillis);
        }
        
        /// <summary>
        /// Replaces the player's waitAndPlayNextThread with a new thread for the delay and starts
        /// it. The thread object comes from getWaitAndPlayNextThread.
        /// </summary>
        public static void operation_PLAY_WAIT(MyPlayMp3 myPlayMp3, int delayMillis) {
            myPlayMp3.waitAndPlayNextThread = myPlayMp3.getWaitAndPlayNextThread(delayMillis);
            myPlayMp3.waitAndPlayNextThread.Start();
        }
        
        /// <summary>
        /// Each of the three flags is true while a speech failure for its voice should still show
        /// an error. The first failure clears it, so later failures stay silent until
        /// reinitSpeakTTSWithErrorMsg sets it again.
        /// </summary>
        public static bool us_speakTTSWithErrorMsg = true;

        public static bool br_speakTTSWithErrorMsg = true;

        public static bool hu_speakTTSWithErrorMsg = true;

        /// <summary>
        /// Called at the start of each operation_PLAY_* method, so every user-started playback may
        /// report one speech error per voice again.
        /// </summary>
        public static void reinitSpeakTTSWithErrorMsg() {
            us_speakTTSWithErrorMsg = true;
            br_speakTTSWithErrorMsg = true;
            hu_speakTTSWithErrorMsg = true;
        }
        
        /// <summary>
        /// Speaks the text after US_SPEAK: in the upper-cased default study language. On failure it
        /// turns off further error messages for this voice and posts a 1000 millisecond wait
        /// through operation_PLAY_WAIT.
        /// </summary>
        public static void operation_US_speakTTS(MyPlayMp3 myPlayMp3, string operation) {
            string speakText = operation.Substring(@$"US_SPEAK".Length + 1);
            speakText = MyWordData.getWordForSpeach(speakText);
            string language = MyLanguageUtil.getDefStudyLanguage().ToUpper();
            if (!myPlayMp3.speakTTS(language, speakText, us_speakTTSWithErrorMsg, true)) {
                us_speakTTSWithErrorMsg = false;

                MyUtil.post(() => {
                    try {
                        operation_PLAY_WAIT(myPlayMp3, 1000);
                    } catch (System.Exception ex) {
                        MyUtil.msgError(ex);
                    }
                });
            }
        }
        
        /// <summary>
        /// Same as the US variant, except that speakTTS always gets the BR voice and the
        /// br_speakTTSWithErrorMsg flag is used.
        /// </summary>
        public static void operation_BR_speakTTS(MyPlayMp3 myPlayMp3, string operation) {
            string speakText = operation.Substring(@$"BR_SPEAK".Length + 1);
            speakText = MyWordData.getWordForSpeach(speakText);
            string language = "BR";
            if (!myPlayMp3.speakTTS(language, speakText, br_speakTTSWithErrorMsg, true)) {
                br_speakTTSWithErrorMsg = false;

                MyUtil.post(() => {
                    try {
                        operation_PLAY_WAIT(myPlayMp3, 1000);
                    } catch (System.Exception ex) {
                        MyUtil.msgError(ex);
                    }
                });
            }
        }
        
        /// <summary>
        /// Same pattern, using the upper-cased default language from getDefLanguage and the
        /// hu_speakTTSWithErrorMsg flag.
        /// </summary>
        public static void operation_HU_speakTTS(MyPlayMp3 myPlayMp3, string operation) {
            string speakText = operation.Substring(@$"HU_SPEAK".Length + 1);
            speakText = MyWordData.getWordForSpeach(speakText);
            string language = MyLanguageUtil.getDefLanguage().ToUpper();
            if (!myPlayMp3.speakTTS(language, speakText, hu_speakTTSWithErrorMsg, true)) {
                hu_speakTTSWithErrorMsg = false;

                MyUtil.post(() => {
                    try {
                        operation_PLAY_WAIT(myPlayMp3, 1000);
                    } catch (System.Exception ex) {
                        MyUtil.msgError(ex);
                    }
                });
            }
        }
        
        /// <summary>
        /// Pauses playback, then in a posted callback builds the US voice (mp3 or US_SPEAK) plus
        /// the BR mp3 when withBr is set and one exists. The list is pushed to the front of the
        /// player's queue and playNext is called. No BR speech fallback is queued, and a null word
        /// still pushes an empty list and calls playNext.
        /// </summary>
        public static void operation_PLAY_EN_WORD(MyPlayMp3 myPlayMp3, MyWordData curWordData, bool withBr) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        if (curWordData.us_word_mp3 != null) {
                            playOperationV.add(curWordData.us_word_mp3);
                        } else {
                            playOperationV.add(@$"US_SPEAK:" + curWordData.us_word);
                        }
                        if (withBr && (curWordData.br_word_mp3 != null)) {
                            playOperationV.add(curWordData.br_word_mp3);
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues the chosen meaning first (its mp3, or HU_SPEAK for curMeaningIndex), then the US
        /// voice and the BR mp3 when present. The meaning part is skipped only when hu_word_mp3V is
        /// null.
        /// </summary>
        public static void operation_PLAY_HU_EN_WORD(MyPlayMp3 myPlayMp3, MyWordData curWordData, int curMeaningIndex) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        if (curWordData.hu_word_mp3V != null) {
                            if ((curWordData.hu_word_mp3V.size() > 0) && (curMeaningIndex <= curWordData.hu_word_mp3V.size() - 1)) {
                                playOperationV.add(curWordData.hu_word_mp3V.get(curMeaningIndex));
                            } else {
                                playOperationV.add(@$"HU_SPEAK:" + curWordData.hu_wordV.get(curMeaningIndex));
                            }
                        }
                        if (curWordData.us_word_mp3 != null) {
                            playOperationV.add(curWordData.us_word_mp3);
                        } else {
                            playOperationV.add(@$"US_SPEAK:" + curWordData.us_word);
                        }
                        if (curWordData.br_word_mp3 != null) {
                            playOperationV.add(curWordData.br_word_mp3);
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues one meaning only; nothing is queued when the word or its hu_word_mp3V is null.
        /// </summary>
        public static void operation_PLAY_HU_WORD(MyPlayMp3 myPlayMp3, MyWordData curWordData, int curMeaningIndex) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if ((curWordData != null) && (curWordData.hu_word_mp3V != null)) {
                        if ((curWordData.hu_word_mp3V.size() > 0) && (curMeaningIndex <= curWordData.hu_word_mp3V.size() - 1)) {
                            playOperationV.add(curWordData.hu_word_mp3V.get(curMeaningIndex));
                        } else {
                            playOperationV.add(@$"HU_SPEAK:" + curWordData.hu_wordV.get(curMeaningIndex));
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues every meaning in hu_wordV order, each as its mp3 when one exists at that index,
        /// otherwise as HU_SPEAK text. Unlike ADD_OPERATION_HU_WORD_VOICES, no wait is put between
        /// them.
        /// </summary>
        public static void operation_PLAY_HU_WORDS(MyPlayMp3 myPlayMp3, MyWordData curWordData) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if ((curWordData != null) && (curWordData.hu_word_mp3V != null)) {
                        for (int hu_word_number = 0; hu_word_number < curWordData.hu_wordV.size(); hu_word_number++) {
                            if ((curWordData.hu_word_mp3V.size() > 0) && (hu_word_number <= curWordData.hu_word_mp3V.size() - 1)) {
                                playOperationV.add(curWordData.hu_word_mp3V.get(hu_word_number));
                            } else {
                                playOperationV.add(@$"HU_SPEAK:" + curWordData.hu_wordV.get(hu_word_number));
                            }
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues the example at curMeaningIndex: its mp3 if us_example_mp3V reaches that index,
        /// otherwise US_SPEAK with the example text.
        /// </summary>
        public static void operation_PLAY_EN_EXAMPLE(MyPlayMp3 myPlayMp3, MyWordData curWordData, int curMeaningIndex) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        if ((curWordData.us_example_mp3V.size() > 0) && (curMeaningIndex <= curWordData.us_example_mp3V.size() - 1)) {
                            playOperationV.add(curWordData.us_example_mp3V.get(curMeaningIndex));
                        } else {
                            playOperationV.add(@$"US_SPEAK:" + curWordData.us_exampleV.get(curMeaningIndex));
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Same as the US example, using hu_example_mp3V with a HU_SPEAK fallback.
        /// </summary>
        public static void operation_PLAY_HU_EXAMPLE(MyPlayMp3 myPlayMp3, MyWordData curWordData, int curMeaningIndex) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        if ((curWordData.hu_example_mp3V.size() > 0) && (curMeaningIndex <= curWordData.hu_example_mp3V.size() - 1)) {
                            playOperationV.add(curWordData.hu_example_mp3V.get(curMeaningIndex));
                        } else {
                            playOperationV.add(@$"HU_SPEAK:" + curWordData.hu_exampleV.get(curMeaningIndex));
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues all US examples in order; the loop variable hu_word_number is only an index into
        /// us_exampleV here.
        /// </summary>
        public static void operation_PLAY_EN_EXAMPLES(MyPlayMp3 myPlayMp3, MyWordData curWordData) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        for (int hu_word_number = 0; hu_word_number < curWordData.us_exampleV.size(); hu_word_number++) {
                            if ((curWordData.us_example_mp3V.size() > 0) && (hu_word_number <= curWordData.us_example_mp3V.size() - 1)) {
                                playOperationV.add(curWordData.us_example_mp3V.get(hu_word_number));
                            } else {
                                playOperationV.add(@$"US_SPEAK:" + curWordData.us_exampleV.get(hu_word_number));
                            }
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// Queues all HU examples in order, each as its mp3 when one exists at that index,
        /// otherwise as HU_SPEAK text.
        /// </summary>
        public static void operation_PLAY_HU_EXAMPLES(MyPlayMp3 myPlayMp3, MyWordData curWordData) {
            reinitSpeakTTSWithErrorMsg();

            myPlayMp3.pausePlay();
            MyUtil.post(() => {
                try {
                    MyVector playOperationV = new MyVector();
                    if (curWordData != null) {
                        for (int hu_word_number = 0; hu_word_number < curWordData.hu_exampleV.size(); hu_word_number++) {
                            if ((curWordData.hu_example_mp3V.size() > 0) && (hu_word_number <= curWordData.hu_example_mp3V.size() - 1)) {
                                playOperationV.add(curWordData.hu_example_mp3V.get(hu_word_number));
                            } else {
                                playOperationV.add(@$"HU_SPEAK:" + curWordData.hu_exampleV.get(hu_word_number));
                            }
                        }
                    }
                    myPlayMp3.addOperationVAtStartAndPause(playOperationV);
                    myPlayMp3.playNext();
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            });
        }
        
        /// <summary>
        /// True for a non-null code that MyUtilBase.isNumberString accepts. In this class numeric
        /// codes keep their code and get no ext row, unlike generated codes.
        /// </summary>
        public static bool isNumericWordCode(string word_code) {
            if (word_code == null) {
                return false;
            }
            if (MyUtilBase.isNumberString(word_code)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns the module code of the first loaded file that knows the word. Word-learning
        /// files are searched first, in wlV order, when includeWL is set; dictionaries follow, in
        /// dictV order, when includeDicts is set. Gives null when nothing matches or the code is
        /// null.
        /// </summary>
        public static string getDbFileWordModuleCode(string word_code, bool includeWL, bool includeDicts) {
            if (word_code == null) {
                return null;
            }
            if (includeWL) {
                for (int wli = 0; wli < MyDbUtil.wlV.size(); wli++) {
                    MyWordLearningDbFile learningDbFile = (MyWordLearningDbFile)MyDbUtil.wlV.get(wli);
                    if (learningDbFile != null) {
                        if (learningDbFile.getWordCodeRowID(word_code) != -1) {
                            return learningDbFile.getModuleCode();
                        }
                    }
                }
            }
            if (includeDicts) {
                for (int dicti = 0; dicti < MyDbUtil.dictV.size(); dicti++) {
                    MyWordLearningDbFile learningDbFile = (MyWordLearningDbFile)MyDbUtil.dictV.get(dicti);
                    if (learningDbFile != null) {
                        if (learningDbFile.getWordCodeRowID(word_code) != -1) {
                            return learningDbFile.getModuleCode();
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// True when the code starts with the W== prefix that generateWordCode puts on every code
        /// it builds.
        /// </summary>
        public static bool isCustomGeneratedCode(string word_code) {
            if (word_code == null) {
                return false;
            }
            if (word_code.StartsWith(getStartStringOfGeneratedWordCode())) {
                return true;
            }
            return false;
        }
        
        public static string getStartStringOfGeneratedWordCode() {
            return @$"W==";
        }
        
        /// <summary>
        /// Builds a fixed custom code from the two texts: W==, the trimmed lowercase first text,
        /// ==, then the trimmed lowercase second text, with |, % and _ turned into -, cut to 100
        /// characters. Example: en " My_Cat|50% " and hu null give W==my-cat-50-==. Both texts
        /// empty gives null, and text containing &lt; is converted from HTML first.
        /// </summary>
        public static string generateWordCode(string en, string hu) {
            if (MyUtilBase.isEmpty(en) && MyUtilBase.isEmpty(hu)) {
                return null;
            }
            if (en == null) {
                en = @$"";
            }
            if (hu == null) {
                hu = @$"";
            }
            if (en.IndexOf("<") != -1) {
                en = MyUtilBase.htmlToPlain(en);
            }
            if (hu.IndexOf("<") != -1) {
                hu = MyUtilBase.htmlToPlain(hu);
            }
            // The same pair always yields the same code, so re-adding a pair reaches the same
            // stored row.
            string ret = MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(getStartStringOfGeneratedWordCode() + en.Trim().ToLower() + "==" + hu.Trim().ToLower(), "|", "-"), "%", "-"), "_", "-");
            if (ret.Length > 100) {
                ret = ret.Substring(0, 100);
            }
            return ret;
        }
        
        /// <summary>
        /// Stores one word in a CUSTOM category. It makes sure a learn-word row exists, and for
        /// non-numeric codes writes the ext row with both texts, their accent-free forms, image
        /// data and a source link. Then it writes the category detail. With needTransaction false
        /// the caller's transaction is used. Errors roll back only a transaction this method opened
        /// and are always rethrown.
        /// </summary>
        public static void saveCustomCategoryItem(string category_code, int order_num, string subcategory_code, string word_code, string en, string hu, string image_url, string image_author, bool needTransaction) {
            lock (MyCon.syncVar) {
                try {
                    if (needTransaction) {
                        AppUtil.sysDataDb.beginTransaction();
                    }
                    Date now = MyUtilBase.getTodayNow();
                    // The progress row is created only once, so an existing row keeps its
                    // progress.
                    if (!AppUtil.sysDataDb.isLearnWordExists(word_code)) {
                        AppUtil.sysDataDb.setLearnWord(null, word_code, now, (Long)0L, (Integer)0);
                    }
                    if (!isNumericWordCode(word_code)) {
                        string en2 = en;
                        string hu2 = hu;
                        string en_without_accents = MyWordLearningDbFile.withoutAccents(en2);
                        string hu_without_accents = MyWordLearningDbFile.withoutAccents(hu2);

                        // When a module or dictionary word with matching texts is found and has
                        // playTextDb set, its reference is stored as the module code, a |
                        // separator and the word code.
                        MyWordData sourceWordData = getSourceWordData(en, hu);
                        string word_code2 = null;
                        if ((sourceWordData != null) && (sourceWordData.playTextDb != null)) {
                            word_code2 = @$"{sourceWordData.getModule_code()}|{sourceWordData.word_code}";
                        }
                        AppUtil.sysDataDb.setLearnWordExt(word_code, en2, hu2, en_without_accents, hu_without_accents, word_code2, image_url, image_author, now, (Long)0L, (Integer)0, true);
                    }
                    AppUtil.sysDataDb.setLearnCategoryDetail(MyLearnProperties.CUSTOM, category_code, word_code, order_num, subcategory_code, (Long)0L, (Integer)0, true);
                    if (needTransaction) {
                        AppUtil.sysDataDb.commitTransaction();
                    }
                } catch (System.Exception e) {
                    if (needTransaction) {
                        AppUtil.sysDataDb.rollbackTransaction();
                    }
                    throw e;
                }
            }
        }
        
        /// <summary>
        /// Searches on the lowercased first text and returns the first result whose lowercased
        /// hu_word contains the lowercased second text. Both texts must be non-null, since both are
        /// trimmed. An empty second text matches the first result, because IndexOf with an empty
        /// string returns 0.
        /// </summary>
        public static MyWordData getSourceWordData(string en, string hu) {
            if (MyUtilBase.isEmpty(en) && MyUtilBase.isEmpty(hu)) {
                return null;
            }
            string en2 = en.Trim().ToLower();
            string hu2 = hu.Trim().ToLower();
            MySearchNow searchNow = new MySearchNow(en2, true, true, true, true, 20);
            if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                    MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                    sourceWordData.initTextWord();
                    string dbHu = sourceWordData.hu_word.ToLower();

                    if (dbHu.IndexOf(hu2) != -1) {
                        return sourceWordData;
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Looks for an existing code for the pair. First it tries a numeric-coded search result
        /// whose hu_word equals the second text, ignoring case. Then it tries the generated code,
        /// but only if an ext row already exists for it. Gives null when neither exists, so callers
        /// can tell a new pair from a known one.
        /// </summary>
        public static string getMatchingWordCode(string en, string hu) {
            if (MyUtilBase.isEmpty(en) && MyUtilBase.isEmpty(hu)) {
                return null;
            }
            string en2 = en.Trim().ToLower();
            MySearchNow searchNow = new MySearchNow(en2, true, true, true, true, 20);
            if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                    MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                    sourceWordData.initTextWord();

                    if (MyExtensions.equalsIgnoreCase(sourceWordData.hu_word, hu)) {
                        if (isNumericWordCode(sourceWordData.word_code)) {
                            return sourceWordData.word_code;
                        }
                    }
                }
            }
            
            string ret = generateWordCode(en, hu);
            if (AppUtil.sysDataDb.isLearnWordExtExists(ret)) {
                return ret;
            }
            return null;
        }
        
        /// <summary>
        /// Toggles a word in a CUSTOM category. A word already there is deleted and the category
        /// recounted; a new word is appended at the end and the category recounted. A toast names
        /// category_name and says which of the two happened.
        /// </summary>
        public static void saveOrRemoveCustomCategoryItem(string category_code, string category_name, string subcategory_code, string word_code, string en, string hu, string image_url, string image_author, bool needTransaction) {
            lock (MyCon.syncVar) {
                try {
                    if (needTransaction) {
                        AppUtil.sysDataDb.beginTransaction();
                    }
                    if (AppUtil.sysDataDb.getLearnCategoryDetailCount(MyLearnProperties.CUSTOM, category_code, word_code) > 0) {
                        AppUtil.sysDataDb.deleteLearnCategoryDetail(MyLearnProperties.CUSTOM, category_code, word_code, true);
                        recalculateAllCategories(MyLearnProperties.CUSTOM, false);
                        AppUtil.sysDataDb.deleteLearnWordsUnusedCustom(true);

                        MyUtil.myToast(@$"{MyUtil.fordit("The_word_HAS_BEEN_REMOVED_from_this_word_list_category_")}" + "\n" + MyUtil.fordit("Category") + @$": {category_name}");
                    } else {
                        // The new item goes after the current ones: a category with 4 entries
                        // gives order 5.
                        int wordC = AppUtil.sysDataDb.getLearnCategoryDetailCount(MyLearnProperties.CUSTOM, category_code, null);
                        wordC++;
                        if (isNumericWordCode(word_code)) {
                            AppUtil.sysDataDb.setLearnCategoryDetail(MyLearnProperties.CUSTOM, category_code, word_code, wordC, subcategory_code, (Long)0L, (Integer)0);
                        } else {
                            // When no new image is given, the one already stored on the word's ext
                            // row is reused, so re-adding a word keeps its picture.
                            if (MyUtilBase.isEmpty(image_url)) {
                                MyDataStore learnWordExtsDS = AppUtil.sysDataDb.getLearnWordExts(word_code);
                                if ((learnWordExtsDS != null) && (learnWordExtsDS.getRowCount() > 0)) {
                                    image_url = learnWordExtsDS.getStringValueAt(0, "image_url");
                                    image_author = learnWordExtsDS.getStringValueAt(0, "image_author");
                                }
                            }
                            // needTransaction is false because this method's own transaction, when
                            // there is one, already covers the save.
                            saveCustomCategoryItem(category_code, wordC, subcategory_code, word_code, en, hu, image_url, image_author, false);
                        }
                        recalculateAllCategories(MyLearnProperties.CUSTOM, false);

                        MyUtil.myToast(@$"{MyUtil.fordit("The_word_has_been_added_to_this_word_list_category_")}" + "\n" + MyUtil.fordit("Category") + @$": {category_name}");
                    }
                    if (needTransaction) {
                        AppUtil.sysDataDb.commitTransaction();
                    }
                } catch (System.Exception e) {
                    if (needTransaction) {
                        AppUtil.sysDataDb.rollbackTransaction();
                    }
                    throw e;
                }
            }
        }
        
        /// <summary>
        /// Removes a CUSTOM category with its details and then deletes custom words left unused.
        /// After the delete has been committed, CUSTOM is recounted in a separate transaction.
        /// </summary>
        public static void deleteCategory(string category_code, bool needTransaction) {
            lock (MyCon.syncVar) {
                try {
                    if (needTransaction) {
                        AppUtil.sysDataDb.beginTransaction();
                    }
                    AppUtil.sysDataDb.deleteLearnCategoryDetail(MyLearnProperties.CUSTOM, category_code, null, true);
                    AppUtil.sysDataDb.deleteLearnCategory(MyLearnProperties.CUSTOM, category_code, true);
                    AppUtil.sysDataDb.deleteLearnWordsUnusedCustom(true);
                    if (needTransaction) {
                        AppUtil.sysDataDb.commitTransaction();
                    }
                } catch (System.Exception e) {
                    if (needTransaction) {
                        AppUtil.sysDataDb.rollbackTransaction();
                    }
                    throw e;
                }
                recalculateAllCategories(MyLearnProperties.CUSTOM, true);
            }
        }
        
        /// <summary>
        /// Suggests completions for a word-pair editor; en and hu must be non-null. With
        /// isSearchEnglish it returns English forms: prefix matches while no second text is typed,
        /// then forms whose meaning equals the typed second text. Otherwise it returns meanings:
        /// prefix matches while no first text is typed, then meanings of the typed first text,
        /// filtered by the second. No suggestion appears twice.
        /// </summary>
        public static MyVector getSearchHitV(string prefix, bool isSearchEnglish, string en, string hu) {
            en = en.Trim().ToLower();
            hu = hu.Trim().ToLower();
            MyVector ret = new MyVector();

            if (isSearchEnglish) {
                if ((prefix != null) && (prefix.Length >= 2) && (hu.Length == 0)) {
                    // előtag keresés
                    string prefix2 = prefix.ToLower().ToString();
                    bool withAccents = true;
                    // Two passes: the flag named withAccents is true on the first and false on the
                    // second. The second pass runs only when the first found fewer than 20
                    // suggestions, and the typed first text itself is never offered.
                    for (int pass = 1; pass <= 2; pass++) {
                        MySearchNow searchNow = new MySearchNow(prefix2, true, withAccents, false, true, 30);
                        if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                            for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                                MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                                sourceWordData.initTextWord();
                                string dbEn = sourceWordData.us_word;

                                if (!MyExtensions.equalsIgnoreCase(dbEn, en)) {
                                    ret.addUnique(dbEn);
                                }
                                if (ret.size() >= 20) {
                                    break;
                                }
                            }
                        }
                        if (ret.size() >= 20) {
                            break;
                        }
                        withAccents = false;
                    }
                }

                // Both passes always run. The cap of 5 ends only the current pass's loop, so pass
                // 2 can push the list past 5.
                if (hu.Length >= 2) {
                    // hu pontos keresés
                    bool withAccents = true;
                    for (int pass = 1; pass <= 2; pass++) {
                        MySearchNow searchNow = new MySearchNow(hu, false, true, withAccents, true, 30);
                        if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                            for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                                MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                                sourceWordData.initTextWord();
                                MyVector enV = new MyVector();
                                enV.addUnique(sourceWordData.us_word);
                                if (!MyUtilBase.isEmpty(sourceWordData.br_word)) {
                                    enV.addUnique(sourceWordData.br_word);
                                }
                                for (int j = 0; j < enV.size(); j++) {
                                    string dbEn = (string)enV.get(j);

                                    if (MyUtilBase.isEmpty(en) || dbEn.ToLower().IndexOf(en) != -1) {
                                        // For A1A2B1B2-group modules with several numbered
                                        // meanings, the whole hu_word is also put in front of the
                                        // list, so typing the full combined meaning matches as
                                        // well.
                                        MyVector dbHuV = MyWordData.tokenizeNumberedText(sourceWordData.hu_word, true);
                                        if ((dbHuV.size() > 1) && MyDbUtil.isA1A2B1B2TOURECON(sourceWordData.getModule_code())) {
                                            dbHuV.insertElementAt(sourceWordData.hu_word, 0);
                                        }
                                        bool found = false;
                                        for (int k = 0; k < dbHuV.size(); k++) {
                                            string dbHu = (string)dbHuV.get(k);
                                            if (MyExtensions.equalsIgnoreCase(dbHu, hu)) {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (found) {
                                            ret.addUnique(dbEn);
                                        }
                                    }
                                }
                                if (ret.size() >= 5) {
                                    break;
                                }
                            }
                        }
                        withAccents = false;
                    }
                }
            } else {
                // Offers meanings of words matching the prefix. With hu empty every meaning
                // passes, because IndexOf of an empty string is 0.
                if (MyUtilBase.isEmpty(en) && (prefix != null) && (prefix.Length >= 2)) {
                    // előtag keresés
                    string prefix2 = prefix.ToLower().ToString();
                    bool withAccents = true;
                    for (int pass = 1; pass <= 2; pass++) {
                        MySearchNow searchNow = new MySearchNow(prefix2, false, withAccents, false, true, 30);
                        if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                            for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                                MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                                sourceWordData.initTextWord();
                                MyVector dbHuV = MyWordData.tokenizeNumberedText(sourceWordData.hu_word, true);
                                if ((dbHuV.size() > 1) && MyDbUtil.isA1A2B1B2TOURECON(sourceWordData.getModule_code())) {
                                    dbHuV.insertElementAt(sourceWordData.hu_word, 0);
                                }
                                for (int k = 0; k < dbHuV.size(); k++) {
                                    string dbHu = (string)dbHuV.get(k);

                                    if (dbHu.ToLower().IndexOf(hu) != -1) {
                                        ret.addUnique(dbHu);
                                    }
                                }
                                if (ret.size() >= 20) {
                                    break;
                                }
                            }
                        }
                        if (ret.size() >= 20) {
                            break;
                        }
                        withAccents = false;
                    }
                }

                // Single pass. It stops after the first word that brings the list to 5 or more,
                // and an empty hu keeps every meaning of each word.
                if (en.Length >= 2) {
                    // ponto keresés
                    MySearchNow searchNow = new MySearchNow(en, true, true, true, true, 30);
                    if ((searchNow.sourceDS != null) && (searchNow.sourceDS.getRowCount() > 0)) {
                        for (int i = 0; i < searchNow.sourceDS.getRowCount(); i++) {
                            MyWordData sourceWordData = searchNow.sourceDS.getWordData(i);
                            sourceWordData.initTextWord();
                            MyVector dbHuV = MyWordData.tokenizeNumberedText(sourceWordData.hu_word, true);
                            if ((dbHuV.size() > 1) && MyDbUtil.isA1A2B1B2TOURECON(sourceWordData.getModule_code())) {
                                dbHuV.insertElementAt(sourceWordData.hu_word, 0);
                            }

                            for (int k = 0; k < dbHuV.size(); k++) {
                                string dbHu = (string)dbHuV.get(k);

                                if (MyUtilBase.isEmpty(hu) || (dbHu.ToLower().IndexOf(hu) != -1)) {
                                    ret.addUnique(dbHu);
                                }
                            }
                            if (ret.size() >= 5) {
                                break;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Pauses playback, then offers one button per searchable part of toSearch. Each button
        /// passes its own part to opearation_SEARCH, because str is a new variable in every
        /// iteration.
        /// </summary>
        public static void opearation_SEARCH_DIALOG(MyPlayMp3 myPlayMp3, bool isSearchEnglish, string toSearch) {
            if (myPlayMp3.isPlaying()) {
                myPlayMp3.pausePlay();
            }
            MyVector searchablePartsV = MySearchableTextParts.getSearchableParts(isSearchEnglish, toSearch);
            MyAlert alert = new MyAlert(MyUtil.fordit("Special_operations"));
            for (int i = 0; i < searchablePartsV.size(); i++) {
                string str = (string)searchablePartsV.get(i);

                alert.addButton(@$"{MyUtil.fordit("Search")}: {str}", () => {
                    try {
                        opearation_SEARCH(isSearchEnglish, str);
                    } catch (System.Exception ex) {
                        MyUtil.msgError(ex);
                    }
                });
            }
            alert.addCancelButton();
            alert.show();
        }
        
        public static void opearation_SEARCH(bool isSearchEnglish, string toSearch) {
        }
        
        /// <summary>
        /// Adapter that turns a category choice into addToCustomCategory with no subcategory.
        /// Exceptions are shown to the user instead of reaching the dialog.
        /// </summary>
        public class MyCategoryChooserInterface2 : MyCategoryChooserInterface {
            public void categoryChooserInterface(string category_code, string category_name, string word_code, string en, string hu, string image_url, string image_author) {
                try {
                    addToCustomCategory(category_code, category_name, null, word_code, en, hu, image_url, image_author);
                } catch (System.Exception ex) {
                    MyUtil.msgError(ex);
                }
            }
        }
        
        /// <summary>
        /// Resolves the word to a code and toggles it in the chosen category inside its own
        /// transaction. Missing texts are loaded from the word's data when only a code is given.
        /// Numeric codes are kept, and any other code that is not already a W== code is replaced by
        /// one generated from the texts.
        /// </summary>
        public static void addToCustomCategory(string category_code, string category_name, string subcategory_code, string word_code, string en, string hu, string image_url, string image_author) {
            if (MyUtilBase.isEmpty(word_code) && MyUtilBase.isEmpty(en) && MyUtilBase.isEmpty(hu)) {
                return;
            }
            if (!MyUtilBase.isEmpty(word_code) && MyUtilBase.isEmpty(en)) {
                MyWordData word_data = new MyWordData(word_code, false, false);
                word_data.initTextWord();
                word_data.initTextToVector();

                en = word_data.us_word;
                hu = word_data.hu_word;
            }
            if ((!MyUtilBase.isEmpty(word_code)) && isNumericWordCode(word_code)) {
                // szótár
            } else {
                if (!isCustomGeneratedCode(word_code)) {
                    word_code = generateWordCode(en, hu);
                }
            }
            saveOrRemoveCustomCategoryItem(category_code, category_name, subcategory_code, word_code, en, hu, image_url, image_author, true);
        }
        
        /// <summary>
        /// Opens the category chooser for an existing word. Texts and image stay null, so
        /// addToCustomCategory loads them from the word code.
        /// </summary>
        public static void operation_ADD_TO_LIST(string word_code) {
            MyCategoryChooserInterface2 categoryChooserInterface = new MyCategoryChooserInterface2();
            categoryCustomChooser(word_code, null, null, null, null, categoryChooserInterface);
        }
        
        /// <summary>
        /// Shows one button per CUSTOM category. A name gets " (-)" when the word is already listed
        /// there; with MyCategoryChooserInterface2, picking such a category removes the word
        /// through the toggle in saveOrRemoveCustomCategoryItem.
        /// </summary>
        public static void categoryCustomChooser(string word_code, string en, string hu, string image_url, string image_author, MyCategoryChooserInterface categoryChooserInterface) {
            MyAlert alert = new MyAlert(MyUtil.fordit("Please_select_a_category"));
            MyDataStore learnCategoryDS = AppUtil.sysDataDb.getLearnCategories(MyLearnProperties.CUSTOM, null, true);
            for (int i = 0; i < learnCategoryDS.getRowCount(); i++) {
                string category_code = learnCategoryDS.getStringValueAt(i, "category_code");
                string name = learnCategoryDS.getStringValueAt(i, "name");
                string curWord_code = word_code;
                // An empty code is replaced by *TEMP* for the count query only; the button still
                // passes the original word_code.
                if (MyUtilBase.isEmpty(curWord_code)) {
                    curWord_code = "*TEMP*";
                }
                if (AppUtil.sysDataDb.getLearnCategoryDetailCount(MyLearnProperties.CUSTOM, category_code, curWord_code) > 0) {
                    name += @$" (-)";
                }
                // category_name is a new copy in each iteration, so each button reports the name
                // it showed, marker included.
                string category_name = name;
                alert.addButton(name, () => {
                    categoryChooserInterface.categoryChooserInterface(category_code, category_name, word_code, en, hu, image_url, image_author);
                });
            }
            alert.addButton(@$"({MyUtil.fordit("New_word_list_category")})", () => {
                MyUtil.post(() => {
                });
            });
            alert.addCancelButton();
            alert.show();
        }
        
        /// <summary>
        /// Only collapsed folders are stored, with value N; expanding removes the key, so the
        /// expanded default needs no row. Names are upper-cased into the key, which makes folder
        /// names case-insensitive. Empty names are ignored.
        /// </summary>
        public static void setCategoryFolderExpanded(string folder_name, bool isExpanded) {
            if (MyUtilBase.isEmpty(folder_name)) {
                return;
            }
            string key = @$"CATEGORY_FOLDER_EXPANDED_" + folder_name.ToUpper();
            if (isExpanded) {
                AppUtil.sysDataDb.removeProperty(key);
            } else {
                AppUtil.sysDataDb.setProperty(key, "N");
            }
        }
        
        /// <summary>
        /// A missing key reads as Y, and only an exact Y counts as expanded, so any other stored
        /// value means collapsed. An empty name is always expanded.
        /// </summary>
        public static bool isCategoryFolderExpanded(string folder_name) {
            if (MyUtilBase.isEmpty(folder_name)) {
                return true;
            }
            string key = @$"CATEGORY_FOLDER_EXPANDED_" + folder_name.ToUpper();
            string value = AppUtil.sysDataDb.getProperty(key, "Y");
            return (@$"Y".Equals(value));
        }
        
        /// <summary>
        /// Next free CUSTOM category code for this device: CODE&lt;DEV_ID&gt;_ followed by one more
        /// than the highest numeric suffix found. Example: DEV_ID 3 with CODE3_2 and CODE3_7 stored
        /// gives CODE3_8; with none stored, it gives CODE3_1.
        /// </summary>
        public static string getNewCategoryCode() {
            int dev_id = MyUtilBase.stringToInt(AppUtil.sysDataDb.getProperty("DEV_ID", "0"));
            string pref = @$"CODE{dev_id}_";
            int actNum = 0;
            MyDataStore learnCategoryDS = AppUtil.sysDataDb.getLearnCategories(MyLearnProperties.CUSTOM, null);
            for (int i = 0; i < learnCategoryDS.getRowCount(); i++) {
                string category_code = learnCategoryDS.getStringValueAt(i, "category_code");
                if ((category_code != null) && category_code.StartsWith(pref)) {
                    int actNum2 = MyUtilBase.stringToInt(category_code.Substring(pref.Length));
                    if (actNum2 > actNum) {
                        actNum = actNum2;
                    }
                }
            }
            actNum++;
            return @$"{pref}{actNum}";
        }
        
        /// <summary>
        /// Display name for a module: the translated Own label for CUSTOM, the file's name when the
        /// file is loaded, otherwise the code itself.
        /// </summary>
        public static string getModuleName(string module_code) {
            if (MyLearnProperties.CUSTOM.Equals(module_code)) {
                return MyUtil.fordit("Own");
            }
            MyWordLearningDbFile learningDbFile = MyDbUtil.getWordDb(module_code);
            if (learningDbFile != null) {
                return learningDbFile.getModuleName();
            }
            return module_code;
        }
        
        /// <summary>
        /// Looks up the name in the loaded file whose module code matches. The first matching file
        /// ends the search, whether or not it has the category. When that yields nothing, the name
        /// stored in sysDataDb is used.
        /// </summary>
        public static string getCategoryName(string module_code, string category_code) {
            string ret = null;
            MyVector searchDbV = MyDbUtil.getDbs();
            for (int i = 0; i < searchDbV.size(); i++) {
                MyWordLearningDbFile learningDbFile = (MyWordLearningDbFile)searchDbV.get(i);
                if (learningDbFile != null) {
                    if (learningDbFile.getModuleCode().Equals(module_code)) {
                        int rowc = learningDbFile.getCategoryCodeRowID(category_code);
                        if (rowc == -1) {
                            break;
                        } else {
                            ret = learningDbFile.englishCategoryDS.getStringValueAt(rowc, "NAME");
                            break;
                        }
                    }
                }
            }

            if (MyUtilBase.isEmpty(ret)) {
                ret = AppUtil.sysDataDb.getLearnCategoryName(module_code, category_code);
            }
            return ret;
        }
    }
}
