/*
 * Models a spindle direction measurement: two spindle points, each made of two detector readings,
 * whose centres lie a known distance apart and give horizontal and vertical angles. Spindle holds
 * the distance, the angles and descriptive detector strings. SpindleFull adds the points, the
 * S-unit points, a tolerance and a mirror flag, and uses YAXLib attributes to choose which members
 * go to XML, under which names and in which order. Setting the distance or any point property runs
 * Recalc. Recalc leaves the angles unchanged until both main points and all four detector values
 * exist, sets them to NaN for a zero distance, and otherwise divides the change of centre by the
 * distance.
 */
using System;
using System.Collections.Generic;
using YAXLibCE;
using Measurements.Common;



namespace Measurements.Spindle
{
    /// <summary>
    /// None of the members declared in this class carry a serializable-field attribute, so under
    /// AttributedFieldsOnly YAXLib writes none of them.
    /// </summary>
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class Spindle : Measurement
    {
        private double _Distance;
        private double _HorizontalAngle;
        private double _VerticalAngle;
        private bool _measuredWithHyperDetectors;
        public string line = "";
        public string DetectorType = "";
        public string MeasurementID = "";
        public string DetectorVersion = "";
        public string DetectorSerialNumber = "";
        public string DetectorBatteryLevel = "";
        public string DetectorTemperature = "";
        public string BoxBatteryLevel = "";
        public string BoxTemperature = "";
        /// <summary>
        /// Distance and both angles start at 0.
        /// </summary>
        public Spindle()
        {
            _Distance = 0;
            _HorizontalAngle = 0;
            _VerticalAngle = 0;
        }
        public virtual double Distance
        {
            get { return _Distance; }
            set { _Distance = value; }
        }
        public virtual double HorizontalAngle
        {
            get { return _HorizontalAngle; }
            set { _HorizontalAngle = value; }
        }
        public virtual double VerticalAngle
        {
            get { return _VerticalAngle; }
            set { _VerticalAngle = value; }
        }
        public bool MeasuredWithHyperDetectors
        {
            set
            {
                _measuredWithHyperDetectors = value;
            }
            get
            {
                return _measuredWithHyperDetectors;
            }
        }
        /// <summary>
        /// Hides the base Reset and leaves every value as it is.
        /// </summary>
        public new void Reset()
        {
        }
    }

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    public class SpindlePoint
    {
        [YAXSerializableField()]
        [YAXSerializeAs("value_a")]
        [YAXElementFor("detector_values")]
        public GeoDetectorValue a;

        [YAXSerializableField()]
        [YAXSerializeAs("value_b")]
        [YAXElementFor("detector_values")]
        public GeoDetectorValue b;

        /// <summary>
        /// Magnitude of detector a's reading only, for example horizontal 3 and vertical 4 give 5.
        /// Detector b is not used.
        /// </summary>
        public double R
        {
            get
            { return Math.Sqrt(Math.Pow(a.vertical, 2) + Math.Pow(a.horizontal, 2)); }
        }

        /// <summary>
        /// Midpoint of the two readings: a at (2, 0) and b at (4, 2) give (3, 1). Both a and b must
        /// be non-null.
        /// </summary>
        public PointF Centre
        {
            get
            {
                return new PointF()
                {
                    x = (a.horizontal + b.horizontal) / 2,
                    y = (a.vertical + b.vertical) / 2
                };
            }
        }

        public struct PointF
        {
            public double x, y;
        }
    }

    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [YAXSerializeAs("measurements")]
    public class SpindleFull : Spindle
    {
        public SpindleFull()
        {
            // Tags the instance with the spindle-direction application id in the inherited _appId
            // field.
            _appId = DCF_ApplicationID.AppId_SpindleDirection;
        }

        [YAXSerializableField()]
        [YAXSerializeAs("file_format_version")]
        [YAXElementFor("header")]
        public override string FileFormatVersion
        {
            get
            {
                // Appends ".2.0" to whatever version string the base returns.
                return base.FileFormatVersion + ".2.0";
            }
        }


        [YAXSerializableField()]
        [YAXSerializeAs("distance")]
        [YAXOrder(10)]
        public override double Distance
        {
            get { return base.Distance; }
            // The override exists so that setting the distance, including during deserialization,
            // recalculates the angles.
            set
            {
                base.Distance = value;
                Recalc();
            }
        }

        [YAXSerializableField()]
        [YAXSerializeAs("first")]
        [YAXElementFor("spindle_points")]
        [YAXOrder(20)]
        private SpindlePoint first;

        [YAXSerializableField()]
        [YAXSerializeAs("second")]
        [YAXElementFor("spindle_points")]
        [YAXOrder(30)]
        private SpindlePoint second;

        [YAXSerializableField()]
        [YAXSerializeAs("tolerance")]
        [YAXOrder(40)]
        public GeoTolerance Tolerances;
        /// <summary>
        /// Not serialized. It starts as a Custom tolerance built from 300 and 0.015.
        /// </summary>
        public GeoTolerance SavedCustomTolerance = new GeoTolerance(ToleranceType.Custom, 300, 15.0/1000);

        /// <summary>
        /// Marked with an Error level for a missing element, so YAXLib treats XML without
        /// isMirrored as an error when deserializing. The same applies to both S-unit points.
        /// </summary>
        [YAXSerializableField()]
        [YAXSerializeAs("isMirrored")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXOrder(50)]
        private bool _isMirrored;
        public bool IsMirrored
        {
            get
            {
                return _isMirrored;
            }
            set
            {
                _isMirrored = value;
            }
        }

        /// <summary>
        /// Setting the S-unit points also calls Recalc, but Recalc uses only the first and second
        /// points.
        /// </summary>
        [YAXSerializableField()]
        [YAXSerializeAs("first_S")]
        [YAXElementFor("S_unit_points")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXOrder(60)]
        private SpindlePoint first_S;

        [YAXSerializableField()]
        [YAXSerializeAs("second_S")]
        [YAXElementFor("S_unit_points")]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXOrder(70)]
        private SpindlePoint second_S;

        public SpindlePoint FirstPoint
        {
            get { return first; }
            set
            {
                first = value;
                Recalc();
            }
        }

        public SpindlePoint SecondPoint
        {
            get { return second; }
            set
            {
                second = value;
                Recalc();
            }
        }

        public SpindlePoint FirstPoint_S
        {
            get { return first_S; }
            set
            {
                first_S = value;
                Recalc();
            }
        }

        public SpindlePoint SecondPoint_S
        {
            get { return second_S; }
            set
            {
                second_S = value;
                Recalc();
            }
        }

        /// <summary>
        /// Returns at most one serial, preferring the first point's a, then its b. The second point
        /// is consulted only when the first point is null, so a first point with both values null
        /// gives an empty list.
        /// </summary>
        public override List<string> DetectorSerial
        {
            get
            {
                List<string> res = new List<string>(1);
                if (FirstPoint != null)
                {
                    if (FirstPoint.a != null)
                    {
                        res.Add(FirstPoint.a.serialNumber.ToString());
                    }
                    else if (FirstPoint.b != null)
                    {
                        res.Add(FirstPoint.b.serialNumber.ToString());
                    }
                }
                else if (SecondPoint != null)
                {
                    if (SecondPoint.a != null)
                    {
                        res.Add(SecondPoint.a.serialNumber.ToString());
                    }
                    else if (SecondPoint.b != null)
                    {
                        res.Add(SecondPoint.b.serialNumber.ToString());
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Collects the four detector temperatures and sorts them ascending, so position no longer
        /// tells which detector a value came from. Both points and all four values must be
        /// non-null.
        /// </summary>
        public override List<double> Temperature
        {
            get
            {
                List<double> res = new List<double>() { FirstPoint.a.temperature, FirstPoint.b.temperature,
                                                        SecondPoint.a.temperature, SecondPoint.b.temperature};
                res.Sort();
                return res;
            }
        }

        public void Recalc()
        {
            //sanity check
            if (second == null)
            {
                return;
            }
            if (second.a == null || second.b == null)
            {
                return;
            }
            if (first == null)
            {
                return;
            }
            if (first.a == null || first.b == null)
            {
                return;
            }
            // A distance of exactly zero sets both angles to NaN instead of dividing. The earlier
            // early returns leave the previous angles in place.
            if (Distance == 0)
            {
                HorizontalAngle = VerticalAngle = double.NaN;
                return;
            }

            SpindlePoint.PointF f = first.Centre;
            SpindlePoint.PointF s = second.Centre;

            // Each angle is a ratio, not degrees: centres (1, 0) and (3, 1) over distance 200 give
            // 0.01 horizontal and 0.005 vertical.
            HorizontalAngle = (s.x - f.x) / Distance;
            VerticalAngle = (s.y - f.y) / Distance;
        }
    }

}
