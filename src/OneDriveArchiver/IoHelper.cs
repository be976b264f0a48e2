/*
 * Moves the files of a folder tree into year/month subfolders under a target path, chosen by each
 * file's last-write time, and deletes zero-byte files instead of moving them.
 * ProcessFilesForDirectory walks subdirectories first when asked to recurse, then takes each file
 * of the current directory. It skips paths containing "onedrivearchiver" or "desktop.ini" and
 * hands the rest to ArchiveOneDriveFile. Failures on a single file are caught and logged there, so
 * the walk goes on. ProcessedFiles is static state shared by all calls and is never reset.
 */
using System;
using System.IO;
namespace OneDriveArchiver
{
    public static class IoHelper
    {
        /// <summary>
        /// Counts files handed to ArchiveOneDriveFile, not files actually moved, so deleted empty
        /// files and failed moves are included.
        /// </summary>
        public static int ProcessedFiles { get; private set; } = 0;

        private static void ArchiveOneDriveFile(string appName, string targetPath, string filename)
        {
            try
            {
                if (string.IsNullOrEmpty(filename))
                    throw new ArgumentException("filename cannot be null.");

                // if file size is zero, delete it rather than back it up
                FileInfo fileInfo = new FileInfo(filename);
                // Empty files return here, before any archive folder is created.
                if (fileInfo.Length == 0)
                {
                    Console.WriteLine(appName + ": Deleting file " + filename + " as it has zero bytes content.");
                    File.Delete(filename);
                    return;
                }
                // The local last-write time picks the folder, so a file last written in March 2020
                // lands in targetPath/2020/03; "D2" pads the month to two digits.
                var date = File.GetLastWriteTime(filename);

                string month = date.Month.ToString("D2");
                string year = date.Year.ToString();
                string fname = Path.GetFileName(filename);

                // A null targetPath throws here, and the catch below only logs it.
                string yearDirectory = Path.Combine(targetPath ?? throw new InvalidOperationException(), year);
                string yearMonthDirectory = Path.Combine(Path.Combine(targetPath, year), month);

                if (Directory.Exists(yearDirectory) == false)
                {
                    Directory.CreateDirectory(yearDirectory);
                }
                if (Directory.Exists(yearMonthDirectory) == false)
                {
                    Directory.CreateDirectory(yearMonthDirectory);
                }
                string archivedFileName = Path.Combine(yearMonthDirectory, fname);
                // A same-named file already archived for that month is replaced, so two sources
                // with one file name written in the same month keep only the one moved last.
                if (File.Exists(archivedFileName))
                {
                    Console.WriteLine(appName + ": archive file exists at designated folder. Removing the old file for copying the new one instead.");
                    File.Delete(archivedFileName);
                }

                File.Move(filename, archivedFileName);
                Console.WriteLine("Moved onedrive file to " + archivedFileName + " successfully.");
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so the caller still counts this file and moves on to
                // the next.
                Console.WriteLine("Exception while backing up OneDrive file. Message = " + ex.Message + ", Stacktrace = " + ex.StackTrace);
            }
        }

        public static void ProcessFilesForDirectory(string currentDirectoryWithFiles, string appName, string targetPath, bool needsRecursion)
        {
            if (needsRecursion)
            {
                // Depth first: every subfolder is emptied before the current folder's own files,
                // and each level has the same skip rules.
                foreach (string directory in Directory.GetDirectories(currentDirectoryWithFiles))
                {
                    ProcessFilesForDirectory(directory, appName, targetPath, true); // recursion
                }
            }

            string[] entries = Directory.GetFiles(currentDirectoryWithFiles);

            if (entries.Length > 0)
            {
                foreach (var file in entries)
                {
                    Console.WriteLine(appName + ": Processing file " + file + "...");
                    // The test is on the whole lowercased path, so every file under a directory
                    // whose name contains this text is skipped as well.
                    if (file.ToLower().Contains("onedrivearchiver"))
                    {
                        Console.WriteLine(appName + ": Skipping processing of my own executable. Proceeding...");
                        continue;
                    }
                    if (file.ToLower().Contains("desktop.ini"))
                    {
                        Console.WriteLine(appName + ": skipping desktop.ini file...");
                        continue;
                    }
                    ArchiveOneDriveFile(appName, targetPath, file);
                    // Incremented whatever the outcome, because ArchiveOneDriveFile never throws
                    // to here.
                    ProcessedFiles++;

                    Console.WriteLine(appName + ": Processing for file " + file + " completed successfully.");
                }
            }
            else
            {
                Console.WriteLine(appName + ": No files found to process.");
            }
        }
    }
}
