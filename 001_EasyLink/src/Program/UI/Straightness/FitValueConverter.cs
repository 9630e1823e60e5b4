/*
 * Bridges a Fit enum and WPF bindings: Convert unboxes the bound value as a Fit, and ConvertBack
 * turns an XmlElement's "Index" attribute into a Fit. Used as a markup extension, it hands XAML
 * one shared instance. SetUnitSystem copies the temperature, distance and resolution settings onto
 * a UnitConverter.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;


namespace EasyLink.Program.UI.Straightness
{
    class FitValueConverter : MarkupExtension, IValueConverter
    {
        private static FitValueConverter converter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Fit)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be an XmlElement whose Index attribute holds an integer; for example
            // Index="2" gives (Fit)2.
            return (Fit)(int.Parse(((System.Xml.XmlElement)value).Attributes["Index"].Value));
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Created on first use; every XAML reference then shares this one instance.
            if (converter == null) converter = new FitValueConverter();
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
                // A comma decimal separator is accepted: "0,005" becomes "0.005" and parses to
                // 0.005 under the invariant culture; if parsing fails, the 0.01 default set above
                // stays.
                resString = resString.Replace(',', '.');
                resValue = double.Parse(resString, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }
            myUnitConverter.Resolution = resValue;
        }
    }
}
