/*
 * Holds three GeoDetectorValue readings for one axis. YAXLib serializes them as the elements
 * first, middle and last, in that order, and deserializing raises an error if any of the three is
 * absent.
 */
using Measurements.Common;
using YAXLibCE;

namespace Measurements.Twist
{
    [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AllFields)]
    public class TwistAxis
    {
        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXSerializeAs("first")]
        [YAXOrder(1)]
        public GeoDetectorValue first;

        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXSerializeAs("middle")]
        [YAXOrder(2)]
        public GeoDetectorValue middle;

        [YAXSerializableField]
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        [YAXSerializeAs("last")]
        [YAXOrder(3)]
        public GeoDetectorValue last;
    }
}
