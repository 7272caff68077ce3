/*
 * Holds a table of rows, either in memory or in a MyDataStoreFile once moved there, along with
 * per-column metadata kept in parallel MyVector lists indexed by column number. Each row operation
 * checks dataStoreFile first and goes to the file when it is set, otherwise to rowDatas.
 * dataStoreToFile moves all in-memory rows into a temporary file and empties rowDatas, and from
 * then on that file is the row source. Column add and remove keep every metadata list and each
 * in-memory row aligned at the same index. Cell reads go through getValueAt, where registered
 * listeners may replace the stored value, and the typed getters convert that value with the static
 * convertTo helpers.
 */
using System;
using System.Text;

namespace TormeNia.Main
{
	public class MyDataStoreBase
	{
		/// <summary>
		/// Each col* list below holds one entry per column at the same index as colNames.
		/// addColumn, addInvisibleColumnHeader and removeColumn change all of them together, so a
		/// list that falls out of step makes the indexed getters return another column's metadata.
		/// </summary>
		protected MyVector colHeaders;
		protected MyVector colNames;
		protected MyVector colSqlNames;
		protected MyVector colClasses;
		protected MyVector colDisplaySizes;
		protected MyVector colDbTypes;
		protected MyVector colDbTypeNames;
		protected MyVector colPrecisions;
		protected MyVector colScales;
		protected MyVector colNullables;
		protected MyVector colAutoIncrements;

		/// <summary>
		/// One flag per column. setColInfo starts every column at true, and
		/// addInvisibleColumnHeader also appends true, while addColumn appends or inserts false.
		/// </summary>
		protected MyVector colRowIdentifier;

		public string curCatalogName = "";
		protected string schemaName;
		protected string tableName = "";
		public string sqlStr;

		/// <summary>
		/// The count reported by getColumnCount and used by isValidColumn. setColumnCount() sets it
		/// from the header list and setColumnCount(int) sets it freely. addInvisibleColumnHeader
		/// appends without updating it, so columns added that way lie past this count.
		/// </summary>
		protected int visibleColumnCount = 0;
		public bool isNeverEditable = false;
		public bool isSortable = false;
		public bool isStopRetrieve = false;

		/// <summary>
		/// In-memory rows, each a MyVector of cell values in column order. Row methods use it only
		/// while dataStoreFile is null, and dataStoreToFile empties it when moving rows to disk.
		/// </summary>
		public MyVector rowDatas;
		/// <summary>
		/// When non-null, every row method (count, get, set, add, insert, remove, sort) goes here
		/// instead of rowDatas.
		/// </summary>
		public MyDataStoreFile dataStoreFile = null;

		/// <summary>
		/// Backing map for setProperty and getProperty.
		/// </summary>
		public MyHashMap<object, object> tagHashMap = new MyHashMap<object, object>();

		public string charsetName = null;

		public bool isSharedUse = false;

		/// <summary>
		/// Created on first add. getValueAt asks each listener in list order before falling back to
		/// the stored cell.
		/// </summary>
		public MyVector myListeners = null;

		
				protected int initRowDatasSize = 20;
				/// <summary>
				/// Starts with empty header, name and class lists, so the column count is zero. The
				/// other metadata lists stay null until makeVectorsIfNull or addColumn creates
				/// them.
				/// </summary>
				public MyDataStoreBase() : this(new MyVector(), new MyVector(), new MyVector())
				{
				}

				public MyDataStoreBase(MyVector colHeaders2, MyVector colNames2, MyVector colClasses2)
				{
						// setColInfo must run before setColumnCount, because the count is read
						// from the header list stored here. A null header list would fail in both
						// calls.
						setColInfo(colHeaders2, colNames2, colClasses2);

						rowDatas = new MyVector();
						setColumnCount();
				}

				/// <summary>
				/// Only tells the runtime to skip this object's finalizer. It releases no rows,
				/// files or listeners itself.
				/// </summary>
				public void callFinalize()
				{
						GC.SuppressFinalize(this);
				}

				public void addMyDataStoreListener(MyDataStoreListener ml)
				{
						// The list is created on first use, so the store carries no listener list
						// until one is added.
						if (myListeners == null)
						{
								myListeners = new MyVector();
						}

						myListeners.add(ml);
				}
				public void removeMyDataStoreListener(MyDataStoreListener ml)
				{
						// Creating the list here lets removal run on a store that never had
						// listeners.
						if (myListeners == null)
						{
								myListeners = new MyVector();
						}

						myListeners.remove(ml);
				}
				public void removeAllMyDataStoreListener()
				{
						if (myListeners != null)
						{
								MyDataStoreListener ml;
								// Walks from the end so that removing an entry does not shift the
								// entries still to be visited. Each removal goes through
								// removeMyDataStoreListener.
								for (int i = myListeners.size() - 1; i >= 0; i--)
								{
										ml = (MyDataStoreListener)myListeners.elementAt(i);
										removeMyDataStoreListener(ml);
								}
						}
				}

				/// <summary>
				/// Stores the three given lists by reference, so the caller's vectors become the
				/// store's own. The row-identifier list is rebuilt with one true per header, and
				/// the other metadata lists are left as they were. This can leave them at a
				/// different length.
				/// </summary>
				public void setColInfo(MyVector colHeaders2, MyVector colNames2, MyVector colClasses2)
				{
						colHeaders = colHeaders2;
						colNames = colNames2;
						colClasses = colClasses2;

						// initialize as default
						colRowIdentifier = new MyVector();
						int rowIdentifierCount = colHeaders.size();
						for (int i = 0; i < rowIdentifierCount; i++)
						{
								colRowIdentifier.addElement(true);
						}
				}

				/**
				 * USE: Set the row data of this data store.
				 */
				public void setRSData(MyVector v)
				{
						// Swaps in the caller's row list by reference. If a dataStoreFile already
						// exists, it still takes precedence in every row method.
						rowDatas = v;
				}

				/**
				 * USE: Return the expression that can be calculated in the row.
				 * 
				 * @return new Boolean(eval_result)          for boolean
				 *         new Double(eval_result.toString()) for numeric
				 *         new Double(1.0) if true           for boolean
				 *         new Double(0.0) if false          for boolean
				 * @param skb
				 * @param exp
				 * @param row
				 */
				public object getExpression(string extraNameCharacters, string expStr, int nRow)
				{
						// Evaluation is delegated to the file store. The call first moves any
						// in-memory rows to disk, with a cache limit of 100 rows if the file is
						// created now, and points the file back at this store as its parent.
						object expResult = null;

						dataStoreToFile(100);
						if (dataStoreFile != null)
						{
								dataStoreFile.parentDataStore = this;
								expResult = dataStoreFile.getExpression(extraNameCharacters, expStr, nRow);
								return expResult;
						}

						return expResult;
				}


				public static string getUniqueFileName(string eleje)
				{
						// Builds a path in the system temp folder from the given prefix plus a
						// GUID in "N" format: 32 hex digits with no hyphens. For example, prefix
						// "temp" gives "temp" followed by 32 hex digits, so repeated calls do not
						// collide.
						return System.IO.Path.Combine(System.IO.Path.GetTempPath(), eleje + Guid.NewGuid().ToString("N"));
				}

				/**
				 * USE: If the data of the store is not serializable(so it can't be
				 * converted into a file) we give a number. If the data store's row
				 * count exceeds this limit the data in the memory will be serialized.
				 */
				public void dataStoreToFile(int memorySaveCashRow)
				{
						// Does nothing when a file already exists, so the argument matters only on
						// the first call. Otherwise each in-memory row is copied in order into a
						// new temp file, and then rowDatas is emptied so the file holds the only
						// copy.
						if (dataStoreFile == null)
						{
								dataStoreFile = new MyDataStoreFile(MyDataStoreBase.getUniqueFileName("temp"));
								// Sets the cache limit only on the file created here. A later call
								// with another number leaves the existing file's limit unchanged.
								dataStoreFile.setMaxCacheRow(memorySaveCashRow);

								int rowCount = rowDatas.size();

								for (int i = 0; i < rowCount; i++)
								{
										MyVector v = (MyVector)rowDatas.elementAt(i);

										dataStoreFile.addRowWithThrows(v);
								}

								// Emptying the list is what keeps getRowCount and the row methods
								// from seeing each row twice. They read from the file from now on.
								rowDatas.removeAllElements();
						}
				}

				/**
				 * USE Checks whether a string value of the row is longer than 2000
				 * characters. If it is than the value is too big.
				 * 
				 * @param v
				 * @return
				 */
				public static bool isVectorTooBig(MyVector v)
				{
						// Stops at the first string cell longer than 2000 characters. Non-string
						// cells never count, so a row of only numbers, or an empty row, returns
						// false.
						bool result = false;
						int colCount = v.size();
						for (int i = 0; i < colCount; i++)
						{
								object obj = v.elementAt(i);
								if (obj is string && ((string)obj).Length > 2000)
								{
										result = true;
										break;
								}
						}

						return result;
				}

				public void setColumnCount(int count)
				{
						// Lets a caller show fewer columns than exist. Columns at or past this
						// number drop out of getColumnCount and isValidColumn, but remain readable
						// through getValueAt.
						visibleColumnCount = count;
				}

				/*
				 * If there are no colHeaders then the column count doesn't exist. That's the
				 * use of colCount.
				 */
				public void setColumnCount()
				{
						// Counts every header, so any columns hidden by setColumnCount(int) or
						// addInvisibleColumnHeader become visible again.
						visibleColumnCount = colHeaders.size();
				}

				/**
				 * Concatenates the string values of a column over all rows.
				 * 
				 * @param nCol
				 * @return
				 */
				public string getWholeColumnAsString(int nCol)
				{
						// Each cell is cast to string, so the column must hold strings or nulls.
						// Values are joined with no separator: cells "ab" and "c" give "abc". What
						// a null cell adds depends on MyExtensions.append.
						StringBuilder data;
						data = new StringBuilder(1000);
						for (int i = 0; i < getRowCount(); i++)
						{
								string s = (string)getValueAt(i, nCol);
                                MyExtensions.append(data, s);
						}
						return MyExtensions.toString(data);
				}

				public MyVector getFullRow(int nRow)
				{
						// Locks on this instance, which is separate from the MyCon.syncVar lock
						// that getValueAt holds. From memory, the stored row vector itself is
						// returned, so editing it edits the store.
						lock (this)
            {
                MyVector result;
                if (dataStoreFile == null)
                {
                    result = (MyVector)rowDatas.elementAt(nRow);
                }
                else
                {
                    // From the file, the row comes back from dataStoreFile.getRow. setValueAt
                    // therefore writes the row back with setRow after changing it.
                    result = dataStoreFile.getRow(nRow);
                }
            
            return result;
            }
				}

				public MyVector getFullRowWithNull()
				{
						lock (this)
            {
                MyVector result = new MyVector();
                // Sized by the full header list, not the visible count, so hidden columns also get
                // a null slot. getNewRowWithNulls sizes by colNames instead.
                int colCount = getHeaderColumnCount();
                for (int i = 0; i < colCount; i++)
                {
                    result.add(null);
                }

                return result;
            }
				}

				public void setFullRow(MyVector v, int nRow)
				{
						// Follows the same memory-or-file routing as setRow.
						if (dataStoreFile == null)
						{
								rowDatas.setElementAt(v, nRow);
								return;
						}

						dataStoreFile.setRow(v, nRow);
				}

				public void sort(string sortName, bool ignoreCase)
				{
						// An unknown name gives -1 from getColumnNumber, and that value is passed
						// on as the sort column.
						int nCol = getColumnNumber(sortName);
						sort(nCol, ignoreCase);
				}

				public void sort(int nCol, bool ignoreCase)
				{
						MyVector v = new MyVector();
						// A single-column sort is just a one-entry column list.
						v.addElement(nCol);
						sortNumColV(v, ignoreCase);
				}

				public void sortColNameV(MyVector colNames, bool ignoreCase)
				{
						// Names are mapped to column numbers in list order. The sort runs with no
						// tracked row (-1) and no stop hook.
						MyVector colNumber = new MyVector(colNames.size());
						for (int i = 0; i < colNames.size(); i++)
						{
								int nCol = getColumnNumber((String)colNames.get(i));
								colNumber.addElement(nCol);
						}

						sort(colNumber, -1, ignoreCase, null);
				}

				public void sortNumColV(MyVector nCols, bool ignoreCase)
				{
						sort(nCols, -1, ignoreCase, null);
				}

				/**
				 * Sorts the data store by the given chlist.
				 * 
				 * @param nCols
				 *            String indeces
				 * @param oldRow
				 *            oldRow to know it's new place in the datastore
				 * @param ignoreCase
				 *            is case used in comparison
				 * @param stopInterface
				 *            Can stop the process.
				 * @return Returns the new place of oldRow in the datastore.
				 */
				public int sort(MyVector nCols, int oldRow, bool ignoreCase, MyStopInterface stopInterface)
				{
						int ret;
						// The same column list, case flag and stop hook go either to the vector
						// sort for in-memory rows or to the file sort once rows are on disk. The
						// return value is the position the utility reports for oldRow; callers
						// pass -1 when they do not track a row.
						if (dataStoreFile == null)
						{
                ret = MyUtilBase.sortVectorTwoDimension(rowDatas, nCols, oldRow, ignoreCase, null, stopInterface);
						}
						else
						{
                ret = MyUtilBase.sortFileTwoDimension(dataStoreFile, nCols, oldRow, ignoreCase, null, stopInterface);

						}

						return ret;
				}

				public void addInvisibleColumnHeader(string colHeaders2, string colNames2, Type colClasses2, object defColValue)
				{
						// Appends to every metadata list, so each list must already exist
						// (makeVectorsIfNull creates them). setColumnCount is not called, so the
						// new column lies past visibleColumnCount and getColumnCount leaves it
						// out.
						colHeaders.addElement(colHeaders2);
						colNames.addElement(colNames2);
						colSqlNames.addElement("");
						colClasses.addElement(colClasses2);
						colRowIdentifier.addElement(true);
						colDbTypes.addElement(0);
						colDisplaySizes.addElement(0);
						colDbTypeNames.addElement("");
						colPrecisions.addElement(0);
						colScales.addElement(0);
						colNullables.addElement(false);
						colAutoIncrements.addElement(false);

						// Only rows in rowDatas receive defColValue. Each row gets the same object
						// reference.
						int dataRowCount = rowDatas.size();
            for (int i = 0; i < dataRowCount; i++)
            {
                MyVector v;
                v = (MyVector)(rowDatas.elementAt(i));
                v.addElement(defColValue);
						}
				}

				public void makeVectorsIfNull()
				{
						// Creates any missing metadata list as empty and leaves existing ones
						// untouched. addColumn relies on this before it appends.
						if (colHeaders == null)
						{
								colHeaders = new MyVector();
						}
						if (colNames == null)
						{
								colNames = new MyVector();
						}
						if (colSqlNames == null)
						{
								colSqlNames = new MyVector();
						}
						if (colClasses == null)
						{
								colClasses = new MyVector();
						}
						if (colDbTypes == null)
						{
								colDbTypes = new MyVector();
						}
						if (colDisplaySizes == null)
						{
								colDisplaySizes = new MyVector();
						}
						if (colRowIdentifier == null)
						{
								colRowIdentifier = new MyVector();
						}
						if (colDbTypeNames == null)
						{
								colDbTypeNames = new MyVector();
						}
						if (colPrecisions == null)
						{
								colPrecisions = new MyVector();
						}
						if (colScales == null)
						{
								colScales = new MyVector();
						}
						if (colNullables == null)
						{
								colNullables = new MyVector();
						}
						if (colAutoIncrements == null)
						{
								colAutoIncrements = new MyVector();
						}
				}

				public void addColumn(string colName, Type colClass)
				{
						// Uses the name as the header too.
						addColumn(colName, colName, colClass, 0, 0);
				}
				public void addColumn(string colHeader, string colName, Type colClass)
				{
						addColumn(colHeader, colName, colClass, 0, 0);
				}
				public void addColumn(string colHeader, string colName, Type colClass, int colDbType, int colDisplaySize)
				{
						// An insert position of -1 means append at the end.
						addColumn(colHeader, colName, colClass, colDbType, colDisplaySize, -1);
				}
				/**
				 * USE:  Adds a column with its metadata at the given position, or at the
				 *       end if insertPos is -1. Every existing row gets a null value.
				 */
				public void addColumn(string colHeader, string colName, Type colClass, int colDbType, int colDisplaySize, int insertPos)
				{
						// Creating the lists first lets a store built with the default constructor
						// take columns.
						makeVectorsIfNull();

						// The new column is not a row identifier, has empty SQL and type names,
						// zero precision and scale, and is neither nullable nor auto-increment.
						if (insertPos == -1)
						{
								colHeaders.addElement(colHeader);
								colNames.addElement(colName);
								colSqlNames.addElement("");
								colClasses.addElement(colClass);
								colDbTypes.addElement(colDbType);
								colDisplaySizes.addElement(colDisplaySize);
								colDbTypeNames.addElement("");
								colPrecisions.addElement(0);
								colScales.addElement(0);
								colNullables.addElement(false);
								colAutoIncrements.addElement(false);
								colRowIdentifier.addElement(false);
						}
						else
						{
								colHeaders.insertElementAt(colHeader, insertPos);
								colNames.insertElementAt(colName, insertPos);
								colSqlNames.insertElementAt("", insertPos);
								colClasses.insertElementAt(colClass, insertPos);
								colDbTypes.insertElementAt(colDbType, insertPos);
								colDisplaySizes.insertElementAt(colDisplaySize, insertPos);
								colDbTypeNames.insertElementAt("", insertPos);
								colPrecisions.insertElementAt(0, insertPos);
								colScales.insertElementAt(0, insertPos);
								colNullables.insertElementAt(false, insertPos);
								colAutoIncrements.insertElementAt(false, insertPos);

								colRowIdentifier.insertElementAt(false, insertPos);
						}

						// Each in-memory row gets null at the same position, so rows stay as wide
						// as the column lists. The class default from getNewRow is not used here.
						int dataRowCount = rowDatas.size();
						for (int i = 0; i < dataRowCount; i++)
						{
								MyVector v;

								v = (MyVector)(rowDatas.elementAt(i));
								if (insertPos == -1)
								{
										v.addElement(null);
								}
								else
								{
										v.insertElementAt(null, insertPos);
								}
						}

						// Resets the visible count to the full header count, so columns hidden
						// earlier become visible again.
						setColumnCount();
				}

				/**
				 * USE: Remove a column from the store. The removal includes the
				 *      columnHeaders, the colunmNames and the data.
				 * @param strCol The name of the column to remove.
				 */
				public void removeColumn(string strCol)
				{
						int nCol = getColumnNumber(strCol);
						// An unknown name makes this a no-op.
						if (nCol == -1)
						{
								return;
						}
						removeColumn(nCol);
				}
				public void removeColumn(int nCol)
				{
						if (nCol == -1)
						{
								return;
						}

						// Removes the same index from every metadata list and from each in-memory
						// row, then lowers the visible count by one.
						colHeaders.removeElementAt(nCol);
						colNames.removeElementAt(nCol);
						colSqlNames.removeElementAt(nCol);
						colClasses.removeElementAt(nCol);
						colRowIdentifier.removeElementAt(nCol);
						colDbTypes.removeElementAt(nCol);
						colDisplaySizes.removeElementAt(nCol);
						colDbTypeNames.removeElementAt(nCol);
						colPrecisions.removeElementAt(nCol);
						colScales.removeElementAt(nCol);
						colNullables.removeElementAt(nCol);
						colAutoIncrements.removeElementAt(nCol);
						visibleColumnCount--;

						int rowCount = rowDatas.size();
						for (int i = 0; i < rowCount; i++)
						{
								MyVector v = (MyVector)rowDatas.elementAt(i);

								v.removeElementAt(nCol);
						}
				}

				/*
				 * *************************************************** * ROW
				 * HANDLING * *************************************************** *
				 */

				public MyVector getClonedRow(int nRow)
				{
						// An out-of-range index, including any index on an empty store, gives a
						// new default row instead of an exception.
						if (nRow < 0 || nRow >= getRowCount())
						{
								return getNewRow();
						}
						return getFullRow(nRow).clone();
				}

				/**
				 * USE Get an empty row. It's for only inserting a row.
				 * 
				 * @return A row with default values.
				 */
				public MyVector getNewRow()
				{
						// Width follows colNames. Each cell gets the starting value for its column
						// class, so columns of string, int and bool give "", 0 and false.
						int retCol = colNames.size();
						MyVector retRow = new MyVector(retCol);

						for (int i = 0; i < retCol; i++)
						{
								object obj;
								// An entry that is not a Type becomes null after the as-cast, and
								// so gets "".
								obj = columnDefaultValueFromClass(colClasses.elementAt(i) as Type); // colClasses[i]  is a reflection type object

								retRow.addElement(obj);
						}
						return retRow;
				}
				public MyVector getNewRowWithNulls()
				{
						int retCol = colNames.size();
						MyVector retRow = new MyVector(retCol);

						for (int i = 0; i < retCol; i++)
						{
								retRow.addElement(null);
						}
						return retRow;
				}

				/**
				 * USE: Adding a row my default values. It's for inserting a row.
				 */
				public int addRow()
				{
						MyVector newRow = getNewRow();
						return addRow(newRow);
				}
				public int addRowWithNulls()
				{
						MyVector newRow = getNewRowWithNulls();
						return addRow(newRow);
				}
				/// <summary>
				/// Returns the new row's index, read back as the count minus one. Adding to a store
				/// of 3 rows returns 3.
				/// </summary>
				public int addRow(MyVector newRow)
				{
						if (dataStoreFile == null)
						{
								rowDatas.addElement(newRow);
						}
						else
						{
								dataStoreFile.addRow(newRow);
						}
						return (getRowCount() - 1);
				}

				/**
				 * USE: Inserting a row with default values at a required position.
				 */
				public void insertRow(int nRow)
				{
						MyVector newRow = getNewRow();
						insertRow(newRow, nRow);
				}

				/**
				 * USE: Inserting a row with default values at a required position.
				 */
				public void insertRowWithNulls(int nRow)
				{
						MyVector newRow = getNewRowWithNulls();
						insertRow(newRow, nRow);
				}

				/**
				 * USE: Inserting a row at a required position.
				 */
				public void insertRow(MyVector newRow, int nRow)
				{
						// nRow is passed straight to the vector or file insert with no range check
						// of its own.
						if (dataStoreFile == null)
						{
								rowDatas.insertElementAt(newRow, nRow);
						}
						else
						{
								dataStoreFile.insertRow(newRow, nRow);
						}
				}

				/**
				 * Replace an old row with the given new one.
				 */
				public void setRow(MyVector newRow, int nRow)
				{
						if (dataStoreFile == null)
						{
								rowDatas.setElementAt(newRow, nRow);
						}
						else
						{
								dataStoreFile.setRow(newRow, nRow);
						}
				}

				/**
				 * Delete a row from the store's data at a given position.
				 */
				public void removeRow(int nRow)
				{
						if (dataStoreFile == null)
						{
								rowDatas.removeElementAt(nRow);
						}
						else
						{
								dataStoreFile.removeRow(nRow);
						}
				}

				public void removeAllRows()
				{
						// Only the active row source is cleared. With a file, rowDatas is not
						// touched here; it was already emptied when the file was made.
						if (dataStoreFile == null)
						{
								if (rowDatas != null)
								{
										rowDatas.removeAllElements();
								}
						}
						else
						{
								dataStoreFile.removeAllRows();
						}
				}

				public static object columnDefaultValueFromClass(Type xclass)
				{
						// Maps a column class to a starting cell value. Any other class, including
						// null, falls back to the empty string, so a double column still starts as
						// "".
						if (xclass == typeof (string))
						{
								return "";
						}
						if (xclass == typeof (int))
						{
								return 0;
						}
						if (xclass == typeof (bool))
						{
								return false;
						}
						if (xclass == typeof (MyVector))
						{
								return new MyVector();
						}

						return "";
				}

				/*
				 * GET methods.
				 */
				public int getColumnCount()
				{
						// Returns the visible count, which may be below the header count. Returns
						// 0 when headers were never set.
						if (colHeaders != null)
						{
								return visibleColumnCount;
						}
						return 0;
				}
				public int getHeaderColumnCount()
				{
						// Counts every header, including ones past the visible count.
						if (colHeaders != null)
						{
								return colHeaders.size();
						}
						return 0;
				}
				public string getColumnHeader(string strCol)
				{
						// An unknown name gives -1, which is passed to the index lookup as it
						// stands.
						int nCol = getColumnNumber(strCol);
						return getColumnHeader(nCol);
				}
				public string getColumnHeader(int nCol)
				{
						return (string)colHeaders.elementAt(nCol);
				}

				/// <summary>
				/// This and the other list getters and setters below hand over the lists
				/// themselves. A setter swaps one list without resizing the others, so the caller
				/// must keep the lengths equal.
				/// </summary>
				public MyVector getColumnHeaders()
				{
						return colHeaders;
				}
				public void setColumnHeader(string value, int nCol)
				{
						colHeaders.setElementAt(value, nCol);
				}
				public void setColumnHeaders(MyVector v)
				{
						colHeaders = v;
				}


				public string getColumnName(int nCol)
				{
						return (string)colNames.elementAt(nCol);
				}

				public MyVector getColumnNames()
				{
						return colNames;
				}
				public void setColumnName(string value, int nCol)
				{
						colNames.setElementAt(value, nCol);
				}
				public void setColumnNames(MyVector colNames2)
				{
						colNames = colNames2;
				}

				public int getColumnDbType(int nCol)
				{
						// addColumn stores boxed ints here, so this unboxing cast holds for
						// columns added that way.
						return (int)colDbTypes.elementAt(nCol);
				}

				public MyVector getColumnDbTypes()
				{
						return colDbTypes;
				}
				public void setColumnDbType(int value, int nCol)
				{
						colDbTypes.setElementAt(value, nCol);
				}
				public void setColumnDbTypes(MyVector colDbTypes2)
				{
						colDbTypes = colDbTypes2;
				}


				public string getColumnDbTypeName(int nCol)
				{
						return (string)colDbTypeNames.elementAt(nCol);
				}

				public MyVector getColumnDbTypeNames()
				{
						return colDbTypeNames;
				}
				public void setColumnDbTypeName(string value, int nCol)
				{
						colDbTypeNames.setElementAt(value, nCol);
				}
				public void setColumnDbTypeNames(MyVector colDbTypeNames2)
				{
						colDbTypeNames = colDbTypeNames2;
				}


				public int getColumnPrecision(int nCol)
				{
						return (int)colPrecisions.elementAt(nCol);
				}

				public MyVector getColumnPrecisions()
				{
						return colPrecisions;
				}
				public void setColumnPrecision(int value, int nCol)
				{
						colPrecisions.setElementAt(value, nCol);
				}
				public void setColumnPrecisions(MyVector v)
				{
						colPrecisions = v;
				}


				public int getColumnScale(int nCol)
				{
						return (int)colScales.elementAt(nCol);
				}

				public MyVector getColumnScales()
				{
						return colScales;
				}
				public void setColumnScale(int value, int nCol)
				{
						colScales.setElementAt(value, nCol);
				}
				public void setColumnScales(MyVector v)
				{
						colScales = v;
				}


				public bool getColumnNullable(int nCol)
				{
						// addColumn and addInvisibleColumnHeader store boxed bools here.
						return (bool)colNullables.elementAt(nCol);
				}

				public MyVector getColumnNullables()
				{
						return colNullables;
				}
				public void setColumnNullable(bool value, int nCol)
				{
						colNullables.setElementAt(value, nCol);
				}
				public void setColumnNullables(MyVector v)
				{
						colNullables = v;
				}


				public bool getColumnAutoIncrement(int nCol)
				{
						return (bool)colAutoIncrements.elementAt(nCol);
				}

				public MyVector getColumnAutoIncrements()
				{
						return colAutoIncrements;
				}
				public void setColumnAutoIncrement(bool value, int nCol)
				{
						colAutoIncrements.setElementAt(value, nCol);
				}
				public void setColumnAutoIncrements(MyVector v)
				{
						colAutoIncrements = v;
				}


				public int getColumnDisplaySize(int nCol)
				{
						return (int)colDisplaySizes.elementAt(nCol);
				}

				public MyVector getColumnDisplaySizes()
				{
						return colDisplaySizes;
				}
				public void setColumnDisplaySize(int value, int nCol)
				{
						colDisplaySizes.setElementAt(value, nCol);
				}
				public void setColumnDisplaySizes(MyVector colDisplaySizes2)
				{
						colDisplaySizes = colDisplaySizes2;
				}


				public bool getColumnRowIdentifier(int nCol)
				{
						// Read by index, so this flag must stay aligned with colNames after
						// inserts and removals.
						return (bool)colRowIdentifier.elementAt(nCol);
				}

				public MyVector getColumnRowIdentifiers()
				{
						return colRowIdentifier;
				}
				public void setColumnRowIdentifier(bool value, int nCol)
				{
						colRowIdentifier.setElementAt(value, nCol);
				}
				public void setColumnRowIdentifiers(MyVector v)
				{
						colRowIdentifier = v;
				}


				public Type getColumnClass(int nCol)
				{
						return (Type)colClasses.elementAt(nCol);
				}

				public MyVector getColumnClasses()
				{
						return colClasses;
				}
				public void setColumnClass(Type value, int nCol)
				{
						colClasses.setElementAt(value, nCol);
				}
				public void setColumnClasses(MyVector v)
				{
						colClasses = v;
				}


				public string getColumnSqlName(int nCol)
				{
						// A missing list is built from colNames first.
						if (colSqlNames == null)
						{
								fillColumnSqlName();
						}
						string retStr = (string)colSqlNames.elementAt(nCol);
            // An empty entry makes the whole list refill from colNames, so an unset column reads
            // as its plain name: a column added by addColumn as "id" returns "id". The refill also
            // replaces any names set earlier with setColumnSqlName.
            if (MyExtensions.equals("", retStr))
            {
                fillColumnSqlName();
                retStr = (string)colSqlNames.elementAt(nCol);
						}
						return retStr;
				}

				public MyVector getColumnSqlNames()
				{
						if (colSqlNames == null)
						{
								fillColumnSqlName();
						}
						// When the list has entries, it is always refilled from colNames before
						// being returned, so the result matches the column names in order.
						if (colSqlNames.size() > 0)
						{
								getColumnSqlName(0);
								fillColumnSqlName();
						}
						return colSqlNames;
				}
				public void setColumnSqlName(string value, int nCol)
				{
						colSqlNames.setElementAt(value, nCol);
				}
				public void setColumnSqlNames(MyVector v)
				{
						colSqlNames = v;
				}

				public string getCatalogName()
				{
						return curCatalogName;
				}
				public void setCatalogName(string s)
				{
						curCatalogName = s;
				}

				public string getSchemaName()
				{
						return schemaName;
				}
				public void setSchemaName(string s)
				{
						schemaName = s;
				}

				public string getTableName()
				{
						return tableName;
				}
				public void setTableName(string s)
				{
						tableName = s;
				}
				public void setTableName(string s, bool withParse)
				{
						tableName = s;
				}

				public string getSQL()
				{
						return sqlStr;
				}
				public void setSQL(string s)
				{
						sqlStr = s;
				}
				
				public void fillColumnSqlName()
				{
						// An existing list is rebuilt in place, so references handed out earlier
						// see the new names.
						if (colSqlNames == null)
						{
								colSqlNames = new MyVector();
						}
						else
						{
								colSqlNames.removeAllElements();
						}
						for (int i = 0; i < colNames.size(); i++)
						{
								string colName = (string)colNames.elementAt(i);
								colSqlNames.addElement(colName);
						}
				}

				/*
				 * *************************************************** * SET-GET methods. * ***************************************************
				 */

				public bool isColumnExist(string strCol)
				{
						if (getColumnNumber(strCol) >= 0)
						{
								return true;
						}
						return false;
				}
				public int getColumnNumber(string strCol)
				{
						int nCol;
						bool found = false;
						int num;
						num = colNames.size();
						// Tries an exact match first and only then a case-insensitive one. With
						// columns "Id" and "ID", searching "ID" returns the second column even
						// though "Id" comes first. No match gives -1.
						for (nCol = 0; nCol < num; nCol++)
						{
                if (MyExtensions.equals((string)colNames.elementAt(nCol), strCol))
                {
                    found = true;
                    break;
                }
						}
						if (!found)
						{
								for (nCol = 0; nCol < num; nCol++)
								{
										if (MyExtensions.equalsIgnoreCase((string)colNames.elementAt(nCol), strCol))
										{
												found = true;
												break;
										}
								}
						}
						if (!found)
						{
								nCol = -1;
						}
						return nCol;
				}

				/**
				 * USE: Convert an SQL type into type String. It shortens the mysql
				 * type.
				 */
				public static string getShortColumnType(int colDbType)
				{
						throw new Exception("Not implemented yet");
				}

				public static int? convertToInteger(object seged)
				{
						// Null stays null. Numeric values go through Convert.ToInt32, which rounds
						// floating values to the nearest even integer on ties (2.5 gives 2, 3.5
						// gives 4) and throws OverflowException when out of range. "true" and
						// "false" become 1 and 0, other strings go to stringToInt with default 0,
						// and bools map to 1 and 0.
						if (seged == null)
						{
								return null;
						}

						if (seged is int || seged is long || seged is float || seged is double || seged is short)
						{
								seged = Convert.ToInt32(seged);
						}
						else if (seged is string)
						{
								if (MyExtensions.equals("true", (string)seged))
								{
										seged = 1;
								}
								else if (MyExtensions.equals("false", (string)seged))
								{
										seged = 0;
								}
								else
								{
										seged = MyUtilBase.stringToInt((string)seged, 0);
								}
						}
						else if (seged is bool)
						{
								if ((bool)seged == true)
								{
										seged = 1;
								}
								else
								{
										seged = 0;
								}
						}

						return (int)seged;
				}

				public static long? convertToLong(object seged)
				{
						// Same rules as convertToInteger but widened to long, so a long beyond the
						// int range converts without overflow.
						if (seged == null)
						{
								return null;
						}

						if (seged is int || seged is long || seged is float || seged is double || seged is short)
						{
								seged = Convert.ToInt64(seged);
						}
						else if (seged is string)
						{
								if (MyExtensions.equals("true", (string)seged))
								{
										seged = 1L;
								}
								else if (MyExtensions.equals("false", (string)seged))
								{
										seged = 0L;
								}
								else
								{
										seged = MyUtilBase.stringToLong((string)seged, 0L);
								}
						}
						else if (seged is bool)
						{
								if ((bool)seged == true)
								{
										seged = 1L;
								}
								else
								{
										seged = 0L;
								}
						}

						return (long)seged;
				}


				public static float? convertToFloat(object seged)
				{
						// Numbers go through Convert.ToSingle, and strings through stringToFloat
						// with 0 as the fallback. Unlike the integer helpers, the text "true" gets
						// no special mapping here.
						if (seged == null)
						{
								return null;
						}

						if (seged is int || seged is long || seged is float || seged is double || seged is short)
						{
								seged = Convert.ToSingle(seged);
						}
						else if (seged is string)
						{
								seged = MyUtilBase.stringToFloat((string)seged, 0.0f);
						}

						return (float)seged;
				}

				public static double? convertToDouble(object seged)
				{
						if (seged == null)
						{
								return null;
						}

						if (seged is int || seged is long || seged is float || seged is double || seged is short)
						{
								seged = Convert.ToDouble(seged);
						}
						else if (seged is string)
						{
								seged = MyUtilBase.stringToDouble((string)seged, 0.0);
						}

						return (double)seged;
				}

				public static bool? convertToBoolean(object seged)
				{
						// Short and int are true when non-zero, and decimal when not equal to
						// zero. A value already of type bool falls through to the final unboxing
						// unchanged.
						if (seged == null)
						{
								return null;
						}

						if (seged is short) {
								seged = ((short)seged) != 0;
						}
						else if (seged is int) {
								seged = ((int)seged) != 0;
						}
						else if (seged is decimal) {
                seged = ((decimal) seged) != decimal.Zero;
            }
            else if (seged is string) {
                // Strings are trimmed and lower-cased before matching. true, t, yes, y and 1 give
                // true; false, f, no, n and 0 give false. For example, " Yes " gives true.
                string str = ((string)seged).Trim().ToLower();
                if (MyExtensions.equals(str, "true"))
                {
                    seged = true;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "T"))
                {
                    seged = true;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "YES"))
                {
                    seged = true;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "Y"))
                {
                    seged = true;
                }
                else if (MyExtensions.equals(str, "false"))
                {
                    seged = false;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "F"))
                {
                    seged = false;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "NO"))
                {
                    seged = false;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "N"))
                {
                    seged = false;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "0"))
                {
                    seged = false;
                }
                else if (MyExtensions.equalsIgnoreCase(str, "1"))
                {
                    seged = true;
                }
                else {
                        // Any other string is written to the console along with its type and read
                        // as false.
                        Console.WriteLine("convertTobool:" + str + ":  class:" + seged.GetType());
                        seged = false;
                    }
                }
						return (bool)seged;
				}


				public int getRowCount()
				{
						// Returns zero when rowDatas is null and no file exists.
						if (dataStoreFile == null)
						{
								if (rowDatas != null)
								{
										return rowDatas.Count;
								}
								return 0;
						}
						return dataStoreFile.getRowCount();
				}

				public object getValueAt(int nRow, string strCol)
				{
					// Both getValueAt overloads hold the shared MyCon.syncVar lock. .NET monitors
					// are re-entrant, so this overload can call the int overload while holding it.
					lock (MyCon.syncVar)
					{
						int nCol = getColumnNumber(strCol);
						if (nCol < 0)
						{
								// Throws at once for an unknown name instead of passing -1 down.
								throw new ArgumentException("MyDataStore.getValueAt(" + nRow + "," + nCol + ")  (" + strCol + ")");
						}
						return getValueAt(nRow, nCol);
					}
				}

				public object getValueAt(int nRow, int nCol)
				{
					lock (MyCon.syncVar)
					{
						// Row bounds are checked against getRowCount. Column bounds are checked
						// below against the row's actual width, not getColumnCount, so columns
						// past the visible count can still be read.
						if (nRow < 0 || nRow >= getRowCount())
						{
								throw new ArgumentException("MyDataStore.getValueAt(" + nRow + "," + nCol + ")   getRowCount():" + getRowCount());
						}

						MyVector v = getFullRow(nRow);
						// A null row gives null before any column check.
						if (v == null)
						{
								return null;
						}

						if (nCol < 0 || nCol >= v.size())
						{
								throw new ArgumentException("MyDataStore.getValueAt(" + nRow + "," + nCol + ")   v.Count:" + v.Count);
						}

						if (myListeners != null)
						{
								// Listeners are asked in order, and the first non-null answer
								// wins; later listeners and the stored cell are skipped. A
								// listener returning null defers, so it cannot force a null
								// result.
								for (int i = 0; i < myListeners.size(); i++)
								{
										object res = ((MyDataStoreListener)myListeners.elementAt(i)).myGetValueAt(this, v, nRow, nCol);

										if (res != null)
										{
												return res;
										}
								}
						}

						return v.elementAt(nCol);
					}
				}

				public string getStringValueAt(int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						return getStringValueAt(nRow, nCol);
				}
				public string getStringValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						// Non-string values are turned into text by MyExtensions.toString. Null
						// passes through as null.
						if (obj != null && !(obj is string))
						{
                obj = MyExtensions.toString(obj);
						}
						return (string)obj;
				}

				public Integer getIntegerValueAt(int nRow, string strCol)
				{
						// An unknown name gives -1, which getValueAt rejects with an
						// ArgumentException whenever the row exists and is not null.
						int nCol = getColumnNumber(strCol);
						return getIntegerValueAt(nRow, nCol);
				}
				public Integer getIntegerValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						// The cell is converted by convertToInteger, so "true", a bool true and
						// the number 1 all read as 1.
						return (Integer)convertToInteger(obj);
				}

				public Long getLongValueAt(int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						return getLongValueAt(nRow, nCol);
				}
				public Long getLongValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						return (Long)convertToLong(obj);
				}

				public Float getFloatValueAt(int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						return getFloatValueAt(nRow, nCol);
				}
				public Float getFloatValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						return (Float)convertToFloat(obj);
				}

				public Double getDoubleValueAt(int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						return getDoubleValueAt(nRow, nCol);
				}
				public Double getDoubleValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						return (Double)convertToDouble(obj);
				}

				public Boolean getboolValueAt(int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						return getboolValueAt(nRow, nCol);
				}
				public Boolean getboolValueAt(int nRow, int nCol)
				{
						object obj = getValueAt(nRow, nCol);
						return (Boolean)convertToBoolean(obj);
				}

				public void setValueAt(object value, int nRow, string strCol)
				{
						int nCol = getColumnNumber(strCol);
						if (nCol < 0)
						{
								// Reports the unknown field through msgError before throwing,
								// whereas getValueAt only throws.
								MyUtilBase.msgError(MyUtil.fordit("This field does not exist") + ": " + strCol);
								throw new ArgumentException("MyDataStore.getValueAt(" + nRow + "," + strCol + ")   getRowCount():" + getRowCount());
						}
						setValueAt(value, nRow, nCol);
				}

				public void setValueAt(object value, int nRow, int nCol)
				{
						// No bounds checks or listeners apply here. For in-memory rows the change
						// lands in the stored vector directly. For a file store, the row read back
						// is changed and then written with setRow.
						MyVector v = getFullRow(nRow);
						v.setElementAt(value, nCol);
						if (dataStoreFile != null)
						{
								dataStoreFile.setRow(v, nRow);
						}
				}


				/**
				 * USE: Looking for a row, that has got a column with a specific value in it.
				 * If it finds such, returns the index of the row. If it doesn't then returns
				 * -1.
				 */
				public int findRow(string strCol, string value)
				{
						// The short overload compares without regard to case.
						return findRow(strCol, value, false);
				}
				public int findRow(string strCol, string value, bool matchCase)
				{
						int nRow;
						int retRow = -1;
						// A null column name returns -1 without scanning. An unknown name instead
						// reaches getValueAt, which throws as soon as a row exists.
						if (strCol == null)
						{
								return -1;
						}

						int nCol = getColumnNumber(strCol);
						// Scans rows in order and returns the first match, or -1. Cells are cast
						// to string, so the column must hold strings or nulls.
						for (nRow = 0; nRow < getRowCount(); nRow++)
						{
								// throws exception
								string cellValue = (string)getValueAt(nRow, nCol);

								// With a non-null value, null cells are skipped and never match.
								// With a null value, the first null cell is the match.
								if (value != null)
								{
										if (cellValue == null)
										{
												continue;
										}
										if (matchCase)
										{
                        if (!MyExtensions.equals(cellValue, value))
                        {
                            continue;
												}
												retRow = nRow;
												break;
										}
										else
										{
												if (!MyExtensions.equalsIgnoreCase(cellValue, value))
												{
														continue;
												}
												retRow = nRow;
												break;
										}
								}
								else
								{
										if (cellValue == null)
										{
												retRow = nRow;
												break;
										}
								}
						}
						return retRow;
				}


				public int findRow(string strCol, int value)
				{
						int nRow;
						int retRow = -1;
						// Cells go through getIntegerValueAt, so the text "true" and a bool true
						// both match the value 1.
						int nCol = getColumnNumber(strCol);
						for (nRow = 0; nRow < getRowCount(); nRow++)
						{
								// throws exception
								int cellValue = (int)getIntegerValueAt(nRow, nCol);
								if (cellValue == value)
								{
										retRow = nRow;
										break;
								}
						}
						return retRow;
				}

				/*
				 * *************************************************** * VALIDITY CHECK METHODS *
				 * ***************************************************
				 */

				public bool isValidRow(int nRow)
				{
						return isValidRow(this, nRow);
				}

				public bool isValidColumn(int nCol)
				{
						return isValidColumn(this, nCol);
				}

				public bool isValidRowColumn(int nRow, int nCol)
				{
						return isValidRowColumn(this, nRow, nCol);
				}

				public static bool isValidRow(MyDataStoreBase dataStore, int nRow)
				{
						// Valid rows run from 0 to getRowCount()-1, so an empty store accepts no
						// row.
						if (nRow < 0)
						{
								return false;
						}

						if (nRow > dataStore.getRowCount() - 1)
						{
								return false;
						}

						return true;
				}

				public static bool isValidColumn(MyDataStoreBase dataStore, int nCol)
				{
						if (nCol < 0)
						{
								return false;
						}

						// Checked against the visible count, so a column past it is invalid here
						// even though getValueAt can still read it.
						if (nCol > dataStore.getColumnCount() - 1)
						{
								return false;
						}

						return true;
				}

				public static bool isValidRowColumn(MyDataStoreBase dataStore, int nRow, int nCol)
				{
						if (!isValidRow(dataStore, nRow))
						{
								return false;
						}

						if (!isValidColumn(dataStore, nCol))
						{
								return false;
						}

						return true;
				}

				/*
				 * *************************************************** * GET-SET CHARSET AND MERGE
				 * METHODS * *************************************************** *
				 */

				public string getCharsetName()
				{
						return charsetName;
				}

				public void setCharsetName(string s)
				{
						charsetName = s;
				}

				/**
				 * This is the input file.
				 * 
				 * @param mergeDataFileName
				 */
				public void merge(string mergeDataFileName)
				{
						// all the datas have to be on disk for a merge
						dataStoreToFile(1);

						// dataStoreToFile(1) guarantees the rows are on disk first. The limit of 1
						// applies only if the file is created by that call.
						if (dataStoreFile != null)
						{
								dataStoreFile.parentDataStore = this;
								dataStoreFile.merge(mergeDataFileName);
						}
				}

				public void loadMergedDb(MyDataStoreFile.MyDataStoreFileWriterVariables mergedRWriterDataFile,
				                         string mergeDataFileName, long curMergedFileOffset)
				{
						// normal wtiting of an output
						MyDataStoreFile newDataStoreFile = new MyDataStoreFile();
						newDataStoreFile.parentDataStore = this;
						newDataStoreFile.loadMergedDb(mergedRWriterDataFile, mergeDataFileName, curMergedFileOffset);
						dataStoreFile = newDataStoreFile;
				}

				public void setProperty(string key, object value)
				{
						tagHashMap.put(key, value);
				}
				public object getProperty(string key)
				{
						return getProperty(key, null);
				}
				public object getProperty(string key, object defaultValue)
				{
						// A key stored with a null value returns null, not the default, because
						// presence is tested with ContainsKey.
						if (tagHashMap.ContainsKey(key))
						{
								return tagHashMap[key];
						}
						return defaultValue;
				}

				public void copyDataToDS(MyDataStore toDS, bool withDelete)
				{
						// When withDelete is false, copied rows are appended after the target's
						// existing ones.
						if (withDelete)
						{
								toDS.removeAllRows();
						}

						// Columns are matched by name over this store's visible columns only, and
						// columns the target lacks are skipped. Columns a and b copied into a
						// target with b and c set only b.
						bool[] colValid = new bool[getColumnCount()];
						for (int i = 0; i < getColumnCount(); i++)
						{
								colValid[i] = true;
								if (!toDS.isColumnExist(getColumnName(i)))
								{
										colValid[i] = false;
								}
						}

						for (int i = 0; i < getRowCount(); i++)
						{
								// Each source row first adds a default row to the target, so
								// target columns with no match keep their class defaults. Values
								// are read through getValueAt, so listener results are copied.
								int actRowNum = toDS.addRow();
								for (int j = 0; j < colValid.Length; j++)
								{
										if (colValid[j])
										{
												object valu = getValueAt(i, j);
												toDS.setValueAt(valu, actRowNum, getColumnName(j));
										}
								}
						}
				}

				public void copyRowTo(int nRow, MyDataStore toDS, int newRow)
				{
						// Uses the same name matching as copyDataToDS, but writes into the
						// existing target row newRow and leaves its unmatched columns untouched.
						bool[] colValid = new bool[getColumnCount()];
						for (int i = 0; i < getColumnCount(); i++)
						{
								colValid[i] = true;
								if (!toDS.isColumnExist(getColumnName(i)))
								{
										colValid[i] = false;
								}
						}

						for (int j = 0; j < colValid.Length; j++)
						{
								if (colValid[j])
								{
										object valu = getValueAt(nRow, j);
										toDS.setValueAt(valu, newRow, getColumnName(j));
								}
						}
				}
		}

}
