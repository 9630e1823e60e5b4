/*
 * Holds one flange flatness measurement as a set of circles, each a ring of FlangePoint objects
 * built from a FlangeConfig. Every circle and point shares one ReferencePlane, so a point's Value
 * follows whatever reference is currently set; a tolerance handler is shared the same way. Points
 * raise PointMeasured and PointCleared, which this class uses to keep _measuredPoints in step with
 * the points that have received records. Taper and waviness calculations work on a copy made by
 * the copy constructor, so they can change the reference without touching this instance. YAXLib
 * attributes map the header, points and sections to XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using YAXLibCE;

namespace Measurements.FlangeFlatness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    [YAXSerializeAs("measurements")]
    public class FlangeFlatness : Measurement , Measurements.Flatness.IFlatnessPoints<FlangePoint>
    {
        /// <summary>
        /// Written as the id attribute of the measurement element; if the attribute is missing on
        /// load it is ignored and the default 1 stays.
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeFor("measurement")]
        [YAXSerializeAs("id")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private int id = 1;

        /// <summary>
        /// Every configured point, circle by circle in the order the circles were created; unlike
        /// _measuredPoints it includes points that have no record.
        /// </summary>
        private List<FlangePoint> _points;

        /// <summary>
        /// Serialized view of all points, interleaved by point index: with 3 circles the order is
        /// point 0 of circles 0, 1 and 2, then point 1 of circles 0, 1 and 2, and so on. It is
        /// rebuilt through GetPoint on every read and has no setter.
        /// </summary>
        [YAXSerializableField]
        [YAXOrder(21)]
        [YAXSerializeAs("measurement")]
        private List<FlangePoint> PointsForSaving
        {
            get
            {
                List<FlangePoint> points = new List<FlangePoint>(_points.Count);
                for (int i = 0; i < _config.PointsPerCircle; i++)
                {
                    for (int j = 0; j < _config.CircleCount; j++ )
                    {
                        FlangePoint p = GetPoint(j, i);
                        points.Add(p);
                    }
                }
                return points;
            }
        }

        /// <summary>
        /// Serialized under the header element as flange_data.
        /// </summary>
        [YAXSerializableField]
        [YAXOrder(200)]
        [YAXElementFor("header")]
        [YAXSerializeAs("flange_data")]
        private FlangeConfig _config;

        [YAXSerializableField]
        [YAXElementFor("header/flange_data")]
        [YAXSerializeAs("box_serial")]
        public string BoxSerial
        {
            get { return _boxserial; }
            set { _boxserial = value; }
        }

        /// <summary>
        /// Text form of the current reference for the view element. FlangePoint.ToString gives
        /// index then circle letter, so single-point mode yields e.g. "3A" and three-point mode
        /// "3A,7B,12C". Best fit yields the numeric BestFitMode, a comma and BestFitCircle.
        /// NoReference and any other mode give an empty string.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("view")]
        public string reference
        {
            get
            {
                switch (_referenceHandler.Mode)
                {
                    case Flatness.ReferencePlaneMode.NoReference:
                        break;
                    case Flatness.ReferencePlaneMode.SingleReferencePoint:
                        return _referenceHandler.ReferencePoint1.ToString();
                    case Flatness.ReferencePlaneMode.ThreeReferencePoints:
                        return _referenceHandler.ReferencePoint1.ToString() + "," + _referenceHandler.ReferencePoint2.ToString() + "," + _referenceHandler.ReferencePoint3.ToString();
                    case Flatness.ReferencePlaneMode.BestFit:
                        return ((int)_referenceHandler.BestFitMode).ToString() + "," + BestFitCircle.ToString();
                    default:
                        break;
                }
                return "";
            }
        }

        /// <summary>
        /// The two taper circle indices as "first,second"; with the constructor defaults and 3
        /// circles this is "2,0".
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("view")]
        public string taper
        {
            get
            {
                return FirstTaperCircle.ToString() + "," + SecondTaperCircle.ToString();
            }
        }

        /// <summary>
        /// Circle index used by UpdateReference for best fit; a value equal to CircleCount means
        /// the whole surface instead of one circle.
        /// </summary>
        public int BestFitCircle;

        /// <summary>
        /// Zero-based circle indices; the constructor sets the first to the last configured circle
        /// (CircleCount − 1) and the second to 0.
        /// </summary>
        public int FirstTaperCircle;

        public int SecondTaperCircle;

        /// <summary>
        /// Serialized under sections; a file without this element loads without error.
        /// </summary>
        [YAXSerializableField]
        [YAXOrder(800)]
        [YAXSerializeAs("sections")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        private List<FlangeSection> _sections;

        /// <summary>
        /// Points in the order their PointMeasured events arrived, not in angle order; kept up to
        /// date only by the point event handlers and ReplaceCircles.
        /// </summary>
        private List<FlangePoint> _measuredPoints;
        private List<FlangeCircle> _circles;
        /// <summary>
        /// The same instance is handed to every circle and point, so changing its mode or reference
        /// points changes every point's Value.
        /// </summary>
        private Flatness.ReferencePlane<FlangePoint> _referenceHandler;
        private Flatness.FlatnessStatistics<FlangePoint> _statistics;
        private ToleranceHandlerFlangeFlatness _toleranceHandler;


        private bool _splicingOK = true;

        /// <summary>
        /// Builds an independent copy from a cloned config: the delegated constructor creates fresh
        /// circles and points, then each source record is assigned to the point at the same
        /// position. Assigning Record raises PointMeasured on the fresh, unmeasured point, which
        /// fills this copy's _measuredPoints. Reference points are restored on this copy's own
        /// handler, best fit is recomputed over the copy's measured points, and the source's
        /// gravity curve value is carried over. The MeasurementRecord objects themselves are shared
        /// with the source, not copied.
        /// </summary>
        public FlangeFlatness(FlangeFlatness flatness):this((FlangeConfig)flatness._config.Clone())
        {
            this.FirstTaperCircle = flatness.FirstTaperCircle;
            this.SecondTaperCircle = flatness.SecondTaperCircle;
            this.BestFitCircle = flatness.BestFitCircle;

            for (int i = 0; i < flatness._circles.Count; i++) 
            {
                foreach (FlangePoint p in flatness._circles[i].MeasuredPoints)
                {
                    // Index is 1-based, so the record of point 5 goes into Points[4].
                    this._circles[i].Points[p.Index - 1].Record = p.Record;
                }
            }
            // Looked up by circle and zero-based index on this copy, so IsReference = true
            // registers the point with this copy's handler rather than the source's.
            if (flatness.ReferenceHandler.ReferencePoint1 != null)
            {
                GetPoint(flatness.ReferenceHandler.ReferencePoint1.Circle, flatness.ReferenceHandler.ReferencePoint1.Index - 1).IsReference = true;
            }
            if (flatness.ReferenceHandler.ReferencePoint2 != null)
            {
                GetPoint(flatness.ReferenceHandler.ReferencePoint2.Circle, flatness.ReferenceHandler.ReferencePoint2.Index - 1).IsReference = true;
            }
            if (flatness.ReferenceHandler.ReferencePoint3 != null)
            {
                GetPoint(flatness.ReferenceHandler.ReferencePoint3.Circle, flatness.ReferenceHandler.ReferencePoint3.Index - 1).IsReference = true;
            }
            if (flatness.ReferenceHandler.Mode == Flatness.ReferencePlaneMode.BestFit)
            {
                this.SetBestFit(flatness.ReferenceHandler.BestFitMode);
            }
            this.ReferenceHandler._curve = flatness.ReferenceHandler._curve;
            return;
        }

        public FlangeFlatness(FlangeConfig config)
        {
            // A config without circles is rejected before any state is built.
            if (config.CircleCount < 1) throw new Exception("No circles configured");
            FirstTaperCircle = config.CircleCount - 1;
            SecondTaperCircle = 0;
            
            _config = config;
            // Created before the circles because each circle and its points receive this handler.
            _referenceHandler = new Flatness.ReferencePlane<FlangePoint>();
            
            _circles = new List<FlangeCircle>(config.CircleCount);
            _points = new List<FlangePoint>(config.PointsPerCircle*config.CircleCount);
            _measuredPoints = new List<FlangePoint>(config.PointsPerCircle * config.CircleCount);

            _toleranceHandler = new ToleranceHandlerFlangeFlatness(config.ToleranceDefinition);

            // One FlangeCircle per config.Circles entry, with its id and diameter; list position
            // follows the entries' enumeration order, and GetPoint, UpdateDiameters and
            // PointsForSaving all index circles by that position.
            foreach (KeyValuePair<string, double> kvp in config.Circles)
            {
                FlangeCircle circle = new FlangeCircle(kvp.Key, kvp.Value, _referenceHandler, config, _toleranceHandler);
                _circles.Add(circle);

                foreach (FlangePoint p in circle.Points)
                {
                    _points.Add(p);
                    // These subscriptions are what keep _measuredPoints in step as records are set
                    // on or cleared from points.
                    p.PointMeasured += new EventHandler(OnPointMeasured);
                    p.PointCleared += new EventHandler(OnPointCleared);
                }
            }

            // Use the raw points to get good accuracy
            _statistics = new Flatness.FlatnessStatistics<FlangePoint>(this);
        }

        private void OnPointCleared(object sender, EventArgs e)
        {
            FlangePoint point = (FlangePoint)sender;
            // List.Remove leaves the list unchanged when the point is not in it, so clearing a
            // point that was never measured has no effect here.
            _measuredPoints.Remove(point);
        }

        private void OnPointMeasured(object sender, EventArgs e)
        {
            FlangePoint point = (FlangePoint)sender;
            // No duplicate check here; FlangePoint raises this event only when the point goes from
            // unmeasured to having a record.
            _measuredPoints.Add(point); 
        }

        /// <summary>
        /// Copies the measured points into a new array that is handed to the reference handler for
        /// fitting.
        /// </summary>
        private FlangePoint[] PointsToArray(Flatness.IFlatnessPoints<FlangePoint> points) 
        {
            FlangePoint[] array = new FlangePoint[points.MeasuredPoints.Count];
            points.MeasuredPoints.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// Swaps in circles built elsewhere and rebuilds _points and _measuredPoints from them,
        /// subscribing to each new point's events. The config and reference handler are left as
        /// they are, so GetPoint and PointsForSaving still use the config's circle and point counts
        /// against the new list.
        /// </summary>
        public void ReplaceCircles(List<FlangeCircle> circles)
        {
            _points.Clear();
            _measuredPoints.Clear();
            _circles = circles;
            
            foreach (FlangeCircle c in _circles)
            {
                foreach (FlangePoint p in c.Points)
                {
                    p.PointMeasured += new EventHandler(OnPointMeasured);
                    p.PointCleared += new EventHandler(OnPointCleared);
                    _points.Add(p);
                }
                foreach (FlangePoint p in c.MeasuredPoints)
                {
                    _measuredPoints.Add(p);
                }
            }
        }

        /// <summary>
        /// Linear search by circle id; throws when no circle has that id.
        /// </summary>
        public FlangeCircle GetCircle(String id)
        {
            foreach (FlangeCircle c in _circles)
            {
                if (c.Id == id) return c;
            }
            throw new Exception("Missing id");
        }

        /// <summary>
        /// Both indices are zero-based: GetPoint(1, 4) is the fifth point of the second circle.
        /// </summary>
        public FlangePoint GetPoint(int circle, int point)
        {
            return CirclesRaw[circle].PointsRaw[point];
        }

        /// <summary>
        /// Applies new diameters keyed by circle id and returns true if any value actually differs
        /// from the old one. The circle object is found by letter offset, so key "C" updates
        /// CirclesRaw[2]; this relies on circles being stored in letter order starting at "A".
        /// Afterwards every point's position is recomputed from its circle's diameter and
        /// configured angle, whether or not anything changed.
        /// </summary>
        public bool UpdateDiameters(Dictionary<String,double> dictionary)
        {
            bool changed = false;
            foreach (String key in dictionary.Keys)
            {
                double oldDia = _config.Circles[key];
                double newDia = dictionary[key];
                _config.Circles[key] = newDia;
                CirclesRaw[key[0]-'A'].Diameter = newDia;
                if (oldDia != newDia) changed = true;
            }
            double[] angles = _config.Angles;
            foreach (FlangePoint p in Points)
            {
                // Angles are in degrees: diameter 4000 and angle 90 give radius 2000 and position
                // (about 0, 2000). p.id is the circle letter and p.Index − 1 the slot in Angles.
                double radie = _config.Circles[p.id] / 2;
                double angle = angles[p.Index-1];
                Measurements.Utilities.Calculations.PointD position = new Utilities.Calculations.PointD(radie * Math.Cos(angle * Math.PI / 180), radie * Math.Sin(angle * Math.PI / 180));
                p.SetPosition(position);
            }
            return changed;
        }

        /// <summary>
        /// Recomputes the reference from the current points in the current mode, e.g. after more
        /// records arrive. Single and three-point modes re-apply the stored reference points. For
        /// best fit, BestFitCircle equal to CircleCount fits the whole surface; any other value
        /// fits only that circle's measured points.
        /// </summary>
        public void UpdateReference()
        {
            switch (ReferenceHandler.Mode)
            {
                case Flatness.ReferencePlaneMode.NoReference:
                    break;
                case Flatness.ReferencePlaneMode.SingleReferencePoint:
                    ReferenceHandler.SetSingleReferencePoint(ReferenceHandler.ReferencePoint1);
                    break;
                case Flatness.ReferencePlaneMode.ThreeReferencePoints:
                    ReferenceHandler.SetThreeReferencePoints(ReferenceHandler.ReferencePoint1, ReferenceHandler.ReferencePoint2, ReferenceHandler.ReferencePoint3);
                    break;
                case Flatness.ReferencePlaneMode.BestFit:
                    if (BestFitCircle == CircleCount)
                    {
                        SetBestFit(ReferenceHandler.BestFitMode);
                    }
                    else
                    {
                        IList<FlangePoint> circlePoints = CirclesRaw[BestFitCircle].MeasuredPoints;
                        ReferenceHandler.SetBestFit(circlePoints.ToArray(), ReferenceHandler.BestFitMode);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the serial numbers of all detectors which delivered measurements.
        /// </summary>
        public override List<String> DetectorSerial
        {
            get 
            {
                // Distinct serials in the order they first appear among the measured points.
                List<String> serials = new List<string>();
                foreach (FlangePoint p in MeasuredPoints)
                {
                    if (!serials.Contains(p.Record.DetectorSerialNumber))
                        serials.Add(p.Record.DetectorSerialNumber);
                }
                return serials;
            }
        }

        /// <summary>
        /// A collection of the circles.
        /// </summary>
        public ReadOnlyCollection<FlangeCircle> Circles
        {
            get { return _circles.AsReadOnly(); }
        }

        /// <summary>
        /// A list of the circles.
        /// </summary>
        public IList<FlangeCircle> CirclesRaw
        {
            // Unlike Circles, this is the live list, so changes made through it change this
            // measurement.
            get { return _circles; }
        }

        /// <summary>
        /// Returns a read only collection of all points in the flatness object.
        /// Points not belonging to any circle are not included.
        /// The points are ordered by the angle in the circle
        /// The points have been initialized even if no measurements were performed on them.
        /// </summary>
        public IList<FlangePoint> Points
        {
            get { return _points.AsReadOnly(); }
        }

        /// <summary>
        /// Returnes the measured points in the measurment
        /// </summary>
        public IList<FlangePoint> MeasuredPoints
        {
            get { return _measuredPoints.AsReadOnly(); }
        }

        /// <summary>
        /// Returns a list of the measured values of all measured points in the measurment
        /// </summary>
        public IList<double> MeasuredValues
        {
            get 
            {
                // Referenced values from the shared handler, in the order points were measured.
                List<double> values = new List<double>();
                foreach (FlangePoint p in _measuredPoints)
                {
                    values.Add(p.Value);
                }
                return values.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a copy of the current config. All subsequently done changes in the config will not 
        /// affect either the measurement object or the original config object.
        /// </summary>
        public FlangeConfig Config
        {
            get 
            {
                return (FlangeConfig)_config.Clone();
            }
        }

        /// <summary>
        /// Number of circles configured.
        /// </summary>
        public int CircleCount
        {
            get { return _config.CircleCount; }
        }

        /// <summary>
        /// Number of points configured on each circle.
        /// </summary>
        public int PointsPerCircle
        {
            get { return _config.PointsPerCircle; }
        }

        /// <summary>
        /// Returns or sets the tolerance definition of the config.
        /// A new definition is also passed on to the tolerance handler.
        /// </summary>
        public FlangeFlatnessToleranceDefinition ToleranceDefinition
        {
            get
            {
                return _config.ToleranceDefinition;
            }
            set
            {
                _config.ToleranceDefinition = value;
                this._toleranceHandler.ToleranceDefinition = value;
            }
        }

        /// <summary>
        /// A reference to the handler of the reference plane.
        /// </summary>
        public Flatness.ReferencePlane<FlangePoint> ReferenceHandler 
        {
            get { return _referenceHandler; }
        }
        
        /// <summary>
        /// Returns a reference to the statistics object. The calculations in the statistics object
        /// are performed on the raw points of the measurment to achieve high accuracy.
        /// </summary>
        public Flatness.FlatnessStatistics<FlangePoint> Statistics
        {
            get { return _statistics; }
        }

        /// <summary>
        /// Returns or sets the array containing all section objects.
        /// </summary>
        public List<FlangeSection> Sections
        {
            get { return _sections; }
            set { _sections = value; }
        }

        public bool SplicingOK
        {
            get { return _splicingOK; }
            set { _splicingOK = value; }
        }

        /// <summary>
        /// Default taper: circle1 minus circle2 against an AverageCentered best fit over the whole
        /// surface of a copy.
        /// </summary>
        public double[] CreateTaperTable(FlangeCircle circle1, FlangeCircle circle2)
        {
            return CreateTaperTable(circle1, circle2, Flatness.ReferencePlaneMode.BestFit, false);
        }

        /// <summary>
        /// Returns an array of double[config.pointsPerCircle] containing the difference between circle 
        /// 1 and 2 offseted by the specified reference plane mode.
        /// </summary>
        /// <param name="circle1">Radial circle1 data</param>
        /// <param name="circle2">Radial circle2 to be subtracted</param>
        /// <param name="mode">the mode of the reference plane (not used if userSelected == true).</param>
        /// <param name="userSelected">If true, the reference plane as it is currently defined is used, otherwise if reference plane mode = 
        /// ReferencePlaneMode.BestFit the best fit plane over the whole surface is used, otherwise if mode is ReferencePlaneMode.NoReference
        /// no reference plane is used, otherwise if mode is ReferencePlaneMode.SingleReferencePoint or ReferencePlaneMode.ThreeReferencePoints
        /// the global best reference is used.</param>
        public double[] CreateTaperTable(FlangeCircle circle1, FlangeCircle circle2, Flatness.ReferencePlaneMode mode, bool userSelected)
        {
            // Works on a copy so the chosen reference never alters this measurement. Each entry is
            // circle1's value minus circle2's at the same point index, e.g. 0.30 − 0.10 = 0.20;
            // where either point is neither measured nor interpolated the entry is NaN. With
            // userSelected true the copy keeps the reference that the copy constructor rebuilt
            // from this instance.
            FlangeFlatness clone = new FlangeFlatness(this);
            if (!userSelected)
            {
                clone = new FlangeFlatness(this);
                if (mode == Flatness.ReferencePlaneMode.BestFit)
                {
                    clone.SetBestFit(Flatness.BestFitMode.AverageCentered);
                }
                else if (mode == Flatness.ReferencePlaneMode.NoReference)
                {
                    clone.ReferenceHandler.Clear();
                }
                else if (mode == Flatness.ReferencePlaneMode.SingleReferencePoint || mode == Flatness.ReferencePlaneMode.ThreeReferencePoints)
                {
                    clone.SetBestReference(Flatness.BestReferenceMode.Global);
                }
            }
            FlangeCircle cloneCircle1 = clone.GetCircle(circle1.Id);
            FlangeCircle cloneCircle2 = clone.GetCircle(circle2.Id);
            double[] table = new double[clone.Config.PointsPerCircle];
            for (int i = 0; i < clone.Config.PointsPerCircle; i++)
            {
                if ((cloneCircle1.Points[i].IsMeasured || cloneCircle1.Points[i].IsInterpolated) &&
                    (cloneCircle2.Points[i].IsMeasured || cloneCircle2.Points[i].IsInterpolated))
                {
                    table[i] = cloneCircle1.Points[i].Value - cloneCircle2.Points[i].Value;
                }
                else
                {
                    table[i] = double.NaN;
                }
            }
            return table;
        }

        public void SetBestFit(Flatness.BestFitMode mode)
        {
            // Fits over every point measured so far, across all circles.
            _referenceHandler.SetBestFit(PointsToArray(this), mode);
        }

        /// <summary>
        /// Calculates and sets the gravity curve over the whole area of the measurement
        /// The current reference handling is overwriten.
        /// </summary>
        public void SetGravityCompensation()
        {
            // The first circle is the guideline: a copy of it is best-fitted (AverageCentered) and
            // its gravity curve computed, leaving the real first circle's reference untouched.
            // That one curve is then applied to every circle and stored on the shared handler.
            FlangeCircle guideline = new FlangeCircle(this._circles[0]);
            guideline.SetBestFit(Flatness.BestFitMode.AverageCentered);
            guideline.SetGravityCompensation();

            foreach (FlangeCircle c in this._circles)
            {
                c.SetGravityCompensation(guideline.Curve);
            }
            this._referenceHandler._curve = guideline.Curve;
        }

        /// <summary>
        /// Removes any gravity curve which might exist
        /// </summary>
        public void ResetGravityCompensation()
        {
            foreach (FlangeCircle c in this._circles)
            {
                c.SetGravityCompensation((Flatness.GravityCurve<FlangePoint>)null);
            }
            this._referenceHandler._curve = null;
            return;
        }
        
        /// <summary>
        /// Lets the handler choose reference points from all measured points; the parameterless
        /// overload below uses Global mode.
        /// </summary>
        public void SetBestReference(Flatness.BestReferenceMode bestReferenceMode)
        {
            _referenceHandler.SetBestReference(PointsToArray(this), bestReferenceMode);
        }

        public void SetBestReference()
        {
            _referenceHandler.SetBestReference(PointsToArray(this), Flatness.BestReferenceMode.Global);
        }

        /// <summary>
        /// Calculates the peak to peak waviness over the given angle. Returns one value per point
        /// of a circle, the maximum over all circles.
        /// </summary>
        public double[] CalculateAngleWaviness(double wavinessAngle)
        {
            // Computed on a copy re-fitted with AverageCentered best fit, so this measurement's
            // reference is unchanged. Each circle's measured values give one waviness array, and
            // each row keeps the largest value across circles: 0.04 on the first circle and 0.07
            // on the second give 0.07. The row count comes from the first circle's point count.
            Measurements.FlangeFlatness.FlangeFlatness clone = new FlangeFlatness(this);
            clone.SetBestFit(Flatness.BestFitMode.AverageCentered);
            double[] result = Utilities.Calculations.Statistics.WavinessPeakToPeak(clone.Circles[0].MeasuredValues, wavinessAngle);
            for (int circle = 1; circle < _circles.Count; circle++)
            {
                double[] wavinessCircle = Utilities.Calculations.Statistics.WavinessPeakToPeak(clone.Circles[circle].MeasuredValues, wavinessAngle);
                for (int row = 0; row < clone.Circles[0].Points.Count; row++)
                {
                    result[row] = Math.Max(wavinessCircle[row], result[row]);
                }
            }
            return result;
        }

        public double[] CalculateMaxWaviness(double wavinessAngle)
        {
            // Same per-row maximum over circles as CalculateAngleWaviness, but each circle is
            // evaluated with WavinessMeltelio.
            Measurements.FlangeFlatness.FlangeFlatness clone = new FlangeFlatness(this);
            clone.SetBestFit(Flatness.BestFitMode.AverageCentered);
            double[] result = Utilities.Calculations.Statistics.WavinessMeltelio(clone.Circles[0].MeasuredValues, wavinessAngle);
            for (int circle = 1; circle < _circles.Count; circle++)
            {
                double[] wavinessCircle = Utilities.Calculations.Statistics.WavinessMeltelio(clone.Circles[circle].MeasuredValues, wavinessAngle);
                for (int row = 0; row < clone.Circles[0].Points.Count; row++)
                {
                    result[row] = Math.Max(wavinessCircle[row], result[row]);
                }
            }
            return result;
        }

        public double[] LongWaviness
        {
            // Recalculated on every read, including copying the whole measurement; 90 is passed as
            // the waviness angle.
            get { return CalculateMaxWaviness(90); }
        }

        public double[] ShortWaviness
        {
            // Same as LongWaviness with 10 as the angle.
            get { return CalculateMaxWaviness(10); }
        }

        public double[] CalculateWaviness(int length)
        {
            // Same per-row maximum over circles, passing an integer length to WavinessMeltelio
            // instead of an angle.
            Measurements.FlangeFlatness.FlangeFlatness clone = new FlangeFlatness(this);
            clone.SetBestFit(Flatness.BestFitMode.AverageCentered);
            double[] result = Utilities.Calculations.Statistics.WavinessMeltelio(clone.Circles[0].MeasuredValues, length);
            for (int circle = 1; circle < _circles.Count; circle++)
            {
                double[] wavinessCircle = Utilities.Calculations.Statistics.WavinessMeltelio(clone.Circles[circle].MeasuredValues, length);
                for (int row = 0; row < clone.Circles[0].Points.Count; row++)
                {
                    result[row] = Math.Max(wavinessCircle[row], result[row]);
                }
            }
            return result;
        }

        /// <summary>
        /// Interpolates missing values in the table.
        /// </summary>
        public void InterpolateMissingValues()
        {
            foreach (FlangeCircle circle in _circles)
            {
                circle.InterpolateUnmeasuredPoints();
            }
        }

        /// <summary>
        /// Checks that it would be possible to interpolate the edge of the flange
        /// to finish the measurement. Used by the measurement engine.
        /// </summary>
        public bool FlangeContainsEnoughPoints()
        {
            // True only if every circle passes; once one fails, && stops calling
            // CircleContainsEnoughPoints on the remaining circles. With no circles the result
            // stays true.
            bool result = true;
            foreach (FlangeCircle circle in _circles)
            {
                result = result && circle.CircleContainsEnoughPoints();
            }
            return result;
        }

    }
}
