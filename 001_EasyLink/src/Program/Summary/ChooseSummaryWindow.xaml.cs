/*
 * Shows the files of a template directory in a list and lets the user either pick one (CHOOSE
 * mode) or manage them (EDIT mode: open, delete, rename, copy, create from another). ShowMe builds
 * a CHOOSE-mode window and calls ShowMeL, which gets the template and default directories, fills
 * the list, shows the window modally and, once it closes, returns the button that closed it
 * together with chosenFileName. The button handlers communicate with ShowMeL only through
 * pressedButton and chosenFileName, which they set before calling Close. After OK, chosenFileName
 * is a full path inside sDir; after NEW it is the name exactly as typed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;

using EasyLink.Extra;
using EasyLink.Information;

using Measurements;
using Excel = Microsoft.Office.Interop.Excel;
using MessageBox = EasyLink.Extra.MessageBox;

namespace EasyLink.Program.Summary
{
    public partial class ChooseSummaryWindow : Window
    {
      

        //===============================================
        private Window myP = null;
        /// <summary>
        /// Shared result slot: GetChosenFileFullPath puts the bare list entry here, OK then
        /// replaces it with the full path, and NEW puts the typed name; ShowMeL copies whatever is
        /// left after ShowDialog returns.
        /// </summary>
        private string chosenFileName = "";
        /// <summary>
        /// Static, so one value is shared by every window of this class; ShowMeL resets it to
        /// CANCEL before each ShowDialog, so a window closed without any handler setting it reports
        /// CANCEL.
        /// </summary>
        private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;
        public enum RESULTBUTTON { OK, CANCEL, EDIT, COPY, ERASE, NEW }
        public enum MODE { CHOOSE, EDIT }
        /// <summary>
        /// sDir is the directory that is listed and in which every delete, rename and copy happens;
        /// dDir only supplies default.xls when sDir has no files. Both are filled in ShowMeL.
        /// </summary>
        private string sDir = "";
        private string dDir = "";
        private MODE myMode = MODE.CHOOSE;
        //===============================================

        public ChooseSummaryWindow(Window newmyP, MODE newMode = MODE.CHOOSE )
        {
            myP = newmyP;        
            InitializeComponent();
            myMode = newMode;
            // CHOOSE keeps only OK and the first Cancel button visible, while EDIT hides those two
            // and keeps the file management buttons, so the mode decides which handlers the user
            // can reach.
            if (myMode == MODE.CHOOSE)
            {
                ChooseEditButton.Visibility = Visibility.Hidden;
                ChooseDeleteButton.Visibility = Visibility.Hidden;
                ChooseRenameButton.Visibility = Visibility.Hidden;
                ChooseCopyButton.Visibility = Visibility.Hidden;
                ChooseCreateNewButton.Visibility = Visibility.Hidden;
                ChooseReportCancelButton2.Visibility = Visibility.Hidden;
                ChooseReportListBox.Height = 100;
            }            
            if (myMode == MODE.EDIT)
            {
                ChooseReportCancelButton.Visibility = Visibility.Hidden;
                ChooseReportOKButton.Visibility = Visibility.Hidden;
                ChooseReportListBox.Height = 150;
            }
            ChooseReportListBox.Width = 350;
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
            // Runs a measure, arrange and layout pass in the constructor so the layout is computed
            // once before the window is shown.
            this.Measure(this.DesiredSize);
            this.Arrange(new Rect(new Point(0, 0), this.DesiredSize));
            this.UpdateLayout();
        }

        //==========

        public void SetPosition()
        {
            // Called from Window_Loaded, so the window is centred on myP only once it has been
            // loaded.
            Information.Default.SetPositionCenter(this, myP, true);
        }

    public RESULTBUTTON ShowMeL(out string myChosenFileName, Measurements.Common.DCF_ApplicationID did = Measurements.Common.DCF_ApplicationID.AppId_None )
    {
        chosenFileName = "";
        myChosenFileName = "";
        try
        {
            // If this call, ReloadListbox or ShowDialog throws, the catch below returns CANCEL
            // with an empty file name.
            Information.Default.GetTemplateDirectories(did,out sDir,out dDir);
            ReloadListbox();
            pressedButton = RESULTBUTTON.CANCEL;
            // Blocks until a handler calls Close or the user closes the window.
            ShowDialog();
            myChosenFileName = chosenFileName;
            return pressedButton;
        }
        catch
        {
            myChosenFileName = "";
            return RESULTBUTTON.CANCEL;
        }
    }

    public static RESULTBUTTON ShowMe(Window parentWindow, out string myChosenFileName, Measurements.Common.DCF_ApplicationID did = Measurements.Common.DCF_ApplicationID.AppId_None )
    {
        ChooseSummaryWindow ChooseWindow = new ChooseSummaryWindow(parentWindow, MODE.CHOOSE );
        return ChooseWindow.ShowMeL(out myChosenFileName, did );
    }

    /// <summary>
    /// Reads the selected entry, stores that bare name in chosenFileName as a side effect, and
    /// returns it joined to sDir, or "" when nothing is selected. Example: sDir "T", entry "a.xls"
    /// gives "T\a.xls" on Windows.
    /// </summary>
    string GetChosenFileFullPath()
    {
        string fName;
        //get file name from listbox
        chosenFileName = (string)ChooseReportListBox.SelectedItem;
        if (chosenFileName == null)
            return "";

        //construct full path name
        fName = sDir + System.IO.Path.DirectorySeparatorChar.ToString() + System.IO.Path.GetFileName(chosenFileName);
        return fName;
    }

    /// <summary>
    /// On an empty or missing sDir this only shows a message and returns, leaving the list as it
    /// was.
    /// </summary>
    void ReloadListbox()
    {
        // get directory from inside Easylink settings and load list box with each file name
        if (sDir == null)
            sDir = "";
        if (sDir.Equals(""))
        {
            MessageBox.ShowMe(strings.TemplateReportDirectoryEmpty );
            return;
        }
        if (Directory.Exists(sDir) == false)
        {
            MessageBox.ShowMe(strings.TemplateReportDirectoryMissing + "'" + sDir + "'");
            return;
        }
        //load default on first time
        if (Directory.GetFiles(sDir).Count() < 1)
        {
            //give DEFAULT template first time creating adir
            string fromDefault = dDir + System.IO.Path.DirectorySeparatorChar.ToString() + @"default.xls";
            string toDefault = sDir + System.IO.Path.DirectorySeparatorChar.ToString() + @"default.xls";
            try
            {
                if (File.Exists(fromDefault))
                {
                    File.Copy(fromDefault, toDefault);
                }
            }
            catch
            {
            }
        }

        // The list holds bare file names only; paths are rebuilt from sDir whenever a file is
        // used.
        ChooseReportListBox.Items.Clear();
        foreach (var item in Directory.GetFiles(sDir))
        {
            ChooseReportListBox.Items.Add( Path.GetFileName(item));
        }
        // Preselects the first file so OK, Edit and double-click work without the user clicking an
        // entry first.
        ChooseReportListBox.SelectedIndex = 0;

    }
        //======================

        private void ChooseReportCancelButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = RESULTBUTTON.CANCEL;
            this.Close();
        }

        /// <summary>
        /// The typed name is handed back unchanged and is not joined to sDir or checked against
        /// existing files; an empty name keeps the window open.
        /// </summary>
        void ChooseReportNewButton_Click(object sender, RoutedEventArgs e)      
        {
            MessageBox messageBox = new MessageBox(this);
            if (messageBox.ShowMeL(strings.NewTemplateName, "", "", EasyLink.Extra.MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.OK)
            {
                chosenFileName = messageBox.getInputLine();
                if (chosenFileName.Equals("") == false)
                {
                    pressedButton = RESULTBUTTON.NEW;
                    this.Close();
                }
                else
                {
                    EasyLink.Extra.MessageBox.ShowMe(strings.MustGiveNewName, strings.Error);
                }
            }
        }

        /// <summary>
        /// Replaces the bare name that GetChosenFileFullPath stored with the full path before
        /// closing with OK.
        /// </summary>
        void ChooseReportOKButton_Click(object sender, RoutedEventArgs e)
        {
            //read results
            string fName = GetChosenFileFullPath();
            if (fName != null)
            {
                if (fName.Equals("") == false)
                {
                    chosenFileName = fName;
                    pressedButton = RESULTBUTTON.OK;
                    this.Close();
                    return;
                }
            }
            EasyLink.Extra.MessageBox.ShowMe(strings.MustSelectItemInList, "");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
            SetPosition();
        }

        /// <summary>
        /// Double-click does the same as OK in CHOOSE mode and as Edit in EDIT mode; the null event
        /// args are never read by either handler.
        /// </summary>
        private void ChooseReportListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myMode == MODE.CHOOSE)
            {
                ChooseReportOKButton_Click(sender, null);
            }
            if (myMode == MODE.EDIT)
            {
                ChooseEditButton_Click(sender, null);
            }
        }

        /// <summary>
        /// Opens the selected file with the program Windows associates with it and leaves this
        /// window open, only recording EDIT as the current result.
        /// </summary>
        private void ChooseEditButton_Click(object sender, RoutedEventArgs e)
        {
            chosenFileName = GetChosenFileFullPath();
            if (File.Exists(chosenFileName))
            {
                System.Diagnostics.Process.Start(chosenFileName);
            }
            pressedButton = RESULTBUTTON.EDIT;
        }

        /// <summary>
        /// After confirmation, deletes the selected file and reloads the list; if the delete
        /// throws, the error is swallowed and the list is not reloaded.
        /// </summary>
        private void ChooseDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            string eMsg = strings.EraseThisDisplayUnitFile1 + " " + (string)ChooseReportListBox.SelectedItem + " " + strings.EraseThisDisplayUnitFile2;
            if (MessageBox.ShowMe(eMsg, "", null, MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.OK)
            {
                //read results
                string fName = GetChosenFileFullPath();
                //erase specified completely, error is not reported
                if (File.Exists(fName))
                {
                    try
                    {
                        File.Delete(fName);
                        // If this removed the last file, the reload copies default.xls into the
                        // directory again.
                        ReloadListbox();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Path.GetFileName drops any directory part of the typed name, so the target stays in
        /// sDir; for example, "x\b.xls" becomes "b.xls". Having no selection, or keeping the same
        /// name, shows a message instead of moving.
        /// </summary>
        private void ChooseRenameButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox messageBox = new MessageBox(this);
            if (messageBox.ShowMeL(strings.NewFileName, strings.Rename, "", EasyLink.Extra.MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.OK)
            {
                string newName = System.IO.Path.GetFileName(messageBox.getInputLine());
                if (newName.Equals("") == false)
                {
                    //read results
                    string oldFileName = GetChosenFileFullPath();
                    string newFileName = sDir + System.IO.Path.DirectorySeparatorChar.ToString() + newName;
                    if (!oldFileName.Equals("") && !newFileName.Equals("") && !oldFileName.Equals(newFileName))
                    {
                        try
                        {
                            // File.Move throws when the target already exists; that and any other
                            // failure are swallowed, leaving the list unchanged.
                            File.Move(oldFileName, newFileName);
                            ReloadListbox();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        EasyLink.Extra.MessageBox.ShowMe(strings.MustGiveValidFileName, "", null, MessageBox.TYPE.OK);
                    }
                }
                else
                {
                    EasyLink.Extra.MessageBox.ShowMe(strings.MustGiveValidFileName, "", null, MessageBox.TYPE.OK);
                }
            }
        }

        /// <summary>
        /// Copies the selected file under a typed name in sDir, overwriting an existing file of
        /// that name; copy errors are swallowed.
        /// </summary>
        private void ChooseCopyButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox messageBox = new MessageBox(this);
            if (messageBox.ShowMeL(strings.NewFileName, strings.Rename, "", EasyLink.Extra.MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.OK)
            {
                string newName = System.IO.Path.GetFileName(messageBox.getInputLine());
                if (newName.Equals("") == false)
                {
                    //read results
                    string oldFileName = GetChosenFileFullPath();
                    string newFileName = sDir + System.IO.Path.DirectorySeparatorChar.ToString() + newName;
                    if (!oldFileName.Equals("") && !newFileName.Equals(""))
                    {
                        try
                        {
                            File.Copy(oldFileName, newFileName, true);
                            ReloadListbox();
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        EasyLink.Extra.MessageBox.ShowMe(strings.MustGiveValidFileName, "", null, MessageBox.TYPE.OK);
                    }
                }
                else
                {
                    EasyLink.Extra.MessageBox.ShowMe(strings.MustGiveValidFileName, "", null, MessageBox.TYPE.OK);
                }
            }
        }

        /// <summary>
        /// Creates a new template by copying the selected one; with no selection or the same name
        /// nothing happens and no message is shown.
        /// </summary>
        private void ChooseCreateNewButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox messageBox = new MessageBox(this);
            if (messageBox.ShowMeL(strings.NewFileName, strings.NewFileName, "", EasyLink.Extra.MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.OK)
            {
                string newName = System.IO.Path.GetFileName(messageBox.getInputLine());
                if (newName.Equals("") == false)
                {
                    //read results
                    string oldFileName = GetChosenFileFullPath();
                    string newFileName = sDir + System.IO.Path.DirectorySeparatorChar.ToString() + newName;
                    if (!oldFileName.Equals("") && !newFileName.Equals("") && !oldFileName.Equals(newFileName))
                    {
                        try
                        {
                            File.Copy(oldFileName, newFileName, true);
                            ReloadListbox();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
