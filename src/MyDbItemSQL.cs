/*
 * Represents one item row and reads its name and description lazily through a MyDbSQL connection,
 * caching each value after the first lookup. The two-argument setItem_id must be called before
 * getName or getDbItemDescription, because it supplies the connection those queries use and clears
 * the caches. The one-argument setter changes only the id and keeps any cached values.
 */
using System.Data.SQLite;

namespace TormeNia.Main
{
    // "item".id
    public class MyDbItemSQL : MyDbItem
    {
        private int item_id;
        private MyDbSQL myDbSQL;
        private string cacheCode;
        private string cacheName;
        private string cacheDescription;

        public MyDbItemSQL()
        {
        }

        public override int getItem_id()
        {
            return item_id;
        }

        public void setItem_id(int item_id)
        {
            this.item_id = item_id;
        }

        /// <summary>
        /// Resetting the caches to null here makes the next getter call query again for the new id.
        /// </summary>
        public override void setItem_id(MyDb db, int item_id)
        {
            this.myDbSQL = (MyDbSQL)db;
            this.item_id = item_id;
            cacheCode = null;
            cacheName = null;
            cacheDescription = null;
        }

        /// <summary>
        /// The cache only ever holds null or "", so this always returns an empty string without
        /// querying.
        /// </summary>
        public override object getCode()
        {
            if (null != cacheCode)
            {
                return cacheCode;
            }
            if (null == cacheCode)
            {
                cacheCode = "";
            }
            return cacheCode;
        }

        public override string getName()
        {
            if (null != cacheName)
            {
                return cacheName;
            }
            // Takes the first column of the first row. If there is no row or the value is null, ""
            // is cached, so the lookup is not repeated until the caches are reset.
            string commandText = "SELECT name FROM item WHERE id=" + item_id;
            MyVector parameters = new MyVector().addAgain(3);
            MyDataStore res = myDbSQL.query(commandText, parameters);
            if (0 < res.getRowCount())
            {
                cacheName = res.getStringValueAt(0, 0);
            }
            if (null == cacheName)
            {
                cacheName = "";
            }
            return cacheName;
        }

        public override string getDbItemDescription()
        {
            if (null != cacheDescription)
            {
                return cacheDescription;
            }
            // Works like getName but reads item_content by item_id. The cached text feeds the
            // truncating overload below.
            string commandText = "SELECT data FROM item_content WHERE item_id=" + item_id;
            MyVector parameters = new MyVector().addAgain(3);
            MyDataStore res = myDbSQL.query(commandText, parameters);
            if (0 < res.getRowCount())
            {
                cacheDescription = res.getStringValueAt(0, 0);
            }
            if (null == cacheDescription)
            {
                cacheDescription = "";
            }
            return cacheDescription;
        }

        public override string getDbItemDescription(int onlyFirstN)
        {
            string dbItemDescription = getDbItemDescription();
            // A zero or negative onlyFirstN returns the full text. For 5, the first five
            // characters pass through both cut helpers and then get "...", even when the text was
            // shorter.
            if (0 < onlyFirstN)
            {
                dbItemDescription = MyUtilBase.left(dbItemDescription, onlyFirstN);
                dbItemDescription = MyDbFile.cutOpenedHtml(dbItemDescription);
                dbItemDescription = MyDbFile.cutLineEnds(dbItemDescription);
                dbItemDescription += "...";
            }
            return dbItemDescription;
        }

        /// <summary>
        /// Both etymology getters always return null for SQL-backed items.
        /// </summary>
        public override string getEtymologyFrom()
        {
            return null;
        }

        public override string getEtymologyTo()
        {
            return null;
        }
    }
}
