/*
 * Builds the body fields for a machine train file: two spares and an /S marker. Then comes one
 * block for each machine after the first that has more than one active foot pair, paired with the
 * coupling at the same index. Each block holds the machine's name, three coupling distances, and
 * the first and last foot values, offset and angle for each direction. It ends with the coupling's
 * thermal compensation values.
 */
using System;
using System.Text;
using Measurements.Utilities.Xml;
using Measurements.Shaft.Train;

namespace EasyLink.Program.Export.ExportCSV
{
    class ExportCSVTrainMeasurement : ExportCSVCommon
    {
        public override string GetLine(string FilePath)
        {
            byte[] ba = new byte[1];
            string name;
            string resultat = "";
            TrainMeasurementXml myXml = null;
            TrainCalc myTrainCalc = null;
            TrainCoupling myCoupling = null;

            // The loaded train is also stored in the base myMeasurement, so the header uses it.
            myXml = TrainMeasurementXml.LoadFromFile(FilePath, null);
            myMeasurement = myXml;

            resultat += ", spare";

            resultat += ", spare";

            resultat += ", /S";

            myTrainCalc = myXml.Train.PopulateCalcObject(true);

            // Starting at 1 pairs Couplings[n] with machine n; machine 0 never gets a block.
            for( int n = 1; n < myXml.Train.Count;n++)
            {
                int offs = 0;
                myCoupling = myTrainCalc.Couplings[n];

                // Machines with one active foot pair or none are skipped and add no fields.
                if (myXml.Train[n].ActiveFeetpair > 1)
                {
                    offs = 0;
                    // offs is the index of this machine's first foot in the flat Feet list: the
                    // sum of the active pairs of all earlier machines. E.g. machines with 2 and 3
                    // pairs give offs 2 for n = 1, so the first foot is Feet[2] and the last is
                    // Feet[4].
                    for (int ii = 0; ii < n; ii++)
                    {
                        offs += myXml.Train[ii].ActiveFeetpair;
                    }


                    // The fallback name is the ASCII capital letter at 65 + n - 1, so machine 1 is
                    // A and machine 2 is B. It is used only when GetMachineName returns an empty
                    // name.
                    ba[0] = Convert.ToByte(65 + n - 1);
                    name = EasyLink.Program.UI.MachineTrain.MachineTrainVisual.GetMachineName(myXml, n);
                    if (name.Length < 1)
                    {
                        name = ASCIIEncoding.ASCII.GetString(ba);
                    }

                    resultat += ", /" + name;
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myCoupling.DistanceS);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myCoupling.DistanceC);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myCoupling.DistanceM);

                    // Foot values are formatted as LargeDistance, unlike the coupling offsets.
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myTrainCalc.Feet[offs].HorizontalValue);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myTrainCalc.Feet[offs + myXml.Train[n].ActiveFeetpair - 1].HorizontalValue);

                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myCoupling.HorizontalOffset);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myCoupling.HorizontalAngle);

                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myTrainCalc.Feet[offs].VerticalValue);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myTrainCalc.Feet[offs + myXml.Train[n].ActiveFeetpair - 1].VerticalValue);

                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myCoupling.VerticalOffset);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myCoupling.VerticalAngle);

                    // Thermal compensation here is written offset before angle for each direction.
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myCoupling.ThermalCompensation.HorizontalOffset);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myCoupling.ThermalCompensation.HorizontalAngle);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, myCoupling.ThermalCompensation.VerticalOffset);
                    resultat += ", " + myXml.UnitConverter.ToOutputString(Measurements.UnitType.AngleFractionShaftDefault, myCoupling.ThermalCompensation.VerticalAngle);
                }
            }

            return resultat;
        }
    }
}
