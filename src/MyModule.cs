using System;

namespace TormeNia.Main
{
    /**
     * One entry of a download site's module catalogue (word list, audio, images or dictionary)
     */
    public class MyModule
    {
        public string moduleCode;
        public string moduleName;
        public string moduleType;
        public string moduleDescription;
        public string downloadUrl;
        public string sharewareType;
        public string sharewareName;
        public string lang;
        public bool isFree;
        public Date moduleDate;
        public long downloadSize; // bytes

        internal MyModule()
        {
        }

        /// <summary>
        /// Looks the module up in the catalogue of its download site; the fields stay empty when
        /// no site or entry is known for the code.
        /// </summary>
        public MyModule(string moduleCode)
        {
            this.moduleCode = moduleCode;
            MyDownloadSite site = MyDownloadSite.getDownloadSiteForModuleCode(moduleCode);
            if (site == null)
            {
                return;
            }
            if (site.downloadedModuleV.size() == 0)
            {
                site.loadModuleXML();
            }
            for (int i = 0; i < site.downloadedModuleV.size(); i++)
            {
                MyModule module = (MyModule)site.downloadedModuleV.get(i);
                if (string.Equals(moduleCode, module.moduleCode))
                {
                    moduleName = module.moduleName;
                    moduleType = module.moduleType;
                    moduleDescription = module.moduleDescription;
                    downloadUrl = module.downloadUrl;
                    sharewareType = module.sharewareType;
                    sharewareName = module.sharewareName;
                    lang = module.lang;
                    isFree = module.isFree;
                    moduleDate = module.moduleDate;
                    downloadSize = module.downloadSize;
                    return;
                }
            }
        }

        public float getDownloadSizeMB()
        {
            return downloadSize / (1024f * 1024f);
        }

        /// <summary>
        /// The program's own licence type is the edition code, e.g. "ENDE"; its modules add their
        /// code to it ("ENDEB1").
        /// </summary>
        public static string getPrgSharewareType()
        {
            return AppUtil.getProgramType();
        }

        /// <summary>
        /// The program itself is sold at a single registration level, the base level 0.
        /// </summary>
        public static int getPrgSharewareRegLevel()
        {
            return 0;
        }
    }
}
