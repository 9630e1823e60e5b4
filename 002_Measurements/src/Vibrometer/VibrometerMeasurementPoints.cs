/*
 * Builds a fixed grid of vibration points: four positions keyed 1 to 4, each with Horizontal,
 * Vertical and Axial axes, twelve points in all, every one created with the same Vibrometer. Reset
 * passes down from the container to each position and on to every point. Both dictionaries are
 * exposed directly, so callers reach a point as Positions[n].Axis[axis].
 */
using System.Collections.Generic;

using Measurements.Utilities.Xml;

namespace Measurements.Vibrometer
{
    public class VibrometerMeasurementPoints
    {
        Dictionary<int, VibrometerMeasurementPosition> _positions;

        public Dictionary<int, VibrometerMeasurementPosition> Positions
        {
            get { return _positions; }
        }

        public VibrometerMeasurementPoints(Vibrometer application)
        {
            _positions = new Dictionary<int, VibrometerMeasurementPosition>();
            // Each key matches the position number given to that position's points.
            _positions.Add(1, new VibrometerMeasurementPosition(application, 1));
            _positions.Add(2, new VibrometerMeasurementPosition(application, 2));
            _positions.Add(3, new VibrometerMeasurementPosition(application, 3));
            _positions.Add(4, new VibrometerMeasurementPosition(application, 4));
        }


        /// <summary>
        /// Clears the point values only; the twelve entries stay in place.
        /// </summary>
        public void Reset()
        {
            foreach (VibrometerMeasurementPosition m in _positions.Values)
            {
                m.Reset();
            }
        }

    }

    public class VibrometerMeasurementPosition
    {
        Dictionary<VibrometerPointAxis, VibrometerMeasurementPoint> _axis;

        


        /// <summary>
        /// Creates one point per axis, each carrying this position number and its axis.
        /// </summary>
        public VibrometerMeasurementPosition(Vibrometer application, int? position)
        {
            _axis = new Dictionary<VibrometerPointAxis, VibrometerMeasurementPoint>();
            _axis.Add(VibrometerPointAxis.Horizontal, new VibrometerMeasurementPoint(application, position, VibrometerPointAxis.Horizontal));
            _axis.Add(VibrometerPointAxis.Vertical, new VibrometerMeasurementPoint(application, position, VibrometerPointAxis.Vertical));
            _axis.Add(VibrometerPointAxis.Axial, new VibrometerMeasurementPoint(application, position, VibrometerPointAxis.Axial));
        }

        public void Reset()
        {
            foreach (VibrometerMeasurementPoint m in _axis.Values)
            {
                m.Reset();
            }
        }

        public Dictionary<VibrometerPointAxis, VibrometerMeasurementPoint> Axis
        {
            get { return _axis; }
        }

        
    }
}
