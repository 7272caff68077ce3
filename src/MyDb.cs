using System;
using System.Collections.Generic;
using System.Text;


namespace TormeNia.Main
{
	/// <summary>
	/// Abstract class for dbFile objects. It fills and manages the information of modules, dictionaries, etc.. from dbFile
	/// </summary>
	public abstract class MyDb
	{
		private String nonSearchableDelimsStr;
		private String searchableDelimsStr;
		private String delimsStr;

		private String defaultFontName;
		private String bibleRefChapterSeparator;
		private String struVersion;

		private String moduleName;

		private bool moduleMessageWasDisplayed;
		private bool moduleDefaultFontWasDisplayed;

		/// <summary>
		/// The DbFile filename.
		/// </summary>
		public String fileName;

		//about databases:
		//-item: the lowest level object in the structure of dbFile. It corresponds to one row of an itemDS or itemTable dataset.
		//-item_id: the rowid of the dataset means this definition. 

		/// <summary>
		/// Close the dictionary file
		/// </summary>
		public abstract void close();

		/// <summary>
		/// get the value from the Parameter's dataset of an S1P dictionary file
		/// </summary>
		/// <param name="key">key of parameter</param>
		/// <returns>value</returns>
		public abstract Object getDbParameter(String key);

		/// <summary>
		/// Get the definition of item identified by rowID, usually from the html or other column of the dataset.
		/// </summary>
		/// <param name="rowID">rowID connected to the applied dataset</param>
		/// <param name="onlyFirstN">it is -1 if all definition is requested, n if only first n characters need</param>
		/// <returns>the whole definition of the requested item</returns>
		public abstract String getDbItemDescription(int rowID, int onlyFirstN);

		/// <summary>
		/// Get the dataset row count of items (or articles, paragraphs, etc.)
		/// </summary>
		/// <returns>dataset rowcount</returns>
		public abstract int getItemRowCount();

		/// <summary>
		/// Get maximum value of Item RowID. RowID-s usually begin by 0.
		/// </summary>
		/// <returns>item_id maximum</returns>
		public abstract int getItemMaxId();

		/// <summary>
		/// Get the item object defined by item_id
		/// </summary>
		/// <param name="item_id">id</param>
		/// <returns>item</returns>
		public abstract MyDbItem getDbItem(int item_id);

		/// <summary>
		/// Fill HashMap by search datastores with interval item_id_from-item_id_to
		/// </summary>
		/// <param name="fullIntervallHashMap">resulting HashMap</param>
		/// <param name="item_id_from">lowest id</param>
		/// <param name="item_id_to">highest id</param>
		public abstract void searchingFillHashMap(MyHashMap<object, object> fullIntervallHashMap, int item_id_from, int item_id_to);

		/// <summary>
		/// Convert dataset rowid to item_id
		/// </summary>
		/// <param name="index">rowid</param>
		/// <returns>item_id</returns>
		public abstract int convertItemIndexToId(int index);

		/// <summary>
		/// Convert item_id to dataset rowid
		/// </summary>
		/// <param name="rowID">item_id</param>
		/// <returns>rowid</returns>
		public abstract int convertItemIdToIndex(int rowID);



		/// <summary>
		/// Get the definition of item identified by rowID, usually from the html or other column of the dataset.
		/// It gets the full text definition of the item.
		/// </summary>
		/// <param name="rowID">rowID connected to the applied dataset</param>
		/// <returns>the whole definition of the requested item</returns>
		public String getDbItemDescription(int rowID)
		{
			return getDbItemDescription(rowID, -1);
		} //#getDbItemDescription()


		/// <summary>
		/// Get STRU_VERSION. It is 1.0 by default.
		/// </summary>
		/// <returns>STRU_VERSION</returns>
		public String getStruVersion()
		{
			if (struVersion == null)
			{
				struVersion = (String)getDbParameter("STRU_VERSION");
				if (struVersion == null)
				{
					struVersion = "1.0";
				} //#if
			} //#if
			return struVersion;
		} //#getStruVersion()


		/// <summary>
		/// Reinitialize STRU_VERSION. Useful when dbfile changed and this struVersion has to be recreated.
		/// </summary>
		public void initStruVersion()
		{
			struVersion = null;
		} //#initStruVersion()


		/// <summary>
		/// Returns the module code.
		/// </summary>
		public String getModuleCode()
		{
			return getDbModuleCode();
		} //#getModuleCode()


		/// <summary>
		/// Get SHORT_NAME_LANG, or SHORT_NAME_EN if not exists, or module code if not exists.
		/// </summary>
		/// <returns>module shortname</returns>
		public String getModuleShortName()
		{
			String shortName = (String)getDbParameter("SHORT_NAME" + "_" + MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode()));
			if (shortName == null)
			{
				shortName = (String)getDbParameter("SHORT_NAME" + "_EN");
			} //#if
			if (shortName == null)
			{
				shortName = getDbModuleCode();
			} //#if
			return shortName;
		} //#getModuleShortName()


		/// <summary>
		/// Returns the module name in the current language.
		/// </summary>
		public virtual String getModuleName()
		{
			return getModuleName(MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode()));
		} //#getModuleName()

		/// <summary>
		/// Returns the module name in the given language.
		/// </summary>
		/// <param name="lang">language code</param>
		/// <returns>module name</returns>
		public virtual String getModuleName(String lang)
		{
			if (moduleName == null)
			{
				String langPostfix = "_" + lang;
				moduleName = (String)getDbParameter("MODULE_NAME" + langPostfix);
				if (moduleName == null)
				{
					moduleName = (String)getDbParameter("MODULE_NAME");
				} //#if

				if (moduleName == null)
				{
					MyModule module = new MyModule(getModuleCode());
					moduleName = module.moduleName;
				} //#if
				if (moduleName == null)
				{
					moduleName = "";
				} //#if
			} //#if
			return moduleName;
		} //#getModuleName()


		/// <summary>
		/// Returns SW_MODULE_TYPE, empty if missing.
		/// </summary>
		public virtual String getSharewareType()
		{
			String type = (String)getDbParameter("SW_MODULE_TYPE");
			if (type == null)
			{
				type = "";
			} //#if
			return type;
		} //#getSharewareType()


		/// <summary>
		/// Returns SW_MODULE_TYPE_EXT, empty if missing.
		/// </summary>
		public String getSharewareTypeExt()
		{
			String type = (String)getDbParameter("SW_MODULE_TYPE_EXT");
			if (type == null)
			{
				type = "";
			} //#if

			return type;
		} //#getSharewareTypeExt()


		/// <summary>
		/// returns the SW_MODULE_TYPE_EXT tokenized by '|'. If the property is not exists, then vector's size will be 0
		/// </summary>
		/// <returns>Vector</returns>
		public MyVector getSharewareTypeExtV()
		{
			return MyUtilBase.tokenize(getSharewareTypeExt(), "|");
		} //#getSharewareTypeExtV()


		/// <summary>
		/// Returns the name of Sharewaremodule from SW_MODULE_NAME_LANG.
		/// If missing, from SW_MODULE_NAME.
		/// If missing, from DICT_TYPE and REF_TYPE.
		/// If missing, from SW_MODULE_TYPE.
		/// </summary>
		/// <returns>name</returns>
		public String getSharewareName()
		{
			String langPostfix = "_" + MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode());
			String swName = (String)getDbParameter("SW_MODULE_NAME" + langPostfix);
			if (swName == null)
			{
				swName = (String)getDbParameter("SW_MODULE_NAME");
			} //#if

			if (swName == null)
			{
				String dictType = (String)getDbParameter("DICT_TYPE");
				if (MyExtensions.equals("Strong_HU", dictType))
				{
					swName = "Újszövetségi Ógörög-Magyar Szótár";
				}
				else if (MyExtensions.equals("Strong_HU2", dictType))
				{
					swName = "Újszövetségi Ógörög-Magyar Szótár 2.";
				}
				else if (MyExtensions.equals("Strong_HU_HEB", dictType))
				{
					swName = "Ószövetségi Óhéber-Magyar Gesenius Szótár";
				}
				else if (MyExtensions.equals("Strong_HU_HEB2", dictType))
				{
					swName = "Ószövetségi Óhéber-Magyar BDB Szótár";
				}
				else if (MyExtensions.equals("Strong_EN", dictType) || MyExtensions.equals("Strong", dictType))
				{
					swName = "Greek-Hungarian Strong dictionary plug-in";
				} //#if

				//cross references
				String refType = (String)getDbParameter("REF_TYPE");
				if (MyExtensions.equals("RefNave", refType) || MyExtensions.equals("RefKG", refType))
				{
					if (MyExtensions.equalsIgnoreCase(MyLanguageUtil.getCurLanguageCode(), "hu"))
					{
						swName = "Kereszthivatkozás Rendszer";
					}
					else
					{
						swName = "Cross Reference System";
					} //#if
				} //#if
			} //#if
			if (swName == null)
			{
				swName = getSharewareType();
			} //#if

			if (swName == null)
			{
				swName = "";
			} //#if

			return swName;
		} //#getSharewareName()


		/// <summary>
		/// Returns the explanation text of Sharewaremodule from SW_MODULE_TEXT_LANG.
		/// If missing, at least defines it empty.
		/// </summary>
		/// <returns>text</returns>
		public String getSharewareText()
		{
			String langPostfix = "_" + MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode());
			String swText = (String)getDbParameter("SW_MODULE_TEXT" + langPostfix);

			if (swText == null)
			{
				swText = (String)getDbParameter("SW_MODULE_TEXT");
			} //#if

			if (swText == null)
			{
				String dictType = (String)getDbParameter("DICT_TYPE");
				if (MyExtensions.equals("Strong_HU", dictType))
				{
					swText = "E modul megvásárlásával lehet támogatni a jövőbeni fejlesztéseket.";
				}
				else if (MyExtensions.equals("Strong_EN", dictType) || MyExtensions.equals("Strong", dictType))
				{
					swText = "You may support the future development with buying this module.";
				} //#if
			} //#if

			if (swText == null)
			{
				swText = "";
			} //#if

			return swText;
		} //#getSharewareText()


		/// <summary>
		/// Returns true if this module is a Sharewaremodule.
		/// </summary>
		/// <returns>true if this module is a sharewaremodule.</returns>
		public bool isSharewareModule()
		{
			String type = getSharewareType();
			if (type != null && !MyExtensions.equals("", type))
			{
				return true;
			}
			return false;
		} //#isSharewareModule()


		/// <summary>
		/// Returns true if this module is a Sharewaremodule Ext.
		/// </summary>
		/// <returns>true if this module is a Sharewaremodule Ext.</returns>
		public bool isSharewareModuleExt()
		{
			String type = getSharewareTypeExt();
			if (type != null && !MyExtensions.equals("", type))
			{
				return true;
			}
			return false;
		} //#isSharewareModuleExt()


		/// <summary>
		/// Returns the period of unregistered inactive from dbMyDb.
		/// </summary>
		/// <returns>preparation period from installdate</returns>
		public int getSharewareUnregDays()
				{
			Integer days = new Integer(getDbParameter("SW_MODULE_DAYS"));
			if (days == null)
			{
				return 15; //default
			} //#if
			return (int)days;
		} //#getSharewareUnregDays()


		/// <summary>
		/// Returns the version of Dictionary from dbMyDb.
		/// Its default is 1.0.
		/// </summary>
		/// <returns>module version</returns>
		public String getModuleVersion()
		{	
			String ver = (String)getDbParameter("VERSION");
			if (ver == null)
			{
				ver = "1.0";
			} //#if
			return ver;
		} //#getModuleVersion()


		/// <summary>
		/// Returns the MESSAGE_LANG as string.
		/// It defaults MESSAGE or null if missing.
		/// </summary>
		/// <returns>message</returns>
		public String getModuleMessage()
		{
			String langPostfix = "_" + MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode());
			String message = (String)getDbParameter("MESSAGE" + langPostfix);
			if (message == null)
			{
				message = (String)getDbParameter("MESSAGE");
			} //#if
			return message;
		} //#getModuleMessage()


		/// <summary>
		/// true if Message must be displayed every time the program starts
		/// </summary>
		/// <returns>true if Message must be displayed every time the program starts</returns>
		public bool isModuleMessageAlwaysVisible()
		{
			Boolean isVisible = Convert.ToBoolean(getDbParameter("MESSAGE_ALWAYS_VISIBLE"));
			if (isVisible == null)
			{
				isVisible = (Boolean)false;
			} //#if
			return (bool)isVisible;
		} //#isModuleMessageAlwaysVisible()


		/// <summary>
		/// Returns the MIN_PROGRAM_VERSION as string.
		/// </summary>
		/// <returns>minimum program version for execution the module</returns>
		public String getModuleMinimumProgramVersion()
		{
			if (AppUtil.isAndroid())
			{
				return getModuleMinimumAndroidProgramVersion();
			} //#if

			if (AppUtil.isIOS())
			{
				return getModuleMinimumIOSProgramVersion();
			} //#if

			String str = (String)getDbParameter("MIN_PROGRAM_VERSION");
			if (str == null)
			{
				str = "1.0";
			} //#if
			return str;
		} //#getModuleMinimumProgramVersion()


		/// <summary>
		/// Returns the MIN_ANDROID_PROGRAM_VERSION as string.
		/// </summary>
		/// <returns>minimum program version for execution the module</returns>
		public String getModuleMinimumAndroidProgramVersion()
		{
			String str = (String)getDbParameter("MIN_ANDROID_PROGRAM_VERSION");
			if (str == null)
			{
				str = "1.0";
			} //#if
			return str;
		} //#getModuleMinimumAndroidProgramVersion()


		/// <summary>
		/// Returns the MIN_IOS_PROGRAM_VERSION as string.
		/// </summary>
		/// <returns>minimum program version for execution the module</returns>
		public String getModuleMinimumIOSProgramVersion()
		{
			String str = (String)getDbParameter("MIN_IOS_PROGRAM_VERSION");
			if (str == null)
			{
				str = "1.0";
			} //#if
			return str;
		} //#getModuleMinimumIOSProgramVersion()


/**
* Returns the maximum possible copies of items as Integer.
* It defaults -1 if for non executable or 100 only for sw modules.
* @return maximum numbers of copies
*/
public int getModuleCopyMaxCount() {
	Integer num = new Integer(getDbParameter("COPY_MAX_COUNT"));
	if (num == null) {
		if (isSharewareModule()) {
			return 100;
		}
		return -1;
		} //#if
	return (int)num;
	} //#getModuleCopyMaxCount()


/**
* Returns the word length which 100% identical with the proper text for be able to copy as Integer.
* Never get copied words which lenth bigger than this value
* It defaults -1 if for non executable or 30 only for sw modules.
* @return minimum lenght which will be search
*/
public int getModuleCopyFromLength() {
	Integer num = new Integer(getDbParameter("COPY_FROM_LENGTH"));
	if (num == null) {
		if (isSharewareModule()) {
			return 30;
		}
		return -1;
		} //#if
	return (int)num;
	} //#getModuleCopyFromLength()


/**
* Returns the maximum possible copies of items from Strong Module as Integer.
* It defaults -1 if for non executable.
* @return maximum numbers of copies
*/
public int getModuleCopyStrongMaxCount() {
	Integer num = new Integer(getDbParameter("COPY_STRONG_MAX_COUNT"));
	if (num == null) {
		return -1;
		} //#if
	return (int)num;
	} //#getModuleCopyStrongMaxCount()


/**
* Returns the Language as string.
* It defaults en if not defined.
* @return Language code
*/
public virtual String getLanguage() {
	String s = (String)getDbParameter("LANGUAGE");
	if (s == null) {
		s = "en";
		} //#if
	return s;
	} //#getLanguage()


/**
* Returns the LICENSE_TEXT_LANG as string.
* It falls back to LICENSE_TEXT, then to LICENCE_TEXT.
* @return licence text
*/
public String getLicenseText() {
	return getLicenseText(MyExtensions.toUpperCase(MyLanguageUtil.getCurLanguageCode()));
	} //#getLicenseText()


/**
* Returns the licence text in the given language.
* @param lang language code
* @return licence text
*/
public String getLicenseText(String lang) {
	String langPostfix = "_" + lang;

	String licenseText = (String)getDbParameter("LICENSE_TEXT" + langPostfix);
	if (licenseText == null) {
		licenseText = (String)getDbParameter("LICENSE_TEXT");
		} //#if
	if (licenseText != null) {
		return licenseText;
		} //#if

	return (String)getDbParameter("LICENCE_TEXT");
	} //#getLicenceText()


/**
* Returns the Author as string.
* @return module author's name
*/
public String getAuthor() {
	return (String)getDbParameter("AUTHOR");
	} //#getAuthor()


/**
* Returns the NON_SEARCHABLE_DELIMS
* @return
*/
public String getNonSearchableDelimsStr() {
	if (nonSearchableDelimsStr == null) {
		nonSearchableDelimsStr = (String)getDbParameter("NON_SEARCHABLE_DELIMS");
		} //#if
	return nonSearchableDelimsStr;
	} //#getNonSearchableDelimsStr()


/**
* Returns the SEARCHABLE_DELIMS
* @return
*/
public String getSearchableDelimsStr() {
	if (searchableDelimsStr == null) {
		searchableDelimsStr = (String)getDbParameter("SEARCHABLE_DELIMS");
		} //#if
	return searchableDelimsStr;
	} //#getSearchableDelimsStr()


/**
* Returns the string of non searchable and searchable delimeters together.
* @return
*/
public String getDelimsStr() {
	if (delimsStr == null) {
		try {
			getNonSearchableDelimsStr();
		} catch (Exception ex) {
			MyUtilBase.printStackTrace(ex);
		} //#try
		try {
			getSearchableDelimsStr();
		} catch (Exception ex) {
			MyUtilBase.printStackTrace(ex);
		} //#try
		delimsStr = nonSearchableDelimsStr + searchableDelimsStr;
	} //#if
	return delimsStr;
} //#getDelimsStr()


/**
*
* @param str
* @return Returns the string without delims. Usefull to search and compare.
*/
public String getStringWitoutDelims(String str) {
	int len = MyExtensions.length(str);
	StringBuilder newStr = new StringBuilder(len);
	for (int i = 0; i < len; i++) {
		char ch = MyExtensions.charAt(str, i);
		if (MyExtensions.indexOf(getDelimsStr(), ch) == -1) {
			MyExtensions.append(newStr, ch);
		} //#if
	} //#for
	return MyExtensions.toString(newStr);
	} //#getString()


/**
* 
* @param str
* @return the trim of string without delims and the ends of string without delims. Usefull to search items.
*/
public String trimWithDelims(String str) {
	return MyUtilBase.trim(str, " ", true, true);
	} //#trimWithDelims()


/**
* Returns the DEFAULT_FONT_NAME
* It defaults empty.
* @return
*/
public String getDefaultFontName() {
	if (defaultFontName == null) {
		defaultFontName = (String)getDbParameter("DEFAULT_FONT_NAME");
		if (defaultFontName == null) {
			defaultFontName = "";
			} //#if
		} //#if
	return defaultFontName;
	} //#getDefaultFontName()


/**
* Returns the BIBLE_REF_CHAPTER_SEPARATOR
* It defaults empty.
* @return
*/
public String getBibleRefChapterSeparator() {
	if (bibleRefChapterSeparator == null) {
		bibleRefChapterSeparator = (String)getDbParameter("BIBLE_REF_CHAPTER_SEPARATOR");
		if (bibleRefChapterSeparator == null) {
			bibleRefChapterSeparator = "";
			} //#if
		} //#if
	return bibleRefChapterSeparator;
	} //#getBibleRefChapterSeparator()



/**
* Is the module message has been displayed in this startup?
* @return true if displayed
*/
public bool isModuleMessageWasDisplayed() {
	return moduleMessageWasDisplayed;
	} //#isModuleMessageWasDisplayed()


/**
* Set, the module message has been displayed (or not). 
* @return enter true if displayed
*/
public void setModuleMessageWasDisplayed(bool moduleMessageWasDisplayed) {
	this.moduleMessageWasDisplayed = moduleMessageWasDisplayed;
	} //#setModuleMessageWasDisplayed()


public bool isModuleDefaultFontWasDisplayed() {
	return moduleDefaultFontWasDisplayed;
	} //#isModuleDefaultFontWasDisplayed()


public void setModuleDefaultFontWasDisplayed(bool moduleDefaultFontWasDisplayed) {
	this.moduleDefaultFontWasDisplayed = moduleDefaultFontWasDisplayed;
	} //#setModuleDefaultFontWasDisplayed()


/**
* Returns the Module code as string.
* @return module code
*/
public String getDbModuleCode() {
	return ((MyWordLearningDbFile)this).getDictModuleCode();
	} //#getDbModuleCode()


/**
* Returns index of preceding item in dataset.
* @param index dataset row index
* @return the ordinal of prev item of the index in dataset, -1 if none
*/
public int getPrevItemIndex(int index) {
	index--;
	if (index < 0) {
		index = -1;
		} //#if
	return index;
	} //#getPrevItem()


/**
* Returns index of next item in dataset.
* @param index dataset row index
* @return the ordinal of next item of the index in dataset, -1 if none
*/
public int getNextItemIndex(int index) {
	index++;
	if (index >= getItemRowCount()) {
		index = -1;
		} //#if
	return index;
	} //#getNextItemIndex()


/**
* 
* @param index
* @return true if index is valid in the items dataset
*/
public bool isValidItemIndex(int index) {
	if (index < 0) {
		return false;
		} //#if
	if (index >= getItemRowCount()) {
		return false;
		} //#if
	return true;
	} //#isValidItemIndex()


/**
* Returns id of preceding item of the current id.
* @param id item id
* @return the id of the preceding item
*/
public int getPrevItemId(int id) {
	int index = convertItemIdToIndex(id);
		if (index < 0) {
		return -1;
		} //#if
	index = getPrevItemIndex(index);
	if (index < 0) {
		return -1;
		} //#if

	return convertItemIndexToId(index);
	} //#getPrevItemId()


/**
* Returns id of next item of the current id.
* @param id item id
* @return the id of the next item
*/
public int getNextItemId(int id) {
	int index = convertItemIdToIndex(id);
	if (index < 0) {
		return -1;
		} //#if
	index = getNextItemIndex(index);
	if (index < 0) {
		return -1;
		} //#if

	return convertItemIndexToId(index);
	} //#getNextItemId()


	}



}
