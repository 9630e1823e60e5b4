/*
 * Holds one vibrometer reading for a position and axis: three nullable measured values plus device
 * and box details kept as strings. Reset clears these fields only when there is no owning
 * Vibrometer or its SaveLoad reports no opened file. DeepCopy copies the reading fields onto
 * another point, leaving that point's position, axis and owner alone.
 */
namespace Measurements.Vibrometer
{
    public class VibrometerMeasurementPoint
    {
        private Vibrometer _application;
        private int? _position;
        private VibrometerPointAxis _axis;

        // ===============================================================
        public double? VibrometerValueG;
        public double? VibrometerValueLPMillimeterS;
        public double? VibrometerValueHPMillimeterS;
        public int? VibrometerSerial;
        public string VibrometerType;
        public string VibrometerSoftwareVersion;
        public string BoxBatteryLevel;
        public string BoxTemperature;
        public string TimeStamp;
        // ===============================================================

        public VibrometerMeasurementPoint ()
        {            
            Reset();
        }

        public VibrometerMeasurementPoint (Vibrometer application, int? position, VibrometerPointAxis axis)
        {
            // Reset runs before _application is assigned, so here the owner is still null and both
            // constructors start with cleared fields.
            Reset ();
            _application = application;
            _position = position;
            _axis = axis;
        }        

        public bool HasValues
        {
            get { 
                // True only when all three measured values are set; serial and the text fields are
                // not checked.
                return VibrometerValueG.HasValue && VibrometerValueLPMillimeterS.HasValue && VibrometerValueHPMillimeterS.HasValue;                 
            }
        }       

        public int? Position { get { return _position; } }

        public VibrometerPointAxis Axis { get { return _axis; } }
        public void Reset()
        {
            // When the owner has a file open, Reset leaves every field unchanged.
            if (_application == null || !_application.SaveLoad.IsOpenedFile)
            {
                VibrometerValueG = VibrometerValueLPMillimeterS = VibrometerValueHPMillimeterS = null;
                VibrometerSerial = null;
                // Text fields are cleared to empty strings, not null.
                VibrometerType = VibrometerSoftwareVersion = BoxBatteryLevel = BoxTemperature = TimeStamp = "";
            }
        }

        /// <summary>
        /// Overwrites every reading field of destination, nulls included.
        /// </summary>
        public void DeepCopy (VibrometerMeasurementPoint destination)
        {
            destination.VibrometerValueG = VibrometerValueG;
            destination.VibrometerValueLPMillimeterS = VibrometerValueLPMillimeterS;
            destination.VibrometerValueHPMillimeterS = VibrometerValueHPMillimeterS;
            destination.VibrometerSerial = VibrometerSerial;
            destination.VibrometerType = VibrometerType;
            destination.VibrometerSoftwareVersion = VibrometerSoftwareVersion;
            destination.BoxBatteryLevel = BoxBatteryLevel;
            destination.BoxTemperature = BoxTemperature;
            destination.TimeStamp = TimeStamp;            
        }
    }
}
