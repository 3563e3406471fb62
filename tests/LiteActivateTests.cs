/*
 * Tests for the trial and activation logic. Registry values under two keys are set through
 * RegistryGuard, and the tests check the remaining trial days, the trial dialog's text, how a
 * stored serial number is refused, and what Purchase reports.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using FolderCryptLib;
using LiteActivate;
using Xunit;

namespace Tests
{
    public class LiteActivateTests
    {
        private const string PROTECTION_KEY = @"GarreZa Software\LiteActivate\FOLDERCRYPT\YOUR_SKU_ID";

        /// <summary>
        /// Writes the install date as today minus daysAgo, in invariant yyyy-MM-dd form. A negative
        /// daysAgo gives a future date.
        /// </summary>
        private static void Installed(RegistryGuard reg, int daysAgo)
        {
            reg.Set("InstallationDate", DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void TrialDaysCountFromTheFirstRunAndARemovedDateIsCaught()
        {
            using (RegistryGuard reg = new RegistryGuard(PROTECTION_KEY))
            {
                reg.Set("InstallationDate", null);
                reg.Set("HasRun", null);
                // One LiveRoutine is reused, and each RxD read reflects the registry as it stands
                // then. Trial length is 30: installed 12 days ago leaves 30 - 12 = 18, and 40 days
                // ago gives -10.
                LiveRoutine live = Config.LiveRoutines;
                Assert.Equal(30, live.RxD);
                Installed(reg, 12);
                Assert.Equal(18, live.RxD);
                Installed(reg, 40);
                Assert.Equal(-10, live.RxD);
                Installed(reg, -5);
                // A future date still reports the full 30 days. The repeated read checks that
                // reading does not change the answer.
                Assert.Equal(30, live.RxD);
                Assert.Equal(30, live.RxD);
                // Setting the date to null after earlier runs must yield the -123 marker.
                reg.Set("InstallationDate", null);
                Assert.Equal(-123, live.RxD);
            }
        }

        [Fact]
        public void TrialDialogSaysHowManyDaysAreLeftOrThatTheTrialIsOver()
        {
            using (TrialTemplateForm form = new TrialTemplateForm(Config.APPNAME, 12))
            {
                Assert.Equal("You have 12 evaluation days left.", Dialogs.Get<Label>(form, "lblYouHave").Text);
                // With days left, the dialog's default choice is TRY.
                Assert.Equal(ReturnAction.TRY, form.WhatNow);
            }
            using (TrialTemplateForm form = new TrialTemplateForm(Config.APPNAME, 0))
            {
                Assert.Equal("Your evaluation period is over.", Dialogs.Get<Label>(form, "lblYouHave").Text);
                Assert.Equal("Close", Dialogs.Get<Button>(form, "btnTry").Text);
            }
        }

        [Fact]
        public void AStoredSerialNumberIsRefusedAndEndsTheTrial()
        {
            using (RegistryGuard reg = new RegistryGuard(@"GarreZa Software\Folder Crypt\Options"))
            {
                // The activation log sits beside the LiveRoutine assembly.
                string log = Path.Combine(Path.GetDirectoryName(typeof(LiveRoutine).Assembly.Location), "activation.log");
                reg.Set("SerialNumber", null);
                Assert.False(Config.LiveRoutines.PCheck());
                // With no serial stored, PCheck fails without writing a log.
                Assert.False(File.Exists(log));

                reg.Set("SerialNumber", "FLCRYPT-0000-1111");
                reg.Set("SerialNumberName", "Tester");
                LiveRoutine live = Config.LiveRoutines;
                Assert.False(live.PCheck());
                Assert.Equal("Invalid serial number.", live.ErrorMessage);
                // A refused serial also ends the trial, so RxD becomes -1.
                Assert.Equal(-1, live.RxD);
                Assert.Contains("FLCRYPT-0000-1111 is NOT valid", File.ReadAllText(log));

                Assert.False(Config.LiveRoutines.ManualActivation("FLCRYPT-0000-1111"));
                Assert.Contains("IS NOT activated", File.ReadAllText(log));
                // Deleting the log lets the missing-log check above pass on the next run.
                File.Delete(log);
            }
        }

        [Fact]
        public void PurchaseIsNotPaid()
        {
            LiveRoutine live = Config.LiveRoutines;
            Assert.False(live.Purchase());
            Assert.Contains("canceled", live.ErrorMessage);
        }
    }
}
