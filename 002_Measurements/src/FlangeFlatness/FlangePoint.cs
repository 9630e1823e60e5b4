/*
 * Represents one measuring position on a flange circle: its 1-based index, zero-based circle
 * number, angle, planar position and the MeasurementRecord holding the detector reading. The point
 * does not compute its referenced value; Value asks the shared ReferencePlane, while X, Y and Z
 * expose position and raw reading for plane fitting. Setting or clearing a record raises
 * PointMeasured or PointCleared so the owning measurement can track which points are measured.
 * YAXLib attributes map the point and its record's fields to XML, mostly under a unit element.
 */
using System;
using Measurements.Flatness;
using Measurements.Utilities.Calculations;
using YAXLibCE;

namespace Measurements.FlangeFlatness
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
	[YAXSerializeAs("data")]
	public class FlangePoint : IReferencePlanePoint
    {
        /// <summary>
        /// Record time as a 14-digit string of year, month, day, 24-hour hour, minute and second,
        /// or null without a record. The setter discards its input, so the time is written but not
        /// read back.
        /// </summary>
        [YAXSerializableField]
        [YAXSerializeAs("time")]
        [YAXAttributeForClass]
        private string timestamp
        {
            get 
            {
                if (_record == null)
                {
                    return null;
                }
                else
                {
                    return this._record.TimeStamp.ToString("yyyyMMddHHmmss");
                }
            }
            set
            {
            }
        }

        /// <summary>
        /// 1-based position on the circle; FlangeFlatness uses Index − 1 to reach the list slot.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("point_number")]
        private int _index;

        /// <summary>
        /// Zero-based circle number, serialized as a letter through id.
        /// </summary>
        private int _circle;
        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("angle")]
        private double _angle;

        /// <summary>
        /// Planar coordinates; replaced through SetPosition when circle diameters change.
        /// </summary>
        private PointD _position;
        
        /// <summary>
        /// Serial from the record, or null without one; the setter writes into the existing record.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("unit")]
        private string serial
        {
            get 
            {
                if (_record == null)
                {
                    return null;
                }
				else
				{
					return _record.DetectorSerialNumber;
				}
            }
			set 
			{
				_record.DetectorSerialNumber = value;
			}
        }

        /// <summary>
        /// Circle number as a letter: 0 gives "A" and 2 gives "C". On load only the first character
        /// is used, so "C" sets circle 2.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("circle")]
        public string id
        {
            get 
            {
                return ((char)(_circle+65)).ToString();
            }
			set 
			{
				if (value.Length != 1) 
				{
					if (value[0]<'A' || value[0]>'J') 
					{
						throw new ArgumentException("invalid circle");
					}
				}
				_circle = value[0]-65;
			}
        }

        /// <summary>
        /// This and the next three record-backed fields return null when there is no record, and
        /// their setters write into the existing record.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("unit")]
        private string battery_level
        {
            get 
            {
                if (_record == null)
                {
                    return null;
                }
                else
                {
                    return this._record.DetectorBatteryLevel;
                }
            }
            set
            {
                this._record.DetectorBatteryLevel = value;
            }
        }

        [YAXSerializableField]
        [YAXElementFor("unit")]
        private string box_temperature
        {
            get 
            {
                if (_record == null)
                {
                    return null;
                }
                else
                {
                    return _record.BoxTemperature;
                }
            }
            set
            {
                this._record.BoxTemperature = value;
            }
        }

        [YAXSerializableField]
        [YAXElementFor("unit")]
        private string box_battery_level
        {
            get
            {
                if (_record == null)
                {
                    return null;
                }
                else
                {
                    return _record.BoxBatteryLevel;
                }
            }
            set
            {
                this._record.BoxBatteryLevel = value;
            }
        }

        [YAXSerializableField]
        [YAXElementFor("unit")]
        private string detector_temperature
        {
            get 
            {
                if (_record == null)
                {
                    return null;
                }
                else
                {
                    return _record.DetectorTemperature;
                }
            }
            set
            {
                this._record.DetectorTemperature = value;
            }
        }

        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("ref")]
        private bool IsRef
        {
            get 
            {
                // Taken from the shared reference handler, not stored on the point.
                return _referenceHandler.IsReference(this);
            }
            set 
            {   /* only gets 'true' if it is a reference (and why waste disk space to say false?) */
            }
        }


        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("point_measuered")]
        private bool IsMeasuredXml
        {
            get {
                // Written as true for every serialized point, whether or not it holds a record.
                return true;
            }
        }

        /// <summary>
        /// If the element is missing on load it is ignored and the flag stays false.
        /// </summary>
        [YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("interpolated")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public bool IsInterpolated
        {
            get { return _isInterpolated; }
            set { _isInterpolated = value; }
        }

        private bool _isInterpolated;

        private bool _isOverlapPointForNextSection;

        private bool _isOverlapPointForPreviousSection;

        private bool _isAllowedToMeasure = true;

        /// <summary>
        /// Used by gui to indicte wether the point need to be measured in the splicing mode or not
        /// </summary>
        private bool _mustBeMeasured;

        private double _referenceOffset;
        /// <summary>
        /// Without a circle argument _circle stays 0, i.e. circle "A".
        /// </summary>
        public FlangePoint(int index, double angle, PointD position, ReferencePlane<FlangePoint> referenceHandler)
        {
            _index = index;
            _angle = angle;
            _position = position;
            _referenceHandler = referenceHandler;
        }

        public FlangePoint(int circle, int index, double angle, PointD position, ReferencePlane<FlangePoint> referenceHandler)
            : this(index, angle, position, referenceHandler)
        {
            _circle = circle;
        }


        private MeasurementRecord _record;

        private ReferencePlane<FlangePoint> _referenceHandler;

        /// <summary>
        /// Neither constructor sets this; IsWithinGlobalTolerance needs it assigned through
        /// ToleranceHandler first.
        /// </summary>
        private ToleranceHandlerFlangeFlatness _toleranceHandler;

        public bool IsMeasured
        {
            // A record alone is not enough: a point flagged as interpolated counts as unmeasured
            // even though it has a record.
            get { return _record != null && !IsInterpolated; }
        }

        public int Index
        {
            get { return _index; }
        }

        public int Circle
        {
            get { return _circle; }
        }


        /// <summary>
        /// Returns the measured value for this point.
        /// </summary>
        public double Value
        {
            // Computed by the shared handler on each read, so it changes whenever the reference
            // plane changes even though the point itself does not.
            get { return _referenceHandler.GetValue(this); }
        }

        /// <summary>
        /// Returns or sets the tolerance handler for this point.
        /// </summary>
        public ToleranceHandlerFlangeFlatness ToleranceHandler
        {
            get { return _toleranceHandler; }
            set { _toleranceHandler = value; }
        }

        /// <summary>
        /// Returns the reference plane handler associated with the measurment of which this point is a part.
        /// </summary>
        public ReferencePlane<FlangePoint> ReferenceHandler
        {
            get { return _referenceHandler; }
            set { _referenceHandler = value; }
        }

        /// <summary>
        /// Returns the measured value for this point as as measured by the detector (i.e. not reference or compensated in any way)
        /// </summary>
        public double RawValue
        {
            get
            {
                // Returns 0 for a point without a record; a record whose ValueY is null makes
                // .Value throw InvalidOperationException.
                if (_record != null)
                {
                    return this._record.ValueY.Value;
                }
                else
                {
                    return 0;
                }

            }
        }

        /// <summary>
        /// Raw value string used for reports.
        /// </summary>
		[YAXSerializableField]
        [YAXElementFor("unit")]
        [YAXSerializeAs("y")]
        public string RawValueString 
        {
            get
            {
                // F15 is fixed-point with 15 decimals, e.g. 0.25 becomes "0.250000000000000",
                // formatted with the current culture.
                return this.RawValue.ToString("F15");
            }
        }



        /// <summary>
        /// Returns the angle of the point.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
        }

        /// <summary>
        /// Returns the absolut angle of the point.
        /// </summary>
        public double AbsAngle
        {
            get { return Math.Abs(_angle); }
        }

        /// <summary>
        /// Returns or sets the offset introduced by moving the reference plane.
        /// </summary>
        public double ReferenceOffset
        {
            get { return _referenceOffset; }
            set { _referenceOffset = value; }
        }

        /// <summary>
        /// Returns a PointD specifying the position of the point for flatness
        /// </summary>
        public PointD Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Used to assign a measured value to the point.
        /// </summary>
        public MeasurementRecord Record
        {
            get { return _record; }
            set
            {
                // Read before the assignment so PointMeasured fires only when the point goes from
                // unmeasured (no record, or interpolated) to having a record; replacing one
                // measured record with another raises nothing. The value must not be null because
                // _record.IsInterpolated is read next; Clear is the way to drop a record.
                bool wasMeasured = IsMeasured;
                _record = value;
                // A non-interpolated record clears the interpolated flag; an interpolated record
                // leaves the flag as it was.
                if (!_record.IsInterpolated)
                {
                    this.IsInterpolated = false;
                }

                if (!wasMeasured)
                {
                    OnPointMeasured(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Clears the bound measured value from the point, active if user wants to remeasure the point.
        /// </summary>
        public void Clear()
        {
            // Always raises PointCleared, even when the point had no record.
            _record = null;
            _isInterpolated = false;
            OnPointCleared(this, EventArgs.Empty);
        }

        public event EventHandler PointMeasured;

        private void OnPointMeasured(FlangePoint point, EventArgs e)
        {
            // Raises the event with this point as sender only when there are subscribers.
            if (PointMeasured != null)
            {
                PointMeasured(this, e);
            }
        }

        public event EventHandler PointCleared;

        private void OnPointCleared(FlangePoint point, EventArgs e)
        {
            if (PointCleared != null)
            {
                PointCleared(this, e);
            }
        }

        //---IReferencePlanePoint
        public double X {
            get { return Position.X;}
        }
        public double Y {
            get { return Position.Y;}
        }
        public double Z {
            // Plane fitting sees the raw detector reading rather than Value, so the fit does not
            // depend on the reference already in place.
            get { return RawValue;}
        }


        public bool IsOverlapPointForNextSection
        {
            get { return _isOverlapPointForNextSection; }
            set { _isOverlapPointForNextSection = value; }
        }

        public bool IsOverlapPointForPreviousSection
        {
            get { return _isOverlapPointForPreviousSection; }
            set { _isOverlapPointForPreviousSection = value; }
        }

        public bool IsAllowedToMeasure
        {
            get { return _isAllowedToMeasure; }
            set { _isAllowedToMeasure = value; }
        }

        public bool MustBeMeasured
        {
            get { return _mustBeMeasured; }
            set { _mustBeMeasured = value; }
        }
        
        /// <summary>
        /// Returns whether this point is a reference point for the flange.
        /// </summary>
        public bool IsReference
        {
            get { return _referenceHandler.IsReference(this); }
            // true registers this point with the shared handler and false removes it;
            // FlangeFlatness uses this to restore reference points on copies.
            set { if (value) _referenceHandler.SetReference(this); else _referenceHandler.ClearReference(this); }
        }

        public bool IsPendingSelection
        {
            get { return _referenceHandler.IsPendingSelection(this); }
        }

        public bool GoodAsRef
        {
            get { return _referenceHandler.GoodAsRef(this); }
        }
        /// <summary>
        /// internal, so only code in this assembly, such as FlangeFlatness.UpdateDiameters, can
        /// move the point.
        /// </summary>
        internal void SetPosition(PointD position)
        {
            _position=position;
        }

        public override string ToString()
        {
            // Index followed by circle letter, e.g. point 12 on circle 0 gives "12A";
            // FlangeFlatness.reference builds its text from this.
            return this.Index.ToString() + this.id;
        }

        public bool IsWithinGlobalTolerance
        {
            get
            {
                return this._toleranceHandler.IsWithinGlobalTolerance(this);
            }
        }
    }
}
