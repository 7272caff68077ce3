/*
 * Works out, for one download site, which of its modules have to be fetched or refreshed and how
 * many megabytes that takes. The constructor makes two passes over the site's module list. The
 * first pass maps each wl module's shareware type to its code and records which of those are
 * registered. The second pass uses that mapping to tie audx and imgx modules to a wl code, checks
 * each module's local file against the module date, and adds the module's size to per-code totals
 * in separate download and refresh maps for wl, wdic and audx/imgx. After construction the query
 * methods only read those maps, except canDownload, which reads flags set through setCanDownload.
 */
using System;

namespace TormeNia.Main
{
    public class MyDownloadStatus
    {
        public MyDownloadStatus(MyDownloadSite curSite)
        {
            // If the site has no modules yet, its module and price XML are loaded before anything
            // is decided.
            if (curSite.downloadedModuleV.size() == 0)
            {
                curSite.loadModuleXML();
                curSite.loadPriceXML();
            }

            if (curSite.downloadedModuleV.size() == 0)
            {
                // A placeholder entry of 1 MB makes isNeedToDownload() and
                // needToDownloadSize("MIN") report pending work even though no module is known.
                needToDownloadSizeWLMinMap.put("TEMP", 1.0f);
                return;
            }

            // The first pass must finish before the second, because getAssociatedModuleCode looks
            // up swModuleHashMap to find the wl code that an audx or imgx module belongs to.
            for (int i = 0; i < curSite.downloadedModuleV.size(); i++)
            {
                MyModule module = (MyModule)curSite.downloadedModuleV.get(i);
                string realModuleType = getModuleRealType(module);
                if ("wl".equals(realModuleType))
                {
                    swModuleHashMap.put(module.sharewareType, module.moduleCode);
                    // Registration is stored by wl module code, so audx/imgx modules later inherit
                    // it through their associated code.
                    if (MyRegUtil.myReg.isRegistered(module.sharewareType))
                        registeredHashSet.add(module.moduleCode);
                }
            }

            for (int i = 0; i < curSite.downloadedModuleV.size(); i++)
            {
                MyModule module = (MyModule)curSite.downloadedModuleV.get(i);
                string realModuleType = getModuleRealType(module);
                float moduleSize = module.getDownloadSizeMB();

                string fileName = "";

                // For wl and wdic this is the module's own code; for audx/imgx it is the code of
                // the wl module with the same shareware type, or null if there is none.
                string moduleCode = getAssociatedModuleCode(module);

                if ("wl".equals(realModuleType))
                {
                    fileName = MyDbUtil.getModuleFileName(module.moduleCode);
                }
                else if ("audx".equals(realModuleType))
                {
                    fileName = MyDbUtil.getAudioFileName(module.moduleCode);
                }
                else if ("imgx".equals(realModuleType))
                {
                    fileName = MyDbUtil.getImageFileName(module.moduleCode);
                }
                else if ("wdic".equals(realModuleType))
                {
                    fileName = MyDbUtil.getExternalDictFileName(module.moduleCode);
                }
                else
                {
                    // Modules of any other real type are neither listed nor counted.
                    continue;
                }

                bool isReg = registeredHashSet.contains(moduleCode);
                File file = new File(fileName);
                bool fileExists = file.exists();

                bool fileIsOld = false;
                // An existing file is marked old only when its date, passed through getOnlyDate,
                // sorts before the module date and the two are more than 70 minutes apart; without
                // a module date a file is never old.
                if (fileExists && module.moduleDate != null)
                {
                    Date fileDate = MyUtilBase.getDateTime(file.lastModified());
                    Date moduleDownloadDate = MyUtilBase.getOnlyDate(module.moduleDate);
                    Date fileDateOnlyDate = MyUtilBase.getOnlyDate(fileDate);

                    if (fileDateOnlyDate.compareTo(moduleDownloadDate) < 0)
                    {
                        if (Math.Abs(MyUtilBase.getDateDiffInMinute(fileDateOnlyDate, moduleDownloadDate)) > 70)
                        {
                            fileIsOld = true;
                        }
                    }
                }

                bool isA1A2B1B2TOURECON = MyDbUtil.isA1A2B1B2TOURECON(moduleCode);

                // A missing file must be fetched for wl and wdic; audx/imgx files are fetched when
                // the module is free, when the associated code is outside the A1A2B1B2TOURECON
                // group, or when that code is registered.
                bool needDownload = false;
                if (!fileExists)
                {
                    if ("wl".Equals(realModuleType))
                    {
                        needDownload = true;
                    }
                    else if ("audx".Equals(realModuleType) || "imgx".Equals(realModuleType))
                    {
                        if (module.isFree || !isA1A2B1B2TOURECON)
                        {
                            needDownload = true;
                        }
                        else
                        {
                            if (isReg)
                                needDownload = true;
                        }
                    }
                    else if ("wdic".Equals(realModuleType))
                    {
                        needDownload = true;
                    }
                }

                // Refresh follows the same per-type rule as download but applies only to files
                // that exist and are old, so needDownload and needRefresh never both hold for one
                // module.
                bool needRefresh = false;
                if (fileExists && fileIsOld)
                {
                    if ("wl".Equals(realModuleType))
                    {
                        needRefresh = true;
                    }
                    else if ("audx".Equals(realModuleType) || "imgx".Equals(realModuleType))
                    {
                        if (module.isFree || !isA1A2B1B2TOURECON)
                        {
                            needRefresh = true;
                        }
                        else
                        {
                            if (isReg)
                                needRefresh = true;
                        }
                    }
                    else if ("wdic".Equals(realModuleType))
                    {
                        needRefresh = true;
                    }
                }

                // Refreshes also count as downloads: the download maps hold all pending work, and
                // the refresh maps hold the part of it that replaces existing files.
                // isNeedOnlyRefresh relies on this when it compares the two.
                if (needDownload || needRefresh)
                {
                    needToDownloadModuleV.add(module);
                    if ("wl".Equals(realModuleType))
                    {
                        // Sizes accumulate per associated code; for example, two wl parts of 2.5
                        // and 1.5 MB under one code store 4.0.
                        Float actSize = (Float)(float?)needToDownloadSizeWLMinMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToDownloadSizeWLMinMap.put(moduleCode, actSize);
                    }
                    else if ("wdic".Equals(realModuleType))
                    {
                        Float actSize = (Float)(float?)needToDownloadSizeWDicMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToDownloadSizeWDicMap.put(moduleCode, actSize);
                    }
                    else
                    {
                        // audx and imgx share one map keyed by the associated wl code, so all
                        // media belonging to one wl module are summed together.
                        Float actSize = (Float)(float?)needToDownloadSizeAudXImgxMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToDownloadSizeAudXImgxMap.put(moduleCode, actSize);
                    }
                }

                // Refresh totals are also kept apart, so callers can tell whether a code's pending
                // work consists only of refreshes.
                if (needRefresh)
                {
                    if ("wl".Equals(realModuleType))
                    {
                        Float actSize = (Float)(float?)needToRefreshSizeWLMinMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToRefreshSizeWLMinMap.put(moduleCode, actSize);
                    }
                    else if ("wdic".Equals(realModuleType))
                    {
                        Float actSize = (Float)(float?)needToRefreshSizeWDicMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToRefreshSizeWDicMap.put(moduleCode, actSize);
                    }
                    else
                    {
                        Float actSize = (Float)(float?)needToRefreshSizeAudXImgxMap.get(moduleCode);
                        if (actSize == null)
                            actSize = 0.0f;

                        actSize += moduleSize;

                        needToRefreshSizeAudXImgxMap.put(moduleCode, actSize);
                    }
                }
            }
        }

        /// <summary>
        /// Total megabytes across all three download maps, with refreshes included.
        /// </summary>
        public float needToDownloadSize()
        {
            float sum = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeWLMinMap)
            {
                var size = pair.Value;
                sum += size;
            }

            foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeWDicMap)
            {
                var size = pair.Value;
                sum += size;
            }

            foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeAudXImgxMap)
            {
                var size = pair.Value;
                sum += size;
            }

            return sum;
        }

        /// <summary>
        /// "MIN" sums every wl entry and an empty code sums every wdic entry. Any other code is
        /// looked up as the wl code that owns audx/imgx media, giving 0 when it is absent.
        /// </summary>
        public float needToDownloadSize(string moduleCode)
        {
            if ("MIN".equals(moduleCode))
            {
                float sum = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeWLMinMap)
                {
                    var size = pair.Value;
                    sum += size;
                }

                return sum;
            }
            else if ("".equals(moduleCode))
            {
                float sum = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeWDicMap)
                {
                    var size = pair.Value;
                    sum += size;
                }

                return sum;
            }
            else
            {
                Float actSize = (Float)(float?)needToDownloadSizeAudXImgxMap.get(moduleCode);
                if (actSize == null)
                    actSize = 0.0f;

                return actSize;
            }
        }

        /// <summary>
        /// Sums audx/imgx sizes whose key is outside the A1A2B1B2TOURECON group, that is, media
        /// whose download did not depend on registration.
        /// </summary>
        public float needToDownloadSizeNotA1A2B1B2TOURECON()
        {
            float sum = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToDownloadSizeAudXImgxMap)
            {
                var isB1B2 = MyDbUtil.isA1A2B1B2TOURECON(pair.Key);
                if (!isB1B2)
                {
                    var size = pair.Value;
                    sum += size;
                }
            }

            return sum;
        }

        public bool isNeedToDownloadNotA1A2B1B2TOURECON()
        {
            return MyUtilBase.compare(needToDownloadSizeNotA1A2B1B2TOURECON(), 0f) > 0;
        }

        public bool isNeedToDownload(string moduleCode)
        {
            return MyUtilBase.compare(needToDownloadSize(moduleCode), 0f) > 0;
        }

        /// <summary>
        /// Checks map sizes rather than sums, so any entry counts as pending even if its size is 0.
        /// </summary>
        public bool isNeedToDownload()
        {
            if (needToDownloadSizeWLMinMap.size() > 0)
                return true;
            if (needToDownloadSizeAudXImgxMap.size() > 0)
                return true;
            if (needToDownloadSizeWDicMap.size() > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same key rules as needToDownloadSize(string), but over the refresh maps.
        /// </summary>
        public float needToRefreshSize(string moduleCode)
        {
            if ("MIN".equals(moduleCode))
            {
                float sum = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToRefreshSizeWLMinMap)
                {
                    var size = pair.Value;
                    sum += size;
                }

                return sum;
            }
            else if ("".equals(moduleCode))
            {
                float sum = 0;
                foreach (System.Collections.Generic.KeyValuePair<string, float> pair in needToRefreshSizeWDicMap)
                {
                    var size = pair.Value;
                    sum += size;
                }

                return sum;
            }
            else
            {
                Float actSize = (Float)(float?)needToRefreshSizeAudXImgxMap.get(moduleCode);
                if (actSize == null)
                    actSize = 0.0f;

                return actSize;
            }
        }

        public bool isNeedToRefresh(string moduleCode)
        {
            return MyUtilBase.compare(needToRefreshSize(moduleCode), 0f) > 0;
        }

        /// <summary>
        /// Because download totals include refreshes, equal totals mean every pending megabyte
        /// replaces an existing file. For example, download 3.0 with refresh 3.0 gives true, and
        /// download 3.0 with refresh 1.0 gives false. When both are 0, the caller's retWhenZero
        /// decides.
        /// </summary>
        public bool isNeedOnlyRefresh(string moduleCode, bool retWhenZero)
        {
            float needToDownload = needToDownloadSize(moduleCode);
            float needToRefresh = needToRefreshSize(moduleCode);

            if ((MyUtilBase.compare(needToDownload, 0f) == 0) && (MyUtilBase.compare(needToRefresh, 0f) == 0))
                return retWhenZero;

            return MyUtilBase.compare(needToDownload, needToRefresh) == 0;
        }

        public void setCanDownload(string moduleCode, bool b)
        {
            canDownloadMap.put(moduleCode, b);
        }

        /// <summary>
        /// Codes that were never passed to setCanDownload default to allowed.
        /// </summary>
        public bool canDownload(string moduleCode)
        {
            Boolean b = Convert.ToBoolean(canDownloadMap.get(moduleCode) ?? true);
            if (b == null)
                b = true;

            if (b)
                return true;

            return false;
        }

        public bool isRegistered(string moduleCode)
        {
            return registeredHashSet.contains(moduleCode);
        }

        /// <summary>
        /// An empty module type defaults to DICT. A DICT module whose URL contains FreeDict,
        /// OmegaWiki or Wiktionary is wdic; otherwise a code without an underscore gives wl and one
        /// with an underscore gives audx (for example "AB" gives wl and "AB_1" gives audx). Any
        /// other type is returned lowercased.
        /// </summary>
        public string getModuleRealType(MyModule module)
        {
            string type = "DICT";
            if (module != null && !MyUtilBase.isEmpty(module.moduleType))
                type = module.moduleType;

            if ("DICT".equals(type))
            {
                if (module != null && module.downloadUrl != null)
                {
                    if (module.downloadUrl.IndexOf("FreeDict") != -1 || module.downloadUrl.IndexOf("OmegaWiki") != -1 || module.downloadUrl.IndexOf("Wiktionary") != -1)
                    {
                        return "wdic";
                    }
                }

                if (module.moduleCode.IndexOf("_") == -1)
                    return "wl";
                else
                    return "audx";
            }

            return type.toLowerCase();
        }

        /// <summary>
        /// True when the wl set or this code has pending work, unless both are pure refreshes.
        /// Passing true as retWhenZero makes a side with nothing pending count as refresh-only, so
        /// the other side alone decides.
        /// </summary>
        public bool mustDownload(string module_code)
        {
            bool mustDowload = false;
            if (isNeedToDownload("MIN") || isNeedToDownload(module_code))
            {
                mustDowload = true;

                if (isNeedOnlyRefresh("MIN", true) && isNeedOnlyRefresh(module_code, true))
                {
                    mustDowload = false;
                }
            }

            return mustDowload;
        }

        public string getAssociatedModuleCode(MyModule module)
        {
            string type = getModuleRealType(module);

            string associatedModuleCode = "";
            if ("wl".equals(type))
            {
                associatedModuleCode = module.moduleCode;
            }
            else if ("audx".equals(type) || "imgx".equals(type))
            {
                // Relies on the constructor's first pass and yields null when no wl module shares
                // the shareware type.
                associatedModuleCode = (string)swModuleHashMap.get(module.sharewareType);
            }
            else if ("wdic".equals(type))
            {
                associatedModuleCode = module.moduleCode;
            }

            return associatedModuleCode;
        }

        /// <summary>
        /// Download totals in MB per associated code, split by real type; these include refresh
        /// sizes.
        /// </summary>
        private MyHashMap<string, float> needToDownloadSizeWLMinMap = new MyHashMap<string, float>();
        private MyHashMap<string, float> needToDownloadSizeAudXImgxMap = new MyHashMap<string, float>();
        private MyHashMap<string, float> needToDownloadSizeWDicMap = new MyHashMap<string, float>();
        /// <summary>
        /// Refresh-only portions of the three download maps above.
        /// </summary>
        private MyHashMap<string, float> needToRefreshSizeWLMinMap = new MyHashMap<string, float>();
        private MyHashMap<string, float> needToRefreshSizeAudXImgxMap = new MyHashMap<string, float>();
        private MyHashMap<string, float> needToRefreshSizeWDicMap = new MyHashMap<string, float>();
        /// <summary>
        /// wl module codes whose shareware type is registered.
        /// </summary>
        private MyHashSet<object> registeredHashSet = new MyHashSet<object>();
        /// <summary>
        /// Maps shareware type to wl module code; filled in the constructor's first pass.
        /// </summary>
        private MyHashMap<object, object> swModuleHashMap = new MyHashMap<object, object>();
        /// <summary>
        /// Every module that needs a download or a refresh, in the site's module order.
        /// </summary>
        public MyVector needToDownloadModuleV = new MyVector();
        private MyHashMap<string, bool> canDownloadMap = new MyHashMap<string, bool>();
    }
}
