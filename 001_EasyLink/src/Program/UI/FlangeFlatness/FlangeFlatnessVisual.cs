/*
 * Shows a flange flatness measurement in two ways. FlangeFlatnessVisual places each measured point
 * as a box in a Scene3D, and mouse hits set the data's reference to one point or to a plane
 * through three picked points, redrawing after each change. The chart classes plot one array per
 * circle on a Canvas: ReDrawModel calls Draw, which takes the values from the subclass's
 * Calculate, sets the statistics fields and returns the array that is stored in Taper or Waviness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Measurements.FlangeFlatness;

namespace EasyLink.Program.UI.FlangeFlatness
{
    /// <summary>
    /// Draws the flange points in 3D (one box per point at its position and value) and picks
    /// reference points with the mouse.
    /// </summary>
    public class FlangeFlatnessVisual : Scene3DVisual
    {
        public enum REFERENCEMODE { NONE, ONEPOINT, THREEPOINT }

        public Measurements.FlangeFlatness.FlangeFlatness myData;
        public Viewport3D myViewPort;
        public REFERENCEMODE refMode = REFERENCEMODE.NONE;

        /// <summary>
        /// Points picked in THREEPOINT mode, at most three. ReDrawModel draws them as reference
        /// boxes even before SetThreeReferencePoints is called.
        /// </summary>
        private List<FlangePoint> myPicked = new List<FlangePoint>();

        public FlangeFlatnessVisual(Measurements.FlangeFlatness.FlangeFlatness newData, int segments, int width, int height)
            : this(newData, segments, new Viewport3D() { Width = width, Height = height }, new Size(width, height))
        {
        }

        public FlangeFlatnessVisual(Measurements.FlangeFlatness.FlangeFlatness newData, int segments, Viewport3D viewPort, Size size)
        {
            myData = newData;
            myViewPort = viewPort;
            myScene = new Scene3D(viewPort);
            ReDrawModel();
        }

        /// <summary>
        /// NaN points are left out, since one NaN would turn the scaling and the colour range below
        /// into NaN.
        /// </summary>
        private FlangePoint[] MeasuredPoints
        {
            get { return myData.Circles.SelectMany(c => c.Points).Where(p => p.IsMeasured && !double.IsNaN(p.Value)).ToArray(); }
        }

        public override void ReDrawModel()
        {
            myScene.Clear();
            FlangePoint[] points = MeasuredPoints;
            if (points.Length == 0) return;
            // Dividing by the largest absolute X or Y puts every box within -1..1, inside the 1.1
            // half width of the planes; points out to X = 200 put (100, -50) at (0.5, -0.25). The
            // 1e-9 floor covers points that all sit at the origin.
            double size = Math.Max(points.Max(p => Math.Max(Math.Abs(p.Position.X), Math.Abs(p.Position.Y))), 1e-9);
            double min = points.Min(p => p.Value), max = points.Max(p => p.Value);
            // The largest magnitude lands at z = ±0.5, the level of the scale plane. With min
            // -0.02 and max 0.04, height is 0.04 and -0.02 sits at -0.25. All-zero values use 1 so
            // the division stays defined.
            double height = Math.Max(Math.Abs(min), Math.Abs(max));
            if (height <= 0) height = 1;
            foreach (FlangePoint p in points)
            {
                // Reference boxes are larger and black. The others run from blue at the lowest
                // value to red at the highest.
                bool isRef = myPicked.Contains(p) || myData.ReferenceHandler.IsReference(p);
                myScene.AddBox(new Point3D(p.Position.X / size, p.Position.Y / size, 0.5 * p.Value / height), isRef ? 0.08 : 0.05,
                    isRef ? Colors.Black : Scene3D.GetColour(p.Value, min, max), p);
            }
            AddPlanes();
        }

        public void ResetModel()
        {
            myPicked.Clear();
            ReDrawModel();
        }

        public void AddReferenceVisual() { ReDrawModel(); }
        public void DeleteReferenceVisual() { ReDrawModel(); }

        /// <summary>Angle (degrees) opposite to the point with the highest value.</summary>
        public double AngleOppositeToHighestValue()
        {
            FlangePoint[] points = MeasuredPoints;
            if (points.Length == 0) return 0;
            // Adds half a turn and wraps, so a highest point at 270 degrees gives 90. On a tie,
            // the first point in circle order wins.
            return (points.OrderByDescending(p => p.Value).First().Angle + 180) % 360;
        }

        /// <summary>
        /// A hit point becomes the single reference (ONEPOINT) or one of three (THREEPOINT; the
        /// plane is set when the third is picked). Returns true when the reference changed.
        /// </summary>
        public bool MouseHit(RayMeshGeometry3DHitTestResult hit, int scale)
        {
            FlangePoint p = myScene.GetTag(hit) as FlangePoint;
            // A hit on a plane or on no mesh gives a null tag and changes nothing, as does any hit
            // while no reference mode is on.
            if (p == null || refMode == REFERENCEMODE.NONE) return false;
            if (refMode == REFERENCEMODE.ONEPOINT)
            {
                myPicked.Clear();
                myData.ReferenceHandler.SetSingleReferencePoint(p);
            }
            else
            {
                // A fourth pick, or picking a point already in the list, starts a new set with
                // this point; picking A, B, A leaves only A.
                if (myPicked.Count == 3 || myPicked.Contains(p)) myPicked.Clear();
                myPicked.Add(p);
                // One or two picks only redraw to mark the points and return false, because the
                // reference has not changed yet.
                if (myPicked.Count < 3) { ReDrawModel(); return false; }
                myData.ReferenceHandler.SetThreeReferencePoints(myPicked[0], myPicked[1], myPicked[2]);
            }
            ReDrawModel();
            return true;
        }
    }

    /// <summary>
    /// Shared part of the taper and waviness charts: a line chart of one array against the point
    /// number, with its statistics.
    /// </summary>
    public abstract class FlangeFlatnessChartVisual : ProgramTopVisual
    {
        public Measurements.FlangeFlatness.FlangeFlatness myData;
        public string CircleOne = "";
        public double Min, Max, PeakToPeak, AVG;

        protected Canvas myViewPort;
        protected Size myViewPortSize;

        protected FlangeFlatnessChartVisual(Measurements.FlangeFlatness.FlangeFlatness newData, Canvas canvas, Size size)
        {
            myData = newData;
            myViewPort = canvas;
            myViewPortSize = size;
        }

        protected FlangeCircle GetCircle(string id)
        {
            // Returns null when no circle has that id, as with the empty default of CircleOne.
            return myData.Circles.FirstOrDefault(c => c.Id == id);
        }

        protected abstract double[] Calculate();

        protected double[] Draw()
        {
            double[] values = Calculate() ?? new double[0];
            // NaN values are left out of the statistics but stay in the plotted series. {1, NaN,
            // 3} gives Min 1, Max 3, PeakToPeak 2 and AVG 2, and an empty array leaves all four
            // NaN.
            double[] valid = values.Where(v => !double.IsNaN(v)).ToArray();
            Min = valid.Length > 0 ? valid.Min() : double.NaN;
            Max = valid.Length > 0 ? valid.Max() : double.NaN;
            PeakToPeak = Max - Min;
            AVG = valid.Length > 0 ? valid.Average() : double.NaN;
            VisualPlot plot = new VisualPlot();
            // X is the point number counted from 1, one per value.
            plot.Series.Add(new VisualSeries() { X = values.Select((v, i) => (double)(i + 1)).ToArray(), Y = values, Brush = Brushes.Blue });
            myViewPort.Children.Clear();
            plot.Draw(this, myViewPort, myViewPortSize);
            return values;
        }

        public void SetSizeChanged(Size size)
        {
            myViewPortSize = size;
            ReDrawModel();
        }

        public abstract void ReDrawModel();
    }

    /// <summary>Taper between two circles (CreateTaperTable).</summary>
    public class FlangeFlatnessTaperVisual : FlangeFlatnessChartVisual
    {
        public string CircleTwo = "";
        public double[] Taper;

        public FlangeFlatnessTaperVisual(Measurements.FlangeFlatness.FlangeFlatness newData, Canvas canvas, Size size)
            : base(newData, canvas, size)
        {
        }

        protected override double[] Calculate()
        {
            FlangeCircle one = GetCircle(CircleOne), two = GetCircle(CircleTwo);
            // A missing circle gives no values, so Draw clears the canvas and plots an empty
            // series.
            return (one == null || two == null) ? null : myData.CreateTaperTable(one, two);
        }

        public override void ReDrawModel()
        {
            Taper = Draw();
        }
    }

    /// <summary>Waviness of one circle in the chosen calculation mode.</summary>
    public class FlangeFlatnessWavinessVisual : FlangeFlatnessChartVisual
    {
        public class CalcModeType_t
        {
            public string Id;
            public Func<FlangeCircle, double[]> Calculate;
        }

        /// <summary>Long (90 degrees) and short (10 degrees) waviness, and waviness over 2 to 9 points.</summary>
        public static List<CalcModeType_t> CalcModeType = new[] {
                new CalcModeType_t() { Id = strings.GraphLabelLongWaviness, Calculate = c => c.LongWaviness },
                new CalcModeType_t() { Id = strings.GraphLabelShortWaviness, Calculate = c => c.ShortWaviness } }
            .Concat(Enumerable.Range(2, 8).Select(n => new CalcModeType_t() { Id = n + " " + strings.GraphLabelMPWaviness, Calculate = c => c.CalculateWaviness(n) }))
            .ToList();

        public string CalcModeID = "";
        public double[] Waviness;

        public FlangeFlatnessWavinessVisual(Measurements.FlangeFlatness.FlangeFlatness newData, Canvas canvas, Size size)
            : base(newData, canvas, size)
        {
        }

        protected override double[] Calculate()
        {
            FlangeCircle circle = GetCircle(CircleOne);
            // An unknown CalcModeID falls back to the first entry, long waviness.
            CalcModeType_t mode = CalcModeType.FirstOrDefault(m => m.Id == CalcModeID) ?? CalcModeType[0];
            return circle == null ? null : mode.Calculate(circle);
        }

        public override void ReDrawModel()
        {
            Waviness = Draw();
        }
    }
}
