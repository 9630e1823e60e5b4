/*
 * Holds the state and result logic shared by straightness measurement points: distance, timestamp,
 * angle, and vertical and horizontal raw values that subclasses derive from their records.
 * Subclasses write raw values through protected setters, and every write raises RawValuesChanged.
 * Corrected values, reference offsets and the reference-point flag all go through a
 * StraightnessReferenceHandler assigned internally. Tolerance checks go through a
 * StraightnessTolerance. Until those objects are assigned, these members throw. Records collected
 * by a subclass live in one list, and AddMeasurementRecord updates it by replacing one record with
 * another.
 */
using Measurements.Straightness;
using System;
using System.Collections.Generic;

namespace Measurements.Straightness
{
    public abstract class StraightnessMeasurementPointBase : IStraightnessMeasurementPoint, IStraightnessPoint
    {
        /// <summary>
        /// Separates placeholder points from points that hold records: the empty subclass returns
        /// true and the record-holding subclasses return false.
        /// </summary>
        public abstract bool IsEmptyPoint { get; }

        #region Properties SET by measurement object

        /// <summary>
        /// Assigned internally once the point belongs to a collection; every reference-dependent
        /// member below throws while this is null.
        /// </summary>
        private StraightnessReferenceHandler<IStraightnessMeasurementPoint> _referencePoints;

        internal StraightnessReferenceHandler<IStraightnessMeasurementPoint> ReferencePoints
        {
            get { return _referencePoints; }
            set { _referencePoints = value; }
        }

        /// <summary>
        /// Needed only by the tolerance checks, which throw while it is null.
        /// </summary>
        private StraightnessTolerance _tolerance;

        internal StraightnessTolerance Tolerance
        {
            get { return _tolerance; }
            set { _tolerance = value; }
        }

        /// <summary>
        /// Writes the distance directly, without raising RawValuesChanged and without asking the
        /// reference handler to recompute.
        /// </summary>
        internal void AlterDistance(double distance)
        {
            _distance = distance;
        }

        #endregion
        #region Properties (read only) set by constructor

        protected string _timestamp;
        public string TimeStamp
        {
            get { return _timestamp; }
        }

        protected double _distance;
        public double Distance
        {
            get { return _distance; }
        }


        /// <summary>
        /// Written only by subclasses; each assignment raises RawValuesChanged, even when the new
        /// value equals the old one.
        /// </summary>
        private double _verticalRawValue = 0;
        public double VerticalRawValue
        {
            get { return _verticalRawValue; }
            protected set
            {
                _verticalRawValue = value;
                OnRawValuesChanged(EventArgs.Empty);
            }
        }

        private double _horizontalRawValue = 0;
        public double HorizontalRawValue
        {
            get { return _horizontalRawValue; }
            protected set
            {
                _horizontalRawValue = value;
                OnRawValuesChanged(EventArgs.Empty);
            }
        }

        protected double _angle;
        public double Angle
        {
            get { return _angle; }
        }

        #endregion
        #region Results

        /// <summary>
        /// Value after reference points have been calculated
        /// </summary>
        public double VerticalValue
        {
            get
            {
                // Throws when no handler is set. A StraightnessMeasurementPointFour without both
                // Record6 and Record12 yields 0 and never reaches the handler. Otherwise the
                // handler maps the raw value at this Distance, adding VerticalReferenceOffset only
                // for reference points; e.g. raw 0.10 with offset 0.02 on a reference point is
                // passed as 0.12.
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                else if (this is StraightnessMeasurementPointFour && ((this as StraightnessMeasurementPointFour).HasVerticalValues) == false)
                {
                    return 0;
                }

                if (IsReferencePoint)
                {
                    return ReferencePoints.GetVerticalReferenceValue(Distance, this.VerticalRawValue + VerticalReferenceOffset);
                }
                else
                {
                    return ReferencePoints.GetVerticalReferenceValue(Distance, this.VerticalRawValue);
                }
            }
        }

        /// <summary>
        /// Value after reference points have been calculated
        /// </summary>
        public double HorizontalValue
        {
            get
            {
                // Same rules as VerticalValue, but on the horizontal axis, using the
                // Record3/Record9 pair and HorizontalReferenceOffset.
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                else if (this is StraightnessMeasurementPointFour && (this as StraightnessMeasurementPointFour).HasHorizontalValues == false)
                {
                    return 0;
                }


                if (IsReferencePoint)
                {
                    return ReferencePoints.GetHorizontalReferenceValue(Distance, this.HorizontalRawValue + HorizontalReferenceOffset);
                }
                else
                {
                    return ReferencePoints.GetHorizontalReferenceValue(Distance, this.HorizontalRawValue);
                }
            }
        }

        public IList<StraightnessMeasurementRecord> MeasurementRecords
        {
            get { return _measurementRecords; }
        }

        #endregion
        #region Reference Points

        /// <summary>
        /// MeasurementRecords returns this same list object rather than a copy, so changes made by
        /// subclasses show through it.
        /// </summary>
        protected IList<StraightnessMeasurementRecord> _measurementRecords = new List<StraightnessMeasurementRecord>();

        /// <summary>
        /// Added to the raw value only while this point is a reference point; see VerticalValue.
        /// </summary>
        protected double _horizontalReferenceOffset;
        protected double _verticalReferenceOffset;

        public double HorizontalReferenceOffset
        {
            get
            {
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                return _horizontalReferenceOffset;
            }
            set
            {
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                // Storing the offset is not enough on its own: the handler is told to recompute
                // its reference calculations after each store.
                _horizontalReferenceOffset = value;

                ReferencePoints.UpdateReferencePointCalculations();
            }
        }

        public double VerticalReferenceOffset
        {
            get
            {
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                return _verticalReferenceOffset;
            }
            set
            {
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                _verticalReferenceOffset = value;

                ReferencePoints.UpdateReferencePointCalculations();
            }
        }

        public bool IsReferencePoint
        {
            get
            {
                // Membership is held by the handler, not by this object, so the flag follows
                // whichever handler is currently assigned.
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                return ReferencePoints.IsReferencePoint(this);
            }
            set
            {
                if (ReferencePoints == null)
                {
                    ThrowNoMeasurementObjectException();
                }

                // true registers this point with the handler and false unregisters it.
                if (value)
                {
                    ReferencePoints.SetReferencePoint(this);
                }
                else
                {
                    ReferencePoints.UnsetReferencePoint(this);
                }
            }
        }

        #endregion
        #region Tolerance

        /// <summary>
        /// Asserts whether the CURRENT multimeasuted point fails to match the Tolerances.
        /// </summary>
        public ToleranceResult CheckVerticalTolerances
        {
            get
            {
                // Also needs a ReferencePoints handler, because VerticalValue is read next; a
                // missing object of either kind throws.
                if (Tolerance == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                return Tolerance.CheckVerticalTolerances(this.VerticalValue);
            }
        }

        /// <summary>
        /// Asserts whether the CURRENT point fails to match the Tolerances.
        /// </summary>
        public ToleranceResult CheckHorizontalTolerances
        {
            get
            {
                if (Tolerance == null)
                {
                    ThrowNoMeasurementObjectException();
                }
                return Tolerance.CheckHorizontalTolerances(this.HorizontalValue);
            }
        }

        #endregion

        protected void AddMeasurementRecord(StraightnessMeasurementRecord previousRecord, StraightnessMeasurementRecord newRecord)
        {
            // Replaces one record with another in the list. A null previousRecord turns this into
            // a plain add, and a null newRecord into a plain removal. Swapping record A for B
            // removes A and appends B at the end, so list order follows assignment order.
            if (previousRecord != null && _measurementRecords.Contains(previousRecord))
            {
                _measurementRecords.Remove(previousRecord);
            }
            if (newRecord != null)
            {
                _measurementRecords.Add(newRecord);
            }
        }

        /// <summary>
        /// Throws a plain Exception, so callers cannot catch this case by any narrower type.
        /// </summary>
        private void ThrowNoMeasurementObjectException()
        {
            throw new Exception("You must add this measurement point to a StraightnessMeasurementPoints object to use this property.");
        }

        /// <summary>
        /// Notification of raw value change.
        /// </summary>
        public event EventHandler RawValuesChanged;
        private void OnRawValuesChanged(EventArgs e)
        {
            // Raises with this point as sender; does nothing when there are no subscribers.
            if (RawValuesChanged != null)
                RawValuesChanged(this, e);
        }
    }
}
