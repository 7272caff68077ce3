using TormeNia;
using System;
using System.IO;
using System.Text;

namespace TormeNia.Main
{
    public class MyProperties
    {
        public static char[] hexDigit = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        public MyDataStore codeDS;
        /// <summary>
        /// Set by sort and cleared when setProperty appends a row; find re-sorts while it is false
        /// and the table has rows.
        /// </summary>
        bool sorted;
        /// <summary>
        /// When true, getProperty stores a missing key together with its non-null default.
        /// </summary>
        bool autoInsert;
        bool changed;
        string name;

        public MyProperties() : this(true, false)
        {
        }

		public MyProperties(bool needConvert2) : this(needConvert2, false)
		{
		}

        /// <summary>
        /// When false, save writes values unescaped and escapes only keys, while load still
        /// unescapes both.
        /// </summary>
        bool needConvert = true;
        /// <summary>
        /// Both columns are created as string columns before any row exists, because load, save and
        /// find address them by index 0 and 1.
        /// </summary>
        public MyProperties(bool needConvert2, bool autoInsert2)
        {
            needConvert = needConvert2;
            autoInsert = autoInsert2;
            this.codeDS = new MyDataStore();
            int a = 12;
            this.codeDS.addColumn("KEY", "KEY", Type.GetType("System.String"), a, 5);
            this.codeDS.addColumn("VALUE", "VALUE", Type.GetType("System.String"), a, 5);
        }

        public void removeAllRows()
        {
            lock (this)
            {
                this.codeDS.removeAllRows();
                this.changed = true;
            }
        }

        /// <summary>
        /// Writes the text with the default StreamWriter encoding and rewinds the buffer before
        /// reading, so load sees the text from its start; this is the counterpart of saveToString.
        /// </summary>
        public void loadFromString(string str)
        {
            lock (this)
            {
                MemoryStream b = new MemoryStream();
                StreamWriter a = new StreamWriter(b);
                a.Write(str);
                a.Flush();
                b.Position = 0;
                StreamReader f = new StreamReader(b);
                this.load(f);
            }
        }

        public void load(string name2, Stream inStream)
        {
            lock (this)
            {
                // The name is kept even when no stream is given; a null stream leaves the existing
                // rows as they are.
                this.name = name2;
                if (inStream == null)
                {
                    return;
                }
                // Decodes as UTF-16, the encoding save(Stream, string) writes.
                StreamReader f = new StreamReader(inStream, Encoding.GetEncoding("UTF-16"));
                this.load(f);
            }
        }

        /// <summary>
        /// Replaces all rows with the lines read to the end of the reader. Lines are not trimmed,
        /// so "a = b" gives key "a " and value " b", and duplicate keys are not merged: each
        /// becomes its own row.
        /// </summary>
        public void load(StreamReader sReader)
        {
            lock (this)
            {
                // Clearing sets changed, which the last step resets; the nested lock is re-entrant
                // for the same thread.
                this.removeAllRows();
                while (true)
                {
                    string a = sReader.ReadLine();
                    if (a == null)
                    {
                        break;
                    }
                    if (a.Length > 0)
                    {
                        char c = a[0];
                        if (c != '#')
                        {
                            if (c != '!')
                            {
                                string str = null;
                                string str1 = null;
                                // The split is at the first '=' of the raw line, which is why
                                // saveConvert escapes '=' in keys; "k=x=y" gives key "k" and value
                                // "x=y", and a bare "k" gives key "k" with an empty value.
                                int i = MyExtensions.indexOf(a, "=");
                                if (i != -1)
                                {
                                    str = MyExtensions.substring(a, 0, i);
                                    str1 = MyExtensions.substring(a, i + 1, a.Length);
                                }
                                else
                                {
                                    str = a;
                                    str1 = "";
                                }
                                str = MyProperties.loadConvert(str);
                                str1 = MyProperties.loadConvert(str1);
                                // Keys that are empty after unescaping are dropped; an empty value
                                // is kept.
                                if (!MyUtilBase.isEmpty(str))
                                {
                                    MyVector vec = new MyVector(2);
                                    vec.addElement(str);
                                    vec.addElement(str1);
                                    this.codeDS.addRow(vec);
                                }
                            }
                        }
                    }
                }
                this.sort();
                this.changed = false;
            }
        }

        public static string loadConvert(string theString)
        {
            char aChar;
            int len1 = theString.Length;
            StringBuilder outBuffer = new StringBuilder(len1);
            int x = 0;
            while (x < len1)
            {
                aChar = theString[x++];
                if (aChar == '\\')
                {
                    aChar = theString[x++];
                    if (aChar == 'u')
                    {
                        int value = 0;
                        for (int i = 0; i < 4; i++)
                        {
                            aChar = theString[x++];
                            switch (aChar)
                            {
                                case '0':
                                case '1':
                                case '2':
                                case '3':
                                case '4':
                                case '5':
                                case '6':
                                case '7':
                                case '8':
                                case '9':
                                    value = (value << 4) + aChar - '0';
                                    break;

                                case 'a':
                                case 'b':
                                case 'c':
                                case 'd':
                                case 'e':
                                case 'f':
                                    value = (value << 4) + 10 + aChar - 'a';
                                    break;

                                case 'A':
                                case 'B':
                                case 'C':
                                case 'D':
                                case 'E':
                                case 'F':
                                    value = (value << 4) + 10 + aChar - 'A';
                                    break;

                                default:
                                    // The exception leaves load as well, after that method has
                                    // already cleared the rows.
                                    throw new ArgumentException("Malformed \\uxxxx encoding.");
                            }
                        }
                        outBuffer.append((char)value);
                    }
                    else
                    {
                        if (aChar == 't')
                        {
                            aChar = '\t';
                        }
                        if (aChar == 'r')
                        {
                            aChar = '\r';
                        }
                        if (aChar == 'n')
                        {
                            aChar = '\n';
                        }
                        if (aChar == 'f')
                        {
                            aChar = '\f';
                        }
                        outBuffer.append(aChar);
                    }
                }
                else
                {
                    outBuffer.append(aChar);
                }
            }
            return outBuffer.toString();
        }

        /// <summary>
        /// Reads the whole string as hexadecimal, four bits per character, letters in either case;
        /// "1F" gives 1, then 1*16+15 = 31, and an empty string gives 0. Any other character throws
        /// ArgumentException.
        /// </summary>
        public static int fromHex(string theString)
        {
            int value = 0;
            int x = 0;
            for (int i = 0; i < theString.Length; i++)
            {
                char aChar = theString[x++];
                switch (aChar)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        value = (value << 4) + aChar - '0';
                        break;

                    case 'a':
                    case 'b':
                    case 'c':
                    case 'd':
                    case 'e':
                    case 'f':
                        value = (value << 4) + 10 + aChar - 'a';
                        break;

                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        value = (value << 4) + 10 + aChar - 'A';
                        break;

                    default:
                        throw new ArgumentException("Malformed \\uxxxx encoding.");
                }
            }
            return value;
        }

        public static string saveConvert(string theString)
        {
            return saveConvert(theString, "");
        }

        public static string saveConvert(string theString, string additionalStr)
        {
            if (theString == null)
            {
                return "";
            }
            int len = theString.Length;
            char aChar;
            int x;
            var outBuffer = new StringBuilder(len);
            for (x = 0; x < len; x++)
            {
                aChar = theString[x];
                switch (aChar)
                {
                    case ' ':
                        outBuffer.append(' ');
                        continue;

                    case '\\':
                        outBuffer.append('\\');
                        outBuffer.append('\\');
                        continue;

                    case '\t':
                        outBuffer.append('\\');
                        outBuffer.append('t');
                        continue;

                    case '\n':
                        outBuffer.append('\\');
                        outBuffer.append('n');
                        continue;

                    case '\r':
                        outBuffer.append('\\');
                        outBuffer.append('r');
                        continue;

                    case '\f':
                        outBuffer.append('\\');
                        outBuffer.append('f');
                        continue;
                }
                if (((aChar < 0x0020) || (aChar > 0x007e)) || (MyExtensions.indexOf(additionalStr, aChar) != -1))
                {
                    outBuffer.append('\\');
                    outBuffer.append('u');
                    outBuffer.append(MyProperties.toHex((aChar >> 12) & 0xF));
                    outBuffer.append(MyProperties.toHex((aChar >> 8) & 0xF));
                    outBuffer.append(MyProperties.toHex((aChar >> 4) & 0xF));
                    outBuffer.append(MyProperties.toHex(aChar & 0xF));
                }
                else
                {
                    outBuffer.append(aChar);
                }
            }
            return outBuffer.toString();
        }

        /// <summary>
        /// Formats a character as four hex digits, most significant first, so 0x00E9 gives "00E9".
        /// </summary>
        public static string toHex(char aChar)
        {
            return toHex((aChar >> 12) & 0xF).ToString() + toHex((aChar >> 8) & 0xF).ToString() + toHex((aChar >> 4) & 0xF).ToString() + toHex(aChar & 0xF).ToString();
        }

        /// <summary>
        /// The mask keeps the index inside the 16-entry table for any int, so 0x1A gives 'A'.
        /// </summary>
        public static char toHex(int nibble)
        {
            return MyProperties.hexDigit[nibble & 0xF];
        }

        /// <summary>
        /// Ends every line with "\n" only, whatever the platform.
        /// </summary>
        public void writeln(StreamWriter bw, string s)
        {
            bw.Write(s);
            bw.Write("\n");
        }

        /// <summary>
        /// Uses the default StreamWriter encoding and no header, then rewinds and reads the buffer
        /// back, so the result still starts with the timestamp comment line.
        /// </summary>
        public string saveToString()
        {
            lock (this)
            {
                MemoryStream a = new MemoryStream();
                StreamWriter sw = new StreamWriter(a);
                this.save(sw, null);
                a.Position = 0;
                string b = (new StreamReader(a)).ReadToEnd();
                return b;
            }
        }

        /// <summary>
        /// A null stream does nothing. Closing the writer after saving also closes the given
        /// stream.
        /// </summary>
        public void save(Stream stream, string header)
        {
            lock (this)
            {
                if (stream == null)
                {
                    return;
                }
                StreamWriter a = new StreamWriter(stream, Encoding.GetEncoding("UTF-16"));
                this.save(a, header);
                a.Close();
            }
        }

        /// <summary>
        /// Writes an optional header comment, a comment with the current time, then one key=value
        /// line per row in table order; load skips both comment lines. The writer is flushed but
        /// not closed.
        /// </summary>
        public void save(StreamWriter awriter, string header)
        {
            lock (this)
            {
                if (header != null)
                {
                    this.writeln(awriter, "#" + header);
                }
                this.writeln(awriter, "#" + MyExtensions.toString(DateTime.Now));
                int size = this.codeDS.getRowCount();
                for (int i = 0; i < size; i++)
                {
                    string str = this.codeDS.getStringValueAt(i, 0);
                    string str1 = this.codeDS.getStringValueAt(i, 1);
                    if (needConvert)
                    {
                        str1 = MyProperties.saveConvert(str1, "");
                    }
                    str = MyProperties.saveConvert(str, "=");
                    this.writeln(awriter, str + "=" + str1);
                }
                awriter.Flush();
                this.changed = false;
            }
        }

        public void sort()
        {
            this.codeDS.sort(0, false);
            this.sorted = true;
        }

        /// <summary>
        /// Returns the key's row index, or -1. A table with rows is sorted first, so the search
        /// goes through MyUtilBase.binaryFind on column 0, while an empty table reaches the loop
        /// and returns -1 at once. Because sorting reorders rows, an index holds only until a row
        /// is appended and find runs again.
        /// </summary>
        public int find(string key2)
        {
            if (!this.sorted && (this.codeDS.getRowCount() > 0))
            {
                this.sort();
            }
            if (!this.sorted || (this.codeDS.getRowCount() == 0))
            {
                int size = this.codeDS.getRowCount();
                for (int i = 0; i < size; i++)
                {
                    string str = this.codeDS.getStringValueAt(i, 0);
                    if ((str != null) && (MyExtensions.equals(str, key2)))
                    {
                        return i;
                    }
                }
            }
            else
            {
                return MyUtilBase.binaryFind(codeDS, 0, key2);
            }
            return -1;
        }

        public void remove(string key2)
        {
            int i = this.find(key2);
            if (i != -1)
            {
                this.codeDS.removeRow(i);
                this.changed = true;
            }
        }

        public string getProperty(string key2)
        {
            return this.getProperty(key2, null);
        }

        /// <summary>
        /// With autoInsert on, a missing key with a non-null default is also stored, which marks
        /// the set changed.
        /// </summary>
        public string getProperty(string key2, string defaultValue)
        {
            int i = this.find(key2);
            if (i != -1)
            {
                return (string)this.codeDS.getStringValueAt(i, 1);
            }
            if ((this.autoInsert && (defaultValue != null)))
            {
                this.setProperty(key2, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Updates the value in place when the key exists; otherwise appends a row and clears
        /// sorted, so the next find sorts it into key order. With rows A and C, setting B appends
        /// it at index 2, and the next lookup re-sorts to A, B, C.
        /// </summary>
        public void setProperty(string key, string value)
        {
            // Keys for which MyUtilBase.isEmpty is true are ignored, matching load, which drops
            // them too.
            if (MyUtilBase.isEmpty(key))
            {
                return;
            }
            int i = this.find(key);
            if (i == -1)
            {
                this.codeDS.addRow();
                this.sorted = false;
                i = this.codeDS.getRowCount() - 1;
                this.codeDS.setValueAt(key, i, 0);
            }
            this.codeDS.setValueAt(value, i, 1);
            this.changed = true;
        }

        public bool isChanged()
        {
            return this.changed;
        }

        public void setChanged(bool b)
        {
            this.changed = b;
        }
    }
}
