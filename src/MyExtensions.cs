/*
 * Java-named extension methods let code written with calls like charAt, equalsIgnoreCase, size and
 * getTime run against .NET strings, StringBuilder, collections, MediaPlayer, SpeechSynthesizer and
 * Thread, mostly by forwarding to the matching .NET member. MySystem adds millisecond time and
 * array copying in the same style. MyHashMap and MyHashSet extend Dictionary and HashSet with and,
 * or and not operations that return new collections sharing one universe field, which not()
 * complements against. MyHtmlElement models one tag or text node taken from MyHTMLParser, keeps a
 * list of MyHtmlElementAttribute objects matched by upper-cased name, and turns itself into plain
 * text through parseFillTextHtml or back into markup through generateTagText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.SQLite;
using System.Threading;
using System.Resources;

namespace TormeNia.Main
{
    public class MyExtensions2{
    }

    /// <summary>
    /// All members are static extensions, and most are single-line pass-throughs, so behaviour on
    /// null, bad indexes and culture follows the wrapped .NET member. The StringBuilder search, the
    /// MediaPlayer playing check and the voice lookups carry their own logic.
    /// </summary>
    public static class MyExtensions
    {
        /// <summary>
        /// Calling this on a null reference throws NullReferenceException, because an extension
        /// method receives null without any check.
        /// </summary>
        public static System.Type getClass(this object source){
            return source.GetType();
        }
        public static string toString(this object source){
            return source.ToString();
        }
        /// <summary>
        /// Uses string.Equals(object), an ordinal comparison that returns false for any value that
        /// is not a string.
        /// </summary>
        public static bool equals(this string source, object value){
            return source.Equals(value);
        }
        public static bool equalsIgnoreCase(this string source, string compareWith){
            return source.Equals(compareWith, StringComparison.OrdinalIgnoreCase);
        }
        public static string substring(this string source, int startIndex){
            return source.Substring(startIndex);
        }
        /// <summary>
        /// Takes an exclusive end index and converts it to a length: "abcdef".substring(1, 4) calls
        /// Substring(1, 3) and returns "bcd". An end before the start gives a negative length,
        /// which throws.
        /// </summary>
        public static string substring(this string source, int startIndex, int endIndex){
            return source.Substring(startIndex, endIndex - startIndex);
        }
        /// <summary>
        /// StartsWith, EndsWith and IndexOf with a string argument compare using the current
        /// culture, while equals, equalsIgnoreCase and contains are ordinal, so the two kinds can
        /// disagree on culture-specific characters.
        /// </summary>
        public static bool startsWith(this string source, string value){
            return source.StartsWith(value);
        }
        public static bool endsWith(this string source, string value){
            return source.EndsWith(value);
        }
        public static string trim(this string source){
            return source.Trim();
        }
        /// <summary>
        /// ToUpper and ToLower apply the current culture's casing rules.
        /// </summary>
        public static string toUpperCase(this string source){
            return source.ToUpper();
        }
        public static string toLowerCase(this string source){
            return source.ToLower();
        }
        public static int length(this string source){
            return source.Length;
        }
        public static bool contains(this string source, string value){
            return source.Contains(value);
        }
        public static int indexOf(this string source, string value){
            return source.IndexOf(value);
        }
        public static int indexOf(this string source, string value, int startIndex){
            return source.IndexOf(value, startIndex);
        }
        public static int indexOf(this string source, char value){
            return source.IndexOf(value);
        }
        public static int indexOf(this string source, char value, int startIndex){
            return source.IndexOf(value, startIndex);
        }
        public static int lastIndexOf(this string source, string value){
            return source.LastIndexOf(value);
        }
        public static int lastIndexOf(this string source, string value, int startIndex){
            return source.LastIndexOf(value, startIndex);
        }
        public static int lastIndexOf(this string source, char value){
            return source.LastIndexOf(value);
        }
        public static char charAt(this string source, int index){
            return source[index];
        }
        /// <summary>
        /// Always encodes as UTF-8, with no byte order mark.
        /// </summary>
        public static Byte[] getBytes(this string source){
            return Encoding.UTF8.GetBytes(source);
        }

        public static string substring(this StringBuilder source, int startIndex){
            return substring(source, startIndex, source.Length);
        }
        /// <summary>
        /// Copies characters one at a time from startIndex up to but not including endIndex. Equal
        /// indexes give an empty string, and the one-argument overload passes the builder's length
        /// as the end.
        /// </summary>
        public static string substring(this StringBuilder source, int startIndex, int endIndex){
            StringBuilder ret = new StringBuilder();
            for (int i = startIndex; i < endIndex; i++){
                ret.append(source[i]);
            }
            return ret.toString();
        }
        public static int length(this StringBuilder source){return source.Length;}
        /// <summary>
        /// Every StringBuilder overload funnels into the four-argument search below with ignoreCase
        /// false; char arguments become one-character strings first.
        /// </summary>
        public static int indexOf (this StringBuilder source, string value){
            return indexOf(source, value, 0, false);
        }
        public static int indexOf (this StringBuilder source, string value, int startIndex){
            return indexOf(source, value, startIndex, false);
        }
        public static int indexOf (this StringBuilder source, char value){
            return indexOf(source, value.ToString(), 0, false);
        }
        public static int indexOf (this StringBuilder source, char value, int startIndex){
            return indexOf(source, value.ToString(), startIndex, false);
        }
        /// <summary>
        /// Plain ordinal search. Each start position from startIndex to maxSearchLength - 1 is
        /// tried by comparing the first character, then walking the rest while the characters
        /// agree. maxSearchLength is one past the last start at which the value still fits, so sb[i
        /// + index1] stays inside the builder. For "hello" and "ll", length is 2, maxSearchLength
        /// is 4, positions 0 to 3 are tried, and 2 is returned. A startIndex at or past
        /// maxSearchLength returns -1 at once.
        /// </summary>
        public static int indexOf (this StringBuilder sb, string value, int startIndex, bool ignoreCase){
            int length = value.Length;
            int maxSearchLength = (sb.Length - length) + 1;

            // The case-insensitive branch performs the same walk, but lowers both characters with
            // Char.ToLower before each comparison.
            if (ignoreCase){
                for (int i = startIndex; i < maxSearchLength; ++i){
                    if (Char.ToLower(sb[i]) == Char.ToLower(value[0])){
                        int index1 = 1;
                        while ((index1 < length) && (Char.ToLower(sb[i + index1]) == Char.ToLower(value[index1]))){
                            ++index1;
                        }

                        // index1 reaches length only when every character matched; a partial match
                        // leaves it smaller, and the scan moves on by one position.
                        if (index1 == length){
                            return i;
                        }
                    }
                }

                return -1;
            }

            for (int i = startIndex; i < maxSearchLength; ++i){
                if (sb[i] == value[0]){
                    int index1 = 1;
                    while ((index1 < length) && (sb[i + index1] == value[index1])){
                        ++index1;
                    }

                    if (index1 == length){
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Limits the replacement to the span from startIndex to the exclusive endIndex by passing
        /// their difference as the count.
        /// </summary>
        public static StringBuilder replace(this StringBuilder source, string oldValue, string newValue, int startIndex,
            int endIndex){
            return source.Replace(oldValue, newValue, startIndex, endIndex - startIndex);
        }
        /// <summary>
        /// Removes the span [startIndex, endIndex) and inserts newValue at the same start, so the
        /// length changes by newValue.Length minus the removed count: replacing 2 to 5 of "abcdefg"
        /// with "X" gives "abXfg".
        /// </summary>
        public static void replace(this StringBuilder source, int startIndex, int endIndex, string newValue){
            source.Remove(startIndex, endIndex - startIndex);
            source.Insert(startIndex, newValue);
        }
        public static StringBuilder append(this StringBuilder source, string value){
            return source.Append(value);
        }
        public static StringBuilder append(this StringBuilder source, char value){
            return source.Append(value);
        }
        public static StringBuilder append(this StringBuilder source, object value){
            return source.Append(value);
        }
        public static string toString(this StringBuilder source){
            return source.ToString();
        }
        public static char charAt(this StringBuilder source, int index){
            return source[index];

        }

        /// <summary>
        /// Setting a shorter length truncates the builder; setting a longer one pads it with U+0000
        /// characters, as StringBuilder.Length does.
        /// </summary>
        public static StringBuilder setLength(this StringBuilder source, int value){
            source.Length = value;
            return source;
        }

        public static void add<T>(this List<T> source, T value){
            source.Add(value);
        }

        public static void add(this ArrayList source, object value){
            source.Add(value);
        }
        /// <summary>
        /// Inserts at the given index, and entries from that index onward shift one place to the
        /// right.
        /// </summary>
        public static void add(this ArrayList source, int index, object value){
            source.Insert(index, value);
        }
        public static void clear(this ArrayList source){
            source.Clear();
        }
        public static int size(this ArrayList source){return source.Count;}
        /// <summary>
        /// Only ever grows the capacity; a smaller request leaves it unchanged.
        /// </summary>
        public static void ensureCapacity(this ArrayList source, int capacity){
            if (capacity > source.Capacity)
                source.Capacity = capacity;
        }

        /// <summary>
        /// These overloads apply only when a map is declared exactly as MyHashMap&lt;object,
        /// object&gt;. add calls Dictionary.Add, so it throws on an existing key, unlike
        /// MyHashMap.put.
        /// </summary>
        public static void add(this MyHashMap<object, object> source, object key, object value){
            source.Add(key, value);
        }
        public static bool containsKey(this MyHashMap<object, object> source, object key){
            return source.ContainsKey(key);
        }
        public static void remove(this MyHashMap<object, object> source, object key){
            source.Remove(key);
        }

        public static void add(this HashSet<object> source, object key){
            source.Add(key);
        }
        public static bool contains(this HashSet<object> source, object key){
            return source.Contains(key);
        }


        public static bool equals(this System.Type source, object value){
            return source.Equals(value);
        }
        /// <summary>
        /// Nullable equality: two nulls compare equal, and otherwise the wrapped DateTime values
        /// are compared.
        /// </summary>
        public static bool equals(this DateTime? source, object value){
            return source.Equals(value);
        }
        /// <summary>
        /// Returns Ticks, which count 100-nanosecond units from DateTime's zero point, not
        /// milliseconds; MySystem.currentTimeMillis divides by 10000 to get milliseconds.
        /// </summary>
        public static long getTime(this DateTime source){return source.Ticks;}

        public static double nextDouble(this Random source){
            return source.NextDouble();
        }

        public static void stop(this MediaPlayer source){
            source.Stop();
        }
        public static void pause(this MediaPlayer source){
            source.Pause();
        }
        public static void start(this MediaPlayer source){
            source.Play();
        }
        /// <summary>
        /// The cast drops fractional milliseconds, and durations past int.MaxValue milliseconds,
        /// about 24.8 days, do not fit. NaturalDuration carries a TimeSpan only once media with a
        /// known length has opened; before that, reading TimeSpan throws InvalidOperationException.
        /// </summary>
        public static int getDuration(this MediaPlayer source){
            return (int)(source.NaturalDuration.TimeSpan.TotalMilliseconds);
        }
        public static int getCurrentPosition(this MediaPlayer source){
            return (int) (source.Position.TotalMilliseconds);
        }
        /// <summary>
        /// Infers playback by sampling Position, blocking the calling thread for 100 ms, and
        /// sampling again. A paused, stopped or finished player returns false, and every call takes
        /// at least that 100 ms.
        /// </summary>
        public static bool isPlaying(this MediaPlayer source){
            TimeSpan timeBefore = source.Position;
            System.Threading.Thread.Sleep(100);
            return source.Position != timeBefore;
        }

        /// <summary>
        /// Cancels every queued and in-progress asynchronous utterance of this synthesizer.
        /// </summary>
        public static void stop(this SpeechSynthesizer source){
            source.SpeakAsyncCancelAll();
        }
        public static  bool isSpeaking(this SpeechSynthesizer source){
            return source.State == SynthesizerState.Speaking;
        }
        /// <summary>
        /// Upper-cases the request, then matches a voice's culture name in three ways: the whole
        /// name, a "LANG-" prefix, or a "-LANG" suffix. For lang "en", a voice with culture "en-US"
        /// matches by prefix, and lang "us" matches the same voice by suffix. Returns false when no
        /// voice is installed.
        /// </summary>
        public static bool isLanguageAvailable(this SpeechSynthesizer source, string lang){
            lang = lang.toUpperCase();
            foreach(InstalledVoice voice in source.GetInstalledVoices()){
                VoiceInfo voiceInfo = voice.VoiceInfo;
                if (voiceInfo.Culture.Name.equalsIgnoreCase(lang) ||
                voiceInfo.Culture.Name.toUpperCase().endsWith("-"+lang) ||
                voiceInfo.Culture.Name.toUpperCase().startsWith(lang+"-")) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Searches in three passes of falling precision: the full culture name, then the language
        /// prefix, then the region suffix. For "de", a voice whose culture starts with "de-" is
        /// chosen before any whose region is "-DE". Within a pass, the first voice in
        /// GetInstalledVoices order wins; null means no pass matched.
        /// </summary>
        public static string getTTSNameForLanguage(this SpeechSynthesizer source, string lang){
            lang = lang.toUpperCase();

            foreach(InstalledVoice voice in source.GetInstalledVoices()){
                VoiceInfo voiceInfo = voice.VoiceInfo;
                if (voiceInfo.Culture.Name.equalsIgnoreCase(lang)) {
                    return voiceInfo.Name;
                }
            }

            foreach(InstalledVoice voice in source.GetInstalledVoices()){
                VoiceInfo voiceInfo = voice.VoiceInfo;
                if (voiceInfo.Culture.Name.toUpperCase().startsWith(lang+"-")) {
                    return voiceInfo.Name;
                }
            }

            // This suffix pass lets a region code such as "US" pick a voice when no language code
            // matched.
            foreach(InstalledVoice voice in source.GetInstalledVoices()){
                VoiceInfo voiceInfo = voice.VoiceInfo;
                if (voiceInfo.Culture.Name.toUpperCase().endsWith("-"+lang)) {
                    return voiceInfo.Name;
                }
            }
            return null;
        }

        public static void start(this Thread source){
            source.Start();
        }
    }

    /// <summary>
    /// Static helpers named after Java's System.currentTimeMillis and System.arraycopy.
    /// </summary>
    public static class MySystem{
        /// <summary>
        /// DateTime.Now.Ticks divided by 10000 gives local-time milliseconds counted from
        /// DateTime's zero point, not from the Unix epoch, so only the difference between two
        /// readings lines up with Java's figures.
        /// </summary>
        public static long currentTimeMillis(){
            return DateTime.Now.Ticks/10000;
        }
        /// <summary>
        /// The arguments keep Java's arraycopy order and map directly onto Array.Copy, which copies
        /// overlapping ranges within one array as if through a temporary buffer.
        /// </summary>
        public static void arraycopy(Array sourceArray, int sourceIndex, Array destinationArray, int destinationIndex,
            int length){
            Array.Copy(sourceArray, sourceIndex, destinationArray, destinationIndex, length);
        }
    }


    /// <summary>
    /// A Dictionary with Java-style put, get and size, plus set algebra on keys.
    /// fullIntervallHashMap is the universe used by not(); and, or and not each return a new map
    /// carrying the same universe reference, so chained results can still be complemented.
    /// </summary>
    public class MyHashMap<TKey, TValue>: Dictionary<TKey, TValue>{
        private const long serialVersionUID = 4023319261976051075L;
        public MyHashMap<TKey, TValue> fullIntervallHashMap;
        public MyHashMap(): base(){
        }
        public MyHashMap(int capacity): base(capacity){
        }

        /// <summary>
        /// Intersection by key: keeps this map's entries whose keys also appear in nextHashMap,
        /// with this map's values. Neither input is modified.
        /// </summary>
        public MyHashMap<TKey, TValue> and(MyHashMap<TKey, TValue> nextHashMap){
            MyHashMap<TKey, TValue> ret = new MyHashMap<TKey, TValue>();
            ret.fullIntervallHashMap = fullIntervallHashMap;
            
            foreach (KeyValuePair<TKey, TValue> pair in this) {
                if (nextHashMap.ContainsKey(pair.Key)) {
                    ret.put(pair.Key, pair.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Union: copies this map first and nextHashMap second, so for a shared key the value from
        /// nextHashMap wins, because put replaces it. {1:a, 2:b} or {2:c, 3:d} gives {1:a, 2:c,
        /// 3:d}.
        /// </summary>
        public MyHashMap<TKey, TValue> or(MyHashMap<TKey, TValue> nextHashMap){
            MyHashMap<TKey, TValue> ret = new MyHashMap<TKey, TValue>();
            ret.fullIntervallHashMap = fullIntervallHashMap;

            foreach (KeyValuePair<TKey, TValue> pair in this) {
                ret.put(pair.Key, pair.Value);
            }
            foreach (KeyValuePair<TKey, TValue> pair in nextHashMap) {
                ret.put(pair.Key, pair.Value);
            }
            return ret;
        }

        /// <summary>
        /// Complement against fullIntervallHashMap: returns the universe entries whose keys are
        /// absent here, with the universe's values. The universe must be set before the call, since
        /// enumerating a null map throws NullReferenceException.
        /// </summary>
        public MyHashMap<TKey, TValue> not(){
            MyHashMap<TKey, TValue> ret = new MyHashMap<TKey, TValue>();
            ret.fullIntervallHashMap = fullIntervallHashMap;

            foreach (KeyValuePair<TKey, TValue> pair in fullIntervallHashMap) {
                if (!ContainsKey(pair.Key)) {
                    ret.put(pair.Key, pair.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds one two-item row per entry of this map, key first and value second.
        /// </summary>
        public MyVector entriesToMyVector2D(){
            // Rows follow the dictionary's enumeration order, which Dictionary does not promise;
            // the outer vector is sized to the entry count up front.
            MyVector ret = new MyVector(size());

            foreach (KeyValuePair<TKey, TValue> pair in this) {
                MyVector rowV = new MyVector(2);
                rowV.add(pair.Key);
                rowV.add(pair.Value);
                ret.add(rowV);
            }
            return ret;
        }

        /// <summary>
        /// Returns the keys alone, in the same enumeration order as entriesToMyVector2D.
        /// </summary>
        public MyVector keysToMyVector(){
            MyVector ret = new MyVector(size());

            foreach (KeyValuePair<TKey, TValue> pair in this) {
                ret.add(pair.Key);
            }
            return ret;
        }

        /// <summary>
        /// Overwrites an existing value instead of throwing as Add would; removing and then
        /// re-adding gives the same final contents as assigning through the indexer.
        /// </summary>
        public void put(TKey key, TValue value){
            if (ContainsKey(key)){
                Remove(key);
            }
            Add(key, value);
        }
        /// <summary>
        /// Returns null for a missing key instead of throwing, so a stored null and an absent key
        /// look the same; value types come back boxed as object.
        /// </summary>
        public object get(TKey key){
            if (ContainsKey(key)){
                return this[key];
            }
            return null;
        }
        public int size(){return Count;}
        public bool containsKey(TKey key){return ContainsKey(key);}
    }


    /// <summary>
    /// The HashSet counterpart of MyHashMap: and, or and not build new sets that share
    /// fullIntervallHashSet, the universe that not() complements against.
    /// </summary>
    public class MyHashSet<T>: HashSet<T>{
        private const long serialVersionUID = 5346344529290952477L;
        public MyHashSet<T> fullIntervallHashSet;
        public MyHashSet() : base(){
        }

        public MyHashSet<T> and(MyHashSet<T> nextHashSet){
            MyHashSet<T> ret = new MyHashSet<T>();
            ret.fullIntervallHashSet = fullIntervallHashSet;
            
            foreach (T item in this) {
                if (nextHashSet.Contains(item)) {
                    ret.Add(item);
                }
            }
            return ret;
        }

        /// <summary>
        /// Union; items present in both sets appear once, because HashSet.Add ignores items already
        /// present.
        /// </summary>
        public MyHashSet<T> or(MyHashSet<T> nextHashSet){
            MyHashSet<T> ret = new MyHashSet<T>();
            ret.fullIntervallHashSet = fullIntervallHashSet;

            foreach (T item in this) {
                ret.Add(item);
            }
            foreach (T item in nextHashSet) {
                ret.Add(item);
            }
            return ret;
        }

        /// <summary>
        /// Complement: the universe items not in this set. fullIntervallHashSet must be non-null,
        /// or enumeration throws NullReferenceException.
        /// </summary>
        public MyHashSet<T> not(){
            MyHashSet<T> ret = new MyHashSet<T>();
            ret.fullIntervallHashSet = fullIntervallHashSet;

            foreach (T item in fullIntervallHashSet) {
                if (!Contains(item)) {
                    ret.Add(item);
                }
            }
            return ret;
        }
        public bool contains(T key){return Contains(key);}
        public void add(T key){Add(key);}
    }

    /// <summary>
    /// One node of parsed HTML, either a tag or a run of text. Tag nodes keep tagName, the raw
    /// tagText and a list of MyHtmlElementAttribute objects; text nodes keep the raw text.
    /// parseFillTextHtml fills textNonHtml with the plain-text rendering of either kind.
    /// </summary>
    public class MyHtmlElement{
        public bool isStartTag;
        public bool isEndTag;
        public bool isText;
        public string text = "";
        public string textNonHtml = "";
        public string tagName = "";
        public string tagText = "";
        public MyVector elementAttributeV = new MyVector(0);

        /// <summary>
        /// The parameterless constructor makes a start tag, and the caller sets isEndTag for a
        /// closing tag. The string constructor makes a text node and leaves isStartTag false.
        /// </summary>
        public MyHtmlElement(){
            isStartTag = true;
        }
        public MyHtmlElement(string text){
            this.text = text;
            this.isText = true;
        }
        /// <summary>
        /// Parses tagText with a new MyHTMLParser and returns the first element it produced, or
        /// null when it produced none.
        /// </summary>
        public static MyHtmlElement getFirstMyHtmlElement(string tagText){
            MyHTMLParser parser = new MyHTMLParser();
            parser.parse(tagText);
            if (parser.elemV.size() > 0){
                return (MyHtmlElement)parser.elemV.get(0);
            }
            return null;
        }
        /// <summary>
        /// Strips one pair of surrounding angle brackets when both are present: "&lt;br/&gt;" gives
        /// "br/". Text lacking either bracket comes back unchanged.
        /// </summary>
        public string getInnerTagText(){
            string innerTagText = tagText;
            if (innerTagText.startsWith("<") && innerTagText.endsWith(">")){
                innerTagText = innerTagText.substring(1, innerTagText.length()-1);            
            }
            return innerTagText;
        }
        /// <summary>
        /// Tags are matched by exact lower-case name. br, hr, td, h1 to h6 and li become a newline
        /// whether opening or closing. p becomes a newline when closing, and when opening only if
        /// isStartingSpaceEnabled. Every other tag, including upper-case names such as "BR", yields
        /// an empty string. Text nodes are normalised character by character in the else branch.
        /// </summary>
        public void parseFillTextHtml(bool isStartingSpaceEnabled){
            if (isStartTag || isEndTag){
                textNonHtml = "";
                if (tagName.equals("br")){
                    textNonHtml = "\n";
                    return;
                }
                // An opening p without isStartingSpaceEnabled falls through the later checks, none
                // of which match "p", and keeps the empty textNonHtml set above.
                if (tagName.equals("p")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    if (isStartingSpaceEnabled){
                        textNonHtml = "\n";
                        return;
                    }
                }
                if (tagName.equals("hr")){
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("td")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h1")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h2")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h3")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h4")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h5")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("h6")){
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
                if (tagName.equals("li")){//liszt
                    if (isEndTag){
                        textNonHtml = "\n";
                        return;
                    }
                    textNonHtml = "\n";
                    return;
                }
            }
            else{//text


                // Every character at or below the space, including tabs and newlines, becomes a
                // space, and a space after a space is dropped. The i != 0 test always keeps the
                // first character, so a leading run shrinks to one space; trailing spaces are not
                // trimmed. "a \t\nb" becomes "a b".
                int n = text.length();
                StringBuilder sb = new StringBuilder(n);
                char lastC = ' ';
                for (int i = 0; i < n; i++){
                    char c = text.charAt(i);
                    if (c <= ' '){
                        c = ' ';
                    }
                    bool isAddChar = true;
                    if (i != 0 && c == ' ' && lastC == ' '){
                        isAddChar = false;
                    }
                    // Entities are only decoded when the current character would be added; a
                    // decoded entity moves i to its last character so the loop continues after it.
                    // For example, "&amp;" at i = 3 appends "&" and leaves i at 7.
                    if (c == '&'){
                        // &nbsp; becomes U+00A0, which is above the space and so never collapses
                        // with neighbouring spaces; &quot; is tried only when &nbsp; did not
                        // match.
                        if (isAddChar && i + 6 <= n && text.substring(i, i+6).equals("&nbsp;")){
                            sb.append("\u00A0");
                            isAddChar = false;
                            i += 5;
                        }
                        else if (isAddChar && i + 6 <= n && text.substring(i, i+6).equals("&quot;")){
                            sb.append("\"");
                            isAddChar = false;
                            i += 5;
                        }
                        // This check cannot fire after an earlier match, because that match
                        // already cleared isAddChar. A decoded '&' is appended, not scanned again,
                        // so "&amp;lt;" yields "&lt;", not "<".
                        if (isAddChar && i + 5 <= n && text.substring(i, i+5).equals("&amp;")){
                            sb.append("&");
                            isAddChar = false;
                            i += 4;
                        }
                        // "&lt;" and "&gt;" share one four-character slice; any other "&" sequence
                        // is copied unchanged.
                        if (isAddChar && i + 4 <= n){
                            String t2 = text.substring(i, i+4);
                            if (t2.equals("&lt;")){
                                sb.append("<");
                                isAddChar = false;
                                i += 3;
                            }else if (t2.equals("&gt;")){
                                sb.append(">");
                                isAddChar = false;
                                i += 3;
                            }
                        }                         
                    } //c == '&'
                    if (isAddChar){
                        sb.append(c);
                    }
                    // lastC holds the character after whitespace mapping, so after a decoded
                    // entity it is '&', and a space right after the entity is kept.
                    lastC = c;
                }
                textNonHtml = sb.toString();
            }
        }

        /// <summary>
        /// Builds a debug description from the node kind, the raw and plain text of text nodes, the
        /// tag name and the attribute vector; generateTagText, not this, produces markup.
        /// </summary>
        public string toString() {
            string ret = "";
            if (isStartTag) {
                ret += "START TAG ";
            }
            if (isEndTag) {
                ret += "END TAG ";
            }
            if (isStartTag || isEndTag) {
                ret += "  ";
            }
            if (isText){
                ret = ret + "TEXT:*" + text + "*";
                ret = ret + "  TEXTNONHTML:*" + textNonHtml + "*";
            }
            if (!MyUtilBase.isEmpty(tagName)) {
                ret = ret + "  tagName:" + tagName;
            }
            if (elementAttributeV.size() > 0) {
                ret = ret + "  attr:" + elementAttributeV;
            }
            return ret;
        }

        /// <summary>
        /// Replaces the list instead of clearing it, so a MyVector obtained earlier from
        /// elementAttributeV still holds the old attributes.
        /// </summary>
        public void removeAllAttributes() {
            elementAttributeV = new MyVector(0);
        }
        public MyHtmlElementAttribute getAttributeAtIndex(int index) {
            return (MyHtmlElementAttribute) elementAttributeV.get(index);
        }
        /// <summary>
        /// Case-insensitive lookup that upper-cases both names. With duplicate names, the first
        /// attribute in list order wins; null means no match.
        /// </summary>
        public MyHtmlElementAttribute getAttribute(string attrName) {
            attrName = attrName.toUpperCase();
            for (int i1=0; i1<elementAttributeV.size(); ++i1) {
                MyHtmlElementAttribute elementAttribute = (MyHtmlElementAttribute) elementAttributeV.get(i1);
                string attrName2 = elementAttribute.attrName;
                attrName2 = attrName2.toUpperCase();
                if (attrName.equals(attrName2)) {
                    return elementAttribute;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null both when the attribute is missing and when its stored value is null.
        /// </summary>
        public string getAttributeValue(string attrName) {
            MyHtmlElementAttribute elementAttribute = getAttribute(attrName);
            if (elementAttribute != null) {
                return elementAttribute.attrValue;
            }
            return null;
        }
        /// <summary>
        /// An empty newValue, as judged by MyUtilBase.isEmpty, deletes the first attribute with
        /// that name instead of storing an empty value. Any other value updates the first match in
        /// place, or appends a new attribute that keeps attrName's original casing.
        /// </summary>
        public void setAttributeValue(string attrName, string newValue) {
            if (MyUtilBase.isEmpty(newValue)) {
                attrName = attrName.toUpperCase();
                for (int i1=0; i1<elementAttributeV.size(); ++i1) {
                    MyHtmlElementAttribute element = (MyHtmlElementAttribute) elementAttributeV.get(i1);
                    string attrName2 = element.attrName;
                    attrName2 = attrName2.toUpperCase();
                    if (attrName.equals(attrName2)) {
                        elementAttributeV.removeAt(i1);
                        return;
                    }
                }
            }
            else{
                MyHtmlElementAttribute element = getAttribute(attrName);
                if (element != null) {
                    element.attrValue = newValue;
                }
                else{
                    element = new MyHtmlElementAttribute();
                    element.attrName = attrName;
                    element.attrValue = newValue;
                    addAttribute(element);
                }
            }
        }
        public bool containsAttribute(string attrName) {
            return containsAttribute(attrName, null);
        }
        /// <summary>
        /// Only the first attribute with a matching name is examined: if its value does not compare
        /// equal, false is returned even when a later duplicate would match. A null attrValue tests
        /// the name alone.
        /// </summary>
        public bool containsAttribute(string attrName, string attrValue) {
            attrName = attrName.toUpperCase();
            if (attrValue != null){
                attrValue = attrValue.toUpperCase();
            }
            for (int i1 = 0; i1 < elementAttributeV.size(); i1++){
                MyHtmlElementAttribute element = (MyHtmlElementAttribute)elementAttributeV.get(i1);
                string attrName2 = element.attrName;
                attrName2 = attrName2.toUpperCase();
                if (attrName.equals(attrName2)){
                    if (attrValue == null){
                        return true;
                    }
                    // The requested value was upper-cased above, and MyUtilBase.compare is called
                    // with true as its third argument; a result of 0 counts as a match.
                    if (MyUtilBase.compare(element.attrValue, attrValue, true) == 0){
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Works like containsAttribute, but the value test is a substring search on upper-cased
        /// text: asking for "btn" matches class="big BTN-primary". Again, only the first attribute
        /// with that name decides.
        /// </summary>
        public bool containsAttributeAndValuePart(string attrName, string attrValue) {
            attrName = attrName.toUpperCase();
            if (attrValue != null){
                attrValue = attrValue.toUpperCase();
            }
            for (int i1 = 0; i1 < elementAttributeV.size(); i1++){
                MyHtmlElementAttribute element = (MyHtmlElementAttribute)elementAttributeV.get(i1);
                string attrName2 = element.attrName;
                attrName2 = attrName2.toUpperCase();
                if (attrName.equals(attrName2)){
                    if (attrValue == null){
                        return true;
                    }
                    if (element.attrValue.toUpperCase().indexOf(attrValue) != -1) {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Appends without checking for an existing attribute of the same name, so duplicates can
        /// arise, and getAttribute and setAttributeValue then see only the first.
        /// </summary>
        public void addAttribute(string attrName, string attrValue) {
            MyHtmlElementAttribute elementAttribute = new MyHtmlElementAttribute();
            elementAttribute.attrName = attrName;
            elementAttribute.attrValue = attrValue;
            addAttribute(elementAttribute);
        }
        public void addAttribute(MyHtmlElementAttribute elementAttribute) {
            elementAttributeV.add(elementAttribute);
        }
        public int getAttributeCount() {
            return elementAttributeV.size();
        }

        /// <summary>
        /// Rebuilds tagText from tagName and the attributes. A start tag gives &lt;a href="x"&gt;,
        /// and an end tag with no attributes gives &lt;/a&gt;. An end tag that has attributes is
        /// written in self-closing form, such as &lt;img src="p.png" /&gt;.
        /// </summary>
        public void generateTagText() {
            StringBuilder sb = new StringBuilder(50);
            sb.append("<");
            if (isEndTag && elementAttributeV.size() == 0) {//ha van attributum akkor odabent lezarjuk....
                sb.append("/");
            }
            sb.append(tagName);
            if (elementAttributeV.size() > 0){
                sb.append(" ");
                for (int i1 = 0; i1 < elementAttributeV.size(); i1++){
                    if (i1 > 0){
                        sb.append(" ");
                    }
                    MyHtmlElementAttribute elementAttribute = (MyHtmlElementAttribute)elementAttributeV.get(i1);
                    // A value containing a double quote is wrapped in single quotes instead. A
                    // null value prints as empty quotes, because string concatenation turns null
                    // into an empty string.
                    if (elementAttribute.attrValue != null && elementAttribute.attrValue.contains("\"")){
                        sb.append(elementAttribute.attrName + "='" + elementAttribute.attrValue + "'");
                    }
                    else{
                        sb.append(elementAttribute.attrName + "=\"" + elementAttribute.attrValue + "\"");
                    }
                }
            }
            if (isEndTag && elementAttributeV.size() > 0){
                sb.append(" /");
            }
            sb.append(">");
            tagText = sb.toString();
        }
        /// <summary>
        /// Applies MyUtilBase.htmlEncode to text nodes only; tag nodes and textNonHtml stay as they
        /// are.
        /// </summary>
        public void htmlEncodeText() {
            if (isText) {
                text = MyUtilBase.htmlEncode(text);
            }
        }

    }

    /// <summary>
    /// A name and value pair stored in MyHtmlElement.elementAttributeV; toString joins them with
    /// '=' and no quotes, unlike generateTagText.
    /// </summary>
    public class MyHtmlElementAttribute{
        public string attrName = "";
        public string attrValue = "";
        public MyHtmlElementAttribute(){
        }
        public string toString() {
            return attrName + "=" + attrValue;
        }
    }

}
