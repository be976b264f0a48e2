/*
 * Tests the archiver end to end by building throwaway source and target folders and filling them
 * with files dated to one fixed moment. Most tests run the built program as a child process
 * through dotnet, then check where files landed and what it printed. The last test calls
 * IoHelper.ProcessFilesForDirectory in-process instead. Archived gives the year and month path a
 * file is expected at, which follows from that fixed date.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace OneDriveArchiver.Tests
{
    public class ArchiverTests
    {
        /// <summary>
        /// Every test file gets this last write time, so archives are expected under 2019/03.
        /// </summary>
        private static readonly DateTime Date = new DateTime(2019, 3, 15, 12, 0, 0);

        // a fresh folder under the system temp folder, away from the tests' own bin folder
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "oda-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string MakeFile(string folder, string name, string content)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            // The time is set after writing because WriteAllText updates it. Without this step,
            // files would be expected under the current month instead.
            File.SetLastWriteTime(path, Date);
            return path;
        }

        private static string Archived(string target, string name)
        {
            return Path.Combine(target, "2019", "03", name);
        }

        // starts the built program as a user does: dotnet OneDriveArchiver.dll ARGS
        private static string Run(string workingDirectory, params string[] args)
        {
            // Only standard output is redirected. Reading it to the end before WaitForExit keeps a
            // full pipe buffer from stalling the child.
            var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true };
            // The assembly holding IoHelper is the program's dll, so the test runs the build this
            // project references.
            startInfo.ArgumentList.Add(typeof(IoHelper).Assembly.Location);
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ArchivesSourceAndSubfoldersIntoTarget()
        {
            string source = NewFolder();
            string target = NewFolder();
            string top = MakeFile(source, "top.txt", "top");
            string nested = MakeFile(Path.Combine(source, "sub"), "nested.txt", "nested");

            // The target is the working directory, and the arguments are source, then target.
            string output = Run(target, source, target);

            Assert.Equal("top", File.ReadAllText(Archived(target, "top.txt")));
            Assert.Equal("nested", File.ReadAllText(Archived(target, "nested.txt")));
            Assert.False(File.Exists(top));
            Assert.False(File.Exists(nested));
            // A count of 2 includes the nested file, so files in subfolders are counted.
            Assert.Contains("Number of files = 2.", output);
        }

        [Fact]
        public void SourceAsWorkingDirectoryArchivesTopLevelOnly()
        {
            string source = NewFolder();
            string top = MakeFile(source, "top.txt", "top");
            string nested = MakeFile(Path.Combine(source, "sub"), "nested.txt", "nested");

            Run(source, ".");
            // the same folder in another form, or a target inside it, holds the earlier archives too
            Run(source, source + Path.DirectorySeparatorChar, ".");
            Run(source, ".", "2019");

            Assert.True(File.Exists(Archived(source, "top.txt")));
            Assert.False(File.Exists(top));
            // The file under sub must stay, so when the source is the working directory only its
            // top level is archived.
            Assert.True(File.Exists(nested));
        }

        [Fact]
        public void WrongCallsAreReported()
        {
            string folder = NewFolder();
            string file = MakeFile(folder, "stay.txt", "stay");
            string missing = Path.Combine(folder, "missing");

            // The expected text must match the program's printed usage exactly.
            Assert.Contains("Please call me with OneDriverArchiver sourceDirectory", Run(folder));
            Assert.Contains("The source directory '" + missing + "' does not exist.", Run(folder, missing));
            // Reporting a wrong call must leave existing files untouched.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void RulesForEmptySkippedAndExistingFiles()
        {
            string source = NewFolder();
            string target = NewFolder();
            string empty = MakeFile(source, "empty.txt", "");
            string desktopIni = MakeFile(source, "desktop.ini", "ini");
            string own = MakeFile(source, "OneDriveArchiver.exe", "exe");
            MakeFile(source, "report.txt", "new");
            // An archived copy with the same name already exists, and the check below expects it
            // to be replaced by the new content.
            MakeFile(Path.Combine(target, "2019", "03"), "report.txt", "old");

            IoHelper.ProcessFilesForDirectory(source, "test", target, false);

            // The empty file leaves the source but gets no archived copy.
            Assert.False(File.Exists(empty));
            Assert.False(File.Exists(Archived(target, "empty.txt")));
            // desktop.ini and a file named like the program's executable are left in place.
            Assert.True(File.Exists(desktopIni));
            Assert.True(File.Exists(own));
            Assert.Equal("new", File.ReadAllText(Archived(target, "report.txt")));
        }
    }
}
