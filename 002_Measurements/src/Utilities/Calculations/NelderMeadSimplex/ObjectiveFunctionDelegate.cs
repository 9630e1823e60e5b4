/*
 * Defines the objective for the Nelder-Mead simplex, which maps a parameter array to one double.
 */
namespace Measurements.Utilities.Calculations.NelderMeadSimplex {
    public delegate double ObjectiveFunctionDelegate(double[] constants);
}
