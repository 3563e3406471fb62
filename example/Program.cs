/*
 * A console entry point that walks through the libraries in order. When the trial check fails, it
 * shows the trial dialog, acts on the buy or serial number choice, and stops once no days are
 * left. It then locks the folder named by the first argument with AES under a fixed password,
 * deleting the original. Next it opens the archive again by name, lists its entries, restores the
 * folder and deletes the archive. Last, an optional second argument is stored as the update
 * address before the update check runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CheckForUpdates;
using FolderCryptLib;
using ICSharpCode.SharpZipLib.Zip;
using LiteActivate;
using LLCryptoLib.Crypto;
using Microsoft.Win32;

namespace Example
{
    /// <summary>
    /// Uses the libraries as a program would: the trial and activation check, then locks the
    /// folder given on the command line, lists the archive, restores the folder and checks for
    /// updates at the address given as the second argument.
    /// </summary>
    internal static class Program
    {
        private const string PASSWORD = "example password";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example <folder> [update address]");
                // Exit code 2 marks wrong usage, 1 a failed step and 0 success.
                return 2;
            }

            LiveRoutine live = Config.LiveRoutines;
            if (!live.PCheck())
            {
                int daysLeft = live.RxD;
                TrialTemplateForm trial = new TrialTemplateForm(Config.APPNAME, daysLeft);
                trial.ShowDialog();
                if (trial.WhatNow == ReturnAction.BUY_NOW && !live.Purchase())
                {
                    Console.WriteLine(live.ErrorMessage);
                }
                else if (trial.WhatNow == ReturnAction.ENTER_SN)
                {
                    Console.Write("Serial number: ");
                    if (!live.ManualActivation(Console.ReadLine() ?? string.Empty))
                        Console.WriteLine(live.ErrorMessage);
                }
                // daysLeft is read before the dialog, so a purchase or activation made in it does
                // not change this test.
                if (daysLeft <= 0)
                {
                    Console.WriteLine("The evaluation period is over.");
                    return 1;
                }
                Console.WriteLine("Evaluation: {0} days left.", daysLeft);
            }

            // Trimming the separator makes GetDirectoryName return the parent; for "C:\Data\" it
            // would otherwise return "C:\Data" itself.
            string folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            string parent = Path.GetDirectoryName(folder);
            CryptFiler filer = CryptFilerFactory.CreateFiler();
            ArchiveInfo archive = new ArchiveInfo(parent, folder, true);
            archive.Password = PASSWORD;
            archive.Metadata.Algorithm = StreamAlgorithmFactory.Create("AES");
            archive.Recurse = true;
            archive.DeleteOriginal = true;
            if (!filer.EncryptFolder(archive, null))
            {
                Console.WriteLine("Cannot lock {0}: {1}", folder, filer.ErrorMessage);
                return 1;
            }
            Console.WriteLine("Locked {0} into {1}", folder, archive.FullName);

            // Opened as a program would open it: by name and password, the method from its metadata.
            ArchiveInfo opened = new ArchiveInfo(archive.FullName, new CryptFileInfo(parent, true));
            opened.Password = PASSWORD;
            // A null result means the decryption failed; the returned path is then read as a zip
            // by ArchiveViewer.
            string decrypted = filer.DecryptFolder(opened, null);
            if (decrypted == null)
            {
                Console.WriteLine("Cannot open {0}: {1}", archive.FullName, filer.ErrorMessage);
                return 1;
            }
            foreach (ZipEntry entry in new ArchiveViewer(decrypted).GetArchiveEntries())
                Console.WriteLine("  {0} ({1} bytes)", entry.Name, entry.Size);
            if (!filer.ExtractFromSolidArchive(opened, null))
            {
                Console.WriteLine("Cannot restore {0}: {1}", folder, filer.ErrorMessage);
                return 1;
            }
            File.Delete(archive.FullName);
            Console.WriteLine("Restored {0}", folder);

            if (args.Length > 1)
            {
                // The address is stored under the same value name that CheckUpdatesForm reads, so
                // the check below uses it.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + Config.REGISTRYKEY))
                    key.SetValue(CheckUpdatesForm.UPDATE_URL_VALUE, args[1]);
            }
            CheckForUpdates.CheckForUpdates.Check(null, Config.AppInfo);
            return 0;
        }
    }
}
