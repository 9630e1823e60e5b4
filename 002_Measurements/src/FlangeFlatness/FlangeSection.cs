/*
 * Builds one angular section of a flange flatness measurement. The constructor derives the
 * section's angle range from the shared FlangeConfig, appends overlap angles that reach into the
 * next section, and creates one FlangePoint per angle and circle. Points report measuring and
 * clearing through events, which keep the measured list current and re-evaluate which points on
 * that circle may be measured. Every section is handed a ReferencePlane, and CalcOverlapDiffs
 * compares the overlap points that two neighbouring sections both measure. The result can be
 * turned into DiffPlane and merged into the reference plane with AdjustPlane.
 */
using System;
using System.Collections.Generic;
using Measurements.Utilities.Calculations;
using YAXLibCE;
using Measurements.Flatness;      

namespace Measurements.FlangeFlatness
{
    [YAXSerializeAs("section")]
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class FlangeSection : IFlatnessPoints<FlangePoint>
    {
        [YAXSerializeAs("section_measurement")]
        [YAXSerializableField]
        [YAXOrder(21)]
        private List<FlangePoint> _points;   // list of all measured or imported flatness points
        /// <summary>
        /// SetSectionStartEndAngles offsets by (number - 1) section widths, so section 1 starts
        /// exactly at the configured StartAngle.
        /// </summary>
        private int _sectionNumber;                 // the sectionNumber for this section
        private double _sectionTotalAngle;       // the total angle it must cover
        private double _sectionStartAngle;       // the start angle for this section
        private double _sectionEndAngle;         // the end angle of this section
        private double _sectionCenterAngle;      // the angle at the center of this section (this is where the clock is displayed!!)
        /// <summary>
        /// FlangePoint.Index values in this section run upward from this value, one per angle,
        /// overlap angles included.
        /// </summary>
        private int _sectionStartPointIndex;     // the startPoint index of the section
        private int _sectionEndPointIndex;       // the end point index of the section
        /// <summary>
        /// Index into the configuration's Angles array, not into _sectionAngles.
        /// </summary>
        private int _pointIndex6oClock;          // the index of the point at 6 o clock
        private List<double> _sectionAngles;     // the angles that belong to the measurement points of this section  
        /// <summary>
        /// Counts the section's own angles plus the OverlapNumber appended overlap angles.
        /// </summary>
        private int _pointsPerCircleThisSection; // the nr of points this section contains 

        private ReferencePlane<FlangePoint> _referenceHandler;
        private ToleranceHandlerFlangeFlatness _tolHandler;        

        private FlangeConfig _sectionConfig;

        /// <summary>
        /// Both arrays are indexed [circle, overlap column] and are sized CircleCount by
        /// OverlapNumber.
        /// </summary>
        public FlangePoint[,] _overlapPointsNext;
        public FlangePoint[,] _overlapPointsPrevious;

        public List<FlangePoint> _mustMeasurePoints;
        private List<FlangePoint> _measuredPoints;

        /// <summary>
        /// Number of configured angles that lie before this section's start in the measuring
        /// direction.
        /// </summary>
        private int _pointCounterPreviousSections;
        
        private Plane _diffPlane = new Plane();
        
        /// <summary>
        /// The call order matters: start and end angles need _sectionTotalAngle, the angle scan
        /// needs start and end, the overlap step sets _pointsPerCircleThisSection, and point
        /// creation and status updates need that count.
        /// </summary>
        public FlangeSection(int sectionIndex, ReferencePlane<FlangePoint> referenceHandler, FlangeConfig sectConfig, int pointStartIndex)
        {
            this._sectionNumber = sectionIndex;
            this._sectionStartPointIndex = pointStartIndex;
            this._referenceHandler = referenceHandler;
            // The handler passed in may be shared, and each new section puts it back into
            // ArbitraryPlane mode.
            _referenceHandler.SetArbitraryPlaneMode();
            this._sectionConfig = sectConfig;
            this._tolHandler = new ToleranceHandlerFlangeFlatness(_sectionConfig.ToleranceDefinition);

            // For example, 4 sections give 90 degrees each.
            this._sectionTotalAngle = 360.0 / sectConfig.NumberOfSections;
            this._sectionAngles = new List<double>(sectConfig.PointsPerCircle);
            this._mustMeasurePoints = new List<FlangePoint>();

            this._overlapPointsNext = new FlangePoint[sectConfig.CircleCount, sectConfig.OverlapNumber];
            this._overlapPointsPrevious = new FlangePoint[sectConfig.CircleCount, sectConfig.OverlapNumber];

            SetSectionStartEndAngles();
            
            double lastAngle = CalculateSectionAngles();
            double splitAngle = sectConfig.SplitAngle;

            CalculateOverlapAngles(lastAngle, splitAngle);

            // Example: 9 inside angles plus 2 overlap angles give 11 per circle, (11 - 2) / 2 = 4,
            // so with 9 angles in earlier sections the index is 13.
            int pointIndex12h00 = (this._pointsPerCircleThisSection - 2) / 2;
            this._pointIndex6oClock = this._pointCounterPreviousSections + pointIndex12h00;
            _sectionCenterAngle = sectConfig.Angles[_pointIndex6oClock];

            CreatePointLists();
            UpdateAllPointStatuses();
        
        }

        private void CheckOverlapWithPreviousSection(FlangePoint p, int angleIndex, int counter)
        {

            // The first OverlapNumber angles of each circle must be measured and become column
            // angleIndex of _overlapPointsPrevious.
            if (angleIndex < this._sectionConfig.OverlapNumber)
            {
                p.IsOverlapPointForPreviousSection = true;
                p.MustBeMeasured = true;
                this._mustMeasurePoints.Add(p);
                this._overlapPointsPrevious[p.Circle, angleIndex] = p;
            }
        }

        private void CheckOverlapWithNextSection(FlangePoint p, int angleIndex, int counter)
        {


            // The last OverlapNumber angles are required; with 11 angles per circle and overlap 2,
            // indices 9 and 10 map to columns 0 and 1. In a section with few angles a point can
            // satisfy both overlap checks and is then added to _mustMeasurePoints twice.
            if (angleIndex >= _pointsPerCircleThisSection-this._sectionConfig.OverlapNumber)
            {
                p.IsOverlapPointForNextSection = true;
                p.MustBeMeasured = true;
                this._mustMeasurePoints.Add(p);
                this._overlapPointsNext[p.Circle, angleIndex - _pointsPerCircleThisSection + this._sectionConfig.OverlapNumber] = p;
            }
        }

        private void SetSectionStartEndAngles()
        {
            if (this._sectionConfig.MeasureClockWise)
            {
                // Clockwise example with StartAngle 0 and 90-degree sections: section 2 covers 90
                // up to 180.
                this._sectionStartAngle = _sectionConfig.StartAngle + (this._sectionNumber - 1) * _sectionTotalAngle;
                this._sectionEndAngle = _sectionStartAngle + this._sectionTotalAngle;
            }
            else
            {
                // Counter-clockwise sections step downward, so the end angle is smaller than the
                // start angle.
                this._sectionStartAngle = _sectionConfig.StartAngle - (this._sectionNumber - 1) * _sectionTotalAngle;
                this._sectionEndAngle = _sectionStartAngle - this._sectionTotalAngle;
            }
            
            return;
        }

        private double CalculateSectionAngles()
        {

            double lastAngle = 0;


            for (int i = 0; i < this._sectionConfig.Angles.Length; i++)
            {

                double angle = this._sectionConfig.Angles[i];

                bool isInside;
                // create different inside checks depending on direction
                if (this._sectionConfig.MeasureClockWise)
                {
                    // The start is inclusive and the end exclusive, so an angle on a boundary
                    // belongs to the later section only.
                    isInside = angle >= _sectionStartAngle && angle < _sectionEndAngle;

                    // Angles before the start are counted so the constructor can locate this
                    // section's points in the configuration's Angles array.
                    if (angle < _sectionStartAngle)
                        _pointCounterPreviousSections++;
                }
                else
                {
                    // Mirror of the clockwise test for decreasing angles.
                    isInside = angle <= _sectionStartAngle && angle > _sectionEndAngle;

                    if (angle > _sectionStartAngle)
                        _pointCounterPreviousSections++;
                }

                if (isInside)
                {
                    this._sectionAngles.Add(angle);
                    lastAngle = angle;
                }
            }

            // Index of the last inside angle; the appended overlap angles lie beyond it.
            this._sectionEndPointIndex = _sectionAngles.Count + _sectionStartPointIndex -1;

            // If no configured angle falls inside the range, this stays 0 and the overlap angles
            // are built from 0.
            return lastAngle;
        }

        private void CalculateOverlapAngles(double lastAngle, double splitAngle)
        {
            // must add additional points outside/ahead defined section if overlap active
            double sign = (this._sectionConfig.MeasureClockWise ? 1.0 : -1.0);
            // Example: last inside angle 170, split 10, overlap 2 append 180 and 190; no wrapping
            // at 360 is applied.
            for (int anglesAddedCount = 1; anglesAddedCount <= this._sectionConfig.OverlapNumber; anglesAddedCount++)
            {
                this._sectionAngles.Add(lastAngle + sign * anglesAddedCount * splitAngle);
            }

            this._pointsPerCircleThisSection = this._sectionAngles.Count;
        }

        private void CreatePointLists()
        {
            _points = new List<FlangePoint>(_pointsPerCircleThisSection * _sectionConfig.CircleCount);
            _measuredPoints = new List<FlangePoint>(_pointsPerCircleThisSection * _sectionConfig.CircleCount);

            for (int angleIndex = 0; angleIndex < _pointsPerCircleThisSection; angleIndex++)
            {
                double angle = _sectionAngles[angleIndex];
                int counter = 0;
                foreach (double radius in _sectionConfig.Circles.Values)
                {
                    // Circle values are halved, so they act as diameters, and a value of 0 is
                    // replaced by 1 and becomes radius 0.5.
                    double circleRadius = (radius == 0 ? 1 : radius) / 2.0;
                    // Angles are in degrees and are converted to radians for the X/Y position.
                    PointD position = new PointD(circleRadius * Math.Cos(angle * Math.PI / 180.0), circleRadius * Math.Sin(angle * Math.PI / 180.0));

                    // The first argument is the circle counter, which the overlap checks read back
                    // as p.Circle when indexing the overlap arrays.
                    FlangePoint p = new FlangePoint(counter, angleIndex + _sectionStartPointIndex, angle, position, _referenceHandler);
                    p.ToleranceHandler = this._tolHandler;

                    // These subscriptions are what keep _measuredPoints and the measuring
                    // permissions current.
                    p.PointMeasured += OnPointMeasured;
                    p.PointCleared += OnPointCleared;

                    _points.Add(p);

                    CheckOverlapWithPreviousSection(p, angleIndex, counter);
                    CheckOverlapWithNextSection(p, angleIndex, counter);

                    counter++;
                }

            }
        }

        private void OnPointCleared(object sender, EventArgs e)
        {
            FlangePoint p = (FlangePoint)sender;
            // Only the point's circle is re-evaluated, because PointAllowedToMeasure looks only
            // along one circle.
            _measuredPoints.Remove(p);
            UpdateAllPointStatuses(p);
        }

        private void OnPointMeasured(object sender, EventArgs e)
        {
            FlangePoint p = (FlangePoint)sender;
            // List.Add does not check for duplicates, so a repeated PointMeasured event lists the
            // point again.
            _measuredPoints.Add(p);
            UpdateAllPointStatuses(p);
        }

        /// <summary>
        /// retrieves a specific point in this section
        /// </summary>
        /// <param name="circleIndex">circle of the point to retrieve</param>
        /// <param name="pointIndex">point index (as it is created in the section (note angles might not fit, depending where they were split, and there is an angle overlap</param>
        /// <returns>the FlangePoint queried for</returns>
        public FlangePoint GetPoint(int circleIndex, int pointIndex)
        {

            // Example: CircleCount 3, section start index 20, pointIndex 22, circle 1 give 3 * 2 +
            // 1 = 7.
            int flatArrayIndex = this._sectionConfig.CircleCount * (pointIndex - this._sectionStartPointIndex) + circleIndex;

            // Only the upper bound is checked; a pointIndex below the section start gives a
            // negative index and List throws its own exception.
            if (flatArrayIndex >= this._points.Count)
            {
                throw new Exception ("Index must not exceed the number of points.");
            }

            return this._points[flatArrayIndex];
        }

        public void ResetRefPlane()
        {
            if (_referenceHandler != null)
            {
                // Clear sets NoReference, so arbitrary-plane mode is restored right after it.
                this._referenceHandler.Clear();
                this._referenceHandler.SetArbitraryPlaneMode();
            }
        }

        #region Properties

        public int SectionNumber
        {
            get { return _sectionNumber; }
        }

        public IList<FlangePoint> Points
        {
            get { return _points.AsReadOnly(); }
        }

        public IList<FlangePoint> PointsRaw
        {
            // Unlike Points, this returns the live list itself, so callers can change the
            // section's points.
            get { return _points; }
        }

        public IList<FlangePoint> MeasuredPoints
        {
            get
            {
                return _measuredPoints.AsReadOnly();
            }

        }

        public IList<double> MeasuredValues
        {
            get
            {
                // Builds a new list on every read, so the values are a snapshot of the measured
                // points at that moment.
                List<double> values = new List<double>();
                foreach (FlangePoint p in _measuredPoints)
                    values.Add(p.Value);
                return values.AsReadOnly();
            }
        }

        private FlangePoint[] PointsToArray(IFlatnessPoints<FlangePoint> points)
        {
            FlangePoint[] array = new FlangePoint[points.MeasuredPoints.Count];
            points.MeasuredPoints.CopyTo(array, 0);
            return array;
        }

        public int PointCountPerCircleThisSection
        {
            get { return _pointsPerCircleThisSection; }
        }

        /// <summary>
        /// Index of point localized at 12o clock in this section
        /// </summary>
        public int PointIndex6oClock
        {
            get { return _pointIndex6oClock; }
        }
        /// <summary>
        /// start index of this section in the overall point array
        /// </summary>
        public int SectionStartPointIndex
        {
            get { return _sectionStartPointIndex; }
        }

        /// <summary>
        /// end index of this section in the overall point array
        /// </summary>
        public int SectionEndPointIndex
        {
            get { return _sectionEndPointIndex; }

        }
        public double SectionCenterAngle
        {
            get { return _sectionCenterAngle; }
        }
        public Plane DiffPlane
        {
            get
            {
                return _diffPlane;
            }
            set
            {
                _diffPlane = value;
            }
        }

        public  double[] ReferencePlaneCoefficients
        {
            get
            {
                return _referenceHandler.ReferencePlaneCoefficients;
            }
            set
            {
                _referenceHandler.ReferencePlaneCoefficients=value;
            }
        }

        #endregion Properties

        public void AdjustPlane()
        {
            // C is negated on _diffPlane itself before the plane is merged, so a second call flips
            // C back before adding it again.
            this._diffPlane.setPlaneCoefficients(this._diffPlane.A, this._diffPlane.B, this._diffPlane.C*(-1), this._diffPlane.D);
            this._referenceHandler.addDifferencePlane(this._diffPlane);
        }

        //collect the differences vs the previous section
        //those values are then used to calculate the difference plane in between
        //differences are calculates in direction of the data, a bit awkward...
        public double[,] CalcOverlapDiffs(FlangeSection previousSection)
        {
            double[,] diffs = new double[this._sectionConfig.CircleCount, this._sectionConfig.OverlapNumber];

            for (int countCircles = 0; countCircles < this._sectionConfig.CircleCount; countCircles++)
			{
                for (int countAngle = 0; countAngle < this._sectionConfig.OverlapNumber; countAngle++)
			    {
                    diffs[countCircles, countAngle] = this._overlapPointsPrevious[countCircles, countAngle].Value - 
                                                      previousSection._overlapPointsNext[countCircles, countAngle].Value;
			    }
            }

            return diffs;
        }

        public bool SectionComplete()
        {
            // Complete only when every overlap point is measured and no point on any circle is
            // blocked by a gap of more than 60 degrees.
            return (AllNecessaryPointsMeasured() && AllCirclesContainEnoughPoints());
        }

        private bool AllNecessaryPointsMeasured()
        {
            bool allMeasured = true;
            foreach (FlangePoint p in this._mustMeasurePoints)
            {
                allMeasured = allMeasured && p.IsMeasured;
            }

            return allMeasured;
        }

        private bool AllCirclesContainEnoughPoints()
        {
            bool minimumReached = true;

            foreach (FlangePoint p in this._points)
            {
                // A single blocked point anywhere makes the section incomplete.
                minimumReached = minimumReached && p.IsAllowedToMeasure;
            }

            return minimumReached;
        }

        // only update those points on the same circle as the one that triggered it
        private void UpdateAllPointStatuses(FlangePoint updatedPoint)
        {
            int circle = updatedPoint.Circle;
            foreach (FlangePoint p in this._points)
            {
                if (p.Circle == circle)
                {
                    // no need to use return value, the setter inside updates its own status
                    p.IsAllowedToMeasure=PointAllowedToMeasure(p);
                }
            }
        }

        private void UpdateAllPointStatuses()
        {
            foreach (FlangePoint p in this._points)
            {
                // no need to use return value, the setter inside updates its own status
                p.IsAllowedToMeasure=PointAllowedToMeasure(p);
            }
        }

        /// <summary>
        /// Walks backward along the point's circle. A point is allowed if a measured point is
        /// reached within 60 degrees, or if every earlier point is within 60 degrees. Example at
        /// 10-degree spacing: for the point at 160 in a section starting at 90, the walk reaches
        /// 90, 70 degrees away, and returns false unless one of 100 to 150 is measured.
        /// </summary>
        private bool PointAllowedToMeasure(FlangePoint p)
        {
            // take the angle of the new point for comparison

            int circle = p.Circle;
            int index = p.Index;

            // the first point is always allowed
            if (index == this._sectionStartPointIndex)
                return true;

            // check along circle history, back to the first point (previous section or overlap) (index decreases!)
            for (int pointIndex = index - 1; pointIndex >= this._sectionStartPointIndex ; pointIndex--)
            {
                FlangePoint lastPoint = GetPoint(circle,pointIndex);

                // The distance is checked before IsMeasured, so a measured point more than 60
                // degrees back does not count.
                if (Math.Abs(p.Angle - lastPoint.Angle) > 60.0)
                {
                    return false;
                }
                else if (lastPoint.IsMeasured)
                {
                    return true;
                }
            }

            return true;
        }
        
    }
}
