/*
 * Lists the roll parallelism tolerance kinds: None 0 or Custom 1.
 */
namespace Measurements.RollParallelity {
    public enum ParallelismToleranceType {
        None,
        Custom
    }
}
