using System;
using Microsoft.Win32;

namespace DeployLanguagePack.Tool
{
    class RegistryEx
    {
        #region public enums --------------------------------------------------

        /// <summary>
        /// The registry view to open: the 32-bit or the 64-bit one.
        /// </summary>
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        /// <summary>
        /// The access that the caller asks for (KEY_QUERY_VALUE).
        /// </summary>
        [Flags]
        public enum RegistryAccessMask : int
        {
            QueryValue = 0x0001
        }

        #endregion -------------------------------------

        #region public methods ------------------------------------------------

        /// <summary>
        /// Opens the base key of the hive in the 64-bit (X64) or 32-bit (X86) view. The keys
        /// opened below it with OpenSubKey are read-only, which is all QueryValue asks for.
        /// </summary>
        public static RegistryKey OpenBaseKey(RegistryHive hive, RegistryHiveType type, RegistryAccessMask access)
        {
            RegistryView view = (type == RegistryHiveType.X64) ? RegistryView.Registry64 : RegistryView.Registry32;
            return RegistryKey.OpenBaseKey(hive, view);
        }

        #endregion -------------------------------------
    }
}
