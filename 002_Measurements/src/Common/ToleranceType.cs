/*
 * Lists the tolerance kinds: None as 0, Custom, then the named ISO 10791 variants.
 */
namespace Measurements.Common {
    public enum ToleranceType {
        None = 0,
        Custom,
        ISO_10791_1_G12,
        ISO_10791_2_G12,
        ISO_10791_1_G7,
        ISO_10791_2_G7,
        ISO_10791_1_G15,
        ISO_10791_2_G15
    }
}
