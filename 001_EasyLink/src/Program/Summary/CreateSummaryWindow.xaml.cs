/*
 * Shows a dialog that lists measurement applications by display name and, depending on the mode
 * given at construction, creates, imports, edits, locks or unlocks an Excel summary template for
 * the chosen application. The constructor fills the list box from ListChoice and hides every
 * action button except the one for that mode, and a double-click on the list runs the same handler
 * as that button. Each handler maps the selected display name back to a DCF_ApplicationID through
 * ListChoice, and create and import then ask Default.GetTemplateDirectories for two directories:
 * srcDir receives the user's templates and dstDir holds default.xls. Create copies default.xls
 * under a new name and opens it, import copies a picked file into srcDir, and edit, lock and
 * unlock pass the application id to an EditSummaryWindow. Exceptions in create and import are
 * written to the log file rather than shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using EasyLink.Extra;
using EasyLink.Information;
using Measurements.Common;
using System.Windows.Forms;
using EasyLink.Message;
using MessageBox = EasyLink.Extra.MessageBox;


namespace EasyLink.Program.Summary
{
    /// <summary>
    /// Interaktionslogik für CreateSummaryWindow.xaml
    /// </summary>
    public partial class CreateSummaryWindow : Window
    {
        // Type of summary
        public enum SUMMARYTYPE
        {
            // edit existing file
            EDIT = 0,
            // create a new file
            CREATE,
            // import an existing file
            IMPORT,
            // lock a Summary template
            LOCK,
            // unlock a Summary template
            UNLOCK
        };

        /// <summary>
        /// Mode fixed at construction; it decides which action button stays visible and which
        /// handler a double-click on the list runs.
        /// </summary>
        private SUMMARYTYPE myType = SUMMARYTYPE.EDIT;
        /// <summary>
        /// Parent window used only by SetPosition to centre this dialog; it may be null.
        /// </summary>
        Window myP = null;

        /// <summary>
        /// Pairs an application id with the text shown in the list box; that text is the only way a
        /// selection is mapped back to its id.
        /// </summary>
        private struct ListChoice_t
        {
            public DCF_ApplicationID did;
            public string name;

            public ListChoice_t(DCF_ApplicationID di, string n)
            {
                did = di;
                name = n;
            }

        };


        /// <summary>
        /// The list box shows these entries in this order. Lookups take the first entry whose name
        /// equals the selected text, so an entry whose name repeats an earlier one could never be
        /// chosen. The last two names are fixed strings, while the others come from the strings
        /// resources.
        /// </summary>
        readonly ListChoice_t[] ListChoice = new ListChoice_t[]
        {
            new ListChoice_t(DCF_ApplicationID.AppId_BTA, strings.BTA),
            new ListChoice_t(DCF_ApplicationID.AppId_ShaftCardan, strings.Cardan),
            new ListChoice_t(DCF_ApplicationID.AppId_FlangeFlatness, strings.FlangeFlatness),
            new ListChoice_t(DCF_ApplicationID.AppId_FlangeParallellity, strings.FlangeParallellity),
            new ListChoice_t(DCF_ApplicationID.AppId_Flatness, strings.Flatness),
            new ListChoice_t(DCF_ApplicationID.AppId_ShaftHorizontal_AX3, strings.HorizontalShaft),
            new ListChoice_t(DCF_ApplicationID.AppId_ShaftMachineTrain, strings.MachineTrain),
            new ListChoice_t(DCF_ApplicationID.AppId_Parallelity, strings.Parallellity),
            new ListChoice_t(DCF_ApplicationID.AppId_Plumbline, strings.Plumbline),
            new ListChoice_t(DCF_ApplicationID.AppId_SpindleDirection, strings.Spindle),
            new ListChoice_t(DCF_ApplicationID.AppId_Squareness, strings.Squarness),
            new ListChoice_t(DCF_ApplicationID.AppId_Straightness, strings.Straightness),
            new ListChoice_t(DCF_ApplicationID.AppId_Roundness, strings.Roundness),
            new ListChoice_t(DCF_ApplicationID.AppId_Values, strings.Value),
            new ListChoice_t(DCF_ApplicationID.AppId_ShaftVertical, strings.Verticalshaft),
            new ListChoice_t(DCF_ApplicationID.AppId_Vibrometer, strings.Vibrometer),
            new ListChoice_t(DCF_ApplicationID.AppId_Paralens, "ParallelityB"),
            new ListChoice_t(DCF_ApplicationID.AppId_Paraprism, "ParallelityA")
        };

        /// <summary>
        /// Both parameters are optional, so a bare call gives EDIT mode with no parent window.
        /// </summary>
        public CreateSummaryWindow(System.Windows.Window newmyP = null, SUMMARYTYPE newType = SUMMARYTYPE.EDIT)
        {
            this.myP = newmyP;
            this.myType = newType;


            InitializeComponent();

            this.Background = new ImageBrush(Directories.GetBackgroundImage());

            foreach (ListChoice_t s in ListChoice)
            {
                this.myListBox.Items.Add(s.name);
            }

            // Each button is hidden unless its mode matches, so for any of the five defined modes
            // exactly one action button stays visible.
            if (myType != SUMMARYTYPE.LOCK) LockReportButton.Visibility = Visibility.Hidden;
            if (myType != SUMMARYTYPE.UNLOCK) UnLockReportButton.Visibility = Visibility.Hidden;
            if (myType != SUMMARYTYPE.EDIT) EditReportTemplateOKButton.Visibility = Visibility.Hidden;
            if (myType != SUMMARYTYPE.CREATE) CreateReportTemplateOKButton.Visibility = Visibility.Hidden;
            if (myType != SUMMARYTYPE.IMPORT) ImportReportTemplateOKButton.Visibility = Visibility.Hidden;

        }
        /// <summary>
        /// Set the windows left/top position to be center of the parent window
        /// </summary>
        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Background = new ImageBrush(Directories.GetBackgroundImage());

            SetPosition();

            InformationTitle.Content = strings.ChooseTemplateType;
        }

        private void CreateTemplateCancelButton_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CreateTemplateOKButton_Click(object sender, RoutedEventArgs e)
        {
            string selection = "";
            string srcDir = "";
            string dstDir = "";
            string fileName = "";
            string templateFile = "";

            DCF_ApplicationID did = DCF_ApplicationID.AppId_None;

            // Used as an input prompt: ShowMeL shows a message with an input line, and
            // getInputLine then returns the text the user typed.
            MessageBox d = new MessageBox(this);

            try
            {
                // With nothing selected, the user is told to pick a type and no file name is asked
                // for.
                if (myListBox.SelectedIndex < 0)
                {
                    MessageBox.ShowMe(strings.PleaseChooseTemplateType, "", null, MessageBox.TYPE.OK);
                    return;
                }

                if (d.ShowMeL(strings.EnterNewFileName, "", "", MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.CANCEL) return;

                fileName = d.getInputLine();

                selection = (string)myListBox.SelectedItem;

                foreach (ListChoice_t lc in ListChoice)
                {
                    if (lc.name.Equals(selection))
                    {
                        did = lc.did;
                        break;
                    }

                }

                // The id stays AppId_None when no entry matches, and the method then returns
                // without a message.
                if (did == DCF_ApplicationID.AppId_None) return;

                Default.GetTemplateDirectories(did, out srcDir, out dstDir);

                if (srcDir.Length < 1)
                {
                    MessageBox.ShowMe(strings.TemplateDirectoryNotFound, "", null, MessageBox.TYPE.OK);
                    return;
                }

                if (dstDir.Length < 1)
                {
                    MessageBox.ShowMe(strings.DefaultTemplateDirectoryNotFound, "", null, MessageBox.TYPE.OK);
                    return;
                }

                // Invalid characters are replaced with '_', and GetFileName drops any directory
                // part, so the new file always goes into srcDir.
                fileName = Directories.GetCleanFilename(fileName, '_');

                fileName = Path.GetFileName(fileName);

                if (fileName.Length < 1)
                {
                    MessageBox.ShowMe(strings.NotValidFileName, "", null, MessageBox.TYPE.OK);
                    return;
                }

                // Example: typing "pump.xls" gives srcDir followed by the separator and
                // "pump.xls".
                fileName = srcDir + Path.DirectorySeparatorChar + fileName;

                if (File.Exists(fileName))
                {
                    MessageBox.ShowMe(strings.FileNameExists, "", null, MessageBox.TYPE.OK);
                    return;
                }


                templateFile = dstDir + Path.DirectorySeparatorChar + "default.xls";

                // A name without an extension gets ".xls", so "pump" becomes "pump.xls", while
                // "pump.xlsx" keeps its own extension.
                if (!Path.HasExtension(fileName)) fileName += ".xls";

                // If default.xls is missing, nothing is copied and the window stays open with no
                // message.
                if (File.Exists(templateFile))
                {
                    // This copy does not overwrite, so an existing target throws, and the catch
                    // below logs it.
                    File.Copy(templateFile, fileName);

                    OpenTemplate(fileName);
                }


            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("CreateSummaryWindow:CreateTemplateOKButton_Click Excpetion thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }

        }

        /// <summary>
        /// Starts the file with the application associated with its type, then closes this dialog
        /// whether or not the start succeeded.
        /// </summary>
        private void OpenTemplate(string fileName)
        {
            try
            {
                System.Diagnostics.Process.Start(fileName);
            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("EditSummaryWindow:CreateTemplateOKButton_Click: Excpetion thrown trying to show the content of file '" + fileName + "'");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }

            Close();
        }

        /// <summary>
        /// Editing needs no file name here; ChooseTemplate hands the selected application to
        /// EditSummaryWindow.
        /// </summary>
        private void EditExistingTemplateOKButton_Click(object sender, RoutedEventArgs e)
        {
            ChooseTemplate(SUMMARYTYPE.EDIT);
        }

        /// <summary>
        /// Copies a user-picked file into the template directory of the selected application,
        /// asking for a new name while the name is empty or already taken.
        /// </summary>
        private void ImportReportTemplateOKButton_Click(object sender, RoutedEventArgs e)
        {
            bool redo = true;
            string selection = "";
            string srcDir = "";
            string dstDir = "";
            string dstFile = "";
            string fileName = "";

            DCF_ApplicationID did = DCF_ApplicationID.AppId_None;

            MessageBox d = new MessageBox(this);

            OpenFileDialog fd = null;

            try
            {
                if (myListBox.SelectedIndex < 0)
                {
                    MessageBox.ShowMe(strings.PleaseChooseTemplateType, "", null, MessageBox.TYPE.OK);
                    return;
                }

                // A Windows Forms dialog is used here; the filter shows .xls and .xlsx files first
                // and all files second.
                fd = new System.Windows.Forms.OpenFileDialog();
                fd.Filter = "Excel (*.xls/*xlsx)|*.xls;*.xlsx|"+strings.AllFiles+" (*.*)|*.*";
                fd.Title = strings.SelectAFile;

                if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                selection = (string)myListBox.SelectedItem;

                foreach (ListChoice_t lc in ListChoice)
                {
                    if (lc.name.Equals(selection))
                    {
                        did = lc.did;
                        break;
                    }

                }

                // As in create, an unmatched selection ends the import silently.
                if (did == DCF_ApplicationID.AppId_None) return;

                Default.GetTemplateDirectories(did, out srcDir, out dstDir);

                if (srcDir.Length < 1)
                {
                    MessageBox.ShowMe(strings.TemplateDirectoryNotFound, "", null, MessageBox.TYPE.OK);
                    return;
                }

                redo = true;

                // Only the picked file's name is kept, and the copy always goes to srcDir; dstDir
                // is not used by the import.
                fileName = Path.GetFileName(fd.FileName);

                fileName = Directories.GetCleanFilename(fileName, '_');

                // The loop repeats until the name is non-empty and no file of that name exists in
                // srcDir, or until the user cancels. After the user renames a clash, the new name
                // goes through the same checks again.
                while (redo)
                {

                    if (fileName.Length < 1)
                    {
                        if (d.ShowMeL(strings.NotValidFileName, "", fileName, MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.CANCEL)
                        {
                            return;
                        }

                        // A replacement name is cleaned the same way and checked again from the
                        // top of the loop, so an empty answer leads back to the NotValidFileName
                        // prompt.
                        fileName = Path.GetFileName(d.getInputLine());

                        fileName = Directories.GetCleanFilename(fileName, '_');

                        continue;
                    }

                    dstFile = srcDir + Path.DirectorySeparatorChar + fileName;


                    if (File.Exists(dstFile))
                    {

                        if (d.ShowMeL(strings.FileNameExists, "", fileName, MessageBox.TYPE.OKCANCEL) == MessageBox.RESULTBUTTON.CANCEL)
                        {
                            return;
                        }

                        // The text the user typed replaces the clashing name; pressing OK without
                        // changing it gives the same name, and the FileNameExists prompt appears
                        // again.
                        fileName = Path.GetFileName(d.getInputLine());

                        fileName = Directories.GetCleanFilename(fileName, '_');

                        continue;
                    }
                    else
                    {
                        redo = false;
                    }

                }

                // The loop only ends when no file named dstFile exists, so the overwrite flag on
                // the copy below does not replace an existing template.
                dstFile = srcDir + Path.DirectorySeparatorChar + fileName;

                File.Copy(fd.FileName, dstFile, true);

            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("CreateSummaryWindow:CreateTemplateOKButton_Click Excpetion thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }

        }

        private void LockReportButton_Click(object sender, RoutedEventArgs e)
        {
            ChooseTemplate(SUMMARYTYPE.LOCK);
        }

        private void UnLockReportButton_Click(object sender, RoutedEventArgs e)
        {
            ChooseTemplate(SUMMARYTYPE.UNLOCK);
        }

        /// <summary>
        /// The handlers ignore sender and arguments, so passing null is enough. Only the block for
        /// myType runs, because the mode is a single value.
        /// </summary>
        private void myListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (myType == SUMMARYTYPE.LOCK)
            {
                LockReportButton_Click(null, null);
            }
            if (myType == SUMMARYTYPE.UNLOCK)
            {
                UnLockReportButton_Click(null, null);
            }
            if (myType == SUMMARYTYPE.EDIT)
            {
                EditExistingTemplateOKButton_Click(null, null);
            }
            if (myType == SUMMARYTYPE.CREATE)
            {
                CreateTemplateOKButton_Click(null, null);
            }
            if (myType == SUMMARYTYPE.IMPORT)
            {
                ImportReportTemplateOKButton_Click(null, null);
            }
        }


        /// <summary>
        /// Opens EditSummaryWindow for the selected application in the given mode, or shows a
        /// message when nothing is selected.
        /// </summary>
        private void ChooseTemplate(SUMMARYTYPE type)
        {
            string selection = "";

            DCF_ApplicationID did = DCF_ApplicationID.AppId_None;

            if (myListBox.SelectedIndex < 0)
            {
                MessageBox.ShowMe(strings.PleaseChooseTemplateType, "", null, MessageBox.TYPE.OK);
            }
            else
            {

                selection = (string)myListBox.SelectedItem;

                foreach (ListChoice_t lc in ListChoice)
                {
                    if (lc.name.Equals(selection))
                    {
                        did = lc.did;
                        break;
                    }

                }

                if (did != DCF_ApplicationID.AppId_None)
                {
                    EditSummaryWindow ew = null;
                    // EDIT and LOCK map to the matching editor modes, and any other value opens
                    // the editor in UNLOCK mode. The editor is created without a parent window.
                    if (type == SUMMARYTYPE.EDIT) ew = new EditSummaryWindow(null, EditSummaryWindow.EDITSUMMARYTYPE.EDIT);
                    else if (type == SUMMARYTYPE.LOCK) ew = new EditSummaryWindow(null, EditSummaryWindow.EDITSUMMARYTYPE.LOCK);
                    else ew = new EditSummaryWindow(null, EditSummaryWindow.EDITSUMMARYTYPE.UNLOCK);

                    // AppId is set before Show, so the editor has the application when it opens.
                    ew.AppId = did;

                    ew.Show();
                    // This dialog closes once the editor is shown; if no entry matched the
                    // selection, it stays open and nothing happens.
                    Close();
                }

            }

        }
    }
}
