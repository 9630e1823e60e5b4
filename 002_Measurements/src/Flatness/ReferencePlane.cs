/*
 * Holds the plane that flatness values are measured against and the ways of setting it: one or
 * three selected points, a search over point triples, a least-squares or peak-to-peak best fit, or
 * coefficients written directly. GetValue subtracts the plane height at a point's X and Y from its
 * Z, and also a gravity curve once SetGravityCompensation has fitted one. SetReference and
 * ClearReference form a selection state machine in which a second chosen point waits in
 * _pendingSelection until a third completes a three-point plane. Each setter records a
 * ReferencePlaneMode, which decides how later selections and updates are handled.
 */
using System;
using Measurements.Utilities.Calculations;
using Measurements.Utilities.Calculations.NelderMeadSimplex;

namespace Measurements.Flatness
{
    public class ReferencePlane<T> where T: class,IReferencePlanePoint
    {
        private Plane _plane = new Plane();
        /// <summary>
        /// When set, GetValue always subtracts both the plane and the curve, whatever the mode,
        /// including NoReference.
        /// </summary>
        public GravityCurve<T> _curve; 
        private T _point1;
        private T _point2;
        private T _point3;
        /// <summary>
        /// Second point chosen in SingleReferencePoint mode, held until a third point completes a
        /// three-point plane.
        /// </summary>
        private T _pendingSelection;

        /// <summary>
        /// If mode is SingleReferencePoint, only point 1 contains a value.
        /// If mode is ThreeReferencePoints, point 1-3 contains a value.
        /// Otherwise, all points are null.
        /// </summary>
        public T ReferencePoint1
        {
            get { return _point1; }
        }
        public T ReferencePoint2
        {
            get { return _point2; }
        }
        public T ReferencePoint3
        {
            get { return _point3; }
        }
        private BestFitMode? _bestFitMode;

        /// <summary>
        /// Throws until a best fit has been set; Clear does not reset it, and neither does
        /// SetBestFit with None.
        /// </summary>
        public BestFitMode BestFitMode
        {
            get
            {
                if (!_bestFitMode.HasValue)
                    throw new Exception("Best fit not set");
                else
                    return _bestFitMode.Value;
            }
        }

        private ReferencePlaneMode _mode;

        public ReferencePlaneMode Mode
        {
            get { return _mode; }
        }

        #region Methods

        /// <summary>
        /// Leaves _curve and _bestFitMode untouched, so gravity compensation stays in effect after
        /// a clear.
        /// </summary>
        public void Clear()
        {
            _plane.Clear();

            _mode = ReferencePlaneMode.NoReference;

            _point1 = null;
            _point2 = null;
            _point3 = null;
            _pendingSelection = null;
        }

        public double GetValue(T point)
        {
            if (_curve != null)
            {
                double curveZ = _curve.CalculateGravityCompensatedPoint(point);
                return point.Z - _plane.GetZ(point.X, point.Y) - curveZ;
            }
            else if (_mode == ReferencePlaneMode.NoReference)
            {
                return point.Z;
            }
            else
            {
                return point.Z - _plane.GetZ(point.X, point.Y);
            }
        }

        public double GravityCompensationP2P
        {
            get
            {
                // NaN marks "no curve fitted" for both gravity properties.
                if (_curve != null)
                    return _curve.PeakToPeakCompensation;
                else
                    return double.NaN;
            }
        }

        public double GravityCompensationPhase
        {
            get
            {
                if (_curve != null)
                    return _curve.Phase;
                else
                    return double.NaN;
            }
        }

        public double GetRefValue(double x, double y)
        {
            return _plane.GetZ(x, y);
        }

        public void SetBestReference(T[] points, BestReferenceMode bestReferenceMode)
        {
            // Tries every distinct triple of points and keeps the triple with the lowest score for
            // the chosen criterion. Example: 4 points give 4 triples, and each triple is scored
            // against all the points. If no triple qualifies, the current reference is left
            // unchanged.
            double BestReferenceValue = double.PositiveInfinity;
            int BestPoint1 = -1;
            int BestPoint2 = 0;
            int BestPoint3 = 0;
            Plane candidate = new Plane();

            // The loops keep i > j > k, so each unordered triple is visited once.
            for (int i = 0; i < points.Length; i++)
                for (int j = 0; j < i; j++)
                    for (int k = 0; k < j; k++)
                    {
                        // Triples whose plane fails the C-coefficient test are skipped before
                        // scoring.
                        if (MakeGoodOrtogonalRefereance(points[i], points[j], points[k]))
                        {

                            candidate.SetPlane(points[i].X, points[i].Y, points[i].Z, points[j].X, points[j].Y, points[j].Z, points[k].X, points[k].Y, points[k].Z);

                            // peakMax ends as the smallest residual and peakMin as the largest, so
                            // peakMin - peakMax is the residual spread.
                            double peakMax = double.PositiveInfinity;
                            double peakMin = double.NegativeInfinity;
                            double localRms = 0;
                            foreach (T p in points)
                            {
                                double diff = p.Z - candidate.GetZ(p.X, p.Y);
                                if (diff < peakMax)
                                    peakMax = diff;
                                if (diff > peakMin)
                                    peakMin = diff;

                                localRms += (diff * diff);
                            }

                            // RMS is taken over all points, the three plane points included.
                            localRms = Math.Sqrt(localRms / points.Length);

                            switch (bestReferenceMode)
                            {
                                case BestReferenceMode.PositiveRMS:
                                    // Only planes with every residual at or above zero, within
                                    // 1e-14, qualify; among those the lowest RMS wins.
                                    if (peakMax >= -1e-14 && localRms < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = localRms;
                                    }
                                    break;
                                case BestReferenceMode.NegativeRMS:
                                    // Only planes with every residual at or below zero, within
                                    // 1e-14, qualify.
                                    if (peakMin <= 1e-14 && localRms < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = localRms;
                                    }
                                    break;
                                case BestReferenceMode.GlobalRMS:
                                    if (localRms < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = localRms;
                                    }
                                    break;
                                case BestReferenceMode.Positive:
                                    // Same one-sided condition as PositiveRMS, but the score is
                                    // the residual spread instead of RMS.
                                    if (peakMax >= -1e-14 && (peakMin - peakMax) < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = peakMin - peakMax;
                                    }

                                    break;
                                case BestReferenceMode.Negative:
                                    if (peakMin <= 1e-14 && (peakMin - peakMax) < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = peakMin - peakMax;
                                    }
                                    break;
                                default:
                                    // Unrecognised modes use the spread with no one-sided
                                    // condition.
                                    if ((peakMin - peakMax) < BestReferenceValue)
                                    {
                                        BestPoint1 = i;
                                        BestPoint2 = j;
                                        BestPoint3 = k;

                                        BestReferenceValue = peakMin - peakMax;
                                    }
                                    break;
                            }

                        }
                    }


            if (BestPoint1 != -1)
                SetThreeReferencePoints(points[BestPoint1], points[BestPoint2], points[BestPoint3]);

        }

        private void SetBestFitLeastSquares(T[] points, BestFitMode bestFitMode)
        {
            // Each row is [X, Y, 1] with Z as the target, and the three regression coefficients
            // are passed in that order to SetInclinedZPlane.
            Matrix HTH = new Matrix(points.Length, 3);
            Matrix HTH1 = new Matrix(points.Length, 1);

            for (int i = 0; i < points.Length; i++)
            {
                HTH[i, 0] = points[i].X;
                HTH[i, 1] = points[i].Y;
                HTH[i, 2] = 1;
                HTH1[i, 0] = points[i].Z;
            }

            double[] coefficients = Matrix.Regress(HTH, HTH1);
            
            this._plane.SetInclinedZPlane(coefficients[0], coefficients[1], coefficients[2]);
            _mode = ReferencePlaneMode.BestFit;
            _bestFitMode = bestFitMode;
            // A fitted plane has no reference points, so any selection state is dropped.
            _point1 = _point2 = _point3 = _pendingSelection = null;
        }

        public void SetGravityCompensation(T[] points)
        {
            // The old curve is dropped first, so if the regression throws, no curve is left in
            // effect.
            _curve = null;
            Matrix HTH = new Matrix(points.Length, 5);
            Matrix HTH1 = new Matrix(points.Length, 1);

            for (int i = 0; i < points.Length; i++)
            {
                // Atan2 gives the polar angle of each point around the origin, in radians.
                double theta = Math.Atan2(points[i].Y, points[i].X);

                // The model is a constant plus first and second harmonics in that angle, fitted to
                // each point's Value.
                HTH[i, 0] = 1;
                HTH[i, 1] = Math.Sin(2 * theta);
                HTH[i, 2] = Math.Cos(2 * theta);
                HTH[i, 3] = Math.Sin(theta);
                HTH[i, 4] = Math.Cos(theta);

                HTH1[i, 0] = points[i].Value;
            }

            double[] constants = Matrix.Regress(HTH, HTH1);

            // The standard error of the fit is stored with the curve's five constants.
            double stdErr = Matrix.STDerror(HTH, constants, HTH1);

            
            _curve = new GravityCurve<T>(constants[0], constants[1], constants[2], constants[3], constants[4], stdErr);
        }

        private void SetBestFitPeakToPeak(T[] points, BestFitMode bestFitMode)
        {
            ReferencePlaneFunction f = new ReferencePlaneFunction(points);

            // Nelder-Mead searches only the two slope constants, minimising the spread of the
            // residuals around a zero-offset plane.
            RegressionResult result = NelderMead.Regress(
                new SimplexConstant[] {
                    new SimplexConstant(-0.5, 2),
                    new SimplexConstant(-0.5, 2)
                },
                1e-9, 1000, f.PeakToPeak
                );

            double d;

            // The offset is chosen from the zero-offset residuals at the found slopes. Example:
            // residuals from -0.2 to 0.4 give Negative 0.4, Positive -0.2 and ZeroCentered 0.1,
            // while other modes use their mean.
            switch (bestFitMode)
            {
                case BestFitMode.Negative:
                    d = f.Max(result.Constants);
                    break;
                case BestFitMode.Positive:
                    d = f.Min(result.Constants);
                    break;
                case BestFitMode.ZeroCentered:
                    d = (f.Max(result.Constants) + f.Min(result.Constants)) / 2;
                    break;
                default: // average centered
                    d = f.Average(result.Constants);
                    break;
            }

            this._plane.SetInclinedZPlane(result.Constants[0], result.Constants[1], d);
            _mode = ReferencePlaneMode.BestFit;
            _bestFitMode = bestFitMode;
            _point1 = _point2 = _point3 = _pendingSelection = null;
        }

        public void SetBestFit(T[] points, BestFitMode bestFitMode)
        {
            // Selection state is cleared before dispatch, so it is also gone after None.
            _point1 = _point2 = _point3 = _pendingSelection = null;

            switch (bestFitMode)
            {
                case BestFitMode.LeastSquares:
                    SetBestFitLeastSquares(points, bestFitMode);
                    break;
                case BestFitMode.None:
                    // None clears the plane and mode but keeps the previous best-fit mode value.
                    Clear();
                    break;
                default:
                    SetBestFitPeakToPeak(points, bestFitMode);
                    break;
            }
        }

        public void SetSingleReferencePoint(T point)
        {
            // A single point gives a level plane at that point's Z.
            this._plane.SetConstantZPlane(point.Z);
            _mode = ReferencePlaneMode.SingleReferencePoint;
            _point1 = point;
            _point2 = _point3 = null;
        }

        public void SetThreeReferencePoints(T point1, T point2, T point3)
        {
            this._plane.SetPlane(point1.X, point1.Y, point1.Z, point2.X, point2.Y, point2.Z, point3.X, point3.Y, point3.Z);
            _mode = ReferencePlaneMode.ThreeReferencePoints;
            _point1 = point1;
            _point2 = point2;
            _point3 = point3;
            _pendingSelection = null;
        }

        public void SetArbitraryPlaneMode()
        {
            _mode = ReferencePlaneMode.ArbitraryPlane;
        }

        public bool IsReference(T flatnessPoint)
        {
            return (_point1 == flatnessPoint || _point2 == flatnessPoint || _point3 == flatnessPoint);
        }

        internal bool IsPendingSelection(T flatnessPoint)
        {
            return (_pendingSelection == flatnessPoint);
        }

        /// <summary>
        /// Selecting a point that is already a reference or pending does nothing.
        /// </summary>
        internal void SetReference(T flatnessPoint)
        {
            if (IsReference(flatnessPoint) || IsPendingSelection(flatnessPoint))
                return;

            switch (_mode)
            {
                case ReferencePlaneMode.ThreeReferencePoints:

                    // In three-point mode the oldest point is dropped and the new one is appended:
                    // (p1, p2, p3) plus q becomes (p2, p3, q).
                    SetThreeReferencePoints(_point2, _point3, flatnessPoint);
                    break;

                case ReferencePlaneMode.SingleReferencePoint:

                    // The second selection only waits; the third one builds the three-point plane
                    // from point 1, the pending point and the new point.
                    if (_pendingSelection == null)
                        _pendingSelection = flatnessPoint;
                    else
                        SetThreeReferencePoints(_point1, _pendingSelection, flatnessPoint);
                    break;

                case ReferencePlaneMode.NoReference:
                case ReferencePlaneMode.BestFit:
                case ReferencePlaneMode.ArbitraryPlane:
                    // In any non-point mode, a selection starts over with a single reference
                    // point.
                    SetSingleReferencePoint(flatnessPoint);
                    break;
            }
        }

        internal void ClearReference(T flatnessPoint)
        {

            // Removing the pending point only cancels it and leaves the plane as it is.
            if (flatnessPoint == _pendingSelection)
            {
                _pendingSelection = null;
                return;
            }

            if (!IsReference(flatnessPoint))
                return;

            switch (_mode)
            {
                case ReferencePlaneMode.ThreeReferencePoints:

                    // Removing one of three points leaves a single reference point plus a pending
                    // one, so one more selection restores three points. SetSingleReferencePoint
                    // does not touch _pendingSelection, which is why it is assigned first.
                    if (flatnessPoint == _point1)
                    {
                        _pendingSelection = _point3;
                        SetSingleReferencePoint(_point2);
                    }
                    else if (flatnessPoint == _point2)
                    {
                        _pendingSelection = _point3;
                        SetSingleReferencePoint(_point1);
                    }
                    else if (flatnessPoint == _point3)
                    {
                        _pendingSelection = _point2;
                        SetSingleReferencePoint(_point1);
                    }

                    break;

                case ReferencePlaneMode.NoReference:
                case ReferencePlaneMode.SingleReferencePoint:
                case ReferencePlaneMode.BestFit:
                case ReferencePlaneMode.ArbitraryPlane:

                    // In single-point mode, removing the reference promotes the pending point;
                    // with nothing pending, everything is cleared.
                    if (_pendingSelection != null)
                    {
                        SetSingleReferencePoint(_pendingSelection);
                        _pendingSelection = null;
                    }
                    else
                        Clear();
                    break;
            }
        }

        /// <summary>
        /// Tells whether selecting this point would lead to a usable plane, testing the same triple
        /// that SetReference would build next.
        /// </summary>
        internal bool GoodAsRef(T flatnessPoint)
        {
            switch (Mode)
            {
                case ReferencePlaneMode.NoReference:
                case ReferencePlaneMode.BestFit:
                case ReferencePlaneMode.ArbitraryPlane: return true;
                case ReferencePlaneMode.SingleReferencePoint:
                    if (_pendingSelection == null)
                    {
                        return true;
                    }
                    else
                    {
                        return MakeGoodOrtogonalRefereance(_point1, _pendingSelection, flatnessPoint);
                    }

                case ReferencePlaneMode.ThreeReferencePoints:
                    return MakeGoodOrtogonalRefereance(_point2, _point3, flatnessPoint);
                default: return false;
            }
        }

        private bool MakeGoodOrtogonalRefereance(T point1, T point2, T point3 )
        {
            Plane p = new Plane();
            p.SetPlane(point1.X, point1.Y, point1.Z, point2.X, point2.Y, point2.Z, point3.X, point3.Y, point3.Z);

            // A triple is accepted only when the C coefficient of the plane through it exceeds
            // 1e-6 in magnitude.
            return (Math.Abs(p.C) > 1E-6);
            
        }

        private double CalcCos(T point1, T point2, T point3)
        {
            double d1x = point1.X - point2.X;
            double d1y = point1.Y - point2.Y;
            double d1z = point1.Z - point2.Z;
            double d2x = point3.X - point2.X;
            double d2y = point3.Y - point2.Y;
            double d2z = point3.Z - point2.Z;

            double d1 = Math.Sqrt(d1x * d1x + d1y * d1y + d1z * d1z);
            double d2 = Math.Sqrt(d2x * d2x + d2y * d2y + d2z * d2z);
            return Math.Abs(d1x * d2x + d1y * d2y + d1z * d2z) / (d1 * d2);
        }
        /// <summary>
        /// Rebuilds the plane when a reference point changes, so the stored points' current
        /// coordinates are used again.
        /// </summary>
        public void PointUpdated(T flatnessPoint)
        {
            if (IsReference(flatnessPoint))
            {
                switch (_mode)
                {
                    case ReferencePlaneMode.SingleReferencePoint:
                        SetSingleReferencePoint(flatnessPoint);
                        break;

                    case ReferencePlaneMode.ThreeReferencePoints:
                        SetThreeReferencePoints(_point1, _point2, _point3);
                        break;
                }
            }
        }
        #endregion

        public void SetPlaneCoefficientsNormalized(double A, double B, double D)
        {
            // C is fixed to 1, so only A, B and D are supplied.
            _plane.setPlaneCoefficients(A, B, 1, D);
        }


        public void addDifferencePlane(Plane p)
        {
            _plane.addPlane(p);
        }

        public double[] ReferencePlaneCoefficients
        {
            get
            {
                // Returns a new array on each read, so changing it does not change the plane;
                // write the property to apply values.
                return new double[]{_plane.A,_plane.B,_plane.C,_plane.D};
            }
            set
            {
                // Exactly four values in A, B, C, D order are required.
                if(value.Length!=4)
                {
                    throw new System.ArgumentException("The array must contain exactly 4 elements; the plane coefficients A, B, C, D.");
                }

                _plane.setPlaneCoefficients(value[0], value[1], value[2], value[3]);
            }
        }
    }
}
