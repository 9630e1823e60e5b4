/*
 * Turns report-template commands found in Excel cells into values, text and pictures for a
 * horizontal shaft alignment measurement. SetRecord must run first: it stores the measurement
 * record and builds the calculated train object that the other methods read. For each command
 * cell, InterpretateCommand calls ScanForParameters, which resets this parser's mode fields and
 * sets them again from switches in the lowercased token. It then dispatches on the command name.
 * The chart, table, numbering and legend commands call DoCalculations, which fills
 * calculatedOutPut with one value per foot or per coupling according to RefMode and refDir. The
 * other commands read single values straight from the record or from coupling 0 of the calculated
 * train and write them into the given range.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Measurements;
using Measurements.Shaft.Train;
using EasyLink.Program.UI;
using EasyLink.Program.UI.HorizontalShaftAx3;
using static Measurements.UnitConverter;

namespace EasyLink.Program.Summary.HorizontalShaftAx3
{
    /// <summary>
    /// The private fields below carry the switches read from one token by ScanForParameters over to
    /// InterpretateCommand for the same cell. Names such as token, VarName, RefMode, refDir, row,
    /// col and sheet are not declared in this class; they are shared with SummaryParser code.
    /// </summary>
    class HorizontalShaftAx3Parser : SummaryParser
    {

        /// <summary>
        /// Chooses which picture #IMAGE draws. None means no /dist, /rh or /rv switch was found, so
        /// no bitmap is made and nothing is pasted.
        /// </summary>
        private enum ImageType { None, Distance, Horizontal, Vertical }
        /// <summary>
        /// Chooses which thermal compensation value #TCOMP writes. None matches no case in that
        /// switch, so the cell is left as it was.
        /// </summary>
        private enum ThermalCompType { None, VerticalOffset, VerticalAngle, HorizontalOffset, HorizontalAngle }
        /// <summary>
        /// Chooses which tolerance #TOLERANCE writes. None writes nothing while tolerances are
        /// enabled; NA is still written when they are disabled.
        /// </summary>
        private enum ToleranceType { None, Offset, Angle }
        /// <summary>
        /// Zero-based machine index taken from /m, /ms or /ma. -1 means no machine was chosen, and
        /// #TCOMP then reads the coupling value instead of a per-machine entry. /ma sets it to
        /// Train.Count, which is one past the last machine index.
        /// </summary>
        private int Selected = -1;
        private ImageType imageType = ImageType.None;
        private ThermalCompType thermalComp = ThermalCompType.None;
        private ToleranceType toleranceType = ToleranceType.None;

        /// <summary>
        /// Record handed to SetRecord. It stays null until then, and the commands that read it fail
        /// into their catch blocks.
        /// </summary>
        private Measurements.Utilities.Xml.TrainMeasurementXml myData;
        /// <summary>
        /// Calculated train built from myData.Train. DoCalculations reads its Feet and Couplings
        /// arrays, and the single-value commands read coupling 0 and Machines from it.
        /// </summary>
        private TrainCalc myDataCalc;
        /// <summary>
        /// Must be called before any command is interpreted, since ScanForParameters reads
        /// myData.UnitConverter and myData.Train.Count.
        /// </summary>
        public void SetRecord(Measurements.Utilities.Xml.TrainMeasurementXml newMyData)
        {
            // This runs before the try, so the base class receives the record even when building
            // the calculated object below throws.
            SetMeasureData(newMyData);
            try
            {
                // Split logic also considers split couplings
                bool isSplitted = newMyData.Train.Machines.Count > 2;
                // If PopulateCalcObject throws, the empty catch leaves myData pointing at the new
                // record while myDataCalc keeps whatever it held before.
                myData = newMyData;
                myData.UnitConverter = newMyData.UnitConverter;
                // Trains with more than two machines are built with isSplitted true. For a train
                // of one stationary and one movable machine, Count is 2 and isSplitted is false.
                myDataCalc = myData.Train.PopulateCalcObject(isSplitted);
            }
            catch
            {
            }
        }

        // Overide to add parse for point selection.
        public override bool ScanForParameters()
        {
            // Returns true once all switches have been read. An exception inside the try, for
            // example myData still being null, makes it return false, and InterpretateCommand then
            // ends the command before writing anything.
            bool retValue = false;
            // The base scan runs first, so the resets below override anything it set for these
            // fields. It is outside the try, so an exception from it propagates to the caller.
            base.ScanForParameters();
            try
            {
                // Switches are found as substrings of the lowercased token with spaces removed, so
                // "/ RH" and "/rh" both match and the switch order in the token does not matter.
                // Where several checks set the same field, the later check wins: "/dist/offset"
                // ends with RefMode 20.
                string token2 = token.ToLower().Replace(" ", "");
                // Resets each per-token field, so nothing carries over from the previous cell.
                // GraphLabel ends as TotalLevel unless one of the mode switches below replaces it.
                GraphLabel = "";
                RefMode = 0;
                CalcMode = 0;
                MultiChart = 0;
                ChartMode = 0;
                // Resetting Selected to -1 matters for #TCOMP, which reads -1 as "use the
                // coupling's thermal compensation".
                Selected = -1;
                GraphLabel = strings.TotalLevel;
                imageType = ImageType.None;
                thermalComp = ThermalCompType.None;
                toleranceType = ToleranceType.None;

                // Specified points
                ParseForPointSelection(token2);

                // Distance
                if (token2.IndexOf("/dist") > -1)
                {
                    // RefMode codes used by DoCalculations are 0 distance, 10 angle, 20 offset and
                    // 50 shim. Any other value leaves calculatedOutPut null.
                    RefMode = 0;
                    GraphLabel = strings.Distance;
                }

                // Angle
                if (token2.IndexOf("/angle") > -1)
                {
                    RefMode = 10;
                    GraphLabel = strings.Angle;
                    // The application default angle base is set here; the CheckForAngleDef call
                    // below can change AngleBase again from the same token.
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                // Angle
                CheckForAngleDef(token2, myData.UnitConverter);

                // Offset
                if (token2.IndexOf("/offset") > -1)
                {
                    RefMode = 20;
                    GraphLabel = strings.Offset;
                }

                // SHIM
                if (token2.IndexOf("/shim") > -1)
                {
                    RefMode = 50;
                    GraphLabel = strings.Shim;
                }

                // Default # horizontal
                if (token2.IndexOf("/rh") > -1)
                {
                    // This method does not reset refDir. Without /rh or /rv, its value comes from
                    // the base scan or from earlier state.
                    refDir = SummaryParser.DIRECTION.HOR;
                }

                // Default # vertical
                if (token2.IndexOf("/rv") > -1)
                {
                    // /rv is checked after /rh, so a token that holds both ends up vertical.
                    refDir = SummaryParser.DIRECTION.VER;
                }

                // #Image
                if (token2.IndexOf("#image")
                    > -1)
                {
                    // These are separate ifs, so the last match wins: "#image/dist/rh" gives
                    // Horizontal, and "#image/rh/rv" gives Vertical.
                    if (token2.IndexOf("/dist") > -1) { imageType = ImageType.Distance; }
                    if (token2.IndexOf("/rh") > -1) { imageType = ImageType.Horizontal; }
                    if (token2.IndexOf("/rv") > -1) { imageType = ImageType.Vertical; }
                }
                // #Tcomp
                else if (token2.IndexOf("#tcomp") > -1)
                {
                    // This is an else-if chain, so the first match wins in the order /vo, /va,
                    // /ho, /ha.
                    if (token2.IndexOf("/vo") > -1) { thermalComp = ThermalCompType.VerticalOffset; }
                    else if (token2.IndexOf("/va") > -1) { thermalComp = ThermalCompType.VerticalAngle; }
                    else if (token2.IndexOf("/ho") > -1) { thermalComp = ThermalCompType.HorizontalOffset; }
                    else if (token2.IndexOf("/ha") > -1) { thermalComp = ThermalCompType.HorizontalAngle; }
                }
                // #Tolerance
                else if (token2.IndexOf("#tolerance") > -1)
                {
                    // "/o" is tested before "/a", so a token that holds both gets Offset.
                    if (token2.IndexOf("/o") > -1) { toleranceType = ToleranceType.Offset; }
                    else if (token2.IndexOf("/a") > -1) { toleranceType = ToleranceType.Angle; }
                }

                // #Image using /ms or /ma
                if (token2.IndexOf("#image") > -1 && token2.IndexOf("/ms") > -1)
                {
                    // /ms selects the last machine index, Count - 1; for a two-machine train that
                    // is 1.
                    Selected = myData.Train.Count - 1;
                }
                else if (token2.IndexOf("#image") > -1 && token2.IndexOf("/ma") > -1)
                {
                    // /ma sets Selected to Count; for a two-machine train that is 2.
                    Selected = myData.Train.Count;
                } 
                // #Image, #M-Caption, #M-Name, #M-Feet, #M-LockedFeet, #M-SoftFoot, #Tcomp using /mX                        
                else if ((token2.IndexOf("#image") > -1 || token2.IndexOf("#m-caption") > -1 || token2.IndexOf("#m-name") > -1 || token2.IndexOf("#m-feet") > -1 || token2.IndexOf("#m-lockedfeet") > -1 || token2.IndexOf("#m-softfoot") > -1 || token2.IndexOf("#tcomp") > -1) && token2.IndexOf("/m") > -1)
                {
                    
                    // Takes the text after the first "/m". For "#m-name/m2,/rh", machineToken is
                    // "2,/rh".
                    string machineToken = token2.Substring(token2.IndexOf("/m") + 2);
                    // Splitting on space, comma, slash and closing parenthesis, with empty entries
                    // removed, leaves the machine number first. For "2,/rh" this gives "2" and
                    // "rh".
                    string[] dum = machineToken.Split(new char[] { ' ', ',', '/', ')' }, System.StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        // "2" parses to 2 and becomes index 1. An out-of-range number falls back
                        // to 0: "/m5" on a two-machine train gives 4, then 0. A non-numeric value,
                        // or nothing after "/m", throws into the catch and leaves Selected at -1.
                        Selected = Int32.Parse(dum[0]);
                        Selected--;
                        if (Selected < 0 || Selected >= myData.Train.Count)
                        { Selected = 0; }
                    }
                    catch
                    {
                    }
                }

                // Various 2D
                if (token2.IndexOf("/t2dl") > -1) ChartMode = 3;
                // The chart mode is handed to ViewDiagramLineBar.Create. Each check overwrites the
                // last, so "/t2db/t2dc" gives 4, and the switches that set 0 undo earlier ones.
                if (token2.IndexOf("/t2db") > -1) ChartMode = 2;
                if (token2.IndexOf("/t2da") > -1) ChartMode = 0;
                if (token2.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (token2.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (token2.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (token2.IndexOf("/t2dc") > -1) ChartMode = 4;

                // Various 3D
                if (token2.IndexOf("/t3dc") > -1) ChartMode = 0;
                // The 3D switches all set mode 0 and, being checked later, override any 2D choice.
                if (token2.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (token2.IndexOf("/t3da") > -1) ChartMode = 0;
                if (token2.IndexOf("/t3ds") > -1) ChartMode = 0;

                // Mulitple
                if (token2.IndexOf("/tm") > -1) 
                { 
                    // /tm is checked last, so it forces mode 3 with the multi-chart flag whatever
                    // chart switch came before it.
                    ChartMode = 3;
                    MultiChart = 1;
                }

                // Reached only when nothing above threw.
                retValue = true;
            }   
            catch
            {
            }
            return retValue;
        }

        /// <summary>
        /// Fills calculatedOutPut from myDataCalc according to RefMode and refDir, and sets the
        /// unit type used to format it. Distance and shim give one value per foot; angle and offset
        /// give one value per coupling. Any exception is shown to the user and returns false.
        /// </summary>
        public override bool DoCalculations()
        {
            bool retValue = false;
            try
            {
                // The array is cleared first, so an unrecognised RefMode leaves it null; #CHART
                // and #NUM test for that before using it.
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.SmallDistance;
                switch (RefMode)
                {
                    case 0: // Distance
                        {
                            // Foot distances use LargeDistance, unlike the SmallDistance default
                            // set above.
                            CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;
                            calculatedOutPut = new double[myDataCalc.Feet.Count()];
                            if (refDir == DIRECTION.HOR)
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Feet[i].Distance;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Feet[i].Distance;
                                }
                            }
                        } break;
                    case 10: // Angle
                        {
                            // With any other angle base the unit type stays SmallDistance from the
                            // reset above.
                            if (AngleBase == ANGLEBASE.APPDEFAULT)
                                CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionShaftDefault;
                            else if (AngleBase == ANGLEBASE.GAP || AngleBase == ANGLEBASE.CUSTOM)
                                CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                            // Gives one value per coupling: horizontal angles when refDir is HOR,
                            // vertical angles otherwise, including when refDir is neither.
                            calculatedOutPut = new double[myDataCalc.Couplings.Count()];
                            if (refDir == DIRECTION.HOR)
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Couplings[i].HorizontalAngle;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Couplings[i].VerticalAngle;
                                }
                            }
                        } break;
                    case 20: // Offset
                        {
                            CalculatedOutPutUnitType = Measurements.UnitType.SmallDistance;
                            // Gives one value per coupling: horizontal offsets for HOR, vertical
                            // offsets for any other direction.
                            calculatedOutPut = new double[myDataCalc.Couplings.Count()];
                            if (refDir == DIRECTION.HOR)
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Couplings[i].HorizontalOffset;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Couplings[i].VerticalOffset;
                                }
                            }
                        } break;
                    case 50: // Shim
                        {
                            // The shim case does not set a unit type, so it keeps SmallDistance from
                            // the reset above.
                            calculatedOutPut = new double[myDataCalc.Feet.Count()];
                            // Gives one shim value per foot, taking the horizontal or vertical
                            // foot value by refDir.
                            if (refDir == DIRECTION.HOR)
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Feet[i].HorizontalValue;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    calculatedOutPut[i] = myDataCalc.Feet[i].VerticalValue;
                                }
                            }
                        } break;
                }

                // Called after the array is filled, so it works on the values from this call.
                DoCalculateMinMaxP2P();
                retValue = true;
            }
            catch (Exception e)
            {
                // The full exception text is shown to the user. The false result makes the calling
                // command return false as well.
                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
                return false;
            }

            return retValue;
        }


        // Overide to interpretate Command
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            // Stays true unless the scan or a calculation reports failure, or an exception reaches
            // the outer catch.
            bool retValue
                 = true;
            // Stays -1 unless #NUM, #REF or #TBL passes it to moveDown.
            nextRow = -1;
            // These locals are shared by the cases below and reset per case where it matters.
            Measurements.Shaft.Train.Machine m = null;
            int len = 0;
            double? value;
            double DummyDoubleValue;
            string format = "";

            try
            {
                try
                {
                    // A false scan ends the command before any cell is written. An exception
                    // thrown by the base scan is swallowed here, and the command still runs on
                    // whatever fields were set.
                    if (!ScanForParameters())
                        return false;
                }
                catch { }

                // Command names are compared exactly, in upper case. An unknown name falls to
                // default and returns true without writing.
                switch (VarName)
                {

                    case "#CHART": // CALCULATES A DATA ARRAY = GRAPH
                        {
                            try
                            {
                                // A false result from DoCalculations ends the command with false.
                                // A false ScanForCPIData returns true and leaves the cell
                                // untouched.
                                if (!DoCalculations())
                                    return false;
                                if (!ScanForCPIData())
                                    return true;
                                ViewDiagramLineBar w = new ViewDiagramLineBar(this.BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                                w.ShowLineLegend = false;
                                w.HorizontalPCnt = 1; // Project would looks bad with 2 columns graph
                                if (calculatedOutPut != null)
                                {
                                    // NaN means no reference length. The gap base uses the first
                                    // machine's diameter when it has one; the custom base uses
                                    // AngleBaseLength when that is set.
                                    double AngleBaseVal = double.NaN;
                                    Machine m1 = myData.Train.Machines[0];
                                    if (AngleBase == ANGLEBASE.GAP && m1.HaveDiameter)
                                    {
                                        AngleBaseVal = m1.Diameter;
                                    }
                                    else if (AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                                    {
                                        AngleBaseVal = AngleBaseLength;
                                    }
                                    // The chart is drawn into a bitmap, put on the Windows
                                    // clipboard, and pasted at the command cell. Passing true
                                    // keeps the image on the clipboard after the program exits.
                                    // Exceptions in this case are swallowed, so a failed chart
                                    // returns true with the cell unchanged.
                                    w.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart,
                                                             Limit1, Limit2,
                                                             CalculatedOutPutUnitType, myUnitConverter, AngleBaseVal); // Total Level
                                    System.Drawing.Bitmap img = w.GetImage();
                                    System.Windows.Forms.Clipboard.SetDataObject(img, true);
                                    sheet.Paste(range, Type.Missing);
                                }
                            }
                            catch
                            {
                            }
                            break;
                        }    

                    case "#DIA": // DIAMETER
                        {
                            try
                            {
                                // On a mirrored train, the first movable machine is read instead
                                // of the stationary one; #SC and #SM make the same choice.
                                if (myData.Train.IsMirrored)
                                    m = myData.Train.GetFirstMovableMachine();
                                else
                                    m = myData.Train.GetStationaryMachine();
                                if (m.HaveDiameter)
                                {
                                    // The diameter is converted to output units and shown with one
                                    // decimal. A missing diameter writes NA.
                                    range.NumberFormat = "0.0";
                                    range.Value2 = myData.UnitConverter.ToOutput(UnitType.LargeDistance, m.Diameter);
                                }
                                else
                                {
                                    // Diamenter not input
                                    range.Value2 = strings.NA;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors are logged only; the command still returns true.
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }
                    case "#IMAGE": //RECTANGULAR GRAPH, USED IN BAR GRAPH REPORTS.
                        {
                            try
                            {
                                System.Drawing.Bitmap toThisBmp = null;

                                // The image data comes from the visual below; a false
                                // DoCalculations still ends the command.
                                if (!DoCalculations())
                                    return false;
                                if (!ScanForCPIData())
                                    return true;

                                // The image always starts from the AngleFractionShaftDefault unit type and only
                                // switches to AngleCustomRefLength when a gap or custom base length
                                // is usable, so it ignores the type DoCalculations chose.
                                CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionShaftDefault;
                                double AngleBaseVal = double.NaN;
                                Machine m1 = myData.Train.Machines[0];
                                if (AngleBase == ANGLEBASE.GAP && m1.HaveDiameter)
                                {
                                    AngleBaseVal = m1.Diameter;
                                    CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                                }
                                else if (AngleBase == ANGLEBASE.CUSTOM && !double.IsNaN(AngleBaseLength))
                                {
                                    AngleBaseVal = AngleBaseLength;
                                    CalculatedOutPutUnitType = Measurements.UnitType.AngleCustomRefLength;
                                }

                                // The visual is built from the record myData, not from the
                                // calculated object.
                                HorizontalShaftAx3Visual drawChart = new HorizontalShaftAx3Visual(myData, DiagramSizeX, DiagramSizeY);

                                switch (imageType)
                                {
                                    // The distance picture ignores the angle settings and always
                                    // uses LargeDistance with no reference length.
                                    case ImageType.Distance:
                                        toThisBmp = drawChart.GetImage(
                                            DiagramSizeX, DiagramSizeY,
                                            BKGC,
                                            Measurements.UnitType.LargeDistance,
                                            HorizontalShaftAx3Visual.CHARTYPE.DISTANCE, 
                                            Double.NaN
                                             );
                                        break;
                                    case ImageType.Horizontal:
                                        toThisBmp = drawChart.GetImage(
                                            DiagramSizeX, DiagramSizeY,
                                            BKGC,
                                            CalculatedOutPutUnitType,
                                            HorizontalShaftAx3Visual.CHARTYPE.COUPLINGHORIZONTAL, 
                                            AngleBaseVal
                                             );
                                        break;
                                    case ImageType.Vertical:
                                        toThisBmp = drawChart.GetImage(
                                            DiagramSizeX, DiagramSizeY,
                                            BKGC,
                                            CalculatedOutPutUnitType,
                                            HorizontalShaftAx3Visual.CHARTYPE.COUPLINGVERTICAL, 
                                            AngleBaseVal
                                             );
                                        break;
                                }

                                // toThisBmp is null when imageType is None, so nothing is pasted.
                                // The bitmap is disposed after the paste, as the clipboard was
                                // told to keep its own copy.
                                if (toThisBmp != null)
                                {
                                    System.Windows.Forms.Clipboard.SetDataObject(toThisBmp, true);
                                    sheet.Paste(range, Type.Missing);
                                    toThisBmp.Dispose();
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure here is reported with the token and the
                                // NoRefPointsSpecifiec text, and the command returns false.
                                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                                return false;
                            }
                            break;
                        }
                    // #M-CAPTION and the other #M- commands index by Selected directly and have no
                    // try of their own. With no /m switch, Selected is -1, and errors reach the
                    // outer catch, which logs them and returns false.
                    case "#M-CAPTION":
                        {
                            // Measurements caption, like Stationary Machine S
                            range.Value2 = myData.Train.IsStationaryMachine(Selected) ? strings.StationaryMachine + " " + strings.S : strings.MovableMachine + " " + strings.M;
                            break;
                        }
                    // Writes the given name when there is one; otherwise writes the Pump or Motor
                    // label, depending on whether the selected machine is stationary.
                    case "#M-NAME":
                        {
                            // Measurements Machine name
                            range.Value2 = myData.Train.Machines[Selected].GivenName != null ? myData.Train.Machines[Selected].GivenName : myData.Train.IsStationaryMachine(Selected) ? strings.Pump : strings.Motor;
                            break;
                        }
                    // Writes the number of active feet pairs of the selected machine.
                    case "#M-FEET": // Write # of feets for selected machine
                        {
                            // Measurements Feets
                            range.Value2 = myData.Train.Machines[Selected].ActiveFeetpair;
                            break;
                        }
                    // Locked feet are the pairs that are not active; for example, 3 total and 2
                    // active pairs write 1.
                    case "#M-LOCKEDFEET": // Write # of locked feet for selected machine (Uniform only)
                        {
                            // Measurements Feets
                            range.Value2 = myData.Train.Machines[Selected].TotalFeetpair - myData.Train.Machines[Selected].ActiveFeetpair;
                            break;
                        }
                    // Writes YES or NO according to the selected machine's soft foot flag.
                    case "#M-SOFTFOOT": // Write Check if softfooted for selected machine (Uniform only)
                        {
                            // Measurements Feets
                            range.Value2 = myData.Train.Machines[Selected].SoftfootIsDone ? strings.YES : strings.NO;
                            break;
                        }

                    // Writes the numbers 1 to n as text down the column, where n is the length of
                    // calculatedOutPut; for 4 feet that is "1" to "4".
                    case "#NUM": //NUMBRERING
                        {
                            if (!DoCalculations())
                                return false;
                            if (!(calculatedOutPut == null))
                            {
                                // Makes room for the rows and sets nextRow for the caller.
                                moveDown(range, calculatedOutPut.Count(), ref nextRow);
                                for (int i = 0; i < calculatedOutPut.Count(); i++)
                                {
                                    // row and col locate the command cell, so the numbering starts
                                    // in that cell.
                                    sheet.Cells[row + i, col].Value2 = (i + 1).ToString();
                                }
                            }
                        }
                        break;

                    // Reads only coupling 0. If refDir is neither HOR nor VER, the value stays NaN
                    // and nothing is written.
                    case "#OFFSET": //EXTRACTS HORIZONTAL OR VERTICAL OFFSET
                        {
                            try
                            {
                                DummyDoubleValue = double.NaN;
                                if (refDir == SummaryParser.DIRECTION.VER)
                                {
                                    DummyDoubleValue = myDataCalc.Couplings[0].CouplingOffsetAngle.VerticalOffset;
                                }
                                else if (refDir == SummaryParser.DIRECTION.HOR)
                                {
                                    DummyDoubleValue = myDataCalc.Couplings[0].CouplingOffsetAngle.HorizontalOffset;
                                }
                                if (!double.IsNaN(DummyDoubleValue))
                                {
                                    if (myData.Train.IsMirrored)
                                    {
                                        // On a mirrored train the sign is flipped; for example,
                                        // 0.05 becomes -0.05.
                                        DummyDoubleValue *= -1;
                                    }
                                    // Text format keeps the number exactly as the converter prints
                                    // it, with the unit appended: mm for metric, mils for any
                                    // other unit system.
                                    range.NumberFormat = "@";
                                    range.Value2 =
                                        myData.UnitConverter.ToOutputString(UnitType.SmallDistance, DummyDoubleValue);
                                    if (myData.UnitConverter.UnitSystem == UnitSystems.Metric)
                                        range.Value2 += " " + strings.mm;
                                    else
                                        range.Value2 += " " + strings.mils; 
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }
                    // Writes NA when tolerances are disabled. When they are enabled but refDir is
                    // neither direction, the cell is left untouched. There is no local try, so
                    // errors go to the outer catch.
                    case "#OFFSET-OK": //HORIZONTAL OR VERTICAL OFFSET WITHIN TOLERANCE
                        {
                            if (myDataCalc.Couplings[0].Tolerances.Enabled)
                            {
                                if (refDir == SummaryParser.DIRECTION.VER)
                                {
                                    range.Value2 = myDataCalc.Couplings[0].Tolerances.VerticalOffsetWithinTolerance ? strings.YES : strings.NO;
                                }
                                else if (refDir == SummaryParser.DIRECTION.HOR)
                                {
                                    range.Value2 = myDataCalc.Couplings[0].Tolerances.HorizontalOffsetWithinTolerance ? strings.YES : strings.NO;
                                }
                            }
                            else
                            {
                                range.Value2 = strings.NA;
                            }

                            break;
                        }


                    case "#ANGLE":
                        {
                            try
                            {
                                // A false result ends the command before the cell is written. The
                                // angle itself is read from coupling 0, not from calculatedOutPut.
                                if (!DoCalculations())
                                    return false;

                                DummyDoubleValue = double.NaN;

                                if (refDir == SummaryParser.DIRECTION.VER)
                                {
                                    DummyDoubleValue = myDataCalc.Couplings[0].CouplingOffsetAngle.VerticalAngle;
                                }
                                else if (refDir == SummaryParser.DIRECTION.HOR)
                                {
                                    DummyDoubleValue = myDataCalc.Couplings[0].CouplingOffsetAngle.HorizontalAngle;
                                }

                                if (!double.IsNaN(DummyDoubleValue))
                                {
                                    Machine m1 = myData.Train.Machines[0];

                                   range.NumberFormat = "@";
                                    // A missing diameter is passed as 0 together with HaveDiameter
                                    // false; AngleBase and AngleBaseLength decide the output unit.
                                    double diameter = (m1.HaveDiameter ? m1.Diameter : 0);
                                    range.Value2 = UnitStrings.GetAngleWithUnitStringShaft(
                                        AngleBase,
                                        myUnitConverter,
                                        DummyDoubleValue,
                                        m1.HaveDiameter,
                                        diameter,
                                        AngleBaseLength
                                        );
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }

                    case "#ANGLE-OK":
                        {
                            // Follows the same rules as #OFFSET-OK, but uses the angle tolerance
                            // flags.
                            if (myDataCalc.Couplings[0].Tolerances.Enabled)
                            {
                                if (refDir == SummaryParser.DIRECTION.VER)
                                {
                                    range.Value2 = myDataCalc.Couplings[0].Tolerances.VerticalAngleWithinTolerance ? strings.YES : strings.NO;
                                }
                                else if (refDir == SummaryParser.DIRECTION.HOR)
                                {
                                    range.Value2 = myDataCalc.Couplings[0].Tolerances.HorizontalAngleWithinTolerance ? strings.YES : strings.NO;
                                }
                            }
                            else
                            {
                                range.Value2 = strings.NA;
                            }
                            break;
                        }


                    case "#REF": // LEGEND - REFFRENCE POINT 
                        {
                            // calculatedOutPut is only tested for null here; the rows written
                            // follow the foot count.
                            if (!DoCalculations())
                                return false;
                            if (!(calculatedOutPut == null))
                            {
                                moveDown(range, myDataCalc.Feet.Count(), ref nextRow);
                                for (int i = 0; i < myDataCalc.Feet.Count(); i++)
                                {
                                    // Writes the REF label beside each reference foot and empty
                                    // text beside the others, one row per foot from the command
                                    // cell down.
                                    if (myDataCalc.Feet[i].IsReferencePoint)
                                        sheet.Cells[row + i, col].Value2 = strings.REF;
                                    else
                                        sheet.Cells[row + i, col].Value2 = "";
                                }
                            }
                        }
                        break;
                    case "#SC":
                        {
                            try
                            {
                                // #SC and #SM write NA when the chosen machine lacks the value.
                                if (myData.Train.IsMirrored)
                                    m = myData.Train.GetFirstMovableMachine();
                                else
                                    m = myData.Train.GetStationaryMachine();
                                if (m.HaveSC)
                                {
                                    range.NumberFormat = "0.0";
                                    // The value is printed by the converter and parsed back, so
                                    // the cell holds a number as the converter formats it,
                                    // displayed with one decimal.
                                    value = double.Parse(myData.UnitConverter.ToOutputString(UnitType.LargeDistance, m.SC));
                                    range.Value2 = value;
                                }
                                else
                                {
                                    range.Value2 = strings.NA;
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }

                            break;
                        }

                    // Works like #SC, but for the SM value of the same chosen machine.
                    case "#SM":
                        {
                            try
                            {
                                if (myData.Train.IsMirrored)
                                    m = myData.Train.GetFirstMovableMachine();
                                else
                                    m = myData.Train.GetStationaryMachine();
                                if (m.HaveSM)
                                {
                                    range.NumberFormat = "0.0";
                                    value = double.Parse(myData.UnitConverter.ToOutputString(UnitType.LargeDistance, m.SM));
                                    range.Value2 = value;
                                }
                                else
                                {
                                    range.Value2 = strings.NA;
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }

                            break;
                        }

                    case "#TBL": // TABLE
                        {
                            if (!DoCalculations())
                                return false;

                            // calculatedOutPut is used without a null test; a null array throws
                            // into the outer catch, which returns false.
                            moveDown(range, calculatedOutPut.Count(), ref nextRow);

                            // DoOutPutCalculations writes the table rows below the command cell.
                            if (!DoOutPutCalculations(range, null, true))
                                return false;
                        }
                        break;

                    // Lists labels in the command column and feet distances in the next column for
                    // the first two machines, up to five feet each, one row after another. For 2
                    // and 3 active pairs that gives 5 rows.
                    case "#TBLDIST":  //EXTPAND TABLE IN EXCELL
                        {
                            try
                            {
                                range.Value2 = "";
                                len = 0;
                                for (int line = 0; line < 2; line++)
                                {
                                    m = myData.Train.Machines[line];

                                    // The count is clamped to 0 to 5, so a negative pair count
                                    // gives no rows.
                                    for (int ix = 0; ix < Math.Max(0, Math.Min(m.ActiveFeetpair, 5)); ix++)
                                    {
                                        range.Offset[len, 0].Value2 = myData.Train.GetFeetDistanceLabel(line, ix);
                                        value = myData.Train.GetFeetDistance(line, ix);
                                        // A missing distance writes NA; otherwise the distance is
                                        // written as a number with one decimal.
                                        if (value != null)
                                        {
                                            range.Offset[len, 1].NumberFormat = "0.0";
                                            range.Offset[len, 1].Value2 = double.Parse(myData.UnitConverter.ToOutputString(UnitType.LargeDistance, value));
                                        }
                                        else
                                        {
                                            range.Offset[len, 1].Value2 = strings.NA;
                                        }
                                        len++;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }

                    case "#TBLFEET":  //EXTPAND TABLE IN EXCELL
                        {
                            // The number format has one decimal zero for each character of the
                            // resolution after "0.". Resolution 0.01 prints as "0.01", length 4,
                            // giving "0.00". Resolution 1 has length 1, so the loop does not run
                            // and the format stays "0".
                            format = "0";
                            for (int s = 0; s < (myData.UnitConverter.Resolution.ToString().Length - 2); s++)
                            {
                                if (s == 0) format = format + ".";
                                format = format + "0";
                            }

                            try
                            {
                                range.Value2 = "";
                                len = 0;
                                for (int line = 0; line < 2; line++)
                                {
                                    // Reads feet from the calculated machines, unlike #TBLDIST,
                                    // which reads the record.
                                    TrainMachine m2 = myDataCalc.Machines[line];
                                    // Labels are built from the prefix, for example "SF1" or
                                    // "MF2".
                                    string prefix = myData.Train.IsStationaryMachine(line) ? "S" : "M";
                                    for (int ix = 0; ix < Math.Max(0, Math.Min(m2.Feet.Count, 5)); ix++)
                                    {
                                        range.Offset[len, 0].Value2 = prefix + "F" + (ix + 1).ToString();
                                        // Vertical values are used for VER; any other direction
                                        // uses horizontal values.
                                        value = refDir == DIRECTION.VER ? m2.Feet[ix].VerticalValue : m2.Feet[ix].HorizontalValue;
                                        range.Offset[len, 1].NumberFormat = format;
                                        range.Offset[len, 1].Value2 = double.Parse(myData.UnitConverter.ToOutputString(UnitType.SmallDistance, value));
                                        len++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }

                            break;
                        }

                    case "#TEMP": // TEMPRATURE RANGE  
                        {
                            // Writes text such as "20 / 35 ℃", with Unknown for any side that is
                            // not set.
                            range.Value2 = GetMinMaxTemperature();
                        }
                        break;
                    case "#TCOMP":
                        {
                            try
                            {
                                // With Selected -1, the coupling's thermal compensation is used.
                                // Selected 0 uses the S entry, and any other index uses the M
                                // entry; these entries are always read from the first machine's
                                // Compensation.
                                switch (thermalComp)
                                {
                                    case ThermalCompType.VerticalOffset:
                                        {
                                            if (Selected == -1)
                                            { value = myDataCalc.Couplings[0].ThermalCompensation.VerticalOffset; }
                                            else
                                            {
                                                // /m2 gives Selected 1, which picks Mvertical.
                                                KindOFCompensation offsetLookup = (Selected == 0) ? KindOFCompensation.Svertical : KindOFCompensation.Mvertical;
                                                // An empty compensation table yields 0, which is
                                                // written as NA below.
                                                if (myData.Train.Machines[0].Compensation.Count > 0)
                                                    value = myData.Train.Machines[0].Compensation[offsetLookup].Offset;
                                                else
                                                    value = 0;
                                            }

                                            // Zero counts as "no compensation" and writes NA; any
                                            // other value is written with its unit suffix.
                                            if (value == 0.0)
                                            { range.Value2 = strings.NA; }
                                            else
                                            {
                                                range.Value2 = myData.UnitConverter.ToOutputString(UnitType.SmallDistance, value);
                                                if (myData.UnitConverter.UnitSystem == UnitSystems.Metric)
                                                    range.Value2 += " " + strings.mm;
                                                else
                                                    range.Value2 += " " + strings.mils;
                                            }
                                        } break;
                                    case ThermalCompType.VerticalAngle:
                                        {
                                            // An angle of exactly 0 is written as NA, like the
                                            // offset case.
                                            if (Selected == -1)
                                            { DummyDoubleValue = myDataCalc.Couplings[0].ThermalCompensation.VerticalAngle; }
                                            else
                                            {
                                                // The angle is looked up under the vertical offset
                                                // keys too; each entry holds both an Offset and an
                                                // Angle.
                                                KindOFCompensation offsetLookup = (Selected == 0) ? KindOFCompensation.Svertical : KindOFCompensation.Mvertical;
                                                if (myData.Train.Machines[0].Compensation.Count > 0)
                                                    DummyDoubleValue = myData.Train.Machines[0].Compensation[offsetLookup].Angle;
                                                else
                                                    DummyDoubleValue = 0;
                                            }

                                            if (DummyDoubleValue == 0.0)
                                            { range.Value2 = strings.NA; }
                                            else
                                            {
                                                Machine m1 = myData.Train.Machines[0];
                                                double diameter = (m1.HaveDiameter ? m1.Diameter : 0);
                                                range.Value2 = range.Value2 = UnitStrings.GetAngleWithUnitStringShaft(
                                                    AngleBase,
                                                    myUnitConverter,
                                                    DummyDoubleValue,
                                                    m1.HaveDiameter,
                                                    diameter,
                                                    AngleBaseLength
                                                    );
                                            }
                                        } break;
                                    case ThermalCompType.HorizontalOffset:
                                        {
                                            // Works like the vertical offset case, using the
                                            // horizontal keys and values.
                                            if (Selected == -1)
                                            { value = myDataCalc.Couplings[0].ThermalCompensation.HorizontalOffset; }
                                            else
                                            {
                                                KindOFCompensation offsetLookup = (Selected == 0) ? KindOFCompensation.Shorizontal : KindOFCompensation.Mhorizontal;
                                                if (myData.Train.Machines[0].Compensation.Count > 0)
                                                    value = myData.Train.Machines[0].Compensation[offsetLookup].Offset;
                                                else
                                                    value = 0;
                                            }

                                            if (value == 0.0)
                                            { range.Value2 = strings.NA; }
                                            else
                                            {
                                                range.Value2 = myData.UnitConverter.ToOutputString(UnitType.SmallDistance, value);
                                                if (myData.UnitConverter.UnitSystem == UnitSystems.Metric)
                                                    range.Value2 += " " + strings.mm;
                                                else
                                                    range.Value2 += " " + strings.mils;
                                            }
                                        } break;
                                    case ThermalCompType.HorizontalAngle:
                                        {
                                            // Works like the vertical angle case, using the
                                            // horizontal keys; the angle is formatted against the
                                            // first machine's diameter or AngleBaseLength.
                                            if (Selected == -1)
                                            { DummyDoubleValue = myDataCalc.Couplings[0].ThermalCompensation.HorizontalAngle; }
                                            else
                                            {
                                                KindOFCompensation offsetLookup = (Selected == 0) ? KindOFCompensation.Shorizontal : KindOFCompensation.Mhorizontal;
                                                if (myData.Train.Machines[0].Compensation.Count > 0)
                                                    DummyDoubleValue =  myData.Train.Machines[0].Compensation[offsetLookup].Angle;
                                                else
                                                    DummyDoubleValue = 0;
                                            }

                                            if (DummyDoubleValue == 0.0)
                                            { range.Value2 = strings.NA; }
                                            else
                                            {
                                                Machine m1 = myData.Train.Machines[0];
                                                double diameter = (m1.HaveDiameter ? m1.Diameter : 0);
                                                range.Value2 = UnitStrings.GetAngleWithUnitStringShaft(
                                                    AngleBase,
                                                    myUnitConverter,
                                                    DummyDoubleValue,
                                                    m1.HaveDiameter,
                                                    diameter,
                                                    AngleBaseLength
                                                    );
                                            }
                                        } break;
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }
                    case "#TOLERANCE":
                        {
                            try
                            {
                                // Disabled tolerances write NA. When they are enabled,
                                // toleranceType picks offset or angle.
                                if(myDataCalc.Couplings[0].Tolerances.Enabled)
                                {
                                    if (toleranceType == ToleranceType.Offset)
                                    {
                                        // The offset tolerance is printed at full converter
                                        // resolution rather than the normal output resolution,
                                        // followed by mm or mils.
                                        range.Value2 = myData.UnitConverter.ToOutputStringFullResolution(UnitType.SmallDistance, myDataCalc.Couplings[0].Tolerances.OffsetTolerance) + " ";
                                        if (myData.UnitConverter.UnitSystem == UnitSystems.Metric)
                                            range.Value2 += strings.mm;
                                        else
                                            range.Value2 += strings.mils;
                                    }
                                    else if (toleranceType == ToleranceType.Angle)
                                    {
                                        Machine m1 = myData.Train.Machines[0];
                                        double diameter = (m1.HaveDiameter ? m1.Diameter : 0);
                                        // The angular tolerance is formatted with the same angle
                                        // base rules as #ANGLE.
                                        range.Value2 = UnitStrings.GetAngleWithUnitStringShaft(
                                            AngleBase,
                                            myUnitConverter,
                                            myDataCalc.Couplings[0].Tolerances.AngularTolerance,
                                            m1.HaveDiameter,
                                            diameter,
                                            AngleBaseLength
                                            );
                                    }
                                }
                                else
                                {
                                    range.Value2 = strings.NA;
                                }
                            }
                            catch (Exception ex)
                            {
                                AddExceptionToLogFile(ex);
                            }
                            break;
                        }
                    default:
                        break;

                }
            }
            catch (Exception ex)
            {
                // An exception that escapes a case is logged, and the command reports failure.
                AddExceptionToLogFile(ex);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Builds "min / max unit" from the train temperatures in the converter's temperature unit.
        /// </summary>
        private string GetMinMaxTemperature()
        {
            string retVal = strings.Unknown;
            string TempMin = strings.Unknown;
            // Celsius is the default; the Fahrenheit symbol is used only when the converter is set
            // to Fahrenheit.
            string unit = "℃";
            if (myUnitConverter.TemperatureUnit == UnitConverter.TemperatureUnits.Fahrenheit) 
            {
                unit = "°F";
            }
            TempMin = strings.Unknown;
            // Double.MinValue marks an unset temperature, which leaves that side as Unknown.
            if (myData.Train.MinTemperature > Double.MinValue)
            {
                TempMin = myUnitConverter.ToOutputString(UnitType.Temperature, myData.Train.MinTemperature);
            }
            retVal = strings.Unknown;
            if (myData.Train.MaxTemperature > Double.MinValue)
            {
                retVal = myUnitConverter.ToOutputString(UnitType.Temperature, myData.Train.MaxTemperature);
            }
            // For example, a min of 20, an unset max and Celsius give "20 / Unknown ℃".
            retVal = TempMin + " / " + retVal + " " + unit;

            return retVal;
        }

    }


}
