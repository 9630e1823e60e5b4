/*
 * Selects the coupling side with fixed numbers: Left 0, Right 1, Both 2.
 */
namespace Measurements.Shaft.Train {
    public enum CouplingMode {
        Left = 0,
        Right = 1,
        Both = 2
    }
}
