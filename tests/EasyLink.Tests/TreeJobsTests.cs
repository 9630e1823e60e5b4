/*
 * Tests for FileSort and TreeLevelInformation. FileSort lists a unit folder newest first and flags
 * files that already have a copy under an archive folder's Backup subfolder. TreeLevelInformation
 * saves a folder's icon, tag, text and expanded state to an info file and reads them back. Each
 * test gets its own temp folder, deleted with its contents in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using EasyLink.Extra;
using Xunit;

namespace EasyLink.Tests
{
    /// <summary>
    /// The tree jobs' paths that run without WPF: listing a folder (FileSort) and each folder's
    /// info file (TreeLevelInformation).
    /// </summary>
    public class TreeJobsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "TreeJobsTests_" + Guid.NewGuid().ToString("N"));

        public TreeJobsTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileSort_ListsNewestFirst_AndMarksFilesAlreadyInTheArchive()
        {
            string unit = Path.Combine(dir, "unit");
            string archive = Path.Combine(dir, "archive", "Backup");
            Directory.CreateDirectory(unit);
            Directory.CreateDirectory(archive);
            File.WriteAllText(Path.Combine(unit, "old.xml"), "a");
            // More than a second between the two writes makes the modification times differ even
            // where only whole seconds are stored; otherwise the newest-first order could tie.
            Thread.Sleep(1100);
            File.WriteAllText(Path.Combine(unit, "new.xml"), "b");
            // Only old.xml gets a copy under Backup, so it alone should be marked as existing.
            File.WriteAllText(Path.Combine(archive, "old.xml"), "a");

            FileSort sort = new FileSort();
            sort.ReadDirectory(unit);
            // The archive root is passed, not the Backup folder; the test expects the lookup to
            // reach the Backup subfolder.
            sort.checkDirectory(Path.Combine(dir, "archive"));

            FileSort.FileItem[] items = sort.Sorted.ToArray();
            Assert.Equal(new[] { "new.xml", "old.xml" }, items.Select(f => f.FileName));
            Assert.False(items[0].Exists);
            Assert.True(items[1].Exists);
        }

        [Fact]
        public void TreeLevelInformation_SavedInfoFileReadsBack()
        {
            TreeLevelInformation saved = new TreeLevelInformation(dir);
            saved.IconImageFileName = "icon.png";
            saved.TagImageFileName = "tag.png";
            saved.InfoText = "pump 3";
            saved.IsExpanded = true;
            // Save and read below use the same folder and the same empty argument, so the round
            // trip goes through the file named by UniqueFileName.
            Assert.True(saved.SaveInfoFile(""));
            Assert.True(File.Exists(Path.Combine(dir, TreeLevelInformation.UniqueFileName)));

            // A fresh object over the same folder, so the values can only come from the saved
            // file.
            TreeLevelInformation read = new TreeLevelInformation(dir);
            Assert.True(read.ReadInfoFile(""));
            Assert.Equal("icon.png", read.IconImageFileName);
            Assert.Equal("tag.png", read.TagImageFileName);
            Assert.Equal("pump 3", read.InfoText);
            Assert.True(read.IsExpanded);
        }

        [Fact]
        public void TreeLevelInformation_FolderWithoutInfoFile_ReadsNothing()
        {
            TreeLevelInformation read = new TreeLevelInformation(dir);
            Assert.False(read.ReadInfoFile(""));
            // A failed read leaves IsExpanded at false.
            Assert.False(read.IsExpanded);
        }
    }
}
