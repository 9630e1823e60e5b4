/*
 * Imports an older database file, one record per line, into XML files under a folder that is then
 * shown in the main window's tree. Import lets the user pick the file in a dialog and hands it to
 * ImportThread on a new STA thread. CheckIfToImport instead looks for the file in fixed places
 * through CSDExist on its own STA thread and asks the user before calling ImportThread. The static
 * flag ThereCanOnlyBeOne, guarded by locker, is set while ImportThread runs, and Import refuses to
 * start while it is set. Both paths store the file's creation time under lastcsdchange, so the
 * startup check asks only once for each new file.
 */
using System;
using Measurements.Utilities.Xml;
using System.IO;
using System.Xml;
using System.Windows;
using Measurements;
using EasyLink.Message;
using EasyLink.Information;
using EasyLink.Extra;
using System.Windows.Forms;

namespace EasyLink.Program.Import.VBDB
{
    class ImportVBCSD2
    {
        /// <summary>
        /// Set to true at the start of ImportThread and cleared in its finally block; every read
        /// and write of it happens under locker.
        /// </summary>
        static bool ThereCanOnlyBeOne = false;
        private static readonly object locker = new object();
        /// <summary>
        /// Static so that the static ImportThread can reach the window; each new instance replaces
        /// it, so an instance must be constructed before any import runs.
        /// </summary>
        static MainWindow myMainWindow = null;

        public ImportVBCSD2(MainWindow newMainWindow)
        {
            myMainWindow = newMainWindow;
        }

        /// <summary>
        /// Tries candidate paths in order and returns true at the first that exists: the configured
        /// DbPath, then a fixed folder and file name under the 32-bit Program Files, under Program
        /// Files, under the Start menu Programs folder, and last the file at the root of the drive
        /// that holds the Programs folder. On false, csdp is left at that last candidate.
        /// </summary>
        public Boolean CSDExist(out string csdp)
        {
            csdp = Info.get("DbPath", "");

            if (File.Exists(csdp))
                return true;

            csdp = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + Path.DirectorySeparatorChar + "well" + Path.DirectorySeparatorChar + "ell.csd";

            if (File.Exists(csdp))
                return true;

            csdp = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + "well" + Path.DirectorySeparatorChar + "ell.csd";

            if (File.Exists(csdp))
                return true;

            csdp = Environment.GetFolderPath(Environment.SpecialFolder.Programs) + Path.DirectorySeparatorChar + "well" + Path.DirectorySeparatorChar + "ell.csd";

            if (File.Exists(csdp))
                return true;

            string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Programs));

            csdp = root + Path.DirectorySeparatorChar + "ell.csd";

            if (File.Exists(csdp))
                return true;

            return false;
        }

        /// <summary>
        /// Returns false only when an import is already running; otherwise it returns true, whether
        /// the user picks a file or cancels, and also after an exception has been logged.
        /// </summary>
        public bool Import()
        {
            bool Work = true;
            string csdp;
            OpenFileDialog myOpenFileDialog = new OpenFileDialog();

            // Reads the shared flag under the same lock that ImportThread uses to set and clear
            // it.
            lock (ImportVBCSD2.locker)
            {
                Work = ThereCanOnlyBeOne;
            }
            if (Work)
            {
                EasyLink.Extra.MessageBox.ShowMe(strings.ImportIsStillInProgress);
                return false;
            }
            try
            {
                Work = true;

                myOpenFileDialog.Filter = "csd (*.csd)|*.csd|"
                    + strings.AllFiles + " (*.*)|*.*";
                myOpenFileDialog.Title = strings.SelectAFile;
                csdp = "";
                // The return value is not used; the path left in csdp is tested below instead.
                this.CSDExist(out csdp);
                if (!File.Exists(csdp))
                {
                    // With no file found, the dialog opens at the drive root; GetFileName of a
                    // root path is empty, so no file name is filled in.
                    csdp = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Programs));
                }
                myOpenFileDialog.FileName = Path.GetFileName(csdp);
                myOpenFileDialog.InitialDirectory = Path.GetDirectoryName(csdp);

                if (myOpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    csdp = myOpenFileDialog.FileName;
                    // Stores the chosen file's creation time in the same form that
                    // CheckIfToImportThread compares against, so the startup check will not offer
                    // this file again.
                    DateTime lastcsdchange = File.GetCreationTime(csdp);
                    string foo = Info.get("lastcsdchange");
                    Info.set("lastcsdchange", XmlUtils.CreateDateTime(lastcsdchange, XmlUtils.DATETYPE.DATA), Info.TYPE.USER);
                    StartImportThread(csdp);
                }
            }
            catch (Exception ex)
            {


                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("ImportVBCSD:Import exception thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");

            }
            return Work;
        }
        /// <summary>
        /// The import runs on a separate single-threaded-apartment thread, so the caller returns at
        /// once; the thread is started and never joined.
        /// </summary>
        public void StartImportThread(string csdp)
        {
            System.Threading.Thread newt = new System.Threading.Thread(() => ImportThread(csdp));
            newt.SetApartmentState(System.Threading.ApartmentState.STA);
            newt.Start();
        }
        public void CheckIfToImport()
        {
            System.Threading.Thread newt = new System.Threading.Thread(() => CheckIfToImportThread());
            newt.SetApartmentState(System.Threading.ApartmentState.STA);
            newt.Start();
        }
        /// <summary>
        /// Runs on the thread from CheckIfToImport and waits two seconds before it looks for the
        /// file.
        /// </summary>
        public void CheckIfToImportThread()
        {
            System.Threading.Thread.Sleep(2000);

            string csdp;
            if (CSDExist(out csdp))
            {
                // Asked once for each change of the database file: the menu's import stores the
                // same creation time.
                string changed = XmlUtils.CreateDateTime(File.GetCreationTime(csdp), XmlUtils.DATETYPE.DATA);
                if (changed.Equals(Info.get("lastcsdchange"))) return;
                // The time is stored before the question is asked, so answering No also stops the
                // question until the file's creation time changes.
                Info.set("lastcsdchange", changed, Info.TYPE.USER);
                if (EasyLink.Extra.MessageBox.ShowMe(strings.FoundOlderDB, "", null, EasyLink.Extra.MessageBox.TYPE.YESNO) == EasyLink.Extra.MessageBox.RESULTBUTTON.YES)
                {
                    // Runs the import directly, because this is already a separate STA thread.
                    ImportThread(csdp);
                }

            }
        }
    /// <summary>
    /// Makes a target folder named after the file below the earlierdbdir node, counts the lines,
    /// then turns each line into an XML file and reports progress every tenth line. Exceptions are
    /// logged, and the finally block clears ThereCanOnlyBeOne on every exit, the early returns
    /// included.
    /// </summary>
    public static void ImportThread(string csdp)
        {
            try
            {
                bool ok;
                string line;
                string filename;
                string earlierdbdir = "";

                lock (ImportVBCSD2.locker)
                {
                    ThereCanOnlyBeOne = true;
                }
                earlierdbdir = EasyLink.Information.Info.get("earlierdbdir");
                // A null node means the directory could not be made; the import stops with two
                // critical messages.
                TreeLevel top = myMainWindow.CreateTopNode(earlierdbdir, Extra.TreeEasyLink.LEVELTYPE.DIRECTORY);
                if (top == null)
                {
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " EarlierDB", PRIO.CRITICAL);
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " dir '" + earlierdbdir + "'", PRIO.CRITICAL);
                    return;
                }
                string earlierdbdirb = top.LPath;

                // The folder takes the file's name without its extension: for example, a top path
                // X\Old and a file C:\in\data.csd give X\Old\data.
                string tempDir = earlierdbdirb + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(csdp);
                if (!Directory.Exists(tempDir))
                {
                    // Try to create the directory.
                    try
                    {
                        // If the folder cannot be created, the import stops with a critical
                        // message; the finally block still clears the flag.
                        DirectoryInfo di = Directory.CreateDirectory(tempDir);
                    }
                    catch
                    {
                        Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " " + tempDir, PRIO.CRITICAL);
                        return;
                    }
                }

                // The first pass only counts lines up to the first empty line or the end of the
                // file, to get the total for the progress messages; the file is then reopened so
                // the second pass starts at its first line.
                TextReader myfile = new StreamReader(csdp);
                int Count = 0;
                int CountMax = 0;
                line = myfile.ReadLine();
                // A null from ReadLine becomes an empty string so the loop ends at the end of the
                // file; an empty line in the file ends reading in the same way.
                while (line.Length > 0)
                {
                    CountMax++;
                    line = myfile.ReadLine();
                    if (line == null)
                        line = "";
                }
                myfile.Close();
                myfile = new StreamReader(csdp);
                line = myfile.ReadLine();
                while (line.Length > 0)
                {
                    HeadCSD myHead = new HeadCSD();
                    XmlDocument xdoc = new XmlDocument();
                    // A file is written only when Clean returns true, sets ok to true, and Read
                    // then fills xdoc.
                    if (myHead.Clean(line, tempDir, out ok))
                    {
                        if (ok)
                        {
                            if (myHead.Read(xdoc))
                            {
                                filename = "";
                                // The path is tPath, then a subfolder named after the trimmed
                                // OriginalProgram, then fileName; the subfolder is created if it
                                // is missing.
                                filename = myHead.tPath + Path.DirectorySeparatorChar + myHead.OriginalProgram.Trim() + Path.DirectorySeparatorChar + myHead.fileName;
                                string tempPath = Path.GetDirectoryName(filename);
                                if(!Directory.Exists(tempPath))
                                    Directory.CreateDirectory(tempPath);
                                xdoc.Save(filename);
                                xdoc.RemoveAll();
                                xdoc = null;
                            }
                        }
                    }
                    line = myfile.ReadLine();
                    if (line == null)
                        line = "";
                    // Count is still the number of lines handled before this one, so the messages
                    // show 0, 10, 20 and so on out of CountMax.
                    if ((Count % 10) == 0)
                    {
                        MainWindow.ShowMessageToUser(strings.ImportingFromOldDB + Count.ToString() + "/" + CountMax.ToString());
                    }
                    Count++;
                }
                myfile.Close();
                // Adds the new folder under the top node only after all lines have been written.
                myMainWindow.AddNode(tempDir, top);
                MainWindow.ShowMessageToUser(strings.ImportingFromOldDB + " " + strings.Done);

            }
            catch (Exception ex)
            {

                
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("ImportVBCSD:ImportThread exception thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                
            }
            finally
            {
                lock (ImportVBCSD2.locker)
                {
                    ThereCanOnlyBeOne = false;
                }
            }
        }
    }
}
