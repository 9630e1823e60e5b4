using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EasyLink.Extra
{
    /// <summary>
    /// Lists the files of one folder, newest first, and can mark those already copied into the
    /// archive.
    /// </summary>
    public class FileSort
    {
        public class FileItem
        {
            public string FilePath = "";
            public string FileName = "";
            public DateTime Creation;
            /// <summary>
            /// Set by checkDirectory: a file of the same name is already in the archive.
            /// </summary>
            public bool Exists = false;
        }

        private List<FileItem> myItems = new List<FileItem>();

        /// <summary>
        /// The files read, newest creation time first.
        /// </summary>
        public IEnumerable<FileItem> Sorted
        {
            get { return myItems.OrderByDescending(f => f.Creation); }
        }

        /// <summary>
        /// Reads the files (not the subfolders) of path; a missing folder throws.
        /// </summary>
        public void ReadDirectory(string path)
        {
            myItems.Clear();
            foreach (string f in Directory.GetFiles(path))
            {
                FileItem fi = new FileItem();
                fi.FilePath = f;
                fi.FileName = Path.GetFileName(f);
                fi.Creation = File.GetCreationTime(f);
                myItems.Add(fi);
            }
        }

        /// <summary>
        /// Marks every read file whose name is found anywhere under archivePath. A missing or
        /// empty archivePath marks nothing.
        /// </summary>
        public void checkDirectory(string archivePath)
        {
            if (string.IsNullOrEmpty(archivePath) || !Directory.Exists(archivePath)) return;

            HashSet<string> names = new HashSet<string>(
                Directory.GetFiles(archivePath, "*", SearchOption.AllDirectories).Select(f => Path.GetFileName(f)),
                StringComparer.OrdinalIgnoreCase);
            foreach (FileItem fi in myItems)
            {
                fi.Exists = names.Contains(fi.FileName);
            }
        }
    }
}
