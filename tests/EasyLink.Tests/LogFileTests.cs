/*
 * Tests for the static LogFile class. They cover packing the log folder's text logs into a gzip
 * tar archive, writing extra-information lines only while that switch is on, and getting an empty
 * path when the folder is missing. Each test gets a fresh temp folder. Dispose puts back the log
 * folder, log file and switch value captured when the instance was built, so later tests in the
 * Settings collection see the state they expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using EasyLink.Message;
using Xunit;

namespace EasyLink.Tests
{
    // LogFile keeps its folder and switches in static state, so these tests run one at a time.
    [Collection("Settings")]
    public class LogFileTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test its own folder, so files left by another run can't
        /// appear in the archive listing.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "el_logs_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These are read when xUnit builds the instance, which it does once per test, before the
        /// test changes anything. Dispose can therefore restore exactly what this test found.
        /// </summary>
        readonly string savedDir = LogFile.CurrentLogDirectory;
        readonly string savedFile = LogFile.CurrentLogFile;

        public LogFileTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            LogFile.CurrentLogDirectory = savedDir;
            LogFile.CurrentLogFile = savedFile;
            LogFile.IncludeExtraInformation = false;
            // The recursive delete also removes the archive that the compress test writes into
            // this folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Opens the archive as gzip, then as tar, and returns the entry names sorted. The
        /// assertions then do not depend on the order in which files were packed.
        /// </summary>
        static List<string> Entries(string archive)
        {
            List<string> names = new List<string>();
            using (Stream s = new GZipInputStream(File.OpenRead(archive)))
            using (TarInputStream tar = new TarInputStream(s, null))
            {
                TarEntry e;
                while ((e = tar.GetNextEntry()) != null) names.Add(e.Name);
            }
            names.Sort();
            return names;
        }

        [Fact]
        public void CompressAllLogFilesPacksTheLogFilesOfTheLogFolder()
        {
            File.WriteAllText(Path.Combine(dir, "logfile_1.txt"), "first");
            File.WriteAllText(Path.Combine(dir, "logfile_2.txt"), "second");
            // This non-log file sits in the same folder and must not appear among the archive
            // entries.
            File.WriteAllText(Path.Combine(dir, "picture.png"), "not a log");
            LogFile.CurrentLogDirectory = dir;

            string archive = LogFile.CompressAllLogFiles();

            Assert.Equal(Path.Combine(dir, "log_file.tar.gz"), archive);
            Assert.Equal(new List<string> { "logfile_1.txt", "logfile_2.txt" }, Entries(archive));

            // A second call replaces the archive instead of failing on it.
            File.Delete(Path.Combine(dir, "logfile_2.txt"));
            // The first call's archive now sits in the folder, yet the listing holds only the
            // remaining log. So neither the old archive nor the deleted file is packed.
            Assert.Equal(new List<string> { "logfile_1.txt" }, Entries(LogFile.CompressAllLogFiles()));
        }

        // The Settings window's extra-log box switches IncludeExtraInformation.
        [Fact]
        public void ExtraInformationReachesTheLogOnlyWhenSwitchedOn()
        {
            string log = Path.Combine(dir, "logfile_x.txt");
            LogFile.CurrentLogFile = log;

            LogFile.IncludeExtraInformation = false;
            LogFile.PrintToLogFileExtraInfo("hidden");
            LogFile.IncludeExtraInformation = true;
            LogFile.PrintToLogFileExtraInfo("shown");
            // A byte array comes out one byte per line. The printable 'A' is written as itself and
            // 0x0D in its hex form, as the expected lines show.
            LogFile.PrintToLogFileExtraInfo(new byte[] { (byte)'A', 0x0D });

            // The "hidden" line written while the switch was off must be absent.
            Assert.Equal(new[] { "shown", "A", "0x0D" }, File.ReadAllLines(log));
        }

        [Fact]
        public void CompressAllLogFilesGivesEmptyPathWithoutALogFolder()
        {
            // This folder is never created. The call is expected to return the empty string rather
            // than throw.
            LogFile.CurrentLogDirectory = Path.Combine(dir, "missing");
            Assert.Equal("", LogFile.CompressAllLogFiles());
        }
    }
}
