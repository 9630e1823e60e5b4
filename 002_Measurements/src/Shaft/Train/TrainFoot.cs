/*
 * Represents one foot of a machine as a straightness point, placed by its Distance along the
 * train. Its raw heights come from the coupling to its machine's left: that coupling's cumulative
 * offset, carried along its angle out to the foot's distance. They are cached until ResetCache.
 * The shared reference handler turns raw heights into values relative to the reference points and
 * records whether this foot is one of them.
 */
using Measurements.Straightness;
using System;

namespace Measurements.Shaft.Train {
    public class TrainFoot : IStraightnessPoint {
        private TrainMachine _machine;
        private StraightnessReferenceHandler<TrainFoot> _referenceHandler;
        private double _distance;

        #region Cached values

        private double? _verticalRawValue;
        private double? _horizontalRawValue;
        #endregion

        public event EventHandler DistanceChanged;

        private void OnDistanceChanged() {
            if (DistanceChanged != null) {
                DistanceChanged(this, EventArgs.Empty);
            }
        }
        public TrainFoot(TrainMachine machine, StraightnessReferenceHandler<TrainFoot> referenceHandler) {
            _machine = machine;
            _referenceHandler = referenceHandler;
        }

        /// <summary>
        /// A reference foot's distance shapes the reference line, so the handler recomputes before
        /// listeners are told. The cached raw values are cleared only by ResetCache.
        /// </summary>
        public double Distance {
            get { return _distance; }
            set {
                _distance = value;
                if (IsReferencePoint) {
                    _referenceHandler.UpdateReferencePointCalculations();
                }
                OnDistanceChanged();
            }
        }

        /// <summary>
        /// Set only on initialization
        /// </summary>
        public TrainMachine Machine {
            get { return _machine; }
            set { _machine = value; }
        }

        /// <summary>
        /// Any node before the machine counts here. LeftCoupling returns that node only if it is a
        /// TrainCoupling, otherwise null.
        /// </summary>
        public bool HasLeftCoupling {
            get {
                return _machine.Node.Previous != null;
            }
        }

        public TrainCoupling LeftCoupling {
            get {
                if (_machine.Node.Previous != null) {
                    return _machine.Node.Previous.Value as TrainCoupling;
                }
                return null;
            }
        }

        public bool HasRightCoupling {
            get {
                return _machine.Node.Next != null;
            }
        }

        public TrainCoupling RightCoupling {
            get {
                if (_machine.Node.Next != null) {
                    return _machine.Node.Next.Value as TrainCoupling;
                }
                return null;
            }
        }

        public double HorizontalValue {
            get { return _referenceHandler.GetHorizontalReferenceValue(Distance, HorizontalRawValue); }
        }

        public double VerticalValue {
            get { return _referenceHandler.GetVerticalReferenceValue(Distance, VerticalRawValue); }
        }

        /// <summary>
        /// With Sindex 0, a left offset of 0.2, an angle of 0.001, DistanceC 100 and a foot
        /// Distance of 400 give 0.2 + 300 * 0.001 = 0.5. With Sindex 1 the term is negated, giving
        /// -0.1. Feet on a machine with nothing to its left read 0.
        /// </summary>
        public double VerticalRawValue {
            get {
                if (!_verticalRawValue.HasValue) {
                    if (HasLeftCoupling) {
                        double weirdSindexChange = Machine.Sindex == 0 ? 1 : -1;
                        _verticalRawValue = LeftCoupling.VerticalOffset + weirdSindexChange * (Distance - LeftCoupling.DistanceC) * LeftCoupling.VerticalAngle;
                    }
                    else {
                        _verticalRawValue = 0;
                    }
                }
                return _verticalRawValue.Value;
            }
        }

        public double HorizontalRawValue {
            get {
                if (!_horizontalRawValue.HasValue) {
                    if (HasLeftCoupling) {
                        double weirdSindexChange = Machine.Sindex == 0 ? 1 : -1;
                        _horizontalRawValue = LeftCoupling.HorizontalOffset + weirdSindexChange * (Distance - LeftCoupling.DistanceC) * LeftCoupling.HorizontalAngle;
                    }
                    else {
                        _horizontalRawValue = 0;
                    }
                }
                return _horizontalRawValue.Value;
            }
        }

        /// <summary>
        /// The setter calls the handler only when the state actually changes, so repeating the same
        /// value does nothing.
        /// </summary>
        public bool IsReferencePoint {
            get { return _referenceHandler.IsReferencePoint(this); }
            set {
                if (value && !IsReferencePoint) {
                    _referenceHandler.SetReferencePoint(this);
                }
                else if (!value && IsReferencePoint) {
                    _referenceHandler.UnsetReferencePoint(this);
                }
            }
        }

        /// <summary>
        /// Always zero; assigned values are discarded.
        /// </summary>
        public double HorizontalReferenceOffset {
            get { return 0; }
            set { }
        }

        public double VerticalReferenceOffset {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Forces both raw values to be recomputed from the left coupling on their next read.
        /// </summary>
        internal void ResetCache() {
            _horizontalRawValue = null;
            _verticalRawValue = null;
        }
    }
}
