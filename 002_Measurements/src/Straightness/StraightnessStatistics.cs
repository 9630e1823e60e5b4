/*
 * Computes summary figures over the point set it is given: the spread (population standard
 * deviation and RMS), the mean, the extremes and the peak-to-peak of the reference-corrected
 * values, and waviness from the raw values. Every property reads the point arrays afresh on each
 * call, so results follow the current reference line with nothing cached. Extremes come from a
 * sorted copy with duplicates merged. Apart from the maximum waviness, the scalar figures return 0
 * on an empty set. Waviness slides a window along the points, draws a chord between the window's
 * ends and records the largest interior deviation at the window's middle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Straightness
{
    public class StraightnessStatistics<T> where T : class, IStraightnessPoint
    {
        IStraightnessMeasurementPoints<T> _measurementPoints;
        internal StraightnessStatistics(IStraightnessMeasurementPoints<T> measurementPoints)
        {
            _measurementPoints = measurementPoints;
        }

        public double VerticalStandardDeviation
        {
            get { return StandardDeviation(_measurementPoints.VerticalValues); }
        }

        public double HorizontalStandardDeviation
        {
            get { return StandardDeviation(_measurementPoints.HorizontalValues); }
        }

        public double VerticalRMS
        {
            get { return RMS(_measurementPoints.VerticalValues); }
        }

        public double HorizontalRMS
        {
            get { return RMS(_measurementPoints.HorizontalValues); }
        }

        /// <summary>
        /// Gets the maximum vertical value
        /// </summary>
        public double VerticalMax
        {
            get
            {
                // The sorted list ascends, so its last entry is the largest value; with no points
                // 0 is returned instead.
                var list = VerticalValuesBySize;
                if (list.Count > 0)
                    return list[list.Count - 1];

                return 0;
            }
        }

        /// <summary>
        /// Gets the maximum horizontal value
        /// </summary>
        public double HorizontalMax
        {
            get
            {
                var list = HorizontalValuesBySize;
                if (list.Count > 0)
                    return list[list.Count - 1];

                return 0;
            }
        }

        /// <summary>
        /// Gets the minimum value of vertical bestfit values
        /// </summary>
        public double VerticalMin
        {
            get
            {
                var list = VerticalValuesBySize;
                if (list.Count > 0)
                    return list[0];

                return 0;
            }
        }

        /// <summary>
        /// Gets the minimum value of horizontal bestfit values
        /// </summary>
        public double HorizontalMin
        {
            get
            {
                var list = HorizontalValuesBySize;
                if (list.Count > 0)
                    return list[0];

                return 0;
            }
        }

        /// <summary>
        /// Calculates the vertical PeakToPeak value
        /// </summary>
        public double VerticalPeakToPeak
        {
            get
            {
                var list = VerticalValuesBySize;
                // Merging duplicates while sorting leaves the extremes unchanged; for the values
                // -0.02, 0.01 and 0.03 the result is 0.05.
                if (list.Count > 0)
                    return list[list.Count - 1] - list[0];

                return 0;
            }
        }

        /// <summary>
        /// Calculates the horizontal PeakToPeak value
        /// </summary>
        public double HorizontalPeakToPeak
        {
            get
            {
                var list = HorizontalValuesBySize;
                if (list.Count > 0)
                    return list[list.Count - 1] - list[0];

                return 0;
            }
        }

        /// <summary>
        /// Calculates the average of vertical bestfit values
        /// </summary>
        public double VerticalAverage
        {
            get { return Mean(_measurementPoints.VerticalValues); }
        }

        /// <summary>
        /// Calculates the average of horizontal bestfit values
        /// </summary>
        public double HorizontalAverage
        {
            get { return Mean(_measurementPoints.HorizontalValues); }
        }

        public double[] HorizontalWaviness(int wavinessLength)
        {
            return Waviness(_measurementPoints.DistancesWithValues,
                            _measurementPoints.HorizontalRawValues, wavinessLength);
        }

        public double[] VerticalWaviness(int wavinessLength)
        {
            return Waviness(_measurementPoints.DistancesWithValues,
                            _measurementPoints.VerticalRawValues, wavinessLength);
        }
        public double MaxHorizontalWaviness(int wavinessLength)
        {
            double[] hWavinessArray = HorizontalWaviness(wavinessLength);
            // Seeded from the first element. When waviness isn't defined the array is all zeros
            // and the result is 0, and with no points reading element zero throws.
            double maxHWaviness = hWavinessArray[0];
            for (int i = 1; i < hWavinessArray.Length; i++)
            {
                maxHWaviness = Math.Max(maxHWaviness, hWavinessArray[i]);
            }

            return maxHWaviness;
        }

        public double MaxVerticalWaviness(int wavinessLength)
        {
            double[] vWavinessArray = VerticalWaviness(wavinessLength);
            double maxVWaviness = vWavinessArray[0];
            for (int i = 1; i < vWavinessArray.Length; i++)
            {
                maxVWaviness = Math.Max(maxVWaviness, vWavinessArray[i]);
            }

            return maxVWaviness;
        }

        public bool IsWavinessDefined(int wavinessLength)
        {
            // A window spans wavinessLength + 2 points (its two chord ends and the points
            // between), so fewer points give no window at all. The horizontal array's length is
            // used for both axes, since both arrays have one entry per point.
            return _measurementPoints.HorizontalRawValues.Length >=
                wavinessLength + 2;
        }

        private double[] Waviness(double[] x, double[] y, int wavinessLength)
        {
            double[] ret = new double[x.Length];
            if (!IsWavinessDefined(wavinessLength))
                return ret;
            int wavinessUpto = wavinessLength;
            int end = x.Length;
            // With 5 points and wavinessLength 2 the loop runs for ii 0 and 1: the windows are
            // 0..3 and 1..4, the results land at indices 1 and 2, and entries 0, 3 and 4 stay 0.
            for (int ii = 0; ii < end - wavinessUpto - 1; ii++)
            {
                int first = ii;
                int next = ii + wavinessUpto + 1;
                // For an odd wavinessLength such as 3 this is the exact centre of the five-point
                // window; for an even one it falls just before the centre.
                int mid = ii + (wavinessUpto + 1) / 2;

                //line is ax1 + b
                double x1 = x[next];
                double x0 = x[first];
                double y1 = y[next];
                double y0 = y[first];
                // The chord runs through the window's two end points, so their deviation is zero
                // and only the interior points from first + 1 to next - 1 are checked.
                double a = (y1 - y0) / (x1 - x0);
                double b = y0 - a * x0;

                //Get maximum distance in pairs
                double max = Math.Abs(y[first + 1] - (a * x[first + 1] + b));
                for (int jj = first + 2; jj < next; jj++)
                {
                    double current = Math.Abs(y[jj] - (a * x[jj] + b));
                    max = Math.Max(max, current);
                }
                // Mid grows by one with ii, so each window writes a different index even though
                // the windows overlap.
                ret[mid] = max;
            }
            return ret;
        }

        private double StandardDeviation(IList<double> list)
        {
            // Fewer than two values give 0. The variance is divided by the count, not count - 1,
            // so this is the population deviation: the values 1 and 3 give mean 2 and a result of
            // 1.
            if(list == null || list.Count < 2)
                return 0.0;

            double listMean = 0;
            for (int i = 0; i < list.Count; i++)
            {
                listMean += list[i];
            }
            listMean /= list.Count;

            //find variance
            double variance = 0;
            for (int i = 0; i < list.Count; i++)
            {
                variance += (list[i] - listMean) * (list[i] - listMean);
            }
            return Math.Sqrt(variance / list.Count);
        }

        private double RMS(IList<double> list)
        {
            if(list.Count < 1)
                return 0.0;

            //find RMS
            double sqrsum = 0;
            for (int i = 0; i < list.Count; i++)
            {
                sqrsum += list[i] * list[i];
            }
            // RMS is taken about zero, not about the mean: the values 1 and 3 give sqrt(5), about
            // 2.236.
            return Math.Sqrt(sqrsum / list.Count);
        }

        private double Mean(IList<double> list)
        {
            if(list.Count < 1)
                return 0.0;

            double sum = 0;
            foreach (var v in list)
            {
                sum += v;
            }

            return sum/list.Count;
        }

        internal IList<double> HorizontalValuesBySize
        {
            // The keys both sort and deduplicate: 0.2, -0.1, 0.2 become -0.1, 0.2, and Values
            // returns them in ascending order.
            get { var vals = new SortedList<double,double>();
                  foreach (var v in _measurementPoints.HorizontalValues)
                  {
                      if(!vals.ContainsKey(v))
                          vals.Add(v,v);
                  }
                return vals.Values;
            }
        }

        internal IList<double> VerticalValuesBySize
        {
            get { var vals = new SortedList<double, double>();
                foreach (var v in _measurementPoints.VerticalValues)
                {
                    if (!vals.ContainsKey(v))
                        vals.Add(v, v);
                }
                return vals.Values; 
            }
        }

    }
}
