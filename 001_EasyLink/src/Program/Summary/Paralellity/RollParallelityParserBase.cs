/*
 * Turns one spreadsheet command about a rolling-mill roll parallelism record into sheet output:
 * table cells, a line/bar chart image or a parallelism image. SetRecord must run first so that
 * both record fields are filled. InterpretateCommand drives everything. It calls ScanForParameters
 * to turn the token's switches into RefMode, ChartMode, MultiChart, ScrMode, GraphLabel and
 * refDir, then dispatches on VarName. DoCalculations reads that state and fills calculatedOutPut
 * and CalculatedOutPutUnitType. The "#CHART" and "#IMAGE" branches also call ScanForCPIData, then
 * paste a bitmap into the sheet through the Windows clipboard. All of this shared state lives in
 * SummaryParser fields, so each step depends on the ones before it in the same call.
 */
using System;

using System.Linq;
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Excel;
using System.Windows;
using EasyLink.Program.UI;
using Measurements.RollParallelity;
using Measurements;
using EasyLink.Program.UI.Paralellity;
using System.Drawing;
using EasyLink.Program.Enviroment;

namespace EasyLink.Program.Summary.Paralellity
{
    /// <summary>
    /// Parser for parallelism summaries, layered on SummaryParser, which supplies token, VarName,
    /// sheet, row, col and the output fields used here.
    /// </summary>
    class RollParallelityParserBase : SummaryParser
    {
        /// <summary>
        /// Both fields are assigned from the same SetRecord argument; wherever ScrMode is not 0,
        /// the code reads myDataOriginal instead of myData.
        /// </summary>
        private RollingMillBase myData, myDataOriginal;
        public void SetRecord(RollingMillBase newMyData)
        {
            myDataOriginal = newMyData;
            myData = myDataOriginal;
            // The base class is given the same record, so its own parsing works on the data this
            // class writes out.
            SetMeasureData(myDataOriginal);
        }
        public override bool ScanForParameters()
        {
            bool rvalue = false;
            // The base result is ignored; this method returns false only when an exception is
            // thrown below.
            base.ScanForParameters();
            try
            {
                // Matching is case-insensitive and ignores spaces, so "/Roll_Length" and "/roll_
                // length" both match "/roll_length".
                String myToken = token.ToLower().Replace(" ", "");
                // Every mode is reset before matching, so switches from an earlier token cannot
                // leak into this one; without a data switch RefMode stays 0 and the label stays
                // TotalLevel.
                GraphLabel = "";
                RefMode = 0;
                CalcMode = 0;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel =strings.TotalLevel;
                ParseForPointSelection(myToken);
                // These are substring tests checked in order, so when several data switches appear
                // the last one in this list wins.
                if (myToken.IndexOf("/roll_name") > -1) { RefMode = 5; GraphLabel = strings.Name; }
                if (myToken.IndexOf("/roll_length") > -1) { RefMode = 10; GraphLabel = strings.Distance; }
                if (myToken.IndexOf("/detector_distance") > -1) { RefMode = 20; GraphLabel = strings.Distance; }
                if (myToken.IndexOf("/vertical_angle") > -1) { RefMode = 30; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }
                if (myToken.IndexOf("/horizontal_angle") > -1) { RefMode = 40; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }
                if (myToken.IndexOf("/is_reference") > -1) { RefMode = 50; GraphLabel = strings.Reference; }
                if (myToken.IndexOf("/vertical_min_tolerance") > -1) { RefMode = 60; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }
                if (myToken.IndexOf("/vertical_max_tolerance") > -1) { RefMode = 70; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }
                if (myToken.IndexOf("/horizontal_min_tolerance") > -1) { RefMode = 80; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }
                if (myToken.IndexOf("/horizontal_max_tolerance") > -1) { RefMode = 90; GraphLabel = strings.Angle; AngleBase = ANGLEBASE.APPDEFAULT; }

                // refDir is not reset above, so a token with neither switch keeps the previous
                // direction; with both, "/rv" wins because it is tested last.
                if (myToken.IndexOf("/rh") > -1) { refDir = DIRECTION.HOR; }
                if (myToken.IndexOf("/rv") > -1) { refDir = DIRECTION.VER; }

                // Runs after the switches that set AngleBase to APPDEFAULT, so whatever it changes
                // is not overwritten by them.
                CheckForAngleDef(myToken, myUnitConverter);

                // Last match wins: "/t2db/t2dc" ends with ChartMode 4, and "/tm" always forces
                // ChartMode 3 with MultiChart 1.
                if (myToken.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (myToken.IndexOf("/t2db") > -1) ChartMode = 2;
                if (myToken.IndexOf("/t2da") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t2dc") > -1) ChartMode = 4;
                if (myToken.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t3da") > -1) ChartMode = 0;
                if (myToken.IndexOf("/t3ds") > -1) ChartMode = 0;
                if (myToken.IndexOf("/tm") > -1) { ChartMode = 3; MultiChart = 1; };

                ScrMode = 0;
                // ScrMode 1 makes DoCalculations and the "#IMAGE" branch read myDataOriginal and
                // its computed angles instead of raw roll fields.
                if (myToken.IndexOf("/scr") > -1 || myToken.IndexOf("/rgui") > -1)
                {
                    ScrMode = 1;
                }
                rvalue = true;
            }
            catch (Exception)
            {

            }
            return rvalue;
        }

        public override bool ScanForCPIData()
        {
            // Continues only if the base scan succeeds; after that the method returns true even if
            // parsing here throws.
            if (!base.ScanForCPIData()) return false;
            try
            {
                // Spaces and parentheses are removed before splitting on commas, so "(a, b, c, V)"
                // gives split[3] == "V" and a vertical direction; the test is case-sensitive, and
                // lower-case values leave refDir unchanged.
                string myToken = token.Replace(" ", "");
                myToken = myToken.Replace("(", "");
                myToken = myToken.Replace(")", "");

                var split = myToken.Split(new char[] { ',' });
                if (split.Length > 3)
                {
                    if (split[3] == "H") refDir = DIRECTION.HOR;
                    else if (split[3] == "V") refDir = DIRECTION.VER;
                }
            }
            catch (Exception) { }

            return true;

        }

        public override bool DoCalculations()
        {
            bool rvalue = false;
            try
            {
                // RefMode 5 has no case here, so calculatedOutPut keeps whatever an earlier call
                // left in it; RefMode 20 yields no output.
                switch (RefMode)
                {

                    // RefMode 6 also leaves calculatedOutPut and its unit type as they were.
                    case 6:
                        break;
                    case 20:
                        calculatedOutPut = null;
                        break;
                    case 10:
                        CalculatedOutPutUnitType = UnitType.LargeDistance;
                        // One length per roll, in roll order, reported as a large distance.
                        calculatedOutPut = new double[myData.Rolls.Count];

                        for (int i = 0; i < myData.Rolls.Count; i++)
                        {
                            calculatedOutPut[i] = myData.Rolls[i].Length;
                        }
                        break;

                    case 30:
                        {
                            // The unit type follows AngleBase; for any other AngleBase value,
                            // CalculatedOutPutUnitType keeps its earlier value.
                            if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                            else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            calculatedOutPut = new double[myData.Rolls.Count];
                            // ScrMode 1 takes the angle from GetVerticalAngle on the original
                            // record, while 0 reads the stored raw angle; both loops are sized by
                            // myData.Rolls.Count.
                            if (ScrMode != 0)
                            {
                                for (int i = 0; i < myData.Rolls.Count; i++)
                                {
                                    calculatedOutPut[i] = myDataOriginal.GetVerticalAngle(i);
                                }
                            }
                            else if (ScrMode == 0)
                            {
                                for (int i = 0; i < myData.Rolls.Count; i++)
                                {
                                    calculatedOutPut[i] = myData.Rolls[i].VerticalAngleRaw;
                                }
                            }
                            break;
                        }
                    case 40:
                        {
                            if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                            else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            calculatedOutPut = new double[myData.Rolls.Count];
                            if (ScrMode != 0)
                            {
                                for (int i = 0; i < myData.Rolls.Count; i++)
                                {
                                    // Same split as the vertical case, using the horizontal getter
                                    // and raw field.
                                    calculatedOutPut[i] = myDataOriginal.GetHorizontalAngle(i);
                                }
                            }
                            else if (ScrMode == 0)
                            {
                                for (int i = 0; i < myData.Rolls.Count; i++)
                                {
                                    calculatedOutPut[i] = myData.Rolls[i].HorizontalAngleRaw;
                                }
                            }
                            break;
                        }
                    case 50:
                        CalculatedOutPutUnitType = UnitType.None;
                        // The reference flag is encoded as 1 for a reference roll and 0 otherwise,
                        // so it can be written and charted as a number.
                        calculatedOutPut = new double[myData.Rolls.Count];
                        if (ScrMode != 0)
                        {
                            for (int i = 0; i < myData.Rolls.Count; i++)
                            {
                                calculatedOutPut[i] = myDataOriginal.Rolls[i].IsRef ? 1 : 0;
                            }
                        }
                        else if (ScrMode == 0)
                        {
                            for (int i = 0; i < myData.Rolls.Count; i++)
                            {
                                calculatedOutPut[i] = myData.Rolls[i].IsRef ? 1 : 0;
                            }
                        }
                        break;
                    case 60:
                    {
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                        // A tolerance limit gives a one-element array; with tolerance type None
                        // the output is null, so "#TBL" writes nothing and "#CHART" draws nothing.
                        if(myData.ToleranceDefinition.VerticalToleranceType != ParallelismToleranceType.None)
                            {
                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.ToleranceDefinition.VerticalMinLimit;
                        }
                        else calculatedOutPut = null;
                        break;
                    }
                case 70:
                    {
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                        // Same rule as the minimum, using the vertical maximum limit.
                        if(myData.ToleranceDefinition.VerticalToleranceType != ParallelismToleranceType.None)
                            {
                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.ToleranceDefinition.VerticalMaxLimit;
                            }
                        else calculatedOutPut = null;

                        break;
                    }
                    case 80:
                    {
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                        // Horizontal minimum limit, present only when a horizontal tolerance type
                        // is set.
                        if(myData.ToleranceDefinition.HorizontalToleranceType != ParallelismToleranceType.None)
                            {
                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.ToleranceDefinition.HorizontalMinLimit;
                            }
                        else calculatedOutPut =  null;
                        break;
                    }
                    case 90:
                    {
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                        // Horizontal maximum limit, with the same null rule.
                        if(myData.ToleranceDefinition.HorizontalToleranceType != ParallelismToleranceType.None)
                        {
                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.ToleranceDefinition.HorizontalMaxLimit;
                        }
                        else calculatedOutPut = null;
                        break;
                    }
                }
                // Runs after every case, including RefMode 0, which matches no case, and cases
                // that leave calculatedOutPut null.
                DoCalculateMinMaxP2P();
                rvalue = true;
            }
            catch (Exception ex)
            {

                // The user sees the exception text, and false makes every caller stop handling the
                // command.
                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + ex.ToString());
                return false;
            }
            return rvalue;
        }


        public override bool InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
        {
            bool rvalue = true;
            // nextRow stays -1 unless a moveDown call below changes it.
            nextRow = -1;
            try
            {
                // A false scan ends the command with false, but an exception from the scan is
                // swallowed and processing continues.
                try
               { if (!ScanForParameters()) return false; }
                catch { };
                switch (VarName)
                {
                    case "#CHART":
                        try
                        {
                            // A failed calculation aborts with false, while a failed CPI scan
                            // returns true, which counts as handled with no output.
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;


                            var Diagram = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                            Diagram.ShowLineLegend = false;
                            Diagram.HorizontalPCnt = 1;
                            if (calculatedOutPut != null)
                            {
                                // NaN means no custom base length is passed to the diagram; only
                                // CUSTOM with a real length sets one and switches the unit type to
                                // custom-reference angles.
                                double AngleBaseLengthX = double.NaN;
                                if( AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                                {
                                    AngleBaseLengthX = AngleBaseLength;
                                    CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                                }
                                else if (AngleBase == ANGLEBASE.APPDEFAULT || AngleBase == ANGLEBASE.GAP)
                                {
                                    // GAP gets the app angle unit and no base length here, unlike
                                    // the "#IMAGE" and "#TBL" branches, which pass per-roll
                                    // lengths.
                                    CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                                }
                                Diagram.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart , Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, AngleBaseLengthX);
                                   var Image = Diagram.GetImage();
                            // The bitmap is put on the clipboard and pasted at range; any
                            // exception in this branch is swallowed, and the command still returns
                            // true.
                            System.Windows.Forms.Clipboard.SetDataObject(Image, true);
                            sheet.Paste(range);
                            }
                        }
                        catch { }
                        break;

                    case "#IMAGE":
                        try
                        {
                            System.Drawing.Bitmap Image = null;
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;

                            double[] basePoints = null;
                            // Base points select the angle reference: none for the app default,
                            // one custom length for CUSTOM, or each roll's length for GAP.
                            CalculatedOutPutUnitType = MyApp.appSettings.UnitTypeAngle;
                            if (AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                            {
                                basePoints = new double[1];
                                basePoints[0] = AngleBaseLength;
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }
                            else if (AngleBase == ANGLEBASE.GAP)
                            {
                                basePoints =new double[myData.Rolls.Count];
                                for (int i=0;i<myData.Rolls.Count;i++)
                                {
                                    basePoints[i] = myData.Rolls[i].Length;
                                }
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }
                            RollParallelityVisual myVisual;

                            // With ScrMode 1 the original record is drawn; otherwise the reference
                            // roll is cleared only while the visual is built and then put back, so
                            // myData keeps its reference roll afterwards.
                            if(ScrMode != 0)
                            {
                                myVisual = new RollParallelityVisual(myDataOriginal, DiagramSizeX, DiagramSizeY);
                            }
                            else
                            {
                                 var refRoll = myData.ReferenceRoll;
                                 myData.ReferenceRoll = null;
                                myVisual = new RollParallelityVisual(myData, DiagramSizeX, DiagramSizeY);
  
                                myData.ReferenceRoll= refRoll;
                            }
                            
                            // An image is drawn only when no data switch was given (RefMode 0);
                            // VER selects a vertical chart, and any other direction selects a
                            // horizontal one.
                            if (RefMode == 0)
                            {
                             var chartType =   refDir == DIRECTION.VER ? RollParallelityVisual.CHARTYPE.VERTICAL : RollParallelityVisual.CHARTYPE.HORIZONTAL;

                                Image = myVisual.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, basePoints, chartType);
                            }
                            // With no image, nothing is pasted and the branch still breaks
                            // normally.
                            if (Image != null)
                            {
                                System.Windows.Forms.Clipboard.SetDataObject(Image, true);
                                sheet.Paste(range);
                                // The bitmap is disposed after pasting, as it is no longer needed.
                                Image.Dispose();
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure here is reported as missing reference points, together
                            // with the token, and ends with false.
                            ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                        break;
                    case "#NUM":
                        // nextRow is set only through moveDown, which is told how many rows are
                        // about to be written.
                        moveDown(range, myData.Rolls.Count, ref nextRow);
                        for (int i = 0; i < myData.Rolls.Count; i++)
                        {
                            // Writes zero-based indices as text: three rolls give "0", "1" and "2"
                            // in row, row+1 and row+2.
                            sheet.Cells[row + i, col].Value2 = (i).ToString();
                        }
                        break;
                    case "#ROLLNAME":
                    case "#ROLL_NAME":
                        moveDown(range, myData.Rolls.Count, ref nextRow);
                        for (int i = 0; i < myData.Rolls.Count; i++)
                        {
                             // Each target cell is unmerged before the roll name is written into
                             // it.
                             sheet.Cells[row + i, col].MergeCells = false;
                            sheet.Cells[row + i, col].Value2 = (myData.Rolls[i].Name);
                        }
                        break;
                case "#TBL":
                        // Parses the token again; its result is ignored here.
                        ScanForParameters();
                        // RefMode 5 ("/roll_name") has no case in DoCalculations, so names are
                        // written directly instead of from calculatedOutPut.
                        if (RefMode == 5)
                        {    moveDown(range, myData.Rolls.Count, ref nextRow);
                        for (int i = 0; i < myData.Rolls.Count;i++)
                        {

                            sheet.Cells[row + i, col].MergeCells = false;
                            sheet.Cells[row + i, col].Value2 = (myData.Rolls[i].Name);
                        } }
                        else
                        {
                            if (!DoCalculations()) return false;
                            if (calculatedOutPut != null)
                            {   
                            // The row count follows the output length: tolerance modes move by 1
                            // and per-roll modes by the number of rolls.
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);
                                
                            // These RefModes hold angles, so base points are chosen by AngleBase
                            // as in "#IMAGE"; all other modes pass null.
                            bool IsNormalAngle = RefMode == 30 || RefMode == 40 || RefMode == 60 || RefMode == 70 || RefMode == 80 || RefMode == 90;
                            if (IsNormalAngle && AngleBase == ANGLEBASE.APPDEFAULT)
                            {
                                if (!DoOutPutCalculations(range, null)) return false;
                            }
                            else if (IsNormalAngle && AngleBase == ANGLEBASE.GAP)
                            {
                                double[] basePoints = new double[myData.Rolls.Count];
                                for (int i = 0; i < myData.Rolls.Count; i++)
                                {
                                    basePoints[i] = myData.Rolls[i].Length;
                                }
                                if (!DoOutPutCalculations(range, basePoints)) return false;
                            }
                            else if (IsNormalAngle && AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                            {
                                if (!DoOutPutCalculations(range, new double[] { AngleBaseLength })) return false;
                            }
                            else
                            {
                                // Non-angle modes, and CUSTOM without a length, write the values
                                // with no base points.
                                if (!DoOutPutCalculations(range, null)) return false;
                            }
                        }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Unexpected errors are logged rather than shown, and the command returns false.
                AddExceptionToLogFile(ex);

                rvalue = false;
            }
            return rvalue;

        }

    }
}
