/*
 * Stores a tolerance kind together with a stone length and a tolerance value, saved as the type,
 * stone_length and value elements.
 */
using YAXLibCE;

namespace Measurements.Common
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    public class GeoTolerance
    {
        [YAXSerializableField]
        [YAXSerializeAs("type")]
        public ToleranceType ToleranceType;

        [YAXSerializableField]
        [YAXSerializeAs("stone_length")]
        public double StoneLength;

        [YAXSerializableField]
        [YAXSerializeAs("value")]
        public double ToleranceValue;

        /// <summary>
        /// Chains to the one-argument constructor, so a default instance has type None and both
        /// numbers 0.
        /// </summary>
        public GeoTolerance() : this(ToleranceType.None) {
        }

        public GeoTolerance(ToleranceType type) {
            this.ToleranceType = type;
            this.ToleranceValue = this.StoneLength = 0.0;
        }

        /// <summary>
        /// Takes length before value, and Copy passes them in that same order.
        /// </summary>
        public GeoTolerance(ToleranceType type, double length, double value) {
            this.ToleranceType = type;
            this.ToleranceValue = value;
            this.StoneLength = length;
        }

        public GeoTolerance Copy() {
            return new GeoTolerance(this.ToleranceType, this.StoneLength, this.ToleranceValue);
        }
    }
}
