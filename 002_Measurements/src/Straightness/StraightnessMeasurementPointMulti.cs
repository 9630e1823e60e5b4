/*
 * Fits a point's position from any number of records taken at inclinometer angles in degrees. A
 * linear least-squares fit gives a circle model with vertical, horizontal and distance constants.
 * When the angular spread allows, a Nelder-Mead regression seeded from that fit gives a
 * five-constant ellipse model. Raw values and ovality blend the two models by WeightFactorEllipse.
 * Evaluation, deviation and radius members read the cached solutions together with the current raw
 * values, so they reflect the last ReCalculatePosition plus any live adjustment made since. Live
 * readings overwrite one or both raw values by inverting the model, and ClearLive and ClearAll
 * refit from the stored records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Measurements.Utilities.Calculations;
using Measurements.Utilities.Calculations.NelderMeadSimplex;

namespace Measurements.Straightness
{
    public class StraightnessMeasurementPointMulti : StraightnessMeasurementPointBase, IStraightnessMeasurementPointMulti
    {
        private double _ovality;
        /// <summary>
        /// Solutions cached by ReCalculatePosition; null means no usable fit. The circle matrix
        /// holds vertical, horizontal and distance constants in rows 0 to 2. The ellipse matrix
        /// holds the same three plus two more, and its row 3 feeds ovality and the mean radial
        /// term.
        /// </summary>
        private Matrix _solvedPositionEllipse;
        private Matrix _solvedPositionCircle;

        public StraightnessMeasurementPointMulti(double distance)
        {
            _distance = distance;
            _timestamp = DateTime.Now.ToString();
        }

        /// <summary>
        /// Pass false while adding many records, then call ReCalculatePosition once; otherwise
        /// every add refits.
        /// </summary>
        public void AddMeasurementRecord(StraightnessMeasurementRecord record, bool calculateResult)
        {
            _measurementRecords.Add(record);
            if (calculateResult)
            {
                ReCalculatePosition();
            }
        }
        public void RemoveMeasurementRecord(StraightnessMeasurementRecord record)
        {
            // Refits after every removal, even when the record was not in the list.
            _measurementRecords.Remove(record);
            ReCalculatePosition();
        }

        private StraightnessMeasurementRecord _liveRecordHorizontal;
        private StraightnessMeasurementRecord _liveRecordVertical;
        private StraightnessEllipse _ellipse;

        public double EvaluatePSD_Circle_Rad(double angleRadians)
        {
            // Predicts a reading at an angle: vertical·cos plus horizontal·(−sin), plus the
            // w-blended distance constants, plus w times the ellipse mean radial term. Returns 0
            // before a circle fit exists. Because it uses the current raw values, a live
            // adjustment shifts the prediction.
            if (HasValues == false)
            {
                return 0;
            }
            double weightFactor = WeightFactorEllipse;
            return VerticalRawValue * Math.Cos(angleRadians) + HorizontalRawValue * -Math.Sin(angleRadians)
                + weightFactor * PsdDistanceEllipse() + (1 - weightFactor) * PsdDistanceCircle() + weightFactor * EllipseMeanRadialVariation();
        }

        private double EvaluatePSD_Ellipse_Rad(double inclinometerRad)
        {
            // Returns NaN with no fit at all, and falls back to the circle form when there is no
            // ellipse. Otherwise it replaces the mean radial term with w times the ellipse radius
            // at this angle, subtracted.
            if (HasValuesEllipse == false && !HasValues) return Double.NaN;
            if (HasValuesEllipse == false) return EvaluatePSD_Circle_Rad(inclinometerRad);

            double weightFactor = WeightFactorEllipse;

            return VerticalRawValue * Math.Cos(inclinometerRad) + HorizontalRawValue * -Math.Sin(inclinometerRad) +
                   weightFactor * PsdDistanceEllipse() + (1 - weightFactor) * PsdDistanceCircle() -
                   weightFactor * _ellipse.EllipseRadiusFromAngle(inclinometerRad);
        }


        public double OvalityValue
        {
            get
            {
                // NaN whenever either spread check fails, even when a cached ovality exists.
                if (SingularMeasurementValuesCircle || SingularMeasurementValuesEllipse) return Double.NaN;
               return _ovality;
            }
            private set { _ovality = value; }
        }

        public double FittingRMS
        {
            get
            {
                if (SingularMeasurementValuesCircle || SingularMeasurementValuesEllipse) return Double.NaN;

                // Each record's deviation from the ellipse prediction, reduced to RMS; e.g.
                // deviations 0.3 and −0.4 give √((0.09+0.16)/2) ≈ 0.354.
                StraightnessMeasurementRecord[] records = MeasurementRecords.ToArray();
                double[] errors = new double[records.Length];
                for (int i = 0; i < records.Length; i++)
                {
                    errors[i] = GetRadialDeviationFromEllipse(i);
                }

                return RMS_Error(errors);
                
            }
        }

        private double RMS_Error(double[] errorArray)
        {
            // An empty array returns 0 rather than dividing by zero.
            if (errorArray.Length < 1)
            {
                return 0;
            }
            double cumulativeError = 0;
            for (int i = 0; i < errorArray.Length; i++)
            {
                cumulativeError += Math.Pow(errorArray[i], 2);
            }
            return Math.Sqrt(cumulativeError / errorArray.Length);
        }

        public double MaxRadialDeviation
        {
            get
            {
                if (SingularMeasurementValuesCircle) return Double.NaN;

                // Starts at negative infinity so the first record's deviation always replaces it.
                double maxDeviation = Double.NegativeInfinity;
                for (int i = 0; i < MeasurementRecords.Count; i++)
                {
                    double deviation = GetRadialDeviationFromEllipse(i);
                    if (deviation > maxDeviation )
                    {
                        maxDeviation = deviation;
                    }
                }

                return maxDeviation;
            }
        }

        public double MinRadialDeviation
        {
            get
            {
                if (SingularMeasurementValuesCircle) return Double.NaN;

                double minDeviation = Double.PositiveInfinity;
                for (int i = 0; i < MeasurementRecords.Count; i++)
                {
                    double deviation = GetRadialDeviationFromEllipse(i);
                    if (deviation < minDeviation)
                    {
                        minDeviation = deviation;
                    }
                }

                return minDeviation;
            }
        }

        /// <summary>
        /// Index form used by the aggregates above; it skips the spread check the public overload
        /// makes.
        /// </summary>
        private double GetRadialDeviationFromEllipse(int pointIndex)
        {
            return MeasurementRecords[pointIndex].ValueY - EvaluatePSD_Ellipse_Rad(MeasurementRecords[pointIndex].Angle * Math.PI / 180);
        }

        public double GetRadialDeviationFromEllipse(StraightnessMeasurementRecord record)
        {
            if (SingularMeasurementValuesCircle || SingularMeasurementValuesEllipse) return Double.NaN;
            return record.ValueY - EvaluatePSD_Ellipse_Rad(record.Angle * Math.PI / 180);
        }

        public double GetRadialDeviationFromCircle(StraightnessMeasurementRecord record)
        {
            return record.ValueY - EvaluatePSD_Circle_Rad(record.Angle * Math.PI / 180);
        }

        /// <summary>
        /// Difference between the ellipse and circle predictions at this angle; no record is
        /// involved.
        /// </summary>
        public double GetRadialDeviationFromCircle(double angleRad)
        {
            return EvaluatePSD_Ellipse_Rad(angleRad) - EvaluatePSD_Circle_Rad(angleRad);
        }

        public bool HasRoundnessValue
        {
            // Same record-count threshold that HasValuesEllipse uses.
            get { return _measurementRecords.Count > 4; }
        }

        public bool SingularMeasurementValuesCircle
        {
            get { return !StraightnessMultiQuality.AngularSpreadEnoughCircle(_measurementRecords); }
        }

        public bool SingularMeasurementValuesEllipse
        {
            get { return !StraightnessMultiQuality.AngularSpreadEnoughEllipse(_measurementRecords); }
        }

        public void ReCalculatePosition()
        {
            // With both spread checks failing, all cached state is cleared, including live state.
            if (SingularMeasurementValuesCircle && SingularMeasurementValuesEllipse)
            {
                ClearValue();
                return;
            }

            if (!SingularMeasurementValuesCircle)
            {
                try
                {
                    //reqursion points here: http://en.wikipedia.org/wiki/Linear_least_squares

                    Matrix m = new Matrix(_measurementRecords.Count, 3);
                    Matrix d = new Matrix(_measurementRecords.Count, 1);
                    // Each record adds one row, ValueY ≈ V·cos(a) + H·(−sin(a)) + c with a in
                    // radians, so the three fitted constants are vertical, horizontal and
                    // distance.
                    for (int i = 0; i < _measurementRecords.Count; i++)
                    {
                        double recordInclinometerRadian = _measurementRecords[i].Angle * Math.PI / 180;
                        m[i, 0] = Math.Cos(recordInclinometerRadian);
                        m[i, 1] = -Math.Sin(recordInclinometerRadian);
                        m[i, 2] = 1;
                        d[i, 0] = _measurementRecords[i].ValueY;
                    }
                    Matrix p = (Matrix)Matrix.Regress(m, d);

                    if (_solvedPositionCircle == null)
                    {
                        _solvedPositionCircle = new Matrix(3,1);
                    }
                    // Rounded to 12 decimals before caching. UpdateResult then uses the circle
                    // alone unless an ellipse solution is still cached.
                    _solvedPositionCircle[0,0] = Math.Round(p[0, 0], 12);
                    _solvedPositionCircle[1, 0] = Math.Round(p[1, 0], 12);
                    _solvedPositionCircle[2, 0] = Math.Round(p[2, 0], 12);

                    UpdateResult();
                }
                catch (SingularMatrixException)
                {
                    // A singular regression clears everything, including the live records.
                    ClearValue();
                }
            }

            // Runs only with both spreads sufficient and a nonzero weight, and seeds from the
            // circle solution computed just above.
            if (!SingularMeasurementValuesEllipse && !SingularMeasurementValuesCircle && WeightFactorEllipse != 0)
            {
                try
                {
                    _ellipse = new StraightnessEllipse(_measurementRecords);
                    _solvedPositionEllipse = new Matrix(5, 1);

                    // Seeds the first three constants from the circle solution and the last two at
                    // zero, with step sizes 0.01 and 0.002. The ellipse object's FigureOfMerit is
                    // passed as the function to regress.
                    RegressionResult solvedEllipse = NelderMead.Regress(new SimplexConstant[]
                                       {
                                           new SimplexConstant(_solvedPositionCircle[0, 0], 0.01),
                                           new SimplexConstant(_solvedPositionCircle[1, 0], 0.01),
                                           new SimplexConstant(_solvedPositionCircle[2, 0], 0.01),
                                           new SimplexConstant(0, 0.01),
                                           new SimplexConstant(0, 0.002)
                                       }, 0.00001, 10000,
                                                       _ellipse.FigureOfMerit);

                    for (int i = 0; i < solvedEllipse.Constants.Length; i++)
                    {
                        _solvedPositionEllipse[i, 0] = solvedEllipse.Constants[i];
                    }

                    UpdateResult();
                }
                catch
                {
                    // Any failure here also discards the circle solution and the raw values, not
                    // just the ellipse.
                    ClearValue();
                }
            }
        }


        /// <summary>
        /// _ellipse stays assigned, but HasValuesEllipse stays false until a new ellipse solution
        /// is cached.
        /// </summary>
        private void ClearValue()
        {
            HorizontalRawValue = 0;
            VerticalRawValue = 0;
            _ovality = 0;
            _solvedPositionEllipse = null;
            _solvedPositionCircle = null;
            _liveRecordHorizontal = null;
            _liveRecordVertical = null;
            _previousLive = PreviousLive.Never;
        }

        #region IStraightnessMeasurementPointMulti Members

        /// <summary>
        /// All four position-named setters behave the same; which axis is updated depends only on
        /// the record's angle.
        /// </summary>
        public void SetLiveAt3(StraightnessMeasurementRecord liveRecord)
        {
            SetLiveAnyAngle(liveRecord);
        }

        public void SetLiveAt6(StraightnessMeasurementRecord liveRecord)
        {
            SetLiveAnyAngle(liveRecord);
        }

        public void SetLiveAt9(StraightnessMeasurementRecord liveRecord)
        {
            SetLiveAnyAngle(liveRecord);
        }

        public void SetLiveAt12(StraightnessMeasurementRecord liveRecord)
        {
            SetLiveAnyAngle(liveRecord);
        }

        private enum PreviousLive
        {
            Never,
            Horizontal,
            Vertical
        }
        private PreviousLive _previousLive = PreviousLive.Never;

        public void SetEasyLive(StraightnessMeasurementRecord liveRecord)
        {
            // When the new reading falls in the other sector from the previous live reading, both
            // readings are solved together. A horizontal live reading followed by a vertical one
            // updates both raw values, and each further alternation pairs the newest reading with
            // the last reading of the other axis.
            if (IsVerticalLiveCompensation(liveRecord.Angle))
            {
                if (_previousLive == PreviousLive.Horizontal)
                {
                    SetLiveVerticalHorizontal(_liveRecordHorizontal, liveRecord);
                    _previousLive = PreviousLive.Vertical;
                }
                else
                {
                    SetLiveAnyAngle(liveRecord);
                }
            }
            else
            {
                if (_previousLive == PreviousLive.Vertical)
                {
                    SetLiveVerticalHorizontal(liveRecord, _liveRecordVertical);
                    _previousLive = PreviousLive.Horizontal;
                }
                else
                {
                    SetLiveAnyAngle(liveRecord);
                }
            }
        }

        private void SetLiveVerticalHorizontal(StraightnessMeasurementRecord liveRecord1, StraightnessMeasurementRecord liveRecord2)
        {
            // Solves v_i = V·cos(u_i) + H·(−sin(u_i)) for both readings by Cramer's rule, where
            // v_i is the reading minus the distance term plus the weighted ellipse radius.
            // Example: angles 0° and 90° give denom −1, so V = v1 and H = −v2.
            double u1Rad = liveRecord1.Angle * Math.PI / 180;
            double u2Rad = liveRecord2.Angle * Math.PI / 180;

            double cosU1 = Math.Cos(u1Rad);
            double cosU2 = Math.Cos(u2Rad);

            double sinU1 = -Math.Sin(u1Rad);
            double sinU2 = -Math.Sin(u2Rad);

            double u1ellipseV = 0;
            double u2ellipseV = 0;

            double weightFactor = WeightFactorEllipse;

            double baseValue = weightFactor * PsdDistanceEllipse() + (1 - weightFactor) * PsdDistanceCircle();

            if (HasValuesEllipse)
            {
                u1ellipseV = weightFactor * _ellipse.EllipseRadiusFromAngle(u1Rad);
                u2ellipseV = weightFactor * _ellipse.EllipseRadiusFromAngle(u2Rad);
            }

            double v1 = liveRecord1.ValueY - baseValue + u1ellipseV;
            double v2 = liveRecord2.ValueY - baseValue + u2ellipseV;

            double denom = cosU1 * sinU2 - cosU2 * sinU1;

            VerticalRawValue = (sinU2 * v1 - sinU1 * v2) / denom;
            HorizontalRawValue = (-cosU2 * v1 + cosU1 * v2) / denom;

            // Live records are stored by each record's own sector, not by argument order.
            if (IsVerticalLiveCompensation(liveRecord1.Angle))
            {
                _liveRecordVertical = liveRecord1;
                _liveRecordHorizontal = liveRecord2;
            }
            else
            {
                _liveRecordHorizontal = liveRecord1;
                _liveRecordVertical = liveRecord2;
            }
        }

        public void SetLiveAnyAngle(StraightnessMeasurementRecord liveRecord)
        {
            // Inverts the model for one axis while the other raw value stays fixed.
            // Vertical-sector angles divide by cos and the others by −sin; the sector split keeps
            // that divisor's magnitude at about 0.707 or more.
            double inclinometerRadian = liveRecord.Angle * Math.PI / 180;
            double measRadialValue = liveRecord.ValueY;
            double weightFactor = WeightFactorEllipse;

            double baseValue = weightFactor * PsdDistanceEllipse() + (1 - weightFactor) * PsdDistanceCircle();
            double ellipseV = 0;
            if (HasValuesEllipse)
            {
                ellipseV = weightFactor * _ellipse.EllipseRadiusFromAngle(inclinometerRadian);
            }

            if (IsVerticalLiveCompensation(liveRecord.Angle))
            {
                _liveRecordVertical = liveRecord;
                VerticalRawValue = (measRadialValue - baseValue - HorizontalRawValue * -Math.Sin(inclinometerRadian) + ellipseV)/Math.Cos(inclinometerRadian);
                _previousLive = PreviousLive.Vertical;
            }
            else
            {
                _liveRecordHorizontal = liveRecord;
                HorizontalRawValue = (measRadialValue - baseValue - VerticalRawValue * Math.Cos(inclinometerRadian) + ellipseV)/-Math.Sin(inclinometerRadian);
                _previousLive = PreviousLive.Horizontal;
            }
        }

        public StraightnessMeasurementRecord GetHorizontalLiveRecord()
        {
            return _liveRecordHorizontal;
        }

        public StraightnessMeasurementRecord GetVerticalLiveRecord()
        {
            return _liveRecordVertical;
        }

        private bool IsVerticalLiveCompensation(double angleDegrees)
        {
            // Normalises any input to the range [0, 360): −30 becomes 330 and counts as vertical.
            // Exactly 45, 135, 225 and 315 count as horizontal.
            angleDegrees = (angleDegrees % 360 + 360) % 360;
            return angleDegrees > 315 || angleDegrees < 45 || (angleDegrees > 135 && angleDegrees < 225);
        }

        public void ClearLive()
        {
            _liveRecordHorizontal = null;
            _liveRecordVertical = null;
            _previousLive = PreviousLive.Never;

            // The refit restores raw values from the records, discarding live adjustments.
            ReCalculatePosition();
        }

        public void ClearAll()
        {
            // Clears the records first, so the refit in ClearLive runs on an empty list.
            _measurementRecords.Clear();
            HorizontalRawValue = 0;
            VerticalRawValue = 0;
            _ovality = 0;

            ClearLive();
        }

        #endregion

        public MultiPointLiveMode LiveMode
        {
            get
            {
                if (_liveRecordVertical == null && _liveRecordHorizontal == null)
                {
                    return MultiPointLiveMode.NotLive;
                }
                else if (_liveRecordHorizontal == null)
                {
                    return MultiPointLiveMode.LiveVertical;
                }
                else if (_liveRecordVertical == null)
                {
                    return MultiPointLiveMode.LiveHorizontal;
                }
                else
                {
                    return MultiPointLiveMode.LiveHorizontalVertical;
                }
            }
        }

        public bool HasValues
        {
            // Needs more than two records and a cached circle solution.
            get { return _measurementRecords.Count > 2 && _solvedPositionCircle != null; }
        }

        public bool HasValuesEllipse
        {
            get { return _measurementRecords.Count > 4 && _solvedPositionEllipse != null && _ellipse != null; }
        }

        public override bool IsEmptyPoint
        {
            get { return false; }
        }

        private void UpdateResult()
        {
            // Blends each raw value by weight w; e.g. w 0.25 with ellipse horizontal 0.2 and
            // circle horizontal 0.1 gives 0.125. Without a circle solution nothing changes.
            if (_solvedPositionEllipse != null && _solvedPositionCircle != null)
            {
                double weightFactor = WeightFactorEllipse;

                HorizontalRawValue = weightFactor * HorizontalRawValueEllipse() + (1 - weightFactor) * HorizontalRawValueCircle();
                VerticalRawValue = weightFactor * VerticalRawValueEllipse() + (1 - weightFactor) * VerticalRawValueCircle();

                // Ovality is w times the magnitude of ellipse constant 3, so a zero weight gives
                // zero ovality.
                _ovality = weightFactor*Math.Abs(_solvedPositionEllipse[3,0]);


            }
            else if (_solvedPositionCircle != null)
            {
                HorizontalRawValue = HorizontalRawValueCircle();
                VerticalRawValue = VerticalRawValueCircle();
                _ovality = 0;
            }
            
        }

        private double VerticalRawValueCircle()
        {
            if (_solvedPositionCircle == null) return 0;
            return _solvedPositionCircle[0,0];
        }

        private double HorizontalRawValueCircle()
        {
            if (_solvedPositionCircle == null) return 0;
            return _solvedPositionCircle[1, 0];
        }

        private double VerticalRawValueEllipse()
        {
            if (_solvedPositionEllipse == null) return 0;
            return _solvedPositionEllipse[0, 0];
        }

        private double HorizontalRawValueEllipse()
        {
            if (_solvedPositionEllipse == null) return 0;
            return _solvedPositionEllipse[1, 0];
        }

        private double PsdDistanceCircle()
        {
            if (_solvedPositionCircle == null) return 0;
            return _solvedPositionCircle[2, 0];
        }

        private double PsdDistanceEllipse()
        {
            if (_solvedPositionEllipse == null) return 0;
            return _solvedPositionEllipse[2, 0];
        }

        private double EllipseMeanRadialVariation()
        {
            if (_solvedPositionEllipse == null) return 0;
            // Used by EvaluatePSD_Circle_Rad and MeanRadius.
            return -_solvedPositionEllipse[3,0]/2;
        }

        public double MeanRadius
        {
            get
            {
                // The blended distance constant plus the weighted mean radial term, negated; with
                // no fits every term is 0, so the result is 0.
                double weightFactor = WeightFactorEllipse;
                return -(weightFactor*PsdDistanceEllipse() + (1 - weightFactor) * PsdDistanceCircle() + weightFactor * EllipseMeanRadialVariation());
            }
        }

        public double WeightFactorEllipse
        {
            get
            {
                // Recomputed from the record angles on every read, so each blend follows the
                // current records even before a refit.
                if (_measurementRecords == null) return 0;

                return StraightnessMultiQuality.AngularSpreadValueEllipse(_measurementRecords);
            }
        }
    }
}
