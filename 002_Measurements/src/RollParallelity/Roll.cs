/*
 * Models one roll's alignment measurement in two detector variants, written to XML through YAXLib
 * attributes that select only the marked fields. The abstract Roll keeps the shared identity data,
 * the measuring direction and a LaserReference. RollPrism derives its horizontal angle from two
 * position-detector readings and RollLens from one lens-detector reading, while both take the
 * vertical angle from a level reading. Each variant first computes a raw angle from its stored
 * readings, returning NaN while a needed reading is null, then applies the laser reference angles
 * to get the corrected angle. Copy builds a new instance, lets the base copy the shared fields
 * into it, then copies the variant's reading container.
 */
using System;
using YAXLibCE;
using Measurements.Common;

namespace Measurements.RollParallelity
{
    #region ROLL

    /// <summary>
    /// Base for both roll variants; only fields marked YAXSerializableField are written, with the
    /// rollInfo ones placed as attributes of a rollInfo element in YAXOrder order. Derived classes
    /// supply the angle computations, measured flags, clearing and copying.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public abstract class Roll : IRoll
    {
        /// <summary>
        /// Kept non-negative by the constructor and the setter, with zero allowed;
        /// GetLiveAdjustmentLength falls back to the detector distance when it is zero.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(10)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("length")]
        protected double _length;
        [YAXSerializableField()]
        [YAXOrder(20)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("name")]
        protected string _name;
        [YAXSerializableField()]
        [YAXOrder(30)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("index")]
        protected int _rollIndex;
        /// <summary>
        /// Selects the sign convention of the angle formulas in both variants; true by default.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(50)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("isMeasuredForward")]
        protected bool _isMeasuredForward = true;
        [YAXSerializableField()]
        [YAXOrder(60)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("isRef")]
        protected bool _isRef = false;
        /// <summary>
        /// Left null by the parameterless and index-only constructors; the corrected angle
        /// properties and Copy read through it, so it must be assigned before they are used.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(90)]
        [YAXSerializeAs("laserRef")]
        protected LaserReference _laserRef;

        /// <summary>
        /// Lets the Copy implementations create an empty instance before filling it.
        /// </summary>
        public Roll() { }

        public Roll(int index)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", "index must be >= 0");
            this._rollIndex = index;
        }

        public Roll(int index, LaserReference reference)
            : this(index)
        {
            this._laserRef = reference;
        }

        public Roll(int index, LaserReference reference, double length, string name)
            : this(index, reference)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException("length", "length must be >= 0");
            this._length = length;
            this._name = name;
        }

        public double Length
        {
            get { return _length; }
            set
            {
                // Zero passes; only a negative length throws, and the old value then stays in
                // place.
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                else
                    _length = value;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public int RollIndex
        {
            get { return _rollIndex; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                else _rollIndex = value;
            }
        }

        public LaserReference LaserRef
        {
            get { return _laserRef; }
            set { _laserRef = value; }
        }

        public bool IsMeasuredForward
        {
            get { return _isMeasuredForward; }
            set { _isMeasuredForward = value; }
        }

        public bool IsRef
        {
            get { return _isRef; }
            set { _isRef = value; }
        }

        #region COPY ROLL
        /// <summary>
        /// Copy the base roll data into the given roll.
        /// </summary>
        /// <param name="newRoll"></param>
        public void Copy(Roll newRoll)
        {
            // Fills the shared fields of a fresh instance for the derived Copy methods; the laser
            // reference is duplicated so the copy's reference angles can change without touching
            // this roll, while the name string is shared.
            newRoll._isMeasuredForward = this._isMeasuredForward;
            newRoll._isRef = this._isRef;
            newRoll._laserRef = this._laserRef.Copy();
            newRoll._length = this._length;
            newRoll._name = this._name;
            newRoll._rollIndex = this._rollIndex;
        }

        #endregion

        /// <summary>
        /// Angle getters return NaN when the readings they need are missing, and that NaN carries
        /// through any correction built on them.
        /// </summary>
        public abstract double VerticalAngleRaw { get; }
        public abstract double VerticalAngle { get; }
        public abstract double HorizontalAngle { get; }
        public abstract double HorizontalAngleRaw { get; }
        public abstract void ClearMeasurement();
        public abstract IRoll Copy();
        public abstract bool IsMeasured { get; }
        public abstract bool Is_V_measured { get; }
        public abstract bool Is_H_measured { get; }
    }

    #endregion

    #region ROLL PRISM

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("roll")]
    public class RollPrism : Roll
    {
        public RollPrism() { }
        public RollPrism(int index) : base(index) { }
        public RollPrism(int index, LaserReference reference) : base(index, reference) { }
        public RollPrism(int index, LaserReference reference, double length, string name) :
            base(index, reference, length, name){}

        /// <summary>
        /// Created with the instance so the reading accessors never hit a null container; the
        /// readings inside it start null.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(1)]
        [YAXSerializeAs("detector_values")]
        private RollDataPrism _rollDataPrism = new RollDataPrism();
        /// <summary>
        /// Divisor that turns the close/far reading difference into an angle; the setter demands a
        /// positive value, but the field holds 0 until it is set.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(11)]
        [YAXAttributeFor("rollInfo")]
        [YAXSerializeAs("detectorDistance")]
        private double _detectorDistance;

        public GeoDetectorValue CloseDetectorValue
        {
            get { return _rollDataPrism.PSDclose; }
            set { _rollDataPrism.PSDclose = value; }
        }
        public GeoDetectorValue FarDetectorValue
        {
            get { return _rollDataPrism.PSDfar; }
            set { _rollDataPrism.PSDfar = value; }
        }
        public double DetectorDistance
        {
            get { return _detectorDistance; }
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                else
                    _detectorDistance = value;
            }
        }

        public MachineLevelValue LevelValue
        {
            get { return _rollDataPrism.MachineLevelValue; }
            set { _rollDataPrism.MachineLevelValue = value; }
        }

        /// <summary>
        /// Horizontal needs both detector readings and vertical needs only the level reading;
        /// IsMeasured accepts either one.
        /// </summary>
        public override bool IsMeasured
        {
            get { return Is_V_measured || Is_H_measured; }
        }

        public override bool Is_V_measured
        {
            get { return _rollDataPrism.MachineLevelValue != null; }
        }

        public override bool Is_H_measured
        {
            get { return _rollDataPrism.PSDfar != null && _rollDataPrism.PSDclose != null; }
        }

        /// <summary>
        /// With YAXErrorIfMissed set to Ignore, files lacking this element still load, and the flag
        /// keeps its default false, which selects the vertical channel.
        /// </summary>
        [YAXSerializableField()]
        [YAXSerializeAs("detector_values_using_h_channel")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        [YAXComment("Tells which PSD channel was used for this roll measurement. True uses Horizontal (x attr), False uses Vertical (y attr).")]
        public bool UsingHChannelOnPSD { get; set; }

        #region Live Angle methods
        /// <summary>
        /// PSD far위치의 측정자료를 가지고 계산한 roll의 기울기
        /// </summary>
        /// <param name="PSDfar_live"> 현재 x,y측정치 </param>
        /// <returns> Roll의 기울기 </returns>
        public double GetLiveAngle_PSDfarLive(GeoDetectorValue PSDfar_live)
        {
            // 측정자료가 필요한경우 체크( 현재의 측정치가 필요한 경우) 
            double r;
            // The chosen channel is read only to compare it with a fixed constant; a live reading
            // equal to that value, or a missing stored reading, gives NaN.
            if (UsingHChannelOnPSD)
                r = PSDfar_live.horizontal;
            else
                r = PSDfar_live.vertical;

            // Example, forward with the H channel: HorizontalAngle 0.0005, stored far 0.10, live
            // far 0.14 and an adjustment length of 800 give 0.0005 + (0.10 - 0.14) / 800 =
            // 0.00045.
            if (CloseDetectorValue == null || FarDetectorValue == null || r == 1000000.0)
                return Double.NaN;
            
            // 기준위치 측정값(Far)과 현재의 측정치(far)사이의 차이
            double liveDiff;
            // Signs mirror HorizontalAngleRaw. Measured forward, the raw angle is close minus far,
            // so a rise in the far reading lowers it, hence liveDiff is stored minus live.
            if (_isMeasuredForward)
            {
                if (UsingHChannelOnPSD)
                    liveDiff = FarDetectorValue.horizontal - PSDfar_live.horizontal;
                else
                    liveDiff = FarDetectorValue.vertical - PSDfar_live.vertical;
            }
            else
            {
                if (UsingHChannelOnPSD)
                    liveDiff = PSDfar_live.horizontal - FarDetectorValue.horizontal;
                else
                    liveDiff = PSDfar_live.vertical - FarDetectorValue.vertical;
            }
            // 계산
            return HorizontalAngle + liveDiff / GetLiveAdjustmentLength();
        }

        /// <summary>
        /// PSD close위치의 측정자료를 가지고 계산한 roll의 기울기
        /// </summary>
        /// <param name="PSDclose_live"> 현재 측정자료 </param>
        /// <returns> Roll의 기울기 </returns>
        public double GetLiveAngle_PSDcloseLive(GeoDetectorValue PSDclose_live)
        {
            double r;
            // Same checks as the far version, applied to the close reading; the subtraction order
            // is reversed because the close reading enters the raw angle with a plus sign when
            // measured forward.
            if (UsingHChannelOnPSD)
                r = PSDclose_live.horizontal;
            else
                r = PSDclose_live.vertical;

            if (CloseDetectorValue == null || FarDetectorValue == null || r == 1000000.0)
                return Double.NaN;

            // 기준위치 측정값(Close)과 현재의 측정치(close)사이의 차이
            double liveDiff;
            if (_isMeasuredForward)
            {
                if (UsingHChannelOnPSD)
                    liveDiff = PSDclose_live.horizontal - CloseDetectorValue.horizontal;
                else
                    liveDiff = PSDclose_live.vertical - CloseDetectorValue.vertical;
            }
            else
            {
                if (UsingHChannelOnPSD)
                    liveDiff = CloseDetectorValue.horizontal - PSDclose_live.horizontal;
                else
                    liveDiff = CloseDetectorValue.vertical - PSDclose_live.vertical;
            }
            // 계산
            return HorizontalAngle + liveDiff / GetLiveAdjustmentLength();
        }

        /// <summary>
        /// Live Angle계산시 필요한 조정해주기 위한 값
        /// </summary>
        private double GetLiveAdjustmentLength()
        {
            // A zero length, or one shorter than the detector distance, falls back to the detector
            // distance; otherwise half the excess is added. Example: detector distance 600 and
            // length 1000 give 600 + 0.5 * 400 = 800, while length 500 gives 600.
            if (_length == 0 || _length < _detectorDistance)
            {
                return _detectorDistance;
            }
            else
                return _detectorDistance + 0.5 * (_length - _detectorDistance);
        }
        #endregion

        /// <summary>
        /// The prism variant uses the level angle as it is, without the direction-dependent sign
        /// the lens variant applies.
        /// </summary>
        public override double VerticalAngleRaw
        {
            get
            {
                if (Is_V_measured)
                    return _rollDataPrism.MachineLevelValue.levelAngle;
                else
                    return Double.NaN;
            }
        }

        /// <summary>
        /// Subtracts the vertical reference in both directions; NaN from the raw value passes
        /// through.
        /// </summary>
        public override double VerticalAngle
        {
            get
            {
                return VerticalAngleRaw - _laserRef.RefAngleVertical;
            }
        }

        public override double HorizontalAngleRaw
        {
            get
            {
                if (_rollDataPrism.PSDclose == null || _rollDataPrism.PSDfar == null)
                    return Double.NaN;

                double difference;
                // Example, forward with the H channel: close 0.30, far 0.10 and detector distance
                // 400 give (0.30 - 0.10) / 400 = 0.0005. Measured backward, the difference and the
                // result change sign.
                if (_isMeasuredForward)
                {
                    if (UsingHChannelOnPSD)
                        difference = _rollDataPrism.PSDclose.horizontal - _rollDataPrism.PSDfar.horizontal;
                    else
                        difference = _rollDataPrism.PSDclose.vertical - _rollDataPrism.PSDfar.vertical;
                }
                else
                {
                    if (UsingHChannelOnPSD)
                        difference = _rollDataPrism.PSDfar.horizontal - _rollDataPrism.PSDclose.horizontal;
                    else
                        difference = _rollDataPrism.PSDfar.vertical - _rollDataPrism.PSDclose.vertical;
                }

                return difference / _detectorDistance;
            }
        }

        /// <summary>
        /// The reference is subtracted when forward and added when backward, matching the sign flip
        /// of the raw difference; raw 0.0005 with reference 0.0001 gives 0.0004 forward.
        /// </summary>
        public override double HorizontalAngle
        {
            get
            {
                if (_isMeasuredForward)
                    return HorizontalAngleRaw - _laserRef.RefAngleHorizontal;
                else
                    return HorizontalAngleRaw + _laserRef.RefAngleHorizontal;
            }
        }   

        /// <summary>
        /// Resets the reference to a zeroed instance rather than null, so the angle getters still
        /// work and now return NaN. Length, name, index, detector distance and channel choice keep
        /// their values.
        /// </summary>
        public override void ClearMeasurement()
        {
            this._laserRef = new LaserReference();
            this._rollDataPrism.PSDclose = null;
            this._rollDataPrism.PSDfar = null;
            this._rollDataPrism.MachineLevelValue = null;
            this.IsRef = false;
        }

        /// <summary>
        /// Base fields are copied first, then the reading container is replaced with a copy so
        /// later readings on either roll stay separate.
        /// </summary>
        public override IRoll Copy()
        {
            RollPrism rollPrism = new RollPrism();
            Copy(rollPrism);
            rollPrism._rollDataPrism = _rollDataPrism.Copy();
            rollPrism._detectorDistance = _detectorDistance;

            return rollPrism;
        }
    }

    #endregion

    #region ROLL LENS

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("roll")]
    public class RollLens : Roll
    {
        public RollLens() { }
        public RollLens(int index) : base(index) { }
        public RollLens(int index, LaserReference reference) : base(index, reference) { }
        public RollLens(int index, LaserReference reference, double length, string name) :
            base(index, reference, length, name) { }

        /// <summary>
        /// Holds the lens detector reading and the level reading; both start null.
        /// </summary>
        [YAXSerializableField()]
        [YAXOrder(1)]
        [YAXSerializeAs("detector_values")]
        private RollDataLens _rollDataLens = new RollDataLens();

        public LensDetectorValue LensSensorValue
        {
            get { return _rollDataLens.LensDetectorValue; }
            set { _rollDataLens.LensDetectorValue = value; }
        }

        public MachineLevelValue LevelValue
        {
            get { return _rollDataLens.MachineLevelValue; }
            set { _rollDataLens.MachineLevelValue = value; }
        }

        public override bool IsMeasured
        {
            get { return Is_V_measured || Is_H_measured; }
        }

        public override bool Is_V_measured
        {
            get { return _rollDataLens.MachineLevelValue != null; }
        }

        public override bool Is_H_measured
        {
            get { return _rollDataLens.LensDetectorValue != null; }
        }

        /// <summary>
        /// Measured backward, the level angle is negated, so VerticalAngle then adds the reference
        /// instead of subtracting it.
        /// </summary>
        public override double VerticalAngleRaw
        {
            get
            {
                if (Is_V_measured)
                {
                    if (_isMeasuredForward)
                        return _rollDataLens.MachineLevelValue.levelAngle;
                    else
                        return -1 * _rollDataLens.MachineLevelValue.levelAngle;
                }
                else
                    return Double.NaN;
            }
        }

        public override double VerticalAngle
        {
            get
            {
                if (_isMeasuredForward)
                    return VerticalAngleRaw - _laserRef.RefAngleVertical;
                else
                    return VerticalAngleRaw + _laserRef.RefAngleVertical;
            }
        }

        /// <summary>
        /// This raw value already includes the vertical reference. It uses the corrected
        /// VerticalAngle, or 0 when no level reading exists, to remove the vertical part coupled in
        /// by the detector tilt angleZYincl, which is given in degrees. Example: tilt 60 degrees,
        /// horizontal 1 and no level reading give (1 + 0) / 0.5 = 2; at tilt 0 the result equals
        /// the horizontal reading.
        /// </summary>
        public override double HorizontalAngleRaw
        {
            get
            {
                if (Is_H_measured)
                {
                    double vValue;

                    if (Is_V_measured)
                        vValue = VerticalAngle;
                    else
                        vValue = 0;

                    double rawValue = _rollDataLens.LensDetectorValue.horizontal;
                    double angleInRad = _rollDataLens.LensDetectorValue.angleZYincl * Math.PI / 180;

                    return (rawValue + vValue * Math.Sin(angleInRad)) / Math.Cos(angleInRad);
                }
                else
                    return Double.NaN;
            }
        }

        /// <summary>
        /// Unlike the prism variant, the horizontal reference is subtracted in both directions.
        /// </summary>
        public override double HorizontalAngle
        {
            get
            {
                return HorizontalAngleRaw - _laserRef.RefAngleHorizontal;
            }
        }

        /// <summary>
        /// Same reset as the prism variant: both readings are cleared and the reference is zeroed.
        /// </summary>
        public override void ClearMeasurement()
        {
            this._laserRef = new LaserReference();
            this._rollDataLens.LensDetectorValue = null;
            this._rollDataLens.MachineLevelValue = null;
            this.IsRef = false;
        }

        public override IRoll Copy()
        {
            RollLens rollLens = new RollLens();
            Copy(rollLens);
            rollLens._rollDataLens = _rollDataLens.Copy();

            return rollLens;
        }

        // For Machine/Roll Alignment Rev.E method
        // Vertical of measurement point2 is consider with measurement point1(left side)
        // Left side -> more high(vertical) Right side -> more low (vertical)

        /// <summary>
        /// Made this method for Machine/Roll Alignment rev.E
        /// This will return (v value + h value)
        /// 
        /// Get the horizontal angle(h)
        /// with vertical(v) value is always possitive.
        /// Recommend the vertical value is always photo sensor center is standard
        /// </summary>
        /// <param name="v_value">Vertical universal length, phisically vertical</param>
        /// <returns>Horizontal value + Vertical value</returns>
        public double GetHorizontalAngleSpecialV(double v_value)
        {
            // Needs a lens reading to be present. It uses the caller's vertical value instead of
            // the stored level reading and ignores the measuring direction. Example: tilt 45
            // degrees, horizontal 1, reference 0 and v_value 2 give 1 / 0.7071 + 2 * 1, about
            // 3.414.
            double radians = _rollDataLens.LensDetectorValue.angleZYincl * Math.PI / 180;
            double h_value = _rollDataLens.LensDetectorValue.horizontal / Math.Cos(radians) - _laserRef.RefAngleHorizontal;
            // Only measurements forward
            return h_value + v_value  * Math.Sin(radians) / Math.Cos(radians);
        }
    }

    #endregion

    #region LASER REFERENCE

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("laserRef")]
    public class LaserReference
    {
        [YAXSerializableField()]
        [YAXOrder(1)]
        [YAXSerializeAs("refAngleHorizontal")]
        public double RefAngleHorizontal;

        [YAXSerializableField()]
        [YAXOrder(2)]
        [YAXSerializeAs("refAngleVertical")]
        public double RefAngleVertical;

        /// <summary>
        /// Defaults to zero angles, the state that ClearMeasurement restores.
        /// </summary>
        public LaserReference() : this(0,0) { }

        public LaserReference(double h, double v)
        {
            this.RefAngleHorizontal = h;
            this.RefAngleVertical = v;
        }

        /// <summary>
        /// Returns a new instance with the same two angles; Roll.Copy uses it so the copy does not
        /// share this reference.
        /// </summary>
        public LaserReference Copy()
        {
            return new LaserReference()
            {
                RefAngleHorizontal = this.RefAngleHorizontal,
                RefAngleVertical = this.RefAngleVertical
            };
        }
    }

    #endregion

    #region ROLL DATA PRISM

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("detector_values")]
    public class RollDataPrism
    {
        [YAXSerializableField()]
        [YAXOrder(1)]
        [YAXSerializeAs("levelValue")]
        public MachineLevelValue MachineLevelValue;
        [YAXSerializableField()]
        [YAXOrder(2)]
        [YAXSerializeAs("PSD_value_close")]
        public GeoDetectorValue PSDclose;
        [YAXSerializableField()]
        [YAXOrder(3)]
        [YAXSerializeAs("PSD_value_far")]
        public GeoDetectorValue PSDfar;

        /// <summary>
        /// Null readings stay null in the copy; present ones are copied through their own Copy
        /// methods instead of sharing the instances.
        /// </summary>
        public RollDataPrism Copy()
        {
            RollDataPrism dataPrism = new RollDataPrism();
            if (this.MachineLevelValue != null)
                dataPrism.MachineLevelValue = this.MachineLevelValue.Copy();
            if (this.PSDclose != null)
                dataPrism.PSDclose = this.PSDclose.Copy();
            if (this.PSDfar != null)
                dataPrism.PSDfar = this.PSDfar.Copy();

            return dataPrism;
        }
    }

    #endregion

    #region ROLL DATA LENS

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("detector_values")]
    public class RollDataLens
    {
        [YAXSerializableField()]
        [YAXOrder(1)]
        [YAXSerializeAs("levelValue")]
        public MachineLevelValue MachineLevelValue;
        [YAXSerializableField()]
        [YAXOrder(2)]
        [YAXSerializeAs("lensDetectorValue")]
        public LensDetectorValue LensDetectorValue;

        /// <summary>
        /// Same pattern as RollDataPrism.Copy, applied to the two lens-side readings.
        /// </summary>
        public RollDataLens Copy()
        {
            RollDataLens dataLens = new RollDataLens();

            if (MachineLevelValue != null)
                dataLens.MachineLevelValue = MachineLevelValue.Copy();
            if (LensDetectorValue != null)
                dataLens.LensDetectorValue = LensDetectorValue.Copy();

            return dataLens;
        }
    }

    #endregion
}
