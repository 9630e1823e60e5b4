/*
 * Turns one flange-flatness measurement into spreadsheet output driven by command cells. SetRecord
 * keeps the passed record as myDataOriginal and builds myData from the file at its FilePath,
 * converting a sectioned file into a single flange. ScanForParameters reads switches such as /r,
 * /x, /t and /v from the cell token into reference, calculation, chart and circle-selection state.
 * DoCalculations sets reference flags, applies the reference plane through DoFitRefCalculations
 * and may fill calculatedOutPut with a taper, waviness or adjustment-point result.
 * InterpretateCommand dispatches on VarName, scanning first and calculating where needed, and
 * writes values, tables, charts or images into the sheet; every step reads myData, so SetRecord
 * has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using EasyLink.Extra;

using Measurements;
using Measurements.Utilities.Xml;
using Measurements.FlangeFlatness;
using Measurements.Flatness;

using EasyLink.Program.UI.FlangeFlatness;
using System.Windows.Media.Imaging;
using FlangeFlatness = Measurements.FlangeFlatness.FlangeFlatness;

namespace EasyLink.Program.Summary.Flange
{
    /// <summary>
    /// Derives from SummaryParser; the inherited members used below, such as token, VarName, sheet,
    /// row, col, CalcMode, RefMode, ValMode, ChartMode, ScrMode, AdjPos and calculatedOutPut, carry
    /// the per-command state that these methods set and read.
    /// </summary>
    public class FlangeFlatnessParser : SummaryParser
    {
        /// <summary>
        /// Zero-based circle positions in Id order, which are indices into circleQuery, picked by
        /// the /v switches. It is null after ClearChosenCircle until AddChosenCircle creates a new
        /// list.
        /// </summary>
        private List<Int32> _chosenCricles = new List<Int32>();
        /// <summary>
        /// Exclusive upper bound for chosen circle indices, set to the circle count at the start of
        /// each scan; AddChosenCircle drops any index at or above it.
        /// </summary>
        private Int32 _MaxChosenCricle = 0;

        /// <summary>
        /// Reference mode picked by the /r, /rb, /rc, /gcc and /gcx switches. The /x switches
        /// overwrite RefMode but not this field, so the taper, waviness and adjustment-point cases
        /// in DoCalculations pass it to DoFitRefCalculations to set the reference plane before
        /// their own calculation.
        /// </summary>
        private int RefModeOrg = 0;
        private int gravityCompensated = 0; //0 means no gravity compensation, 1 means Gravity Compensation on /gcc, 2 means Gravity Compensation exported /gcx
        /// <summary>
        /// Number of table columns asked for by the /v switches, cut back to the circle count at
        /// the end of ScanForParameters.
        /// </summary>
        private int MultiTbl = 0;
        /// <summary>
        /// Angle in degrees, 0 to 360, parsed after /xwp or /xwa and passed to the angle and
        /// maximum waviness calculations.
        /// </summary>
        private int wavinessAngle = 0;
        /// <summary>
        /// Point count read from a sheet cell by #MEASPOS; #MATCH compares it with the points of
        /// the first circle.
        /// </summary>
        private Int32 NumberOfPoints;

        /// <summary>
        /// Circles sorted by Id. It is a deferred LINQ query, so each Count or ElementAt enumerates
        /// the source again; chosen circle numbers index into this order, not into the list order
        /// of Circles. It is rebuilt on myData in SetRecord and DoCalculations and pointed at the
        /// original circles by reference mode 53.
        /// </summary>
        private IEnumerable<FlangeCircle> circleQuery;

        /// <summary>
        /// Reference points of the passed record, filled in SetRecord: either only the first is
        /// set, all three are set, or all are null.
        /// </summary>
        public FlangePoint[] refPointOriginal = null;
        /// <summary>
        /// Reference mode derived in SetRecord from how many entries of refPointOriginal are set.
        /// </summary>
        public FlangeFlatnessVisual.REFERENCEMODE refModeOriginal = FlangeFlatnessVisual.REFERENCEMODE.NONE;
        /// <summary>
        /// myDataOriginal is the record as handed to SetRecord and serves screen mode, where the
        /// user's own point selection counts; myData is a fresh load of the same file on which
        /// reference planes and calculations are applied.
        /// </summary>
        private FlangeFlatness myData; private  FlangeFlatness myDataOriginal;
        /// <summary>
        /// Text placed before the circle list by #PRINT, taken from a prefix="..." argument with
        /// its first letter raised to upper case.
        /// </summary>
        private String prefix;

        /// <summary>
        /// Set when no /v switch matched and every circle was added by default; #PRINT and #UBOUND
        /// use it to treat the selection as all circles rather than as an explicit list.
        /// </summary>
        private Boolean _defaultCircleChoice = false;




        /// <summary>
        /// Chosen circle indices; may be null right after ClearChosenCircle, so callers such as
        /// GetChosenCircleNumber and GetChosenCircle check for null first.
        /// </summary>
        public List<Int32> ChosenCircles
        {
            get
            {
                if ((_chosenCricles.Count >= 2) && (_chosenCricles[0] == 0) && (_chosenCricles[1] == 0))
                    return _chosenCricles;
                else
                    return _chosenCricles;
            }
        }

        /// <summary>
        /// Starts a fresh selection: sets the index bound and drops the list so that
        /// AddChosenCircle builds a new one. ScanForParameters calls it with the circle count
        /// before reading any /v switch.
        /// </summary>
        public void ClearChosenCircle(Int32 newMaxCircle)
        {
            this._MaxChosenCricle = newMaxCircle;
            this._chosenCricles = null;
            this._defaultCircleChoice = false;
        }

        /// <summary>
        /// Number of chosen circles, 0 when the list is null. Several callers treat 0 as meaning
        /// the whole data set.
        /// </summary>
        public Int32 GetChosenCircleNumber()
        {
            if (ChosenCircles != null)
                return ChosenCircles.Count;
            else
                return 0;
        }

        /// <summary>
        /// Appends a circle index if it lies between 0 and _MaxChosenCricle - 1. With 3 circles,
        /// /v12345678 adds 0, 1 and 2 and skips 3 to 7 without notice. The list is created before
        /// the range test, so a rejected index still leaves an empty list rather than null.
        /// </summary>
        public void AddChosenCircle(Int32 newCircle)
        {

            if (this._chosenCricles == null)
                this._chosenCricles = new List<Int32>();

            if ((newCircle < 0) ||
                (newCircle >= this._MaxChosenCricle))
                return;

            ChosenCircles.Add(newCircle);
        }

        /// <summary>
        /// Returns the circle index stored at the given position, or -1 when the list is null or
        /// the position is out of range. A -1 passed on to circleQuery.ElementAt throws, which the
        /// fit cases in DoFitRefCalculations catch.
        /// </summary>
        public Int32 GetChosenCircle(Int32 CircleNumber)
        {
            if (ChosenCircles == null)
                return (-1);
            else if ((CircleNumber >= 0) && (CircleNumber < ChosenCircles.Count))
            {
                return ChosenCircles[CircleNumber];

            }
            return (-1);
        }

        public void SetRecord(FlangeFlatness newData)
        {
            // Keeps the passed object, then reads its three reference points so the original
            // reference state can be shown later.
            myDataOriginal = newData;
            this.refModeOriginal = FlangeFlatnessVisual.REFERENCEMODE.NONE;
            this.refPointOriginal = new FlangePoint[3];
            this.refPointOriginal[0] = this.myDataOriginal.ReferenceHandler.ReferencePoint1;
            this.refPointOriginal[1] = this.myDataOriginal.ReferenceHandler.ReferencePoint2;
            this.refPointOriginal[2] = this.myDataOriginal.ReferenceHandler.ReferencePoint3;
            // Only the first point set means a one-point reference; all three set means
            // three-point. Any other pattern, such as points 1 and 2 without 3, counts as no
            // reference, and the array is emptied so mode and points agree.
            if ((this.refPointOriginal[0] != null) && (this.refPointOriginal[1] == null) && (this.refPointOriginal[2] == null))
            {
                this.refModeOriginal = FlangeFlatnessVisual.REFERENCEMODE.ONEPOINT;
            }
            else if ((this.refPointOriginal[0] != null) && (this.refPointOriginal[1] != null) && (this.refPointOriginal[2] != null))
            {
                this.refModeOriginal = FlangeFlatnessVisual.REFERENCEMODE.THREEPOINT;
            }
            else
            {
                this.refModeOriginal = FlangeFlatnessVisual.REFERENCEMODE.NONE;
                this.refPointOriginal[0] = null;
                this.refPointOriginal[1] = null;
                this.refPointOriginal[2] = null;
            }

            //Load the record note: if the RecordData has been read from the machine, take the unaltuered filedata instead()
            try
            {
                // The loader is kept after Load because GetSectionedFlangeFlatness reads the
                // sectioned form from the same instance.
                FlangeFlatnessXml utils = new FlangeFlatnessXml();
                myData = utils.Load(myDataOriginal.FilePath);

                if (myData.Config.NumberOfSections != 0)
                {
                    // this is a 'sectioned' measurement file, convert it to an unsectioned flange

                    Measurement measure = myData;
                    SectionedFlangeFlatness sectionedFlatness = utils.GetSectionedFlangeFlatness();
                    myData = sectionedFlatness.ConvertToUnsectionedFlange();
                    myData.InterpolateMissingValues();
                    measure.CopyTo(myData);
                }

                // The unit converter comes from the passed record, so all output units follow it
                // rather than the file.
                myData.UnitConverter = myDataOriginal.UnitConverter;
                SetMeasureData(myData);
                // References stored in the file are dropped; DoCalculations sets them again from
                // AdjPos or from the original record.
                myData.ReferenceHandler.Clear();

                // Built once a record is loaded; any exception in loading or converting is
                // swallowed, which leaves myData and circleQuery as they were before this call.
                circleQuery =
                     from FlangeCircle p in myData.Circles
                     orderby p.Id
                     select p;

            }
            catch
            {
            }

            this.InterpretateMINMAXP2P = false;
        }



        /// <summary>
        /// detects the adjpos for the reference points 1...3.
        /// </summary>
        private void CalculateADJPos()
        {


            // Returns at once when AdjPos exists, for example after #APPOS filled it or an earlier
            // call detected it, so automatic detection happens at most once per parser.
            if (AdjPos != null) return;

            // All three searches scan the last circle in Id order. Each angle is first brought
            // into 0 to 360: -30 becomes 330 and 400 becomes 40.
            this.AdjPos = new int[3];
            int adjpos1 = -1; double adjdeg1 = 0;
            double FlangePointValue;
            // check for 0
            for (int i = 0; i < circleQuery.ElementAt(circleQuery.Count() - 1).Points.Count; i++)
            {
                FlangePointValue = circleQuery.ElementAt(circleQuery.Count() - 1).Points[i].Angle;
                if (FlangePointValue < 0) FlangePointValue += 360;
                FlangePointValue %= 360;
                // Distance from 180 is largest for angles nearest 0 or 360, so this search picks
                // the point closest to 0 degrees. With twelve points at 0, 30, ..., 330 the
                // distances are 180, 150, ..., 150 and index 0 wins; the strict comparison keeps
                // the first of equal candidates.
                FlangePointValue = Math.Abs(180 - FlangePointValue);
                if (FlangePointValue > adjdeg1) { adjdeg1 = FlangePointValue; adjpos1 = i; }
            }
            AdjPos[0] = adjpos1;
            // The 120 and 240 searches want the smallest distance, starting the best value at 180.
            // With the twelve points above they pick indices 4 and 8, so AdjPos becomes {0, 4, 8}.
            // A circle without points leaves every entry at -1.
            adjpos1 = -1;
            adjdeg1 = 180;
            // check for 120
            for (int i = 0; i < circleQuery.ElementAt(circleQuery.Count() - 1).Points.Count; i++)
            {
                FlangePointValue = circleQuery.ElementAt(circleQuery.Count() - 1).Points[i].Angle;
                if (FlangePointValue < 0) FlangePointValue += 360;
                FlangePointValue %= 360;
                FlangePointValue = Math.Abs(120 - FlangePointValue);
                if (FlangePointValue < adjdeg1) { adjdeg1 = FlangePointValue; adjpos1 = i; }
            }
            AdjPos[1] = adjpos1;

            adjpos1 = -1;
            adjdeg1 = 180;
            // check for 240
            for (int i = 0; i < circleQuery.ElementAt(circleQuery.Count() - 1).Points.Count; i++)
            {
                FlangePointValue = circleQuery.ElementAt(circleQuery.Count() - 1).Points[i].Angle;
                if (FlangePointValue < 0) FlangePointValue += 360;
                FlangePointValue %= 360;
                FlangePointValue = Math.Abs(240 - FlangePointValue);
                if (FlangePointValue < adjdeg1) { adjdeg1 = FlangePointValue; adjpos1 = i; }
            }
            AdjPos[2] = adjpos1;
        }


        /// <summary>
        /// Reads the command token into mode fields. Switches are found by plain substring search,
        /// so later checks overwrite earlier ones and a short switch also matches inside a longer
        /// one. Returns false only when an exception occurs, for example when no record is loaded
        /// and myData is null.
        /// </summary>
        public override Boolean ScanForParameters()
        {
            Boolean rv = false;
            base.ScanForParameters(); string token1;
            String htoken;
            try
            {
                // htoken keeps its spaces for the prefix regex; token1 drops them so '/RB +' and
                // '/rb+' match alike.
                htoken = this.token.ToLower();
                token1 = this.token.ToLower().Replace(" ", "");

                this.GraphLabel = "";

                this.ParseForPointSelection(token1);


                // Every scan starts from these defaults, so no mode carries over from the previous
                // command cell.
                CalcMode = 0;                               //all circles (not directly MapMode)
                RefMode = 0;                                //RAW (not directly MapMode)
                RefModeOrg = 0;
                this.MultiChart = 0;

                // if no chart mode is specified, then no chart mode should be done.
                this.ChartMode = 0;

                this.gravityCompensated = 0;

                // Resets the selection with the circle count as bound; without a loaded record
                // this throws and the scan returns false.
                this.ClearChosenCircle(this.myData.Circles.Count);

                    // Unless a later switch overrides it, the reference mode is 53, user point
                    // selection, which also puts the command into screen mode further down.
                    RefMode = 53;   //arbitrary selection
                    RefModeOrg = RefMode;
                    GraphLabel = strings.UserSelectPoint;

                // /rgui and /scr set the same mode as the default and additionally force screen
                // mode in the test near the end.
                if (token1.IndexOf("/rgui") > -1) 
                {
                    RefMode = 53;   //arbitrary selection
                    RefModeOrg = RefMode;
                    GraphLabel = strings.UserSelectPoint;
                }
                if (token1.IndexOf("/scr") > -1) 
                {
                    RefMode = 53; 
                    RefModeOrg = RefMode;
                    GraphLabel = strings.UserSelectPoint;
                }

                // /ra chooses the raw data with no reference plane.
                if (token1.IndexOf("/ra") > -1)
                {
                    RefMode = 0;    //RAW MODE
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Raw;
                }
                if (token1.IndexOf("/r1") > -1)
                {
                    RefMode = 3;    //3 Ref.Points
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Ref3Point;

                }
                // /r1 and /r3 both choose the three-point reference, mode 3.
                if (token1.IndexOf("/r3") > -1) { RefMode = 3; RefModeOrg = RefMode; GraphLabel = strings.Ref3Point; }

                // /rb is also found inside /rb+, /rb- and /rb0, so those checks come after it and
                // overwrite label and mode. The whole best-fit family sets CalcMode 4.
                if (token1.IndexOf("/rb") > -1)
                {
                    RefMode = 4;     //Best Fit Referenece
                    RefModeOrg = RefMode;
                    GraphLabel = strings.AverageCentered;
                    this.CalcMode = 4;
                }
                if (token1.IndexOf("/rb+") > -1)
                {
                    RefMode = 41;    //Best Fit Referenece +
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Positive;
                    this.CalcMode = 4;
                }
                if (token1.IndexOf("/rb-") > -1)
                {
                    RefMode = 42;    //Best Fit Referenece -
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Negative;
                    this.CalcMode = 4;
                }
                if (token1.IndexOf("/rb0") > -1)
                {
                    RefMode = 43;    //Best Fit Referenece 0
                    RefModeOrg = RefMode;
                    GraphLabel = strings.ZeroCentered;
                    this.CalcMode = 4;
                }

                // /rc selects the best reference, mode 5. /r+ and /r- pick modes 51 and 52 but
                // leave CalcMode as earlier checks set it.
                if (token1.IndexOf("/rc") > -1)
                {
                    RefMode = 5;    //Best Reference Range
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Closest;
                    this.CalcMode = 4;
                }

                if (token1.IndexOf("/r+") > -1)
                {
                    RefMode = 51;    //Best Reference Range +
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Positive;
                }
                if (token1.IndexOf("/r-") > -1)
                {
                    RefMode = 52;    //Best Reference Range -
                    RefModeOrg = RefMode;
                    GraphLabel = strings.Negative;
                }

                // Both gravity switches also force the average-centered best fit.
                // DoFitRefCalculations later applies compensation for /gcc only on sectioned data
                // and for /gcx always.
                if (token1.IndexOf("/gcc") > -1)            //Gravity compensation ON if taken from the machine
                {
                    gravityCompensated = 1;
                    RefMode = 4;     //Best Fit Referenece
                    RefModeOrg = RefMode;
                    GraphLabel = strings.AverageCentered;
                    this.CalcMode = 4;
                }

                if (token1.IndexOf("/gcx") > -1)            //Gravity compensation ON if exported as xml
                {
                    gravityCompensated = 2;
                    RefMode = 4;     //Best Fit Referenece
                    RefModeOrg = RefMode;
                    GraphLabel = strings.AverageCentered;
                    this.CalcMode = 4;
                }


                // Each chart switch only sets ChartMode; several types share value 0, and the last
                // matching switch wins.
                if (token1.IndexOf("/t2dl") > -1)            //2D Line Chart  (Dataseries Graph)
                    ChartMode = 3;
                if (token1.IndexOf("/t2db") > -1)           //2D Bar Chart (Vertical Bars)
                    ChartMode = 2;
                if (token1.IndexOf("/t2da") > -1)           //2D Area (Surface)
                    ChartMode = 0;
                if (token1.IndexOf("/t2ds") > -1)           //2D Scatter (Values)
                    ChartMode = 0;
                if (token1.IndexOf("/t2dp") > -1)           //2D Point (Stars)
                    ChartMode = 0;
                if (token1.IndexOf("/t2dx") > -1)           //2D Box (Values/Flats)
                    ChartMode = 0;
                if (token1.IndexOf("/t2dc") > -1)           //2D Polar Chart (Circular)
                    ChartMode = 4;
                if (token1.IndexOf("/t3dc") > -1)           //3D Polar Chart (Circular)
                    ChartMode = 0;
                if (token1.IndexOf("/t3dl") > -1)           //3D Line Chart  (Dataseries Graph)
                    ChartMode = 0;
                if (token1.IndexOf("/t3da") > -1)           //3D Area (Surface)
                    ChartMode = 0;
                if (token1.IndexOf("/t3ds") > -1)           //3D Scatter (Values)
                    ChartMode = 0;

                //MultiChart shows the max values for all Circles as lines. This works best with the Mode Line Chart
                if (token1.IndexOf("/tm") > -1) { ChartMode = 3; MultiChart = 1; }

                // The /x switches set RefMode without touching RefModeOrg, so the plane chosen by
                // an /r switch stays available. /xadj reads the values at the three adjustment
                // points, mode 80.
                if (token1.IndexOf("/xadj") > -1) { CalcMode = 6; RefMode = 80; }    //read out of the three adjustment points 
                if (token1.IndexOf("/xtpr") > -1) { CalcMode = 1; RefMode = 7; GraphLabel = strings.GraphLabelTaper; }    //Taper Calculation
                // /xtpr- contains /xtpr, so it is tested after it and turns mode 7 into 70, which
                // swaps the two circles in the taper table.
                if (token1.IndexOf("/xtpr-") > -1) { CalcMode = 1; RefMode = 70; GraphLabel = strings.GraphLabelTaper; } //Taper Calculation from two different Radials 
                // Long and short waviness force the line chart and use CalcMode 2 and 3, modes 60
                // and 61.
                if (token1.IndexOf("/xlw") > -1) { ChartMode = 3; CalcMode = 2; RefMode = 60; GraphLabel = strings.GraphLabelLongWaviness; }  //Long Waviness calculation
                if (token1.IndexOf("/xsw") > -1) { ChartMode = 3; CalcMode = 3; RefMode = 61; GraphLabel = strings.GraphLabelShortWaviness; } //Short Waviness calculation
                // Pitch waviness: the digit after /xw is encoded as RefMode 60 + n, and
                // DoCalculations decodes it back as RefMode - 60, so /xw4 gives 64 and a step of 4
                // points.
                if (token1.IndexOf("/xw2") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 62; GraphLabel = "- 2" + strings.GraphLabelMPWaviness; }  //pitch 2 points
                if (token1.IndexOf("/xw3") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 63; GraphLabel = "- 3" + strings.GraphLabelMPWaviness; }  //pitch 3 points
                if (token1.IndexOf("/xw4") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 64; GraphLabel = "- 4" + strings.GraphLabelMPWaviness; }  //pitch 4 points
                if (token1.IndexOf("/xw5") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 65; GraphLabel = "- 5" + strings.GraphLabelMPWaviness; }  //pitch 5 points
                if (token1.IndexOf("/xw6") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 66; GraphLabel = "- 6" + strings.GraphLabelMPWaviness; }  //pitch 6 points
                if (token1.IndexOf("/xw7") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 67; GraphLabel = "- 7" + strings.GraphLabelMPWaviness; }  //pitch 7 points
                if (token1.IndexOf("/xw8") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 68; GraphLabel = "- 8" + strings.GraphLabelMPWaviness; }  //pitch 8 points
                if (token1.IndexOf("/xw9") > -1) { ChartMode = 3; CalcMode = 5; RefMode = 69; GraphLabel = "- 9" + strings.GraphLabelMPWaviness; }  //pitch 9 points
                //new waviness with user defined points around the flange
                if (token1.IndexOf("/xwp") > -1)
                {
                    // Takes the digits right after /xwp: '/xwp45/v1' gives 45. No digits, a value
                    // that overflows int, or one outside 0 to 360 is logged and leaves the modes
                    // as earlier switches set them.
                    bool isNumber = int.TryParse(new string(token1.Substring(token1.IndexOf("/xwp") + 4).TakeWhile(c => Char.IsDigit(c)).ToArray()), out wavinessAngle);
                    if (!isNumber || wavinessAngle < 0 || wavinessAngle > 360)
                    {
                        AddExceptionToLogFile(new ArgumentException("Invalid angle argument for new waviness calculation"));
                    }
                    else
                    {
                        ChartMode = 3; 
                        CalcMode = 5; 
                        RefMode = 71; 
                        GraphLabel = strings.GraphLabelMPWaviness; 
                    }
                }

                //waviness angle from old easylink, used for waviness points
                if (token1.IndexOf("/xwa") > -1)
                {
                    // Same parsing as /xwp, but the result selects the maximum waviness, mode 72.
                    // When both switches are present, /xwa is checked last and wins.
                    bool isNumber = int.TryParse(new string(token1.Substring(token1.IndexOf("/xwa") + 4).TakeWhile(c => Char.IsDigit(c)).ToArray()), out wavinessAngle);
                    if (!isNumber || wavinessAngle < 0 || wavinessAngle > 360)
                    {
                        AddExceptionToLogFile(new ArgumentException("Invalid angle argument for old waviness calculation"));
                    }
                    else
                    {
                        ChartMode = 3;
                        CalcMode = 5;
                        RefMode = 72;
                        GraphLabel = strings.GraphLabelMPWaviness;
                    }
                }


                // ValMode encodes the circle switch: negative values fit the whole data set,
                // positive ones (the 's' forms and /vos) fit only the first chosen circle, and 0
                // means no /v switch matched.
                ValMode = 0;
                MultiTbl = 0; //different tables in one sheet

                // The chain is ordered longest first because matching is by substring: /v12345678
                // contains /v1234567 and /v123, /v12s contains /v12, and /vos contains /vo. Moving
                // a shorter switch above a longer one would hide the longer one.
                if (token1.IndexOf("/v12345678") > -1) { ValMode = -8; MultiTbl = 8; MultiChart = 1; for (Int32 i = 0; i < 8; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/vall") > -1) { ValMode = -1; MultiTbl = this.myData.Circles.Count; MultiChart = 0; for (Int32 i = 0; i < this.myData.Circles.Count; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v1234567") > -1) { ValMode = -7; MultiTbl = 7; MultiChart = 1; for (Int32 i = 0; i < 7; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v123456") > -1) { ValMode = -6; MultiTbl = 6; MultiChart = 1; for (Int32 i = 0; i < 6; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v12345") > -1) { ValMode = -5; MultiTbl = 5; MultiChart = 1; for (Int32 i = 0; i < 5; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v1234") > -1) { ValMode = -4; MultiTbl = 4; MultiChart = 1; for (Int32 i = 0; i < 4; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v123") > -1) { ValMode = -3; MultiTbl = 3; MultiChart = 1; for (Int32 i = 0; i < 3; i++) { this.AddChosenCircle(i); } }

                else if (token1.IndexOf("/v12s") > -1) { ValMode = 2; MultiTbl = 2; MultiChart = 1; for (Int32 i = 0; i < 2; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v13s") > -1) { ValMode = 3; MultiTbl = 3; MultiChart = 1; for (Int32 i = 0; i < 3; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v14s") > -1) { ValMode = 4; MultiTbl = 4; MultiChart = 1; for (Int32 i = 0; i < 4; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v15s") > -1) { ValMode = 5; MultiTbl = 5; MultiChart = 1; for (Int32 i = 0; i < 5; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v16s") > -1) { ValMode = 6; MultiTbl = 6; MultiChart = 1; for (Int32 i = 0; i < 6; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v17s") > -1) { ValMode = 7; MultiTbl = 7; MultiChart = 1; for (Int32 i = 0; i < 7; i++) { this.AddChosenCircle(i); } }
                else if (token1.IndexOf("/v18s") > -1) { ValMode = 8; MultiTbl = 8; MultiChart = 1; for (Int32 i = 0; i < 8; i++) { this.AddChosenCircle(i); } }

                else if (token1.IndexOf("/v12") > -1) { ValMode = -2; MultiTbl = 2; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(1); }
                else if (token1.IndexOf("/v13") > -1) { ValMode = -3; MultiTbl = 3; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(2); }
                else if (token1.IndexOf("/v14") > -1) { ValMode = -4; MultiTbl = 4; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(3); }
                else if (token1.IndexOf("/v15") > -1) { ValMode = -5; MultiTbl = 5; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(4); }
                else if (token1.IndexOf("/v16") > -1) { ValMode = -6; MultiTbl = 6; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(5); }
                else if (token1.IndexOf("/v17") > -1) { ValMode = -7; MultiTbl = 7; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(6); }
                else if (token1.IndexOf("/v18") > -1) { ValMode = -8; MultiTbl = 8; MultiChart = 1; this.AddChosenCircle(0); this.AddChosenCircle(7); }

                else if (token1.IndexOf("/v1s") > -1) { ValMode = 1; MultiTbl = 1; this.AddChosenCircle(0); }
                else if (token1.IndexOf("/v2s") > -1) { ValMode = 2; MultiTbl = 1; this.AddChosenCircle(1); }
                else if (token1.IndexOf("/v3s") > -1) { ValMode = 3; MultiTbl = 1; this.AddChosenCircle(2); }
                else if (token1.IndexOf("/v4s") > -1) { ValMode = 4; MultiTbl = 1; this.AddChosenCircle(3); }
                else if (token1.IndexOf("/v5s") > -1) { ValMode = 5; MultiTbl = 1; this.AddChosenCircle(4); }
                else if (token1.IndexOf("/v6s") > -1) { ValMode = 6; MultiTbl = 1; this.AddChosenCircle(5); }
                else if (token1.IndexOf("/v7s") > -1) { ValMode = 7; MultiTbl = 1; this.AddChosenCircle(6); }
                else if (token1.IndexOf("/v8s") > -1) { ValMode = 8; MultiTbl = 1; this.AddChosenCircle(7); }

                else if (token1.IndexOf("/vos") > -1) { ValMode = this.myData.Circles.Count; MultiTbl = 1; this.AddChosenCircle(this.myData.Circles.Count - 1); }
                else if (token1.IndexOf("/vo") > -1) { ValMode = -this.myData.Circles.Count; MultiTbl = 1; this.AddChosenCircle(this.myData.Circles.Count - 1); }
                else
                {
                    // Fallback for combined switches: each /vn found adds its circle, so '/v2/v5'
                    // selects indices 1 and 4, MultiTbl is 2 and ValMode ends as -5 from the last
                    // match.
                    if (token1.IndexOf("/v1") > -1) { ValMode = -1; MultiTbl++; this.AddChosenCircle(0); }
                    if (token1.IndexOf("/v2") > -1) { ValMode = -2; MultiTbl++; this.AddChosenCircle(1); }
                    if (token1.IndexOf("/v3") > -1) { ValMode = -3; MultiTbl++; this.AddChosenCircle(2); }
                    if (token1.IndexOf("/v4") > -1) { ValMode = -4; MultiTbl++; this.AddChosenCircle(3); }
                    if (token1.IndexOf("/v5") > -1) { ValMode = -5; MultiTbl++; this.AddChosenCircle(4); }
                    if (token1.IndexOf("/v6") > -1) { ValMode = -6; MultiTbl++; this.AddChosenCircle(5); }
                    if (token1.IndexOf("/v7") > -1) { ValMode = -7; MultiTbl++; this.AddChosenCircle(6); }
                    if (token1.IndexOf("/v8") > -1) { ValMode = -8; MultiTbl++; this.AddChosenCircle(7); }
                }

                // if no match:
                if (ValMode == 0)
                {
                    // The default covers every circle; the flag lets #PRINT and #UBOUND tell it
                    // apart from an explicit /v switch naming the same circles.
                    this._defaultCircleChoice = true;
                    for (Int32 i = 0; i < this._MaxChosenCricle; i++)
                        this.AddChosenCircle(i);

                }


                // Screen mode 1 makes DoCalculations and the output commands use the user's point
                // selection and myDataOriginal instead of the reloaded data.
                ScrMode = 0;   //not shown in the screen
                if ((RefMode == 53) || (token1.IndexOf("/rgui") > -1) || (token1.IndexOf("/scr") > -1))
                {
                    ScrMode = 1; //shown in the screen --> select points;
                }

                // Circle combos can ask for more columns than exist; /v18 on a three-circle file
                // gives 8, which is cut back to 3 here.
                if (MultiTbl > this.myData.Circles.Count)
                    MultiTbl = this.myData.Circles.Count;

                // Any CalcMode above 1 asks for the waviness license, which includes the best-fit
                // value 4 as well as the waviness values 2, 3 and 5. The warning appears at most
                // once because ShowLicenseWarning is cleared, and the scan goes on either way.
                if (this.CalcMode > 1)
                {
                    if (!LicenseNumber.IsPermitted(LicenseNumber.WAVEINESS))
                    {
                        if (ShowLicenseWarning)
                            MessageBox.ShowMe(strings.WAVINESSWarning);
                        ShowLicenseWarning = false;
                    }
                }

                if (htoken.IndexOf("prefix") > -1)
                {
                    // Reads the quoted text after prefix=, spaces around '=' allowed. Because
                    // htoken is lower-cased, the result is lower case apart from the first letter
                    // raised below: prefix = "circle " becomes "Circle ". With no match the group
                    // is empty and the prefix is left as it was.
                    string prefixString = Regex.Match(htoken, @"prefix\s*=\s*""(.+?)""").Groups[1].Value;
                    if ((prefixString != null) && (prefixString.Length > 0))
                        this.prefix = Char.ToUpper(prefixString[0]).ToString();
                    if (prefixString.Length > 1)
                        this.prefix += prefixString.Substring(1);

                }

                // Reached only when no step threw; any exception is swallowed and the method
                // returns false.
                rv = true;
            }
            catch
            {
            }
            return (rv);
        }


        /// <summary>
        /// Sets the reference plane of the data for the given reference mode.
        /// </summary>
        /// <returns>false if the reference points are missing or out of range.</returns>
        private Boolean DoFitRefCalculations(Int32 myRefMode)
        {
            // Gravity compensation is reset before every fit so that compensation from an earlier
            // command is not kept.
            Boolean rv = true;
            //always reset GCC first.
            myData.ResetGravityCompensation();

            switch (myRefMode)
            {
                case 0:
                    //RAW
                    myData.SetBestFit(Measurements.Flatness.BestFitMode.None);
                    // Raw mode returns at once, so the gravity compensation step at the end is
                    // skipped even when /gcc or /gcx was given.
                    return (true);
                // Single reference point at AdjPos[0] on the last circle in Id order; the method
                // reports false with a message when AdjPos is missing or its index is not below
                // that circle's point count.
                case 1:
                    //one Point - on Circle 1 only
                    if ((AdjPos != null))
                    {
                        if (myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points.Count > AdjPos[0])
                            myData.ReferenceHandler.SetSingleReferencePoint(myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points[AdjPos[0]]);
                        else
                        {
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.AtLeastOneRefPointisGreaterThanPoints);
                            return (false);
                        }
                    }
                    else
                    {
                        UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.NoRefPointsSpecifiec);
                        return (false);
                    }
                    break;
                case 2:
                    //one Point - on specific circle
                    break;
                // Three-point reference on the last circle at AdjPos[0], [1] and [2]. Each index
                // must be below the point count: with 12 points {0, 4, 8} passes and {0, 4, 12}
                // fails with a message.
                case 3:
                    //three point reference
                    if ((AdjPos != null))
                    {
                        Int32 myCount = myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points.Count;
                        if ((myCount > AdjPos[0]) && (myCount > AdjPos[1]) && (myCount > AdjPos[2]))
                            myData.ReferenceHandler.SetThreeReferencePoints(
                                myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points[AdjPos[0]],
                                myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points[AdjPos[1]],
                                myData.GetCircle(circleQuery.ElementAt(circleQuery.Count() - 1).Id).Points[AdjPos[2]]);
                        else
                        {
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + strings.AtLeastOneRefPointisGreaterThanPoints);
                            return (false);
                        }
                    }
                    else
                    {
                        UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + strings.NoRefPointsSpecifiec);
                        return (false);
                    }
                    break;
                // For the best-fit and best-reference modes, a negative ValMode fits the whole
                // data set, anything else only the circle at the first chosen position in Id
                // order.
                case 4:
                    //average centered
                    if (ValMode < 0)
                    {
                        myData.SetBestFit(Measurements.Flatness.BestFitMode.AverageCentered);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestFit(Measurements.Flatness.BestFitMode.AverageCentered);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestFit(Measurements.Flatness.BestFitMode.AverageCentered);
                            }
                        }
                    }
                    break;
                // Uses SetBestReference with the Global mode instead of a best fit, under the same
                // whole-data or single-circle rule.
                case 5:
                    //average closest centered
                    if (ValMode < 0)
                    {
                        myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Global);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestReference(Measurements.Flatness.BestReferenceMode.Global);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestReference(Measurements.Flatness.BestReferenceMode.Global);
                            }
                        }
                    }
                    break;
                // Modes 41, 42 and 43 are the positive, negative and zero-centered best fits, each
                // with the same whole-data or chosen-circle rule.
                case 41:
                    //positive fit
                    if (ValMode < 0)
                    {
                        myData.SetBestFit(Measurements.Flatness.BestFitMode.Positive);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestFit(Measurements.Flatness.BestFitMode.Positive);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestFit(Measurements.Flatness.BestFitMode.Positive);
                            }
                        }
                    }
                    break;
                case 42:
                    //negative fit
                    if (ValMode < 0)
                    {
                        myData.SetBestFit(Measurements.Flatness.BestFitMode.Negative);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestFit(Measurements.Flatness.BestFitMode.Negative);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestFit(Measurements.Flatness.BestFitMode.Negative);
                            }
                        }
                    }
                    break;
                case 43:
                    //zero centered fit
                    if (ValMode < 0)
                    {
                        myData.SetBestFit(Measurements.Flatness.BestFitMode.ZeroCentered);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestFit(Measurements.Flatness.BestFitMode.ZeroCentered);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestFit(Measurements.Flatness.BestFitMode.ZeroCentered);
                            }
                        }
                    }
                    break;
                // Modes 51 and 52 apply the positive and negative best reference in the same
                // pattern.
                case 51:
                    //positiver reference
                    if (ValMode < 0)
                    {
                        myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Positive);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestReference(Measurements.Flatness.BestReferenceMode.Positive);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestReference(Measurements.Flatness.BestReferenceMode.Positive);
                            }
                        }
                    }
                    break;
                case 52:
                    //negative reference
                    if (ValMode < 0)
                    {
                        myData.SetBestReference(Measurements.Flatness.BestReferenceMode.Negative);
                    }
                    else
                    {
                        try
                        {
                            circleQuery.ElementAt(this.GetChosenCircle(0)).SetBestReference(Measurements.Flatness.BestReferenceMode.Negative);
                        }
                        catch
                        {
                            //if there is just one chose that the query does not contain then just use the first one
                            if (myData.Circles.Count() == 1)
                            {
                                circleQuery.ElementAt(0).SetBestReference(Measurements.Flatness.BestReferenceMode.Negative);
                            }
                        }
                    }
                    break;
                // Modes 6, 7, 70 and 80 set no reference plane here; gravity compensation below
                // still applies to them.
                case 6:
                    //adjusting screw positions
                    break;
                case 7:
                    //taper ref == RAW
                    break;
                case 70:
                    //taper ref == RAW
                    break;
                case 80:
                    //read out of the three screws
                    break;
                // Point selection: circleQuery is pointed at the original record's circles so
                // later lookups see the user's selection. DoCalculations rebuilds it on myData at
                // the start of each run.
                case 53:
                    circleQuery =
                    from FlangeCircle p in myDataOriginal.Circles
                    orderby p.Id
                    select p;
                    break;
            }

            // /gcc compensates only sectioned data, meaning a section count above 0; /gcx always
            // compensates.
            if ( (gravityCompensated == 1 && myData.Config.NumberOfSections > 0) || gravityCompensated == 2 )
            {
                this.myData.SetGravityCompensation();
            }

            return (rv);
        }
        /// <summary>
        /// This will do the actual output calculations for the parameters found in the 
        /// <code> ScanForParameters </code> method.
        /// </summary>
        public override Boolean DoCalculations()
        {
            Boolean rv = false;
            try
            {
                // Cleared first so a result from the previous command is not reused; a null result
                // makes the output commands fall back to per-circle data.
                calculatedOutPut = null;

                this.CalculatedOutPutUnitType = UnitType.SmallDistance;

                // Outside screen mode the reference flags come from AdjPos: every measured point
                // whose index equals an AdjPos entry is marked, so AdjPos {0, 4, 8} marks points
                // 0, 4 and 8. The bound is taken from myDataOriginal while myData is indexed, so
                // both must hold the same number of measured points.
                if (ScrMode == 0)
                {
                    //Alternating with Copy and Move measuredPoints to myData
                    myData.ReferenceHandler.Clear();
                    if (AdjPos != null)
                    {
                        for (Int32 i = 0; i < AdjPos.Count(); i++)
                        {
                            for (int j = 0; j < myDataOriginal.MeasuredPoints.Count; j++)
                            {
                                if (j == AdjPos[i]) myData.MeasuredPoints[j].IsReference = true;
                            }
                        }
                    }
                }
                else
                {
                    //Copy MeasuredPoints to myData
                    myData.ReferenceHandler.Clear();
                    // In screen mode the flags the user set on the original record are copied, and
                    // a best-fit mode set on the original is applied to myData as well.
                    for (int i = 0; i < myDataOriginal.MeasuredPoints.Count; i++)
                    {
                        if (myDataOriginal.MeasuredPoints[i].IsReference)
                        {
                            myData.MeasuredPoints[i].IsReference = true;
                        }
                    }

                    if (myDataOriginal.ReferenceHandler.Mode == ReferencePlaneMode.BestFit) 
                    {
                        myData.SetBestFit(myDataOriginal.ReferenceHandler.BestFitMode);
                    }
                }

                // Rebuilt on myData because reference mode 53 may have left circleQuery on the
                // original data.
                circleQuery =
                     from FlangeCircle p in myData.Circles
                     orderby p.Id
                     select p;

                // Fills AdjPos only when #APPOS or an earlier call has not.
                CalculateADJPos();

                int i1 = -1, i2 = -1;                       //for taper calculation; -1 == pereform for all circles

                switch (RefMode)
                {
                    // Plain reference modes only set the plane; calculatedOutPut stays null, so
                    // the output commands later read per-circle data.
                    case 0: //raw
                    case 1: //three points
                    case 3: //three points
                    case 4: //average centered 
                    case 5: //average closest centered 
                    case 53:

                        rv = DoFitRefCalculations(RefMode);
                        break;
                    // Taper: the plane comes from RefModeOrg, then a table is built from two
                    // chosen circles. The first chosen circle becomes circle1 and the second
                    // circle2; /v13 picks positions 0 and 2, giving circle1 at position 0. Mode 70
                    // from /xtpr- swaps them so circle1 is at position 2.
                    case 7:
                    case 70:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            GraphLabel = strings.TaperTable;

                            if (
                                (GetChosenCircleNumber() == 0)
                                && (this.myData.Circles.Count == 2)
                                )
                            {
                                i1 = 0;
                                i2 = 1;
                            }
                            else if (GetChosenCircleNumber() > 1)
                            {
                                i2 = GetChosenCircle(0);
                                i1 = GetChosenCircle(1);

                                if (RefMode == 70) //change to bottom
                                {
                                    Int32 i = i1;
                                    i1 = i2;
                                    i2 = i;
                                }

                                FlangeCircle circle1 = circleQuery.ElementAt(i2);
                                FlangeCircle circle2 = circleQuery.ElementAt(i1);

                                // Screen mode or active gravity compensation builds the table
                                // against a three-reference-point plane with the last argument
                                // true; otherwise the current reference mode is passed with it
                                // false.
                                if ((ScrMode != 0 || (gravityCompensated == 1 && myData.Config.NumberOfSections > 0)) ||
                                    gravityCompensated == 2)
                                {
                                    calculatedOutPut = this.myData.CreateTaperTable(circle1, circle2, ReferencePlaneMode.ThreeReferencePoints, true);
                                }
                                else
                                    calculatedOutPut = this.myData.CreateTaperTable(circle1, circle2, this.myData.ReferenceHandler.Mode, false);
                            }
                        }
                        break;
                    case 41:
                    case 42:
                    case 43:
                    case 51:
                    case 52:
                        rv = DoFitRefCalculations(RefMode);
                        break;
                    // Long waviness of the whole data when ValMode is negative, otherwise of the
                    // first chosen circle; with no chosen circle nothing is produced.
                    case 60:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            GraphLabel = strings.GraphLabelLongWaviness;

                            if (ValMode < 0)
                            {
                                calculatedOutPut = this.myData.LongWaviness;
                            }
                            else
                            {
                                if (GetChosenCircleNumber() > 0)
                                    calculatedOutPut = circleQuery.ElementAt(GetChosenCircle(0)).LongWaviness;
                            }
                        }
                        break;
                    // Short waviness follows the same whole-data or chosen-circle rule.
                    case 61:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            GraphLabel = strings.GraphLabelShortWaviness;

                            if (ValMode < 0)
                            {
                                calculatedOutPut = this.myData.ShortWaviness;
                            }
                            else
                            {
                                if (GetChosenCircleNumber() > 0)
                                    calculatedOutPut = circleQuery.ElementAt(GetChosenCircle(0)).ShortWaviness;
                            }
                        }
                        break;
                    case 62:
                    case 63:
                    case 64:
                    case 65:
                    case 66:
                    case 67:
                    case 68:
                    case 69:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            // Decodes the pitch: RefMode 65 gives every 5 points. A chosen circle
                            // takes precedence over the whole data regardless of ValMode, and
                            // after a scan without /v the first circle in Id order is used because
                            // the default selection holds every circle.
                            Int32 numEvery = RefMode - 60;
                            GraphLabel = "- " + numEvery.ToString() + strings.GraphLabelMPWaviness + " -";
                            if (GetChosenCircleNumber() > 0)
                                calculatedOutPut = circleQuery.ElementAt(GetChosenCircle(0)).CalculateWaviness(numEvery); 
                            else
                                calculatedOutPut = this.myData.CalculateWaviness(numEvery);
                        }
                        break;
                    // Waviness over the angle from /xwp; the label shows the degrees, for 45 it
                    // reads '- 45 DEGREE WAVINESS -'.
                    case 71:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            GraphLabel = "- " + wavinessAngle + " DEGREE WAVINESS -";
                            if (GetChosenCircleNumber() > 0)
                            {
                                calculatedOutPut = circleQuery.ElementAt(GetChosenCircle(0)).CalculateAngleWaviness(wavinessAngle);
                            }
                            else
                            {
                                calculatedOutPut = this.myData.CalculateAngleWaviness(wavinessAngle);
                            }
                        }
                        break;
                    // Same as mode 71 but through CalculateMaxWaviness, selected by /xwa.
                    case 72:
                        {
                            DoFitRefCalculations(RefModeOrg);
                            GraphLabel = "- " + wavinessAngle + " DEGREE WAVINESS -";
                            if (GetChosenCircleNumber() > 0)
                            {
                                calculatedOutPut = circleQuery.ElementAt(GetChosenCircle(0)).CalculateMaxWaviness(wavinessAngle);
                            }
                            else
                            {
                                calculatedOutPut = this.myData.CalculateMaxWaviness(wavinessAngle);
                            }
                        }
                        break;
                    // Adjustment-point readout: needs at least three AdjPos entries and, on files
                    // with more than one circle, a chosen circle. The result is the three point
                    // values of that circle at AdjPos[0], [1] and [2].
                    case 80:
                        {
                            DoFitRefCalculations(RefModeOrg);

                            Int32 circleID = -1;

                            if ((AdjPos == null)
                                || (AdjPos.Length < 3)
                                || ((GetChosenCircleNumber() < 1) && myData.CircleCount > 1)
                                )
                            {
                                return (false);
                            }
                            else
                            {

                                circleID = GetChosenCircle(0);
                                // A -1 from an empty selection becomes position 0 only on a
                                // single-circle file.
                                if ((circleID < 0) && (myData.CircleCount == 1)) circleID = 0;
                                calculatedOutPut = new double[3];
                                calculatedOutPut[0] = myData.GetCircle(circleQuery.ElementAt(circleID).Id).Points[AdjPos[0]].Value;
                                calculatedOutPut[1] = myData.GetCircle(circleQuery.ElementAt(circleID).Id).Points[AdjPos[1]].Value;
                                calculatedOutPut[2] = myData.GetCircle(circleQuery.ElementAt(circleID).Id).Points[AdjPos[2]].Value;
                            }
                        }
                        break;
                    case 2:
                        break;
                }

                // Runs for every mode. Reaching it yields true whatever DoFitRefCalculations
                // returned; false comes only from an exception or the early return in mode 80.
                this.DoCalculateMinMaxP2P();
                rv = true;

            }
            catch (Exception ex)
            {
                // Any exception is shown to the user with its full text and reported as false.
                UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + ex.ToString());
                return (false);
            }
            return (rv);
        }


        /// <summary>
        /// Handles one command cell: scans the token, then writes according to VarName into the
        /// cell at row and col or into range. nextRow stays -1 unless moveDown changes it for
        /// commands that fill a column. Returns false when scanning or a calculation fails.
        /// </summary>
        public override Boolean InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
        {
            Boolean rv = true; nextRow = -1;

            // A false scan stops the command; an exception from the scan is swallowed and
            // processing goes on.
            try { if (!ScanForParameters()) return false; }
            catch { }

            Int32 i;
            switch (VarName)
            {
                // The #APPOS token looks like name=B12: text before '=' is the name, the next
                // single character is the column and the rest is the row. A two-letter column such
                // as =AB12 fails to parse, leaves the row at -1 and the command does nothing.
                case "#APPOS":
                    if ((i = token.IndexOf('=')) > -1)
                    {
                        string AppPosParam = "";
                        string AppPosParamValueColumn = "";
                        string AppPosParamValueString = "";
                        Double AppPosParamValueDouble = 0.0;
                        int AppPosParamValueRow = -1;
                        try
                        {
                            AppPosParam = token.Substring(0, i);
                            AppPosParamValueColumn = token.Substring(i + 1, 1);
                            AppPosParamValueRow = Int32.Parse(token.Substring(i + 2));
                        }
                        catch { }

                        if ((AppPosParam.Length > 0) && (AppPosParamValueRow > 0))
                        {
                            // The referenced cell holds point numbers such as 'p1, p5, p9'.
                            AppPosParamValueString = "" + sheet.Cells[AppPosParamValueRow, AppPosParamValueColumn].Value2;

                            try
                            {
                               AppPosParamValueDouble = Double.Parse(AppPosParamValueString.Replace(",", "."));
                            }
                            catch
                            {
                                try{ AppPosParamValueDouble = Double.Parse(AppPosParamValueString.Replace(".", ",")); }
                                catch { }
                            }

                            // Spaces and every 'p' are removed and the rest split at commas: 'p1,
                            // p5, p9' becomes 1, 5, 9 and then AdjPos {0, 4, 8}, since point
                            // numbers on the sheet count from 1.
                            String[] stringArray = AppPosParamValueString.Replace(" ", "").Replace("p", "").Split(',');

                            AdjPos = new Int32[stringArray.Count()];
                            for (int j = 0; j < AdjPos.Count(); j++)
                            {
                                AdjPos[j] = Int32.Parse(stringArray[j].Trim()) - 1;
                                // A number beyond the first circle's point count drops AdjPos
                                // entirely, so CalculateADJPos later falls back to automatic
                                // detection.
                                if (AdjPos[j] >= myData.Circles[0].Points.Count)
                                {
                                    AdjPos = null;
                                    break;
                                }
                            }
                            // The command cell is emptied once the positions are taken.
                            sheet.Cells[row, col].Value2 = System.Reflection.Missing.Value;

                        }
                    }
                    break;
                // #MEASPOS uses the same name=B12 addressing and stores the cell's integer in
                // NumberOfPoints for #MATCH; the command cell is cleared only when the number
                // parses, and NumberOfPoints stays 0 otherwise.
                case "#MEASPOS":
                    if ((i = token.IndexOf('=')) > -1)
                    {
                        String MeasPosParam = "";
                        String MeasPosParamValueColumn = "";
                        string MeasPointPosNumber = "";
                        Int32 MeasPosParamValueRow = -1;


                        try
                        {
                            MeasPosParam = token.Substring(0, i);
                            MeasPosParamValueColumn = token.Substring(i + 1, 1);
                            MeasPosParamValueRow = Int32.Parse(token.Substring(i + 2));
                        }
                        catch { }

                        if ((MeasPosParam.Length > 0) && (MeasPosParamValueRow > 0))
                        {
                            MeasPointPosNumber = "" + sheet.Cells[MeasPosParamValueRow, MeasPosParamValueColumn].Value2;


                            NumberOfPoints = 0;
                            try
                            {
                                NumberOfPoints = Int32.Parse(MeasPointPosNumber);
                                sheet.Cells[row, col].Value2 = System.Reflection.Missing.Value;
                            }
                            catch { }


                        }
                    }
                    break;
                // #CFML(formula) copies the text between the first pair of parentheses into one
                // cell per point below row.
                case "#CFML":
                    char[] delimiterChars = { '(', ')' };
                    try
                    {
                        string[] words = token.Split(delimiterChars);
                        if (words.Length > 1)
                        {
                            string formula = words[1];
                            moveDown(range, myData.Config.PointsPerCircle, ref nextRow);

                            // Every 'row' in the formula becomes that cell's row: at row 10,
                            // =Brow*2 becomes =B10*2, =B11*2 and so on. The replacement is
                            // case-sensitive, so 'ROW' stays as written.
                            if (formula.IndexOf("row") > -1)
                            {
                                for (Int32 j = 0; j < myData.Config.PointsPerCircle; j++)
                                {
                                    string rvformula = formula;
                                    rvformula = rvformula.Replace("row", (row + j).ToString());
                                    sheet.Cells[row + j, col].Formula = rvformula;
                                }
                            }
                            else
                            {
                                for (Int32 j = 0; j < myData.Config.PointsPerCircle; j++)
                                    sheet.Cells[row + j, col].Formula = formula;
                            }
                        }
                    }
                    catch
                    {
                    }
                    break;
                // #CHART: a false calculation returns false, while a false ScanForCPIData returns
                // true and draws nothing.
                case "#CHART":
                    try
                    {
                        if (!DoCalculations()) return false;
                        if (!ScanForCPIData()) return true;

                        ViewDiagramLineBar Chart = new ViewDiagramLineBar(this.BKGC, this.DiagramSizeX, this.DiagramSizeY, this.Gradient);
                        Chart.HorizontalLegendPrefix = "p";
                        Chart.ShowHorizontalPCnt = true;
                        Chart.ShowZeroLine = true;

                        // A calculated result is plotted with no circle indices; otherwise the
                        // chosen circles are plotted, from circleQuery outside screen mode and
                        // from the original record in screen mode.
                        if (ScrMode == 0)
                        {
                            if (this.calculatedOutPut != null)
                            {
                                Chart.Indices = new List<int>();
                                Chart.Create(calculatedOutPut, this.GraphLabel, this.ChartMode, MultiChart, this.Limit1, this.Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                            }
                            else
                            {
                                Chart.Indices = this.ChosenCircles;
                                Chart.Create(circleQuery, GraphLabel, ChosenCircles, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                            }
                        }
                        else
                        {
                            if (calculatedOutPut != null)
                            {
                                Chart.Indices = new List<int>();
                                Chart.Create(this.calculatedOutPut, this.GraphLabel, this.ChartMode, MultiChart, this.Limit1, this.Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                            }
                            else
                            {
                                Chart.Indices = this.ChosenCircles;
                                Chart.Create(this.myDataOriginal.Circles.ToList(), GraphLabel, ChosenCircles, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                            }
                        }


                        // The bitmap goes onto the clipboard because sheet.Paste inserts the
                        // clipboard content at range.
                        System.Drawing.Bitmap bmp = Chart.GetImage();
                        System.Windows.Forms.Clipboard.SetDataObject(bmp, true);

                        sheet.Paste(range, Type.Missing);
                    }
                    catch
                    {
                    }
                    break;
                // #DEG writes the angle of each point of the first circle, one per row, followed
                // by a degree sign.
                case "#DEG":
                    moveDown(range, myData.Config.PointsPerCircle, ref nextRow);
                    Int32 divAngle = (360 / (myData.Config.PointsPerCircle + 1));

                    {
                        for (Int32 p = 0; p < myData.Config.PointsPerCircle; p++)
                        {
                            sheet.Cells[row + p, col].Value2 =
                                this.myData.UnitConverter.ToOutputString(UnitType.None, myData.Circles[0].Points[p].Angle) + "°";
                        }
                    }
                    break;
                // #FILEDIAM needs a /v switch in the token, otherwise nothing is written.
                // Diameters are joined with ' / ', as in '100 / 200' followed by the unit, for all
                // circles when none is chosen and for the chosen ones otherwise.
                case "#FILEDIAM":
                    {
                        String diamTxt = "";
                        try
                        {
                            Int32 d = token.IndexOf("/v");
                            if (d < 0) return (true);
                            String index = token.Substring(d + 2).ToLower().Trim();

                            if (GetChosenCircleNumber() == 0)
                            {
                                for (Int32 i1 = 0; i1 < myData.Circles.Count(); i1++)
                                {
                                    if (diamTxt.Length == 0)
                                        diamTxt = this.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, circleQuery.ElementAt(i1).Diameter) ?? "";
                                    else
                                        diamTxt += " / " + this.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, circleQuery.ElementAt(i1).Diameter);

                                }
                            }
                            else
                            {
                                for (Int32 i1 = 0; i1 < GetChosenCircleNumber(); i1++)
                                {
                                    if (diamTxt.Length == 0)
                                        diamTxt = this.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, circleQuery.ElementAt(GetChosenCircle(i1)).Diameter) ?? "";
                                    else
                                        diamTxt += " / " + this.myData.UnitConverter.ToOutputString(UnitType.LargeDistance, circleQuery.ElementAt(GetChosenCircle(i1)).Diameter);

                                }
                            }

                            // The leading apostrophe makes Excel store the text as written instead
                            // of converting it.
                            range.Value2 = "'" + diamTxt + fileUnit;


                        }
                        catch { return (true); }

                    }
                    break;
                case "#FLGID":
                    // Written as text through the leading apostrophe.
                    range.Value2 = "'" + this.FlangeID;
                    break;
                // #IMAGE renders a 3D view of myData, or of the record itself in screen mode, at
                // DiagramSizeX by DiagramSizeY.
                case "#IMAGE":
                    {
                        BitmapSource MYBMP = null;

                        FlangeFlatnessVisual vp = null;

                        try
                        {
                            if (!DoCalculations()) return false;
                            if (!ScanForCPIData()) return true;

                            // Create the Visual

                            if (ScrMode == 0)
                            {
                                vp = new FlangeFlatnessVisual(this.myData, 360, DiagramSizeX, DiagramSizeY);
                            }
                            else
                            {
                                vp = new FlangeFlatnessVisual(this.myDataOriginal, 360, DiagramSizeX, DiagramSizeY);
                            }

                            if (vp != null)
                            {
                                // The model is reset and the fixed view transform, camera distance
                                // and size applied before the image is taken, so every pasted
                                // image shows the same view.
                                vp.ResetModel();
                                vp.TransformView(0, 0, 75, 25, 1.0);
                                vp.SetCameraDistance();
                                vp.SetSizeChanged(new System.Windows.Size(this.DiagramSizeX, this.DiagramSizeY));

                                MYBMP = vp.GetImage(this.DiagramSizeX, this.DiagramSizeY);
                                System.Windows.Forms.Clipboard.SetDataObject(MYBMP, true);
                            }

                            //convert from bitmapsource to PNG
                            var encoder = new PngBitmapEncoder();
                            var memoryStream = new System.IO.MemoryStream();
                            encoder.Frames.Add(BitmapFrame.Create(MYBMP));
                            encoder.Save(memoryStream);
                            memoryStream.Position = 0;

                            //now, I manually cast from bitmapSource for PNG to a system.Drawing.bitmap
                            System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(this.DiagramSizeX, this.DiagramSizeY);
                            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(newImage);
                            graphics.FillRectangle(new System.Drawing.SolidBrush(this.BKGC), 0, 0, this.DiagramSizeX, this.DiagramSizeY);
                            graphics.DrawImage(System.Drawing.Image.FromStream(memoryStream), 0, 0);
                            //clear the OLE cache
                            System.Windows.Forms.Clipboard.SetDataObject(newImage, true);

                            sheet.Paste(range, Type.Missing);
                        }
                        catch (Exception)
                        {
                            // Any failure here, a null image included, shows the
                            // missing-reference-points message and returns false.
                            UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }

                    }

                    break;
                // #MATCH compares the count from #MEASPOS with the first circle's points and
                // accepts equal or double: 24 against 12 gives YES, and by integer division 25
                // does too. Otherwise it writes, for example, 'NO (12/30)'.
                case "#MATCH":
                    Int32 machPoints = NumberOfPoints;
                    if ((machPoints == myData.Circles[0].Points.Count)
                        || ((machPoints / 2) == myData.Circles[0].Points.Count))
                        range.Value2 = "'" + strings.YES;
                    else
                        range.Value2 = "'" + strings.NO + " (" + myData.Circles[0].Points.Count.ToString() + "/" + machPoints.ToString() + ")";


                    break;
                // #MOVE blanks one cell per point below row.
                case "#MOVE":
                    moveDown(range, myData.Config.PointsPerCircle, ref nextRow);
                    for (Int32 p = 0; p < myData.Config.PointsPerCircle; p++)
                    {
                        sheet.Cells[row + p, col].Value2 = System.Reflection.Missing.Value;
                    }
                    break;
                // #NUM numbers the rows from 1 to PointsPerCircle.
                case "#NUM":
                    moveDown(range, myData.Config.PointsPerCircle, ref nextRow);
                    for (Int32 p = 0; p < myData.Config.PointsPerCircle; p++)
                        sheet.Cells[row + p, col].Value2 = (p + 1).ToString();

                    break;
                // #NUM2 fills twice as many rows with each number twice: p / 2 + 1 in integer
                // arithmetic gives 1, 1, 2, 2, 3 and so on.
                case "#NUM2":
                    moveDown(range, myData.Config.PointsPerCircle * 2, ref nextRow);
                    moveDown(range, myData.Config.PointsPerCircle * 2, ref nextRow);
                    for (Int32 p = 0; p < myData.Config.PointsPerCircle * 2; p++)
                        sheet.Cells[row + p, col].Value = p / 2 + 1;
                    break;
                case "#MIN":
                case "#MAX":
                case "#P2P":
                case "#AVG":
                case "#STDDEV":
                case "#AVGDEV":
                case "#RMS":
                    {
                        Int32 CircleOffset = 1 << (this.myData.Circles.Count() - 1);
                        CircleOffset |= CircleOffset - 1;

                        // With /temp the measurement's temperature figures are written and the
                        // method returns without calculating; #STDDEV, #AVGDEV and #RMS have no
                        // temperature form, and a missing temperature leaves the cell as it was.
                        if (token.ToLower().IndexOf("/temp") > -1)
                        {
                            if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) if (myMeasurementData.MaxTemperature.HasValue) sheet.Cells[row, col].Value2 = this.myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.MaxTemperature);
                            if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) if (myMeasurementData.MinTemperature.HasValue) sheet.Cells[row, col].Value2 = this.myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.MinTemperature);
                            if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) if (myMeasurementData.PeakTemperature.HasValue) sheet.Cells[row, col].Value2 = this.myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.PeakTemperature);
                            if (VarName.Equals("#AVG", StringComparison.CurrentCulture)) if (myMeasurementData.AverageTemperature.HasValue) sheet.Cells[row, col].Value2 = this.myUnitConverter.ToOutput(UnitType.Temperature, myMeasurementData.AverageTemperature);
                            return (true);
                        }

                        // With a calculated result only MAX, MIN and P2P are written, from aMax,
                        // aMin and P2P; the other statistics write nothing in that case.
                        if (!DoCalculations()) return false;

                        if (calculatedOutPut != null)
                        {
                            if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, aMax);
                            if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, aMin);
                            if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, P2P);
                        }
                        else
                        {

                            // Otherwise the statistics come from the whole data set when no circle
                            // or every circle is chosen, and from the first chosen circle in Id
                            // order when only some are.
                            if (ScrMode == 0)
                            {
                                if ((GetChosenCircleNumber() == 0)
                                    || (GetChosenCircleNumber() == this.myData.Circles.Count()))
                                {

                                    if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.Max);
                                    if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.Min);
                                    if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.PeakToPeak);
                                    if (VarName.Equals("#AVG", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.Average);
                                    if (VarName.Equals("#STDDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.Stddev);
                                    if (VarName.Equals("#AVGDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.Avdev);
                                    if (VarName.Equals("#RMS", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, myData.Statistics.RMS);
                                }
                                else
                                {

                                    if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.Max);
                                    if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.Min);
                                    if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.PeakToPeak);
                                    if (VarName.Equals("#AVG", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.Average);
                                    if (VarName.Equals("#STDDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.Stddev);
                                    if (VarName.Equals("#AVGDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.Avdev);
                                    if (VarName.Equals("#RMS", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, circleQuery.ElementAt(this.GetChosenCircle(0)).Statistics.RMS);

                                }
                            }
                            else
                            {
                                // Screen mode reads the same figures from the original record,
                                // finding the chosen circle there by its Id.
                                if ((GetChosenCircleNumber() == 0)
                                    || (GetChosenCircleNumber() == this.myData.Circles.Count()))
                                {
                                    if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.Max);
                                    if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.Min);
                                    if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.PeakToPeak);
                                    if (VarName.Equals("#AVG", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.Average);
                                    if (VarName.Equals("#STDDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.Stddev);
                                    if (VarName.Equals("#AVGDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.Avdev);
                                    if (VarName.Equals("#RMS", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, myDataOriginal.Statistics.RMS);

                                }
                                else
                                {
                                    if (VarName.Equals("#MAX", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.Max);
                                    if (VarName.Equals("#MIN", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.Min);
                                    if (VarName.Equals("#P2P", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.PeakToPeak);
                                    if (VarName.Equals("#AVG", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.Average);
                                    if (VarName.Equals("#STDDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.Stddev);
                                    if (VarName.Equals("#AVGDEV", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.Avdev);
                                    if (VarName.Equals("#RMS", StringComparison.CurrentCulture)) sheet.Cells[row, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, this.myDataOriginal.GetCircle(circleQuery.ElementAt(this.GetChosenCircle(0)).Id).Statistics.RMS);

                                }

                            }
                        }
                    }
                    break;
                // #POLAR always plots as a line chart. In screen mode the original circles are
                // plotted even when a calculated result exists.
                case "#POLAR":
                    try
                    {
                        if (!DoCalculations()) return false;
                        if (!ScanForCPIData()) return true;

                        //the polar chart is always drawn as a line chart
                        ChartMode = 3;

                        ViewDiagramPolar Chart = new ViewDiagramPolar(this.BKGC, this.DiagramSizeX, this.DiagramSizeY, this.Gradient);
                        Chart.HorizontalLegendPrefix = "p";
                        Chart.HorizontalPCnt = 1;
                        Chart.ShowHorizontalPCnt = true;
                        Chart.ShowLimitLine = true;
                        Chart.ShowZeroLine = true;
                        Chart.ShowLineLegend = true;

                        if (ScrMode == 0)
                        {
                            if (this.calculatedOutPut != null)
                                Chart.Create(this.calculatedOutPut, this.GraphLabel, this.ChartMode, MultiChart, this.Limit1, this.Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                            else
                                Chart.Create(circleQuery, GraphLabel, ChosenCircles, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                        }
                        else
                        {
                            Chart.Create(this.myDataOriginal.Circles.ToList(), GraphLabel, ChosenCircles, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, this.myUnitConverter);
                        }



                        System.Drawing.Bitmap bmp = Chart.GetImage();
                        System.Windows.Forms.Clipboard.SetDataObject(bmp, true);

                        sheet.Paste(range, Type.Missing);

                    }
                    catch (Exception)
                    {
                        // As with #IMAGE, any failure shows the missing-reference-points message
                        // and returns false.
                        UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.NoRefPointsSpecifiec);
                        return false;
                    }
                    break;
                // #REF marks the rows of the reference points, taken from myData or, in screen
                // mode, from the original record.
                case "#REF":
                    {
                        ReferencePlane<FlangePoint> refData = null;

                        //move the data sheet as well for the calculations
                        moveDown(range, myData.Config.PointsPerCircle, ref nextRow);

                        if (!DoCalculations()) return false;
                        if (ScrMode == 0)
                        {
                            refData = this.myData.ReferenceHandler;
                        }
                        else
                        {
                            refData = this.myDataOriginal.ReferenceHandler;
                        }

                        // p runs from 0 to PointsPerCircle inclusive and is compared with the
                        // Index of each reference point that is set.
                        for (Int32 p = 0; p <= myData.Config.PointsPerCircle; p++)
                        {
                            Boolean bReferenceChanged = false;
                            if (refData != null)
                            {
                                if (refData.ReferencePoint1 != null)
                                {
                                    if (refData.ReferencePoint1.Index == p)
                                        bReferenceChanged = true;
                                }
                                if (refData.ReferencePoint2 != null)
                                {
                                    if (refData.ReferencePoint2.Index == p)
                                        bReferenceChanged = true;
                                }
                                if (refData.ReferencePoint3 != null)
                                {
                                    if (refData.ReferencePoint3.Index == p)
                                        bReferenceChanged = true;
                                }
                            }

                            // A match writes REF one row above row + p, a miss blanks row + p. For
                            // a reference point with Index 5 the marker lands at row + 4; that
                            // cell was blanked at p = 4 just before, and the ascending order keeps
                            // the marker.
                            if (bReferenceChanged)
                                sheet.Cells[row + p - 1, col].Value2 = strings.REF;
                            else
                                sheet.Cells[row + p, col].Value2 = "";

                        }
                    }
                    break;
                // #TBL writes one value per point below row. A calculated result is written by
                // DoOutPutCalculations; otherwise the point values of the chosen circles are used.
                case "#TBL":
                    {
                        //move the data sheet as well for the calculations
                        moveDown(range, myData.Config.PointsPerCircle, ref nextRow);

                        if (!DoCalculations()) return false;

                        if (ScrMode == 0)
                        {
                            if (this.calculatedOutPut != null)
                            {
                                if (!DoOutPutCalculations(range, null)) return false;
                            }
                            else
                            {
                                for (Int32 p = 0; p < myData.Config.PointsPerCircle; p++)
                                {
                                    sheet.Cells[row + p, col].Value2 = System.Reflection.Missing.Value;
                                    // Every chosen circle writes into the same cell at row + p and
                                    // col.
                                    for (Int32 circleCol = 0; circleCol < GetChosenCircleNumber(); circleCol++)
                                    {
                                        FlangeCircle circle = circleQuery.ElementAt(GetChosenCircle(circleCol));
                                        FlangePoint point = circle.Points[p];

                                        // Points neither measured nor interpolated give an empty
                                        // cell.
                                        if ((point.IsMeasured) || (point.IsInterpolated))
                                            sheet.Cells[row + p, col].Value2 = this.myData.UnitConverter.ToOutput(UnitType.SmallDistance, point.Value);
                                        else
                                            sheet.Cells[row + p, col].Value2 = "";
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (this.calculatedOutPut != null)
                            {
                                if (!DoOutPutCalculations(range, null)) return false;
                            }
                            else
                            {
                                for (Int32 p = 0; p < myDataOriginal.Config.PointsPerCircle; p++)
                                {
                                    sheet.Cells[row + p, col].Value2 = System.Reflection.Missing.Value;
                                    for (Int32 circleCol = 0; circleCol < GetChosenCircleNumber(); circleCol++)
                                    {

                                        // Screen mode takes the circle by list position in the
                                        // original record rather than by Id order.
                                        FlangePoint point = myDataOriginal.Circles[GetChosenCircle(circleCol)].Points[p];

                                        if ((point.IsMeasured) || (point.IsInterpolated))
                                            sheet.Cells[row + p, col].Value2 = this.myDataOriginal.UnitConverter.ToOutput(UnitType.SmallDistance, point.Value);
                                        else
                                            sheet.Cells[row + p, col].Value2 = "";

                                    }
                                }
                            }
                        }
                    }
                    break;
                // #MERGEPOINTQUAL shows the splice quality only for sectioned records and leaves
                // the cell blank otherwise.
                case "#MERGEPOINTQUAL":
                    if (myDataOriginal.Config.NumberOfSections != 0)
                    {
                        sheet.Cells[row, col].Value2 = myDataOriginal.SplicingOK ? strings.OK : strings.Warning;
                    }
                    else
                    {
                        sheet.Cells[row, col].Value2 = "";
                    }
                    break;
                // #PRINT writes the circle list. prefix is cleared and the token scanned again so
                // only this cell's prefix counts.
                case "#PRINT":
                    {
                        prefix = "";

                        ScanForParameters();

                        // A default or null selection gives only the prefix. An explicit list
                        // gives numbers counted from 1: chosen {0, 2} with prefix "Circle " gives
                        // 'Circle 1, 3'. An empty list names every circle from 1 to the bound.
                        if ((ChosenCircles == null) || this._defaultCircleChoice)
                        {
                            range.Value2 = prefix;
                        }
                        else if (ChosenCircles.Count == 0)
                        {
                            String retTxt = prefix;
                            for (Int32 tblCol = 0; tblCol < this._MaxChosenCricle; tblCol++)
                            {
                                retTxt += (tblCol + 1).ToString("d");
                                if (tblCol < this._MaxChosenCricle - 1)
                                    retTxt += ", ";
                            }
                            range.Value2 = retTxt;

                        }
                        else
                        {
                            String retTxt = prefix;
                            for (Int32 tblCol = 0; tblCol < this.ChosenCircles.Count; tblCol++)
                            {
                                retTxt += (this.ChosenCircles[tblCol] + 1).ToString("d");
                                if (tblCol < this.ChosenCircles.Count - 1)
                                    retTxt += ", ";
                            }
                            range.Value2 = retTxt;
                        }
                    }
                    break;
                // #UBOUND-X and #UBOUND-Y write the circle count for a default selection and the
                // point count for a single chosen circle, found by list position; other selections
                // write nothing.
                case "#UBOUND-X":
                case "#UBOUND-Y":
                    {
                        ScanForParameters();
                        if ((ChosenCircles == null) || this._defaultCircleChoice)
                        {
                            //no diagram cell is necassary
                            range.Value2 = this._MaxChosenCricle;
                        }
                        else if (this.ChosenCircles.Count == 1)
                        {
                            range.Value2 = myData.Circles[ChosenCircles[0]].Points.Count;
                        }
                    }
                    break;
                    
                // #GCC writes the peak-to-peak value of the gravity compensation; NaN leaves the
                // cell as it was.
                case "#GCC":
                    {
                        double gccP2P = this.myData.ReferenceHandler.GravityCompensationP2P;
                        if (!double.IsNaN(gccP2P))
                        {
                            sheet.Cells[row, col].Value2 = gccP2P;
                        }
                    }
                    break;
                // #GCA writes the compensation phase converted from radians to degrees, so π/2
                // gives 90; NaN leaves the cell as it was.
                case "#GCA":
                    {
                        double gccphase = this.myData.ReferenceHandler.GravityCompensationPhase;
                        if (!double.IsNaN(gccphase))
                        {
                            sheet.Cells[row, col].Value2 = 180 / Math.PI * gccphase;
                        }
                    }
                    break;
                // #FLCOL writes the circle count.
                case "#FLCOL":
                    range.Value2 = myData.Circles.Count;
                    break;
                // #FLROW writes the point count of the first chosen circle by list position, which
                // needs a non-empty selection.
                case "#FLROW":
                    range.Value2 = myData.Circles[ChosenCircles[0]].Points.Count;
                    break;
                
            }

            // Commands without a case, and every case that reaches its end, return true.
            return (rv);
        }

     }
}
