/*
 * Holds the keys for program and toolbar colour settings and their defaults, which start at 0,
 * plus a small reader that pulls a font name out of a TrueType file. TTFAnalyzer opens the file,
 * checks its version word and walks the table directory, reading every number big-endian byte by
 * byte. When it reaches the table with the tag it looks for, it loads that table whole and
 * searches its records for one string. A version it does not accept, no matching record, or a read
 * error gives null.
 */
using System;
using System.Text;
using System.IO;

namespace TormeNia.Main {
public class FontProperty {

	public const String PROGRAMFOREGROUND = "PROGRAMFOREGROUND";
	public const String PROGRAMBACKGROUND = "PROGRAMBACKGROUND";
	public const String TOOLBARFOREGROUND = "TOOLBARFOREGROUND";
	public const String TOOLBARBACKGROUND = "TOOLBARBACKGROUND";

	public static int programDefaultForegroud = 0;
	public static int programDefaultBackgroud = 0;

	public static int toolbarDefaultForegroud = 0;
	public static int toolbarDefaultBackgroud = 0;

	/// <summary>
	/// The file handle is kept in m_file so the read helpers can share it; each getTtfFontName call
	/// opens the file again.
	/// </summary>
	public class TTFAnalyzer
    {
        private RandomAccessFile m_file;
        private int readByte()
        {
            // Masking keeps the value in the range 0 to 255.
            return m_file.ReadByte() & 0xFF;
        }

        private int readWord()
        {
            int b1 = readByte();
            int b2 = readByte();
            // Big-endian: the bytes 0x01 then 0x02 give 258.
            return b1 << 8 | b2;
        }

        private int readDword()
        {
            int b1 = readByte();
            int b2 = readByte();
            int b3 = readByte();
            int b4 = readByte();
            // The result is an int, so a first byte of 0x80 or more gives a negative value.
            return b1 << 24 | b2 << 16 | b3 << 8 | b4;
        }

        private void read(byte[] array)
        {
            // A short read becomes an IOException, which getTtfFontName reports and turns into
            // null.
            if (m_file.Read(array, 0, array.Length) != array.Length)
                throw new IOException();
        }

        private int getWord(byte[] array, int offset)
        {
            int b1 = array[offset] & 0xFF;
            int b2 = array[offset + 1] & 0xFF;
            return b1 << 8 | b2;
        }

        public String getTtfFontName(String fontFilename)
        {
            try
            {
                m_file = new RandomAccessFile(new FileInfo(fontFilename), "r");

                int ver = readDword();
                // Only these two version words are accepted; any other file gives null without an
                // error message.
                if (ver != 0x74727565 && ver != 0x00010000)
                    return null;

                int tables = readWord();
                // The table count is kept and the next three words are read only to move past
                // them.
                readWord(); // searchRange
                readWord(); // entrySelector
                readWord(); // rangeShift

                for (int k = 0; k < tables; k++)
                {
                    // Each directory entry is four dwords: tag, checksum, offset and length.
                    int tag = readDword();
                    readDword(); // checkSum
                    int offset = readDword();
                    int length = readDword();
                    if (tag == 1851878757)
                    {
                        byte[] table = new byte[length];
                        m_file.Seek(offset, SeekOrigin.Begin);
                        read(table);
                        // In the loaded table, byte 2 holds the record count, byte 4 the start of
                        // string storage, and 12-byte records begin at byte 6.
                        int numRecords = getWord(table, 2);
                        int stringTableOffset = getWord(table, 4);
                        for (int i = 0; i < numRecords; i++)
                        {
                            // Example: record 2 starts at 2 * 12 + 6 = 30, with its platform word
                            // at 30, the word it is matched on at 36, and its length and offset at
                            // 38 and 40.
                            int r = i * 12 + 6;
                            int platformID = getWord(table, r);
                            if (getWord(table, r + 6) == 4 && platformID == 1)
                            {
                                int strLength = getWord(table, r + 8);
                                int strOffset = getWord(table, r + 10);
                                // Record offsets are relative to string storage, so the storage
                                // start is added to them.
                                strOffset += stringTableOffset;
                                if (strOffset >= 0 && strOffset + strLength < table.Length)
                                {
                                    // The name bytes are decoded as single-byte characters.
                                    return System.Text.Encoding.GetEncoding("iso-8859-1").GetString(table, strOffset, strLength);
                                }
                            }
                        }
                    }
                }
                // No matching record in the directory tables gives null.
                return null;
            }
            catch (FileNotFoundException ex)
            {
                MyUtil.msgError(ex);
                return null;
            }
            catch (IOException ex)
            {
                MyUtil.msgError(ex);
                return null;
            }
        }
    }
}}
