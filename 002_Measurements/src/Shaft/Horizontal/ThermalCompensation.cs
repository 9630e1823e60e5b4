/*
 * Holds four ThermalCompensationSide objects: a stationary and a movable side, each in the
 * horizontal and the vertical direction. It combines them into IOffsetAngle values, with offsets
 * as movable minus stationary and angles as their sum. ClearAll resets all four.
 */
using System.Collections.Generic;


namespace Measurements.Shaft.Horizontal
{
    public class ThermalCompensation : IOffsetAngle
    {
        private ThermalCompensationSide _stationaryHorizontal;
        private ThermalCompensationSide _stationaryVertical;
        private ThermalCompensationSide _movableHorizontal;
        private ThermalCompensationSide _movableVertical;

        public ThermalCompensation(Distances distances)
        {
            // Stationary sides are built with true and movable sides with false.
            _stationaryHorizontal = new ThermalCompensationSide(true);
            _stationaryVertical = new ThermalCompensationSide(true);
            _movableHorizontal = new ThermalCompensationSide(false);
            _movableVertical = new ThermalCompensationSide(false);
        }

        public void ClearAll()
        {
            List<ThermalCompensationSide> list = new List<ThermalCompensationSide>();
            list.Add(_movableHorizontal);
            list.Add(_movableVertical);
            list.Add(_stationaryHorizontal);
            list.Add(_stationaryVertical);
            foreach (ThermalCompensationSide thSd in list)
            {
                thSd.ClearAll();
            }
        }

        public ThermalCompensationSide StationaryHorizontal
        {
            get { return _stationaryHorizontal; }
        }

        public ThermalCompensationSide StationaryVertical
        {
            get { return _stationaryVertical; }
        }

        public ThermalCompensationSide MovableHorizontal
        {
            get { return _movableHorizontal; }
        }

        public ThermalCompensationSide MovableVertical
        {
            get { return _movableVertical; }
        }

        public double VerticalOffset
        {
            // A movable offset of 0.30 and a stationary offset of 0.10 give 0.20. The properties
            // read the sides on each call, so any change to a side shows at once.
            get { return _movableVertical.Offset - StationaryVertical.Offset; }
        }
	    // measureing angle v12, figure 13
        public double VerticalAngle
        {
            // Angles add rather than subtract, so 0.002 and -0.0005 give 0.0015.
            get { return _movableVertical.Angle + _stationaryVertical.Angle; }
        }

        public double HorizontalOffset
        {
            get { return _movableHorizontal.Offset - _stationaryHorizontal.Offset; }
        }
	    // measureing angle v9, figure 6
        public double HorizontalAngle
        {
            get { return _movableHorizontal.Angle + _stationaryHorizontal.Angle; }
        }
    }
}
