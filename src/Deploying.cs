/*
 * Installs and removes a language pack described by one or more .npi INI files. Install checks the
 * package path, extracts the zip into a temporary folder, and stops when the installed pack's
 * BuildID is not older than the package's. Only then does it copy each listed file to its resolved
 * destination. Remove reads an .npi file and deletes each listed destination that matches the
 * current edition and architecture. The constructor fixes all target folders, the edition and the
 * architecture once, and every later step reads those fields.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Ionic.Zip;

using Microsoft.Win32;

using DeployLanguagePack.Tool;

namespace DeployLanguagePack
{
    public class Deploying
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor. ActualizePath maps placeholder tokens onto the five folder
        /// fields. InstallDirectory also locates the installed .npi in IsNewerInstalled.
        /// </summary>
        private string TempDirectory = "";
        private string InstallDirectory = "";
        private string SystemDirectory = "";
        private string System64Directory = "";
        private string CommonAppDataDirectory = "";
        private string AppDataDirectory = "";
        private string PrinterDirectory = "";
        /// <summary>
        /// Holds the code mapped by GetEdition, the raw registry value, or empty when no key could
        /// be read. IsEditionOk matches against it by substring.
        /// </summary>
        private string ApplicationEdition = "";
        /// <summary>
        /// Holds either "X64" or "X86"; IsArchOk matches against it case-insensitively.
        /// </summary>
        private string SystemArch = "";

        #endregion

        #region Enum result

        /// <summary>
        /// Install returns NoPackageFile both for an invalid package path and when the installed
        /// pack is not older than the package.
        /// </summary>
        public enum Result
        {
            OK = 0,
            UnknownError = 1,
            NoPackageFile = 2,
            NoNpiFile = 3,
            ActionFailed = 4
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Resolves every folder, the edition and the architecture up front and logs each value, so
        /// all later path mapping and filtering uses one snapshot taken here.
        /// </summary>
        public Deploying()
        {
            Logging.WriteInfo("Deploying initialization start.");

            TempDirectory = DirectoryEx.UniqueTempDirectory();
            Logging.WriteInfo("TempDirectory='{0}'", TempDirectory);

            InstallDirectory = DirectoryEx.InstallDirectory();
            Logging.WriteInfo("InstallDirectory='{0}'", InstallDirectory);
            
            SystemDirectory = DirectoryEx.SystemDirectory();
            Logging.WriteInfo("SystemDirectory='{0}'", SystemDirectory);

            System64Directory = DirectoryEx.System64Directory();
            Logging.WriteInfo("System64Directory='{0}'", System64Directory);

            CommonAppDataDirectory = DirectoryEx.CommonApplicationDataDirectory();
            Logging.WriteInfo("CommonAppDataDirectory='{0}'", CommonAppDataDirectory);

            AppDataDirectory = DirectoryEx.ApplicationDataDirectory();
            Logging.WriteInfo("AppDataDirectory='{0}'", AppDataDirectory);

            PrinterDirectory = DirectoryEx.PrinterDirectory();
            Logging.WriteInfo("PrinterDirectory='{0}'", PrinterDirectory);

            ApplicationEdition = GetEdition();
            Logging.WriteInfo("ApplicationEdition='{0}'", ApplicationEdition);

            SystemArch = GetArch();
            Logging.WriteInfo("SystemArch='{0}'", SystemArch);


            Logging.WriteInfo("Deploying initialization end.");
        }

        /// <summary>
        /// The package is extracted before the version check because IsNewerInstalled reads the
        /// .npi from TempDirectory, and files are deployed only after that check passes. Errors
        /// from opening the zip are not caught here and reach the caller. Per-file extraction and
        /// copy errors are logged and skipped, so OK means the run reached its end.
        /// </summary>
        public Result Install(string PackageFileName)
        {
            Logging.WriteInfo("Start language pack installation.");
            Logging.WriteInfo("Package file name: '{0}'.", PackageFileName);

            if (!Settings.IsValidPackageFile(PackageFileName))
            {
                Logging.WriteInfo("The package file is missing.");
                return Result.NoPackageFile;
            }

            
            UnPackPackage(PackageFileName, TempDirectory);                
            if (IsNewerInstalled(TempDirectory, InstallDirectory))
            {
                Logging.WriteInfo("Newer package file was installed.");
                return Result.NoPackageFile;
            }                
            DeployFiles(TempDirectory);
                            
            return Result.OK;
        }

        /// <summary>
        /// Returns only NoNpiFile or OK, because failures inside RemoveFiles are logged rather than
        /// reported.
        /// </summary>
        public Result Remove(string NpiFileName)
        {
            Logging.WriteInfo("Start language pack uninstallation.");
            Logging.WriteInfo("Information file name: '{0}'.", NpiFileName);

            if (!Settings.IsValidNPIFile(NpiFileName))
            {
                Logging.WriteInfo("The information file is missing.");
                return Result.NoNpiFile;
            }

            RemoveFiles(NpiFileName);

            return Result.OK;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Tries up to three registry reads, moving to the next only while the result is still
        /// empty: the key with the X64 hive type, the same key with X86, then the WOW6432Node path
        /// with X86. A missing key or value yields null, and the NullReferenceException it causes
        /// is swallowed, leaving the string empty. Values "0", "1" and "2" map to short codes;
        /// anything else, including empty, is returned unchanged.
        /// </summary>
        private string GetEdition()
        {
            String output = "";
            try
            {
                using (RegistryKey lm = RegistryEx.OpenBaseKey(RegistryHive.LocalMachine, RegistryEx.RegistryHiveType.X64, RegistryEx.RegistryAccessMask.QueryValue))
                {
                    using (RegistryKey key = lm.OpenSubKey(@"SOFTWARE\Galtarix\PDF\V1"))
                    {
                        output = key.GetValue("Edition").ToString();
                    }
                }
            }
            catch
            {
                output = "";
            }
            try
            {
                if (output == "")
                {
                    using (RegistryKey lm = RegistryEx.OpenBaseKey(RegistryHive.LocalMachine, RegistryEx.RegistryHiveType.X86, RegistryEx.RegistryAccessMask.QueryValue))
                    {
                        using (RegistryKey key = lm.OpenSubKey(@"SOFTWARE\Galtarix\PDF\V1"))
                        {
                            output = key.GetValue("Edition").ToString();
                        }
                    }
                }
            }
            catch
            {
                output = "";
            }
            try
            {
                if (output == "")
                {
                    using (RegistryKey lm = RegistryEx.OpenBaseKey(RegistryHive.LocalMachine, RegistryEx.RegistryHiveType.X86, RegistryEx.RegistryAccessMask.QueryValue))
                    {
                        using (RegistryKey key = lm.OpenSubKey(@"SOFTWARE\WOW6432Node\Galtarix\PDF\V1"))
                        {
                            output = key.GetValue("Edition").ToString();
                        }
                    }
                }
            }
            catch
            {
                output = "";
            }
            switch (output)
            {
                case "0":
                    return "STD";
                case "1":
                    return "AV";
                case "2":
                    return "ANV";
                default:
                    return output;
            }            
        }

        /// <summary>
        /// An empty Edition entry applies to every edition; otherwise this is a case-insensitive
        /// substring test. For example, "STD,AV" accepts both "STD" and "AV". If ApplicationEdition
        /// is empty, Contains("") is true and every entry matches.
        /// </summary>
        private bool IsEditionOk(string FileEdition)
        {
            if (FileEdition == "")
            {
                return true;
            }
            return (FileEdition.ToLower().Contains(ApplicationEdition.ToLower()));            
        }

        private string GetArch()
        {
            if (SystemEx.Is64BitOperatingSystem())
            {
                return "X64";
            }
            else
            {
                return "X86";
            }
        }
        
        /// <summary>
        /// Follows the same rule as IsEditionOk: empty means any architecture, otherwise a
        /// case-insensitive substring test. For example, "x86,x64" matches both "X86" and "X64".
        /// </summary>
        private bool IsArchOk(string FileArch)
        {
            if (FileArch == "")
            {
                return true;
            }
            return (FileArch.ToLower().Contains(SystemArch.ToLower()));
        }
        
        /// <summary>
        /// Overwrites files already in destinationFolder. A failing entry is logged and skipped so
        /// the rest still extract, but errors from ZipFile.Read itself propagate.
        /// </summary>
        private void UnPackPackage(string zipFile, string destinationFolder)
        {
            Logging.WriteInfo("Unpacking the package file to the temp folder.");
            using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipFile))
            {

                foreach (ZipEntry e in zip)
                {
                    try
                    {
                        Logging.WriteInfo("Unpacking the file: '{0}'.", e);
                        e.Extract(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError("Error while unpacking:");
                        Logging.WriteError(ex.Message);
                    }
                }
            }
        
        }

        /// <summary>
        /// The condition is a comma-separated list of paths, each resolved through ActualizePath
        /// and used without trimming. The file is wanted as soon as any one of them exists, and not
        /// wanted if none does.
        /// </summary>
        private bool CheckCondition(string fileCondition)
        {
            //If fileCondition is empty then all of the files required.
            if (fileCondition != "")
            {
                string[] lines = fileCondition.Split(new char[] { ',' });
                foreach (string file in lines)
                {
                    if (File.Exists(ActualizePath(file)))
                    {
                        return true;                         
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// "1", or "true" in any letter case, counts as shared; every other value, including empty,
        /// does not. The flag is passed on to FileEx.Copy and FileEx.Delete.
        /// </summary>
        private bool IsShared(string Shared)
        {
            if (Shared == "1")
            {
                return true;
            }
            if (Shared.ToLower() == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles every .npi in the top level of sourceFolder, each read as UTF-8. Sections File1,
        /// File2, and so on are visited until the first section with an empty Dest, so numbering
        /// must be contiguous: with File1, File2 and File4 present, File4 is never reached. Errors
        /// are caught per section, per .npi file and around the enumeration, so one bad entry does
        /// not stop the others.
        /// </summary>
        private void DeployFiles(string sourceFolder)
        {
            Logging.WriteInfo("Deploying the language file.");
            try
            {
                foreach (string inputFileName in Directory.EnumerateFiles(sourceFolder, "*.npi"))
                {
                    try
                    {
                        IniFileEx OutIni = new IniFileEx(inputFileName, System.Text.Encoding.UTF8);

                        int sectionID = 1;
                        string section = String.Format("{0}{1}", "File", sectionID);
                        while (OutIni.Read(section, "Dest") != "")
                        {
                            string iniSource = OutIni.Read(section, "Src");
                            // A section that has Dest but no Src copies nothing, but the counter
                            // still advances.
                            if (iniSource != "")
                            {
                                string iniDest = OutIni.Read(section, "Dest");
                                if (iniDest != "")
                                {
                                    string iniEdition = OutIni.Read(section, "Edition");
                                    string iniArch = OutIni.Read(section, "Arch");
                                    string iniCondition = OutIni.Read(section, "FileCondition");
                                    string iniShared = OutIni.Read(section, "Shared");
                                    try
                                    {
                                        // Src is relative to the extraction folder, while Dest may
                                        // carry a placeholder token resolved against the folders
                                        // captured by the constructor.
                                        string source = System.IO.Path.Combine(sourceFolder, iniSource);
                                        string dest = ActualizePath(iniDest);
                                        Logging.WriteInfo("Deploying the file from '{0}' to '{1}'.", source, dest);
                                        if (IsEditionOk(iniEdition))
                                        {
                                            if (IsArchOk(iniArch))
                                            {
                                                if (CheckCondition(iniCondition))
                                                {
                                                    Logging.WriteInfo("Copy the file from '{0}' to '{1}'.", source, dest);
                                                    // The INI hooks below run only after this copy
                                                    // because they edit the copied destination file,
                                                    // using the English file beside it as the reference.
                                                    FileEx.Copy(source, dest, IsShared(iniShared));
                                                    
                                                    //Update watermarkcontrols.ini for the new address
                                                    if (dest.ToLower().Contains("\\watermarkcontrols.ini"))
                                                    {
                                                        IniFileUpdate.UpdateWatermarkContorls(dest);
                                                    }
                                                    if (dest.ToLower().Contains("\\general.ini"))
                                                    {
                                                        IniFileUpdate.UpdateGeneral(dest);
                                                    }
                                                    // The Assistant.ini path is built from the
                                                    // lowercased destination. The whole path handed to
                                                    // CreateAssistant is therefore lowercase, including
                                                    // the language folder that GetLanguagePrefix
                                                    // extracts.
                                                    if (dest.ToLower().Contains("\\config.ini"))
                                                    {
                                                        IniFileUpdate.UpdateConfig(dest);
                                                        IniFileUpdate.CreateAssistant(dest.ToLower().Replace("\\config.ini", "\\Assistant.ini"));
                                                    }
                                                }
                                                else
                                                {
                                                    Logging.WriteInfo("No file needs. The condition file doesn't exist. FileCondition: '{0}'.", iniCondition);
                                                }
                                            }
                                            else
                                            {
                                                Logging.WriteInfo("No file needs. The Arch is different. File arch: '{0}'. System arch: '{1}'", iniArch, SystemArch);
                                            }
                                        }
                                        else
                                        {
                                            Logging.WriteInfo("No file needs. The Edition is different. File edition: '{0}'. Product edition: '{1}'", iniEdition, ApplicationEdition);
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.WriteError("Deploying exception in file: '{0}'", iniSource);
                                        Logging.WriteError(ex);
                                    }
                                }
                            }
                            // Advances to the next numbered section whether the current one was
                            // copied, filtered out or threw.
                            section = String.Format("{0}{1}", "File", ++sectionID);
                        }
                     }
                     catch (Exception ex)
                     {
                        Logging.WriteError("Unknown exception while deploying files (2):");
                        Logging.WriteError(ex);
                     }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError("Unknown exception while deploying files (1):");
                Logging.WriteError(ex);
            }
        }

        /// <summary>
        /// A name without a backslash is resolved against the running executable's folder; any
        /// other name is used as given. Sections are walked as in DeployFiles, stopping at the
        /// first one without Dest. Only the edition and architecture filters apply; FileCondition
        /// is not read.
        /// </summary>
        private void RemoveFiles(string NpiFileName)
        {
            Logging.WriteInfo("Removing the language pack: '{0}'.", NpiFileName);
            try
            {
                string inputFileName = NpiFileName;
                if (!NpiFileName.Contains("\\"))
                {
                    inputFileName = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), NpiFileName);
                }

                IniFileEx OutIni = new IniFileEx(inputFileName, System.Text.Encoding.UTF8);

                int sectionID = 1;
                string section = String.Format("{0}{1}", "File", sectionID);
                while (OutIni.Read(section, "Dest") != "")
                {
                    Logging.WriteInfo("Removing the file from section: '{0}'.", section);
                    string iniDest = OutIni.Read(section, "Dest");
                    if (iniDest != "")
                    {
                        string iniEdition = OutIni.Read(section, "Edition");
                        string iniArch = OutIni.Read(section, "Arch");
                        string iniShared = OutIni.Read(section, "Shared");
                        try
                        {
                            if (IsEditionOk(iniEdition) && IsArchOk(iniArch))
                            {
                                string dest = ActualizePath(iniDest);
                                Logging.WriteInfo("Removing the file from '{0}'", dest);
                                FileEx.Delete(dest, IsShared(iniShared));
                            }
                            else
                            {
                                Logging.WriteInfo("Skip the file: '{0}'", iniDest);
                            }


                        }
                        catch (Exception ex)
                        {
                            Logging.WriteError(ex);
                        }

                        // The loop condition already guarantees a non-empty Dest, so this
                        // increment runs on every pass.
                        section = String.Format("{0}{1}", "File", ++sectionID);
                    }
                }
                Logging.WriteInfo("No more setup information.");
                return;
            }
        
            catch (Exception ex)
            {
                Logging.WriteError(ex);
            }
        }


        /// <summary>
        /// Only the first token found is handled, checked case-sensitively in the order INSTALLDIR,
        /// CommonAppDataFolder, AppDataFolder, SystemFolder, System64Folder. Every occurrence of it
        /// is removed, outer backslashes are trimmed, and the rest is combined with the matching
        /// folder. Example: "[INSTALLDIR]\Lang\General.ini" becomes "Lang\General.ini", then
        /// InstallDirectory plus "\Lang\General.ini". A path with no token is returned unchanged.
        /// The parameter named Path hides System.IO.Path, hence the fully qualified Combine.
        /// </summary>
        public string ActualizePath(string Path)
        {
            Logging.WriteInfo("ActualizePath start: '{0}'", Path);
            if (Path.Contains("[INSTALLDIR]"))
            {
                Path = Path.Replace("[INSTALLDIR]", "").Trim(new char[] { '\\' });
                Path = System.IO.Path.Combine(InstallDirectory, Path);
            }
            else if (Path.Contains("[CommonAppDataFolder]"))
            {
                Path = Path.Replace("[CommonAppDataFolder]", "").Trim(new char[] { '\\' });
                Path = System.IO.Path.Combine(CommonAppDataDirectory, Path);
            }
            else if (Path.Contains("[AppDataFolder]"))
            {
                Path = Path.Replace("[AppDataFolder]", "").Trim(new char[] { '\\' });
                Path = System.IO.Path.Combine(AppDataDirectory, Path);
            } 
            else if (Path.Contains("[SystemFolder]"))
            {
                Path = Path.Replace("[SystemFolder]", "").Trim(new char[] { '\\' });
                Path = System.IO.Path.Combine(SystemDirectory, Path);
            }
            else if (Path.Contains("[System64Folder]"))
            {
                Path = Path.Replace("[System64Folder]", "").Trim(new char[] { '\\' });
                Path = System.IO.Path.Combine(System64Directory, Path);
            }

            Logging.WriteInfo("ActualizePath end: '{0}'", Path);
            return Path;

        }


        /// <summary>
        /// Returns true only when the installed BuildID is strictly newer than the package's.
        /// DestFolder serves only for the existence check; the installed .npi is looked up by the
        /// same file name in InstallDirectory. Only the first .npi found in SourceFolder is
        /// compared. A missing folder, file or BuildID, or any exception, yields false.
        /// </summary>
        public bool IsNewerInstalled(string SourceFolder, string DestFolder)
        {
            Logging.WriteInfo("IsNewerInstalled start. SourceFolder='{0}', DestFolder='{1}'", SourceFolder, DestFolder);
            
            if ( ! Directory.Exists(DestFolder))
            {
                Logging.WriteInfo("Nothing is installed: '{0}'.", DestFolder);
                return false;
            }

            try
            {
                //Find file name 
                List<string> files = new List<string>(Directory.EnumerateFiles(SourceFolder, "*.npi"));
                if (files.Count < 1)
                {
                    Logging.WriteInfo(String.Format("No npi files in the SourceFolder: '{0}'", SourceFolder));
                    return false;
                }
                String sourceNpiFile = files[0];
                string sourceNpiFileName = new FileInfo(sourceNpiFile).Name;

                // Get destination version
                String destNpiFile = Path.Combine(InstallDirectory, sourceNpiFileName);
                if ( ! File.Exists(destNpiFile))
                {
                    Logging.WriteInfo(String.Format("The language pack hasn't installed: '{0}'.", destNpiFile));
                    return false;
                }
                IniFileEx destNpiIni = new IniFileEx(destNpiFile, System.Text.Encoding.UTF8);
                String destVersion = destNpiIni.Read("General", "BuildID");
                Logging.WriteInfo("Installed package's version info: '{0}'.", destVersion);
                if (destVersion == "")
                {
                    return false;
                }


                // Get source version
                IniFileEx sourceNpiIni = new IniFileEx(sourceNpiFile, System.Text.Encoding.UTF8);
                String sourceVersion = sourceNpiIni.Read("General", "BuildID");
                Logging.WriteInfo("New package's version info: '{0}'.", sourceVersion);
                if (sourceVersion == "")
                {
                    return false;
                }

                // Compare versions 
                String[] destVersions = destVersion.Split(new char[] { '.' });
                String[] sourceVersions = sourceVersion.Split(new char[] { '.' });
                if (destVersions.Length > 0 && sourceVersions.Length > 0)
                {
                    if (Convert.ToInt32(destVersions[0]) < Convert.ToInt32(sourceVersions[0]))
                    {
                        Logging.WriteInfo("older language pack was installed (1).");
                        return false;
                    }

                    if (Convert.ToInt32(destVersions[0]) == Convert.ToInt32(sourceVersions[0]))
                    {
                        if (destVersions.Length > 1 && sourceVersions.Length > 1)
                        {
                            if (Convert.ToInt32(destVersions[1]) < Convert.ToInt32(sourceVersions[1]))
                            {
                                Logging.WriteInfo("older language pack was installed (2).");
                                return false;
                            }
                            if (Convert.ToInt32(destVersions[1]) == Convert.ToInt32(sourceVersions[1]))
                            {
                                Logging.WriteInfo("The same language pack was installed (2).");
                                return false;
                            }                            
                        }
                        else
                        {
                            Logging.WriteInfo("The same language pack was installed (1).");
                            return false;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logging.WriteError(ex);
                return false;            
            }

            Logging.WriteInfo("Newer language pack was installed.");
            return true;
        }
        #endregion
    }
}
