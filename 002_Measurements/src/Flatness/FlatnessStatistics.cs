/*
 * Computes summary statistics over the Value of every measured point of an IFlatnessPoints source,
 * such as a flatness section. Each property rebuilds the value array from the source's
 * MeasuredPoints on every read. The results therefore follow the current readings and reference
 * plane, at the cost of one pass per property.
 */
using System.Collections.Generic;
using System.Linq;
using Measurements.Utilities.Calculations;
using Measurements.Common;

namespace Measurements.Flatness
{
    public class FlatnessStatistics<T> where T : class, IReferencePlanePoint
    {
        private IFlatnessPoints<T> _points;

        /// <summary>
        /// Only a reference to the source is kept; no values are cached.
        /// </summary>
        public FlatnessStatistics(IFlatnessPoints<T> points)
        {
            this._points = points;
        }

        public double[] PointsArray
        {
            get
            {
                // Unmeasured points are left out rather than counted as zero, and the order
                // follows MeasuredPoints.
                IList<T> pointsSelection = _points.MeasuredPoints;
                double[] points = new double[pointsSelection.Count];
                for (int i = 0; i < pointsSelection.Count; ++i)
                {
                    points[i] = (pointsSelection[i].Value);
                }
                return points;
            }
        }

        public double Max
        {
            get
            {
                return Statistics.Max(this.PointsArray);
            }

        }

        public double Min
        {
            get
            {
                return Statistics.Min(this.PointsArray);
            }
        }

        public double PeakToPeak
        {
            get
            {
                return Statistics.PeakToPeak(this.PointsArray);
            }
        }

        public double Stddev
        {
            get
            {
                return Statistics.Stddev(this.PointsArray);
            }
        }

        public double Avdev 
        {
            get
            {
                return Statistics.Avdev(this.PointsArray);
            }
        }

        public double Average
        {
            get
            {
                return Statistics.Average(this.PointsArray);
            }
        }

        public double RMS
        {
            get
            {
                return Statistics.RMS(this.PointsArray);
            }
        }
    }
}
