/*
 * Adds flange geometry and a two-point live compensation on top of ShaftAlignmentOffsetAngle,
 * which holds the measurement points and produces the offsets and angles. Measurement point calls
 * are forwarded unchanged, and the 12 and 9 o'clock results become the vertical and horizontal
 * offset and angle. From the angular misalignment, the flange radius and the bolt count, it
 * computes a shim value for each bolt relative to the bolt that needs the least correction. Live
 * readings fill up to two slots, and each new reading reapplies single- or two-point compensation
 * to the wrapped object.
 */
using System;

namespace Measurements.Shaft.Vertical
{
    public class QUABETRO_ShaftAlignmentFlangeMounted : Measurement, IOffsetAngle
    {        
        private double _diameterCoupling;
        private double _flange_radius;
        private int _flange_bolts;

        private ShaftAlignmentOffsetAngle _offsetAngle = new ShaftAlignmentOffsetAngle();

        /// <summary>
        /// Two live compensation slots: slot 0 fills first, and slot 1 only after a reading at a
        /// different angle.
        /// </summary>
        private bool[] _liveInitialized = new bool[2];
        private double[] _liveAngleS = new double[2];
        private double[] _liveValueS = new double[2];
        private double[] _liveValueM = new double[2];

        public QUABETRO_ShaftAlignmentFlangeMounted()
        {               
            Reset();
        }


        #region Ofset i kut
        // razmak između točke mjerenja i fiksacije senzora
        public double PsdFixtureOffset {
            get { return _offsetAngle.PsdFixtureOffset; }
            set { _offsetAngle.PsdFixtureOffset = value; }
        }
        
        // razmak između zvijezde i senzora M
        public double DistanceSM
        {
            get { return _offsetAngle.DistanceSM; }
            set { _offsetAngle.DistanceSM = value; }
        }

        // razmak između zvijezde i koleta
        public double DistanceSC
        {
            get { return _offsetAngle.DistanceSC; }
            set { _offsetAngle.DistanceSC = value; }
        }

        // promjer coupling-a
        public double DiameterCoupling
        {
            get { return _diameterCoupling; }
            set { _diameterCoupling = value; }
        }        

        // radijus kojeg ima flanša
        public double FlangeRadius
        {
            get { return _flange_radius; }
            set { _flange_radius = value; }
        }
        // broj vijaka na flanši
        public int FlangeBolts
        {
            get { return _flange_bolts; }
            set { _flange_bolts = value; }
        }

        public double Offset3To9
        {
            get { return _offsetAngle.Offset9; }
        }

        public double Offset6To12
        {
            get { return _offsetAngle.Offset12; }            
        }
        
        public double Angle3To9
        {
            get { return _offsetAngle.Angle9; }            
        }

        public double Angle6To12
        {
            get { return _offsetAngle.Angle12; }            
        }
        #endregion

        #region Shims
        // daje kut rupe na flanši        
        public double GetBoltAngle(int i)
        {
            // i is 1-based, and bolts are spaced evenly clockwise from π: with 4 bolts, bolts 1 to
            // 4 sit at π, π/2, 0 and −π/2. Without bolts, every angle is 0.
            if (_flange_bolts > 0)
                return Math.PI - (i - 1) * 2 * Math.PI / _flange_bolts; // dobije se u radijanima
            return 0;
        }

        // vraća razliku između trenutnog nulte točke flanše i točke flanše od par milimetara
        // visina koju taj dio flanše ima od nulte točke mora se oduzeti od visina ostalih bodova da bi 
        // one bile rezultantne od visine prave nulte točke
        // to se dobiva tako da se za jednu točku se oduzme S od R i to je ona razlika
        public double GetShims(int i)
        {
            // Subtracts the smallest raw height from this bolt's raw height and negates, so the
            // bolt with the least raw height gets 0 and all others are negative. Example: radius
            // 100, A 0.001, fi 0 and 4 bolts give raw heights 0.1, 0, 0.1 and 0.2, and results
            // −0.1, 0, −0.1 and −0.2.
            return -(GetShimsCorrect(i) - RemoveSmallestShims); // Gleda koliko je odskocila ta rupa od linije
        }

        private double GetShimsCorrect(int i)
        {
            if (_flange_bolts > 0)
                return FlangeRadius * A * (1 - Math.Sin(GetBoltAngle(i) + fi));
            return 0;
        }

        // vraća najmanju razliku između trenutnog nulte točke flanše i točke flanše od par milimetara
        private double RemoveSmallestShims
        {
            get {
                if (_flange_bolts > 0)
                {
                    // Scans bolts 1 to FlangeBolts for the lowest raw height; A and fi are
                    // recomputed for every bolt.
                    double minimalna_visina = GetShimsCorrect(1);

                    for (int i = 2; i <= _flange_bolts; i++)
                    {
                        double trenutna_visina = GetShimsCorrect(i);
                        if (trenutna_visina < minimalna_visina)
                            minimalna_visina = trenutna_visina;
                    }

                    return minimalna_visina;
                }
                return 0;
            }
        }

        private double A
        {
            get {                
                // Returns the magnitude of the combined angular misalignment; for example, 0.0003
                // and 0.0004 give 0.0005. Both angles are 0 until the wrapped object has all data,
                // so A and every shim value are 0 too.
                double X = _offsetAngle.Angle3;
                double Y = _offsetAngle.Angle6;
                
                return Math.Sqrt(X * X + Y * Y);
            }
        }

        private double fi
        {
            get {
                // Atan2(Angle3, Angle6) gives the direction of the misalignment; when A is 0 the
                // direction is taken as 0.
                if (A > 0)
                {
                    double X = this._offsetAngle.Angle3;
                    double Y = this._offsetAngle.Angle6;
                    return Math.Atan2(X, Y);
                }
                return 0;
            }
        }
        #endregion

        #region Mjerne tocke
        public void PushMeasurementPoint(double angleS, double yValueS, double yValueM)
        {
            _offsetAngle.PushMeasurementPoint(angleS, yValueS, yValueM);
        }

        public void PopMeasurementPoint()
        {
            _offsetAngle.PopMeasurementPoint();
        }
        public void PopMeasurementPoint(out double angleS, out double valueS, out double valueM)
        {
            _offsetAngle.PopMeasurementPoint(out angleS, out valueS, out valueM);
        }

        public void GetMeasurementPoint(int i, out double angleS, out double valueS, out double valueM) {
            _offsetAngle.GetMeasurementPoint(i, out angleS, out valueS, out valueM);
        }

        public int MeasurementPoints {
            get { return _offsetAngle.MeasurementPoints; }            
        }
        #endregion

        #region Live kompenzacije
        // dodaje liveCompensaciju prema trazenoj tocki
        public void CompensateLive(double liveAngleS, double liveValueS, double liveValueM)
        {
            // Slot 0 is written while no reading exists yet, or while only slot 0 is filled and
            // the new angle matches it exactly; then single-point compensation is applied.
            if (!_liveInitialized[0] || (liveAngleS == _liveAngleS[0] && !_liveInitialized[1]))
            {
                _liveAngleS[0] = liveAngleS;
                _liveValueS[0] = liveValueS;
                _liveValueM[0] = liveValueM;
                _liveInitialized[0] = true;
                _offsetAngle.CompensateLive(liveAngleS, liveValueS, liveValueM);
            }
            else
            {
                // Otherwise, a reading at slot 0's exact angle replaces slot 0 and any other angle
                // replaces slot 1, and both slots are applied together. Example: readings at 0, 0,
                // 90, 180 and 0 fill slot 0, replace it, fill slot 1, replace slot 1, then replace
                // slot 0.
                int poz = liveAngleS == _liveAngleS[0] ? 0 : 1;
                _liveAngleS[poz] = liveAngleS;
                _liveValueS[poz] = liveValueS;
                _liveValueM[poz] = liveValueM;
                _liveInitialized[1] = true;

                _offsetAngle.CompensateLive(_liveAngleS[0], _liveValueS[0], _liveValueM[0],
                                            _liveAngleS[1], _liveValueS[1], _liveValueM[1]);
            }   
        }

        /// <summary>
        /// Counts the filled slots; slot 1 is only filled after slot 0, so 2 means both are filled.
        /// </summary>
        public int LivePoints {
            get {
                if (_liveInitialized[1])
                    return 2;
                if (_liveInitialized[0])
                    return 1;
                return 0;
            }
        }
        

        // (live) -> Vrijednosti uzrokovane instalacijskim pogreškama, npr., šipa u obližnjem stroju 

        public void GetCompensateLive(int point, out double liveAngleS1, out double liveValueS1, out double liveValueM1)
        {
            // point is 1-based and must be 1 or 2; other values throw IndexOutOfRangeException. A
            // slot that is not filled returns whatever values it last held.
            liveAngleS1 = _liveAngleS[point - 1];
            liveValueS1 = _liveValueS[point - 1];
            liveValueM1 = _liveValueM[point - 1];
        }
        #endregion

        // Resets measurement distances
        public void ResetDistances()
        {
            _offsetAngle.ResetDistances();  // Resets distances in the ShaftAlignmentOffsetAngle component
            _flange_radius = 0;      // Resets flange distance            
        }

        public void Reset()
        {
            _offsetAngle.Reset();
            // The wrapped Reset already restores its own distances, so ResetDistances here mainly
            // clears the flange radius; DiameterCoupling is left unchanged.
            ResetDistances();
            _flange_bolts = 0; // Zero flange bolts
            // Clearing only the flags makes LivePoints 0 and lets the next reading start at slot 0
            // again; the stored values remain until overwritten.
            Array.Clear(_liveInitialized, 0, _liveInitialized.Length);
        }

        #region Greške
        public bool HaveRequiredDistances {
            // The shim calculation also needs the flange radius and bolt count, so both must be
            // positive besides DistanceSM.
            get { return _offsetAngle.HaveRequiredDistances && _flange_radius > 0 && _flange_bolts > 0; }
        }
        public bool HaveRequiredMeasurementPoints {
            get { return _offsetAngle.HaveRequiredMeasurementPoints; }            
        }
        public bool HaveAllData {
            get { return HaveRequiredDistances && HaveRequiredMeasurementPoints; }
        }
        #endregion


        #region php_izracun
        public double VerticalOffset {
            // The 12 o'clock results serve as vertical and the 9 o'clock results as horizontal;
            // the 6 and 3 o'clock variants are their negations.
            get { return _offsetAngle.Offset12; }
        }

        public double VerticalAngle {
            get { return _offsetAngle.Angle12; }
        }

        public double HorizontalOffset {
            get { return _offsetAngle.Offset9; }            
        }

        public double HorizontalAngle {
            get { return _offsetAngle.Angle9; }
        }
        #endregion
    }
}
