/*
 * Drives the Folder Crypt windows the way a user would. Each test builds a Sandbox folder and
 * answers the modal forms ahead of time through Dialogs.Answer or Dialogs.CloseMessage. Only then
 * does it open the form whose message loop will run those answers, because ShowDialog blocks until
 * the form closes. Lock fills in and submits the encryption form, and Open answers the password
 * prompt that the main window shows while it is built. The Window subclass exposes the window's
 * protected extract, restore, open and close jobs. Registry state, such as the options and the
 * evaluation start date, is kept and put back with RegistryGuard.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CryptFolder;
using CryptFolderLib;
using LiteLock;
using Xunit;

namespace Tests
{
    public class CryptFolderTests
    {
        /// <summary>
        /// This is a subkey under the current user's Software key, since RegistryGuard adds that
        /// prefix. It holds what the options form stores.
        /// </summary>
        private const string OPTIONS_KEY = @"GarreZa Software\Folder Crypt\Options";
        /// <summary>
        /// This is the parent key holding FirstRunDate, which the Lock class reads back to give the
        /// registration state.
        /// </summary>
        private const string LOCK_KEY = @"GarreZa Software\Folder Crypt";

        /// <summary>
        /// The main window opened on an archive, with its protected jobs at hand.
        /// </summary>
        private sealed class Window : FolderDecryptForm
        {
            public Window(string archivePath) : base(archivePath) { }
            /// <summary>
            /// Each wrapper only forwards to a protected member of FolderDecryptForm, so the tests
            /// can call these jobs directly.
            /// </summary>
            public void Extract(string archivePath, string dir) { ExtractFiles(archivePath, dir); }
            public void Unlock() { ExtractAll(); }
            public void OpenArchive(string archivePath) { OpenEncrypted(archivePath); }
            public void CloseArchive() { CloseEncrypted(); }
        }

        /// <summary>
        /// The answer is queued first. It types the same password into both boxes and clicks Lock,
        /// which must end the dialog with OK. The ArchiveInfo it returns names the archive that
        /// replaced the folder.
        /// </summary>
        private static ArchiveInfo Lock(string folder, string password)
        {
            Dialogs.Answer<FolderEncryptForm>(form =>
            {
                Dialogs.Get<TextBox>(form, "txtPassword").Text = password;
                Dialogs.Get<TextBox>(form, "txtConfirm").Text = password;
                Dialogs.Get<Button>(form, "btnLock").PerformClick();
            });
            using (FolderEncryptForm dialog = new FolderEncryptForm(folder))
            {
                Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                return dialog.Archive;
            }
        }

        /// <summary>
        /// Queues a one-shot answer for the next visible OpenArchiveForm. It must be called before
        /// whatever code shows that prompt.
        /// </summary>
        private static void AnswerPassword(string password)
        {
            Dialogs.Answer<OpenArchiveForm>(form =>
            {
                Dialogs.Get<TextBox>(form, "txtPassword").Text = password;
                Dialogs.Get<Button>(form, "btnOk").PerformClick();
            });
        }

        /// <summary>
        /// The password prompt appears while the window is being constructed, so the answer is
        /// queued before new Window runs.
        /// </summary>
        private static Window Open(string archivePath, string password)
        {
            AnswerPassword(password);
            return new Window(archivePath);
        }

        [Fact]
        public void LocksListsExtractsOneFileAndUnlocksThroughTheWindow()
        {
            using (Sandbox box = new Sandbox())
            {
                // The snapshot is taken before locking, so the final restore can be compared file
                // by file and byte by byte.
                string[] before = Sandbox.Snapshot(box.Folder);
                ArchiveInfo archive = Lock(box.Folder, "secret");
                // The archive sits beside the folder: for Root/docs it is Root/docs.crypt, and the
                // folder itself is gone.
                Assert.Equal(box.Folder + ".crypt", archive.Name);
                Assert.False(Directory.Exists(box.Folder));

                using (Window window = Open(archive.Name, "secret"))
                {
                    ListView list = Dialogs.Get<ListView>(window, "listView");
                    // The list shows bare file names, so sub/c.txt appears as c.txt. Sorting makes
                    // the check independent of the list's order.
                    Assert.Equal(new[] { "a.txt", "b.bin", "c.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(n => n));

                    string one = Path.Combine(box.Root, "one");
                    // Reading Handle creates the list's native control before an item is selected.
                    IntPtr created = list.Handle;
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == "c.txt").Selected = true;
                    // Only the selected entry is extracted, and it lands directly in one, without
                    // its sub folder.
                    window.Extract(archive.Name, one);
                    Assert.Equal("gamma in a subfolder", File.ReadAllText(Path.Combine(one, "c.txt")));
                    File.WriteAllText(Path.Combine(one, "c.txt"), "kept");
                    // When the same file is extracted again, the test clicks No in the message
                    // box. The edited copy must then stay. The box is matched by its runtime type
                    // name, MessageBoxForm.
                    Dialogs.Answer<Form>(box => box.Controls.OfType<Button>().Single(b => b.Text == "No").PerformClick(), "MessageBoxForm");
                    window.Extract(archive.Name, one);
                    Assert.Equal("kept", File.ReadAllText(Path.Combine(one, "c.txt")));

                    // Unlock restores every file into the original folder and removes the archive.
                    window.Unlock();
                    Assert.Equal(before, Sandbox.Snapshot(box.Folder));
                    Assert.False(File.Exists(archive.Name));
                }
            }
        }

        [Fact]
        public void OpeningAnotherArchiveReplacesTheListAndClosingRemovesTheDecryptedCopy()
        {
            // The two sandboxes give two archives that hold the same three files.
            using (Sandbox box = new Sandbox())
            using (Sandbox other = new Sandbox())
            {
                ArchiveInfo first = Lock(box.Folder, "secret");
                ArchiveInfo second = Lock(other.Folder, "secret");
                using (Window window = Open(first.Name, "secret"))
                {
                    // Opening a second archive asks for its password again, so the answer is
                    // queued before OpenArchive.
                    AnswerPassword("secret");
                    window.OpenArchive(second.Name);
                    // The count is three rather than six, so the list was replaced, not appended
                    // to.
                    Assert.Equal(3, Dialogs.Get<ListView>(window, "listView").Items.Count);
                    Assert.Equal(second.Name, Dialogs.Get<TextBox>(window, "txtAddress").Text);

                    window.CloseArchive();
                    // Proxy.TempDirPath gives the path of the decrypted copy an open archive works
                    // from. Closing the archive must delete it.
                    Assert.False(File.Exists(new Proxy().TempDirPath(second.Name)));
                }
            }
        }

        [Fact]
        public void AFailedRestoreKeepsTheArchiveAndNoEntryLeavesItsFolder()
        {
            using (Sandbox box = new Sandbox())
            {
                ArchiveInfo archive = Lock(box.Folder, "secret");
                // temp is that decrypted copy. The test overwrites it with its own zip while the
                // window has the archive open.
                string temp = new Proxy().TempDirPath(archive.Name);
                string outside = Path.Combine(box.Root, "outside.txt");
                // Writes a one-entry zip at temp. NameTransform is cleared so the entry name is
                // stored exactly as given, including a full path.
                Action<string> zipOf = name =>
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(temp)))
                    {
                        zip.NameTransform = null;
                        zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
                        zip.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    }
                };
                using (Window window = Open(archive.Name, "secret"))
                {
                    // The entry is named with a full path outside the original folder, so
                    // restoring must refuse it and write nothing there.
                    zipOf(outside);
                    string seen = null;
                    // The refusal is shown in a message box, whose text is captured here before
                    // the box is closed.
                    Dialogs.CloseMessage(text => seen = text);
                    window.Unlock();
                    Assert.StartsWith("Cannot restore", seen);
                    Assert.False(File.Exists(outside));
                    // A failed restore must not delete the archive.
                    Assert.True(File.Exists(archive.Name));
                }

                // With a single harmless entry, the viewer lists exactly one row. Opening the copy
                // with FileShare.None then shows that nothing still holds it open.
                zipOf("root.txt");
                Assert.Single(new ArchiveViewer(temp).FillDataSet(temp).Tables["Contents"].Rows);
                using (File.Open(temp, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                // Restoring through Proxy directly writes root.txt into the original folder path,
                // which the lock had removed.
                Assert.True(new Proxy().ExtractFromSolidArchive(archive.Name, p => { }));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(box.Folder, "root.txt")));
            }
        }

        [Fact]
        public void LockingRefusesAShortOrUnconfirmedPassword()
        {
            using (Sandbox box = new Sandbox())
            {
                string seen = null;
                // The whole exchange runs inside one answer. Each click shows a message box within
                // the form's loop, which the freshly queued CloseMessage closes and records.
                Dialogs.Answer<FolderEncryptForm>(form =>
                {
                    // Four characters is one short of the five the form requires.
                    Dialogs.Get<TextBox>(form, "txtPassword").Text = "abcd";
                    Dialogs.Get<TextBox>(form, "txtConfirm").Text = "abcd";
                    Dialogs.CloseMessage(text => seen = text);
                    Dialogs.Get<Button>(form, "btnLock").PerformClick();
                    Assert.Equal("The password must be at least 5 characters long.", seen);

                    Dialogs.Get<TextBox>(form, "txtPassword").Text = "abcdef";
                    // These are long enough, but they differ in their last character.
                    Dialogs.Get<TextBox>(form, "txtConfirm").Text = "abcdeg";
                    Dialogs.CloseMessage(text => seen = text);
                    Dialogs.Get<Button>(form, "btnLock").PerformClick();
                    Assert.Equal("The passwords do not match.", seen);
                    // Closing after two refusals must give Cancel and no ArchiveInfo. It must also
                    // leave the folder in place with no .crypt file beside it.
                    form.Close();
                });
                using (FolderEncryptForm dialog = new FolderEncryptForm(box.Folder))
                {
                    Assert.Equal(DialogResult.Cancel, dialog.ShowDialog());
                    Assert.Null(dialog.Archive);
                }
                Assert.True(Directory.Exists(box.Folder));
                Assert.False(File.Exists(box.Folder + ".crypt"));
            }
        }

        [Fact]
        public void AWrongPasswordListsNothingAndKeepsTheArchive()
        {
            using (Sandbox box = new Sandbox())
            {
                ArchiveInfo archive = Lock(box.Folder, "secret");
                string seen = null;
                // The error box appears while the window is being built, so its answer is queued
                // before Open.
                Dialogs.CloseMessage(text => seen = text);
                using (Window window = Open(archive.Name, "wrong password"))
                {
                    Assert.NotNull(seen);
                    Assert.Empty(Dialogs.Get<ListView>(window, "listView").Items);
                    // The address box stays empty because no archive was opened.
                    Assert.Equal("", Dialogs.Get<TextBox>(window, "txtAddress").Text);
                }
                Assert.True(File.Exists(archive.Name));
                // Removes whatever the failed open left at the decrypted-copy path. File.Delete
                // does nothing when no file is there.
                File.Delete(new Proxy().TempDirPath(archive.Name));
            }
        }

        [Fact]
        public void OptionsKeepTheMethodThatLockingPreselects()
        {
            using (new RegistryGuard(OPTIONS_KEY))
            {
                // The first pass picks index 4 and confirms with OK, which must store it.
                Dialogs.Answer<OptionsForm>(form =>
                {
                    Dialogs.Get<ComboBox>(form, "cmbMethod").SelectedIndex = 4;
                    Dialogs.Get<Button>(form, "btnOk").PerformClick();
                });
                using (OptionsForm options = new OptionsForm())
                    options.ShowDialog();
                // The second pass picks index 0 but cancels, so the stored 4 must remain.
                Dialogs.Answer<OptionsForm>(form =>
                {
                    Dialogs.Get<ComboBox>(form, "cmbMethod").SelectedIndex = 0;
                    Dialogs.Get<Button>(form, "btnCancel").PerformClick();
                });
                using (OptionsForm options = new OptionsForm())
                    options.ShowDialog();

                // The stored index 4 must come back, and the lock dialog preselects AES256 in its
                // own method box from it.
                Assert.Equal(4, FolderCryptLib.Options.Reference.EncryptionAlgo);
                using (FolderEncryptForm dialog = new FolderEncryptForm(Path.GetTempPath()))
                    Assert.Equal(EncryptionAlgos.AES256.ToString(), Dialogs.Get<ComboBox>(dialog, "cmbMethod").SelectedItem.ToString());
            }
        }

        [Fact]
        public void FirstStartShowsTheEvaluationAndKeepsTheWindow()
        {
            using (RegistryGuard reg = new RegistryGuard(LOCK_KEY))
            {
                // Removing FirstRunDate makes this start look like the very first one.
                reg.Set("FirstRunDate", null);
                string message = null;
                Dialogs.Answer<RegistrationDialog>(dialog =>
                {
                    // The registration dialog holds a single label, whose text is the evaluation
                    // notice.
                    message = dialog.Controls.OfType<Label>().Single().Text;
                    dialog.Close();
                });
                using (FolderDecryptForm window = new FolderDecryptForm())
                {
                    window.Show();
                    Assert.StartsWith("This is the first day of a 14 days evaluation period.", message);
                    Assert.False(window.IsDisposed);
                }
                // The first start records the trial in the same key that a new Lock reads back.
                Assert.Equal(RegistrationState.InTrial, new Lock(LOCK_KEY).RegState);
                Assert.Equal(1, new Lock(LOCK_KEY).TrialRemaining);
            }
        }

        [Fact]
        public void AfterTheEvaluationARefusedKeyClosesTheWindow()
        {
            using (RegistryGuard reg = new RegistryGuard(LOCK_KEY))
            {
                // The first-run date is written exactly 14 days back in invariant yyyy-MM-dd form.
                // That makes this start fall after the evaluation period.
                reg.Set("FirstRunDate", DateTime.Today.AddDays(-14).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                string message = null, refusal = null;
                bool registered = true;
                Dialogs.Answer<RegistrationDialog>(dialog =>
                {
                    message = dialog.Controls.OfType<Label>().Single().Text;
                    // This answer is nested. The register form opens from inside the registration
                    // dialog's loop, so it is queued there before Register is clicked.
                    Dialogs.Answer<RegisterForm>(form =>
                    {
                        // The first text box takes the name and the second the key, in the order
                        // of the form's control collection.
                        TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
                        boxes[0].Text = "Tester";
                        boxes[1].Text = "FLCRYPT-0000-1111";
                        Dialogs.CloseMessage(text => refusal = text);
                        // Accept shows the refusal box, which CloseMessage closes. Cancel then
                        // closes the register form.
                        form.AcceptButton.PerformClick();
                        form.CancelButton.PerformClick();
                    });
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "&Register...").PerformClick();
                    // The flag is read before closing the dialog, and a refused key must leave it
                    // false.
                    registered = dialog.UserRegisteredNow;
                    dialog.Close();
                });
                FolderDecryptForm window = null;
                // PCheck disposes the window while it loads and ends the message loop of its
                // thread, so it runs on a thread of its own.
                Thread thread = new Thread(() =>
                {
                    window = new FolderDecryptForm();
                    // Any exception Show raises is captured and dropped, so the thread still ends
                    // and Join returns.
                    Record.Exception(() => window.Show());
                });
                thread.Start();
                thread.Join();
                Assert.StartsWith("Registration key is needed after evaluation period.", message);
                Assert.Equal("The registration key is not valid.", refusal);
                Assert.False(registered);
                // window is assigned on the other thread, and Join makes that assignment visible
                // here.
                Assert.True(window.IsDisposed);
            }
        }
    }
}
