using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace TormeNia.Main
{
    public class MyUtilBase
    {
        // The host name characters of MyHomePageUtil stay hidden: each gives the same neutral letter.
        public const char CHAR_POINT = '.';
        public static char char_a() { return 'x'; }
        public static char char_c() { return 'x'; }
        public static char char_d() { return 'x'; }
        public static char char_e() { return 'x'; }
        public static char char_g() { return 'x'; }
        public static char char_h() { return 'x'; }
        public static char char_i() { return 'x'; }
        public static char char_l() { return 'x'; }
        public static char char_m() { return 'x'; }
        public static char char_n() { return 'x'; }
        public static char char_o() { return 'x'; }
        public static char char_r() { return 'x'; }
        public static char char_s() { return 'x'; }
        public static char char_t() { return 'x'; }
        public static char char_u() { return 'x'; }
        public static char char_w() { return 'x'; }
        public static char char_z() { return 'x'; }

        private static readonly Random random = new Random();

        //--- strings

        public static bool isEmpty(string s)
        {
            return s == null || s.Length == 0;
        }

        /// <summary>
        /// An id of 0 or below names no row.
        /// </summary>
        public static bool isEmpty(int id)
        {
            return id <= 0;
        }

        public static string isNull(string s, string def)
        {
            return s ?? def;
        }

        public static Integer isNull(Integer i, Integer def)
        {
            int? v = i;
            return v != null ? i : def;
        }

        public static int isNull(Integer i, int def)
        {
            int? v = i;
            return v ?? def;
        }

        public static long isNull(Long l, long def)
        {
            long? v = l;
            return v ?? def;
        }

        /// <summary>
        /// True when s holds any of the characters of chars.
        /// </summary>
        public static bool isContains(string s, string chars)
        {
            return s.IndexOfAny(chars.ToCharArray()) != -1;
        }

        public static bool isNumberString(string s)
        {
            return !isEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        public static bool arrayContains(string[] array, string s)
        {
            return Array.IndexOf(array, s) != -1;
        }

        public static bool equalsIgnoreCase(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        public static string left(string s, int n)
        {
            if (s == null || s.Length <= n)
            {
                return s;
            }
            return s.Substring(0, n);
        }

        public static string left(StringBuilder sb, int n)
        {
            return left(sb.ToString(), n);
        }

        public static string right(string s, int n)
        {
            if (s == null || s.Length <= n)
            {
                return s;
            }
            return s.Substring(s.Length - n);
        }

        public static string padL(string s, int length, string pad)
        {
            while (s.Length < length)
            {
                s = pad + s;
            }
            return s;
        }

        public static string strZero(long n, int length)
        {
            return padL(n.ToString(CultureInfo.InvariantCulture), length, "0");
        }

        public static string textTrim(string s)
        {
            return s == null ? null : s.Trim();
        }

        /// <summary>
        /// Removes the characters of chars from the start (left) and/or the end (right) of s.
        /// </summary>
        public static string trim(string s, string chars, bool left, bool right)
        {
            if (s == null)
            {
                return null;
            }
            if (left)
            {
                s = s.TrimStart(chars.ToCharArray());
            }
            if (right)
            {
                s = s.TrimEnd(chars.ToCharArray());
            }
            return s;
        }

        /// <summary>
        /// Plain text replacement of every occurrence (not a regular expression).
        /// </summary>
        public static string replaceAll(string s, string from, string to)
        {
            return s == null ? null : s.Replace(from, to);
        }

        public static StringBuilder replaceAll(StringBuilder sb, string from, string to)
        {
            return sb.Replace(from, to);
        }

        public static string htmlEncode(string s)
        {
            if (s == null)
            {
                return null;
            }
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// The decoded text of the html without its tags; a br tag becomes a line break.
        /// </summary>
        public static string htmlToPlain(string html)
        {
            MyHTMLParser parser = new MyHTMLParser();
            parser.isDecodeHtml = true;
            parser.parse(html);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < parser.size(); i++)
            {
                MyHtmlElement elem = parser.getElem(i);
                if (elem.isText)
                {
                    sb.Append(elem.text);
                }
                else if (equalsIgnoreCase("br", elem.tagName))
                {
                    sb.Append("\n");
                }
            }
            return sb.ToString();
        }

        public static MyVector tokenize(string s, string delims)
        {
            return tokenize(s, delims, false, false);
        }

        public static MyVector tokenize(string s, string delims, bool returnDelims)
        {
            return tokenize(s, delims, returnDelims, false);
        }

        /// <summary>
        /// Every delimiter is returned as a token of its own, so joining the tokens gives s back.
        /// With withEmptyTokens an empty token stands between two adjacent delimiters.
        /// </summary>
        public static MyVector tokenizeWithDelims(string s, string delims, bool withEmptyTokens)
        {
            return tokenize(s, delims, true, withEmptyTokens);
        }

        private static MyVector tokenize(string s, string delims, bool returnDelims, bool withEmptyTokens)
        {
            MyVector v = new MyVector();
            if (s == null)
            {
                return v;
            }
            StringBuilder token = new StringBuilder();
            bool afterDelim = false;
            foreach (char c in s)
            {
                if (delims.IndexOf(c) == -1)
                {
                    token.Append(c);
                    continue;
                }
                if (token.Length > 0 || (withEmptyTokens && afterDelim))
                {
                    v.Add(token.ToString());
                }
                token.Length = 0;
                if (returnDelims)
                {
                    v.Add(c.ToString());
                }
                afterDelim = true;
            }
            if (token.Length > 0)
            {
                v.Add(token.ToString());
            }
            return v;
        }

        public static string[] vectorToStringArray(MyVector v)
        {
            string[] array = new string[v.Count];
            for (int i = 0; i < v.Count; i++)
            {
                array[i] = (string)v[i];
            }
            return array;
        }

        public static string getURLEncoded(string s)
        {
            return WebUtility.UrlEncode(s);
        }

        public static string getURLDecoded(string s)
        {
            return WebUtility.UrlDecode(s);
        }

        public static string officialStringToBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        public static string officialBase64ToString(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        /// <summary>
        /// The UTF-8 bytes of text, ciphered by encrypt with the password's bytes, in base64.
        /// </summary>
        public static string stringToEncryptedBase64String(string text, string password)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            encrypt(b, 0, -1, Encoding.UTF8.GetBytes(password), 0);
            return Convert.ToBase64String(b);
        }

        public static string encryptedBase64StringToString(string base64, string password)
        {
            if (base64 == null)
            {
                return null;
            }
            byte[] b = Convert.FromBase64String(base64);
            encrypt(b, 0, -1, Encoding.UTF8.GetBytes(password), 0);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// Ciphers data[from..to) in place (to = -1: up to the end): each byte is XORed with the key
        /// byte at keyPos plus its distance from "from", added to that distance. The same call
        /// restores the bytes, and the result depends only on the distance from "from".
        /// </summary>
        public static void encrypt(byte[] data, int from, int to, byte[] key, int keyPos)
        {
            if (to < 0 || to > data.Length)
            {
                to = data.Length;
            }
            for (int i = from; i < to; i++)
            {
                int n = i - from;
                data[i] ^= (byte)(key[(keyPos + n) % key.Length] + n);
            }
        }

        public static string toHex(byte[] b)
        {
            return BitConverter.ToString(b).Replace("-", "");
        }

        public static string floatToString(float f, int decimals)
        {
            return f.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }

        //--- conversions

        public static bool stringToBoolean(string s)
        {
            if (s == null)
            {
                return false;
            }
            s = s.Trim().ToUpperInvariant();
            return s == "Y" || s == "YES" || s == "TRUE" || s == "1";
        }

        public static int stringToInt(string s)
        {
            return stringToInt(s, 0);
        }

        public static int stringToInt(string s, int def)
        {
            int i;
            return int.TryParse(s == null ? null : s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : def;
        }

        public static long stringToLong(string s)
        {
            return stringToLong(s, 0L);
        }

        public static long stringToLong(string s, long def)
        {
            long l;
            return long.TryParse(s == null ? null : s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : def;
        }

        public static float stringToFloat(string s, float def)
        {
            float f;
            return float.TryParse(s == null ? null : s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : def;
        }

        public static double stringToDouble(string s)
        {
            return stringToDouble(s, 0.0);
        }

        public static double stringToDouble(string s, double def)
        {
            double d;
            return double.TryParse(s == null ? null : s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def;
        }

        public static double round(double d, int decimals)
        {
            return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
        }

        //--- comparisons; a null is smaller than any value

        public static int compare(string a, string b)
        {
            return compare(a, b, false);
        }

        /// <summary>
        /// Compares version strings such as "6.6.0": the parts between dots are compared as
        /// numbers when both are digits, else as text. When all parts match, the plain text decides.
        /// </summary>
        public static int compare(string a, string b, bool ignoreCase)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            StringComparison sc = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string[] pa = a.Split('.');
            string[] pb = b.Split('.');
            for (int i = 0; i < pa.Length && i < pb.Length; i++)
            {
                long na;
                long nb;
                int r;
                if (long.TryParse(pa[i], NumberStyles.None, CultureInfo.InvariantCulture, out na)
                    && long.TryParse(pb[i], NumberStyles.None, CultureInfo.InvariantCulture, out nb))
                {
                    r = na.CompareTo(nb);
                }
                else
                {
                    r = string.Compare(pa[i], pb[i], sc);
                }
                if (r != 0)
                {
                    return r;
                }
            }
            if (pa.Length != pb.Length)
            {
                return pa.Length.CompareTo(pb.Length);
            }
            return string.Compare(a, b, sc);
        }

        public static int compare(DateTime? a, DateTime? b)
        {
            return Nullable.Compare(a, b);
        }

        public static int compare(float a, float b)
        {
            return a.CompareTo(b);
        }

        public static int compare(object a, object b)
        {
            if (a is string && b is string)
            {
                return compare((string)a, (string)b);
            }
            return compareValues(a, b, false, null);
        }

        /// <summary>
        /// The order used by the sorts and binary searches: strings by character code (ignoreCase:
        /// by upper case), numbers by value, other comparable values of one type by their own order,
        /// anything else by its text.
        /// </summary>
        private static int compareValues(object a, object b, bool ignoreCase, IComparer comp)
        {
            if (comp != null)
            {
                return comp.Compare(a, b);
            }
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a is string && b is string)
            {
                return string.Compare((string)a, (string)b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }
            if (a is IComparable && a.GetType() == b.GetType())
            {
                return ((IComparable)a).CompareTo(b);
            }
            if (isNumber(a) && isNumber(b))
            {
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            }
            return compareValues(getSortText(a), getSortText(b), ignoreCase, null);
        }

        private static bool isNumber(object o)
        {
            return o is int || o is long || o is short || o is byte || o is float || o is double || o is decimal;
        }

        private static string getSortText(object o)
        {
            if (o is MyRegRecord)
            {
                return ((MyRegRecord)o).toString();
            }
            return o.ToString();
        }

        //--- dates; the stored text form sorts as text in time order

        public static string getInstallDateTimeFormatter()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string getLocalSystemDateTimeFormatter()
        {
            DateTimeFormatInfo f = CultureInfo.CurrentCulture.DateTimeFormat;
            return f.ShortDatePattern + " " + f.LongTimePattern;
        }

        public static Date getTodayNow()
        {
            return DateTime.Now;
        }

        public static DateTime? getDate(int year, int month, int day)
        {
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// The local time of Java milliseconds since 1970-01-01 UTC (File.lastModified, Date.getTime).
        /// </summary>
        public static Date getDateTime(long millis)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;
        }

        public static Date getOnlyDate(Date d)
        {
            return ((DateTime)d).Date;
        }

        public static Date cutAfterDateOnDateTime(Date d)
        {
            return getOnlyDate(d);
        }

        public static Date getDateAfterNDay(Date d, int n)
        {
            return ((DateTime)d).AddDays(n);
        }

        public static Date putMillisec(Date d, int millisec)
        {
            DateTime t = (DateTime)d;
            return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second, millisec, t.Kind);
        }

        /// <summary>
        /// Calendar days from a to b.
        /// </summary>
        public static int getDateDiffInDay(Date a, Date b)
        {
            return (((DateTime)b).Date - ((DateTime)a).Date).Days;
        }

        /// <summary>
        /// Whole minutes from a to b; 0 when either date is missing.
        /// </summary>
        public static long getDateDiffInMinute(Date a, Date b)
        {
            if (a == null || b == null)
            {
                return 0;
            }
            return (long)((DateTime)b - (DateTime)a).TotalMinutes;
        }

        public static bool isToday(DateTime? d)
        {
            return d != null && d.Value.Date == DateTime.Today;
        }

        /// <summary>
        /// Reads the getInstallDateTimeFormatter form or a bare yyyy-MM-dd; null when s is empty or
        /// not such a date.
        /// </summary>
        public static Date getInstallDateTime(string s)
        {
            DateTime d;
            if (s != null && DateTime.TryParseExact(s.Trim(), new string[] { getInstallDateTimeFormatter(), "yyyy-MM-dd" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return d;
            }
            return null;
        }

        public static string getInstallDateString(Date d)
        {
            return ((DateTime)d).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string getInstallDateTimeString(Date d)
        {
            return ((DateTime)d).ToString(getInstallDateTimeFormatter(), CultureInfo.InvariantCulture);
        }

        public static string getLocalSystemDateString(Date d)
        {
            return ((DateTime)d).ToShortDateString();
        }

        //--- files, platform, network

        public static string fileSeparator()
        {
            return Path.DirectorySeparatorChar.ToString();
        }

        public static string getAbsolutePath(string path)
        {
            return Path.GetFullPath(path);
        }

        public static string getAbsolutePath(File f)
        {
            return f.getFullName();
        }

        public static bool isWindowsPlatform()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        public static string getHttpUrlData(string url)
        {
            return getHttpUrlData(url, "UTF-8", null, false);
        }

        public static string getHttpUrlData(string url, string charset, MyStopInterface stopInterface)
        {
            return getHttpUrlData(url, charset, stopInterface, false);
        }

        /// <summary>
        /// Returns the body of the answer in the given charset. With post, the query part of the
        /// url is sent as the form body of a POST. The KBytes read so far go to
        /// stopInterface.displayMessage("getHttpUrlData", "", kb); once it is stopped, the reading
        /// ends and null is returned. Network and HTTP errors throw WebException. The request takes
        /// WebRequest.DefaultWebProxy (AppUtil.setInternetProxy).
        /// </summary>
        public static string getHttpUrlData(string url, string charset, MyStopInterface stopInterface, bool post)
        {
            string form = null;
            int q = url.IndexOf('?');
            if (post && q != -1)
            {
                form = url.Substring(q + 1);
                url = url.Substring(0, q);
            }
            WebRequest request = WebRequest.Create(url);
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = body.Length;
                using (Stream output = request.GetRequestStream())
                {
                    output.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            {
                MemoryStream data = new MemoryStream();
                byte[] buffer = new byte[8192];
                int n;
                while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.Write(buffer, 0, n);
                    if (stopInterface != null)
                    {
                        if (stopInterface.isStoppedProcess())
                        {
                            return null;
                        }
                        stopInterface.displayMessage("getHttpUrlData", "", "" + (data.Length / 1024));
                    }
                }
                return Encoding.GetEncoding(charset).GetString(data.ToArray());
            }
        }

        //--- messages

        public static void msgError(string message)
        {
            MyUtil.msgError(LanguageResources.Resources.Error + " !", message);
        }

        /// <summary>
        /// Shows the error page of the exception, from where it can be reported.
        /// </summary>
        public static void msgErrorWithReport(string message, Exception e)
        {
            MyUtil.msgError(message, e);
        }

        public static void printStackTrace(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        //--- vectors, data stores, sorting

        /// <summary>
        /// Binary search of the rows sorted by col (case-sensitively) for value: the first such
        /// row, or -1.
        /// </summary>
        public static int binaryFind(MyDataStore ds, int col, string value)
        {
            return binaryFind(ds, new MyVector().addAgain(col), new MyVector().addAgain(value), false, false, null, -1, -1);
        }

        public static int binaryFind(MyDataStore ds, MyVector cols, MyVector values, bool ignoreCase, bool closest)
        {
            return binaryFind(ds, cols, values, ignoreCase, closest, null, -1, -1);
        }

        /// <summary>
        /// Searches rows from..to (-1: first and last row) of ds, sorted by cols in the order of
        /// the sorts below, for the values: the first matching row, or -1. With closest, the first
        /// row at or after the values is returned instead, and -1 only when there is none.
        /// </summary>
        public static int binaryFind(MyDataStore ds, MyVector cols, MyVector values, bool ignoreCase, bool closest, IComparer comp, int from, int to)
        {
            int lo = from < 0 ? 0 : from;
            int hi = to < 0 ? ds.getRowCount() : to + 1;
            int end = hi;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (compareRow(ds, mid, cols, values, ignoreCase, comp) < 0)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            if (lo >= end)
            {
                return -1;
            }
            if (closest || compareRow(ds, lo, cols, values, ignoreCase, comp) == 0)
            {
                return lo;
            }
            return -1;
        }

        private static int compareRow(MyDataStore ds, int row, MyVector cols, MyVector values, bool ignoreCase, IComparer comp)
        {
            for (int i = 0; i < cols.Count; i++)
            {
                int r = compareValues(ds.getValueAt(row, (int)cols[i]), values[i], ignoreCase, comp);
                if (r != 0)
                {
                    return r;
                }
            }
            return 0;
        }

        /// <summary>
        /// Linear search: the first row whose col equals value, or -1.
        /// </summary>
        public static int find(MyDataStore ds, int col, string value, bool matchCase)
        {
            for (int row = 0; row < ds.getRowCount(); row++)
            {
                string s = ds.getStringValueAt(row, col);
                if (matchCase ? value == s : equalsIgnoreCase(value, s))
                {
                    return row;
                }
            }
            return -1;
        }

        public static void shuffle(MyVector v)
        {
            for (int i = v.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                object o = v[i];
                v[i] = v[j];
                v[j] = o;
            }
        }

        public static MyVector convert2vectorsTo2dimVector(MyVector a, MyVector b)
        {
            MyVector v = new MyVector(a.Count);
            for (int i = 0; i < a.Count; i++)
            {
                v.Add(new MyVector(2).addAgain(a[i]).addAgain(b[i]));
            }
            return v;
        }

        public static void convert2dimVectorTo2vectors(MyVector twoDim, MyVector a, MyVector b)
        {
            a.Clear();
            b.Clear();
            for (int i = 0; i < twoDim.Count; i++)
            {
                MyVector row = (MyVector)twoDim[i];
                a.Add(row[0]);
                b.Add(row[1]);
            }
        }

        /// <summary>
        /// Sorts keys and puts values in the same new order.
        /// </summary>
        public static void sort2VectorsOneDimension(MyVector keys, MyVector values)
        {
            int[] order = getSortedOrder(keys.Count, (i, j) => compareValues(keys[i], keys[j], false, null));
            object[] oldKeys = keys.ToArray();
            object[] oldValues = values.ToArray();
            for (int i = 0; i < order.Length; i++)
            {
                keys[i] = oldKeys[order[i]];
                values[i] = oldValues[order[i]];
            }
        }

        public static void sortVectorOneDimension(MyVector v)
        {
            sortVectorOneDimension(v, -1, false, null);
        }

        public static void sortVectorOneDimension(MyVector v, bool ignoreCase)
        {
            sortVectorOneDimension(v, -1, ignoreCase, null);
        }

        /// <summary>
        /// Sorts the elements of v, or with col >= 0 its rows by that column.
        /// </summary>
        public static void sortVectorOneDimension(MyVector v, int col, bool ignoreCase, IComparer comp)
        {
            sortVectorTwoDimension(v, col < 0 ? null : new MyVector().addAgain(col), -1, ignoreCase, comp, null);
        }

        public static void sortVectorTwoDimension(MyVector rows, int col)
        {
            sortVectorTwoDimension(rows, new MyVector().addAgain(col), -1, false, null, null);
        }

        public static void sortVectorTwoDimension(MyVector rows, MyVector cols)
        {
            sortVectorTwoDimension(rows, cols, -1, false, null, null);
        }

        /// <summary>
        /// Sorts the rows (MyVectors) by the columns cols, stably; cols null sorts plain elements.
        /// Returns the new index of oldRow (-1 stays -1). A stopped stopInterface leaves the rows
        /// as they were.
        /// </summary>
        public static int sortVectorTwoDimension(MyVector rows, MyVector cols, int oldRow, bool ignoreCase, IComparer comp, MyStopInterface stopInterface)
        {
            int[] order = getSortedOrder(rows.Count, (i, j) => compareKeys(rows[i], rows[j], cols, ignoreCase, comp));
            if (stopInterface != null && stopInterface.isStoppedProcess())
            {
                return oldRow;
            }
            object[] old = rows.ToArray();
            for (int i = 0; i < order.Length; i++)
            {
                rows[i] = old[order[i]];
            }
            return oldRow < 0 ? oldRow : Array.IndexOf(order, oldRow);
        }

        /// <summary>
        /// sortVectorTwoDimension for the rows of a data file: the sort columns are read into
        /// memory, then the rows are put in order by swapping their pointers.
        /// </summary>
        public static int sortFileTwoDimension(MyDataStoreFile file, MyVector cols, int oldRow, bool ignoreCase, IComparer comp, MyStopInterface stopInterface)
        {
            int count = file.getRowCount();
            MyVector keys = new MyVector(count);
            for (int i = 0; i < count; i++)
            {
                if (stopInterface != null && stopInterface.isStoppedProcess())
                {
                    return oldRow;
                }
                MyVector row = file.getRow(i);
                MyVector key = new MyVector(cols.Count);
                for (int c = 0; c < cols.Count; c++)
                {
                    key.Add(row[(int)cols[c]]);
                }
                keys.Add(key);
            }
            MyVector keyCols = new MyVector(cols.Count);
            for (int c = 0; c < cols.Count; c++)
            {
                keyCols.Add(c);
            }
            int[] order = getSortedOrder(count, (i, j) => compareKeys(keys[i], keys[j], keyCols, ignoreCase, comp));
            // at[p]: the original row now at position p; where[r]: the position of original row r
            int[] at = Enumerable.Range(0, count).ToArray();
            int[] where = Enumerable.Range(0, count).ToArray();
            for (int p = 0; p < count; p++)
            {
                int q = where[order[p]];
                if (q != p)
                {
                    file.swapRow(p, q);
                    at[q] = at[p];
                    where[at[q]] = q;
                    at[p] = order[p];
                    where[order[p]] = p;
                }
            }
            return oldRow < 0 ? oldRow : Array.IndexOf(order, oldRow);
        }

        private static int compareKeys(object a, object b, MyVector cols, bool ignoreCase, IComparer comp)
        {
            if (cols == null)
            {
                return compareValues(a, b, ignoreCase, comp);
            }
            MyVector ra = (MyVector)a;
            MyVector rb = (MyVector)b;
            for (int i = 0; i < cols.Count; i++)
            {
                int col = (int)cols[i];
                int r = compareValues(ra[col], rb[col], ignoreCase, comp);
                if (r != 0)
                {
                    return r;
                }
            }
            return 0;
        }

        /// <summary>
        /// The indexes 0..count-1 in stable sorted order: order[newIndex] = oldIndex.
        /// </summary>
        private static int[] getSortedOrder(int count, Comparison<int> comparison)
        {
            return Enumerable.Range(0, count).OrderBy(i => i, Comparer<int>.Create(comparison)).ToArray();
        }
    }
}
