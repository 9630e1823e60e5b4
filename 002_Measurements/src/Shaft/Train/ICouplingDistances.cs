/*
 * Declares an internal interface with three read-only distances: DistanceS, DistanceC and
 * DistanceM.
 */
namespace Measurements.Shaft.Train {
    interface ICouplingDistances {
        double DistanceS { get; }
        double DistanceC { get; }
        double DistanceM { get; }
    }
}
