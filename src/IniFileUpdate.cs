/*
 * Adjusts localized INI files right after DeployFiles copies them, using the English copy in a
 * sibling ENU folder as the reference. GetEnglishFile swaps the file's parent folder for ENU to
 * find that reference, and GetLanguagePrefix takes the original parent folder name as the target
 * language. Each public method reads chosen keys from the English file and writes them into the
 * target, replacing the text ENU inside values with that prefix. All files are handled as UTF-16
 * (Encoding.Unicode), and a missing English file makes a method log and return without writing.
 */
using System;
using System.IO;
using System.Collections.Generic;

using DeployLanguagePack.Tool;

namespace DeployLanguagePack
{
    /// <summary>
    /// Holds no state; instances are created only to reach the private helpers.
    /// </summary>
    class IniFileUpdate
    {
        #region public static methods

        //General.ini
        public static void UpdateGeneral(string updateIniFile)
        {
            // Copies bPDFX and bPDFE from the English General.ini as they are, with no prefix
            // substitution and without checking for empty values.
            Logging.WriteInfo("IniFileUpdate.UpdateGeneral start. updateIniFile:'{0}'", updateIniFile);
            string sourceFile = (new IniFileUpdate()).GetEnglishFile(updateIniFile);
            if (!File.Exists(sourceFile))
            {
                Logging.WriteInfo("IniFileUpdate.UpdateGeneral end. File not found:'{0}'", sourceFile);
                return;
            }

            IniFileEx OutIni = new IniFileEx(sourceFile, System.Text.Encoding.Unicode);
            IniFileEx DestIni = new IniFileEx(updateIniFile, System.Text.Encoding.Unicode);

            string bPDFX = OutIni.Read("General", "bPDFX");
            string bPDFE = OutIni.Read("General", "bPDFE");

            DestIni.Write("General", "bPDFX", bPDFX, System.Text.Encoding.Unicode);
            DestIni.Write("General", "bPDFE", bPDFE, System.Text.Encoding.Unicode);
            
            Logging.WriteInfo("Section updated:'General', property:'bPDFX', value:'{0}'", bPDFX);
            Logging.WriteInfo("Section updated:'General', property:'bPDFE', value:'{0}'", bPDFE);

            Logging.WriteInfo("IniFileUpdate.UpdateGeneral end.");
        }

        //WatermarkControls.ini
        public static void UpdateWatermarkContorls(string updateIniFile)
        {
            Logging.WriteInfo("IniFileUpdate.UpdateWatermarkContorls start. updateIniFile:'{0}'", updateIniFile);
            string sourceFile = (new IniFileUpdate()).GetEnglishFile(updateIniFile);
            if (!File.Exists(sourceFile))
            {
                Logging.WriteInfo("IniFileUpdate.UpdateWatermarkContorls end. File not found:'{0}'", sourceFile);
                return;
            }
            string languagePrefix = (new IniFileUpdate()).GetLanguagePrefix(updateIniFile);
            
            IniFileEx OutIni = new IniFileEx(sourceFile, System.Text.Encoding.Unicode);
            IniFileEx DestIni = new IniFileEx(updateIniFile, System.Text.Encoding.Unicode);
            // Sections are taken from the English file, and only those with a non-empty FileName
            // are written. With prefix DEU, each case-sensitive occurrence of ENU in the value
            // becomes DEU. A null prefix copies the English value unchanged.
            foreach (string section in OutIni.EnumSections())
            {
                string attrib = OutIni.Read(section, "FileName");
                if (attrib != "")
                {
                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        attrib = attrib.Replace("ENU", languagePrefix);
                    }
                    DestIni.Write(section, "FileName", attrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", attrib);
                }
            }

            Logging.WriteInfo("IniFileUpdate.UpdateWatermarkContorls end.");
        }

        //Config.ini
        public static void UpdateConfig(string updateIniFile)
        {
            Logging.WriteInfo("IniFileUpdate.UpdateConfig start. updateIniFile:'{0}'", updateIniFile);
            string sourceFile = (new IniFileUpdate()).GetEnglishFile(updateIniFile);
            if (!File.Exists(sourceFile))
            {
                Logging.WriteInfo("IniFileUpdate.UpdateConfig end. File not found:'{0}'", sourceFile);
                return;
            }
            string languagePrefix = (new IniFileUpdate()).GetLanguagePrefix(updateIniFile);

            IniFileEx OutIni = new IniFileEx(sourceFile, System.Text.Encoding.Unicode);
            IniFileEx DestIni = new IniFileEx(updateIniFile, System.Text.Encoding.Unicode);
            // Uses the same per-section pattern for four keys, each handled on its own: WMINI,
            // SECURITYINI, FONTINI and COMPRESSIONINI. A key that is empty in the English section
            // is not written, so the destination keeps its own value.
            foreach (string section in OutIni.EnumSections())
            {

                string attrib = OutIni.Read(section, "WMINI");
                if (attrib != "")
                {
                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        attrib = attrib.Replace("ENU", languagePrefix);
                    }
                    DestIni.Write(section, "WMINI", attrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", attrib);
                }

                string securityAttrib = OutIni.Read(section, "SECURITYINI");
                if (securityAttrib != "")
                {
                    
                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        securityAttrib = securityAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "SECURITYINI", securityAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", securityAttrib);
                }

                string fontAttrib = OutIni.Read(section, "FONTINI");
                if (fontAttrib != "")
                {

                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        fontAttrib = fontAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "FONTINI", fontAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", fontAttrib);
                }

                string compressionAttrib = OutIni.Read(section, "COMPRESSIONINI");
                if (compressionAttrib != "")
                {

                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        compressionAttrib = compressionAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "COMPRESSIONINI", compressionAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", compressionAttrib);
                }


            }

        
            Logging.WriteInfo("IniFileUpdate.UpdateConfig end.");
        }





        /// <summary>
        /// Fills the given Assistant.ini from the English one with the same four keys and ENU
        /// substitution as UpdateConfig. Because DeployFiles passes a lowercased path, the prefix
        /// comes back lowercase (for example deu), and that form replaces ENU.
        /// </summary>
        public static void CreateAssistant(string updateIniFile)
        {

            Logging.WriteInfo("IniFileUpdate.UpdateConfig start. updateIniFile:'{0}'", updateIniFile);
            string sourceFile = (new IniFileUpdate()).GetEnglishFile(updateIniFile);
            if (!File.Exists(sourceFile))
            {
                Logging.WriteInfo("IniFileUpdate.UpdateConfig end. File not found:'{0}'", sourceFile);
                return;
            }
            string languagePrefix = (new IniFileUpdate()).GetLanguagePrefix(updateIniFile);

            IniFileEx OutIni = new IniFileEx(sourceFile, System.Text.Encoding.Unicode);
            IniFileEx DestIni = new IniFileEx(updateIniFile, System.Text.Encoding.Unicode);
            foreach (string section in OutIni.EnumSections())
            {

                string attrib = OutIni.Read(section, "WMINI");
                if (attrib != "")
                {
                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        attrib = attrib.Replace("ENU", languagePrefix);
                    }
                    DestIni.Write(section, "WMINI", attrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", attrib);
                }

                string securityAttrib = OutIni.Read(section, "SECURITYINI");
                if (securityAttrib != "")
                {

                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        securityAttrib = securityAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "SECURITYINI", securityAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", securityAttrib);
                }

                string fontAttrib = OutIni.Read(section, "FONTINI");
                if (fontAttrib != "")
                {

                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        fontAttrib = fontAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "FONTINI", fontAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", fontAttrib);
                }

                string compressionAttrib = OutIni.Read(section, "COMPRESSIONINI");
                if (compressionAttrib != "")
                {

                    //Update the attribute
                    if (languagePrefix != null)
                    {
                        compressionAttrib = compressionAttrib.Replace("ENU", languagePrefix);
                    }

                    DestIni.Write(section, "COMPRESSIONINI", compressionAttrib, System.Text.Encoding.Unicode);
                    Logging.WriteInfo("Section updated:'{0}'", section);
                    Logging.WriteInfo("New value:'{0}'", compressionAttrib);
                }


            }


            Logging.WriteInfo("IniFileUpdate.UpdateConfig end.");
        }

        #endregion

        #region private methods

        /// <summary>
        /// Replaces the second-to-last path segment with ENU. Example: C:\App\DEU\General.ini
        /// splits into four parts, index 2 becomes ENU, giving C:\App\ENU\General.ini. Paths with
        /// fewer than three segments come back unchanged, and a file already under ENU maps to
        /// itself. An exception yields an empty string, which the callers' File.Exists check
        /// rejects.
        /// </summary>
        private string GetEnglishFile(string originalFile)
        {
            Logging.WriteInfo("IniFileUpdate.GetEnglishFile start. OriginalFile:'{0}'", originalFile);
            string englishFile = "";
            try
            {
                string[] lines = originalFile.Split(new char[] { '\\' });
                if (lines.Length >= 3)
                {
                    lines[lines.Length - 2] = "ENU";
                }

                foreach (string atom in lines)
                {
                    // Each part is prefixed with a backslash, so the result starts with one extra
                    // backslash that Substring(1) removes.
                    englishFile = string.Format("{0}\\{1}", englishFile, atom);
                }
                englishFile = englishFile.Substring(1);
            }
            catch
            {
                englishFile = "";
            }

            Logging.WriteInfo("IniFileUpdate.GetEnglishFile end. English File:'{0}'", englishFile);
            return englishFile;
        }

        /// <summary>
        /// Returns the parent folder name as written when its upper-case form is in the list,
        /// otherwise null. Fewer than three segments give null silently. An unlisted folder throws
        /// internally and is logged as a warning before null is returned. Callers treat null as no
        /// substitution.
        /// </summary>
        private string GetLanguagePrefix(string file)
        {
            List<String> prefixes = new List<String> {"ENU"
, "CHS" , "CHT", "CSY", "DAN", "DEU" , "ESP" , "FIN" , "FRA" , "HUN" , "ITA" , "JPN" , "KOR" , "NLD" , "NOR" , "PLK" , "PTB" , "RUS" , "SVE" , "TRK" 
};
            string languagePrefix = null;
            try
            {
                string[] lines = file.Split(new char[] { '\\' });
                if (lines.Length >= 3)
                {
                    languagePrefix = lines[lines.Length - 2];
                    if (!prefixes.Contains(languagePrefix.ToUpper()))
                    {
                        throw new Exception(String.Format("Unknown language prefix was found: '{0}'", languagePrefix));
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteWarning("GetLanguagePrefix exception:'{0}'", ex.Message);
                languagePrefix = null;
            }

            return languagePrefix;
        }
        #endregion

    }
}
