/*
 * Stores rows of mixed-type values in a data file. WriteConvert turns each row into a
 * length-prefixed, typed, encrypted record that is appended to the file or written over the old
 * record. A pointer list maps row numbers to record offsets; it is kept in memory until it passes
 * a size threshold and is then moved to a pointer file. getRow looks in the writer's row cache
 * first and otherwise follows the pointer and decodes the record with ReadConvert, while a nonzero
 * fileCacheSize makes reads come from block buffers instead of direct file seeks. An active filter
 * keeps a second list that maps visible row numbers to base rows, and most public row operations
 * go through it. Instances built over one MyDataStoreFileGlobalVariables share rows, filter and
 * caches, each with its own writer, and merge writes headers, live records and rebased pointers to
 * one file that loadMergedDb reads back, also from inside a concatenation made by fileCopy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace TormeNia.Main
{
    /// <summary>
    /// Instance state is split between globals, shared by every MyDataStoreFile built over the same
    /// files, and curWriter, which holds this instance's own file handles and row cache; the nested
    /// WriteConvert and ReadConvert reach both through the instance passed to them.
    /// </summary>
    public class MyDataStoreFile
    {
        /// <summary>
        /// Every column value in a record starts with one of these TC_ type bytes. A BYTELEN_
        /// constant is the payload size of a fixed-size type, and a LENPOINTERLEN_ constant is the
        /// size of the length field written between the type byte and the payload, where 0 means
        /// there is no length field.
        /// </summary>
        public const byte TC_BIGDECIMAL = 100;

        /// <summary>
        /// ReadConvert reads this code with a one-byte length and parses the payload text with
        /// int.Parse.
        /// </summary>
        public const byte TC_BIGINTEGER = 105;

        /// <summary>
        /// For the three array codes the 4-byte length field counts bytes, not elements: a short[3]
        /// is stored with length 6 and an int[3] with length 12, and the reader divides back by 2
        /// or 4.
        /// </summary>
        public const byte TC_BYTEARRAY = 121;
        public const byte LENPOINTERLEN_BYTEARRAY = 4;

        public const byte TC_SHORTARRAY = 114;
        public const byte LENPOINTERLEN_SHORTARRAY = 4;

        public const byte TC_INTARRAY = 106;
        public const byte LENPOINTERLEN_INTARRAY = 4;

        /// <summary>
        /// Booleans are one payload byte, 1 for true and 0 for false; on read any nonzero byte is
        /// true.
        /// </summary>
        public const byte TC_BOOLEAN = 66;
        public const byte BYTELEN_BOOLEAN = 1;
        public const byte LENPOINTERLEN_BOOLEAN = 0;

        public const byte TC_BYTE = 89;
        public const byte BYTELEN_BYTE = 1;
        public const byte LENPOINTERLEN_BYTE = 0;

        /// <summary>
        /// A DateTime is written as its Ticks in 8 big-endian bytes and read back with new
        /// DateTime(ticks), so its Kind is not kept.
        /// </summary>
        public const byte TC_UTILDATE = 69;
        public const byte BYTELEN_UTILDATE = 8;
        public const byte LENPOINTERLEN_UTILDATE = 0;

        /// <summary>
        /// ReadConvert decodes this code exactly like TC_UTILDATE, as 8 bytes of ticks.
        /// </summary>
        public const byte TC_SQLDATE = 81;
        public const byte BYTELEN_SQLDATE = 8;
        public const byte LENPOINTERLEN_SQLDATE = 0;

        /// <summary>
        /// Floats and doubles go through BitConverter and so use the machine's byte order, unlike
        /// the integer types, which this class writes big-endian; getFloatFromBytes and
        /// getDoubleFromBytes read them with the same class.
        /// </summary>
        public const byte TC_DOUBLE = 68;
        public const byte BYTELEN_DOUBLE = 8;
        public const byte LENPOINTERLEN_DOUBLE = 0;

        public const byte TC_FLOAT = 70;
        public const byte BYTELEN_FLOAT = 4;
        public const byte LENPOINTERLEN_FLOAT = 0;

        /// <summary>
        /// Integers are 4 big-endian bytes; the record length prefix uses the same encoding.
        /// </summary>
        public const byte TC_INTEGER = 73;
        public const byte BYTELEN_INTEGER = 4;
        public const byte LENPOINTERLEN_INTEGER = 0;

        public const byte TC_LONG = 76;
        public const byte BYTELEN_LONG = 8;
        public const byte LENPOINTERLEN_LONG = 0;

        /// <summary>
        /// A null column is only its type byte, with no length field or payload.
        /// </summary>
        public const byte TC_NULL = 78;
        public const byte BYTELEN_NULL = 0;
        public const byte LENPOINTERLEN_NULL = 0;

        public const byte TC_SHORT = 82;
        public const byte BYTELEN_SHORT = 2;
        public const byte LENPOINTERLEN_SHORT = 0;

        /// <summary>
        /// Strings whose characters all fit in one byte are stored one byte per character; with a
        /// 1-byte length field the payload can be at most 255 bytes, and longer text switches to
        /// TC_STRINGLONG.
        /// </summary>
        public const byte TC_STRING = 83;
        public const byte LENPOINTERLEN_STRING = 1;

        /// <summary>
        /// Same one-byte-per-character payload as TC_STRING but with a 4-byte length, used from 256
        /// bytes up.
        /// </summary>
        public const byte TC_STRINGLONG = 62;
        public const byte LENPOINTERLEN_STRINGLONG = 4;

        /// <summary>
        /// A TimeSpan is stored as its text form with a 1-byte length and parsed back with
        /// TimeSpan.Parse.
        /// </summary>
        public const byte TC_TIMESTAMP = 84;
        public const byte LENPOINTERLEN_TIMESTAMP = 1;

        /// <summary>
        /// ReadConvert treats this code as 8 bytes of ticks and returns a DateTime.
        /// </summary>
        public const byte TC_TIME = 58;

        /// <summary>
        /// Strings containing any character above 255 use two big-endian bytes per character, so
        /// the 1-byte length fits up to 127 characters; a 128-character string is 256 bytes and
        /// goes to TC_USTRINGLONG.
        /// </summary>
        public const byte TC_USTRING = 85;
        public const byte LENPOINTERLEN_USTRING = 1;

        public const byte TC_USTRINGLONG = 41;
        public const byte LENPOINTERLEN_USTRINGLONG = 4;

        /// <summary>
        /// A value of a type with no encoding is kept in globals.inMemoryV instead of the file; its
        /// column carries only this type byte, with no length or payload.
        /// </summary>
        public const byte TC_INMEMORY = 77;

        /// <summary>
        /// Objects implementing ISerializable are written as BinaryFormatter output behind a 4-byte
        /// length.
        /// </summary>
        public const byte TC_SERIALIZABLE = 115;
        public const byte LENPOINTERLEN_SERIALIZABLE = 4;

        /// <summary>
        /// Owning store that supplies the row count and expression evaluation for setFilter and
        /// getExpression, and the column metadata and tag map that merge writes and loadMergedDb
        /// restores.
        /// </summary>
        public MyDataStoreBase parentDataStore;

        /// <summary>
        /// Instances created with the sharing constructor hold this same object, so pointer lists,
        /// filters, block caches and keys are common to all of them.
        /// </summary>
        public MyDataStoreFileGlobalVariables globals;
        /// <summary>
        /// This instance's file handles and row cache. Its rWriterDataFile object is the lock taken
        /// by the public methods, so a writer must exist before any of them runs.
        /// </summary>
        public MyDataStoreFileWriterVariables curWriter;


        /// <summary>
        /// State shared by all instances over one data file: file names, section offsets for merged
        /// files, the pointer and filter lists, in-memory values, keys, the writer list and the
        /// block cache.
        /// </summary>
        public class MyDataStoreFileGlobalVariables
        {
            public FileInfo dataFile = null;                  //data filename
            public FileInfo dataPointerFile = null;           //data pointer filename
            /// <summary>
            /// Target of the filter's row list once it is moved to disk; null while the list is in
            /// memory.
            /// </summary>
            public FileInfo filteredDataRowPointerFile = null;

            public String dataFileName;                //data filename
            public String dataPointerFileName;         //data pointer filename
            /// <summary>
            /// eraseFilter and setFilter append "0" to this name, so a replacement filter list is
            /// spilled to a different file from the one being discarded.
            /// </summary>
            public String filteredDataRowPointerFileName;

            public long dataStartOffset = 0;           //always 0 in single mode, but in merge it is node offset
            public long dataPointerStartOffset = 0;    //always 0 in single mode, but in merge it is node offset
            /// <summary>
            /// loadMergedDb sets this to 0; every seek in the filter list adds it to the position.
            /// </summary>
            public long filteredDataRowPointerStartOffset = 0;

            /// <summary>
            /// loadMergedDb sets this to the end of the segment's pointer section, which is where
            /// the next concatenated segment begins.
            /// </summary>
            public long nextMergedFileOffset = -1; //-1 if last

            /// <summary>
            /// When set, the data file is opened read-only, and close neither clears the pointers
            /// nor deletes the data and pointer files.
            /// </summary>
            public bool isMerged = false;

            /** Internal variable that shows if data pointers are in memory or in file
            */
            public bool isDataPointersInFile = false;
            public bool isFilteredDataRowPointersInFile = false;
            /// <summary>
            /// In file mode these counters, not the file length, give the number of rows; the add
            /// and remove helpers keep them in step.
            /// </summary>
            public int dataPointersInFileCount = 0;
            public int filteredDataRowPointersInFileCount = 0;

            /// <summary>
            /// Each element is a two-element vector: the record's data file offset as a long and a
            /// bool that is true when the row has values in inMemoryV.
            /// </summary>
            public MyVector internalDataPointerV = new MyVector(1000);       // if isDataPointersInFile==false, else ignore
            /// <summary>
            /// Each element is a one-element vector holding the base row number that a visible
            /// filtered row maps to.
            /// </summary>
            public MyVector internalFilteredDataRowPointerV = new MyVector();// if isFilteredDataRowPointersInFile==false, else ignore

            /// <summary>
            /// Each entry is a vector whose element 0 is the data file offset of the record owning
            /// the values and whose later elements are that row's TC_INMEMORY values in column
            /// order.
            /// </summary>
            public MyVector inMemoryV = new MyVector(); //v[][1:] = tartalom

            /// <summary>
            /// Keys passed to MyUtilBase.encrypt: the data key for record bodies and the pointer
            /// key for pointer rows. initPass fills both.
            /// </summary>
            public byte[] dataPasswArray;
            public byte[] pointerPasswArray;

            /// <summary>
            /// An 8-byte big-endian data offset followed by one flag byte, so with the default size
            /// row n starts at n*9 in the pointer section.
            /// </summary>
            public int dataPointerRowLengthInBytes = 9;
            /// <summary>
            /// Filter rows hold only an 8-byte base row number and are not encrypted.
            /// </summary>
            public int filteredDataRowPointerRowLengthInBytes = 8;

            public bool isFiltered = false;
            public String filterExpression = "";

            /// <summary>
            /// 0 turns the block cache off; any other value makes data and pointer seeks only move
            /// dataCachePos and dataPointerCachePos and makes reads copy from the buffers.
            /// </summary>
            public int fileCacheSize = 0; //data + pointer file both

            /// <summary>
            /// All writer objects created over these globals; the first one serves as the template
            /// that basedOnThis copies.
            /// </summary>
            public MyVector writersV = new MyVector();

            /// <summary>
            /// Read buffers for the block cache, allocated on first use by fillDataCache and
            /// fillDataPointerCache.
            /// </summary>
            public byte[] dataCacheBytes = null;
            public byte[] dataPointerCacheBytes = null;
            /// <summary>
            /// File offset that buffer index 0 was read from, or -1 before the first fill.
            /// </summary>
            public long dataCacheBytesReadOffset = -1;
            public long dataPointerCacheBytesReadOffset = -1;
            /// <summary>
            /// Logical file position used in place of the handle's Position while the cache is on.
            /// </summary>
            public long dataCachePos = -1; //direct read/write
            public long dataPointerCachePos = -1; //direct read/write

            public MyDataStoreFileGlobalVariables()
            {
            }
        }
        /// <summary>
        /// Per-instance handles on the shared files plus a row cache; writers created over the same
        /// globals are kept consistent by basedOnThis.
        /// </summary>
        public class MyDataStoreFileWriterVariables
        {
            public RandomAccessFile rWriterDataFile = null;                             //data file handler for read+write operation
            public RandomAccessFile rWriterDataPointerFile = null;                      //data pointer for read+write operation
            public RandomAccessFile rWriterFilteredDataRowPointerFile = null;

            /// <summary>
            /// Single-entry cache of the row most recently read or added; -1 means empty.
            /// </summary>
            public int lastCacheRow = -1;
            public MyVector lastCacheRowV = null;
            /// <summary>
            /// Parallel lists: cacheNoV holds row numbers and cacheRecV the decoded rows at the
            /// same index. They are used only when maxCacheRow is not 1.
            /// </summary>
            public MyVector cacheNoV = new MyVector();
            public MyVector cacheRecV = new MyVector();
            public int maxCacheRow = 1;
            /// <summary>
            /// Slot last overwritten by addCache once the list is full; replacement moves forward
            /// round-robin from here.
            /// </summary>
            public int cacheCurRow = 0;
            /// <summary>
            /// Once the in-memory pointer list holds more than this many rows it is moved to a
            /// file; the filter list uses the same threshold.
            /// </summary>
            public int maxPointerRowBeforeSave = 5000;

            private MyDataStoreFile myDataStoreFile;
            /// <summary>
            /// Registers the writer before choosing its data handle, so a Count of 1 means this is
            /// the first writer on these globals.
            /// </summary>
            public MyDataStoreFileWriterVariables(MyDataStoreFile myDataStoreFile, MyDataStoreFileWriterVariables mergedRWriterDataFile)
            {
                this.myDataStoreFile = myDataStoreFile;
                myDataStoreFile.globals.writersV.Add(this);
                if (mergedRWriterDataFile != null)
                {
                    // A writer for a merged segment reuses the given writer's handle object, so
                    // both lock on the same object.
                    rWriterDataFile = mergedRWriterDataFile.rWriterDataFile;
                }
                else if (myDataStoreFile.globals.writersV.Count == 1)
                {
                    // The first writer opens the data file, read-only for merged data. Any later
                    // writer gets its handles from basedOnThis on writer 0, which opens one for
                    // each writer that lacks it.
                    rWriterDataFile = new RandomAccessFile(myDataStoreFile.globals.dataFile, myDataStoreFile.globals.isMerged ? "r" : "rw");
                }
                else
                {
                    ((MyDataStoreFileWriterVariables)myDataStoreFile.globals.writersV[0]).basedOnThis();
                }
            }

            /// <summary>
            /// Lists the three handles for diagnostics.
            /// </summary>
            public String toString()
            {
                return "rWriterDataFile:"+rWriterDataFile+"-rWriterDataPointerFile:"+rWriterDataPointerFile+"-rWriterFilteredDataRowPointerFile:"+rWriterFilteredDataRowPointerFile;
            }

            /// <summary>
            /// Makes every other writer mirror this one: for each of the data, pointer and filter
            /// handles, the other writer's handle is closed when this writer has none, and a new
            /// handle on the same file is opened when this writer has one and the other does not.
            /// Handles already open are left as they are.
            /// </summary>
            public void basedOnThis()
            {
                try
                {
                    for (int i = 0; i < myDataStoreFile.globals.writersV.Count; i++)
                    {
                        MyDataStoreFileWriterVariables t = (MyDataStoreFileWriterVariables)myDataStoreFile.globals.writersV[i];
                        if (t != this)
                        {
                            if (rWriterDataFile == null)
                            {
                                if (t.rWriterDataFile != null)
                                {
                                    t.rWriterDataFile.Close();
                                    t.rWriterDataFile = null;
                                }
                            }
                            else if (t.rWriterDataFile == null)
                            {
                                // Opened read-only for merged data, as in the constructor.
                                t.rWriterDataFile = new RandomAccessFile(myDataStoreFile.globals.dataFile, myDataStoreFile.globals.isMerged ? "r" : "rw");
                            }
                            if (rWriterDataPointerFile == null)
                            {
                                if (t.rWriterDataPointerFile != null)
                                {
                                    t.rWriterDataPointerFile.Close();
                                    t.rWriterDataPointerFile = null;
                                }
                            }
                            else if (t.rWriterDataPointerFile == null)
                            {
                                t.rWriterDataPointerFile = new RandomAccessFile(myDataStoreFile.globals.dataPointerFile, myDataStoreFile.globals.isMerged ? "r" : "rw");
                            }
                            if (rWriterFilteredDataRowPointerFile == null)
                            {
                                if (t.rWriterFilteredDataRowPointerFile != null)
                                {
                                    t.rWriterFilteredDataRowPointerFile.Close();
                                    t.rWriterFilteredDataRowPointerFile = null;
                                }
                            }
                            else if (t.rWriterFilteredDataRowPointerFile == null)
                            {
                                // The filter file is opened read-write even for merged data,
                                // because setFilter and insertRow write filter rows.
                                t.rWriterFilteredDataRowPointerFile = new RandomAccessFile(myDataStoreFile.globals.filteredDataRowPointerFile, "rw");
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Failures are shown to the user and not rethrown, so the caller continues
                    // with whatever handles were opened before the failure.
                    MyUtil.msgError(exc);
                }
            }
            /// <summary>
            /// Unregisters the writer and closes its three handles; the shared globals and the
            /// files stay in place.
            /// </summary>
            public void close()
            {
                try
                {
                    // Removal comes first, so basedOnThis calls from other writers no longer touch
                    // this one.
                    myDataStoreFile.globals.writersV.Remove(this);
                    if (rWriterDataFile != null)
                    {
                        rWriterDataFile.Close();
                        rWriterDataFile = null;
                    }
                    if (rWriterDataPointerFile != null)
                    {
                        rWriterDataPointerFile.Close();
                        rWriterDataPointerFile = null;
                    }
                    if (rWriterFilteredDataRowPointerFile != null)
                    {
                        rWriterFilteredDataRowPointerFile.Close();
                        rWriterFilteredDataRowPointerFile = null;
                    }
                }
                catch (Exception exc)
                {
                    MyUtil.msgError(exc);
                }
            }
        }

        /// <summary>
        /// Counts TC_INMEMORY values written in the process, across all instances, only to cap the
        /// debug printout at the first 49.
        /// </summary>
        public static int writeRowMemory = 0;

        //* Creates a temporary MyDataStoreFile
        public MyDataStoreFile()
        {
            // This constructor sets no file names and creates no writer; curWriter stays null
            // until loadMergedDb assigns one, and the public methods lock on it.
            globals = new MyDataStoreFileGlobalVariables();
            initPass();
        }


        /// <summary>
        /// Used by the sharing constructor to hand the same globals object to a new instance.
        /// </summary>
        public MyDataStoreFileGlobalVariables getGlobals()
        {
            return globals;
        }

        /// <summary>
        /// Creates a MyDataStoreFile. If it does not exist, a new one will be created. The data file is emptied.
        /// </summary>
        /// <param name="dataFileName2">the file name for the real data</param>
        public MyDataStoreFile(String dataFileName2)
        {
            globals = new MyDataStoreFileGlobalVariables();
            globals.dataFileName = dataFileName2;
            // Companion file names are derived by suffix: a data file named rows.dat uses
            // rows.datpointer and rows.datfiltered.
            globals.dataPointerFileName = globals.dataFileName + "pointer";
            globals.filteredDataRowPointerFileName = globals.dataFileName + "filtered";
            // Creates the file if it is missing so the writer below can open it; the stream is
            // closed at once.
            new FileStream(globals.dataFileName, FileMode.OpenOrCreate).Dispose();
            globals.dataFile = new FileInfo(globals.dataFileName);

            // With fresh globals this is the only writer, so it opens its own read-write handle on
            // the data file.
            curWriter = new MyDataStoreFileWriterVariables(this, null);

            // Any existing content is discarded, so record offsets start from 0.
            curWriter.rWriterDataFile.SetLength(0);
            initPass();
        }

        /// <summary>Creates another MyDataStoreFile based on this one, sharing its globals
        /// with its own writer.
        /// </summary>
        /// <param name="myDataStoreFile">the MyDataStoreFile to share the data with</param>
        /// per thread
        public MyDataStoreFile(MyDataStoreFile myDataStoreFile)
        {
            // The new instance sees the same rows, filter and block caches, but reads through its
            // own handles and its own row cache.
            this.parentDataStore = myDataStoreFile.parentDataStore;
            globals = myDataStoreFile.getGlobals();
            // Because writersV is already non-empty, this writer gets its data handle, and a
            // pointer or filter handle if writer 0 has one, through basedOnThis on writer 0.
            curWriter = new MyDataStoreFileWriterVariables(this, null);
            // initPass writes fresh key arrays into the shared globals, with the same contents the
            // first instance wrote.
            initPass();
        }

        /// <summary>
        /// Fills the 15-byte record key and the 8-byte pointer key; stored records decode only when
        /// writing and reading use the same bytes.
        /// </summary>
        private void initPass()
        {
            //placeholder key bytes
            globals.dataPasswArray = new byte[15];
            int j = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;
            globals.dataPasswArray[j++] = 0;

            globals.pointerPasswArray = new byte[8];
            j = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
            globals.pointerPasswArray[j++] = 0;
        }

        /**
        * If > 0,   the file is cached in memory in blocks of at least fileCacheSize bytes
        * if <=0 no buffering is used by my MyDataStoreFile
        *
        * @param size
        */
        public void setFileCacheSize(int size)
        {
            // Negative sizes are treated as 0.
            if (size < 0)
                size = 0;
            globals.fileCacheSize = size;
            // Turning the cache off drops both buffers; turning it on allocates nothing here,
            // since the fill methods create buffers on first use.
            if (size == 0)
            {
                globals.dataCacheBytes = null;
                globals.dataPointerCacheBytes = null;
            }
        }

        /**
        * closes RandomAccessFiles for files dataFile and dataPointerFile and deletes the temporary files
        */

        public void close()
        {
            // Unless the store is merged, the pointer list and in-memory values are cleared first,
            // which in file mode also truncates the pointer file.
            try
            {
                if (!globals.isMerged)
                    pointerV_removeAllElements(curWriter.rWriterDataPointerFile, true);
            }
            catch (Exception exc)
            {
                MyUtilBase.printStackTrace(exc);
            }
            // Iterates from the end because each writer's close removes it from writersV, which
            // would shift later indices.
            for (int i = globals.writersV.Count - 1; i >= 0; i--)
            {
                ((MyDataStoreFileWriterVariables)globals.writersV[i]).close();
            }
            // A merged file is left on disk; only the data and pointer files of a plain store are
            // deleted.
            if (globals.dataFile != null && !globals.isMerged)
            {
                globals.dataFile.Delete();
            }
            if (globals.dataPointerFile != null && !globals.isMerged)
            {
                globals.dataPointerFile.Delete();
            }
            // The filter file is deleted for merged stores too.
            if (globals.filteredDataRowPointerFile!=null)
            {
                globals.filteredDataRowPointerFile.Delete();
            }
        }

        /// <summary>
        /// Does not seek: the record goes wherever the data file's position currently is, and its
        /// pointer is appended as a new row.
        /// </summary>
        private void writeRow(RandomAccessFile rDataFile, RandomAccessFile rPointerFile, MyVector v)
        {
            writeRow(rDataFile, rPointerFile, v, -1, false);
        }

        /// <summary>
        /// Positions the data file at row nRow's current record, or at the end for nRow -1, then
        /// writes with the space check enabled.
        /// </summary>
        private void writeRow(RandomAccessFile rDataFile, RandomAccessFile rPointerFile, MyVector v, int nRow)
        {
            if (nRow >= 0)
                seekDataRow(rDataFile, rPointerFile, nRow);
            else
                seekDataEOFPos(rDataFile);
            writeRow(rDataFile, rPointerFile, v, nRow, true);
        }

        /// <summary>
        /// Encodes v and writes it at the current data position, recording that offset as the
        /// pointer of row nRow or of a new row; helyellenorzes turns on the check that a
        /// replacement fits in the old record.
        /// </summary>
        private void writeRow(RandomAccessFile rDataFile, RandomAccessFile rPointerFile, MyVector v, int nRow, bool helyellenorzes)
        {
            WriteConvert wc = new WriteConvert(v, this);
            // step1 computes the record length without knowing the offset, and the length is
            // needed before deciding where to write.
            wc.step1();
            if (helyellenorzes && nRow != -1)
            {
                // Reads the old record's length with the position restored, so a record that fits
                // overwrites the old one from its first byte.
                int foglalttHosszABajtokban = readRowLength(rDataFile, true);
                // Example: an old body of 20 bytes and a new one of 25 means the new record is
                // appended at the end and the old bytes stay unreferenced; a new body of 15 is
                // written over the old one with its own length prefix of 15.
                if (wc.recLen > foglalttHosszABajtokban)
                {
                    seekDataEOFPos(rDataFile);
                }
            }
            // The offset is taken after the fit decision, so the pointer names where the bytes are
            // actually written.
            long curDataPointer = getDataFilePointer(rDataFile);
            // step2 stamps the offset into the in-memory entry and the pointer vector, then builds
            // and encrypts the record.
            wc.step2(curDataPointer);

            // Rows past the end, or -1, are appended; an existing row has its pointer replaced,
            // which also drops its cached copy.
            if (nRow == -1 || nRow > (pointerV_size()) - 1)
                pointerV_addElement(rPointerFile, wc.pointerV);
            else
                pointerV_setElementAt(rPointerFile, wc.pointerV, nRow);
            // The in-memory values are listed only now, because pointerV_setElementAt drops the
            // entry at the row's old offset, which a write in place keeps.
            if (wc.vInMemoryNow != null)
                globals.inMemoryV.addElement(wc.vInMemoryNow);
            // The 4-byte length prefix and the encrypted body go out in one write.
            rDataFile.Write(wc.bfullrec, 0, wc.bfullrec.Length);
        }

        /// <summary>
        /// True when any character has a nonzero high byte, meaning a code above 255: "é" (233)
        /// gives false and "€" (8364) gives true.
        /// </summary>
        public static bool isUnicode(String str)
        {
            int i;
            int len = str.Length;
            bool u = false;
            for (i = 0; i < len; i++)
            {
                if ((str[i]) >> 8 > 0)
                {
                    u = true;
                    break;
                }
            }
            return u;
        }

        /// <summary>
        /// One byte per character, keeping only the low 8 bits; WriteConvert uses it for strings
        /// only after isUnicode returned false, so nothing is lost there.
        /// </summary>
        public static byte[] getBytesFromString(String str)
        {
            int i, j;
            int len = str.Length;
            byte[] bar = null;
            bar = new byte[len];
            char[] car = new char[len];
            car = str.ToCharArray(0, len);

            j = 0;
            for (i = 0; i < len; i++)
            {
                bar[j++] = (byte)(car[i]);
            }
            return bar;
        }

        /// <summary>
        /// Two bytes per character, high byte first: "A€" becomes 00 41 20 AC.
        /// </summary>
        public static byte[] getBytesFromUString(String str)
        {
            int i, j;
            int len = str.Length;
            byte[] bar = null;
            bar = new byte[2 * len];
            char[] car = new char[len];
            car = str.ToCharArray(0, len);

            j = 0;
            for (i = 0; i < len; i++)
            {
                bar[j++] = (byte)(car[i] >> 8);
                bar[j++] = (byte)(car[i]);
            }
            return bar;
        }

        /// <summary>
        /// Stored as a single byte, 1 for true and 0 for false.
        /// </summary>
        public static byte[] getBytesFromBoolean(bool segedb)
        {
            byte segedbyte = 0;
            if (segedb)
            {
                segedbyte = 1;
            }
            return getBytesFromByte(segedbyte);
        }

        public static byte[] getBytesFromByte(byte segedbyte)
        {
            return new byte[] { (byte)(segedbyte) };
        }

        /// <summary>
        /// Each short becomes two big-endian bytes, so the result is twice the element count long.
        /// </summary>
        public static byte[] getBytesFromShortArray(short[] segedshortArray)
        {
            byte[] bar = new byte[segedshortArray.Length * 2];
            int j = 0;
            for (int i = 0; i < segedshortArray.Length; i++)
            {
                short segedshort = segedshortArray[i];
                bar[j++] = (byte)(segedshort >> 8 & 255);
                bar[j++] = (byte)(segedshort & 255);
            }
            return bar;
        }

        public static byte[] getBytesFromShort(short segedshort)
        {
            return new byte[] { (byte)(segedshort >> 8 & 255), (byte)(segedshort & 255) };
        }

        /// <summary>
        /// Each int becomes four big-endian bytes.
        /// </summary>
        public static byte[] getBytesFromIntArray(int[] segedintArray)
        {
            byte[] bar = new byte[segedintArray.Length * 4];
            int j = 0;
            for (int i = 0; i < segedintArray.Length; i++)
            {
                int segedint = segedintArray[i];
                bar[j++] = (byte)(segedint >> 24 & 255);
                bar[j++] = (byte)(segedint >> 16 & 255);
                bar[j++] = (byte)(segedint >> 8 & 255);
                bar[j++] = (byte)(segedint & 255);
            }
            return bar;
        }

        /// <summary>
        /// Big-endian: 258 becomes 00 00 01 02, and -1 becomes FF FF FF FF.
        /// </summary>
        public static byte[] getBytesFromInt(int segedi)
        {
            return new byte[] { (byte)(segedi >> 24 & 255), (byte)(segedi >> 16 & 255), (byte)(segedi >> 8 & 255), (byte)(segedi & 255) };
        }

        /// <summary>
        /// Eight big-endian bytes, most significant first, matching getLongFromBytes.
        /// </summary>
        public static byte[] getBytesFromLong(long segedl)
        {
            return new byte[] { (byte)(segedl >> 56 & 255), (byte)(segedl >> 48 & 255), (byte)(segedl >> 40 & 255), (byte)(segedl >> 32 & 255), (byte)(segedl >> 24 & 255), (byte)(segedl >> 16 & 255), (byte)(segedl >> 8 & 255), (byte)(segedl & 255) };
        }

        /// <summary>
        /// Uses BitConverter, so the byte order is the machine's, not the big-endian order of the
        /// integer helpers; getFloatFromBytes reverses it with the same class.
        /// </summary>
        public static byte[] getBytesFromFloat(float segedf)
        {
            return BitConverter.GetBytes(segedf);
        }

        public static byte[] getBytesFromDouble(double segedd)
        {
            return BitConverter.GetBytes(segedd);
        }

        /// <summary>
        /// Dates are handled as their tick count and written like any long.
        /// </summary>
        public static byte[] getBytesFromDate(long segedl)
        {
            return getBytesFromLong(segedl);
        }

        //************* read simple functions
        public static String getUStringFromBytes(byte[] b)
        {
            // Reverses getBytesFromUString: each pair of bytes, high byte first, becomes one
            // character; with an odd length the last byte is ignored.
            int i, j;
            int len = b.Length / 2;
            char[] car = new char[len];

            i = 0;
            for (int a = 0; a < len; a++)
            {
                char ch1 = (char)getUnsigned(b[i++]);
                char ch2 = (char)getUnsigned(b[i++]);
                car[a] = (char)((ch1 << 8) + ch2);
            }
            return new String(car);
        }

        /// <summary>
        /// Reverses getBytesFromString: each byte becomes the character with that code, 0 to 255.
        /// </summary>
        public static String getStringFromBytes(byte[] b)
        {
            int len = b.Length;
            char[] car = new char[len];
            for (int i = 0; i < len; i++)
            {
                car[i] = (char)getUnsigned(b[i]);
            }
            return new String(car);
        }

        /// <summary>
        /// Any nonzero first byte reads as true.
        /// </summary>
        public static bool getBooleanFromBytes(byte[] b)
        {
            if (getByteFromBytes(b) == 0)
                return false;
            return true;
        }

        public static byte getByteFromBytes(byte[] b)
        {
            return b[0];
        }

        /// <summary>
        /// Pairs of big-endian bytes become shorts; the input length is expected to be even, as
        /// getBytesFromShortArray produces it.
        /// </summary>
        public static short[] getShortArrayFromBytes(byte[] b)
        {
            short[] sar = new short[b.Length / 2];
            int sarindex = 0;
            for (int i = 0; i < b.Length; i += 2)
            {
                int ch1 = (int)(b[i] & 255);
                int ch2 = (int)(b[i + 1] & 255);
                short s = (short)((ch1 << 8) + ch2);
                sar[sarindex++] = s;
            }
            return sar;
        }

        /// <summary>
        /// Reads the first two bytes as a big-endian short; FF FE gives -2 through the cast.
        /// </summary>
        public static short getShortFromBytes(byte[] b)
        {
            int ch1 = (int)(b[0] & 255);
            int ch2 = (int)(b[1] & 255);
            return (short)((ch1 << 8) + ch2);
        }

        /// <summary>
        /// Big-endian, with the top byte shifted into the sign bit, so FF FF FF FE gives -2 and the
        /// round trip with getBytesFromInt is exact.
        /// </summary>
        public static int getIntFromBytes(byte[] b)
        {
            int ch1 = (int)(b[0] & 255);
            int ch2 = (int)(b[1] & 255);
            int ch3 = (int)(b[2] & 255);
            int ch4 = (int)(b[3] & 255);
            return ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + (ch4));
        }

        /// <summary>
        /// Groups of four big-endian bytes become ints, so the input length is expected to be a
        /// multiple of 4.
        /// </summary>
        public static int[] getIntArrayFromBytes(byte[] b)
        {
            int[] intar = new int[b.Length / 4];
            int intarindex = 0;
            for (int i = 0; i < b.Length; i += 4)
            {
                int ch1 = (int)(b[i] & 255);
                int ch2 = (int)(b[i + 1] & 255);
                int ch3 = (int)(b[i + 2] & 255);
                int ch4 = (int)(b[i + 3] & 255);
                int j = ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + ch4);
                intar[intarindex++] = j;
            }
            return intar;
        }

        /// <summary>
        /// Sums eight shifted bytes; shifting the first byte into bit 63 reproduces negative
        /// values, so the round trip with getBytesFromLong is exact.
        /// </summary>
        public static long getLongFromBytes(byte[] b)
        {
            long ch1 = (long)(b[0] & 255);
            long ch2 = (long)(b[1] & 255);
            long ch3 = (long)(b[2] & 255);
            long ch4 = (long)(b[3] & 255);
            long ch5 = (long)(b[4] & 255);
            long ch6 = (long)(b[5] & 255);
            long ch7 = (long)(b[6] & 255);
            long ch8 = (long)(b[7] & 255);
            return ((ch1 << 56) + (ch2 << 48) + (ch3 << 40) + (ch4 << 32) + (ch5 << 24) + (ch6 << 16) + (ch7 << 8) + (ch8));
        }

        /// <summary>
        /// Counterpart of getBytesFromFloat, using the same machine byte order.
        /// </summary>
        public static float getFloatFromBytes(byte[] b)
        {
            return BitConverter.ToSingle(b, 0);
        }

        public static double getDoubleFromBytes(byte[] b)
        {
            return BitConverter.ToDouble(b, 0);
        }

        /// <summary>
        /// Returns the byte's value, 0 to 255, as an int.
        /// </summary>
        public static int getUnsigned(byte b)
        {
            return (int)(b) & (int)255;
        }

        /// <summary>
        /// Reads a short as unsigned: -1 becomes 65535.
        /// </summary>
        public static int getUnsignedShort(short b)
        {
            return (int)(b) & (int)65535;
        }

        /// <summary>
        /// Space-separated decimal byte values with a trailing space: {65, 200} gives "65 200 ".
        /// </summary>
        public static string byteToNumString(byte[] b)
        {
            int i;
            StringBuilder sb = new StringBuilder(b.Length * 2);
            for (i = 0; i < b.Length; i++)
            {
                MyExtensions.append(sb,getUnsigned(b[i]) + " ");
            }
            return MyExtensions.toString(sb);
        }

        /// <summary>
        /// Maps each byte to the character with that code, the same result as getStringFromBytes.
        /// </summary>
        public static string byteToString(byte[] b)
        {
            int i;
            StringBuilder sb = new StringBuilder(b.Length);
            for (i = 0; i < b.Length; i++)
            {
                MyExtensions.append(sb,(char) getUnsigned(b[i]));
            }
            return MyExtensions.toString(sb);
        }

        /// <summary>
        /// Appends each character itself followed by a space, so {'A','B'} gives "A B ".
        /// </summary>
        public static string charToNumString(char[] b)
        {
            int i;
            StringBuilder sb = new StringBuilder(b.Length * 2);
            for (i = 0; i < b.Length; i++)
            {
                MyExtensions.append(sb,(string)(b[i] + " "));
            }
            return MyExtensions.toString(sb);
        }

        /// <summary>
        /// Appends the numeric code of each character with no separator, so {'A','B'} gives "6566".
        /// </summary>
        public static string charToString(char[] b)
        {
            int i;
            StringBuilder sb = new StringBuilder(b.Length);
            for (i = 0; i < b.Length; i++)
            {
                MyExtensions.append(sb,(object)(getCharInt16(b[i])));
            }
            return MyExtensions.toString(sb);
        }

        /// <summary>
        /// Character code as an int, 0 to 65535.
        /// </summary>
        public static int getCharInt16(char b)
        {
            return (int)(b & (int)65535);
        }

        /// <summary>
        /// Space-separated character codes with a trailing space: "AB" gives "65 66 ".
        /// </summary>
        public static string stringToNumString(string b)
        {
            int i;
            StringBuilder sb = new StringBuilder(b.Length * 2);
            for (i = 0; i < b.Length; i++)
            {
                MyExtensions.append(sb,(getCharInt16(b[i]) + " "));
            }
            return MyExtensions.toString(sb);
        }


        /**
        * Returns dataFile file pointer
        *
        * if globals.fileCacheSize>0 then after writeRow(), the filePointer should be checked
        *
        * @param rDataFile
        * @return
        */
        public long getDataFilePointer(RandomAccessFile rDataFile)
        {
            // Locks on this instance's data handle whichever file is passed; C# locks are
            // reentrant, so the nested calls from readRow and readRowLength on the same thread do
            // not block.
            lock (curWriter.rWriterDataFile) //requires locking for each filePointer
            {
                // With the block cache on, the logical position stands in for the real one,
                // because cache seeks do not move the file.
                if (globals.fileCacheSize != 0)
                    return globals.dataCachePos;
                return rDataFile.Position;
            }
        }

        /**
        * Returns dataPointerFile file pointer
        *
        * if globals.fileCacheSize>0 then after writeRow(), the filePointer should be checked
        * @param rPointerFile
        * @return
        */
        public long getDataPointerFilePointer(RandomAccessFile rPointerFile)
        {
            // The pointer position is guarded by the same data-handle lock, not by a pointer-file
            // lock.
            lock (curWriter.rWriterDataFile) //requires locking for each filePointer
            {
                if (globals.fileCacheSize != 0)
                    return globals.dataPointerCachePos;
                return rPointerFile.Position;
            }
        }

        /**
        * require lock for readCacheOffset + down lock(currentOffset direct)
        *
        * @param rDataFile
        * @param length
        */
        public void fillDataCache(RandomAccessFile rDataFile, int length)
        {
            // Makes the data buffer cover length bytes from dataCachePos, refilling from that
            // position when it does not; does nothing while the cache is off.
            lock (curWriter.rWriterDataFile)
            {
                // A refill is needed with no buffer, no earlier fill, a position before the
                // window, or a read that would run past its end. Example: with a 4096-byte buffer
                // loaded from 0, a 10-byte read at 4090 refills from 4090.
                if (globals.fileCacheSize != 0)
                    if ((globals.dataCacheBytes == null) || (globals.dataCacheBytesReadOffset == -1) || (globals.dataCachePos < globals.dataCacheBytesReadOffset) || (globals.dataCachePos + length > globals.dataCacheBytesReadOffset + globals.dataCacheBytes.Length))
                    {
                        // The buffer grows to at least length plus 100 bytes, or to fileCacheSize
                        // if that is larger, so one record longer than the cache still fits.
                        if ((globals.dataCacheBytes == null) || globals.dataCacheBytes.Length < length + 100)
                        {
                            int tmplength = globals.fileCacheSize;
                            if (tmplength < length + 100)
                                tmplength = length + 100;
                            globals.dataCacheBytes = new byte[tmplength];
                        }
                        // The refill reads from the logical position; near the end of the file
                        // fewer bytes than the buffer holds may arrive.
                        rDataFile.Seek(globals.dataCachePos, SeekOrigin.Begin);
                        int read = rDataFile.Read(globals.dataCacheBytes, 0, (int)globals.dataCacheBytes.Length);
                        // Records where buffer index 0 lies in the file, so callers index the
                        // buffer at dataCachePos minus this offset.
                        globals.dataCacheBytesReadOffset = globals.dataCachePos;
                    }
            }
        }

        /**
        * require lock for readCacheOffset + down lock(currentOffset direct)
        *
        * @param rPointerFile
        * @param length
        */
        public void fillDataPointerCache(RandomAccessFile rPointerFile, int length)
        {
            // Same refill rule as fillDataCache, applied to the pointer buffer and the pointer
            // position.
            lock (curWriter.rWriterDataFile)
            {
                if (globals.fileCacheSize != 0)
                    if ((globals.dataPointerCacheBytes == null) || (globals.dataPointerCacheBytesReadOffset == -1) || (globals.dataPointerCachePos < globals.dataPointerCacheBytesReadOffset) || (globals.dataPointerCachePos + length > globals.dataPointerCacheBytesReadOffset + globals.dataPointerCacheBytes.Length))
                    {
                        if ((globals.dataPointerCacheBytes == null) || globals.dataPointerCacheBytes.Length < length + 100)
                        {
                            int tmplength = globals.fileCacheSize;
                            if (tmplength < length + 100)
                                tmplength = length + 100;
                            globals.dataPointerCacheBytes = new byte[tmplength];
                        }
                        rPointerFile.Seek(globals.dataPointerCachePos, SeekOrigin.Begin);
                        int read = rPointerFile.Read(globals.dataPointerCacheBytes, 0, (int)globals.dataPointerCacheBytes.Length);
                        globals.dataPointerCacheBytesReadOffset = globals.dataPointerCachePos;
                    }
            }
        }

        /**
        * Reads length of the next Row
        *
        * @return
        */
        public int readRowLength(RandomAccessFile rDataFile, bool visszaall)
        {
            // Reads the 4-byte big-endian length prefix at the current position. With visszaall
            // set the position is put back, so the caller is still at the record start; otherwise
            // it ends just after the prefix.
            lock (curWriter.rWriterDataFile) //requires locking for each filePointer
            {
                long sp = 0;
                if (visszaall)
                    sp = getDataFilePointer(rDataFile);
                byte[] bfoglaltHossz = new byte[4];
                if (globals.fileCacheSize != 0)
                {
                    fillDataCache(rDataFile, bfoglaltHossz.Length);
                    // Copies from the buffer at the logical offset inside the window, then
                    // advances the logical position as a read would.
                    Array.Copy(globals.dataCacheBytes, (int)(globals.dataCachePos - globals.dataCacheBytesReadOffset), bfoglaltHossz, 0, bfoglaltHossz.Length);
                    globals.dataCachePos += bfoglaltHossz.Length;
                }
                else
                {
                    if (rDataFile.Read(bfoglaltHossz, 0, bfoglaltHossz.Length) < 0)
                        throw new EndOfStreamException();
                }
                // This length excludes the 4 prefix bytes themselves.
                int foglalttHosszABajtokban = getIntFromBytes(bfoglaltHossz);

                if (visszaall)
                    seekDataPos(rDataFile, sp);
                return foglalttHosszABajtokban;
            }
        }

        /**
        * Reads the row nRow
        *
        * @param nRow
        */
        private MyVector readRow(RandomAccessFile rDataFile, RandomAccessFile rPointerFile, int nRow)
        {
            // Follows row nRow's pointer, reads the prefix and the body, then decodes the body
            // with ReadConvert.
            lock (curWriter.rWriterDataFile) //requires locking for each filePointer
            {
                seekDataRow(rDataFile, rPointerFile, nRow);

                // The record start is the key its in-memory values were stored under, so it is
                // passed on to ReadConvert.
                long origSeek = getDataFilePointer(rDataFile); //requires lock, 

                // Without restore, the position now sits at the first body byte.
                int foglalttHosszABajtokban = readRowLength(rDataFile, false);
                byte[] brec = new byte[foglalttHosszABajtokban];
                if (globals.fileCacheSize != 0)
                {
                    fillDataCache(rDataFile, brec.Length);
                    Array.Copy(globals.dataCacheBytes, (int)(globals.dataCachePos - globals.dataCacheBytesReadOffset), brec, 0, brec.Length);
                    globals.dataCachePos += brec.Length;
                }
                else
                {
                    // Direct read of the still-encrypted body; ReadConvert decrypts it.
                    rDataFile.Read(brec, 0, brec.Length);
                }
                ReadConvert rc = new ReadConvert(this);
                rc.step1(brec, foglalttHosszABajtokban, origSeek);
                return rc.v;
            }
        }

        /// <summary>
        /// Returns the data offset stored in row nRow's pointer after checking the row exists; an
        /// out-of-range row throws ArgumentException.
        /// </summary>
        private long getDataRowPos(RandomAccessFile rPointerFile, int nRow)
        {
            if (nRow < 0 || nRow >= pointerV_size())
                throw new ArgumentException("MyDataStoreFile.getPointer(" + nRow + ")   vPointer.Count:" + pointerV_size());
            return (long)pointerV_ElementAt(rPointerFile, nRow).elementAt(0);
        }

        /// <summary>
        /// Moves the data position to row nRow's record start.
        /// </summary>
        private void seekDataRow(RandomAccessFile rDataFile, RandomAccessFile rPointerFile, int nRow)
        {
            long pointer = getDataRowPos(rPointerFile, nRow);
            seekDataPos(rDataFile, pointer);
        }

        /// <summary>
        /// Stored offsets are taken relative to dataStartOffset, which is 0 for a plain store and
        /// the start of the data section for a merged segment.
        /// </summary>
        private void seekDataPos(RandomAccessFile rDataFile, long pos)
        {
            if (globals.fileCacheSize != 0)
            {
                globals.dataCachePos = globals.dataStartOffset + pos;
                return;
            }
            rDataFile.Seek(globals.dataStartOffset + pos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Used to append records.
        /// </summary>
        private void seekDataEOFPos(RandomAccessFile rDataFile)
        {
            seekDataPos(rDataFile, rDataFile.Length);
        }

        /// <summary>
        /// Pointer rows have a fixed size, so row 3 with 9-byte rows starts at byte 27 of the
        /// pointer section.
        /// </summary>
        private void seekDataPointerRow(RandomAccessFile rPointerFile, int nRow)
        {
            long pos = nRow * globals.dataPointerRowLengthInBytes;//existing values : pointer(8), deleted(1)
            seekDataPointerPos(rPointerFile, pos);
        }

        /// <summary>
        /// Offsets are relative to the pointer section start, which is 0 in a separate pointer file
        /// and after the data section inside a merged file.
        /// </summary>
        private void seekDataPointerPos(RandomAccessFile rPointerFile, long pos)
        {
            if (globals.fileCacheSize != 0)
            {
                globals.dataPointerCachePos = globals.dataPointerStartOffset + pos;
                return;
            }
            rPointerFile.Seek(globals.dataPointerStartOffset + pos, SeekOrigin.Begin);
        }

        private void seekDataPointerEOFPos(RandomAccessFile rPointerFile)
        {
            seekDataPointerPos(rPointerFile, rPointerFile.Length);
        }

        /// <summary>
        /// Appends a pointer row at the end of the pointer file.
        /// </summary>
        private void writeDataPointer(RandomAccessFile rPointerFile, MyVector v2)
        {
            writeDataPointer(rPointerFile, v2, -1);
        }

        /// <summary>
        /// Writes one pointer row, at row nRow or appended for -1, as the 8-byte offset plus the
        /// flag byte, encrypted with the pointer key.
        /// </summary>
        private void writeDataPointer(RandomAccessFile rPointerFile, MyVector v2, int nRow)
        {
            if (nRow >= 0)
                seekDataPointerRow(rPointerFile, nRow);
            else
                seekDataPointerEOFPos(rPointerFile);

            // Values are parsed from their text, so element 0 may be a long or an int and element
            // 1 any bool.
            long pointer = Int64.Parse(v2.elementAt(0).ToString());
            bool b = Boolean.Parse(v2.elementAt(1).ToString());

            int i = 0;

            byte[] bloc;
            byte[] bar = new byte[globals.dataPointerRowLengthInBytes];
            //save the data file position
            bloc = getBytesFromLong(pointer);
            Array.Copy(bloc, 0, bar, i, bloc.Length);
            i += bloc.Length;

            //save if the row was deleted or not
            bloc = getBytesFromBoolean(b);
            Array.Copy(bloc, 0, bar, i, bloc.Length);
            i += bloc.Length;

            //encryption
            MyUtilBase.encrypt(bar, 0, -1, globals.pointerPasswArray, 0);

            // The whole row is written in one call after encryption.
            rPointerFile.Write(bar, 0, bar.Length);
        }

        /// <summary>
        /// Reads and decrypts pointer row nRow and returns it as [long offset, bool flag], the same
        /// shape the in-memory list holds.
        /// </summary>
        private MyVector readDataPointer(RandomAccessFile rPointerFile, int nRow)
        {
            seekDataPointerRow(rPointerFile, nRow);

            MyVector v = new MyVector(2);
            byte[] bar = new byte[globals.dataPointerRowLengthInBytes];
            // In cache mode the row is copied from the pointer buffer and only the logical
            // position advances.
            if (globals.fileCacheSize != 0)
            {
                fillDataPointerCache(rPointerFile, bar.Length);
                Array.Copy(globals.dataPointerCacheBytes, (int) (globals.dataPointerCachePos - globals.dataPointerCacheBytesReadOffset), bar, 0, bar.Length);
                globals.dataPointerCachePos += bar.Length;
            }
            else
            {
                rPointerFile.Read(bar, 0, bar.Length);
            }
            //decryption
            MyUtilBase.encrypt(bar, 0, -1, globals.pointerPasswArray, 0);
            // encrypt is called here with the same key and arguments that writeDataPointer used,
            // before the fields are split out.
            int ij = 0;

            //get the data file position
            byte[] br;
            int length = 8;
            br = new byte[length];
            Array.Copy(bar, ij, br, 0, br.Length);
            ij += length;
            // Bytes 0 to 7 form the big-endian data offset.
            long pointer = getLongFromBytes(br);
            v.Add(pointer);

            //get if the row was deleted or not
            length = 1;
            br = new byte[length];
            Array.Copy(bar, ij, br, 0, br.Length);
            ij += length;
            // Byte 8 is the flag step2 set when the row has in-memory values.
            bool b = getBooleanFromBytes(br);
            v.Add(b);

            return v;
        }

        /// <summary>
        /// Moves the in-memory pointer list to the pointer file and switches to file mode; does
        /// nothing when already in file mode.
        /// </summary>
        public void dataPointerToFile()
        {
            if (!globals.isDataPointersInFile)
            {
                // The count is taken first because the list is emptied below, and in file mode
                // this counter is the row count.
                globals.dataPointersInFileCount = pointerV_size();
                globals.dataPointerFile = new FileInfo(globals.dataPointerFileName);
                curWriter.rWriterDataPointerFile = new RandomAccessFile(globals.dataPointerFile, "rw");
                // Truncated so rows from an earlier file are not read back.
                curWriter.rWriterDataPointerFile.SetLength(0);
                // Gives the other writers sharing these globals their own handle on the new
                // pointer file.
                curWriter.basedOnThis();
                int row;
                for (row = 0; row < pointerV_size(); row++)
                {
                    // isDataPointersInFile is still false here, so this read comes from memory
                    // while the write appends to the file.
                    MyVector v = pointerV_ElementAt(curWriter.rWriterDataPointerFile, row);
                    writeDataPointer(curWriter.rWriterDataPointerFile, v);
                }
                // Clears only the in-memory list, still in memory mode, and keeps inMemoryV, whose
                // entries still belong to the moved rows.
                pointerV_removeAllElements(curWriter.rWriterDataPointerFile, false);
                // The flag is set only after the clear, since in file mode the clear would
                // truncate the file just written.
                globals.isDataPointersInFile = true;
            }
        }
        /// <summary>
        /// Appends a pointer row to the list or to the file, depending on the mode.
        /// </summary>
        private void pointerV_addElement(RandomAccessFile rPointerFile, MyVector v2)
        {
            if (!globals.isDataPointersInFile)
            {
                globals.internalDataPointerV.addElement(v2);
                // Example: with the default threshold of 5000, adding the 5001st row moves all
                // 5001 pointers to the file.
                if (pointerV_size() > curWriter.maxPointerRowBeforeSave)
                {
                    try
                    {
                        dataPointerToFile();
                    }
                    catch (System.IO.IOException e)
                    {
                        MyUtil.errorLog(e);
                    }
                }
            }
            else
            {
                try
                {
                    writeDataPointer(rPointerFile, v2);
                    globals.dataPointersInFileCount++;
                }
                catch (System.IO.IOException e)
                {
                    // In file mode an IO failure is logged and the count is left unchanged.
                    MyUtil.errorLog(e);
                }
            }
        }

        /// <summary>
        /// Replaces row's pointer after dropping the in-memory values stored at its old offset and
        /// its cached decoded copy.
        /// </summary>
        private void pointerV_setElementAt(RandomAccessFile rPointerFile, MyVector v2, int row)
        {
            removeInMemoryRow(rPointerFile, row);
            removeCacheRow(row);
            if (!globals.isDataPointersInFile)
            {
                globals.internalDataPointerV.setElementAt(v2, row);
            }
            else
            {
                try
                {
                    writeDataPointer(rPointerFile, v2, row);
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                }
            }
        }

        /// <summary>
        /// Returns row's pointer vector: in memory mode the stored vector itself, in file mode a
        /// freshly decoded one whose changes do not reach the file.
        /// </summary>
        private MyVector pointerV_ElementAt(RandomAccessFile rPointerFile, int row)
        {
            if (!globals.isDataPointersInFile)
            {
                return (MyVector)globals.internalDataPointerV.elementAt(row);
            }
            else
            {
                try
                {
                    return readDataPointer(rPointerFile, row);
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                    // On an IO error the caller gets null after the error is logged.
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes row's pointer so later rows move up by one; the record bytes stay in the data
        /// file.
        /// </summary>
        private void pointerV_removeElementAt(RandomAccessFile rPointerFile, int row)
        {
            removeInMemoryRow(rPointerFile, row);
            // The whole row cache is cleared because every cached row number after the removed one
            // now names a different row.
            removeAllCacheRow(); //itt nem hastha csak a kivetetet sort kitorolni
            if (!globals.isDataPointersInFile)
            {
                globals.internalDataPointerV.removeElementAt(row);
            }
            else
            {
                // In file mode, deleting a row shifts every later pointer down by one row. This
                // costs time linear in the remaining rows. The moved rows keep their in-memory
                // values.
                for (int i = row + 1; i < globals.dataPointersInFileCount; i++)
                {
                    MyVector v = pointerV_ElementAt(rPointerFile, i);
                    writeDataPointer(rPointerFile, v, i - 1);
                }
                globals.dataPointersInFileCount--;
            }
        }

        /// <summary>
        /// Empties the pointer list or truncates the pointer file, and clears the row cache;
        /// withMemoryInit also discards every in-memory value.
        /// </summary>
        private void pointerV_removeAllElements(RandomAccessFile rPointerFile, bool withMemoryInit)
        {
            removeAllCacheRow();
            if (withMemoryInit)
            {
                globals.inMemoryV.removeAllElements();
            }
            if (!globals.isDataPointersInFile)
            {
                globals.internalDataPointerV.removeAllElements();
            }
            else
            {
                try
                {
                    rPointerFile.SetLength(0);
                    globals.dataPointersInFileCount = 0;
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                }
            }
        }
        /// <summary>
        /// Row count of the unfiltered store: the list size in memory mode, the maintained counter
        /// in file mode.
        /// </summary>
        private int pointerV_size()
        {
            if (!globals.isDataPointersInFile)
            {
                if (globals.internalDataPointerV != null)
                    return globals.internalDataPointerV.Count;
                else
                    return 0;
            }
            else
            {
                return globals.dataPointersInFileCount;
            }
        }

        /**
        *
        * Erasing filter
        *
        */
        public void eraseFilter()
        {
            // Closes and deletes the filter list and clears the expression; with no filter set it
            // only clears the expression.
            if (globals.isFiltered)
            {
                try
                {
                    if (curWriter.rWriterFilteredDataRowPointerFile != null)
                    {
                        curWriter.rWriterFilteredDataRowPointerFile.Close();
                        curWriter.rWriterFilteredDataRowPointerFile = null;
                    }
                    // With this writer's filter handle now null, basedOnThis closes the other
                    // writers' handles on the same file before it is deleted.
                    curWriter.basedOnThis();
                    if (globals.filteredDataRowPointerFile != null)
                        globals.filteredDataRowPointerFile.Delete();
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.msgError(e);
                }
                globals.filteredDataRowPointerFile = null;
                // A later filter list is spilled under a new name.
                globals.filteredDataRowPointerFileName = globals.filteredDataRowPointerFileName + "0";
                globals.internalFilteredDataRowPointerV = new MyVector();
                globals.isFilteredDataRowPointersInFile = false;
                globals.filteredDataRowPointersInFileCount = 0;
            }
            globals.isFiltered = false;
            globals.filterExpression = "";
        }

        /// <summary>
        /// True after a successful setFilter and until eraseFilter.
        /// </summary>
        public bool isFiltered()
        {
            return globals.isFiltered;
        }

        public string getFilter()
        {
            return globals.filterExpression;
        }

        /// <summary>
        /// Builds a filter list of the rows for which filterStr evaluates to true. With a filter
        /// already active, candidate row i is a visible row and is mapped to its base row, so the
        /// new filter narrows the old one. Returns false, after showing a message, when the
        /// expression yields a non-boolean or evaluation throws.
        /// </summary>
        public bool setFilter(string extraNameCharacters, string filterStr, bool filterExpressionAddition)
        {
            int i;
            // prev* and temp* hold two full sets of filter-list state, so while a filter is active
            // the old list can still be read for mapping while the new one is built.
            RandomAccessFile prevF = curWriter.rWriterFilteredDataRowPointerFile;
            FileInfo prevF2 = globals.filteredDataRowPointerFile;
            string prevF3 = globals.filteredDataRowPointerFileName;
            MyVector prevF4 = globals.internalFilteredDataRowPointerV;
            bool prevF5 = globals.isFilteredDataRowPointersInFile;
            int prevF6 = globals.filteredDataRowPointersInFileCount;
            RandomAccessFile tempF = null;
            FileInfo tempF2 = null;
            // The new list's file name gets a trailing "0", so if it spills it does not overwrite
            // the old list's file.
            string tempF3 = globals.filteredDataRowPointerFileName + "0";
            MyVector tempF4 = new MyVector();
            bool tempF5 = false;
            int tempF6 = 0;

            // One calculator is reused for every row; setExpression binds it to row i before each
            // calculate.
            MyCalc calc = new MyCalc(extraNameCharacters);
            calc.parentDataStore = parentDataStore;
            try
            {
                for (i = 0; i < parentDataStore.getRowCount(); i++)
                {
                    calc.setExpression(filterStr, i);
                    object o = calc.calculate();
                    // The test is on the result type: a non-boolean result stops the whole filter
                    // instead of counting as true or false.
                    if (o is bool) //not int
                    {
                        Boolean b = (Boolean)o;
                        if (b)
                        {
                            MyVector v = new MyVector(1);
                            int act = i;
                            // Example: if the old filter shows base rows 4, 9 and 12, a true
                            // result for visible row 1 stores base row 9.
                            if (globals.isFiltered)
                            {
                                act = Convert.ToInt32(filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, act).elementAt(0));
                            }
                            // Stored as a long; getRow converts it back with int.Parse on its
                            // text.
                            v.addElement((long)act);
                            // Swaps the globals to the new list, because
                            // filteredPointerV_addElement works only on the globals.
                            if (globals.isFiltered)
                            {
                                prevF = curWriter.rWriterFilteredDataRowPointerFile;
                                prevF2 = globals.filteredDataRowPointerFile;
                                prevF3 = globals.filteredDataRowPointerFileName;
                                prevF4 = globals.internalFilteredDataRowPointerV;
                                prevF5 = globals.isFilteredDataRowPointersInFile;
                                prevF6 = globals.filteredDataRowPointersInFileCount;
                                curWriter.rWriterFilteredDataRowPointerFile = tempF;
                                globals.filteredDataRowPointerFile = tempF2;
                                globals.filteredDataRowPointerFileName = tempF3;
                                globals.internalFilteredDataRowPointerV = tempF4;
                                globals.isFilteredDataRowPointersInFile = tempF5;
                                globals.filteredDataRowPointersInFileCount = tempF6;
                            }
                            filteredPointerV_addElement(curWriter.rWriterFilteredDataRowPointerFile, v);
                            // Saves the new list's state, which may have moved to a file during
                            // the add, and restores the old list for the next mapping lookup.
                            if (globals.isFiltered)
                            {
                                tempF = curWriter.rWriterFilteredDataRowPointerFile;
                                tempF2 = globals.filteredDataRowPointerFile;
                                tempF3 = globals.filteredDataRowPointerFileName;
                                tempF4 = globals.internalFilteredDataRowPointerV;
                                tempF5 = globals.isFilteredDataRowPointersInFile;
                                tempF6 = globals.filteredDataRowPointersInFileCount;
                                curWriter.rWriterFilteredDataRowPointerFile = prevF;
                                globals.filteredDataRowPointerFile = prevF2;
                                globals.filteredDataRowPointerFileName = prevF3;
                                globals.internalFilteredDataRowPointerV = prevF4;
                                globals.isFilteredDataRowPointersInFile = prevF5;
                                globals.filteredDataRowPointersInFileCount = prevF6;
                            }
                        }
                    }
                    else
                    {
                        // Aborts on the first non-boolean result, showing the expression, the
                        // value and its type.
                        MyUtilBase.msgError(MyUtil.fordit("This is not a boolean expression") + ":\n   " + filterStr + "\n" + MyUtil.fordit("Result:") + o + "\n" + MyUtil.fordit("Type:") + o.GetType());
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                MyUtil.msgError(exc);
                return false;
            }
            // Only now is the old list discarded: its handle is closed, its file deleted and the
            // other writers' handles on it closed by basedOnThis.
            if (globals.isFiltered)
            {
                try
                {
                    if (curWriter.rWriterFilteredDataRowPointerFile != null)
                    {
                        curWriter.rWriterFilteredDataRowPointerFile.Close();
                        curWriter.rWriterFilteredDataRowPointerFile = null;
                    }
                    if (globals.filteredDataRowPointerFile != null)
                        globals.filteredDataRowPointerFile.Delete();
                    curWriter.basedOnThis();
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.msgError(e);
                }
                // Installs the new list, then basedOnThis opens a handle on it for the other
                // writers if it is in a file.
                curWriter.rWriterFilteredDataRowPointerFile = tempF;
                globals.filteredDataRowPointerFile = tempF2;
                globals.filteredDataRowPointerFileName = tempF3;
                globals.internalFilteredDataRowPointerV = tempF4;
                globals.isFilteredDataRowPointersInFile = tempF5;
                globals.filteredDataRowPointersInFileCount = tempF6;
                curWriter.basedOnThis();
            }
            // isFiltered is set only here, so during the loop above it still describes the old
            // filter.
            globals.isFiltered = true;
            // Example: with the existing expression "a>1" and filterStr "b<2", addition mode
            // stores "(a>1) AND b<2", otherwise the expression becomes "b<2"; the text is only
            // recorded, as the rows were selected above.
            if (filterExpressionAddition)
            {
                if ((globals.filterExpression == null) || "".Equals(globals.filterExpression))
                {
                    globals.filterExpression = filterStr;
                }
                else
                {
                    globals.filterExpression = "(" + globals.filterExpression + ") AND " + filterStr;
                }
            }
            else
            {
                globals.filterExpression = filterStr;
            }
            return true;
        }

        /// <summary>
        /// Evaluates expStr for row nRow with a fresh calculator bound to the owning store.
        /// </summary>
        public object getExpression(string extraNameCharacters, string expStr, int nRow)
        {
            MyCalc calc = new MyCalc(extraNameCharacters);
            calc.parentDataStore = parentDataStore;
            calc.setExpression(expStr, nRow);
            return calc.calculate();
        }

        /// <summary>
        /// Filter rows are 8 bytes, so row 5 starts at byte 40.
        /// </summary>
        private void seekFilteredDataRowPointerRow(RandomAccessFile rFilteredPointerFile, int nRow)
        {
            long pos = nRow * globals.filteredDataRowPointerRowLengthInBytes;
            seekFilteredDataRowPointerPos(rFilteredPointerFile, pos);
        }

        /// <summary>
        /// The filter file is always accessed directly; the block cache does not apply to it.
        /// </summary>
        private void seekFilteredDataRowPointerPos(RandomAccessFile rFilteredPointerFile, long pos)
        {
            rFilteredPointerFile.Seek(globals.filteredDataRowPointerStartOffset + pos, SeekOrigin.Begin);
        }

        private void seekFilteredDataRowPointerEOFPos(RandomAccessFile rFilteredPointerFile)
        {
            seekFilteredDataRowPointerPos(rFilteredPointerFile, rFilteredPointerFile.Length);
        }

        private void writeFilteredDataRowPointer(RandomAccessFile rFilteredPointerFile, MyVector v2)
        {
            writeFilteredDataRowPointer(rFilteredPointerFile, v2, -1);
        }

        /// <summary>
        /// Writes one filter row as an 8-byte big-endian base row number, unencrypted, at row nRow
        /// or appended for -1.
        /// </summary>
        private void writeFilteredDataRowPointer(RandomAccessFile rFilteredPointerFile, MyVector v2, int nRow)
        {
            if (nRow >= 0)
                seekFilteredDataRowPointerRow(rFilteredPointerFile, nRow);
            else
                seekFilteredDataRowPointerEOFPos(rFilteredPointerFile);

            long pointer = Int64.Parse(v2.elementAt(0).ToString());

            int i = 0;

            byte[] bloc;
            byte[] bar = new byte[globals.filteredDataRowPointerRowLengthInBytes];
            //save the data file position
            bloc = getBytesFromLong(pointer);
            // Copies into the start of the row buffer; the row has no other field.
            Array.Copy(bloc, bar, bloc.Length);
            i += bloc.Length;

            rFilteredPointerFile.Write(bar, 0, bar.Length);
        }

        /// <summary>
        /// Reads filter row nRow and returns it as a one-element vector holding the base row as a
        /// long.
        /// </summary>
        private MyVector readFilteredDataRowPointer(RandomAccessFile rFilteredPointerFile, int nRow)
        {
            seekFilteredDataRowPointerRow(rFilteredPointerFile, nRow);

            MyVector v = new MyVector(1);
            byte[] bar = new byte[globals.filteredDataRowPointerRowLengthInBytes];

            rFilteredPointerFile.Read(bar, 0, bar.Length);

            int ij = 0;

            //get the data file position
            byte[] br;
            int length = 8;
            br = new byte[length];
            Array.Copy(bar, br, br.Length);
            long pointer = getLongFromBytes(br);
            v.Add(pointer);

            return v;
        }

        /// <summary>
        /// Moves the in-memory filter list to the filter file in the same order of steps as
        /// dataPointerToFile: count, open and truncate, copy, clear, then switch mode.
        /// </summary>
        public void filteredDataRowPointerToFile()
        {
            if (!globals.isFilteredDataRowPointersInFile)
            {
                globals.filteredDataRowPointersInFileCount = filteredPointerV_size();
                globals.filteredDataRowPointerFile = new FileInfo(globals.filteredDataRowPointerFileName);
                curWriter.rWriterFilteredDataRowPointerFile = new RandomAccessFile(globals.filteredDataRowPointerFile, "rw");
                curWriter.rWriterFilteredDataRowPointerFile.SetLength(0);
                curWriter.basedOnThis();
                int row;
                for (row = 0; row < filteredPointerV_size(); row++)
                {
                    MyVector v = filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, row);
                    writeFilteredDataRowPointer(curWriter.rWriterFilteredDataRowPointerFile, v);
                }
                filteredPointerV_removeAllElements(curWriter.rWriterFilteredDataRowPointerFile);
                globals.isFilteredDataRowPointersInFile = true;
            }
        }
        /// <summary>
        /// Appends a filter row, moving the list to a file when it exceeds the writer's
        /// maxPointerRowBeforeSave.
        /// </summary>
        private void filteredPointerV_addElement(RandomAccessFile rFilteredPointerFile, MyVector v2)
        {
            if (!globals.isFilteredDataRowPointersInFile)
            {
                globals.internalFilteredDataRowPointerV.addElement(v2);
                if (filteredPointerV_size() > curWriter.maxPointerRowBeforeSave)
                {
                    try
                    {
                        filteredDataRowPointerToFile();
                    }
                    catch (System.IO.IOException e)
                    {
                        MyUtil.errorLog(e);
                    }
                }
            }
            else
            {
                try
                {
                    writeFilteredDataRowPointer(rFilteredPointerFile, v2);
                    globals.filteredDataRowPointersInFileCount++;
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                }
            }
        }

        /// <summary>
        /// Replaces a filter row after calling removeInMemoryRow and removeCacheRow with the same
        /// row number.
        /// </summary>
        private void filteredPointerV_setElementAt(RandomAccessFile rFilteredPointerFile, MyVector v2, int row)
        {
            removeInMemoryRow(rFilteredPointerFile, row);
            removeCacheRow(row);
            if (!globals.isFilteredDataRowPointersInFile)
            {
                globals.internalFilteredDataRowPointerV.setElementAt(v2, row);
            }
            else
            {
                try
                {
                    writeFilteredDataRowPointer(rFilteredPointerFile, v2, row);
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                }
            }
        }

        /// <summary>
        /// Returns a filter row's vector, from memory or decoded from the file; null after a logged
        /// IO error.
        /// </summary>
        private MyVector filteredPointerV_ElementAt(RandomAccessFile rFilteredPointerFile, int row)
        {
            if (!globals.isFilteredDataRowPointersInFile)
            {
                return (MyVector)globals.internalFilteredDataRowPointerV.elementAt(row);
            }
            else
            {
                try
                {
                    return readFilteredDataRowPointer(rFilteredPointerFile, row);
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes a visible row from the filter and shifts later filter rows up; the base row and
        /// its record are untouched.
        /// </summary>
        private void filteredPointerV_removeElementAt(RandomAccessFile rFilteredPointerFile, int row)
        {
            removeInMemoryRow(rFilteredPointerFile, row);
            removeAllCacheRow(); //itt nem hastha csak a kivetetet sort kitorolni
            if (!globals.isFilteredDataRowPointersInFile)
            {
                globals.internalFilteredDataRowPointerV.removeElementAt(row);
            }
            else
            {
                for (int i = row + 1; i < globals.filteredDataRowPointersInFileCount; i++)
                {
                    MyVector v = filteredPointerV_ElementAt(rFilteredPointerFile, i);
                    writeFilteredDataRowPointer(rFilteredPointerFile, v, i - 1);
                }
                globals.filteredDataRowPointersInFileCount--;
            }
        }

        /// <summary>
        /// Empties the filter list or truncates its file, and clears the row cache.
        /// </summary>
        private void filteredPointerV_removeAllElements(RandomAccessFile rFilteredPointerFile)
        {
            removeAllCacheRow();
            if (!globals.isFilteredDataRowPointersInFile)
            {
                globals.internalFilteredDataRowPointerV.removeAllElements();
            }
            else
            {
                try
                {
                    rFilteredPointerFile.SetLength(0);
                    globals.filteredDataRowPointersInFileCount = 0;
                }
                catch (System.IO.IOException e)
                {
                    MyUtil.errorLog(e);
                }
            }
        }
        /// <summary>
        /// Number of visible rows while a filter is active.
        /// </summary>
        private int filteredPointerV_size()
        {
            if (!globals.isFilteredDataRowPointersInFile)
            {
                if (globals.internalFilteredDataRowPointerV != null)
                    return globals.internalFilteredDataRowPointerV.Count;
                else
                    return 0;
            }
            else
            {
                return globals.filteredDataRowPointersInFileCount;
            }
        }

        /// <summary>
        /// Drops the in-memory values of row nRow, found by the data offset in its pointer; with no
        /// in-memory values at all the pointer is not even read.
        /// </summary>
        private void removeInMemoryRow(RandomAccessFile rPointerFile, int nRow)
        {
            if (globals.inMemoryV.Count > 0)
            {
                long pointer = getDataRowPos(rPointerFile, nRow);
                int i = getInMemoryRowNumber(pointer);
                if (i != -1)
                {
                    globals.inMemoryV.removeElementAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the index of the in-memory row stored at the given file pointer, -1 if none
        /// </summary>
        /// <param name="pointer">filepointer-value</param>
        /// <returns></returns>
        public int getInMemoryRowNumber(long pointer)
        {
            // Linear scan of inMemoryV comparing each entry's element 0 with the offset; the first
            // match wins.
            int i;
            int ret = -1;
            for (i = 0; i < globals.inMemoryV.Count; i++)
            {
                if ((long)((MyVector)globals.inMemoryV.elementAt(i)).elementAt(0) == pointer)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Empties the row cache: the lists when they are in use, and the last-row entry in every
        /// case.
        /// </summary>
        private void removeAllCacheRow()
        {
            if (curWriter.maxCacheRow != 1)
            {
                curWriter.cacheNoV.removeAllElements();
                curWriter.cacheRecV.removeAllElements();
            }
            curWriter.lastCacheRow = -1;
            curWriter.lastCacheRowV = null;
        }

        /// <summary>
        /// removes the row nRow from the cache (the cache list is used only if maxCacheRow != 1)
        /// </summary>
        /// <param name="nRow"></param>
        private void removeCacheRow(int nRow)
        {
            // The last-row entry is cleared whatever row it held.
            curWriter.lastCacheRow = -1;
            curWriter.lastCacheRowV = null;
            if (curWriter.maxCacheRow != 1)
            {
                int index = getCacheRowIndex(nRow);
                if (index != -1)
                {
                    curWriter.cacheNoV.removeElementAt(index);
                    curWriter.cacheRecV.removeElementAt(index);
                    // After removing a slot the round-robin index steps back, but not below 0.
                    curWriter.cacheCurRow--;
                    if (curWriter.cacheCurRow < 0)
                        curWriter.cacheCurRow = 0;
                }
            }
        }

        /// <summary>
        /// -1 =nincs a cacheben
        /// </summary>
        /// <param name="nRow"></param>
        /// <returns></returns>
        private int getCacheRowIndex(int nRow)
        {
            // Index of nRow in cacheNoV, or -1 when it is absent or the list cache is off.
            int i, j;
            int ret = -1;
            if (curWriter.maxCacheRow != 1)
            {
                for (i = 0, j = curWriter.cacheNoV.Count; i < j; i++)
                {
                    if ((int)curWriter.cacheNoV.elementAt(i) == nRow)
                    {
                        ret = i;
                        break;
                    }
                }
            }
            return ret;
        }

        /**
        * Sets a maximal number of rows which are kept
        * in memory because of optimalization reasons.
        *
        * @param i
        */
        public void setMaxCacheRow(int i)
        {
            // Values below 1 become 1, which turns the list cache off and leaves only the last-row
            // entry.
            curWriter.maxCacheRow = i;
            if (curWriter.maxCacheRow < 1)
                curWriter.maxCacheRow = 1;
        }

        /// <summary>
        /// Returns the cached decoded row for nRow, or null. The vector returned is the same object
        /// stored in the cache, so changes to it show up in later getRow results.
        /// </summary>
        private MyVector getCache(int nRow)
        {
            if (curWriter.lastCacheRow == nRow)
            {
                // Fast path for repeated reads of the same row.
                return curWriter.lastCacheRowV;
            }
            if (curWriter.maxCacheRow != 1)
            {
                int index = getCacheRowIndex(nRow);
                if (index != -1)
                {
                    curWriter.lastCacheRow = nRow;
                    curWriter.lastCacheRowV = (MyVector)curWriter.cacheRecV.elementAt(index);
                    return curWriter.lastCacheRowV;
                }
            }
            return null;
        }
        /// <summary>
        /// Records v as the last row and, when the list cache is on, stores it in a free slot or
        /// overwrites the next slot round-robin.
        /// </summary>
        private void addCache(int nRow, MyVector v)
        {
            curWriter.lastCacheRow = nRow;
            curWriter.lastCacheRowV = v;
            if (curWriter.maxCacheRow != 1)
            {
                // A row that MyDataStoreBase.isVectorTooBig rejects turns the list cache off for
                // this writer and empties it.
                if (curWriter.maxCacheRow != 1 && MyDataStoreBase.isVectorTooBig(v))
                {
                    curWriter.maxCacheRow = 1;
                    removeAllCacheRow();
                }
                if (curWriter.cacheNoV.Count < curWriter.maxCacheRow)
                {
                    curWriter.cacheNoV.Add(nRow);
                    curWriter.cacheRecV.Add(v);
                }
                else
                {
                    // Example: with maxCacheRow 3, a full list and cacheCurRow 0, the next row
                    // overwrites slot 1, then slot 2, then slot 0 again.
                    curWriter.cacheCurRow++;
                    if (curWriter.cacheCurRow >= curWriter.maxCacheRow)
                        curWriter.cacheCurRow = 0;
                    curWriter.cacheNoV.setElementAt(nRow, curWriter.cacheCurRow);
                    curWriter.cacheRecV.setElementAt(v, curWriter.cacheCurRow);
                }
            }
        }

        /// <summary>
        /// Swaps row for two rows
        /// </summary>
        /// <param name="i">first row to be swaped</param>
        /// <param name="j">second row</param>
        public void swapRow(int i, int j)
        {
            // Swaps two rows by exchanging their pointers, or their filter entries; the records in
            // the data file do not move.
            lock (curWriter.rWriterDataFile)
            {
                if (!globals.isFiltered)
                {
                    MyVector v1 = pointerV_ElementAt(curWriter.rWriterDataPointerFile, i);
                    MyVector v2 = pointerV_ElementAt(curWriter.rWriterDataPointerFile, j);
                    // Both vectors are read before the first write.
                    pointerV_setElementAt(curWriter.rWriterDataPointerFile, v1, j);
                    pointerV_setElementAt(curWriter.rWriterDataPointerFile, v2, i);
                }
                else
                {
                    MyVector v1 = filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, i);
                    MyVector v2 = filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, j);
                    filteredPointerV_setElementAt(curWriter.rWriterFilteredDataRowPointerFile, v1, j);
                    filteredPointerV_setElementAt(curWriter.rWriterFilteredDataRowPointerFile, v2, i);
                }
            }
        }

        /// <summary>
        /// Reads the row with the given number
        /// </summary>
        /// <param name="nRow">nRow the number of the Row which will be read</param>
        /// <returns>the row values, null on error</returns>
        public MyVector getRow(int nRow)
        {
            // Reads a visible row: mapped through the filter if one is active, then taken from the
            // cache, or read from the file and cached.
            lock (curWriter.rWriterDataFile)
            {
                MyVector v = null;
                try
                {
                    if (globals.isFiltered)
                    {
                        // The filter entry's base row number is converted through its text.
                        nRow = int.Parse((filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, nRow).elementAt(0)).ToString());
                    }
                    v = getCache(nRow);
                    if (v == null)
                    {
                        v = readRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, nRow);
                        addCache(nRow, v);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is shown to the user and null is returned.
                    MyUtil.msgError(e);
                }
                return v;
            }
        }
        /// <summary>
        /// Replaces a visible row's values; the record is rewritten in place when the new encoding
        /// is no longer than the old one and appended otherwise. Returns false only on IOException.
        /// </summary>
        public bool setRow(MyVector v, int nRow)
        {
            lock (curWriter.rWriterDataFile)
            {
                try
                {
                    if (globals.isFiltered)
                    {
                        nRow = int.Parse((filteredPointerV_ElementAt(curWriter.rWriterFilteredDataRowPointerFile, nRow).elementAt(0)).ToString());
                    }
                    writeRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, v, nRow);
                }
                catch (System.IO.IOException exc)
                {
                    MyUtil.msgError(exc);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Appends a row; with a filter active the row is also added to the filter.
        /// </summary>
        public bool addRow(MyVector v)
        {
            lock (curWriter.rWriterDataFile)
            {
                return insertRow(v, -1);
            }
        }

        /// <summary>
        /// Writes a row through the three-argument writeRow, at the data file's current position
        /// without seeking, and lets exceptions reach the caller.
        /// </summary>
        public void addRowWithThrows(MyVector v)
        {
            lock (curWriter.rWriterDataFile)
            {
                writeRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, v);
            }
        }

        /// <summary>
        /// With nRow -1 the row is appended; with an nRow inside the current range the write takes
        /// the same path as setRow and replaces that row's pointer.
        /// </summary>
        public bool insertRow(MyVector v, int nRow)
        {
            lock (curWriter.rWriterDataFile)
            {
                try
                {
                    if (globals.isFiltered)
                    {
                        // While filtered, the row goes to the end of the base rows whatever nRow
                        // was.
                        nRow = -1; //eof
                    }
                    writeRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, v, nRow);
                    if (globals.isFiltered)
                    {
                        MyVector fv = new MyVector(1);
                        // The new base row is the last one, so its number is the pointer count
                        // minus 1; it is stored as an int, where setFilter stores longs.
                        fv.addElement(pointerV_size() - 1);
                        filteredPointerV_addElement(curWriter.rWriterFilteredDataRowPointerFile, fv);
                    }
                }
                catch (System.IO.IOException exc)
                {
                    MyUtil.msgError(exc);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Removes a visible row: from the base pointer list when unfiltered, otherwise only from
        /// the filter list, leaving the base row in place.
        /// </summary>
        public void removeRow(int nRow)
        {
            lock (curWriter.rWriterDataFile)
            {
                if (!globals.isFiltered)
                {
                    pointerV_removeElementAt(curWriter.rWriterDataPointerFile, nRow);
                }
                else
                {
                    filteredPointerV_removeElementAt(curWriter.rWriterFilteredDataRowPointerFile, nRow);
                }
            }
        }

        /// <summary>
        /// Unfiltered, both the data file and the pointers are emptied, in-memory values included;
        /// filtered, only the filter list is emptied and the base rows stay.
        /// </summary>
        public bool removeAllRows()
        {
            lock (curWriter.rWriterDataFile)
            {
                if (!globals.isFiltered)
                {
                    try
                    {
                        curWriter.rWriterDataFile.SetLength(0);
                    }
                    catch (System.IO.IOException exc)
                    {
                        MyUtil.msgError(exc);
                        return false;
                    }
                    pointerV_removeAllElements(curWriter.rWriterDataPointerFile, true);
                }
                else
                {
                    try
                    {
                        // A filtered view still held in memory has no file to cut.
                        if (curWriter.rWriterFilteredDataRowPointerFile != null)
                            curWriter.rWriterFilteredDataRowPointerFile.SetLength(0);
                    }
                    catch (System.IO.IOException e)
                    {
                        MyUtil.msgError(e);
                        return false;
                    }
                    filteredPointerV_removeAllElements(curWriter.rWriterFilteredDataRowPointerFile);
                }
                return true;
            }
        }

        /// <summary>
        /// Counts visible rows: filter entries when filtered, base rows otherwise.
        /// </summary>
        public int getRowCount()
        {
            lock (curWriter.rWriterDataFile)
            {
                if (!globals.isFiltered)
                {
                    return pointerV_size();
                }
                return filteredPointerV_size();
            }
        }


        /**
        * Merges all the data and the headers to one single file
        * The small files will be left untouched
        *
        * データを1つのファイルにマージする
        * CLOSE以前なら使えるが、CLOSE以降、UPDATE、INSERT以降は、チェックてきるの必要あり
        *
        * @param mergeDataFileName output merge datafile filename
        *
        */
        public void merge(string mergeDataFileName)
        {
            //open the files
            RandomAccessFile mergeRWriterDataFile = new RandomAccessFile(new FileInfo(mergeDataFileName), "rw");
            // Overwrites any existing output file.
            mergeRWriterDataFile.SetLength(0);
            int seged;
            byte[] bar;
            // Pointers must be in the pointer file, because the copy loops read them from it.
            dataPointerToFile();
            // The rows are copied back to back, without the bytes that removed or rewritten rows
            // left in the data file, so their new offsets and the data length are counted first.
            MyVector mergedDataPointerV = new MyVector();
            // Example: rows with body lengths 10 and 20 get merged offsets 0 and 14 and a data
            // section of 38 bytes, since each record adds its 4-byte prefix.
            long mergedDataLength = 0;
            for (int i = 0; i < getRowCount(); i++)
            {
                mergedDataPointerV.Add(mergedDataLength);
                seekDataRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, i);
                mergedDataLength += 4 + readRowLength(curWriter.rWriterDataFile, false);
            }

            //file format: SU + 1 + header vectors + N * (record length and record) + N * data pointer
            mergeRWriterDataFile.Write(BitConverter.GetBytes('S'), 0, 1);//magic 2 bytes
            mergeRWriterDataFile.Write(BitConverter.GetBytes('U'), 0, 1);//magic 2 bytes
            bar = new byte[1];
            bar[0] = 1;
            // Version byte 1; loadMergedDb rejects any other value.
            mergeRWriterDataFile.Write(bar, 0, bar.Length);//versionNumber 1 byte;


            // Twelve column metadata vectors, then a vector of scalars, then the tag count and one
            // vector per tag; loadMergedDb reads them back in exactly this order.
            MyVector bigVector = new MyVector();
            bigVector.Add(parentDataStore.getColumnHeaders());
            bigVector.Add(parentDataStore.getColumnNames());
            bigVector.Add(parentDataStore.getColumnSqlNames());
            bigVector.Add(parentDataStore.getColumnClasses());
            bigVector.Add(parentDataStore.getColumnDisplaySizes());
            bigVector.Add(parentDataStore.getColumnDbTypes());
            bigVector.Add(parentDataStore.getColumnDbTypeNames());
            bigVector.Add(parentDataStore.getColumnPrecisions());
            bigVector.Add(parentDataStore.getColumnScales());
            bigVector.Add(parentDataStore.getColumnNullables());
            bigVector.Add(parentDataStore.getColumnAutoIncrements());
            bigVector.Add(parentDataStore.getColumnRowIdentifiers());

            MyVector smallVector = new MyVector();
            smallVector.Add(parentDataStore.getColumnCount());
            smallVector.Add(parentDataStore.getCatalogName());
            smallVector.Add(parentDataStore.getSchemaName());
            smallVector.Add(parentDataStore.getTableName());
            smallVector.Add(parentDataStore.getSQL());
            smallVector.Add(parentDataStore.getCharsetName());

            // Besides the table details, the scalars carry what the loader needs to locate the
            // sections: pointer row count, pointer row size, data section length and pointer
            // section length.
            smallVector.Add(globals.dataPointersInFileCount);
            smallVector.Add(globals.dataPointerRowLengthInBytes);
            smallVector.Add(mergedDataLength);
            // Pointer section length; for example 2 rows of 9 bytes give 18.
            smallVector.Add((long)getRowCount() * globals.dataPointerRowLengthInBytes);
            bigVector.Add(smallVector);

            smallVector = new MyVector();
            smallVector.Add(parentDataStore.tagHashMap.Count);
            bigVector.Add(smallVector);

            // One record per tag, [key, value]; keys and values are encoded by WriteConvert like
            // row values.
            foreach (KeyValuePair<object, object> object2 in parentDataStore.tagHashMap)
            {
                smallVector = new MyVector();
                smallVector.Add(object2.Key);
                smallVector.Add(object2.Value);
                bigVector.Add(smallVector);
            }

            //first all the header information
            for (int i = 0; i < bigVector.Count; i++)
            {
                // Header vectors use the same record format and key as rows, so the loader decodes
                // them with ReadConvert.
                WriteConvert wc = new WriteConvert((MyVector)bigVector[i], this);
                wc.step1();
                // Offset 0 is passed because header records have no pointer; in-memory values in
                // them are not written to the output.
                wc.step2(0);
                mergeRWriterDataFile.Write(wc.bfullrec, 0, wc.bfullrec.Length);
            }


            //second copy the data rows (!!!! not the file because of deleteRow method)
            int noOfRows = getRowCount();
            // Copies live rows only, in row order, so bytes left behind by removed or relocated
            // records are dropped.
            for (int i = 0; i < noOfRows; i++)
            {
                int nRow = i;
                seekDataRow(curWriter.rWriterDataFile, curWriter.rWriterDataPointerFile, nRow);
                // With no file cache, the restore leaves the file at the record start, so the two
                // reads below take the 4-byte prefix and then the body.
                int foglalttHosszABajtokban = readRowLength(curWriter.rWriterDataFile, true);

                bar = new byte[4];
                if (curWriter.rWriterDataFile.Read(bar, 0, bar.Length) < 0)
                    throw new EndOfStreamException();
                byte[] data = new byte[foglalttHosszABajtokban];
                curWriter.rWriterDataFile.Read(data, 0, data.Length);

                // The bytes are copied still encrypted, and the merged file is read with the same
                // key.
                mergeRWriterDataFile.Write(bar, 0, bar.Length);
                mergeRWriterDataFile.Write(data, 0, data.Length);

            }

            //third copy the pointers rows (!!!! not the file because of deleteRow method)
            for (int i = 0; i < noOfRows; i++)
            {
                int nRow = i;
                // Each pointer keeps its flag byte, but its offset is replaced with the row's
                // merged offset computed above.
                MyVector v = readDataPointer(curWriter.rWriterDataPointerFile, nRow);
                v.setElementAt(mergedDataPointerV[nRow], 0);
                // Appends the pointer row to the output, encrypted with the pointer key.
                writeDataPointer(mergeRWriterDataFile, v);
            }
            //close output file
            mergeRWriterDataFile.Close();
        }

        /**
        * Concatenates all files, for each file
        * fileCopy( String mergeDataFileName1,String mergeDataFileName2, String outputDataFileName)  is called
        *
        * @param mergeDataFileNameV
        * @param outputDataFileName output file
        * @param deleteAll if true all the input files are deleted
        */
        public static void fileCopy(MyVector mergeDataFileNameV, string outputDataFileName, bool deleteAll)
        {
            // Concatenates the listed files in order into outputDataFileName, two at a time.
            // Example: for [A, B, C], A and B go to xdb_temp1, then xdb_temp1 and C go to the
            // output and xdb_temp1 is deleted. A list of one file writes nothing.
            string dataFileName = null;
            for (int i = 0; i < mergeDataFileNameV.Count; i++)
            {
                if (i == 0)
                {
                    dataFileName = (string)mergeDataFileNameV[i];
                    continue;
                }
                string mergeDataFileName = (string)mergeDataFileNameV[i];
                // Intermediate files are named by loop index, relative to the current directory.
                string temporaryDataFileName = "xdb_temp" + i;
                if (i == mergeDataFileNameV.Count - 1)
                    temporaryDataFileName = outputDataFileName;
                fileCopy(dataFileName, mergeDataFileName, temporaryDataFileName);
                // Each intermediate result is deleted after use. The input files are left to
                // deleteAll.
                if (i > 1)
                    new FileInfo(dataFileName).Delete();
                // The result of this step becomes the left input of the next one.
                dataFileName = temporaryDataFileName;
            }
            // Input files are deleted only on request.
            if (deleteAll)
            {
                for (int i = 0; i < mergeDataFileNameV.Count; i++)
                {
                    new FileInfo((string)mergeDataFileNameV[i]).Delete();
                }
            }
        }

        /**
        * Concatenates two MyDataStorefiles to one in a  fast way
        *
        * @param mergeDataFileName1
        * @param mergeDataFileName2
        * @param outputDataFileName
        */
        public static void fileCopy(string mergeDataFileName1, string mergeDataFileName2, string outputDataFileName)
        {
            // Creates or overwrites the output and appends the two inputs byte for byte through an
            // 8192-byte buffer; loadMergedDb can then find the second segment through
            // nextMergedFileOffset.
            using (FileStream fsOut = System.IO.File.Create(outputDataFileName))
            {
                using (FileStream fsIn = System.IO.File.OpenRead(mergeDataFileName1))
                {
                    fsIn.CopyTo(fsOut, 8192);
                }
                using (FileStream fsIn = System.IO.File.OpenRead(mergeDataFileName2))
                {
                    fsIn.CopyTo(fsOut, 8192);
                }
            }
        }

        /// <summary>
        /// Loads one merged segment starting at curMergedFileOffset: checks the magic bytes and
        /// version, reads the header records into the owning store and globals, then records where
        /// the data and pointer sections start and where the next segment begins. When
        /// mergedRWriterDataFile is given, its data and pointer handles are shared instead of new
        /// ones being opened.
        /// </summary>
        public bool loadMergedDb(MyDataStoreFileWriterVariables mergedRWriterDataFile, string loadDataFileName, long curMergedFileOffset)
        {
            globals.dataFileName = loadDataFileName;
            // Pointers live in the same merged file, so the pointer file name is the data file
            // name.
            globals.dataPointerFileName = loadDataFileName;
            globals.filteredDataRowPointerFileName = loadDataFileName + "filtered";
            globals.dataFile = new FileInfo(globals.dataFileName);

            // Set before the writer is created so that it opens the data file read-only.
            globals.isMerged = true;

            // The writer must exist before the header is read, because readRowLength locks on its
            // data handle.
            curWriter = new MyDataStoreFileWriterVariables(this, mergedRWriterDataFile);

            int i;
            RandomAccessFile mergeRWriterDataFile = null;
            // A separate read-only handle is used to parse the header and is closed at the end.
            mergeRWriterDataFile = new RandomAccessFile(new FileInfo(loadDataFileName), "r");
            mergeRWriterDataFile.Seek(curMergedFileOffset, SeekOrigin.Begin);
            //read magic number and version
            byte[] bar;
            bar = new byte[3];
            i = mergeRWriterDataFile.Read(bar, 0, bar.Length);
            if (i < 0)
            {
                mergeRWriterDataFile.Close();
                throw new EndOfStreamException();
            }
            // The first two bytes must be the characters S and U and the third the version 1.
            if (bar[0] != 'S')
            {
                mergeRWriterDataFile.Close();
                throw new Exception("Unsupported file format. b[0]:" + bar[0]);
            }
            if (bar[1] != 'U')
            {
                mergeRWriterDataFile.Close();
                throw new Exception("Unsupported file format. b[1]:" + bar[1]);
            }
            if (bar[2] != 1)
            {
                mergeRWriterDataFile.Close();
                throw new Exception("Unsupported file format. b[2]:" + bar[2]);
            }

            // z sums the header's bytes, each record's 4-byte prefix plus body, to find where the
            // data section starts.
            int z = 0;
            MyVector bigVector = new MyVector();
            //read the header
            i = 1;
            // oc is the tag count, unknown until record 14; 999 keeps the loop going until then.
            int oc = 999;
            while (true)
            {
                int recLen = readRowLength(mergeRWriterDataFile, false);
                z += 4 + recLen;
                byte[] brec = new byte[recLen];
                mergeRWriterDataFile.Read(brec, 0, brec.Length);
                ReadConvert rc = new ReadConvert(this);
                rc.step1(brec, recLen, 0);
                MyVector v2 = rc.v;

                bigVector.Add(v2);

                // Records 1 to 12 are column vectors, 13 the scalars and 14 the tag count.
                // Example: with 2 tags oc is 2 and the loop stops after record 16.
                if (i == 14)
                    oc = (int)v2[0];
                if (i >= 14 + oc)
                    break;
                i++;
            }

            //now fill all the header information

            int bigIndex = 0;
            // Consumed in the order merge wrote them.
            parentDataStore.setColumnHeaders((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnNames((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnSqlNames((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnClasses((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnDisplaySizes((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnDbTypes((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnDbTypeNames((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnPrecisions((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnScales((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnNullables((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnAutoIncrements((MyVector)bigVector[bigIndex++]);
            parentDataStore.setColumnRowIdentifiers((MyVector)bigVector[bigIndex++]);

            MyVector MyVector2 = (MyVector)bigVector[bigIndex++];
            i = 0;
            // The casts rely on merge having written these scalars as int, string and long values.
            parentDataStore.setColumnCount((int)MyVector2[i++]);
            parentDataStore.setCatalogName((string)MyVector2[i++]);
            parentDataStore.setSchemaName((string)MyVector2[i++]);
            parentDataStore.setTableName((string)MyVector2[i++], false);
            parentDataStore.setSQL((string)MyVector2[i++]);
            parentDataStore.setCharsetName((string)MyVector2[i++]);

            // In file mode this counter is the row count, so the loaded store has as many rows as
            // merge wrote.
            globals.dataPointersInFileCount = (int)MyVector2[i++];
            globals.dataPointerRowLengthInBytes = (int)MyVector2[i++];
            // Section lengths from merge locate the pointer section and the next segment.
            long dataLength = (long)MyVector2[i++];
            long dataPointerLength = (long)MyVector2[i++];

            parentDataStore.tagHashMap = new MyHashMap<object, object>();
            i = 0;
            // The tag-count record is a one-element vector, and the tag records follow it.
            int tagHashMapCount = (int)((MyVector)bigVector[bigIndex++])[i++];
            for (i = 0; i < tagHashMapCount; i++)
            {
                MyVector v2 = (MyVector)bigVector[bigIndex++];
                parentDataStore.tagHashMap.Add(v2[0], v2[1]);
            }

            // Example: a segment at offset 0 with 500 header bytes has its data section at 503,
            // after 3 magic and version bytes; with 38 data bytes the pointers start at 541, and
            // 18 pointer bytes put the next segment at 559.
            globals.dataStartOffset = curMergedFileOffset + bar.Length + z;
            globals.dataPointerStartOffset = curMergedFileOffset + bar.Length + z + dataLength;
            globals.filteredDataRowPointerStartOffset = 0;
            globals.nextMergedFileOffset = globals.dataPointerStartOffset + dataPointerLength;
            // A segment that reaches the end of the file is the last one.
            if ((globals.nextMergedFileOffset) >= mergeRWriterDataFile.Length)
                globals.nextMergedFileOffset = -1;

            globals.dataPointerFile = new FileInfo(globals.dataPointerFileName);
            if (mergedRWriterDataFile != null)
            {
                // Segments of one merged file share the given writer's pointer handle.
                curWriter.rWriterDataPointerFile = mergedRWriterDataFile.rWriterDataPointerFile;
            }
            else
            {
                curWriter.rWriterDataPointerFile = new RandomAccessFile(globals.dataPointerFile, "r");
            }
            // Pointers are read from the file, starting at dataPointerStartOffset.
            globals.isDataPointersInFile = true;
            mergeRWriterDataFile.Flush();
            mergeRWriterDataFile.Close();
            return true;
        }

        /// <summary>
        /// Encodes one row vector into a record in two steps: step1 picks a type code and payload
        /// bytes for each value and computes the length; step2, once the file offset is known,
        /// fills the record and the pointer vector.
        /// </summary>
        public class WriteConvert
        {
            private MyVector v;
            private MyVector vTip;
            private MyVector vByte;
            /// <summary>
            /// Non-null only when at least one value has no encoding; holds [offset, value,
            /// value...] for the caller to add to inMemoryV.
            /// </summary>
            public MyVector vInMemoryNow;

            private int byteLen;
            private int lenPointerLen;
            /// <summary>
            /// Body length: one type byte per column plus all length fields plus all payloads,
            /// excluding the 4-byte prefix.
            /// </summary>
            public int recLen;
            /// <summary>
            /// Pointer row for the record: [offset, has in-memory values].
            /// </summary>
            public MyVector pointerV; //long,boolean
            public byte[] bfullrec;
            private int bfullrecFillIndex;
            private MyDataStoreFile _MyDataStoreFile;

            public WriteConvert(MyVector v2, MyDataStoreFile MyDataStoreFile)
            {
                v = v2;
                _MyDataStoreFile = MyDataStoreFile;
            }

            /// <summary>
            /// Type tests run in a fixed order; DateTime and several other earlier types also
            /// implement ISerializable, so that branch has to stay after them.
            /// </summary>
            public void step1()
            {
                vTip = new MyVector(v.Count);
                vByte = new MyVector(v.Count * 2); //must (*2)
                // Resets the accumulators, so step1 can run again on the same object.
                vInMemoryNow = null;
                byteLen = 0;
                lenPointerLen = 0;
                for (int i = 0; i < v.Count; i++)
                {
                    object o = v.elementAt(i);
                    Type tip = null;
                    if (o != null)
                        tip = o.GetType();
                    // A null costs only its type byte.
                    if (o == null)
                    {
                        byte[] bar = new byte[0];
                        vTip.Add((byte)TC_NULL);
                        vByte.Add(bar);
                    }
                    else if (o is String)
                    {
                        //String csak a kulvilag fele
                        if (isUnicode((String)o))
                        {
                            // Two bytes per character; the encoded byte length, not the character
                            // count, picks the short or long code.
                            byte[] bar = getBytesFromUString((String)o);
                            if (bar.Length <= 255)
                            {
                                vTip.Add((byte)TC_USTRING);
                                lenPointerLen += LENPOINTERLEN_USTRING;
                            }
                            else
                            {
                                vTip.Add((byte)TC_USTRINGLONG);
                                lenPointerLen += LENPOINTERLEN_USTRINGLONG;
                            }
                            vByte.Add(bar);
                            byteLen += bar.Length;
                        }
                        else
                        {
                            // Example: a 300-character string with only one-byte characters is 300
                            // bytes, too long for a 1-byte length, so it becomes TC_STRINGLONG
                            // with a 4-byte length.
                            byte[] bar = getBytesFromString((String)o);
                            if (bar.Length <= 255)
                            {
                                vTip.Add((byte)TC_STRING);
                                lenPointerLen += LENPOINTERLEN_STRING;
                            }
                            else
                            {
                                vTip.Add((byte)TC_STRINGLONG);
                                lenPointerLen += LENPOINTERLEN_STRINGLONG;
                            }
                            vByte.Add(bar);
                            byteLen += bar.Length;
                        }
                    }
                    else if (o is bool)
                    {
                        byte[] bar = getBytesFromBoolean((bool)o);
                        vTip.Add((byte)TC_BOOLEAN);
                        vByte.Add(bar);
                        byteLen += BYTELEN_BOOLEAN;
                    }
                    else if (o is byte)
                    {
                        byte[] bar = getBytesFromByte((byte)o);
                        vTip.Add((byte) TC_BYTE);
                        vByte.Add(bar);
                        byteLen += BYTELEN_BYTE;
                    }
                    else if (o is byte[])
                    {
                        // The caller's array itself is kept as the payload and copied only in
                        // step2.
                        byte[] bar = (byte[])o;
                        vTip.Add((byte)TC_BYTEARRAY);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        lenPointerLen += LENPOINTERLEN_BYTEARRAY;
                    }
                    else if (o is short[])
                    {
                        byte[] bar = getBytesFromShortArray((short[])o);
                        vTip.Add((byte)TC_SHORTARRAY);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        lenPointerLen += LENPOINTERLEN_SHORTARRAY;
                    }
                    else if (o is int[])
                    {
                        byte[] bar = getBytesFromIntArray((int[])o);
                        vTip.Add((byte)TC_INTARRAY);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        lenPointerLen += LENPOINTERLEN_INTARRAY;
                    }
                    else if (o is short)
                    {
                        byte[] bar = getBytesFromShort((short)o);
                        vTip.Add((byte)TC_SHORT);
                        vByte.Add(bar);
                        byteLen += BYTELEN_SHORT;
                    }
                    else if (o is int)
                    {
                        byte[] bar = getBytesFromInt((int)o);
                        vTip.Add((byte)TC_INTEGER);
                        vByte.Add(bar);
                        byteLen += BYTELEN_INTEGER;
                    }
                    else if (o is long)
                    {
                        byte[] bar = getBytesFromLong((long)o);
                        vTip.Add((byte)TC_LONG);
                        vByte.Add(bar);
                        byteLen += BYTELEN_LONG;
                    }
                    else if (o is float)
                    {
                        byte[] bar = getBytesFromFloat((float)o);
                        vTip.Add((byte)TC_FLOAT);
                        vByte.Add(bar);
                        byteLen += BYTELEN_FLOAT;
                    }
                    else if (o is Double)
                    {
                        byte[] bar = getBytesFromDouble((double)o);
                        vTip.Add((byte)TC_DOUBLE);
                        vByte.Add(bar);
                        byteLen += BYTELEN_DOUBLE;
                    }
                    else if (o is DateTime)
                    {
                        // Only the tick count is kept.
                        byte[] bar = getBytesFromDate(((DateTime)o).Ticks);
                        vTip.Add((byte)TC_UTILDATE);
                        vByte.Add(bar);
                        byteLen += BYTELEN_UTILDATE;
                    }
                    else if (o is TimeSpan)
                    {
                        // A TimeSpan is stored as text, which step2 gives a 1-byte length.
                        byte[] bar = getBytesFromString(Convert.ToString(o));
                        vTip.Add((byte)TC_TIMESTAMP);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        lenPointerLen += LENPOINTERLEN_TIMESTAMP;
                    }
                    else if (o is Decimal)
                    {
                        // A Decimal is stored as its text from Convert.ToString and read back with
                        // Decimal.Parse; both use the current culture.
                        byte[] bar = getBytesFromString(Convert.ToString(o));
                        vTip.Add((byte)TC_BIGDECIMAL);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        // One length byte, written by step2's one-byte branch.
                        lenPointerLen++;
                    }
                    else if (o is System.Runtime.Serialization.ISerializable)
                    {
                        // Serialized with BinaryFormatter into a byte payload behind a 4-byte
                        // length.
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new BinaryFormatter();
                        MemoryStream ms = new MemoryStream();
                        bf.Serialize(ms, o);
                        byte[] bar = ms.ToArray();
                        vTip.Add((byte)TC_SERIALIZABLE);
                        vByte.Add(bar);
                        byteLen += bar.Length;
                        lenPointerLen += LENPOINTERLEN_SERIALIZABLE;
                    }
                    else //INMEMORY
                    {
                        // Debug output for the first 49 such values in the process.
                        writeRowMemory++;
                        if (writeRowMemory < 50)
                            MyUtil.println("MyDataStoreFile.writeRow  classname:" + Convert.ToString(tip) + "   object:" + Convert.ToString(o));
                        byte[] bar = new byte[0];
                        vTip.Add((byte)TC_INMEMORY);
                        vByte.Add(bar);
                        // The entry is created on the first such value; element 0 holds the offset
                        // that step2 sets, and later values are appended in column order.
                        if (vInMemoryNow == null)
                        {
                            vInMemoryNow = new MyVector(2);
                            vInMemoryNow.addElement(0L);//place for filepointer
                        }
                        vInMemoryNow.addElement(o);
                    }
                }

                //create  a byte array
                recLen = vTip.Count + lenPointerLen + byteLen; //foglalttHosszABajtokban
                // Example: ["ab", 5, null] gives 3 type bytes, 1 length byte for "ab" and payloads
                // of 2 + 4, so recLen is 10 and the buffer is 14 bytes.
                bfullrec = new byte[recLen + 4];
                bfullrecFillIndex = 0;
            }

            /// <summary>
            /// Fills bfullrec with the 4-byte big-endian recLen followed, for each column, by the
            /// type byte, a length field when the type has one, and the payload; then encrypts
            /// every byte after the prefix.
            /// </summary>
            public void step2(long curDataPointer)
            {
                // Stamps the record's offset so ReadConvert can find these values again from the
                // same offset.
                if (vInMemoryNow != null)
                {
                    vInMemoryNow.setElementAt(curDataPointer, 0);
                }

                pointerV = new MyVector(2);
                pointerV.addElement(curDataPointer);
                // The flag byte of the pointer row records whether in-memory values exist.
                pointerV.addElement(vInMemoryNow != null);

                byte[] bLength = getBytesFromInt(recLen);
                Array.Copy(bLength, 0, bfullrec, bfullrecFillIndex, bLength.Length);
                bfullrecFillIndex += bLength.Length;
                for (int i = 0; i < v.Count; i++)
                {
                    byte tip = (byte)vTip.elementAt(i);
                    bfullrec[bfullrecFillIndex] = tip;
                    bfullrecFillIndex++;
                    byte[] bb = (byte[])vByte.elementAt(i);
                    int actlen = bb.Length;

                    //fixed length types have no length pointer
                    if (tip != TC_NULL && tip != TC_BOOLEAN && tip != TC_BYTE && tip != TC_SHORT && tip != TC_INTEGER && tip != TC_LONG &&
                        tip != TC_FLOAT && tip != TC_DOUBLE && tip != TC_UTILDATE && tip != TC_SQLDATE && tip != TC_INMEMORY && tip != TC_TIME)
                    {
                        // Types whose size can exceed 255 bytes get a 4-byte length; the rest
                        // reaching here, short strings and TimeSpan and Decimal text, get one
                        // byte.
                        if (tip == TC_STRINGLONG || tip == TC_USTRINGLONG || tip == TC_BYTEARRAY || tip == TC_SHORTARRAY || tip == TC_INTARRAY ||
                            tip == TC_SERIALIZABLE)
                        {
                            byte[] bLength2 = getBytesFromInt(actlen);
                            Array.Copy(bLength2, 0, bfullrec, bfullrecFillIndex, bLength2.Length);
                            bfullrecFillIndex += bLength2.Length;
                        }
                        else
                        {
                            // Cast to a byte: step1 picks the short string codes only at 255 bytes
                            // or less, and TimeSpan and Decimal text is short.
                            bfullrec[bfullrecFillIndex] = (byte)actlen;
                            bfullrecFillIndex++;
                        }
                    }
                    Array.Copy(bb, 0, bfullrec, bfullrecFillIndex, bb.Length);
                    bfullrecFillIndex += bb.Length;
                }

                // Encryption starts at offset 4, so the length prefix stays readable by
                // readRowLength without the key.
                MyUtilBase.encrypt(bfullrec, BYTELEN_INTEGER, -1, _MyDataStoreFile.globals.dataPasswArray, 0);
            }
        }

        /// <summary>
        /// Decodes a record body back into a vector, restoring in-memory values from inMemoryV.
        /// </summary>
        public class ReadConvert
        {
            public MyVector v;
            private MyDataStoreFile _MyDataStoreFile;

            public ReadConvert(MyDataStoreFile MyDataStoreFile)
            {
                _MyDataStoreFile = MyDataStoreFile;
                v = new MyVector();
            }

            /// <summary>
            /// brec is the body without its prefix and recLen its length; curDataPointer is the
            /// record's offset, used only to find in-memory values.
            /// </summary>
            public void step1(byte[] brec, int recLen, long curDataPointer)
            {
                int i = 0;
                int j;
                // Index into the in-memory entry: element 0 is the offset, so the first
                // TC_INMEMORY column reads element 1, the second element 2, and so on.
                int realIndex = 1; //if TC_INMEMORY
                // Decrypts from offset 0 of the body, which is offset 4 of the buffer step2
                // encrypted, so the same bytes are covered.
                MyUtilBase.encrypt(brec, 0, -1, _MyDataStoreFile.globals.dataPasswArray, 0);
                while (i < recLen)
                {
                    // All type codes are below 128, so the signed cast compares equal to the byte
                    // constants.
                    sbyte tip = (sbyte)brec[i++];
                    int actlen = 0;

                    //coderead
                    if (tip == TC_NULL)
                        actlen = 0;
                    else if (tip == TC_INMEMORY)
                        actlen = 0;
                    else if (tip == TC_BOOLEAN) actlen = 1;
                    else if (tip == TC_BYTE) actlen = 1;
                    else if (tip == TC_SHORT) actlen = 2;
                    else if (tip == TC_INTEGER) actlen = 4;
                    else if (tip == TC_LONG) actlen = 8;
                    else if (tip == TC_FLOAT) actlen = 4;
                    else if (tip == TC_DOUBLE) actlen = 8;
                    else if (tip == TC_UTILDATE) actlen = 8;
                    else if (tip == TC_SQLDATE) actlen = 8;
                    else if (tip == TC_TIME) actlen = 8;
                    else if (tip == TC_BYTEARRAY)
                    {
                        byte[] by = new byte[4];
                        Array.Copy(brec, i, by, 0, by.Length);
                        i += 4;
                        actlen = getIntFromBytes(by);
                    }
                    else if (tip == TC_SHORTARRAY)
                    {
                        byte[] by = new byte[4];
                        Array.Copy(brec, i, by, 0, by.Length);
                        i += 4;
                        actlen = getIntFromBytes(by);
                    }
                    else if (tip == TC_INTARRAY)
                    {
                        byte[] by = new byte[4];
                        Array.Copy(brec, i, by, 0, by.Length);
                        i += 4;
                        actlen = getIntFromBytes(by);
                    }
                    else if (tip == TC_STRINGLONG || tip == TC_USTRINGLONG)
                    {
                        byte[] by = new byte[LENPOINTERLEN_USTRINGLONG];
                        Array.Copy(brec, i, by, 0, by.Length);
                        i += LENPOINTERLEN_USTRINGLONG;
                        actlen = getIntFromBytes(by);
                    }
                    else if (tip == TC_SERIALIZABLE)
                    {
                        byte[] by = new byte[LENPOINTERLEN_SERIALIZABLE];
                        Array.Copy(brec, i, by, 0, by.Length);
                        i += LENPOINTERLEN_SERIALIZABLE;
                        actlen = getIntFromBytes(by);
                    }
                    else
                    {
                        // Any other code has a one-byte length: short strings, TimeSpan and
                        // Decimal text, and TC_BIGINTEGER.
                        actlen = getUnsigned((byte)brec[i++]);
                    }

                    byte[] bCont = null;
                    // Zero-length payloads skip the copy.
                    if (actlen == 0)
                        bCont = new byte[0];
                    else
                    {
                        bCont = new byte[actlen];
                        Array.Copy(brec, i, bCont, 0, bCont.Length);
                        i += actlen;
                    }
                    if (tip == TC_NULL)
                    {
                        v.Add(null);
                    }
                    else if (tip == TC_INMEMORY)
                    {
                        // Values are matched by the record's offset; when no entry is registered
                        // for it the column reads as null.
                        int row = _MyDataStoreFile.getInMemoryRowNumber(curDataPointer);
                        if (row == -1)
                            v.Add(null);
                        else
                        {
                            MyVector v2 = (MyVector)_MyDataStoreFile.globals.inMemoryV.elementAt(row);
                            v.Add(v2.elementAt(realIndex));
                        }
                        realIndex++;
                    }
                    else if (tip == TC_STRING || tip == TC_STRINGLONG)//TC_STRINGLONG
                    {
                        string seged = MyDataStoreFile.getStringFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_USTRING || tip == TC_USTRINGLONG)//
                    {
                        string seged = MyDataStoreFile.getUStringFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_BOOLEAN)
                    {
                        bool seged = MyDataStoreFile.getBooleanFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_BYTE)
                    {
                        byte seged = MyDataStoreFile.getByteFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_BYTEARRAY)
                    {
                        v.Add(bCont);
                    }
                    else if (tip == TC_SHORTARRAY)
                    {
                        short[] seged = MyDataStoreFile.getShortArrayFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_INTARRAY)
                    {
                        int[] seged = MyDataStoreFile.getIntArrayFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_SHORT)
                    {
                        short seged = MyDataStoreFile.getShortFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_INTEGER)
                    {
                        int seged = MyDataStoreFile.getIntFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_LONG)
                    {
                        long seged = MyDataStoreFile.getLongFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_FLOAT)
                    {
                        float seged = MyDataStoreFile.getFloatFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_DOUBLE)
                    {
                        double seged = MyDataStoreFile.getDoubleFromBytes(bCont);
                        v.Add(seged);
                    }
                    else if (tip == TC_TIMESTAMP)
                    {
                        string seged2 = MyDataStoreFile.getStringFromBytes(bCont);
                        // Reverses the text form written for a TimeSpan.
                        v.Add(TimeSpan.Parse(seged2));
                    }
                    else if (tip == TC_TIME)
                    {
                        long seged = MyDataStoreFile.getLongFromBytes(bCont);
                        v.Add(new DateTime(seged));
                    }
                    else if (tip == TC_UTILDATE)
                    {
                        long seged = MyDataStoreFile.getLongFromBytes(bCont);
                        v.Add(new DateTime(seged));
                    }
                    else if (tip == TC_SQLDATE)
                    {
                        long seged = MyDataStoreFile.getLongFromBytes(bCont);
                        v.Add(new DateTime(seged));
                    }
                    else if (tip == TC_BIGINTEGER)
                    {
                        string seged2 = MyDataStoreFile.getStringFromBytes(bCont);
                        v.Add(int.Parse(seged2));
                    }
                    else if (tip == TC_BIGDECIMAL)
                    {
                        string seged2 = MyDataStoreFile.getStringFromBytes(bCont);
                        v.Add(Decimal.Parse(seged2));
                    }
                    else if (tip == TC_SERIALIZABLE)
                    {
                        MyUtil.println("TC_SERIALIZABLE");
                        v.Add("");
                    }
                    else
                    {
                        // An unknown type code stops decoding with an ArgumentException that shows
                        // the code.
                        throw new ArgumentException("MyDataStoreFile.readRow  (char)tip:" + ((Char)tip) + "  tip:" + tip);
                    }
                }
            }
        }
    }
}
