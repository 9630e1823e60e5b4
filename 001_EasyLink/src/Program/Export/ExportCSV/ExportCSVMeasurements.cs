/*
 * Builds CSV field strings for two kinds of measurement files. Each GetLine loads its file through
 * an XML loader, stores the result in the inherited myMeasurement field and returns a string of
 * fields, each prefixed with ", ", so the text starts with a separator. Value measurements produce
 * a variable number of fields that depends on the sample and point counts. Vertical shaft
 * measurements produce a fixed layout that ends in eight bolt-angle columns.
 */
using System.Linq;
using Measurements;


namespace EasyLink.Program.Export.ExportCSV
{
   /// <summary>
   /// Export of value measurement to CSV
   /// </summary>
   class ExportCSVValueMeasurement : ExportCSVCommon
   {
      /// <summary>
      /// Gets the CSV line
      /// </summary>
      /// <param name="FilePath">File path to the measurement</param>
      /// <returns>CSV line</returns>
      public override string GetLine(string FilePath)
      {
         string currentLine = "";

         Measurements.Values.ValuesAligment myMeasurement = null;
         Measurements.Utilities.Xml.ValuesXml myXml = new Measurements.Utilities.Xml.ValuesXml();
         myMeasurement = myXml.Load(FilePath);

         this.myMeasurement = myMeasurement;


         currentLine += ", spare";
         currentLine += ", spare";
         currentLine += ", " + myMeasurement.Distance.ToString();
         // The sample count comes before the per-sample data. Each sample then adds its own point
         // count and five fields per point. For example, two samples with 3 and 4 points add 2 +
         // (3 + 4) × 5 = 37 fields after this count.
         currentLine += ", " + myMeasurement.samples.Count().ToString(); // ., Number Off Calculations
         
         // For every calculation
         for (int i = 0; i < myMeasurement.samples.Count(); i++)
         {
            // Every sample is cast to StraightnessCalculations. A sample of any other type throws
            // InvalidCastException, and the whole line is lost.
            currentLine += ", " + ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints.Count.ToString();

            for (int j = 0; j < ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints.Count; j++)
            {
               currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.SmallDistance, ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints[j].Distance);
               currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.AngleDegreesInclinometer, ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints[j].Angle);
               
               // The reference-point flag is written as 1 or 0 rather than as true or false.
               if (((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints[j].IsReferencePoint)
               {                  
                  currentLine += ", 1";
               }
               else
               {
                  currentLine += ", 0";
               }

               // Raw sensor values use UnitType.None, so they are formatted without a unit
               // conversion.
               currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.None, ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints[j].VerticalRawValue);
               currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.None, ((Measurements.Straightness.StraightnessCalculations)myMeasurement.samples[i]).MeasurementPoints[j].HorizontalRawValue);
            }
         }


         return currentLine;
      }
   } // End of class

   /// <summary>
   /// Export of vertical shaft measurement to CSV
   /// </summary>
   class ExportCSVVerticalShaftMeasurement : ExportCSVCommon
   {
      /// <summary>
      /// Gets the CSV line
      /// </summary>
      /// <param name="FilePath">File path to the measurement</param>
      /// <returns>CSV line</returns>
      public override string GetLine(string FilePath)
      {
         string currentLine = "";
         int i = 0;
         int bolts = 0;

         Measurements.Shaft.Vertical.QUABETRO_ShaftAlignmentFlangeMounted myMeasurement = Measurements.Utilities.Xml.VerticalShaftXml.Load(FilePath);

         this.myMeasurement = myMeasurement;

         // The first two columns are fixed text, "cw" and "spare", which keeps the field positions
         // in step with the other export layouts.
         currentLine += ", cw"; // ., config
         currentLine += ", spare";
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.SmallDistance, myMeasurement.DistanceSM);
         currentLine += ", " + myMeasurement.FlangeBolts.ToString(); // ., Number of Bolts
         currentLine += ", " + myMeasurement.DiameterCoupling.ToString(); // ., Diameter of Coupling
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.SmallDistance, myMeasurement.DistanceSC);
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.SmallDistance, myMeasurement.Offset3To9);
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.AngleFractionShaftDefault, myMeasurement.Angle3To9);
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.SmallDistance, myMeasurement.Offset6To12);
         currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.AngleFractionShaftDefault, myMeasurement.Angle6To12);

         bolts = myMeasurement.FlangeBolts;
         if (bolts < 8) bolts = 8;
         
         // Exactly eight bolt columns are always written. Bolts 1 to FlangeBolts get their angle
         // (GetBoltAngle takes a 1-based index), and the remaining columns get "0". For example, 6
         // bolts give six angles and then two zeros, while 12 bolts give only the first eight
         // angles.
         for (i = 0; i < 8; i++)
         {
            if (i < myMeasurement.FlangeBolts)
            {
               currentLine += ", " + myMeasurement.UnitConverter.ToOutputString(UnitType.None, myMeasurement.GetBoltAngle(i + 1));
            }else
            {
               currentLine += ", 0";
            }
         }
         
         return currentLine;
      }
   } // End of class

} // End of namspace
