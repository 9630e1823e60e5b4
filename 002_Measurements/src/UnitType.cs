/*
 * Lists the unit categories with fixed int values backing each member. None is 0, members 1 to 6
 * are angle systems, and 7 to 13 are distance, vibration, bearing and temperature kinds.
 */
namespace Measurements 
{
    public enum UnitType : int {
        None = 0,
        //Custom unit systems
        AngleFractionRollDefault = 1,
        AngleFraction1000 = 2,
        AngleFractionShaftDefault = 3,
        AngleFractionSpindleDefault = 4,
        AngleFractionSquarenessDefault = 5,
        AngleCustomRefLength = 6,
        //Type of units
        AngleDegreesInclinometer = 7,
        AngleDegreesBTA = 8,
        SmallDistance = 9,
        LargeDistance = 10,
        VibrationLevel = 11,
        BearingCondition = 12,
        Temperature = 13
    }
}
