/*
 * Turns measurement results into line-chart series and renders them as a WPF canvas or a GDI+
 * bitmap. A Create overload fills LBar with one or more value series, converted to output units,
 * each with its own max, min and peak, and stores the chart settings in LbCfg. It sets initilized
 * when it finishes and returns false if an exception is thrown. DrawGraphToCanvas then lays out a
 * title, a lettered legend and either one shared plot or one stacked plot per series, calling the
 * virtual GetScaleLineCanvas and GetValueCanvas, which here only build an empty sized canvas and
 * do nothing. GetImage renders that canvas through a PNG stream onto a bitmap filled with a solid
 * or gradient background. A Create call must come before drawing, because drawing reads LBar and
 * LbCfg.Label.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace EasyLink.Program.Summary
{
    /// <summary>
    /// Holds the series data and chart settings and draws them. Derived classes fill in axes and
    /// points by overriding the two virtual canvas methods.
    /// </summary>
    public class ViewDiagram
    {
        /// <summary>
        /// Optional legend letter offsets. When set and its count equals the series count, entry i
        /// gives the letter for series i (0 gives "A"). When set with any other count, every legend
        /// letter is empty. When null, series are lettered by position.
        /// </summary>
        public List<int> Indices;

        /// <summary>
        /// Output size in pixels, set by the constructor. Both the canvas layout and the bitmap in
        /// GetImage use it as is.
        /// </summary>
        protected int orgSizeX;
        protected int orgSizeY;

        /// <summary>
        /// Chart-wide settings that every Create overload writes before building series.
        /// </summary>
        public struct LineBarCfg
        {
            public int Grid;                // 0,1,2,3
            public int ChartMode;           // 1,2,3,4
            /// <summary>
            /// DrawGraphToCanvas treats only 1 as stacked mode with one plot per series. Any other
            /// value draws all series over one plot.
            /// </summary>
            public int MultiChart;          // 0,1
            public string Label;            // Name
            /// <summary>
            /// A limit of exactly 0 counts as unset. Neither Create nor CalculateMaxMin folds it
            /// into a series range.
            /// </summary>
            public double Limit1;           // Lower limit
            public double Limit2;           // Upper limit
        }

        /// <summary>
        /// One plotted series. A new LBarType array starts with default fields, so Label and Colour
        /// stay null until a Create overload sets them.
        /// </summary>
        public struct LBarType
        {
            public string Label;            // Name
            public Brush Colour;
            /// <summary>
            /// For the circle overload, a point that is neither measured nor interpolated is stored
            /// as NaN. For the plain-array overload, a NaN input is stored as 0.
            /// </summary>
            public double[] Value;          // Point list
            /// <summary>
            /// Example: LbMin -2 and LbMax 5 give a span of 7, which already exceeds both
            /// magnitudes. LbMin 3 and LbMax 4 give a span of 1, which is then raised to |4| = 4.
            /// </summary>
            public double Peak;             // =Max-Min or >= |Max| or >= |Min|
            public double LbMax;            // Max inc. limits
            public double LbMin;            // Min inc. limits
        }

        public LineBarCfg LbCfg;
        /// <summary>
        /// Stays null until a Create overload allocates it. DrawGraphToCanvas calls LBar.Count()
        /// and indexes it, so it must be non-null by then.
        /// </summary>
        public LBarType[] LBar;

        /// <summary>
        /// Set in the constructor. GetImage uses it to choose a white-to-BackColour linear gradient
        /// over a flat BackColour fill.
        /// </summary>
        protected bool Gradient;                 
        /// <summary>
        /// The constructor stores light gray in place of white.
        /// </summary>
        protected System.Drawing.Color BackColour;

        /// <summary>
        /// Protected drawing state for derived classes. The base GetScaleLineCanvas sets ss, se,
        /// dox, doy, mh and ScaleParts to zero each time it builds a plot area.
        /// </summary>
        protected double ss, se;
        protected double dox, doy, doyb, mh;
        protected double radious;
        protected double ScaleParts;
        protected int Scalestep;
        /// <summary>
        /// When true, DrawGraphToCanvas draws a letter and a coloured stroke for each series at the
        /// right edge, then narrows the plot width to 90 %.
        /// </summary>
        public bool ShowLineLegend = true;
        public bool ShowZeroLine = true;
        public bool ShowLimitLine = true;
        public bool ShowHorizontalPCnt = false;
        public int HorizontalPCnt = 2;
        public string HorizontalLegendPrefix = "p";

        /// <summary>
        /// Cleared by the constructor. Set true by a Create overload that reaches its end without
        /// an exception.
        /// </summary>
        public bool initilized = false;


        /// <summary>
        /// Stores size, background and gradient choice only. LBar starts null and LbCfg.Label
        /// starts null, so no drawing can happen until a Create overload runs.
        /// </summary>
        public ViewDiagram(System.Drawing.Color newBackColour, int sizeX, int sizeY, bool gradient)
        {
            if (newBackColour == System.Drawing.Color.White) { BackColour = System.Drawing.Color.LightGray; }
            else { BackColour = newBackColour; }
            this.orgSizeX = sizeX;
            this.orgSizeY = sizeY;
            Gradient = gradient;
            initilized = false;
            LBar = null;
            this.LbCfg = new LineBarCfg();
        }
        /// <summary>
        /// Recomputes LbMax, LbMin and Peak for every series from its Value array, widening the
        /// range to any non-zero limit in LbCfg. NaN points fail both comparisons and are ignored.
        /// A flat range is not spread apart here. Example: values {2, 2} with no limits give a span
        /// of 0, which becomes 1 and is then raised to |2|, so Peak is 2 while LbMax equals LbMin.
        /// </summary>
        private void CalculateMaxMin()
        {
            if (LBar == null) return;

            for (int loop = 0; loop < LBar.Count(); loop++)
            {
                // These start values let the first real point replace them. A series whose Value
                // is null keeps them, together with a Peak of 0.
                LBar[loop].LbMax = double.MinValue;
                LBar[loop].LbMin = double.MaxValue;
                LBar[loop].Peak = 0;
            }
            for (int loop = 0; loop < LBar.Count(); loop++)
            {
                if (LBar[loop].Value != null)
                {
                    for (int loop1 = 0; loop1 < LBar[loop].Value.Count(); loop1++)
                    {
                        if (LBar[loop].Value[loop1] > LBar[loop].LbMax) LBar[loop].LbMax = LBar[loop].Value[loop1];
                        if (LBar[loop].Value[loop1] < LBar[loop].LbMin) LBar[loop].LbMin = LBar[loop].Value[loop1];
                    }
                    if (LbCfg.Limit1 != 0)
                    {
                        if (LbCfg.Limit1 > LBar[loop].LbMax) LBar[loop].LbMax = LbCfg.Limit1;
                        if (LbCfg.Limit1 < LBar[loop].LbMin) LBar[loop].LbMin = LbCfg.Limit1;
                    }
                    if (LbCfg.Limit2 != 0)
                    {
                        if (LbCfg.Limit2 > LBar[loop].LbMax) LBar[loop].LbMax = LbCfg.Limit2;
                        if (LbCfg.Limit2 < LBar[loop].LbMin) LBar[loop].LbMin = LbCfg.Limit2;
                    }
                    // Peak ends as the largest of the span and the two magnitudes, with a span of
                    // zero or less first counted as 1.
                    LBar[loop].Peak = LBar[loop].LbMax - LBar[loop].LbMin;
                    if (LBar[loop].Peak <= 0) LBar[loop].Peak = 1;
                    if (LBar[loop].Peak < Math.Abs(LBar[loop].LbMax)) LBar[loop].Peak = Math.Abs(LBar[loop].LbMax);
                    if (LBar[loop].Peak < Math.Abs(LBar[loop].LbMin)) LBar[loop].Peak = Math.Abs(LBar[loop].LbMin);
                }
            }
        }
        /// <summary>
        /// Builds one series from a flat array. A NaN input is stored as 0 without conversion and
        /// still counts toward the range. A conversion result of negative infinity is stored but
        /// kept out of the range. A null array returns true with LBar left as it was. The method
        /// returns false only when an exception is caught.
        /// </summary>
        public virtual bool Create(double[] calculatedOutPut, string GraphLabel, int ChartMode, int MultiChart, double Limit1, double Limit2, Measurements.UnitType unitType, Measurements.UnitConverter unitConverter, double angleParameter = double.NaN)
        {
            bool backCol;
            double valtmpMax = double.MinValue;
            double valtmpMin = double.MaxValue;

            try
            {

                LbCfg.Label = GraphLabel;

                LbCfg.ChartMode = ChartMode;
                LbCfg.MultiChart = MultiChart;
                LbCfg.Grid = 0;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;
                // Only mode 2 changes LbCfg in this switch, setting Grid to 2.
                switch (ChartMode)
                {
                    case 1:
                        break;
                    case 2:
                        LbCfg.Grid = 2;
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    default:
                        ChartMode = 3;
                        break;
                }
                if (calculatedOutPut != null)
                {

                    // Any earlier series are replaced by a single new series sized to the input.
                    LBar = new LBarType[1];

                    LBar[0].Value = new double[calculatedOutPut.Count()];
                    LBar[0].Label = GraphLabel;

                    valtmpMax = double.MinValue;
                    valtmpMin = double.MaxValue;
                    for (int count = 0; count < calculatedOutPut.Count(); count++)
                    {
                        if (!Double.IsNaN(calculatedOutPut[count]))
                            LBar[0].Value[count] = unitConverter.ToOutput(unitType, calculatedOutPut[count], angleParameter);
                        else
                            LBar[0].Value[count] = 0;

                        // Keeping negative infinity out of the range stops the scale from becoming
                        // unbounded for such points.
                        if (LBar[0].Value[count] != Double.NegativeInfinity)
                        {
                            if (LBar[0].Value[count] > valtmpMax) valtmpMax = LBar[0].Value[count];
                            if (LBar[0].Value[count] < valtmpMin) valtmpMin = LBar[0].Value[count];
                        }
                    }
                    // Example: values 1 to 4 with Limit1 6 and Limit2 0 give a range of 1 to 6.
                    // The zero Limit2 is skipped.
                    if (Limit1 != 0)
                    {
                        if (Limit1 > valtmpMax) valtmpMax = Limit1;
                        if (Limit1 < valtmpMin) valtmpMin = Limit1;
                    }
                    if (Limit2 != 0)
                    {
                        if (Limit2 > valtmpMax) valtmpMax = Limit2;
                        if (Limit2 < valtmpMin) valtmpMin = Limit2;
                    }

                    // A flat range is spread so the plot has height. Example: all values 3 gives
                    // max 6 and min 0. All zeros with no limits gives ±0.1. An empty input with no
                    // limits leaves max and min at their start values and skips this branch.
                    if (valtmpMin == valtmpMax)
                    {
                        if (valtmpMin != 0)
                        {
                            valtmpMax += Math.Abs(valtmpMin);
                            valtmpMin -= Math.Abs(valtmpMin);
                        }
                        else
                        {
                            valtmpMax = 0.1;
                            valtmpMin = -0.1;
                        }
                    }

                    LBar[0].LbMax = valtmpMax;
                    LBar[0].LbMin = valtmpMin;
                    // Same peak rule as CalculateMaxMin, applied to the range already spread
                    // above.
                    LBar[0].Peak = valtmpMax - valtmpMin;
                    if (LBar[0].Peak <= 0) LBar[0].Peak = 1;
                    if (LBar[0].Peak < Math.Abs(valtmpMax)) LBar[0].Peak = Math.Abs(valtmpMax);
                    if (LBar[0].Peak < Math.Abs(valtmpMin)) LBar[0].Peak = Math.Abs(valtmpMin);
                    LBar[0].Colour = UI.CF.VBQColour(0, out backCol);
                }
                initilized = true;
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Builds one series for each entry in ChosenCircles, where each entry is a position in
        /// circleQuery. An empty list returns false. A null list or an out-of-range position throws
        /// inside the try, so the method also returns false. Each series gets its own range, spread
        /// when flat, and a colour chosen by its position in the list.
        /// </summary>
        public virtual bool Create(IEnumerable<Measurements.FlangeFlatness.FlangeCircle> circleQuery, string GraphLabel, List<int> ChosenCircles, int ChartMode, int MultiChart, double Limit1, double Limit2, Measurements.UnitType unitType, Measurements.UnitConverter unitConverter, double angleParameter = double.NaN)
        {
            bool backCol;
            int circleCount;
            double valtmpMax = double.MinValue;
            double valtmpMin = double.MaxValue;

            try
            {
                circleCount = 0;
                circleCount = ChosenCircles.Count;
                // The method returns here before LbCfg or LBar is touched.
                if (circleCount < 1) return false;

                LbCfg.Label = GraphLabel;
                LbCfg.ChartMode = ChartMode;
                LbCfg.MultiChart = MultiChart;
                LbCfg.Grid = 0;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;
                switch (ChartMode)
                {
                    case 1:
                        break;
                    case 2:
                        LbCfg.Grid = 2;
                        break;
                    case 3:
                        break;
                    case 4:
                        break;
                    default:
                        ChartMode = 3;
                        break;
                }

                // One slot for each chosen entry, filled in list order through localIndex.
                LBar = new LBarType[circleCount];

                int localIndex = 0;
                for (int index = 0; index < ChosenCircles.Count(); index++)
                {
                    // circleCount is reused from here on to hold the chosen circle's position in
                    // circleQuery. The array size was already fixed from the list count.
                    circleCount = ChosenCircles[index];

                    // For a sequence that is not a list, each ElementAt call walks circleQuery
                    // from its start. This includes the calls made inside the point loop.
                    LBar[localIndex].Value = new double[circleQuery.ElementAt(circleCount).Points.Count()];
                    // The label uses the loop index, not the circle position. Example: choosing
                    // circles 4 and 7 labels them 0 and 1.
                    LBar[localIndex].Label = " - " + strings.Circle + " " + index.ToString() + " - ";

                    valtmpMax = double.MinValue;
                    valtmpMin = double.MaxValue;
                    for (int count = 0; count < circleQuery.ElementAt(circleCount).Points.Count(); count++)
                    {
                        // Only measured or interpolated points are converted and counted toward
                        // the range. All other points become NaN and stay out of it.
                        if (circleQuery.ElementAt(circleCount).Points[count].IsMeasured || circleQuery.ElementAt(circleCount).Points[count].IsInterpolated)
                        {
                            LBar[localIndex].Value[count] = unitConverter.ToOutput(unitType, circleQuery.ElementAt(circleCount).Points[count].Value, angleParameter);
                            if (LBar[localIndex].Value[count] > valtmpMax) valtmpMax = LBar[localIndex].Value[count];
                            if (LBar[localIndex].Value[count] < valtmpMin) valtmpMin = LBar[localIndex].Value[count];
                        }
                        else
                        { 
                            LBar[localIndex].Value[count] = double.NaN;
                        }
                    }
                    if (Limit1 != 0)
                    {
                        if (Limit1 > valtmpMax) valtmpMax = Limit1;
                        if (Limit1 < valtmpMin) valtmpMin = Limit1;
                    }
                    if (Limit2 != 0)
                    {
                        if (Limit2 > valtmpMax) valtmpMax = Limit2;
                        if (Limit2 < valtmpMin) valtmpMin = Limit2;
                    }
                    // Flat ranges are spread here exactly as in the array overload. Example: a
                    // single-valued circle at -2 becomes 0 to -4.
                    if (valtmpMin == valtmpMax)
                    {
                        if (valtmpMin != 0)
                        {
                            valtmpMax += Math.Abs(valtmpMin);
                            valtmpMin -= Math.Abs(valtmpMin);
                        }
                        else
                        {
                            valtmpMax = 0.1;
                            valtmpMin = -0.1;
                        }
                    }
                    LBar[localIndex].LbMax = valtmpMax;
                    LBar[localIndex].LbMin = valtmpMin;
                    LBar[localIndex].Peak = valtmpMax - valtmpMin;
                    if (LBar[localIndex].Peak <= 0) LBar[localIndex].Peak = 1;
                    if (LBar[localIndex].Peak < Math.Abs(valtmpMax)) LBar[localIndex].Peak = Math.Abs(valtmpMax);
                    if (LBar[localIndex].Peak < Math.Abs(valtmpMin)) LBar[localIndex].Peak = Math.Abs(valtmpMin);
                    // The colour follows the position in the list, so each chosen circle gets its
                    // own colour index.
                    LBar[localIndex].Colour = UI.CF.VBQColour(localIndex, out backCol);
                    localIndex++;
                }
                initilized = true;
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Builds series from a single straightness alignment, using horizontal values, vertical
        /// values, or both, according to refDir. Any other direction leaves LBar null and returns
        /// false. A failed cast to IStraightnessPoint throws and also returns false. Ranges come
        /// from CalculateMaxMin, so flat data is not spread here.
        /// </summary>
        public virtual bool Create(Measurements.Straightness.StraightnessMeasurementPointSingleAligment myData, string GraphLabel, SummaryParser.DIRECTION refDir, int ChartMode, int MultiChart, double Limit1, double Limit2, Measurements.UnitType unitType, Measurements.UnitConverter unitConverter, double angleParameter = double.NaN)
  {
            try
            {
                bool myColCycle = false;

                LbCfg.Label = GraphLabel;
                LbCfg.ChartMode = ChartMode;
                LbCfg.MultiChart = MultiChart;
                LbCfg.Grid = 0;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;

                // Cleared first so that a direction matching none of the branches is caught by the
                // null check below.
                LBar = null;
                if (refDir == SummaryParser.DIRECTION.HOR)
                {
                    LBar = new LBarType[1];
                    LBar[0].Value = new double[myData.samples.MeasurementPoints.Count];
                    for (int loop = 0; loop < myData.samples.MeasurementPoints.Count; loop++)
                    {
                        LBar[0].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)myData.samples.MeasurementPoints[loop]).HorizontalValue, angleParameter);
                    }
                    LBar[0].Label = strings.Horizontal;
                    LBar[0].Colour = UI.CF.VBQColour(0, out myColCycle);
                }
                if (refDir == SummaryParser.DIRECTION.VER)
                {
                    LBar = new LBarType[1];
                    LBar[0].Value = new double[myData.samples.MeasurementPoints.Count];
                    for (int loop = 0; loop < myData.samples.MeasurementPoints.Count; loop++)
                    {
                        LBar[0].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)myData.samples.MeasurementPoints[loop]).VerticalValue, angleParameter);
                    }
                    LBar[0].Label = strings.Vertical;
                    LBar[0].Colour = UI.CF.VBQColour(0, out myColCycle);
                }
                // Two series read from the same points in one pass: horizontal values in LBar[0]
                // with colour index 1, and vertical values in LBar[1] with colour index 0.
                if (refDir == SummaryParser.DIRECTION.HORVER)
                {
                    LBar = new LBarType[2];
                    LBar[0].Value = new double[myData.samples.MeasurementPoints.Count];
                    LBar[1].Value = new double[myData.samples.MeasurementPoints.Count];
                    for (int loop = 0; loop < myData.samples.MeasurementPoints.Count; loop++)
                    {
                        LBar[0].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)myData.samples.MeasurementPoints[loop]).HorizontalValue, angleParameter);
                        LBar[1].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)myData.samples.MeasurementPoints[loop]).VerticalValue, angleParameter);
                    }
                    LBar[0].Label = strings.Horizontal;
                    LBar[0].Colour = UI.CF.VBQColour(1, out myColCycle);
                    LBar[1].Label = strings.Vertical;
                    LBar[1].Colour = UI.CF.VBQColour(0, out myColCycle);
                }

                if (LBar == null) return false;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;
                LbCfg.MultiChart = MultiChart;
                LbCfg.ChartMode = ChartMode;
                // This runs after the limits are stored in LbCfg, because CalculateMaxMin reads
                // them from there.
                CalculateMaxMin();
                LbCfg.Label = GraphLabel;
                initilized = true;
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// LineChoice is a bit mask over the first 16 samples, where bit i selects sample i. The
        /// number of set bits, capped at the sample count, sizes LBar, and each selected sample's
        /// series is written to LBar at its bit position. Depending on refDir, the series holds
        /// converted angles, horizontal values or vertical values, all with colour index 0.
        /// Example: LineChoice 3 (binary 11) counts two lines and fills LBar[0] from sample 0 and
        /// LBar[1] from sample 1.
        /// </summary>
        public virtual bool Create(Measurements.Values.ValuesAligment myData, int LineChoice, string GraphLabel, SummaryParser.DIRECTION refDir, int ChartMode, int MultiChart, double Limit1, double Limit2, Measurements.UnitType unitType, Measurements.UnitConverter unitConverter, double angleParameter = double.NaN)
        {
            bool myColCycle = false;

            try
            {
                LbCfg.Label = GraphLabel;
                LbCfg.ChartMode = ChartMode;
                LbCfg.MultiChart = MultiChart;
                LbCfg.Grid = 0;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;

                LBar = null;
                int numLine = 0;
                for (int bitLoop = 0; bitLoop < 16; bitLoop++)        //check max 16 pattern
                {
                    // The shift binds tighter than the &, so this tests bit bitLoop of LineChoice.
                    if ((1 << bitLoop & (LineChoice)) != 0)
                    {
                        numLine++;
                    }
                }
                // With no bit set among the first 16, the method returns false and LBar stays
                // null.
                if (numLine == 0) return false;
                // Capped so there is at most one series for each available sample.
                if (numLine >= myData.samples.Count) numLine = myData.samples.Count;
                LBar = new LBarType[numLine];
                for (int bitLoop = 0; bitLoop < 16; bitLoop++)        //check max 16 pattern
                {
                    if ((1 << bitLoop & (LineChoice)) != 0)
                    {
                        // Each sample is cast to StraightnessCalculations. A sample of another
                        // type throws, and the method returns false. A refDir other than ANG, HOR
                        // or VER leaves Value null, and CalculateMaxMin skips that slot.
                        if (refDir == SummaryParser.DIRECTION.ANG)
                        {
                            LBar[bitLoop].Value = new double[((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count];
                            for (int loop = 0; loop < ((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count; loop++)
                            {
                                LBar[bitLoop].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints[loop].Angle, angleParameter);
                            }
                            LBar[bitLoop].Label = strings.Angle;
                            LBar[bitLoop].Colour = UI.CF.VBQColour(0, out myColCycle);
                        }
                        if (refDir == SummaryParser.DIRECTION.HOR)
                        {
                            LBar[bitLoop].Value = new double[((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count];
                            for (int loop = 0; loop < ((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count; loop++)
                            {
                                LBar[bitLoop].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints[loop]).HorizontalValue, angleParameter);
                            }
                            LBar[bitLoop].Label = strings.Horizontal;
                            LBar[bitLoop].Colour = UI.CF.VBQColour(0, out myColCycle);
                        }
                        if (refDir == SummaryParser.DIRECTION.VER)
                        {
                            LBar[bitLoop].Value = new double[((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count];
                            for (int loop = 0; loop < ((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints.Count; loop++)
                            {
                                LBar[bitLoop].Value[loop] = unitConverter.ToOutput(unitType, ((Measurements.Straightness.IStraightnessPoint)((Measurements.Straightness.StraightnessCalculations)myData.samples[bitLoop]).MeasurementPoints[loop]).VerticalValue, angleParameter);
                            }
                            LBar[bitLoop].Label = strings.Vertical;
                            LBar[bitLoop].Colour = UI.CF.VBQColour(0, out myColCycle);
                        }
                    }
                }

                if (LBar == null) return false;
                LbCfg.Limit1 = Limit1;
                LbCfg.Limit2 = Limit2;
                LbCfg.MultiChart = MultiChart;
                LbCfg.ChartMode = ChartMode;
                // Ranges are computed only after all selected series are filled and the limits are
                // stored in LbCfg.
                CalculateMaxMin();
                LbCfg.Label = GraphLabel;
                initilized = true;
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Puts a single Arial TextBlock inside its own Canvas placed at (x, y) and shrinks the
        /// font until the measured text fits mw by mh. The font size starts at mh and drops by 1
        /// while the text is wider than mw or taller than mh, stopping at 1. With dx of zero or
        /// more, the text is centred on x + dx. Otherwise its left edge sits at x. w and h return
        /// the final measured text size.
        /// </summary>
        protected Canvas GetTextBox(string s, Brush mb, double mw, double mh, double x, double y, out double w, out double h, double dx = -1, double angle = 0)
        {
            Canvas tmpCanvas = new Canvas();
            TextBlock mtb = new TextBlock();

            // Clamped so that a zero or negative box still starts the font size at 1 or more.
            if (mw < 1) mw = 1;
            if (mh < 1) mh = 1;

            mtb.Text = s;
            mtb.FontFamily = new FontFamily("Arial");
            mtb.Foreground = mb;
            mtb.FontSize = mh;
            // Measuring against a 1024 by 1024 space gives the text's natural size, which the
            // shrink loop compares with the box.
            mtb.Measure(new Size(1024, 1024));
            mtb.Arrange(new Rect(0, 0, 1024, 1024));
            while (((mtb.DesiredSize.Width > mw)||(mtb.DesiredSize.Height > mh)) && mtb.FontSize > 1) { mtb.FontSize--; mtb.Measure(new Size(1024, 1024)); mtb.Arrange(new Rect(0, 0, 1024, 1024)); }
            if (dx < 0) Canvas.SetLeft(tmpCanvas, x);
            else 
            {
                // Example: x 0, dx 200 and text 60 wide give a left edge of 170, so the text is
                // centred at 200.
                x += dx - (mtb.DesiredSize.Width / 2);
                Canvas.SetLeft(tmpCanvas, x);
            }
            Canvas.SetTop(tmpCanvas, y);
            Canvas.SetLeft(mtb, 0);
            Canvas.SetTop(mtb, 0);
            // A rotated label is turned by a layout transform. The holder moves down by the width
            // measured before rotation times the sine of the angle scaled by the constant.
            if (angle != 0)
            { 
                mtb.LayoutTransform = new RotateTransform(angle);
                double sideLen = mtb.DesiredSize.Width * Math.Sin(angle / 57.29577951308232);
                Canvas.SetTop(tmpCanvas, y + sideLen);
            }

            tmpCanvas.Children.Add(mtb);
            // The holder takes the text's size, so callers can lay out the next item from w and h.
            tmpCanvas.Width = mtb.DesiredSize.Width;
            tmpCanvas.Height = mtb.DesiredSize.Height;
            tmpCanvas.Measure(new Size(mw, mh));
            tmpCanvas.Arrange(new Rect(0, 0, mw, mh));
            w = mtb.DesiredSize.Width;
            h = mtb.DesiredSize.Height;
            return tmpCanvas;
        }

        /// <summary>
        /// Builds a line from (x1, y1) to (x2, y2). The parameters list both x values before both y
        /// values.
        /// </summary>
        protected Line GetLine(double x1, double x2, double y1, double y2, double thickness, Brush br)
        {
            Line mline = new Line();
            mline.Stroke = br;
            mline.X1 = x1;
            mline.X2 = x2;
            mline.Y1= y1;
            mline.Y2 = y2;
            mline.StrokeThickness = thickness;
            return mline;
        }
        /// <summary>
        /// Placed through Canvas attached properties, so it lands at (x, y) only when added to a
        /// Canvas. With fill true, the stroke brush also fills the shape.
        /// </summary>
        protected Rectangle GetRectangle(double x, double y, double w, double h, double thickness, Brush mb, bool fill = true)
        {
            Rectangle mrectangle = new Rectangle();
            mrectangle.Stroke = mb;

            if (fill) { mrectangle.Fill = mb; }

            mrectangle.Width = w;
            mrectangle.Height = h;
            mrectangle.StrokeThickness = thickness;
            Canvas.SetTop(mrectangle, y);
            Canvas.SetLeft(mrectangle, x);
            return mrectangle;
        }

        /// <summary>
        /// Uses the same placement and fill rule as GetRectangle. x and y give the top-left corner
        /// of the bounding box, not the centre.
        /// </summary>
        protected Ellipse GetEllipse(double x, double y, double w, double h, double thickness, Brush mb, bool fill = true)
        {
            Ellipse mellipse = new Ellipse();
            mellipse.Stroke = mb;

            if (fill) { mellipse.Fill = mb; }

            mellipse.Width = w;
            mellipse.Height = h;
            mellipse.StrokeThickness = thickness;
            Canvas.SetTop(mellipse, y);
            Canvas.SetLeft(mellipse, x);
            return mellipse;
        } 
        /// <summary>
        /// Renders the chart canvas into a Pbgra32 bitmap of the stored size and encodes it as PNG
        /// in memory. It fills a GDI+ bitmap of the same size with the background, then draws the
        /// decoded PNG over it at full size.
        /// </summary>
        public System.Drawing.Bitmap GetImage()
        {
            Canvas myTestCanvas = DrawGraphToCanvas();
            System.Drawing.Bitmap finalBitmap = new System.Drawing.Bitmap(orgSizeX, orgSizeY);
            System.Drawing.Graphics finalGraph = System.Drawing.Graphics.FromImage(finalBitmap);
            System.IO.MemoryStream ms = new MemoryStream();
            BitmapEncoder encoder = new PngBitmapEncoder();
            // At 96 DPI one WPF unit is one pixel, so the orgSizeX by orgSizeY canvas maps exactly
            // onto the bitmap.
            RenderTargetBitmap b = new RenderTargetBitmap(orgSizeX, orgSizeY, 96, 96, PixelFormats.Pbgra32);
            b.Render(myTestCanvas);
            encoder.Frames.Add(BitmapFrame.Create(b));
            encoder.Save(ms);
            // Rewound so that Image.FromStream reads the PNG from its start.
            ms.Position = 0;

            if (Gradient)
            {
                finalGraph.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White), 0, 0, finalBitmap.Width, finalBitmap.Height);
                // An angle of 90 runs the gradient from white at the top down to BackColour at the
                // bottom.
                System.Drawing.Brush bgBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(0, 0, finalBitmap.Width, finalBitmap.Height), System.Drawing.Color.White, BackColour, 90.0f, false);
                finalGraph.FillRectangle(bgBrush, 0, 0, finalBitmap.Width, finalBitmap.Height);
            }
            else
            {
                finalGraph.FillRectangle(new System.Drawing.SolidBrush(BackColour), 0, 0, finalBitmap.Width, finalBitmap.Height);
            }
            finalGraph.DrawImage(System.Drawing.Image.FromStream(ms), 0, 0, orgSizeX, orgSizeY);
            return finalBitmap;
        }
        /// <summary>
        /// Lays out the whole chart on a new canvas of the stored size. It draws a full background
        /// rectangle, an optional centred title and an optional legend. It then adds either one
        /// plot per series, stacked top to bottom (MultiChart 1), or all series over one shared
        /// plot. Plot sizes come from the space left after the title and legend, scaled to 95 %.
        /// LBar and LbCfg.Label must be set, or the calls on them throw.
        /// </summary>
        public Canvas DrawGraphToCanvas()
        {
            double labelWidth, labelHeight, labelDX;
            double gridOff, gridDrawWidth, gridDrawHeight, width, height, widthOut, heightOut;
            Canvas finalCanvas = new Canvas();
            width = orgSizeX;
            height = orgSizeY;
            widthOut = width;
            heightOut = height;
            finalCanvas.Width = widthOut;
            finalCanvas.Height = heightOut;

            // Copied from the GDI+ colour channel by channel, so the WPF rectangle matches the
            // GetImage background.
            System.Windows.Media.SolidColorBrush mBackColour = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(BackColour.A, BackColour.R, BackColour.G, BackColour.B));//BackColour

            finalCanvas.Children.Add(GetRectangle(0, 0, width, height, 1, mBackColour, true));

            if (LbCfg.MultiChart == 1)
            {
                // Example: height 300 with three stacked series gives 100 per plot before the
                // title is taken out.
                heightOut = height / LBar.Count();
            }
            else
            {
                heightOut = height;
            }
            gridOff = 0;
            // The title box spans the full width and 1/14 of one plot's height, and sits half a
            // box down, centred horizontally. Twice the measured title height is then reserved at
            // the top, and the plot height is recomputed from what remains. Example: height 300, a
            // single plot and a title measuring 18 high reserve 36, leaving 264.
            if (LbCfg.Label.Trim().Length > 0)
            {
                gridDrawWidth = widthOut;
                gridDrawHeight = heightOut / 14.0;
                labelDX = 0;
                gridOff = gridDrawHeight / 2;
                finalCanvas.Children.Add(GetTextBox(LbCfg.Label.Trim(), Brushes.Black, gridDrawWidth, gridDrawHeight, labelDX, gridOff, out labelWidth, out labelHeight,
                    gridDrawWidth / 2, 0));
                gridOff = labelHeight * 2;
                heightOut = height - gridOff;
                if (LbCfg.MultiChart == 1)
                {
                    heightOut /= LBar.Count();
                }
            }

            if (LbCfg.ChartMode > 1 || LbCfg.ChartMode < 5)
            {
                // Draws one row per series at the right edge: a letter in the series colour inside
                // a square box 5 % of the width, starting at 95 %, and a 3-pixel stroke from 91 %
                // to 94 % at the letter's mid-height. Rows move down by the box size. Example:
                // width 400 gives 20-pixel boxes, a letter at x 380 and a stroke from 364 to 376.
                if (ShowLineLegend)
                {
                    double yoff, lineOff, xx, labelWidth1, labelHeight1;
                    string tmpString;
                    byte[] tmpASCII = new byte[1];
                    yoff = gridOff;
                    for (int linecount = 0; linecount < LBar.Count(); linecount++)
                    {
                        labelDX = widthOut * 0.95;
                        gridDrawWidth = widthOut - labelDX;
                        gridDrawHeight = gridDrawWidth;
                        // Example: Indices {2, 5} with two series gives the letters C and F.
                        // Convert.ToByte throws for an offset that pushes the code past 255.
                        if ((Indices != null) && (Indices.Count() == LBar.Count()))
                        {
                            tmpASCII[0] = Convert.ToByte(65 + Indices[linecount]);
                            tmpString = new ASCIIEncoding().GetString(tmpASCII);
                        }
                        else if ((Indices != null) && (Indices.Count() != LBar.Count()))
                        {
                            tmpString = "";
                        }
                        else
                        {
                            tmpASCII[0] = Convert.ToByte(65 + linecount);
                            tmpString = new ASCIIEncoding().GetString(tmpASCII);
                        }

                        finalCanvas.Children.Add(GetTextBox(tmpString, LBar[linecount].Colour, gridDrawWidth, gridDrawHeight, labelDX, yoff, out labelWidth1, out labelHeight1, -1, 0));
                        labelDX = widthOut * 0.91;
                        lineOff = widthOut * 0.03;
                        xx = yoff + labelHeight1 / 2;
                        finalCanvas.Children.Add(GetLine(labelDX, labelDX + lineOff, xx, xx, 3, LBar[linecount].Colour));
                        yoff += gridDrawHeight;
                    }
                    // Narrowing to 90 % keeps the plots to the left of the legend column, which
                    // starts at 91 % of the full width.
                    widthOut *= 0.9;
                }
            }
            // Each series gets its own plot canvas, sized to 95 % of the remaining width and of
            // one slot's height, placed at x 0 and one slot below the previous plot.
            if (LbCfg.MultiChart == 1)
            {
                for (int count = 0; count < LBar.Count(); count++)
                {
                    Canvas tempCanvas = new Canvas();
                    gridDrawWidth = widthOut * 0.95;
                    gridDrawHeight = heightOut * 0.95;
                    tempCanvas = GetScaleLineCanvas(gridDrawWidth, gridDrawHeight, count);
                    // GetValueCanvas draws into the canvas it is given. The base version adds
                    // nothing.
                    GetValueCanvas(count, tempCanvas);
                    Canvas.SetLeft(tempCanvas, 0);
                    Canvas.SetTop(tempCanvas, gridOff);
                    finalCanvas.Children.Add(tempCanvas);
                    gridOff += heightOut;
                }
            }
            else
            {
                // One shared plot: the scale canvas is built with index -1, and every series draws
                // into it. The 2.5 % inset centres the 95 %-wide plot in the remaining width.
                Canvas tempCanvas = new Canvas();
                gridDrawWidth = widthOut * 0.95;
                gridDrawHeight = heightOut * 0.95;
                tempCanvas = GetScaleLineCanvas(gridDrawWidth, gridDrawHeight, -1);
                for (int count = 0; count < LBar.Count(); count++)
                {
                    GetValueCanvas(count, tempCanvas);
                }
                Canvas.SetLeft(tempCanvas, widthOut * 0.025);
                Canvas.SetTop(tempCanvas, gridOff);
                finalCanvas.Children.Add(tempCanvas);
            }
            // Measured and arranged here so the canvas has a layout before GetImage renders it to
            // a bitmap.
            finalCanvas.Measure(new Size(widthOut, height));
            finalCanvas.Arrange(new Rect(0, 0, widthOut, height));
            return finalCanvas;
        }
        /// <summary>
        /// Zeroes the shared scale fields and returns an empty canvas of the requested size.
        /// LBarIndex is the series index in stacked mode and -1 for the shared plot, and the base
        /// version ignores it.
        /// </summary>
        virtual protected Canvas GetScaleLineCanvas(double width, double height, int LBarIndex)
        {
            Canvas myCanvas = new Canvas();
            ss = 0;
            se = 0;
            dox = 0;
            doy = 0;
            mh = 0;
            ScaleParts = 0;
            myCanvas.Width = width;
            myCanvas.Height = height;
            myCanvas.Measure(new Size(width, height));
            myCanvas.Arrange(new Rect(0, 0, width, height));

            return myCanvas;
        }
        /// <summary>
        /// Draws series lIndex into the given canvas. The base version adds nothing, so a plain
        /// ViewDiagram produces only the background, title, legend and empty plot areas.
        /// </summary>
        virtual protected void GetValueCanvas(int lIndex, Canvas myCanvas)
        {
        }
    }
}
