/*
 * Computes a point's raw values from four records. Vertical is half of Record6 minus Record12, and
 * horizontal is half of Record9 minus Record3. Each record setter swaps the record into the shared
 * list and recomputes both axes; an axis whose pair is incomplete is held at zero. SetLiveAt calls
 * then shift one axis by how far a live reading differs from the stored record it replaces, and
 * LiveMode reports which axes hold a live record. ClearLive drops the live records and restores
 * the record-based values.
 */
using Measurements.Straightness;
using Measurements.Utilities.Calculations;
using System;

namespace Measurements.Straightness
{
    public class StraightnessMeasurementPointFour : StraightnessMeasurementPointBase, IStraightnessMeasurementPointMulti
    {
        public StraightnessMeasurementPointFour(double distance)
        {
            _distance = distance;
            _timestamp = DateTime.Now.ToString();
        }


        /// <summary>
        /// Replaces any value applied by a SetLiveAt call, but leaves the live record fields
        /// untouched.
        /// </summary>
        private void ReCalculatePosition()
        {
            ReCalculateHorizontalPosition();
            ReCalculateVerticalPosition();
        }

        private void ReCalculateVerticalPosition()
        {
            if (HasVerticalValues)
            {
                // Example: Record6.ValueY 0.30 and Record12.ValueY 0.10 give 0.10.
                VerticalRawValue = (Record6.ValueY - Record12.ValueY) / 2;
            }
            else
            {
                VerticalRawValue = 0;
            }
        }

        private void ReCalculateHorizontalPosition()
        {
            if (HasHorizontalValues)
            {
                // Example: Record9.ValueY 0.25 and Record3.ValueY 0.05 give 0.10.
                HorizontalRawValue = (Record9.ValueY - Record3.ValueY) / 2;
            }
            else
            {
                HorizontalRawValue = 0;
            }
        }

        private StraightnessMeasurementRecord _liveRecordHorizontal;
        private StraightnessMeasurementRecord _liveRecordVertical;

        public MultiPointLiveMode LiveMode
        {
            get
            {
                // Depends only on which live record fields are set, not on the raw values.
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

        public void SetLiveAt6(StraightnessMeasurementRecord liveRecord)
        {
            // Starts again from the record-based value, then subtracts how far Record6 exceeds the
            // live reading. Example: vertical 0.10, Record6 0.30 and live 0.26 give 0.06. Does
            // nothing without both vertical records, and raises RawValuesChanged twice.
            if (HasVerticalValues)
            {
                ReCalculateVerticalPosition();
                double deltaRawValue = Record6.ValueY - liveRecord.ValueY;
                VerticalRawValue -= deltaRawValue;
                _liveRecordVertical = liveRecord;
            }
        }

        public void SetLiveAt12(StraightnessMeasurementRecord liveRecord)
        {
            if (HasVerticalValues)
            {
                ReCalculateVerticalPosition();
                // Sign is reversed from SetLiveAt6 because Record12 enters the vertical value with
                // a minus sign. Record12 0.10 with live 0.14 also lowers vertical 0.10 to 0.06.
                double deltaRawValue = 0 - (Record12.ValueY - liveRecord.ValueY);
                VerticalRawValue -= deltaRawValue;
                _liveRecordVertical = liveRecord;
            }
        }

        public void SetLiveAt3(StraightnessMeasurementRecord liveRecord)
        {
            if (HasHorizontalValues)
            {
                ReCalculateHorizontalPosition();
                // Record3 enters the horizontal value negatively, so a live reading above Record3
                // lowers the horizontal value.
                double deltaRawValue = 0 - (Record3.ValueY - liveRecord.ValueY);
                HorizontalRawValue -= deltaRawValue;
                _liveRecordHorizontal = liveRecord;
            }
        }

        public void SetLiveAt9(StraightnessMeasurementRecord liveRecord)
        {
            if (HasHorizontalValues)
            {
                ReCalculateHorizontalPosition();
                double deltaRawValue = Record9.ValueY - liveRecord.ValueY;
                HorizontalRawValue -= deltaRawValue;
                _liveRecordHorizontal = liveRecord;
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

        public bool HasValues
        {
            // True only with all four records present.
            get { return (HasVerticalValues && HasHorizontalValues); }
        }

        public bool HasVerticalValues
        {
            get { return Record6 != null && Record12 != null; }
        }
        public bool HasHorizontalValues
        {
            get { return Record3 != null && Record9 != null; }
        }

        public void ClearLive()
        {
            _liveRecordHorizontal = null;
            _liveRecordVertical = null;
            // Recomputing restores the record-based raw values that the live calls had shifted.
            ReCalculatePosition();
        }

        public void ClearAll()
        {
            // Each setter removes its record from the list and recomputes. The list is then
            // cleared, the raw values are zeroed, and ClearLive recomputes once more.
            Record3 = null;
            Record6 = null;
            Record9 = null;
            Record12 = null;

            _measurementRecords.Clear();

            HorizontalRawValue = 0;
            VerticalRawValue = 0;

            ClearLive();
        }

        private StraightnessMeasurementRecord _record6;
        private StraightnessMeasurementRecord _record12;
        private StraightnessMeasurementRecord _record9;
        private StraightnessMeasurementRecord _record3;

        public StraightnessMeasurementRecord Record6
        {
            get { return _record6; }
            set
            {
                // Swaps the old record for the new one in the list before storing it, then
                // recomputes both axes. Assigning null removes the record and zeroes that record's
                // axis.
                AddMeasurementRecord(_record6, value);
                _record6 = value;

                ReCalculatePosition();
            }
        }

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

        public StraightnessMeasurementRecord Record9
        {
            get { return _record9; }
            set
            {
                AddMeasurementRecord(_record9, value);
                _record9 = value;

                ReCalculatePosition();
            }
        }

        public StraightnessMeasurementRecord Record3
        {
            get { return _record3; }
            set
            {
                AddMeasurementRecord(_record3, value);
                _record3 = value;

                ReCalculatePosition();
            }
        }

        public override bool IsEmptyPoint
        {
            get { return false; }
        }
    }
}
