/*
 * Adds lens readings to the shared detector fields and saves them as lens_detector_value under
 * data/unit. These readings are three inclination angles, x and y positions and a line PSD value.
 * Copy rebuilds a full instance from the base copy plus every own field.
 */
using YAXLibCE;

namespace Measurements.Common
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields), YAXSerializeAs("lens_detector_value")]
    public class LensDetectorValue : DetectorValueBase, ICopyable<LensDetectorValue>
    {
        /// <summary>
        /// The three 180 angles are not serialized, so a load leaves them at 0; Copy carries them
        /// over value by value.
        /// </summary>
        public double angleXY180;

        public double angleZX180;

        public double angleZY180;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("angleXYincl")]
        public double angleXYincl;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("angleZXincl")]
        public double angleZXincl;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("angleZYincl")]
        public double angleZYincl;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("y")]
        public double vertical;

        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("x")]
        public double horizontal;

        /// <summary>
        /// Saved as linePSD_x, next to the x and y attributes written for horizontal and vertical.
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("linePSD_x")]
        public double linePSD_horizontal;

        /// <summary>
        /// Set only by code, but Copy still carries it over.
        /// </summary>
        public bool isRotating;

        /// <summary>
        /// Calls the base Copy first for the shared fields and then sets all ten own fields. Any
        /// new field must be added here, or copies will drop it.
        /// </summary>
        public LensDetectorValue Copy() {
            LensDetectorValue myCopy = new LensDetectorValue();
            base.Copy(myCopy);
            myCopy.horizontal = horizontal;
            myCopy.vertical = vertical;
            myCopy.linePSD_horizontal = linePSD_horizontal;
            myCopy.angleXYincl = angleXYincl;
            myCopy.angleZXincl = angleZXincl;
            myCopy.angleZYincl = angleZYincl;
            myCopy.angleXY180 = angleXY180;
            myCopy.angleZX180 = angleZX180;
            myCopy.angleZY180 = angleZY180;
            myCopy.isRotating = isRotating;
            return myCopy;
        }
    }
}
