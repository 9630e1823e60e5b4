/*
 * Turns a machine-train measurement record into summary-sheet output for one command token: a bar
 * or line chart, a train image, row numbers, reference-point markers or a value table in an Excel
 * worksheet. SetRecord must run first, because it reloads the record and builds the calculation
 * object that later steps read. InterpretateCommand then calls ScanForParameters to turn the
 * token's switches into reference mode, direction, chart mode and selected machine. For #CHART,
 * #NUM, #REF and #TBL it calls DoCalculations to fill calculatedOutPut from the per-foot or
 * per-coupling results. Charts and images reach the sheet by copying a bitmap to the clipboard and
 * pasting it at the command's range.
 */
namespace EasyLink.Program.Summary.MachineTrain
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Measurements;
    using Measurements.Shaft.Train;
    using Measurements.Utilities.Xml;
    using Microsoft.Office.Interop.Excel;

    using EasyLink.Program.UI;
    using EasyLink.Program.UI.MachineTrain;

    using Range = Microsoft.Office.Interop.Excel.Range;

    /// <summary>
    /// Summary parser for machine-train records. State set by SetRecord and ScanForParameters stays
    /// on the instance and is read by DoCalculations and InterpretateCommand.
    /// </summary>
    internal class MachineTrainParser : SummaryParser
    {
        /// <summary>
        /// Record reloaded from file by SetRecord, or null when loading failed. Any command that
        /// then reaches the train throws, and the catch blocks turn that into a false result or a
        /// message.
        /// </summary>
        private TrainMeasurementXml myData;
        /// <summary>
        /// Calculation object built from the train. Its Feet and Couplings arrays set the size of
        /// calculatedOutPut and supply its values.
        /// </summary>
        private TrainCalc myDataCalc;
        /// <summary>
        /// Zero-based index of the machine the image highlights, or -1 when the token selects none.
        /// The /ma switch sets it to Train.Count, one past the last machine.
        /// </summary>
        private int Selected = -1;
        /// <summary>
        /// When true, angle and offset outputs read each coupling's CouplingOffsetAngle values.
        /// When false, they read the coupling's own HorizontalAngle/Offset and
        /// VerticalAngle/Offset.
        /// </summary>
        private bool _useLocalCouplingValues = true;

        /// <summary>
        /// Must be called before any command. SetMeasureData runs outside the try, so the base
        /// class receives the record even when reloading it fails.
        /// </summary>
        public void SetRecord(TrainMeasurementXml newMyData)
        {
            this.SetMeasureData(newMyData);
            try
            {
                // The record is reloaded from its file rather than used as passed; if loading or
                // calculation throws, the error is swallowed and the train and calculation are
                // cleared so later commands report failure.
                this.myData = TrainMeasurementXml.LoadFromFile(newMyData.FilePath, null);

                // The freshly loaded object is given the passed record's unit converter before the
                // calculation object is built from its train.
                this.myData.UnitConverter = newMyData.UnitConverter;

                this.myDataCalc = this.myData.Train.PopulateCalcObject(true);
            }
            catch
            {
                this.myData = null;
                this.myDataCalc = null;
            }
        }

        /// <summary>
        /// Parses the current token into output settings and returns true unless an exception is
        /// thrown, for example when an #image token selects a machine while myData is null. The
        /// token is lowercased and stripped of spaces, so "/ Angle" and "/angle" match alike.
        /// Switches are found by substring, so later checks can override earlier ones.
        /// </summary>
        public override bool ScanForParameters()
        {
            bool ret = false;
            base.ScanForParameters();
            try
            {
                string utoken = token.ToLower().Replace(" ", "");

                // All settings are reset first so nothing from a previous token carries over. With
                // no reference switch RefMode stays 0, the distance output, although the label
                // starts as total level.
                GraphLabel = ""; RefMode = 0; CalcMode = 0; MultiChart = 0; ChartMode = 0; Selected = -1;
                GraphLabel = EasyLink.strings.TotalLevel;

                this.ParseForPointSelection(utoken);

                // The reference-mode switches are tested in the order dist, angle, offset, shim,
                // so when several appear the last matching one wins; "/angle/shim" ends with
                // RefMode 50.
                if (utoken.IndexOf("/dist") > -1)
                {
                    RefMode = 0;
                    GraphLabel = EasyLink.strings.Distance;
                }
                if (utoken.IndexOf("/angle") > -1)
                {
                    RefMode = 10;
                    GraphLabel = EasyLink.strings.Angle;
                    AngleBase = ANGLEBASE.APPDEFAULT;
                }

                // Placed after the /angle check, so that check's APPDEFAULT assignment cannot
                // overwrite whatever angle definition this call reads from the token.
                this.CheckForAngleDef(utoken, this.myUnitConverter);

                if (utoken.IndexOf("/offset") > -1)
                {
                    RefMode = 20;
                    GraphLabel = EasyLink.strings.Offset;
                }
                if (utoken.IndexOf("/shim") > -1)
                {
                    RefMode = 50;
                    GraphLabel = EasyLink.strings.Shim;
                }
                // If both /rh and /rv appear, vertical wins. With neither, refDir is not assigned
                // in this method.
                if (utoken.IndexOf("/rh") > -1)
                {
                    this.refDir = DIRECTION.HOR;
                }
                if (utoken.IndexOf("/rv") > -1)
                {
                    this.refDir = DIRECTION.VER;
                }

                // Local coupling values are the default. /rl is checked before /rg, so a token
                // containing both uses local values.
                this._useLocalCouplingValues = true;
                if (utoken.IndexOf("/rl") > -1)
                {
                    this._useLocalCouplingValues = true;
                }
                else if (utoken.IndexOf("/rg") > -1)
                {
                    this._useLocalCouplingValues = false;
                }

                // Machine selection applies only to #image tokens. /ms and /ma are tested before
                // the bare /m, so their letters are never read as a number.
                if (utoken.IndexOf("#image") > -1 && utoken.IndexOf("/ms") > -1)
                {
                    this.Selected = this.myData.Train.Count - 1;
                }
                else if (utoken.IndexOf("#image") > -1 && utoken.IndexOf("/ma") > -1)
                {
                    this.Selected = this.myData.Train.Count;
                }
                else if (utoken.IndexOf("#image") > -1 && utoken.IndexOf("/m") > -1)
                {
                    // Example: "#image/m2" gives t1 "2", which is parsed as 2 and stored as index
                    // 1. A number outside 1..Train.Count, such as /m0 or /m9 on a three-machine
                    // train, falls back to index 0. Text that does not parse, or nothing after /m,
                    // leaves Selected at -1 through the empty catch.
                    string t1 = utoken.Substring(utoken.IndexOf("/m") + 2);
                    string[] tsplit = t1.Split(new char[] { ' ', ',', '/', ')' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        this.Selected = int.Parse(tsplit[0]);
                        this.Selected--;
                        if (this.Selected < 0 || this.Selected >= this.myData.Train.Count)
                        {
                            this.Selected = 0;
                        }
                    }
                    catch
                    {
                    }
                }

                // Each switch is tested on its own, so the last one in this list that is present
                // sets ChartMode; for example "/t2dl/t2dc" gives 4.
                if (utoken.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (utoken.IndexOf("/t2db") > -1) ChartMode = 2;
                if (utoken.IndexOf("/t2da") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t2ds") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t2dc") > -1) ChartMode = 4;
                if (utoken.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t3da") > -1) ChartMode = 0;
                if (utoken.IndexOf("/t3ds") > -1) ChartMode = 0;

                // /tm overrides any chart switch above, forcing ChartMode 3 and turning MultiChart
                // on.
                if (utoken.IndexOf("/tm") > -1)
                {
                    this.ChartMode = 3;
                    this.MultiChart = 1;
                }

                ret = true;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Fills calculatedOutPut with one value per foot in distance and shim modes, or one per
        /// coupling in angle and offset modes. It also sets the unit type the chart and table use,
        /// then calls DoCalculateMinMaxP2P on the filled array. Any exception, including one from a
        /// null myDataCalc after a failed SetRecord, is shown to the user and gives false.
        /// </summary>
        public override bool DoCalculations()
        {
            bool ret = false;
            try
            {
                // Because the output is cleared first, a RefMode other than 0, 10, 20 or 50
                // reaches DoCalculateMinMaxP2P with calculatedOutPut still null.
                this.calculatedOutPut = null;
                this.CalculatedOutPutUnitType = UnitType.SmallDistance;

                switch (this.RefMode)
                {
                    // Distance mode: one entry per foot, in LargeDistance units; four feet give a
                    // four-element array.
                    case 0:
                        this.CalculatedOutPutUnitType = UnitType.LargeDistance;
                        this.calculatedOutPut = new double[this.myDataCalc.Feet.Count()];
                        if (this.refDir == DIRECTION.HOR)
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                this.calculatedOutPut[i] = this.myDataCalc.Feet[i].Distance;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                this.calculatedOutPut[i] = this.myDataCalc.Feet[i].Distance;
                            }
                        }
                        break;
                    case 10:
                        // Any other angle base leaves the unit type at SmallDistance from the reset
                        // above.
                        if (this.AngleBase == ANGLEBASE.APPDEFAULT)
                            this.CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;
                        else if (this.AngleBase == ANGLEBASE.GAP || this.AngleBase == ANGLEBASE.CUSTOM)
                            this.CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;

                        // One entry per coupling, so a train with three couplings yields three
                        // angles whatever the number of feet.
                        this.calculatedOutPut = new double[this.myDataCalc.Couplings.Count()];
                        if (this.refDir == DIRECTION.HOR)
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                if (this._useLocalCouplingValues)
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].CouplingOffsetAngle.HorizontalAngle;
                                else
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].HorizontalAngle;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                if (this._useLocalCouplingValues)
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].CouplingOffsetAngle.VerticalAngle;
                                else
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].VerticalAngle;
                            }
                        }
                        break;

                    case 20:
                        this.CalculatedOutPutUnitType = UnitType.SmallDistance;
                        this.calculatedOutPut = new double[this.myDataCalc.Couplings.Count()];
                        if (this.refDir == DIRECTION.HOR)
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                if (this._useLocalCouplingValues)
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].CouplingOffsetAngle.HorizontalOffset;
                                else
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].HorizontalOffset;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                if (this._useLocalCouplingValues)
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].CouplingOffsetAngle.VerticalOffset;
                                else
                                    this.calculatedOutPut[i] = this.myDataCalc.Couplings[i].VerticalOffset;
                            }
                        }
                        break;

                    case 50:
                        // Shim output keeps the SmallDistance unit type set at the start of the method.
                        this.calculatedOutPut = new double[this.myDataCalc.Feet.Count()];
                        // Shim values are per foot, taken as the horizontal or vertical value
                        // according to refDir.
                        if (this.refDir == DIRECTION.HOR)
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                this.calculatedOutPut[i] = this.myDataCalc.Feet[i].HorizontalValue;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                            {
                                this.calculatedOutPut[i] = this.myDataCalc.Feet[i].VerticalValue;
                            }
                        }
                        break;
                }
                this.DoCalculateMinMaxP2P();
                ret = true;
            }
            catch (Exception ex)
            {
                ProgramTopWindow.ShowMessageToUser(string.Format("{0} {1}", EasyLink.strings.Error, ex.ToString()));
                return false;
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on VarName after rescanning the token. Returns false when the scan,
        /// calculation or output step fails, and true otherwise, including when a chart or image is
        /// skipped because ScanForCPIData returns false. nextRow starts at -1 and is passed by
        /// reference only to moveDown, in the #NUM, #REF and #TBL branches.
        /// </summary>
        public override bool InterpretateCommand(Range range, out int nextRow)
        {
            bool ret = true;
            nextRow = -1;

            try
            {
                // Exceptions from the scan are swallowed here, but a false result still stops the
                // command.
                try
                {
                    if (!this.ScanForParameters()) return false;
                }
                catch
                {
                }

                switch (this.VarName)
                {
                    case "#CHART":
                        // Any exception while drawing or pasting the chart is swallowed, so the
                        // command still returns true.
                        try
                        {
                            // Calculations run before ScanForCPIData, so a calculation failure
                            // ends the command with false even when no chart would be drawn.
                            if (!this.DoCalculations()) { return false; }
                            if (!this.ScanForCPIData()) return true; // No CPI data to viev, ok
                            ViewDiagramLineBar gB = new ViewDiagramLineBar(this.BKGC, this.DiagramSizeX, this.DiagramSizeY, this.Gradient);

                            gB.ShowLineLegend = false;

                            gB.HorizontalPCnt = 1;
                            if (this.calculatedOutPut != null)
                            {
                                double gap = Double.NaN;
                                // For angle output with a gap or default base, the unit type is
                                // forced to the shaft-default fraction and gap stays NaN. A custom
                                // base with a length passes that length as gap, and this second
                                // test is not limited to angle mode.
                                if (this.RefMode == 10 && (this.AngleBase == ANGLEBASE.GAP || this.AngleBase == ANGLEBASE.APPDEFAULT))
                                {
                                    this.CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;
                                }
                                else if (this.AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(this.AngleBaseLength))
                                {
                                    gap = this.AngleBaseLength;
                                }
                                gB.Create(this.calculatedOutPut, this.GraphLabel, this.ChartMode, this.MultiChart, this.Limit1, this.Limit2, this.CalculatedOutPutUnitType, this.myUnitConverter, gap);
                                // The chart reaches the sheet through the system clipboard: the
                                // bitmap is placed there, replacing what the clipboard held, and
                                // pasted at the command's range.
                                Bitmap image = gB.GetImage();
                                Clipboard.SetDataObject(image, true);

                                this.sheet.Paste(range, Type.Missing);
                            }
                        }
                        catch
                        {
                        }
                        break;

                    case "#IMAGE":
                        Bitmap img = null;
                        try
                        {
                            // Selected must have been set by an /m, /ms or /ma switch; at -1 the
                            // image is skipped and the command still succeeds. The upper bound
                            // admits Train.Count, the value /ma stores.
                            if (this.Selected >= 0 && this.Selected <= this.myData.Train.Count)
                            {
                                if (!this.ScanForCPIData()) return true; // No CPI data to viev, ok
                                // Unlike #CHART, this branch does not call DoCalculations; the
                                // image is drawn from myData directly.
                                this.CalculatedOutPutUnitType = UnitType.AngleFractionShaftDefault;
                                double[] gap = new double[] { };
                                if (this.AngleBase == ANGLEBASE.GAP)
                                {
                                    // One gap entry per machine except the last, taken from its
                                    // diameter, or NaN when it has none. For example, three
                                    // machines where the second has no diameter give [d0, NaN].
                                    int gapLength = this.myData.Train.Count - 1;
                                    List<double> gapList = new List<double>();
                                    for (int i = 0; i < gapLength; i++)
                                    {
                                        double diameter = double.NaN;
                                        if (this.myData.Train[i].HaveDiameter)
                                        {
                                            diameter = this.myData.Train[i].Diameter;
                                        }
                                        gapList.Add(diameter);
                                    }
                                    gap = gapList.ToArray();
                                    this.CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                                }
                                else if (this.AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(this.AngleBaseLength))
                                {
                                    gap = new double[] { this.AngleBaseLength };
                                    this.CalculatedOutPutUnitType = UnitType.AngleCustomRefLength;
                                }
                                // The image covers all chart types with the selected machine
                                // passed through. Like the chart, it is pasted through the
                                // clipboard, and the bitmap is then disposed.
                                MachineTrainVisual mvu = new MachineTrainVisual(myData, DiagramSizeX, DiagramSizeY);
                                img = mvu.GetImage(this.DiagramSizeX, this.DiagramSizeY, BKGC, this.CalculatedOutPutUnitType, gap, MachineTrainVisual.CHARTYPE.ALL, this.Selected);
                                if (img != null)
                                {
                                    Clipboard.SetDataObject(img, true);

                                    this.sheet.Paste(range, Type.Missing);
 
                                    if (img != null)
                                    {
                                        img.Dispose();
                                    }
                                }
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure in the image branch, including a null myData, is
                            // reported with the token and the no-reference-points message, and the
                            // command returns false.
                            ProgramTopWindow.ShowMessageToUser(string.Format("{0} {1} {2}", EasyLink.strings.Error, token, EasyLink.strings.NoRefPointsSpecifiec));
                            return false;
                        }
                        break;

                    // Writes the labels 1..n down one column, one per output value; four couplings
                    // in angle mode give 1 to 4 from this.row downward.
                    case "#NUM":
                        if (this.DoCalculations())
                        {
                            if (this.calculatedOutPut != null)
                            {
                                this.moveDown(range, this.calculatedOutPut.Count(), ref nextRow);
                                for (int i = 0; i < this.calculatedOutPut.Count(); i++)
                                {
                                    this.sheet.Cells[this.row + i, this.col].Value2 = (i + 1).ToString();
                                }
                            }
                        }
                        else
                            return false;
                        break;

                    case "#REF":
                        if (this.DoCalculations())
                        {
                            if (this.calculatedOutPut != null)
                            {
                                // Rows follow the feet count, not the output length, so in angle
                                // or offset mode the row count can differ from the number of
                                // output values. Each foot flagged as a reference point gets the
                                // REF label and every other foot an empty cell.
                                this.moveDown(range, this.myDataCalc.Feet.Count(), ref nextRow);
                                for (int i = 0; i < this.myDataCalc.Feet.Count(); i++)
                                {
                                    if (this.myDataCalc.Feet[i].IsReferencePoint)
                                        this.sheet.Cells[this.row + i, this.col].Value2 = EasyLink.strings.REF;
                                    else
                                        this.sheet.Cells[this.row + i, this.col].Value2 = "";
                                }
                            }
                        }
                        else
                            return false;
                        break;
                    case "#TBL":
                        // The rows are sized from this command's output once its values are
                        // calculated.
                        if (!this.DoCalculations())
                            return false;
                        this.moveDown(range, this.calculatedOutPut.Count(), ref nextRow);
                        // Angle tables get reference lengths: per-machine diameters for the gap
                        // base, built as in #IMAGE, or the single custom length. Every other case
                        // passes null.
                        if (this.RefMode == 10 && this.AngleBase == ANGLEBASE.GAP)
                        {
                            int gapLength = this.myData.Train.Count - 1;
                            List<double> gapList = new List<double>();
                            for (int i = 0; i < gapLength; i++)
                            {
                                double diameter = Double.NaN;
                                if (this.myData.Train[i].HaveDiameter)
                                {
                                    diameter = this.myData.Train[i].Diameter;
                                }
                                gapList.Add(diameter);
                            }
                            double[] gap = gapList.ToArray();
                            if (!this.DoOutPutCalculations(range, gap, true))
                                return false;
                        }
                        else if (this.RefMode == 10 && this.AngleBase == ANGLEBASE.CUSTOM && !Double.IsNaN(this.AngleBaseLength))
                        {
                            if (!this.DoOutPutCalculations(range, new double[] { this.AngleBaseLength }, true))
                                return false;
                        }
                        else
                        {
                            if (!this.DoOutPutCalculations(range, null, true))
                                return false;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception not caught inside a branch, such as one from moveDown or
                // DoOutPutCalculations, is written to the log file and the command returns false.
                this.AddExceptionToLogFile(e);
                ret = false;
            }
            return ret;
        }
    }
}
