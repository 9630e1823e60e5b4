/*
 * Builds the body fields for a horizontal shaft alignment file: two spares and four distances.
 * Then, for each direction, come the offset, the angle, and the first and last movable foot
 * values, followed by four thermal compensation values. The loaded alignment is also stored in the
 * base myMeasurement for the header.
 */
using System;
using System.Linq;
using Measurements.Utilities.Xml;
using Measurements.Shaft.Horizontal;

namespace EasyLink.Program.Export.ExportCSV
{
    class ExportCSVHorizontalShaftMeasurement : ExportCSVCommon
    {
        public override string GetLine(string FilePath)
        {
            double d;
            string resultat = "";
            HorizontalXml myXml = new HorizontalXml();
            HorizontalShaftAlignment myMeasurement = null;

            myMeasurement = myXml.Load(FilePath);
            // The local variable hides the base field, so this. is needed to hand the measurement
            // to WriteHeader.
            this.myMeasurement = myMeasurement;

            resultat += ", spare";
            resultat += ", spare";
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myMeasurement.Distances.DistanceSM);
            // Foot distances are written relative to DistanceSM, e.g. DistanceSM 100 with feet at
            // 300 and 800 gives 200 and 700. MovableFeet must hold at least one foot; with exactly
            // one, the first and last fields are equal.
            d = (myMeasurement.Distances.MovableFeet[0].Distance - myMeasurement.Distances.DistanceSM);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, d);
            d = (myMeasurement.Distances.MovableFeet[myMeasurement.Distances.MovableFeet.Count() - 1].Distance - myMeasurement.Distances.DistanceSM);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, d);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myMeasurement.Distances.DistanceSC);

            // Horizontal offset and angle, then the first and last foot values in that direction;
            // the vertical block below uses the same order.
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.HorizontalOffset);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myMeasurement.HorizontalAngle);

            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.Feet.GetMovableHorizontalFootValue(0));
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.Feet.GetMovableHorizontalFootValue(myMeasurement.Distances.MovableFeet.Count() - 1));

            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.VerticalOffset);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myMeasurement.VerticalAngle);

            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.Feet.GetMovableVerticalFootValue(0));
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.Feet.GetMovableVerticalFootValue(myMeasurement.Distances.MovableFeet.Count() - 1));

            // Thermal compensation is written angle before offset, the reverse of the measured
            // values above.
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myMeasurement.ThermalCompensation.HorizontalAngle);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.ThermalCompensation.HorizontalOffset);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myMeasurement.ThermalCompensation.VerticalAngle);
            resultat += ", " + myMeasurement.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myMeasurement.ThermalCompensation.VerticalOffset);

            return resultat;
        }
    }
}
