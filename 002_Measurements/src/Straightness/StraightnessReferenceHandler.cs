using System;

namespace Measurements.Straightness
{
    /// <summary>
    /// A general class for handling straightness references. This class needs to be inherited to best make use of this functionality.
    /// </summary>
    /// <typeparam name="T">The corresponding measurement point type</typeparam>
    public class StraightnessReferenceHandler<T> where T : class, IStraightnessPoint
    {
        public event EventHandler ReferencesChanged;

        #region Variables

        /// <summary>
        /// Reference mode for offset calculations
        /// </summary>
        protected StraightnessReferenceMode _mode;
        /// <summary>
        /// Vertical offset of the current reference
        /// </summary>
        protected double _verticalOffset;
        /// <summary>
        /// Horizontal offset of the current reference
        /// </summary>
        protected double _horizontalOffset;
        /// <summary>
        /// Vertical incline of the current reference
        /// </summary>
        protected double _verticalIncline;
        /// <summary>
        /// Horizontal incline of the current reference
        /// </summary>
        protected double _horizontalIncline;
        /// <summary>
        /// Reference points for the current reference
        /// </summary>
        protected T[] _referencePoints = new T[2] { default(T), default(T) };
        /// <summary>
        /// Force the class to update the reference when calling GetVerticalReferenceValue and GetHorizontalReferenceValue
        /// </summary>
        private bool _forceUpdate;

        #endregion

        #region Public methods

        /// <summary>
        /// Remove the reference
        /// </summary>
        public void ClearReferences()
        {
            // Setting NoReference brings the line to zero slope and zero offset, so reference
            // values equal raw values.
            _mode = StraightnessReferenceMode.NoReference;
            UpdateReferencePointCalculations();
        }

        /// <summary>
        /// The current reference mode
        /// </summary>
        public StraightnessReferenceMode Mode
        {
            get { return _mode; }
        }

        /// <summary>
        /// The point representing the first reference point
        /// </summary>
        public T ReferencePoint1
        {
            get 
            {
                switch (_mode)
                {
                    case StraightnessReferenceMode.SingleReferencePoint:
                    case StraightnessReferenceMode.TwoReferencePoints:
                    case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                    case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                    case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                        return _referencePoints[0];
                    default :
                        return null;
                }
            }
        }

        /// <summary>
        /// The point representing the second reference point
        /// </summary>
        public T ReferencePoint2
        {
            get
            {
                switch (_mode)
                {
                    case StraightnessReferenceMode.TwoReferencePoints:
                    case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                    case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                    case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                    case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                        return _referencePoints[1];
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Makes it possible to force the class to always update the reference point calculations when new offsets are requested
        /// </summary>
        public bool ForceUpdate
        {
            get { return _forceUpdate; }
            set { _forceUpdate = value; }
        }

        /// <summary>
        /// Gets the reference value for the vertical position
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public double GetVerticalReferenceValue(double distance, double value)
        {
            if (ForceUpdate)
                UpdateReferencePointCalculations();

            // The deviation is the value minus the line at this distance. With incline 0.001,
            // offset 0.05, distance 200 and value 0.4, it is 0.4 - 0.25 = 0.15.
            return value - ((_verticalIncline * distance + _verticalOffset));
        }

        /// <summary>
        /// Gets the reference value for the horizontal position
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public double GetHorizontalReferenceValue(double distance, double value)
        { 
            if (ForceUpdate)
                UpdateReferencePointCalculations();

            return value - ((_horizontalIncline * distance + _horizontalOffset));
        }

        /// <summary>
        /// Gets the ideal PSD value for the vertical position to be used when a limit is in effect 
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public double GetIdealPsdVvalue(double distance)
        {
            return _verticalIncline * distance + _verticalOffset;
        }

        /// <summary>
        /// Gets the ideal PSD value for the horizontal position to be used when a limit is in effect 
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public double GetIdealPsdHvalue(double distance)
        {
            return _horizontalIncline * distance + _horizontalOffset;
        }

        /// <summary>
        /// Swaps a reference point with another without changing the reference mode
        /// </summary>
        /// <param name="newReferencePoint"></param>
        /// <param name="oldReferencePoint"></param>
        internal void SwapReferencePoint(T newReferencePoint, T oldReferencePoint)
        {
            // The old point must be one of the two stored slots. The mode stays the same, and the
            // line is rebuilt from the new point.
            if (_referencePoints[0] == oldReferencePoint)
            {
                _referencePoints[0] = newReferencePoint;
                UpdateReferencePointCalculations();
            }
            else if (_referencePoints[1] == oldReferencePoint)
            {
                _referencePoints[1] = newReferencePoint;
                UpdateReferencePointCalculations();
            }
            else
                throw new Exception("Invalid reference point swap requested.");
        }

        #endregion

        #region Internal methods for setting a new reference line

        /// <summary>
        /// Sets no references (ref mode = NoReference)
        /// </summary>
        internal void SetNoReferences()
        {
            _mode = StraightnessReferenceMode.NoReference;
            UpdateReferencePointCalculations();
        }

        /// <summary>
        /// Sets the best reference points and the corresponding reference mode
        /// </summary>
        /// <param name="ref1"></param>
        /// <param name="ref2"></param>
        /// <param name="mode"></param>
        internal void SetBestReferences(T ref1, T ref2, StraightnessReferenceMode mode)
        {
            // Both points are set before the mode so the recalculation below sees a full pair.
            _referencePoints[0] = ref1;
            _referencePoints[1] = ref2;
            _mode = mode;
            UpdateReferencePointCalculations();

        }

        /// <summary>
        /// Sets the reference line to a best fit line
        /// </summary>
        /// <param name="verticalIncline"></param>
        /// <param name="horizontalIncline"></param>
        /// <param name="verticalOffset"></param>
        /// <param name="horizontalOffset"></param>
        /// <param name="mode"></param>
        internal void SetReferenceLineBestFit(double verticalIncline, double horizontalIncline, 
            double verticalOffset, double horizontalOffset,
            StraightnessReferenceMode mode)
        {

            _verticalIncline = verticalIncline;
            _horizontalIncline = horizontalIncline;
            _verticalOffset = verticalOffset;
            _horizontalOffset = horizontalOffset;
            _mode = mode;
            UpdateReferencePointCalculations();
        }

        /// <summary>
        /// Sets a custom reference line
        /// </summary>
        /// <param name="verticalIncline"></param>
        /// <param name="horizontalIncline"></param>
        /// <param name="verticalOffset"></param>
        /// <param name="horizontalOffset"></param>
        internal void SetCustomReferenceLine(double verticalIncline, double horizontalIncline,
            double verticalOffset, double horizontalOffset)
        {

            // A custom line is kept as given: it raises the event without recalculating, since
            // UpdateReferencePointCalculations has no case for CustomReference.
            _verticalIncline = verticalIncline;
            _horizontalIncline = horizontalIncline;
            _verticalOffset = verticalOffset;
            _horizontalOffset = horizontalOffset;
            _mode = StraightnessReferenceMode.CustomReference;
            OnReferencesChanged(EventArgs.Empty);
        }

        #endregion

        #region Internal methods for changing the reference point

        /// <summary>
        /// Sets a reference point
        /// </summary>
        /// <param name="referencePoint"></param>
        internal virtual void SetReferencePoint(T referencePoint)
        {
            // Picking a point that is already a reference would pair it with itself and give a
            // zero distance gap when the slope is worked out.
            if (IsReferencePoint(referencePoint)) // Point already selected as a reference point
                return;

            switch (_mode)
            {
                case StraightnessReferenceMode.NoReference:
                case StraightnessReferenceMode.ReferenceLineBestFitNegative:
                case StraightnessReferenceMode.ReferenceLineBestFitPositive:
                case StraightnessReferenceMode.ReferenceLineBestFitAroundZero:
                case StraightnessReferenceMode.ReferenceLineBestFitAverage:
                case StraightnessReferenceMode.CustomReference:
                    // Choosing a point while a fitted or custom line or no reference is in effect
                    // starts again from one point.
                    _referencePoints[0] = referencePoint;
                    _mode = StraightnessReferenceMode.SingleReferencePoint;
                    break;
                case StraightnessReferenceMode.SingleReferencePoint:
                    _referencePoints[1] = referencePoint;
                    _mode = StraightnessReferenceMode.TwoReferencePoints;
                    break;
                case StraightnessReferenceMode.TwoReferencePoints:
                case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                    // With two points already set, the oldest is dropped and the newest two make
                    // the line.
                    _referencePoints[0] = _referencePoints[1];
                    _referencePoints[1] = referencePoint;
                    _mode = StraightnessReferenceMode.TwoReferencePoints;
                    break;
            }
            UpdateReferencePointCalculations();
        }

        /// <summary>
        /// Unsets a reference point
        /// </summary>
        /// <param name="referencePoint"></param>
        internal virtual void UnsetReferencePoint(T referencePoint)
        {
            if (!IsReferencePoint(referencePoint)) // Point not selected as a reference point
                return;

            switch (_mode)
            {
                case StraightnessReferenceMode.SingleReferencePoint:
                    _mode = StraightnessReferenceMode.NoReference;
                    UpdateReferencePointCalculations();
                    break;
                case StraightnessReferenceMode.TwoReferencePoints:
                case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                    // The remaining point is moved to slot 0, because single-point mode reads only
                    // slot 0.
                    if (_referencePoints[0] == referencePoint)
                        _referencePoints[0] = _referencePoints[1];

                    _mode = StraightnessReferenceMode.SingleReferencePoint;
                    UpdateReferencePointCalculations();
                    break;
                default:
                    // Unset is only reached for a reference point, and IsReferencePoint is false
                    // in every other mode.
                    throw new Exception("This should be unreachable code!");
            }
        }

        /// <summary>
        /// Returns true if the passed point is one of the reference points
        /// </summary>
        internal bool IsReferencePoint(T measurementPoint)
        {
            switch (_mode)
            {
                case StraightnessReferenceMode.SingleReferencePoint:
                    return (measurementPoint == _referencePoints[0]);
                case StraightnessReferenceMode.TwoReferencePoints:
                case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                    return (measurementPoint == _referencePoints[0] || measurementPoint == _referencePoints[1]);
                default:
                    return false;
            }
        }

        #endregion        

        /// <summary>
        /// Updates the all internal values for the currently selected mode
        /// </summary>
        public virtual void UpdateReferencePointCalculations()
        {
            // The best-fit and custom modes fall through unchanged, keeping the incline and
            // offsets given by their setters; only the event is raised.
            switch (_mode)
            {
                case StraightnessReferenceMode.NoReference:
                    _verticalIncline = 0;
                    _horizontalIncline = 0;
                    _verticalOffset = 0;
                    _horizontalOffset = 0;
                    break;
                case StraightnessReferenceMode.SingleReferencePoint:
                    _verticalIncline = 0;
                    _horizontalIncline = 0;
                    // A single point gives a flat line at that point's height plus its stored
                    // offset.
                    _verticalOffset = _referencePoints[0].VerticalRawValue + _referencePoints[0].VerticalReferenceOffset;
                    _horizontalOffset = _referencePoints[0].HorizontalRawValue + _referencePoints[0].HorizontalReferenceOffset;
                    break;
                case StraightnessReferenceMode.TwoReferencePoints:
                case StraightnessReferenceMode.BestVerticalReferencePointsTotal:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestVerticalReferencePointsAllPositive:
                case StraightnessReferenceMode.BestHorizontalReferencePointsTotal:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative:
                case StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive:
                    double r1Distance = _referencePoints[0].Distance;
                    double r2Distance = _referencePoints[1].Distance;
                    double r1ValueY = _referencePoints[0].VerticalRawValue + _referencePoints[0].VerticalReferenceOffset;
                    double r2ValueY = _referencePoints[1].VerticalRawValue + _referencePoints[1].VerticalReferenceOffset;
                    double r1ValueX = _referencePoints[0].HorizontalRawValue + _referencePoints[0].HorizontalReferenceOffset;
                    double r2ValueX = _referencePoints[1].HorizontalRawValue + _referencePoints[1].HorizontalReferenceOffset;

                    // Two points give the line through both. With (100, 0.2) and (300, 0.6), the
                    // incline is 0.4 / 200 = 0.002 and the offset is 0.2 - 0.2 = 0. Two points at
                    // the same distance make this divide by zero.
                    _verticalIncline = (r1ValueY - r2ValueY) / (r1Distance - r2Distance);
                    _horizontalIncline = (r1ValueX - r2ValueX) / (r1Distance - r2Distance);
                    _verticalOffset = r1ValueY - _verticalIncline * r1Distance;
                    _horizontalOffset = r1ValueX - _horizontalIncline * r1Distance;
                    break;
            }
            OnReferencesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Raise ReferencesChanged event
        /// </summary>
        /// <param name="e"></param>
        protected void OnReferencesChanged(EventArgs e)
        {
            if (ReferencesChanged != null)
                ReferencesChanged(this, e);
        }

    }
}
