/*
 * Builds angle unit labels made of a numerator unit over a reference length, for metric or
 * imperial output. GetAngleUnitString assembles the label from the unit system, the angle type and
 * an optional base length. The shaft helpers choose the reference: a gap diameter, a custom base
 * length or the shaft default. They use the same choice for the formatted value and for its label,
 * so the two agree.
 */
using EasyLink.Program.Summary;

namespace EasyLink.Program
{
    public static class UnitStrings
    {
        /// <summary>
        /// The label always starts with a space so it can follow a number directly; the numerator
        /// unit is added only when showNominatorUnit is true.
        /// </summary>
        public static string GetAngleUnitString(Measurements.UnitConverter.UnitSystems unitSystem, Measurements.UnitType angleUnitType, bool showNominatorUnit = false, double baseLength = double.NaN)
        {
            string result = " ";

            if (unitSystem == Measurements.UnitConverter.UnitSystems.Imperial)
            {
                if (showNominatorUnit)
                {
                    result += strings.mils;
                }

                // Imperial labels carry a number only when a base length is given for the spindle,
                // squareness or custom types. Every other case gives a bare per-inch denominator.
                if (angleUnitType == Measurements.UnitType.AngleFractionShaftDefault || angleUnitType == Measurements.UnitType.AngleFraction1000)
                    result += "/" + strings.Inch;
                else if (angleUnitType == Measurements.UnitType.AngleFractionSpindleDefault || angleUnitType == Measurements.UnitType.AngleFractionSquarenessDefault)
                {
                    // baseLength is written with the current culture, so 2.5 shows as "2,5" under
                    // a culture with a comma separator.
                    if (!double.IsNaN(baseLength))
                        result += "/" + baseLength.ToString() + strings.Inch;
                    else
                        result += "/" + strings.Inch;
                }
                else if (angleUnitType == Measurements.UnitType.AngleCustomRefLength && !double.IsNaN(baseLength))
                    result += "/" + baseLength.ToString() + strings.Inch;
                else
                    result += "/" + strings.Inch;
            }
            else
            {
                if (showNominatorUnit)
                {
                    result += strings.mm;
                }

                // Metric defaults: shaft and unlisted types divide by 100 mm and Fraction1000 by
                // 1000 mm. Spindle or squareness use the base length, or else 1000 mm. Example:
                // custom type with base length 250 and numerator on gives a space, the mm string,
                // "/250" and the mm string.
                if (angleUnitType == Measurements.UnitType.AngleFractionShaftDefault)
                    result += "/100" + strings.mm;
                else if (angleUnitType == Measurements.UnitType.AngleFractionSpindleDefault || angleUnitType == Measurements.UnitType.AngleFractionSquarenessDefault)
                {
                    if (!double.IsNaN(baseLength))
                        result += "/" + baseLength.ToString() + strings.mm;
                    else
                        result += "/1000" + strings.mm;
                }
                else if (angleUnitType == Measurements.UnitType.AngleFraction1000)
                    result += "/1000" + strings.mm;
                else if (angleUnitType == Measurements.UnitType.AngleCustomRefLength && !double.IsNaN(baseLength))
                    result += "/" + baseLength.ToString() + strings.mm;
                else
                    result += "/100" + strings.mm;
            }

            return result;
        }
        public static string GetAngleWithUnitStringShaft(SummaryParser.ANGLEBASE angleBase, Measurements.UnitConverter unitConverter, double angleRadians, bool hasDiameter, double diameter, double angleBaseLength)
        {
            string result = "";

            // GAP uses the diameter as reference only when hasDiameter is set and the diameter is
            // positive. Otherwise a CUSTOM base that is not NaN is used, and anything else falls
            // back to the shaft default. The non-short-circuit & only joins the first two tests
            // and gives the same result as &&.
            if (angleBase == SummaryParser.ANGLEBASE.GAP & hasDiameter && diameter > 0)
                result = unitConverter.ToOutputString(Measurements.UnitType.AngleCustomRefLength, angleRadians, diameter);
            else if (angleBase == SummaryParser.ANGLEBASE.CUSTOM && !double.IsNaN(angleBaseLength))
                result = unitConverter.ToOutputString(Measurements.UnitType.AngleCustomRefLength, angleRadians, angleBaseLength);
            else
                result = unitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, angleRadians);

            result += GetAngleUnitStringShaft(angleBase, unitConverter, hasDiameter, diameter, angleBaseLength);

            return result;
        }

        public static string GetAngleUnitStringShaft(SummaryParser.ANGLEBASE angleBase, Measurements.UnitConverter unitConverter, bool hasDiameter, double diameter, double angleBaseLength)
        {
            string result = "";

            // The reference length is converted to output units as a large distance before it is
            // printed in the label.
            if (angleBase == SummaryParser.ANGLEBASE.GAP & hasDiameter && diameter > 0)
                result += GetAngleUnitString(unitConverter.UnitSystem, Measurements.UnitType.AngleCustomRefLength, true, unitConverter.ToOutput(Measurements.UnitType.LargeDistance, diameter));
            else if (angleBase == SummaryParser.ANGLEBASE.CUSTOM && !double.IsNaN(angleBaseLength))
                result += GetAngleUnitString(unitConverter.UnitSystem, Measurements.UnitType.AngleCustomRefLength, true, unitConverter.ToOutput(Measurements.UnitType.LargeDistance, angleBaseLength));
            else
                result += GetAngleUnitString(unitConverter.UnitSystem, Measurements.UnitType.AngleFractionShaftDefault, true);

            return result;
        }
        /// <summary>
        /// Treats the given length as a custom base; a NaN length falls back to the shaft default
        /// label.
        /// </summary>
        public static string GetAngleUnitStringShaft(Measurements.UnitConverter unitConverter, double angleBaseLength)
        {
            return GetAngleUnitStringShaft(SummaryParser.ANGLEBASE.CUSTOM, unitConverter, false, 0, angleBaseLength);
        }

    }
}
