// Part of the stand-in web server (Server.cs): builds the word-list modules it serves. Each
// data/wordlists/*.txt becomes ENDE_<DICT_TYPE>.wl, whose sections (ITEM, ENGLISHWORD,
// ENGLISHCATEGORY, ENGLISHCATEGORYDETAIL, ENGLISHCATEGORYDETAILINDEX, ENGLISHWORDINDEX) are
// written by the program's own MyDataStore/MyDataStoreFile code and joined with
// MyDataStoreFile.fileCopy, then zipped as download_de/module/ENDE_<DICT_TYPE>.zip.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using TormeNia.Main;
using File = System.IO.File;

namespace StandInServer
{
    internal static class ModuleBuilder
    {
        // The search's word delimiters (MySearchPage.initSearchDelimsStr).
        private const string DELIMS = " ,.;/\\+%=|$#&@*\r\n\t\u00A0-–\u00AD:?!'\"„”“…()[]<>{}»«¿`‘’‚‛′″‹›—;·";

        public static Dictionary<string, byte[]> buildAll(string dataDir)
        {
            Dictionary<string, byte[]> built = new Dictionary<string, byte[]>();
            string dir = Path.Combine(dataDir, "wordlists");
            if (!Directory.Exists(dir))
            {
                return built;
            }
            foreach (string file in Directory.GetFiles(dir, "*.txt").OrderBy(f => f, StringComparer.Ordinal))
            {
                string moduleCode;
                byte[] wl = buildModule(file, out moduleCode);
                string name = "ENDE_" + moduleCode;
                built["download_de/module/" + name + ".zip"] = zip(name + ".wl", wl);
            }
            return built;
        }

        // Word list lines: PARAM|key|value, CATEGORY|code|is_free|name|description|name_en|description_en,
        // WORD|word_code|categories (comma separated)|us_word|br_word|de_word|us_example|br_example|de_example.
        private static byte[] buildModule(string file, out string moduleCode)
        {
            MyDataStore item = section("ITEM", "WORDIDS", typeof(short[]));
            MyDataStore word = section("ENGLISHWORD", "WORD_CODE", typeof(string), "US_WORD", typeof(string), "BR_WORD", typeof(string), "DE_WORD", typeof(string),
                "US_EXAMPLE", typeof(string), "BR_EXAMPLE", typeof(string), "DE_EXAMPLE", typeof(string), "AUDIO_FILENAME", typeof(string));
            MyDataStore category = section("ENGLISHCATEGORY", "CATEGORY_CODE", typeof(string), "NAME", typeof(string), "DESCRIPTION", typeof(string),
                "NAME_EN", typeof(string), "DESCRIPTION_EN", typeof(string), "IS_FREE", typeof(string), "COUNT", typeof(int));
            MyDataStore detail = section("ENGLISHCATEGORYDETAIL", "CATEGORY_CODE", typeof(string), "WORD_CODE", typeof(string), "ORDER_NUM", typeof(int));
            MyDataStore detailIndex = section("ENGLISHCATEGORYDETAILINDEX", "WORD_CODE", typeof(string), "CATEGORY_CODE", typeof(string));
            MyDataStore wordIndex = section("ENGLISHWORDINDEX", "WORD", typeof(string), "WORD_ORIG", typeof(string), "TYPE", typeof(int), "WORDIDS", typeof(short[]));

            List<string[]> categoryLines = new List<string[]>();
            List<string[]> wordLines = new List<string[]>();
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] f = line.Split('|');
                if (f[0] == "PARAM")
                {
                    item.setProperty(f[1], f[2]);
                }
                else if (f[0] == "CATEGORY")
                {
                    categoryLines.Add(f);
                }
                else if (f[0] == "WORD")
                {
                    wordLines.Add(f);
                }
            }
            moduleCode = (string)item.getProperty("DICT_TYPE");

            foreach (string[] w in wordLines)
            {
                word.addRow(row(w[1], w[3], w[4], w[5], w[6], w[7], w[8], moduleCode + "_AUDIO"));
            }
            foreach (string[] c in categoryLines)
            {
                int order = 0;
                foreach (string[] w in wordLines.Where(w => w[2].Split(',').Contains(c[1])))
                {
                    detail.addRow(row(c[1], w[1], ++order));
                    detailIndex.addRow(row(w[1], c[1]));
                }
                category.addRow(row(c[1], c[3], c[4], c[5], c[6], c[2], order));
            }
            // Sorted without case, as the lookups of MyWordLearningDbFile search.
            word.sort("WORD_CODE", true);
            category.sort("CATEGORY_CODE", true);
            detail.sortColNameV(row("CATEGORY_CODE", "WORD_CODE"), true);
            detailIndex.sortColNameV(row("WORD_CODE", "CATEGORY_CODE"), true);

            // Search index: one row per lower-case word and type, pointing at ENGLISHWORD rows.
            SortedDictionary<string, SortedSet<int>> tokens = new SortedDictionary<string, SortedSet<int>>(StringComparer.Ordinal);
            for (int r = 0; r < word.getRowCount(); r++)
            {
                string[] columns = { "BR_WORD", "US_WORD", "DE_WORD", "BR_EXAMPLE", "US_EXAMPLE", "DE_EXAMPLE" };
                for (int type = 1; type <= 6; type++)
                {
                    string text = word.getStringValueAt(r, columns[type - 1]) ?? "";
                    foreach (string token in text.ToLower().Split(DELIMS.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        string key = token + "|" + type;
                        if (!tokens.ContainsKey(key))
                        {
                            tokens[key] = new SortedSet<int>();
                        }
                        tokens[key].Add(r);
                    }
                }
            }
            foreach (KeyValuePair<string, SortedSet<int>> pair in tokens)
            {
                string[] key = pair.Key.Split('|');
                short[] ids = pair.Value.Select(id => (short)id).ToArray();
                wordIndex.addRow(row(MyWordLearningDbFile.withoutAccents(key[0]), key[0], int.Parse(key[1]), ids));
            }
            wordIndex.sort("WORD", true);

            return write(item, word, category, detail, detailIndex, wordIndex);
        }

        private static MyDataStore section(string type, params object[] columns)
        {
            MyDataStore ds = new MyDataStore();
            for (int i = 0; i < columns.Length; i += 2)
            {
                ds.addColumn((string)columns[i], (Type)columns[i + 1]);
            }
            ds.setProperty("DATASTORE_TYPE", type);
            return ds;
        }

        private static MyVector row(params object[] values)
        {
            MyVector v = new MyVector();
            v.addAll(values);
            return v;
        }

        private static byte[] write(params MyDataStore[] sections)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            string joined = null;
            for (int i = 0; i < sections.Length; i++)
            {
                MyDataStore ds = sections[i];
                string part = Path.Combine(tmp, "section" + i);
                ds.merge(part);
                ds.dataStoreFile.close();
                if (joined == null)
                {
                    joined = part;
                }
                else
                {
                    string next = Path.Combine(tmp, "joined" + i);
                    MyDataStoreFile.fileCopy(joined, part, next);
                    joined = next;
                }
            }
            byte[] bytes = File.ReadAllBytes(joined);
            Directory.Delete(tmp, true);
            return bytes;
        }

        // The entry's time is now, so the unzipped file is never older than the catalogue's date.
        private static byte[] zip(string entryName, byte[] content)
        {
            MemoryStream ms = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                ZipArchiveEntry entry = archive.CreateEntry(entryName);
                entry.LastWriteTime = DateTimeOffset.Now;
                using (Stream s = entry.Open())
                {
                    s.Write(content, 0, content.Length);
                }
            }
            return ms.ToArray();
        }
    }
}
