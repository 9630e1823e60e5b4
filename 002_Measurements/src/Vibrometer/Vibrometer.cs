/*
 * A vibration measurement built on Measurement. Its constructor creates the measurement point grid
 * and an XML save and load helper, both given this instance, and it holds an optional RPM.
 */
using System;

using Measurements.Utilities.Xml;
using YAXLibCE;

namespace Measurements.Vibrometer
{
    public class Vibrometer : Measurement
    {   
        private VibrometerMeasurementPoints _measurementPoints;
        private double? _RPM;
        private VibrometerXml _saveLoad;

        
        public Vibrometer()
        {
            _measurementPoints = new VibrometerMeasurementPoints(this);
            _saveLoad = new VibrometerXml(this);
        }

        public VibrometerMeasurementPoints MeasurementPoints
        {
            get { return (_measurementPoints); }
        }

        public double? RPM
        {
            get
            {
                return (_RPM);
            }
            set
            {
                // Zero is stored as null, so a zero speed reads back as no value, while a null
                // input stays null.
                if (value.Equals(0.0))
                    value = null;

                _RPM = value;
            }
        }

        public VibrometerXml SaveLoad
        {
            get { return (_saveLoad); }
        }




      

    }
}
