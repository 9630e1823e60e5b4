/*
 * Bundles the parts of one straightness calculation: a tolerance, a reference handler, the
 * measurement points, statistics and a best-fit object, all wired to share the same point set and
 * handler. It also converts a multi-point radius into a diameter measured relative to the first
 * point.
 */
using System;

namespace Measurements.Straightness
{
    public class StraightnessCalculations
    {
        public class InsufficientDataException : ApplicationException
        {
            public InsufficientDataException() : base("At least two measurement points are required to access this object.")
            {
            }
        }

        StraightnessTolerance _tolerance;
        StraightnessReferenceHandler<IStraightnessMeasurementPoint> _referenceHandler;
        StraightnessMeasurementPoints _measurementPoints;
        StraightnessStatistics<IStraightnessMeasurementPoint> _statistics;
        StraightnessBestFit<IStraightnessMeasurementPoint> _bestFit;
        /// <summary>
        /// Added to relative diameters in GetMeanDiameter when it is non-zero; a value of zero
        /// leaves results relative to the first point.
        /// </summary>
        double _referenceDiameter;

        /// <summary>
        /// Order matters: the points need the handler and tolerance, the tolerance's SizeProvider
        /// is then pointed back at the points, creating a two-way link, and statistics and best fit
        /// are built last around the same points and handler.
        /// </summary>
        public StraightnessCalculations()
        {
            _tolerance = new StraightnessTolerance();
            _referenceHandler = new StraightnessReferenceHandler<IStraightnessMeasurementPoint>();
            _measurementPoints = new StraightnessMeasurementPoints(_referenceHandler, _tolerance);
            _tolerance.SizeProvider = _measurementPoints;
            _statistics = new StraightnessStatistics<IStraightnessMeasurementPoint>(_measurementPoints);
            _bestFit = new StraightnessBestFit<IStraightnessMeasurementPoint>(_measurementPoints, _referenceHandler);
        }

        public StraightnessBestFit<IStraightnessMeasurementPoint> BestFit { get { return _bestFit; } }
        public StraightnessMeasurementPoints MeasurementPoints { get { return _measurementPoints; } }
        public StraightnessStatistics<IStraightnessMeasurementPoint> Statistics { get { return _statistics; } }
        public StraightnessTolerance Tolerance { get { return _tolerance; } }
        public StraightnessReferenceHandler<IStraightnessMeasurementPoint> ReferenceHandler { get { return _referenceHandler; } }

        /// <summary>
        /// Empties only the point set; the tolerance, reference diameter and handler are not reset
        /// here.
        /// </summary>
        public void Clear() {
            _measurementPoints.Clear();
        }

        public double ReferenceDiameter
        {
            get
            {
                return _referenceDiameter;
            }
            set
            {
                _referenceDiameter = value;
            }
        }

        /// <summary>
        /// Calculates absolute diameter based on measurement point at given index and base measurement point
        /// </summary>
        /// <param name="selectedIndex">Index of the measurement point</param>
        /// <returns>Mean diameter, or NaN if not available</returns>
        public double GetMeanDiameter(int selectedIndex)
        {
            //Check for valid index
            if (selectedIndex < 0 || selectedIndex >= _measurementPoints.Count)
            {
                // Throws rather than returning NaN, so callers must keep the index within Count.
                throw new IndexOutOfRangeException("selectedIndex out of bounds!");
            }
            // The result is twice the radius difference from point 0, plus ReferenceDiameter when
            // that is non-zero. Example: base radius 10.00 and selected radius 10.02 give 0.04, or
            // 50.04 with ReferenceDiameter 50. A selected point or base point that is not
            // multi-point gives NaN.
            IStraightnessMeasurementPoint measurePoint = _measurementPoints[selectedIndex];
            if (measurePoint is StraightnessMeasurementPointMulti)
            {
                StraightnessMeasurementPointMulti multiMeasurePoint = measurePoint as StraightnessMeasurementPointMulti;
                StraightnessMeasurementPointMulti baseMeasurePoint = _measurementPoints[0] as StraightnessMeasurementPointMulti;
                if (baseMeasurePoint == null) return double.NaN;
                double basemean = baseMeasurePoint.MeanRadius;
                double mean = (multiMeasurePoint.MeanRadius - basemean) * 2;
                if (ReferenceDiameter != 0) mean += ReferenceDiameter;
                return mean;
            }
            return double.NaN;
        }
    }
}
