/*
 * Models one coupling in the train and derives its cumulative offset and angle. The coupling's own
 * part is the measured values plus a correction delta plus thermal compensation, read through
 * nested SumOffsetAngle objects. Cumulative values add the left coupling's results, carried along
 * its angle across the gap between the two couplings. They are cached until ResetCache, which
 * passes the reset down the train and ends by refreshing the shared reference handler. When a new
 * measurement arrives, the change is handed as a delta to a neighbouring coupling chosen by
 * Adjustment.
 */
using Measurements.Straightness;
using System;
using System.Collections.Generic;

namespace Measurements.Shaft.Train {
    public class TrainCoupling : ICouplingDistances, IShaftDistances, IOffsetAngle, ITrainObject {
        private StraightnessReferenceHandler<TrainFoot> _referenceHandler;
        private ShaftEnd _stationaryShaftEnd;
        private ShaftEnd _movableShaftEnd;
        private OffsetAngle _measuredOffsetAngle;
        private SumOffsetAngle _couplingOffsetAngle;
        private MeasurementAdjustment _adjustment;
        private double _distanceC;
        private double _distanceS;
        private double _distanceM;
        private double _diameter;

        private TrainThermalCompensation _thermalCompensation;
        private ShaftTolerances _tolerances;

        #region Cached values
        private double? _verticalOffset;
        private double? _verticalAngle;
        private double? _horizontalOffset;
        private double? _horizontalAngle;

        /// <summary>
        /// Measured values as they stood at the last change, used to work out how far a new
        /// measurement moved.
        /// </summary>
        OffsetAngleCalculations _measureOffsetAngleBeforeChange = new OffsetAngleCalculations();
        /// <summary>
        /// Correction added by a neighbouring coupling. It is emptied whenever this coupling gets a
        /// new measurement.
        /// </summary>
        OffsetAngleCalculations _delta = new OffsetAngleCalculations();
        #endregion

        public TrainCoupling(StraightnessReferenceHandler<TrainFoot> referenceHandler) {
            _measuredOffsetAngle = new OffsetAngle(this);
            _measuredOffsetAngle.OffsetAngleChanged += new EventHandler(_offsetAngle_MeasureOffsetAngleChanged);
            _thermalCompensation = new TrainThermalCompensation(this);
            _thermalCompensation.ThermalCompensationChanged += new EventHandler(_thermalCompensation_ThermalCompensationChanged);
            // The composite reads its three parts on each access, so changes in measurement, delta
            // or thermal compensation reach it without rebuilding. Tolerances is built on this
            // same instance.
            _couplingOffsetAngle = new SumOffsetAngle(new SumOffsetAngle(_measuredOffsetAngle, _delta), _thermalCompensation);
            _tolerances = new ShaftTolerances(_couplingOffsetAngle);
            _stationaryShaftEnd = new ShaftEnd(this, true, referenceHandler);
            _movableShaftEnd = new ShaftEnd(this, false, referenceHandler);
            _referenceHandler = referenceHandler;
        }

        private void _thermalCompensation_ThermalCompensationChanged(object sender, EventArgs e) {
            ResetCache();
        }

        /// <summary>
        /// Builds a new composite over the same three parts. Tolerances keeps the instance it was
        /// created with.
        /// </summary>
        public void UpdateCouplingAngle() {
            _couplingOffsetAngle = new SumOffsetAngle(new SumOffsetAngle(_measuredOffsetAngle, _delta), _thermalCompensation);
        }

        public ShaftEnd StationaryShaftEnd {
            get { return _stationaryShaftEnd; }
        }

        public ShaftEnd MovableShaftEnd {
            get { return _movableShaftEnd; }
        }

        public OffsetAngle MeasureOffsetAngle {
            get { return _measuredOffsetAngle; }
        }


        public IOffsetAngle CouplingOffsetAngle {
            get { return _couplingOffsetAngle; }
        }

        public MeasurementAdjustment Adjustment {
            get { return _adjustment; }
            set { _adjustment = value; }
        }

        /// <summary>
        /// deltaChange = previous measurement + pending delta - new measurement. A previous
        /// horizontal angle of 0.003 with no delta and a new value of 0.001 gives 0.002. The delta
        /// is cleared and the snapshot retaken first, so the next event reports only the next step.
        /// </summary>
        private void _offsetAngle_MeasureOffsetAngleChanged(object sender, EventArgs e) {

            OffsetAngleCalculations deltaChange = new OffsetAngleCalculations(_measureOffsetAngleBeforeChange);
            deltaChange.Add(_delta);
            deltaChange.Subtract(_measuredOffsetAngle);

            _delta.Clear();
            _measureOffsetAngleBeforeChange = new OffsetAngleCalculations(_measuredOffsetAngle);

            // With no adjustment the change passes to the next coupling on the right, with its
            // offset extended along the angle. An angle change of 0.002 across couplings 500 apart
            // adds 1.0 to the offset change.
            if (HasRightCoupling && Adjustment == MeasurementAdjustment.NoAdjustment) {
                deltaChange.HorizontalOffset += deltaChange.HorizontalAngle * (RightCoupling.DistanceC - DistanceC);
                deltaChange.VerticalOffset += deltaChange.VerticalAngle * (RightCoupling.DistanceC - DistanceC);
                RightCoupling.AddDeltaOffsetAngle(deltaChange);
                ResetCache();
            }
            else if (HasLeftCoupling && Adjustment == MeasurementAdjustment.AdjustmentToTheLeft) {

                //Adjust back to the start of the line when moving machine is at the first coupling in the train.
                double weirdSindexChange = Sindex == 0 ? 1 : -1;
                // The distance term is negated unless Sindex is 0, the same sign rule used by the
                // cumulative offsets below.
                deltaChange.HorizontalOffset += deltaChange.HorizontalAngle * weirdSindexChange * (LeftCoupling.DistanceC - DistanceC);
                deltaChange.VerticalOffset += deltaChange.VerticalAngle * weirdSindexChange * (LeftCoupling.DistanceC - DistanceC);
                LeftCoupling.AddDeltaOffsetAngle(deltaChange);
                // Only the left coupling's cache is reset here, because it is the one whose delta
                // changed.
                LeftCoupling.ResetCache();

            }
            else if (HasLeftCoupling == false && Adjustment == MeasurementAdjustment.AdjustmentToTheLeft) {
                // No neighbour takes the change, so the new measurement simply takes effect here.
                ResetCache();
            }
            else {
                ResetCache();
            }
        }

        public IOffsetAngle Delta {
            get { return _delta; }
        }

        /// <summary>
        /// Deltas accumulate until this coupling's own measurement next changes.
        /// </summary>
        internal void AddDeltaOffsetAngle(IOffsetAngle delta) {
            _delta.Add(delta);
        }

        /// <summary>
        /// True when the absolute values of the four delta components sum above 1e-9, so tiny
        /// floating-point residues do not count as compensated.
        /// </summary>
        public bool IsCompensated {
            get { return Math.Abs(AbsoluteSum(_delta)) > 0.000000001d; }
        }

        double AbsoluteSum(IOffsetAngle offsetAngle) {
            return Math.Abs(offsetAngle.HorizontalAngle) +
                Math.Abs(offsetAngle.VerticalAngle) +
                Math.Abs(offsetAngle.HorizontalOffset) +
                Math.Abs(offsetAngle.VerticalOffset);
        }

        public double DistanceC {
            get { return _distanceC; }
            set {
                _distanceC = value;
                ResetCache();
            }
        }

        public double DistanceS {
            get { return _distanceS; }
            set {
                _distanceS = value;
                ResetCache();
            }
        }

        public double DistanceM {
            get { return _distanceM; }
            set {
                _distanceM = value;
                ResetCache();
            }
        }

        /// <summary>
        /// With S = 10, C = 20 and M = 30, DistanceSM is 20 and DistanceSC is 10.
        /// </summary>
        public double DistanceSM {
            get { return _distanceM - _distanceS; }
        }


        public double DistanceSC {
            get { return _distanceC - _distanceS; }
        }

        public double Diameter {
            get { return _diameter; }
            set { _diameter = value; }
        }

        /// <summary>
        /// Angle times diameter, computed on each read, so changing Diameter needs no cache reset.
        /// </summary>
        public double HorizontalGap {
            get { return CouplingOffsetAngle.HorizontalAngle * Diameter; }
        }

        public double VerticalGap {
            get { return CouplingOffsetAngle.VerticalAngle * Diameter; }
        }

        /// <summary>
        /// Objects alternate, so the next coupling sits two nodes along. The `as` cast makes
        /// RightCoupling null if that node is not a coupling. Node must already be set.
        /// </summary>
        private bool HasRightCoupling {
            get {
                return Node.Next != null && Node.Next.Next != null;
            }
        }

        private TrainCoupling RightCoupling {
            get {
                return Node.Next.Next.Value as TrainCoupling;
            }
        }

        /// <summary>
        /// Mirrors HasRightCoupling: the previous coupling is two nodes back.
        /// </summary>
        public bool HasLeftCoupling {
            get {
                return Node.Previous != null && Node.Previous.Previous != null;
            }
        }

        public TrainCoupling LeftCoupling {
            get {
                return Node.Previous.Previous.Value as TrainCoupling;
            }
        }

        private TrainMachine LeftMachine {
            get {
                return Node.Previous.Value as TrainMachine;
            }
        }

        private TrainMachine RightMachine {
            get {
                return Node.Next.Value as TrainMachine;
            }
        }

        public TrainThermalCompensation ThermalCompensation {
            get { return _thermalCompensation; }
        }

        public ShaftTolerances Tolerances {
            get { return _tolerances; }
        }

        /// <summary>
        /// Own offset plus the left coupling's cumulative offset, extended by its cumulative angle
        /// over the gap between the couplings, with the sign flipped when Sindex is not 0. With
        /// Sindex 0, a left offset of 0.1, a left angle of 0.002 and DistanceC of 1500 against
        /// 1000, this adds 0.1 + 500 * 0.002 = 1.1. The recursion walks left to the first coupling.
        /// </summary>
        public double VerticalOffset {
            get {
                if (!_verticalOffset.HasValue) {
                    _verticalOffset = CouplingOffsetAngle.VerticalOffset;
                    if (HasLeftCoupling) {
                        double weirdSindexChange = Sindex == 0 ? 1 : -1;
                        _verticalOffset += LeftCoupling.VerticalOffset + weirdSindexChange * (DistanceC - LeftCoupling.DistanceC)  * LeftCoupling.VerticalAngle;
                    }
                }
                return _verticalOffset.Value;
            }
        }

        /// <summary>
        /// Own angle plus the left coupling's cumulative angle, cached until ResetCache.
        /// </summary>
        public double VerticalAngle {
            get {
                if (!_verticalAngle.HasValue) {
                    _verticalAngle = CouplingOffsetAngle.VerticalAngle;
                    if (HasLeftCoupling) {
                        _verticalAngle += LeftCoupling.VerticalAngle;
                    }
                }
                return _verticalAngle.Value;
            }
        }

        public double HorizontalOffset {
            get {
                if (!_horizontalOffset.HasValue) {
                    _horizontalOffset = CouplingOffsetAngle.HorizontalOffset;
                    if (HasLeftCoupling) {
                        double weirdSindexChange = Sindex == 0 ? 1 : -1;
                        _horizontalOffset += LeftCoupling.HorizontalOffset + weirdSindexChange * (DistanceC - LeftCoupling.DistanceC) * LeftCoupling.HorizontalAngle;
                    }
                }
                return _horizontalOffset.Value;
            }
        }

        public double HorizontalAngle {
            get {
                if (!_horizontalAngle.HasValue) {
                    _horizontalAngle = CouplingOffsetAngle.HorizontalAngle;
                    if (HasLeftCoupling) {
                        _horizontalAngle += LeftCoupling.HorizontalAngle;
                    }
                }
                return _horizontalAngle.Value;
            }
        }

        private LinkedListNode<ITrainObject> _node;
        public LinkedListNode<ITrainObject> Node {
            get { return _node; }
            set { _node = value; }
        }

        /// <summary>
        /// Either 0 or 1, 0 stands for stationary at the start of a train
        /// </summary>
        private int _sindex;
        public int Sindex {
            get { return _sindex; }
            set { _sindex = value; }
        }

        private Boolean HasCachedValues {
            get {
                return
                _verticalAngle.HasValue ||
                _verticalOffset.HasValue ||
                _horizontalAngle.HasValue ||
                _horizontalOffset.HasValue;
            }
        }

        /// <summary>
        /// If totals are cached, they are cleared and the reset passes to the next train object, so
        /// values built on this coupling are dropped too. At the end of the train the reference
        /// handler recomputes instead. With nothing cached, the handler is refreshed here and the
        /// reset goes no further.
        /// </summary>
        public void ResetCache() {
            if (HasCachedValues) {
                _verticalAngle = null;
                _verticalOffset = null;
                _horizontalAngle = null;
                _horizontalOffset = null;
                if (Node.Next != null && Node.Next.Value != null) {
                    this.Node.Next.Value.ResetCache();
                }
                else {
                    _referenceHandler.UpdateReferencePointCalculations();
                }
            }
            else {
                _referenceHandler.UpdateReferencePointCalculations();
            }
        }
    }
}
