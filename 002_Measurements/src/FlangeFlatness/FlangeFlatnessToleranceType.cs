/*
 * Lists the flange flatness tolerance kinds: None 0 or Custom 1.
 */
namespace Measurements.FlangeFlatness {
    public enum FlangeFlatnessToleranceType {
        None = 0,
        Custom = 1
    }
}
