/*
 * Opens one file that holds a chain of merged data stores, assigns each store to a field by its
 * DATASTORE_TYPE property, and offers row lookups over the English word, category, audio and image
 * stores. open loads the stores one after another, following each store's nextMergedFileOffset
 * until it reads -1, and passes every loaded store to openNext. The lookup methods build matching
 * vectors of column numbers and key values and pass them to MyUtilBase.binaryFind, except the
 * free-category lookup, which scans linearly. withoutAccents turns accented letters into plain
 * ones before a word-index search. close releases the English stores after the base class has
 * closed its own.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;

using System.Drawing.Imaging;
using System.Text;

using System.Windows.Media.Effects;

namespace TormeNia.Main
{
    public class MyWordLearningDbFile : MyDbFile
    {
        public const int WORD_INDEX_TYPE_BR_WORD = 1;
        public const int WORD_INDEX_TYPE_US_WORD = 2;
        public const int WORD_INDEX_TYPE_HU_WORD = 3;

        public const int WORD_INDEX_TYPE_BR_EXAMPLE = 4;
        public const int WORD_INDEX_TYPE_US_EXAMPLE = 5;
        public const int WORD_INDEX_TYPE_HU_EXAMPLE = 6;

        /// <summary>
        /// Filled on the first call to getDictModuleCode and reused afterwards.
        /// </summary>
        private string dictModuleCode;
        private string dictCategoryType;
        
        public MyDataStore englishWordDS;
        public MyDataStore englishWordIndexDS;
        
        public MyDataStore englishCategoryDS;
        public MyDataStore englishCategoryDetailDS;
        public MyDataStore englishCategoryDetailIndexDS;

        public MyDataStore englishAudioDS;
        public MyDataStore englishAudioMp3DS;

        public MyDataStore englishImageDS;
        public MyDataStore englishImageContentDS;

        /// <summary>
        /// Flat list of pairs: each even position holds a source string and the next position holds
        /// its replacement, so entries must stay in pairs because withoutAccents reads i and i + 1
        /// together.
        /// </summary>
        private static readonly string[] accentReplacements = {
            "á", "a", "á", "a",
            "Á", "A", "é", "e", "É", "E",
            "í", "i", "Í", "I", "ó", "o",
            "Ó", "O", "ö", "o", "Ö", "O",
            "ő", "o",
            "ô", "o", "Ő", "O",
            "ú", "u",
            "Ú", "U",
            "ü", "u",
            "Ü", "U", "ű", "u", "Ű", "U",
            "À", "A",
            "Á", "A",
            "Â", "A",
            "Ã", "A",
            "Ä", "A",
            "Å", "A",
            "Æ", "A",
            "È", "E",
            "É", "E",
            "Ê", "E",
            "Ë", "E",
            "Ì", "I",
            "Í", "I",
            "Î", "I",
            "Ï", "I",
            "Ò", "O",
            "Ó", "O",
            "Ô", "O",
            "Õ", "O",
            "Ö", "O",
            "Ù", "U",
            "Ú", "U",
            "Û", "U",
            "Ü", "U",
            "à", "a",
            "á", "a",
            "â", "a",
            "ã", "a",
            "ä", "a",
            "å", "a",
            "æ", "a",
            "è", "e",
            "é", "e",
            "ê", "e",
            "ë", "e",
            "ì", "i",
            "í", "i",
            "î", "i",
            "ï", "i",
            "ò", "o",
            "ó", "o",
            "ô", "o",
            "õ", "o",
            "ö", "o",
            "ù", "u",
            "ú", "u",
            "û", "u",
            "ü", "u",
            "Ā", "A",
            "Ă", "A",
            "Ą", "A",
            "ā", "a",
            "ă", "a",
            "ą", "a",
            "Ē", "E",
            "Ĕ", "E",
            "Ė", "E",
            "Ę", "E",
            "Ě", "E",
            "ē", "e",
            "ĕ", "e",
            "ė", "e",
            "ę", "e",
            "ě", "e",
            "Ĩ", "I",
            "Ī", "I",
            "Ĭ", "I",
            "Į", "I",
            "İ", "I",
            "ĩ", "i",
            "ī", "i",
            "ĭ", "i",
            "į", "i",
            "ı", "i",
            "Ō", "O",
            "Ŏ", "O",
            "Ő", "O",
            "ō", "o",
            "ŏ", "o",
            "ő", "o",
            "Ũ", "U",
            "Ū", "U",
            "Ŭ", "U",
            "Ů", "U",
            "Ű", "U",
            "Ų", "U",
            "ũ", "u",
            "ū", "u",
            "ŭ", "u",
            "ů", "u",
            "ű", "u",
            "ų", "u"
        };

        /// <summary>
        /// Loading happens inside the constructor, so a new instance already has its stores
        /// assigned.
        /// </summary>
        public MyWordLearningDbFile(string fileName2)
        {
            open(fileName2);
        }

        public string getDictModuleCode()
        {
            // Only a null cache triggers the parameter read, so a null result from getDbParameter
            // means every later call reads DICT_TYPE again.
            if (dictModuleCode == null)
            {
                dictModuleCode = (string) getDbParameter("DICT_TYPE");
            }

            return dictModuleCode;
        }

        public void open(string fileName2)
        {
            this.fileName = fileName2;
            MyDataStore curDS = null;

            // Stays null for the first load; after that it holds the first store's writer, which
            // is passed to every later loadMergedDb call.
            MyDataStoreFile.MyDataStoreFileWriterVariables beginWriter = null;
            do
            {
                // The first store is read at offset 0; each later store is read at the offset
                // recorded in the previous store's globals.
                long nextMergedFileOffset = 0;

                if (curDS != null)
                {
                    nextMergedFileOffset = curDS.dataStoreFile.globals.nextMergedFileOffset;
                }

                curDS = new MyDataStore();
                curDS.loadMergedDb(beginWriter, fileName2, nextMergedFileOffset);

                if (beginWriter == null)
                {
                    beginWriter = curDS.dataStoreFile.curWriter;
                }

                // Runs before the loop test, so the store whose next offset is -1 is still
                // assigned. For example, with three stores the third one ends the chain but is
                // handled like the others.
                openNext(curDS);
            }
            while (curDS.dataStoreFile.globals.nextMergedFileOffset != -1);

            // itemDS is set only if an ITEM store was found; the column falls back to WORDIDS2
            // when getColumnNumber returns -1 for WORDIDS.
            if ( itemDS != null ) {
                WORDIDS = itemDS.getColumnNumber("WORDIDS");
                if ( WORDIDS == -1 ) { WORDIDS = itemDS.getColumnNumber("WORDIDS2"); }
            }

            // Called only after every store in the chain has been assigned.
            initColumnNumbers();
        }

        public void openNext(MyDataStore ds)
        {
            // Types that match no branch are ignored. A second store of the same type replaces the
            // earlier field value.
            string DATASTORE_TYPE = (string) ds.getProperty("DATASTORE_TYPE");
            if ("WORD".equals(DATASTORE_TYPE)) { wordDS = ds; }
            else if ("ITEM".equals(DATASTORE_TYPE)) { itemDS = ds; }
            else if ("WORD_COUNT_INDEX".equals(DATASTORE_TYPE)) {  wordCountIndexDS = ds; }

            else if ("ENGLISHWORD".equals(DATASTORE_TYPE)) {  englishWordDS = ds; }
            else if ("ENGLISHWORDINDEX".equals(DATASTORE_TYPE)) {  englishWordIndexDS = ds; }

            else if ("ENGLISHAUDIO".equals(DATASTORE_TYPE)) {  englishAudioDS = ds; }
            else if ("ENGLISHAUDIOMP3".equals(DATASTORE_TYPE)) {  englishAudioMp3DS = ds; }

            else if ("ENGLISHIMAGE".equals(DATASTORE_TYPE)) {  englishImageDS = ds; }
            else if ("ENGLISHIMAGECONTENT".equals(DATASTORE_TYPE)) {  englishImageContentDS = ds; }

            else if ("ENGLISHCATEGORY".equals(DATASTORE_TYPE)) {  englishCategoryDS = ds;  }
            else if ("ENGLISHCATEGORYDETAIL".equals(DATASTORE_TYPE)) {  englishCategoryDetailDS = ds;  }
            else if ("ENGLISHCATEGORYDETAILINDEX".equals(DATASTORE_TYPE)) {  englishCategoryDetailIndexDS = ds;  }
        }

        public override void close()
        {
            // The base stores close first. Each English store is closed only if its field was set
            // while opening.
            base.close();

            if (englishWordDS != null) { englishWordDS.dataStoreFile.close(); }
            if (englishWordIndexDS != null) { englishWordIndexDS.dataStoreFile.close(); }
            if (englishAudioDS != null) { englishAudioDS.dataStoreFile.close(); }
            if (englishAudioMp3DS != null) { englishAudioMp3DS.dataStoreFile.close(); }

            if (englishImageDS != null) { englishImageDS.dataStoreFile.close(); }
            if (englishImageContentDS != null) { englishImageContentDS.dataStoreFile.close(); }

            if (englishCategoryDS != null) { englishCategoryDS.dataStoreFile.close(); }
            if (englishCategoryDetailDS != null) { englishCategoryDetailDS.dataStoreFile.close(); }
            if (englishCategoryDetailIndexDS != null) { englishCategoryDetailIndexDS.dataStoreFile.close(); }
        }

        public override string getSharewareType()
        {
            string sharewareType = base.getSharewareType();
            // A type is derived only when the base value is empty and isSharewareModuleExt is
            // false. The version flags are tested in order and the first true one wins, so an ENDE
            // build with module code A1 yields "ENDEA1".
            if ( MyUtilBase.isEmpty(sharewareType) == true && isSharewareModuleExt() == false ) {
                if ( AppConstants.isENRU_VERSION == true ) {
                    sharewareType = "ENRU" + getModuleCode();    
                }
                else if ( AppConstants.isENDE_VERSION == true ) {
                    sharewareType = "ENDE" + getModuleCode();	
                }
                else if ( AppConstants.isENSK_VERSION == true ) {
                    sharewareType = "ENSK" + getModuleCode();	
                }
                else if ( AppConstants.isDEHU_VERSION == true ) {
                    // DEHU builds add the prefix only for module codes that isA1A2B1B2TOURECON
                    // accepts; other codes are used as they are.
                    if ( MyDbUtil.isA1A2B1B2TOURECON(getModuleCode()) == true ) { sharewareType = "DEHU" + getModuleCode(); }
                    else { sharewareType = getModuleCode(); }
                }
                else {
                    sharewareType = getModuleCode();
                }
            }
            return sharewareType;
        }

        public static string withoutAccents(string str1)
        {
            // Null is returned unchanged so callers can pass optional text.
            if ( str1 == null ) { return str1; }

            StringBuilder result = new StringBuilder(str1);
            for (int i = 0; i < accentReplacements.Length; i += 2)
            {
                // Pairs are applied in array order over the whole builder, each pass replacing
                // every match of one source string.
                result = MyUtilBase.replaceAll(result, accentReplacements[i], accentReplacements[i + 1]);
            }
            return MyExtensions.toString(result);
        }

        public int getWordIndexRowID(string str, bool closest)
        {
            // The search key has its accents removed first; closest is passed to binaryFind so a
            // caller can ask for a nearby row instead of an exact one.
            str = withoutAccents(str);
			// Assumes englishWordIndexDS was loaded. Unlike the audio and image lookups, there is
			// no null check here.
			MyVector colNrs = new MyVector().addAgain(englishWordIndexDS.getColumnNumber("WORD"));
			MyVector data = new MyVector().addAgain(str);
			return MyUtilBase.binaryFind(englishWordIndexDS, colNrs, data, true, closest);
        }

        public int getWordCodeRowID(string word_code)
        {
			// Single-key search on WORD_CODE with closest set to false, so only an exact match is
			// asked for.
			MyVector colNrs = new MyVector().addAgain(englishWordDS.getColumnNumber("WORD_CODE"));
			MyVector data = new MyVector().addAgain(word_code);
			return MyUtilBase.binaryFind(englishWordDS, colNrs, data, true, false);
        }

        public int getCategoryCodeRowID(string category_code)
        {
			MyVector colNrs = new MyVector().addAgain(englishCategoryDS.getColumnNumber("CATEGORY_CODE"));
			MyVector data = new MyVector().addAgain(category_code);
			return MyUtilBase.binaryFind(englishCategoryDS, colNrs, data, true, false);
        }

		public int getFreeCategoryCodeRowID()
		{
			// Unlike the other lookups, this is a linear find on the is_free column for the value
			// "Y", not a binary search.
			return MyUtilBase.find(englishCategoryDS, englishCategoryDS.getColumnNumber("is_free"), "Y", true);
		}

        public int getCategoryDetailRowID(string category_code, string word_code)
        {
			// Composite key: the column vector and the value vector are built in the same order,
			// CATEGORY_CODE then WORD_CODE, so each value lines up with its column.
			MyVector colNrs = new MyVector().addAgain(englishCategoryDetailDS.getColumnNumber("CATEGORY_CODE")).addAgain(englishCategoryDetailDS.getColumnNumber("WORD_CODE"));
			MyVector data = new MyVector().addAgain(category_code).addAgain(word_code);
			return MyUtilBase.binaryFind(englishCategoryDetailDS, colNrs, data, true, false);
        }

        public int getCategoryDetailRowID(string word_code)
        {
			// This overload searches the separate detail-index store by WORD_CODE alone rather
			// than the detail store itself.
			MyVector colNrs = new MyVector().addAgain(englishCategoryDetailIndexDS.getColumnNumber("WORD_CODE"));
			MyVector data = new MyVector().addAgain(word_code);
			return MyUtilBase.binaryFind(englishCategoryDetailIndexDS, colNrs, data, true, false);
        }

        public int getAudioRowID(string word_code, string word_type)
        {
            // Returns -1 without searching when no ENGLISHAUDIO store was in the file.
            if ( englishAudioDS == null ) { return -1; }
			// Key is WORD_CODE plus WORD_TYPE, so one word can have a separate audio row for each
			// type.
			MyVector colNrs =new MyVector().addAgain(englishAudioDS.getColumnNumber("WORD_CODE")).addAgain(englishAudioDS.getColumnNumber("WORD_TYPE"));
			MyVector data = new MyVector().addAgain(word_code).addAgain(word_type);
			return MyUtilBase.binaryFind(englishAudioDS, colNrs, data, true, false);
        }

        public int getImageRowID(string word_code, string word_type)
        {
            // Returns -1 without searching when no ENGLISHIMAGE store was in the file.
            if ( englishImageDS == null ) { return -1; }
			// Key is WORD_CODE plus WORD_TYPE, built in the same order as in getAudioRowID.
			MyVector colNrs = new MyVector().addAgain(englishImageDS.getColumnNumber("WORD_CODE")).addAgain(englishImageDS.getColumnNumber("WORD_TYPE"));
			MyVector data = new MyVector().addAgain(word_code).addAgain(word_type);

			return MyUtilBase.binaryFind(englishImageDS, colNrs, data, true, false);
        }
    }
}
