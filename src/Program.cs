/*
 * Deletes the subdirectories of an archive folder that were created more than a given number of
 * days ago, and logs each step to a file in that folder. The constructor reads the folder path
 * from a registry value under HKLM. Main takes the day count from the first argument, defaulting
 * to 7, and checks only the top-level subdirectories. A failed delete is logged and the loop moves
 * on to the next directory.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace PurgeArchive
{
    class PurgeArchive
    {
        private string archivePath;

        public PurgeArchive()
        {
            RegistryKey regKey = Registry.LocalMachine;
            regKey = regKey.OpenSubKey(@"SOFTWARE\Northwind Lending\FileWatcher");
            archivePath = (string)regKey.GetValue("archivePath");
        }

        [STAThread]
        static void Main(string[] args)
        {
            int purgeDays;

            if (args.Length == 0)
            {
                purgeDays = 7;
            }
            else
            {
                // A non-numeric argument throws here, before the log file is opened.
                purgeDays = int.Parse(args[0]);
            }

            PurgeArchive PA = new PurgeArchive();
            // CreateText truncates the previous run's log.
            StreamWriter sw = File.CreateText(Path.Combine(PA.archivePath, @"PurgeArchive.log"));

            sw.WriteLine(string.Format("PurgeArchive running - {0}", DateTime.Now.ToString()));
            sw.WriteLine("");
            sw.WriteLine(string.Format("Archive Path: {0}", PA.archivePath));
            sw.WriteLine(string.Format("Purging files older than {0} days.", purgeDays));
            sw.WriteLine("");

            string[] dirs = Directory.GetDirectories(PA.archivePath);

            foreach (string dir in dirs)
            {
                DateTime CreateDate = Directory.GetCreationTime(dir);

                // Fractional days are compared, so with 7 a folder created 7.5 days ago is
                // deleted.
                if (DateTime.Now.Subtract(CreateDate).TotalDays > purgeDays)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                        sw.WriteLine(string.Format("Deleting directory {0}", dir));
                    }
                    catch (Exception ex)
                    {
                        sw.WriteLine(string.Format("Could not delete directory {0}: {1}", dir, ex.Message));
                        // Marks the run as failed while the remaining directories are still tried.
                        Environment.ExitCode = 1;
                    }
                }
            }

            sw.Close();
        }
    }
}
