/*
 * Supplies a read-only table size for straightness calculations.
 */
namespace Measurements.Straightness
{
    public interface ITableSizeProvider
    {
        double TableSize { get; }
    }
}
