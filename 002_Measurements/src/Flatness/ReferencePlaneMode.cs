/*
 * Lists the ways the flatness reference plane is chosen, from none to arbitrary.
 */
namespace Measurements.Flatness
{
    public enum ReferencePlaneMode
    {
        NoReference,
        SingleReferencePoint,
        ThreeReferencePoints,
        BestFit,
        ArbitraryPlane
    }
}
