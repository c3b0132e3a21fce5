/*
 * Runs Install and Remove of Deploying against a temporary install folder that the constructor
 * creates and points the registry at. Each test builds a zip pack whose DEU.npi text is Npi plus
 * numbered Section blocks, runs Deploying, and checks which files appeared or vanished. Dispose
 * deletes the folder and the pack.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using Microsoft.Win32;
using DeployLanguagePack.Tool;
using Xunit;

namespace DeployLanguagePack.Tests
{
    /// <summary>
    /// The install folder is a registry value, so these tests share one class: xunit runs them one
    /// at a time. Its path is lower case, since the code lowercases the Config.ini path.
    /// </summary>
    public class DeployingTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own folder; the N format
        /// gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string install = Path.Combine(Path.GetTempPath(), "dlp" + Guid.NewGuid().ToString("N"));
        private readonly string pack;

        public DeployingTests()
        {
            // The pack lies beside the folder, not inside it, so it is never an installed file and
            // Dispose deletes it separately.
            pack = install + ".pack";
            Directory.CreateDirectory(install);
            // Writing under HKLM needs rights to write there. With Edition "1", the first test
            // expects a section for STD alone to be skipped and one for STD,AV to be copied.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Galtarix\PDF\V1"))
            {
                key.SetValue("InstallPath", install);
                key.SetValue("Edition", "1");
            }
        }

        public void Dispose()
        {
            Directory.Delete(install, true);
            // File.Delete does not throw when the pack was never written, as in
            // RemoveDeletesTheFilesOfTheNpi.
            File.Delete(pack);
        }

        /// <summary>
        /// Build 1.2, and a File1 section that installs DEU.npi itself at the folder root.
        /// </summary>
        private const string Npi = "[General]\nBuildID=1.2\n[File1]\nSrc=DEU.npi\nDest=[INSTALLDIR]\\DEU.npi\n";

        private static string Section(int id, string src, string dest, string extra = "")
        {
            // For example Section(3, "a", "b", "Arch=X86") gives [File3], Src=a,
            // Dest=[INSTALLDIR]\b and Arch=X86 on four lines; an empty extra leaves a blank line.
            return string.Format("[File{0}]\nSrc={1}\nDest=[INSTALLDIR]\\{2}\n{3}\n", id, src, dest, extra);
        }

        /// <summary>
        /// Writes the pack: the .npi as UTF-8, the other files (name, text pairs) as UTF-16.
        /// </summary>
        private string Pack(string npi, params string[] files)
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("DEU.npi", npi, Encoding.UTF8);
                // Names and texts alternate, so the array needs an even length. Entry names use
                // forward slashes, while Src uses backslashes.
                for (int i = 0; i < files.Length; i += 2)
                {
                    zip.AddEntry(files[i], files[i + 1], Encoding.Unicode);
                }
                zip.Save(pack);
            }
            return pack;
        }

        private string Installed(string file)
        {
            // Windows accepts forward slashes, so these paths name the same files that Dest names
            // with backslashes.
            return Path.Combine(install, file);
        }

        [Fact]
        public void InstallCopiesTheSectionsThatFitEditionArchAndCondition()
        {
            // Only a.txt is packed and each section copies it to its own Dest, so each Dest shows
            // whether that section's conditions held.
            string npi = Npi
                + Section(2, @"lang\deu\a.txt", @"lang\deu\a.txt")
                + Section(3, @"lang\deu\a.txt", @"lang\deu\x86.txt", "Arch=X86")
                + Section(4, @"lang\deu\a.txt", @"lang\deu\std.txt", "Edition=STD")
                + Section(5, @"lang\deu\a.txt", @"lang\deu\av.txt", "Edition=STD,AV\nArch=X86,X64")
                + Section(6, @"lang\deu\a.txt", @"lang\deu\unmet.txt", @"FileCondition=[INSTALLDIR]\no.dll")
                + Section(7, @"lang\deu\a.txt", @"lang\deu\met.txt", @"FileCondition=[INSTALLDIR]\no.dll,[INSTALLDIR]\DEU.npi");

            Assert.Equal(Deploying.Result.OK, new Deploying().Install(Pack(npi, "lang/deu/a.txt", "a")));

            Assert.Equal(npi, File.ReadAllText(Installed("DEU.npi")));
            Assert.True(File.Exists(Installed("lang/deu/a.txt")));
            // Arch=X86 is skipped while X86,X64 is copied, so the test expects X64 on the machine
            // that runs it.
            Assert.False(File.Exists(Installed("lang/deu/x86.txt")));
            Assert.False(File.Exists(Installed("lang/deu/std.txt")));
            Assert.True(File.Exists(Installed("lang/deu/av.txt")));
            // FileCondition is a comma list: File6 names only no.dll and is skipped, while File7
            // passes on DEU.npi, which exists in this fresh folder only once File1 is installed.
            Assert.False(File.Exists(Installed("lang/deu/unmet.txt")));
            Assert.True(File.Exists(Installed("lang/deu/met.txt")));
        }

        [Fact]
        public void InstallUpdatesTheIniFilesFromTheEnglishOnes()
        {
            const string config = "[Paths]\nWMINI=ENU\\wm.ini\nSECURITYINI=ENU\\sec.ini\nFONTINI=ENU\\font.ini\nCOMPRESSIONINI=ENU\\comp.ini\n";
            Directory.CreateDirectory(Installed("lang/ENU"));
            // The English files under lang/ENU supply the values that the deu copies must end
            // with.
            File.WriteAllText(Installed("lang/ENU/General.ini"), "[General]\nbPDFX=1\nbPDFE=2\n", Encoding.Unicode);
            File.WriteAllText(Installed("lang/ENU/WatermarkControls.ini"), "[Stamp]\nFileName=ENU\\stamp.pdf\n", Encoding.Unicode);
            File.WriteAllText(Installed("lang/ENU/Config.ini"), config, Encoding.Unicode);
            File.WriteAllText(Installed("lang/ENU/Assistant.ini"), config, Encoding.Unicode);
            const string old = "[Paths]\nWMINI=x\nSECURITYINI=x\nFONTINI=x\nCOMPRESSIONINI=x\n";
            string npi = Npi
                + Section(2, @"lang\deu\General.ini", @"lang\deu\General.ini")
                + Section(3, @"lang\deu\WatermarkControls.ini", @"lang\deu\WatermarkControls.ini")
                + Section(4, @"lang\deu\Assistant.ini", @"lang\deu\Assistant.ini")
                + Section(5, @"lang\deu\Config.ini", @"lang\deu\Config.ini");

            new Deploying().Install(Pack(npi,
                "lang/deu/General.ini", "[General]\nbPDFX=0\nbPDFE=0\n",
                "lang/deu/WatermarkControls.ini", "[Stamp]\nFileName=x\n",
                "lang/deu/Assistant.ini", old,
                "lang/deu/Config.ini", old));

            IniFileEx general = new IniFileEx(Installed("lang/deu/General.ini"), Encoding.Unicode);
            // 1 and 2 come from the English General.ini, not the pack's zeros.
            Assert.Equal("1", general.Read("General", "bPDFX"));
            Assert.Equal("2", general.Read("General", "bPDFE"));
            IniFileEx watermark = new IniFileEx(Installed("lang/deu/WatermarkControls.ini"), Encoding.Unicode);
            // The ENU folder becomes the lower-case deu of the pack; the pack's placeholder x does
            // not survive.
            Assert.Equal(@"deu\stamp.pdf", watermark.Read("Stamp", "FileName"));
            foreach (string file in new[] { "lang/deu/Config.ini", "lang/deu/Assistant.ini" })
            {
                IniFileEx ini = new IniFileEx(Installed(file), Encoding.Unicode);
                Assert.Equal(@"deu\wm.ini", ini.Read("Paths", "WMINI"));
                Assert.Equal(@"deu\sec.ini", ini.Read("Paths", "SECURITYINI"));
                Assert.Equal(@"deu\font.ini", ini.Read("Paths", "FONTINI"));
                Assert.Equal(@"deu\comp.ini", ini.Read("Paths", "COMPRESSIONINI"));
            }
        }

        [Fact]
        public void InstallRefusesWhenANewerPackIsInstalled()
        {
            string npi = Npi + Section(2, @"lang\deu\a.txt", @"lang\deu\a.txt");
            Pack(npi, "lang/deu/a.txt", "a");

            // The installed build 1.3 is newer than the pack's 1.2, so nothing is copied.
            File.WriteAllText(Installed("DEU.npi"), "[General]\nBuildID=1.3\n");
            Assert.Equal(Deploying.Result.NoPackageFile, new Deploying().Install(pack));
            Assert.False(File.Exists(Installed("lang/deu/a.txt")));

            // An equal build is accepted.
            File.WriteAllText(Installed("DEU.npi"), "[General]\nBuildID=1.2\n");
            Assert.Equal(Deploying.Result.OK, new Deploying().Install(pack));
            Assert.True(File.Exists(Installed("lang/deu/a.txt")));
        }

        [Fact]
        public void RemoveDeletesTheFilesOfTheNpi()
        {
            Directory.CreateDirectory(Installed("lang/deu"));
            File.WriteAllText(Installed("lang/deu/a.txt"), "a");
            File.WriteAllText(Installed("lang/deu/x86.txt"), "b");
            File.WriteAllText(Installed("DEU.npi"), Npi
                + Section(2, "", @"lang\deu\a.txt")
                + Section(3, "", @"lang\deu\x86.txt", "Arch=X86"));

            Deploying deploying = new Deploying();
            // Both a missing path and a file that is not an .npi give NoNpiFile.
            Assert.Equal(Deploying.Result.NoNpiFile, deploying.Remove(Installed("missing.npi")));
            Assert.Equal(Deploying.Result.NoNpiFile, deploying.Remove(Installed("lang/deu/a.txt")));
            Assert.True(File.Exists(Installed("lang/deu/a.txt")));

            Assert.Equal(Deploying.Result.OK, deploying.Remove(Installed("DEU.npi")));
            Assert.False(File.Exists(Installed("DEU.npi")));
            Assert.False(File.Exists(Installed("lang/deu/a.txt")));
            // x86.txt stays because its Arch=X86 section is skipped here too.
            Assert.True(File.Exists(Installed("lang/deu/x86.txt")));
        }
    }
}
