/*
 * Lists the point orders for flange flatness: circular or zigzag, each starting inner or outer.
 */
namespace Measurements.FlangeFlatness {
    public enum MeasurementOrder {
        CircularInnerFirst,
        CircularOuterFirst,
        ZigZagInnerFirst,
        ZigZagOuterFirst
    }
}
