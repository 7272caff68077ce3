/*
 * Keeps the program's per-user settings database on top of MyDbSQL. The static get...Table
 * builders describe each table's columns and indexes, and getTableDefs hands that list to the base
 * class. Instance methods build parameterized SQL with the helpers p and types and run it through
 * the inherited query and execSQL. queryInt and queryString turn result sets into single values
 * with a default. Writes mostly use INSERT OR REPLACE against the unique indexes, or assign max+1
 * ids for the download, blog and reg tables. Learning updates set a recalculation flag read
 * elsewhere, and updateLearnStat keeps at most one open time session row.
 */
using System;

namespace TormeNia.Main
{
    /// <summary>
    /// The per-user settings database (MySysData.db): properties, learning progress of words and
    /// categories, learn time statistics, registration records, blog messages and the download
    /// sites with their cached catalogue XML. Dates are stored as install-format strings
    /// (MyUtilBase.getInstallDateTimeString). Every change of a synced row sets mod_up_id to 0, so
    /// the next sync uploads it.
    /// </summary>
    public class MySysDataDbSQL : MyDbSQL
    {
        /// <summary>
        /// Column order shared by every learnword SELECT and by the full setLearnWord insert;
        /// getLearnWordTypeV gives one type code per column in this same order, so a column added
        /// here also needs a code there and a placeholder in setLearnWord.
        /// </summary>
        private const String LEARNWORD_COLUMNS = "module_code, word_code, displayed, displayed_datetime, known_datetime, checked_datetime, checked_count, example_checked_datetime, example_checked_count, example_checked_status, modify_date, mod_up_id, mod_dev_id";
        /// <summary>
        /// The 23 columns of learncategory in the order getLearnCategories reads them and
        /// setLearnCategory binds them; the type list in getLearnCategories and the VALUES
        /// placeholders in setLearnCategory follow this order one to one.
        /// </summary>
        private const String LEARNCATEGORY_COLUMNS = "module_code, category_code, name, description, name2, description2, category_type, item_count, is_free, order_num, parent_category_code, image_url, image_author, known, checked, example_checked, word_count, time_sec, time_sec_learn, time_sec_check, modify_date, mod_up_id, mod_dev_id";
        /// <summary>
        /// Read order of getBlogs; its types(...) call lists one code per name here, with the
        /// integer codes at id and at the two popup_days columns.
        /// </summary>
        private const String BLOG_COLUMNS = "id, code, title, subtitle, text, received_datetime, valid_to_datetime, is_read, is_visible, popup_from_datetime, popup_to_datetime, popup_days_from_install, popup_days_from_last_install";

        /// <summary>
        /// Opens the database file at path through MyDbSQL.
        /// </summary>
        public MySysDataDbSQL(String path)
            : base(path)
        {
        }

        /// <summary>
        /// The isCreate flag is passed to MyDbSQL unchanged.
        /// </summary>
        public MySysDataDbSQL(String path, bool isCreate)
            : base(path, isCreate)
        {
        }

        /// <summary>
        /// Runs once, right after createDb made a new file. Modules may already be on the disk
        /// (the settings file was lost or deleted), so the category statistics are rebuilt the
        /// next time the main page is drawn.
        /// </summary>
        public void myInit()
        {
            // The same flag setLearnWordKnownAndChecked and setLearnExampleChecked raise after
            // changing a word's progress.
            setProperty("NEED_RECALCULATE_LEARNCATEGORY", "Y");
        }

        /// <summary>
        /// Packs positional parameters in call order; each value binds to the next ? of the
        /// statement, so the argument order must follow the placeholder order of the SQL text.
        /// </summary>
        private static MyVector p(params object[] values)
        {
            MyVector v = new MyVector();
            v.addAll(values);
            return v;
        }

        /// <summary>
        /// Builds the per-column type list that query uses to read each result column; the codes
        /// used in this class are 1 for integer columns, 3 for text columns and 5 for mod_up_id.
        /// </summary>
        private static MyVector types(params int[] codes)
        {
            MyVector v = new MyVector();
            v.addAll(codes);
            return v;
        }

        private static MyVector getLearnWordTypeV()
        {
            // One code per name in LEARNWORD_COLUMNS: the text columns (codes and date strings)
            // take 3, displayed and the two count columns take 1, mod_up_id takes 5 and mod_dev_id
            // takes 1.
            return types(3, 3, 1, 3, 3, 3, 1, 3, 1, 3, 3, 5, 1);
        }

        /// <summary>
        /// Null, and the empty value a Date built from null holds, give NULL.
        /// </summary>
        private static String dateStr(DateTime? d)
        {
            // A NULL column is what the IS NULL / IS NOT NULL filters of getLearnWordWhere test,
            // so an unset date must reach the database as NULL and not as a formatted minimum
            // date.
            if (d == null || d.Value == DateTime.MinValue)
                return null;
            // Every date this class stores goes through here, so all date columns share one string
            // format and sort and compare as text in that format.
            return MyUtilBase.getInstallDateTimeString((Date)d.Value);
        }

        private static String nowStr()
        {
            // The current time in the stored format; each write uses it for modify_date, and the
            // learning updates also use it as the known, checked, display or session time.
            return dateStr(MyUtilBase.getTodayNow());
        }

        /// <summary>
        /// Runs a single-value query and reads cell [0,0] as an integer; def comes back when the
        /// query gives no data store, no row, or a NULL cell, as max() over an empty table or sum()
        /// over no rows does.
        /// </summary>
        private int queryInt(String sql, MyVector paramV, int def)
        {
            // One integer column is read, so the SQL must select exactly the wanted value first.
            MyDataStore ds = query(sql, types(1), paramV);
            if (ds == null || ds.getRowCount() == 0 || ds.getIntegerValueAt(0, 0) == null)
                return def;
            // The NULL case is already handled above, so the cast only sees a value.
            return (int)ds.getIntegerValueAt(0, 0);
        }

        /// <summary>
        /// Like queryInt for a text cell; no row gives null.
        /// </summary>
        private String queryString(String sql, MyVector paramV)
        {
            MyDataStore ds = query(sql, types(3), paramV);
            if (ds == null || ds.getRowCount() == 0)
                return null;
            return ds.getStringValueAt(0, 0);
        }

        /// <summary>
        /// Next free id as the current maximum plus one: ids 1, 2 and 5 give 6, and an empty table
        /// gives max NULL, which queryInt turns into 0, so the first id is 1.
        /// </summary>
        private int getNextId(String table, String idColumn)
        {
            // Table and column names are joined into the SQL text, not bound, because placeholders
            // can only carry values; the callers pass fixed names.
            return queryInt("SELECT max(" + idColumn + ") FROM " + table, null, 0) + 1;
        }

        /// <summary>
        /// With needSync, rows already uploaded (mod_dev_id other than 0) are recorded in
        /// sync_deleted under their unique code first, so the next sync deletes them on the server.
        /// </summary>
        private void deleteRows(String table, String uniqueCodeExpr, String where, MyVector paramV, bool needSync)
        {
            // Without needSync the rows simply go, and the server is not told about them.
            if (needSync)
            {
                // The table name binds to the first ?, the "SELECT ?" column; the caller's WHERE
                // values follow in order, matching the placeholders of where.
                MyVector syncParamV = p(table);
                foreach (object value in paramV)
                    syncParamV.add(value);
                // This copy must run before the DELETE below, because once the rows are gone their
                // unique codes can no longer be selected.
                execSQL("INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) SELECT ?, " + uniqueCodeExpr
                        + " FROM " + table + " WHERE " + where + " AND mod_dev_id<>0", syncParamV);
            }
            // The plain paramV is used here, without the table name, since this statement has only
            // the WHERE placeholders.
            execSQL("DELETE FROM " + table + " WHERE " + where, paramV);
        }

        // --- table definitions

        public static MyDbSQLTable getLearnWordTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("learnword");
            // NULL for own words (generated codes) and for words that came from the server.
            table_def.addDef("module_code", "VARCHAR");
            table_def.addDef("word_code", "VARCHAR", "NOT NULL");
            table_def.addDef("displayed", "INTEGER", "NOT NULL", "0");
            table_def.addDef("displayed_datetime", "VARCHAR");
            table_def.addDef("known_datetime", "VARCHAR");
            table_def.addDef("checked_datetime", "VARCHAR");
            table_def.addDef("checked_count", "INTEGER", "NOT NULL", "0");
            table_def.addDef("example_checked_datetime", "VARCHAR");
            table_def.addDef("example_checked_count", "INTEGER", "NOT NULL", "0");
            // Check count per meaning, comma-separated, for example "2,0,1".
            table_def.addDef("example_checked_status", "VARCHAR");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");
            // word_code alone is unique, so INSERT OR REPLACE in setLearnWord swaps out the whole
            // row of that word whatever module_code it had, and every per-word query in this class
            // filters on word_code only.
            table_def.addIndex("UNIQUE INDEX", "IX_learnword_1", new MyVector().addAgain("word_code"));
            // Supports the module-wide word queries and deletes that filter on
            // learnword.module_code.
            table_def.addIndex("INDEX", "IX_learnword_2", new MyVector().addAgain("module_code"));
            // mod_up_id is the column every change here sets to 0, so this index serves lookups of
            // rows by that mark.
            table_def.addIndex("INDEX", "IX_learnword_3", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        public static MyDbSQLTable getLearnWordExtTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("learnword_ext");
            table_def.addDef("word_code", "VARCHAR", "NOT NULL");
            table_def.addDef("word1", "VARCHAR");
            table_def.addDef("word2", "VARCHAR");
            table_def.addDef("word1_without_accents", "VARCHAR");
            table_def.addDef("word2_without_accents", "VARCHAR");
            // "module|word_code" of the module word with the same texts.
            table_def.addDef("word_code2", "VARCHAR");
            table_def.addDef("image_url", "VARCHAR");
            table_def.addDef("image_author", "VARCHAR");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");
            // One extension row per word code, so setLearnWordExt replaces the word's earlier
            // texts and image.
            table_def.addIndex("UNIQUE INDEX", "IX_learnword_ext_1", new MyVector().addAgain("word_code"));
            table_def.addIndex("INDEX", "IX_learnword_ext_2", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        public static MyDbSQLTable getLearnCategoryTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("learncategory");
            // Every category belongs to a module; the own lists use MyLearnProperties.CUSTOM here.
            table_def.addDef("module_code", "VARCHAR", "NOT NULL");
            table_def.addDef("category_code", "VARCHAR");
            table_def.addDef("name", "VARCHAR");
            table_def.addDef("description", "VARCHAR");
            table_def.addDef("name2", "VARCHAR");
            table_def.addDef("description2", "VARCHAR");
            table_def.addDef("category_type", "VARCHAR");
            table_def.addDef("item_count", "INTEGER", "NOT NULL", "0");
            table_def.addDef("is_free", "VARCHAR");
            table_def.addDef("order_num", "INTEGER", "NOT NULL", "0");
            table_def.addDef("parent_category_code", "VARCHAR");
            table_def.addDef("image_url", "VARCHAR");
            table_def.addDef("image_author", "VARCHAR");
            // The counters known, checked, example_checked and word_count are written together by
            // updateLearnCategoryKnowChecked.
            table_def.addDef("known", "INTEGER", "NOT NULL", "0");
            table_def.addDef("checked", "INTEGER", "NOT NULL", "0");
            table_def.addDef("example_checked", "INTEGER", "NOT NULL", "0");
            table_def.addDef("word_count", "INTEGER", "NOT NULL", "0");
            // time_sec, time_sec_learn and time_sec_check are written together by
            // updateLearnCategoryTime; getLearnCategoryTimeSum adds up time_sec.
            table_def.addDef("time_sec", "INTEGER", "NOT NULL", "0");
            table_def.addDef("time_sec_learn", "INTEGER", "NOT NULL", "0");
            table_def.addDef("time_sec_check", "INTEGER", "NOT NULL", "0");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");
            // INSERT OR REPLACE in setLearnCategory replaces the row with the same module and
            // category code.
            table_def.addIndex("UNIQUE INDEX", "IX_learncategory_1", new MyVector().addAgain("module_code").addAgain("category_code"));
            table_def.addIndex("INDEX", "IX_learncategory_2", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        public static MyDbSQLTable getLearnCategoryDetailTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("learncategory_detail");
            table_def.addDef("module_code", "VARCHAR", "NOT NULL");
            table_def.addDef("category_code", "VARCHAR", "NOT NULL");
            table_def.addDef("word_code", "VARCHAR", "NOT NULL");
            table_def.addDef("order_num", "INTEGER", "NOT NULL", "0");
            table_def.addDef("subcategory_code", "VARCHAR");
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");
            // A word may sit in many categories and modules, but only once in each category;
            // IX_learncategory_detail_2 serves lookups of a word's categories and the word_code
            // subqueries of getLearnWordWhere.
            table_def.addIndex("UNIQUE INDEX", "IX_learncategory_detail_1", new MyVector().addAgain("module_code").addAgain("category_code").addAgain("word_code"));
            table_def.addIndex("INDEX", "IX_learncategory_detail_2", new MyVector().addAgain("word_code"));
            table_def.addIndex("INDEX", "IX_learncategory_detail_3", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// One row per learning session of a module category and mode group (LEARN or CHECK):
        /// time_sec adds up the time between the events of the session while is_open is 1.
        /// </summary>
        public static MyDbSQLTable getLearnStatTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("learnstat");
            table_def.addDef("module_code", "VARCHAR", "NOT NULL");
            // The empty string, not NULL, stands for "whole module", because category_code=? never
            // matches NULL; updateLearnStat and getLearnStatSum turn a null code into '' for this
            // reason.
            table_def.addDef("category_code", "VARCHAR", "NOT NULL", "''");
            // Only the two values LEARN and CHECK are written, by updateLearnStat.
            table_def.addDef("stat_type", "VARCHAR", "NOT NULL");
            table_def.addDef("from_datetime", "VARCHAR", "NOT NULL");
            // Holds the time of the session's last event; updateLearnStat measures the next
            // increment from it.
            table_def.addDef("to_datetime", "VARCHAR");
            table_def.addDef("time_sec", "INTEGER", "NOT NULL", "0");
            // 1 while the session still collects time, 0 once closed; after each updateLearnStat
            // call at most one row has 1.
            table_def.addDef("is_open", "INTEGER", "NOT NULL", "0");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");
            // from_datetime is part of the key, so each session of the same module, category and
            // mode is a row of its own.
            table_def.addIndex("UNIQUE INDEX", "IX_learnstat_1", new MyVector().addAgain("module_code").addAgain("category_code").addAgain("stat_type").addAgain("from_datetime"));
            table_def.addIndex("INDEX", "IX_learnstat_2", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        public static MyDbSQLTable getDownloadTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("download");
            // Assigned by setDownload through getNextId, not by the database.
            table_def.addDef("download_id", "INTEGER", "NOT NULL");
            table_def.addDef("download_code", "VARCHAR", "NOT NULL");
            table_def.addDef("start_url", "VARCHAR");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addIndex("UNIQUE INDEX", "IX_download_1", new MyVector().addAgain("download_id"));
            // download_code identifies a site for getDownloadId, so two sites cannot share it.
            table_def.addIndex("UNIQUE INDEX", "IX_download_2", new MyVector().addAgain("download_code"));
            return table_def;
        }

        /// <summary>
        /// The last downloaded catalogue XML of a site, one row per detail_type (MODULE, PRICE).
        /// </summary>
        public static MyDbSQLTable getDownloadDetailTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("download_detail");
            table_def.addDef("download_id", "INTEGER", "NOT NULL");
            table_def.addDef("detail_type", "VARCHAR", "NOT NULL");
            table_def.addDef("xml_content", "TEXT");
            // setDownloadDetail does not list this column, so nothing in this class writes it.
            table_def.addDef("module_date", "VARCHAR");
            table_def.addDef("modify_date", "VARCHAR");
            // One stored XML per site and detail type; setDownloadDetail replaces the previous
            // one.
            table_def.addIndex("UNIQUE INDEX", "IX_download_detail_1", new MyVector().addAgain("download_id").addAgain("detail_type"));
            return table_def;
        }

        public static MyDbSQLTable getRegTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("reg");
            // Assigned by setReg through getNextId.
            table_def.addDef("reg_id", "INTEGER", "NOT NULL");
            table_def.addDef("reg_name", "VARCHAR");
            // The last product number list (REG_LIST answer) of the account.
            table_def.addDef("xml_regweb", "TEXT");
            table_def.addIndex("UNIQUE INDEX", "IX_reg_1", new MyVector().addAgain("reg_id"));
            // Non-unique; getRegId returns the id of a single row matching the name.
            table_def.addIndex("INDEX", "IX_reg_2", new MyVector().addAgain("reg_name"));
            return table_def;
        }

        public static MyDbSQLTable getRegDetailTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("reg_detail");
            table_def.addDef("reg_id", "INTEGER", "NOT NULL");
            // The shareware type of the record; together with reg_id it keys setRegDetail's
            // replacement.
            table_def.addDef("shareware", "VARCHAR", "NOT NULL");
            table_def.addDef("xml_content", "TEXT");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addIndex("UNIQUE INDEX", "IX_reg_detail_1", new MyVector().addAgain("reg_id").addAgain("shareware"));
            return table_def;
        }

        public static MyDbSQLTable getBlogTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("blog");
            // Assigned by setBlog through getNextId; the id order is the order getBlogs returns.
            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("code", "VARCHAR");
            table_def.addDef("title", "VARCHAR");
            table_def.addDef("subtitle", "VARCHAR");
            table_def.addDef("text", "TEXT");
            table_def.addDef("received_datetime", "VARCHAR");
            table_def.addDef("valid_to_datetime", "VARCHAR");
            // Written as the yes/no strings of MyLearnProperties.getYesNoStr and read back with
            // MyUtilBase.stringToBoolean.
            table_def.addDef("is_read", "VARCHAR");
            table_def.addDef("is_visible", "VARCHAR");
            table_def.addDef("popup_from_datetime", "VARCHAR");
            table_def.addDef("popup_to_datetime", "VARCHAR");
            // Integer day counts, 0 by default.
            table_def.addDef("popup_days_from_install", "INTEGER", "NOT NULL", "0");
            table_def.addDef("popup_days_from_last_install", "INTEGER", "NOT NULL", "0");
            table_def.addIndex("UNIQUE INDEX", "IX_blog_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_blog_2", new MyVector().addAgain("code"));
            return table_def;
        }

        /// <summary>
        /// The schema MyDbSQL works from; the first two tables come from the inherited definitions,
        /// and sync_deleted is the table deleteRows writes into.
        /// </summary>
        public override MyVector getTableDefs()
        {
            MyVector result = new MyVector();
            result.add(getDbparameterTable());
            result.add(getSyncDeletedTable());
            result.add(getLearnWordTable());
            result.add(getLearnWordExtTable());
            result.add(getLearnCategoryTable());
            result.add(getLearnCategoryDetailTable());
            result.add(getLearnStatTable());
            result.add(getDownloadTable());
            result.add(getDownloadDetailTable());
            result.add(getRegTable());
            result.add(getRegDetailTable());
            result.add(getBlogTable());
            return result;
        }

        public override String getDefStruVersion()
        {
            // The version string of these table definitions, returned to MyDbSQL.
            return "1.0";
        }

        // --- downloads

        /// <summary>
        /// -1 when the site is not stored.
        /// </summary>
        public int getDownloadId(String download_code)
        {
            // The site's numeric id, used as the key of download_detail.
            return queryInt("SELECT download_id FROM download WHERE download_code=?", p(download_code), -1);
        }

        public String getDownloadStartUrl(int download_id)
        {
            // null when no site has this id.
            return queryString("SELECT start_url FROM download WHERE download_id=?", p(download_id));
        }

        /// <summary>
        /// download_id 0 or less inserts a new site with the next id; the id is returned.
        /// </summary>
        public int setDownload(int download_id, String download_code, String start_url)
        {
            // Any id of 0 or less means "not stored yet", the same rule as setBlog and setReg.
            if (download_id <= 0)
            {
                // Read right before the insert, so the new id is one past the largest stored one.
                download_id = getNextId("download", "download_id");
                execSQL("INSERT INTO download (download_id, download_code, start_url, modify_date) VALUES (?, ?, ?, ?)",
                        p(download_id, download_code, start_url, nowStr()));
            }
            else
            {
                // With an id that is not stored, the update changes no row and the id is still
                // returned.
                execSQL("UPDATE download SET download_code=?, start_url=?, modify_date=? WHERE download_id=?",
                        p(download_code, start_url, nowStr(), download_id));
            }
            return download_id;
        }

        /// <summary>
        /// The stored XML of the site's catalogue of this type, or null.
        /// </summary>
        public String getDownloadDetail(int download_id, String detail_type)
        {
            // Keyed by the pair of the site id and the detail type.
            return queryString("SELECT xml_content FROM download_detail WHERE download_id=? AND detail_type=?", p(download_id, detail_type));
        }

        public void setDownloadDetail(int download_id, String detail_type, String xml_content)
        {
            // The unique index on (download_id, detail_type) makes this a replace: a second call
            // for the same pair leaves one row with the new XML and time.
            execSQL("INSERT OR REPLACE INTO download_detail (download_id, detail_type, xml_content, modify_date) VALUES (?, ?, ?, ?)",
                    p(download_id, detail_type, xml_content, nowStr()));
        }

        public void deleteDownloads()
        {
            // Removes every site at once; nothing is recorded for sync, as these tables have no
            // sync columns.
            execSQL("DELETE FROM download");
        }

        public void deleteDownloadDetails()
        {
            // Removes every cached catalogue of every site, independent of deleteDownloads.
            execSQL("DELETE FROM download_detail");
        }

        // --- blogs

        public MyDataStore getBlogs()
        {
            // -1 and null switch both filters off.
            return getBlogs(-1, null);
        }

        /// <summary>
        /// id -1 and a null code return every message, in id order.
        /// </summary>
        public MyDataStore getBlogs(int id, String code)
        {
            // WHERE 1=1 lets each optional filter below start with AND whether or not another one
            // came before.
            String sql = "SELECT " + BLOG_COLUMNS + " FROM blog WHERE 1=1";
            MyVector paramV = new MyVector();
            // Any id of 0 or more filters; the ids setBlog gives start at 1.
            if (id >= 0)
            {
                sql = sql + " AND id=?";
                paramV.add(id);
            }
            if (code != null)
            {
                sql = sql + " AND code=?";
                paramV.add(code);
            }
            sql = sql + " ORDER BY id";
            // The type list follows BLOG_COLUMNS one to one.
            return query(sql, types(1, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 1, 1), paramV);
        }

        /// <summary>
        /// -1 when no message has this code.
        /// </summary>
        public int getBlogId(String code)
        {
            // With several messages of the same code the value comes from the first row the query
            // returns.
            return queryInt("SELECT id FROM blog WHERE code=?", p(code), -1);
        }

        /// <summary>
        /// id 0 or less inserts a new message with the next id; the id is returned.
        /// </summary>
        public int setBlog(int id, String code, String title, String subtitle, String text, DateTime? received_datetime, DateTime? valid_to_datetime, bool isRead, bool isVisible, DateTime? popup_from_datetime, DateTime? popup_to_datetime, int popup_days_from_install, int popup_days_from_last_install)
        {
            String sql;
            // As in setDownload, 0 or less means "insert".
            if (id <= 0)
            {
                id = getNextId("blog", "id");
                // id is the last column in the INSERT and the last placeholder of the UPDATE, so
                // the single parameter list below, ending with id, fits both statements.
                sql = "INSERT INTO blog (code, title, subtitle, text, received_datetime, valid_to_datetime, is_read, is_visible, popup_from_datetime, popup_to_datetime, popup_days_from_install, popup_days_from_last_install, id)"
                        + " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            }
            else
            {
                sql = "UPDATE blog SET code=?, title=?, subtitle=?, text=?, received_datetime=?, valid_to_datetime=?, is_read=?, is_visible=?, popup_from_datetime=?, popup_to_datetime=?, popup_days_from_install=?, popup_days_from_last_install=?"
                        + " WHERE id=?";
            }
            // Dates go through dateStr, so a null or empty date is stored as NULL; the two flags
            // are stored as yes/no strings.
            execSQL(sql, p(code, title, subtitle, text, dateStr(received_datetime), dateStr(valid_to_datetime),
                    MyLearnProperties.getYesNoStr(isRead), MyLearnProperties.getYesNoStr(isVisible),
                    dateStr(popup_from_datetime), dateStr(popup_to_datetime), popup_days_from_install, popup_days_from_last_install, id));
            // The new id after an insert, or the given id after an update.
            return id;
        }

        public void deleteBlog(int id)
        {
            // No sync record is made; blog rows have no sync columns.
            execSQL("DELETE FROM blog WHERE id=?", p(id));
        }

        public bool isBlogRead(int id)
        {
            String s = queryString("SELECT is_read FROM blog WHERE id=?", p(id));
            // No row or an empty flag counts as not read.
            return !MyUtilBase.isEmpty(s) && MyUtilBase.stringToBoolean(s);
        }

        /// <summary>
        /// A message without a stored flag counts as visible, as in MyBlog.
        /// </summary>
        public bool isBlogVisible(int id)
        {
            String s = queryString("SELECT is_visible FROM blog WHERE id=?", p(id));
            // An empty flag and no row give true, a stored "no" gives false.
            return MyUtilBase.isEmpty(s) || MyUtilBase.stringToBoolean(s);
        }

        public void setBlogRead(int id, bool b)
        {
            // Stored in the same yes/no form setBlog writes.
            execSQL("UPDATE blog SET is_read=? WHERE id=?", p(MyLearnProperties.getYesNoStr(b), id));
        }

        public void setBlogVisible(int id, bool b)
        {
            // Stored in the same yes/no form setBlog writes.
            execSQL("UPDATE blog SET is_visible=? WHERE id=?", p(MyLearnProperties.getYesNoStr(b), id));
        }

        // --- registration

        /// <summary>
        /// -1 when there is no record header of this name.
        /// </summary>
        public int getRegId(String regName)
        {
            // Looks up the header by name; the id is the key of the reg_detail rows.
            return queryInt("SELECT reg_id FROM reg WHERE reg_name=?", p(regName), -1);
        }

        /// <summary>
        /// reg_id 0 or less inserts a new header with the next id; the id is returned.
        /// </summary>
        public int setReg(int reg_id, String regName)
        {
            // As in setDownload, 0 or less means "insert".
            if (reg_id <= 0)
            {
                // Next id after the largest stored one; an empty table gives 1.
                reg_id = getNextId("reg", "reg_id");
                // xml_regweb stays NULL until setRegXmlRegWeb fills it.
                execSQL("INSERT INTO reg (reg_id, reg_name) VALUES (?, ?)", p(reg_id, regName));
            }
            else
            {
                // An id that is not stored changes no row; the id is still returned.
                execSQL("UPDATE reg SET reg_name=? WHERE reg_id=?", p(regName, reg_id));
            }
            return reg_id;
        }

        public MyDataStore getRegDetails(int reg_id)
        {
            // One row per stored shareware record of the header, sorted by the shareware type.
            return query("SELECT reg_id, shareware, xml_content, modify_date FROM reg_detail WHERE reg_id=? ORDER BY shareware",
                    types(1, 3, 3, 3), p(reg_id));
        }

        /// <summary>
        /// One record per shareware type; a stored record of the same type is replaced.
        /// </summary>
        public void setRegDetail(int reg_id, MyRegRecord record)
        {
            // The record's own XML (record.getXML()) is what gets stored; the shareware field
            // picks the row to replace.
            execSQL("INSERT OR REPLACE INTO reg_detail (reg_id, shareware, xml_content, modify_date) VALUES (?, ?, ?, ?)",
                    p(reg_id, record.shareware, record.getXML(), nowStr()));
        }

        public String getRegXmlRegWeb(int reg_id)
        {
            // null when there is no header with this id or no list was stored.
            return queryString("SELECT xml_regweb FROM reg WHERE reg_id=?", p(reg_id));
        }

        public void setRegXmlRegWeb(int reg_id, String xml)
        {
            // Writes into the header row, so the header must exist first, as setReg creates it.
            execSQL("UPDATE reg SET xml_regweb=? WHERE reg_id=?", p(xml, reg_id));
        }

        // --- learn categories

        public MyDataStore getLearnCategories(String module_code, String category_code)
        {
            // Sorted by order_num.
            return getLearnCategories(module_code, category_code, false);
        }

        /// <summary>
        /// An empty category_code returns every category of the module, by order_num, or by name
        /// with orderByName (the own word lists).
        /// </summary>
        public MyDataStore getLearnCategories(String module_code, String category_code, bool orderByName)
        {
            // The module code is always a filter; the category filter is optional.
            String sql = "SELECT " + LEARNCATEGORY_COLUMNS + " FROM learncategory WHERE module_code=?";
            MyVector paramV = p(module_code);
            // Null and the empty string both mean "every category" here, unlike
            // deleteLearnCategory, where only null does.
            if (!MyUtilBase.isEmpty(category_code))
            {
                sql = sql + " AND category_code=?";
                paramV.add(category_code);
            }
            // category_code breaks ties, so categories with the same order number or name still
            // come in a fixed order.
            sql = sql + (orderByName ? " ORDER BY name, category_code" : " ORDER BY order_num, category_code");
            // Codes follow LEARNCATEGORY_COLUMNS: integer codes at item_count, order_num and the
            // seven counter and time columns, 5 at mod_up_id.
            return query(sql, types(3, 3, 3, 3, 3, 3, 3, 1, 3, 1, 3, 3, 3, 1, 1, 1, 1, 1, 1, 1, 3, 5, 1), paramV);
        }

        public int getLearnCategoryCount(String module_code)
        {
            // 0 when the module has no categories.
            return queryInt("SELECT count(*) FROM learncategory WHERE module_code=?", p(module_code), 0);
        }

        public String getLearnCategoryName(String module_code, String category_code)
        {
            // null when the category is not stored.
            return queryString("SELECT name FROM learncategory WHERE module_code=? AND category_code=?", p(module_code, category_code));
        }

        public MyDataStore getLearnCategoryModules()
        {
            // Every module that has at least one category row, each listed once.
            return query("SELECT DISTINCT module_code FROM learncategory ORDER BY module_code", types(3));
        }

        /// <summary>
        /// One row: [0,0] is the sum of time_sec (NULL when no row matches); empty codes sum over
        /// every module or category.
        /// </summary>
        public MyDataStore getLearnCategoryTimeSum(String module_code, String category_code)
        {
            // WHERE 1=1 lets both optional filters be appended with AND.
            String sql = "SELECT sum(time_sec) FROM learncategory WHERE 1=1";
            MyVector paramV = new MyVector();
            if (!MyUtilBase.isEmpty(module_code))
            {
                sql = sql + " AND module_code=?";
                paramV.add(module_code);
            }
            if (!MyUtilBase.isEmpty(category_code))
            {
                sql = sql + " AND category_code=?";
                paramV.add(category_code);
            }
            // The data store is returned as is; callers read [0,0] and must allow for NULL.
            return query(sql, types(1), paramV);
        }

        public void setLearnCategory(String module_code, String category_code, String name, String description, String name2, String description2, String category_type, int item_count, String is_free, int order_num, String parent_category_code, String image_url, String image_author, int known, int @checked, int example_checked, int word_count, int time_sec, int time_sec_learn, int time_sec_check, Date modify_date, Long mod_up_id, Integer mod_dev_id)
        {
            // Replaces the whole row of (module_code, category_code) with the 23 given values;
            // columns left out of the argument list do not keep old values, since all of them are
            // written.
            execSQL("INSERT OR REPLACE INTO learncategory (" + LEARNCATEGORY_COLUMNS + ")"
                    + " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    p(module_code, category_code, name, description, name2, description2, category_type, item_count, is_free, order_num,
                    parent_category_code, image_url, image_author, known, @checked, example_checked, word_count, time_sec, time_sec_learn,
                    time_sec_check, dateStr(modify_date), (long)mod_up_id, (int)mod_dev_id));
        }

        /// <summary>
        /// A null category_code deletes every category of the module.
        /// </summary>
        public void deleteLearnCategory(String module_code, String category_code, bool needSync)
        {
            // The module filter always applies; the category filter is added only when a code is
            // given.
            String where = "module_code=?";
            MyVector paramV = p(module_code);
            // Only null widens the delete to the whole module; an empty string deletes the rows
            // whose category_code is ''.
            if (category_code != null)
            {
                where = where + " AND category_code=?";
                paramV.add(category_code);
            }
            // The sync code is "module|category"; ifnull turns a NULL part into an empty string,
            // so module B1 with no category gives "B1|" and not NULL.
            deleteRows("learncategory", "ifnull(module_code,'') || '|' || ifnull(category_code,'')", where, paramV, needSync);
        }

        public void updateLearnCategoryKnowChecked(String module_code, String category_code, int known, int @checked, int example_checked, int word_count)
        {
            // Sets all four counts of one category at once and marks the row for upload.
            execSQL("UPDATE learncategory SET known=?, checked=?, example_checked=?, word_count=?, modify_date=?, mod_up_id=0"
                    + " WHERE module_code=? AND category_code=?",
                    p(known, @checked, example_checked, word_count, nowStr(), module_code, category_code));
        }

        /// <summary>
        /// Renames the category, or creates it after the module's last one when it does not exist.
        /// </summary>
        public void updateLearnCategoryName(String module_code, String category_code, String name, String desc)
        {
            // A category already stored keeps its order number and counters; only its texts and
            // change mark are updated.
            if (queryInt("SELECT count(*) FROM learncategory WHERE module_code=? AND category_code=?", p(module_code, category_code), 0) > 0)
            {
                execSQL("UPDATE learncategory SET name=?, description=?, modify_date=?, mod_up_id=0 WHERE module_code=? AND category_code=?",
                        p(name, desc, nowStr(), module_code, category_code));
            }
            else
            {
                // An aggregate without GROUP BY always yields one row, so the insert happens even
                // for a module without categories: max(order_num) is then NULL and ifnull makes
                // the first order number 1; with orders 1, 2 and 4 the new category gets 5.
                // mod_up_id takes its default 0, so the new row is marked for upload.
                execSQL("INSERT INTO learncategory (module_code, category_code, name, description, order_num, modify_date)"
                        + " SELECT ?, ?, ?, ?, ifnull(max(order_num), 0) + 1, ? FROM learncategory WHERE module_code=?",
                        p(module_code, category_code, name, desc, nowStr(), module_code));
            }
        }

        public void updateLearnCategoryTime(String module_code, String category_code, int time, int knownTime, int checkedTime)
        {
            // time is stored as time_sec, knownTime as time_sec_learn and checkedTime as
            // time_sec_check.
            execSQL("UPDATE learncategory SET time_sec=?, time_sec_learn=?, time_sec_check=?, modify_date=?, mod_up_id=0"
                    + " WHERE module_code=? AND category_code=?",
                    p(time, knownTime, checkedTime, nowStr(), module_code, category_code));
        }

        // --- learn category details

        /// <summary>
        /// Columns: module_code, category_code, word_code, order_num, subcategory_code, mod_up_id,
        /// mod_dev_id. Null codes select all.
        /// </summary>
        public MyDataStore getLearnCategoryDetails(String module_code, String category_code, String word_code, bool orderByOrderNum)
        {
            // The helper below appends the values to this vector in the order of its placeholders,
            // so it must be filled before anything else is added.
            MyVector paramV = new MyVector();
            String sql = "SELECT module_code, category_code, word_code, order_num, subcategory_code, mod_up_id, mod_dev_id"
                    + " FROM learncategory_detail WHERE " + getLearnCategoryDetailWhere(module_code, category_code, word_code, paramV)
                    + (orderByOrderNum ? " ORDER BY category_code, order_num" : " ORDER BY category_code, word_code");
            // order_num is read as an integer and mod_up_id with code 5, as in the other tables.
            return query(sql, types(3, 3, 3, 1, 3, 5, 1), paramV);
        }

        private static String getLearnCategoryDetailWhere(String module_code, String category_code, String word_code, MyVector paramV)
        {
            // module_code is always filtered, even when null; null category or word codes add no
            // filter, while an empty string does.
            String where = "module_code=?";
            paramV.add(module_code);
            // A null check, not isEmpty as in getLearnWordWhere, so "" matches only rows with an
            // empty code.
            if (category_code != null)
            {
                where = where + " AND category_code=?";
                paramV.add(category_code);
            }
            if (word_code != null)
            {
                where = where + " AND word_code=?";
                paramV.add(word_code);
            }
            return where;
        }

        public int getLearnCategoryDetailCount(String module_code, String category_code, String word_code)
        {
            MyVector paramV = new MyVector();
            String where = getLearnCategoryDetailWhere(module_code, category_code, word_code, paramV);
            // 0 when nothing matches.
            return queryInt("SELECT count(*) FROM learncategory_detail WHERE " + where, paramV, 0);
        }

        /// <summary>
        /// Stores the given sync ids as they are (used when a module is rebuilt).
        /// </summary>
        public void setLearnCategoryDetail(String module_code, String category_code, String word_code, int order_num, String subcategory_code, Long mod_up_id, Integer mod_dev_id)
        {
            // needSync false keeps the given mod_up_id, so rows copied from elsewhere keep their
            // sync state.
            setLearnCategoryDetail(module_code, category_code, word_code, order_num, subcategory_code, mod_up_id, mod_dev_id, false);
        }

        /// <summary>
        /// With needSync the row is marked changed (mod_up_id 0) whatever mod_up_id says.
        /// </summary>
        public void setLearnCategoryDetail(String module_code, String category_code, String word_code, int order_num, String subcategory_code, Long mod_up_id, Integer mod_dev_id, bool needSync)
        {
            // The unique (module, category, word) index makes this a replace; order_num and
            // subcategory_code of an earlier row are overwritten.
            execSQL("INSERT OR REPLACE INTO learncategory_detail (module_code, category_code, word_code, order_num, subcategory_code, mod_up_id, mod_dev_id)"
                    + " VALUES (?, ?, ?, ?, ?, ?, ?)",
                    p(module_code, category_code, word_code, order_num, subcategory_code, needSync ? 0L : (long)mod_up_id, (int)mod_dev_id));
        }

        public void deleteLearnCategoryDetail(String module_code, String category_code, String word_code, bool needSync)
        {
            MyVector paramV = new MyVector();
            String where = getLearnCategoryDetailWhere(module_code, category_code, word_code, paramV);
            // All three parts are NOT NULL in this table, so no ifnull is needed; for example
            // "CUSTOM|c1|w7".
            deleteRows("learncategory_detail", "module_code || '|' || category_code || '|' || word_code", where, paramV, needSync);
        }

        /// <summary>
        /// Removes the own-list entries whose own category no longer exists.
        /// </summary>
        public void deleteLearnCategoryDetailsUnusedCustom(bool needSync)
        {
            // The subquery leaves out NULL category codes, because NOT IN against a list
            // containing NULL matches no row in SQL and nothing would be deleted.
            String where = "module_code=? AND category_code NOT IN"
                    + " (SELECT category_code FROM learncategory WHERE module_code=? AND category_code IS NOT NULL)";
            // CUSTOM is passed twice, once for the outer module filter and once for the
            // subquery's.
            deleteRows("learncategory_detail", "module_code || '|' || category_code || '|' || word_code", where,
                    p(MyLearnProperties.CUSTOM, MyLearnProperties.CUSTOM), needSync);
        }

        // --- learn words

        /// <summary>
        /// The learn row of one word, with the same columns as the filtered getLearnWords.
        /// </summary>
        public MyDataStore getLearnWords(String word_code)
        {
            // At most one row, since word_code is unique in learnword.
            return query("SELECT " + LEARNWORD_COLUMNS + " FROM learnword WHERE word_code=?", getLearnWordTypeV(), p(word_code));
        }

        /// <summary>
        /// The words of a module category (subcategory), or of the whole module when category_code
        /// is empty; the own lists (CUSTOM) take their words from learncategory_detail. The flag
        /// pairs keep or drop displayed/never displayed, known/unknown, checked/unchecked and
        /// example checked/unchecked words; displayedFrom/displayedTo (-1: none) bound the display
        /// count.
        /// </summary>
        private static String getLearnWordWhere(String module_code, String category_code, String subcategory_code, String word_code,
                bool displayDisplayed, bool displayNotDisplayed, bool displayKnown, bool displayUnknown, bool displayChecked, bool displayUnchecked,
                int displayedFrom, int displayedTo, bool displayCheckedExample, bool displayUncheckedExample, MyVector paramV)
        {
            String where;
            // Only a non-CUSTOM module queried without category or subcategory reads
            // learnword.module_code directly; the CUSTOM lists always go through
            // learncategory_detail, since their words are not tied to the list by
            // learnword.module_code.
            if (MyUtilBase.isEmpty(category_code) && MyUtilBase.isEmpty(subcategory_code) && !MyLearnProperties.CUSTOM.Equals(module_code))
            {
                where = "module_code=?";
                paramV.add(module_code);
            }
            else
            {
                where = "word_code IN (SELECT word_code FROM learncategory_detail WHERE module_code=?";
                // The subquery's module filter takes the first value; category and subcategory
                // values follow in the same order as their placeholders.
                paramV.add(module_code);
                if (!MyUtilBase.isEmpty(category_code))
                {
                    where = where + " AND category_code=?";
                    paramV.add(category_code);
                }
                if (!MyUtilBase.isEmpty(subcategory_code))
                {
                    where = where + " AND subcategory_code=?";
                    paramV.add(subcategory_code);
                }
                where = where + ")";
            }
            // An extra word filter on top of the module or category selection.
            if (!MyUtilBase.isEmpty(word_code))
            {
                where = where + " AND word_code=?";
                paramV.add(word_code);
            }
            // Each pair works the same way: both true adds no condition, one false keeps only the
            // other side, both false adds two opposite conditions and no row matches. For example
            // displayKnown true and displayUnknown false keep only words with a known_datetime.
            if (!displayDisplayed)
                where = where + " AND displayed_datetime IS NULL";
            if (!displayNotDisplayed)
                where = where + " AND displayed_datetime IS NOT NULL";
            if (!displayKnown)
                where = where + " AND known_datetime IS NULL";
            if (!displayUnknown)
                where = where + " AND known_datetime IS NOT NULL";
            if (!displayChecked)
                where = where + " AND checked_datetime IS NULL";
            if (!displayUnchecked)
                where = where + " AND checked_datetime IS NOT NULL";
            // Both bounds are inclusive: displayedFrom 1 and displayedTo 3 keep words displayed
            // one to three times; -1 leaves a bound out.
            if (displayedFrom >= 0)
            {
                where = where + " AND displayed>=?";
                paramV.add(displayedFrom);
            }
            if (displayedTo >= 0)
            {
                where = where + " AND displayed<=?";
                paramV.add(displayedTo);
            }
            // Example checks follow the same pair rule, on example_checked_datetime.
            if (!displayCheckedExample)
                where = where + " AND example_checked_datetime IS NULL";
            if (!displayUncheckedExample)
                where = where + " AND example_checked_datetime IS NOT NULL";
            // The returned text's placeholders are matched by the values added to paramV, in
            // order.
            return where;
        }

        /// <summary>
        /// Filters as getLearnWordWhere; randomOrder shuffles before limit (-1: no limit) is applied,
        /// otherwise the rows come in word_code order.
        /// </summary>
        public MyDataStore getLearnWords(String module_code, String category_code, String subcategory_code, String word_code,
                bool displayDisplayed, bool displayNotDisplayed, bool displayKnown, bool displayUnknown, bool displayChecked, bool displayUnchecked,
                int displayedFrom, int displayedTo, bool displayCheckedExample, bool displayUncheckedExample, bool randomOrder, int limit)
        {
            // Filled by getLearnWordWhere first; the LIMIT value is added last because its ? comes
            // last in the SQL.
            MyVector paramV = new MyVector();
            String sql = "SELECT " + LEARNWORD_COLUMNS + " FROM learnword WHERE "
                    + getLearnWordWhere(module_code, category_code, subcategory_code, word_code, displayDisplayed, displayNotDisplayed,
                    displayKnown, displayUnknown, displayChecked, displayUnchecked, displayedFrom, displayedTo,
                    displayCheckedExample, displayUncheckedExample, paramV)
                    + (randomOrder ? " ORDER BY random()" : " ORDER BY word_code");
            // Any negative limit returns every matching row; 0 returns none.
            if (limit >= 0)
            {
                sql = sql + " LIMIT ?";
                paramV.add(limit);
            }
            // Same columns and type codes as the single-word getLearnWords.
            return query(sql, getLearnWordTypeV(), paramV);
        }

        public int getLearnWordCount(String module_code, String category_code, String subcategory_code, String word_code,
                bool displayDisplayed, bool displayNotDisplayed, bool displayKnown, bool displayUnknown, bool displayChecked, bool displayUnchecked,
                int displayedFrom, int displayedTo, bool displayCheckedExample, bool displayUncheckedExample)
        {
            MyVector paramV = new MyVector();
            String where = getLearnWordWhere(module_code, category_code, subcategory_code, word_code, displayDisplayed, displayNotDisplayed,
                    displayKnown, displayUnknown, displayChecked, displayUnchecked, displayedFrom, displayedTo,
                    displayCheckedExample, displayUncheckedExample, paramV);
            // The same filter as getLearnWords, counted; 0 when nothing matches.
            return queryInt("SELECT count(*) FROM learnword WHERE " + where, paramV, 0);
        }

        /// <summary>
        /// Words of the module (category, subcategory) that are known or checked.
        /// </summary>
        public int getLearnKnownOrCheckedWordCount(String module_code, String category_code, String subcategory_code)
        {
            MyVector paramV = new MyVector();
            // All flags true and both bounds -1 add no progress filter, so only the word selection
            // of the module, category or subcategory applies before the known-or-checked condition
            // below.
            String where = getLearnWordWhere(module_code, category_code, subcategory_code, null, true, true, true, true, true, true, -1, -1, true, true, paramV);
            return queryInt("SELECT count(*) FROM learnword WHERE " + where + " AND (known_datetime IS NOT NULL OR checked_datetime IS NOT NULL)", paramV, 0);
        }

        public int getLearnWordCheckedCount(String word_code)
        {
            // 0 when the word has no learn row.
            return queryInt("SELECT checked_count FROM learnword WHERE word_code=?", p(word_code), 0);
        }

        public MyDataStore getLearnWordsByWordParentModule(String module_code, bool orderByWordCode)
        {
            // Without orderByWordCode no ORDER BY is added, and the row order is left to the
            // database.
            return query("SELECT " + LEARNWORD_COLUMNS + " FROM learnword WHERE module_code=?" + (orderByWordCode ? " ORDER BY word_code" : ""),
                    getLearnWordTypeV(), p(module_code));
        }

        public int getLearnWordCountByWordParentModule(String module_code)
        {
            // 0 when the module has no learn rows.
            return queryInt("SELECT count(*) FROM learnword WHERE module_code=?", p(module_code), 0);
        }

        public bool isLearnWordExists(String word_code)
        {
            // True when the word has a learn row.
            return queryInt("SELECT count(*) FROM learnword WHERE word_code=?", p(word_code), 0) > 0;
        }

        public bool isLearnWordKnown(String word_code)
        {
            // True only when a learn row exists and has a known time.
            return queryInt("SELECT count(*) FROM learnword WHERE word_code=? AND known_datetime IS NOT NULL", p(word_code), 0) > 0;
        }

        /// <summary>
        /// A new learn row with no progress.
        /// </summary>
        public void setLearnWord(String module_code, String word_code, Date modify_date, Long mod_up_id, Integer mod_dev_id)
        {
            // The columns left out take their defaults (0 counts, NULL dates); an existing row
            // with the same word_code is replaced, so its earlier progress is gone.
            execSQL("INSERT OR REPLACE INTO learnword (module_code, word_code, modify_date, mod_up_id, mod_dev_id) VALUES (?, ?, ?, ?, ?)",
                    p(module_code, word_code, dateStr(modify_date), (long)mod_up_id, (int)mod_dev_id));
        }

        public void setLearnWord(String module_code, String word_code, int displayed, Date displayed_datetime, Date known_datetime, Date checked_datetime, int checked_count, Date example_checked_datetime, int example_checked_count, String example_checked_status, Date modify_date, Long mod_up_id, Integer mod_dev_id)
        {
            // Writes every column from the arguments, replacing the row with the same word_code.
            execSQL("INSERT OR REPLACE INTO learnword (" + LEARNWORD_COLUMNS + ") VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    p(module_code, word_code, displayed, dateStr(displayed_datetime), dateStr(known_datetime), dateStr(checked_datetime),
                    checked_count, dateStr(example_checked_datetime), example_checked_count, example_checked_status, dateStr(modify_date),
                    (long)mod_up_id, (int)mod_dev_id));
        }

        /// <summary>
        /// null leaves a flag as it is. Known keeps the time it was first set; each check sets
        /// the check time and counts one more, unchecking clears both. The category tiles'
        /// counts are recalculated on the next category page.
        /// </summary>
        public void setLearnWordKnownAndChecked(String word_code, bool? known, bool? @checked)
        {
            // A single time value serves as modify_date and as the new known and checked time, so
            // they match exactly.
            String now = nowStr();
            String sql = "UPDATE learnword SET modify_date=?, mod_up_id=0";
            // The first value binds to modify_date; the optional flag values and then word_code
            // follow in placeholder order.
            MyVector paramV = p(now);
            if (known != null)
            {
                // ifnull keeps an existing known time when known is set again; false binds NULL
                // and so clears it.
                sql = sql + (known.Value ? ", known_datetime=ifnull(known_datetime, ?)" : ", known_datetime=?");
                paramV.add(known.Value ? now : null);
            }
            if (@checked != null)
            {
                // true sets the check time and adds one to checked_count, so three checks in a row
                // give 3; false clears the time and resets the count to 0.
                sql = sql + (@checked.Value ? ", checked_datetime=?, checked_count=checked_count+1" : ", checked_datetime=?, checked_count=0");
                paramV.add(@checked.Value ? now : null);
            }
            sql = sql + " WHERE word_code=?";
            paramV.add(word_code);
            execSQL(sql, paramV);
            // Raised on every call, even when both flags are null and only modify_date changed.
            setProperty("NEED_RECALCULATE_LEARNCATEGORY", "Y");
        }

        public void addToLearnWordDisplayed(String word_code, int n)
        {
            String now = nowStr();
            // n is added to the display count, and both displayed_datetime and modify_date get the
            // same current time.
            execSQL("UPDATE learnword SET displayed=displayed+?, displayed_datetime=?, modify_date=?, mod_up_id=0 WHERE word_code=?",
                    p(n, now, now, word_code));
        }

        public void deleteLearnWordsByWordParentModule(String module_code)
        {
            // Deletes directly, with no sync record, unlike the deletes that take needSync.
            execSQL("DELETE FROM learnword WHERE module_code=?", p(module_code));
        }

        /// <summary>
        /// Removes own words (no module) that no own list contains any more.
        /// </summary>
        public void deleteLearnWordsUnusedCustom(bool needSync)
        {
            // module_code IS NULL selects the own words; learncategory_detail.word_code is NOT
            // NULL, so this NOT IN subquery has no NULL in it.
            String where = "module_code IS NULL AND word_code NOT IN (SELECT word_code FROM learncategory_detail WHERE module_code=?)";
            // The sync code of a learnword row is its word_code alone.
            deleteRows("learnword", "word_code", where, p(MyLearnProperties.CUSTOM), needSync);
        }

        /// <summary>
        /// Rows without any progress that are waiting for upload (mod_up_id 0) are taken out of
        /// the upload; the next change sets mod_up_id to 0 again.
        /// </summary>
        public void updateLearnwordRowsDoNotNeedToSynchronize()
        {
            // The mark is replaced only on rows with a display count of 0 and all four dates NULL;
            // rows with any progress keep mod_up_id 0.
            execSQL("UPDATE learnword SET mod_up_id=? WHERE mod_up_id=0 AND displayed=0 AND displayed_datetime IS NULL"
                    + " AND known_datetime IS NULL AND checked_datetime IS NULL AND example_checked_datetime IS NULL",
                    p(MySync.MOD_UP_ID_DONOTSEND));
        }

        /// <summary>
        /// Words marked known or checked without a display time get that time as display time.
        /// </summary>
        public void updateEmptyDisplayedDateTime()
        {
            // ifnull prefers the known time and falls back to the check time; a display time that
            // is NULL or an empty string both count as missing.
            execSQL("UPDATE learnword SET displayed_datetime=ifnull(known_datetime, checked_datetime)"
                    + " WHERE (displayed_datetime IS NULL OR displayed_datetime='')"
                    + " AND (known_datetime IS NOT NULL OR checked_datetime IS NOT NULL)");
        }

        // --- own words

        public MyDataStore getLearnWordExts(String word_code)
        {
            // mod_up_id is read with code 5, the other columns as text except mod_dev_id.
            return query("SELECT word_code, word1, word2, word1_without_accents, word2_without_accents, word_code2, image_url, image_author, modify_date, mod_up_id, mod_dev_id"
                    + " FROM learnword_ext WHERE word_code=?", types(3, 3, 3, 3, 3, 3, 3, 3, 3, 5, 1), p(word_code));
        }

        public bool isLearnWordExtExists(String word_code)
        {
            // True when the word has an extension row.
            return queryInt("SELECT count(*) FROM learnword_ext WHERE word_code=?", p(word_code), 0) > 0;
        }

        /// <summary>
        /// With needSync the row is marked changed (mod_up_id 0) whatever mod_up_id says.
        /// </summary>
        public void setLearnWordExt(String word_code, String word1, String word2, String word1_without_accents, String word2_without_accents, String word_code2, String image_url, String image_author, Date modify_date, Long mod_up_id, Integer mod_dev_id, bool needSync)
        {
            // word_code is unique in learnword_ext, so this replaces the word's earlier texts,
            // image and sync ids.
            execSQL("INSERT OR REPLACE INTO learnword_ext (word_code, word1, word2, word1_without_accents, word2_without_accents, word_code2, image_url, image_author, modify_date, mod_up_id, mod_dev_id)"
                    + " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    p(word_code, word1, word2, word1_without_accents, word2_without_accents, word_code2, image_url, image_author,
                    dateStr(modify_date), needSync ? 0L : (long)mod_up_id, (int)mod_dev_id));
        }

        // --- example checks

        private static int[] parseExampleStatus(String status, int size)
        {
            // Empty or null status gives no parts, so every count starts at 0.
            String[] parts = MyUtilBase.isEmpty(status) ? new String[0] : status.Split(',');
            // The array has at least size entries, so index size-1 is always valid; stored counts
            // beyond size are kept. "2,0,1" with size 5 gives [2,0,1,0,0].
            int[] counts = new int[Math.Max(size, parts.Length)];
            for (int i = 0; i < parts.Length; i++)
                counts[i] = MyUtilBase.stringToInt(parts[i]);
            return counts;
        }

        /// <summary>
        /// How many times the example of this meaning was answered right since it was last wrong.
        /// </summary>
        public int getLearnExampleCheckedCount(String word_code, int meaningIndex)
        {
            // null when the word has no learn row; the counts are then all 0.
            String status = queryString("SELECT example_checked_status FROM learnword WHERE word_code=?", p(word_code));
            // Sized meaningIndex+1 so the index below exists even when the stored list is shorter.
            int[] counts = parseExampleStatus(status, meaningIndex + 1);
            return counts[meaningIndex];
        }

        /// <summary>
        /// Counts one right answer for the meaning, or clears it. The word counts as example checked
        /// (example_checked_datetime) while all of its exampleCount examples are checked;
        /// example_checked_count is the number of checked meanings. The category tiles' counts are
        /// recalculated on the next category page.
        /// </summary>
        public void setLearnExampleChecked(String word_code, int meaningIndex, int exampleCount, bool isChecked)
        {
            String status = queryString("SELECT example_checked_status FROM learnword WHERE word_code=?", p(word_code));
            // Large enough for every example of the word and for meaningIndex, whichever is
            // larger.
            int[] counts = parseExampleStatus(status, Math.Max(exampleCount, meaningIndex + 1));
            // A right answer adds one; a wrong one resets the meaning's count to 0.
            counts[meaningIndex] = isChecked ? counts[meaningIndex] + 1 : 0;
            int checkedMeanings = 0;
            // With exampleCount 0 this starts false, so a word without examples never gets an
            // example check time.
            bool allChecked = exampleCount > 0;
            // Every positive count adds to checkedMeanings, while only indexes below exampleCount
            // can clear allChecked. Example: status "2,0,1", meaningIndex 1, exampleCount 3, right
            // answer gives [2,1,1], 3 checked meanings and the time set; a later wrong answer on
            // meaning 0 gives [0,1,1], 2 checked meanings and NULL time.
            for (int i = 0; i < counts.Length; i++)
            {
                if (counts[i] > 0)
                    checkedMeanings++;
                else if (i < exampleCount)
                    allChecked = false;
            }
            String now = nowStr();
            // String.Join writes the counts back in the same comma form, for example "2,1,1";
            // example_checked_datetime gets the current time or NULL.
            execSQL("UPDATE learnword SET example_checked_status=?, example_checked_count=?, example_checked_datetime=?, modify_date=?, mod_up_id=0 WHERE word_code=?",
                    p(String.Join(",", counts), checkedMeanings, allChecked ? now : null, now, word_code));
            setProperty("NEED_RECALCULATE_LEARNCATEGORY", "Y");
        }

        // --- learn time statistics

        /// <summary>
        /// One row: [0] all seconds, [1] seconds of learning (LEARN...) and [2] of checking
        /// (CHECK...) of the category; "**EMPTY_CATEGORY_CODE**" selects the time spent on the
        /// whole module (no category).
        /// </summary>
        public MyDataStore getLearnStatSum(String module_code, String category_code)
        {
            // Any other code, including "", is used as given.
            if (category_code == null || "**EMPTY_CATEGORY_CODE**".Equals(category_code))
                category_code = "";
            // The three sums come from one pass; with no matching rows each sum is NULL, not 0.
            return query("SELECT sum(time_sec), sum(CASE WHEN stat_type='LEARN' THEN time_sec ELSE 0 END), sum(CASE WHEN stat_type='CHECK' THEN time_sec ELSE 0 END)"
                    + " FROM learnstat WHERE module_code=? AND category_code=?", types(1, 1, 1), p(module_code, category_code));
        }

        /// <summary>
        /// Called on each learning event: the open session of this module, category and mode group
        /// gets the time since its previous event; a session of another key is closed, and a new
        /// one is opened when none is open.
        /// </summary>
        public void updateLearnStat(String statType, String module_code, String category_code, String word_code)
        {
            // Any type beginning with CHECK counts as checking; every other type counts as
            // learning.
            String stat_type = statType.StartsWith("CHECK") ? "CHECK" : "LEARN";
            // Module-level events are stored under '', matching the column's default and the key
            // below.
            if (category_code == null)
                category_code = "";
            // A single clock reading serves the elapsed-time calculation and all stored times of
            // this call.
            Date today = MyUtilBase.getTodayNow();
            String now = dateStr(today);
            String key = "module_code=? AND category_code=? AND stat_type=?";
            // Sessions of any other key are closed first, so switching category or mode does not
            // keep adding time to the old session.
            execSQL("UPDATE learnstat SET is_open=0 WHERE is_open=1 AND NOT (" + key + ")", p(module_code, category_code, stat_type));
            // The open session's to_datetime is the time of its previous event.
            String last = queryString("SELECT to_datetime FROM learnstat WHERE is_open=1 AND " + key, p(module_code, category_code, stat_type));
            if (last == null)
            {
                // A new session starts with from and to at the same time and time_sec at its
                // default 0, so its first event adds no time.
                execSQL("INSERT INTO learnstat (module_code, category_code, stat_type, from_datetime, to_datetime, is_open, modify_date) VALUES (?, ?, ?, ?, ?, 1, ?)",
                        p(module_code, category_code, stat_type, now, now, now));
            }
            else
            {
                // A stored time that cannot be parsed gives null, and that event adds 0 seconds.
                DateTime? from = MyUtilBase.getInstallDateTime(last);
                DateTime? to = today;
                // Negative differences, as after the clock was set back, count as 0; a previous
                // event at 10:00:00 and this one at 10:00:45 add 45 seconds. The whole gap is
                // counted however long it is.
                int seconds = from == null ? 0 : Math.Max(0, (int)(to.Value - from.Value).TotalSeconds);
                // Moves to_datetime forward, so the next event measures from this one.
                execSQL("UPDATE learnstat SET to_datetime=?, time_sec=time_sec+?, modify_date=?, mod_up_id=0 WHERE is_open=1 AND " + key,
                        p(now, seconds, now, module_code, category_code, stat_type));
            }
        }

        /// <summary>
        /// Closes every open session, so the pause before the next learning is not counted.
        /// </summary>
        public void updateLearnStatCloseAll()
        {
            // Closes the sessions of every key at once; the next updateLearnStat then opens a new
            // one.
            execSQL("UPDATE learnstat SET is_open=0 WHERE is_open=1");
        }
    }
}
