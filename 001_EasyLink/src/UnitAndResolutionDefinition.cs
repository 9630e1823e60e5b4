/*
 * Converts lengths, angles and gaps kept internally in millimetres into the configured display
 * unit (mm, thou or mils), rounds them to a resolution and formats them as strings, and converts
 * user input back to millimetres. Each instance holds a resolution, a backup resolution, a
 * high-resolution flag and a unit. These are set by the constructor or overwritten by
 * ParseUnitAndResolution, and every conversion reads that shared state. Methods taking a hyperMode
 * flag pick their rounding step through GetActualResolution and their decimal count through
 * GetActualNumberOfDecimals. The overloads without the flag always use the primary resolution and
 * ResolutionDecimals. The conversion helpers and RoundToResolution feed most of the string
 * formatters, so a change to rounding shows up in many displayed values.
 */
using System;

namespace EasyLink
{
    public class UnitAndResolutionDefinition
    {
        /// <summary>
        /// Millimetres per inch, per foot and per thou. Each sits slightly below the exact decimal
        /// value (25.4, 304.8, 0.0254), so results can differ from exact conversions around the
        /// eighth significant digit. Mils and thou share one factor, so the two units convert
        /// identically.
        /// </summary>
        public const double INCH_CONVERSION_FACTOR = 25.399999618530273;
        public const double FEET_CONVERSION_FACTOR = 304.7999954223633;
        public const double MILS_CONVERSION_FACTOR = 0.02539999969303608;
        public const double THOU_CONVERSION_FACTOR = 0.02539999969303608;
        /// <summary>
        /// Radians per degree, close to pi/180.
        /// </summary>
        public const double RADIAN_CONVERSION_FACTOR = 0.01745329238474369;
        private const double GRADE_CONVERSION_FACTOR = 1;
        /// <summary>
        /// Primary resolution: the step that RoundToResolution snaps to and the source of
        /// ResolutionDecimals.
        /// </summary>
        private double _resolution;
        /// <summary>
        /// Replaces _resolution only when _isHighResolution is set and hyperMode is off.
        /// ParseUnitAndResolution makes it equal to _resolution when the load string has no third
        /// and fourth token.
        /// </summary>
        private double _backupResolution;
        private Boolean _isHighResolution;
        /// <summary>
        /// Drives both the unit system (only mm counts as metric) and which factor the conversion
        /// switches apply. Integer values outside the enum fall to the default branches, which
        /// leave numbers unchanged.
        /// </summary>
        private DCF_UnitType _unit;

        private bool IsUsingImperial
        {
            get { return UnitSystem == DCF_UnitSystem.IMPERIAL; }
        }

        /// <summary>
        /// Fixed per unit system and independent of _resolution: 0.1 for thou or mils, 1 for mm.
        /// </summary>
        public double DistanceResolution
        {
            get
            {
                switch (UnitSystem)
                {
                    case DCF_UnitSystem.IMPERIAL:
                        return 0.1;

                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Number of decimals to show when presenting a <see cref="double"/> value as string,
        /// such that no rounding is done when the value is a multiple of the resolution.
        /// </summary>
        public int ResolutionDecimals
        {
            // Example: a resolution of 0.005 fails the first three tests and passes _resolution <
            // 0.01, giving 3 decimals. A resolution of 0.01 gives 2 and 1 gives 0. Anything below
            // 0.0001 still gets only 5 decimals.
            get
            {
                if (_resolution < 0.0001)
                    return 5;
                if (_resolution < 0.001)
                    return 4;
                if (_resolution < 0.01)
                    return 3;
                if (_resolution < 0.1)
                    return 2;
                if (_resolution < 1)
                    return 1;
                return 0;
            }
        }

        public DCF_UnitSystem UnitSystem
        {
            // Only mm maps to METRIC; thou, mils and any other stored enum value map to IMPERIAL.
            get
            {
                if (_unit == DCF_UnitType.mm)
                    return DCF_UnitSystem.METRIC;
                return DCF_UnitSystem.IMPERIAL;
            }
        }

        public double Resolution
        {
            get { return _resolution; }
        }

        public DCF_UnitType Unit
        {
            get { return _unit; }
        }

        /// <summary>
        /// No checks are made on the arguments. A zero resolution makes every RoundToResolution
        /// call that uses it return NaN.
        /// </summary>
        public UnitAndResolutionDefinition(double resolution, double backupResolution, Boolean isHighRes, DCF_UnitType unit)
        {
            _resolution = resolution;
            _backupResolution = backupResolution;
            _isHighResolution = isHighRes;
            _unit = unit;
        }

        /// <summary>
        /// Returns the backup resolution in just one case: high resolution on and hyperMode off.
        /// The other three combinations return the primary resolution.
        /// </summary>
        public double GetActualResolution(Boolean hyperMode)
        {
            if (!_isHighResolution)
            {
                return _resolution; 
            }

            if(_isHighResolution && hyperMode)
                return _resolution;
            else
                return _backupResolution;
        }

        /// <summary>
        /// The count always comes from the primary resolution, even when GetActualResolution hands
        /// back the backup one. Without hyperMode it is capped at 3, so a 0.0005 resolution (4
        /// decimals) prints with 3.
        /// </summary>
        public int GetActualNumberOfDecimals(Boolean hyperMode)
        {
            if (hyperMode)
                return ResolutionDecimals;
            else
                return Math.Min(ResolutionDecimals, 3);
        }

        /// <summary>
        /// Metric angles show 2 decimals and imperial 4, matching the steps in AngleResolution.
        /// </summary>
        public int ActualNumberOfAngleDecimals
        {
            get
            {
                return UnitSystem == DCF_UnitSystem.METRIC ? 2 : 4;
            }
        }        
        
        /// <summary>
        /// Unlike ActualNumberOfAngleDecimals, the metric count here follows the primary
        /// resolution.
        /// </summary>
        public int ActualNumberOfAngleDecimalsValues
        {
            get
            {
                return UnitSystem == DCF_UnitSystem.METRIC ? ResolutionDecimals : 4;
            }
        }

        /// <summary>
        /// Rounds with the primary resolution, then prints exactly ResolutionDecimals decimals.
        /// Example: 0.254 mm in thou at resolution 0.1 gives 10.0.
        /// </summary>
        public String ConvertFromMMToString(double mmValue)
        {
            var roundedMMValue = ConvertAndRoundFromMM(mmValue);
            return roundedMMValue.ToString("F" + ResolutionDecimals);
        }

        /// <summary>
        /// Rounds with GetActualResolution and prints at most 3 decimals unless hyperMode is on.
        /// </summary>
        public String ConvertFromMMToString(double mmValue, bool hyperMode)
        {
            var roundedMMValue = ConvertAndRoundFromMM(mmValue, hyperMode);
            return roundedMMValue.ToString("F" + GetActualNumberOfDecimals(hyperMode));
        }

        /// <summary>
        /// Fits the number into maxTotalDigits by dropping decimals one at a time; the decimal
        /// point and a leading minus sign do not count toward the limit. Example: 1234.567 at 3
        /// decimals with a limit of 5 counts 7 digits, then 1234.57 (6), then 1234.6 (5), which is
        /// returned. If even zero decimals exceed the limit, overflowText is returned. When convert
        /// is false the value is neither converted nor rounded.
        /// </summary>
        public String ConvertFromMMToStringDynamicDecimals(double mmValue, int maxTotalDigits, string overflowText, bool convert)
        {
            var decimalDigits = ResolutionDecimals;
            var value = convert ? ConvertAndRoundFromMM(mmValue) : mmValue;
            var characterCount = value.ToString("F" + decimalDigits).Length;
            // The sign comes from mmValue, which has the same sign as the converted value because
            // conversion divides by a positive factor.
            var isFirstCharacterSign = mmValue < 0 ? 1 : 0;

            // With no decimals there is nothing to drop, so the result is either the full number
            // or overflowText. With decimals, the subtracted 1 is the decimal point.
            if ((decimalDigits == 0) && ((characterCount - isFirstCharacterSign) > maxTotalDigits))
                return overflowText;
            else if ((decimalDigits > 0) && ((characterCount - 1 - isFirstCharacterSign) <= maxTotalDigits))
                return value.ToString("F" + ResolutionDecimals);

            // Runs at most ResolutionDecimals times, so the last pass can reach zero decimals.
            // Each pass re-measures the string because rounding to fewer decimals can carry into
            // the integer part (9.96 at one decimal is 10.0).
            for (int i = 0; i < ResolutionDecimals; i++)
            {
                if ((characterCount - 1 - isFirstCharacterSign) <= maxTotalDigits)
                {
                    //Allow one more character for the decimal point
                    break;
                }

                decimalDigits--;
                characterCount = value.ToString("F" + decimalDigits).Length;
            }

            // This final check also leaves the sign out of the count, like the checks above.
            if ((decimalDigits == 0) && ((characterCount - isFirstCharacterSign) > maxTotalDigits))
                return overflowText;

            return value.ToString("F" + decimalDigits);
        }

        /// <summary>
        /// Converts the input value and converts it from mm to DCF_UnitType
        /// </summary>
        /// <param name="mmValue">value in mm</param>
        /// <param name="maxTotalDigits">Max number of digits to print</param>
        /// <param name="overflowText">Text to use instead of the number if the number does not fit in maxTotalDigits</param>
        /// <param name="convert">true if value should be converted from mm to the unit type, false if it should be left as it is</param>
        /// <param name="hyperMode">Use HyperMode or not</param>
        /// <returns></returns>
        public String ConvertFromMMToStringDynamicDecimals(double mmValue, int maxTotalDigits, string overflowText, bool convert, bool hyperMode)
        {
            // Same fitting steps as the overload above. The starting decimals come from
            // GetActualNumberOfDecimals and the rounding from GetActualResolution.
            var decimalDigits = GetActualNumberOfDecimals(hyperMode);
            var value = convert ? ConvertAndRoundFromMM(mmValue, hyperMode) : mmValue;
            var characterCount = value.ToString("F" + decimalDigits).Length;
            var isFirstCharacterSign = mmValue < 0 ? 1 : 0;

            if ((decimalDigits == 0) && ((characterCount - isFirstCharacterSign) > maxTotalDigits))
                return overflowText;
            else if ((decimalDigits > 0) && ((characterCount - 1 - isFirstCharacterSign) <= maxTotalDigits))
                return value.ToString("F" + GetActualNumberOfDecimals(hyperMode));


            for (int i = 0; i < GetActualNumberOfDecimals(hyperMode); i++)
            {
                if ((characterCount - 1 - isFirstCharacterSign) <= maxTotalDigits)
                {
                    //Allow one more character for the decimal point
                    break;
                }

                decimalDigits--;
                characterCount = value.ToString("F" + decimalDigits).Length;
            }

            if ((decimalDigits == 0) && ((characterCount - isFirstCharacterSign) > maxTotalDigits))
                return overflowText;

            return value.ToString("F" + decimalDigits);
        }



        /// <summary>
        /// Uses the primary resolution regardless of hyper mode.
        /// </summary>
        public double ConvertAndRoundFromMM(double mmValue)
        {
            return ConvertAndRoundFromMMWithResolution(mmValue, _resolution);
        }

        public double ConvertAndRoundFromMM(double mmValue, bool hyperMode)
        {
            return ConvertAndRoundFromMMWithResolution(mmValue, GetActualResolution(hyperMode));
        }

        /// <summary>
        /// Divides by the per-thou factor for thou and mils, then snaps to resolution. Example: 1
        /// mm is about 39.37 thou, which becomes 39.4 at resolution 0.1. Millimetre values are only
        /// rounded.
        /// </summary>
        public double ConvertAndRoundFromMMWithResolution(double mmValue, double resolution)
        {
            double actualValue = mmValue;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    actualValue = mmValue;
                    break;

                case DCF_UnitType.mils:
                    actualValue = mmValue / MILS_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    actualValue = mmValue / THOU_CONVERSION_FACTOR;
                    break;

                default:
                    actualValue = mmValue;
                    break;
            }

            return RoundToResolution(actualValue, resolution);
        }

        /// <summary>
        /// The final rounding step uses GetActualResolution(hyperMode).
        /// </summary>
        public double ConvertAndRoundFromMMWithResolution(double mmValue, double resolution, bool hyperMode)
        {
            double actualValue = mmValue;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    actualValue = mmValue;
                    break;

                case DCF_UnitType.mils:
                    actualValue = mmValue / MILS_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    actualValue = mmValue / THOU_CONVERSION_FACTOR;
                    break;

                default:
                    actualValue = mmValue;
                    break;
            }

            return RoundToResolution(actualValue, GetActualResolution(hyperMode));
        }


        /// <summary>
        /// Unit conversion only, with no rounding; ConvertToMM is its inverse.
        /// </summary>
        public double ConvertFromMM(double mmValue)
        {
            double actualValue = mmValue;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    actualValue = mmValue;
                    break;

                case DCF_UnitType.mils:
                    actualValue = mmValue / MILS_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    actualValue = mmValue / THOU_CONVERSION_FACTOR;
                    break;

                default:
                    actualValue = mmValue;
                    break;
            }

            return actualValue;
        }

        /// <summary>
        /// <para>Converts vibration input from internal to DCF_UnitType</para>
        /// <para><br></br>
        /// inch is rounded to 0.005 and shown with three decimals<br></br>
        /// mms is shown with 1 decimal
        /// </para>
        /// </summary>
        /// <param name="mmVibration">Vibration in mm</param>
        /// <returns></returns>
        public String ConvertFromInternalToVibration(Nullable<double> mmVibration)
        {
            if (mmVibration.HasValue)
            {
                if (UnitSystem == DCF_UnitSystem.IMPERIAL)
                {
                    double value = mmVibration.Value / INCH_CONVERSION_FACTOR;
                    return RoundToResolution(value, 0.005).ToString("F3");
                }
                else
                {
                    return mmVibration.Value.ToString("F1");
                }
            }
            else
                return "";
        }

        /// <summary>
        /// Prints the value unconverted with two decimals; null gives an empty string.
        /// </summary>
        public string ConvertFromInternalToBearingCondition(Nullable<double> g)
        {
            if (g.HasValue)
                return g.Value.ToString("F2");
            else
                return "";
        }

        /// <summary>
        /// For thou and mils the result is in inches (25.4 mm gives 1), not thou. For mm and other
        /// units the value comes back unchanged, so metric callers get millimetres.
        /// </summary>
        public double ConvertFromMMToInch(double mmValue)
        {
            double returnValue = mmValue;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    returnValue = mmValue;
                    break;

                case DCF_UnitType.mils:
                    returnValue = mmValue / INCH_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    returnValue = mmValue / INCH_CONVERSION_FACTOR;
                    break;
                default:
                    returnValue = mmValue;
                    break;
            }

            return returnValue;
        }

        /// <summary>
        /// Shows inches with one decimal for imperial units, or millimetres with none for metric,
        /// as returned by ConvertFromMMToInch.
        /// </summary>
        public String ConvertFromMMToInchAsString(double mmValue)
        {
            double inchValue = ConvertFromMMToInch(mmValue);

            if (UnitSystem == DCF_UnitSystem.IMPERIAL)
                return inchValue.ToString("F1");
            else
                return inchValue.ToString("F0");
        }

        /// <summary>
        /// Always converts, whatever the configured unit.
        /// </summary>
        public double ConvertFromMMToInchProfileIndependent(double mmValue)
        {
            return mmValue / INCH_CONVERSION_FACTOR;
        }

        public double ConvertFromInchToMMProfileIndependent(double inchValue)
        {
            return inchValue * INCH_CONVERSION_FACTOR;
        }
  

 
        /// <summary>
        /// Multiplies by the per-thou factor, so 10 thou gives 0.254 mm. Values in mm and unknown
        /// units are returned as they are.
        /// </summary>
        public double ConvertToMM(double value)
        {
            double actualValue = value;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    actualValue = value;
                    break;

                case DCF_UnitType.mils:
                    actualValue = value*MILS_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    actualValue = value*THOU_CONVERSION_FACTOR;
                    break;
                default:
                    actualValue = value;
                    break;
            }

            return actualValue;
        }

        /// <summary>
        /// Scales by 1000 for thou and mils and by 100 otherwise, then rounds to the primary
        /// resolution. Example: 0.00123 becomes 1.23, then 1.2 at resolution 0.1.
        /// </summary>
        public double ConvertAngle(double value)
        {
            double returnAngleValue = 0;

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    returnAngleValue = 1000 * value;
                    break;

                default:
                    returnAngleValue = 100 * value;
                    break;
            }

            return RoundToResolution(returnAngleValue);
        }

        /// <summary>
        /// Same scaling, rounded with GetActualResolution(hyperMode).
        /// </summary>
        public double ConvertAngle(double value, bool hyperMode)
        {
            double returnAngleValue = 0;

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    returnAngleValue = 1000 * value;
                    break;

                default:
                    returnAngleValue = 100 * value;
                    break;
            }

            return RoundToResolution(returnAngleValue, hyperMode);
        }

        /// <summary>
        /// ConvertAngleToInternal(double) undoes this scaling.
        /// </summary>
        public double ConvertAngleWithoutRounding(double value)
        {
            double returnAngleValue = 0;

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    returnAngleValue = 1000 * value;
                    break;

                default:
                    returnAngleValue = 100 * value;
                    break;
            }

            return returnAngleValue;
        }

        /// <summary>
        /// With a diameter, metric multiplies by the diameter in mm and imperial by the diameter in
        /// inches times 1000. Example: 0.001 with a 254 mm diameter gives 0.254 metric or 10
        /// imperial, before rounding to the primary resolution. Without a diameter the factors are
        /// 100 and 1000.
        /// </summary>
        public double SystemToUser_Angle(double value, Nullable<double> diameter)
        {
            if(diameter.HasValue)
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * diameter.Value : value*ConvertFromMMToInch(diameter.Value) * 1000;
                return RoundToResolution(returnValue);
            }
            else
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * 100 : value * 1000;
                return RoundToResolution(returnValue);
            }    
        }

        /// <summary>
        /// Same as above but rounded with GetActualResolution. The flag is the first argument here
        /// and the last in the four-argument overload.
        /// </summary>
        public double SystemToUser_Angle(bool hyperMode, double value, Nullable<double> diameter)
        {
            if (diameter.HasValue)
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * diameter.Value : value * ConvertFromMMToInch(diameter.Value) * 1000;
                return RoundToResolution(returnValue, hyperMode);
            }
            else
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * 100 : value * 1000;
                return RoundToResolution(returnValue, hyperMode);
            }
        }


        // round = false will allow double values for angle in the DCF.

        public double SystemToUser_Angle(double value, Nullable<double> diameter, bool round)
        {
            if (diameter.HasValue)
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * diameter.Value : value * ConvertFromMMToInch(diameter.Value)*1000;
                return round ? RoundToResolution(returnValue) : returnValue;
            }
            else
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * 100 : value * 1000;
                return round ? RoundToResolution(returnValue) : returnValue;
            }
        }

        /// <summary>
        /// Applies the round switch together with hyper-mode rounding.
        /// </summary>
        public double SystemToUser_Angle(double value, Nullable<double> diameter, bool round, bool hyperMode)
        {
            if (diameter.HasValue)
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * diameter.Value : value * ConvertFromMMToInch(diameter.Value) * 1000;
                return round ? RoundToResolution(returnValue, hyperMode) : returnValue;
            }
            else
            {
                double returnValue = UnitSystem == DCF_UnitSystem.METRIC ? value * 100 : value * 1000;
                return round ? RoundToResolution(returnValue, hyperMode) : returnValue;
            }
        }


        /// <summary>
        /// Builds the denominator text shown with SystemToUser_Angle values. Metric gives "/500"
        /// for a 500 mm diameter or "/100" without one. Imperial gives the diameter in inches with
        /// one decimal and an inch mark, such as /10.0", or just /" without a diameter.
        /// </summary>
        public String SystemToUser_AngleUnitString(Nullable<double> diameter)
        {
            if (UnitSystem == DCF_UnitSystem.METRIC)
                return diameter.HasValue ? "/" + diameter.Value.ToString("F0") : "/100";
            else
                return diameter.HasValue ? "/" + ConvertFromMMToInch(diameter.Value).ToString("F1") + "\"" : "/\"";
        }

        /// <summary>
        /// For thou and mils, multiplying by 1000 and dividing by mm per inch gives thou, so 0.0254
        /// mm becomes 1. Metric gaps stay in mm. The result is rounded to the primary resolution.
        /// </summary>
        public double ConvertGap(double value)
        {
            double returnGapValue = 0;

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    returnGapValue = value*1000 / INCH_CONVERSION_FACTOR;
                    break;

                default:
                    returnGapValue = value;
                    break;
            }

            return RoundToResolution(returnGapValue);
        }

        /// <summary>
        /// Same conversion, rounded with GetActualResolution(hyperMode).
        /// </summary>
        public double ConvertGap(double value, bool hyperMode)
        {
            double returnGapValue = 0;

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    returnGapValue = value * 1000 / INCH_CONVERSION_FACTOR;
                    break;

                default:
                    returnGapValue = value;
                    break;
            }

            return RoundToResolution(returnGapValue, hyperMode);
        }


        /// <summary>
        /// Math.Round uses banker's rounding, so a value exactly halfway between steps goes to the
        /// even multiple: at resolution 1, 2.5 gives 2 and 3.5 gives 4. Products such as 3 * 0.1
        /// carry tiny binary errors, which the fixed-decimal formats hide.
        /// </summary>
        public double RoundToResolution(double value)
        {
            return Math.Round(value/_resolution)*_resolution;
        }

        /// <summary>
        /// Divides and multiplies by the same GetActualResolution value.
        /// </summary>
        public double RoundToResolution(double value, bool hyperMode)
        {
            return Math.Round(value / GetActualResolution(hyperMode)) * GetActualResolution(hyperMode);
        }

        /// <summary>
        /// Static form for a fixed step, such as the 0.005 inch step used for vibration. A zero
        /// resolution yields NaN.
        /// </summary>
        public static double RoundToResolution(double value, double resolution)
        {
            return Math.Round(value / resolution) * resolution;
        }

        /// <summary>
        /// Rounds with the primary resolution and prints ResolutionDecimals digits.
        /// </summary>
        public String ConvertAngleToString(double angle)
        {
            var resultValue = ConvertAngle(angle);
            return resultValue.ToString("F" + ResolutionDecimals);
        }

        /// <summary>
        /// Without hyperMode the printed decimals are capped at 3.
        /// </summary>
        public String ConvertAngleToString(double angle, bool hyperMode)
        {
            var resultValue = ConvertAngle(angle, hyperMode);
            return resultValue.ToString("F" + GetActualNumberOfDecimals(hyperMode));
        }

        /// <summary>
        /// Rounds with the primary resolution and prints ResolutionDecimals digits.
        /// </summary>
        public String ConvertGapToString(double gap)
        {
            var resultValue = ConvertGap(gap);
            return resultValue.ToString("F" + ResolutionDecimals);
        }

        /// <summary>
        /// Without hyperMode the printed decimals are capped at 3.
        /// </summary>
        public String ConvertGapToString(double gap, bool hyperMode)
        {
            var resultValue = ConvertGap(gap, hyperMode);
            return resultValue.ToString("F" + GetActualNumberOfDecimals(hyperMode));
        }

        /// <summary>
        /// Convert a angle readings
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public double ConvertAngleToInternal(string angle)
        {
            // Double.Parse follows the current culture and throws on text that is not a number.
            double angle1 = Double.Parse(angle);
            return ConvertAngleToInternal(angle1);
        }

        /// <summary>
        /// Inverse of ConvertAngleWithoutRounding: divides by 1000 for thou and mils, by 100
        /// otherwise.
        /// </summary>
        public double ConvertAngleToInternal(double angle)
        {
            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    return (angle/1000);

                default:
                    return (angle/100);
            }
        }

        /// <summary>
        /// Converts a distance from a string "xx.xx", where the number of digits
        /// succeeding the seperator are irrelevant
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public double ConvertDistanceToInternal(string p)
        {
            // Trailing dots and commas are trimmed first, so "12." is parsed as "12". For thou or
            // mils the number is then read as inches (12 gives about 304.8 mm); for mm it is kept.
            return ConvertInchToMM(Double.Parse(p.TrimEnd(new[] {'.', ','})));
        }

        /// <summary>
        /// Converts a distance to a string with 2 decimals if imperial, or 0 decimals if metric
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ConvertInternalToDistance(double value)
        {
            // Prints inches with two decimals for thou and mils, and millimetres with none
            // otherwise, as given by ConvertFromMMToInch.
            string numberOfDecimals = "";

            switch (_unit)
            {
                case DCF_UnitType.mils:
                case DCF_UnitType.thou:
                    numberOfDecimals = "F2";
                    break;

                default:
                    numberOfDecimals = "F0";
                    break;
            }

            return ConvertFromMMToInch(value).ToString(numberOfDecimals);
        }

        /// <summary>
        /// Inverse of ConvertFromMMToInch: converts inches to mm for thou and mils, and leaves mm
        /// values unchanged.
        /// </summary>
        public double ConvertInchToMM(double value)
        {
            double calcValue = value;

            switch (_unit)
            {
                case DCF_UnitType.mm:
                    calcValue = value;
                    break;

                case DCF_UnitType.mils:
                    calcValue = value * INCH_CONVERSION_FACTOR;
                    break;

                case DCF_UnitType.thou:
                    calcValue = value * INCH_CONVERSION_FACTOR;
                    break;

                default:
                    calcValue = value;
                    break;
            }
            return calcValue;
        }


        /// <summary>
        /// Formats the value as given, with no conversion or rounding to resolution.
        /// </summary>
        public string ConvertAngleDegreeToString(double angle)
        {
            return angle.ToString("F1");
        }

        /// <summary>
        /// Expects space-separated tokens, in order: the resolution; the unit as an integer (0 mm,
        /// 1 thou, 2 mils, by enum order); optionally the high-resolution flag (true or false); and
        /// the backup resolution. Example: "0.01 0" sets mm at 0.01, with high resolution off and
        /// backup 0.01.
        /// </summary>
        public void ParseUnitAndResolution(string loadString)
        {
            try
            {
                var unitAndResArray = loadString.Split(' ');

                if (unitAndResArray != null && unitAndResArray.Length >= 2)
                {
                    
                    // Fields are assigned as each token parses, and the outer catch swallows any
                    // failure. A bad unit token leaves the new resolution with the old unit, and
                    // null or one-token input changes nothing.
                    _resolution = Double.Parse(unitAndResArray[0]);

                    int tempInt = Int32.Parse(unitAndResArray[1]);
                    // The cast does no range check, so any integer is stored. UnitSystem then
                    // reports IMPERIAL for an out-of-range value, while the conversion switches
                    // treat it like mm.
                    _unit = (DCF_UnitType)tempInt;

                    // This catch handles only an absent third or fourth token and resets both
                    // optional fields. A token that fails to parse goes to the outer catch, and
                    // fields not yet assigned keep their earlier values.
                    try
                    {
                        _isHighResolution = Boolean.Parse(unitAndResArray[2]);
                        _backupResolution = Double.Parse(unitAndResArray[3]);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        _isHighResolution = false;
                        _backupResolution = _resolution;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Compares only resolution and unit; the high-resolution flag and the backup resolution
        /// are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is UnitAndResolutionDefinition)
            {
                UnitAndResolutionDefinition objToBe = (UnitAndResolutionDefinition)obj;

                if (objToBe._resolution == _resolution && objToBe._unit == _unit)
                    return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal instances hash alike.
            return _resolution.GetHashCode()*4 + (int) _unit;
        }

        /// <summary>
        /// Metric multiplies by 1000. Imperial divides by mm per inch and multiplies by mm per
        /// foot, a factor of about 12, so 0.001 becomes 0.012. ConvertAngleToSystem is the inverse.
        /// </summary>
        public double ConvertAngleToUser(double p)
        {
            if(UnitSystem == DCF_UnitSystem.METRIC)
                return p*1000;
            else
                return p / INCH_CONVERSION_FACTOR * FEET_CONVERSION_FACTOR ;
        }

        public double ConvertAngleToSystem(double p)
        {
            if (UnitSystem == DCF_UnitSystem.METRIC)
                return p / 1000;
            else
                return p * INCH_CONVERSION_FACTOR / FEET_CONVERSION_FACTOR;
        }

        /// <summary>
        /// No rounding to resolution first; the fixed format rounds to 2 decimals for metric or 4
        /// for imperial.
        /// </summary>
        public String ConvertAngleToUserString(double p)
        {
            var value = ConvertAngleToUser(p);
            return value.ToString("F" + ActualNumberOfAngleDecimals);
        }
        
        /// <summary>
        /// Same, except the metric decimal count follows ResolutionDecimals.
        /// </summary>
        public String ConvertAngleToUserStringValues(double p)
        {
            var value = ConvertAngleToUser(p);
            return value.ToString("F" + ActualNumberOfAngleDecimalsValues);
        }

        /// <summary>
        /// One step at the last decimal shown by ActualNumberOfAngleDecimals.
        /// </summary>
        public double AngleResolution
        {
            get
            {
                return UnitSystem == DCF_UnitSystem.METRIC ? (0.01) : (0.0001);
            }
        }


        /// <summary>
        /// Derived from the unit by UnitSystem, not stored.
        /// </summary>
        public enum DCF_UnitSystem
        {
            METRIC,
            IMPERIAL,
        }

        /// <summary>
        /// The integer values 0, 1 and 2 follow declaration order and are what
        /// ParseUnitAndResolution reads, so reordering changes how stored strings load.
        /// </summary>
        public enum DCF_UnitType
        {
            mm,
            thou,
            mils
        }

    }
}
