/*
 * Turns one cardan-shaft alignment record into summary output for an Excel sheet, driven by a
 * command token. SetRecord must run first. It reloads the measurement from the record's file into
 * myData, which every later step reads. InterpretateCommand then calls ScanForParameters to turn
 * the token's slash tags into a mode, a direction and a chart style, and DoCalculations to pick
 * the matching values into calculatedOutPut. The command name then decides what reaches the sheet:
 * a chart, a shaft image (both pasted through the clipboard), label cells or a value table.
 */
using System;
using System.Linq;

using Measurements;
using Measurements.Shaft.Cardan;


using System.IO;

using Excel = Microsoft.Office.Interop.Excel;

namespace EasyLink.Program.Summary.Cardan
{
    class CardanParser : SummaryParser
    {
        /// <summary>
        /// Holds the copy freshly loaded from the record's file, not the object passed to
        /// SetRecord. It is read by DoCalculations and by the #IMAGE, #NUM and #TBL branches.
        /// </summary>
        private ShaftAlignmentCardan myData;

        /// <summary>
        /// If the record's file cannot be loaded, the error is logged and myData is cleared
        /// to null. Later calls then fail inside their own try blocks.
        /// </summary>
        public void SetRecord(ShaftAlignmentCardan newMyData)
        {
            // The passed record is handed to the base class first, so the base setup happens even
            // when loading the file below fails.
            SetMeasureData(newMyData);

            try
            {
                // Loads a new CardanShaftXml instance from the record's FilePath. The unit
                // converter is then taken from the passed record, so displayed units follow the
                // caller's settings.
                myData = (new Measurements.Utilities.Xml.CardanShaftXml()).Load(newMyData.FilePath);
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch (Exception exception)
            {
                myData = null;
                AddExceptionToLogFile(exception);
            }


        }

        /// <summary>
        /// Returns true once all tags are parsed. Any exception is swallowed and gives false, which
        /// makes InterpretateCommand stop with false.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool res = false;

            // Base parsing runs before the cardan-specific tags; its return value is ignored.
            base.ScanForParameters();
            try
            {

                string tok;

                // Tags are matched case-insensitively and with spaces removed, e.g. "/Angle /RV"
                // becomes "/angle/rv".
                tok = token.ToLower().Replace(" ", "");

                // Every setting is reset on each call, so tags from a previous token cannot carry
                // over into this one.
                GraphLabel = "";
                RefMode = -1;
                refDir = DIRECTION.HOR;
                CalcMode = 0; // Absolute --> no BG-SM is subtracted
                MultiChart = 0;
                ChartMode = 0;

                // The total-level label is only a default; any mode tag found below replaces it.
                GraphLabel = strings.TotalLevel;

                ParseForPointSelection(tok); // Must be done always, because same tags are used as for actual meantures

                // Tags are found by substring search, and the mode checks run in the order dist,
                // angle, offset, shim. If several are present the last one wins, e.g. "/dist/shim"
                // gives RefMode 50.
                if (tok.IndexOf("/dist") > -1)
                {
                    RefMode = 0;
                    GraphLabel = strings.Distance;
                }

                if (tok.IndexOf("/angle") > -1)
                {
                    RefMode = 10;
                    GraphLabel = strings.Angle;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                // Runs after the /angle check. If it assigns AngleBase, that value overrides the
                // APPDEFAULT set there.
                CheckForAngleDef(tok, myUnitConverter);

                if (tok.IndexOf("/offset") > -1)
                {
                    RefMode = 20;
                    GraphLabel = strings.Offset; ;
                }

                if (tok.IndexOf("/shim") > -1)
                {
                    RefMode = 50;
                    GraphLabel = strings.Shim;
                }

                // /rv is checked after /rh, so a token carrying both ends up vertical.
                if (tok.IndexOf("/rh") > -1)
                {
                    refDir = DIRECTION.HOR; ;
                }

                if (tok.IndexOf("/rv") > -1)
                {
                    refDir = DIRECTION.VER; ;
                }

                // The chart checks also run in order and the last match wins, e.g. "/t2dl/t2dc"
                // gives ChartMode 4.
                if (tok.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (tok.IndexOf("/t2db") > -1) ChartMode = 2;
                if (tok.IndexOf("/t2da") > -1) ChartMode = 0;
                if (tok.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (tok.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (tok.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (tok.IndexOf("/t2dc") > -1) ChartMode = 4; // cumulative trend graph

                if (tok.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (tok.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (tok.IndexOf("/t3da") > -1) ChartMode = 0;
                if (tok.IndexOf("/t3ds") > -1) ChartMode = 0;

                // /tm is checked last, so it overrides every /t2d* or /t3d* chart mode with a
                // multiple bar trend.
                if (tok.IndexOf("/tm") > -1)
                {
                    ChartMode = 3; // Bar
                    MultiChart = 1; // Trend multiple
                }

                res = true;
            }
            catch
            {
            }
            return res;
        }

        /// <summary>
        /// The return value reports only whether an exception occurred. If SetRecord left myData
        /// null, every mode case throws here, and the error is shown to the user.
        /// </summary>
        public override bool DoCalculations()
        {
            bool res = false;

            try
            {
                // Clearing the output first keeps values from an earlier command out of this
                // result.
                calculatedOutPut = null;

                CalculatedOutPutUnitType = UnitType.None;

                // With RefMode -1 (no mode tag) no case matches, so calculatedOutPut stays null
                // and the unit type stays None. Callers must handle a null output.
                switch (RefMode)
                {
                    case 0:
                        CalculatedOutPutUnitType = UnitType.LargeDistance;

                        // The order here, shaft-to-coupling distance, foot distance, shaft
                        // diameter, matches the three label rows that #NUM writes for RefMode 0.
                        calculatedOutPut = new double[3]
                        {
                            myData.DistanceSM,
                            myData.DistanceF1F2,
                            myData.ShaftDiameterM
                        };

                        break;

                    // If AngleBase is none of APPDEFAULT, GAP or CUSTOM, the unit type stays None
                    // while the angle value is still produced.
                    case 10:

                        // only when angle base default,otherwise use shaft diameter default
                        if (AngleBase == ANGLEBASE.APPDEFAULT)
                            CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM)
                            CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;

                        switch (refDir)
                        {
                            case DIRECTION.HOR:
                                calculatedOutPut = new double[1]
                                {
                                    myData.HorizontalAngle
                                };
                                break;


                            case DIRECTION.VER:

                                calculatedOutPut = new double[1]
                                {
                                    myData.VerticalAngle
                                };

                                break;
                        }

                        break;
                    case 20:
                        CalculatedOutPutUnitType = UnitType.SmallDistance;

                        switch (refDir)
                        {
                            case DIRECTION.HOR:
                                calculatedOutPut = new double[1]
                                {
                                    myData.HorizontalOffset
                                };
                                break;

                            case DIRECTION.VER:

                                calculatedOutPut = new double[1]
                                {
                                    myData.VerticalOffset
                                };

                                break;
                        }

                        break;
                    case 50:
                        CalculatedOutPutUnitType = UnitType.SmallDistance;

                        switch (refDir)
                        {
                            case DIRECTION.HOR:

                                // When foot 1 is locked, foot 2 is the one to shim, so its
                                // adjustment is reported; otherwise foot 1's. The #NUM label uses
                                // the same choice.
                                calculatedOutPut = new double[1];

                                if(myData.Foot1Locked) // Adjust Foot
                                {
                                    calculatedOutPut[0] = myData.GetAdjustFoot2Horiz;
                                }
                                else
                                {
                                    calculatedOutPut[0] = myData.GetAdjustFoot1Horiz;
                                }
                                break;


                            case DIRECTION.VER:

                                calculatedOutPut = new double[1];
                                if (myData.Foot1Locked) // Adjust Foot
                                {
                                    calculatedOutPut[0] = myData.GetAdjustFoot2Vert;
                                }
                                else
                                {
                                    calculatedOutPut[0] = myData.GetAdjustFoot1Vert;
                                }

                                break;
                        }

                        break;


                }

                // Runs even when calculatedOutPut is still null, for example with RefMode -1.
                DoCalculateMinMaxP2P();

                res = true;
            }
            catch (Exception e)
            {
                UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());

                return false;
            }

            return res;
        }

        public override bool InterpretateCommand(Excel.Range range, out int nextRow)
        {
            bool res = true;

            // Stays -1 unless a moveDown call below sets it.
            nextRow = -1;
            
            try
            {
                try
                {
                    if (!ScanForParameters()) return false;
                }
                catch
                {
                }

                // A command name not listed here does nothing and returns true.
                switch (VarName)
                {
                    case "#CHART":


                        try
                        {
                            if (!(DoCalculations())) return false;

                            // When the CPI data scan fails, the chart is skipped but the command
                            // still counts as handled and returns true.
                            if (!(ScanForCPIData())) return true;

                            ViewDiagramLineBar diag = new ViewDiagramLineBar(BKGC, this.DiagramSizeX, DiagramSizeY, Gradient);
                            diag.ShowLineLegend = false;
                            diag.HorizontalPCnt = 1;

                            if (calculatedOutPut != null)
                            {
                                // NaN means no custom base length. GAP uses the shaft diameter
                                // only when it is nonzero, and CUSTOM uses AngleBaseLength only
                                // when it is set. Otherwise NaN is passed on.
                                double baseLength = double.NaN;
                                if (AngleBase == ANGLEBASE.GAP && myData.ShaftDiameterM != 0)
                                {
                                    baseLength = myData.ShaftDiameterM;
                                }
                                else if (AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                                {
                                    baseLength = AngleBaseLength;
                                }

                                diag.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, baseLength);

                                System.Drawing.Bitmap image = diag.GetImage();
                                // The bitmap travels through the system clipboard into the target
                                // range, so the clipboard contents are replaced.
                                System.Windows.Forms.Clipboard.SetDataObject(image, true);
                                sheet.Paste(range, Type.Missing);
                            }

                        }
                        catch
                        {
                        }

                        // Exceptions in chart creation are swallowed, so a failed chart still
                        // returns true.
                        break;

                    case "#IMAGE":

                        try
                        {
                            if (!(DoCalculations())) return false;

                            if (!(ScanForCPIData())) return true;

                            // The unit is forced to AngleFractionShaftDefault here even for offset, shim or distance
                            // modes. It only switches to AngleCustomRefLength when a usable base length is
                            // present.
                            CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;
                            // The same rule as for #CHART chooses the base length, but here it
                            // also picks the unit type.
                            double baseLength = double.NaN;
                            if(AngleBase == ANGLEBASE.GAP && myData.ShaftDiameterM != 0)
                            {
                                baseLength = myData.ShaftDiameterM;
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }
                            else if(AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                            {
                                baseLength = AngleBaseLength;
                                CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                            }
                            
                            UI.CardanShaft.CardanShaftVisual image = new UI.CardanShaft.CardanShaftVisual(myData, DiagramSizeX, DiagramSizeY);
                            System.Drawing.Bitmap img = null;

                            // Only RefMode 0 gives the distance view. Angle, offset, shim and
                            // no-mode tokens all get a coupling view, chosen by refDir, with the
                            // base length.
                            if (RefMode == 0)  // Distance view
                                img = image.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType,
                                                     UI.CardanShaft.CardanShaftVisual.CHARTYPE.DISTANCE, double.NaN);
                            else
                                if (refDir == DIRECTION.HOR)
                                    img = image.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType,
                                                         UI.CardanShaft.CardanShaftVisual.CHARTYPE.COUPLINGHORIZONTAL, baseLength);
                                else
                                    img = image.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType,
                                                         UI.CardanShaft.CardanShaftVisual.CHARTYPE.COUPLINGVERTICAL, baseLength);

                            if (img != null)
                            {
                                System.Windows.Forms.Clipboard.SetDataObject(img, true);
                                sheet.Paste(range, Type.Missing);
                                // The bitmap is disposed right after pasting; the clipboard was
                                // given the copy option.
                                img.Dispose();
                            }

                        }
                        catch(Exception)
                        {
                            // Any failure in this branch is reported to the user with the token,
                            // and the command returns false.
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }

                        break;

                    case "#NUM":

                        // Only labels are written here. The number of rows reserved matches how
                        // many values DoCalculations produced for the mode.
                        if (!(DoCalculations())) return false;

                        switch (RefMode)
                        {
                            case 0: // Shaft and Coupling Distance
                                // Reserves three rows and writes one label per row at row, row+1
                                // and row+2, in the same order as the three distance values.
                                moveDown(range, 3, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.DistanceSC;
                                sheet.Cells[(row + 1), col].Value2 = strings.Distance12;
                                sheet.Cells[(row + 2), col].Value2 = strings.ShaftDiameter;
                                break;
                            case 10: // Angle
                                moveDown(range, 1, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.Angle;
                                break;
                            case 20: // Offset
                                moveDown(range, 1, ref nextRow);
                                sheet.Cells[row, col].Value2 = strings.Offset;
                                break;
                            case 50: // Shim --> Adjust feet
                                moveDown(range, 1, ref nextRow);
                                // Mirrors the choice in DoCalculations: a locked foot 1 means the
                                // value shown is for foot 2.
                                if(myData.Foot1Locked)
                                sheet.Cells[row, col].Value2 = strings.Feet+" 2";
                                else
                                    sheet.Cells[row, col].Value2 = strings.Feet + " 1";
                                break;
                        }

                        break;

                    case "#TBL":

                        // No need to calculate all positions alone for the text output
                        // DoOutPutCalculations will do it
                        if (!(DoCalculations())) return false;

                        // Reserves one row per calculated value. With no mode tag the output is
                        // null, so Count throws, and the outer catch logs it and returns false.
                        moveDown(range, calculatedOutPut.Count(), ref nextRow);

                        // Only angle mode passes a base length to the table, with the same GAP and
                        // CUSTOM conditions as the chart. Every other case passes null.
                        if (RefMode == 10 && AngleBase == ANGLEBASE.GAP && myData.ShaftDiameterM != 0)
                        {
                            if (!(DoOutPutCalculations(range, new double[] { myData.ShaftDiameterM }, true))) return false;
                        }
                        else if (RefMode == 10 && AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                        {
                            if (!(DoOutPutCalculations(range, new double[] { AngleBaseLength }, true))) return false;
                        }
                        else
                        {
                            if (!(DoOutPutCalculations(range, null, true))) return false;
                        }

                        break;
                }


            }
            catch(Exception exception)
            {
                // Errors that escape the inner handlers are only written to the log file, not
                // shown to the user.
                AddExceptionToLogFile(exception);
                res = false;
            }

            return res;
        }
    }
}
