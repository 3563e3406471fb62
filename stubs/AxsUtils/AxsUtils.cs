// Stand-in for the AxsUtils utility library (not served by any registry): only the members that
// FolderCryptLib and LiteActivate call.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace AxsUtils
{
    [Serializable]
    public class AxsException : Exception
    {
        public AxsException(string message) : base(message) { }
    }

    public sealed class FileManager
    {
        private static readonly FileManager instance = new FileManager();

        private FileManager() { }

        public static FileManager Reference
        {
            get { return instance; }
        }

        /// <summary>
        /// Copies the folder, with its subfolders, into destination as destination\name.
        /// </summary>
        public void CopyFolder(string source, string destination, bool overwrite)
        {
            DirectoryInfo src = new DirectoryInfo(source);
            string target = Path.Combine(destination, src.Name);
            Directory.CreateDirectory(target);
            foreach (FileInfo file in src.GetFiles())
            {
                file.CopyTo(Path.Combine(target, file.Name), overwrite);
            }
            foreach (DirectoryInfo dir in src.GetDirectories())
            {
                CopyFolder(dir.FullName, target, overwrite);
            }
        }

        public static bool IsReadOnly(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        public void SetReadOnly(string path, bool readOnly)
        {
            FileAttributes attributes = File.GetAttributes(path);
            File.SetAttributes(path, readOnly ? attributes | FileAttributes.ReadOnly : attributes & ~FileAttributes.ReadOnly);
        }

        public void SaveFile(string path, string text)
        {
            SaveFile(path, text, false);
        }

        public void SaveFile(string path, string text, bool append)
        {
            using (StreamWriter sw = new StreamWriter(path, append))
            {
                sw.Write(text);
            }
        }
    }

    /// <summary>
    /// A file with a metadata string appended to its end: the file's bytes, the UTF-8 metadata,
    /// its length as four bytes and a closing marker.
    /// </summary>
    public sealed class MetaBinary
    {
        private static readonly byte[] MARKER = Encoding.ASCII.GetBytes("AXSMETA1");
        private readonly string path;

        public MetaBinary(string path)
        {
            if (!File.Exists(path))
            {
                throw new AxsException(path + " does not exist.");
            }
            this.path = path;
        }

        /// <summary>
        /// The metadata string, or null when the file holds none.
        /// </summary>
        public string Metadata
        {
            get
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    long length = MetadataLength(fs);
                    if (length < 0)
                    {
                        return null;
                    }
                    byte[] meta = new byte[length];
                    fs.Seek(-(MARKER.Length + 4 + length), SeekOrigin.End);
                    fs.Read(meta, 0, meta.Length);
                    return Encoding.UTF8.GetString(meta);
                }
            }
        }

        public void AddMetaBinary(string metadata)
        {
            byte[] meta = Encoding.UTF8.GetBytes(metadata);
            using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                fs.Write(meta, 0, meta.Length);
                fs.Write(BitConverter.GetBytes(meta.Length), 0, 4);
                fs.Write(MARKER, 0, MARKER.Length);
            }
        }

        /// <summary>
        /// Writes the file's bytes without the metadata to dir\name.ext and returns that path.
        /// </summary>
        public string RestoreOriginal(string dir, string ext)
        {
            string restored = Path.Combine(dir, Path.GetFileName(path) + "." + ext);
            using (FileStream fs = File.OpenRead(path))
            using (FileStream output = File.Create(restored))
            {
                long length = MetadataLength(fs);
                long dataLength = fs.Length - (length < 0 ? 0 : MARKER.Length + 4 + length);
                fs.Seek(0, SeekOrigin.Begin);
                byte[] buffer = new byte[16384];
                while (dataLength > 0)
                {
                    int read = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, dataLength));
                    output.Write(buffer, 0, read);
                    dataLength -= read;
                }
            }
            return restored;
        }

        private static long MetadataLength(FileStream fs)
        {
            if (fs.Length < MARKER.Length + 4)
            {
                return -1;
            }
            byte[] tail = new byte[MARKER.Length + 4];
            fs.Seek(-tail.Length, SeekOrigin.End);
            fs.Read(tail, 0, tail.Length);
            for (int i = 0; i < MARKER.Length; i++)
            {
                if (tail[4 + i] != MARKER[i])
                {
                    return -1;
                }
            }
            int length = BitConverter.ToInt32(tail, 0);
            return length < 0 || length > fs.Length - tail.Length ? -1 : length;
        }
    }
}

namespace AxsUtils.Win32
{
    /// <summary>
    /// Callers that import AxsUtils.Win32 reach DiskManagement as Win32.DiskManagement.
    /// </summary>
    public static class Win32
    {
        public static class DiskManagement
        {
            /// <summary>
            /// Free bytes on a drive given as a letter and a colon, such as "C:".
            /// </summary>
            public static ulong GetDiskSpace(string drive)
            {
                if (drive == null || !Regex.IsMatch(drive, "^[A-Za-z]:$"))
                {
                    throw new ArgumentException("Not a drive: " + drive);
                }
                return (ulong)new DriveInfo(drive).AvailableFreeSpace;
            }
        }
    }

    public static class OS
    {
        public static string OperatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }
}
