/*
 * Lists the entries of a zip archive: the constructor reads every entry through ZipInputStream
 * into a list once, and later calls only read that list.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace FolderCryptLib
{
    public sealed class ArchiveViewer
    {
        List<ZipEntry> entries;
        string archivePath;      //path to archive
        
        public ArchiveViewer(string zippathname)
        {
            archivePath = zippathname;
            entries = new List<ZipEntry>();
            // The archive is read here, so a missing or unreadable file throws from the
            // constructor.
            PopulateEntries();
        }

        public ZipEntry[] GetArchiveEntries()
        {
            // ToArray gives a new array, so callers cannot change the held list.
            return entries.ToArray();
        }

        public int Count
        {
            get { return entries.Count; }
        }

        private void PopulateEntries()
        {
            using (ZipInputStream zip = new ZipInputStream(File.OpenRead(archivePath)))
            {
                ZipEntry item;
                while ((item = zip.GetNextEntry()) != null)
                {
                    entries.Add(item);
                }
            }
        }
    }
}
