/*
 * Turns one BTA measurement record into spreadsheet output, driven by a command token. SetRecord
 * loads the record, and ScanForParameters reads slash switches from the token into mode fields.
 * DoCalculations turns the chosen mode into an output array with a unit type. InterpretateCommand
 * runs the scan and calculation for the command in VarName, then writes a chart, a picture, a
 * label column or a table at the given Excel range. The calls depend on this order: DoCalculations
 * reads RefMode and refDir from the scan and myData from SetRecord.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Measurements;
using Measurements.BTA;
using EasyLink.Program.UI;
using Measurements.Utilities;

namespace EasyLink.Program.Summary.BTA
{
    class BTAParser : SummaryParser
    {
        /// <summary>
        /// Record used by every calculation. It stays null until SetRecord runs, so DoCalculations
        /// throws before that and returns false from its catch.
        /// </summary>
        Measurements.BTA.BTA myData;
        public void SetRecord(Measurements.BTA.BTA newMyData)
        {
            // SetMeasureData is given the caller's instance, whether or not the reload below
            // succeeds.
            SetMeasureData(newMyData);
            try
            {
                myData = new Measurements.BTA.BTA();
                Measurements.Utilities.Xml.BTACalculationsSaveLoad myMeasurement = new Measurements.Utilities.Xml.BTACalculationsSaveLoad();
                // The record is reloaded from its file and only the unit converter is carried over
                // from the caller's instance. If loading throws, the error is logged and myData
                // falls back to the caller's instance.
                myData = myMeasurement.LoadFile(newMyData.FilePath);
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch (Exception err)
            {
                myData = newMyData;
                AddExceptionToLogFile(err);
            }
        }


        /// <summary>
        /// Resets all mode fields, then sets them from switches found anywhere in the token. It
        /// returns true when parsing completes and false only if an exception was thrown.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool retval = false;
            base.ScanForParameters();

            try
            {
                // Lower-casing and removing spaces makes matching ignore case and spacing; for
                // example "/Angle /RV" becomes "/angle/rv".
                string rToken = token.ToLower().Replace(" ", "");
                GraphLabel = "";
                RefMode = -1;
                refDir = DIRECTION.HOR;
                CalcMode = 0;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel = "";

                ParseForPointSelection(rToken);

 
                // The mode checks run in this order and each match overwrites the last, so a token
                // holding both "/dist" and "/shim" ends with RefMode 30. With none of the four
                // switches, RefMode stays -1 and DoCalculations produces no output.
                if (rToken.IndexOf("/dist") > -1)
                {
                    RefMode = 0;
                    GraphLabel = strings.Distance;
                }
                if (rToken.IndexOf("/angle") > -1)
                {
                    RefMode = 10;
                    GraphLabel = strings.Angle;
                }
                if (rToken.IndexOf("/offset") > -1)
                {
                    RefMode = 20;
                    GraphLabel = strings.Offset;
                }
                if (rToken.IndexOf("/shim") > -1)
                {
                    RefMode = 30;
                    GraphLabel = strings.Shim;
                }
                // "/rh" and "/rv" set the direction and also replace the mode label, so
                // "/angle/rv" gives RefMode 10, refDir VER and the label Vertical.
                if (rToken.IndexOf("/rh") > -1)
                {
                    refDir = DIRECTION.HOR;
                    GraphLabel = strings.Horizontal;
                }
                if (rToken.IndexOf("/rv") > -1)
                {
                    refDir = DIRECTION.VER;
                    GraphLabel = strings.Vertical;
                }

                // Matching is by substring and the last matching line wins. "/t2dc" gives 4,
                // "/t2db" gives 2 and "/t2dl" gives 3; every other listed 2D or 3D switch gives 0,
                // the same as having no switch.
                if (rToken.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (rToken.IndexOf("/t2db") > -1) ChartMode = 2;

                if (rToken.IndexOf("/t2da") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t2dc") > -1) ChartMode = 4;

                if (rToken.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t3da") > -1) ChartMode = 0;
                if (rToken.IndexOf("/t3ds") > -1) ChartMode = 0;
                // "/tm" is checked last, so it overrides any chart switch with ChartMode 3 and
                // also sets MultiChart to 1.
                if (rToken.IndexOf("/tm") > -1)
                {
                    ChartMode = 3;
                    MultiChart = 1;
                }
                retval = true;
            }
            catch (Exception err)
            {
 
            }

            return retval;
        }

        /// <summary>
        /// Clears the previous output, then fills calculatedOutPut according to RefMode and refDir
        /// and sets the unit type that chart creation receives. It returns false after showing any
        /// exception to the user.
        /// </summary>
        public override bool DoCalculations()
        {
            bool retval = false;

            try
            {
                calculatedOutPut = null;
                CalculatedOutPutUnitType = UnitType.None;


                // RefMode -1 matches no case, so calculatedOutPut stays null; DoCalculateMinMaxP2P
                // still runs and the method returns true.
                switch (RefMode)
                {
                    case 0: //Distance
                        {
                            // The three values come in a fixed order: distance in feet, then the
                            // two disc thicknesses. #NUM writes three labels in the same order.
                            calculatedOutPut = new double[3];
                            CalculatedOutPutUnitType = UnitType.LargeDistance;

                            calculatedOutPut[0] = myData.DistanceFeets;

                            double offsetA = 0;
                            double offsetB = 0;
                            myData.GetDiscThickness(out offsetA, out offsetB);

                            calculatedOutPut[1] = offsetA;
                            calculatedOutPut[2] = offsetB;
                        } break;
                    case 10: //Angle
                        {
                            calculatedOutPut = new double[1];
                            CalculatedOutPutUnitType = UnitType.AngleDegreesBTA;

                            switch (refDir)
                            {
                                case DIRECTION.HOR:
                                    {
                                        calculatedOutPut[0] = myData.HorizontalAngleDegrees;
                                    } break;
                                default:
                                    {
                                        calculatedOutPut[0] = myData.VerticalAngleDegrees;
                                    } break;
                            }
                        } break;
                    case 20: //Offset
                        {
                            CalculatedOutPutUnitType = UnitType.SmallDistance;
                            double offsetA = 0;
                            double offsetB = 0;

                            // Only the horizontal direction fills a value. With refDir VER the
                            // unit type is set but calculatedOutPut stays null.
                            switch (refDir)
                            {
                                case DIRECTION.HOR:
                                    {
                                        myData.GetDiscThickness(out offsetA, out offsetB);
                                        calculatedOutPut = new double[1];
                                        // Offset is corrected by the difference between the two
                                        // thicknesses; for example Offset 0.50, offsetA 0.10 and
                                        // offsetB 0.30 give 0.50 - 0.20 = 0.30.
                                        calculatedOutPut[0] = myData.Offset - (offsetB - offsetA);
                                    } break;
                            }
                        } break;
                    case 30: //Shim
                        {
                            calculatedOutPut = new double[1];
                            CalculatedOutPutUnitType = UnitType.SmallDistance;
                            switch (refDir)
                            {
                                case DIRECTION.HOR:
                                    {
                                        // Shim mode reports only the foot 1 adjustment, horizontal
                                        // or vertical by refDir.
                                        calculatedOutPut[0] = myData.HorizontalAdjustmentFoot1; ;
                                    } break;
                                default:
                                    {
                                        calculatedOutPut[0] = myData.VerticalAdjustmentFoot1;
                                    } break;
                            }
                        } break;
                }

                // Runs after every branch, including when no branch filled the array.
                DoCalculateMinMaxP2P();

                retval = true;
            }
            catch (Exception err)
            {
                // A failure here is shown to the user with the full exception text rather than
                // written to the log.
                ProgramTopWindow.ShowMessageToUser(strings.Error +" " + err.ToString());
                return false;
            }

            return retval;
        }

        /// <summary>
        /// Returns true unless a step fails, including when VarName matches no command. nextRow
        /// stays -1 unless moveDown changes it in #NUM or #TBL.
        /// </summary>
        public override bool InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
        {
            bool retval = true;
            nextRow = -1;


            try
            {
                try
                {
                    // A false scan result ends the command. An exception from the scan is
                    // swallowed, and processing goes on with whatever the fields held when it was
                    // thrown.
                    if (!ScanForParameters()) return false;
                }
                catch
                {
                }

                switch (VarName)
                {
                    case "#CHART": 
                        {
                            try
                            {
                                if (!DoCalculations()) return false;
                                // When ScanForCPIData returns false, the command ends with true
                                // and nothing is drawn.
                                if (!ScanForCPIData()) return true;


                                ViewDiagramLineBar viewChart = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                                viewChart.ShowLineLegend = false;
                                viewChart.HorizontalPCnt = 1;

                                // The chart is drawn only when DoCalculations produced values. For
                                // RefMode -1 or a vertical offset nothing is pasted, yet the
                                // command still succeeds.
                                if (calculatedOutPut != null)
                                {
                                    viewChart.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, double.NaN);

                                    System.Drawing.Bitmap inmemImage = viewChart.GetImage();

                                    // The bitmap reaches the sheet through the clipboard.
                                    // SetDataObject with copy set to true places data that stays
                                    // after the application exits, and sheet.Paste inserts it at
                                    // range, so the user's clipboard contents are replaced.
                                    System.Windows.Forms.Clipboard.SetDataObject(inmemImage, true);
                                    sheet.Paste(range);
                                }
                            }
                            catch (Exception err)
                            {
                                AddExceptionToLogFile(err);
                                return false;
                            }
                        } break;
                    case "#IMAGE": 
                        {
                            try
                            {
                                System.Drawing.Bitmap inmemBmp = null;
                                if (!DoCalculations()) return false;
                                if (!ScanForCPIData()) return true;
                                EasyLink.Program.UI.BTA.BTAVisual visual = new EasyLink.Program.UI.BTA.BTAVisual(myData, DiagramSizeX, DiagramSizeY);
                                // RefMode 0 selects the distance picture. Every other mode,
                                // including -1, picks the horizontal or vertical coupling picture
                                // by refDir.
                                if (RefMode == 0)
                                {
                                    inmemBmp = visual.GetImage(DiagramSizeX, DiagramSizeY, BKGC, EasyLink.Program.UI.BTA.BTAVisual.CHARTYPE.DISTANCE);
                                }
                                else
                                {
                                    if (refDir == DIRECTION.HOR) inmemBmp = visual.GetImage(DiagramSizeX, DiagramSizeY, BKGC, EasyLink.Program.UI.BTA.BTAVisual.CHARTYPE.COUPLINGHORIZONTAL);
                                    else inmemBmp = visual.GetImage(DiagramSizeX, DiagramSizeY, BKGC, EasyLink.Program.UI.BTA.BTAVisual.CHARTYPE.COUPLINGVERTICAL);
                                }
                                if (inmemBmp != null)
                                {
                                    System.Windows.Forms.Clipboard.SetDataObject(inmemBmp, true);
                                    sheet.Paste(range);
                                    // The bitmap is disposed once pasted, because the clipboard
                                    // was handed its own copy.
                                    inmemBmp.Dispose();
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure in this branch is reported as missing reference
                                // points, whatever its real cause.
                                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                                return false;
                            }
                        } break;
                    case "#NUM":
                        {
                            if (!DoCalculations()) return false;
                            // #NUM writes only the row labels, not the values. moveDown gets the
                            // same count as the mode's output length, 3 for distance and 1
                            // otherwise, and may update nextRow.
                            switch (RefMode)
                            {
                                case 0:	// Distance
                                    {
                                        moveDown(range, 3, ref nextRow); 
                                        sheet.Cells[row, col].Value2 = strings.Feet; 
                                        sheet.Cells[row + 1, col].Value2 = strings.ThicknessMovable; 
                                        sheet.Cells[row + 2, col].Value2 = strings.ThicknessStationary; 
                                    } break;
                                case 10: //Angle
                                    {
                                        moveDown(range, 1, ref nextRow); 
                                        sheet.Cells[row, col].Value2 = strings.Angle; 
                                    } break;
                                case 20: // Offset
                                    {
                                        moveDown(range, 1, ref nextRow); 
                                        sheet.Cells[row, col].Value2 = strings.Offset;
                                    } break;
                                case 30: // Shim
                                    {
                                        moveDown(range, 1, ref nextRow); 
                                        // The single shim value comes from the foot 1 adjustment,
                                        // hence the "1" in the label.
                                        sheet.Cells[row, col].Value2 = strings.Feet + " 1";
                                    } break;
                            }

                        } break;
				    case "#TBL": 
                        {
                            if (!DoCalculations()) return false;
                            // If calculatedOutPut is null, Count() throws; the outer catch then
                            // logs the exception and the command returns false.
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);
                            if (!DoOutPutCalculations(range, null, true)) return false;
                        } break;
                }
            }
            catch (Exception err)
            {
                // Errors outside the inner branch catches are logged, not shown, and the command
                // reports false.
                AddExceptionToLogFile(err);
                retval = false;
            }

            return retval;

        }


    }
}
