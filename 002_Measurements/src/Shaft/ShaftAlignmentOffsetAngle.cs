/*
 * Fits circles to sensor readings taken around the shaft and derives vertical and horizontal
 * offset and angle from them. ShaftAlignmentOffsetAngle stores each point as an angle in radians,
 * shifted by 90 degrees, together with the S and M readings plus RadiusPSD. Once three points
 * exist, it builds one TranslatedCircle per sensor. Circle finds the centre and radius through the
 * first three points, and TranslatedCircle can shift that centre so the circle passes through live
 * readings. Offsets and angles come from the two centres and the configured distances, and read 0
 * until at least three points and a positive DistanceSM exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Measurements.Shaft
{
    /// <summary>
    /// Keeps three parallel lists with one entry per measurement point; push and pop change all
    /// three together so they stay the same length.
    /// </summary>
    internal class ShaftAlignmentOffsetAngle
    {
        // Liste primjera koji je unesen za senzor S (srednji)
        private List<double> _listAnglesS = new List<double>();
        private List<double> _listValuesM = new List<double>();
        private List<double> _listValuesS = new List<double>();

        TranslatedCircle _circleS, _circleM;
        double _radiusPSD;
        double _psdFixtureOffset = 23; // Fiksacija senzora za 23mm do gumenog diska

        /// <summary>
        /// Holds the last single-point live compensation reported by GetCompensateLive; it is
        /// zeroed whenever the circles are rebuilt.
        /// </summary>
        double _liveAngleS;
        double _liveValueS;
        double _liveValueM;


        public ShaftAlignmentOffsetAngle()
        {            
            Reset();
        }

        public double PsdFixtureOffset {
            get { return _psdFixtureOffset; }
            set { _psdFixtureOffset = value; }
        }

        /// <summary>
        /// Clears the points and live compensation and restores the default distances: fixture
        /// offset 23, RadiusPSD 100, DistanceSC and DistanceSM 0.
        /// </summary>
        public void Reset()
        {
            ResetMeasurements();
            ResetDistances();
        }

        public void ResetMeasurements()
        {            
            _listAnglesS.Clear();
            _listValuesM.Clear();
            _listValuesS.Clear();
            _circleS = _circleM = null;
            _liveAngleS = _liveValueS = _liveValueM = 0;
        }

        public void ResetDistances()
        {
            _psdFixtureOffset = 23;
            // Sets the field directly, so any existing circles keep their old RadiusPSD.
            _radiusPSD = 100; // centar zvijezde
            DistanceSC = DistanceSM = 0;            
        }

        /// <summary>
        /// Changing it affects only points pushed later and the root choice in
        /// TranslatedCircle.Intersection; points already stored keep the radius that was added when
        /// they were pushed.
        /// </summary>
        public double RadiusPSD
        {
            get { return _radiusPSD; }
            set {
                _radiusPSD = value;
                if (_circleS != null) _circleS.RadiusPSD = value;
                if (_circleM != null) _circleM.RadiusPSD = value;
            }
        }


        // izračun ofseta i kuta za 12
        public double Offset12
        {
            get {
                // Extends the S circle's vertical centre along the angle to the coupling point.
                // For example, centre 0.1, angle 0.001, DistanceSC 123 and fixture offset 23 give
                // 0.1 + 0.001 × 100 = 0.2.
                if (this.HaveAllData)
                    return _circleS.CenterY + Angle12 * (DistanceSC - _psdFixtureOffset);                    
                return 0;
            }
        }

        public double Offset6
        {
            // The 6 o'clock results are the 12 o'clock ones with the sign flipped.
            get { return -Offset12; }            
        }

        public double Angle12
        {
            get {
                // Divides the difference between the two circles' vertical centres by the sensor
                // spacing less two fixture offsets. For example, centres 0.1 and 0.3 with
                // DistanceSM 246 give 0.2 / 200 = 0.001.
                if (this.HaveAllData)
                    return (_circleM.CenterY - _circleS.CenterY) / (DistanceSM - 2 * _psdFixtureOffset);        
                return 0;
            }
        }

        public double Angle6
        {
            get { return -Angle12; }            
        }

        // izračun kuta i ofseta za 3
        public double Offset9
        {
            get {
                // Same construction as Offset12, using the horizontal centre coordinates and
                // Angle9.
                if (HaveAllData)
                    return _circleS.CenterX + Angle9 * (DistanceSC - _psdFixtureOffset);                    
                return 0;
            }
        }

        public double Offset3
        {
            get { return -Offset9; }            
        }

        public double Angle9
        {
            get {
                if (HaveAllData)
                    return (_circleM.CenterX - _circleS.CenterX) / (DistanceSM - 2 * _psdFixtureOffset);
                return 0;                
            }
        }

        public double Angle3
        {
            get { return -Angle9; }            
        }
        
        // dodaje liveCompensaciju prema trazenoj tocki
        public void CompensateLive(double liveAngleS, double liveValueS, double liveValueM)
        {
            _liveAngleS = liveAngleS;
            _liveValueS = liveValueS;
            _liveValueM = liveValueM;

            // Applies the same 90 degree shift and radian conversion as PushMeasurementPoint, so
            // the live angle matches stored points. Both circles must already exist (at least
            // three points pushed), otherwise this throws NullReferenceException.
            liveAngleS = (liveAngleS + 90) * Math.PI / 180;

            // RadiusPSD is added to each reading to turn it into a polar radius, as for stored
            // points.
            _circleS.CompensateLive(liveAngleS, _radiusPSD + liveValueS);
            _circleM.CompensateLive(liveAngleS, _radiusPSD + liveValueM);
        }

        /// <summary>
        /// In this two-point variant, each circle is shifted by the sum of the shifts each live
        /// point would cause on its own; it does not update the values returned by
        /// GetCompensateLive.
        /// </summary>
        public void CompensateLive(double liveAngleS1, double liveValueS1, double liveValueM1,
                                   double liveAngleS2, double liveValueS2, double liveValueM2)
        {
            liveAngleS1 = (liveAngleS1 + 90) * Math.PI / 180;
            liveAngleS2 = (liveAngleS2 + 90) * Math.PI / 180;

            _circleS.CompensateLive(liveAngleS1, _radiusPSD + liveValueS1, liveAngleS2, _radiusPSD + liveValueS2);
            _circleM.CompensateLive(liveAngleS1, _radiusPSD + liveValueM1, liveAngleS2, _radiusPSD + liveValueM2);
        }
        

        public void CompensateLiveClosest(double liveAngleS, double liveValueS, double liveValueM)
        {   
            // Snaps the angle to the nearest multiple of 90 degrees, for example 80 to 90 and 200
            // to 180. Math.Round's default rounds halves to even, so 45 goes to 0 and 135 to 180.
            liveAngleS = Math.Round(liveAngleS / 90, 0) * 90;
            
            CompensateLive(liveAngleS, liveValueS, liveValueM);            
        }

        public void PushMeasurementPoint(double angleS, double valueS, double valueM) {
            angleS = (angleS + 90) * Math.PI / 180; // kut u radijanima

            _listAnglesS.Add(angleS);
            // Stored as polar radii: the reading plus the RadiusPSD in effect at push time.
            _listValuesS.Add(valueS + _radiusPSD);
            _listValuesM.Add(valueM + _radiusPSD);

            // Circles are only rebuilt from the third point on; with fewer points they stay null.
            UpdateCalculations();
        }

        /// <summary>
        /// Discards the removed values.
        /// </summary>
        public void PopMeasurementPoint()
        {
            double angleS, valueS, valueM;
            PopMeasurementPoint(out angleS, out valueS, out valueM);
        }

        public void PopMeasurementPoint(out double angleS, out double valueS, out double valueM)
        {
            // On an empty list, all outputs are 0 and nothing changes.
            if (_listAnglesS.Count > 0)
            {
                // Converts the angle back to degrees; the returned values still include RadiusPSD,
                // as stored.
                angleS = _listAnglesS[_listAnglesS.Count - 1] * 180 / Math.PI - 90;
                valueS = _listValuesS[_listValuesS.Count - 1];
                valueM = _listValuesM[_listValuesM.Count - 1];

                _listAnglesS.RemoveAt(_listAnglesS.Count - 1);
                _listValuesS.RemoveAt(_listValuesS.Count - 1);
                _listValuesM.RemoveAt(_listValuesM.Count - 1);
                // Dropping to two points leaves the previous circles in place, because
                // UpdateCalculations only rebuilds from three points, but HaveAllData turns false
                // so offsets and angles read 0.
                UpdateCalculations();
            } else
            {
                angleS = valueS = valueM = 0;
            }
        }

        public void GetMeasurementPoint(int i, out double angleS, out double valueS, out double valueM)
        {
            // i is 0-based; an index out of range throws ArgumentOutOfRangeException.
            angleS = _listAnglesS[i] * 180 / Math.PI - 90;
            valueS = _listValuesS[i];
            valueM = _listValuesM[i];
        }

        public void GetCompensateLive(out double liveAngleS, out double liveValueS, out double liveValueM)
        {
            liveAngleS = _liveAngleS;
            liveValueS = _liveValueS;
            liveValueM = _liveValueM;
        }

        public double DistanceSM
        {
            get { return _distanceSM; }
            set { _distanceSM = value; }
        }

        public double DistanceSC
        {
            get { return _distanceSC; }
            set { _distanceSC = value; }
        }
        private double _distanceSM;
        private double _distanceSC;

        public bool HaveRequiredDistances {
            // Only DistanceSM is checked; DistanceSC may be 0.
            get { return DistanceSM > 0; }            
        }

        public bool HaveRequiredMeasurementPoints {
            get { return MeasurementPoints > 2; }            
        }

        public bool HaveAllData
        {
            get { return HaveRequiredDistances && HaveRequiredMeasurementPoints; }
        }

        public int MeasurementPoints {
            get { return _listAnglesS.Count; }
        }

        private void UpdateCalculations()
        {
            // Circle uses only the first three stored points, so once three exist, further points
            // rebuild identical circles; each rebuild discards any live compensation.
            if (_listAnglesS.Count >= 3)
            {
                _circleS = new TranslatedCircle(_listValuesS, _listAnglesS, _radiusPSD);
                _circleM = new TranslatedCircle(_listValuesM, _listAnglesS, _radiusPSD);
                _liveAngleS = _liveValueS = _liveValueM = 0;
            }
        }
    }

    /// <summary>
    /// A Circle whose reported centre can be moved so the circle meets live readings;
    /// OriginalCenterX and OriginalCenterY keep the fitted centre, which is used for the
    /// intersections.
    /// </summary>
    internal class TranslatedCircle : Circle
    {                       
        double _radiusPSD;
        double compensationX = 0, compensationY = 0;

        public double RadiusPSD {
            get { return _radiusPSD; }
            set { _radiusPSD = value; }
        }

        // Compensated Coordinates
        public override double CenterX
        {
            get {
                // Adds the current live shift, which is 0 until CompensateLive is called.
                return base.CenterX + compensationX;
            }
        }

        public override double CenterY
        {
            get {
                return base.CenterY + compensationY;
            }
        }
        
        /// <summary>
        /// Replaces any earlier shift rather than adding to it.
        /// </summary>
        public void CompensateLive(double angle, double value)
        {
            double compX, compY;
            CalculateCompensateLive(angle, value, out compX, out compY);

            compensationX = compX;
            compensationY = compY;
        }

        private void CalculateCompensateLive(double angle, double value, out double compX, out double compY)
        {
            // Pretvori zadanu liveCompensaciju u koordinatni sustav
            double liveX = value * Math.Cos(angle);
            double liveY = value * Math.Sin(angle);

            // The shift is the live point minus the point where the same ray from the origin meets
            // the fitted circle, so the moved circle passes through the live point.
            double intX, intY;
            Intersection(angle, out intX, out intY);

            compX = liveX - intX;
            compY = liveY - intY;
        }

        public void CompensateLive(double angle1, double value1, double angle2, double value2)
        {
            double compX1, compY1;
            CalculateCompensateLive(angle1, value1, out compX1, out compY1);

            double compX2, compY2;
            CalculateCompensateLive(angle2, value2, out compX2, out compY2);

            // Sums both shifts; each is measured against the unshifted circle, not against the
            // other shift.
            compensationX = compX1 + compX2;
            compensationY = compY1 + compY2;
        }

        public TranslatedCircle(List<double> listRadius, List<double> listAngles, double radiusPSD) : base(listRadius, listAngles)
        {               
            this.RadiusPSD = radiusPSD;
        }

        // calculates translated circle intersection                
        private void Intersection(double theta, out double xint, out double yint)
        {
            double originalCenterX = this.OriginalCenterX;
            double originalCenterY = this.OriginalCenterY;

            // Points r·(cos θ, sin θ) on the circle satisfy r² + b·r + c = 0, with b and c taken
            // from the original centre and radius; a ray that misses the circle gives a negative
            // discriminant and NaN roots.
            double b = -2 * (originalCenterX * Math.Cos(theta) + originalCenterY * Math.Sin(theta));
            double c = originalCenterX * originalCenterX + originalCenterY * originalCenterY - this.Radius * this.Radius;
            
            double disRoot1 = -b / 2 + Math.Sqrt((b*b / 4) - c);
            double disRoot2 = -b / 2 - Math.Sqrt((b*b / 4) - c);
            
            double r;
            // With a positive RadiusPSD, the larger root is used if it is positive and the smaller
            // one otherwise; with zero or negative RadiusPSD, the larger root is used if it is
            // negative and the smaller one otherwise.
            if (_radiusPSD > 0) {
                r = disRoot1 > 0 ? disRoot1 : disRoot2;             
            } else {
                r = disRoot1 < 0 ? disRoot1 : disRoot2;
            }           

            xint = r * Math.Cos(theta);
            yint = r * Math.Sin(theta);
        }
    }

    /// <summary>
    /// A circle through three points given in polar form; the centre and radius are computed once
    /// in the constructor and do not follow later changes to the shared lists.
    /// </summary>
    class Circle {
        List<double> listRadius;
        List<double> listAngles;

        public double GetX(double theta)
        {
            // Returns a point on the fitted circle at angle theta, in radians.
            return _centerX + Math.Cos(theta) * Radius;
        }

        public double GetY(double theta)
        {
            return _centerY + Math.Sin(theta) * Radius;
        }

        public Circle(List<double> listRadius, List<double> listAngles)
        {
            this.listRadius = listRadius;
            this.listAngles = listAngles;

            CalculateCircle();
        }
                       
        private double _centerX, _centerY;
        private double _radius;

        // Compensated Coordinates
        public virtual double CenterX
        {
            get {
                return _centerX;
            }
        }

        public virtual double CenterY
        {
            get {
                return _centerY;
            }
        }

        // Uncompensated coordinates
        public double OriginalCenterX
        {
            // Non-virtual, so it returns the fitted centre even when a subclass overrides CenterX.
            get {
                return _centerX;
            }
        }

        public double OriginalCenterY
        {
            get {
                return _centerY;
            }
        }

        public double Radius
        {
            get { return _radius;  }
        }

        /// <summary>
        /// Writes the circle as A(x²+y²) + Bx + Cy + D = 0, with A, B, C and D taken from 3×3
        /// determinants of the first three points. That gives centre (−B/2A, −C/2A) and radius
        /// √((B²+C²)/4A² − D/A); collinear points make A zero, so the results become infinite or
        /// NaN.
        /// </summary>
        private void CalculateCircle()
        {            
            double determinanta = det(PointX(1), PointY(1), 1,
                                           PointX(2), PointY(2), 1,
                                           PointX(3), PointY(3), 1);            
            double a = determinanta;

            double determinanta2 = det(PointX(1) * PointX(1) + PointY(1) * PointY(1), PointY(1), 1,
                                           PointX(2) * PointX(2) + PointY(2) * PointY(2), PointY(2), 1,
                                           PointX(3) * PointX(3) + PointY(3) * PointY(3), PointY(3), 1);
            
            double b = -determinanta2;

            double determinanta3 = det(PointX(1) * PointX(1) + PointY(1) * PointY(1), PointX(1), 1,
                                           PointX(2) * PointX(2) + PointY(2) * PointY(2), PointX(2), 1,
                                           PointX(3) * PointX(3) + PointY(3) * PointY(3), PointX(3), 1);

            double c = determinanta3;

            double determinanta4 = det(PointX(1) * PointX(1) + PointY(1) * PointY(1), PointX(1), PointY(1),
                                           PointX(2) * PointX(2) + PointY(2) * PointY(2), PointX(2), PointY(2),
                                           PointX(3) * PointX(3) + PointY(3) * PointY(3), PointX(3), PointY(3));

            double d = -determinanta4;
            
            _centerX = -b / (2 * a);
            _centerY = -c / (2 * a);
            this._radius = Math.Sqrt((b * b + c * c) / (4 * a * a) - d / a);
        }

        // http://stackoverflow.com/questions/19945990/javascript-calculating-circle-from-three-points-precision
        private double det(double a11, double a12, double a13, double a21, double a22, double a23, double a31, double a32, double a33)
        {
            // Expands the 3×3 determinant by the rule of Sarrus.
            return a11 * a22 * a33 + a12 * a23 * a31 + a13 * a21 * a32 - a13 * a22 * a31 - a12 * a21 * a33 - a11 * a23 * a32;
        }

        /// <summary>
        /// i is 1-based. With the 90 degree shift applied at push time, a measurement angle of 0
        /// lands on the positive y axis.
        /// </summary>
        private double PointX(int i) {
            // x = centar + dist * cos(kut).

            return Math.Cos(listAngles[i - 1]) * listRadius[i - 1];
        }
        
        private double PointY(int i)
        {
            return Math.Sin(listAngles[i - 1]) * listRadius[i - 1];
        }
    }
}
