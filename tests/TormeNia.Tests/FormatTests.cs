/*
 * Xunit tests of how the program reads and writes its formats: a ciphered word-module file and its
 * data stores, the text form of install times, row filters, the rows of a store kept in its data
 * file through edits, merging and joining, and XML-like replies and licence records parsed into
 * objects. Every test first calls TestProgram.start, or TestProgram.downloadModules through
 * openA1Again. The tests that open a module close it in a finally block, so the file is released
 * even when an assertion fails. findRow and valueAfter are linear searches the tests share.
 */
using System;
using System.Text;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class FormatTests
    {
        /// <summary>
        /// Calls TestProgram.downloadModules, then opens the A1 word module by the file name
        /// MyDbUtil.getWordDb gives. The caller owns the returned file and must close it.
        /// </summary>
        private static MyWordLearningDbFile openA1Again()
        {
            TestProgram.downloadModules();
            return new MyWordLearningDbFile(MyDbUtil.getWordDb("A1").fileName);
        }

        /// <summary>
        /// Scans from row 0 and returns the first row whose string value in the column equals
        /// value, or -1 when no row does. The comparison is string equality with ==, so a null
        /// value matches a null cell.
        /// </summary>
        private static int findRow(MyDataStore ds, string column, string value)
        {
            for (int row = 0; row < ds.getRowCount(); row++)
            {
                if (value == ds.getStringValueAt(row, column))
                {
                    return row;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the text of the element right after the first start tag named tagName, or null
        /// if there is none. The loop stops one short of the end, so i + 1 is always a valid index.
        /// For &lt;dev_id&gt;12&lt;/dev_id&gt;, the start tag is followed by the text element 12.
        /// </summary>
        private static string valueAfter(MyHTMLParser parser, string tagName)
        {
            for (int i = 0; i < parser.elemV.size() - 1; i++)
            {
                if (parser.getElem(i).isStartTag && tagName.Equals(parser.getElem(i).tagName))
                {
                    return parser.getElem(i + 1).text;
                }
            }
            return null;
        }

        [Fact]
        public void moduleFileIsCipheredOnDiskAndReadsBackWithItsRowsAndParameters()
        {
            MyWordLearningDbFile wl = openA1Again();
            try
            {
                Assert.Equal("A1", wl.getModuleCode());
                Assert.Equal("English A1 (stand-in)", wl.getDbParameter("MODULE_NAME_EN"));
                Assert.Equal(8, wl.englishWordDS.getRowCount());
                // The row of word A1W002, whose German example sentence is checked next.
                int cat = findRow(wl.englishWordDS, "WORD_CODE", "A1W002");
                Assert.Equal("Die Katze schläft auf dem Sofa.", wl.englishWordDS.getStringValueAt(cat, "DE_EXAMPLE"));
                int free = findRow(wl.englishCategoryDS, "CATEGORY_CODE", "FREE");
                Assert.Equal("Y", wl.englishCategoryDS.getStringValueAt(free, "IS_FREE"));
                Assert.Equal(2, (int)wl.englishCategoryDS.getIntegerValueAt(free, "COUNT"));
                Assert.Equal(11, wl.englishCategoryDetailDS.getRowCount());

                // The module file is read as raw bytes and decoded three ways: Latin-1, big-endian
                // UTF-16 and UTF-8. Neither the English sentence nor the German word with its
                // umlaut may show up in any of them, so the file on disk cannot be stored as plain
                // text in these encodings.
                byte[] raw = System.IO.File.ReadAllBytes(wl.fileName);
                foreach (Encoding encoding in new[] { Encoding.GetEncoding("ISO-8859-1"), Encoding.BigEndianUnicode, Encoding.UTF8 })
                {
                    string text = encoding.GetString(raw);
                    Assert.DoesNotContain("The cat is sleeping on the sofa.", text);
                    Assert.DoesNotContain("schläft", text);
                }
            }
            finally
            {
                wl.close();
            }
        }

        [Fact]
        public void installDateTextComparesAsTextInTheOrderOfTime()
        {
            TestProgram.start();
            MyVector types = new MyVector();
            types.add(1);
            MyVector param = new MyVector();
            param.add("INSTALL_DATETIME");
            // The bounds of AppUtil.initSysProperties' download migration.
            MyDataStore ds = AppUtil.sysDataDb.query("SELECT count(*) FROM dbparameter WHERE name=? AND value > '2010-01-01' AND value < '2030-01-01'", types, param);
            // Exactly one install-time row lies between the two bounds.
            Assert.Equal(1, (int)ds.getIntegerValueAt(0, 0));
            // The text of any time on the last day of 2029 sorts before the bare date 2030-01-01,
            // and a time on that day sorts after it, so ordinal text comparison follows the order
            // of time.
            Assert.True(string.CompareOrdinal(MyUtilBase.getInstallDateTimeString(new DateTime(2029, 12, 31, 23, 59, 59)), "2030-01-01") < 0);
            Assert.True(string.CompareOrdinal(MyUtilBase.getInstallDateTimeString(new DateTime(2030, 1, 1, 9, 5, 0)), "2030-01-01") > 0);
            // The change from September to October still sorts in time order, which single-digit
            // month text without padding would not.
            Assert.True(string.CompareOrdinal(MyUtilBase.getInstallDateTimeString(new DateTime(2009, 9, 30)), MyUtilBase.getInstallDateTimeString(new DateTime(2009, 10, 1))) < 0);
        }

        [Fact]
        public void filterKeepsTheRowsItsExpressionHoldsFor()
        {
            MyWordLearningDbFile wl = openA1Again();
            try
            {
                MyDataStore categories = wl.englishCategoryDS;
                // Each setFilter returns true on success and changes what getRowCount and
                // getStringValueAt see afterwards; with COUNT > 3, two categories remain.
                Assert.True(categories.dataStoreFile.setFilter("", "COUNT > 3", true));
                Assert.Equal(2, categories.getRowCount());
                Assert.True(categories.dataStoreFile.setFilter("", "CATEGORY_CODE <> 'FOOD'", true));
                Assert.Equal(1, categories.getRowCount());
                Assert.Equal("ANIMALS", categories.getStringValueAt(0, "CATEGORY_CODE"));

                MyDataStore words = wl.englishWordDS;
                // An OR across two columns, with the third argument false here; two words match.
                Assert.True(words.dataStoreFile.setFilter("", "US_WORD = 'cookie' OR DE_WORD = 'der Hund'", false));
                Assert.Equal(2, words.getRowCount());

                // setFilter refuses what is not a truth value; its message is left to the running program.
                MyCalc calc = new MyCalc("");
                calc.parentDataStore = wl.englishCategoryDS;
                // An arithmetic expression yields a value that is not a bool, the kind setFilter
                // refuses.
                calc.setExpression("COUNT + 1", 0);
                Assert.IsNotType<bool>(calc.calculate());
                // An operator without its right operand makes calculate throw.
                calc.setExpression("COUNT >", 0);
                Assert.ThrowsAny<Exception>(() => calc.calculate());
            }
            finally
            {
                wl.close();
            }
        }

        [Fact]
        public void rowsOfAStoreInItsDataFileKeepTheirValuesThroughEditsMergeAndJoining()
        {
            TestProgram.start();
            // Three distinct objects that Assert.Same compares by reference, so each check proves
            // the very object comes back and not an equal one. Row 0 starts with a null tag.
            object[] tags = { new object(), new object(), new object() };
            MyDataStore ds = new MyDataStore();
            ds.addColumn("WORD", typeof(string));
            ds.addColumn("TAG", typeof(object));
            for (int i = 0; i < 3; i++)
            {
                MyVector row = new MyVector();
                row.add("w" + i);
                row.add(i == 0 ? null : tags[i]);
                ds.addRow(row);
            }
            // Moves the rows into the store's data file before the edits below.
            ds.dataStoreToFile(1);
            // A value kept in memory, written in place over a row that had none.
            ds.setValueAt(tags[0], 0, "TAG");
            Assert.Same(tags[0], ds.getValueAt(0, "TAG"));
            // With the pointers in their file, the rows after a removed one keep their values.
            ds.dataStoreFile.dataPointerToFile();
            ds.removeRow(0);
            // After row 0 is removed, the former rows 1 and 2 sit at indexes 0 and 1.
            Assert.Same(tags[1], ds.getValueAt(0, "TAG"));
            Assert.Same(tags[2], ds.getValueAt(1, "TAG"));

            // A longer value moves its row to the end of the data file; merge copies the rows back to back.
            ds.setValueAt("a longer word", 0, "WORD");
            string merged = MyDataStoreBase.getUniqueFileName("merged");
            ds.merge(merged);
            string twice = MyDataStoreBase.getUniqueFileName("twice");
            // Both sources are the merged file, so the output holds two merged stores one after
            // another.
            MyDataStoreFile.fileCopy(merged, merged, twice);
            MyDataStore first = new MyDataStore();
            // The first store is read from offset 0, and its globals give where the next merged
            // store starts.
            first.loadMergedDb(null, twice, 0);
            MyDataStore loaded = new MyDataStore();
            // The second store gets the first one's curWriter and starts at that offset. Its next
            // offset of -1 marks it as the last store in the file.
            loaded.loadMergedDb(first.dataStoreFile.curWriter, twice, first.dataStoreFile.globals.nextMergedFileOffset);
            Assert.Equal(-1, loaded.dataStoreFile.globals.nextMergedFileOffset);
            Assert.Equal(2, loaded.getRowCount());
            // The edited row keeps its longer word and stays first.
            Assert.Equal("a longer word", loaded.getStringValueAt(0, "WORD"));
            Assert.Equal("w2", loaded.getStringValueAt(1, "WORD"));
            // A filtered view held in memory is emptied.
            Assert.True(loaded.dataStoreFile.setFilter("", "WORD = 'w2'", false));
            // removeAllRows on a filtered view returns true and leaves no rows.
            Assert.True(loaded.dataStoreFile.removeAllRows());
            Assert.Equal(0, loaded.getRowCount());
            loaded.dataStoreFile.close();

            // Joining files keeps the inputs unless all are to be deleted.
            MyVector parts = new MyVector();
            for (int i = 0; i < 3; i++)
            {
                parts.add(MyDataStoreBase.getUniqueFileName("part"));
                System.IO.File.WriteAllText((string)parts[i], "p" + i);
            }
            string joined = MyDataStoreBase.getUniqueFileName("joined");
            // With false, the parts are joined in order and kept, as the check on the first part
            // shows.
            MyDataStoreFile.fileCopy(parts, joined, false);
            Assert.Equal("p0p1p2", System.IO.File.ReadAllText(joined));
            Assert.True(System.IO.File.Exists((string)parts[0]));
        }

        [Fact]
        public void replyWithABlankAfterTheEqualsSignAndALineBreakAfterATagNameKeepsItsValues()
        {
            TestProgram.start();
            MyRegWeb regWeb = new MyRegWeb("", "", "");
            // The reply has a blank between the equals sign and the quote, and a line break inside
            // the productnumber start tag. Both attributes must still be read.
            regWeb.importXML("<email email= \"ann@example.com\" fullname=\"Ann\"/>\r\n"
                + "<productnumber\r\n productnumber=\"PCENDEB1-12A-34B-56C\" reglevel=\"1\">\r\n</productnumber>\r\n", true);
            Assert.Equal("ann@example.com", regWeb.emailObject.email);
            Assert.NotNull(regWeb.getProductNumber("PCENDEB1-12A-34B-56C"));
        }

        [Fact]
        public void repliesAndLicenceRecordsAreParsedIntoTheirValues()
        {
            TestProgram.start();
            MyRegWeb regWeb = new MyRegWeb("fmt@example.com", "secret", "");
            // Here the second argument is false, unlike in the test above. The createdate text is
            // parsed into a DateTime, and the non-ASCII city is kept.
            regWeb.importXML("<email email=\"fmt@example.com\" createdate=\"2024-03-05 10:20:30\"/>\n<billing city=\"Köln\" zip=\"50667\"/>", false);
            Assert.False(regWeb.isError());
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), regWeb.emailObject.createdate);
            Assert.Equal("Köln", regWeb.emailObject.city);
            // An error element in a later reply is reported by getErrors with its text unchanged.
            regWeb.importXML("<error error=\"Incorrect password\"/>", false);
            Assert.Equal("Incorrect password", regWeb.getErrors());

            // MySync.importXML reads a value as the text element after its tag.
            MyHTMLParser parser = new MyHTMLParser();
            // With isDecodeHtml set, the &amp; entity becomes & in the text, as checked below.
            parser.isDecodeHtml = true;
            parser.parse("<dev_id>12</dev_id>\n<email_random>a&amp;b</email_random>\n<full_upload/>");
            Assert.Equal("12", valueAfter(parser, "dev_id"));
            Assert.Equal("a&b", valueAfter(parser, "email_random"));
            // An empty element tag is still found by getNextElement searching from index 0.
            Assert.NotNull(parser.getNextElement("full_upload", 0));

            MyRegRecord record = new MyRegRecord("FMTTYPE");
            record.days = 7;
            record.lastDate = new DateTime(2024, 1, 2, 3, 4, 5);
            // The string holds & and angle brackets, so the getXML and importXML round trip shows
            // such characters come back unchanged.
            record.string1Str = "module_code=FMT&x=<1>";
            MyRegRecord read = new MyRegRecord();
            read.importXML(record.getXML());
            Assert.Equal("FMTTYPE", read.shareware);
            Assert.Equal(7, read.days);
            Assert.Equal(record.lastDate, read.lastDate);
            Assert.Equal(record.string1Str, read.string1Str);
            // A field never set on the written record reads back as an empty string, not null.
            Assert.Equal("", read.userEmail);
        }
    }
}
