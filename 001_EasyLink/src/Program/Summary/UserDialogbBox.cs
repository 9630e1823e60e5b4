/*
 * Gathers, from an Excel template sheet, the prompts for a report input dialog and then shows that
 * dialog. There are two kinds: type 1 text entries (token, title, default value) added by
 * AddDlg1Text, and type 2 choice lists whose items AddDlg2Text reads from the cells to the right
 * of a given cell. SetStartDlg1 and SetStartDlg2 switch each kind on and record start cells, while
 * ShowMe passes the collected arrays to UserInputDialogBox and leaves the answers in resultValue
 * and comboSelectIndex. Reset clears the flags and counters so one instance can be filled again
 * for another sheet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using System.Windows.Resources;

//communication between summary tool and EasyLink.

namespace EasyLink.Program.Summary
{
    public class UserDialogbBox
    {
        //Types
        //    Type 1      Enter text, number or date
        //    Type 2      Choose from list

        public const int MAXNROFTITLES = 20;                      //max title in dialog box 
        /// <summary>
        /// Size of the choice-list arrays: comboTabel holds up to 450 lists with up to 40 items
        /// each.
        /// </summary>
        public const int MAXNROFCOMBOBOX = 450;                   //max choice box dialog
        public const int MAXNROFCOMBOBOXITEM = 40;                //max items in choice lists

        //Dialog box type 1: enter text to format different excel cells and regions
        private bool useBoxType1 = false;
        public string[] titleID = new string[MAXNROFTITLES];
        private string[] title = new string[MAXNROFTITLES];
        private string[] defVal = new string[MAXNROFTITLES];

        //Dialog box type 2: choose from item list
        private bool useBoxType2 = false;
        private string comboTitle = "";
        public string[] comboVal = new string[MAXNROFCOMBOBOX];
        public string[,] comboTabel = new string[MAXNROFCOMBOBOX, MAXNROFCOMBOBOXITEM];
        /// <summary>
        /// -1 means nothing has been added yet; the first Add sets the count to 0 and then
        /// increments it, so after one entry the count is 1.
        /// </summary>
        public int titleCnt = -1;
        public int comboCnt = -1;

        //results to be read after user input
        public string[] resultValue = new string[MAXNROFTITLES];
        /// <summary>
        /// Filled by ShowMe from the dialog, as is resultValue.
        /// </summary>
        public int comboSelectIndex = -1;

        //Excel positions
        public int StartDlg1Row = -1;
        public int StartDlg1Col = -1;
        public int StartDlg2Row = -1;
        public int StartDlg2Col = -1;
        public int StopDlg2Row = -1;
        public int StopDlg2Col = -1;

        //=============================================

        public UserDialogbBox()
        {
            // Reset does not clear the arrays or the stop cells; only the flags, counters, combo
            // title, selection index and start cells go back to their initial values.
            Reset();
        }

        public void Reset()
        {
            useBoxType1 = false;
            useBoxType2 = false;
            comboTitle = "";
            titleCnt = -1;
            comboCnt = -1;
            comboSelectIndex = -1;
            StartDlg1Row = -1;
            StartDlg1Col = -1;
            StartDlg2Row = -1;
            StartDlg2Col = -1;
        }

        /// <summary>
        /// Arguments come as column first, then row.
        /// </summary>
        public void SetStartDlg1(int col, int row)
        {
            useBoxType1 = true;
            StartDlg1Col = col;
            StartDlg1Row = row;
        }

        public void SetStartDlg2(int col, int row, string lt)
        {
            if (lt != null)
                comboTitle = lt;
            useBoxType2 = true;
            StartDlg2Col = col; 
            StartDlg2Row = row;
        }

        public void SetStopDlg2(int col, int row)
        {
            StopDlg2Col = col;
            StopDlg2Row = row;
        }

        /// <summary>
        /// Appends at index titleCnt; once 20 entries are stored, further calls are silently
        /// ignored.
        /// </summary>
        public void AddDlg1Text(string token, string str, string str2)
        {
            if (titleCnt < MAXNROFTITLES)
            {
                if (titleCnt < 0)
                    titleCnt = 0;
                titleID[titleCnt] = token;
                title[titleCnt] = str;
                defVal[titleCnt] = str2;
                titleCnt++;
            }
        }

        /// <summary>
        /// Reads the 40 cells right of (row, col), using Excel's 1-based row-then-column indexing:
        /// row 5, col 2 reads columns 3 to 42 of row 5. An empty cell becomes "". If a read throws,
        /// that entry keeps a single space and the remaining cells of the list are not read, but
        /// the list is still counted.
        /// </summary>
        public void AddDlg2Text(string str, int col, int row, Microsoft.Office.Interop.Excel.Worksheet sheet )
        {
            if (comboCnt < MAXNROFCOMBOBOX)
            {
                if (comboCnt < 0)
                    comboCnt = 0;
                comboVal[comboCnt] = str;
                try
                {
                    for (int i = 0; i < MAXNROFCOMBOBOXITEM; i++)
                    {
                        comboTabel[comboCnt, i] = new string(' ', 1);
                        comboTabel[comboCnt, i] = Convert.ToString((sheet.Cells[row, col + 1 + i] as Microsoft.Office.Interop.Excel.Range).Value2);
                    }
                }
                catch
                {
                }
                comboCnt++;
            }
        }

        /// <summary>
        /// Returns true without showing anything when neither kind was switched on; otherwise
        /// returns true only if the user confirms the dialog with OK.
        /// </summary>
        public bool ShowMe()
        {
            //dialog forms: all results stored in resultValue[] and comboSelectIndex
            if (useBoxType1 == true || useBoxType2 == true)
            {
                if (UserInputDialogBox.ShowMe(null, titleCnt, title, defVal, out resultValue, comboCnt, comboTitle, comboVal, out comboSelectIndex, strings.FillInInInformationForReport, UserInputDialogBox.TYPE.OK) == UserInputDialogBox.RESULTBUTTON.OK)
                    return true;
                else
                    return false;
            }

            //no userinputs specified
            return true;
        }
    }
}
