using System;
using System.Collections.Generic;

using System.IO;

using YAXLibCE;

using Measurements;
using Measurements.Common;

using Measurements.Utilities;
using Measurements.Utilities.Xml;

namespace Measurements
{
    /// <summary>
    ///			Implements all the information that one can store about measurements
    ///		taken with the M1720. 
    ///         Object contains the following information :
    ///         -measurement time
    ///         -software version
    ///         -operator name
    ///         -company name
    ///         -applicationID
    ///         -detector serialnumbers
    ///         -unitconversions
    ///         -temperature
    ///         -EAN
    /// </summary>
    /// 
    [YAXSerializableType(FieldsToSerialize =
          YAXSerializationFields.AttributedFieldsOnly)]
    public class Measurement
    {
        /// <summary>
        /// Each measurement holds its own copy of the converter, so later changes to the global
        /// settings do not alter how this measurement is shown.
        /// </summary>
        private UnitConverter _unitConverter;
        // applicationID
        protected DCF_ApplicationID _appId = DCF_ApplicationID.AppId_None; // set by Measuring Program.
        // time:
        protected DateTime _time = DateTime.MinValue;
        // Software version which was used to create this measurement point
        protected string _software_version = "";
        // Operator Name
		protected string _operator = "";
        // Company Name
		protected string _company = "";
		// EAN
		protected string _EAN = "";
        // The path where this file has been saved
		protected string _filePath = "";
        // Measurement Name
        protected string _measurementName = "";
        // Measurement Serial
        protected string _boxserial = "";

        // Temperature : 
        private List<double> _temperature = new List<double>();
        // Highest and lowest temperature that has been measured.
        private double _minTemperature = Double.PositiveInfinity, _maxTemperature = Double.NegativeInfinity;

        // Serial numbers of detector :
        private List<string> _detectorSerial = new List<string>();
        /// <summary>
        /// Running count and sum behind PeakTemperature and AverageTemperature; these are kept
        /// apart from the temperature list.
        /// </summary>
        private int _noTemperatures = 0;
        private double _sumTemperatures = 0.0;



        public Measurement()
        {
            // Cloned rather than shared, so this measurement keeps the unit settings that were
            // active when it was created.
            _unitConverter = (UnitConverter)UnitConverter.GlobalInstance.Clone();
        }


        /// <summary>
        ///		Software version that was used when this measurement point has been saved.
        /// </summary>
        [YAXOrder(1)]
        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("software_version")]
        public virtual string SoftwareVersion
        {
            get { return _software_version; }
            set
            {
                _software_version = @value;
            }
        }

   
        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("file_format_version")]
        public virtual string FileFormatVersion
        {
            // Always writes format version 1 to the XML header.
            get { return 1.ToString(); }
        }

        /// <summary>
        /// The name of the operator who has performed the measurement.
        /// </summary>
		[YAXSerializableField()]
        [YAXElementFor("header")]
		[YAXSerializeAs("operator")]           
        public string Operator
        {
			get
			{ 
				return _operator;
			}
			set
			{ 
				// Null becomes an empty string and any other value is trimmed, so the header never
				// holds null or padded names.
				_operator = "";
				if (null != value)
				{
					_operator = value.Trim();
				}
			}
		}

        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("company")]
        /// <summary>
        ///		The name of the company by which the measurement has been performed.
        /// </summary>
        public string Company
        {
			get
			{ 
				return _company;
			}
			set
			{
				_company = "";
				if (null != value)
				{
					_company = value.Trim();
				}
			}
		}

        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("time")]
        protected string DateTimeString
        {
            // Written in the shared header format and parsed back with DateTime.Parse, which uses
            // the current culture; an unparsable header value throws.
            get { return _time.ToString(XmlUtils.header_datetime_format); }
            set
            {
                _time = System.DateTime.Parse(value);
            }
        }

        /// <summary>
        ///		The time at which this measurement is performed.
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }


        /// <summary>
        ///		Returns true if this measurement is opened from a xml file. 
        /// </summary>
        public bool IsOpenedFile
        {
            // A null path counts as opened here because only the empty string is compared, unlike
            // HasFilename.
            get { return _filePath != ""; }
        }

        /// <summary>
        ///     returns true if the filename has been set, otherwise false.
        /// </summary>
        public bool HasFilename
        {
            get { return (_filePath != null && _filePath.Length > 0); }
        }

        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("program")]
        protected int AppIdAsInt
        {
            // Stored in the XML as the integer value of the enum, so changing enum values changes
            // how saved files are read.
            get { return (int)_appId; }
            set { _appId = (DCF_ApplicationID)value; }
        }


        /// <summary>
        ///		The applicationId of this measurment. Every application that can create
        ///		measurements has its own unique id.
        /// </summary>
        public  DCF_ApplicationID AppId
        {
            get { return _appId; }
            set
            {
                _appId = value;
            }
        }

        /// <summary>
        ///		Converts the application id to a string.
        /// </summary>
        /// <returns></returns>
        public string AppIdAsString()
        {
            return _appId.ToString();
        }

        /// <summary>
        ///		Property to set and get the full path of the file.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        ///		Gets the extension part of the full file path, without a '.'
        /// </summary>
        public string FileExtension
        {
            get
            {
                string extension = System.IO.Path.GetExtension(this._filePath);
                // Path.GetExtension returns the extension with its leading dot; the dot is
                // removed, so "data.xml" gives "xml" and a path without an extension gives "".
                if (string.IsNullOrEmpty(extension))
                {
                    return "";
                }
                return extension.Remove(0, 1);
            }
        }
        /// <summary>
        ///		Gets the directory name part of the full file path.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                return System.IO.Path.GetDirectoryName(this._filePath);
            }
        }


        /// <summary>
        ///		Holds all unit conversions, so the measurement values
        ///		remain always the same and the showed values, which
        ///		are calculated, can be converted to inch, degrees, etcetera.
        /// </summary>
        /// This unitconverter contains information about unit-conversions
        public UnitConverter UnitConverter
        {
            get { return _unitConverter; }
            set { _unitConverter = value; }
        }

        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("name")]
        /// <summary>
        ///		Name of a measurement. This can be used in a servicetool
        /// </summary>
        public string MeasurementName
        {
            get
            {
                return _measurementName;
            }
            set
            {
                _measurementName = value;
            }
        }


        /// <summary>
        /// The header always states millimeter, whatever unit system the converter is set to show.
        /// </summary>
        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("unit_system")]
        protected string UnitSystem { get { return "millimeter"; } }

        // Barcode van 52850A
        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("barcode")]
        public string EAN
        {
            get
            {
                return _EAN;
            }
            set
            {
                _EAN = "";
                if (null != value)
                {
                    _EAN = value.Trim();
                }
            }
        }

        // Serienummer van set, deze zitten in 52850A
        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("box_serial")]
        public string BoxSerial
        {
            get
            {
                return _boxserial;
            }
            set
            {
                _boxserial = value;
            }
        }

        [YAXSerializableField()]
        [YAXElementFor("header")]
        [YAXSerializeAs("resolution")]
        protected string Resolution
        {
            // Invariant culture keeps the decimal point fixed in the file whatever the device
            // culture is, for example 0.01 is written as "0.01".
            get { return _unitConverter.Resolution.ToString("F", System.Globalization.CultureInfo.InvariantCulture); }
        }


		public string TimeString
		{
			get;
			set;
		}

        /// <summary>
        ///		Serialnumber of the detector.
        /// </summary>

        public virtual List<string> DetectorSerial
        {
            get { return _detectorSerial; }
        }

        /// <summary>
        ///		Temperatures during measurements.
        /// </summary>

        public virtual List<double> Temperature
        {
            get { return _temperature; }
        }

        /// <summary>
        ///		The minimal value of the measured temperatures.
        ///		Value 0.0 is omitted because this value 
        ///		occurs once in every measurement (when we start
        ///		measuring, temperature is 0.0)
        /// </summary>
        public double? MinTemperature
        {
            get
            {
                // First, remove all 0.0 values from the Temperature list.
                List<double> temps = new List<double>();
                // Zero entries are dropped because a reading of 0.0 is recorded when measuring
                // starts.
                temps = this.PurgeTemperatures();

                // Returns null when no nonzero temperature exists.
                if (temps.Count == 0)
                {
                    return null;
                }

                // Now sort the temperatures
                List<double> sortedTemps = new List<double>(temps);
                sortedTemps.Sort();

                return (sortedTemps[0]);

            }
        }

        /// <summary>
        ///		The maximum value of the measured temperatures. Value
        ///		0.0 is omitted.
        /// </summary>
        public double? MaxTemperature
        {
            get
            {
                // First, remove all 0.0 values from the Temperature list.
                List<double> temps = new List<double>();
                temps = this.PurgeTemperatures();

                if (temps.Count == 0)
                {
                    return null;
                }
                else if (temps.Count == 1)
                {
                    return (temps[0]);
                }

                // Now sort the temperatures
                List<double> sortedTemps = new List<double>(temps);
                sortedTemps.Sort();

                return (sortedTemps[sortedTemps.Count - 1]);
            }
        }

        /// <summary>
        /// Returns a new list without the 0.0 entries; the stored list is left unchanged.
        /// </summary>
        private List<double> PurgeTemperatures()
        {
            List<double> temps = new List<double>();
            int i;
            for (i = 0; i < this.Temperature.Count; i++)
            {
                if (this.Temperature[i] != 0.0)
                {
                    temps.Add(this.Temperature[i]);
                }
            }
            return temps;
        }



        /// <summary>
        ///		Difference between the highest and the lowest temperature.
        /// </summary>
        public double? PeakTemperature
        {
            get
            {
                // With a single reading the maximum itself is returned instead of a difference of
                // zero.
                if (_noTemperatures < 1)
                    return null;
                else if (_noTemperatures < 2)
                    return _maxTemperature;

                return _maxTemperature - _minTemperature;
            }
        }

        /// <summary>
        ///		Average temperature.
        /// </summary>
        public double? AverageTemperature
        {
            get
            {
                // With no readings the result is null; with one reading the average equals that
                // reading.
                if (_noTemperatures < 1)
                    return null;
                else if (_noTemperatures < 2)
                    return _maxTemperature;

                return _sumTemperatures / _noTemperatures;
            }
        }


        /// <summary>
        /// Adds a serialnumber of a detector to the list.
        /// </summary>
        /// <param name="serialnumber">Serialnumber to add.</param>
        public void AddDetectorSerial(string serialnumber)
        {
            // Null, a duplicate or a blank serial is ignored; the duplicate check is exact and
            // case sensitive, and a padded serial is stored untrimmed.
            if (serialnumber != null)
            {
                // Check whether the detector is not already in the list.
                foreach (string detectorSerial in this.DetectorSerial)
                {
                    if (detectorSerial.Equals(serialnumber))
                        return;
                }

                if (serialnumber.Trim() != "")
                    DetectorSerial.Add(serialnumber);
            }
        }

        /// <summary>
        ///		Adds a temperature.
        /// </summary>
        /// <param name="temperature">Temperature to add.</param>
        public void AddTemperature(double temperature)
        {
            // Zero is skipped entirely, so it reaches neither the list nor the running minimum,
            // maximum, count or sum.
            if (temperature == 0.0)
            {
                return;
            }

            Temperature.Add(temperature);

            _noTemperatures++;
            _sumTemperatures += temperature;

            _minTemperature = Math.Min(_minTemperature, temperature);
            _maxTemperature = Math.Max(_maxTemperature, temperature);
        }

        /// <summary>
        /// Null temperatures are ignored.
        /// </summary>
        internal void AddTemperature(double? temperature)
        {
            if (temperature != null)
                this.AddTemperature((double)temperature);
        }






        /// <summary>
        ///		Copy all information about this measurement to the 
        ///		given measurement.
        /// </summary>
        /// <param name="measurement">Measurement to copy to.</param>
        public void CopyTo(Measurement measurement)
        {
            // Copy references for the initial identification of the measurement.
            measurement._appId = _appId;
            measurement._boxserial = _boxserial;
            measurement._company = _company;
            measurement._EAN = _EAN;
            measurement._measurementName = _measurementName;
            measurement._operator = _operator;
            measurement._software_version = _software_version;
            measurement._time = _time;
            // The converter is shared by reference, so a unit change on either measurement affects
            // both.
            measurement._unitConverter = _unitConverter;
            measurement._filePath = _filePath;

            // Serials are added again through AddDetectorSerial, which repeats the duplicate and
            // blank checks on the target.
            measurement._detectorSerial.Clear();
            foreach (string serialnumber in _detectorSerial)
            {
                measurement.AddDetectorSerial(serialnumber);
            }

            // Temperatures are replayed through AddTemperature so that the target's count, sum and
            // extremes follow the copied list; its list and statistics are cleared first.
            measurement._temperature.Clear();
            measurement._noTemperatures = 0;
            measurement._sumTemperatures = 0.0;
            measurement._minTemperature = Double.PositiveInfinity;
            measurement._maxTemperature = Double.NegativeInfinity;
            // Copy the temperature list
            foreach (double temperature in this._temperature)
            {
                measurement.AddTemperature(temperature);
            }
        }







    }


    /// <summary>
    ///		* <c>GlobalInstance</c> to access the shared instance.
    ///		* <c>ToOutput...</c> and <c>ToInput...</c> methods
    ///		to convert input and output values.
    /// </summary>
    /// length (mm, inch),
    /// temperature (celsius, fahrenheit), 
    /// angles in degrees, thousandth + decimal 
    /// The unit converter converts the measurement unit so it can be shown and read in other units
    /// within the surveying tool
    public class UnitConverter : ICloneable
    {
        /// <summary>
        /// Shared default settings; each measurement clones them when it is created.
        /// </summary>
        private static readonly UnitConverter _instance = new UnitConverter();

        public enum TemperatureUnits
        {
            Celsius,
            Fahrenheit
        }

        public enum ImperialUnits
        {
            Mils,
            Thou
        }

        public enum UnitSystems
        {
            Metric,
            Imperial
        }

        private TemperatureUnits _temperatureUnit;
        private ImperialUnits _imperialUnit;
        private UnitSystems _unit;
        private UnitType _defaultUnitType = UnitType.SmallDistance;

        private double _resolution = 0.01;

        private System.Globalization.CultureInfo _inputCulture = System.Globalization.CultureInfo.CurrentCulture;
        private System.Globalization.CultureInfo _outputCulture = System.Globalization.CultureInfo.CurrentCulture;

        private const double INCH_CONVERSION_FACTOR = 25.4;


        public static UnitConverter GlobalInstance
        {
            get { return _instance; }
        }

        public TemperatureUnits TemperatureUnit
        {
            get { return _temperatureUnit; }
            set { _temperatureUnit = value; }
        }

        public ImperialUnits ImperialUnit
        {
            get { return _imperialUnit; }
            set { _imperialUnit = value; }
        }

        public UnitSystems UnitSystem
        {
            get { return _unit; }
            set { _unit = value; }
        }

        private UnitType DefaultUnitType
        {
            get { return _defaultUnitType; }
            set { _defaultUnitType = value; }
        }

        /// <summary>
        /// Indicates which value must be shown (1.01 or 1.00 etc.)
        /// </summary>
        public double Resolution
        {
            get { return _resolution; }
            set { _resolution = value; }
        }

        public System.Globalization.CultureInfo InputCulture
        {
            get { return _inputCulture; }
            set { _inputCulture = value; }
        }

        public System.Globalization.CultureInfo OutputCulture
        {
            get { return _outputCulture; }
            set { _outputCulture = value; }
        }



        /// <summary>
        ///     Get the value on default unit type, function returns null if there's a NaN value.
        /// </summary>
        public double? ToOutput(double? value)
        {
            return ToOutput(_defaultUnitType, value);
        }


        /// <summary>
        ///     Get the value converted to a specific given unit type, function returns null if there's a NaN value.
        /// </summary>
        public double? ToOutput(UnitType type, double? value)
        {
            if (value == null)
                return null;
            else
                return ToOutput(type, (double)value);
        }


        /// <summary>
        /// Get the value converted to a specific given unit type.
        /// </summary>
        public double ToOutput(UnitType type, double value)
        {
            return ToOutput(type, value, double.NaN);
        }


        /// <summary>
        /// Get the value converted to the default unit type.
        /// </summary>
        public double ToOutput(double value)
        {
            return ToOutput(_defaultUnitType, value, double.NaN);
        }


        /// <summary>
        /// Get the value converted to a specific given unit type.
        /// </summary>
        /// <param name="angleParameter">RollRefLength in custom reference length unit (full units of 1s, np conversions again)</param>
        public double ToOutput(UnitType type, double value, double angleParameter)
        {
            // Converts first and rounds afterwards, so rounding happens in the display unit.
            value = ToOutputFullResolution(type, value, angleParameter);

            // Require resolution (if <= 0 nothing is changed).
            value = RoundToResolution(type, value);

            return value;
        }


        /// <summary>
        ///     Get the value converted to a specific given unit type, function returns null if there's a NaN value.
        /// </summary>
        public double? ToOutputFullResolution(UnitType type, double? value)
        {
            if (value == null)
                return null;
            else
                return ToOutputFullResolution(type, (double)value);
        }


        public double ToOutputFullResolution(UnitType type, double value)
        {
            return this.ToOutputFullResolution(type, value, double.NaN);
        }


        public double ToOutputFullResolution(UnitType type, double value, double angleParameter)
        {
            double retval;
            switch (type)
            {
                case UnitType.AngleFractionRollDefault:
                    // First conversions between S/100 and inch/feet    
                    if (this.UnitSystem == UnitSystems.Metric)
                    {
                        retval = value * 1000.0;
                    }
                    else
                    {
                        retval = value * 12.0;
                    }
                    break;
                case UnitType.AngleDegreesInclinometer:
                case UnitType.AngleDegreesBTA:
                    // Keep degrees between -180 and +180
                    retval = (value % 360.0 + 360.0) % 360.0;
                    retval = retval > 180.0 ? retval - 360 : retval;
                    break;
                // Temperature events

                case UnitType.Temperature:
                    if (this._temperatureUnit == TemperatureUnits.Fahrenheit)
                    {
                        // Celsius to Fahrenheit, for example 20 gives 68.
                        retval = value * 9.0 / 5.0 + 32;
                    }
                    else
                    {
                        retval = value;
                    }
                    break;
                default:
                    // Every remaining type is a plain multiplication; the inverse is ToInput.
                    retval = GetConversionFactor(type, angleParameter) * value;
                    break;
            }
            return retval;
        }

        /// <summary>
        ///     Get the value on default unit type, function returns an empty string if there's a NaN value.
        /// </summary>
        public string ToOutputString(double? value)
        {
            return this.ToOutputString(_defaultUnitType, value);
        }

        /// <summary>
        ///     Get the value converted to a specific given unit type, function returns an empty string if there's a NaN value.
        /// </summary>
        public string ToOutputString(UnitType type, double? value)
        {
            if (value == null)
                return "";
            else
                return ToOutputString(type, (double)value, double.NaN);
        }

        /// <summary>
        ///     Get the value converted to a specific given unit type, function returns NaN if NaN value is given.
        /// </summary>
        /// <param name="angleParameter">For UnitType.AngleRollRefLength this contains the custom reference arm length, in custom unit (full units 1s, no full to m/in again)</param>
        public string ToOutputString(UnitType type, double value, double angleParameter)
        {
            // Get the value converted and rounded to output resolution.
            return ToOutputStringInternal(type, value, false, angleParameter);
        }

        public string ToOutputStringFullResolution(UnitType type, double value)
        {
            // Get the value converted, don't round to output resolution.
            return ToOutputStringInternal(type, value, true);
        }

        private string ToOutputStringInternal(UnitType type, double value, bool fullResolution)
        {
            return this.ToOutputStringInternal(type, value, fullResolution, double.NaN);
        }

        private string ToOutputStringInternal(UnitType type, double value, bool fullResolution, double angleParameter)
        {
            double doubleValue;
            int decimals;

            if (fullResolution)
                doubleValue = ToOutputFullResolution(type, value, angleParameter);
            else
                doubleValue = ToOutput(type, value, angleParameter);

            decimals = 1;

            switch (type)
            {
                case UnitType.AngleFractionRollDefault:
                    if (this.UnitSystem == UnitSystems.Metric)
                        decimals = 3;
                    else
                        decimals = 4;
                    break;
                case UnitType.AngleDegreesInclinometer:
                    decimals = 1;
                    break;
                case UnitType.AngleDegreesBTA:
                    decimals = 2;
                    break;

                case UnitType.LargeDistance:
                    // For 3620M (in imperial it uses inch)
                    if (this.UnitSystem == UnitSystems.Imperial)
                        decimals = 1;
                    else
                        decimals = 0;
                    break;

                case UnitType.BearingCondition:
                    decimals = 2;
                    break;
                case UnitType.VibrationLevel:
                    if (this.UnitSystem == UnitSystems.Imperial)
                        decimals = 3;
                    else
                        decimals = 1;
                    break;
                case UnitType.Temperature:
                    decimals = 1;
                    break;
                default:
                    // All other units stated in mm/inch use metric resolution of 1/100 mm or inch/1000
                    decimals = 0;
                    // Counts the decimals the resolution needs, for example 0.01 gives 2 and 0.001
                    // gives 3; the 9.99999999 factor allows for resolutions a little below an
                    // exact power of ten.
                    for (double check_resolution = 0.1;
                         check_resolution >= this._resolution || check_resolution * 9.99999999 >= this._resolution;
                         check_resolution /= 10.0)
                    {
                        decimals++;
                    }
                    break;
            }

            // Only show the decimals if a value has been entered.
            if (decimals > 0)
            {
                // With zero decimals the general format is used, so an unrounded value may still
                // show digits.
                return doubleValue.ToString("F" + decimals.ToString(), this._outputCulture);
            }
            else
            {
                return doubleValue.ToString(this._outputCulture);
            }

        }


        public double? ToInput(UnitType type, double? value)
        {
            if (value == null)
                return null;
            else
                return ToInput(type, (double)value);
        }


        public double ToInput(UnitType type, double value)
        {
            if (type == UnitType.Temperature)
            {
                if (_temperatureUnit == TemperatureUnits.Fahrenheit)
                {
                    // Inverse of the Fahrenheit output conversion, for example 68 gives 20.
                    return (value - 32.0) * 5.0 / 9.0;
                }
                else
                {
                    return value;
                }
            }
            else if (type == UnitType.AngleFractionRollDefault)
            {
                return value / (this.UnitSystem == UnitSystems.Metric ? 1000.0 : 12.0);
            }
            else
            {
                // Uses the factor without an angle parameter, so angle types that need a reference
                // length are not reversed exactly.
                return value / this.GetConversionFactor(type);
            }
        }


        public double? ToInputFromString(UnitType type, string value)
        {
            try
            {
                // Parsed with the input culture; any failure, including null or badly formatted
                // text, returns null instead of throwing.
                double? retval = Double.Parse(value, _inputCulture);

                return ToInput(type, (double)retval);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Round a value to resolution using the given resolution.
        /// </summary>
        /// <param name="resolution">The resolution calculate with, for example 0.001 (1/10 of 0.01)</param>
        public double RoundToResolution(double value, double resolution)
        {
            // Rounds to the nearest multiple of the resolution, for example 1.234 at 0.01 gives
            // 1.23. Math.Round rounds midpoints to even and the result can carry floating point
            // error.
            return Math.Round(value / resolution) * resolution;
        }


        /// <summary>
        /// Round a value to resolution using the given unittype, using default resolution for unittype.
        /// </summary>
        public double RoundToResolution(UnitType type, double value)
        {
            switch (type)
            {
                case UnitType.AngleDegreesInclinometer:
                    return this.RoundToResolution(value, 0.1);
                case UnitType.AngleDegreesBTA:
                    return this.RoundToResolution(value, 0.01);
                case UnitType.LargeDistance:
                    if (this.UnitSystem == UnitSystems.Metric)
                        return this.RoundToResolution(value, 1); // 1 mm resolution
                    else
                        return this.RoundToResolution(value, 0.1); // 1/10 inch resolution
                case UnitType.BearingCondition:
                    return this.RoundToResolution(value, 0.01);
                case UnitType.VibrationLevel:
                    if (this.UnitSystem == UnitSystems.Metric)
                        return this.RoundToResolution(value, 0.1); // mm/s resolution
                    else
                        return this.RoundToResolution(value, 0.005); // inch/s resolution (0.127 mm/s);
                case UnitType.Temperature:
                    return this.RoundToResolution(value, 0.1);
                case UnitType.AngleFractionRollDefault:
                    if (this._unit == UnitSystems.Metric)
                        return this.RoundToResolution(value, 1.0 / 1000.0);
                    else
                        return this.RoundToResolution(value, 1.0 / 10000.0);
                default:
                    return this.RoundToResolution(value, this._resolution);
            }
        }


        /// <summary>
        /// Get the factor to multiply input value with to get output, assuming default resolution and no angle params.
        /// </summary>
        /// <returns>Factor to multiply input value with to get output.</returns>
        private double GetConversionFactor(UnitType type)
        {
            return GetConversionFactor(type, double.NaN);
        }


        /// <summary>
        /// Get the factor to multiply input value with to get output, assuming default resolution.
        /// </summary>
        /// <returns>Factor to multiply input value with to get output.</returns>
        private double GetConversionFactor(UnitType type, double angleParameter)
        {
            switch (type)
            {
                case UnitType.AngleFraction1000:
                    switch (this.UnitSystem)
                    {
                        case UnitSystems.Metric:
                            return 1000.0; // thousands of a degree
                        default:
                            return 1000.0; // thousands of a degree
                    }
                case UnitType.AngleFractionShaftDefault:
                    switch (this.UnitSystem)
                    {
                        case UnitSystems.Imperial:
                            return 1000.0; // thousands of a degree
                        default:
                            return 100.0; // hundreds of a degree
                    }

                case UnitType.AngleCustomRefLength:
                    // Needs correction by angle parameter that is the custom reference arm length
                    if (!double.IsNaN(angleParameter))
                    {
                        switch (this.UnitSystem)
                        {
                            case UnitSystems.Metric:
                                return angleParameter; // thousands of a degree
                            default:
                                // The reference length is treated as millimetres and changed to
                                // inches, for example 254 gives 10 inches and so a factor of
                                // 10000.
                                return (angleParameter / INCH_CONVERSION_FACTOR) * 1000; // thousands of a degree
                        }
                    }
                    else
                    {
                        switch (this.UnitSystem)
                        {
                            case UnitSystems.Metric:
                                return 100; // hundreds of a degree
                            default:
                                return 1000; // thousands of a degree
                        }
                    }

                case UnitType.AngleFractionSpindleDefault:
                case UnitType.AngleFractionSquarenessDefault:
                    // Needs correction by angle parameter that is the spindle or reference line's reference arm length
                    if (!double.IsNaN(angleParameter))
                    {
                        switch (this.UnitSystem)
                        {
                            case UnitSystems.Metric:
                                return angleParameter; // thousands of a degree
                            default:
                                return (angleParameter / INCH_CONVERSION_FACTOR) * 1000; // thousands of a degree
                        }
                    }
                    else
                    {
                        return 1000; // thousands of a degree
                    }

                case UnitType.SmallDistance:
                    switch (this.UnitSystem)
                    {
                        case UnitSystems.Metric:
                            return 1;
                        default:
                            // Millimetres to thousandths of an inch, for example 0.0254 mm gives
                            // 1.
                            return 1000.0 / INCH_CONVERSION_FACTOR;
                    }

                case UnitType.LargeDistance:
                case UnitType.VibrationLevel:
                    switch (this.UnitSystem)
                    {
                        case UnitSystems.Metric:
                            return 1;
                        default:
                            // Millimetres to inches, for example 25.4 mm gives 1.
                            return 1.0 / INCH_CONVERSION_FACTOR;
                    }

                case UnitType.BearingCondition:
                    return 1;

                default:
                    // Conversion factor remains 1.0.
                    return 1.0;
            }
        }

        /// <summary>
        /// Clone the instance, for creating a new measurement when the previous is closed.
        /// </summary>
        /// <returns>New object which is independent from this one. </returns>
        public object Clone()
        {
            // Copies the settings only; the culture objects themselves are shared with the source.
            return new UnitConverter { _imperialUnit = this._imperialUnit,
                                       _resolution = this._resolution,
                                       _temperatureUnit = this._temperatureUnit,
                                       _unit = this._unit,
                                       _defaultUnitType = this._defaultUnitType,
                                       InputCulture = this._inputCulture,
                                       OutputCulture = this._outputCulture
            };
        }
    }

}
