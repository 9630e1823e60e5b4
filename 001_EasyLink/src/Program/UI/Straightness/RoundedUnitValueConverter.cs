/*
 * Formats a double for display through the global UnitConverter, with the unit type taken from the
 * binding parameter; conversion is one-way. On the first conversion the static unitConverter is
 * bound to UnitConverter.GlobalInstance and configured from the temperature, distance and
 * resolution settings, and later conversions reuse it. XAML gets one shared instance from
 * ProvideValue.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using Measurements;

namespace EasyLink.Program.UI.Straightness
{
    class RoundedUnitValueConverter : MarkupExtension, IValueConverter
    {
        private static RoundedUnitValueConverter converter;
        /// <summary>
        /// Static and assigned only once, so this converter reads the settings only on its first
        /// conversion.
        /// </summary>
        private static UnitConverter unitConverter;        

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (unitConverter == null)
            {
                unitConverter = UnitConverter.GlobalInstance;
                SetUnitSystem(unitConverter);
            }

            // The parameter names a UnitType and is parsed case-insensitively, so "smalldistance"
            // selects UnitType.SmallDistance; a null or empty parameter means LargeDistance. The
            // bound value must be a boxed double.
            if((string)parameter != null && (string)parameter != string.Empty)
                return unitConverter.ToOutputString((UnitType)Enum.Parse(typeof(UnitType), (string)parameter, true), (double)value);
            else
                return unitConverter.ToOutputString(UnitType.LargeDistance, (double)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (converter == null) converter = new RoundedUnitValueConverter();
            return converter;
        }

        public void SetUnitSystem(Measurements.UnitConverter myUnitConverter)
        {
            if (Information.Info.get("temperature", ""
        ).Equals(strings.Fahrenheit))
                myUnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Fahrenheit;
            else
                myUnitConverter.TemperatureUnit = Measurements.UnitConverter.TemperatureUnits.Celsius;

            // Units
            if (Information.Info.get("distance", ""
            ).Equals(strings.Imperial))
                myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Imperial;
            else
                myUnitConverter.UnitSystem = Measurements.UnitConverter.UnitSystems.Metric;
            // Resolution

            double resValue;
            string resString = Information.Info.get("resolution", "0.01");
            resValue = 0.01;
            try
            {
                // A comma separator becomes a dot before invariant parsing, so "0,5" gives 0.5; on
                // failure the 0.01 set above stays.
                resString = resString.Replace(',', '.');
                resValue = double.Parse(resString, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }
            myUnitConverter.Resolution = resValue;            
        }
    }
}
