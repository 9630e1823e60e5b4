/*
 * Opens an Excel workbook through COM interop and scans its worksheets cell by cell, column by
 * column, handing each cell to a caller-supplied replace delegate. Marker texts (#CR, #END, #PAGE,
 * #WORKBOOKEND and a leading *) are cleared and steer the scan instead. readAndReplace drives the
 * whole run: openExcel, an optional password read from cell A1 of the first sheet via
 * CheckSheetCheckSum, unprotecting and reprotecting sheets, deleting cells below markers, and
 * finally closeExcel, which saves, quits and releases the COM objects. The fields xlApp,
 * xlWorkBook, xlWorkSheet and range are shared state that readAndReplace reassigns per sheet and
 * closeExcel releases. Status lines go to both a WPF TextBox and a progress window.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Controls;
using EasyLink.Extra;
using EasyLink.Message;
using Microsoft.CSharp.RuntimeBinder;

namespace EasyLink.Program.Summary
{
    public class ExcelParser
    {
        /// <summary>
        /// Called once per sheet with a null range before the scan, then once per cell. Returning
        /// false cancels the whole run. When usedMaxRow is above -1, it is added to the sheet's row
        /// limit so that the scan also reaches the rows it reports.
        /// </summary>
        public delegate bool replace(Range range, out int usedMaxRow) ;

        /// <summary>
        /// Excel COM handles shared between readAndReplace and closeExcel. Each is released before
        /// it is replaced or discarded, so no stray reference keeps Excel alive.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Application xlApp;
        public Microsoft.Office.Interop.Excel.Workbook xlWorkBook;
        public Microsoft.Office.Interop.Excel._Worksheet xlWorkSheet;
        private System.Windows.Controls.TextBox myStatusTextBox;
        public Microsoft.Office.Interop.Excel.Range range = null;
        /// <summary>
        /// Passed for every optional COM argument, and written into marker cells in place of their
        /// text.
        /// </summary>
        private object misValue = System.Reflection.Missing.Value;
        /// <summary>
        /// Created once per parser and closed by closeExcel at the end of each run.
        /// </summary>
        private ProgressWindow myProgressWindow = new ProgressWindow(null);

        /// <summary>
        /// Passwords decoded by CheckSheetCheckSum, where empty means none. They are reset only
        /// when CheckSheetCheckSum runs, so values from an earlier run remain if a later first
        /// sheet has no #ID token.
        /// </summary>
        public string UnProtect = "", Protect = "";
        /// <summary>
        /// 1 means the current sheet is reprotected with Protect after its scan; this is reset to 0
        /// for each sheet.
        /// </summary>
        int ProtectPage = 0;

        public ExcelParser(System.Windows.Controls.TextBox StatusTextBox)
        {
            myStatusTextBox = StatusTextBox;
        }

        /// <summary>
        /// Starts a new Excel instance on every call. The handles it creates are released only by
        /// closeExcel.
        /// </summary>
        public void openExcel(string file)
        {
            xlApp = new Microsoft.Office.Interop.Excel.Application();
            xlWorkBook = xlApp.Workbooks.Open(file);
        }

        /// <summary>
        /// The text after the first '=' is split on 'G', which cannot occur in hex digits. Exactly
        /// two parts are needed: the first becomes UnProtect and the second Protect. Each part is
        /// read as hex byte pairs, each byte is XORed with 65, and the result is decoded as UTF-8.
        /// For example, hex 61 is 97, and 97 XOR 65 gives 32. Any other shape leaves both passwords
        /// empty.
        /// </summary>
        public void CheckSheetCheckSum(string token)
        {
            byte x;
            string hashTemplateCode = "", hashReporteCode = "";
            byte[] Un_Bin = null, P_Bin = null;

            Protect = "";
            UnProtect = "";
            string[] split = token.Split(new Char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length > 1)
            {
                string tmp = split[1];
                split = tmp.Split(new Char[] { 'G' }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 2)
                {
                    hashTemplateCode = split[0];
                    hashReporteCode = split[1];
                }
            }

            // Only lengths and whether a value is set are logged, never the decoded text.
            LogFile.PrintToLogFileExtraInfo("ExcelParser hashTemplateCode length = " + hashTemplateCode.Length);
            LogFile.PrintToLogFileExtraInfo("ExcelParser hashReporteCode length = " + hashReporteCode.Length);

            if (hashReporteCode.Length > 0)
            {
                P_Bin = new byte[hashReporteCode.Length / 2];
                for (int n = 0; n < hashReporteCode.Length; n += 2)
                {
                    x = byte.Parse(hashReporteCode.Substring(n, 2), System.Globalization.NumberStyles.HexNumber);
                    x = (byte)(x ^ 65);
                    P_Bin[n / 2] = x;
                }
                Protect = System.Text.Encoding.UTF8.GetString(P_Bin);
            }

            if (hashTemplateCode.Length > 0)
            {
                Un_Bin = new byte[hashTemplateCode.Length / 2];
                for (int n = 0; n < hashTemplateCode.Length; n += 2)
                {
                    x = byte.Parse(hashTemplateCode.Substring(n, 2), System.Globalization.NumberStyles.HexNumber);
                    x = (byte)(x ^ 65);
                    Un_Bin[n / 2] = x;
                }
                UnProtect = System.Text.Encoding.UTF8.GetString(Un_Bin);
            }

            LogFile.PrintToLogFileExtraInfo("CheckSheetCheckSum8 Protect set = " + (Protect.Length > 0));
            LogFile.PrintToLogFileExtraInfo("CheckSheetCheckSum9 UnProtect set = " + (UnProtect.Length > 0));
        }

        /// <summary>
        /// A null TextBox returns at once and skips the progress window too. On the UI thread, the
        /// empty Invoke at Render priority runs the queued work down to that priority, so the new
        /// line is drawn before the long scan continues. From another thread, the whole update is
        /// marshalled with Invoke, which blocks the caller until it is done.
        /// </summary>
        public void ShowMessageToUser(string text)
        {
            if (myStatusTextBox == null) return;
            if (myStatusTextBox.Dispatcher.CheckAccess())
            {
                myStatusTextBox.Text = myStatusTextBox.Text + Environment.NewLine + text;
                if (myStatusTextBox.LineCount > 1) myStatusTextBox.ScrollToLine(myStatusTextBox.LineCount - 1);
                Action action1 = delegate { };
                myStatusTextBox.Dispatcher.Invoke(action1, DispatcherPriority.Render, new object[] { });
            }
            else
            {
                myStatusTextBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate()
                {
                    myStatusTextBox.Text = myStatusTextBox.Text + Environment.NewLine + text;
                    if (myStatusTextBox.LineCount > 1)
                    {
                        myStatusTextBox.ScrollToLine(myStatusTextBox.LineCount - 1);
                    }
                    Action action = delegate { };
                    myStatusTextBox.Dispatcher.Invoke(action, DispatcherPriority.Render, new object[] { });
                }));
            }
            myProgressWindow.ShowMessageToUser(text);
        }

        /// <summary>
        /// Returns false only when rep cancels. Other exceptions are logged and shown, and the
        /// result stays true. closeExcel always runs afterwards, so edits made before a cancel or
        /// an error are still saved.
        /// </summary>
        public bool readAndReplace(replace rep, string fPath)
        {
            bool ShowAllSheets = true;
            int usedMaxRow;
            int UsedRowMax = -1;
            int activeRowMax, activeColMax, cellCount;
            double Count = 0;
            string text = "";

            // Without the DLGBOX license, the warning appears once per process through the static
            // flag. Processing goes on regardless.
            if (!LicenseNumber.IsPermitted(LicenseNumber.DLGBOX))
            {
                if (SummaryParser.ShowLicenseWarning)
                {
                    MessageBox.ShowMe(strings.DLGBOXWarning, "", null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                }
                SummaryParser.ShowLicenseWarning = false;
            }

            try
            {
                openExcel(fPath);

                for (int xlWorkSheetIndex = 1; xlWorkSheetIndex <= xlWorkBook.Worksheets.Count; xlWorkSheetIndex++)
                {
                    // The status line lists the current sheet and every later one. A name that
                    // cannot be read is logged and left out.
                    string AddText = strings.SheetsLeftToCreate + ":";
                    
                    try
                    {
                        AddText = AddText + " " + ((Worksheet)xlWorkBook.Worksheets[xlWorkSheetIndex]).Name;
                    }
                    catch (Exception e)
                    {
                        LogFile.PrintToLogFile("----------------- ERROR -----------------");
                        LogFile.PrintToLogFile("Excpetion thrown when retreving the excel sheet name from page " + xlWorkSheetIndex);
                        LogFile.PrintToLogFile(e.ToString());
                    }

                    for (int i = xlWorkSheetIndex + 1; i <= xlWorkBook.Worksheets.Count; i++)
                    {
                        string name = "";

                        try
                        {
                            name = ((Worksheet)xlWorkBook.Worksheets[i]).Name;
                            AddText = AddText + ", " + name;
                        }
                        catch (Exception e)
                        {
                            LogFile.PrintToLogFile("----------------- ERROR -----------------");
                            LogFile.PrintToLogFile("Excpetion thrown when retreving the excel sheet name from page " + xlWorkSheetIndex);
                            LogFile.PrintToLogFile(e.ToString());
                        }
                    }

                    ShowMessageToUser(AddText);
                    // The previous sheet and range references are released before new ones are
                    // taken for this sheet. UsedRowMax starts again at -1 for each sheet.
                    if (xlWorkSheet != null) releaseObject(xlWorkSheet);
                    xlWorkSheet = (_Worksheet)xlWorkBook.Worksheets[xlWorkSheetIndex];
                    xlWorkSheet.Activate();
                    if (range != null) releaseObject(range);
                    range = null;
                    UsedRowMax = -1;
                    if (range != null) releaseObject(range);
                    range = null;
                    range = xlWorkSheet.Cells;

                    rep(null, out usedMaxRow);

                    ProtectPage = 0;
                    // Only A1 of the first sheet is checked for #ID. The passwords found there
                    // then apply to every later sheet as well.
                    if (xlWorkSheetIndex == 1)
                    {
                        text = Convert.ToString((range.Cells[1, 1] as Range).Value2);
                        if (text == null) text = "";
                        if (text.IndexOf("#ID") > -1)
                        {
                            CheckSheetCheckSum(text);
                        }
                    }

                    // Unprotecting happens only for a protected sheet with a known password. A
                    // known Protect password marks the sheet for reprotection, unless A1 or A2
                    // holds #UNPROTECT (trimmed, any case).
                    if (xlWorkSheet.ProtectContents && UnProtect.Length > 0)
                    {
                        xlWorkSheet.Unprotect(UnProtect);
                    }
                    if (Protect.Length > 0)
                    {
                        ProtectPage = 1;
                    }

                    text = Convert.ToString((range.Cells[1, 1] as Range).Value2);
                    if (text == null) text = "";
                    if (text.ToUpper().Trim().Equals("#UNPROTECT")) ProtectPage = 0;

                    text = Convert.ToString((range.Cells[2, 1] as Range).Value2);
                    if (text == null) text = "";
                    if (text.ToUpper().Trim().Equals("#UNPROTECT")) ProtectPage = 0;

                    // The last used cell bounds the scan and sets the progress limit. A last cell
                    // of C10 gives 10 rows times 3 columns, which is 30.
                    Range last = xlWorkSheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                    range = xlWorkSheet.get_Range("A1", last);
                    activeRowMax = last.Row;
                    activeColMax = last.Column;
                    cellCount = activeRowMax * activeColMax;
                    myProgressWindow.SetProgressLimit(0, cellCount);
                    if (range != null)
                    {
                        releaseObject(range);
                    }
                    range = null;
                    range = xlWorkSheet.Cells;

                    // After the loop, CountToStop holds the last column visited, which the column
                    // deletion below depends on.
                    int CountToStop = -1;
                    for (int Col = 1; Col <= activeColMax; Col++)
                    {
                        // Row of the last marker found in this column, or -1 if there was none.
                        // Only when a marker was found are this column's lower cells deleted.
                        int addED = -1;
                        CountToStop = Col;

                        for (int Row = 1; Row <= activeRowMax; Row++)
                        {
                            // Progress runs column by column. With 10 rows, column 2 row 3 gives
                            // (2-1)*10+3 = 13. The value is capped at cellCount because
                            // activeRowMax can grow after the limit was set.
                            Count = Math.Round(Math.Min((Convert.ToDouble(((Col - 1) * activeRowMax) + Row)), cellCount));

                            myProgressWindow.Show();
                            myProgressWindow.SetProgressValue(Count);
                            if ((range.Cells[Row, Col] as Range).Value2 == null)
                            {
                                text = "";
                            }
                            else
                            {
                                text = Convert.ToString((range.Cells[Row, Col] as Range).Value2);
                            }

                            // #CR clears the cell, records its row and ends this column only, so
                            // the scan moves on to the next column.
                            if (text == "#CR")
                            {
                                (range.Cells[Row, Col] as Range).Value2 = misValue;

                                if (Row > addED)
                                    addED = Row;
                                if (Row > UsedRowMax)
                                    UsedRowMax = Row;
                                break;
                            }

                            // Setting Col and Row to their limits and continuing makes both loop
                            // increments exit, which ends this sheet. The column cleanup at the
                            // end of the column still runs for this column first.
                            if ((text == "#END") || (text == "#PAGE"))
                            {
                                (range.Cells[Row, Col] as Range).Value2 = misValue;
                                ShowAllSheets = true;
                                if (Row > addED)
                                    addED = Row;
                                if (Row > UsedRowMax)
                                    UsedRowMax = Row;
                                Col = activeColMax;
                                Row = activeRowMax;
                                myProgressWindow.SetProgressValue(cellCount);
                                continue;
                            }

                            // Besides ending the sheet like #END, this moves the sheet index to
                            // the last sheet. The outer loop therefore stops after this sheet's
                            // cleanup and reprotection.
                            if (text == "#WORKBOOKEND")
                            {
                                (range.Cells[Row, Col] as Range).Value2 = misValue;
                                ShowAllSheets = true;
                                if (Row > addED)
                                    addED = Row;
                                if (Row > UsedRowMax)
                                    UsedRowMax = Row;
                                Col = activeColMax;
                                Row = activeRowMax;
                                xlWorkSheetIndex = xlWorkBook.Worksheets.Count;
                                myProgressWindow.SetProgressValue(cellCount);
                                continue;
                            }

                            // Cells starting with * are cleared without calling rep, and they do
                            // not raise UsedRowMax.
                            if (text.StartsWith("*"))
                            {
                                (range.Cells[Row, Col] as Range).Value2 = misValue;
                                continue;
                            }
                            int ai = -1;
                            // A false result is turned into an ArgumentException, which the bare
                            // catch below swallows. Any other ArgumentException raised in this try
                            // block ends the run the same way but leaves the result true.
                            if (!rep((range.Cells[Row, Col] as Range), out ai))
                            {
                                ShowAllSheets = false;
                                throw new System.ArgumentException("Cancel creation");
                            }
                            if (ai > -1)
                                activeRowMax = activeRowMax + ai;
                            // text still holds the value from before rep ran. Any non-blank cell
                            // raises UsedRowMax to its row.
                            if (!text.Trim().Equals(""))
                                if (Row >= UsedRowMax)
                                    UsedRowMax = Row;
                        }

                        // Deletes this column's cells from UsedRowMax to one row past the last
                        // used row, shifting up, then refreshes activeRowMax. For example, with
                        // UsedRowMax 5 in column 2 and the last cell on row 20, B5:B21 is removed.
                        if (addED > -1)
                        {
                            if (UsedRowMax > 1)
                            {
                                if (range != null) releaseObject(range);
                                range = xlWorkSheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                                string RanInit = CreateCellRef(UsedRowMax, CountToStop);
                                string RanEnd = CreateCellRef(range.Row + 1, CountToStop);
                                range = xlWorkSheet.get_Range(RanInit, RanEnd);
                                range.Delete(Microsoft.Office.Interop.Excel.XlDirection.xlUp);
                                range = xlWorkSheet.Cells;
                                last = xlWorkSheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                                range = xlWorkSheet.get_Range("A1", last);
                                activeRowMax = last.Row;
                            }
                        }
                    }
                    if (range != null) releaseObject(range);

                    // When more than one column was scanned, the two columns to the right of the
                    // last visited column are cleared the same way. For example, with CountToStop
                    // 3, UsedRowMax 5 and the last row 20, D5:E21 is deleted.
                    if (CountToStop > 1)
                    {
                        range = xlWorkSheet.Cells.SpecialCells(XlCellType.xlCellTypeLastCell, Type.Missing);
                        string RanInit = CreateCellRef(UsedRowMax, CountToStop + 1);
                        string RanEnd = CreateCellRef(range.Row + 1, CountToStop + 2);
                        range = xlWorkSheet.get_Range(RanInit, RanEnd);
                        range.Delete(Microsoft.Office.Interop.Excel.XlDirection.xlUp);
                        releaseObject(range);
                    }

                    // Every optional Protect argument is passed as Missing, so only the password
                    // is set.
                    if (ProtectPage == 1)
                    {
                        if (Protect.Length > 0)
                        {
                            xlWorkSheet.Protect(Protect, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue, misValue);
                        }
                    }
                }
            }
            catch (System.ArgumentException)
            {
            }
            catch (Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("ExcelParser:readAndReplace: Excpetion thrown");
                LogFile.PrintToLogFile(e.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");

                MessageBox.ShowMe(e.ToString(), strings.Error, null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
            }

            closeExcel();
            // Collects any COM wrappers still holding Excel references after closeExcel.
            GC.Collect();
            return ShowAllSheets;
        }

        /// <summary>
        /// Range, sheet and workbook are released first, each in its own try so that one failure
        /// does not skip the rest. The active workbook is then saved, which writes the replacements
        /// into the opened file, before Excel quits. Errors in the save and quit steps are not
        /// caught here.
        /// </summary>
        public void closeExcel()
        {
            try
            {
                if (range != null) releaseObject(range);
            }
            catch { }
            range = null;

            try
            {
                if (xlWorkSheet != null) releaseObject(xlWorkSheet);
            }
            catch { }
            xlWorkSheet = null;

            try
            {
                if (xlWorkBook != null) releaseObject(xlWorkBook);
            }
            catch { }
            xlWorkBook = null;

            if (xlApp != null)
            {
                if (xlApp.ActiveWorkbook != null)
                {
                    xlApp.ActiveWorkbook.Save();
                    xlApp.ActiveWorkbook.Close(true, misValue, misValue);
                }
                xlApp.Workbooks.Close();
                xlApp.Quit();
                releaseObject(xlApp);
            }
            xlApp = null;

            if (myProgressWindow != null)
            {
                myProgressWindow.Close();
            }
        }

        /// <summary>
        /// ReleaseComObject drops one wrapper reference, and FinalReleaseComObject drops all that
        /// remain. Each runs in its own try so that objects already released are ignored. Null is
        /// skipped.
        /// </summary>
        private void releaseObject(object obj)
        {
            if (obj != null)
            {
                try
                {
                    Marshal.ReleaseComObject(obj);
                }
                catch { }
                try
                {
                    Marshal.FinalReleaseComObject(obj);
                }
                catch { }
            }

        }

        /// <summary>
        /// Builds an A1-style reference for columns 1 to 702. For example, row 5 and column 28 give
        /// temp 1 and column 2, so the result is "B5" with an "A" prefix, which is "AB5".
        /// </summary>
        private string CreateCellRef(int row, int col)
        {
            int temp = (col - 1) / 26;
            col = col - temp * 26;
            char a = (char)('A' + col - 1);
            string cellRef = a.ToString() + row.ToString();
            cellRef = cellRef.ToString();
            if (temp > 0) cellRef = ((char)('A' + temp - 1)).ToString() + cellRef;
            return cellRef;
        }
    }
}
