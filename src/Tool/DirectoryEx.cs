/*
 * Builds the folder paths the deployment works with: a fresh temporary folder name, the product
 * install folder read from the registry, the printer driver folder, and the system and
 * application-data folders. Most results have trailing backslashes trimmed. InstallDirectory and
 * PrinterDirectory return "" instead of throwing when a lookup fails.
 */
using System;
using Microsoft.Win32;
using System.IO;


namespace DeployLanguagePack.Tool
{
    class DirectoryEx
    {
        #region public method -------------------------------------------------

        public static string UniqueTempDirectory()
        {
            // The result is the temp path plus an uppercase GUID in braces. Each call yields a new
            // name, and the folder is not created here.
            return Path.Combine(Path.GetTempPath(), "{" + Guid.NewGuid().ToString().ToUpper() + "}");
        }


        public static string InstallDirectory()
        {
            string install = "";

            // X64 OS
            try
            {
                // The 64-bit registry view is tried first. A missing key makes OpenSubKey return
                // null, and the resulting exception is caught, leaving install empty, as does a
                // missing value.
                using (RegistryKey rk = RegistryEx.OpenBaseKey(RegistryHive.LocalMachine, RegistryEx.RegistryHiveType.X64, RegistryEx.RegistryAccessMask.QueryValue))
                {
                    using (RegistryKey key = rk.OpenSubKey(@"SOFTWARE\Galtarix\PDF\V1"))
                    {
                        install = key.GetValue("InstallPath").ToString();
                    }
                }
            }
            catch
            {
                install = "";
            }

            try
            {
                // X86 OS
                if (install == "")
                {
                    using (RegistryKey rk = RegistryEx.OpenBaseKey(RegistryHive.LocalMachine, RegistryEx.RegistryHiveType.X86, RegistryEx.RegistryAccessMask.QueryValue))
                    {
                        using (RegistryKey key = rk.OpenSubKey(@"SOFTWARE\Galtarix\PDF\V1"))
                        {
                            install = key.GetValue("InstallPath").ToString();
                        }
                    }
                }
            }
            catch
            {
                install = "";
            }

            // Returns "" if both views fail. Otherwise a value such as "C:\Apps\X\" becomes
            // "C:\Apps\X".
            return install.TrimEnd(new char[] { '\\' });
        }

        public static string PrinterDirectory()
        {
            string printer = "";
            try
            {
                string systemdir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // The driver subfolder follows the bitness of the OS, not of this process.
                if (SystemEx.Is64BitOperatingSystem())
                {
                    printer = Path.Combine(systemdir, @"spool\drivers\w64\3");
                }
                else
                {
                    printer = Path.Combine(systemdir, @"spool\drivers\w32x86\3");
                }
            }
            catch
            {
 
            }
            return printer.TrimEnd(new char[] { '\\' });
        }


        public static string SystemDirectory()
        {
            string systemdir = "";
            systemdir = Environment.GetFolderPath(Environment.SpecialFolder.System);

            return systemdir.TrimEnd(new char[] { '\\' });
        }

        /// <summary>
        /// The 64-bit system folder. A 32-bit process on a 64-bit OS reaches it through Sysnative,
        /// since its own System32 is redirected to SysWOW64.
        /// </summary>
        public static string System64Directory()
        {
            // A 4-byte IntPtr means a 32-bit process. On a 32-bit OS, or in a 64-bit process, the
            // plain system folder is already the 64-bit or only one.
            if (IntPtr.Size == 4 && SystemEx.Is64BitOperatingSystem())
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Sysnative");
            }
            return SystemDirectory();
        }

        //C:\Documents and Settings\All Users\Application Data
        public static string CommonApplicationDataDirectory()
        {
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return dir.TrimEnd(new char[] { '\\' });
        }

        //The same as
        //Environment.GetEnvironmentVariable("AppData")
        //Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
        public static string ApplicationDataDirectory()
        {            
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return dir.TrimEnd(new char[] { '\\' });
        }

        #endregion ---------------------------------------

    }
}
