/*
 * Builds a report bar chart of a parallelism measurement with ReportChart.Draw, titled with the
 * chart type's name.
 */
using System.Collections.Generic;
using System.Drawing;
using EasyLink.Program.Summary;
using Measurements.Parallelity;

namespace EasyLink.Program.UI.Paralellity
{
    /// <summary>
    /// Report picture of a parallelism measurement: one bar per point (its y value), labelled
    /// with the point's name.
    /// </summary>
    public class ParalellityVisual : ProgramTopVisual
    {
        public enum CHARTYPE { ALL }

        public ParalellityAligment myData;

        public ParalellityVisual(ParalellityAligment newData, int width, int height)
        {
            myData = newData;
        }

        public Bitmap GetImage(int width, int height, Color background, CHARTYPE type)
        {
            List<string> labels = new List<string>();
            List<double> values = new List<double>();
            // Makes one bar per point in index order, labelled with the point's name. Its y value
            // is converted with UnitType.AngleFractionRollDefault, not a unit the caller chooses.
            for (int i = 0; i < myData.Count; i++)
            {
                labels.Add(myData[i].name);
                values.Add(myData.UnitConverter.ToOutput(Measurements.UnitType.AngleFractionRollDefault, myData[i].y));
            }
            return ReportChart.Draw(width, height, background, type.ToString(), labels, values);
        }
    }
}
