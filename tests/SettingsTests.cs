/*
 * Tests Settings' command-line parsing: bad or missing arguments must throw InvalidCommandLineArgs
 * carrying the usage text, and valid switches set Mode, DirectFile and Silent. The first argument
 * is the program name.
 */
using System.IO;
using Xunit;

namespace DeployLanguagePack.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingOrWrongFileThrowsTheUsageText()
        {
            // The file exists, but an upper-case .PACK extension is still rejected.
            string wrongExtension = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".PACK");
            File.WriteAllText(wrongExtension, "");
            try
            {
                // No file at all, a missing .pack file and a wrong extension must each give the
                // usage text.
                foreach (string[] args in new[] {
                    new[] { "exe" },
                    new[] { "exe", "-install" , Path.Combine(Path.GetTempPath(), "missing.pack") },
                    new[] { "exe", wrongExtension } })
                {
                    var ex = Assert.Throws<Settings.InvalidCommandLineArgs>(() => new Settings(args));
                    Assert.StartsWith("How to install or remove language pack", ex.Message);
                    Assert.Contains("-remove <file name>.npi", ex.Message);
                }
            }
            finally
            {
                File.Delete(wrongExtension);
            }
        }

        [Fact]
        public void SwitchesSetTheModeAndSilentSkipsTheFileCheck()
        {
            string npi = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".npi");
            File.WriteAllText(npi, "");
            try
            {
                // A capitalised -Remove is accepted.
                Settings remove = new Settings(new[] { "exe", "-Remove", npi });
                Assert.Equal(Settings.Modes.Remove, remove.Mode);
                Assert.Equal(npi, remove.DirectFile);

                // With -silent, a missing pack file does not throw, and Mode is Install.
                Settings silent = new Settings(new[] { "exe", "-silent", "missing.pack" });
                Assert.Equal(Settings.Modes.Install, silent.Mode);
                Assert.True(silent.Silent);
            }
            finally
            {
                File.Delete(npi);
            }
        }
    }
}
