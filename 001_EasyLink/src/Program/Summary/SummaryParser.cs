/*
 * Fills an Excel summary template by rewriting one worksheet cell at a time. replace reads a
 * cell's text as a token. When the token's leading word contains '#', replace clears the cell and
 * passes it to InterpretateCommonCommand and then to the overridable InterpretateCommand, which
 * write measurement details, dates, file names, units or computed statistics back into the sheet.
 * A small state machine (START, DLGBOX1, DLGBOX2) lets a template region gather dialog text rows
 * and combo rows, which HandleDialogBox shows and writes back. SetMeasureData must run first. The
 * fields row, col, sheet, token and VarName are set by replace and read by every helper, so those
 * helpers only make sense inside a replace call.
 */
namespace EasyLink.Program.Summary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Media;

    using Microsoft.Office.Interop.Excel;

    using Measurements.Common;
    using Measurements;

    using EasyLink.Message;
    using EasyLink.Extra;
    using EasyLink.Information;
    using EasyLink.Program.UI;

    using System.IO;
    using System.Globalization;

    /// <summary>
    /// Base summary parser facility.
    /// </summary>
    public class SummaryParser
    {
        /// <summary>
        /// Set by CheckForAngleDef from the /angledefault, /anglegap and /anglecustom switches;
        /// CUSTOM also sets AngleBaseLength.
        /// </summary>
        public enum ANGLEBASE { APPDEFAULT, GAP, CUSTOM }
        public enum DIRECTION { HOR, VER, HORVER, ANG };
        /// <summary>
        /// START interprets commands; DLGBOX1 collects '&amp;' rows after a #DLGBOX1 cell; DLGBOX2
        /// collects rows after a #DLGBOX2 cell until an empty cell ends the block.
        /// </summary>
        public enum STATE { START, DLGBOX1, DLGBOX2 };
        /// <summary>
        /// Box and None sit below DET01 so that DET01..DET16 take the values 0..15 and can index
        /// DetectorSerial directly in the #SERIAL case; DET03 is 2, so it reads DetectorSerial[2].
        /// </summary>
        public enum Serial { Box = -2, None = -1, DET01, DET02, DET03, DET04, DET05, DET06, DET07, DET08, DET09, DET10, DET11, DET12, DET13, DET14, DET15, DET16 };
        /// <summary>
        /// Any mode other than NONE makes DoOutPutCalculations lay the selected points out as a
        /// grid TwoDimModeXCnt columns wide; TWODIMLEGEND also writes a header row and a label
        /// column.
        /// </summary>
        public enum TWODIMMODE { NONE, TWODIMNOLEGEND, TWODIMLEGEND };

        /// <summary>
        /// Carried across replace calls, so a dialog block spans many cells; SetMeasureData and
        /// HandleDialogBox put it back to START.
        /// </summary>
        public STATE state = STATE.START;
        /// <summary>
        /// Gathers dialog rows across successive replace calls; it is cleared after each shown
        /// dialog and by replace(null) through Reset.
        /// </summary>
        public UserDialogbBox dlgbox = new UserDialogbBox();
        public TWODIMMODE TwoDimMode = TWODIMMODE.NONE;
        /// <summary>
        /// Divides the point count in grid mode, so it must be above zero whenever TwoDimMode is
        /// not NONE, or the integer division throws.
        /// </summary>
        public int TwoDimModeXCnt = 0;
        /// <summary>
        /// Worksheet of the last range given to replace; every cell write in this class goes
        /// through it.
        /// </summary>
        public Worksheet sheet = null;
        
        /// <summary>
        /// Header fields that the &amp;01..&amp;08 dialog rows map to in this order; Supplier,
        /// BoxSerial and Operator are first loaded by SetMeasureData, and dialog results overwrite
        /// all of them.
        /// </summary>
        public string Supplier = "";
        public string Location = "";
        public string Operator = "";
        public string BoxSerial = "";
        public string PositionLW = "";
        public string TowerType = "";
        public string TowerNr = "";
        public string FlangeID = "";

        /// <summary>
        /// Indexed by (int)serial in #SERIAL and concatenated by #ALLSERIAL; it comes from the
        /// measurement in SetMeasureData.
        /// </summary>
        private List<string> DetectorSerial;
        /// <summary>
        /// The limit fields are stored by the #...POS commands from a referenced cell;
        /// ScanForCPIData copies one of them into Limit1/Limit2 according to CalcMode.
        /// </summary>
        public double TaperMaxLimit = 0.0;
        public double TaperMinLimit = 0.0;
        public double BestFitLimit =0.0;
        public int[] AdjPos = null;
        public double SWLimit = 0.0;
        public double MWLimit = 0.0;
        public double LWLimit = 0.0;
        public double AdjLimit = 0.0;

        /// <summary>
        /// Rewritten by ScanForParameters before every common command: Box by default, or a
        /// detector when the token holds "#serial" with a /dN switch.
        /// </summary>
        public Serial serial = Serial.None;

        public DateTime myDateTime;

        /// <summary>
        /// The my* fields are copied from the measurement in SetMeasureData and read by the date,
        /// program name, file name and #RESOL commands.
        /// </summary>
        public DCF_ApplicationID myAppId;
        public String myMeasurementName;
        public double myResolution;

        /// <summary>
        /// Height of the block below the command row that moveDown shifts down to make room for a
        /// list; rows beyond it are not moved.
        /// </summary>
        public int rowsToMove = 196;
        /// <summary>
        /// 1-based Excel row and column of the cell currently being replaced.
        /// </summary>
        public int row = 0;
        public int col = 0;
        /// <summary>
        /// Raw text of the current cell; lastToken keeps the previous cell's text and is passed as
        /// the title when a #DLGBOX2 block starts.
        /// </summary>
        public string token = "";
        public string lastToken = "";
        /// <summary>
        /// Command word of the token, upper-cased, cut at the first space, '(' or '=', with
        /// underscores removed.
        /// </summary>
        public string VarName = "";

        public string myFilePath = "";
        /// <summary>
        /// Template file name without directory or extension, written by #TEMPLATE.
        /// </summary>
        private string template = "";
        /// <summary>
        /// Unit text written by #FILEUNIT; SetMeasureData chooses it from the distance setting, the
        /// file's unit system and the application id.
        /// </summary>
        public string fileUnit = strings.mm;
        public DIRECTION refDir = DIRECTION.HOR;
        public ANGLEBASE AngleBase = ANGLEBASE.APPDEFAULT;
        public double AngleBaseLength = Double.NaN;

		public string GraphLabel = "";
        public int RefMode = 0;
        /// <summary>
        /// Selects the limit pair in ScanForCPIData: 1 taper min/max, 2 LW, 3 SW, 4 best fit, 5 MW,
        /// 6 adjustment; any other value gives 0 and 0.
        /// </summary>
        public int CalcMode = 0;
        public int ChartMode = 0;
        public int MultiChart = 0;
        public int ValMode = 1;
        public int ScrMode = 0;
        /// <summary>
        /// Filled as an out value by CF.VBQColour in ScanForCPIData.
        /// </summary>
        public bool Gradient = true;
        /// <summary>
        /// Chart background colour; ScanForCPIData starts it at white and then sets it from the
        /// colour index in the token.
        /// </summary>
        public System.Drawing.Color BKGC;

        /// <summary>
        /// Point selection filled by ParseForPointSelection and applied in order by
        /// GetSelectedPoints: n &gt; 0 selects 1-based point n, 0 selects the last point, and -n
        /// unselects points n+1 onward that earlier entries had selected. Later entries are not
        /// affected by a negative entry.
        /// </summary>
        public List<int> CalculatePointSelect = new List<int>();

        // instance fields
        public bool InterpretateMINMAXP2P = true;
        /// <summary>
        /// The starting values are sentinels so that the first finite point replaces both extremes
        /// in DoCalculateMinMaxP2P.
        /// </summary>
        public double aMin = Double.MaxValue, aMax = Double.MinValue, P2P = 0.0, AVG = 0.0;
        /// <summary>
        /// Chart size in cells or pixels as given by the template token; ScanForCPIData defaults
        /// both to 100.
        /// </summary>
        public int DiagramSizeX, DiagramSizeY;
        /// <summary>
        /// Lower and upper chart limits, set only by ScanForCPIData.
        /// </summary>
        public double Limit1;
        public double Limit2;
        /// <summary>
        /// Unit type that myUnitConverter uses to format aMin, aMax, P2P, AVG and each written
        /// point.
        /// </summary>
        public Measurements.UnitType CalculatedOutPutUnitType;
        private double[] _calculatedOutPut = null;
        /// <summary>
        /// Setting null zeroes aMin, aMax and P2P but not AVG; setting an array computes nothing,
        /// so DoCalculateMinMaxP2P must run before the statistics are read.
        /// </summary>
        public double[] calculatedOutPut { // the measured actual values
            get {
                return _calculatedOutPut; }
            set {
                _calculatedOutPut = value;
                if (value == null)
                {
                    this.aMin = 0.0;
                    this.aMax = 0.0;
                    this.P2P = 0.0;
                }
            }
        } 
        public static bool ShowLicenseWarning = true;
        /// <summary>
        /// Clone of the measurement's converter made in SetMeasureData, so the unit overrides here
        /// change only this copy.
        /// </summary>
        public Measurements.UnitConverter myUnitConverter;
        public Measurements.Measurement myMeasurementData;

        /// <summary>
        /// Two limits read from cells by #CHRTLIMIT; when set they replace the CalcMode limits in
        /// ScanForCPIData, and replace(null) clears them.
        /// </summary>
        public double[] ChrtLimit = null;

        /// <returns>true on success</returns>
        public virtual bool InterpretateCommand(Range range, out int nextRow) { // to be overwritten
            // nextRow -1 tells replace to keep the row chosen by the common command; an override
            // returns another row only when it moved or deleted rows.
            nextRow = -1;
            return true; // success (no error)
        }

        /// <summary>
        /// Runs before every common command, and again for the statistics commands.
        /// </summary>
        public virtual bool ScanForParameters() { //to be overwritten
            // Lower-casing and removing spaces lets "#SERIAL /D3" and "#serial/d3" match alike.
            string S = this.token.ToLower().Replace(" ", "");

            serial = Serial.Box;

            if (S.IndexOf("#serial") > -1)
            {
                // The look-ahead stops /d10../d16 from matching as /d1; for example "#serial/d12"
                // fails here and later hits the /d12 test, giving DET12. The /d2../d9 tests cannot
                // hit the two-digit switches because those all start with /d1.
                if (Regex.IsMatch(S, "/d1(?![0-6])")) serial = Serial.DET01;
                else if (S.IndexOf("/d2") > -1) serial = Serial.DET02;
                else if (S.IndexOf("/d3") > -1) serial = Serial.DET03;
                else if (S.IndexOf("/d4") > -1) serial = Serial.DET04;
                else if (S.IndexOf("/d5") > -1) serial = Serial.DET05;
                else if (S.IndexOf("/d6") > -1) serial = Serial.DET06;
                else if (S.IndexOf("/d7") > -1) serial = Serial.DET07;
                else if (S.IndexOf("/d8") > -1) serial = Serial.DET08;
                else if (S.IndexOf("/d9") > -1) serial = Serial.DET09;
                else if (S.IndexOf("/d10") > -1) serial = Serial.DET10;
                else if (S.IndexOf("/d11") > -1) serial = Serial.DET11;
                else if (S.IndexOf("/d12") > -1) serial = Serial.DET12;
                else if (S.IndexOf("/d13") > -1) serial = Serial.DET13;
                else if (S.IndexOf("/d14") > -1) serial = Serial.DET14;
                else if (S.IndexOf("/d15") > -1) serial = Serial.DET15;
                else if (S.IndexOf("/d16") > -1) serial = Serial.DET16;
            }
            return true;
        }

        /// <summary>
        /// The base version only clears the statistics and the unit type; overrides fill
        /// calculatedOutPut and the statistics, and a false result makes the calling command return
        /// failure.
        /// </summary>
        public virtual bool DoCalculations() { //to be overwritten
            this.aMin = 0.0;
            this.aMax = 0.0;
            this.P2P = 0.0;
            this.AVG = 0.0;
            CalculatedOutPutUnitType = UnitType.None;
            return true;
        }

        /// <summary>
        /// Returns calculatedOutPut unchanged when no selection exists, otherwise a new array of
        /// the flagged points in their original order. Callers check calculatedOutPut for null
        /// first. Example: five points with selection {2, 4, 0} flags indices 1, 3 and 4 and
        /// returns [p2, p4, p5].
        /// </summary>
        public double[] GetSelectedPoints() {
            int count;
            double[] pointsOut = null;

            count = calculatedOutPut.Count();

            if (CalculatePointSelect.Count() > 0)
            {
                count = 0;
                Boolean[] selectedValues = new Boolean[calculatedOutPut.Count()];
                // Every flag starts false, so only the listed positions survive.
                for (int ii = 0; ii < selectedValues.Count(); ii++)
                {
                    selectedValues[ii] = false;
                }
                foreach (int pos in CalculatePointSelect)
                {
                    if (pos > 0)
                    {
                        // Positions past the end of the data are ignored rather than throwing.
                        if (pos - 1 < selectedValues.Count())
                        {
                            selectedValues[pos - 1] = true;
                            count++;
                        }
                    }
                    else if (pos == 0)
                    {
                        // 0 stands for the last point, index Count-1.
                        selectedValues[selectedValues.Count() - 1] = true;
                        count++;
                    }
                    else // pos < 0
                    {
                        // Example: -3 gives end 3 and clears indices 3 and up, so points 4 onward
                        // are dropped from what earlier entries selected.
                        int end = -pos;
                        if (end - 1 < selectedValues.Count())
                        {
                            for (int ii = end; ii < selectedValues.Count(); ii++)
                            {
                                selectedValues[ii] = false;
                            }
                        }
                    }
                }
                // The output array is sized by the running count, then filled in index order.
                pointsOut = new double[count];
                count = 0;
                for (int ii = 0; ii < selectedValues.Count(); ii++)
                {
                    if (selectedValues[ii])
                    {
                        pointsOut[count++] = calculatedOutPut[ii];
                    }
                }
            }
            else
            {
                // Same array reference, not a copy.
                pointsOut = calculatedOutPut;
            }
            return pointsOut;
        }

        /// <summary>
        /// Computes min, max, peak-to-peak and mean over the selected points. Example: points [1,
        /// 4, 2] give aMin 1, aMax 4, P2P 3 and AVG 7/3.
        /// </summary>
        public virtual void DoCalculateMinMaxP2P() {
            this.aMin = 0.0;
            this.aMax = 0.0;
            this.P2P = 0.0;
            this.AVG = 0.0;

            // With no output the statistics stay at 0.
            if (calculatedOutPut != null)
            {
                int cnt;
                double[] pointsOut = GetSelectedPoints();
                this.aMin = double.MaxValue;
                this.aMax = double.MinValue;
                cnt = pointsOut.Count();
                for (int ii = 0; ii < cnt; ii++)
                {
                    // Infinite points are left out of the extremes.
                    if ((pointsOut[ii] != double.NegativeInfinity) &&
                        (pointsOut[ii] != double.PositiveInfinity) &&
                        (pointsOut[ii] != double.NaN))
                    {
                        if (pointsOut[ii] < this.aMin) this.aMin = pointsOut[ii];
                        if (pointsOut[ii] > this.aMax) this.aMax = pointsOut[ii];
                    }
                }
                // If no point got through, the sentinels remain and the difference overflows to
                // negative infinity, which the #P2P case then declines to write.
                this.P2P = this.aMax - this.aMin;

                if (pointsOut.Count() > 0)
                {
                    // The mean covers every selected point.
                    for (int ii = 0; ii < pointsOut.Count(); ii++) this.AVG += pointsOut[ii];
                    this.AVG /= pointsOut.Count();
                }
            }
        }

        /// <returns>true on success</returns>
        public bool DoOutPutCalculations(Range range, double[] parameters, bool useUnitType = true) {
            if (calculatedOutPut != null)
            {
                int cnt;
                double[] pointsOut = GetSelectedPoints();
                cnt = pointsOut.Count();

                if (TwoDimMode == TWODIMMODE.NONE)
                {
                    for (int ii = 0; ii < cnt; ii++)
                    {
                        // A non-finite point writes an empty cell so the column keeps its
                        // alignment.
                        if ((pointsOut[ii] != double.NegativeInfinity) &&
                            (pointsOut[ii] != double.PositiveInfinity) &&
                            (!double.IsNaN(pointsOut[ii])) )
                        {
                            if (useUnitType)
                            {
                                if (parameters != null && parameters.Length == 1)
                                    sheet.Cells[row + ii, col].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[ii], parameters[0]);
                                else if (parameters != null && parameters.Length == cnt)
                                    sheet.Cells[row + ii, col].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[ii], parameters[ii]);
                                else
                                    sheet.Cells[row + ii, col].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[ii]);
                            }
                            else
                            {
                                // Without a unit type the raw number is written as text in the
                                // converter's output culture.
                                sheet.Cells[row + ii, col].Value2 = pointsOut[ii].ToString(myUnitConverter.OutputCulture);
                            }
                        }
                        else
                            sheet.Cells[row + ii, col].Value2 = "";
                    }
                }
                else // TwoD mode
                {
                    int y_dim = 0, yoff = 0, xoff = 0, besti = 0;
                    // Integer division: 12 points with TwoDimModeXCnt 3 give 4 rows, and leftover
                    // points beyond x times y are not written.
                    y_dim = cnt / TwoDimModeXCnt; 
                    // With a legend, the grid shifts one row down and one column right; the corner
                    // gets "y\x", the header row numbers columns 1..XCnt, and the row labels count
                    // down from y_dim.
                    if (TwoDimMode == TWODIMMODE.TWODIMLEGEND) {
                        yoff = 1;
                        xoff = 1;
                        sheet.Cells[row, col].Value2 = "y\\x";
                        for (int jj = 0; jj < TwoDimModeXCnt; jj++)
                            sheet.Cells[row, col + jj + 1].Value2 = (jj + 1).ToString() ?? "";
                        for (int jj = 0; jj < y_dim; jj++)
                            sheet.Cells[row + jj + 1, col].Value2 = (y_dim - jj).ToString() ?? "";
                    }

                    // Points are consumed column by column. Within a column, ypos 0 goes to the
                    // bottom row: with y_dim 4 and a legend, ypos 0 lands on row+4 beside label 1,
                    // and ypos 3 lands on row+1.
                    for (int xpos = 0; xpos < TwoDimModeXCnt; xpos++)
                    {
                        for (int ypos = 0; ypos < y_dim; ypos++)
                        {
                            if ((pointsOut[besti] != double.NegativeInfinity) &&
                                (pointsOut[besti] != double.PositiveInfinity) &&
                                (!double.IsNaN(pointsOut[besti])))
                            {
                                if (useUnitType)
                                {
                                    if (parameters != null && parameters.Length == 1)
                                        sheet.Cells[row + yoff + (y_dim - ypos) - 1, col + xpos + xoff].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[besti], parameters[0]);
                                    else if (parameters != null && parameters.Length == cnt)
                                        sheet.Cells[row + yoff + (y_dim - ypos) - 1, col + xpos + xoff].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[besti], parameters[besti]);
                                    else
                                        sheet.Cells[row + yoff + (y_dim - ypos) - 1, col + xpos + xoff].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, pointsOut[besti]);
                                }
                                else
                                {
                                    sheet.Cells[row + yoff + (y_dim - ypos) - 1, col + xpos + xoff].Value2 = pointsOut[besti].ToString(myUnitConverter.OutputCulture);
                                }
                            }
                            else
                                sheet.Cells[row + yoff + (y_dim - ypos) - 1, col + xpos + xoff].Value2 = "";
                            // besti advances for empty cells too, so each grid cell stays paired
                            // with its point.
                            besti++;
                        }
                    }
                }
            }
            return true;
        }

        public void SetFilePath(string fPath) {
            // SetMeasureData later overwrites this from the measurement.
            myFilePath = fPath;
        }

        public void SetTemplate(string templatePath) {
            // Only the bare name is kept; "templates\Report.xlsx" becomes "Report".
            template = Path.GetFileNameWithoutExtension(templatePath);
        }


        /// <summary>
        /// Must be called before replacing a template, since nearly every command reads what it
        /// loads. It resets the dialog state, copies the header and identity fields, and clones the
        /// converter. The temperature and distance settings from Info.get then override the file's
        /// units; the Angu200c/Angu200f applications get slope units (mm/m or in/ft), and other
        /// applications get mm or mils.
        /// </summary>
        public void SetMeasureData(Measurements.Measurement newMeasurement) {
            state = STATE.START;
            myMeasurementData = newMeasurement;
            Supplier = newMeasurement.Company;
            BoxSerial = newMeasurement.BoxSerial;
            DetectorSerial = newMeasurement.DetectorSerial;
            Operator = newMeasurement.Operator;
            myFilePath = newMeasurement.FilePath;
            myDateTime = newMeasurement.Time;
            myAppId = newMeasurement.AppId;
            myMeasurementName = newMeasurement.MeasurementName;
            myResolution = newMeasurement.UnitConverter.Resolution;
            // Unit overrides below change only this clone, never the measurement's own converter.
            myUnitConverter = (Measurements.UnitConverter)newMeasurement.UnitConverter.Clone();

            // check for Temperature setting overwrite
            if (Info.get("temperature", "", null).Equals(strings.Celsius))
            {
                this.myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Celsius;
            }
            else if (Info.get("temperature", "", null).Equals(strings.Fahrenheit))
            {
                this.myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Fahrenheit;
            }
            else // default value --> use "old" value
            {
                // Without a setting, Fahrenheit is kept only if the file used it; any other unit
                // falls back to Celsius.
                if (newMeasurement.UnitConverter.TemperatureUnit == UnitConverter.TemperatureUnits.Fahrenheit)
                {
                    this.myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Fahrenheit;
                }
                else 
                {
                    this.myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Celsius;
                }
            }

            // check for distance setting overwrite
            if (Info.get("distance", "", null).Equals(strings.Metric))
            {
                if (myAppId == DCF_ApplicationID.AppId_Angu200c || myAppId == DCF_ApplicationID.AppId_Angu200f)
                {
                    fileUnit = "mm/m";
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
                }
                else
                {
                    fileUnit = strings.mm;
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
                }
            }
            else if (Info.get("distance", "", null).Equals(strings.Imperial))
            {
                if (myAppId == DCF_ApplicationID.AppId_Angu200c || myAppId == DCF_ApplicationID.AppId_Angu200f)
                {
                    fileUnit = "in/ft";
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
                }
                else
                {
                    fileUnit = strings.mils;
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
                }
            }
            else //  keep the value from file
            {
                // Without a setting the file's unit system is kept; the application id only
                // decides between slope units and plain distance units.
                if (newMeasurement.UnitConverter.UnitSystem == UnitConverter.UnitSystems.Imperial &&
                    (myAppId == DCF_ApplicationID.AppId_Angu200c || myAppId == DCF_ApplicationID.AppId_Angu200f))
                {
                    fileUnit = "in/ft";
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
                }
                else if (myAppId == DCF_ApplicationID.AppId_Angu200c || myAppId == DCF_ApplicationID.AppId_Angu200f)
                {
                    fileUnit = "mm/m";
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
                }
                else if (newMeasurement.UnitConverter.UnitSystem == UnitConverter.UnitSystems.Imperial)
                {
                    fileUnit = strings.mils;
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
                }
                else
                {
                    fileUnit = strings.mm;
                    this.myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
                }
            }
        }

        /// <summary>
        /// With onlyName, returns the measurement name if it is non-empty, otherwise the file name
        /// part of myFilePath. Without onlyName, returns the whole path. A null path becomes "",
        /// and any exception yields "".
        /// </summary>
        private string getFileName(bool onlyName) {
            String filePath = "";

            try
            {
                if (onlyName)
                {
                    filePath = myMeasurementName;
                    if (filePath != null)
                        if (filePath.Length > 0)
                            return filePath;
                }

                filePath = myFilePath;
                try
                {
                    if (filePath == null) filePath = "";
                    if (filePath == "")
                    {
                        filePath = myFilePath;
                        if (filePath == null) filePath = "";
                    }
                }
                catch { }
            }
            catch
            {
                filePath = "";
            }
            if (onlyName)
            {
                try
                {
                    filePath = Path.GetFileName(filePath);
                }
                catch
                {
                    filePath = "";
                }
            }
            return filePath;
        }

        /// <summary>
        /// File name with extension taken from myFilePath; an exception yields "".
        /// </summary>
        private string getLongFileName() {
            try
            {
                return Path.GetFileName(myFilePath);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns "&lt;MinTemperature&gt; / &lt;MaxTemperature&gt; unit", where the local named
        /// Max holds the minimum text and the local named Min holds the maximum. A temperature
        /// equal to double.MinValue prints as strings.Unknown.
        /// </summary>
        private string GetMinMaxTemperature() {
            string Min = strings.Unknown, Max = strings.Unknown, unitText = "℃";
            
            if (this.myUnitConverter.TemperatureUnit == UnitConverter.TemperatureUnits.Fahrenheit)
            {
                unitText = "°F";
            }

            Max = strings.Unknown;
            if (this.myMeasurementData.MinTemperature > double.MinValue)
                Max = myUnitConverter.ToOutputString(UnitType.Temperature, myMeasurementData.MinTemperature);

            Min = strings.Unknown;
            if (this.myMeasurementData.MaxTemperature > double.MinValue)
                Min = myUnitConverter.ToOutputString(UnitType.Temperature, myMeasurementData.MaxTemperature);

            return Max + " / " + Min + " " + unitText;
        }

        /// <summary>
        /// Reads chart settings from a token such as "#X(200, 150, 3)": spaces are stripped, the
        /// text inside the parentheses is split on commas, and the parts give width 200, height 150
        /// and colour index 3. Fewer than three parts returns false with the defaults kept. A token
        /// without '(' throws on tokens[1], which is logged and also returns false.
        /// </summary>
        public virtual bool ScanForCPIData() {
            bool retVal = false;
            int col;
            char[] delimiter = new char[] { '(', ')' };

            try
            {
                this.DiagramSizeX = 100;
                this.DiagramSizeY = 100;
                this.BKGC = System.Drawing.Color.White;
                string[] tokens;
 
                string str = token.Replace(" ", "");
                tokens = str.Split(delimiter);
                if (tokens[1].Length < 1) return false; // no token found
                delimiter = new char[] { ','};
                tokens = tokens[1].Split(delimiter);
                if (tokens.Length > 2)
                {
                    this.DiagramSizeX = int.Parse(tokens[0]);
                    this.DiagramSizeY = int.Parse(tokens[1]);
                    col = int.Parse(tokens[2]);
                    // The colour index maps to a brush and sets the Gradient flag through the out
                    // argument.
                    SolidColorBrush value = CF.VBQColour(col, out Gradient);
                    this.BKGC = System.Drawing.Color.FromArgb((int)value.Color.A, (int)value.Color.R, (int)value.Color.G, (int)value.Color.B);
                                        
                    // overwrite limits
                    this.Limit1 = 0.0;
                    this.Limit2 = 0.0;
                    if (CalcMode == 1)
                    {
                        this.Limit1 = this.TaperMinLimit;
                        this.Limit2 = this.TaperMaxLimit; ;
                    }
                    else if (CalcMode == 2)
                    {
                        this.Limit1 = 0.0;
                        this.Limit2 = this.LWLimit; ;
                    }
                    else if (CalcMode == 3)
                    {
                        this.Limit1 = 0.0;
                        this.Limit2 = this.SWLimit; ;
                    }
                    else if (CalcMode == 4)
                    {
                        this.Limit1 = 0.0;
                        this.Limit2 = this.BestFitLimit;
                    }
                    else if (CalcMode == 5)
                    {
                        this.Limit1 = 0.0;
                        this.Limit2 = this.MWLimit;
                    }
                    else if (CalcMode == 6)
                    {
                        this.Limit1 = 0.0;
                        this.Limit2 = this.AdjLimit;
                    }
                    // Limits given explicitly by #CHRTLIMIT win over the CalcMode choice.
                    if (ChrtLimit != null)
                    {
                        this.Limit1 = ChrtLimit[0];
                        this.Limit2 = ChrtLimit[1];
                    }

                    retVal = true;
                }
            }
            catch (Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("SummaryParser:ScanForCPIData: Excpetion thrown");
                LogFile.PrintToLogFile(e.ToString() );
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            return retVal;
        }

        /// <summary>
        /// Reads a number from a reference such as "B12": one column letter, and the rest parsed as
        /// the row. A two-letter column leaves letters in the row text, so int.Parse throws to the
        /// caller. The value is tried invariantly with commas turned into dots, then in the current
        /// culture with dots turned into commas; if both fail, the result is 0.
        /// </summary>
        public double GetCellValue(string cell) {
            double val = 0.0;
            string var = "", str = "";
            int row = -1;
            var = cell.Substring(0, 1);
            row = int.Parse(cell.Substring(1));
            if (var.Length > 0 && row > 0)
            {
                str = "" + sheet.Cells[row, var].Value2;
                try
                {
                    // "1,5" becomes "1.5" and parses as 1.5 whatever the system culture.
                    str = str.Replace(",", ".");
                    val = double.Parse(str, CultureInfo.InvariantCulture);
                }
                catch
                {
                    try
                    {
                        str = str.Replace(".", ",");
                        val = double.Parse(str);
                    }
                    catch { }
                }
            }
            return val;
        }

        /// <summary>
        /// Rebuilds CalculatePointSelect from the /p switches in st and returns the number of
        /// entries, not points. Switches must be separated by commas or parentheses;
        /// "#MAX(/p3,/p5-7)" gives [3, 5, 6, 7], while "#MAX /p3" stays one part starting with
        /// "#max" and selects nothing.
        /// </summary>
        public virtual int ParseForPointSelection(string st) {
            /*
             * Select points to be calculated
             * parameter:
             * "/p3" --> calculate point 3
             * "/ps" --> calculate the last point
             * "/p3-15" --> calculate points 3 to 15 (inclusive)
             */


            CalculatePointSelect = new List<int>();
            if (st.IndexOf("/p") > -1)
            {
                string [] tmp = null;

                tmp = st.Split(new char[] {',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string pt in tmp)
                {
                    string str = pt.ToLower().Trim();
                    if (str.StartsWith("/p"))
                    {
                        // Any part starting with "/ps" is taken as the last point, stored as 0.
                        if (str.StartsWith("/ps"))
                        {
                            CalculatePointSelect.Add(0); // last point
                        }
                        else
                        {
                            if (str.IndexOf("-") > -1)
                            {
                                int val1; int val2;
                                string tmpVal = str.Replace("/p", "");
                                string[] tmpVals = tmpVal.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                               
                                val1 = 0;
                                if (tmpVals.Count() > 0)
                                {
                                    val1 = int.Parse(tmpVals[0]);
                                }
                                val2 = 0;
                                if (tmpVals.Count() > 1)
                                {
                                    // "/p4-s" negates the start, giving -4, which
                                    // GetSelectedPoints reads as dropping points 5 onward.
                                    if (tmpVals[1].Equals("s"))
                                    {
                                        val1 = -val1;
                                    }
                                    else
                                    {
                                        val2 = int.Parse(tmpVals[1]);
                                    }
                                }
                                if (val1 < 0)
                                {
                                    CalculatePointSelect.Add(val1);
                                }
                                else if (val1 > 0 && val2 > 0)
                                {
                                    // Inclusive range; a reversed range such as /p7-5 adds
                                    // nothing, and a zero bound skips the range.
                                    for (int ii = val1; ii < val2 + 1; ii++)
                                    {
                                        CalculatePointSelect.Add(ii);
                                    }
                                }
                            }
                            else
                            {
                                // "/p3" gives 3; zero or negative ids are ignored. Non-numeric
                                // text makes int.Parse throw to the caller.
                                int id = int.Parse(str.Substring(2));
                                if (id > 0)
                                    CalculatePointSelect.Add(id);
                            }
                        }
                    }
                }
            }
            return CalculatePointSelect.Count();
        }

        /// <summary>
        /// Reads current cell content from range, performs necessary changes.
        /// Afterwards replaces cell content with replacement.
        /// </summary>
        /// <returns>true if the parser did not fail</returns>
        public bool replace(Range range, out int nextRow) {
            // A null range resets chart limits and dialog data between template passes.
            bool retVal = true;
            int cmdNextRow;
            nextRow = -1;
            if (range == null) // reset mode detector
            {
                this.ChrtLimit = null;
                this.Reset();
                return true; // success (no error)
            }

            this.token = Convert.ToString(range.Value2);
            // Value2 of an empty cell converts to null, so it is normalised to "".
            if (token == null) token = "";

            // Empty cells are skipped only in START; in DLGBOX2 an empty cell must reach the
            // switch because it ends the block.
            if (state == STATE.START && string.IsNullOrEmpty(token))
                return true; // no action required, success (no error)
            row = range.Row;
            col = range.Column;
            sheet = range.Worksheet;
            // Example: "#File_Name (x)" becomes "#FILENAME", so spelling variants with underscores
            // reach the same case.
            VarName = token.ToUpper().Trim();
            if (VarName.IndexOf(' ') > -1) VarName = VarName.Substring(0, VarName.IndexOf(' '));
            if (VarName.IndexOf('(') > -1) VarName = VarName.Substring(0, VarName.IndexOf('('));
            if (VarName.IndexOf('=') > -1) VarName = VarName.Substring(0, VarName.IndexOf('='));
            VarName = VarName.Replace("_", "");
            // Command cells are cleared before interpreting, so a command that writes nothing
            // leaves an empty cell; a lone "#" is not a command.
            if (VarName.Length > 0 && VarName.Contains("#") && VarName != "#")
            {
                Range rng1 = (Range)sheet.Cells[row, col];
                rng1.Value2 = "";
            }
            try
            {
                switch (state)
                {
                    case STATE.START:
                        if (VarName.Length > 0 && VarName.Contains("#") && VarName != "#")
                        {
                            retVal = InterpretateCommonCommand(range, out nextRow);
                            if (retVal)
                            {
                                // The subclass interpreter runs only after the common one
                                // succeeded, and its nextRow wins unless it is -1.
                                retVal = InterpretateCommand(range, out cmdNextRow);
                                if (cmdNextRow != -1) nextRow = cmdNextRow;
                            }
                        }
                        else // do nothing
                        {
                            return true; // success (no error)
                        }
                        break;

                    case STATE.DLGBOX1:
                        string prefix = "";
                        // A bare "&" is not a dialog row.
                        if (token.Length > 1) prefix = token.ToUpper().Substring(0, 1);
                        if (prefix.Equals("&"))
                        {
                            int indx = token.IndexOf(',');
                            if (indx > -1)
                            {
                                // Rows look like "&02, Location"; indx+2 skips the comma and one
                                // space, so the title here is "Location".
                                string text = token.Substring(indx + 2);
                                string val = "";
                                try
                                {
                                    // The cell to the right holds the default; an empty cell
                                    // throws on ToString, and that leaves the default "".
                                    val = ((Range)sheet.Cells[row, col + 1]).Value2.ToString();
                                }
                                catch { }

                                // The first three characters, such as "&03", pick a header field;
                                // a non-empty field replaces the sheet default.
                                string ID = token.Substring(0, 3);
                                switch (ID)
                                {
                                    case "&01": if (Supplier.Length > 0) val = Supplier; break;
                                    case "&02": if (Location.Length > 0) val = Location; break;
                                    case "&03": if (Operator.Length > 0) val = Operator; break;
                                    case "&04": if (BoxSerial.Length > 0) val = BoxSerial; break;
                                    case "&05": if (PositionLW.Length > 0) val = PositionLW; break;
                                    case "&06": if (TowerType.Length > 0) val = TowerType; break;
                                    case "&07": if (TowerNr.Length > 0) val = TowerNr; break;
                                    case "&08": if (FlangeID.Length > 0) val = FlangeID; break;
                                }
                                dlgbox.AddDlg1Text(token, text, val);
                            }
                        }
                        else
                        {
                            // The first row without '&' ends the block, and that cell is
                            // interpreted as a normal command.
                            state = STATE.START;
                            retVal = InterpretateCommonCommand(range, out nextRow);
                            if (retVal)
                            {
                                retVal = InterpretateCommand(range, out cmdNextRow);
                                if (cmdNextRow != -1) nextRow = cmdNextRow;
                            }
                        }
                        break;
                    
                   case STATE.DLGBOX2:
                        // An empty cell closes the DLGBOX2 block at this position and shows the
                        // dialog at once.
                        if (token.ToUpper().Equals(""))
                        {
                            dlgbox.SetStopDlg2(col, row);
                            retVal = HandleDialogBox(out nextRow);
                            dlgbox.Reset();
                            state = STATE.START;
                        }
                        else
                        {
                            dlgbox.AddDlg2Text(token, col, row, sheet);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("SumaryParser:replace: Excpetion thrown");
                LogFile.PrintToLogFile(ex.ToString() );
                LogFile.PrintToLogFile("-----------------------------------------");
                retVal = false;
            }

            if (!retVal)
            {
                // lastToken is updated on every call, success or not, so the cell before a
                // #DLGBOX2 supplies its title.
                lastToken = token;
            }
            lastToken = token;
            return retVal;
        }

        /// <summary>
        /// Shared command set for all parsers. ScanForParameters runs first, and its exceptions are
        /// ignored; the switch then writes into the current cell or the cells around it. Returns
        /// false only when a scan or calculation reports failure or a dialog is not confirmed.
        /// nextRow changes only through moveDown or a dialog that deletes rows.
        /// </summary>
        public bool InterpretateCommonCommand(Range range, out int nextRow) { // command interpreter
            bool retVal = true;
            nextRow = -1;

            try
            {
                if (!ScanForParameters()) return false; // failed
            }
            catch { }

            switch (VarName)
            {
                case "#ASK":
                    string tmp = "", q = "", bt = "";
                    char[] delimiter = new char[] { '(', ')' };
                    try
                    {
                        // Expected form "#ASK(title, question, button)"; without parentheses
                        // sts[1] throws, and the catch leaves all three texts empty.
                        string[] sts = token.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
                        if (sts.Length > 0)
                        {
                            string[] stsB = sts[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (stsB.Length > 0) tmp = stsB[0].Trim();
                            if (stsB.Length > 1) q = stsB[1].Trim();
                            if (stsB.Length > 2) bt = stsB[2].Trim();
                        }
                    }
                    catch { }

                    MessageBox mb = new MessageBox(null);
                    // On OK the cell receives mb.getInputLine(); on Cancel it stays cleared.
                    if (MessageBox.ShowMe(tmp, q, bt, MessageBox.TYPE.OKCANCEL, MessageBox.IMAGE.QUESTION) == MessageBox.RESULTBUTTON.OK)
                    {
                        range.Value2 = mb.getInputLine();
                    }
                    break;
                case "#ADJ":
                    // #ADJ relies on the subclass DoCalculations to fill P2P, then writes it as a
                    // small distance.
                    if (!DoCalculations()) return false;
                    if (calculatedOutPut != null)
                    {
                        sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.SmallDistance, P2P);
                    }
                    break;
                case "#BFITPOS":
                case "#TAPERMAXPOS":
                case "#TAPERMINPOS":
                case "#TAPMAXPOS":
                case "#TAPMINPOS":
                case "#SWPOS":
                case "#MWPOS":
                case "#LWPOS":
                case "#ADJPOS":
                    // Expected form "#SWPOS=C12": the text before '=' picks the limit, and the
                    // rest is a one-letter column plus row. The text before '=' is compared
                    // unchanged, so "#swpos=C12" falls to the default case and stores nothing.
                    int idx = token.IndexOf('=');
                    if (idx > -1)
                    {
                        String sb = "";
                        String val = "";
                        String col1 = "";
                        int row1 = -1;
                        try
                        {
                            sb = token.Substring(0, idx);
                            col1 = token.Substring(idx+1,1);
                            row1 = int.Parse(token.Substring(idx+2));
                        }
                        catch { }
                        if (sb.Length > 0 && row1 > 0)
                        {
                            val = "" + sheet.Cells[row1,col1].Value2;
                            string Sunit = "";
                            double num = 0.0;
                            try
                            {
                                Sunit = val;
                                Sunit = Sunit.Replace(",", ".");
                                // Same two-step number parse as GetCellValue; an unparsable cell
                                // stores 0.
                                num = double.Parse(Sunit, CultureInfo.InvariantCulture);

                            }
                            catch
                            {
                                try
                                {
                                    Sunit = Sunit.Replace(".", ",");
                                    num = double.Parse(Sunit);
                                }
                                catch { }
                            }
                            switch (sb)
                            {
                                case "#BFITPOS" :
                                    this.BestFitLimit = num;
                                    break;
                                case "#TAPERMAXPOS":
                                    this.TaperMaxLimit = num;
                                    break;
                                case "#TAPERMINPOS":
                                    this.TaperMinLimit = num;
                                    break;
                                case "#TAPMAXPOS":
                                    this.TaperMaxLimit = num;
                                    break;
                                case "#TAPMINPOS":
                                    this.TaperMinLimit = num;
                                    break;
                                case "#SWPOS":
                                    this.SWLimit = num;
                                    break;
                                case "#MWPOS":
                                    this.MWLimit = num;
                                    break;
                                case "#LWPOS":
                                    this.LWLimit = num;
                                    break;
                                case "#ADJPOS":
                                    this.AdjLimit = num;
                                    break;
                                default:
                                    val = token;
                                    break;
                             }
                            // Missing.Value empties the command cell once the limit is stored.
                            sheet.Cells[row, col].Value2 = System.Reflection.Missing.Value;
                        }
                    }
                    break;
                case "#CHRTLIMIT":
                    delimiter = new char[] { ' '};
                    try
                    {
                        // Expected form "#CHRTLIMIT B3,B4": the part after the first space must
                        // hold exactly two references.
                        string[] tmpA = token.Split(delimiter);
                        if (tmpA.Length > 1)
                        {
                            delimiter = new char[] { ',' };
                            string[] tmpB = tmpA[1].Split(delimiter);
                            if (tmpB.Length == 2)
                            {
                                ChrtLimit = new double[2];
                                try
                                {
                                    ChrtLimit[0] = this.GetCellValue(tmpB[0]);
                                    ChrtLimit[1] = this.GetCellValue(tmpB[1]);
                                    range.Value2 = System.Reflection.Missing.Value;
                                }
                                catch
                                {
                                    // A bad reference drops both limits, so ScanForCPIData falls
                                    // back to CalcMode.
                                    ChrtLimit = null;
                                }
                            }
                        }
                    }
                    catch { }
                    break;
                case "#DISTUNIT":
                    // Writes "(mm)" for metric, otherwise the inch text, in parentheses.
                    range.Value2 = "(" + (this.myUnitConverter.UnitSystem == UnitConverter.UnitSystems.Metric ? strings.mm : strings.Inch) + ")";
                    break;
                case "#DLGBOX1":
                    state = STATE.DLGBOX1;
                    // Remembers the block start; HandleDialogBox writes results into the column
                    // right of it, one row per '&' line.
                    dlgbox.SetStartDlg1(range.Column, range.Row);
                    range.Value2 = System.Reflection.Missing.Value;
                    break;
                case "#DLGBOX2":
                    state = STATE.DLGBOX2;
                    // lastToken, the previous cell's text, becomes the title of the DLGBOX2 block.
                    dlgbox.SetStartDlg2(range.Column, range.Row, this.lastToken );
                    range.Value2 = System.Reflection.Missing.Value;
                    break;
                case "#DLGBOXEND":
                case "#DLGBOX1END":
                case "#DLGBOX2END":
                    // An explicit end marker closes either block here and shows the dialog
                    // immediately.
                    dlgbox.SetStopDlg2(col, row);
                    retVal = HandleDialogBox(out nextRow);
                    dlgbox.Reset();
                    state = STATE.START;
                    range.Value2 = "";
                    break;
                case "#EASYLSN":
                    range.Value2 = BoxSerial;
                    break;
                case "#EASYREG":
                    string @is, val1;
                    @is = Info.get("username", "", null);
                    val1 = Info.get("usercompanyname", "", null);
                    // Writes "<user name>, <company name>" from the Info settings.
                    range.Value2 = @is + ", " + val1;
                    break;
                case "#EASYVER":
                    range.Value2 = Info.get("applicationname", "", null) + " " + Default.GetApplicationVersion();
                    break;
                case "#DATENOW":
                    // Standard .NET format strings in the current culture: d short date, D long
                    // date, t short time, T long time, g short date and time, f long date and
                    // short time, G short date and long time.
                    range.Value2 = DateTime.Now.ToString("d");
                    break;
                case "#LONGDATENOW":
                    range.Value2 = DateTime.Now.ToString("D");
                    break;
                case "#FILEDAT":
                case "#FILEDATE":
                    range.Value2 = myDateTime.ToString("d");
                    break;
                case "#LONGFILEDAT":
                case "#LONGFILEDATE":
                    range.Value2 = myDateTime.ToString("D");
                    break;
                case "#FILETIM":
                case "#FILETIME":
                    range.Value2 = myDateTime.ToString("t");
                    break;
                case "#LONGFILETIM":
                case "#LONGFILETIME":
                    range.Value2 = myDateTime.ToString("T");
                    break;
                case "#FILEDATETIME":
                    range.Value2 = myDateTime.ToString("g");
                    break;
                case "#LONGFILEDATETIME":
                    range.Value2 = myDateTime.ToString("f");
                    break;
                case "#FILEPRG":
                case "#FILEPROG":
                    string @val2 = "", @val3 = "";
                    // Only the first out value is used; a false result writes strings.Unknown.
                    if (Default.GetProgramName(myAppId, out @val2, out @val3))
                    {
                        range.Value2 = @val2;
                    }
                    else
                    {
                        range.Value2 = strings.Unknown;
                    }
                    break;
                case "#FILENAM":
                case "#FILENAME":
                    string st = getFileName(true);
                    range.Value2 = st;
                    break;
                case "#LONGFILENAM":
                case "#LONGFILENAME":
                    range.Value2 = getLongFileName();
                    break;
                case "#FILEUNT":
                case "#FILEUNIT":
                    range.Value2 = fileUnit;
                    break;
                case "#ID":
                    // #ID writes nothing, so its cell stays cleared.
                    break;
                case "#INACTIVE":
                    range.Value2 = strings.Inactive;
                    break;
                case "#LOCATION":
                    range.Value2 = Location;
                    break;
                case "#AVG":
                case "#MIN":
                case "#MAX":
                case "#P2P":

                    if (this.InterpretateMINMAXP2P)
                    {
                        try
                        {
                            // Parameters and calculations are refreshed here so each statistic
                            // reflects this cell's switches; exceptions are swallowed and whatever
                            // values exist are written.
                            if (!ScanForParameters()) return false; // failed
                            if (!DoCalculations()) return false; // failed

                        }
                        catch { }
                        // With /temp the statistics come from the measurement's temperature data;
                        // #MAX writes MinTemperature and #MIN writes MaxTemperature, the same
                        // pairing GetMinMaxTemperature uses.
                        if (this.token.ToLower().IndexOf("/temp") > -1)
                        {
                            if (VarName.Equals("#MAX")) if (myMeasurementData.MinTemperature != null)
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.MinTemperature);
                            if (VarName.Equals("#MIN"))if (myMeasurementData.MaxTemperature != null)
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.MaxTemperature);
                            if (VarName.Equals("#P2P")) if (myMeasurementData.PeakTemperature != null)
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.PeakTemperature);
                            if (VarName.Equals("#AVG")) if (myMeasurementData.AverageTemperature != null)
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.AverageTemperature);
                            
                            break;
                        }
                        else if (calculatedOutPut != null)
                        {
                            if (VarName.Equals("#MAX"))
                            {
                                // Infinite values, such as a P2P left at negative infinity when no
                                // finite point existed, are not written.
                                if (!double.IsInfinity(this.aMax) &&
                                    !double.IsNegativeInfinity(this.aMax) &&
                                    !double.IsPositiveInfinity(this.aMax))
                                {
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutputString(this.CalculatedOutPutUnitType, this.aMax);
                                }
                            }
                            if (VarName.Equals("#MIN"))
                            {
                                if (!double.IsInfinity(this.aMin) &&
                                    !double.IsNegativeInfinity(this.aMin) &&
                                    !double.IsPositiveInfinity(this.aMin))
                                {
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutputString(this.CalculatedOutPutUnitType, this.aMin);
                                }
                            }
                            if (VarName.Equals("#P2P"))
                            {
                                if (!double.IsInfinity(this.P2P) &&
                                    !double.IsNegativeInfinity(this.P2P) &&
                                    !double.IsPositiveInfinity(this.P2P))
                                {
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutputString(this.CalculatedOutPutUnitType, this.P2P);
                                }
                            }
                            if (VarName.Equals("#AVG"))
                            {
                                if (!double.IsInfinity(this.AVG) &&
                                    !double.IsNegativeInfinity(this.AVG) &&
                                    !double.IsPositiveInfinity(this.AVG))
                                {
                                    sheet.Cells[row, col].Value2 = myUnitConverter.ToOutputString(this.CalculatedOutPutUnitType, this.AVG);
                                }
                            }
                        }
                    }
                    break;
                case "#MEASBY":
                case "#OPERATOR":
                    range.Value2 = Operator;
                    break;
                case "#NUM":
                    if (this.token.ToLower().IndexOf("/temp") > -1)
                    {
                        if (myMeasurementData.Temperature.Count() > 0)
                        {
                            // Makes room for one cell per temperature sample, then numbers them
                            // from 1 down the column.
                            moveDown(range, myMeasurementData.Temperature.Count(), ref nextRow);
                            for (int ii = 0; ii < myMeasurementData.Temperature.Count(); ii++)
                                sheet.Cells[row + ii, col].Value2 = "" + (ii + 1);
                        }
                    }
                    break;
                case "#POSLW":
                    range.Value2 = PositionLW;
                    break;
                case "#RESOL":
                    range.Value2 = myResolution;
                    break;
                case "#SERIAL":
                      if (this.serial == Serial.Box)
                    {
                        range.Value2 = this.BoxSerial ;
                    }
                    else if (this.serial >= Serial.DET01 && this.serial <= Serial.DET16)
                    {
                        try
                        {
                            // serial DET01..DET16 is 0..15, so it indexes DetectorSerial directly.
                            // A missing entry or a non-numeric serial writes strings.NA.
                            range.Value2 = int.Parse(DetectorSerial[(int)serial]);
                        }
                        catch
                        {
                            range.Value2 = strings.NA ;
                        }
                    }
                    else
                        range.Value2 = "";
                    break;
                case "#ALLSERIAL":
                    range.Value2 = BoxSerial;
                    // Produces "box / det1 / det2 ..." in list order.
                    foreach (String det in DetectorSerial)
                    {
                        range.Value2 += " / " + det;
                    }
                    break;
                case "#SUPPLIER":
                    range.Value2 = Supplier;
                    break;
                case "#TBL":
                    if (this.token.ToLower().IndexOf("/temp") > -1)
                    {
                        if (myMeasurementData.Temperature.Count() > 0)
                        {
                            // Same room-making as #NUM, then each temperature converted through
                            // myUnitConverter.
                            moveDown(range, myMeasurementData.Temperature.Count(), ref nextRow);

                            for (int ii = 0; ii < myMeasurementData.Temperature.Count(); ii++)
                                sheet.Cells[row + ii, col].Value2 = myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.Temperature[ii]);
                        }
                    }
                    break;
                case "#TEMP":
                    range.Value2 = GetMinMaxTemperature();
                    break;
                case "#TIMEDATENOW":
                    range.Value2 = DateTime.Now.ToString("g");
                    break;
                case "#LONGTIMEDATENOW":
                    range.Value2 = DateTime.Now.ToString("G");
                    break;
                case "#TIMENOW":
                    range.Value2 = DateTime.Now.ToString("t");
                    break;
                case "#LONGTIMENOW":
                    range.Value2 = DateTime.Now.ToString("T");
                    break;
                case "#TWRTYPE":
                    range.Value2 = TowerType;
                    break;
                case "#TWRNO":
                    range.Value2 = TowerNr;
                    break;
                case "#USERDEF":
                    range.Value2 = "";
                    break;
                case "#TEMPLATE":
                    range.Value2 = template;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Shows the collected dialog and returns false if ShowMe reports it was not confirmed;
        /// callers reset the dialog and the state either way. On success, each result is written
        /// beside its '&amp;' row, and &amp;01..&amp;08 results update the header fields, so later
        /// #SUPPLIER, #OPERATOR and similar commands print them. A selected combo row is then
        /// written and the block rows below it are removed.
        /// </summary>
        public bool HandleDialogBox(out int nextRow) {
            nextRow = -1;
            if (!dlgbox.ShowMe())
            {
                return false;
            }
            for (int ii = 0; ii < dlgbox.titleCnt; ii++)
            {
                ((Range)sheet.Cells[dlgbox.StartDlg1Row + 1 + ii, dlgbox.StartDlg1Col + 1]).Value2 = dlgbox.resultValue[ii];
                // The title's first three characters map the result to its header field, the same
                // mapping used when the rows were read.
                string ID = dlgbox.titleID[ii].Substring(0, 3);
                switch (ID)
                {
                    case "&01": Supplier = dlgbox.resultValue[ii]; break;
                    case "&02": Location = dlgbox.resultValue[ii]; break;
                    case "&03": Operator = dlgbox.resultValue[ii]; break;
                    case "&04": BoxSerial = dlgbox.resultValue[ii]; break;
                    case "&05": PositionLW = dlgbox.resultValue[ii]; break;
                    case "&06": TowerType = dlgbox.resultValue[ii]; break;
                    case "&07": TowerNr = dlgbox.resultValue[ii]; break;
                    case "&08": FlangeID = dlgbox.resultValue[ii]; break;
                }
            }
            // -1 means no combo row was selected, so the sheet keeps the block rows.
            if (dlgbox.comboSelectIndex != -1)
            {
                try
                {
                    sheet.Cells[dlgbox.StartDlg2Row, dlgbox.StartDlg2Col].Value2 = dlgbox.comboVal[dlgbox.comboSelectIndex];

                    // Null table entries are skipped, so their cells keep whatever they held.
                    for (int ii = 0; ii < UserDialogbBox.MAXNROFCOMBOBOXITEM; ii++)
                    {
                        if (dlgbox.comboTabel[dlgbox.comboSelectIndex, ii] != null)
                        {
                            sheet.Cells[dlgbox.StartDlg2Row, dlgbox.StartDlg2Col + 1 + ii].Value2 =
                                dlgbox.comboTabel[dlgbox.comboSelectIndex, ii];
                        }
                    }

                    // delete rows from StartDlg2Row + 1 to StopDlg2Row
                    Range rng = sheet.get_Range("A" + (dlgbox.StartDlg2Row + 1).ToString(), "A" + dlgbox.StopDlg2Row.ToString());
                    rng.EntireRow.Delete(XlDirection.xlUp);
                    // The caller continues at the block start, because the rows after it have
                    // moved up.
                    nextRow = dlgbox.StartDlg2Row;
                }
                catch {}
            }
            // Back to START, so the next cell is read as a command again.
            state = STATE.START;
            return true;
        }

        public void Reset() {
            dlgbox.Reset();
        }

        /// <summary>
        /// Opens count-1 free cells under the current cell in its column only. It copies rows row+1
        /// to row+1+rowsToMove down to start at row+count, then clears the gap. Example: row 5,
        /// column C, count 4 copies C6:C202 to C9:C205 and clears C6:C8. A count of 1 or less fits
        /// in the command cell and changes nothing.
        /// </summary>
        public void moveDown(Range range, int count, ref int nextRow) {
            if (count <= 1) return;
                // The letter comes from the column number, so only columns A to Z map to a valid
                // letter.
                string X = Convert.ToChar(col - 1 + Convert.ToInt32('A')).ToString() ?? "";
                String tmp = X + (row + 1).ToString() + ":" + X + (row + 1 + rowsToMove).ToString();
                String tmp1 = X + (row + count).ToString() + ":" + X + (row + count + rowsToMove).ToString();
                sheet.Range[tmp].Copy(sheet.Range[tmp1]);

                tmp = X + (row + 1).ToString() + ":" + X + (row - 1 + count).ToString();
                // Clearing comes after the copy so the moved contents are preserved before the gap
                // is emptied.
                sheet.Range[tmp].ClearContents();

                // count is added to the caller's nextRow.
                nextRow = nextRow + count;
        }

        /// <summary>
        /// Writes the current file path, token and VarName with the exception, so the template cell
        /// that failed can be found in the log.
        /// </summary>
        public void AddExceptionToLogFile(Exception ex) {
            LogFile.PrintToLogFile("----------------- ERROR -----------------");
            LogFile.PrintToLogFile("SummaryParser:readAndReplace: Excpetion thrown");
            if (myFilePath != null)
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: myFilePath = '" + myFilePath + "'" );
            else
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: myFilePath = null" );
            if (token != null)
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: token = '" + token + "'" );
            else
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: token = null" );
            if (VarName != null)
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: VarName = '" + VarName + "'");
            else
                LogFile.PrintToLogFile("SummaryParser:readAndReplace: VarName = null");
            LogFile.PrintToLogFile( ex.ToString() );
            LogFile.PrintToLogFile("-----------------------------------------");
        }

        /* read angledefault selection from the command text */
        public void CheckForAngleDef(string st, Measurements.UnitConverter unitConverter) {
            // The checks are tried in order, so /angledefault wins when several switches appear;
            // no switch at all also gives APPDEFAULT.
            if (st.IndexOf("/angledefault") > -1)
            {
                AngleBase = ANGLEBASE.APPDEFAULT;
            }
            else if (st.IndexOf("/anglegap") > -1)
            {
                AngleBase = ANGLEBASE.GAP;
            }
            else if (st.IndexOf("/anglecustom") > -1)
            {
                AngleBase = ANGLEBASE.CUSTOM;
                //scan for the optional /<d>nn to select a different parameter value
                string val = st;
                // Group 5 is the number after "/d": digits, an optional comma or dot, then more
                // digits; "/anglecustom /d 1,5" yields "1,5".
                string pattern = @"(/)(\s*)(d)(\s*)(\d+[,.]?\d*)";
                string strBaseLength = Regex.Match(val, pattern).Groups[5].Value;
                double BaseLength = Double.NaN;

                if (strBaseLength != null && strBaseLength.Length > 0)
                {
                    // A comma decimal becomes a dot, so "1,5" parses invariantly as 1.5.
                    strBaseLength = strBaseLength.Replace(',', '.');
                    bool didParse = Double.TryParse(strBaseLength, NumberStyles.Any, CultureInfo.InvariantCulture, out BaseLength);
                }
                // Without a /d number, NaN is passed through ToInput; otherwise the length is
                // converted from output units to input units.
                AngleBaseLength = unitConverter.ToInput(UnitType.None, BaseLength);
            }
            else
            {
                AngleBase = ANGLEBASE.APPDEFAULT;
            }
        }
    }
}
