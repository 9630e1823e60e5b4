using System;

namespace Measurements.Straightness
{
    /// <summary>
    /// Straightness measurement point for multi point measurements consisting of 2 measurement positions
    /// </summary>
    public class StraightnessMeasurementPointTwo : StraightnessMeasurementPointBase, IStraightnessMeasurementPointMulti
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="distance"></param>
        public StraightnessMeasurementPointTwo(double distance)
        {
            _distance = distance;
            _timestamp = DateTime.Now.ToString();
        }

        private void ReCalculatePosition()
        {
            if (HasValues)
            {
                // The laser position is half the difference of the two readings. With Record6 X =
                // 0.2 and Record12 X = 0.6, _laserX = 0.2 and HorizontalRawValue = -0.2.
                _laserX = (-Record6.ValueX + Record12.ValueX) / 2d;
                _laserY = (-Record6.ValueY + Record12.ValueY) / 2d;
                HorizontalRawValue = -_laserX;
                VerticalRawValue = -_laserY;
            }
        }

        #region IStraightnessMeasurementPointMulti Members

        private StraightnessMeasurementRecord _liveRecord;

        private MultiPointLiveMode _liveMode;
        /// <summary>
        /// Mode for live compensation of the position if the laser ie. not currently located at the position which is currently being measured
        /// </summary>
        public MultiPointLiveMode LiveMode { get { return _liveMode; } }

        /// <summary>
        /// Set the live deviation at a known section on the multi point measurement
        /// </summary>
        /// <param name="liveRecord"></param>

        public void SetLiveAt6(StraightnessMeasurementRecord liveRecord)
        {
            // Without both readings there is no laser position to correct, so the live value is
            // ignored.
            if (HasValues)
            {
                // The live shift is taken against the 6 reading. With Record6 Y = 0.1, live Y =
                // 0.3 and _laserY = 0.2, yDiff = 0.2 and VerticalRawValue = 0.
                double xDiff = -(Record6.ValueX - liveRecord.ValueX);
                double yDiff = -(Record6.ValueY - liveRecord.ValueY);

                HorizontalRawValue = -(_laserX - xDiff);
                VerticalRawValue = -(_laserY - yDiff);

                _liveRecord = liveRecord;
                _liveMode = MultiPointLiveMode.LiveVertical;
            }
        }

        /// <summary>
        /// Updates the live position in live mode
        /// </summary>
        public void SetLiveAt12(StraightnessMeasurementRecord liveRecord)
        {
            if (HasValues)
            {
                double xDiff = Record12.ValueX - liveRecord.ValueX;
                double yDiff = Record12.ValueY - liveRecord.ValueY;

                // Same correction as at 6, but the sign is reversed because the 12 reading enters
                // the position with the opposite sign.
                HorizontalRawValue = -(_laserX - xDiff);
                VerticalRawValue = -(_laserY - yDiff);

                _liveRecord = liveRecord;
                _liveMode = MultiPointLiveMode.LiveVertical;
            }
        }

        /// <summary>
        /// This point type has only the 6 and 12 positions, so live correction at 3 or 9 and
        /// horizontal live records always throw.
        /// </summary>
        public void SetLiveAt3(StraightnessMeasurementRecord liveRecord)
        {
            throw new Exception("Live compensation in this direction not valid for this measurement point type.");
        }

        public void SetLiveAt9(StraightnessMeasurementRecord liveRecord)
        {
            throw new Exception("Live compensation in this direction not valid for this measurement point type.");
        }

        public StraightnessMeasurementRecord GetHorizontalLiveRecord()
        {
            throw new Exception("Horizontal live compensation not available for this measurement point type.");
        }

        public StraightnessMeasurementRecord GetVerticalLiveRecord()
        {
            return _liveRecord;
        }

        /// <summary>
        /// Checks if live mode is available
        /// </summary>
        public bool HasValues { get { return Record6 != null && Record12 != null; } }

        /// <summary>
        /// Exit live mode and re-calculate the position to the non-live position
        /// </summary>
        public void ClearLive()
        {
            // Recalculating restores the raw values from the stored records, undoing any live
            // correction.
            ReCalculatePosition();
            _liveMode = MultiPointLiveMode.NotLive;
        }

        /// <summary>
        /// Clears the last measurement
        /// </summary>
        public void ClearAll()
        {
            // Setting the records through the properties logs them as replaced first, then the
            // record list is wiped, so nothing of the last measurement remains.
            Record6 = null;
            Record12 = null;

            _measurementRecords.Clear();
            _laserX = 0;
            _laserY = 0;
            HorizontalRawValue = 0;
            VerticalRawValue = 0;
            ClearLive();
        }

        private double _laserX;
        private double _laserY;

        private StraightnessMeasurementRecord _record6, _record12;

        /// <summary>
        /// Records made at 6
        /// </summary>
        public StraightnessMeasurementRecord Record6
        {
            get { return _record6; }
            set
            {
                // The new record is logged before the field changes, so the replaced one is still
                // known; the position updates only once both 6 and 12 are present.
                AddMeasurementRecord(_record6, value);
                _record6 = value;
                ReCalculatePosition();
            }
        }

        /// <summary>
        /// Records made at 12
        /// </summary>
        public StraightnessMeasurementRecord Record12
        {
            get { return _record12; }
            set
            {
                AddMeasurementRecord(_record12, value);
                _record12 = value;
                ReCalculatePosition();
            }
        }

        #endregion

        /// <summary>
        /// Should always return false, since it cannot be an empty point
        /// </summary>
        public override bool IsEmptyPoint { get { return false; } }
    }
}
