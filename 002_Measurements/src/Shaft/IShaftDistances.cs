/*
 * Exposes the two read-only distances DistanceSM and DistanceSC.
 */
using Measurements.Straightness;
using Measurements.Utilities.Calculations.Interpolation;

namespace Measurements.Shaft {
    public interface IShaftDistances {
        double DistanceSM { get; }
        double DistanceSC { get; }
    }
}
