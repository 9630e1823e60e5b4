/*
 * Base class for the per-type exporters. GetLine returns a file's body fields, and subclasses also
 * load the file into myMeasurement for the header.
 */
using Measurements.Utilities.Xml;

namespace EasyLink.Program.Export.ExportCSV
{
    class ExportCSVCommon
    {
        public Measurements.Measurement myMeasurement = null;

        public virtual string GetLine(string inFileName)
        {
            return "";
        }

        /// <summary>
        /// Joins all detector serials with '/', empty ones included. Returns an empty string when
        /// nothing is loaded.
        /// </summary>
        public string GetDetectorSerial()
        {
            if (myMeasurement == null)
            {
                return "";
            }

            string resultat = "";
            foreach (string serial in myMeasurement.DetectorSerial)
            {
                if (resultat.Length > 0)
                {
                    resultat += "/";
                }
                resultat += serial;
            }

            return resultat;
        }
    }
}
