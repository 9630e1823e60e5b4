/*
 * Adds an angle, a position pair and two flags to the shared detector fields. Its Copy builds a
 * full duplicate by calling the base copy first and then setting its own fields.
 */
using YAXLibCE;

namespace Measurements.Common
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields), YAXSerializeAs("geo_detector_value")]
    public class GeoDetectorValue : DetectorValueBase, ICopyable<GeoDetectorValue>
    {
        public double angle180;

        /// <summary>
        /// Computed from the current detectorType on every read rather than stored, so it follows
        /// any change of type.
        /// </summary>
        public double PsdFixtureOffset {
            get { return Detectors.PsdFixtureOffset(base.detectorType); }
        }
        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("angle")]
        public double angle;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("y")]
        public double vertical;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("x")]
        public double horizontal;

        public bool isRotating;

        public bool isLine;

        /// <summary>
        /// A new field must be added here too, or it is lost in copies.
        /// </summary>
        public GeoDetectorValue Copy() {
            GeoDetectorValue myCopy = new GeoDetectorValue();
            base.Copy(myCopy);
            myCopy.angle = angle;
            myCopy.angle180 = angle180;
            myCopy.horizontal = horizontal;
            myCopy.isLine = isLine;
            myCopy.isRotating = isRotating;
            myCopy.vertical = vertical;
            return myCopy;
        }
    }
}
