/*
 * Builds the HTML text of the About/license view. A header with the program name, version, author
 * and website goes in front of a license read from an embedded resource in the current UI
 * language. Newlines become <br>, then fixed third-party credits and a debug section with the OS
 * version and device id are appended. The result is wrapped in html/body tags.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Reflection;
using LanguageResources;

namespace TormeNia.Main
{
    public class UserControlHelper
    {
        public static string GetLicenseText()
        {
            // With s set to "_", the first branch below is the one that runs.
            string s = "_";

            string AElicenseStr = "";

            if (s.equals("_"))
            {
                // Given program name P and version 1.0, the first header line reads "P  v1.0w7"
                // followed by a blank line, then the author and website lines.
                string programNameStr = AppUtil.getProgramNameStr() + "  v" + MyRegUtil.getProgramVersion() + "w7" + "\n\n"
                      + Resources.Author + ": " + AppUtil.getAuthorStr() + "\n"
                      + Resources.Website + ": " + MyHomePageUtil.getMyHomePage(true) + "\n\n";

                try
                {
                    string licenseName;
                    // Only the language code "hu" selects the Hungarian license; every other code
                    // falls back to the English one.
                    if (MyLanguageUtil.getCurLanguageCode().equals("hu"))
                    {
                        licenseName = "license_hu.txt";
                    }
                    else
                    {
                        licenseName = "license_en.txt";
                    }
                    Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    // Embedded resource name: ProjectNameSpace.FileName.ext
                    string resourceName = "TormeNia.License." + licenseName;
                    // GetManifestResourceStream returns null when no resource has that name, and
                    // StreamReader then throws; the catch below passes that exception to the
                    // caller, so no partial text is returned. The using blocks dispose both the
                    // reader and the stream.
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    using (var reader = new StreamReader(stream))
                    {
                        AElicenseStr = reader.ReadToEnd();
                    }

                    // The header is prepended before the newline replacement so that its own "\n"
                    // separators also become <br>.
                    AElicenseStr = programNameStr + AElicenseStr;
                    AElicenseStr = MyUtilBase.replaceAll(AElicenseStr, "\n", "<br>");
                }
                catch (Exception e)
                {
                    // No license file, can't load licence text
                    throw e;
                }

                // Everything appended from here already uses literal <br> tags, because the
                // newline replacement has already run.
                AElicenseStr += "<br><br><br>-------------------------------<br><br>";

                AElicenseStr += "<b>Third Party Softwares used in the program</b><br>";
                AElicenseStr += "<br>";
                AElicenseStr += "<br>";
                AElicenseStr += "<b>WPF Dialog / MessageBox Manager</b><br>";
                AElicenseStr += "http://www.codeproject.com/Tips/563144/WPF-Dialog-MessageBox-Manager<br>";
                AElicenseStr += "License:<br>";
                AElicenseStr += "The Code Project Open License (CPOL) 1.02<br>";
                AElicenseStr += "http://www.codeproject.com/info/cpol10.aspx<br>";
                AElicenseStr += "<br>";
                AElicenseStr += "<br>";
                AElicenseStr += "<b>Mahapps.metro - A UI toolkit for WPF</b><br>";
                AElicenseStr += "http://mahapps.com/<br>";
                AElicenseStr += "License:<br>";
                AElicenseStr += "Microsoft Public License (Ms-PL)<br>";
                AElicenseStr += "https://github.com/MahApps/MahApps.Metro/blob/master/LICENSE<br>";

                AElicenseStr += "<br><br><br>-------------------------------<br><br>";
                AElicenseStr += "Debug data:<br><br>";
                // The debug section gives the OS platform and version string, then the device id
                // from SpecUtil, which may contain its own HTML.
                AElicenseStr += "OS Version: " + Environment.OSVersion.Platform.toString() + " " + Environment.OSVersion.Version.toString() + "<br>";
                AElicenseStr += Resources.Computer_name + ": " + SpecUtil.getHtmlDeviceId();

                AElicenseStr += "<br><br><br>";
            }
            else
            {
                MyDb db = MyDbUtil.getDb(s);
                if (db is MyDb)
                {
                    string description = db.getLicenseText();
                    if (MyUtilBase.isEmpty(description))
                    {
                        description = new MyModule(db.getDbModuleCode()).moduleDescription;
                    }

                    string s2 = Resources.Abbreviation_of_module_name_ + " <b>" + db.getModuleCode() + "</b><br>";
                    s2 += Resources.Module_name_ + " <b>" + db.getModuleName() + "</b><br>";
                    s2 += Resources.Language + ": <b>" + db.getLanguage() + "</b><br>";
                    FileInfo fileInfo = new FileInfo(db.fileName);
                    s2 += Resources.File_path_ + " <b>" + fileInfo.FullName + "</b><br>";
                    s2 += "<br><hr><br>";
                    s2 += Resources.Information + ":<br><br>" + description;

                    AElicenseStr += s2;
                }
            }

            // The body is wrapped here so callers receive a complete HTML document for display.
            return "<html><body>" + AElicenseStr + "</body></html>";
        }
    }
}
