/*
 * Stores a vertical line and a horizontal line, each as an angle and an offset, used as thermal
 * compensation, and raises ThermalCompensationChanged when one is set. The four-argument setters
 * fit the line through two movable-foot values, taking the slope as the angle and the line's value
 * at the coupling distance DistanceC as the offset. The eight-argument setters do the same and
 * then subtract the line through two stationary-foot values, so the stored line is the movable
 * line relative to the stationary one.
 */
using System;

namespace Measurements.Shaft.Train
{
    public class TrainThermalCompensation : IOffsetAngle
    {
        /// <summary>
        /// Supplies DistanceC, the point at which offsets are evaluated; it is read on each set
        /// call, so a stored offset uses the value current at that time.
        /// </summary>
        ICouplingDistances _distances;

        double _verticalOffset;
        double _verticalAngle;
        double _horizontalOffset;
        double _horizontalAngle;

        internal TrainThermalCompensation(ICouplingDistances distances)
        {
            _distances = distances;
        }

        /// <summary>
        /// The movable overload must run first because it overwrites the fields, which the
        /// subtraction below then adjusts. The change event fires once from that call and again at
        /// the end.
        /// </summary>
        public void SetHorizontalThermalCompensation(
            TrainFoot stationaryFoot1, double stationaryValue1,
            TrainFoot stationaryFoot2, double stationaryValue2,
            TrainFoot movableFoot1, double movableValue1,
            TrainFoot movableFoot2, double movableValue2)
        {
            SetHorizontalThermalCompensation(movableFoot1, movableValue1, movableFoot2, movableValue2);

            // Example: stationary feet at distances 100 and 300 with values 0.1 and 0.5, and
            // DistanceC 0, give angle 0.4 / 200 = 0.002 and offset 0.1 - 0.002 * 100 = -0.1, the
            // line's value at DistanceC.
            var angle = (stationaryValue2 - stationaryValue1) / (stationaryFoot2.Distance - stationaryFoot1.Distance);
            var offset = stationaryValue1 - angle * (stationaryFoot1.Distance - this._distances.DistanceC);

            this._horizontalAngle -= angle;
            this._horizontalOffset -= offset;

            this.OnThermalCompensationChanged();
        }

        public void SetVerticalThermalCompensation(
            TrainFoot stationaryFoot1, double stationaryValue1,
            TrainFoot stationaryFoot2, double stationaryValue2,
            TrainFoot movableFoot1, double movableValue1,
            TrainFoot movableFoot2, double movableValue2)
        {
            SetVerticalThermalCompensation(movableFoot1, movableValue1, movableFoot2, movableValue2);

            var angle = (stationaryValue2 - stationaryValue1) / (stationaryFoot2.Distance - stationaryFoot1.Distance);
            var offset = stationaryValue1 - angle * (stationaryFoot1.Distance - this._distances.DistanceC);

            this._verticalAngle -= angle;
            this._verticalOffset -= offset;

            this.OnThermalCompensationChanged();
        }

        public void SetHorizontalThermalCompensation(TrainFoot movableFoot1, double movableValue1, TrainFoot movableFoot2, double movableValue2)
        {
            // Feet at the same distance make the divisor zero, which for doubles gives infinity or
            // NaN instead of an exception.
            _horizontalAngle = (movableValue2 - movableValue1) / (movableFoot2.Distance - movableFoot1.Distance);
            _horizontalOffset = movableValue1 - _horizontalAngle * (movableFoot1.Distance - this._distances.DistanceC);

            this.OnThermalCompensationChanged();
        }

        public void SetVerticalThermalCompensation(TrainFoot movableFoot1, double movableValue1, TrainFoot movableFoot2, double movableValue2)
        {
            _verticalAngle = (movableValue2 - movableValue1) / (movableFoot2.Distance - movableFoot1.Distance);
            _verticalOffset = movableValue1 - _verticalAngle * (movableFoot1.Distance - this._distances.DistanceC);

            this.OnThermalCompensationChanged();
        }

        #region IOffsetAngle Members

        /// <summary>
        /// Each setter raises the change event even when the value does not change.
        /// </summary>
        public double VerticalOffset
        {
            get { return _verticalOffset; }
            set
            {
                _verticalOffset = value;
                this.OnThermalCompensationChanged();
            }
        }

        public double VerticalAngle
        {
            get { return _verticalAngle; }
            set
            {
                _verticalAngle = value;
                this.OnThermalCompensationChanged();
            }
        }

        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
            set
            {
                _horizontalOffset = value;
                this.OnThermalCompensationChanged();
            }
        }

        public double HorizontalAngle
        {
            get { return _horizontalAngle; }
            set
            {
                _horizontalAngle = value;
                this.OnThermalCompensationChanged();
            }
        }

        #endregion


        public event EventHandler ThermalCompensationChanged;

        private void OnThermalCompensationChanged()
        {
            if (ThermalCompensationChanged != null)
                ThermalCompensationChanged(this, new EventArgs());
        }
    }
}
