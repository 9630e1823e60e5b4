/*
 * Holds a flatness measurement as an N by M grid of points indexed [column, row], with one
 * reference-plane handler and one tolerance handler shared by every point that SetSize creates.
 * SetSize lays out the grid from equal spacing or explicit deltas, clears the reference plane and
 * sets Width and Height. Each of those setters pushes the new size into the tolerance handler, so
 * the ISO global tolerance follows the smaller side. The list and statistics views are rebuilt
 * from the array on every read. SetBestFit and SetBestReference hand a snapshot of the measured
 * points to the reference handler.
 */
using System.Collections.Generic;
using System;
using YAXLibCE;
using System.Linq;

namespace Measurements.Flatness
{
    /// <summary>
    /// Only attributed members are serialized; Width, Height, the handlers and
    /// MeasuredWithHyperDetectors are not written, and Width and Height are recovered through the
    /// PointsArray setter.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("flatness_section")]
    public class FlatnessSection : IFlatnessPoints<FlatnessPoint>
    {
        private FlatnessPoint[,] _points = new FlatnessPoint[0, 0];

        private string _reference;

        private ReferencePlane<FlatnessPoint> _referenceHandler = new ReferencePlane<FlatnessPoint>();

        private FlatnessStatistics<FlatnessPoint> _statistics;

        /// <summary>
        /// Shared by every point the SetSize methods create; the tolerance properties below read
        /// and write through it.
        /// </summary>
        private ToleranceHandlerFlatness _toleranceHandler = new ToleranceHandlerFlatness();

        private double _width;
        private double _height;

        public bool MeasuredWithHyperDetectors = false;

        private List<double> _horizontalDeltas = null;
        private List<double> _verticalDeltas = null;

        #region Properties


        /// <summary>
        /// YAXOrder puts the type before the global and local values, so when loading, the Custom
        /// checks in their setters see the loaded type rather than the default.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(10)]
        [YAXElementFor("tolerance")]
        [YAXSerializeAs("type")]
        public Common.ToleranceType ToleranceType
        {
            get
            {
                return _toleranceHandler.ValidToleranceType;
            }
            set
            {
                _toleranceHandler.ValidToleranceType = value;
            }
        }

        [YAXSerializableField()]
        [YAXOrder(20)]
        [YAXElementFor("tolerance")]
        [YAXSerializeAs("global")]
        public double ToleranceGlobalDefinition
        {
            get
            {
                return _toleranceHandler.ValidGlobalTolDef;
            }
            set
            {
                // Outside Custom mode the value comes from the ISO table or None, so an assigned
                // value is discarded. Assigning CustomGlobalTolerance does not itself refresh
                // ValidGlobalTolDef; only UpdateTolerances recomputes it.
                if(_toleranceHandler.ValidToleranceType == Common.ToleranceType.Custom)
                {
                    _toleranceHandler.CustomGlobalTolerance = value;
                }
            }
        }

        [YAXSerializableField()]
        [YAXOrder(30)]
        [YAXElementFor("tolerance")]
        [YAXSerializeAs("local")]
        public FlatnessTolerance ToleranceLocalDefinition
        {
            get
            {
                return _toleranceHandler.ValidLocalTolDef;
            }
            set
            {
                if (_toleranceHandler.ValidToleranceType == Common.ToleranceType.Custom)
                {
                    _toleranceHandler.CustomLocalTolerance = value;
                }
            }
        }

        [YAXSerializableField()]
        [YAXSerializeAs("name")]
        public string Name { get; set; }

        [YAXSerializableField()]
        [YAXSerializeAs("points")]
        public FlatnessPoint[,] PointsArray
        {
            get
            {
                return _points;
            }
            set
            {
                // Width and Height are taken from the corners of the loaded grid; e.g. points
                // [0,0] at X 0 and [N-1,0] at X 1200 give Width 1200. The array must hold at least
                // one point, because the corners are indexed directly.
                _points = value;
                this.Width = this._points[N - 1, 0].X - this._points[0, 0].X;
                this.Height = this._points[0, M - 1].Y - this._points[0, 0].Y;
            }
        }

        [YAXSerializableField()]
        [YAXSerializeAs("reference")]
        internal string Reference
        {
            get
            {
                // A stored string, set when loading, takes precedence over the description
                // computed from the reference handler.
                if (_reference != null)
                {
                    return _reference;
                }
                else
                {
                    switch(_referenceHandler.Mode)
                    {
                        // With no reference the string is empty, and with a best fit it is the
                        // name of the best-fit mode.
                        case ReferencePlaneMode.NoReference:
                            return "";
                        case ReferencePlaneMode.BestFit:
                            return _referenceHandler.BestFitMode.ToString();
                        case ReferencePlaneMode.SingleReferencePoint:
                        case ReferencePlaneMode.ThreeReferencePoints:
                        default:
                            // Reference points are listed as column,row pairs joined by
                            // semicolons, in column-major order; e.g. references at [0,0] and
                            // [2,1] give "0,0;2,1".
                            string refs = "";
                            for (int x = 0; x < N; x++)
                            {
                                for (int y = 0; y < M; y++)
                                {
                                    if (PointsArray[x, y].IsReference)
                                    {
                                        if (refs.Length > 0)
                                        {
                                            refs += ";";
                                        }
                                        refs += x.ToString() + "," + y.ToString();
                                    }
                                }
                            }
                            return refs;
                    }
                }
            }
            set
            {
                _reference = value;
            }
        }

        public ReferencePlane<FlatnessPoint> ReferenceHandler { get { return _referenceHandler; } }

        public ToleranceHandlerFlatness ToleranceHandler { get { return _toleranceHandler; } }

        /// <summary>
        /// Returns the current statistics object for the measurement
        /// </summary>
        public FlatnessStatistics<FlatnessPoint> Statistics
        {
            get { return _statistics; }
        }

        /// <summary>
        /// Returns the number of columns in the section
        /// </summary>
        public int N
        {
            get { return this._points.GetLength(0); }
        }

        /// <summary>
        /// Returns the number of rows in the section
        /// </summary>
        public int M
        {
            get { return this._points.GetLength(1); }
        }

        /// <summary>
        /// Gets or sets the width of the section
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            internal set
            {
                // Each size change recomputes the global tolerance from the smaller of Width and
                // Height, so setting both triggers two updates.
                _width = value;
                UpdateSectionToleranceHandler();
            }
        }

        /// <summary>
        /// Gets or sets the height of the section
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            internal set
            {
                _height = value;
                UpdateSectionToleranceHandler();
            }
        }

        /// <summary>
        /// Gets or sets the horizontal deltas of the section
        /// </summary>
        public List<double> HorizontalDeltas
        {
            get
            {
                // Spacing is read along row 0 only; SetSize gives every row the same X positions.
                // For example, X 0, 100, 250 give [100, 150], and a single column gives an empty
                // list.
                List<double> hd = new List<double>(Math.Max(0, N - 1));
                for(int x = 0; x < N - 1; x++)
                {
                    hd.Add(PointsArray[x + 1, 0].X - PointsArray[x, 0].X);
                }

                return hd;
            }
            set
            {
                _horizontalDeltas = value;
            }
        }

        /// <summary>
        /// Gets or sets the vertical deltas of the section
        /// </summary>
        public List<double> VerticalDeltas
        {
            get
            {
                // Row spacing is read from column 0 in the same way.
                List<double> vd = new List<double>(Math.Max(0, M - 1));
                for (int y = 0; y < M - 1; y++)
                {
                    vd.Add(PointsArray[0, y + 1].Y - PointsArray[0, y].Y);
                }

                return vd;
            }
            set
            {
                _verticalDeltas = value;
            }
        }

        public IList<FlatnessPoint> Points
        {
            get
            {
                // The list is a fresh copy in column-major order ([0,0], [0,1], ...), so editing
                // it does not change the grid.
                List<FlatnessPoint> pts = new List<FlatnessPoint>();

                for (int x = 0; x < this.N; x++)
                {
                    for (int y = 0; y < this.M; y++)
                    {
                        pts.Add(_points[x, y]);
                    }
                }

                return pts;
            }
        }

        public IList<FlatnessPoint> MeasuredPoints
        {
            get
            {
                List<FlatnessPoint> pts = new List<FlatnessPoint>();

                for (int x = 0; x < this.N; x++)
                {
                    for (int y = 0; y < this.M; y++)
                    {
                        if (_points[x, y].IsMeasured)
                        {
                            pts.Add(_points[x, y]);
                        }
                    }
                }

                return pts;
            }

        }

        public bool IsFullyMeasured
        {
            get
            {
                // An empty 0 by 0 grid counts as fully measured.
                foreach (FlatnessPoint p in this._points)
                {
                    if (!p.IsMeasured) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the number of measured points in the section
        /// </summary>
        public int NumMeasuredPoints
        {
            get
            {
                int count = 0;
                foreach (FlatnessPoint p in this.PointsArray)
                {
                    if (p.IsMeasured)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a list of the values of all measured points (including reference plane operations)
        /// </summary>
        public IList<double> MeasuredValues
        {
            get
            {
                List<double> list = new List<double>();
                foreach (FlatnessPoint p in this.PointsArray)
                {
                    if (p.IsMeasured)
                    {
                        // Each value is produced by the reference handler, so it reflects the
                        // current reference plane setting.
                        list.Add(p.Value);
                    }
                }
                return list;
            }
        }
        #endregion // Properties
        public FlatnessSection()
        {
            // The statistics object keeps a reference to this section and reads its measured
            // points on demand.
            _statistics = new FlatnessStatistics<FlatnessPoint>(this);
        }

        public FlatnessSection(int xCount, int yCount, double distanceX, double distanceY)
            : this()
        {
            this.SetSize(xCount, yCount, distanceX, distanceY);
        }

        public FlatnessSection(List<double> horizontalDeltas, List<double> verticalDeltas)
            : this()
        {
            this.SetSize(horizontalDeltas, verticalDeltas);
        }

        internal void UpdateSectionToleranceHandler()
        {
            // The tolerance is computed from the stored size fields, so it reflects whatever Width
            // and Height were set last.
            _toleranceHandler.UpdateTolerances(_width, _height);
        }

        private FlatnessPoint[] ToArray()
        {
            // The array is a snapshot of the points that are measured at call time.
            IList<FlatnessPoint> list = this.MeasuredPoints;

            FlatnessPoint[] array = new FlatnessPoint[list.Count];
            list.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Sets a best-fit reference plane through the measured points of the section.
        /// </summary>
        /// <param name="mode">The best-fit mode</param>
        public void SetBestFit(BestFitMode mode)
        {
            _referenceHandler.SetBestFit(this.ToArray(), mode);
        }

        public void SetBestReference(BestReferenceMode bestReferenceMode)
        {
            _referenceHandler.SetBestReference(this.ToArray(), bestReferenceMode);
        }

        /// <summary>
        /// Re-creates the points array with the given parameters. This operation will delete all previous points and all associated 
        /// measurement values
        /// </summary>
        /// <param name="xCount">The number of points along the x-axis/width</param>
        /// <param name="yCount">The number of points along the y-axis/height</param>
        /// <param name="distanceX">The distance of the x-axis/width</param>
        /// <param name="distanceY">The distance of the y-axis/height</param>
        public void SetSize(int xCount, int yCount, double distanceX, double distanceY)
        {
            // The reference plane is cleared before the grid is rebuilt, because all old points
            // and their readings are discarded.
            _referenceHandler.Clear();
            this.Width = distanceX;
            this.Height = distanceY;

            this._points = new FlatnessPoint[xCount, yCount];
            // The span is divided into xCount - 1 gaps so the last point lands on the far edge;
            // e.g. 5 points over 1000 give X 0, 250, 500, 750, 1000.
            double deltaX = distanceX / (xCount - 1);
            double deltaY = distanceY / (yCount - 1);

            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    this._points[x, y] = new FlatnessPoint(
                         x * deltaX,
                         y * deltaY, _referenceHandler, _toleranceHandler);
                }
            }
        }

        public void SetSize(List<double> horizontalDeltas, List<double> verticalDeltas)
        {
            // Rejects missing or empty delta lists, any zero delta, and grids of more than 500
            // points; e.g. 20 and 24 deltas give 21 × 25 = 525 points and throw.
            if (horizontalDeltas == null || verticalDeltas == null ||
                horizontalDeltas.Count < 1 || verticalDeltas.Count < 1 ||
                ((horizontalDeltas.Count + 1) * (verticalDeltas.Count + 1) > 500) ||
                horizontalDeltas.Contains(0) || verticalDeltas.Contains(0))
            {
                throw new ArgumentOutOfRangeException("horizontalDeltas or verticalDeltas");
            }

            _referenceHandler.Clear();

            // Width and Height are set before the grid exists, so the tolerance is updated from
            // the summed spans.
            this.Width = horizontalDeltas.Sum();
            this.Height = verticalDeltas.Sum();

            int width = horizontalDeltas.Count + 1;
            int height = verticalDeltas.Count + 1;

            _points = new FlatnessPoint[width, height];
            // Positions are running sums of the deltas; e.g. horizontal [100, 200] and vertical
            // [50] give a 3 by 2 grid with X 0, 100, 300 and Y 0, 50.
            double curX = 0.0;
            for (int x = 0; x < width; x++)
            {
                double curY = 0.0;
                for (int y = 0; y < height; y++)
                {
                    _points[x, y] = new FlatnessPoint(curX, curY, _referenceHandler, _toleranceHandler);

                    // The last row has no following delta, so the sum stops there and the index
                    // stays inside the list.
                    if (y < height - 1)
                    {
                        curY += verticalDeltas[y];
                    }
                }

                if (x < width - 1)
                {
                    curX += horizontalDeltas[x];
                }
            }
        }

        public bool SetPoint(int x, int y, FlatnessPoint newPoint)
        {
            // Out-of-range indices leave the grid unchanged and return false. The point is stored
            // as given, without attaching this section's handlers.
            if (x < this.N && x > -1 && y < this.M && y > -1)
            {
                this._points[x, y] = newPoint;
                return true;
            }
            return false;
        }
    }
}
