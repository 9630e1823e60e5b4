/*
 * Fits reference lines to straightness measurements, one for the vertical values and one for the
 * horizontal values, each as a function of measurement distance. Results go to the shared
 * reference handler, either as a slope and offset or as a chosen pair of reference points. Every
 * method reads the distance and raw-value arrays from the measurement-points object given to the
 * constructor, so those arrays must describe the same points in the same order. The peak-to-peak
 * fits first find, by bisection, the slope that minimises the spread of residuals, then choose an
 * offset that puts all points below the line, above it, centred on it or averaging to zero. Other
 * paths use least squares, constrained least squares, or a search over lines through pairs of
 * measured points. A custom line is kept as two endpoints per axis, which InitCustomReference
 * seeds and MoveRefPoint1/2 shift, each time sending the recomputed line to the handler.
 */
using System;
using System.Linq;
using Measurements.Utilities;
using Measurements.Utilities.Calculations;

namespace Measurements.Straightness
{
    /// <summary>
    /// T must be a reference type implementing IStraightnessPoint; this class touches points only
    /// through the measurement-points and reference-handler objects.
    /// </summary>
    public class StraightnessBestFit<T> where T : class, IStraightnessPoint
    {
        /// <summary>
        /// Receives every result computed here; no method in this class reads anything back from
        /// it.
        /// </summary>
        StraightnessReferenceHandler<T> _referencePoints;
        /// <summary>
        /// Source of distances and raw values; each method fetches the arrays at its start instead
        /// of caching them.
        /// </summary>
        IStraightnessMeasurementPoints<T> _measurementPoints;

        /// <summary>
        /// Only stores both arguments; no calculation happens until one of the fitting methods is
        /// called.
        /// </summary>
        public StraightnessBestFit(IStraightnessMeasurementPoints<T> measurementPoints, StraightnessReferenceHandler<T> referencePoints)
        {
            _measurementPoints = measurementPoints;
            _referencePoints = referencePoints;
        }

        /// <summary>
        /// Endpoints of the custom lines, with X as distance and Y as value. They persist between
        /// calls, so MoveRefPoint1/2 shift them cumulatively from the last stored position.
        /// </summary>
        PointD _custVertRefP1;
        PointD _custVertRefP2;
        PointD _custHorizRefP1;
        PointD _custHorizRefP2;

        public PointD CustomVerticalReferenceLineP1 { get { return _custVertRefP1; } }
        public PointD CustomVerticalReferenceLineP2 { get { return _custVertRefP2; } }
        public PointD CustomHorizontalReferenceLineP1 { get { return _custHorizRefP1; } }
        public PointD CustomHorizontalReferenceLineP2 { get { return _custHorizRefP2; } }

        /// <summary>
        /// Tries to construct best constrained elsq fit given 
        /// </summary>
        /// <param name="equalityConstrained">Indexes of measurement points that must be fit exactly (ie. reference points)</param>
        /// <param name="constrainedUnder">Indexes of measurement points that must be under fitted line</param>
        /// <param name="constrainedOver">Indexes of measurement points that must be over fitted line</param>
        /// <returns>True if fitting was succesfull, False if not.</returns>
        public bool BestConstrainedReferencesExperimental(int[] equalityConstrained, int[] constrainedUnder, int[] constrainedOver)
        {

            // Every constraint index must be a valid position in these arrays; the lookups run
            // before the try block, so a bad index throws to the caller instead of making the
            // method return false.
            double[] dist = _measurementPoints.DistancesWithValues;
            double[] verticalPoints = _measurementPoints.VerticalRawValues;
            double[] horizontalPoints = _measurementPoints.HorizontalRawValues;

            var cdist = new System.Collections.Generic.List<double>();
            var chor = new System.Collections.Generic.List<double>();
            var cunderdist = new System.Collections.Generic.List<double>();
            var cunderhor = new System.Collections.Generic.List<double>();
            var coverdist = new System.Collections.Generic.List<double>();
            var coverhor = new System.Collections.Generic.List<double>();
            var cverdist = new System.Collections.Generic.List<double>();
            var cver = new System.Collections.Generic.List<double>();
            var cverunderdist = new System.Collections.Generic.List<double>();
            var cverunder = new System.Collections.Generic.List<double>();
            var cveroverdist = new System.Collections.Generic.List<double>();
            var cverover = new System.Collections.Generic.List<double>();

            // Each constraint set is copied into separate distance and value lists per axis; both
            // axes use the same distances and differ only in their values.
            for (int i = 0; i < constrainedUnder.Length; i++)
            {
                cunderdist.Add(dist[constrainedUnder[i]]);
                cunderhor.Add(horizontalPoints[constrainedUnder[i]]);
                cverunderdist.Add(dist[constrainedUnder[i]]);
                cverunder.Add(verticalPoints[constrainedUnder[i]]);
            }
            for (int i = 0; i < constrainedOver.Length; i++)
            {
                coverdist.Add(dist[constrainedOver[i]]);
                coverhor.Add(horizontalPoints[constrainedOver[i]]);
                cveroverdist.Add(dist[constrainedOver[i]]);
                cverover.Add(verticalPoints[constrainedOver[i]]);
                
            }
            for (int i = 0; i < equalityConstrained.Length; i++)
            {
                cdist.Add(dist[equalityConstrained[i]]);
                chor.Add(horizontalPoints[equalityConstrained[i]]);
                cverdist.Add(dist[equalityConstrained[i]]);
                cver.Add(verticalPoints[equalityConstrained[i]]);
                
            }


            try
            {
                // Row 0 of each solution is read as the slope and row 1 as the intercept, so each
                // axis line is value = slope * distance + intercept, and the same index sets
                // constrain both axes.
                Matrix hor = ConstrainedLinearLeastSquares.SolveLineIELSQ(dist, horizontalPoints, cdist.ToArray(), chor.ToArray(), cunderdist.ToArray(), cunderhor.ToArray(), coverdist.ToArray(), coverhor.ToArray());
                Matrix ver = ConstrainedLinearLeastSquares.SolveLineIELSQ(dist, verticalPoints, cverdist.ToArray(), cver.ToArray(), cverunderdist.ToArray(), cverunder.ToArray(), cveroverdist.ToArray(), cverover.ToArray());
                double verK = ver[0, 0];
                double horK = hor[0, 0];
                double verY = ver[1, 0];
                double horY = hor[1, 0];
                // Reached only when both solves succeed, so the handler gets both axes or neither.
                _referencePoints.SetReferenceLineBestFit(verK, horK, verY, horY, StraightnessReferenceMode.ReferenceLineBestFitAverage);
                return true;
            }
            catch (Exception)
            {
                // Any exception from either solve leaves the reference handler unchanged.
                return false;
            }
            
        }

        /// <summary>
        /// Attempts to solve 
        ///  1. vertical reference points where 
        ///     a) all measurement points are under best fit line (measurement points have negative vertical values)
        ///     b) all measurement points are over best fit line (measurement points have positive vertical values)
        ///     c) Total peak to peak is minimized
        /// </summary>
        public void BestVerticalReferences(StraightnessBestReferenceType type) {
            // Total uses the slope-guided search in BestReferenceTotal; AllNegative and
            // AllPositive use the exhaustive pair search, which checks the sign of every residual.
            double[] dists = _measurementPoints.DistancesWithValues;
            double[] verticalPoints = _measurementPoints.VerticalRawValues;
            int ref1, ref2;
                if (type == StraightnessBestReferenceType.Total)
                {
                    BestReferenceTotal(dists, verticalPoints, out ref1, out ref2);
                }
                else
                {
                    BestReferenceBruteForce(dists, verticalPoints, out ref1, out ref2, type);
                }

                // An index of -1 means no pair qualified, for example no line through two points
                // has every point on the required side; the handler then keeps its previous state.
                if (ref1 == -1 || ref2 == -1) return;
                
                StraightnessReferenceMode mode;
                switch (type)
                {
                    case StraightnessBestReferenceType.AllNegative:
                        mode = StraightnessReferenceMode.BestVerticalReferencePointsAllNegative;
                        break;
                    case StraightnessBestReferenceType.AllPositive:
                        mode = StraightnessReferenceMode.BestVerticalReferencePointsAllPositive;
                        break;
                    case StraightnessBestReferenceType.Total:
                    default:
                        mode = StraightnessReferenceMode.BestVerticalReferencePointsTotal;
                        break;
                }

                // The handler receives the two measurement points themselves rather than a slope
                // and offset.
                _referencePoints.SetBestReferences(_measurementPoints[ref1], _measurementPoints[ref2], mode);
        }


        /// <summary>
        /// Shifts the first endpoint of both custom lines by the given deltas, cumulatively across
        /// calls, and sends the recomputed lines. Example: P1 (0, 1), P2 (10, 3) and vertY 1 give
        /// P1 (0, 2) and slope (3 - 2) / 10 = 0.1. The endpoints must have different X values, or
        /// the slope becomes infinite or NaN.
        /// </summary>
        public void MoveRefPoint1(double vertY, double horizY)
        {
            _custVertRefP1.Y += vertY;
            _custHorizRefP1.Y += horizY;
            double verK = (_custVertRefP2.Y - _custVertRefP1.Y) / (_custVertRefP2.X - _custVertRefP1.X);
            double horK = (_custHorizRefP2.Y - _custHorizRefP1.Y) / (_custHorizRefP2.X - _custHorizRefP1.X);
            // The offset sent to the handler is the Y of P1 itself.
            double verY = _custVertRefP1.Y;
            double horY = _custHorizRefP1.Y;
            _referencePoints.SetCustomReferenceLine(verK, horK, verY, horY);
        }

        /// <summary>
        /// Moves the second endpoint instead of the first; the offset is still taken from P1, so
        /// for the handler only the slope changes.
        /// </summary>
        public void MoveRefPoint2(double vertY, double horizY)
        {
            _custVertRefP2.Y += vertY;
            _custHorizRefP2.Y += horizY;
            double verK = (_custVertRefP2.Y - _custVertRefP1.Y) / (_custVertRefP2.X - _custVertRefP1.X);
            double horK = (_custHorizRefP2.Y - _custHorizRefP1.Y) / (_custHorizRefP2.X - _custHorizRefP1.X);
            double verY = _custVertRefP1.Y;
            double horY = _custHorizRefP1.Y;
            _referencePoints.SetCustomReferenceLine(verK, horK, verY, horY);
        }

        /// <summary>
        /// Replaces all four stored endpoints and sends the lines through them; later MoveRefPoint
        /// calls shift from these values.
        /// </summary>
        public void InitCustomReference(PointD vertRefLineP1, PointD vertRefLineP2, PointD horizRefLineP1, PointD horizRefLineP2)
        {
            _custVertRefP1 = vertRefLineP1;
            _custVertRefP2 = vertRefLineP2;
            _custHorizRefP1 = horizRefLineP1;
            _custHorizRefP2 = horizRefLineP2;
            double verK = (_custVertRefP2.Y - _custVertRefP1.Y) / (_custVertRefP2.X - _custVertRefP1.X);
            double horK = (_custHorizRefP2.Y - _custHorizRefP1.Y) / (_custHorizRefP2.X - _custHorizRefP1.X);
            double verY = _custVertRefP1.Y;
            double horY = _custHorizRefP1.Y;
            _referencePoints.SetCustomReferenceLine(verK, horK, verY, horY);
        }

        /// <summary>
        /// Seeds both custom lines from the first and last measured points, so unmodified lines
        /// pass through the end values. Needs at least one point; with exactly one, both endpoints
        /// share X and Y and the slope is 0/0 = NaN.
        /// </summary>
        public void InitCustomReference()
        {
            double[] dist = _measurementPoints.DistancesWithValues;
            double[] verticalPoints = _measurementPoints.VerticalRawValues;
            double[] horizontalPoints = _measurementPoints.HorizontalRawValues;

            _custVertRefP1.X = dist[0];
            _custVertRefP1.Y = verticalPoints[0];
            _custVertRefP2.X = dist[dist.Length - 1];
            _custVertRefP2.Y = verticalPoints[dist.Length - 1];

            _custHorizRefP1.X = dist[0];
            _custHorizRefP1.Y = horizontalPoints[0];
            _custHorizRefP2.X = dist[dist.Length - 1];
            _custHorizRefP2.Y = horizontalPoints[dist.Length - 1];

            InitCustomReference(_custVertRefP1, _custVertRefP2, _custHorizRefP1, _custHorizRefP2);
        }

        /// <summary>
        /// Returns the direction from p2 to p1 in degrees, with angles beyond ±90 mirrored back
        /// into [-90, 90]. Example: p1 (-1, 1), p2 (0, 0) give Atan2(1, -1) = 135, folded to 180 -
        /// 135 = 45.
        /// </summary>
        protected double AngleToHorizon(PointD p1, PointD p2)
        {
            double angle = Math.Atan2(p1.Y - p2.Y, p1.X - p2.X) * 180 / Math.PI;
            if (angle > 90) angle = 180 - angle;
            if (angle < -90) angle = -180 - angle;
            return angle;
        }
        
        /// <summary>
        /// Evaluates 100 slopes, starting at incline - width/2 in steps of width/100, so the last
        /// slope is incline + width/2 - width/100. Example: incline 1 and width 2 give 0, 0.02,
        /// ..., 1.98.
        /// </summary>
        public void TestInclines(double[] distances, double[] values, double incline, double width)
        {
            double current = incline - (width / 2);

            for (int i = 0; i < 100; i++)
            {
                EvaluatePeakToPeak(distances, values, current);
                current += width / 100;
            }
        }

        /// <summary>
        /// Finds the pair of measured points whose connecting slope is closest to the
        /// minimum-spread slope, once at or below it and once above it. It then keeps whichever of
        /// the two slopes gives the smaller peak-to-peak. Unlike the brute-force search, it
        /// evaluates the full spread only twice rather than once per pair.
        /// </summary>
        public void BestReferenceTotal(double[] distances, double[] values, out int ref1, out int ref2)
        {
            double opt = OptimizePeakToPeak(distances, values);

            // These indexes stay -1 when no pair falls on that side of opt; the initial infinite
            // slopes let the first finite candidate on each side win.
            int optNegIndex1 = -1;
            int optNegIndex2 = -1;

            int optPosIndex1 = -1;
            int optPosIndex2 = -1;

            //Default values
            double optNegK = double.PositiveInfinity;
            double optPosK = double.PositiveInfinity;

            for (int outer = 0; outer < distances.Length; outer++)
            {
                // inner starts at outer, so each point is also paired with itself: k is then 0/0 =
                // NaN, both comparisons below are false, and such pairs are never chosen.
                for (int inner = outer; inner < distances.Length; inner++)
                {
                    double x1, x2, y1, y2;
                    double k;

                    x1 = distances[outer];
                    x2 = distances[inner];
                    y1 = values[outer];
                    y2 = values[inner];

                    //e.g. calculate incline based on two points
                    k = (y1 - y2) / (x1 - x2);

                    // diff <= 0 puts a slope equal to opt on the negative side. Example: opt 0.3
                    // and pair slopes 0.25 and 0.4 give diffs -0.05 and 0.1, so 0.25 becomes
                    // optNegK and 0.4 becomes optPosK.
                    double diff = k - opt;
                    double absDiff = Math.Abs(diff);
                    
                    //Take the next closest k that goes under line
                    if (absDiff < Math.Abs(optNegK - opt) && diff <= 0)
                    {
                        optNegK = k;
                        optNegIndex1 = outer;
                        optNegIndex2 = inner;
                    }
                    else if (absDiff < Math.Abs(optPosK - opt) && diff > 0)//Take the next closest k that goes over line
                    {
                        optPosK = k;
                        optPosIndex1 = outer;
                        optPosIndex2 = inner;
                    }
                }
            }
            
            double optNeg = EvaluatePeakToPeak(distances, values, optNegK);
            double optPos = EvaluatePeakToPeak(distances, values, optPosK);
            

            // The negative pair wins on a strictly smaller spread or when no positive pair exists;
            // ties go to the positive pair. If neither side found a pair, ref1 and ref2 are -1.
            if (optNeg < optPos || optPosIndex1 == -1)
            {
                ref1 = optNegIndex1;
                ref2 = optNegIndex2;
            }
            else
            {
                ref1 = optPosIndex1;
                ref2 = optPosIndex2;
            }
        }

        /// <summary>
        /// Horizontal counterpart of BestVerticalReferences, with the same choice of search and the
        /// same -1 handling, but reporting the horizontal modes.
        /// </summary>
        public void BestHorizontalReference(StraightnessBestReferenceType type)
        {
            double[] dists = _measurementPoints.DistancesWithValues;
            double[] horizontalPoints = _measurementPoints.HorizontalRawValues;
            int ref1, ref2;
            if (type == StraightnessBestReferenceType.Total)
            {
                BestReferenceTotal(dists, horizontalPoints, out ref1, out ref2);
            }
            else {
                BestReferenceBruteForce(dists, horizontalPoints, out ref1, out ref2, type);
            }

            if (ref1 == -1 || ref2 == -1) return;
            
            StraightnessReferenceMode mode;
            switch (type)
            {
                case StraightnessBestReferenceType.AllNegative:
                    mode = StraightnessReferenceMode.BestHorizontalReferencePointsAllNegative;
                    break;
                case StraightnessBestReferenceType.AllPositive:
                    mode = StraightnessReferenceMode.BestHorizontalReferencePointsAllPositive;
                    break;
                case StraightnessBestReferenceType.Total:
                default:
                    mode = StraightnessReferenceMode.BestHorizontalReferencePointsTotal;
                    break;
            }

            _referencePoints.SetBestReferences(_measurementPoints[ref1], _measurementPoints[ref2], mode);
        }

        //Brute-force algorithm
        private void BestReferenceBruteForce(double[] distances, double[] values, out int ref1, out int ref2, StraightnessBestReferenceType type)
        {
            // Tries the line through every pair of points, measures the residual spread max - min
            // over all points, and keeps the pair with the smallest spread that also meets the
            // sign rule of type. Cost grows with the cube of the point count. Both indexes stay -1
            // when no pair qualifies.
            ref1 = -1;
            ref2 = -1;

            double pp = double.PositiveInfinity;

            for (int outer = 0; outer < distances.Length; outer++)
            {
                // A point paired with itself gives k = NaN; Math.Max and Math.Min then return NaN,
                // max - min < pp is false, and the pair is skipped.
                for (int inner = outer; inner < distances.Length; inner++)
                {
                    double x1, x2, y1, y2;
                    double k, y0;

                    x1 = distances[outer];
                    x2 = distances[inner];
                    y1 = values[outer];
                    y2 = values[inner];

                    //e.g. calculate incline based on two points
                    k = (y1 - y2) / (x1 - x2);

                    // y0 is the line's value at distance 0, so both chosen points have residual 0.
                    // Example: (0, 1) and (2, 3) give k = 1 and y0 = 1, and a point (1, 1.5) has
                    // residual -0.5.
                    y0 = y1 - k * x1;   //y = ax + b
                    //for n measurement points
                    double max = double.NegativeInfinity;
                    double min = double.PositiveInfinity;
                    for (int i = 0; i < distances.Length; i++)
                    {
                        double val = values[i] - (k * distances[i] + y0);

                        max = Math.Max(val, max);
                        min = Math.Min(val, min);
                    }
                    // The strict less-than keeps the earliest pair on ties. AllNegative needs
                    // every point on or below the line (max <= 0), AllPositive needs every point
                    // on or above it (min >= 0), and Total accepts any pair.
                    if (max - min < pp)
                    {
                        switch (type)
                        {
                            case StraightnessBestReferenceType.AllNegative:
                                if (max <= 0)
                                {
                                    pp = max - min;
                                    ref1 = outer;
                                    ref2 = inner;
                                }
                                break;
                            case StraightnessBestReferenceType.AllPositive:
                                if (min >= 0)
                                {
                                    pp = max - min;
                                    ref1 = outer;
                                    ref2 = inner;
                                }
                                break;
                            case StraightnessBestReferenceType.Total:
                            default:
                                pp = max - min;
                                ref1 = outer;
                                ref2 = inner;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the minimum-spread slope for each axis and sets the offset to the largest residual,
        /// so the line touches the highest point and all deviations are zero or negative. With
        /// fewer than two points the handler is left unchanged.
        /// </summary>
        public void BestFitAllNegative()
        {
            if (_measurementPoints.DistancesWithValues.Length <= 1) return;

            double[] dist = _measurementPoints.DistancesWithValues;
            double[] vertPoints = _measurementPoints.VerticalRawValues;
            double[] horPoints = _measurementPoints.HorizontalRawValues;

            double vertOpt = OptimizePeakToPeak(dist, vertPoints);
            double horOpt = OptimizePeakToPeak(dist, horPoints);

            //best vertical reference is the normal that is zero at lowest point making all measurement values to be negative
            double best1 = AllValuesNegative(dist, vertPoints, vertOpt);
            //best horizontal reference is the normal that is zero at lowest point making all measurement values to be negative
            double best2 = AllValuesNegative(dist, horPoints, horOpt);
            _referencePoints.SetReferenceLineBestFit(vertOpt, horOpt, best1, best2, StraightnessReferenceMode.ReferenceLineBestFitNegative);
        }

        /// <summary>
        /// Mirror of BestFitAllNegative: the offset is the smallest residual, so the line touches
        /// the lowest point and all deviations are zero or positive.
        /// </summary>
        public void BestFitAllPositive()
        {
            if (_measurementPoints.DistancesWithValues.Length <= 1) return;

            double[] dist = _measurementPoints.DistancesWithValues;
            double[] vertPoints = _measurementPoints.VerticalRawValues;
            double[] horPoints = _measurementPoints.HorizontalRawValues;

            double vertOpt = OptimizePeakToPeak(dist, vertPoints);
            double horOpt = OptimizePeakToPeak(dist, horPoints);

            double best1 = AllValuesPositive(dist, vertPoints, vertOpt);
            double best2 = AllValuesPositive(dist, horPoints, horOpt);
            _referencePoints.SetReferenceLineBestFit(vertOpt, horOpt, best1, best2, StraightnessReferenceMode.ReferenceLineBestFitPositive);
        }

        /// <summary>
        /// The offset is the midpoint of the all-positive and all-negative offsets, which centres
        /// the band so deviations run from -pp/2 to +pp/2. Example: residuals 0, 1.5, 0 give
        /// offsets 0 and 1.5, so the offset is 0.75 and the deviations are -0.75, 0.75, -0.75.
        /// </summary>
        public void BestFitAroundZero()
        {
            if (_measurementPoints.DistancesWithValues.Length <= 1) return;

            double[] dist = _measurementPoints.DistancesWithValues;
            double[] vertPoints = _measurementPoints.VerticalRawValues;
            double[] horPoints = _measurementPoints.HorizontalRawValues;

            double vertOpt = OptimizePeakToPeak(dist, vertPoints);
            double horOpt = OptimizePeakToPeak(dist, horPoints);

            double best1 = (AllValuesPositive(dist, vertPoints, vertOpt) + AllValuesNegative(dist, vertPoints, vertOpt)) / 2;
            double best2 = (AllValuesPositive(dist, horPoints, horOpt) + AllValuesNegative(dist, horPoints, horOpt)) / 2;
            _referencePoints.SetReferenceLineBestFit(vertOpt, horOpt, best1, best2, StraightnessReferenceMode.ReferenceLineBestFitAroundZero);
        }

        /// <summary>
        /// The offset is the mean residual, so the deviations from the line sum to zero.
        /// </summary>
        public void BestFitAroundAverage()
        {
            if (_measurementPoints.DistancesWithValues.Length <= 1) return;

            double[] dist = _measurementPoints.DistancesWithValues;
            double[] vertPoints = _measurementPoints.VerticalRawValues;
            double[] horPoints = _measurementPoints.HorizontalRawValues;

            double vertOpt = OptimizePeakToPeak(dist, vertPoints);
            double horOpt = OptimizePeakToPeak(dist, horPoints);

            double best1 = AllValuesAverage(dist, vertPoints, vertOpt);
            double best2 = AllValuesAverage(dist, horPoints, horOpt);
            _referencePoints.SetReferenceLineBestFit(vertOpt, horOpt, best1, best2, StraightnessReferenceMode.ReferenceLineBestFitAverage);
        }

        /// <summary>
        /// Slope and offset come from ordinary least squares rather than from the peak-to-peak
        /// slope, and the mode reported is ReferenceLineBestFitAroundZero. A singular fit passes
        /// NaN for that axis.
        /// </summary>
        public void BestFit_LeastSquares()
        {
            if (_measurementPoints.DistancesWithValues.Length <= 1) return;

            double[] dist = _measurementPoints.DistancesWithValues;
            double[] vertPoints = _measurementPoints.VerticalRawValues;
            double[] horPoints = _measurementPoints.HorizontalRawValues;

            //Calculate the best fit incline and offset for vertical values using least squares method
            double vertOpt, horOpt, best1, best2;
            OptimizeLeastSquares(dist, vertPoints, out vertOpt, out best1);
            //Calculate the best fit incline and offset for horizontal values using least squares method
            OptimizeLeastSquares(dist, horPoints, out horOpt, out best2);

            _referencePoints.SetReferenceLineBestFit(vertOpt, horOpt, best1, best2, StraightnessReferenceMode.ReferenceLineBestFitAroundZero);
        }
        
        /// <summary>
        /// Returns fitted value so that values passed to this function is all negative.
        /// </summary>
        /// <returns>Returns fitted values on top of points</returns>
        private double AllValuesNegative(double[] x, double[] y, double k)
        {
            // The residual y - k*x is the offset that would put the line through point i, and the
            // largest one is returned. Example: x 0, 1, 2, y 0, 2, 1 and k 0.5 give residuals 0,
            // 1.5, 0, so the result is 1.5. Needs at least one point.
            double val = y[0] - x[0] * k;
            int index = 0;

            for (int i = 1; i < x.Length; i++)
            {
                double tmp = y[i] - x[i] * k;
                if (tmp > val)
                {
                    val = tmp;
                    index = i;
                }
            }

            return val;
        }

        /// <summary>
        /// Returns fitted value so that average of points is zero
        /// </summary>
        private double AllValuesAverage(double[] x, double[] y, double k)
        {
            // With the same example data the result is (0 + 1.5 + 0) / 3 = 0.5.
            double val = y[0] - x[0] * k;

            for (int i = 1; i < x.Length; i++)
            {
                double tmp = y[i] - x[i] * k;
                val += tmp;
            }
            
            return val/x.Length;
        }

        /// <summary>
        /// Returns fitted value so that values passed to this function is all positive
        /// </summary>
        private double AllValuesPositive(double[] x, double[] y, double k)
        {
            // Returns the smallest residual; with the same example data that is 0.
            double val = y[0] - x[0] * k;
            int index = 0;

            for (int i = 1; i < x.Length; i++)
            {
                double tmp = y[i] - x[i] * k;
                if (tmp < val)
                {
                    val = tmp;
                    index = i;
                }
            }

            return val;
        }

        //Computes an anlge that linearly fits with peak to peak minimized
        //Returns value represents inclination value, i.e. normal addition: x*incline + offset.
        private double OptimizePeakToPeak(double[] x, double[] y)
        {
            // Slopes are searched only within [-100, 100]; when the derivative at +100 is not
            // positive the bisection converges towards +100.
            double tmin = -100, tmax = 100, lower, upper;

            if (DerivativePeakToPeak(x, y, tmax) <= 0)
            {
                lower = tmin;
                upper = tmax;
            }
            else
            {
                lower = tmin;
                upper = tmax;
            }

            //Bisection root finder
            //Intially set at midpoint of range
            double tn = lower + (upper - lower) / 2;
            //Stop when the range cannot be split any further
            while (tn != lower && tn != upper)
            {
                // Spread as a function of slope is the maximum minus the minimum of functions
                // linear in k, so it is convex, and the sign of its derivative tells which side
                // the minimum lies on. A non-positive derivative raises the lower bound.
                if (DerivativePeakToPeak(x, y, tn) <= 0)
                {
                    //minimum is beyond value
                    lower = tn;
                }
                else
                {
                    //minimum is before value
                    upper = tn;
                }
                tn = lower + ((upper - lower) / 2);
            }

            // Callers use this slope unchanged as the incline of the reference line.
            return tn;
        }

        //finite differences derivative calculation
        private double DerivativePeakToPeak(double[] x, double[] y, double k)
        {
            // Forward difference with step 1e-9. Spread is piecewise linear in k, so this gives
            // the slope of the linear piece just to the right of k, except where a kink lies
            // within h.
            double h = 0.000000001;

            return (EvaluatePeakToPeak(x, y, k + h) - EvaluatePeakToPeak(x, y, k)) / h;
        }

        //returns peak to peak value of the function given the angle
        private double EvaluatePeakToPeak(double[] x, double[] y, double k)
        {
            // The offset does not change the spread, so only the slope is removed. Example: x 0,
            // 1, 2, y 0, 2, 1 and k 0.5 give residuals 0, 1.5, 0 and spread 1.5. The else-if is
            // enough, because one value cannot be both a new minimum and a new maximum.
            double current = y[0] - k * x[0];
            double peakMin = current;
            double peakMax = current;
            for (int i = 1; i < x.Length; i++)
            {
                current = y[i] - k * x[i];
                if (current < peakMin)
                {
                    peakMin = current;
                }
                else if (current > peakMax)
                {
                    peakMax = current;
                }
            }
            return peakMax - peakMin;
        }


        //Least squares algorithms (http://de.mathworks.com/help/matlab/data_analysis/linear-regression.html)
        /// <param name="y">Values that to be fit.</param>
        /// <param name="x">X coordinates in vertical or horizontal axis.</param>
        /// <param name="incline">Result incline that can be used to evaluate values from any point x.</param>
        /// <param name="offset">Result offset that can be used to evaluate values from any point x.</param>
        private void OptimizeLeastSquares(double[] x, double[] y, out double incline, out double offset)
        {
            // ************************************
            //  LS ALGORITHM (NASTY MATH)
            // ************************************
            int trueCount = y.Count(a => !double.IsNaN(a));

            // NaN values in y are skipped: trueCount sizes the matrices to the remaining rows, and
            // next fills those rows in order.
            try
            {
                //Original matrix has x values on the first column and 1 on the second column, values on other dimension
                Matrix mtemp = new Matrix(trueCount, 2);
                Matrix bMatrix = new Matrix(trueCount, 1);
                int next = 0;
                for (int i = 0; i < x.Length; i++)
                {
                    if (!double.IsNaN(y[i]))
                    {
                        // Each row is [x, 1] against y, so the two entries of the solution are the
                        // slope and the intercept.
                        mtemp[next, 0] = x[i];
                        mtemp[next, 1] = 1;
                        bMatrix[next, 0] = y[i];
                        next++;
                    }
                }
                //Solve result using LS vector regession.
                Matrix mTest = Matrix.Regress(mtemp, bMatrix);

                incline = mTest[0, 0];
                offset = mTest[1, 0];
            }
            catch (SingularMatrixException)
            {
                //If matrix is singular, the result is undefined.
                incline = offset = double.NaN;
            }
        }
    }
}
