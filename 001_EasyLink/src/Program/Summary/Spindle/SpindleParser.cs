/*
 * Turns a spindle measurement record into spreadsheet output, driven by a command token. SetRecord
 * stores the record, reloading it from its file when it can. InterpretateCommand then calls
 * ScanForParameters, which reads the reference mode, chart style and angle base from the token. It
 * next calls DoCalculations, which fills calculatedOutPut with one value and its unit type.
 * Depending on VarName, the result is drawn as a chart or a spindle picture and pasted into the
 * sheet through the clipboard, or written as a labelled value or a table, all through state kept
 * in inherited SummaryParser members.
 */
using System;
using System.Linq;
using System.IO;

using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Windows.Markup;


using EasyLink.Program.UI;
using Measurements.Utilities;
using System.Drawing;
using System.Windows;

using EasyLink.Program.UI.Spindle;

namespace EasyLink.Program.Summary.Spindle
{
    /// <summary>
    /// Reads and fills inherited members such as token, sheet, row, col, RefMode, AngleBase and
    /// calculatedOutPut; the spindle-specific part is where the single value and its reference
    /// length come from.
    /// </summary>
    public class SpindleParser : SummaryParser
    {
        /// <summary>
        /// Record read by DoCalculations and by the reference length lookups in
        /// InterpretateCommand. Only SetRecord sets it: to the copy loaded from file or, when
        /// loading throws, to the record passed in.
        /// </summary>
        private Measurements.Spindle.Spindle myData;

        /// <summary>
        /// The record is handed to the base class first. If reloading from file fails, the error is
        /// logged and myData falls back to the passed record.
        /// </summary>
        public void SetRecord(Measurements.Spindle.Spindle newMyData)
        {
            SetMeasureData(newMyData);

            try
            {
                // Reloads from the path stored on the passed record, so Distance, the angles and,
                // for SpindleFull results, the tolerances used later come from that file.
                Measurements.Utilities.Xml.SpindleXml xmlLoad = new Measurements.Utilities.Xml.SpindleXml();
                myData = xmlLoad.Load(newMyData.FilePath);
                // The loaded copy takes the caller's UnitConverter; InterpretateCommand later
                // reads its UnitSystem to choose 25.4 or 1000 as the reference length.
                myData.UnitConverter = newMyData.UnitConverter;
            }
            catch (Exception e)
            {
                myData = newMyData;
                AddExceptionToLogFile(e);
            }
        }

        /// <summary>
        /// Every option is a substring search on the token, run in a fixed order. When several
        /// options appear, the later check wins no matter where they sit in the token: "/rv/rh"
        /// gives a vertical reference, and "/t2dl/t2db" gives bar mode 2. Returns true once all
        /// checks have run; an exception inside the try leaves it false.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool res = false;

            // Runs outside the try, so an exception from the base scan reaches the caller instead
            // of becoming a false result.
            base.ScanForParameters();

            try
            {

                // Lower-casing and removing spaces lets "/T2D L" match "/t2dl".
                string lastUsedToken = token.ToLower().Replace(" ", "");
                // Defaults are set before any option is checked: distance reference, total calc
                // mode, a single chart, chart mode 0 and the total-level label. A token with no
                // options therefore charts the distance under that label.
                GraphLabel = "";
                RefMode = REFERENCES.DISTANCE;
                CalcMode = CALCMODE.TOTAL;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel = strings.TotalLevel;

                // Point selection is parsed from the same normalized token before the reference
                // options are read.
                ParseForPointSelection(lastUsedToken);

                //-----Settings
                if (lastUsedToken.IndexOf("/dist") > -1)
                {
                    RefMode = REFERENCES.DISTANCE;
                    GraphLabel = strings.Distance;
                }

                // Choosing an angle reference also resets the angle base to APPDEFAULT and
                // replaces the label chosen by "/dist".
                if (lastUsedToken.IndexOf("/rh") > -1)
                {
                    RefMode = REFERENCES.HORIZONTAL;
                    GraphLabel = strings.Horizontal;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                if (lastUsedToken.IndexOf("/rv") > -1)
                {
                    RefMode = REFERENCES.VERTICAL;
                    GraphLabel = strings.Vertical;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                // Runs after the reference options, so nothing below overwrites whatever it sets
                // on the angle base. It is given the parser's own unit converter.
                CheckForAngleDef(lastUsedToken, myUnitConverter);

                // Only three codes are distinct here: 3 for line, 2 for bar and 4 for circle. The
                // area variants and all 3D styles fall back to 0. A token holding both "/t2dl" and
                // "/t2dc" ends with 4, because circle is checked later.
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

                // Checked last, so "/tm" overrides any chart style above by forcing line mode 3,
                // and it is the only option that sets MultiChart to 1.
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
        /// Produces one value, either Distance, HorizontalAngle or VerticalAngle, by RefMode.
        /// Angles use the AngleFractionSpindleDefault unit unless the base is GAP or CUSTOM.
        /// </summary>
        public override bool DoCalculations()
        {
            bool res = false;

            try
            {
                // Output and unit are cleared first, so a RefMode outside the three cases leaves
                // calculatedOutPut null and the unit None.
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.None;

                switch (RefMode)
                {
                    case REFERENCES.DISTANCE:

                        // Distance gets the large-distance unit whatever AngleBase is.
                        CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;

                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.Distance;

                        break;

                    case REFERENCES.HORIZONTAL:

                        // An angle base other than APPDEFAULT, GAP or CUSTOM leaves the unit at
                        // None, although the value is still filled.
                        if (AngleBase == ANGLEBASE.APPDEFAULT)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSpindleDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;

                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.HorizontalAngle;

                        break;

                    case REFERENCES.VERTICAL:

                        if (AngleBase == ANGLEBASE.APPDEFAULT)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSpindleDefault;
                        else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM)
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;

                        calculatedOutPut = new double[1];
                        calculatedOutPut[0] = myData.VerticalAngle;

                        break;
                }

                // Called only after the value and unit are in place. An exception here or above
                // shows the exception text to the user and returns false.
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
        /// Handles one command: VarName picks the kind of output and range is where it goes.
        /// nextRow stays -1 unless moveDown changes it in #NUM or #TBL. Returns false when a scan,
        /// a calculation or an image step fails. It returns true when ScanForCPIData refuses the
        /// chart or image, and also when VarName matches no case.
        /// </summary>
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool res = true;
            nextRow = -1;

            try
            {
                // An exception from ScanForParameters is swallowed here and processing goes on
                // with the settings already in place; only an explicit false return stops the
                // command.
                try
                {
                    if (ScanForParameters() == false) return false;
                }
                catch
                {
                }


                switch (VarName)
                {

                    case "#CHART":

                        // Any exception while building or pasting the chart is swallowed; the
                        // command then breaks out and still returns true.
                        try
                        {
                            // A failed calculation ends the command with false. A false from
                            // ScanForCPIData ends it as a success with nothing pasted.
                            if (DoCalculations() == false) return false;
                            if (ScanForCPIData() == false) return true;

                            // Forces AngleFractionSpindleDefault; the CUSTOM and GAP branches set
                            // AngleCustomRefLength, and distance mode gets its distance unit back after them.
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSpindleDefault;

                            double recVal = double.NaN;

                            // recVal is the reference length for the chart. Tolerance type None gives 25.4 in
                            // imperial units and 1000 otherwise. Other tolerance types use
                            // StoneLength, and it stays NaN for records that are not SpindleFull.
                            if (AngleBase == ANGLEBASE.APPDEFAULT)
                            {
                                if (myData is Measurements.Spindle.SpindleFull)
                                {
                                    Measurements.Spindle.SpindleFull insData = myData as Measurements.Spindle.SpindleFull;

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
                                if (myData is Measurements.Spindle.SpindleFull)
                                    recVal = (myData as Measurements.Spindle.SpindleFull).Distance;

                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }
                            if (RefMode == REFERENCES.DISTANCE) CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;


                            // The chart takes the inherited background colour, diagram size and
                            // gradient. One horizontal point and no line legend suit the single
                            // value DoCalculations produces.
                            ViewDiagramLineBar viewChart = new ViewDiagramLineBar(BKGC,  DiagramSizeX, DiagramSizeY, Gradient);

                            viewChart.ShowLineLegend = false;
                            viewChart.HorizontalPCnt = 1;

                            if (calculatedOutPut != null)
                            {
                                // Example: a metric record that is SpindleFull, with tolerance
                                // type None and APPDEFAULT base, in horizontal mode. It passes the
                                // horizontal angle with recVal 1000 and unit
                                // AngleFractionSpindleDefault.
                                viewChart.Create(calculatedOutPut, GraphLabel, ChartMode,
                                    MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, recVal);

                                System.Drawing.Bitmap bmt = viewChart.GetImage();
                                // With copy set to true, SetDataObject keeps the bitmap on the
                                // clipboard after the application exits. Excel then pastes the
                                // clipboard contents at range, replacing whatever the clipboard
                                // held before.
                                System.Windows.Forms.Clipboard.SetDataObject(bmt, true);
                                sheet.Paste(range, Type.Missing);
                            }
                        }
                        catch
                        {
                        }


                        break;

                    case "#IMAGE":

                        // Unlike #CHART, failures here are reported to the user with the token and
                        // make the command return false.
                        try
                        {

                            System.Drawing.Bitmap bmImage = null;

                            SpindleVisual viewChart = null;


                            if (DoCalculations() == false) return false;
                            if (ScanForCPIData() == false) return true;

                            // The unit and reference length are chosen as in #CHART, but without
                            // the distance-mode reset, so the unit stays an angle unit.
                            CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionSpindleDefault;

                            double recVal = double.NaN;

                            if (AngleBase == ANGLEBASE.APPDEFAULT)
                            {
                                if (myData is Measurements.Spindle.SpindleFull)
                                {
                                    Measurements.Spindle.SpindleFull insData = myData as Measurements.Spindle.SpindleFull;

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
                                if (myData is Measurements.Spindle.SpindleFull)
                                    recVal = (myData as Measurements.Spindle.SpindleFull).Distance;

                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            }

                            // The visual is built from the whole record, not from
                            // calculatedOutPut; the unit and recVal are passed to GetImage.
                            viewChart = new SpindleVisual(myData, DiagramSizeX, DiagramSizeY);

                            // Only horizontal and vertical references request a picture. In
                            // distance mode bmImage stays null and nothing is pasted.
                            if (RefMode == REFERENCES.HORIZONTAL)
                            {
                                bmImage = viewChart.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, recVal, SpindleVisual.CHARTYPE.HORIZONTAL);
                            }
                            else if (RefMode == REFERENCES.VERTICAL)
                            {
                                bmImage = viewChart.GetImage(DiagramSizeX, DiagramSizeY, BKGC, CalculatedOutPutUnitType, recVal, SpindleVisual.CHARTYPE.VERTICAL);
                            }


                            if (bmImage != null)
                            {
                                System.Windows.Forms.Clipboard.SetDataObject(bmImage, true);
                                sheet.Paste(range, Type.Missing);

                                if (bmImage != null)
                                {
                                    // The bitmap is disposed once pasted, since nothing here uses
                                    // it afterwards.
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

                        // The modes ScanForParameters chooses itself all pass this check. moveDown
                        // gets the value count, one here, and then the label for the reference is
                        // written at the inherited row and col.
                        if (RefMode == REFERENCES.DISTANCE || RefMode == REFERENCES.HORIZONTAL || RefMode == REFERENCES.VERTICAL)
                        {
                            if (DoCalculations() == false) return false;

                            if (calculatedOutPut != null)
                            {
                                moveDown(range, calculatedOutPut.Count(), ref nextRow);

                                switch (RefMode)
                                {
                                    case REFERENCES.HORIZONTAL:
                                        sheet.Cells[row, col].Value2 = strings.Horizontal;
                                        break;

                                    case REFERENCES.VERTICAL:
                                        sheet.Cells[row, col].Value2 = strings.Vertical;
                                        break;

                                    case REFERENCES.DISTANCE:
                                        sheet.Cells[row, col].Value2 = strings.Distance;
                                        break;
                                }
                            }
                        }

                        break;

                    case "#TBL":

                        // Relies on DoCalculations having filled calculatedOutPut, which it does
                        // for distance, horizontal and vertical references.
                        if (DoCalculations() == false) return false;

                        moveDown(range, calculatedOutPut.Count(), ref nextRow);

                        // A reference length goes to DoOutPutCalculations only for angle
                        // references. Distance tables, and cases matching no angle branch, pass
                        // null.
                        bool showAngleBase = RefMode == REFERENCES.HORIZONTAL || RefMode == REFERENCES.VERTICAL;

                        if (showAngleBase && AngleBase == ANGLEBASE.APPDEFAULT)
                        {
                            if (myData is Measurements.Spindle.SpindleFull)
                            {
                                Measurements.Spindle.SpindleFull insData = myData as Measurements.Spindle.SpindleFull;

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
                                // {25.4}. Any other tolerance type passes {StoneLength}.
                                if (DoOutPutCalculations(range, new double[] { recVal }, true) == false) return false;
                            }
                            else
                            {
                                // A record that is not SpindleFull has no tolerances to read, so
                                // no reference length is passed.
                                if (DoOutPutCalculations(range, null, true) == false) return false;
                            }
                        }
                        else if (showAngleBase && AngleBase == ANGLEBASE.GAP)
                        {
                            // For a record that is not SpindleFull, dis[0] keeps its default of
                            // 0.0.
                            double[] dis = new double[1];

                            if (myData is Measurements.Spindle.SpindleFull)
                                dis[0] = (myData as Measurements.Spindle.SpindleFull).Distance;

                            if (DoOutPutCalculations(range, dis, true) == false) return false;
                        }
                        else if (showAngleBase && AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(AngleBaseLength))
                        {
                            // A CUSTOM base whose AngleBaseLength is NaN fails this test and falls
                            // through to the null case below.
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
                // Exceptions not caught by an inner handler, such as those from #NUM or #TBL, are
                // logged and the command returns false.
                AddExceptionToLogFile(e);
                res = false;
            }

            return res;
        }
    }
}
