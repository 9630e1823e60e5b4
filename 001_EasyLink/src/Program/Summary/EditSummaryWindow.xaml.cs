/*
 * Lists the spreadsheet templates in an application's base template directory and lets the user
 * open, delete, password-protect or unprotect the selected one. The mode passed to the constructor
 * decides which single OK button stays visible and which handler a double click on the list runs.
 * Every action joins the selected name to the base directory that
 * Information.Default.GetTemplateDirectories returns for AppId, so AppId must be set before the
 * window loads. Locking and unlocking open the workbook through ExcelParser, change the protection
 * of its sheets and cell A1 of the first sheet, then call closeExcel. Exceptions in these steps
 * are written to the log file rather than passed on.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.IO;

using EasyLink.Extra;
using EasyLink.Message;
using EasyLink.Information;

using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace EasyLink.Program.Summary
{
    public partial class EditSummaryWindow : Window
    {
       /// <summary>
       /// Selects which of the three actions the window offers; Window_Loaded and
       /// myListBox_MouseDoubleClick both branch on it.
       /// </summary>
       public enum EDITSUMMARYTYPE { EDIT, LOCK, UNLOCK };
       /// <summary>
       /// Owner window, used only to centre this window in SetPosition; it may be null.
       /// </summary>
       private Window myP = null;
       private EDITSUMMARYTYPE myType = EDITSUMMARYTYPE.EDIT;

       /// <summary>
       /// Identifies the application whose template directories are looked up; Window_Loaded and
       /// every action read it, so it must be assigned before the window is shown.
       /// </summary>
       private Measurements.Common.DCF_ApplicationID _AppId = default(Measurements.Common.DCF_ApplicationID);
       public Measurements.Common.DCF_ApplicationID AppId
       {
          get { return _AppId; }
          set { _AppId = value; }
       }

       /// <summary>
       /// Both parameters are optional, so a bare call gives EDIT mode with no owner.
       /// </summary>
       public EditSummaryWindow(Window newmyP = null, EDITSUMMARYTYPE newmyType = EDITSUMMARYTYPE.EDIT)
       {
          myP = newmyP;
          myType = newmyType;
          this.InitializeComponent();
       }

       public void SetPosition() { Information.Default.SetPositionCenter(this, myP, true); }

       private void Window_Loaded(object sender, RoutedEventArgs e)
       {
          string Base = "";
          string Template = "";

          this.Background = new ImageBrush(Directories.GetBackgroundImage());
          SetPosition();

          // Only Base is used here; Template is received but never read.
          Information.Default.GetTemplateDirectories(AppId, out Base, out Template);

          // Each line hides one button unless myType matches it, so exactly one of the three OK
          // buttons stays visible for any mode.
          if (myType != EDITSUMMARYTYPE.LOCK)   LockTemplateOKButton.Visibility = Visibility.Collapsed;
          if (myType != EDITSUMMARYTYPE.UNLOCK) UnLockTemplateOKButton.Visibility = Visibility.Collapsed;
          if (myType != EDITSUMMARYTYPE.EDIT)   EditTemplateOKButton.Visibility = Visibility.Collapsed;

          ReloadListBox(Base);

       }

       /// <summary>
       /// Fills the list with bare file names, without the directory. Any path whose lowercased
       /// text contains "default.xls" is skipped, so "Default.xlsx" and "mydefault.xls" are hidden
       /// too. Directory.GetFiles throws if templateDir is missing, and nothing here catches it.
       /// </summary>
       private void ReloadListBox(string templateDir)
       {
          // Clearing first stops repeated calls, such as the one after a delete, from adding the
          // same names twice.
          myListBox.Items.Clear();

          string[] sa = Directory.GetFiles(templateDir);
          foreach (string s in sa)
          {
             if (s.ToLower().Contains("default.xls")) continue;
             myListBox.Items.Add(Path.GetFileName(s));
          }

       }

       /// <summary>
       /// Cancel goes back to CreateSummaryWindow in its EDIT mode, with this window as owner, and
       /// then closes this one.
       /// </summary>
       private void CancelTemplateCancelButton_Click(object sender, RoutedEventArgs e)
       {
          Program.Summary.CreateSummaryWindow cssw = new Program.Summary.CreateSummaryWindow(this, Program.Summary.CreateSummaryWindow.SUMMARYTYPE.EDIT);
          cssw.Show();
          Close();
       }

       private void EraseTemplateButton_Click(object sender, RoutedEventArgs e)
       {
          string filename = "";
          string Base = "";
          string Template = "";
          string msg = "";

          // ReloadListBox adds only strings, so the cast holds. A null selection is turned into ""
          // so that one length check covers both the null and the empty case.
          filename = (string)myListBox.SelectedItem;
          if (filename == null) filename = "";

          if (filename.Length < 1)
          {
             Extra.MessageBox.ShowMe(strings.ChooseTemplate);
             return;
          }

          Information.Default.GetTemplateDirectories(AppId, out Base, out Template);

          // The deletion runs only after the user answers YES to a confirmation naming the file.
          msg = strings.EraseThisDisplayUnitFile1 + " '" + filename + "' " + strings.EraseThisDisplayUnitFile2;
          if (Extra.MessageBox.ShowMe(msg, "",null, Extra.MessageBox.TYPE.YESNO, Extra.MessageBox.IMAGE.NONE) == Extra.MessageBox.RESULTBUTTON.YES)
          {
             // The list holds only file names, so the full path is rebuilt from Base before
             // deleting.
             filename = Base + Path.DirectorySeparatorChar + filename;
             try
             {
                File.Delete(filename);
             }
             catch (Exception E)
             {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("EditSummaryWindow:EraseTemplateButton: Exception thrown trying to erase file '" + filename + "'");
                LogFile.PrintToLogFile(E.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");

             }
             // The list is reloaded whether or not the delete succeeded, so it shows the files now
             // on disk.
             ReloadListBox(Base);
          }

       }
       /// <summary>
       /// Opens the chosen template by passing its full path to Process.Start, which uses the
       /// program the shell associates with its extension. The window closes even when the start
       /// fails and the error has only been logged.
       /// </summary>
       private void EditTemplateButton_Click(object sender, RoutedEventArgs e)
       {

          string filename = "";
          string Base = "";
          string Template = "";

          filename = (string)myListBox.SelectedItem;
          if (filename == null) filename = "";

          if (filename.Length < 1)
          {
             Extra.MessageBox.ShowMe(strings.ChooseTemplate);
             return;
          }


          Information.Default.GetTemplateDirectories(AppId, out Base, out Template);
          filename = Base + Path.DirectorySeparatorChar + filename;
          try
          {
             System.Diagnostics.Process.Start(filename);
          }
          catch (Exception E)
          {
             LogFile.PrintToLogFile("----------------- ERROR -----------------");
             LogFile.PrintToLogFile("EditSummaryWindow:CreateTemplateOKButton_Click: Excpetion thrown trying to show the content of file '" + filename + "'");
             LogFile.PrintToLogFile(E.ToString());
             LogFile.PrintToLogFile("-----------------------------------------");
          }

          this.Close();

       }

       /// <summary>
       /// Works on the workbook in two passes. The first checks for protected sheets and, if there
       /// are any, asks for the old code and unprotects them. The second runs after two new codes
       /// have been entered: it writes both codes in encoded form to A1 of the first sheet and
       /// protects every sheet with the first code.
       /// </summary>
       private void LockTemplateButton_Click(object sender, RoutedEventArgs e)
       {
          bool OKLoaded = false;
          string msg;
          object misvalue = System.Reflection.Missing.Value;

          string filename = "";
          // Created up front but only shown after the first pass has succeeded.
          Extra.TwoLineInputWindow Win2l = new Extra.TwoLineInputWindow(this);
          filename = (string)myListBox.SelectedItem;
          string Password1 = "";
          string Password2 = "";

          string Base = "";
          string Template = "";

          if (filename == null) filename = "";

          if (filename.Length < 1)
          {
             Extra.MessageBox.ShowMe(strings.ChooseTemplate);
             return;
          }

          Information.Default.GetTemplateDirectories(AppId, out Base, out Template);
          filename = Base + Path.DirectorySeparatorChar + filename;

          try
          {
             Program.Summary.ExcelParser excelparser = null;
             try
             {
                bool isProtected = false;
                excelparser = new Program.Summary.ExcelParser(null);
                excelparser.openExcel(filename);
                // A single protected sheet is enough to treat the whole workbook as locked.
                foreach (Worksheet MyWorksheet in excelparser.xlWorkBook.Worksheets) if (MyWorksheet.ProtectContents) isProtected = true;
                if (isProtected)
                {
                   string oldpw = "";
                   Extra.MessageBox msgbox = new Extra.MessageBox(this);
                   msg = "";
                   msg += strings.TemplateAlreadyLockedGiveOldCode;
                   msg += "\r" + strings.EnterNewUnLockCode;
                   // If the user cancels here, OKLoaded stays false, so the method returns after
                   // the workbook is closed and nothing is changed.
                   if (msgbox.ShowMeL(msg, "", "", Extra.MessageBox.TYPE.OKCANCEL, Extra.MessageBox.IMAGE.NONE) == Extra.MessageBox.RESULTBUTTON.OK)
                   {
                      OKLoaded = true;
                      oldpw = msgbox.getInputLine();
                      // A null input counts as an empty code. A wrong code makes Unprotect throw;
                      // the catch below clears OKLoaded and tells the user the code is probably
                      // wrong.
                      foreach (Worksheet MyWorksheet in excelparser.xlWorkBook.Worksheets) if (MyWorksheet.ProtectContents) MyWorksheet.Unprotect(oldpw ?? "");
                   }

                }
                else OKLoaded = true;

             }
             catch (Exception E)
             {
                OKLoaded = false;
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("EditSummaryWindow:LockTemplateButton_Click1: Excpetion thrown");
                LogFile.PrintToLogFile(E.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                Extra.MessageBox.ShowMe(strings.LockCodeProbablyWrongCheckLog);
             }
             // Runs after both success and failure of the inner block, so the workbook is closed
             // either way; the outer catch handles a failure inside closeExcel.
             if (excelparser != null) excelparser.closeExcel();
             excelparser = null;
          }
          catch (Exception E)
          {
             OKLoaded = false;
             LogFile.PrintToLogFile("----------------- ERROR -----------------");
             LogFile.PrintToLogFile("EditSummaryWindow:LockTemplateButton_Click2: Excpetion thrown");
             LogFile.PrintToLogFile(E.ToString());
             LogFile.PrintToLogFile("-----------------------------------------");
          }
          if (!OKLoaded) return;


          // Both new codes are asked for in one dialog; Cancel ends the method with the workbook
          // unchanged.
          if (Win2l.ShowMeL("", strings.EnterNewUnlockCode1,
                               strings.EnterNewUnlockCode2,
                               strings.TemplateUnLockCode, "",
                               strings.ReportUnLockCode,"", Extra.TwoLineInputWindow.TYPE.OKCANCEL) == Extra.TwoLineInputWindow.RESULTBUTTON.CANCEL) return;

          Password1 = Win2l.getInputLine1();
          Password2 = Win2l.getInputLine2();

          // Each code needs at least four characters, counted as .NET chars and not as UTF-8
          // bytes.
          if ((Password1.Length < 4) || (Password2.Length < 4))
          {
             Extra.MessageBox.ShowMe(strings.EnterNewUnlockCode2);
             return;
          }
          
          try
          {
             Program.Summary.ExcelParser excelparser = null;
             try
             {
                excelparser = new Program.Summary.ExcelParser(null);
                excelparser.openExcel(filename);
                // A workbook without sheets gets nothing written and no message, yet the window
                // still closes at the end.
                if (excelparser.xlWorkBook.Worksheets.Count > 0)
                {
                   byte key;
                   string secretCode1 = "";
                   string secretCode2 = "";
                   byte[] Tmp1 = null;
                   byte[] Tmp2 = null;

                   excelparser.xlWorkSheet = (Worksheet)excelparser.xlWorkBook.Worksheets.get_Item(1);

                   excelparser.xlWorkSheet.Activate();
                   excelparser.range = excelparser.xlWorkSheet.Cells;

                   key = 0x41;
                   Tmp1 = Encoding.UTF8.GetBytes(Password1);
                   Tmp2 = Encoding.UTF8.GetBytes(Password2);

                   // Each UTF-8 byte of a code is XORed with 0x41 and appended as two upper-case
                   // hex digits. For example, byte 0x30 becomes 0x71 and is written "71", so a
                   // four-byte code gives eight characters. A1 then receives "#ID=" + code1 + "G"
                   // + code2. "G" is not a hex digit, so it marks where the first code ends.
                   foreach (byte b in Tmp1)
                   {
                      key = (byte)(b ^ 0x41);
                      secretCode1 += String.Format("{0:X2}", key);
                   }

                   foreach (byte b in Tmp2)
                   {
                      key = (byte)(b ^ 0x41);
                      secretCode2 += String.Format("{0:X2}", key);
                   }

                   (excelparser.xlWorkSheet.Cells[1, 1] as Range).Value2 = "#ID=" + secretCode1 + "G" + secretCode2;

                   // All sheets are protected with the first code only; Missing.Value leaves every
                   // other Protect option at its Excel default.
                   foreach (Worksheet MyWorksheet in excelparser.xlWorkBook.Worksheets) MyWorksheet.Protect(Password1, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue, misvalue);
                   // Shows both new codes back to the user in an OK-only dialog after the sheets
                   // are protected.
                   Extra.TwoLineInputWindow.ShowMe(this, "", "", "", strings.Template + " " + strings.UnProtectionCode, Password1, strings.Report + " " + strings.UnProtectionCode, Password2, Extra.TwoLineInputWindow.TYPE.OK);
                }

             }
             catch (Exception E)
             {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("EditSummaryWindow:LockTemplateButton_Click1: Excpetion thrown");
                LogFile.PrintToLogFile(E.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
             }
             if (excelparser != null) excelparser.closeExcel();
             excelparser = null;
          }
          catch (Exception E)
          {
             LogFile.PrintToLogFile("----------------- ERROR -----------------");
             LogFile.PrintToLogFile("EditSummaryWindow:LockTemplateButton_Click2: Excpetion thrown");
             LogFile.PrintToLogFile(E.ToString());
             LogFile.PrintToLogFile("-----------------------------------------");
          }


          // Closes whether or not the second pass succeeded.
          this.Close();
       }

       /// <summary>
       /// OKLoaded starts true and turns false only when the workbook is not locked or an exception
       /// occurs. Cancelling the code prompt therefore leaves it true, and the window closes
       /// without any change.
       /// </summary>
       private void UnLockTemplateButton_Click(object sender, RoutedEventArgs e)
       {
          bool OKLoaded = true;
          string msg;

          string filename = "";
          string Base = "";
          string Template = "";

          filename = (string)myListBox.SelectedItem;
          if (filename == null) filename = "";

          if (filename.Length < 1)
          {
             Extra.MessageBox.ShowMe(strings.ChooseTemplate);
             return;
          }

          Information.Default.GetTemplateDirectories(AppId, out Base, out Template);
          filename = Base + Path.DirectorySeparatorChar + filename;

          try
          {
             Program.Summary.ExcelParser excelparser = null;
             try
             {
                bool isProtected = false;
                excelparser = new Program.Summary.ExcelParser(null);
                excelparser.openExcel(filename);
                // As in LockTemplateButton_Click, one protected sheet marks the workbook as
                // locked.
                foreach (Worksheet MyWorksheet in excelparser.xlWorkBook.Worksheets) if (MyWorksheet.ProtectContents) isProtected = true;
                if (isProtected)
                {
                   string oldpw = "";
                   Extra.MessageBox msgbox = new Extra.MessageBox(this);
                   msg = "";
                   msg += strings.TemplateAlreadyLockedGiveOldCode;
                   msg += "\r" + strings.EnterNewUnlockCode2;
                   if (msgbox.ShowMeL(msg, "", "", Extra.MessageBox.TYPE.OKCANCEL, Extra.MessageBox.IMAGE.NONE) == Extra.MessageBox.RESULTBUTTON.OK)
                   {
                      oldpw = msgbox.getInputLine();
                      // Unprotects every protected sheet with the entered code, then blanks A1 of
                      // the first sheet, which removes the "#ID=" text written when locking.
                      foreach (Worksheet MyWorksheet in excelparser.xlWorkBook.Worksheets) if (MyWorksheet.ProtectContents) MyWorksheet.Unprotect(oldpw ?? "");
                      (((Worksheet)excelparser.xlWorkBook.Worksheets.get_Item(1)).Cells[1, 1] as Range).Value2 = "";
                   }
                }
                else
                {
                   // Unlocking a workbook that is not protected is refused, and the window stays
                   // open so that another template can be chosen.
                   Extra.MessageBox.ShowMe(strings.ThisTemplateIsNotLocked);
                   OKLoaded = false;
                }
             }
             catch (Exception E)
             {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("EditSummaryWindow:UnLockTemplateButton_Click1: Excpetion thrown");
                LogFile.PrintToLogFile(E.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                Extra.MessageBox.ShowMe(strings.LockCodeProbablyWrongCheckLog);
                OKLoaded = false;
             }
             if (excelparser != null) excelparser.closeExcel();
             excelparser = null;
          }
          catch (Exception E)
          {
             LogFile.PrintToLogFile("----------------- ERROR -----------------");
             LogFile.PrintToLogFile("EditSummaryWindow:UnLockTemplateButton_Click2: Excpetion thrown");
             LogFile.PrintToLogFile(E.ToString());
             LogFile.PrintToLogFile("-----------------------------------------");
          }

          // The window stays open after a failure so the user can try again.
          if(OKLoaded) this.Close();
       }

       /// <summary>
       /// A double click runs the same handler as the visible OK button. myType holds one value, so
       /// exactly one of the three branches runs. The handlers do not read sender or e, so passing
       /// nulls is harmless.
       /// </summary>
       private void myListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
       {
          if (myType == EDITSUMMARYTYPE.LOCK)
          {
             LockTemplateButton_Click(null, null);
          }
          if (myType == EDITSUMMARYTYPE.UNLOCK)
          {
             UnLockTemplateButton_Click(null, null);
          }
          if (myType == EDITSUMMARYTYPE.EDIT)
          {
             EditTemplateButton_Click(null, null);
          }
       }


    }
}
