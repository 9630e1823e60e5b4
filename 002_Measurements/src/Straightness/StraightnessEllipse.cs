using System.Collections.Generic;
using System;

namespace Measurements.Straightness
{
    /// <summary>
    /// Model of PSD Y readings taken while rotating: a straight-line part plus an offset, minus a
    /// radius term from a tilted ellipse.
    /// </summary>
    public class StraightnessEllipse
    {
        public IList<StraightnessMeasurementRecord> MeasurementRecords { get; set; }

        private double PsdY_offset, LaserV, LaserH;
        private double ab_diff;     //difference between ellipse axes a and b
        private double alpha;            //radians, between a-axis and X-axis
        /// <summary>
        /// Large fixed base radius; only its difference to the other axis, ab_diff, enters the fit,
        /// so the absolute value cancels out.
        /// </summary>
        private const double a_dummy = 10000.0;      //mm, can be any value

        /// <summary>
        /// Initialize components and configure data containers
        /// </summary>
        public StraightnessEllipse(IList<StraightnessMeasurementRecord> records)
        {
            MeasurementRecords = records;
        }

        //adjust constants to the values found during the resolvers
        private void Update(double[] constants)
        {
            LaserV = constants[0];    // vertical component of the straight line
            LaserH = constants[1];    // horizontal component of the straight line
            PsdY_offset = constants[2];      // offset between the ellipse fit and and the PSD
            ab_diff = constants[3];      // Ellipse fit axis size difference
            alpha = constants[4];    // Ellipse fit alpha angle
        }

        //calculates ellipse Y value in a certain angle
        public double EvaluatePSDellipse(double angleRadians)
        {
            //vertical movement and horizontal movement - ellipse radius + ellipse offset
            return LaserV * Math.Cos(angleRadians) + LaserH * (-Math.Sin(angleRadians)) + PsdY_offset - EllipseRadiusFromAngle(angleRadians);
        }

        public double EllipseRadiusFromAngle(double angleRadians)
        {
            double ca = Math.Cos(angleRadians);
            double sa = Math.Sin(angleRadians);
            double calpha = Math.Cos(alpha);
            double salpha = Math.Sin(alpha);

            double a = a_dummy * a_dummy;
            double b = (a_dummy + ab_diff) * (a_dummy + ab_diff);

            double X = calpha * calpha / a + salpha * salpha / b;
            double Y = 2 * salpha * calpha * (1 / a - 1 / b);
            double Z = salpha * salpha / a + calpha * calpha / b;

            // Polar radius of the rotated ellipse minus the base radius; at ab_diff 0 the ellipse
            // is a circle and this returns 0.
            return 1 / Math.Sqrt(X * sa * sa + Y * sa * ca + Z * ca * ca) - a_dummy;
        }

        /// <summary>
        /// Optimizer figure of merit (local least squares)
        /// </summary>
        /// <returns>Fit error</returns>
        public double FigureOfMerit(double[] constants)
        {
            // Constants are stored before the null check, so the state changes even when there are
            // no records.
            Update(constants);

            if (MeasurementRecords == null)
                return 0;

            double value = 0;

            for (int i = 0; i < MeasurementRecords.Count; i++)
            {
                // Record angles are in degrees; converted to radians here.
                double evaluation = EvaluatePSDellipse(MeasurementRecords[i].Angle * Math.PI / 180);
                value += Math.Pow(Math.Abs(evaluation - MeasurementRecords[i].ValueY), 2.0);
            }

            // Root of the sum of squared residuals, rounded to 12 decimals so tiny numeric noise
            // does not steer the optimizer.
            return Math.Round(Math.Pow(value, 0.5), 12);
        }
    }
}
