/*
 * Fills Excel template cells, charts and pictures from one vertical-shaft flange-mounted alignment
 * record, driven by command tokens found in the sheet. SetRecord must run first so that myData
 * holds the record. InterpretateCommand then calls ScanForParameters, which turns the switches in
 * the token into RefMode, refDir, ChartMode, MultiChart, AngleBase and GraphLabel. For the output
 * commands, DoCalculations then fills calculatedOutPut from myData according to RefMode. The
 * command name in VarName decides whether cells are written, a chart or picture is pasted through
 * the clipboard, or rows are written by the base class's DoOutPutCalculations.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Measurements;
using Measurements.Utilities.Xml;
using EasyLink.Program.UI.VerticalShaft;
using System.Windows.Forms;

namespace EasyLink.Program.Summary.VerticalShaft
{
    /// <summary>
    /// Works on state held by SummaryParser, such as token, sheet, row, col, calculatedOutPut and
    /// the mode enums; the overrides here only fill and read that state.
    /// </summary>
    internal class VerticalShaftParser : SummaryParser
    {
        /// <summary>
        /// Stays null until SetRecord runs; any command that reads its members before then throws,
        /// and the surrounding catch blocks turn that into a false result.
        /// </summary>
        private Measurements.Shaft.Vertical.QUABETRO_ShaftAlignmentFlangeMounted myData;

        public void SetRecord(Measurements.Shaft.Vertical.QUABETRO_ShaftAlignmentFlangeMounted newMyData)
        {
            SetMeasureData(newMyData);
            try
            {
                // The record is reloaded from its file so the calculations use the saved values;
                // if loading fails the error is logged and myData falls back to the passed record.
                myData = VerticalShaftXml.Load(newMyData.FilePath);
                // The converter is copied from the passed record so the reloaded record converts
                // units the same way as the caller's record.
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch (Exception e)
            {
                myData = newMyData;
                AddExceptionToLogFile(e);
            }
        }

        /// <summary>
        /// Every call resets the modes to their defaults, then each switch found in the token
        /// overrides them. Switches are tested in the fixed order of this code, not the order they
        /// appear in the token, so a later test wins: "/Angle /Shim" ends with RefMode SHIM and
        /// label Shim, while AngleBase stays APPDEFAULT.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool ok = false;
            base.ScanForParameters();
            try
            {
                // Lowercasing and removing spaces lets "/T2D B" match "/t2db".
                string tokenLower = token.ToLower().Replace(" ", "");
                GraphLabel = "";
                RefMode = REFMODE.NUM;
                CalcMode = CALCMODE.ALL;
                MultiChart = MULTICHART.SINGLE;

                // ChartMode starts at 0, the same value that the /t2da, /t2ds, /t2dp, /t2dx and
                // /t3d switches set.
                ChartMode = 0;
                GraphLabel = strings.TotalLevel;

                ParseForPointSelection(tokenLower);

                // IndexOf matches anywhere in the token, so a longer switch such as "/distance"
                // also counts as "/dist".
                if (tokenLower.IndexOf("/dist") > -1)
                {
                    RefMode = REFMODE.NUM;
                    GraphLabel = strings.Distance;
                }

                if (tokenLower.IndexOf("/angle") > -1)
                {
                    RefMode = REFMODE.ANGLE;
                    GraphLabel = strings.Angle;
                    // AngleBase is given a default only when "/angle" is present, but
                    // CheckForAngleDef below runs for every token.
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }
                CheckForAngleDef(tokenLower, myUnitConverter);

                if (tokenLower.IndexOf("/offset") > -1) { RefMode = REFMODE.OFFSET; GraphLabel = strings.Offset; }
                if (tokenLower.IndexOf("/shim") > -1) { RefMode = REFMODE.SHIM; GraphLabel = strings.Shim; }
                if (tokenLower.IndexOf("/coupling") > -1) { RefMode = REFMODE.COUPLING; GraphLabel = strings.Coupling; }

                // refDir is not reset in this method, so without /r93 or /r612 it keeps its
                // earlier value; DoCalculations treats any value other than VER as horizontal.
                if (tokenLower.IndexOf("/r93") > -1) refDir = DIRECTION.HOR;
                if (tokenLower.IndexOf("/r612") > -1) refDir = DIRECTION.VER;

                if (tokenLower.IndexOf("/t2dl") > -1) ChartMode = CHARTMODE.LAS;
                if (tokenLower.IndexOf("/t2db") > -1) ChartMode = CHARTMODE.BAR;
                if (tokenLower.IndexOf("/t2da") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t2dx") > -1) ChartMode = 0;

                if (tokenLower.IndexOf("/t2dc") > -1) ChartMode = CHARTMODE.CPL;
                if (tokenLower.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t3da") > -1) ChartMode = 0;
                if (tokenLower.IndexOf("/t3ds") > -1) ChartMode = 0;

                // Tested last, so "/tm" overrides any chart mode set by the /t2d or /t3d switches
                // and also turns on multi-measurement charts.
                if (tokenLower.IndexOf("/tm") > -1)
                {
                    ChartMode = CHARTMODE.LAS;
                    MultiChart = MULTICHART.MULTIMEAS;
                }

                // The method returns true only when nothing threw; the empty catch leaves ok
                // false. The result of base.ScanForParameters is not used.
                ok = true;
            }
            catch { }
            return ok;
        }

        /// <summary>
        /// Picks the output values and their unit type from RefMode. For example, SHIM with 4
        /// flange bolts gives an array of 4, where element j holds GetShims(j + 1), so bolt numbers
        /// start at 1. OFFSET and SHIM keep the SmallDistance unit set at the start.
        /// </summary>
        public override bool DoCalculations()
        {
            bool ok = false;
            try
            {
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.SmallDistance;

                switch (RefMode)
                {
                    case REFMODE.NUM:
                        // The three values are in a fixed order that matches the labels written by
                        // "#NUM" in REFMODE.NUM.
                        calculatedOutPut = new double[3];
                        CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;
                        calculatedOutPut[0] = myData.DistanceSC;
                        calculatedOutPut[1] = myData.DistanceSM;
                        calculatedOutPut[2] = myData.DiameterCoupling;
                        break;
                    case REFMODE.ANGLE:
                        // If AngleBase is none of APPDEFAULT, GAP or CUSTOM, the unit stays
                        // SmallDistance.
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionShaftDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                        switch (refDir)
                        {
                            case DIRECTION.VER:
                                calculatedOutPut = new double[1];
                                calculatedOutPut[0] = myData.VerticalAngle;
                                break;
                            default:
                                calculatedOutPut = new double[1];
                                calculatedOutPut[0] = myData.HorizontalAngle;
                                break;
                        }
                        break;
                    case REFMODE.OFFSET:
                        // Both branches below replace this two-element array, so offset output
                        // always holds exactly one value.
                        calculatedOutPut = new double[2];
                        switch (refDir)
                        {
                            case DIRECTION.VER:
                                calculatedOutPut = new double[1];
                                calculatedOutPut[0] = myData.VerticalOffset;
                                break;
                            default:
                                calculatedOutPut = new double[1];
                                calculatedOutPut[0] = myData.HorizontalOffset;
                                break;
                        }
                        break;
                    case REFMODE.SHIM:
                        calculatedOutPut = new double[myData.FlangeBolts];
                        for (int j = 0; j < myData.FlangeBolts; j++)
                        {
                            calculatedOutPut[j] = myData.GetShims(j + 1);
                        }
                        break;
                    // COUPLING only sets the unit type; calculatedOutPut stays null, so "#CHART"
                    // draws nothing and "#TBL" writes no rows.
                    case REFMODE.COUPLING:
                        if (AngleBase == ANGLEBASE.APPDEFAULT) CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionShaftDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM) CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                        break;
                }

                DoCalculateMinMaxP2P();

                ok = true;
            }
            catch (Exception e)
            {
                EasyLink.Program.UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
                return false;
            }
            return ok;
        }

        /// <summary>
        /// nextRow starts at -1 and changes only through the moveDown calls in "#NUM" and "#TBL".
        /// </summary>
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool ok = true;
            nextRow = -1;
            try
            {
                // A false from ScanForParameters ends the command with false; an exception thrown
                // from it is swallowed, and the command goes on with whatever state is already
                // set.
                try { if (!ScanForParameters()) return false; }
                catch { }

                // A VarName that matches no case writes nothing and returns true.
                switch (VarName)
                {
                    case "#NROFBOLT":
                        sheet.Cells[row, col].Value2 = myData.FlangeBolts;
                        break;
                    case "#CHART":
                        try
                        {
                            // A false from DoCalculations fails the command, but a false from
                            // ScanForCPIData returns true, so the command counts as done without a
                            // chart.
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;

                            ViewDiagramLineBar d = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);

                            d.ShowLineLegend = false;
                            d.HorizontalPCnt = 1;
                            d.ShowHorizontalPCnt = false;
                            if (calculatedOutPut != null)
                            {
                                // The angle base is the coupling diameter for GAP when it is not
                                // 0, or AngleBaseLength for CUSTOM when it is set; otherwise it
                                // stays NaN. For example, GAP with DiameterCoupling 0 passes NaN
                                // to Create.
                                double angBase = double.NaN;
                                if ((AngleBase == ANGLEBASE.GAP) && (myData.DiameterCoupling != 0)) angBase = myData.DiameterCoupling;
                                else if ((AngleBase == ANGLEBASE.CUSTOM) && !double.IsNaN(AngleBaseLength)) angBase = AngleBaseLength;

                                d.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, angBase);

                                System.Drawing.Bitmap img = d.GetImage();
                                // Passing true keeps the bitmap on the clipboard after the program
                                // exits; sheet.Paste then places it at the command's range.
                                Clipboard.SetDataObject(img, true);
                                sheet.Paste(range);
                            }
                        }
                        catch { }
                        break;
                    case "#IMAGE":
                       try {
                            VerticalShaftVisual s = null;
                            System.Drawing.Bitmap img = null;

                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;

                            // The unit starts as the shaft default angle and changes to the custom
                            // reference length only when one of the two angle bases below is
                            // found.
                            CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;

                            double angBase = double.NaN;
                            if ((AngleBase == ANGLEBASE.GAP) && (myData.DiameterCoupling != 0))
                            {
                                angBase = myData.DiameterCoupling;
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }
                            else if ((AngleBase == ANGLEBASE.CUSTOM) && !double.IsNaN(AngleBaseLength))
                            {
                                angBase = AngleBaseLength;
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }

                            s = new VerticalShaftVisual(myData, DiagramSizeX, DiagramSizeY);

                            // NUM draws the distance view and SHIM draws the shim view in
                            // SmallDistance. Every other mode, including ANGLE, OFFSET and
                            // COUPLING, draws the coupling view: HOR, set by /r93, gives
                            // COUPLING93, and anything else gives COUPLING612.
                            if (RefMode == REFMODE.NUM)
                                img = s.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, VerticalShaftVisual.CHARTYPE.DISTANCE, double.NaN);
                            else if (RefMode == REFMODE.SHIM)
                                img = s.GetImage(DiagramSizeX, DiagramSizeY, BKGC, UnitType.SmallDistance, VerticalShaftVisual.CHARTYPE.SHIM, double.NaN);
                            else
                            {
                                if (refDir == DIRECTION.HOR)
                                    img = s.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, VerticalShaftVisual.CHARTYPE.COUPLING93, angBase);
                                else
                                    img = s.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, VerticalShaftVisual.CHARTYPE.COUPLING612, angBase);
                            }
                            if (img != null)
                            {
                                Clipboard.SetDataObject(img, true);
                                sheet.Paste(range);
                                // The bitmap is disposed only after it has been pasted.
                                if (img != null) { img.Dispose(); }
                            }
                        }
                        catch (Exception)
                        {
                            // Every failure in this case is reported as missing reference points
                            // and returns false.
                            EasyLink.Program.UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                        break;
                    // Writes only row labels, without calling DoCalculations; moveDown first
                    // reserves as many rows as labels. COUPLING writes nothing here.
                    case "#NUM":

                        switch (RefMode)
                        {
                            case REFMODE.NUM:
                                moveDown(range, 3, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.DistanceSC;
                                sheet.Cells[row + 1, col].Value2 = strings.DistanceSM;
                                sheet.Cells[row + 2, col].Value2 = strings.CouplingDiameter;
                                break;
                            case REFMODE.ANGLE:
                                moveDown(range, 1, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.Angle;
                                break;
                            case REFMODE.OFFSET:
                                moveDown(range, 1, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.Offset;
                                break;
                            case REFMODE.SHIM:
                                // For example, 6 flange bolts produce six rows labelled
                                // strings.Bolt followed by 1 through 6.
                                moveDown(range, myData.FlangeBolts, ref nextRow);
                                for (int j = 0; j < myData.FlangeBolts; j++)
                                {
                                    sheet.Cells[row + j, col].Value2 = strings.Bolt + " " + (j + 1).ToString();
                                }
                                break;
                        }
                        break;
                    case "#TBL":

                        if (DoCalculations())
                        {
                            // Null output, as in COUPLING, leaves the table empty and the command
                            // returns true.
                            if (calculatedOutPut == null) break;
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);

                            // The angle base is passed as a one-element array under the same rules
                            // as "#CHART"; for any other case null is passed.
                            if ((RefMode == REFMODE.ANGLE) && (AngleBase == ANGLEBASE.GAP) && (myData.DiameterCoupling != 0))
                            {
                                if (!DoOutPutCalculations(range, new double[] { myData.DiameterCoupling }, true)) return false;
                            }
                            else if ((RefMode == REFMODE.ANGLE) && (AngleBase == ANGLEBASE.CUSTOM) && !double.IsNaN(AngleBaseLength))
                            {
                                if (!DoOutPutCalculations(range, new double[] { AngleBaseLength }, true)) return false;
                            }
                            else
                            {
                                if (!DoOutPutCalculations(range, null, true)) return false;
                            }
                        }
                        else return false;
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from any case end up here, are logged, and give false; the early
                // returns above skip this path.
                AddExceptionToLogFile(e);
                ok = false;
            }
            return ok;
        }
    }
}
