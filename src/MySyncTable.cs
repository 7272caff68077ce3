
/*
 * Describes one local table for synchronisation: its database, short remote name, columns, column
 * types, unique-index columns and the defaults to use for non-nullable columns. Optional filters
 * limit what is counted, inserted or deleted locally.
 */
namespace TormeNia.Main
{
    public class MySyncTable
    {
        public bool canDeleteInLocal = true;
        public bool canInsertIntoLocal = true;
        public MyDbSQL db;
        public string short_table_name;
        public string table;
        public MyVector uniqueColumnV;
        public MyVector columnV;
        public MyVector typeV;
        /// <summary>
        /// Same length and order as columnV; holds null for nullable columns and a default for the
        /// others.
        /// </summary>
        public MyVector columnNotNullableDefaultValueV;
        // mivel kötött a szerveren a része
        public string plusWhere;

        // csak akkor törli a kapott remote rekordot, ezt tartalmazza, pl.: google_translate, vagy auto_translate
        // csak akkor inzertálja, ha ezt tartalmazza
        public string localDeleteMustContains;
        public string localInsertMustContains;
        public bool needNewID;

        /// <summary>
        /// Reads the column layout from dbTable in index order, so columnV, typeV and
        /// columnNotNullableDefaultValueV always line up.
        /// </summary>
        public MySyncTable (MyDbSQL db, string short_table_name, MyDbSQLTable dbTable)
        {
            this.db = db;
            this.short_table_name = short_table_name;
            this.table = dbTable.tableName;

            this.uniqueColumnV = new MyVector();
            this.columnV = new MyVector();
            this.typeV = new MyVector();
            this.columnNotNullableDefaultValueV = new MyVector();

            for (int i = 0; i < dbTable.getColumnCount(); i++)
            {
                string columnName = dbTable.getColumnName(i);
                this.columnV.add(columnName);
                this.typeV.add(dbTable.getColumnDSType(i));
                if (dbTable.isColumnPartOfUniqueIndex(columnName))
                {
                    this.uniqueColumnV.add(columnName);
                }
                string dftValue = null;
                if (!dbTable.isColumnNullable(i))
                {
                    string colType = dbTable.getColumnType(i);
                    dftValue = dbTable.getColumnDefaultValue(i);
                    // For non-nullable text columns, a missing default becomes an empty string,
                    // and a default not already starting with a single quote is quoted with
                    // db.quote, so it can be used directly as a literal. A default of 'x' is kept
                    // as it is. Other non-nullable types keep their raw default, which may be
                    // null.
                    if (
                        "VARCHAR".equalsIgnoreCase(colType)
                        || "TEXT".equalsIgnoreCase(colType)
                        || "CHAR".equalsIgnoreCase(colType)
                        || "LONGVARCHAR".equalsIgnoreCase(colType)
                        )
                    {
                        if (dftValue == null)
                        {
                            dftValue = "";
                        }
                        if (!dftValue.startsWith ("'")) {
                            dftValue = db.quote(dftValue);
                        }
                    }
                }

                this.columnNotNullableDefaultValueV.add(dftValue);
            }
        }

        /// <summary>
        /// Removes only the first match. columnNotNullableDefaultValueV is shifted as well, so after
        /// a removal its indexes still line up with columnV.
        /// </summary>
        public void removeColumn(string columnName)
        {
            for (int i = 0; i < this.columnV.size(); i++)
            {
                // Matches column names case-insensitively.
                if (MyUtilBase.equalsIgnoreCase((string)this.columnV.get(i), columnName))
                {
                    this.columnV.removeAt(i);
                    this.typeV.removeAt(i);
                    this.columnNotNullableDefaultValueV.removeAt(i);
                    return;
                }
            }
        }

    }
}
