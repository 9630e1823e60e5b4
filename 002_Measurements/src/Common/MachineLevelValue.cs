/*
 * Adds a level angle and three inclination angles, saved under data/unit as machine_level_value,
 * to the shared detector fields. It also adds three 180 angles that are kept only in memory. Copy
 * duplicates all of these together with the base fields.
 */
using YAXLibCE;

namespace Measurements.Common
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields), YAXSerializeAs("machine_level_value")]
    public class MachineLevelValue : DetectorValueBase, ICopyable<MachineLevelValue>
    {
        /// <summary>
        /// Like LensDetectorValue, this copy also carries the three 180 angles, though none of
        /// them is saved to XML.
        /// </summary>
        public MachineLevelValue Copy() {
            // The base Copy fills the shared fields before the seven own fields are set. A field
            // added to this class needs its own line here.
            MachineLevelValue myCopy = new MachineLevelValue();
            base.Copy(myCopy);
            myCopy.levelAngle = this.levelAngle;
            myCopy.angleXYincl = this.angleXYincl;
            myCopy.angleZXincl = this.angleZXincl;
            myCopy.angleZYincl = this.angleZYincl;
            myCopy.angleXY180 = this.angleXY180;
            myCopy.angleZY180 = this.angleZY180;
            myCopy.angleZX180 = this.angleZX180;
            return myCopy;
        }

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

        /// <summary>
        /// Saved as the levelAngle attribute alongside the three incl angles.
        /// </summary>
        [YAXSerializableField]
        [YAXAttributeFor("data/unit")]
        [YAXSerializeAs("levelAngle")]
        public double levelAngle;
    }
}
