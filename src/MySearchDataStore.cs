/*
 * Holds search results as a four-column table of module code, row index, word code and example
 * flag, and turns a result row back into a word object. makeRow builds value vectors in the same
 * column order the constructor registers. getWordData reads those positions back and opens the
 * word through its module's database.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DataColumn = System.Data.DataColumn;
using DataRow = System.Data.DataRow;
using DataRowState = System.Data.DataRowState;
using DataSet = System.Data.DataSet;
using DataTable = System.Data.DataTable;

namespace TormeNia.Main {
    using Type = System.Type;

    public class MySearchDataStore : MyDataStore {
        /// <summary>
        /// Column positions. They must match the order of the addColumn calls in the constructor
        /// and the Add calls in makeRow.
        /// </summary>
        public static int nMODULECODE = 0;
        public static int nINDEX = 1;
        public static int nWORD_CODE = 2;
        public static int nIS_EXAMPLE = 3;

        public MySearchDataStore()
            : base() {
            this.addColumn("MODULECODE", "MODULECODE", Type.GetType("System.String"));
            this.addColumn("INDEX", "INDEX", Type.GetType("System.Int32"));
            this.addColumn("WORD_CODE", "WORD_CODE", Type.GetType("System.String"));
            this.addColumn("IS_EXAMPLE", "IS_EXAMPLE", Type.GetType("System.String"));
        }

        /// <summary>
        /// The vector gets exactly four values, one per column, in column order. Passing it to
        /// addRow appends one row.
        /// </summary>
        public static MyVector makeRow(string modulecode, Integer index, string word_code, Boolean is_example) {
            MyVector vector = new MyVector(4);
            vector.Add(modulecode);
            vector.Add(index);
            vector.Add(word_code);
            vector.Add(is_example);
            return vector;
        }

        public int addRow(string modulecode, Integer index, string word_code, Boolean is_example) {
            MyVector row = MySearchDataStore.makeRow(modulecode, index, word_code, is_example);
            return this.addRow(row);
        }

        /// <summary>
        /// The word is identified by module code plus INDEX. WORD_CODE may be null, because the
        /// search thread stores null there.
        /// </summary>
        public MyWordData getWordData(int row) {
            string word_code = this.getStringValueAt(row, MySearchDataStore.nWORD_CODE);
            string modulecode = this.getStringValueAt(row, MySearchDataStore.nMODULECODE);
            int index = (int)this.getIntegerValueAt(row, MySearchDataStore.nINDEX);
            MyWordLearningDbFile db = MyDbUtil.getWordDb(modulecode);
            MyWordData wordData = new MyWordData(word_code, db, index, false);
            return wordData;
        }
    }
}
