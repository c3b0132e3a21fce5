/*
 * Turns the command-line arguments into an operation mode, a silent flag and a target file, then
 * checks the target file for the chosen mode. The constructor throws InvalidCommandLineArgs when
 * too few arguments are given or when a non-silent run names a file that does not exist or has the
 * wrong extension. The static file checks log their reason through Logging before returning false.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DeployLanguagePack.Tool;

namespace DeployLanguagePack
{
    class Settings
    {
        public enum Modes
        { 
            Install,
            Remove
        };

        #region private constant  ---------------------------------------------
        private const string PackageExtension = "pack";
        private const string InfoFileExtension = "npi";

        #endregion   --------------------------------


        #region constructor ---------------------------------------------------
        public Settings(string[] args)
        {
            // At least two entries are required, and only the entry at index 1 is checked for
            // being empty.
            if (args == null || args.Length < 2 || args[1]=="")
            {
                throw new InvalidCommandLineArgs();
            }
           
            // Parsing starts at index 1, so the entry at index 0 is never read as a switch or a
            // file. For example, {"x", "-REMOVE", "a.npi"} gives Mode Remove and DirectFile
            // "a.npi", because switch matching ignores case.
            for (int i = 1; i != args.Length; ++i)
            {
                 if (String.Compare(args[i], "-install", true) == 0)
                {
                    Mode = Modes.Install;
                }
                else if (String.Compare(args[i], "-remove", true) == 0)
                {
                    Mode = Modes.Remove;
                }
                else if (String.Compare(args[i], "-silent", true) == 0)
                {
                    Silent = true;
                }
                else
                {
                     // Any argument that is not a switch becomes the target file, so the last such
                     // argument wins.
                     DirectFile = args[i];
                }
            }

            Logging.WriteInfo("Command lines:");
            Logging.WriteInfo("Mode='{0}'", Mode.ToString());
            Logging.WriteInfo("DirectFile='{0}'", DirectFile);

            // Silent skips file validation for both modes. This means a silent run may continue
            // with an empty or nonexistent DirectFile.
            if (Mode == Modes.Install && !Silent && !IsValidPackageFile(DirectFile))
            {
                throw new InvalidCommandLineArgs(
                    string.Format("The file '{0}' is not a valid package file or not exist.", DirectFile ));
            }
            if (Mode == Modes.Remove && !Silent && !IsValidNPIFile(DirectFile))
            {
                throw new InvalidCommandLineArgs(
                    string.Format("The file '{0}' is not a valid npi file or not exist.", DirectFile));
            }
        }
        #endregion  ------------------------

      
        public static bool IsValidPackageFile(string file)
        {
            if (File.Exists(file))
            {
                // EndsWith here is case-sensitive, so "a.PACK" is rejected even when the file
                // exists.
                if (file.EndsWith("." + PackageExtension))
                {
                    return true;
                }
                else
                {
                    Logging.WriteError("The file '{0}' is not a valid package file.", file);
                }
            }
            else
            {
                Logging.WriteError("The file '{0}' is not exist.", file);
            }
            return false;
        }

        public static bool IsValidNPIFile(string file)
        {
            if (File.Exists(file))
            {
                if (file.EndsWith("." + InfoFileExtension) )
                {
                    return true;
                }
                else
                {
                    Logging.WriteError("The file '{0}' is not a valid npi file.", file);
                }
            }
            else
            {
                Logging.WriteError("The file '{0}' is not exist.", file);
            }
            return false;
        }

        #region exception ------------------------

        public class InvalidCommandLineArgs : Exception
        {
            /// <summary>
            /// Message always returns the usage text, ignoring any string passed to the message
            /// constructor. That string remains reachable only through the base Exception.
            /// </summary>
            public override string Message
            {
                get
                {
                    return "How to install or remove language pack for Galtarix Power PDF?\n\n"
                        + "Install examples:\n"
                        + string.Format("{0} {1}.{2}\n",
                            Path.GetFileName(Application.ExecutablePath), "<package file name>", PackageExtension)
                        + "or\n"
                        + string.Format("{0} -install {1}.{2}\n",
                            Path.GetFileName(Application.ExecutablePath), "<package file name>", PackageExtension)
                        + "\nRemove example:\n"
                        + string.Format("{0} -remove {1}.{2}",
                            Path.GetFileName(Application.ExecutablePath), "<file name>", InfoFileExtension);
                 }
            }            
            
            public InvalidCommandLineArgs()
            {
            }

            public InvalidCommandLineArgs(string message)
                : base(message)
            {
            }
        }
       
        #endregion  ------------------------

        /// <summary>
        /// Without -install or -remove, Mode keeps its default value, Install, the first enum
        /// member.
        /// </summary>
        public Modes Mode;
        public bool Silent;
        /// <summary>
        /// This stays empty unless a non-switch argument is given, for example when the arguments
        /// are only "-silent".
        /// </summary>
        public string DirectFile = "";
    }
}
