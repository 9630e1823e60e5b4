/*
 * Holds the measurement data that a file node shows and prints, read from the file itself.
 * AddDataToChild loads an XML file through MeasurementXml.Load into the F properties. It then
 * chooses the display name of the node and sets the node up through InitDataToChild2. Its result
 * says whether the file counts as valid.
 */
using System;

using Measurements;
using Measurements.Utilities;
using System.Windows;
using static Measurements.UnitConverter;
using EasyLink.Message;
using EasyLink.Information;
using Measurements.Utilities.Xml;

namespace EasyLink.Extra
{
    class TreeFile : TreeEasyLink
    {
        #region "Read Only Properties"

        /// <summary>
        /// These defaults stay whenever no XML data is read: no operator, the time the object was
        /// created, no application, and metric units.
        /// </summary>
        private string _FOperator = "";
        private DateTime _FDate = System.DateTime.Now;
        private Measurements.Common.DCF_ApplicationID _FProgram = Measurements.Common.DCF_ApplicationID.AppId_None;
        private string _FName = "";
        private UnitSystems _FUnit = UnitSystems.Metric;
        private string _FBarcode = "";
        private string _FMeasureID = "";
        private string _FBoxID = "";

        #endregion
        #region "Properties"

        public string FOperator
        {
            get { return _FOperator; }
            set { _FOperator = value; }
        }
        public DateTime FDate
        {
            get { return _FDate; }
            set { _FDate = value; }
        }
        public Measurements.Common.DCF_ApplicationID FProgram
        {
            get { return _FProgram; }
            set { _FProgram = value; }
        }
        public string FName
        {
            get { return _FName; }
            set { _FName = value; }
        }
        public UnitSystems FUnit
        {
            get { return _FUnit; }
            set { _FUnit = value; }
        }
        public string FBarcode
        {
            get { return _FBarcode; }
            set { _FBarcode = value; }
        }
        private string FMeasureID
        {
            get { return _FMeasureID; }
            set { _FMeasureID = value; }
        }
        public string FBoxID
        {
            get { return _FBoxID; }
            set { _FBoxID = value; }
        }
        #endregion

        /// <summary>
        /// Returns true for a PDF file and the IsValidAppId result for a loaded XML file. Otherwise
        /// it returns false, because measurement stays null and the exception this raises is
        /// caught.
        /// </summary>
        public bool  AddDataToChild(string filePath, TREEICON iconType)
        {
            bool retVal = false;
            try
            {
                Measurement measurement = null;
                string fileName = string.Copy(System.IO.Path.GetFileName(filePath));
                if ((System.IO.Path.GetExtension(filePath)).ToUpper().Equals(".XML"))
                {
                    try
                    {

                        measurement = MeasurementXml.Load(filePath);
                        FOperator = measurement.Operator;
                        // A measurement without a time falls back to the creation time of the
                        // file.
                        if (measurement.Time != DateTime.MinValue) FDate = measurement.Time; else FDate = System.IO.File.GetCreationTime(filePath);
                        FProgram = measurement.AppId;
                        FName = measurement.MeasurementName;
                        FUnit = measurement.UnitConverter.UnitSystem;
                        FBarcode = measurement.EAN;
                        FBoxID = measurement.BoxSerial;
                    }
                    catch { }

                    // When loading failed or the measurement has no name, FName is empty, and the
                    // node is named after the file instead.
                    FName = FName.Trim();
                    if (FName.Length > 0)
                    {
                        InitDataToChild2(FName, fileName, TreeEasyLink.LEVELTYPE.FILE, filePath, iconType);
                    }
                    else
                    {
                        InitDataToChild2(System.IO.Path.GetFileName(filePath), fileName, TreeEasyLink.LEVELTYPE.FILE, filePath, iconType);
                    }
                }
                else
                {
                    InitDataToChild2(System.IO.Path.GetFileName(filePath), fileName, TreeEasyLink.LEVELTYPE.FILE, filePath, iconType);

                }
                // PDF files are accepted without reading any measurement.
                if ((System.IO.Path.GetExtension(filePath)).ToUpper().Equals(".PDF")) return true;

              retVal = Information.Default.IsValidAppId((int)measurement.AppId);
            } catch { }

            return retVal;
        }


    }
}
