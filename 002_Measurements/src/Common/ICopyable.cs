/*
 * Declares a Copy method that returns a new instance of T.
 */
namespace Measurements.Common {
    public interface ICopyable<T> {
        T Copy();
    }
}
