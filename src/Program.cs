/*
 * Entry point. It hooks assembly resolution so the zip and INI libraries load from embedded
 * resources, parses the command line, and runs an install or a removal through Deploying. Invalid
 * arguments are shown in a message box; any other exception is only logged.
 */
using System;
using System.Windows.Forms;
using System.Reflection;


using DeployLanguagePack.Tool;
using DeployLanguagePack.ResourceDll;

namespace DeployLanguagePack
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must be registered before any Deploying code runs, since that code is what needs the
            // embedded libraries.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Logging.WriteInfo("DeployLanguagePack: start.");

            try
            {
                // Install and Remove are tested separately; when the mode is neither, nothing is
                // deployed and only the end is logged.
                Settings settings = new Settings(Environment.GetCommandLineArgs());
                
                if (settings.Mode == Settings.Modes.Install)
                {
                    Logging.WriteInfo("DeployLanguagePack: Direct Install {0}", settings.DirectFile);
                    Deploying deploying = new Deploying();
                    deploying.Install(settings.DirectFile);
                }
                if (settings.Mode == Settings.Modes.Remove)
                {
                    Logging.WriteInfo("DeployLanguagePack: Remove {0}", settings.DirectFile);
                    Deploying deploying = new Deploying();
                    deploying.Remove(settings.DirectFile);
                }
            }

            catch (Settings.InvalidCommandLineArgs ex)
            {
                MessageBox.Show(ex.Message, "Deploy Language Pack - Power PDF", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logging.WriteError(ex);
                // Returning here skips the end-of-run log line for invalid arguments.
                return;
            }
            catch (Exception ex)
            {
                Logging.WriteError(ex);
            }
            Logging.WriteInfo("DeployLanguagePack: end.");
            return;
        }

        /// <summary>
        /// Matches by substring against the requested assembly's full name. Returning null lets the
        /// load fail as it normally would.
        /// </summary>
        static private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.Contains("DotNetZip"))
            {
                return ResourceAssembly.LoadDll("DeployLanguagePack.EmbeddedResources.Dlls.DotNetZip.dll");
            }
            if (args.Name.Contains("INIFileParser"))
            {
                return ResourceAssembly.LoadDll("DeployLanguagePack.EmbeddedResources.Dlls.INIFileParser.dll");
            }
            return null;
        }
    }
}
