/*
 * Holds a twist measurement taken on two axes, each with a first, middle and last detector
 * reading, and derives the twist from them. Temperatures and serial numbers are listed in a fixed
 * order: the first axis, then the second, each as first, middle, last. Result runs each axis's
 * three vertical values through a separate straightness calculation with the end points as
 * references, then doubles the difference between the two middle values.
 */
using System.Collections.Generic;
using YAXLibCE;
using Measurements;
using Measurements.Common;
using Measurements.Straightness;

namespace Measurements.Twist
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
    public class Twist : Measurement
    {
        public override List<double> Temperature {
            get {
                return new List<double> {
                   FirstAxis.first.temperature,
                   FirstAxis.middle.temperature,
                   FirstAxis.last.temperature,
                   SecondAxis.first.temperature,
                   SecondAxis.middle.temperature,
                   SecondAxis.last.temperature,
                };
            }
        }

        public override List<string> DetectorSerial {
            get {
                // Appending an empty string converts each serial number to text.
                return new List<string> {
                   FirstAxis.first.serialNumber+"",
                   FirstAxis.middle.serialNumber+"",
                   FirstAxis.last.serialNumber+"",
                   SecondAxis.first.serialNumber+"",
                   SecondAxis.middle.serialNumber+"",
                   SecondAxis.last.serialNumber+""
                };
            }
        }

        private bool _measuredWithHyperDetectors;
        public bool MeasuredWithHyperDetectors {
            get {
                return _measuredWithHyperDetectors;
            }
            set {
                _measuredWithHyperDetectors = value;
            }
        }

        /// <summary>
        /// The YAXSerializableField attribute includes this public field even though the type
        /// otherwise serializes public properties only; YAXErrorIfMissed makes deserialization fail
        /// if the element is absent.
        /// </summary>
        [YAXSerializeAs("first"), YAXErrorIfMissed(YAXExceptionTypes.Error), YAXSerializableField, YAXOrder(20)]
        public TwistAxis FirstAxis;
        
        [YAXSerializeAs("second"), YAXErrorIfMissed(YAXExceptionTypes.Error), YAXSerializableField, YAXOrder(30)]
        public TwistAxis SecondAxis;

        public Twist() : base() {
            // Identifies this measurement to the base class as a twist.
            this._appId = DCF_ApplicationID.AppId_Twist;
        }

        /// <summary>
        /// Recomputed on every read with new calculation objects, so nothing is cached. Each axis's
        /// first, middle and last vertical readings become three single points, and the middle
        /// point's VerticalValue is read after the two ends are marked as references.
        /// </summary>
        public double Result {
            get {
                StraightnessCalculations statHelper  = new StraightnessCalculations();
                statHelper.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(0, FirstAxis.first.vertical, 0));
                statHelper.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(1, FirstAxis.middle.vertical, 0));
                statHelper.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(2, FirstAxis.last.vertical, 0));
                statHelper.MeasurementPoints[0].IsReferencePoint = true;
                statHelper.MeasurementPoints[2].IsReferencePoint = true;
                double y_primary = statHelper.MeasurementPoints[1].VerticalValue;
                StraightnessCalculations statHelper2 = new StraightnessCalculations();
                statHelper2.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(0, SecondAxis.first.vertical, 0));
                statHelper2.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(1, SecondAxis.middle.vertical, 0));
                statHelper2.MeasurementPoints.Add(new StraightnessMeasurementPointSingle(2, SecondAxis.last.vertical, 0));
                statHelper2.MeasurementPoints[0].IsReferencePoint = true;
                statHelper2.MeasurementPoints[2].IsReferencePoint = true;
                double y_secondary = statHelper2.MeasurementPoints[1].VerticalValue;
                // Example: middle values of 0.01 on the first axis and 0.03 on the second give
                // (0.03 - 0.01) * 2 = 0.04.
                return (y_secondary - y_primary) * 2;
            }
        }
    }
}
