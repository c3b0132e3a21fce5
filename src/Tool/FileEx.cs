using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using DeployLanguagePack.Properties;

namespace DeployLanguagePack.Tool
{
	internal class FileEx
	{
		#region public methods ------------------------------------------------

        /// <summary>
        /// Copies an existing file to a new file on "All User" mode.
        /// </summary>
        /// <param name="sourceFileName">The file to copy.</param>
        /// <param name="destFileName">The name of the destination file. This cannot be a directory.</param>
        /// <remarks>If the source file doesn't exist, a warning is logged and nothing is copied. 
        /// If the destination file already exists, it is replaced only if the source file has the same or a higher version. 
        /// If the destination file cannot be deleted, it is renamed before the copy. 
        /// </remarks>
        public static void Copy(string sourceFileName, string destFileName, bool shared)
        {
            // A missing source is only logged. The method never throws, since folder and copy
            // failures are also caught and logged.
            if (!File.Exists(sourceFileName))
            {
                Logging.WriteWarning("The source file doesn't exist: '{0}'", sourceFileName);
                return;
            }

            // If creating the folder fails, the copy below still runs and its failure is caught
            // there.
            string destDirName = Path.GetDirectoryName(destFileName);
            try
            {
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError("Create directory error: '{0}'", destDirName);
                Logging.WriteError(ex);
            }

            try
            {
                // An existing target goes through the version check, while a new target is copied
                // unconditionally.
                if (File.Exists(destFileName))
                {
                    //replace/rename
                    CopyExistingFile(sourceFileName, destFileName);
                }
                else
                {
                    //create new file
                    File.Copy(sourceFileName, destFileName);
                }

                Logging.WriteInfo("Copy success from '{0}' to '{1}'", sourceFileName, destFileName);
            }
            catch
            {
                Logging.WriteInfo("Copy was unsuccess from '{0}' to '{1}'", sourceFileName, destFileName);
            }

        }

        /// <summary>
        /// Deletes a file on "All User" mode.
        /// If the file cannot be deleted, it is marked to be removed after rebooting.
        /// </summary>
        /// <param name="file">The file to delete.</param>
        /// <param name="shared">Not used.</param>
        /// <remarks>If the specified file does not exist, no exception is thrown.</remarks>
        public static void Delete(string file, bool shared)
        {
            // File.Delete does not throw for a missing file. When the file is locked or access is
            // denied, MoveFileEx with a null target and DelayUntilReboot asks Windows to delete it
            // at the next restart. Scheduling this needs administrator rights.
            Logging.WriteInfo("Delete start: {0}.", file);
            try
            {     
                File.Delete(file);
                Logging.WriteInfo("Delete success: {0}.", file);
            }
            // The file may be used by another process.
            catch (UnauthorizedAccessException)
            {
                Logging.WriteInfo("Simple file delete was unsuccessful the file may be used by another process or the caller does not have the required permission. Trying to delete after reboot ...");
                if (!NativeMethods.MoveFileEx(file, null, MoveFileFlags.DelayUntilReboot))
                {
                    Logging.WriteInfo("Unable to schedule the file for deletion after reboot.");
                }
            }
            catch (IOException)
            {
                Logging.WriteInfo("Simple file delete was unsuccessful the file may be used by another process. Trying to delete after reboot ...");
                if (!NativeMethods.MoveFileEx(file, null, MoveFileFlags.DelayUntilReboot))
                {
                    Logging.WriteInfo("Unable to schedule the file for deletion after reboot.");
                }
            }

            catch (Exception ex)
            {                
                Logging.WriteError(ex);
                Logging.WriteInfo("Unable to delete the file. Trying to delete after reboot ...");
                if (!NativeMethods.MoveFileEx(file, null, MoveFileFlags.DelayUntilReboot))
                {
                    Logging.WriteInfo("Unable to schedule the file for deletion after reboot.");
                }
            }
        }
      
		#endregion ---------------------------------------

        #region private helper function  --------------------------------------
        /// <summary>
        /// Appends the first free counter: "a.dll" becomes "a.dll_1", or "a.dll_2" if "a.dll_1"
        /// already exists.
        /// </summary>
        private static string GetUniqueFileName(string fileName)
        {
            int counter = 0;
            string newFileName;

            do
            {
                newFileName = fileName + "_" + (++counter);
            } while (File.Exists(newFileName));

            return newFileName;
        }

        private static int VersionCompare(string File1, string File2)
        {
            FileVersionInfo FV1 = FileVersionInfo.GetVersionInfo(File1);
            FileVersionInfo FV2 = FileVersionInfo.GetVersionInfo(File2);

            Version v1 = new Version(FV1.FileMajorPart, FV1.FileMinorPart, FV1.FileBuildPart, FV1.FilePrivatePart);
            Version v2 = new Version(FV2.FileMajorPart, FV2.FileMinorPart, FV2.FileBuildPart, FV2.FilePrivatePart);

            return v1.CompareTo(v2);
        }

        /// <summary>
        /// A file without a version resource has a null FileVersion.
        /// </summary>
        private static bool IsVersionInfoAvailable(string file)
        {
            if (FileVersionInfo.GetVersionInfo(file).FileVersion == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when both files carry version info and the source is the same or newer, so
        /// equal versions are replaced too. If either file lacks version info, or reading it fails,
        /// the existing file is kept.
        /// </summary>
        private static bool IsUpdate(string sourceFileName, string destFileName)
        {
            try
            {
                if (IsVersionInfoAvailable(sourceFileName) && IsVersionInfoAvailable(destFileName))
                {
                    //if sourceFile >= destFile == true
                    if (VersionCompare(sourceFileName, destFileName) >= 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The old file is deleted, or if that fails renamed aside with a numbered suffix, so the
        /// new copy can take its name. If both fail the old file stays and nothing is copied. An
        /// exception from File.Copy reaches the caller.
        /// </summary>
        private static void CopyExistingFile(string sourceFileName, string destFileName)
        {    
            if (IsUpdate(sourceFileName, destFileName))
            {
                try
                {
                    //try to delete
                    Logging.WriteInfo("Delete existing file: '{0}'", destFileName);
                    File.Delete(destFileName);
                }
                catch
                {
                    Logging.WriteWarning("Unable to delete existing file: '{0}'", destFileName);
                    try
                    {
                        //try to move
                        Logging.WriteInfo("Move existing file: '{0}'", destFileName);
                        File.Move(destFileName, GetUniqueFileName(destFileName));
                    }
                    catch
                    {
                        Logging.WriteWarning("Unable to move existing file: '{0}'", destFileName);
                        return;
                    }
                }

                File.Copy(sourceFileName, destFileName);
            }
            else
            {
                Logging.WriteInfo("No replace required: '{0}'", destFileName);
            }
        }
        
        #endregion --------------------------------

        #region  interop -------------------------------------------------------
        /// <summary>
        /// Native methods used by this class.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// Returns false on failure. SetLastError lets Marshal.GetLastWin32Error report why.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);
        }

        /// <summary>
        /// Flags for the NativeMethods.MoveFileEx method. 
        /// </summary>
        [Flags]
        internal enum MoveFileFlags : int
        {
            None = 0,
            ReplaceExisting = 0x00000001,
            CopyAllowed = 0x00000002,
            DelayUntilReboot = 0x00000004,
            WriteThrough = 0x00000008,
            CreateHardlink = 0x00000010,
            FailIfNotTrackable = 0x00000020
        }
        #endregion  -------------------------------------------------------------
    }
}
