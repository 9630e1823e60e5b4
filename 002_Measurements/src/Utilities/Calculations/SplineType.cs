/*
 * Lists the spline kinds: natural cubic, parabolic runout and cubic runout.
 */
using Measurements.Common;

namespace Measurements.Utilities.Calculations 
{
    public enum SplineType {
        NaturalCubic,
        ParabolicRunout,
        CubicRunout
    }
}
