using System;

namespace TormeNia.Main
{
    /// <summary>
    /// The layout of one SQLite table: its columns and indexes, the SQL that creates them, and the
    /// per-column details the sync code reads.
    /// </summary>
    public class MyDbSQLTable
    {
        public String tableName;
        /// <summary>
        /// One MyVector per column: [0] name, [1] SQL type, [2] "NOT NULL" or "", [3] default or null.
        /// </summary>
        public MyVector columnV = new MyVector();
        /// <summary>
        /// One MyVector per index: [0] "UNIQUE INDEX" or "INDEX", [1] index name, [2] MyVector of columns.
        /// </summary>
        public MyVector indexV = new MyVector();

        public MyDbSQLTable(String tableName)
        {
            this.tableName = tableName;
        }

        public void addDef(String name, String type)
        {
            addDef(name, type, "", null);
        }

        public void addDef(String name, String type, String nullability)
        {
            addDef(name, type, nullability, null);
        }

        public void addDef(String name, String type, String nullability, String defaultValue)
        {
            // A null nullability is stored as "", so slot 2 always holds a string. A null default
            // stays null, which getCreateTable reads as no DEFAULT clause.
            columnV.add(new MyVector().addAgain(name).addAgain(type).addAgain(nullability ?? "").addAgain(defaultValue));
        }

        public void addIndex(String indexType, String indexName, MyVector columns)
        {
            indexV.add(new MyVector().addAgain(indexType).addAgain(indexName).addAgain(columns));
        }

        /// <summary>
        /// Reads the columns of tableName as the file holds them, in the same form addDef stores.
        /// </summary>
        public void fillTableNameFromDb(MyDbSQL db)
        {
            // Replaces the whole column list, so columns added earlier with addDef are dropped;
            // indexV is left unchanged.
            columnV = new MyVector();
            // The table name goes in as a bound parameter, and ORDER BY cid keeps the columns in
            // their declared order. notnull is quoted because NOTNULL is an SQLite keyword.
            String sql = "SELECT name, type, \"notnull\", dflt_value FROM pragma_table_info(?) ORDER BY cid";
            // One type code per selected column, in select order; each must agree with the getter
            // the loop uses for that column.
            MyVector typeV = new MyVector().addAgain(3).addAgain(3).addAgain(1).addAgain(3);
            MyDataStore ds = db.query(sql, typeV, new MyVector().addAgain(tableName));
            for (int i = 0; i < ds.getRowCount(); i++)
            {
                // Any nonzero notnull becomes "NOT NULL" and zero becomes "", the same two forms
                // addDef callers pass.
                String nullability = (int)ds.getIntegerValueAt(i, 2) != 0 ? "NOT NULL" : "";
                addDef(ds.getStringValueAt(i, 0), ds.getStringValueAt(i, 1), nullability, ds.getStringValueAt(i, 3));
            }
        }

        /// <summary>
        /// The columns of this table that other also has, comma-separated, in this table's order.
        /// </summary>
        public String getColumnNames(MyDbSQLTable other)
        {
            String result = "";
            for (int i = 0; i < getColumnCount(); i++)
            {
                String name = getColumnName(i);
                for (int j = 0; j < other.getColumnCount(); j++)
                {
                    // Names match case-insensitively, and the spelling written is this table's.
                    // Example: this (id, Word, note) and other (WORD, id) give "id, Word".
                    if (name.equalsIgnoreCase(other.getColumnName(j)))
                    {
                        if (result.Length != 0)
                            result = result + ", ";
                        result = result + name;
                        // Stops after the first match, so a name is written once even if other
                        // holds it twice in different case.
                        break;
                    }
                }
            }
            return result;
        }

        public String getCreateTable()
        {
            // Example: addDef("id", "INTEGER", "NOT NULL") and addDef("cnt", "INTEGER", "", "0")
            // on table t give "CREATE TABLE t (id INTEGER NOT NULL, cnt INTEGER DEFAULT 0)".
            String sql = "CREATE TABLE " + tableName + " (";
            for (int i = 0; i < getColumnCount(); i++)
            {
                if (i != 0)
                    sql = sql + ", ";
                sql = sql + getColumnName(i) + " " + getColumnType(i);
                // Only "NOT NULL", in any case, adds the constraint; any other nullability text is
                // left out.
                if (!isColumnNullable(i))
                    sql = sql + " NOT NULL";
                if (getColumnDefaultValue(i) != null)
                    sql = sql + " DEFAULT " + getColumnDefaultValue(i);
            }
            return sql + ")";
        }

        public String getDropTable()
        {
            return "DROP TABLE " + tableName;
        }

        public String getCreateIndex(int i)
        {
            MyVector indexDef = (MyVector)indexV.get(i);
            MyVector columns = (MyVector)indexDef.get(2);
            // Example: ["UNIQUE INDEX", "ix_word", [word, lang]] on table t gives "CREATE UNIQUE
            // INDEX ix_word ON t (word, lang)".
            String sql = "CREATE " + indexDef.get(0) + " " + indexDef.get(1) + " ON " + tableName + " (";
            for (int j = 0; j < columns.size(); j++)
            {
                if (j != 0)
                    sql = sql + ", ";
                sql = sql + columns.get(j);
            }
            return sql + ")";
        }

        public MyVector getCreateTableRuns()
        {
            MyVector result = new MyVector();
            // The table statement comes first because each index statement refers to the table.
            result.add(getCreateTable());
            for (int i = 0; i < indexV.size(); i++)
                result.add(getCreateIndex(i));
            return result;
        }

        public int getColumnCount()
        {
            return columnV.size();
        }

        public String getColumnName(int i)
        {
            return (String)((MyVector)columnV.get(i)).get(0);
        }

        public String getColumnType(int i)
        {
            return (String)((MyVector)columnV.get(i)).get(1);
        }

        /// <summary>
        /// The MyDataStore type code a query should read the column with.
        /// </summary>
        public int getColumnDSType(int i)
        {
            // Upper-casing first lets "integer" and "Int" match. Every INT-prefixed type reads as
            // integer, the three float names only on an exact match, and anything else, such as
            // VARCHAR(20) or DOUBLE PRECISION, falls back to string.
            String type = getColumnType(i).ToUpper();
            if (type.StartsWith("INT"))
                return MyDataStore.ANDROID_FIELD_TYPE_INTEGER;
            if (type.Equals("FLOAT") || type.Equals("REAL") || type.Equals("DOUBLE"))
                return MyDataStore.ANDROID_FIELD_TYPE_FLOAT;
            if (type.Equals("BLOB"))
                return MyDataStore.ANDROID_FIELD_TYPE_BLOB;
            return MyDataStore.ANDROID_FIELD_TYPE_STRING;
        }

        public String getColumnDefaultValue(int i)
        {
            return (String)((MyVector)columnV.get(i)).get(3);
        }

        public bool isColumnNullable(int i)
        {
            // A column is nullable unless slot 2 holds "NOT NULL" in some case.
            return !"NOT NULL".equalsIgnoreCase((String)((MyVector)columnV.get(i)).get(2));
        }

        public bool isColumnPartOfUniqueIndex(String columnName)
        {
            for (int i = 0; i < indexV.size(); i++)
            {
                MyVector indexDef = (MyVector)indexV.get(i);
                // Plain indexes are skipped; only a unique index makes a column count, and its
                // column names compare case-insensitively.
                if (!"UNIQUE INDEX".equalsIgnoreCase((String)indexDef.get(0)))
                    continue;
                MyVector columns = (MyVector)indexDef.get(2);
                for (int j = 0; j < columns.size(); j++)
                {
                    if (columnName.equalsIgnoreCase((String)columns.get(j)))
                        return true;
                }
            }
            return false;
        }
    }
}
