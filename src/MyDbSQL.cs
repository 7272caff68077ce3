/*
 * Wraps one SQLite database file that holds items with their content, verse references,
 * highlights, category links, commentary rows, attached files, modules and name/value parameters.
 * Every statement goes through execSQL or query, which take the MyCon.syncVar lock and hand the
 * SQL text to the MyCon connection; that text is built by concatenation, with string values passed
 * through quote. Methods that create rows take their ids from cached max-id counters, and
 * initCache resets those counters and the single cached MyDbItemSQL after bulk deletes or
 * reordering. Opening an existing file first runs updateDb. It compares the stored STRU_VERSION
 * with getDefStruVersion and rebuilds, in one exclusive transaction, every table whose columns
 * differ from getTableDefs.
 */
using System;
using System.Data.SQLite;

namespace TormeNia.Main
{
    /// <summary>
    /// SQL-backed MyDb over a single connection. Callers need no setup after construction, because
    /// the constructor opens the file and migrates its schema.
    /// </summary>
    public class MyDbSQL : MyDb
    {
        /// <summary>
        /// Holds the statement currently running inside execSQL or query, and is reset to empty
        /// when it succeeds. If the statement throws, the reset is skipped, so the failing SQL
        /// stays readable here.
        /// </summary>
        public String lastSQL = "";
        /// <summary>
        /// Returned by getSpaceNumber for every field type.
        /// </summary>
        private int internalSpaceNumber = 1;

        /// <summary>
        /// The only connection, created in the constructor. Every statement and close() use it.
        /// </summary>
        private MyCon myCon;
        /// <summary>
        /// Set by openDatabase before the connection is opened, so getPath reports the path even if
        /// the open fails.
        /// </summary>
        private string path;

        // Cache
        private int cacheItemRowCount = -1;
        /// <summary>
        /// -1 means "not read yet": the matching getter queries the table and stores the result.
        /// Each NextId method increments its cached maximum, so repeated calls hand out increasing
        /// ids without querying again. initCache puts every counter back to -1.
        /// </summary>
        public int cacheItemMaxId = -1;
        private int cacheItemVerseMaxId = -1;
        private int cacheItemOrderNum = -1;
        private int cacheItemHighlightMaxId = -1;
        private int cacheItemPropertyMaxId = -1;
        private int cachePropertyMaxId = -1;
        private int cacheFileMaxId = -1;
        private int cachePropertyOrderNum = -1;
        /// <summary>
        /// Records which item cacheItemVerseOrderNum belongs to. A call for a different item
        /// re-queries instead of reusing another item's maximum.
        /// </summary>
        private int cacheItemVerseItem_id = -1;
        private int cacheItemVerseOrderNum = -1;
        /// <summary>
        /// One-entry cache for getDbItem. Any method that changes item data sets it to null so the
        /// next lookup builds a fresh object.
        /// </summary>
        private MyDbItemSQL cacheDbItem = null;

        /// <summary>
        /// Orderings accepted by reorderItems(int). The parameterless overload uses
        /// ITEM_ORDERBY_NAME.
        /// </summary>
        public const int ITEM_ORDERBY_ID = 0;
        public const int ITEM_ORDERBY_NAME = 1;
        public const int ITEM_ORDERBY_MODIFY_DATE = 2;

        /// <summary>
        /// Static, so all instances share it. initFileContentPasswArray creates it once and
        /// rewrites two of its positions on every call, which means its contents depend on the most
        /// recent file id.
        /// </summary>
        private static byte[] fileContentPasswArray = null;

        /// <summary>
        /// Opens an existing database: isCreate false means updateDb runs.
        /// </summary>
        public MyDbSQL(String path)
            : this(path, false)
        {
        }

        /// <summary>
        /// With isCreate true the schema is not checked here; the caller is expected to build it
        /// through createDb.
        /// </summary>
        public MyDbSQL(String path, bool isCreate)
        {
            this.fileName = path;
            this.myCon = new MyCon();
            // A failed open throws at once, so no half-opened instance is returned.
            if (!openDatabase(path, isCreate))
            {
                throw new Exception("Database error: " + path);
            }
            // A new database has no tables yet, so migration only runs for an existing file.
            if (!isCreate)
            {
                updateDb();
            }

            try
            {
                myCon.getFirstResultSet("PRAGMA journal_mode = DELETE", null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Trades durability for speed: writes are no longer synced and the journal is kept in
        /// memory. This overrides the journal mode set by the constructor for the rest of the
        /// connection's life.
        /// </summary>
        public void turboOn()
        {
            execSQL("PRAGMA synchronous=OFF");
            execSQL("PRAGMA journal_mode = MEMORY");
        }

        /// <summary>
        /// Turns a string into a SQL literal by doubling each single quote and wrapping the result
        /// in quotes. For example, it's becomes 'it''s'. A null string gives the bare keyword null,
        /// not a quoted value.
        /// </summary>
        public String quote(String str)
        {
            if (str == null)
                return "null";
            str = MyUtilBase.replaceAll(str, "'", "''");
            str = "'" + str + "'";
            return str;
        }

        /// <summary>
        /// Returns the path last passed to openDatabase.
        /// </summary>
        public String getPath()
        {
            return path;
        }

        /// <summary>
        /// Stores the path, then asks MyCon for the connection. The connection's result is the only
        /// success signal.
        /// </summary>
        public bool openDatabase(String path, bool isCreate)
        {
            this.path = path;

            if (!myCon.getConnection(path, isCreate))
                return false;
            return true;
        }

        /*
         * Tranzakcio kezdes
         */
        public void beginTransaction()
        {
            // The lock is held only while the BEGIN statement runs. Other threads are not kept out
            // until commit or rollback; SQLite's exclusive lock is what blocks other connections.
            lock (MyCon.syncVar)
            {
                // Tranzakcio kezdese
                this.execSQL("BEGIN EXCLUSIVE;");
            }
        }

        /// <summary>
        /// Ends the transaction started by beginTransaction and makes its writes permanent.
        /// </summary>
        public void commitTransaction()
        {
            lock (MyCon.syncVar)
            {
                // Tranzakcio commitolasa
                this.execSQL("COMMIT;");
            }
        }

        /// <summary>
        /// Used in createDb and updateDb error paths, before the original exception is rethrown.
        /// </summary>
        public void rollbackTransaction()
        {
            lock (MyCon.syncVar)
            {
                // A failure here, for example when no transaction is open, is only printed. That
                // way it cannot hide the exception that led to the rollback.
                try
                {
                    this.execSQL("ROLLBACK;");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Runs one statement with optional parameters under the shared lock. Exceptions from MyCon
        /// reach the caller.
        /// </summary>
        public void execSQL(String sql, MyVector paramV = null)
        {
            lock (MyCon.syncVar)
            {
                // Set before execution so that lastSQL names the statement if sqlExecute throws.
                lastSQL = sql;
                myCon.sqlExecute(sql, paramV);
                lastSQL = "";
            }
        }

        /// <summary>
        /// Takes the lock again before calling execSQL; C# locks are reentrant on the same thread,
        /// so the nested lock does not deadlock. The failure is printed and swallowed.
        /// </summary>
        public void execSQLWithoutError(String sql)
        {
            lock (MyCon.syncVar)
            {
                try
                {
                    execSQL(sql);
                }
                catch (Exception e)
                {
                    // ignore
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// typeV lists one type code per selected column, in column order. Every query in this
        /// class builds it with the same number of entries as its SELECT list.
        /// </summary>
        public MyDataStore query(String sql, MyVector typeV, MyVector paramV = null)
        {
            lock (MyCon.syncVar)
            {
                // Kept only while the query runs, as in execSQL.
                this.lastSQL = sql;
                MyDataStore ds = myCon.getFirstResultSet(sql, typeV, paramV);
                this.lastSQL = "";
                return ds;
            }
        }

        /// <summary>
        /// Empties the data tables, children before parents: verses, highlights, property links and
        /// content, then items, categories, modules and parameters. Rows in file, commentary and
        /// sync_deleted are left in place. initCache then drops the counters, which no longer match
        /// the tables.
        /// </summary>
        public virtual void emptyDb()
        {
            // !Az osszes referenciaro figyelni kellesz...!

            String sql = "DELETE FROM item_verse";
            execSQL(sql);
            sql = "DELETE FROM item_highlight";
            execSQL(sql);
            sql = "DELETE FROM item_property";
            execSQL(sql);
            sql = "DELETE FROM item_content";
            execSQL(sql);
            sql = "DELETE FROM item";
            execSQL(sql);
            sql = "DELETE FROM property";
            execSQL(sql);
            sql = "DELETE FROM module";
            execSQL(sql);
            sql = "DELETE FROM dbparameter";
            execSQL(sql);
            this.initCache();
        }

        /// <summary>
        /// Resets every cached maximum and count to -1 and drops the cached item, so the next
        /// getter re-reads from the database. Call it after any bulk change that bypasses the
        /// NextId methods.
        /// </summary>
        public void initCache()
        {
            this.cacheDbItem = null;

            cacheItemRowCount = -1;
            cacheItemMaxId = -1;
            cacheItemVerseMaxId = -1;
            cacheItemOrderNum = -1;
            cacheItemHighlightMaxId = -1;
            cacheItemPropertyMaxId = -1;
            cachePropertyMaxId = -1;
            cacheFileMaxId = -1;
            cachePropertyOrderNum = -1;
            cacheItemVerseItem_id = -1;
            cacheItemVerseOrderNum = -1;
        }

        /// <summary>
        /// Ignores field_type and always returns internalSpaceNumber.
        /// </summary>
        public int getSpaceNumber(int field_type)
        {
            return internalSpaceNumber;
        }

        /// <summary>
        /// Writes each map entry as a parameter. A null key or value is stored as an empty string,
        /// not as SQL null.
        /// </summary>
        public void addDbParams(MyHashMap<String, String> tagHashMap)
        {
            foreach (var item in tagHashMap)
            {
                addDbParam(item.Key ?? "", item.Value ?? "");
            }
        }

        /// <summary>
        /// dbparameter has a unique index on name, so INSERT OR REPLACE either adds the key or
        /// overwrites its value. It never adds a second row.
        /// </summary>
        public void addDbParam(String key, String value)
        {
            String sql = "INSERT OR REPLACE INTO dbparameter (name, value) VALUES (" + quote(key) + "," + quote(value) + ")";
            execSQL(sql);
        }

        /// <summary>
        /// Alias of addDbParam, the counterpart of getProperty(key).
        /// </summary>
        public void setProperty(String key, String value)
        {
            this.addDbParam(key, value);
        }

        /// <summary>
        /// Returns the application's current language code, not a value stored in this database.
        /// </summary>
        public override String getLanguage()
        {
            return MyLanguageUtil.getCurLanguageCode();
        }

        public override void close()
        {
            myCon.close();
        }

        /// <summary>
        /// Reads the value column for a parameter name. It returns null when the name is absent or
        /// the query gives no data store.
        /// </summary>
        public override object getDbParameter(String key)
        {
            String sql = "SELECT value FROM dbparameter WHERE name=" + this.quote(key);
            Object result = null;
            // One type code because only the value column is selected.
            MyVector typeV = new MyVector().addAgain((int?)3);
            MyDataStore ms = query(sql, typeV);
            if (ms != null && ms.getRowCount() != 0)
                result = ms.getValueAt(0, 0);
            else
                result = null;
            return result;
        }

        /// <summary>
        /// Same as getProperty(key, null).
        /// </summary>
        public String getProperty(String key)
        {
            return getProperty(key, null);
        }

        /// <summary>
        /// Casts the stored value to String and returns def only when no value is found.
        /// </summary>
        public String getProperty(String key, String def)
        {
            String result = (String)this.getDbParameter(key);
            if (result == null)
                result = def;
            return result;
        }

        /// <summary>
        /// Removes the named parameter. A missing name does nothing.
        /// </summary>
        public void deleteDbParameter(String key)
        {
            String sql = "DELETE FROM dbparameter WHERE name=" + quote(key);
            execSQL(sql);
        }

        // ---
        public void removeProperty(String key)
        {
            this.deleteDbParameter(key);
        }

        /// <summary>
        /// Goes through getDbItem, so consecutive calls for the same id reuse the cached item
        /// object.
        /// </summary>
        public override string getDbItemDescription(int rowID, int onlyFirstN)
        {
            return getDbItem(rowID).getDbItemDescription(onlyFirstN);
        }

        /// <summary>
        /// Looks up a module id by its type name. If the type is missing and withInsert is true, it
        /// creates the module with id max(id)+1. An empty type name returns -1 without touching the
        /// table.
        /// </summary>
        public int getModuleId(String module_type, bool withInsert)
        {
            if (MyUtilBase.isEmpty(module_type))
                return -1;

            String sql = "SELECT id FROM module WHERE module_type=" + quote(module_type);
            MyVector typeV = new MyVector().addAgain((int?)1);
            MyDataStore ms = query(sql, typeV);
            int target_id = -1;
            // Found: return the stored id. A null id column leaves -1.
            if (ms.getRowCount() != 0)
            {
                Integer dbTarget_id = ms.getIntegerValueAt(0, 0);
                if (dbTarget_id != null)
                    target_id = (int)dbTarget_id;
            }
            else
                if (withInsert)
                {
                    // Starts at 0 so that on an empty module table, where max(id) is null, the
                    // first module gets id 1.
                    target_id = 0;
                    sql = "SELECT max(id) FROM module";
                    typeV = new MyVector().addAgain((int?)1);
                    ms = query(sql, typeV);
                    if (ms.getRowCount() != 0)
                    {
                        Integer maxId = ms.getIntegerValueAt(0, 0);
                        if (maxId != null)
                        {
                            target_id = (int)maxId;
                        }
                    }
                    // Example: existing ids 1 and 4 give max 4, so the new module gets 5. With
                    // withInsert false and no match, the result stays -1.
                    target_id = target_id + 1;
                    sql = "INSERT INTO module (id, module_type) VALUES (" + target_id + "," + quote(module_type) + ")";
                    execSQL(sql);
                }
            return target_id;
        }

        /// <summary>
        /// Replaces the base module type with a display label for two known types and returns any
        /// other type unchanged.
        /// </summary>
        public override String getModuleName()
        {
            String module_type = base.getModuleName();
            if ("MyNote".equals(module_type))
                return MyUtil.fordit("Note");
            if ("MyCommentary".equals(module_type))
                return MyUtil.fordit("Commentary");
            return module_type;
        }

        /// <summary>
        /// Reverse of getModuleId: returns the type name for an id, or null when no row matches.
        /// </summary>
        public String getModuleName(int module_id)
        {
            if (MyUtilBase.isEmpty(module_id))
                return null;

            String sql = "SELECT module_type FROM module WHERE id=" + module_id;
            MyVector typeV = new MyVector().addAgain((int?)3);
            MyDataStore ms = query(sql, typeV);
            if (ms.getRowCount() != 0)
            {
                String mod_type = ms.getStringValueAt(0, 0);
                if (mod_type != null)
                    return mod_type;
            }
            return null;

        }

        /// <summary>
        /// Returns the cached object when it has the same item id. Otherwise it builds a new
        /// MyDbItemSQL bound to this database and caches it, replacing the previous one.
        /// </summary>
        public override MyDbItem getDbItem(int item_id)
        {
            if (this.cacheDbItem != null && this.cacheDbItem.getItem_id() == item_id)
                return this.cacheDbItem;

            MyDbItemSQL item = new MyDbItemSQL();
            item.setItem_id(this, item_id);
            // Only the most recent item is kept, so alternating between two ids builds a new
            // object on every call.
            this.cacheDbItem = item;
            return item;
        }

        /// <summary>
        /// Adds every existing item id in the inclusive range [item_id_from, item_id_to] as a key
        /// with a null value. Ids with no row are not added, and existing keys are overwritten.
        /// </summary>
        public override void searchingFillHashMap(MyHashMap<Object, Object> fullIntervallHashMap, int item_id_from, int item_id_to)
        {
            {
                String sql = "SELECT id FROM item WHERE id>=" + item_id_from + " and id<=" + item_id_to + " ORDER BY id";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = query(sql, typeV);
                int count = ms.getRowCount();
                for (int i = 0; i < count; i++)
                {
                    Integer id = ms.getIntegerValueAt(i, 0);

                    // Only the keys matter; the value is always null.
                    fullIntervallHashMap.put(id, null);
                }
            }
        }

        /// <summary>
        /// Treats order_num as the item's index. Returns the id of the item at that position, or -1
        /// when no item has it.
        /// </summary>
        public override int convertItemIndexToId(int index)
        {
            int target_id = -1;
            {
                String sql = "SELECT id FROM item WHERE order_num=" + index;
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() != 0)
                {
                    target_id = (int)ms.getIntegerValueAt(0, 0);
                }
            }
            return target_id;
        }

        /// <summary>
        /// Inverse of convertItemIdToIndex's partner: returns the order_num of an item, or -1 when
        /// the id is absent.
        /// </summary>
        public override int convertItemIdToIndex(int rowID)
        {
            int target_index = -1;
            {
                String sql = "SELECT order_num FROM item WHERE id=" + rowID;
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() != 0)
                {
                    target_index = (int)ms.getIntegerValueAt(0, 0);
                }
            }
            return target_index;
        }

        /// <summary>
        /// Lists all items with id, name, order_num and the two mod columns. They are sorted by
        /// display position when orderby_order_num is true, otherwise by name.
        /// </summary>
        public MyDataStore getItems(bool orderby_order_num)
        {
            String sql = "SELECT id, name, order_num, mod_up_id, mod_dev_id " +
                    " FROM item";
            // Five type codes, matching the five selected columns in order.
            MyVector typeV = new MyVector()
                    .addAgain((int?)1)
                    .addAgain((int?)3)
                    .addAgain((int?)1)

                    .addAgain((int?)5)
                    .addAgain((int?)1)
                    ;

            if (orderby_order_num)
                sql = sql + " ORDER BY order_num";
            else
                sql = sql + " ORDER BY name";
            return this.query(sql, typeV);
        }

        /**
         * Visszaadja az id-t
         */
        public int setItem(int id, String name, int order_num, bool with_reorder)
        {
            // Inserts a new item when id <= 0, otherwise updates the existing row, and returns the
            // id used. The cached item object is dropped first because its data may change.
            this.cacheDbItem = null;

            // The original id decides between insert and update after id has been replaced by a
            // fresh value.
            int origId = id;
            if (id <= 0)
                id = getItemNextId();

            // A new item always goes to the end: the passed order_num is ignored and max+1 is
            // used. On an empty table the max is -1, so the first item gets 0.
            if (origId <= 0)
            {
                order_num = this.getItemMaxOrderNum() + 1;
                cacheItemOrderNum = order_num;
            }
            String modifyDate = getModifyDateStr();

            // New rows start with mod_up_id 0, and updates reset it to 0 as well.
            if (origId <= 0)
            {
                String sql;
                sql =
                        "INSERT INTO item (id, name, modify_date, order_num";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        quote(name) + "," +
                        quote(modifyDate) + "," +
                        order_num;

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
                // The row count is only adjusted when it has already been cached; otherwise the
                // next getItemRowCount counts afresh.
                if (cacheItemRowCount != -1)
                    cacheItemRowCount = cacheItemRowCount + 1;
            }
            else
            {
                String sql;
                sql = "UPDATE item SET name=" + quote(name) + ", modify_date=" + quote(modifyDate);
                // For an update, order_num -1 leaves the stored position unchanged.
                if (order_num != -1)
                    sql = sql + ", order_num=" + order_num;

                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id = " + id;
                execSQL(sql);
            }
            // Optionally renumbers all items by name, so the stored order_num may differ from the
            // one just written.
            if (with_reorder)
                reorderItems();
            return id;
        }

        /// <summary>
        /// Deletes an item and every row that refers to it. Child tables go first, then the item
        /// row, then the caches are reset.
        /// </summary>
        public void deleteItem(int item_id, bool with_reorder, bool needSync)
        {
            this.cacheDbItem = null;

            // Both verse flags are true, so internal and non-internal verses are all removed.
            this.deleteItemVerses(item_id, true, true, needSync);
            this.deleteItemProperties(item_id, needSync);
            this.deleteItemHighlights(item_id, needSync);
            this.deleteItemContent(item_id, needSync);
            this.deleteCommentary(item_id, needSync);
            // The sync record is built by selecting from item, so it must run before the item row
            // is deleted. Only rows with a nonzero mod_dev_id are recorded.
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item', id FROM item WHERE id=" + item_id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item WHERE id=" + item_id;
            execSQL(sql1);
            // Clears the counters because row count and max id may have changed.
            this.initCache();
            if (with_reorder)
                reorderItems();
        }

        /// <summary>
        /// Default renumbering: alphabetical by name, with id breaking ties.
        /// </summary>
        public void reorderItems()
        {
            int orderby = MyDbSQL.ITEM_ORDERBY_NAME;
            reorderItems(orderby);
        }

        /// <summary>
        /// Gives every item an order_num equal to its position, from 0 to n-1, in the chosen
        /// ordering, and writes only rows whose value differs. Example by name: ids 5 ("b") and 3
        /// ("a") get 3 → 0 and 5 → 1.
        /// </summary>
        public void reorderItems(int orderby)
        {
            this.cacheDbItem = null;

            String sql = "SELECT id, order_num FROM item ORDER BY";
            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)1);
            // ID orders by id alone. NAME and MODIFY_DATE add id as a tie-breaker so the result is
            // deterministic.
            if (orderby == MyDbSQL.ITEM_ORDERBY_ID)
                sql = sql + " id";
            else
                if (orderby == MyDbSQL.ITEM_ORDERBY_NAME)
                sql = sql + " name, id";
            else
                    if (orderby == MyDbSQL.ITEM_ORDERBY_MODIFY_DATE)
                sql = sql + " modify_date, id";

            MyDataStore ms = query(sql, typeV);
            int count = ms.getRowCount();
            for (int i = 0; i < count; ++i)
            {
                int id = (int)ms.getIntegerValueAt(i, 0);
                int order_num = (int)ms.getIntegerValueAt(i, 1);
                // Rows already in the right position are skipped, which avoids rewriting an
                // unchanged table.
                if (i != order_num)
                {
                    sql = "UPDATE item SET order_num=" + i + " WHERE id = " + id;
                    execSQL(sql);
                }
            }
            // Drops cached maxima, including the max order number that renumbering may have
            // changed.
            this.initCache();
        }

        /// <summary>
        /// Counts items once and then returns the cached count. setItem keeps it current by adding
        /// one on each insert.
        /// </summary>
        public override int getItemRowCount()
        {
            if (cacheItemRowCount == -1)
            {
                String sql = "SELECT count(*) FROM item";
                Integer rowId = null;
                MyVector typeV = new MyVector().addAgain((int?)1);
                rowId = query(sql, typeV).getIntegerValueAt(0, 0);
                cacheItemRowCount = (int)rowId;
            }

            return cacheItemRowCount;
        }

        /// <summary>
        /// Largest item id, or 0 when the table is empty or max() returns null. An empty table
        /// therefore makes the first generated id 1.
        /// </summary>
        public override int getItemMaxId()
        {
            if (cacheItemMaxId == -1)
            {
                String sql = "SELECT max(id) FROM item";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemMaxId = 0;
                    else
                        cacheItemMaxId = (int)id;
                }
            }
            return cacheItemMaxId;
        }

        /// <summary>
        /// Largest order_num. An empty table gives -1, which is also the "not cached" marker, so
        /// this re-queries until an item exists.
        /// </summary>
        public int getItemMaxOrderNum()
        {
            if (cacheItemOrderNum == -1)
            {
                String sql = "SELECT max(order_num) FROM item";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemOrderNum = -1;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemOrderNum = -1;
                    else
                        cacheItemOrderNum = (int)id;
                }
            }

            return cacheItemOrderNum;
        }

        /// <summary>
        /// Example: max id 7 returns 8 and stores 8 as the cached maximum, so the next call returns
        /// 9 even before row 8 is inserted.
        /// </summary>
        public int getItemNextId()
        {
            int result = getItemMaxId() + 1;
            cacheItemMaxId = result;
            return cacheItemMaxId;
        }

        /// <summary>
        /// Returns the id of the first item whose name matches exactly, skipping exclude_item_id
        /// unless it is -1. Returns -1 when no other item has the name.
        /// </summary>
        public int getItemId(String name, int exclude_item_id)
        {
            String sql = "SELECT id FROM item " +
                    " WHERE name=" + this.quote(name);
            if (exclude_item_id != -1)
            {
                sql = sql + " and id != " + exclude_item_id;
            }
            var typeV = new MyVector().addAgain((int?)1);
            MyDataStore ms = this.query(sql, typeV);
            if (ms.getRowCount() != 0)
            {
                var newGen_id = ms.getIntegerValueAt(0, 0);
                if (newGen_id != null)
                {
                    return (int)newGen_id;
                }
            }
            return -1;
        }

        /// <summary>
        /// commentary has a unique index on item_id, so each item keeps at most one commentary row.
        /// A second call for the same item replaces the first.
        /// </summary>
        public void setCommentary(int item_id, int book, int chapter, int verse)
        {
            String sql;

            sql =
                "INSERT OR REPLACE INTO commentary (item_id, book, chapter, verse";

            sql = sql + ", mod_up_id";

            sql = sql +
                        ") VALUES (" + item_id + ", " +
                        book + ", " + chapter + ", " + verse;

            sql = sql + ", 0";

            sql = sql + ")";
            execSQL(sql);
        }

        /// <summary>
        /// Records the row in sync_deleted when needSync is true and its mod_dev_id is nonzero,
        /// then deletes the item's commentary row.
        /// </summary>
        public void deleteCommentary(int item_id, bool needSync)
        {
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'commentary', item_id FROM commentary WHERE item_id=" + item_id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM commentary WHERE item_id = " + item_id;
            execSQL(sql1);
        }

        /// <summary>
        /// Returns the commentary row of one item with its six columns. The result is empty when
        /// none is stored.
        /// </summary>
        public MyDataStore getCommentary(int item_id)
        {
            String sql = "SELECT item_id, book, chapter, verse, mod_up_id, mod_dev_id" +
                    " FROM commentary " +
                    " WHERE item_id=" + item_id;
            // Six type codes, matching item_id, book, chapter, verse, mod_up_id and mod_dev_id.
            MyVector typeV = new MyVector()
                .addAgain((int?)1)
                .addAgain((int?)1)
                .addAgain((int?)1)
                .addAgain((int?)1)

                .addAgain((int?)5)
                .addAgain((int?)1)

                ;


            return this.query(sql, typeV);
        }

        /// <summary>
        /// Finds an item commenting on a book, or a chapter or verse in it. A negative chapter or
        /// verse drops that filter. Among several matches, the one earliest in book, chapter, verse
        /// order wins. Returns -1 when nothing matches.
        /// </summary>
        public int getCommentaryItemId(int book, int chapter, int verse, int exclude_item_id)
        {
            String sql = "SELECT item_id FROM commentary " +
                    " WHERE book=" + book;
            // Example: chapter 3 and verse -1 match any verse in chapter 3 of the book.
            if (chapter >= 0)
                sql = sql + " and chapter=" + chapter;
            if (verse >= 0)
                sql = sql + " and verse=" + verse;
            if (exclude_item_id != -1)
            {
                sql = sql + " and item_id != " + exclude_item_id;
            }
            sql = sql + " ORDER BY book, chapter, verse";
            var typeV = new MyVector().addAgain((int?)1);
            MyDataStore ms = this.query(sql, typeV);
            if (ms.getRowCount() != 0)
            {
                var itemId = ms.getIntegerValueAt(0, 0);
                if (itemId != null)
                {
                    return (int)itemId;
                }
            }
            return -1;
        }

        /*
               ####################################
               # contentSearch
               ####################################
         --*/

        public void setItemContent(int item_id, String data)
        {
            // item_content has a unique index on item_id, so INSERT OR REPLACE keeps one content
            // row per item and overwrites earlier data. The cached item is dropped because its
            // content changed.
            this.cacheDbItem = null;

            String sql;

            sql =
                "INSERT OR REPLACE INTO item_content (item_id, data";

            sql = sql + ", mod_up_id";

            sql = sql +
                        ") VALUES (" + item_id + ", " +
                        quote(data);

            sql = sql + ", 0";

            sql = sql + ")";
            execSQL(sql);
        }

        /// <summary>
        /// Removes the item's content row, first recording it for sync when needSync is true and
        /// mod_dev_id is nonzero.
        /// </summary>
        public void deleteItemContent(int item_id, bool needSync)
        {
            this.cacheDbItem = null;
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_content', item_id FROM item_content WHERE item_id=" + item_id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_content WHERE item_id = " + item_id;
            execSQL(sql1);
        }

        /// <summary>
        /// Links an item to one category and returns the link id. Before writing, every other link
        /// of the item is deleted and recorded for sync, so the item ends up with at most this
        /// single link.
        /// </summary>
        public int setItemProperty(int item_id, int id, int property_id)
        {
            int origId = id;
            // Runs before id is replaced. For a new link (id <= 0) no existing row has that id, so
            // all of the item's current links are removed.
            this.deleteItemPropertiesExcept(item_id, id, true);
            if (id <= 0)
                id = getItemPropertyNextId();

            // An existing link is updated in place, which can also move it to another item_id.
            if (origId <= 0)
            {
                String sql;

                sql =
                        "INSERT INTO item_property (id, item_id, property_id";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        item_id + "," +
                        property_id;

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
            }
            else
            {
                String sql;
                sql = "UPDATE item_property SET item_id=" + item_id + ", property_id=" + property_id;

                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id=" + id;
                execSQL(sql);
            }
            return id;
        }

        /// <summary>
        /// Deletes one link row by its own id, recording it for sync first when it has a nonzero
        /// mod_dev_id.
        /// </summary>
        public void deleteItemPropertyId(int id, bool needSync)
        {
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_property', id FROM item_property WHERE id=" + id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_property WHERE id = " + id;
            execSQL(sql1);
        }

        /// <summary>
        /// property_id 0 means every category link of the item.
        /// </summary>
        public void deleteItemProperties(int item_id, bool needSync)
        {
            deleteItemProperties(item_id, 0, needSync);
        }

        /// <summary>
        /// Deletes the item's links, limited to one category when property_id &gt; 0. The sync
        /// insert and the delete share the same WHERE text, so they cover the same rows.
        /// </summary>
        public void deleteItemProperties(int item_id, int property_id, bool needSync)
        {
            String where = "item_id = " + item_id;
            if (property_id > 0)
                where = where + " and property_id = " + property_id;
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_property', id FROM item_property WHERE " + where + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_property WHERE " + where;
            execSQL(sql1);
        }

        /// <summary>
        /// Keeps only the link whose id is except_id. An id that matches no row removes them all.
        /// </summary>
        public void deleteItemPropertiesExcept(int item_id, int except_id, bool needSync)
        {
            String where = "item_id = " + item_id + " and id<>" + except_id;
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_property', id FROM item_property WHERE " + where + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_property WHERE " + where;
            execSQL(sql1);
        }

        /// <summary>
        /// Joins each link of the item with its category row. The link id and category id come back
        /// under the aliases item_property_id and property_id, ordered by link id.
        /// </summary>
        public MyDataStore getItemProperties(int item_id)
        {
            String sql = "SELECT item_property.id item_property_id, property.id property_id, name, highlight_type1, highlight_value1, highlight_type2, highlight_value2, modify_date, order_num, item_property.mod_up_id, item_property.mod_dev_id " +
                    " FROM item_property, property " +
                    " WHERE item_property.item_id = " + item_id + " and item_property.property_id = property.id ";
            // Eleven type codes for the eleven selected columns. The ORDER BY is appended later
            // and does not change the column list.
            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)1).addAgain((int?)3).addAgain((int?)1).addAgain((int?)3).addAgain((int?)1).addAgain((int?)3).addAgain((int?)1).addAgain((int?)1)

                    .addAgain((int?)5)
                    .addAgain((int?)1)
                    ;


            sql = sql + " ORDER BY item_property.id";
            return this.query(sql, typeV);
        }

        /// <summary>
        /// Largest link id, or 0 for an empty table, cached until initCache.
        /// </summary>
        public int getItemPropertyMaxId()
        {
            if (cacheItemPropertyMaxId == -1)
            {
                String sql = "SELECT max(id) FROM item_property";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemPropertyMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemPropertyMaxId = 0;
                    else
                        cacheItemPropertyMaxId = (int)id;
                }
            }
            return cacheItemPropertyMaxId;
        }

        /// <summary>
        /// Same counter scheme as getItemNextId: it returns max+1 and keeps that as the new cached
        /// maximum.
        /// </summary>
        public int getItemPropertyNextId()
        {
            int result = getItemPropertyMaxId() + 1;
            cacheItemPropertyMaxId = result;
            return cacheItemPropertyMaxId;
        }

        /*
                           ########################################
                           # highlight
                           ########################################
                   --*/

        public int setItemHighlight(int item_id, int id, int module_id, int module_item_id, int pos, int pos_end, int highlight_type, String highlight_value)
        {
            // Creates a highlight when id <= 0 or overwrites every field of an existing one.
            // modify_date is set to now in both cases. Unlike verses and items, highlights have no
            // order number.
            int origId = id;
            if (id <= 0)
                id = getItemHighlightNextId();
            String modifyDate = getModifyDateStr();

            if (origId <= 0)
            {
                String sql;

                sql =
                        "INSERT INTO item_highlight (id, item_id, module_id, module_item_id, pos, pos_end, highlight_type, highlight_value, modify_date";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        item_id + "," +
                        module_id + "," +
                        module_item_id + "," +
                        pos + "," +
                        pos_end + "," +
                        highlight_type + "," +
                        quote(highlight_value) + "," +
                        quote(modifyDate);

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
            }
            else
            {
                String sql;
                sql = "UPDATE item_highlight SET item_id=" + item_id + ", module_id=" + module_id + ", module_item_id=" + module_item_id + ", pos=" + pos + ", pos_end=" + pos_end + ", highlight_type=" + highlight_type + ", highlight_value=" + quote(highlight_value) + ", modify_date=" + quote(modifyDate);

                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id=" + id;
                execSQL(sql);

            }
            return id;
        }

        /// <summary>
        /// Deletes a single highlight by id, recording it for sync first when needed.
        /// </summary>
        public void deleteItemHighlightId(int id, bool needSync)
        {
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_highlight', id FROM item_highlight WHERE id=" + id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_highlight WHERE id = " + id;
            execSQL(sql1);
        }

        /// <summary>
        /// Deletes all highlights of an item.
        /// </summary>
        public void deleteItemHighlights(int item_id, bool needSync)
        {
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_highlight', id FROM item_highlight WHERE item_id=" + item_id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_highlight WHERE item_id = " + item_id;
            execSQL(sql1);
        }

        /// <summary>
        /// Largest highlight id, or 0 when empty; uses the same caching as the other max-id
        /// getters.
        /// </summary>
        public int getItemHighlightMaxId()
        {
            if (cacheItemHighlightMaxId == -1)
            {
                String sql = "SELECT max(id) FROM item_highlight";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemHighlightMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemHighlightMaxId = 0;
                    else
                        cacheItemHighlightMaxId = (int)id;
                }
            }
            return cacheItemHighlightMaxId;
        }

        /// <summary>
        /// Example: max id 0 on an empty table returns 1.
        /// </summary>
        public int getItemHighlightNextId()
        {
            int result = getItemHighlightMaxId() + 1;
            cacheItemHighlightMaxId = result;
            return cacheItemHighlightMaxId;
        }

        /*
                           ####################################
                           # verse
                           ####################################
                   --*/

        public int setItemVerse(int item_id, int id, int module_id, int book, int chapter, int verse, int verse_end, int is_internal, int order_num, bool with_reorder)
        {
            // Creates or updates a verse reference of an item and returns its id. New verses, or
            // existing ones passed with order_num 0, are placed after the item's current last
            // verse.
            int origId = id;
            if (id <= 0)
                id = getItemVerseNextId();

            // Example: an item whose verses have order_num 0, 1 and 2 gives the new verse 3. An
            // item with no verses gets 1, because the empty maximum is stored as 0.
            if (order_num == 0 || origId <= 0)
            {
                order_num = this.getItemVerseMaxOrderNum(item_id) + 1;
                cacheItemVerseOrderNum = order_num;
            }
            String modifyDate = getModifyDateStr();

            if (origId <= 0)
            {
                String sql;

                sql =
                        "INSERT INTO item_verse (id, item_id, module_id, book, chapter, verse, verse_end, is_internal, order_num, modify_date";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        item_id + "," +
                        module_id + "," +
                        book + "," +
                        chapter + "," +
                        verse + "," +
                        verse_end + "," +
                        is_internal + "," +
                        order_num + "," +
                        quote(modifyDate);

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
            }
            else
            {
                String sql;
                sql = "UPDATE item_verse SET module_id=" + module_id + ", book=" + book + ", chapter=" + chapter + ", verse=" + verse + ", verse_end=" + verse_end + ", is_internal=" + is_internal + ", modify_date=" + quote(modifyDate);
                // On update, only a positive order_num is written; negative values keep the stored
                // one.
                if (order_num > 0)
                    sql = sql + ", order_num=" + order_num;

                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id=" + id;
                execSQL(sql);

            }
            // Renumbering affects only non-internal verses, so the order_num just stored may be
            // replaced.
            if (with_reorder)
                reorderItemVerses(item_id);
            return id;
        }

        /// <summary>
        /// Deletes one verse by id. The id -1 is treated as "nothing to delete".
        /// </summary>
        public void deleteItemVerseId(int id, bool with_reorder, bool needSync)
        {
            if (id == -1)
                return;
            int item_id = 0;
            // The owning item is read before the delete, because afterwards the row is gone and
            // reorderItemVerses would have no item id.
            if (with_reorder)
                item_id = getItemVerseItemId(id);
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_verse', id FROM item_verse WHERE id=" + id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_verse WHERE id=" + id;
            execSQL(sql1);

            if (with_reorder)
                reorderItemVerses(item_id);
        }

        /// <summary>
        /// Deletes an item's verses that match the given reference. Each negative book, chapter or
        /// verse acts as a wildcard, so all three negative remove every verse of the item.
        /// </summary>
        public void deleteItemVerse(int item_id, int book, int chapter, int verse, bool with_reorder, bool needSync)
        {
            String where = "item_id=" + item_id;
            if (book >= 0)
                where = where + " and book=" + book;
            if (chapter >= 0)
                where = where + " and chapter=" + chapter;
            if (verse >= 0)
                where = where + " and verse=" + verse;
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_verse', id FROM item_verse WHERE " + where + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_verse WHERE " + where;
            execSQL(sql1);

            if (with_reorder)
                reorderItemVerses(item_id);
        }

        /// <summary>
        /// Chooses verses by is_internal: both flags true removes all of them, one flag true
        /// removes only that kind, and both false returns without any statement.
        /// </summary>
        public void deleteItemVerses(int item_id, bool is_delete_internal, bool is_delete_notinternal, bool needSync)
        {
            if (!is_delete_internal && !is_delete_notinternal)
                return;

            String where = "item_id=" + item_id;
            if (is_delete_internal && !is_delete_notinternal)
                where = where + " and is_internal = 1";
            else
                if (!is_delete_internal && is_delete_notinternal)
                where = where + " and is_internal = 0";

            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'item_verse', id FROM item_verse WHERE " + where + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM item_verse WHERE " + where;
            execSQL(sql1);
        }

        /// <summary>
        /// Renumbers the verses of every item, one item at a time, taking the item list in name
        /// order.
        /// </summary>
        public void reorderItemVerses()
        {
            MyDataStore ms = getItems(false);
            for (int i = 0; i < ms.getRowCount(); i++)
            {
                int item_id = (int)ms.getIntegerValueAt(i, "id");
                this.reorderItemVerses(item_id);
            }
        }

        /// <summary>
        /// Assigns order_num 0..n-1 to the item's non-internal verses sorted by book, chapter,
        /// verse and id. Internal verses keep their stored numbers. Only rows whose number changes
        /// are written.
        /// </summary>
        public void reorderItemVerses(int item_id)
        {
            String sql = "SELECT id, order_num FROM item_verse" +
                    " WHERE item_id=" + item_id + " and is_internal = 0" +
                    " ORDER BY book, chapter, verse, id";
            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)1);
            MyDataStore ms = this.query(sql, typeV);
            int count = ms.getRowCount();
            for (int i = 0; i < count; ++i)
            {
                int id = (int)ms.getIntegerValueAt(i, 0);
                int order_num = (int)ms.getIntegerValueAt(i, 1);
                // Example: verses already numbered 1, 2 and 3 become 0, 1 and 2, so all three are
                // updated.
                if (i != order_num)
                {
                    {
                        sql = "UPDATE item_verse SET order_num=" + i + " WHERE id = " + id;
                        execSQL(sql);
                    }
                }
            }
            // Resets every cache, including the per-item verse maximum that this may have lowered.
            this.initCache();
        }

        /// <summary>
        /// Largest verse id across all items, or 0 when empty.
        /// </summary>
        public int getItemVerseMaxId()
        {
            if (cacheItemVerseMaxId == -1)
            {
                String sql = "SELECT max(id) FROM item_verse";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemVerseMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemVerseMaxId = 0;
                    else
                        cacheItemVerseMaxId = (int)id;
                }
            }
            return cacheItemVerseMaxId;
        }

        /// <summary>
        /// Hands out the next verse id and keeps it as the cached maximum.
        /// </summary>
        public int getItemVerseNextId()
        {
            int result = getItemVerseMaxId() + 1;
            cacheItemVerseMaxId = result;
            return cacheItemVerseMaxId;
        }

        /// <summary>
        /// Maximum verse order_num for one item, or 0 when it has none. The value is cached
        /// together with the item id it belongs to.
        /// </summary>
        public int getItemVerseMaxOrderNum(int item_id)
        {
            // Re-queries when the item differs from the cached one or nothing is cached yet.
            if (item_id != cacheItemVerseItem_id || cacheItemVerseOrderNum == -1)
            {
                String sql = "SELECT max(order_num) FROM item_verse" +
                        " WHERE item_id=" + item_id;
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheItemVerseOrderNum = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheItemVerseOrderNum = 0;
                    else
                        cacheItemVerseOrderNum = (int)id;
                }
                // Records the owner of the cached value, so a later call for another item does not
                // reuse it.
                cacheItemVerseItem_id = item_id;
            }
            return cacheItemVerseOrderNum;
        }

        /// <summary>
        /// All verses of the item; -1 disables every other filter.
        /// </summary>
        public MyDataStore getItemVerses(int item_id)
        {
            return getItemVerses(item_id, -1, -1, -1, -1);
        }

        public MyDataStore getItemVerses(int item_id, int id)
        {
            return getItemVerses(item_id, id, -1, -1, -1);
        }

        /// <summary>
        /// Verses of one item, ordered by order_num. A negative id, book, chapter or verse leaves
        /// that filter out.
        /// </summary>
        public MyDataStore getItemVerses(int item_id, int id, int book, int chapter, int verse)
        {
            String sql = "SELECT id, module_id, book, chapter, verse, verse_end, is_internal, modify_date, order_num, mod_up_id, mod_dev_id " +
                    " FROM item_verse " +
                    " WHERE item_id = " + item_id;
            if (id >= 0)
                sql = sql + " and id=" + id;
            if (book >= 0)
                sql = sql + " and book=" + book;
            if (chapter >= 0)
                sql = sql + " and chapter=" + chapter;
            if (verse >= 0)
                sql = sql + " and verse=" + verse;
            // Eleven type codes for the eleven selected columns.
            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1).addAgain((int?)1)

                    .addAgain((int?)5)
                    .addAgain((int?)1)
                    ;


            sql = sql + " ORDER BY order_num";
            return this.query(sql, typeV);
        }

        /// <summary>
        /// Counts all verses of the item, internal ones included.
        /// </summary>
        public int getItemVerseRowCount(int item_id)
        {
            String sql = "SELECT count(*) FROM item_verse WHERE item_id = " + item_id;
            MyVector typeV = new MyVector().addAgain((int?)1);
            int result = (int)this.query(sql, typeV).getIntegerValueAt(0, 0);
            return result;
        }

        /// <summary>
        /// Returns the id of the item's verse at exactly book2, chapter2, verse2, or -1. The loop
        /// compares the values again after the query, so a negative argument only matches rows that
        /// store that same negative value.
        /// </summary>
        public int getItemVerseId(int item_id, int book2, int chapter2, int verse2)
        {
            MyDataStore ms2 = this.getItemVerses(item_id, -1, book2, chapter2, verse2);
            for (int i = 0; i < ms2.getRowCount(); i++)
            {
                int id = (int)ms2.getIntegerValueAt(i, "id");
                int book = (int)ms2.getIntegerValueAt(i, "book");
                int chapter = (int)ms2.getIntegerValueAt(i, "chapter");
                int verse = (int)ms2.getIntegerValueAt(i, "verse");
                if (book == book2 && chapter == chapter2 && verse == verse2)
                    return id;
            }
            return -1;
        }

        /// <summary>
        /// Returns the item owning a verse id, or -1 when the verse does not exist.
        /// </summary>
        public int getItemVerseItemId(int id)
        {
            {
                String sql = "SELECT item_id FROM item_verse " +
                        " WHERE id=" + id;
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() != 0)
                {
                    var item_id = ms.getIntegerValueAt(0, 0);
                    if (item_id != null)
                    {
                        return (int)item_id;
                    }
                }
                return -1;
            }
        }

        /*
                           ########################################
                           # category
                           ########################################
                   --*/

        public void deleteProperty(int id, bool needSync)
        {
            // Deletes a category row only. Its item_property links are not touched here.
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'property', id FROM property WHERE id=" + id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM property WHERE id = " + id;
            execSQL(sql1);
        }

        /// <summary>
        /// Creates or updates a category and returns its id. New categories, or existing ones
        /// passed with order_num 0, are placed after the current last category.
        /// </summary>
        public int setProperty(int id, String name, int highlight_type1, String highlight_value1, int highlight_type2, String highlight_value2, int order_num)
        {
            int origId = id;
            if (id <= 0)
                id = getPropertyNextId();

            // An empty table gives max 0, so the first category gets order_num 1.
            if (order_num == 0 || origId <= 0)
            {
                order_num = this.getPropertyMaxOrderNum() + 1;
                cachePropertyOrderNum = order_num;
            }
            String modifyDate = getModifyDateStr();

            if (origId <= 0)
            {
                String sql;

                sql =
                        "INSERT INTO property (id, name, highlight_type1, highlight_value1, highlight_type2, highlight_value2, modify_date, order_num";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        quote(name) + "," +
                        highlight_type1 + "," +
                        quote(highlight_value1) + "," +
                        highlight_type2 + "," +
                        quote(highlight_value2) + "," +
                        quote(modifyDate) + "," +
                        order_num;

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
            }
            else
            {
                String sql;
                sql = "UPDATE property SET name=" + quote(name) + ", highlight_type1=" + highlight_type1 + ", highlight_value1=" + quote(highlight_value1) + ", highlight_type2=" + highlight_type2 + ", highlight_value2=" + quote(highlight_value2) + ", modify_date=" + quote(modifyDate);
                // On update, only a positive order_num replaces the stored one.
                if (order_num > 0)
                    sql = sql + ", order_num=" + order_num;

                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id = " + id;
                execSQL(sql);
            }
            return id;
        }

        /// <summary>
        /// A negative id returns every category, otherwise the single one. Either way the rows are
        /// sorted by name and carry ten columns.
        /// </summary>
        public MyDataStore getProperty(int id)
        {
            String sql = "SELECT id, name, highlight_type1, highlight_value1, highlight_type2, highlight_value2, modify_date, order_num, mod_up_id, mod_dev_id " +
                    " FROM property";
            // The WHERE clause is added before ORDER BY, so the final text stays valid SQL.
            if (id >= 0)
                sql = sql + "   WHERE id = " + id;
            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)3).addAgain((int?)1).addAgain((int?)3).addAgain((int?)1).addAgain((int?)3).addAgain((int?)3).addAgain((int?)1).addAgain((int?)5).addAgain((int?)1)

                    ;

            sql = sql + " ORDER BY name";
            return this.query(sql, typeV);
        }

        /// <summary>
        /// Largest category order_num, or 0 when empty. It is cached, and setProperty updates it
        /// when it appends.
        /// </summary>
        public int getPropertyMaxOrderNum()
        {
            if (cachePropertyOrderNum == -1)
            {
                String sql = "SELECT max(order_num) FROM property";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cachePropertyOrderNum = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cachePropertyOrderNum = 0;
                    else
                        cachePropertyOrderNum = (int)id;
                }
            }

            return cachePropertyOrderNum;
        }

        /// <summary>
        /// Largest category id, or 0 when empty, cached until initCache.
        /// </summary>
        public int getPropertyMaxId()
        {
            if (cachePropertyMaxId == -1)
            {
                String sql = "SELECT max(id) FROM property";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cachePropertyMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cachePropertyMaxId = 0;
                    else
                        cachePropertyMaxId = (int)id;
                }
            }
            return cachePropertyMaxId;
        }

        /// <summary>
        /// Returns max+1 and keeps it as the cached maximum.
        /// </summary>
        public int getPropertyNextId()
        {
            int result = getPropertyMaxId() + 1;
            cachePropertyMaxId = result;
            return cachePropertyMaxId;
        }

        /// <summary>
        /// Deletes a stored file by id, recording it for sync first when it has a nonzero
        /// mod_dev_id.
        /// </summary>
        public void deleteFile(int id, bool needSync)
        {
            if (needSync)
            {
                String sql = "INSERT OR REPLACE INTO sync_deleted (table_name, table_unique_code) " +
                        " SELECT 'file', id FROM file WHERE id=" + id + " and mod_dev_id<>0";
                execSQL(sql);
            }
            String sql1 = "DELETE FROM file WHERE id = " + id;
            execSQL(sql1);
        }

        /// <summary>
        /// Deletes every file whose reference text occurs in no item's content. This needs one LIKE
        /// scan of item_content per file.
        /// </summary>
        public void deleteUnusedFiles(bool needSync)
        {
            // Content is left out because only the ids are needed.
            MyDataStore ms_file = this.getFile(-1, "", false);
            for (int i1 = 0; i1 < ms_file.getRowCount(); i1++)
            {
                int file_id = (int)ms_file.getIntegerValueAt(i1, "id");

                String mok_str = "\"myfile://" + file_id + "\"";
                String sql = "SELECT count(*) FROM item_content WHERE data like '%" + mok_str + "%'";
                MyDataStore ms = query(sql, new MyVector().addAgain((int?)1));
                int count = 0;
                if (ms != null && ms.getRowCount() > 0)
                {
                    count = (int)ms.getIntegerValueAt(0, 0);
                }

                // No item refers to the file, so it is removed.
                if (count == 0)
                {
                    this.deleteFile(file_id, needSync);
                }
            }
        }

        /// <summary>
        /// Stores a file with its bytes and returns its id: id &lt;= 0 inserts with the next file
        /// id, otherwise the row is overwritten. The date is taken from the caller, not from the
        /// clock.
        /// </summary>
        public int setFile(int id, String name, Date modify_date, String type, byte[] content)
        {
            int origId = id;
            if (id <= 0)
                id = getFileNextId();

            String modifyDate = getModifyDateStr(modify_date);
            String bytestr;
            // Bytes are written as a hex BLOB literal built by MyUtilBase.toHex. Null content
            // stores SQL null.
            if (content == null)
                bytestr = "null";
            else
            {
                // "x'1234567890ABCDEF'";
                bytestr = "x'" + MyUtilBase.toHex(content) + "'";
            }
            // mod_up_id is reset to 0 on both insert and update, as in the other setters.
            if (origId <= 0)
            {
                String sql;

                sql =
                        "INSERT INTO file (id, name, modify_date, type, content";

                sql = sql + ", mod_up_id";

                sql = sql +
                        ") VALUES (" + id + ", " +
                        quote(name) + "," +
                        quote(modifyDate) + "," +
                        quote(type) + ", " +
                        bytestr;

                sql = sql + ", 0";

                sql = sql + ")";
                execSQL(sql);
            }
            else
            {
                String sql;
                sql = "UPDATE file SET name=" + quote(name) + ", modify_date=" + quote(modifyDate) + ", type=" + quote(type) + ", content= " + bytestr;
                sql = sql + ", mod_up_id=0";

                sql = sql + " WHERE id = " + id;
                execSQL(sql);
            }
            return id;
        }

        /// <summary>
        /// Lists files filtered by id (when &gt;= 0) and by exact name (when not empty), both
        /// combined with AND, ordered by name. The BLOB column is added only when withContent is
        /// true.
        /// </summary>
        public MyDataStore getFile(int id, String name, bool withContent)
        {
            String sql = "SELECT id, name, modify_date, type, mod_up_id, mod_dev_id";
            if (withContent)
                sql = sql + ", content";
            sql = sql + " FROM file";
            String wherestr = "";
            // wherestr starts empty so the AND joiner and the WHERE keyword are added only when a
            // filter exists.
            if (id >= 0)
                wherestr = wherestr + " id = " + id;
            if (!MyUtilBase.isEmpty(name))
            {
                if (!"".equals(wherestr))
                    wherestr = wherestr + " and";
                wherestr = wherestr + " name = " + quote(name);
            }
            if (!"".Equals(wherestr))
                sql = sql + " WHERE " + wherestr;

            MyVector typeV = new MyVector().addAgain((int?)1).addAgain((int?)3).addAgain((int?)3).addAgain((int?)3)

                    .addAgain((int?)5)
                    .addAgain((int?)1)
                    ;

            // The content type code is appended last, to match content being the last selected
            // column.
            if (withContent)
                typeV.add((int?)4);
            sql = sql + " ORDER BY name";
            return this.query(sql, typeV);
        }

        /// <summary>
        /// Largest file id, or 0 when empty, cached until initCache.
        /// </summary>
        public int getFileMaxId()
        {
            if (cacheFileMaxId == -1)
            {
                String sql = "SELECT max(id) FROM file";
                MyVector typeV = new MyVector().addAgain((int?)1);
                MyDataStore ms = this.query(sql, typeV);
                if (ms.getRowCount() == 0)
                    cacheFileMaxId = 0;
                else
                {
                    Integer id = ms.getIntegerValueAt(0, 0);
                    if (id == null)
                        cacheFileMaxId = 0;
                    else
                        cacheFileMaxId = (int)id;
                }
            }
            return cacheFileMaxId;
        }

        /// <summary>
        /// Returns max+1 and keeps it as the cached maximum file id.
        /// </summary>
        public int getFileNextId()
        {
            int result = getFileMaxId() + 1;
            cacheFileMaxId = result;
            return cacheFileMaxId;
        }

        /// <summary>
        /// Prepares the shared key array for this file id, then passes content to
        /// MyUtilBase.encrypt with offset 0 and length -1. Because the array is static, concurrent
        /// calls for different files share it.
        /// </summary>
        public void encryptFileContent(int file_id, byte[] content)
        {
            this.initFileContentPasswArray(file_id);
            MyUtilBase.encrypt(content, 0, -1, fileContentPasswArray, 0);
        }

        /// <summary>
        /// Creates the 15-entry static array on first use. On every call it then overwrites
        /// positions 1 and 5 with bits taken from file_id.
        /// </summary>
        public void initFileContentPasswArray(int file_id)
        {
            // Filled only once; later calls change just the two positions below.
            if (fileContentPasswArray == null)
            {
                fileContentPasswArray = new byte[15];
                int ind = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
                fileContentPasswArray[ind++] = 0;
            }
            // & binds more loosely than + and *, so the whole sum is used as a mask on file_id.
            // The masked value is then truncated to a byte.
            fileContentPasswArray[1] = (byte)(file_id & 1 * 64 + 1 * 16 + 1 * 8 + 1 * 2 + 1);
            fileContentPasswArray[5] = (byte)(file_id & 1 * 128 + 1 * 2);
        }
        //--------

        public void createDb(String dict_type, String module_name, MyHashMap<Object, Object> hashMap)
        {
            // Builds a fresh schema: it creates every table and index from getTableDefs, then
            // writes DICT_TYPE, MODULE_NAME, STRU_VERSION and any extra parameters. All of this
            // runs in one exclusive transaction that is rolled back and rethrown on failure.
            try
            {
                // Read before the transaction starts, so a subclass's definitions are included.
                MyVector table_defs = this.getTableDefs();
                this.beginTransaction();

                for (int i = 0; i < table_defs.size(); i++)
                {
                    MyVector createRuns = ((MyDbSQLTable)table_defs.get(i)).getCreateTableRuns();
                    for (int i1 = 0; i1 < createRuns.size(); i1++)
                    {
                        String createRun = (String)createRuns.get(i1);
                        this.execSQL(createRun);
                    }
                }

                // A null type or module name leaves that parameter unset.
                if (dict_type != null)
                    this.addDbParam("DICT_TYPE", dict_type);

                if (module_name != null)
                    this.addDbParam("MODULE_NAME", module_name);

                // STRU_VERSION is written here, so a later open sees the current version and
                // updateDb does nothing.
                this.initStruVersion();
                var version = this.getDefStruVersion();
                addDbParam("STRU_VERSION", version);

                // Keys and values are cast to String, so a non-string entry throws and rolls back
                // the whole creation.
                if (hashMap != null)
                {
                    foreach (var item in hashMap)
                    {
                        addDbParam((String)item.Key, (String)item.Value);
                    }
                }

                this.commitTransaction();
            }
            catch (Exception e)
            {
                // Undoes the tables created so far before the exception continues to the caller.
                this.rollbackTransaction();
                throw e;
            }
        }

        /// <summary>
        /// Checks sqlite_master for a table with this exact name. A missing row or a null count
        /// both mean false.
        /// </summary>
        public bool isTableExist(String name)
        {
            String sql = "SELECT count(*) FROM sqlite_master WHERE type='table' and name=" + quote(name);
            MyVector typeV = new MyVector().addAgain((int?)1);
            MyDataStore ms = this.query(sql, typeV);
            if (ms.getRowCount() == 0)
                return false;

            Integer result = ms.getIntegerValueAt(0, 0);
            if (result == null)
                result = 0;

            if (result == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the statements that bring one existing table in line with its definition. The
        /// list is empty when the column names, types, constraints and defaults all match position
        /// by position; any difference rebuilds the whole table through a temporary copy.
        /// </summary>
        public MyVector getUpdateTableRuns(MyDbSQLTable table)
        {
            MyVector result = new MyVector();

            // Reads the live column list into a second definition object so the two can be
            // compared column by column.
            MyDbSQLTable tableInDb = new MyDbSQLTable(table.tableName);
            tableInDb.fillTableNameFromDb(this);
            bool is_diff = false;
            // A different column count counts as a change without comparing further.
            if ((!is_diff)
                    && table.columnV.size() != tableInDb.columnV.size())
                is_diff = true;
            if (!is_diff)
            {
                for (int i = 0; i < table.columnV.size(); i++)
                {
                    // Each column entry holds name, type, constraint and default, at positions 0
                    // to 3 in the order given to addDef.
                    MyVector columnDefExp = (MyVector)table.columnV.get(i);
                    MyVector columnDef = (MyVector)tableInDb.columnV.get(i);
                    String columnExpName = (String)columnDefExp.get(0);
                    String columnName = (String)columnDef.get(0);
                    if (!(columnExpName.equalsIgnoreCase(columnName)))
                    {
                        is_diff = true;
                        break;
                    }
                    String typeExpName = (String)columnDefExp.get(1);
                    String typeName = (String)columnDef.get(1);
                    if (MyUtilBase.compare(typeExpName, typeName) != 0)
                    {
                        is_diff = true;
                        break;
                    }
                    String inExp = (String)columnDefExp.get(2);
                    String inC = (String)columnDef.get(2);
                    if (MyUtilBase.compare(inExp, inC) != 0)
                    {
                        is_diff = true;
                        break;
                    }
                    // For text types both defaults are normalised to quoted literals before
                    // comparing. Example: an expected null default and a stored empty default both
                    // become '', so they count as equal.
                    String defExp = (String)columnDefExp.get(3);
                    String defColumn = (String)columnDef.get(3);
                    if ("VARCHAR".equalsIgnoreCase(typeExpName)
                            || "TEXT".equalsIgnoreCase(typeExpName)
                            || "CHAR".equalsIgnoreCase(typeExpName)
                            || "LONGVARCHAR".equalsIgnoreCase(typeExpName))
                    {
                        if (defExp == null)
                            defExp = "";
                        if (!(defExp.StartsWith("'")))
                            defExp = quote(defExp);
                        if (defColumn == null)
                            defColumn = "";
                        if (!(defColumn.StartsWith("'")))
                            defColumn = quote(defColumn);
                    }
                    if (MyUtilBase.compare(defExp, defColumn) != 0)
                    {
                        is_diff = true;
                        break;
                    }
                }
            }
            // Rebuild plan: drop any leftover temporary table, create the new table under the
            // temporary name, fill NULLs in newly NOT NULL columns, copy data, drop the original,
            // rename the copy and recreate indexes.
            if (is_diff)
            {
                String origTableName = table.tableName;
                // Example: table item uses the temporary name Temp_item0.
                String renamedTableName = "Temp_" + table.tableName + "0";
                // A copy left by an earlier interrupted rebuild would make the CREATE fail, so it
                // is dropped first. The name is swapped only while the DROP text is generated.
                if (this.isTableExist(renamedTableName))
                {
                    table.tableName = renamedTableName;
                    result.add(table.getDropTable());
                    table.tableName = origTableName;
                }
                // getCreateTable uses tableName, so the name is swapped in and restored right
                // away. Later statements rely on the original name being back.
                table.tableName = (renamedTableName);
                result.add(table.getCreateTable());
                table.tableName = (origTableName);

                // Walks the live columns and, for each one still in the definition, decides
                // whether its NULLs must be filled before copying.
                for (int i = 0; i < tableInDb.columnV.size(); i++)
                {
                    MyVector columnDef = (MyVector)tableInDb.columnV.get(i);
                    String columnName = (String)columnDef.get(0);
                    MyVector columnDefExp = null;
                    for (int i1 = 0; i1 < table.columnV.size(); i1++)
                    {
                        MyVector columnDef_loc = (MyVector)table.columnV.get(i1);
                        String columnName_loc = (String)columnDef_loc.get(0);
                        if (columnName.equalsIgnoreCase(columnName_loc))
                        {
                            columnDefExp = columnDef_loc;
                            break;
                        }
                    }
                    // Columns no longer in the definition are skipped; they are not copied either.
                    if (columnDefExp != null)
                    {
                        String typeExpName = (String)columnDefExp.get(1);

                        String typeNameExp = (String)columnDefExp.get(2);
                        String typeName = (String)columnDef.get(2);

                        // not null új mező update-el tölteni
                        {
                            String defExp = (String)columnDefExp.get(3);

                            // Only columns that had no constraint in the database and must now be
                            // NOT NULL are filled, because a NULL there would make the copy into
                            // the new table fail.
                            if (MyUtilBase.isEmpty(typeName)
                                  && "NOT NULL".equalsIgnoreCase(typeNameExp))
                            {
                                if ("VARCHAR".equalsIgnoreCase(typeExpName)
                                        || "TEXT".equalsIgnoreCase(typeExpName)
                                        || "CHAR".equalsIgnoreCase(typeExpName)
                                        || "LONGVARCHAR".equalsIgnoreCase(typeExpName))
                                {
                                    if (defExp == null)
                                        defExp = "";
                                    if (!(defExp.StartsWith("'")))
                                        defExp = quote(defExp);
                                }
                                // The UPDATE runs on the original table before the
                                // INSERT...SELECT, so the copied rows already carry the default. A
                                // column without a default gets no UPDATE.
                                if (!MyUtilBase.isEmpty(defExp))
                                    result.add("UPDATE " + table.tableName + " SET " + columnName
                                                    + " = " + defExp
                                                    + " WHERE " + columnName + " IS NULL");
                            }
                        }
                    }
                }
                // The copy uses the column list getColumnNames builds from the live table. If that
                // list is empty, no data is copied.
                String columnNames = table.getColumnNames(tableInDb);
                if (!MyUtilBase.isEmpty(columnNames))
                    result.add("INSERT INTO " + renamedTableName + "(" + columnNames
                                    + ")  SELECT " + columnNames
                                    + " FROM " + origTableName);
                // Dropping the original also drops its indexes in SQLite, so the names are free to
                // be recreated after the rename.
                result.add(table.getDropTable());
                // After the rename, the new table takes the original name.
                result.add("ALTER TABLE " + renamedTableName + " RENAME TO " + origTableName);
                // Indexes are created last, on the renamed table, from the definition's index
                // list.
                for (int i = 0; i < table.indexV.size(); i++)
                {
                    result.add(table.getCreateIndex(i));
                }
            }
            return result;
        }

        /// <summary>
        /// Runs on every open of an existing file. A missing dbparameter table or a stored version
        /// different from getDefStruVersion triggers creating missing tables and rebuilding changed
        /// ones. Otherwise nothing is executed.
        /// </summary>
        public virtual void updateDb()
        {
            bool isChangeDb = false;
            // Without dbparameter the version cannot be read, so the schema is treated as out of
            // date.
            if (!this.isTableExist("dbparameter"))
                isChangeDb = true;
            if (!isChangeDb)
            {
                var version = this.getStruVersion();
                // Compared as strings, so any difference, not only a higher number, triggers the
                // update.
                if (!this.getDefStruVersion().Equals(version))
                    isChangeDb = true;
            }
            if (isChangeDb)
            {
                try
                {
                    // All table changes and the version write share one transaction, so a failure
                    // leaves the old schema and version in place.
                    MyVector table_defs = this.getTableDefs();
                    this.beginTransaction();

                    for (int i = 0; i < table_defs.size(); i++)
                    {
                        MyDbSQLTable tabledefexp = (MyDbSQLTable)table_defs.get(i);

                        // Missing tables are created outright; existing ones go through
                        // getUpdateTableRuns, which may return no statements.
                        if (!this.isTableExist(tabledefexp.tableName))
                        {
                            MyVector createRuns = tabledefexp.getCreateTableRuns();
                            for (int i1 = 0; i1 < createRuns.size(); i1++)
                            {
                                String createRun = (String)createRuns.get(i1);
                                this.execSQL(createRun);
                            }
                        }
                        else
                        {
                            MyVector updateTableRuns = this.getUpdateTableRuns(tabledefexp);
                            for (int i1 = 0; i1 < updateTableRuns.size(); i1++)
                            {
                                String updateTableRun = (String)updateTableRuns.get(i1);
                                this.execSQL(updateTableRun);
                            }
                        }
                    }

                    // The new version is written only after every table succeeded, so a failed run
                    // is retried on the next open.
                    initStruVersion();
                    var version = this.getDefStruVersion();
                    addDbParam("STRU_VERSION", version);

                    this.commitTransaction();
                }
                catch (Exception e)
                {
                    // Rolls back partial rebuilds, including half-copied temporary tables, and
                    // rethrows to the constructor.
                    this.rollbackTransaction();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Current time formatted as the text stored in every modify_date column.
        /// </summary>
        public static String getModifyDateStr()
        {
            return getModifyDateStr(MyUtilBase.getTodayNow());
        }

        /// <summary>
        /// Uses the installation's date-time format, so stored dates follow that setting.
        /// </summary>
        public static String getModifyDateStr(Date date)
        {
            return date.ToString(MyUtilBase.getInstallDateTimeFormatter());
        }

        /// <summary>
        /// Parses with Convert.ToDateTime, which uses the current culture. Text written in another
        /// format may fail to parse.
        /// </summary>
        public static Date getModifyDate(String dateStr)
        {
            Date d = (Date)Convert.ToDateTime(dateStr);
            return d;
        }

        /// <summary>
        /// Gives callers direct access to the shared connection, which bypasses lastSQL tracking
        /// and the lock.
        /// </summary>
        public MyCon getMyCon()
        {
            return myCon;
        }

        /// <summary>
        /// Name/value parameters, including STRU_VERSION, DICT_TYPE and MODULE_NAME.
        /// </summary>
        public static MyDbSQLTable getDbparameterTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("dbparameter");
            table_def.addDef("name", "VARCHAR", "NOT NULL");
            table_def.addDef("value", "VARCHAR");
            // The unique index on name is what lets addDbParam overwrite values with INSERT OR
            // REPLACE.
            table_def.addIndex("UNIQUE INDEX", "IX_parameter_1", new MyVector().addAgain("name"));
            return table_def;
        }

        /// <summary>
        /// Stored files with a BLOB content column.
        /// </summary>
        public static MyDbSQLTable getFileTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("file");
            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("name", "VARCHAR");
            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("type", "VARCHAR");
            table_def.addDef("content", "BLOB");

            // The two mod columns, present in most data tables, are NOT NULL with default 0, so
            // rows inserted without them still satisfy the constraint.
            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            // id is kept unique by this index; the table has no primary key of its own.
            table_def.addIndex("UNIQUE INDEX", "IX_file_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_file_2", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// Items; order_num holds the position used by the index conversion and reorder methods.
        /// </summary>
        public static MyDbSQLTable getItemTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("item");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("name", "TEXT");
            table_def.addDef("order_num", "INTEGER");
            table_def.addDef("modify_date", "VARCHAR");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            table_def.addIndex("UNIQUE INDEX", "IX_item_1", new MyVector().addAgain("id"));
            // Indexed because convertItemIndexToId and the ordered listing filter or sort on
            // order_num.
            table_def.addIndex("INDEX", "IX_item_2", new MyVector().addAgain("order_num"));
            table_def.addIndex("INDEX", "IX_item_3", new MyVector().addAgain("mod_up_id"));

            return table_def;
        }

        /// <summary>
        /// One content row per item, enforced by the unique index on item_id.
        /// </summary>
        public static MyDbSQLTable getItemContentTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("item_content");

            table_def.addDef("item_id", "INTEGER", "NOT NULL");
            table_def.addDef("data", "TEXT");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            // This uniqueness makes setItemContent's INSERT OR REPLACE overwrite earlier content.
            table_def.addIndex("UNIQUE INDEX", "IX_item_content_1", new MyVector().addAgain("item_id"));
            table_def.addIndex("INDEX", "IX_item_content_2", new MyVector().addAgain("mod_up_id"));

            return table_def;
        }

        /// <summary>
        /// Highlight ranges, with positions pos to pos_end, attached to an item or to a module
        /// item.
        /// </summary>
        public static MyDbSQLTable getItemHighlightTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("item_highlight");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("item_id", "INTEGER");      // - module_id + module_item_id alapjan meghivjuk es adunk visszat a item-id-t
            table_def.addDef("module_id", "INTEGER");      // - module_id + module_item_id alapjan meghivjuk es adunk visszat a item-id-t
            table_def.addDef("module_item_id", "INTEGER");      // - module_id + module_item_id alapjan meghivjuk es adunk visszat a item-id-t
            table_def.addDef("pos", "INTEGER");
            table_def.addDef("pos_end", "INTEGER");
            table_def.addDef("highlight_type", "INTEGER");
            table_def.addDef("highlight_value", "TEXT");
            table_def.addDef("modify_date", "VARCHAR");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            table_def.addIndex("UNIQUE INDEX", "IX_highlight_1", new MyVector().addAgain("id"));
            // Composite index supporting lookups by module_id plus module_item_id.
            table_def.addIndex("INDEX", "IX_highlight_2", new MyVector().addAgain("module_id").addAgain("module_item_id"));
            table_def.addIndex("INDEX", "IX_highlight_3", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// Links between items and categories from the property table.
        /// </summary>
        public static MyDbSQLTable getItemPropertyTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("item_property");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("item_id", "INTEGER");
            table_def.addDef("property_id", "INTEGER");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            table_def.addIndex("UNIQUE INDEX", "IX_item_property_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_item_property_2", new MyVector().addAgain("item_id"));
            table_def.addIndex("INDEX", "IX_item_property_3", new MyVector().addAgain("mod_up_id"));

            return table_def;
        }

        /// <summary>
        /// Verse references of items; is_internal separates verses left out of reorderItemVerses.
        /// </summary>
        public static MyDbSQLTable getItemVerseTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("item_verse");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("item_id", "INTEGER");
            table_def.addDef("module_id", "INTEGER");       // null, ha nem Bible a module
            table_def.addDef("book", "INTEGER");
            table_def.addDef("chapter", "INTEGER");
            table_def.addDef("verse", "INTEGER");
            table_def.addDef("verse_end", "INTEGER");
            table_def.addDef("is_internal", "INTEGER");
            table_def.addDef("modify_date", "VARCHAR");

            // Position within one item. Only non-internal verses are renumbered.
            table_def.addDef("order_num", "INTEGER");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            // Unique id index plus indexes for lookups by item, by reference, by module and by
            // mod_up_id.
            table_def.addIndex("UNIQUE INDEX", "IX_item_verse_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_item_verse_2", new MyVector().addAgain("item_id"));
            table_def.addIndex("INDEX", "IX_item_verse_3", new MyVector().addAgain("book").addAgain("chapter").addAgain("verse"));
            table_def.addIndex("INDEX", "IX_item_verse_4", new MyVector().addAgain("module_id"));
            table_def.addIndex("INDEX", "IX_item_verse_5", new MyVector().addAgain("mod_up_id"));

            return table_def;
        }

        /// <summary>
        /// Commentary anchor per item. verse_end and word exist in the schema but are not written
        /// by setCommentary.
        /// </summary>
        public static MyDbSQLTable getCommentaryTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("commentary");

            table_def.addDef("item_id", "INTEGER");
            table_def.addDef("book", "INTEGER");
            table_def.addDef("chapter", "INTEGER");
            table_def.addDef("verse", "INTEGER");
            table_def.addDef("verse_end", "INTEGER");
            table_def.addDef("word", "INTEGER");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            // The unique index on item_id is what makes setCommentary replace rather than
            // duplicate.
            table_def.addIndex("UNIQUE INDEX", "IX_commentary_1", new MyVector().addAgain("item_id"));
            table_def.addIndex("INDEX", "IX_commentary_2", new MyVector().addAgain("book").addAgain("chapter").addAgain("verse"));
            table_def.addIndex("INDEX", "IX_commentary_3", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// Module type names mapped to numeric ids by getModuleId.
        /// </summary>
        public static MyDbSQLTable getModuleTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("module");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("module_type", "TEXT");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            table_def.addIndex("UNIQUE INDEX", "IX_highlight_module_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_highlight_module_2", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// Categories with two highlight type/value pairs, a display order and a name index used by
        /// getProperty's sort.
        /// </summary>
        public static MyDbSQLTable getPropertyTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("property");

            table_def.addDef("id", "INTEGER", "NOT NULL");
            table_def.addDef("name", "VARCHAR");
            table_def.addDef("highlight_type1", "INTEGER");
            table_def.addDef("highlight_value1", "TEXT");
            table_def.addDef("highlight_type2", "INTEGER");
            table_def.addDef("highlight_value2", "TEXT");

            // Part of the schema, but not read or written by the property methods here.
            table_def.addDef("internal_category_type", "INTEGER");

            table_def.addDef("modify_date", "VARCHAR");
            table_def.addDef("order_num", "INTEGER");

            table_def.addDef("mod_up_id", "INTEGER", "NOT NULL", "0");
            table_def.addDef("mod_dev_id", "INTEGER", "NOT NULL", "0");

            table_def.addIndex("UNIQUE INDEX", "IX_category_1", new MyVector().addAgain("id"));
            table_def.addIndex("INDEX", "IX_category_2", new MyVector().addAgain("name"));
            table_def.addIndex("INDEX", "IX_category_3", new MyVector().addAgain("mod_up_id"));
            return table_def;
        }

        /// <summary>
        /// Records of deleted rows as table name plus key, written by every delete method when
        /// needSync is true.
        /// </summary>
        public static MyDbSQLTable getSyncDeletedTable()
        {
            MyDbSQLTable table_def = new MyDbSQLTable("sync_deleted");

            table_def.addDef("table_name", "VARCHAR", "NOT NULL");
            table_def.addDef("table_unique_code", "VARCHAR", "NOT NULL"); // nem kell UNIQUE, mert torles utan id sorszam megint felparosodhat

            // The pair is unique, so INSERT OR REPLACE keeps one record when the same row is
            // deleted twice.
            table_def.addIndex("UNIQUE INDEX", "IX_sync_deleted_1", new MyVector().addAgain("table_name").addAgain("table_unique_code"));
            return table_def;
        }

        /// <summary>
        /// Full schema, used by createDb and updateDb. A subclass that overrides it to add tables
        /// gets those tables created and migrated too.
        /// </summary>
        public virtual MyVector getTableDefs()
        {
            MyVector result = new MyVector();

            result.add(getDbparameterTable());
            result.add(getFileTable());
            result.add(getItemTable());
            result.add(getItemContentTable());
            result.add(getItemHighlightTable());
            result.add(getItemPropertyTable());
            result.add(getItemVerseTable());
            result.add(getCommentaryTable());
            result.add(getModuleTable());
            result.add(getPropertyTable());
            result.add(getSyncDeletedTable());
            return result;
        }

        /// <summary>
        /// Stored as STRU_VERSION. Changing the returned string makes the next open of an existing
        /// file run the table comparison in updateDb.
        /// </summary>
        public virtual String getDefStruVersion()
        {
            return "1.2";
        }
    }
}
