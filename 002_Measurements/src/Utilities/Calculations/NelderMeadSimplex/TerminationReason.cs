/*
 * Lists why the simplex stopped: the evaluation limit was reached, it converged, or unspecified.
 */
namespace Measurements.Utilities.Calculations.NelderMeadSimplex
{
    public enum TerminationReason
    {
        MaxFunctionEvaluations,
        Converged,
        Unspecified
    }
}
