/*
 * Lists the four compensation kinds Svertical, Shorizontal, Mvertical and Mhorizontal, numbered 0
 * to 3.
 */
namespace Measurements.Shaft.Train
{
    public enum KindOFCompensation
    {
        Svertical,
        Shorizontal,
        Mvertical,
        Mhorizontal,
    }
}
