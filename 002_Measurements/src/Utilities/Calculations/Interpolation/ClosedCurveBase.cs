/*
 * Holds a closed curve's segments and samples the curve at evenly spaced positions across the
 * segments.
 */
using System.Collections.Generic;

namespace Measurements.Utilities.Calculations.Interpolation
{
    public abstract class ClosedCurveBase
    {
        protected List<ISplineSegment> segments = new List<ISplineSegment>();

        protected abstract void GenerateSegments(PointD[] points);
        public PointD[] GeneratePoints(int length)
        {
            PointD[] points = new PointD[length];

            for (int i = 0; i < length; i++)
            {
                // With 4 segments and length 10, i = 3 gives location 1.2, which selects segment 1
                // at t = 0.2. location always stays below segments.Count.
                double location = ((double)i / length) * segments.Count;
                int currentSegment = (int)location;
                double t = location % 1d;
                PointD point = segments[currentSegment].EvaluateAt(t);
                points[i] = point;
            }
            return points;
        }
    }
}
