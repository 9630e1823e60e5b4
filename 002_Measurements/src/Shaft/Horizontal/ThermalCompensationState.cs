/*
 * Lists the thermal compensation choices: offset and angle, feet, or none.
 */
namespace Measurements.Shaft.Horizontal
{
    public enum ThermalCompensationState
    {
        OffsetAngle,
        Feet,
        None,
    }
}
