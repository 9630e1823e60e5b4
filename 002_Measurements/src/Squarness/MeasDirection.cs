/*
 * Lists the measurement directions. YAXLib saves them as the lowercase names given in YAXEnum, and
 * None is 0.
 */
using YAXLibCE;

namespace Measurements.Squarness {
    public enum MeasDirection {
        [YAXEnum("none")]
        None = 0,
        [YAXEnum("inwards")]
        Inwards = 1,
        [YAXEnum("outwards")]
        Outwards = 2,
    }
}
