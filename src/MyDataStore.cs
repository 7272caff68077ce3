/*
 * Loads the result of a SQLite query into column metadata and row vectors held in memory,
 * optionally handing later rows to a file store. The four-argument constructor calls getRSInfo to
 * build one vector per column attribute, then getRSData to read the rows, then setColumnCount.
 * Each column gets an integer type code, taken from the reader's field type or from the caller's
 * typeV. That code decides how getObjectFromRS converts every cell. myFinalize releases the
 * vectors and any file store unless the instance is marked for shared use.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using System.IO.Compression;

using System.Windows.Forms;
using System.Security.Cryptography;



using System.Windows;


using System.Windows.Controls;

using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Data.SQLite;

namespace TormeNia.Main
{
    /// <summary>
    /// MyDataStore
    /// </summary>
    public class MyDataStore : MyDataStoreBase
    {

        /// <summary>
        /// Connection passed to getOneRowFromRS for every row; the constructor sets it before any
        /// row is read.
        /// </summary>
        public MyCon myCon;

        /// <summary>
        /// These codes are stored in colDbTypes and select both the cell conversion in
        /// getObjectFromRS and the class in getColumnClassFromDbType.
        /// </summary>
        public const int ANDROID_FIELD_TYPE_INTEGER = 1;
        public const int ANDROID_FIELD_TYPE_FLOAT = 2;
        public const int ANDROID_FIELD_TYPE_STRING = 3;
        public const int ANDROID_FIELD_TYPE_BLOB = 4;
        public const int ANDROID_FIELD_TYPE_LONG = 5;


        /// <summary>
        /// an instance of MyDataStore
        /// </summary>
        public MyDataStore()
        {
        }

        /// <summary>
        /// an instance of MyDataStore
        /// </summary>
        /// <param name="reader">ResultSetDataReader</param>
        public MyDataStore(MyCon myCon, SQLiteDataReader reader, MyVector typeV)
        {
            // Order matters: getRSInfo fills colDbTypes, which getRSData needs to know how many
            // cells each row has and how to convert them; passing -1 keeps every row in memory.
            this.myCon = myCon;
            getRSInfo(reader, typeV);
            getRSData(reader, -1, 1);
            setColumnCount();
        }

        /// <summary>
        /// myFinalize
        /// </summary>
        public void myFinalize()
        {
            // With isSharedUse set, rows and column vectors stay untouched and only callFinalize
            // runs.
            if (!isSharedUse)
            {
                myListeners = null;
                if (rowDatas != null)
                {
                    rowDatas.removeAllElements();
                }
                rowDatas = null;
                if (dataStoreFile != null)
                {
                    // The file store is closed before its reference is dropped, so later code sees
                    // null rather than an open file.
                    dataStoreFile.close();
                    dataStoreFile = null;
                }
                colHeaders = null;
                colNames = null;
                colSqlNames = null;
                colClasses = null;
                colDisplaySizes = null;
                colDbTypes = null;
                colDbTypeNames = null;
                colPrecisions = null;
                colScales = null;
                colNullables = null;
                colAutoIncrements = null;
                colRowIdentifier = null;
            }
            callFinalize();
        }

        /// <summary>
        /// MyDataStore
        /// </summary>
        public void getRSInfo(SQLiteDataReader reader, MyVector typeV)
        {
            int i;
            int colType;
            // Twelve parallel vectors are sized to this count and each receives exactly one entry
            // per column, so index i in any of them describes the same column.
            int count = reader.FieldCount;

            colHeaders = new MyVector(count);
            colNames = new MyVector(count);
            colSqlNames = new MyVector(count);
            colDbTypes = new MyVector(count);
            colClasses = new MyVector(count);
            colRowIdentifier = new MyVector(count);
            colDisplaySizes = new MyVector(count);
            colDbTypeNames = new MyVector(count);
            colPrecisions = new MyVector(count);
            colScales = new MyVector(count);
            colNullables = new MyVector(count);
            colAutoIncrements = new MyVector(count);

            for (i = 0; i < count; i++)
            {
                string s = reader.GetName(i);
                // The trimmed column name serves as both header and name; the SQL name stays
                // empty.
                s = s.Trim();
                colHeaders.add(s);
                colNames.add(s);
                colSqlNames.add("");
                // typeV, when given, overrides the detected code by column index and must hold an
                // int for every column; for example, a column reported as long gives 5, but
                // typeV[i] = 3 makes it read as a string.
                colType = getColumnTypeFromType(reader.GetFieldType(i));
                if (typeV != null)
                    colType = (int)typeV[i];
                colDbTypes.add(colType); // column
                colClasses.add(getColumnClassFromDbType(colType));
                // Size, type name, precision, scale, nullability and auto-increment get fixed
                // defaults because the reader is not asked for them.
                colDisplaySizes.add(0);
                colRowIdentifier.add(true);

                colDbTypeNames.add("");
                colPrecisions.add(0);
                colScales.add(0);
                colNullables.add(true);
                colAutoIncrements.add(false);
            }
        }

        /// <summary>
        /// getColumnClassFromDbType
        /// </summary>
        public static System.Type getColumnClassFromDbType(int colDbType)
        {
            // Codes without their own case, including the long code 5, map to object, the same as
            // BLOB.
            switch (colDbType)
            {
                case ANDROID_FIELD_TYPE_INTEGER:
                    return typeof(int);
                case ANDROID_FIELD_TYPE_STRING:
                    return typeof(string);
                case ANDROID_FIELD_TYPE_FLOAT:
                    return typeof(float);
                case ANDROID_FIELD_TYPE_BLOB:
                    return typeof(object);
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// getColumnTypeFromType
        /// </summary>
        public static int getColumnTypeFromType(System.Type colDbType)
        {
            // Any field type not matched below falls back to the string code, so such columns are
            // read with GetString in getObjectFromRS.
            if (colDbType == typeof(int))
                return ANDROID_FIELD_TYPE_INTEGER;
            if (colDbType == typeof(long))
                return ANDROID_FIELD_TYPE_LONG;
            if (colDbType == typeof(string))
                return ANDROID_FIELD_TYPE_STRING;
            if (colDbType == typeof(Float))
                return ANDROID_FIELD_TYPE_FLOAT;
            if (colDbType == typeof(object))
                return ANDROID_FIELD_TYPE_BLOB;
            return ANDROID_FIELD_TYPE_STRING;
        }

        /// <summary>
        /// Reads every row into memory, with no file threshold.
        /// </summary>
        public void getRSData(SQLiteDataReader reader)
        {
            getRSData(reader, -1, 1);
        }

        /// <summary>
        /// MyDataStore
        /// </summary>
        public void getRSData(SQLiteDataReader reader, int memorySaveRow, int memorySaveCashRow)
        {
            // rowDatas is replaced on each call, so rows from an earlier read are discarded.
            rowDatas = new MyVector(initRowDatasSize);
            if (memorySaveRow < 0)
            {
                while (reader.Read())
                {
                    // The stop flag is checked before each row; rows already read are kept and the
                    // reader is still closed.
                    if (isStopRetrieve)
                        break;
                    MyVector rows = getOneRowFromRS(myCon, reader, colDbTypes, charsetName);
                    rowDatas.Add(rows);
                }
            }
            else
            {
                dataStoreFile = null;
                int n = 0;
                while (reader.Read())
                {
                    if (isStopRetrieve)
                        break;
                    MyVector rows = getOneRowFromRS(myCon, reader, colDbTypes, charsetName);
                    if (dataStoreFile == null)
                    {
                        rowDatas.add(rows);
                    }
                    else
                    {
                        dataStoreFile.addRowWithThrows(rows);
                    }
                    n++;
                    // With memorySaveRow = 100, rows 1 to 101 go into rowDatas, and after row 101
                    // n is 101 > 100, so dataStoreToFile runs; if that sets dataStoreFile, rows
                    // from 102 on go to the file.
                    if (n > memorySaveRow && dataStoreFile == null)
                        dataStoreToFile(memorySaveCashRow);
                }
            }
            // The reader is closed here, so callers cannot read further from it after getRSData
            // returns.
            reader.Close();
        }

        /// <summary>
        /// getOneRowFromRS
        /// </summary>
        public static MyVector getOneRowFromRS(MyCon myCon, SQLiteDataReader reader, MyVector colDbTypes, string charsetName)
        {
            int count = colDbTypes.size();
            // Capacity is one more than the column count, but only one value per column is added.
            MyVector vector = new MyVector(count + 1);
            for (int i = 0; i < count; i++)
            {
                object myObject = getObjectFromRS(myCon, reader, (int)colDbTypes.elementAt(i), i, charsetName);
                vector.add(myObject);
            }
            return vector;
        }

        public static object getObjectFromRS(MyCon myCon, SQLiteDataReader reader, int colDbType, int i, string charsetName)
        {
            object myObject = null;

            // A database NULL yields null for every type code, before any conversion is tried.
            if (reader.IsDBNull(i))
            {
                return null;
            }

            try
            {
                switch (colDbType)
                {
                    case ANDROID_FIELD_TYPE_INTEGER:
                        // Convert.ToInt32 accepts SQLite's 64-bit integers in int range; larger
                        // values throw OverflowException, which the catch turns into null.
                        myObject = Convert.ToInt32(reader.GetValue(i));
                        break;
                    case ANDROID_FIELD_TYPE_STRING:
                        myObject = reader.GetString(i);
                        break;
                    case ANDROID_FIELD_TYPE_FLOAT:
                        myObject = reader.GetFloat(i);
                        break;
                    case ANDROID_FIELD_TYPE_LONG:
                        myObject = reader.GetInt64(i);
                        break;
                    case ANDROID_FIELD_TYPE_BLOB:
                        // BLOB cells are not read and come back as null.
                        break;
                    default:
                        myObject = reader.GetString(i);
                        break;
                }
            }
            catch (Exception)
            {
                //ignore;
            }

            // Null here means a database NULL, a BLOB, or a conversion that threw.
            return myObject;
        }

    }

}
