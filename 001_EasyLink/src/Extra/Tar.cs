using System;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;

namespace EasyLink.Extra
{
    /// <summary>
    /// Packs files into a tar archive, gzip-compressed when asked. Each file is stored under its
    /// own name, without its folder.
    /// </summary>
    public static class Tar
    {
        public enum TarCompression { None, GZip }

        public class Options
        {
            public TarCompression Compression;
            /// <summary>True stores the time of packing instead of each file's last write time.</summary>
            public bool DoNotSetTime;
            /// <summary>Links are packed as the files they point at either way.</summary>
            public bool FollowSymLinks;
        }

        public static void CreateArchive(string target, string[] files, Options options)
        {
            using (Stream file = File.Create(target))
            using (Stream output = options.Compression == TarCompression.GZip ? new GZipOutputStream(file) : file)
            using (TarArchive archive = TarArchive.CreateOutputTarArchive(output))
            {
                foreach (string path in files)
                {
                    TarEntry entry = TarEntry.CreateEntryFromFile(path);
                    entry.Name = Path.GetFileName(path);
                    if (options.DoNotSetTime) entry.ModTime = DateTime.Now;
                    archive.WriteEntry(entry, false);
                }
            }
        }
    }
}
