using System;

using System.Runtime.InteropServices;

namespace DeployLanguagePack.Tool
{
	class SystemEx
	{
		#region public methods ------------------------------------------------
		/// <summary>
		/// Check Architecture.
		/// </summary>
		/// <returns>
		/// true if x64 OS.
		/// false if x86 OS. 
		/// </returns>
		public static bool Is64BitOperatingSystem()
		{
            if (IntPtr.Size == 8)
            {
                // We are a 64 bit process which can only run on a 64 bit operating system
                return true;
            }
            else
            {
                // We are a 32 bit process which can run on both 32 and 64 bit operating systems
                // so we need to check for a 64 bit OS
                IntPtr moduleHandle = GetModuleHandle("kernel32");
                if (moduleHandle != IntPtr.Zero)
                {
                    // IsWow64Process is looked up before it is called, since calling an export the
                    // OS lacks throws EntryPointNotFoundException. When it is absent the OS is
                    // treated as 32-bit.
                    if (GetProcAddress(moduleHandle, "IsWow64Process") != IntPtr.Zero)
                    {
                        bool wow64Process;
                        // If the call itself fails the result is also false.
                        if (IsWow64Process(GetCurrentProcess(), out wow64Process) && wow64Process)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion -------------------------------------

        #region Private ------------------------

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string moduleName);

        /// <summary>
        /// GetProcAddress takes only an ANSI name, hence Ansi and ExactSpelling.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll")]
        private static extern bool IsWow64Process(IntPtr hProcess, out bool wow64Process);


        #endregion --- private
    }
}
