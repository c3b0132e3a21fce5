/*
 * Checks that FileEx.Copy with false as its third argument leaves an existing file in place unless
 * the source has the same or a higher version. It uses a plain text file and two library DLLs from
 * the test folder, copied into a temporary folder that is deleted afterwards.
 */
using System;
using System.IO;
using DeployLanguagePack.Tool;
using Xunit;

namespace DeployLanguagePack.Tests
{
    public class FileExTests
    {
        [Fact]
        public void CopyReplacesAnExistingFileOnlyWithTheSameOrAHigherVersion()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string zip = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DotNetZip.dll");          // 1.16.0
            string parser = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "INIFileParser.dll");  // 2.5.2
            try
            {
                string text = Path.Combine(dir, "a.txt");
                File.WriteAllText(text, "old");
                File.WriteAllText(text + ".new", "new");
                // A text file has no version, and the test expects the existing one to stay.
                FileEx.Copy(text + ".new", text, false);
                Assert.Equal("old", File.ReadAllText(text));

                string dll = Path.Combine(dir, "a.dll");
                File.Copy(parser, dll);
                // The source's version is lower than the target's, so the bytes stay those of the
                // parser DLL.
                FileEx.Copy(zip, dll, false);
                Assert.Equal(File.ReadAllBytes(parser), File.ReadAllBytes(dll));

                File.Copy(zip, dll, true);
                // Now the source's version is higher, so it replaces the file.
                FileEx.Copy(parser, dll, false);
                Assert.Equal(File.ReadAllBytes(parser), File.ReadAllBytes(dll));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
