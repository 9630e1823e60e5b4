/*
 * Exposes a flatness point set: all points, the measured points and their values, for
 * reference-plane point classes.
 */
using System.Collections.Generic;

namespace Measurements.Flatness
{
    public interface IFlatnessPoints<T> where T : class, IReferencePlanePoint
    {
        IList<T> Points { get; }
        IList<T> MeasuredPoints { get; }
        IList<double> MeasuredValues { get; }
    }
}
