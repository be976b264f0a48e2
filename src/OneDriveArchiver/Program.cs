/*
 * Entry point. It checks the source directory argument and picks the target: the second argument,
 * or the full path of the working directory. It switches recursion on only when the target lies
 * outside the source, so that archived year/month folders inside the source are not walked and
 * moved again. It makes one call to IoHelper.ProcessFilesForDirectory, then prints the elapsed
 * time and IoHelper.ProcessedFiles.
 */
using System;
using System.IO;

namespace OneDriveArchiver
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine("OneDriverArchiver v.1.0");
            Console.WriteLine("(c) 2020 Sample Vendor");
            if (args.Length < 1)
            {
                Console.WriteLine("OneDriverArchiver: Please call me with OneDriverArchiver sourceDirectory [optional]targetDirectory.");
            }
            else
            {
                // Only a message: execution goes on, and Directory.Exists of an empty path is
                // false, so the next check stops the run.
                if (string.IsNullOrEmpty(args[0]))
                {
                    Console.WriteLine("Please specify a source directory.");
                }
                bool recursionNeeded = false;
                if (Directory.Exists(args[0]) == false)
                {
                    Console.WriteLine("OneDriverArchiver: The source directory '" + args[0]
                        + "' does not exist. Please specify an existing one.");
                }
                else
                {
                    Console.WriteLine("OneDriverArchiver: starting up...");

                    // Arguments after the second are ignored.
                    string outputFolder = args.Length == 1 ? Path.GetFullPath(".") : args[1];
                    DateTime startTime = DateTime.Now;

                    // both full, with one trailing separator: a target that is the source or lies inside it holds earlier archives
                    string folderToProcess = Path.GetFullPath(args[0] + Path.DirectorySeparatorChar);
                    // This is an ordinal, case-sensitive prefix test. With source C:\Data\ and
                    // target C:\Data\Archive\ it matches, so recursion stays off. With target
                    // C:\DataArchive\ it does not match, so recursion goes on.
                    if (Path.GetFullPath(outputFolder + Path.DirectorySeparatorChar).StartsWith(folderToProcess, StringComparison.Ordinal) == false)
                    {
                        Console.WriteLine("Detected path to be different from backup path. So using recursion.");
                        recursionNeeded = true; // means we can use recursion.
                    }
                    else
                    {
                        Console.WriteLine("Detected that we're running in parent directory of backup folders. Skipping recursion to prevent damage from backups.");
                    }
                    // args[0] is passed as typed, so a relative source resolves against the
                    // working directory.
                    IoHelper.ProcessFilesForDirectory(args[0], "OneDriverArchiver", outputFolder, recursionNeeded);
                    DateTime endTime = DateTime.Now;
                    // Wall-clock time from DateTime.Now, which includes all console output.
                    TimeSpan timeSpan = endTime - startTime;
                    Console.WriteLine("OneDriverArchiver: " + "Processing completed.\nOneDriverArchiver: " + "Processing time = " + timeSpan.ToString());
                    Console.WriteLine("OneDriverArchiver: " + "Number of files = " + IoHelper.ProcessedFiles.ToString() + ".");
                }
            }
        }
    }
}
