using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    /// <summary>
    /// A folder of several files in two levels under a new temp folder, removed on dispose.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "fc-" + Guid.NewGuid().ToString("N"));
        public readonly string Folder;

        public Sandbox()
        {
            Folder = Path.Combine(Root, "docs");
            Directory.CreateDirectory(Path.Combine(Folder, "sub"));
            File.WriteAllText(Path.Combine(Folder, "a.txt"), "alpha");
            File.WriteAllBytes(Path.Combine(Folder, "b.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            File.WriteAllText(Path.Combine(Folder, "sub", "c.txt"), "gamma in a subfolder");
        }

        /// <summary>
        /// Relative path and content of every file under dir.
        /// </summary>
        public static string[] Snapshot(string dir)
        {
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => f.Substring(dir.Length) + "=" + Convert.ToBase64String(File.ReadAllBytes(f))).ToArray();
        }

        public void Dispose()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Keeps the values of a key of the current user's registry, and puts them back on dispose;
    /// a key that did not exist is removed again.
    /// </summary>
    public sealed class RegistryGuard : IDisposable
    {
        private readonly string key;
        private readonly Dictionary<string, object> saved = new Dictionary<string, object>();

        private readonly string created;

        public RegistryGuard(string key)
        {
            this.key = @"Software\" + key;
            string[] parts = this.key.Split('\\');
            for (int i = 1; i <= parts.Length && created == null; i++)
            {
                string path = string.Join("\\", parts, 0, i);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(path))
                    if (rk == null)
                        created = path;
            }
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(this.key))
            {
                foreach (string name in rk.GetValueNames())
                    saved[name] = rk.GetValue(name);
            }
        }

        public void Set(string name, object value)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                if (value == null)
                    rk.DeleteValue(name, false);
                else
                    rk.SetValue(name, value);
            }
        }

        public object Get(string name)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
                return rk.GetValue(name);
        }

        public void Dispose()
        {
            if (created != null)
            {
                Registry.CurrentUser.DeleteSubKeyTree(created);
                return;
            }
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                foreach (string name in rk.GetValueNames())
                    rk.DeleteValue(name);
                foreach (KeyValuePair<string, object> value in saved)
                    rk.SetValue(value.Key, value.Value);
            }
        }
    }

    /// <summary>
    /// Answers the next modal dialog of type T from within its own message loop.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Mono's Windows Forms posts Application.Exit's quit message to the thread that started
        /// it, which then leaves every later message loop at once: start it on a thread that
        /// runs none.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void StartOnAThreadOfItsOwn()
        {
            Thread thread = new Thread(() => new Form().Handle.ToString());
            thread.Start();
            thread.Join();
        }

        public static void Answer<T>(Action<T> answer, string typeName = null) where T : Form
        {
            EventHandler idle = null;
            idle = (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>()
                    .FirstOrDefault(f => f.Visible && f.GetType().Name == (typeName ?? typeof(T).Name));
                if (form == null)
                    return;
                Application.Idle -= idle;
                answer(form);
            };
            Application.Idle += idle;
        }

        /// <summary>
        /// Closes the next message box, handing its text to seen.
        /// </summary>
        public static void CloseMessage(Action<string> seen)
        {
            Answer<Form>(box =>
            {
                seen((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Close();
            }, "MessageBoxForm");
        }

        /// <summary>
        /// The first control named name on form, of type C.
        /// </summary>
        public static C Get<C>(Form form, string name) where C : Control
        {
            return (C)form.Controls.Find(name, true).Single();
        }
    }
}
