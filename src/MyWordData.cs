/*
 * Loads one vocabulary entry from a word database row and shapes it for display and speech: word
 * forms, example sentences, audio clips and images. The constructors only store the code,
 * database, row and flags, then myInit fills in whichever of module code, database and row index
 * is missing, throwing when withErrorMsg is set and a lookup fails. initFull or initSearch then
 * run a fixed pipeline: initText reads raw strings for the language pair chosen by AppConstants,
 * and initTextToVector splits numbered meanings into vectors and rebuilds the joined HTML strings.
 * initHighlight then wraps terms in <b> tags, and initAudio and initImg read MP3 and image blobs
 * from separate database files keyed by word_code and a numbered column suffix. initAudio and
 * initImg build the vectors themselves when hu_wordV is still null, while initForSpeach expects
 * them to exist already.
 */
using System;

namespace TormeNia.Main
{
	public class MyWordData
	{
		/// <summary>
		/// Key for every lookup: the row in the word database, the audio and image rows, and the
		/// entry in the user's own word list.
		/// </summary>
		public string word_code;      ///< The word_code. Zárójelek nélkül vagy pl. let vagy pl. let*
		/// <summary>
		/// When this stays null, the entry is read from the own-word list in AppUtil.sysDataDb, and
		/// initTextExample and initAudio load nothing.
		/// </summary>
		public MyWordLearningDbFile playTextDb;         ///< The play text database

		public string br_word;        ///< String br brit alak
		public string us_word;        ///< String us Amerikai alak
		public string hu_word;        ///< String hu magyar alak

		public string br_example;     ///< String br brit alak
		public string us_example;     ///< String us Amerikai alak
		public string hu_example;     ///< String hu magyar alak

		/// <summary>
		/// Filled by initTextToVector with one element per numbered meaning. The example vectors
		/// lose their "n." prefix there, while hu_wordV keeps it until initForSpeach.
		/// </summary>
		public MyVector hu_wordV;     ///<  A hu_word string vectorként
		public MyVector hu_exampleV;     ///<  A hu_example string vectorként
		public MyVector br_exampleV;     ///<  A br_example string vectorként
		public MyVector us_exampleV;     ///<  A us_example string vectorként

		/// <summary>
		/// Single clips for the headword. They stay null when no matching audio row exists.
		/// </summary>
		public byte[] br_word_mp3;    ///<  A br_word_mp3
		public byte[] us_word_mp3;    ///<  A us_word_mp3
		/// <summary>
		/// One clip per meaning, in meaning order, at most nine, ending at the first missing
		/// numbered column.
		/// </summary>
		public MyVector hu_word_mp3V;    ///<  A hu_word_mp3
		public MyVector us_example_mp3V;    ///<  A us_example_mp3
		public MyVector hu_example_mp3V;    ///<  A hu_example_mp3
		/// <summary>
		/// Per-meaning images: byte arrays from the image database, or a single image URL string
		/// for own words. Read through hasImage and getImage.
		/// </summary>
		private MyVector imgV;     ///<  A image vector

		/// <summary>
		/// Defaults: the British form is not appended to the American one, and lookup failures
		/// throw.
		/// </summary>
		public MyWordData(string word_code0)
			: this(word_code0, false, true)
		{
		}

		public MyWordData(String word_code0, bool isAddBrWordToUsWord)
			: this(word_code0, isAddBrWordToUsWord, true)
		{
		}

		public MyWordData(String word_code0, bool isAddBrWordToUsWord, bool withErrorMsg)
			: this(word_code0, null, -1, isAddBrWordToUsWord, withErrorMsg)
		{
		}


		public MyWordData(String word_code0, MyWordLearningDbFile playTextDb, int rowID, bool isAddBrWordToUsWord)
			: this(word_code0, playTextDb, rowID, isAddBrWordToUsWord, true)
		{
		}

		/// <summary>
		/// When false, myInit leaves playTextDb null or rowID at -1 instead of throwing.
		/// </summary>
		private bool withErrorMsg = true;
		/// <summary>
		/// Read by initTextWord: when set, a non-empty British form is appended to the American one
		/// inside "&lt;br&gt;&lt;small&gt;(Br: ...)&lt;/small&gt;".
		/// </summary>
		public bool isAddBrWordToUsWord = true;


		// ez a kunsztructor csak azt csinálja hogy beállítja a member változókat, a member változokat
		// kulon initializalja
		public MyWordData(String word_code0, MyWordLearningDbFile playTextDb, int rowID, bool isAddBrWordToUsWord, bool withErrorMsg)
		{
			this.word_code = word_code0;
			this.playTextDb = playTextDb;
			this.rowID = rowID;
			this.isAddBrWordToUsWord = isAddBrWordToUsWord;
			this.withErrorMsg = withErrorMsg;
			// Runs last because it reads word_code, playTextDb and rowID to resolve whichever of
			// them is missing.
			myInit();
		}

		/// <summary>
		/// -1 means unknown. myInit tries to resolve it, and initImg falls back to the own-word
		/// list while it is still -1.
		/// </summary>
		public int rowID = -1;     ///< A sor id amelyik sorban benne van a playTextdb írható rowID

		/////<summary>
		/////ez a mebert adatbázis változokat tölti meg, mivel be vannak állítva  member változok
		/////</summary>
		public void myInit()
		{
			// Starts null, so this first check depends only on whether a database was given.
			String module_code = null;

			if(MyUtilBase.isEmpty(module_code) && playTextDb != null)
			{
				module_code = playTextDb.getModuleCode();
			}

			// With a database and a row but no code, the code is read back from the WORD_CODE
			// column of that row.
			if(MyUtilBase.isEmpty(word_code) && playTextDb != null && rowID != -1)
			{
				word_code = playTextDb.englishWordDS.getStringValueAt(rowID, "WORD_CODE");
			}

			// ha nincs mit megadva hogy melyik modul vagy melyik db akkor a word_code alapján
			// megnézzük hogy melyik file-ban és modulban van
			if(MyUtilBase.isEmpty(module_code) && !MyUtilBase.isEmpty(word_code))
			{
				// Without a database, the module is found from the word code alone.
				module_code = MyLearnUtil.getDbFileWordModuleCode(word_code, true, true);
			}


			// ha nincs megadva db akkor a modul alapján bepróbálkozunk
			if(playTextDb == null && !MyUtilBase.isEmpty(module_code))
			{
				// Example: new MyWordData("let") resolves the module here, then the database, then
				// the row in the next block.
				playTextDb = MyDbUtil.getWordDb(module_code);
				if(playTextDb == null && withErrorMsg)
				{
					throw new System.Exception(MyUtil.fordit("No_files_are_downloaded_for_the_selected_module_") + " (" + module_code + "/" + word_code + ")");
				}
			}

			// ha nincs megadva a rowID akkor a rowid-t is megkeressük
			if(rowID == -1 && playTextDb != null && !MyUtilBase.isEmpty(word_code))
			{
				// Resolved last, because it needs both the database and the code from the steps
				// above.
				rowID = playTextDb.getWordCodeRowID(word_code);
				if(rowID == -1 && withErrorMsg)
				{
					throw new System.Exception("Can not find this word: " + word_code);
				}
			}
		}

		/// <summary>
		/// Returns null for own words, which have no database.
		/// </summary>
		public string getModule_code()
		{
			if(playTextDb == null)
			{
				return null;
			}
			return playTextDb.getModuleCode();
		}

		/// <summary>
		/// Prepares an entry for a search result: loads and splits the text, then bolds each given
		/// term in the word and example strings. No audio or images are loaded. Returns true in
		/// every case.
		/// </summary>
		public bool initSearch(MyVector toSearch_usV, MyVector toSearch_huV)
		{
			initText();

			initTextToVector();
			// hátha külön vannak szóközökkel elválaszt5va
			if(toSearch_usV != null)
			{
				for(int i = 0; i < toSearch_usV.size(); i++)
				{
					// Each term is passed alone with the other side empty. initHighlight ignores
					// terms shorter than two characters, so the empty side changes nothing.
					initHighlight(
						true,         // inWord
						true,         // inExampleA
						(String)toSearch_usV.get(i), "");
				}
			}
			if(toSearch_huV != null)
			{
				for(int i = 0; i < toSearch_huV.size(); i++)
				{
					initHighlight(
						true,         // inWord
						true,         // inExampleA
						"", (String)toSearch_huV.get(i));
				}
			}

			return true;
		}

		/// <summary>
		/// Full load for the detail view: text and vectors, bolding of the word's own tokens inside
		/// the examples only (inWord is false), audio, images, and finally blanking of content for
		/// locked words. Returns true in every case.
		/// </summary>
		public bool initFull()
		{
			initText();

			initTextToVector();

			// "Br:" is removed first so that the marker appended by initTextWord does not become a
			// highlight term.
			MyVector searchWordsV = MyUtilBase.tokenize(MyUtilBase.replaceAll(MyUtilBase.htmlToPlain(us_word), "Br:", ""), MySearchSubPanel.initSearchDelimsStr);
			for(int j = 0; j < searchWordsV.size(); j++)
			{
				String tempStr = (String)searchWordsV.get(j);

				initHighlight(
										false,         // inWord
										true,         // inExampleA
										tempStr, "");
			}

			// Skipped when the two forms are equal, since the tokens above already cover them.
			if(us_word != null && !us_word.Equals(br_word))
			{
				searchWordsV = MyUtilBase.tokenize(MyUtilBase.htmlToPlain(br_word), MySearchSubPanel.initSearchDelimsStr);
				for(int k = 0; k < searchWordsV.size(); k++)
				{
					String tempStr = (String)searchWordsV.get(k);

					initHighlight(
							false,         // inWord
							true,         // inExampleA
							tempStr, "");
				}
			}

			// Hungarian-side tokens bold the matching words in hu_example.
			searchWordsV = MyUtilBase.tokenize(MyUtilBase.htmlToPlain(hu_word), MySearchSubPanel.initSearchDelimsStr);
			for(int j = 0; j < searchWordsV.size(); j++)
			{
				String tempStr = (String)searchWordsV.get(j);

				initHighlight(
							false,         // inWord
							true,         // inExampleA
							"", tempStr);
			}
			initAudio();
			initImg();

			// When the module is neither a shareware-extension module nor registered for its
			// shareware type, a word that MyLearnUtil reports unavailable keeps only its headword
			// texts. Examples, audio and images are cleared.
			if(playTextDb != null)
			{
				String shareware_type = playTextDb.getSharewareType();
				bool isRegistered = MyRegUtil.myReg.isRegistered(shareware_type);
				if(!playTextDb.isSharewareModuleExt() && !isRegistered)
				{
					if(!MyLearnUtil.isWordAvailable(word_code))
					{
						this.us_word_mp3 = null;
						this.br_word_mp3 = null;
						this.hu_word_mp3V = new MyVector();

						this.us_example = null;
						this.br_example = null;
						this.hu_example = null;
						this.us_example_mp3V = new MyVector();
						this.hu_example_mp3V = new MyVector();

						this.hu_exampleV = new MyVector();
						this.us_exampleV = new MyVector();
						this.br_exampleV = new MyVector();

						this.imgV = new MyVector();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Word columns must be read before example columns. initTextToVector depends on both.
		/// </summary>
		public void initText()
		{
			initTextWord();
			initTextExample();
		}

		/// <summary>
		/// Column choice by language pair. In DEHU, us_word and br_word both come from DE_WORD and
		/// hu_word from HU_WORD. In ENDE, us and br come from US_WORD and BR_WORD and hu_word from
		/// DE_WORD.
		/// </summary>
		public void initTextWord()
		{
			if(playTextDb == null)
			{
// ha kézi kereséssel keresünk akkor nincs megadva db, ilyenkor a saját szavak közül töltjük be
				MyDataStore ds = AppUtil.sysDataDb.getLearnWordExts(word_code);
				// Own words store only two forms, word1 and word2, so br_word is set empty.
				if(ds != null && ds.getRowCount() > 0)
				{
					this.us_word = ds.getStringValueAt(0, "word1");
					this.br_word = "";
					this.hu_word = ds.getStringValueAt(0, "word2");
				}
			}
			else
			{
				if(AppConstants.isDEHU_VERSION)
				{
					this.us_word = playTextDb.englishWordDS.getStringValueAt(rowID, "DE_WORD");
					this.br_word = this.us_word;
				}
				else
				{
					this.br_word = playTextDb.englishWordDS.getStringValueAt(rowID, "BR_WORD");
					this.us_word = playTextDb.englishWordDS.getStringValueAt(rowID, "US_WORD");
				}

				if(AppConstants.isENRU_VERSION)
				{
					this.hu_word = playTextDb.englishWordDS.getStringValueAt(rowID, "RU_WORD");
				}
				else if(AppConstants.isENDE_VERSION)
				{
					this.hu_word = playTextDb.englishWordDS.getStringValueAt(rowID, "DE_WORD");
				}
				else if(AppConstants.isENSK_VERSION)
				{
					this.hu_word = playTextDb.englishWordDS.getStringValueAt(rowID, "SK_WORD");
				}
				else if(AppConstants.isDEHU_VERSION)
				{
					this.hu_word = playTextDb.englishWordDS.getStringValueAt(rowID, "HU_WORD");
				}
				else
				{
					this.hu_word = playTextDb.englishWordDS.getStringValueAt(rowID, "HU_WORD");
				}
			}

// ez csak elvileg lehetséges hogy NULL lesz...
			if(!AppConstants.isDEHU_VERSION)
			{
				// Outside DEHU, an empty American form falls back to the British one. Otherwise
				// the British form is appended when requested. Example: us "truck" and br "lorry"
				// give "truck<br><small>(Br: lorry)</small>".
				if(MyUtilBase.isEmpty(us_word))
				{
					us_word = br_word;
				}
				else
				{
					if(isAddBrWordToUsWord)
					{
						// ha van brit
						if(!MyUtilBase.isEmpty(br_word))
						{
							us_word = us_word + "<br><small>(Br: " + br_word + ")</small>";
						}
					}
				}
			}

			/// Töröltem a karakctereket külön fordításnak (*) 
			// st* mert ez inkorrekt módon egy betűként tartalmazza

			if(this.us_word != null)
			{
				// Every '*' is removed from each form that is not null.
				this.us_word = MyUtilBase.replaceAll(us_word, "*", "");
			}
			if(this.br_word != null)
			{
				this.br_word = MyUtilBase.replaceAll(br_word, "*", "");
			}
			if(this.hu_word != null)
			{
				this.hu_word = MyUtilBase.replaceAll(hu_word, "*", "");
			}
		}

		/// <summary>
		/// Returns early for own words, leaving the example fields unchanged. In DEHU the German
		/// example goes to br_example and us_example is set empty, so only one English-side example
		/// exists.
		/// </summary>
		public void initTextExample()
		{
			if(playTextDb == null)
			{
				return;
			}
			if(AppConstants.isDEHU_VERSION)
			{
					this.br_example = playTextDb.englishWordDS.getStringValueAt(rowID, "DE_EXAMPLE");
					this.us_example = "";
			}
			else
			{
					this.br_example = playTextDb.englishWordDS.getStringValueAt(rowID, "BR_EXAMPLE");
					this.us_example = playTextDb.englishWordDS.getStringValueAt(rowID, "US_EXAMPLE");

			}

			if(AppConstants.isENRU_VERSION)
			{
				this.hu_example = playTextDb.englishWordDS.getStringValueAt(rowID, "RU_EXAMPLE");
			}
			else if(AppConstants.isENDE_VERSION)
			{
				this.hu_example = playTextDb.englishWordDS.getStringValueAt(rowID, "DE_EXAMPLE");
			}
			else if(AppConstants.isENSK_VERSION)
			{
				this.hu_example = playTextDb.englishWordDS.getStringValueAt(rowID, "SK_EXAMPLE");
			}
			else if(AppConstants.isDEHU_VERSION)
			{
				this.hu_example = playTextDb.englishWordDS.getStringValueAt(rowID, "HU_EXAMPLE");
			}
			else
			{
				this.hu_example = playTextDb.englishWordDS.getStringValueAt(rowID, "HU_EXAMPLE");
			}

			/// Töröltem a karakctereket külön fordításnak (*) 
			// st* mert ez inkorrekt módon egy betűként tartalmazza

			if(this.br_example != null)
			{
				this.br_example = MyUtilBase.replaceAll(br_example, "*", "");
			}
			if(this.us_example != null)
			{
				this.us_example = MyUtilBase.replaceAll(us_example, "*", "");
			}
			if(this.hu_example != null)
			{
				this.hu_example = MyUtilBase.replaceAll(hu_example, "*", "");
			}
		}

	/// <summary>
	/// Trims, removes one trailing comma, then one trailing semicolon, trimming after each step.
	/// Example: "go; ," becomes "go;" and then "go". Null is returned as is.
	/// </summary>
	public static string getWordWitoutEndingColons(string word)
	{
		if(word != null)
		{
			word = MyExtensions.trim(word);
			if(MyExtensions.endsWith(word, ","))
			{
				word = MyExtensions.substring(word, 0, MyExtensions.length(word) - 1);
				word = MyExtensions.trim(word);
			}
			if(MyExtensions.endsWith(word, ";"))
			{
				word = MyExtensions.substring(word, 0, MyExtensions.length(word) - 1);
				word = MyExtensions.trim(word);
			}
		}
		return word;
	}

	/// <summary>
	/// Removes one trailing "&lt;br&gt;" (four characters), trimming before and after.
	/// </summary>
	public static String getWordWitoutEndingBR(String word)
	{
		if(word != null)
		{
			word = MyExtensions.trim(word);
			if(MyExtensions.endsWith(word, "<br>"))
			{
				word = MyExtensions.substring(word, 0, MyExtensions.length(word) - 4);
				word = MyExtensions.trim(word);
			}
		}
		return word;
	}

	/////<summary>
	///// pl. 1. lesz bankrupt 2. go bankrupt
	///// </summary>
	/////<param name="word"></param>
	/////<returns></returns>
	public static String getWordWithoutStartingNumbers(String word, bool withASpace)
	{
		for(int i = 1; i <= 9; i++)
		{
			String numStr = i + ".";
			if(withASpace)
			{
				numStr += " ";
			}
			if(MyExtensions.startsWith(word, numStr))
			{
				word = MyExtensions.substring(word, MyExtensions.length(numStr));
				word = MyExtensions.trim(word);
				break;
			}
		}
		return word;
	}

	/// <summary>
	/// Rewrites the vector in place, element by element.
	/// </summary>
	public static void removeStartingNumbers(MyVector wordV, bool withASpace)
	{
		for(int i = 0; i < wordV.size(); i++)
		{
			String word = (String)wordV.get(i);
			word = getWordWithoutStartingNumbers(word, withASpace);
			wordV.set(i, word);
		}
	}

	/// <summary>
	/// Splits numbered text into one element per meaning. For each i from 1 to 9, it looks for "i."
	/// at the start and "(i+1)." anywhere in the rest. Trace: "1. go, 2. come" finds "2." at index
	/// 7, adds "1. go" with the trailing comma dropped, and continues with "2. come". Since no "3."
	/// follows, that text is added whole. Text that starts with no number gives a single trimmed
	/// element, and empty input gives an empty vector.
	/// </summary>
	public static MyVector tokenizeNumberedText(String word, bool withoutNumbers)
	{
		MyVector wordV = new MyVector();

		if(!MyUtilBase.isEmpty(word))
		{
			String resWord = MyExtensions.trim(word);
			for(int i = 1; i <= 9; i++)
			{
				String numStr = i + ".";
				if(MyExtensions.startsWith(resWord, numStr))
				{
					String numStrNext = (i + 1) + ".";
					int nextIndex = MyExtensions.indexOf(resWord, numStrNext);
					if(nextIndex == -1)
					{
						String toAdd = resWord;

						if(withoutNumbers)
						{
							// Skips the prefix characters only, and trim removes the space after
							// them.
							toAdd = MyExtensions.substring(toAdd, MyExtensions.length(numStr));
						}

						toAdd = MyExtensions.trim(toAdd);
						toAdd = getWordWitoutEndingColons(toAdd);
						toAdd = getWordWitoutEndingBR(toAdd);

						wordV.add(toAdd);
						resWord = "";
					}
					else
					{
						String toAdd = MyExtensions.substring(resWord, 0, nextIndex);

						if(withoutNumbers)
						{
							toAdd = MyExtensions.substring(toAdd, MyExtensions.length(numStr));
						}

						toAdd = MyExtensions.trim(toAdd);
						toAdd = getWordWitoutEndingColons(toAdd);
						toAdd = getWordWitoutEndingBR(toAdd);

						wordV.add(toAdd);

						resWord = MyExtensions.substring(resWord, nextIndex);
						resWord = MyExtensions.trim(resWord);
					}
				}
			}

			if(wordV.size() == 0)
			{
				wordV.add(resWord);
			}
		}
		return wordV;
	}

	/// <summary>
	/// Splits Hungarian words and examples into meanings and rejoins them with "&lt;br&gt;". It
	/// then pairs the American examples with the British ones by number prefix and builds the
	/// combined us_example string. Must run after initText and before any highlighting. Example:
	/// hu_word "1. house 2. home" gives hu_wordV ["1. house", "2. home"] and hu_word "1.
	/// house&lt;br&gt;2. home".
	/// </summary>
	public void initTextToVector()
	{
		hu_wordV = tokenizeNumberedText(this.hu_word, false);
		hu_word = "";
		for(int i = 0; i < hu_wordV.size(); i++)
		{
			String str = (String)hu_wordV.get(i);
			hu_word = hu_word + str;

			if(i != hu_wordV.size() - 1)
			{
				hu_word = hu_word + "<br>";
			}
		}

		hu_exampleV = tokenizeNumberedText(this.hu_example, false);
		hu_example = "";
		for(int i = 0; i < hu_exampleV.size(); i++)
		{
			String str = (String)hu_exampleV.get(i);
			hu_example = hu_example + str;

			if(i != hu_exampleV.size() - 1)
			{
				hu_example = hu_example + "<br>";
			}
		}

		br_exampleV = tokenizeNumberedText(this.br_example, false);

		us_exampleV = new MyVector();

		// With one British example, the whole American text is its counterpart, even when empty.
		if(br_exampleV.size() == 1)
		{
			String addedStr = MyExtensions.trim(this.us_example);
			us_exampleV.add(addedStr);
		}
		else if(!MyUtilBase.isEmpty(this.us_example))
		{
			// Otherwise the American text is cut at number prefixes. The inner loop advances the
			// shared i until the next present number is found, so gaps still split. Trace with
			// three British examples: "1. a 3. b" finds no "2.", finds "3." at index 5, adds "1.
			// a", then adds the rest "3. b" as the last element.
			String usStr = MyExtensions.trim(this.us_example);

			for(int i = 1; i <= br_exampleV.size(); i++)
			{
				String key = i + ".";

				if(MyExtensions.startsWith(usStr, key))
				{
					String nextKey = (i + 1) + ".";

					bool isFound = false;
					for(; i <= br_exampleV.size(); i++)
					{
						nextKey = (i + 1) + ".";
						int nextIndex = MyExtensions.indexOf(usStr, nextKey);

						if(nextIndex != -1)
						{
							us_exampleV.add(MyExtensions.trim(MyExtensions.substring(usStr, 0, nextIndex)));
							usStr = MyExtensions.trim(MyExtensions.substring(usStr, nextIndex));
							isFound = true;
							break;
						}
					}

					if(!isFound)
					{
						us_exampleV.add(usStr);
						usStr = "";
					}
				}
			}
			// The American text has no leading number it can match, so it is kept whole.
			if(us_exampleV.size() == 0)
			{
				us_exampleV.add(usStr);
			}
		}

		// new_br_exampleV takes, for each British example, its American counterpart when one
		// exists and the British one otherwise. The display string shows the American example
		// followed by "(Br: ...)", or the British example alone.
		MyVector new_br_exampleV = new MyVector();

		this.us_example = "";
		for(int i = 0; i < br_exampleV.size(); i++)
		{
			String brMeaning = (String)br_exampleV.get(i);

			String usMeaning = "";
			if(i == 0 && br_exampleV.size() == 1 && us_exampleV.size() == 1)
			{
				usMeaning = (String)us_exampleV.get(i);
			}
			else
			{
				// For numbered examples the key is the prefix, such as "2.", matched against the
				// start of each American element.
				String key = MyExtensions.substring(brMeaning, 0, 2);

				for(int j = 0; j < us_exampleV.size(); j++)
				{
					String str = (String)us_exampleV.get(j);
					if(MyExtensions.startsWith(str, key))
					{
						usMeaning = str;
						break;
					}
				}
			}

			brMeaning = MyExtensions.trim(brMeaning);
			usMeaning = MyExtensions.trim(usMeaning);
			if(MyUtilBase.isEmpty(usMeaning))
			{
				new_br_exampleV.add(brMeaning);
			}
			else
			{
				new_br_exampleV.add(usMeaning);
			}

			brMeaning = getWordWitoutEndingColons(brMeaning);
			brMeaning = getWordWitoutEndingBR(brMeaning);

			usMeaning = getWordWitoutEndingColons(usMeaning);
			usMeaning = getWordWitoutEndingBR(usMeaning);
			if(MyUtilBase.isEmpty(usMeaning))
			{
				this.us_example += brMeaning;
			}
			else
			{
				this.us_example += usMeaning + "<br><small>(Br: ";
				this.us_example += brMeaning;
				this.us_example += ")</small>";
			}

			if(i != br_exampleV.size() - 1)
			{
				this.us_example += "<br>";
			}
		}

		// From here us_exampleV has exactly one element per British example, and initAudio uses
		// its size to count US example clips.
		us_exampleV = new_br_exampleV;

		// Prefixes are removed without requiring a space, so "1.a" is stripped too.
		removeStartingNumbers(hu_exampleV, false);
		removeStartingNumbers(us_exampleV, false);
		removeStartingNumbers(br_exampleV, false);
	}

	/// <summary>
	/// Bolds each occurrence of the term as given and with its first letter upper-cased, for
	/// example "go" and "Go". Only text nodes from MyHTMLParser are changed, so tag contents stay
	/// intact. Terms shorter than two characters after trimming change no text, but the string is
	/// still parsed and rebuilt.
	/// </summary>
	private void initHighlight(
	bool inWord, bool inExample,
	string us_highlight, string hu_highlight)
	{
		us_highlight = MyExtensions.trim(us_highlight);
		hu_highlight = MyExtensions.trim(hu_highlight);

		if(inWord)
		{
			if(this.us_word != null)
			{
				MyVector elementV = MyHTMLParser.tokenizeHtml(this.us_word);
				for(int i = 0; i < elementV.size(); i++)
				{
					MyHtmlElement elem = (MyHtmlElement)elementV.get(i);
					if(elem.isText)
					{
						String str = elem.text;
						if(MyExtensions.length(us_highlight) >= 2)
						{
							str = MyUtilBase.replaceAll(str, us_highlight, "<b>" + us_highlight + "</b>");
							String tempKeyText = MyExtensions.toUpperCase(MyExtensions.substring(us_highlight, 0, 1)) + MyExtensions.substring(us_highlight, 1);
							str = MyUtilBase.replaceAll(str, tempKeyText, "<b>" + tempKeyText + "</b>");
						}

						elem.text = str;
						elementV.setElementAt(elem, i);
					}
				}
				this.us_word = MyHTMLParser.buildString(elementV);
				// A term bolded again by a later call produces nested tags such as
				// "<b><b>go</b></b>", which these two replacements collapse.
				this.us_word = MyUtilBase.replaceAll(this.us_word, "<b><b>", "<b>");
				this.us_word = MyUtilBase.replaceAll(this.us_word, "</b></b>", "</b>");

				// hu_word is processed only inside the us_word null check, so it is skipped
				// whenever us_word is null.
				elementV = MyHTMLParser.tokenizeHtml(this.hu_word);
				for(int i = 0; i < elementV.size(); i++)
				{
					MyHtmlElement elem = (MyHtmlElement)elementV.get(i);
					if(elem.isText)
					{
						String str = elem.text;
						if(MyExtensions.length(hu_highlight) >= 2)
						{
							str = MyUtilBase.replaceAll(str, hu_highlight, "<b>" + hu_highlight + "</b>");
							String tempKeyText = MyExtensions.toUpperCase(MyExtensions.substring(hu_highlight, 0, 1)) + MyExtensions.substring(hu_highlight, 1);
							str = MyUtilBase.replaceAll(str, tempKeyText, "<b>" + tempKeyText + "</b>");
						}

						elem.text = str;
						elementV.setElementAt(elem, i);
					}
				}
				this.hu_word = MyHTMLParser.buildString(elementV);
				this.hu_word = MyUtilBase.replaceAll(this.hu_word, "<b><b>", "<b>");
				this.hu_word = MyUtilBase.replaceAll(this.hu_word, "</b></b>", "</b>");
			}
		}
		if(inExample)
		{
			if(this.us_example != null)
			{
				MyVector elementV = MyHTMLParser.tokenizeHtml(this.us_example);
				for(int i = 0; i < elementV.size(); i++)
				{
					MyHtmlElement elem = (MyHtmlElement)elementV.get(i);
					if(elem.isText)
					{
						String str = elem.text;
						if(MyExtensions.length(us_highlight) >= 2)
						{
							str = MyUtilBase.replaceAll(str, us_highlight, "<b>" + us_highlight + "</b>");
							String tempKeyText = MyExtensions.toUpperCase(MyExtensions.substring(us_highlight, 0, 1)) + MyExtensions.substring(us_highlight, 1);
							str = MyUtilBase.replaceAll(str, tempKeyText, "<b>" + tempKeyText + "</b>");
						}

						elem.text = str;
						elementV.setElementAt(elem, i);
					}
				}
				this.us_example = MyHTMLParser.buildString(elementV);
				this.us_example = MyUtilBase.replaceAll(this.us_example, "<b><b>", "<b>");
				this.us_example = MyUtilBase.replaceAll(this.us_example, "</b></b>", "</b>");

				// hu_example is likewise handled only when us_example is not null.
				elementV = MyHTMLParser.tokenizeHtml(this.hu_example);
				for(int i = 0; i < elementV.size(); i++)
				{
					MyHtmlElement elem = (MyHtmlElement)elementV.get(i);
					if(elem.isText)
					{
						String str = elem.text;
						if(MyExtensions.length(hu_highlight) >= 2)
						{
							str = MyUtilBase.replaceAll(str, hu_highlight, "<b>" + hu_highlight + "</b>");
							String tempKeyText = MyExtensions.toUpperCase(MyExtensions.substring(hu_highlight, 0, 1)) + MyExtensions.substring(hu_highlight, 1);
							str = MyUtilBase.replaceAll(str, tempKeyText, "<b>" + tempKeyText + "</b>");
						}

						elem.text = str;
						elementV.setElementAt(elem, i);
					}
				}
				this.hu_example = MyHTMLParser.buildString(elementV);
				this.hu_example = MyUtilBase.replaceAll(this.hu_example, "<b><b>", "<b>");
				this.hu_example = MyUtilBase.replaceAll(this.hu_example, "</b></b>", "</b>");
			}
		}
	}

	////////////////////////////////////////////////////////////////////
	public bool initAudio()
	{
		us_word_mp3 = null;
		br_word_mp3 = null;
		hu_word_mp3V = new MyVector();
		us_example_mp3V = new MyVector();
		hu_example_mp3V = new MyVector();

		if(playTextDb == null)
		{
			return false;
		}

		// Meaning counts below come from the vectors, so they are built here when initFull or
		// initSearch has not run.
		if(this.hu_wordV == null)
		{
			if(this.hu_word == null)
			{
				initText();
			}
			initTextToVector();
		}

		// Audio lives in its own database file, named from the row's AUDIO_FILENAME value. It is
		// opened here and closed at the end.
		String audioFileName = MyDbUtil.getAudioFileName(playTextDb.englishWordDS.getStringValueAt(rowID, "AUDIO_FILENAME"));
		File audioFile = new File(audioFileName);
		if(!audioFile.exists())
		{
			return false;
		}
			MyWordLearningDbFile playTextDataDb0 = new MyWordLearningDbFile(audioFileName);

			int tempRowID;

			// In DEHU the English-side headword clip is the German one.
			if(AppConstants.isDEHU_VERSION)
			{
				tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "DE_WORD");
			}
			else
			{
				tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "US_WORD");
			}
			if(tempRowID != -1)
			{
				us_word_mp3 = (byte[])playTextDataDb0.englishAudioMp3DS.getValueAt(tempRowID, "MP3");
			}


			// DEHU has no British clip, so the lookup is skipped.
			if(AppConstants.isDEHU_VERSION)
			{
				tempRowID = -1;
			}
			else
			{
				tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "BR_WORD");
			}
			if(tempRowID != -1)
			{
				br_word_mp3 = (byte[])playTextDataDb0.englishAudioMp3DS.getValueAt(tempRowID, "MP3");
			}

			// Numbered columns: the first meaning has no suffix and later ones use 2 to 9, for
			// example HU_WORD, HU_WORD2, HU_WORD3. The loop is capped by the meaning count and by
			// nine, and stops at the first missing row, so clip index n matches meaning index n.
			for(int i = 1; i <= System.Math.Min(this.hu_wordV.size(), 9); i++)
			{
				String extStr = "";
				if(i > 1)
				{
					extStr = "" + i;
				}

				if(AppConstants.isENRU_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "RU_WORD" + extStr);
				}
				else if(AppConstants.isENDE_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "DE_WORD" + extStr);
				}
				else if(AppConstants.isENSK_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "SK_WORD" + extStr);
				}
				else if(AppConstants.isDEHU_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "HU_WORD" + extStr);
				}
				else
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "HU_WORD" + extStr);
				}
				if(tempRowID == -1)
				{
					break;
				}
				var hu_word_mp3_0 = (byte[])playTextDataDb0.englishAudioMp3DS.getValueAt(tempRowID, "MP3");
				this.hu_word_mp3V.add(hu_word_mp3_0);
			}

			for(int i = 1; i <= System.Math.Min(this.hu_exampleV.size(), 9); i++)
			{
				String extStr = "";
				if(i > 1)
				{
					extStr = "" + i;
				}

				if(AppConstants.isENRU_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "RU_EXAMPLE" + extStr);
				}
				else if(AppConstants.isENDE_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "DE_EXAMPLE" + extStr);
				}
				else if(AppConstants.isENSK_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "SK_EXAMPLE" + extStr);
				}
				else if(AppConstants.isDEHU_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "HU_EXAMPLE" + extStr);
				}
				else
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "HU_EXAMPLE" + extStr);
				}
				if(tempRowID == -1)
				{
					break;
				}
				var hu_example_mp3_0 = (byte[])playTextDataDb0.englishAudioMp3DS.getValueAt(tempRowID, "MP3");
				this.hu_example_mp3V.add(hu_example_mp3_0);
			}

			// The number of US example clips follows the count of English examples.
			for(int i = 1; i <= System.Math.Min(this.us_exampleV.size(), 9); i++)
			{
				String extStr = "";
				if(i > 1)
				{
					extStr = "" + i;
				}

				// In DEHU the English-side example clips are the German ones.
				if(AppConstants.isDEHU_VERSION)
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "DE_EXAMPLE" + extStr);
				}
				else
				{
					tempRowID = playTextDataDb0.getAudioRowID(this.word_code, "US_EXAMPLE" + extStr);
				}

				if(tempRowID == -1)
				{
					break;
				}
				var us_example_mp3_0 = (byte[])playTextDataDb0.englishAudioMp3DS.getValueAt(tempRowID, "MP3");
				this.us_example_mp3V.add(us_example_mp3_0);
			}

			// Reached only after the audio file was opened, so every successful load closes it.
			playTextDataDb0.close();

		return true;
	}

	/// <summary>
	/// imgV is rebuilt on each call. Like initAudio, it builds the vectors first when needed,
	/// because the meaning count limits the image count.
	/// </summary>
	public void initImg()
	{
		this.imgV = new MyVector();

		if(this.hu_wordV == null)
		{
			if(this.hu_word == null)
			{
				initText();
			}
			initTextToVector();
		}

		// ha nem db-be keresünk akkor nincs jelen egyáltalán a computerben
		if(playTextDb == null || rowID == -1)
		{
			// Own words carry at most one image, stored as a URL string rather than bytes.
			String imageFileName0 = null;

			MyDataStore ds = AppUtil.sysDataDb.getLearnWordExts(word_code);
			if(ds != null && ds.getRowCount() > 0)
			{
				imageFileName0 = ds.getStringValueAt(0, "image_url");
			}

			if(!MyUtilBase.isEmpty(imageFileName0))
			{
				this.imgV.add(imageFileName0);
			}

			return;
		}

		// Image database name: the IMAGE_FILENAME column when the table has it, otherwise
		// AUDIO_FILENAME plus "_img".
		String filename = playTextDb.englishWordDS.getStringValueAt(rowID, "AUDIO_FILENAME") + "_img";
		if(playTextDb.englishWordDS.isColumnExist("IMAGE_FILENAME"))
		{
			filename = playTextDb.englishWordDS.getStringValueAt(rowID, "IMAGE_FILENAME");
		}
		String imageFileName = MyDbUtil.getImageFileName(filename);

		File imageFile = new File(imageFileName);
		if(imageFile.exists())
		{
			var playTextImageDb0 = new MyWordLearningDbFile(imageFileName);

			if(playTextImageDb0 != null)
			{
				for(int i = 1; i <= System.Math.Min(this.hu_wordV.size(), 9); i++)
				{
					String extStr = "";
					if(i > 1)
					{
						extStr = "" + i;
					}

					// Columns IMAGE, IMAGE2, and so on, one per meaning. Collection stops at the
					// first missing row or empty blob, so indexes stay aligned with meanings.
					int tempRowID = playTextImageDb0.getImageRowID(this.word_code, "IMAGE" + extStr);
					if(tempRowID == -1)
					{
						break;
					}
					var img_0 = (byte[])playTextImageDb0.englishImageContentDS.getValueAt(tempRowID, "IMG");

					if(img_0 == null || img_0.Length == 0)
					{
						break;
					}

					this.imgV.add(img_0);
				}
				playTextImageDb0.close();
			}
		}
	}

	/// <summary>
	/// Dereferences the vectors, so initTextToVector must have run. Removes "n. " prefixes, then
	/// expands German article abbreviations in us_word (DEHU) or in each meaning (ENDE).
	/// </summary>
	public void initForSpeach()
	{
		removeStartingNumbers(hu_wordV, true);
		removeStartingNumbers(hu_exampleV, true);
		removeStartingNumbers(br_exampleV, true);

		us_word = getGermanWordWithDerDieDasWhenGermanLang(true, us_word);

		for(int j = 0; j < hu_wordV.size(); j++)
		{
			String meaning = (String)hu_wordV.get(j);
			meaning = getGermanWordWithDerDieDasWhenGermanLang(false, meaning);
			hu_wordV.set(j, meaning);
		}
	}

	/// <summary>
	/// Turns display text into speakable text. HTML is reduced to plain text, the first [...] and
	/// {...} groups and a leading "n. " are removed, and line breaks become sentence stops. Trace:
	/// "1. go {x}" becomes "1. go " after the braces and then "go".
	/// </summary>
	public static String getWordForSpeach(String str)
	{
		// azér nem csak sima string, mert tartalmazhat <> tageket
		if(MyExtensions.indexOf(str, "<") != -1)
		{
			str = MyUtilBase.htmlToPlain(str);
		}

		str = getWordWithoutSquareBrackets(str);
		str = getWordWithoutBraces(str);

		str = getWordWithoutStartingNumbers(str, true);

		// Br: eltűnítése
		str = MyUtilBase.replaceAll(str, "Br:", "");

		// "\r\n" is replaced before the single characters so one break yields one ". ", and the ".
		// ." produced by consecutive breaks is collapsed next.
		str = MyUtilBase.replaceAll(str, "\r\n", ". ");

		str = MyUtilBase.replaceAll(str, "\r", ". ");
		str = MyUtilBase.replaceAll(str, "\n", ". ");

		str = MyUtilBase.replaceAll(str, ". .", ".");
		str = MyUtilBase.replaceAll(str, "  ", " ");

		str = MyExtensions.trim(str);
		return str;
	}

	/// <summary>
	/// Removes only the first [...] group, and only when '[' is after index 2, so a bracket at the
	/// very start is kept. Example: "go [x] now" becomes "go  now", then "go now".
	/// </summary>
	public static String getWordWithoutSquareBrackets(String word)
	{
		if(MyExtensions.length(word) > 3)
		{
			int x1 = MyExtensions.indexOf(word, "[");
			if(x1 > 2)
			{
				int x2 = MyExtensions.indexOf(word, "]", x1);
				if(x2 > 2)
				{
					word = MyExtensions.substring(word, 0, x1) + ' ' + MyExtensions.substring(word, x2 + 1);
				}
			}
		}

		word = MyUtilBase.replaceAll(word, "  ", " ");

		return word;
	}

	/// <summary>
	/// Same rule as for square brackets, applied to the first {...} group.
	/// </summary>
	public static String getWordWithoutBraces(String word)
	{
		if(MyExtensions.length(word) > 3)
		{
			int x1 = MyExtensions.indexOf(word, "{");
			if(x1 > 2)
			{
				int x2 = MyExtensions.indexOf(word, "}", x1);
				if(x2 > 2)
				{
					word = MyExtensions.substring(word, 0, x1) + ' ' + MyExtensions.substring(word, x2 + 1);
				}
			}
		}

		word = MyUtilBase.replaceAll(word, "  ", " ");

		return word;
	}

	/// <summary>
	/// Same rule applied to the first (...) group. Nothing in this class calls it.
	/// </summary>
	public static String getWordWithoutBrackets(String word)
	{
		if(MyExtensions.length(word) > 3)
		{
			int x1 = MyExtensions.indexOf(word, "(");
			if(x1 > 2)
			{
				int x2 = MyExtensions.indexOf(word, ")", x1);
				if(x2 > 2)
				{
					word = MyExtensions.substring(word, 0, x1) + ' ' + MyExtensions.substring(word, x2 + 1);
				}
			}
		}

		word = MyUtilBase.replaceAll(word, "  ", " ");
		return word;
	}

	////////////////////////////////////////////////////////////////////
	/// angol-német
	public static string getGermanWordWithDerDieDasWhenGermanLang(bool isEnglishWord, string str)
	{
		if(str == null)
		{
			return null;
		}

		if(isEnglishWord)
		{
			if(AppConstants.isDEHU_VERSION)
			{
				str = getGermanWordWithDerDieDas(str);
			}
		}
		else
		{
			if(AppConstants.isENDE_VERSION)
			{
				str = getGermanWordWithDerDieDas(str);
			}
		}
		return str;
	}

	/// <summary>
	/// Expands article abbreviations at the start. The first matching branch wins, and the rest of
	/// the text is trimmed. Examples: "r Hund" becomes "der Hund", and "r/e Kollege" becomes
	/// "der/die Kollege". Text with no abbreviation is returned unchanged.
	/// </summary>
	private static String getGermanWordWithDerDieDas(String str)
	{
	   if(str == null)
	   {
			 return null;
	   }

	   if(MyExtensions.startsWith(str, "r "))
	   {
		   str = "der " + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "e "))
	   {
		   str = "die " + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "s ")) 
	   {
		   str = "das " + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "r/e ")) 
	   {
		   str = "der/die " + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   else if(MyExtensions.startsWith(str, "r/s ")) 
	   {
		   str = "der/das " + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   else if(MyExtensions.startsWith(str, "e/s ")) 
	   {
		   str = "die/das " + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   else if(MyExtensions.startsWith(str, "r/e/s ")) 
	   {
		   str = "der/die/das " + MyExtensions.trim(MyExtensions.substring(str, 6));
	   }
	   else if(MyExtensions.startsWith(str, "r/")) 
	   {
		   str = "der/" + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "e/")) 
	   {
		   str = "die/" + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "s/")) 
	   {
		   str = "das/" + MyExtensions.trim(MyExtensions.substring(str, 2));
	   }
	   else if(MyExtensions.startsWith(str, "r/e/")) 
	   {
		   str = "der/die/" + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   else if(MyExtensions.startsWith(str, "r/s/")) 
	   {
		   str = "der/das/" + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   else if(MyExtensions.startsWith(str, "e/s/")) 
	   {
		   str = "die/das/" + MyExtensions.trim(MyExtensions.substring(str, 4));
	   }
	   return str;
	}

	/// <summary>
	/// Checks the first meaning.
	/// </summary>
	public bool hasImage()
	{
		return hasImage(0);
	}

	public bool hasImage(int meaningIndex)
	{
		// True when an image exists at the meaning index. Indexes match meaning order because
		// initImg stops at the first gap.
		if(imgV != null && imgV.size() > meaningIndex)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns a byte array for database images, a URL string for own words, or null when there is
	/// no image at that index.
	/// </summary>
	public System.Object getImage(int meaningIndex)
	{
		if(imgV != null && imgV.size() > meaningIndex)
		{
			return imgV.get(meaningIndex);
		}
		return null;
	}

	public static bool isImageExists(String word_code)
	{
		if(getImageCount(word_code) == 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Resolves module, database and row on its own, without an instance. It then counts
	/// consecutive IMAGE, IMAGE2, ... rows, up to nine. Any failed step gives 0. Unlike initImg, it
	/// does not check blob contents or meaning counts.
	/// </summary>
	public static int getImageCount(String word_code)
	{
		String module_code = MyLearnUtil.getDbFileWordModuleCode(word_code, true, false);
		if(MyUtilBase.isEmpty(module_code))
		{
			return 0;
		}

		MyWordLearningDbFile playTextDb = MyDbUtil.getWordDb(module_code);
		if(playTextDb == null)
		{
			return 0;
		}

		int rowID = playTextDb.getWordCodeRowID(word_code);
		if(rowID == -1)
		{
			return 0;
		}

		String imageFileNameToCut = playTextDb.englishWordDS.getStringValueAt(rowID, "AUDIO_FILENAME") + "_img";
		if(playTextDb.englishWordDS.isColumnExist("IMAGE_FILENAME"))
		{
			imageFileNameToCut = playTextDb.englishWordDS.getStringValueAt(rowID, "IMAGE_FILENAME");
		}

		String imageFileName = MyDbUtil.getImageFileName(imageFileNameToCut);

		File imageFile = new File(imageFileName);
		if(!imageFile.exists())
		{
			return 0;
		}

		var textImageDb = new MyWordLearningDbFile(imageFileName);

		if(textImageDb == null)
		{
			return 0;
		}

		int count = 0;
		for(int i = 1; i <= 9; i++)
		{
			String extStr = "";
			if(i > 1)
			{
				extStr = "" + i;
			}

			int tempRowID = textImageDb.getImageRowID(word_code, "IMAGE" + extStr);
			if(tempRowID == -1)
			{
				break;
			}
			count++;
		}
		// The image database is closed only on this path, after the counting loop.
		textImageDb.close();

		return count;
	}
	}
}
