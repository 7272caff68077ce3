using System;
using System.Linq;
using System.Text;


namespace TormeNia.Main
{
/**
* Module for Dictionaries. Manages informations of modules and dictionaries for all sysDict files.
*/
public class MyDbFile : MyDb {

//column numbers to optimize method getValueAt in datasets.
public int WORDIDS = -1;
public int WORD_WORDSCRIPT = -1;
public int WORDCOUNT_OCCURRENCE = -1;
public int ITEM_WORDSCRIPT = -1;
public int ITEM_CAPITALS = -1;
public int ITEM_CODE = -1;
public int ITEM_BOOK = -1;
public int ITEM_CHAPTER = -1;
public int ITEM_VERSE = -1;
public int ITEM_VERSEREFS = -1;
public int COMMENTARY_BOOK = -1;
public int COMMENTARY_CHAPTER = -1;
public int COMMENTARY_VERSE = -1;
public int REFINDEX_BOOK = -1;
public int REFINDEX_CHAPTER = -1;
public int REFINDEX_VERSE = -1;
public int REFINDEX_ROWIDS = -1;

/**Dataset of words or translation forms*/
public MyDataStore wordDS;
/**Dataset of items (or articles, lines, paragraphs, verses)*/
public MyDataStore itemDS;
/**Index dataset of number of occurences of each words*/
public MyDataStore wordCountIndexDS;
private MyHashMap<object, object> descriptionWordHashMap;


/**
* Initialize the column numbers of the datasets.
*/
public void initColumnNumbers() {
	if (wordDS != null) {
		WORD_WORDSCRIPT = wordDS.getColumnNumber("WORDSCRIPT");
		} //#if
	if (wordCountIndexDS != null) {
		WORDCOUNT_OCCURRENCE = wordCountIndexDS.getColumnNumber("ROWIDS");
		} //#if
	if (itemDS != null) {
		ITEM_WORDSCRIPT = itemDS.getColumnNumber("WORDSCRIPT");
		ITEM_CAPITALS = itemDS.getColumnNumber("CAPITALS");
		ITEM_CODE = itemDS.getColumnNumber("CODE");
		ITEM_BOOK = itemDS.getColumnNumber("BOOK");
		ITEM_CHAPTER = itemDS.getColumnNumber("CHAPTER");
		ITEM_VERSE = itemDS.getColumnNumber("VERSE");
		ITEM_VERSEREFS = itemDS.getColumnNumber("VERSEREFS");
		} //#if
	} //#initColumnNumbers()


public override void close() {
	if (wordDS != null) {
		wordDS.dataStoreFile.close();
		} //#if
	if (itemDS != null) {
		itemDS.dataStoreFile.close();
		} //#if
	if (wordCountIndexDS != null) {
		wordCountIndexDS.dataStoreFile.close();
		} //#if
	} //#close()


/**
* get the value from the Parameter's dataset of an SP1 dictionary file
* @param key
* @return value
*/
public override Object getDbParameter(String key) {
	return itemDS.getProperty(key);
	} //#getDbParameter()


public int getWORDIDS() {
	return WORDIDS;
	} //#getWORDIDS()


/**
* Get the definition of item identified by rowID, usually from the html or other column of the dataset.
* @param rowID rowID connected to the applied dataset
* @param onlyFirstN it is -1 if all definition is requested, n if only first n character need
* @return the whole definition of the requested item
*/
public override String getDbItemDescription(int rowID, int onlyFirstN) {
	return getDbItemDescription(rowID, onlyFirstN, null);
} //#getDbItemDescription()


	public String getDbItemDescription(int rowID, int onlyFirstN, MyDbDescriptionExtender descriptionExtender)
	{
		String delimsStr = getDelimsStr();

		bool isWordIdV;
		short[] wordIdV = null;
		int[] wordIdV2 = null;
		if (rowID == -1)
		{
			return "";
		} //#if

		int length;
		Object tmpWord = (Object)itemDS.getValueAt(rowID, WORDIDS);
		if (tmpWord is short[])
		{
			isWordIdV = true;
			wordIdV = (short[])(tmpWord);
			length = wordIdV.Length;
		}
		else
		{
			isWordIdV = false;
			wordIdV2 = (int[])(tmpWord);
			length = wordIdV2.Length;
		} //#if
		short[] capV = (short[])itemDS.getValueAt(rowID, ITEM_CAPITALS);

		bool isOldVersion = MyExtensions.equals("1.0", getStruVersion());

		StringBuilder buffer = new StringBuilder(length * 4);
		int lastWordId = -1;
		string lastWord = "";
		int capIndex = 0;
		if (isInitDescriptionWordHashMap || descriptionWordHashMap == null)
		{
			descriptionWordHashMap = new MyHashMap<object, object>(length / 5);
		} //#if
		for (int i = 0; i < length; i++)
		{
			int wordId;
			if (isWordIdV)
			{
				wordId = MyDataStoreFile.getUnsignedShort(wordIdV[i]);
			}
			else
			{
				wordId = wordIdV2[i];
			} //#if

			string word = (string)descriptionWordHashMap.get(wordId);
			if (word == null)
			{
				if (wordId == 0)
				{
					word = "";
				}
				else
				{
					word = wordDS.getStringValueAt(wordId, WORD_WORDSCRIPT);
				} //#if
				descriptionWordHashMap.put(wordId, word);
			} //#if

			bool isDelimsWord = (MyExtensions.length(word) == 1 && !(MyExtensions.indexOf(delimsStr, word) == -1));
			bool isAddBuffer = false;
			if (i != 0 && wordId != 0 && lastWordId != 0 && !isDelimsWord)
			{
				if (isOldVersion)
				{
					if (!MyExtensions.equals("(", lastWord) && !MyExtensions.equals("[", lastWord) && !MyExtensions.equals("{", lastWord) && !MyExtensions.equals("-", lastWord))
					{
						isAddBuffer = true;
					} //#if
				}
				else
				{
					isAddBuffer = true;
				} //#if
			} //#if
			if (isAddBuffer)
			{
				MyExtensions.append(buffer, " ");
				if (descriptionExtender != null)
				{
					descriptionExtender.descriptionExtender(rowID, i, -1, " ", buffer);
				} //#if
			} //#if

			//getting capital
			bool isCapital = false;
			for (int j = capIndex; j < capV.Length; j++)
			{
				capIndex = j;
				int capID = MyDataStoreFile.getUnsignedShort(capV[j]);
				if (capID == i)
				{
					isCapital = true;
					break;
				}
				else if (capID > i)
				{
					break;
				} //#if
			} //#j

			if (isCapital && MyExtensions.length(word) != 0)
			{
				word = MyExtensions.toUpperCase(MyExtensions.substring(word, 0, 1)) + MyExtensions.substring(word, 1);
			} //#if

			MyExtensions.append(buffer, word);
			if (descriptionExtender != null)
			{
				descriptionExtender.descriptionExtender(rowID, i, wordId, word, buffer);
			} //#if

			lastWordId = wordId;
			lastWord = word;

		if (onlyFirstN != -1 && (MyExtensions.length(buffer) > onlyFirstN))
			{
				return MyUtilBase.replaceAll(cutLineEnds(cutOpenedHtml(MyExtensions.substring(buffer, 0, onlyFirstN))) + "...", "&&", "; ");
			} //#if
		} //#for

		if (descriptionExtender != null)
		{
			descriptionExtender.descriptionExtender(rowID, -1, -1, " ", buffer);
		} //#if

		return MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyExtensions.toString(buffer), "&&", "; "), "¶ ", ""), "¶", "");
	} //#getDbItemDescription()


/**
*
* @param str
* @return Html cutter at the pos after the last start-tag if an open tag is on. Otherwise the original string.
*/
public static String cutOpenedHtml(String str) {
	for (int i = MyExtensions.length(str) - 1; i >= 0; i--) { //backwards
		char ch = MyExtensions.charAt(str, i);
		if (ch == '>') {
			break;
		} else if (ch == '<') {
			str = MyExtensions.substring(str, 0, i);
			break;
		} else if (i < MyExtensions.length(str) - 50) {
			break;
		} //#if
		} //#for
	return str;
	} //#cutOpenedHtml()


/**
* Cut line ends.
* @param str
* @return the string without the trailing <br> tags and line ends.
*/
public static String cutLineEnds(String str) {
	MyVector cutV = new MyVector().addAgain("<br>").addAgain("<br />").addAgain("<br/>").addAgain("\r\n").addAgain("\n");

	bool isAgain;
	do {
	isAgain = false;
		for (int i = 0; i < cutV.size(); i++) {
			String cut = (String)cutV.get(i);
			if (MyExtensions.endsWith(str, cut)) {
				str = MyExtensions.substring(str, 0, MyExtensions.length(str) - MyExtensions.length(cut));
				isAgain = true;
				}//#if
			} //#for
	} while (isAgain);
	return str;
	} //#cutLineEnds()


private bool isInitDescriptionWordHashMap = true;

/**
* 
* @param init
*/
public void initDescriptionWordHashMap(bool init) {
	isInitDescriptionWordHashMap = init;
	descriptionWordHashMap = null;
	} //#initDescriptionWordHashMap()


private const String RENDEZESHEZ = "\uFFFF";


/**
* Prepare for searching. Like a collation.
* @param str0
* @return
*/
public static String ekezetRendezeshez(String str0) {
	return MyExtensions.toString(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(MyUtilBase.replaceAll(new StringBuilder(str0), "á", "a" + RENDEZESHEZ), "é", "e" + RENDEZESHEZ), "í", "i" + RENDEZESHEZ), "ó", "o" + RENDEZESHEZ), "ö", "o" + RENDEZESHEZ + RENDEZESHEZ), "ő", "o" + RENDEZESHEZ + RENDEZESHEZ + RENDEZESHEZ), "ú", "u" + RENDEZESHEZ), "ü", "u" + RENDEZESHEZ + RENDEZESHEZ), "ű", "u" + RENDEZESHEZ + RENDEZESHEZ + RENDEZESHEZ), "Á", "A" + RENDEZESHEZ), "É", "E" + RENDEZESHEZ), "Í", "I" + RENDEZESHEZ), "Ó", "O" + RENDEZESHEZ), "Ö", "O" + RENDEZESHEZ + RENDEZESHEZ), "Ő", "O" + RENDEZESHEZ + RENDEZESHEZ + RENDEZESHEZ), "Ú", "U" + RENDEZESHEZ), "Ü", "U" + RENDEZESHEZ + RENDEZESHEZ), "Ű", "U" + RENDEZESHEZ + RENDEZESHEZ + RENDEZESHEZ));
	} //#ekezetRendezeshez()


/**
*
* @return string description
*/
public String toString() {
	String str = "*";
	try {
		str = getModuleCode() + ": " + itemDS.tagHashMap;
	} catch (Exception ex) {
		MyUtilBase.printStackTrace(ex);
	} //#try
	return str;
} //#toString()


/**
* Get the dataset rowcount of items (or articles, paragraphs, etc.)
* @return dataset rowcount
*/
public override int getItemRowCount() {
	return itemDS.getRowCount();
	} //#getItemRowCount()


/**
* Get maximum value of Item RowID. RowID-s usually begin by 0.
* @return item_id maximum
*/
public override int getItemMaxId() {
	return itemDS.getRowCount() - 1;
	} //#getItemMaxId()


public override MyDbItem getDbItem(int item_id) {
	MyDbItemFile item = new MyDbItemFile();
	item.setItem_id(this, item_id);
	return item;
	} //#getDbItem()


/**
* Get word count
* @return word-dataset's rowcount
*/
public int getWordRowCount() {
	return wordDS.getRowCount();
	} //#getWordRowCount()


/**
* Get the maximum of  RowID in word table
* @return id
*/
public int getWordMaxId() {
	return wordDS.getRowCount() - 1;
	} //#getWordMaxId()


/**
* 
* @param index
* @return true if index is valid in the word dataset
*/
public bool isValidWordIndex(int index) {
	if (index < 0) {
		return false;
		} //#if
	if (index >= getWordRowCount()) {
		return false;
		} //#if
	return true;
	} //#isValidWordIndex()


/**
* Returns the list of id-s of occurrenced items.
* @param word_id word RowID
* @return item ids
*/
public MyVector getItemIdListOfWordId(int word_id) {
	short[] indexV = (short[])wordCountIndexDS.getValueAt(word_id, WORDCOUNT_OCCURRENCE);
	MyVector buffer = new MyVector(indexV.Length);
	for (int i = 0; i < indexV.Length; i++) {
		Integer val = (Integer)MyDataStoreFile.getUnsignedShort(indexV[i]);
		buffer.add(val);
		} //#for
	return buffer;
	} //#getItemIdListOfWordId()


/**
* 
* @param item_id
* @return the list of word ids of indexed items
*/
public MyVector getWordIdListOfItemId(int item_id) {
	Object wordIdVObj = itemDS.getValueAt(item_id, getWORDIDS());

	short[] wordIdV = null;
	int[] wordIdV2 = null;
	int length;
	bool isWordIdV;
	if (wordIdVObj is short[]) {
		isWordIdV = true;
		wordIdV = (short[])(wordIdVObj);
		length = wordIdV.Length;
	} else {
		isWordIdV = false;
		wordIdV2 = (int[])(wordIdVObj);
		length = wordIdV2.Length;
		} //#if

	MyVector buffer = new MyVector(length);
	for (int i = 0; i < length; i++) {
		int wordId;
		if (isWordIdV) {
			wordId = MyDataStoreFile.getUnsignedShort(wordIdV[i]);
		} else {
			wordId = wordIdV2[i];
			} //#if
		buffer.add(wordId);
		} //#for
	return buffer;
	} //#getWordIdListOfItemId()


/**
* Fill HashMap by search datastores with interval item_id_from-item_id_to
* @param fullIntervallHashMap resulting HashMap
* @param item_id_from lowest id
* @param item_id_to highest id
*/
public override void searchingFillHashMap(MyHashMap<object, object> fullIntervallHashMap, int item_id_from, int item_id_to) {
	for (int iid = item_id_from; iid <= item_id_to; iid++) {
		fullIntervallHashMap.put(iid, null);
		} //#for
	} //#searchingFillHashMap()


/**
* Convert dataset rowid to item_id
* @param index rowid
* @return item_id
*/
public override int convertItemIndexToId(int index) {
	return index;
} //#convertItemIndexToId()


/**
* Convert item_id to dataset rowid
* @param rowID item_id
* @return rowid
*/
public override int convertItemIdToIndex(int rowID) {
	return rowID;
} //#convertItemIdToIndex()



}
}
