/*
 * Stores flange measurements as an ordered list of point records and derives two results from the
 * raw ValueY readings at fixed list positions. Each record holds one point's readings, its flags,
 * and detector and box details kept as strings. The measurement class inherits the shared header
 * data from Measurement and adds two integer distances and an ID. Both calculations and
 * MeasuredPoints depend on the order of the records, so callers must fill the list in point order.
 */
using System;
using System.Collections.Generic;

using YAXLibCE;

namespace Measurements.FlangeParallelity
{
     public class FlangeMeasurementRecord
    {
        public int pointNumber;

        public double ValueY; //rockend waarde
        public double ValueX; //breedte waarde
        public double Angle;
        public double offset;

        public bool isRef;
        public bool isMeasured;
        /// <summary>
        /// ValueY with offset removed, for example ValueY 0.30 and offset 0.05 give 0.25; the
        /// calculate methods below read ValueY directly, so offset does not affect their results.
        /// </summary>
        public double getVerticalvalue()
        {
            return ValueY - offset;
        }

        public string circlename = "";

        public string DetectorBatteryLevel = "";
        public string DetectorTemperature = "";
        /// <summary>
        /// Set when the record is constructed, not when the value is measured, unless a caller
        /// overwrites it.
        /// </summary>
        public DateTime timeStamp = DateTime.Now;
        public string DetectorSerialNumber = "";
        public string BoxBatteryLevel = "";
        public string BoxTemperature = "";

        public FlangeMeasurementRecord()
        { }
    }


    public class FlangeParallellityMeasurement : Measurement
    {

        int _Distance_1_2;
        int _Distance_3_2;


        string _MeasurementID;


        List<Measurements.FlangeParallelity.FlangeMeasurementRecord> _measurementRecords = new List<Measurements.FlangeParallelity.FlangeMeasurementRecord>();


        public FlangeParallellityMeasurement() { }

        /// <summary>
        /// Returns a fresh instance; the base constructor gives it its own clone of the global unit
        /// converter.
        /// </summary>
        public static FlangeParallellityMeasurement NewMeasurement()
        {
            return new FlangeParallellityMeasurement();
        }
        

        /// <summary>
        /// Returns the live list, so callers add, remove and reorder records in place.
        /// </summary>
        public List<Measurements.FlangeParallelity.FlangeMeasurementRecord> Records { get { return _measurementRecords; } }
        
        public int Distance_1_2
        {
            get { return _Distance_1_2; }

            set { _Distance_1_2 = value; }
        }

        public string MeasurementID
        {
            get { return _MeasurementID; }
            set { _MeasurementID = value; }
        }

        public int Distance_3_2
        {
            get { return _Distance_3_2; }
            set { _Distance_3_2 = value; }
        }

        /// <summary>
        /// Needs at least four records, otherwise returns the sentinel -99. It combines records 0
        /// to 3 as (1 minus 0) plus (3 minus 2); for example Y values 1.0, 1.5, 2.0, 2.2 give 0.5 +
        /// 0.2 = 0.7.
        /// </summary>
        public double calculateresult1_2()
        {
            double result = -99;
            double[] items = new double[4];
            if (Records.Count > 3)
            {
                for (int i = 0; i < 4; i++)
                {
                    items[i] = Records[i].ValueY;
                }
                result = items[1] - items[0] + (items[3] - items[2]);
            }
            return result;
        }

        /// <summary>
        /// Same formula on records 4 to 7, so it needs at least eight records and returns -99
        /// otherwise.
        /// </summary>
        public double calculateresult5_6()
        {
            double result = -99;
            double[] items = new double[4];
            if (Records.Count > 7)
            {
                for (int i = 0; i < 4; i++)
                {
                    items[i] = Records[i+4].ValueY;
                }
                result = items[1] - items[0] + (items[3] - items[2]);
            }
            return result;
        }

        /// <summary>
        /// Counts records from the start up to the first one not measured; for example measured,
        /// measured, unmeasured, measured gives 2, and an empty list gives 0.
        /// </summary>
        public int MeasuredPoints
        {
            get
            {
                int i = 0;
                foreach (FlangeMeasurementRecord r in Records)
                {
                    if (!r.isMeasured)
                    {
                        return i;
                    }
                    i++;
                }
                return i;
            }
            
        }
    }

}
