/*
 * Lists the ways a flatness best fit places its reference, with None last.
 */
namespace Measurements.Flatness
{
    public enum BestFitMode
    {
        Negative,
        Positive,
        AverageCentered,
        ZeroCentered,
        LeastSquares,
        None
    }
}
