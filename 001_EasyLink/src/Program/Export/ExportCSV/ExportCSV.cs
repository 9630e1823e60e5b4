/*
 * Turns one measurement XML file into a single CSV line. Save loads the file to read its
 * application id, looks that id up in Default.PrgStrTrans to get the program name, and picks the
 * matching ExportCSVCommon subclass. It then asks that subclass for the body fields and puts the
 * header from WriteHeader in front of them. GetLine loads the file again and stores the
 * measurement in myMeasurement, which WriteHeader reads, so the header can only be built after
 * GetLine has run. The result is written with one WriteLine, replacing any existing output.
 */
using System;
using System.IO;
using Measurements;
using EasyLink.Message;
using EasyLink.Information;

namespace EasyLink.Program.Export.ExportCSV
{
    class ExportCSV
    {
        /// <summary>
        /// Program name for the current file. Save clears and sets it; WriteHeader writes it as the
        /// fourth header field.
        /// </summary>
        string PrgName = "";

        /// <summary>
        /// Export all common values for all measurements to the csv string
        /// </summary>
        /// <param name="myData"></param>
        /// <returns></returns>
        private string WriteHeader(Measurements.Measurement myData)
        {
            string s, d;
            string resultat = "";
            string nameString = "";

            resultat = "";
            // The header is two fixed fields, then name, program, date as yy.MM.dd and time as
            // HH:mm (both in invariant culture), unit system, serials and temperature range, all
            // joined by ', '.
            resultat += "WEL 3.0";
            resultat += ", 20";
            resultat += ", " + myData.MeasurementName;
            resultat += ", " + PrgName;
            resultat += ", " + myData.Time.ToString("yy.MM.dd", System.Globalization.CultureInfo.InvariantCulture);
            resultat += ", " + myData.Time.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            // Only Imperial gives inch; every other unit system is written as mm.
            switch (myData.UnitConverter.UnitSystem)
            {
                case Measurements.UnitConverter.UnitSystems.Imperial:
                    resultat += ", inch";
                    break;
                default:
                    resultat += ", mm";
                    break;
            }
            // The box serial followed by every non-blank detector serial, separated by slashes.
            // E.g. box B1 with detectors D1, blank, D2 gives B1/D1/D2, and a blank box gives
            // D1/D2. Detector serials are appended untrimmed.
            nameString = myData.BoxSerial.Trim();
            foreach(string det in myData.DetectorSerial)
            {
                if(det.Trim().Length > 0)
                {
                    if(nameString.Length > 0)
                    {
                        nameString += "/" + det;
                    }
                    else
                    {
                        nameString = det;
                    }
                }
            }
            resultat += ", " + nameString;
            s = "";
            // Unit letter added after each temperature: F for Fahrenheit, C for anything else.
            d = "C";
            if (myData.UnitConverter.TemperatureUnit == Measurements.UnitConverter.TemperatureUnits.Fahrenheit)
            {
                d = "F";
            }
            // With both bounds the field reads like '20C / 25C'. With only a maximum it starts
            // with ' / '. With neither bound the field is empty.
            if (myData.MinTemperature != null)
            {
                s += myData.UnitConverter.ToOutputString(Measurements.UnitType.Temperature, myData.MinTemperature) + d;
                if (myData.MaxTemperature != null)
                {
                    s += " / " + myData.UnitConverter.ToOutputString(Measurements.UnitType.Temperature, myData.MaxTemperature) + d;
                }
            }
            else
            {
                if (myData.MaxTemperature != null)
                {
                    s += " / " + myData.UnitConverter.ToOutputString(Measurements.UnitType.Temperature, myData.MaxTemperature) + d;
                }
            }
            resultat += ", " + s;
            return resultat;
        }

        /// <summary>
        /// Save csv file
        /// </summary>
        /// <param name="inFileName">The dcf to export values to csv</param>
        /// <param name="outFileName">The exported csv file name</param>
        /// <returns></returns>
        public Export.ERRORTYPE Save(string inFileName, string outFileName)
        {
            string exportString = "";
            ExportCSVCommon myExportCSV = null;
            Measurements.Measurement myMeasurementInfo = null;

            Stdout.PrintCritical("Input file '" + inFileName, Message.CHANNEL.STDOUTGUI); 
           
            // Stays AppId_None unless the file's AppId is found in the translation table.
            Measurements.Common.DCF_ApplicationID appType = Measurements.Common.DCF_ApplicationID.AppId_None;
            PrgName = "";
            // This load only supplies the AppId; the chosen exporter loads the file again in
            // GetLine.
            myMeasurementInfo = Measurements.Utilities.Xml.MeasurementXml.Load(inFileName);

            foreach (Default.PrgStrTrans_t e in Default.PrgStrTrans)
            {
                if (e.did == myMeasurementInfo.AppId)
                {
                    appType = e.did;
                    PrgName = e.VBCSDName;
                    break;
                }
            }

            // The file's AppId is not in the table at all.
            if (appType == Measurements.Common.DCF_ApplicationID.AppId_None)
            {
                Stdout.PrintCritical(strings.ProgramTypeInputFileNotSupported, Message.CHANNEL.STDOUTGUI);
                return Export.ERRORTYPE.PROGRAM_TYPE_NOT_FOND_IN_INPUTFILE;
            }

            // The AppId is in the table but has an empty program name, so CSV export is refused
            // for that type.
            if (PrgName.Length < 1)
            {
                Stdout.PrintCritical(strings.ProgramTypeNotSupportedForCSVExport, Message.CHANNEL.STDOUTGUI);
                return Export.ERRORTYPE.PROGRAM_TYPE_NOT_SUPPORTED;
            }

            try
            {
                // Only these four application types have an exporter. Any other id leaves
                // myExportCSV null, which returns PROGRAM_TYPE_NOT_SUPPORTED.
                switch (myMeasurementInfo.AppId)
                {
                    case Measurements.Common.DCF_ApplicationID.AppId_ShaftVertical:
                        {
                            myExportCSV = new ExportCSVVerticalShaftMeasurement();
                        }
                        break;
                    case Measurements.Common.DCF_ApplicationID.AppId_Values:
                        myExportCSV = new ExportCSVValueMeasurement();
                        break;
                    case Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal:
                        myExportCSV = new ExportCSVHorizontalShaftMeasurement();
                        break;
                    case Measurements.Common.DCF_ApplicationID.AppId_FlangeFlatness:
                        myExportCSV = new ExportCSVFlangeFlatnessMeasurement();
                        break;
                }
            }
            catch (Exception e)
            {
                Stdout.PrintCritical(strings.ErrorWhileReadingFile, Message.CHANNEL.STDOUTGUI);
                Stdout.PrintCritical(e.ToString(), Message.CHANNEL.STDOUTGUI);
            }

            if (myExportCSV == null)
            {
                return Export.ERRORTYPE.PROGRAM_TYPE_NOT_SUPPORTED;
            }

            // GetLine must run before WriteHeader, because it sets the myMeasurement that the
            // header reads. Each body field starts with ', ', so the body follows straight on from
            // the header. Exceptions from either call are not caught here.
            exportString = myExportCSV.GetLine(inFileName);
            exportString = WriteHeader(myExportCSV.myMeasurement) + exportString;

            Stdout.PrintCritical("Output file '" + outFileName, Message.CHANNEL.STDOUTGUI);
            // Passing append false overwrites any existing output file.
            using (StreamWriter sw = new StreamWriter(outFileName, false))
            {
                sw.WriteLine(exportString);
            }

            return Export.ERRORTYPE.OK;
        }
    }
}
