/*
 * Exercises the update check against a local file. The test stores that file's URI as the update
 * address under the application's registry key, rewrites the file with different version strings,
 * and checks the message that CheckUpdatesForm shows each time.
 */
using System;
using System.IO;
using CheckForUpdates;
using Xunit;

namespace Tests
{
    public class CheckForUpdatesTests
    {
        private static string Check(ApplicationInfo info)
        {
            string result = null;
            // The answer is registered before the check runs, so it fires on idle inside the
            // form's modal loop. Closing the form is what lets the check return.
            Dialogs.Answer<CheckUpdatesForm>(form =>
            {
                result = form.Result;
                form.Close();
            });
            CheckForUpdates.CheckForUpdates.Check(null, info);
            return result;
        }

        [Fact]
        public void ReadsTheNewestVersionFromTheLocalUpdateAddress()
        {
            string newest = Path.GetTempFileName();
            ApplicationInfo info = new ApplicationInfo("Folder Crypt", "FolderCrypt", @"FolderCryptTests\Updates",
                "v1.2", "0", "http://download.example/");
            using (RegistryGuard reg = new RegistryGuard(info.RegistryKey))
            {
                reg.Set(CheckUpdatesForm.UPDATE_URL_VALUE, new Uri(newest).AbsoluteUri);
                File.WriteAllText(newest, "v1.3\n");
                Assert.Equal("A newer version (v1.3) is available from:", Check(info));
                File.WriteAllText(newest, "v1.2");
                Assert.Equal("You have the newest version.", Check(info));

                // With the file gone, the message carries a reason after the fixed prefix. With no
                // address value stored at all, the whole text is fixed.
                File.Delete(newest);
                Assert.StartsWith("Cannot check for updates: ", Check(info));
                reg.Set(CheckUpdatesForm.UPDATE_URL_VALUE, null);
                Assert.Equal("Cannot check for updates: no update address is set.", Check(info));
            }
        }
    }
}
