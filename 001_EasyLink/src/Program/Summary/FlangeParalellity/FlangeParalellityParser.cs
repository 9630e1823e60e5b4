/*
 * Turns summary-sheet command tokens for a flange parallelism measurement into Excel output: a
 * chart image, a rendered drawing, row numbers or a table pasted at the command's cell. SetRecord
 * must run first, since it loads the full measurement from its XML file into myData, which every
 * later step reads. InterpretateCommand drives the rest: ScanForParameters parses the lower-cased,
 * space-stripped token into RefMode, ChartMode and MultiChart, DoCalculations fills
 * calculatedOutPut from myData according to RefMode, and the command name in VarName picks what is
 * written to the sheet.
 */
using System;
using System.Linq;
using EasyLink.Program.Summary;
using Microsoft.Office.Interop.Excel;
using Measurements.FlangeParallelity;
using Measurements;

namespace EasyLink.Program.Summary.FlangeParalellity
{
    partial class FlangeParalellityParser : SummaryParser
    {
        /// <summary>
        /// Full measurement read from XML by SetRecord; it stays null until then, so every
        /// calculation and image path depends on that call happening first.
        /// </summary>
        Measurements.FlangeParallelity.FlangeParallellityMeasurement myData = null;
        public void SetRecord(Measurements.FlangeParallelity.FlangeParallellityMeasurement newMyData)
        {
            // The caller's object goes to the base class, but the record list and distances used
            // here come from the file it points to, reloaded below.
            SetMeasureData(newMyData);
            Measurements.Utilities.Xml.FlangeParallellityXml myXMLReader = new Measurements.Utilities.Xml.FlangeParallellityXml();
            myData = myXMLReader.Load(newMyData.FilePath);
            // The freshly loaded object gets the caller's unit converter, so unit handling follows
            // the caller's setup rather than anything read from the file.
            myData.UnitConverter = newMyData.UnitConverter;
        }
        public override bool ScanForParameters()
        {
            bool isScanning = false;
            base.ScanForParameters();
            String lowerToken;
            try
            {
                // Lower-casing and removing spaces means a switch written as "/T2D C" still
                // matches "/t2dc".
                lowerToken = token.ToLower().Replace(" ", "");
                //Default parameters
                GraphLabel = "";
                ParseForPointSelection(lowerToken);

                //Flange Paralellity
                CalcMode = 0;
                RefMode = 0;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel = strings.Raw;

                // The switches are tested in order and later matches overwrite earlier ones, so a
                // token with both /value and /dist ends with RefMode 90.
                if (lowerToken.IndexOf("/value") > -1) { RefMode = 10; GraphLabel = strings.Vertical; }
                if (lowerToken.IndexOf("/dist") > -1) { RefMode = 90; GraphLabel = strings.Distance; }
                
                // Several switches map to ChartMode 0, the same as having none; /tm is tested
                // last, so "/t2dc/tm" gives ChartMode 3 with MultiChart 1.
                if (lowerToken.IndexOf("/t2dl") > -1) { ChartMode = 3; }
                if (lowerToken.IndexOf("/t2db") > -1) { ChartMode = 2; }
                if (lowerToken.IndexOf("/t2da") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t2ds") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t2dp") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t2dx") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t2dc") > -1) { ChartMode = 4; }
                if (lowerToken.IndexOf("/t3dc") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t3dl") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t3da") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/t3ds") > -1) { ChartMode = 0; }
                if (lowerToken.IndexOf("/tm") > -1) { ChartMode = 3; MultiChart = 1; }
                // Reached only if nothing above threw; any exception leaves the result false.
                isScanning = true;
            }
            catch
            {
            }
            return isScanning;
        }

        public override bool DoCalculations()
        {
            bool isCalculating = false;
            try
            {
                // Cleared first so a RefMode with no case, such as 0, leaves the output null; #NUM
                // and #TBL check for that and stop.
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionShaftDefault;
                switch (RefMode)
                {
                    case 10: // ValueY
                        // One value per record, so the output length equals the record count that
                        // the #NUM numbering also loops over.
                        calculatedOutPut = new double[(myData.Records.Count())];
                        for (int i = 0; i < calculatedOutPut.Count(); i++)
                        {
                            calculatedOutPut[i] = myData.Records[i].ValueY;
                        }
                        break;
                    case 90: // Record Distance
                        CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;
                        // Exactly two values, the 1-2 and 3-2 distances, matching the two labels
                        // written by #NUM for this mode.
                        calculatedOutPut = new double[2];
                        calculatedOutPut[0] = myData.Distance_1_2;
                        calculatedOutPut[1] = myData.Distance_3_2;
                        break;

                } // switch (RefMode)
                // Runs after the switch so min, max and peak-to-peak are derived from whatever the
                // selected mode produced.
                DoCalculateMinMaxP2P();
                isCalculating = true;
            }
            catch (Exception e)
            {
                // Errors here are shown to the user and reported as failure, unlike the silent
                // catch in ScanForParameters.
                UI.ProgramTopWindow.ShowMessageToUser(strings.Error+" "+ e.ToString());
                return false;
            }
            return isCalculating;
        }
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool isWorking = true;
            // Stays -1 unless a moveDown call sets it for the rows it shifts.
            nextRow = -1;
            try
            {
                try {
                    // Exceptions from scanning are swallowed so processing continues, but a false
                    // result stops the command.
                    if (!ScanForParameters()) return false; }
                catch { }
                
                switch (VarName)
                {
                    case "#CHART":
                        try
                        {
                            if (!DoCalculations()) return false;
                            // Missing CPI data is not treated as an error: the command reports
                            // success without pasting anything.
                            if (!ScanForCPIData())
                            {
                                return true;
                            }
                            ViewDiagramLineBar DiagramLineBar = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                            DiagramLineBar.ShowLineLegend = false;
                            // Value mode (RefMode 10) draws without a zero line; the distance view
                            // shows a zero line and no limit line.
                            if (RefMode == 10)
                            {
                                DiagramLineBar.ShowHorizontalPCnt = false;
                                DiagramLineBar.ShowZeroLine = false;
                            }
                            else
                            {
                                DiagramLineBar.ShowHorizontalPCnt = false;                            
                                DiagramLineBar.HorizontalLegendPrefix = "";
                                DiagramLineBar.HorizontalPCnt = 1;
                                DiagramLineBar.ShowZeroLine = true;
                                DiagramLineBar.ShowLimitLine = false;
                            }
                            if (calculatedOutPut != null)
                            {
                                DiagramLineBar.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter);
                            }
                            System.Drawing.Bitmap OutPut = DiagramLineBar.GetImage();
                            // The image travels through the clipboard because the sheet is filled
                            // by pasting at the command's range.
                            System.Windows.Forms.Clipboard.SetDataObject(OutPut, true);
                            // Paste to sheet
                            sheet.Paste(range);
                        }
                        catch { }
                        break;
      
                    case "#IMAGE":
                        System.Drawing.Bitmap BmpOutPut = null;
                        UI.FlangeParalellity.FlangeParalellityVisual myView = null;
                        try
                        {
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData())
                            {
                                return true;
                            }
                            // The drawing is built straight from myData, not from
                            // calculatedOutPut, so it looks the same whatever the RefMode.
                            myView = new UI.FlangeParalellity.FlangeParalellityVisual(myData, DiagramSizeX, DiagramSizeY);

                            if (myView != null)
                            {
                                BmpOutPut = myView.GetImage(DiagramSizeX, DiagramSizeY, BKGC, UI.FlangeParalellity.FlangeParalellityVisual.CHARTYPE.ALL);
                            }
                            if (BmpOutPut != null)
                            {
                                System.Windows.Forms.Clipboard.SetDataObject(BmpOutPut, true);
                                // Paste to sheet
                                sheet.Paste(range);
                                // Disposed only after the paste has used the clipboard contents.
                                BmpOutPut.Dispose();
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while building or pasting the image is reported as
                            // missing reference points and fails the command.
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                        break;
                    case "#NUM": // Numbers from start
                        try
                        {
                            if (!DoCalculations()) return false;
                            if (calculatedOutPut == null) return false;
                            //Inser numbers below result line
                            if (RefMode == 90)
                            {//Case Paralellity
                                // Room is made for two rows, one per distance, labelled at the
                                // current row and the one below.
                                moveDown(range, 2, ref nextRow);

                                sheet.Cells[row, col].Value2 = strings.Distance12;
                                sheet.Cells[row + 1, col].Value2 = strings.Distance34;
                            }
                            else
                            {//Case various
                                // Shifts by the output length, then numbers rows 1 to N down the
                                // command column; for example, 4 records give 1, 2, 3, 4.
                                moveDown(range, calculatedOutPut.Count() , ref nextRow);
                                for (int iNum = 0; iNum < myData.Records.Count(); iNum++)
                                {
                                    sheet.Cells[row + iNum, col].Value2 = (iNum + 1).ToString();
                                }
                            }
                        }
                        catch { }
                        break;
                    case "#TBL": // Table from start
                        try
                        {
                            if (!DoCalculations()) return false;
                            if (calculatedOutPut == null) return false;
                            //Inser numbers below result line
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);
                            // The table itself is written by the base class output routine into
                            // the rows just freed.
                            if (!DoOutPutCalculations(range,null,true))
                                return false;                        
                        }
                        catch { }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the per-command catches reach here; they are logged and the
                // command reports failure.
                AddExceptionToLogFile(ex);
                isWorking = false;
            }

            return isWorking;
        }

        /// <summary>
        /// Copies the rowsToMove+1 cells below the command so the block starts at row plus the
        /// record count, making room for one row per record.
        /// </summary>
        private void moveDown(Range range)
        {
            // Column number to letter: col 3 gives 'A' + 2, which is "C".
            string actualCol = Convert.ToChar(col - 1 + Convert.ToInt32('A')).ToString();
            // Example: row 5, four records and rowsToMove 3 give source C6:C9 and destination
            // C9:C12.
            string sourceRange = actualCol + (row + 1).ToString() + ":" + actualCol + (row + 1 + rowsToMove).ToString();
            string destRange = actualCol + (row + myData.Records.Count()).ToString() + ":" + actualCol + (row + myData.Records.Count() + rowsToMove).ToString();
            // Values are copied before formulas, so where the source holds formulas these replace
            // the plain values just written.
            sheet.Range[destRange].Value = sheet.Range[sourceRange].Value;
            sheet.Range[destRange].Formula = sheet.Range[sourceRange].Formula;
            // The shifted cells are centred both vertically and horizontally.
            sheet.Range[destRange].VerticalAlignment = XlVAlign.xlVAlignCenter;
            sheet.Range[destRange].HorizontalAlignment = XlHAlign.xlHAlignCenter;
        }
    }
}
