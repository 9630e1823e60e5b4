/*
 * Produces spreadsheet output from a squareness measurement record according to a command token.
 * SetRecord reloads the record from its file. ScanForParameters reads the reference mode (distance
 * or angle), the direction, the chart style and the angle base from the token, and DoCalculations
 * turns these into one value with its unit type. InterpretateCommand ties the steps together for
 * each command kind, pasting a chart or a record picture through the clipboard, or writing a label
 * or a table through inherited helpers. The direction picks which of the two measured distances is
 * reported, and the larger of the two is the reference length for a GAP angle base.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using EasyLink.Program.UI;
using EasyLink.Program.UI.Squarness;
using EasyLink.Program;
using System.Drawing;

namespace EasyLink.Program.Summary.Squarness
{
    /// <summary>
    /// Uses the same inherited token, sheet and output state as other SummaryParser subclasses.
    /// Here the reference mode and the direction are held separately, in RefMode and refDir.
    /// </summary>
    public class SquarnessParser : SummaryParser
    {
        /// <summary>
        /// Record used by DoCalculations and by the reference length lookups. Only SetRecord sets
        /// it, to the loaded copy or, on failure, to the passed record.
        /// </summary>
        private Measurements.Squarness.Squarness myData;

        /// <summary>
        /// The record is handed to the base class first, so base settings are in place even if
        /// reloading the file fails. On failure the exception is logged and myData falls back to
        /// the caller's record as passed.
        /// </summary>
        public void SetRecord(Measurements.Squarness.Squarness newMyData)
        {
            SetMeasureData(newMyData);

            try
            {
                Measurements.Squarness.Squarness newData = new Measurements.Squarness.Squarness();

                // Loads from the path stored on the passed record; the loaded copy then takes the
                // caller's UnitConverter, whose UnitSystem later decides between 25.4 and 1000.
                Measurements.Utilities.Xml.SquarnessXml xmlLoad = new Measurements.Utilities.Xml.SquarnessXml();
                myData = xmlLoad.Load(newMyData.FilePath);
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch (Exception e)
            {
                // The exception is logged before the fallback, so the log records a failure even
                // though the command can still run on the passed record.
                AddExceptionToLogFile(e);
                myData = newMyData;
            }
        }

        /// <summary>
        /// Mode and direction are independent: "/dist" or "/angle" sets RefMode, and "/rh" or "/rv"
        /// sets refDir. The direction checks run later and overwrite the label, so "/angle/rv"
        /// reports an angle labelled Vertical. RefMode resets to DISTANCE on every scan, but refDir
        /// is assigned only when "/rh" or "/rv" appears. Returns false only when the try throws.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool res = false;

            // Runs outside the try, so an exception from the base scan reaches the caller rather
            // than becoming false.
            base.ScanForParameters();

            try
            {

                // Lower-casing and removing spaces make the option matching ignore case and
                // spacing.
                string lastUsedToken = token.ToLower().Replace(" ", "");
                // Defaults before any option is read: distance mode, total calc mode, a single
                // chart, chart mode 0 and the total-level label.
                GraphLabel = "";
                RefMode = REFERENCES.DISTANCE;
                CalcMode = CALCMODE.TOTAL;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel = strings.TotalLevel;

                ParseForPointSelection(lastUsedToken);

                //-----Settings
                if (lastUsedToken.IndexOf("/dist") > -1)
                {
                    RefMode = REFERENCES.DISTANCE;
                    GraphLabel = strings.Distance;
                }

                // Selecting angle mode also resets the angle base to APPDEFAULT, which
                // CheckForAngleDef below can still change.
                if (lastUsedToken.IndexOf("/angle") > -1)
                {
                    RefMode = REFERENCES.ANGLE;
                    GraphLabel = strings.Angle;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                if (lastUsedToken.IndexOf("/rh") > -1)
                {
                    refDir = DIRECTION.HOR;
                    GraphLabel = strings.Horizontal;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                if (lastUsedToken.IndexOf("/rv") > -1)
                {
                    refDir = DIRECTION.VER;
                    GraphLabel = strings.Vertical;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                // Runs after every reset of AngleBase above, so nothing later in this method
                // overwrites what it sets.
                CheckForAngleDef(lastUsedToken, myUnitConverter);

                // Codes: 3 for line, 2 for bar, 4 for circle, and 0 for the area variants and all
                // 3D styles. The later check wins, so "/t2dc/t2dl" gives 4.
                if (lastUsedToken.IndexOf("/t2dl") > -1) ChartMode = 3;  //line
                if (lastUsedToken.IndexOf("/t2db") > -1) ChartMode = 2;  //bar
                if (lastUsedToken.IndexOf("/t2da") > -1) ChartMode = 0;  //area
                if (lastUsedToken.IndexOf("/t2ds") > -1) ChartMode = 0;  //area+bar
                if (lastUsedToken.IndexOf("/t2dp") > -1) ChartMode = 0;  //area+bar single
                if (lastUsedToken.IndexOf("/t2dx") > -1) ChartMode = 0;  //area+cap
                if (lastUsedToken.IndexOf("/t2dc") > -1) ChartMode = 4;  //circle


                if (lastUsedToken.IndexOf("/t3dc") > -1) ChartMode = 0;  //3d circle
                if (lastUsedToken.IndexOf("/t3dl") > -1) ChartMode = 0;  //3d line
                if (lastUsedToken.IndexOf("/t3da") > -1) ChartMode = 0;  //3d area
                if (lastUsedToken.IndexOf("/t3ds") > -1) ChartMode = 0;  //3d area

                // Last check: "/tm" forces line mode 3 and MultiChart 1, whatever chart style was
                // picked above.
                if (lastUsedToken.IndexOf("/tm") > -1)
                {
                    ChartMode = 3;  //line
                    MultiChart = 1;
                }

                res = true;
            }
            catch
            {
            }

            return res;

        }

        /// <summary>
        /// Reports one value chosen by RefMode and refDir: a distance in large-distance units, or
        /// Angle with a unit taken from AngleBase. Example: the token "/dist/rv" gives Distance3_4.
        /// Other RefMode values leave the output null and the unit None. Errors show the exception
        /// text to the user and return false.
        /// </summary>
        public override bool DoCalculations()
        {
            bool res = false;

            try
            {
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.None;

                switch (RefMode)
                {
                    case REFERENCES.DISTANCE:

                        calculatedOutPut = new double[1];
                        CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;

                        // Any refDir other than HOR selects Distance3_4.
                        if (refDir == DIRECTION.HOR)
                        {
                            calculatedOutPut[0] = myData.Distance1_2;
                        }
                        else
                        {
                            calculatedOutPut[0] = myData.Distance3_4;
                        }

                        break;

                    case REFERENCES.ANGLE:

                        // An angle base outside APPDEFAULT, GAP and CUSTOM leaves the unit at None
                        // while the angle is still reported.
                        if (AngleBase == ANGLEBASE.APPDEFAULT)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSquarenessDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;

                        calculatedOutPut = new double[1];

                        if (refDir == DIRECTION.HOR)
                        {
                            calculatedOutPut[0] = myData.Angle;
                        }
                        else
                        {
                            calculatedOutPut[0] = myData.Angle;
                        }

                        break;

                }

                // Called only after the value and unit are set.
                DoCalculateMinMaxP2P();

                res = true;
            }
            catch (Exception e)
            {
                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
                return false;
            }

            return res;
        }

        /// <summary>
        /// Handles one command, chosen by VarName, that writes at range. nextRow stays -1 unless
        /// moveDown changes it. Returns false on a failed scan, a failed calculation or an image
        /// error. It returns true when ScanForCPIData refuses, when the chart step throws, or when
        /// no case matches.
        /// </summary>
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool res = true;
            nextRow = -1;

            try
            {
                try
                {
                    // An exception from the scan is swallowed and the command goes on with the
                    // current settings; only an explicit false stops it.
                    if (ScanForParameters() == false) return false;                  
                }
                catch
                {
                }


                switch (VarName)
                {

                    case "#CHART":

                        // Exceptions while charting are swallowed, and the command still returns
                        // true.
                        try
                        {
                            if (DoCalculations() == false) return false;
                            // A false from ScanForCPIData ends the command as a success without
                            // pasting anything.
                            if (ScanForCPIData() == false) return true;

                            // This overrides the unit type DoCalculations chose. Only the CUSTOM
                            // and GAP branches below switch it to AngleCustomRefLength, and distance
                            // mode gets its distance unit back after them.
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSquarenessDefault;

                            double recVal = double.NaN;

                            // recVal is the reference length passed to the chart. With tolerance type None
                            // it is 25.4 for imperial units and 1000 otherwise. Other
                            // tolerance types use StoneLength. It stays NaN for records that are
                            // not SquarenessFull.
                            if (AngleBase == ANGLEBASE.APPDEFAULT)
                            {
                                if (myData is Measurements.Squarness.SquarenessFull)
                                {
                                    Measurements.Squarness.SquarenessFull insData = myData as Measurements.Squarness.SquarenessFull;

                                    if (insData.Tolerances.ToleranceType == Measurements.Common.ToleranceType.None)
                                    {
                                        if (myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Imperial)
                                            recVal = 25.4;
                                        else
                                            recVal = 1000;
                                    }
                                    else
                                        recVal = insData.Tolerances.StoneLength;
                                }
                            }
                            else if (AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(AngleBaseLength))
                            {
                                recVal = AngleBaseLength;
                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }
                            else if (AngleBase == ANGLEBASE.GAP)
                            {
                                // GAP uses the larger of the two measured distances: 500 and 800
                                // give recVal 800. If either one is NaN, Math.Max returns NaN.
                                if (myData is Measurements.Squarness.SquarenessFull)
                                {
                                    double dist1 = (myData as Measurements.Squarness.SquarenessFull).Distance1_2;
                                    double dist2 = (myData as Measurements.Squarness.SquarenessFull).Distance3_4;
                                    recVal = Math.Max(dist1, dist2);
                                }

                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }
                            if (RefMode == REFERENCES.DISTANCE) CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;

                            // One horizontal point with no line legend, to match the single value
                            // produced above.
                            ViewDiagramLineBar viewChart = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);

                            viewChart.ShowLineLegend = false;
                            viewChart.HorizontalPCnt = 1;

                            if (calculatedOutPut != null)
                            {
                                // Example: a metric SquarenessFull record with tolerance type None
                                // and APPDEFAULT base, in angle mode. It passes Angle with recVal
                                // 1000 and unit AngleFractionSquarenessDefault.
                                viewChart.Create(calculatedOutPut, GraphLabel, ChartMode,
                                    MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, recVal);

                                System.Drawing.Bitmap bmt = viewChart.GetImage();
                                // Copy set to true keeps the bitmap on the clipboard after the
                                // application exits; Excel then pastes it at range.
                                System.Windows.Forms.Clipboard.SetDataObject(bmt, true);
                                sheet.Paste(range, Type.Missing);
                            }
                        }
                        catch
                        {
                        }

                        break;

                    case "#IMAGE":

                        // Unlike #CHART, any failure here tells the user which token failed and
                        // returns false.
                        try
                        {
                            System.Drawing.Bitmap bmImage = null;

                            SquarnessVisual viewChart = null;

                            if (DoCalculations() == false) return false;
                            if (ScanForCPIData() == false) return true;

                            // Same unit and recVal selection as #CHART, but without the reset for
                            // distance mode.
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSquarenessDefault;

                            double recVal = double.NaN;

                            if (AngleBase == ANGLEBASE.APPDEFAULT)
                            {
                                if (myData is Measurements.Squarness.SquarenessFull)
                                {
                                    Measurements.Squarness.SquarenessFull insData = myData as Measurements.Squarness.SquarenessFull;

                                    if (insData.Tolerances.ToleranceType == Measurements.Common.ToleranceType.None)
                                    {
                                        if (myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Imperial)
                                            recVal = 25.4;
                                        else
                                            recVal = 1000;
                                    }
                                    else
                                        recVal = insData.Tolerances.StoneLength;
                                }
                            }
                            else if (AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(AngleBaseLength))
                            {
                                recVal = AngleBaseLength;
                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }
                            else if (AngleBase == ANGLEBASE.GAP)
                            {
                                if (myData is Measurements.Squarness.SquarenessFull)
                                {
                                    double dist1 = (myData as Measurements.Squarness.SquarenessFull).Distance1_2;
                                    double dist2 = (myData as Measurements.Squarness.SquarenessFull).Distance3_4;
                                    recVal = Math.Max(dist1, dist2);
                                }

                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }

                            // The visual is built from the whole record, not from
                            // calculatedOutPut.
                            viewChart = new SquarnessVisual(myData, DiagramSizeX, DiagramSizeY);

                            // The ALL chart type is requested for every RefMode, so a picture is
                            // asked for in distance mode too.
                            bmImage = viewChart.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, recVal, SquarnessVisual.CHARTYPE.ALL);


                            if (bmImage != null)
                            {
                                System.Windows.Forms.Clipboard.SetDataObject(bmImage, true);
                                sheet.Paste(range, Type.Missing);

                                if (bmImage != null)
                                {
                                    // Disposed after the paste; the bitmap is not used again.
                                    bmImage.Dispose();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }


                        break;

                    case "#NUM":

                        // There is no RefMode filter here. A label is written only for distance
                        // and angle, and any other mode moves down without writing one.
                        if (DoCalculations() == false) return false;

                        if (calculatedOutPut != null)
                        {
                            // moveDown gets the value count, one after a distance or angle
                            // calculation, and the label then goes to the inherited row and col.
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);

                            switch (RefMode)
                            {
                                case REFERENCES.DISTANCE:
                                    sheet.Cells[row, col].Value2 = strings.Distance;
                                    break;

                                case REFERENCES.ANGLE:
                                    sheet.Cells[row, col].Value2 = strings.Angle;
                                    break;
                            }
                        }

                        break;

                    case "#TBL":

                        // Relies on DoCalculations having filled calculatedOutPut, which it does
                        // in distance and angle modes.
                        if (DoCalculations() == false) return false;

                        moveDown(range, calculatedOutPut.Count(), ref nextRow);

                        // A reference length is passed only for angle tables. Distance tables, and
                        // angle bases that match no branch, pass null.
                        bool showAngleBase = RefMode == REFERENCES.ANGLE;

                        if (showAngleBase && AngleBase == ANGLEBASE.APPDEFAULT)
                        {
                            if (myData is Measurements.Squarness.SquarenessFull)
                            {
                                Measurements.Squarness.SquarenessFull insData = myData as Measurements.Squarness.SquarenessFull;

                                double recVal = double.NaN;

                                if (insData.Tolerances.ToleranceType == Measurements.Common.ToleranceType.None)
                                {
                                    if (myData.UnitConverter.UnitSystem == Measurements.UnitConverter.UnitSystems.Imperial)
                                        recVal = 25.4;
                                    else
                                        recVal = 1000;
                                }
                                else
                                    recVal = insData.Tolerances.StoneLength;

                                // Example: an imperial record with tolerance type None passes
                                // {25.4}; any other tolerance type passes {StoneLength}.
                                if (DoOutPutCalculations(range, new double[] { recVal }, true) == false) return false;
                            }
                            else
                            {
                                if (DoOutPutCalculations(range, null, true) == false) return false;
                            }
                        }
                        else if (showAngleBase && AngleBase == ANGLEBASE.GAP)
                        {
                            // Same larger-distance rule as the chart. A record that is not
                            // SquarenessFull passes NaN rather than a length.
                            double[] dis = new double[1];

                            if (myData is Measurements.Squarness.SquarenessFull)
                            {
                                double dist1 = (myData as Measurements.Squarness.SquarenessFull).Distance1_2;
                                double dist2 = (myData as Measurements.Squarness.SquarenessFull).Distance3_4;
                                dis[0] = Math.Max(dist1, dist2);
                            }
                            else
                                dis[0] = double.NaN;

                            if (DoOutPutCalculations(range, dis, true) == false) return false;
                        }
                        else if (showAngleBase && AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(AngleBaseLength))
                        {
                            // A CUSTOM base whose AngleBaseLength is NaN skips this branch and
                            // reaches the null case.
                            if (DoOutPutCalculations(range, new double[] { AngleBaseLength }, true) == false) return false;
                        }
                        else
                        {
                            if (DoOutPutCalculations(range, null, true) == false) return false;
                        }

                        break;

                }
            }
            catch (Exception e)
            {
                // Exceptions not handled inside a case, such as those from #NUM or #TBL, are
                // logged and turn the result into false.
                AddExceptionToLogFile(e);
                res = false;
            }

            return res;
        }
    }
}
