/*
 * Fits a plane through the readings of three position-sensing detectors and derives slopes, angles
 * in degrees, an offset and foot adjustments from it. Each detector has a fixed x,y position and
 * its reading becomes the z coordinate. The x,y pair is negated when the movable side is not left
 * of the stationary side, and every z is shifted by the difference of the two disc thicknesses.
 * Setters that change readings, orientation or thickness call UpdateCalculations, which rebuilds
 * these world positions and caches the plane coefficients a, b, c, d. The result getters read the
 * cached coefficients, and first throw when any reading is missing or at or above 1000000.
 */
using System;

using YAXLibCE;

namespace Measurements.BTA
{
    public class BTA : Measurement
    {
        /// <summary>
        /// Coefficients of the plane a·x + b·y + c·z = d through the three world positions. Only
        /// UpdateCalculations writes them, and ResetMeasurements zeroes them.
        /// </summary>
        private double a;
        private double b;
        private double c;
        private double d;

        /// <summary>
        /// Only the difference stationary minus movable enters the calculation, and it is added to
        /// every z.
        /// </summary>
        private double _thicknessMovable = 0;
        private double _thicknessStationary = 0;

        /// <summary>
        /// Reset sets this to true. It flips the sign of the world x,y positions, and the
        /// HorizontalAngle getter switches its sign with it.
        /// </summary>
        private bool _movableIsLeftOfStationary;
        public bool MovableIsLeftOfStationary
        {
            get { return _movableIsLeftOfStationary; }
            set
            {
                _movableIsLeftOfStationary = value;
                // Recomputes the plane at once, or does nothing while any reading is missing or
                // overflowed.
                UpdateCalculations();
            }
        }

        /// <summary>
        /// Stays null until assigned, so HaveRequiredDistances can tell a distance that was never
        /// entered from a real 0, which the getter reports identically.
        /// </summary>
        private double? _distanceFeets;

        /// <summary>
        /// Distance from stationary detector to movable detector in millimeters
        /// </summary>
        public double DistanceFeets
        {
            get
            {
                if (!_distanceFeets.HasValue)
                {
                    return 0;
                }
                return _distanceFeets.Value;
            }
            set { _distanceFeets = value; }
        }

        #region Deformation of bench
        
        private double _xangle = 0;
        /// <summary>
        /// Deformation of bench horizontal angle
        /// </summary>
        public double XAngle
        {
            get { return _xangle; }
            set { _xangle = value; }
        }

        private double _yangle = 0;
        /// <summary>
        /// Deformation of bench vertical angle
        /// </summary>
        public double YAngle
        {
            get { return _yangle; }
            set { _yangle = value; }
        }

        private double _zangle = 0;
        /// <summary>
        /// Deformation of bench angle around the z axis
        /// </summary>
        public double ZAngle
        {
            get { return _zangle; }
            set { _zangle = value; }
        }
        #endregion

        /// <summary>
        /// One x,y row per detector: detector 1 at the origin, detectors 2 and 3 at 40 along x and
        /// 20 either side in y.
        /// </summary>
        private readonly double[,] _psdPositions = new double[,] { { 0, 0 }, { 40, 20 }, { 40, -20 } };
        private double _toleranceAngle = 0;
        public double ToleranceAngle 
        {
            get { return _toleranceAngle; }
            set { _toleranceAngle = value; }
        }

        public string MeasurementID = "";

        /// <summary>
        /// One reading per detector. Null means no detector, and 1000000 or more is treated as
        /// overflow by both the check and UpdateCalculations.
        /// </summary>
        private double?[] _psdValues = new double?[3];
        /// <summary>
        /// Row i holds x, y, z of detector i after orientation and thickness correction.
        /// UpdateWorldPositions fills it.
        /// </summary>
        private double[,] _worldPositions = new double[3, 3];
        
        public BTA()
        {
            // Starts in the same state Reset gives: left orientation, no distance, zero thickness,
            // no readings.
            Reset();
        }
        
        /// <summary>
        /// Sets current PSD values
        /// </summary>
        /// <param name="psd1"></param>
        /// <param name="psd2"></param>
        /// <param name="psd3"></param>
        public void SetPSDValues(double? psd1, double? psd2, double? psd3)
        {
            _psdValues[0] = psd1;
            _psdValues[1] = psd2;
            _psdValues[2] = psd3;
            // If any of the three values is null or overflowed, the recalculation is skipped
            // without error, and the result getters report that case by throwing.
            UpdateCalculations();
        }


        /// <summary>
        /// Sets current PSD values
        /// </summary>
        /// <param name="psd1"></param>
        /// <param name="psd2"></param>
        /// <param name="psd3"></param>
        public void SetPSDValues(double? psd1, double?psd2, double? psd3, double xangle, double yangle, double zangle)
        {
            XAngle = xangle;
            YAngle = yangle;
            ZAngle = zangle;
            // Stores the three bench angles, then takes the same path as the three-argument
            // overload.
            SetPSDValues(psd1, psd2, psd3);
        }
        
        public void GetPSDValues(out double psd1, out double psd2, out double psd3)
        {
            // Throws NoDetectorException or NoValuesException before any .Value access, so a null
            // reading never reaches the out parameters.
            CheckAndThrowIfInvalidPSDValues();
            psd1 = _psdValues[0].Value;
            psd2 = _psdValues[1].Value;
            psd3 = _psdValues[2].Value;
        }

        /// <summary>
        /// Sets disc thicknesses
        /// </summary>
        /// <param name="thicknessMovable">Thickness of the disc at the movable side</param>
        /// <param name="thicknessStationary">Thickness of the disc at the stationary side</param>
        public void SetDiscThickness(double thicknessMovable, double thicknessStationary)
        {
            _thicknessMovable = thicknessMovable;
            _thicknessStationary = thicknessStationary;
            UpdateCalculations();
        }

        /// <summary>
        /// Gets disc thicknesses
        /// </summary>
        /// <param name="thicknessMovable">Thickness of the disc at the movable side</param>
        /// <param name="thicknessStationary">Thickness of the disc at the stationary side</param>
        public void GetDiscThickness(out double thicknessMovable, out double thicknessStationary)
        {
            thicknessMovable = _thicknessMovable;
            thicknessStationary = _thicknessStationary;
        }

        /// <summary>
        /// Uses the same fields as Set/GetDiscThickness. Each property setter recalculates on its
        /// own, so setting both properties recomputes twice.
        /// </summary>
        public double DiscThicknessM
        {
            get { return _thicknessMovable; }
            set
            {
                _thicknessMovable = value;
                UpdateCalculations();
            }
        }

        public double DiscThicknessS
        {
            get { return _thicknessStationary; }
            set
            {
                _thicknessStationary = value;
                UpdateCalculations();

            }
        }
        
        /// <summary>
        /// Slope dz/dx of the fitted plane. With the fixed positions, c is -1600 and a works out to
        /// 20·(z2+z3) − 40·z1, so the result is ((z2+z3)/2 − z1)/40; z1 = 0, z2 = z3 = 4 gives a =
        /// 160 and 0.1. Mirroring x,y negates a, and the sign switch here cancels that, so both
        /// orientations give the same value.
        /// </summary>
        public double HorizontalAngle
        {
            get
            {
                CheckAndThrowIfInvalidPSDValues();

                if (MovableIsLeftOfStationary)
                {
                    return -(a / c);
                }
                else
                {
                    return (a / c);
                }
            }
        }

        public double HorizontalAngleDegrees
        {
            get
            {
                // Atan2 with x = 1 is the arctangent of the slope, converted to degrees; a slope
                // of 0.1 gives about 5.71°.
                return Math.Atan2(HorizontalAngle, 1) * 180 / Math.PI;
            }
        }

        /// <summary>
        /// Slope dz/dy: b equals 40·(z2 − z3), so in the left orientation the value is (z2 −
        /// z3)/40, and z2 = 2, z3 = −2 gives 0.1. Mirroring negates b with no compensating switch,
        /// so the sign flips between orientations.
        /// </summary>
        public double VerticalAngle
        {
            get
            {
                CheckAndThrowIfInvalidPSDValues();
                return -(b / c);
            }
        }

        public double VerticalAngleDegrees
        {
            get
            {
                return Math.Atan2(VerticalAngle, 1) * 180 / Math.PI;
            }
        }

        /// <summary>
        /// Height of the fitted plane at detector 2's world x,y. The plane passes through that
        /// point, so this equals detector 2's corrected z: reading 3 with thicknesses stationary 1
        /// and movable 0.5 gives 3.5.
        /// </summary>
        public double Offset
        {
            get
            {
                CheckAndThrowIfInvalidPSDValues();
                return (d - a * _worldPositions[1, 0] - b * _worldPositions[1, 1]) / c;
            }
        }

        /// <summary>
        /// Checks detectors in order and throws on the first bad value, so a missing detector 1 is
        /// reported even when detector 2 is overflowed.
        /// </summary>
        private void CheckAndThrowIfInvalidPSDValues()
        {
            for (int i = 0; i < 3; i++)
            {
                if (!_psdValues[i].HasValue)
                {
                    throw new NoDetectorException();
                }
                if (_psdValues[i] >= 1000000)
                {
                    throw new NoValuesException();
                }
            }
        }

        /// <summary>
        /// Horizontal slope times the foot distance, negated: slope 0.1 over 200 gives −20. The
        /// result is 0 while no distance has been set.
        /// </summary>
        public double HorizontalAdjustmentFoot1
        {
            get
            {
                return -HorizontalAngle * DistanceFeets;
            }
        }

        /// <summary>
        /// Same scheme with the vertical slope. Both foot getters throw like the angles when
        /// readings are invalid.
        /// </summary>
        public double VerticalAdjustmentFoot1
        {
            get
            {
                return -VerticalAngle * DistanceFeets;
            }
        }
         
        public double[,] PsdPositions
        { get { return _psdPositions; } }

        /// <summary>
        /// Resets the measurement (for new measurement)
        /// </summary>
        public new void Reset()
        {
            // Declared with new, so it hides the base Reset and runs only when called through a
            // BTA reference. It restores orientation, distance and thicknesses before clearing the
            // readings.
            _movableIsLeftOfStationary = true;
            _distanceFeets = null;
            _thicknessMovable =_thicknessStationary= 0;

            ResetMeasurements();
        }

        /// <summary>
        /// Clears readings and coefficients but keeps orientation, thicknesses and distance.
        /// Afterwards every result getter throws NoDetectorException until SetPSDValues supplies
        /// three values.
        /// </summary>
        public void ResetMeasurements()
        {
            //no need for resetting positions as they are copied at every calculation cycle
            a = b = c = d = 0;
            
            for (int i = 0; i < 3; i++)
            {
                _psdValues[i] = null;
            }

        }



        //places the PSD's according to the arrangement of the components
        private void UpdateWorldPositions()
        {
            //copy PSD positions
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    _worldPositions[i, j] = _psdPositions[i, j];
                }
            }
            //copy values
            for (int i = 0; i < 3; i++)
            {
                // Runs only after UpdateCalculations has checked every reading, so .Value does not
                // throw here.
                _worldPositions[i, 2] = _psdValues[i].Value;
            }

            if (!MovableIsLeftOfStationary) //if movable is on the right of the stationary PSD then invert x and y axes
            {
                // Negates only x and y; the z readings keep their sign. This changes the signs of
                // a and b but leaves c at -1600.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        _worldPositions[i, j] = -_worldPositions[i, j];
                    }
                }
            }


            //correct the position of the psd's by thickness of the disks

            for (int i = 0; i < 3; i++)
            {
                // All three z values get the same shift, which moves the plane up or down without
                // tilting it, so the angles are unaffected and only Offset changes.
                _worldPositions[i, 2] += (_thicknessStationary - _thicknessMovable);
            }   
        }


        /// <summary>
        /// Performs calculations
        /// </summary>
        private void UpdateCalculations()
        {
            //sanity check
            for (int i = 0; i < 3; i++)
            {
                if (!_psdValues[i].HasValue)
                {
                    //do not perform calculations if any of the detectors is not connected
                    return;
                }
                if (_psdValues[i] >= 1000000)
                {
                    //do not perform calculations if any of the values in overflow state
                    return;
                }
            }


            // The determinants below read the world positions, so these must be rebuilt first.
            UpdateWorldPositions();

            // Finds the plane through three points by determinants. Replacing one coordinate
            // column by ones gives a, b and c, and the full matrix gives d, so each point
            // satisfies a·x + b·y + c·z = d.
            a = det(1, _worldPositions[0, 1], _worldPositions[0, 2],
                     1, _worldPositions[1, 1], _worldPositions[1, 2],
                     1, _worldPositions[2, 1], _worldPositions[2, 2]);

            b = det(_worldPositions[0, 0], 1, _worldPositions[0, 2],
                    _worldPositions[1, 0], 1, _worldPositions[1, 2],
                    _worldPositions[2, 0], 1, _worldPositions[2, 2]);

            // c does not depend on the readings. With these positions it is −1600 in both
            // orientations, so the getters do not divide by zero.
            c = det(_worldPositions[0, 0], _worldPositions[0, 1], 1,
                    _worldPositions[1, 0], _worldPositions[1, 1], 1,
                    _worldPositions[2, 0], _worldPositions[2, 1], 1);

            d = det(_worldPositions[0, 0], _worldPositions[0, 1], _worldPositions[0, 2],
                    _worldPositions[1, 0], _worldPositions[1, 1], _worldPositions[1, 2], 
                    _worldPositions[2, 0], _worldPositions[2, 1], _worldPositions[2, 2]);

        }

        /// <summary>
        /// Expands the 3×3 determinant by the rule of Sarrus, with the arguments given row by row.
        /// </summary>
        private double det(double a11, double a12, double a13,
                           double a21, double a22, double a23,
                           double a31, double a32, double a33)
        {
            return
                a11 * a22 * a33 +
                a12 * a23 * a31 +
                a13 * a21 * a32 -
                a13 * a22 * a31 -
                a12 * a21 * a33 -
                a11 * a23 * a32;
        }


        /// <summary>
        /// True once DistanceFeets has been assigned, even if it was assigned 0. Reset clears it
        /// again.
        /// </summary>
        public bool HaveRequiredDistances()
        {
            return _distanceFeets.HasValue;
        }

    }

}
