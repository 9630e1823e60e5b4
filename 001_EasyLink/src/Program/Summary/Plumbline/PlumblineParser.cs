/*
 * Turns one Plumbline measurement record into worksheet output: charts, pictures, point numbers,
 * reference markers and result tables, driven by command tokens found in Excel cells. SetRecord
 * must be called first; it keeps the record handed in as myDataOriginal and rereads the record's
 * file into myData. For each command, InterpretateCommand calls ScanForParameters to derive
 * reference, direction and chart modes from the token, and then usually calls DoCalculations.
 * DoCalculations clears and resets the reference points on the chosen line of myData and fills
 * calculatedOutPut. The command case then pastes a picture or writes cells from the current row
 * and column downward.
 */
using EasyLink.Program.UI.Plumbline;
using Measurements;
using Measurements.Plumbline;
using Measurements.Utilities.Xml;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

// Plumbline
namespace EasyLink.Program.Summary.Plumbline
{
    /// <summary>
    /// The commands share state through fields set by SetRecord, ScanForParameters and the #APPOS
    /// command, so a command's result can depend on which commands ran before it.
    /// </summary>
    class PlumblineParser : SummaryParser
    {
        #region Definitions
        /// <summary>
        /// Loaded from the record's file; DoCalculations removes and sets reference points on its
        /// lines, so after any calculation its reference points are those of the last RefMode used.
        /// </summary>
        Measurements.Plumbline.Plumbline myData;
        /// <summary>
        /// Record as passed to SetRecord; only read here, for reference points and the #IMAGE
        /// picture when ScrMode is not zero.
        /// </summary>
        Measurements.Plumbline.Plumbline myDataOriginal;

        /// <summary>
        /// Stores the record and passes it to SetMeasureData, then loads myData from its FilePath
        /// and gives it the caller's UnitConverter. If loading throws, the exception is swallowed
        /// and myData keeps its previous value, which is null before the first successful load.
        /// </summary>
        public void SetRecord(Measurements.Plumbline.Plumbline newMyData)
        {
            myDataOriginal = newMyData;
            SetMeasureData(myDataOriginal);
            try
            {
                PlumblineXml xml = new PlumblineXml();
                myData = xml.Load(myDataOriginal.FilePath);
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch { }
        }
        #endregion
        #region Reference definition
        #endregion
        #region Parsing
        /// <summary>
        /// Derives the graph label, RefMode, CalcMode, MultiChart, ChartMode and refDir from the
        /// current token after base parsing. Each switch is found by substring search, and a later
        /// test overrides an earlier one: "/RA /R1" gives RefMode 3 with the Reference label, and
        /// "/t2dc /t3dc" gives ChartMode 0. Returns false only if an exception is thrown.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool ok = false;
            base.ScanForParameters();
            try
            {
                // Lowercased with all spaces removed, so "/T2D L" also matches "/t2dl".
                string tokenLower = token.ToLower().Replace(" ", "");
                // Type of Chart = A (Average), S (Shifted), P (Stdev)
                GraphLabel = "";
                // Defaults before the switches: RefMode 0, CalcMode 0, single chart, ChartMode 0,
                // TotalLevel label.
                RefMode = 0;
                CalcMode = 0;
                MultiChart = 0;
                ChartMode = 0;

                GraphLabel = strings.TotalLevel;

                ParseForPointSelection(tokenLower);

                // RefMode values read by DoCalculations: 0 raw, 3 one reference added through
                // AddReference, 4 reference points taken from #APPOS or the original record, and
                // 90 point distances.
                if (tokenLower.IndexOf("/ra") > -1)
                {
                    RefMode = 0;
                    GraphLabel = strings.Raw;
                }
                if (tokenLower.IndexOf("/r1") > -1)
                {
                    RefMode = 3;
                    GraphLabel = strings.Reference;
                }
                if (tokenLower.IndexOf("/rb") > -1)
                {
                    RefMode = 4;
                    GraphLabel = strings.AverageCentered;
                    CalcMode = 4;
                }
                // Tested after the reference switches, so "/dist" wins over any of them.
                if (tokenLower.IndexOf("/dist") > -1)
                {
                    RefMode = 90;
                    GraphLabel = strings.Distance;
                }

                // refDir is not reset in this method; without either switch it keeps whatever
                // value it already had.
                if (tokenLower.IndexOf("/r9-3") > -1) refDir = DIRECTION.HOR;
                if (tokenLower.IndexOf("/r6-12") > -1) refDir = DIRECTION.VER;

                // Only /t2dl, /t2db and /t2dc select a distinct chart style; the other 2D switches
                // and all 3D switches set ChartMode 0.
                if (tokenLower.IndexOf("/t2dl") > -1) ChartMode = 3;    // Line graph
                if (tokenLower.IndexOf("/t2db") > -1) ChartMode = 2;    // Bar chart
                if (tokenLower.IndexOf("/t2da") > -1) ChartMode = 0;    // Avg   
                if (tokenLower.IndexOf("/t2ds") > -1) ChartMode = 0;    // Shift
                if (tokenLower.IndexOf("/t2dp") > -1) ChartMode = 0;    // Stdev
                if (tokenLower.IndexOf("/t2dx") > -1) ChartMode = 0;    // Max
                if (tokenLower.IndexOf("/t2dc") > -1) ChartMode = 4;    // Points

                if (tokenLower.IndexOf("/t3dc") > -1) ChartMode = 0;    // Points
                if (tokenLower.IndexOf("/t3dl") > -1) ChartMode = 0;    // Line graph
                if (tokenLower.IndexOf("/t3da") > -1) ChartMode = 0;    // Avg
                if (tokenLower.IndexOf("/t3ds") > -1) ChartMode = 0;    // Shift

                // Tested last, so /tm forces ChartMode 3 with MultiChart 1 whatever other chart
                // switches are present.
                if (tokenLower.IndexOf("/tm") > -1) { ChartMode = 3; MultiChart = 1; }
                ok = true;
            }
            catch { }

            return ok;
        }
        /// <summary>
        /// Fills calculatedOutPut for the current RefMode from myData, using Line93 for
        /// DIRECTION.HOR and Line612 otherwise, then runs DoCalculateMinMaxP2P. RefModes 1 and 2
        /// leave the output null. On an exception it shows the error text and returns false.
        /// </summary>
        public override bool DoCalculations()
        {
            bool ok = false;
            try
            {
                // Cleared first so that a mode without a calculation yields null and not the
                // previous command's values.
                calculatedOutPut = null;
                CalculatedOutPutUnitType = UnitType.SmallDistance;

                switch (RefMode)
                {
                    #region Calc А
                    // All references are removed before Plumbline(), so points set by an earlier
                    // reference mode do not carry over into raw values.
                    case 0:
                        if (refDir == DIRECTION.HOR)
                        {
                            myData.Line93.RemoveAllReference();
                            calculatedOutPut = myData.Line93.Plumbline();
                        }
                        else
                        {
                            myData.Line612.RemoveAllReference();
                            calculatedOutPut = myData.Line612.Plumbline();
                        }
                        break;
                    #endregion
                    #region Calc R1
                    case 3:
                        if (refDir == DIRECTION.HOR)
                        {
                            myData.Line93.RemoveAllReference();
                            // Called on the whole record with the line's name, after that line's
                            // references were cleared.
                            myData.AddReference("9-3", 1, true);
                            calculatedOutPut = myData.Line93.Plumbline();
                        }
                        else
                        {
                            myData.Line612.RemoveAllReference();
                            myData.AddReference("6-12", 1, true);
                            calculatedOutPut = myData.Line612.Plumbline();
                        }
                        break;
                    #endregion
                    #region Calc RB
                    // In ScrMode 0 the points come from AdjPos, which #APPOS filled with the sheet
                    // numbers minus one (for example "3;7" becomes 2 and 6). In any other ScrMode
                    // the reference points of the same line in myDataOriginal are reused.
                    case 4:
                        if (refDir == DIRECTION.HOR)
                        {
                            List<int> indexRef = new List<int>();
                            if (ScrMode == 0)
                            {
                                if (AdjPos != null) for (int i = 0; i < AdjPos.Length; i++) { indexRef.Add(AdjPos[i]); }
                            }
                            else indexRef = myDataOriginal.Line93.ReferencePoint;

                            myData.Line93.RemoveAllReference();
                            // With an empty list the line is left with no reference points, so the
                            // result is computed exactly as in RefMode 0.
                            if (indexRef.Count > 0) myData.Line93.ReferencePoint = indexRef;
                            calculatedOutPut = myData.Line93.Plumbline();
                        }
                        else
                        {
                            List<int> indexRef = new List<int>();
                            if (ScrMode == 0)
                            {
                                if (AdjPos != null) for (int i = 0; i < AdjPos.Length; i++) { indexRef.Add(AdjPos[i]); }
                            }
                            else indexRef = myDataOriginal.Line612.ReferencePoint;

                            myData.Line612.RemoveAllReference();

                            if (indexRef.Count > 0) myData.Line612.ReferencePoint = indexRef;
                            calculatedOutPut = myData.Line612.Plumbline();
                        }
                        break;
                    #endregion
                    #region Calc Distance
                    // Reads the Distance of each point of Line3 or Line6, with the array sized by
                    // the point count of Line93 or Line612; the unit type stays SmallDistance.
                    case 90:
                        if (refDir == DIRECTION.HOR)
                        {
                            calculatedOutPut = new double[myData.Line93.Count];
                            for (int i = 0; i < myData.Line93.Count; i++)
                            {
                                calculatedOutPut[i] = myData.Line3[i].Distance;
                            }
                        }
                        else
                        {
                            calculatedOutPut = new double[myData.Line612.Count];
                            for (int i = 0; i < myData.Line612.Count; i++)
                            {
                                calculatedOutPut[i] = myData.Line6[i].Distance;
                            }
                        }
                        break;
                    #endregion
                    #region Calc R3
                    // R3 and R9 modes compute nothing and leave calculatedOutPut null.
                    case 1:
                        break;
                    #endregion
                    #region Calc R9
                    case 2:
                        break;
                        #endregion
                }

                // Runs for every RefMode, including those that left calculatedOutPut null.
                DoCalculateMinMaxP2P();
                ok = true;
            }
            catch (Exception e)
            {
                UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
                return false;
            }

            return ok;
        }
        /// <summary>
        /// Runs one worksheet command: it parses the token, then dispatches on VarName. nextRow
        /// stays -1 unless a case calls moveDown. Returns false when parsing reports false, a
        /// calculation or picture fails, or an exception is logged; an unknown VarName does nothing
        /// and returns true.
        /// </summary>
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool ok = true;
            nextRow = -1;
            try
            {
                try
                {
                    // Exceptions here are swallowed; only a false result stops the command.
                    if (!ScanForParameters()) return false;
                }
                catch { }
                switch (VarName)
                {
                    #region Appointed points
                    // Reads reference point numbers for RefMode 4. The token is split at '=' into
                    // a name, a one-character column and a row number, so "X=B12" gives column "B"
                    // and row 12, and that cell is read as text.
                    case "#APPOS":
                        {
                            int pos = token.IndexOf('=');
                            if (pos > -1)
                            {
                                string name = "";
                                string data = "";
                                string sign = "";
                                int cell = -1;
                                try
                                {
                                    name = token.Substring(0, pos);
                                    sign = token.Substring(pos + 1, 1);
                                    cell = int.Parse(token.Substring(pos + 2));
                                }
                                catch { }
                                // An empty name, or a row number that failed to parse or is not
                                // above zero, makes the command do nothing.
                                if ((name.Length > 0) && (cell > 0))
                                {
                                    data = "" + sheet.Cells[cell, sign].Value2;
                                    // Entries are separated by ';' with empty ones dropped; only
                                    // one or two entries allocate a new AdjPos, and any other
                                    // count keeps the existing array.
                                    string[] tok = data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (tok.Count() == 1) { AdjPos = new int[1]; }
                                    else if (tok.Count() == 2) { AdjPos = new int[2]; }
                                    for (pos = 0; pos < AdjPos.Length; pos++)
                                    {
                                        AdjPos[pos] = -1;
                                        int value = -1;
                                        try
                                        {
                                            value = int.Parse(tok[pos].Trim());
                                            // Sheet numbers start at 1 and become zero-based here;
                                            // "0" or a non-number leaves a negative value, which
                                            // discards the whole AdjPos.
                                            value--;
                                        }
                                        catch { }
                                        if (value < 0) { AdjPos = null; break; }// error adj pos
                                        AdjPos[pos] = value;
                                    }
                                    // The command cell itself is emptied once the points have been
                                    // read.
                                    sheet.Cells[row, col].Value2 = System.Reflection.Missing.Value;
                                }
                            }
                            break;
                        }
                    #endregion
                    #region Graph
                    // Pastes a line or bar diagram of calculatedOutPut at range through the
                    // clipboard. If ScanForCPIData returns false nothing is drawn and the command
                    // still succeeds; exceptions inside are swallowed and also leave the result
                    // true.
                    case "#CHART":
                        try
                        {
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;
                            ViewDiagramLineBar diag = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                            diag.ShowLineLegend = false;
                            diag.HorizontalPCnt = 1;

                            if (calculatedOutPut != null)
                            {
                                diag.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType,myUnitConverter);
                                Bitmap image = diag.GetImage();
                                Clipboard.SetDataObject(image, true);
                                sheet.Paste(range);
                            }
                        }
                        catch { }
                        break;
                    #endregion
                    #region Image
                    // Pastes a plumbline picture of the chosen direction. ScrMode 0 draws myData
                    // with the references just set by DoCalculations; other modes draw
                    // myDataOriginal. Any exception is reported as missing reference points and
                    // fails the command.
                    case "#IMAGE":
                        try
                        {
                            Bitmap img = null;
                            PlumblineVisual w = null;
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;

                            if (ScrMode == 0) w = new PlumblineVisual(myData, DiagramSizeX, DiagramSizeY);
                            else w = new PlumblineVisual(myDataOriginal, DiagramSizeX, DiagramSizeY);

                            if (refDir == DIRECTION.HOR)
                                img = w.GetImage(DiagramSizeX, DiagramSizeY, BKGC, PlumblineVisual.CHARTYPE.DIRECTION93);
                            else
                                img = w.GetImage(DiagramSizeX, DiagramSizeY, BKGC, PlumblineVisual.CHARTYPE.DIRECTION612);


                            if (img != null)
                            {
                                Clipboard.SetDataObject(img, true);
                                sheet.Paste(range);
                                if (img != null) { img.Dispose(); }
                            }
                        }
                        catch (Exception)
                        {
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                        break;
                    #endregion
                    #region Calculations
                    // Writes point numbers " 1", " 2", ... one per calculated value down the
                    // column from row, after moveDown makes room; RefModes 1 and 2 write nothing.
                    case "#NUM":// Calcz
                        if ((RefMode == 0) || (RefMode == 3) || (RefMode == 4) || (RefMode == 90))
                        {
                            if (!DoCalculations()) return false;
                            if (calculatedOutPut != null)
                            {
                                moveDown(range, calculatedOutPut.Count(), ref nextRow);
                                for (int i = 0; i < calculatedOutPut.Count(); i++) sheet.Cells[row + i, col].Value2 = " " + (i + 1);
                            }
                        }
                        break;
                    #endregion
                    #region Ref points
                    // Marks reference points with strings.REF beside the results and blanks the
                    // other rows. In ScrMode 0, raw mode marks nothing and RefMode 3 marks only
                    // the first row; other modes ask myData's line, passing i + 1 for row i.
                    case "#REF":// RefPoints
                        if (!DoCalculations()) return false;
                        if (ScrMode == 0)
                        {
                            if (RefMode == 0)
                            {
                                moveDown(range, calculatedOutPut.Count(), ref nextRow);
                                for (int i = 0; i < calculatedOutPut.Count(); i++) sheet.Cells[row + i, col].Value2 = "";
                            }
                            else if ((RefMode == 3))
                            {
                                moveDown(range, calculatedOutPut.Count(), ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.REF;
                                for (int i = 1; i < calculatedOutPut.Count(); i++) sheet.Cells[row + i, col].Value2 = "";
                            }
                            else
                            {
                                if (refDir == DIRECTION.HOR)
                                {
                                    moveDown(range, myData.Line93.Count, ref nextRow);
                                    for (int i = 0; i < myData.Line93.Count; i++)
                                    {
                                        if (myData.Line93.IsReferencePoint(i + 1)) sheet.Cells[row + i, col].Value2 = strings.REF;
                                        else sheet.Cells[row + i, col].Value2 = "";
                                    }
                                }
                                else
                                {
                                    moveDown(range, myData.Line612.Count, ref nextRow);
                                    for (int i = 0; i < myData.Line612.Count; i++)
                                    {
                                        if (myData.Line612.IsReferencePoint(i + 1)) sheet.Cells[row + i, col].Value2 = strings.REF;
                                        else sheet.Cells[row + i, col].Value2 = "";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other ScrMode values take the row count from myData but read the
                            // markers from myDataOriginal's reference points.
                            if (refDir == DIRECTION.HOR)
                            {
                                moveDown(range, myData.Line93.Count, ref nextRow);
                                for (int i = 0; i < myData.Line93.Count; i++)
                                {
                                    if (myDataOriginal.Line93.IsReferencePoint(i + 1)) sheet.Cells[row + i, col].Value2 = strings.REF;
                                    else sheet.Cells[row + i, col].Value2 = "";
                                }
                            }
                            else
                            {
                                moveDown(range, myData.Line612.Count, ref nextRow);
                                for (int i = 0; i < myData.Line612.Count; i++)
                                {
                                    if (myDataOriginal.Line612.IsReferencePoint(i + 1)) sheet.Cells[row + i, col].Value2 = strings.REF;
                                    else sheet.Cells[row + i, col].Value2 = "";
                                }
                            }
                        }
                        break;
                    #endregion
                    #region Table
                    // Makes room for one row per calculated value, then DoOutPutCalculations
                    // writes the table.
                    case "#TBL":// Output results
                        if (!DoCalculations()) return false;
                        moveDown(range, calculatedOutPut.Count(), ref nextRow);
                        if (!DoOutPutCalculations(range, null)) return false;
                        break;
                        #endregion
                }

            }
            catch (Exception e) { AddExceptionToLogFile(e); ok = false; }

            // Still true here unless the outer catch logged an exception; the early returns above
            // bypass this line.
            return ok;
        }
        #endregion
    }
}
