/*
 * Builds the body fields for a flange flatness file: direction, a spare, the circle count and five
 * diameter slots. Then, for every point of every circle in order, it adds a reference flag and the
 * point's raw value. The loaded flange is also stored in myMeasurement for the header.
 */
using System;
using System.Linq;
using Measurements.Utilities.Xml;
using Measurements.FlangeFlatness;

namespace EasyLink.Program.Export.ExportCSV
{
    class ExportCSVFlangeFlatnessMeasurement : ExportCSVCommon
    {
        public override string GetLine(string FilePath)
        {
            FlangeFlatnessXml myXml = new FlangeFlatnessXml();
            string resultat = "";
            FlangeFlatness myFlange = myXml.Load(FilePath);

            myMeasurement = myFlange;

            // The format has exactly five diameter slots. This exception is not caught in this
            // class or its caller in ExportCSV.Save, so it ends the export of this file.
            if (myFlange.Circles.Count() > 5)
            {
                throw new Exception("This flange contain more than 5 circles which this csv format can not handle");
            }

            // Clockwise gives cw; otherwise the field is written as spare.
            if (myFlange.Config.MeasureClockWise) resultat += ", cw"; else resultat += ", spare";
            resultat += ", spare";

            resultat += ", " + myFlange.Circles.Count().ToString();
            // Unused slots are padded with 0, e.g. three circles give their three diameters
            // followed by ', 0, 0'.
            for (int i = 0; i < 5;i++ )
            {
                if(i < myFlange.Circles.Count())
                {
                    resultat += ", " + myFlange.UnitConverter.ToOutputString(Measurements.UnitType.LargeDistance, myFlange.Circles[i].Diameter);
                }
                else
                {
                    resultat += ", 0";
                }
            }

            foreach (FlangeCircle circle in myFlange.Circles)
            {
                bool iscalc = false;
                foreach (FlangePoint point in circle.Points)
                {
                    iscalc = false;
                    // A point gets flag 1 if it is one of the up to three reference points that
                    // are set, so the same point number on another circle is not flagged.
                    if (myFlange.ReferenceHandler.ReferencePoint1 != null)
                    {
                        if (myFlange.ReferenceHandler.ReferencePoint1 == point) iscalc = true;
                    }
                    if (myFlange.ReferenceHandler.ReferencePoint2 != null)
                    {
                        if (myFlange.ReferenceHandler.ReferencePoint2 == point) iscalc = true;
                    }
                    if (myFlange.ReferenceHandler.ReferencePoint3 != null)
                    {
                        if (myFlange.ReferenceHandler.ReferencePoint3 == point) iscalc = true;
                    }

                    if(iscalc)
                    {
                        resultat += ", 1";
                    }
                    else
                    {
                        resultat += ", 0";
                    }

                    // The raw reading is exported, not a value derived from the references.
                    resultat += ", " + myFlange.UnitConverter.ToOutputString(Measurements.UnitType.SmallDistance, point.RawValue);
                }
            }

            return resultat;
        }
    }
}
