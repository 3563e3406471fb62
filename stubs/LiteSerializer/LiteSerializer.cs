// Stand-in for the LiteSerializer library (not served by any registry): options kept in the
// current user's registry under Software\<key>, only the members that FolderCryptLib calls.
using System;
using Microsoft.Win32;

namespace LiteSerializer
{
    /// <summary>
    /// Where an option lives, its type and its value when none is stored.
    /// </summary>
    public sealed class RegistrySpecs
    {
        public RegistrySpecs(Type type, string key, string name, object defaultValue)
        {
            Type = type;
            Key = key;
            Name = name;
            Default = defaultValue;
        }

        internal Type Type { get; private set; }
        internal string Key { get; private set; }
        internal string Name { get; private set; }
        internal object Default { get; private set; }
    }

    public sealed class RegistryOption
    {
        private readonly RegistrySpecs specs;

        public RegistryOption(RegistrySpecs specs)
        {
            this.specs = specs;
        }

        /// <summary>
        /// The stored value as the option's type, or the default when none is stored.
        /// </summary>
        public object RegistryValue
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + specs.Key))
                {
                    object value = key == null ? null : key.GetValue(specs.Name);
                    return value == null ? specs.Default : Convert.ChangeType(value, specs.Type);
                }
            }
            set
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + specs.Key))
                {
                    key.SetValue(specs.Name, value);
                }
            }
        }
    }

    public abstract class RegistryOptionsBase
    {
        protected readonly string appKey;
        private readonly RegistryOption serialNumber;
        private readonly RegistryOption serialNumberName;
        private readonly RegistryOption windowLocation;

        protected RegistryOptionsBase(string key)
        {
            appKey = key;
            serialNumber = new RegistryOption(new RegistrySpecs(typeof(string), key, "SerialNumber", "nonreg"));
            serialNumberName = new RegistryOption(new RegistrySpecs(typeof(string), key, "SerialNumberName", ""));
            windowLocation = new RegistryOption(new RegistrySpecs(typeof(string), key, "WindowLocation", ""));
        }

        public string SerialNumber
        {
            get { return (string)serialNumber.RegistryValue; }
        }

        public string SerialNumberName
        {
            get { return (string)serialNumberName.RegistryValue; }
        }

        public string WindowLocation
        {
            get { return (string)windowLocation.RegistryValue; }
        }

        /// <summary>
        /// A stored flag as a bool: a number is true when not zero, a string such as "True" is
        /// parsed.
        /// </summary>
        protected static bool FromInt(object value)
        {
            return Convert.ToBoolean(value);
        }
    }
}
