/*
 * Keeps one cardan shaft alignment session. Each pushed pair of S and M records is stored with a
 * timestamp and also fed as an angle/value point into a ShaftAlignmentOffsetAngle instance, which
 * does the offset and angle calculation that the read-only properties expose. Live readings taken
 * near a horizontal or vertical rotation angle are cached per direction and passed to the same
 * instance for live compensation. DistanceF1F2 and ShaftDiameterM scale its angles into clutch
 * gaps and foot adjustments. The constructor calls Reset, so a new object starts with no
 * distances, no records and foot 1 locked.
 */
using System;
using System.Collections.Generic;
using Measurements.Common;

namespace Measurements.Shaft.Cardan
{
    public class ShaftAlignmentCardan : Measurement
    {
        /// <summary>
        /// Radius handed to offsetAngle.RadiusPSD on every Reset.
        /// </summary>
        private const double _cardanPsdOffset = -10;

        /// <summary>
        /// Within this class only rawDatavalue and angle reach the calculation, through
        /// PushMeasurementRecords; the other fields travel with the stored record.
        /// </summary>
        public class CardanMeasurementRecord : IShaftMeasurementRecord
        {
            public double rawDatavalue { get; set; }
            public double angle { get; set; }
            
            public bool isMeasured = false;
            public int pointNumber = 0;
            public string type = "";
            public string detectorType = "";
            public DateTime time = DateTime.Now;
            public double x = double.MinValue;
            public string DetectorBatteryLevel = "";
            public string DetectorTemperature = "";
            public string DetectorSerialNumber = "";
            public string DetectorVersion = "";
            public string BoxBatteryLevel = "";
            public string BoxTemperature = "";
        }

        #region Fields
        public string MeasurementID = "";
        // holds measurement offset, angle metrics and calculates
        private ShaftAlignmentOffsetAngle offsetAngle = new ShaftAlignmentOffsetAngle();
        private double _distanceF1F2 = 0;
        private double _shaftDiameterM = 0;
        #endregion Fields

        #region Measurement records
        // the records to be saved independant of the offset/angle data points
        private List<IShaftMeasurementRecord> recordsS = new List<IShaftMeasurementRecord>();
        /// <summary>
        /// recordsS, recordsM and recordsTimeStamp are parallel lists: index i in each belongs to
        /// the same push, so every add or remove must touch all three.
        /// </summary>
        private List<IShaftMeasurementRecord> recordsM = new List<IShaftMeasurementRecord>();
        private List<string> recordsTimeStamp = new List<string>();
        // pushing a record also pushes a offset/angle measurement data point
        public void PushMeasurementRecords(IShaftMeasurementRecord rS, IShaftMeasurementRecord rM)
        {
            // Both records go in at the same index. Only the S record's angle is used as the
            // rotation angle of the point, together with the S and M raw values.
            recordsM.Add(rM);
            recordsS.Add(rS);
                    // Local time as the year followed by zero-padded two-digit month, day, hour,
                    // minute and second, so the stamps sort as text in time order.
                    recordsTimeStamp.Add
                    (
                        DateTime.Now.Year.ToString() + 
                        DateTime.Now.Month.ToString().PadLeft(2, '0') + 
                        DateTime.Now.Day.ToString().PadLeft(2, '0') + 
                        DateTime.Now.Hour.ToString().PadLeft(2, '0') + 
                        DateTime.Now.Minute.ToString().PadLeft(2, '0') + 
                        DateTime.Now.Second.ToString().PadLeft(2, '0')
                    );
            // The point is pushed after the lists, so offsetAngle's point count tracks
            // MeasurementRecords.
            offsetAngle.PushMeasurementPoint(rS.angle, rS.rawDatavalue, rM.rawDatavalue);
        }
        /// <summary>
        /// Removes the latest push from all three lists and from offsetAngle. With no records,
        /// RemoveAt(-1) throws ArgumentOutOfRangeException, so check MeasurementRecords first.
        /// </summary>
        public void PopMeasurementRecord()
        {
            recordsM.RemoveAt(recordsM.Count - 1);
            recordsS.RemoveAt(recordsS.Count - 1);
            recordsTimeStamp.RemoveAt(recordsTimeStamp.Count - 1);
            offsetAngle.PopMeasurementPoint();
        }
        /// <summary>
        /// i must run from 0 to MeasurementRecords - 1; outside that range List indexing throws.
        /// </summary>
        public void GetMeasurementRecord(int i, out IShaftMeasurementRecord rS, out IShaftMeasurementRecord rM, out string timeStamp)
        {
            rS = recordsS[i];
            rM = recordsM[i];
            timeStamp = recordsTimeStamp[i];
        }

        public int MeasurementRecords
        {
            get { return recordsM.Count; }
        }
        #endregion measurement records

        #region Measurement compensate live
        // live measurement are based on angle
        private double RoundSignificance90(double value)
        {
            // Snaps an angle to the nearest multiple of 90 and keeps its sign: 88 gives 90, -91
            // gives -90, and 358 gives 360.
            return Math.Round(value / 90, 0) * 90;
        }
        /// <summary>
        /// Last live reading classed as horizontal; hasHorizontal says whether one has arrived
        /// since the last ResetMeasurements.
        /// </summary>
        private double liveAngleHorizS;
        private double liveValueHorizS;
        private double liveValueHorizM;
        private bool hasHorizontal = false;
        /// <summary>
        /// Last live reading classed as vertical, with hasVertical as its arrival flag.
        /// </summary>
        private double liveAngleVertS;
        private double liveValueVertS;
        private double liveValueVertM;
        private bool hasVertical = false;

        /// <summary>
        /// Classifies the reading by |angle|. Within 2.5 degrees of 90 or 270 it replaces the
        /// horizontal cache, and within 2.5 of 0, 180 or 360 it replaces the vertical cache.
        /// Anything else changes neither. For example, -268 becomes 268, which is within 2.5 of
        /// 270, so it counts as horizontal.
        /// </summary>
        public void SetCompensateLive(double valueS, double valueM, double angle)
        {
            double roundAngle = Math.Abs(angle);
            if (Math.Abs(roundAngle - 90) < 2.5 || Math.Abs(roundAngle - 270) < 2.5)
            {
                hasHorizontal = true;
                liveValueHorizM = valueM;
                liveValueHorizS = valueS;
                liveAngleHorizS = angle;
            }
            else if (Math.Abs(roundAngle - 180) < 2.5 || Math.Abs(roundAngle) < 2.5 || Math.Abs(roundAngle - 360) < 2.5)
            {
                hasVertical = true;
                liveValueVertM = valueM;
                liveValueVertS = valueS;
                liveAngleVertS = angle;
            }
            // Compensation is recomputed on every call from whatever is cached, even when this
            // reading fitted no window. Both directions go in when both exist, otherwise the one
            // that does, and nothing runs before the first hit. Angles are snapped to multiples of
            // 90 first.
            if (hasHorizontal && hasVertical)
            {
                offsetAngle.CompensateLive(RoundSignificance90(liveAngleHorizS), liveValueHorizS, liveValueHorizM, RoundSignificance90(liveAngleVertS), liveValueVertS, liveValueVertM);
            }
            else if (hasHorizontal)
            {
                offsetAngle.CompensateLive(RoundSignificance90(liveAngleHorizS), liveValueHorizS, liveValueHorizM);
            }
            else if (hasVertical)
            {
                offsetAngle.CompensateLive(RoundSignificance90(liveAngleVertS), liveValueVertS, liveValueVertM);
            }
        }
        /// <summary>
        /// Before any horizontal reading (HasCompensateLiveHorizontal false) these are the zeros
        /// left by ResetMeasurements; the same holds for the vertical getter.
        /// </summary>
        public void GetCompensateLiveHorizontal(out double angleS, out double yValueS, out double yValueM)
        {
            angleS = liveAngleHorizS;
            yValueS = liveValueHorizS;
            yValueM = liveValueHorizM;
        }
        public bool HasCompensateLiveVertical
        {
            get { return hasVertical; }
        }
        public bool HasCompensateLiveHorizontal
        {
            get { return hasHorizontal; }
        }
        
        public void GetCompensateLiveVertical(out double angleS, out double yValueS, out double yValueM)
        {
            angleS = liveAngleVertS;
            yValueS = liveValueVertS;
            yValueM = liveValueVertM;
        }
        #endregion measurement compenstate live

        public double ClutchGapVert
        {
            // Gap is the diameter times the angle: diameter 100 and angle 0.001 give 0.1. It stays
            // 0 until ShaftDiameterM is set, see HaveGapDistance.
            get { return ShaftDiameterM * offsetAngle.Angle12; }
        }
        public double ClutchGapHoriz
        {
            get { return ShaftDiameterM * offsetAngle.Angle9; }
        }
        // angle, figure 13
        public double ClutchAngleVert
        {
            get { return offsetAngle.Angle12; }
        }
        public double ClutchAngleHoriz
        {
            get { return offsetAngle.Angle9; }
        }
        public double VerticalOffset
        {
            get { return offsetAngle.Offset12; }
        }
        // angle, figure 13
        public double VerticalAngle
        {
            get { return offsetAngle.Angle12; }
        }
        public double HorizontalOffset
        {
            get { return offsetAngle.Offset9; }
        }
        // angle v9, figure 6
        public double HorizontalAngle
        {
            get { return offsetAngle.Angle9; }
        }
        /// <summary>
        /// Foot1Locked and Foot2Locked share _foot1Locked, so exactly one foot is locked and
        /// setting either one flips the other.
        /// </summary>
        public bool Foot1Locked
        {
            get { return _foot1Locked; }
            set { _foot1Locked = value; }
        }
        public bool Foot2Locked
        {
            get { return !_foot1Locked; }
            set { _foot1Locked = !value; }
        }
        /// <summary>
        /// A value of zero means unset, here for the shaft diameter and in HaveFeetValueDistance
        /// for the feet distance.
        /// </summary>
        public bool HaveGapDistance
        {
            get { return (_shaftDiameterM == 0) ? false : true; }
        }
        public bool HaveFeetValueDistance
        {
            get { return (_distanceF1F2 == 0) ? false : true; }
        }
        /// <summary>
        /// Each foot correction is an offsetAngle angle times DistanceF1F2, so 0.002 × 500 gives 1.
        /// Foot 1 uses Angle6 and Angle3, and foot 2 uses Angle12 and Angle9, for the vertical and
        /// horizontal directions.
        /// </summary>
        public double GetAdjustFoot1Vert
        {
            // offset V1, figure 10
            get { return offsetAngle.Angle6 * DistanceF1F2; }
        }
        public double GetAdjustFoot2Vert
        {
            // offset V2 , figure 10
            get { return offsetAngle.Angle12 * DistanceF1F2; }
        }
        public double GetAdjustFoot1Horiz
        {
            get { return offsetAngle.Angle3 * DistanceF1F2; }
        }
        public double GetAdjustFoot2Horiz
        {
            get { return offsetAngle.Angle9 * DistanceF1F2; }
        }
        private bool _foot1Locked;

        public ShaftAlignmentCardan()
        {
            Reset();
        }
        /// <summary>
        /// PsdFixtureOffset and DistanceSM are stored in offsetAngle, while DistanceF1F2 and
        /// ShaftDiameterM exist only here.
        /// </summary>
        public double PsdFixtureOffset
        {
            get { return offsetAngle.PsdFixtureOffset; }
            set { offsetAngle.PsdFixtureOffset = value; }
        }
        public double DistanceSM
        {
            get { return offsetAngle.DistanceSM; }
            set { offsetAngle.DistanceSM = value; }
        }

        public double DistanceF1F2
        {
            get { return _distanceF1F2; }
            set { _distanceF1F2 = value; }
        }
        public double ShaftDiameterM
        {
            get { return _shaftDiameterM; }
            set { _shaftDiameterM = value; }
        }
        /// <summary>
        /// offsetAngle.Reset runs after ResetDistances and ResetMeasurements. RadiusPSD is assigned
        /// last, so the cardan radius is in force once the reset is done.
        /// </summary>
        public void Reset()
        {
            ResetDistances();
            ResetMeasurements();
            _foot1Locked = true;
            offsetAngle.Reset();
            offsetAngle.RadiusPSD = _cardanPsdOffset;
        }
        /// <summary>
        /// Empties the record lists and offsetAngle's points together and drops both live caches,
        /// but keeps all distances.
        /// </summary>
        public void ResetMeasurements()
        {
            recordsS.Clear();
            recordsM.Clear();
            recordsTimeStamp.Clear();
            offsetAngle.ResetMeasurements();
            liveAngleHorizS = liveAngleVertS = liveValueHorizM =
                liveValueHorizS = liveValueVertM = liveValueVertS = 0;
            hasHorizontal = hasVertical = false;
        }
        /// <summary>
        /// Clears only the distances; recorded points stay.
        /// </summary>
        public void ResetDistances()
        {
            _distanceF1F2 = _shaftDiameterM = 0;
            offsetAngle.ResetDistances();
        }
        /// <summary>
        /// Readiness comes from offsetAngle alone. DistanceF1F2 and ShaftDiameterM are not part of
        /// it; see HaveGapDistance and HaveFeetValueDistance for those.
        /// </summary>
        public bool HaveRequiredDistances
        {
            get { return offsetAngle.HaveRequiredDistances; }
        }
        public bool HaveRequiredMeasurementPoints
        {
            get { return offsetAngle.HaveRequiredMeasurementPoints; }
        }
    }
}
