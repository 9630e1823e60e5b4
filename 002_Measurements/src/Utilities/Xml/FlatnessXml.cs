/*
 * Loads a flatness measurement from a stream, file or string, and writes one back in the older
 * element-based XML layout. Loading first tries to deserialize the whole object with the YAXLib
 * serializer helper. On any failure it rewinds and parses the older layout, where LoadPoint
 * gathers points into tpList and the grid size and spacing are kept in instance fields.
 * CreateFlatnessData then checks that every grid cell has a point and builds the Flatness with its
 * points, detector readings and reference points. SaveFromValue also uses it, turning samples from
 * a values measurement into a flatness before Save writes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

using Measurements.Common;
using Measurements.Flatness;
using Measurements.Values;

namespace Measurements.Utilities.Xml
{
    using Flatness = Measurements.Flatness.Flatness;

    public class FlatnessXml : XmlUtils
    {
     
        /// <summary>
        /// Holds one point, read from the old format or built by SaveFromValue, until
        /// CreateFlatnessData turns it into a FlatnessPoint. double.MinValue in x, y or z means not
        /// given: x and y are then derived from the grid spacing, and LoadPoint never adds a point
        /// without z.
        /// </summary>
        public class TempPoint
        {
            public bool isref = false;
            public double x = double.MinValue;
            public double y = double.MinValue;
            public double z = double.MinValue;

            /// <summary>
            /// Zero-based grid position; -1 means unset.
            /// </summary>
            public int xIndex = -1;
            public int yIndex = -1;

			/// <summary>
			/// Detector and box readings are kept as text and are parsed only in
			/// CreateFlatnessData, which skips any text that fails to parse.
			/// </summary>
			public string DetectorType = "";
			public string DetectorSerialNumber = "";
			public string DetectorBatteryLevel = "";
			public string DetectorTemperature = "";
			public string DetectorVersion = "";

			public string BoxBatteryLevel = "";
			public string BoxTemperature = "";

			public DateTime time = DateTime.Now;
        }
        /// <summary>
        /// Number of grid points along each axis. This is the largest one-based index seen while
        /// loading, or the counts given to SaveFromValue; the start value of 1 gives at least a 1
        /// by 1 grid.
        /// </summary>
        private int maxXIndex = 1;
        private int maxYIndex = 1;

        /// <summary>
        /// Grid span along each axis from flatness_data; CreateFlatnessData turns MinValue, or any
        /// value not above zero, into 100.
        /// </summary>
        private double distanceX = double.MinValue;
        private double distanceY = double.MinValue;
        private string MeasurementID = "";
        DateTime currTime = DateTime.Now;

        /// <summary>
        /// Points gathered by LoadPoint or SaveFromValue and consumed by CreateFlatnessData.
        /// </summary>
        private List<TempPoint> tpList = new List<TempPoint>();

		/// <summary>
		/// Throws unless every cell of the maxXIndex by maxYIndex grid has at least one point in
		/// tpList. Example: a 3 by 2 grid needs points at x indices 0 to 2 and y indices 0 to 1,
		/// six cells in all. It then builds the Flatness, copies the common measurement data onto
		/// it, converts each TempPoint and sets the reference points.
		/// </summary>
		private Flatness CreateFlatnessData(Measurement myMeasurement)
		{
			bool found = false;
			int refcnt = 0;
			Flatness localFlatness = null;
			FlatnessPoint ref1 = null;
			FlatnessPoint ref2 = null;
			FlatnessPoint ref3 = null;

			//Check that the points are correct
			for (int i = 0; i < maxXIndex; i++)
			{
				for (int j = 0; j < maxYIndex; j++)
				{
					found = false;
					for (int p = 0; p < tpList.Count; p++)
					{
						if (tpList[p].xIndex == i && tpList[p].yIndex == j)
						{
							found = true;
							break;
						}
					}

					//Point has not been found, throw error...
					if (!found)
						throw new Exception("Not all measurepoints was found");
				}
			}

			//Make flatness
			if (distanceX <= 0)
				distanceX = 100;

			if (distanceY <= 0)
				distanceY = 100;

			//All indexes start at 0 
			localFlatness = new Flatness(maxXIndex, maxYIndex, distanceX, distanceY);
			myMeasurement.CopyTo(localFlatness);

			refcnt = 0;
			// References are counted first because only exactly one or exactly three reference
			// points are applied; with any other count the cleared handler gets no reference.
			for (int i = 0; i < tpList.Count; i++)
			{
				if (tpList[i].isref)
					refcnt++;
			}

			//Take into account multi-ref
			localFlatness.ReferenceHandler.Clear();

			//Trigger the creation of the array...
			var fpc = localFlatness.PointsArray;

			for (int i = 0; i < tpList.Count; i++)
			{
				double x, y;

				// Grid spacing example: distanceX 100 and maxXIndex 3 give 100 / 2 = 50 per step,
				// so xIndex 2 lands at x = 100; with a single column, x is 0.
				if (tpList[i].x > double.MinValue)
				{
					x = tpList[i].x;
				}
				else if (maxXIndex > 1)
				{
					x = distanceX / (maxXIndex - 1);
					x *= tpList[i].xIndex;
				}
				else
				{
					x = 0;
				}

				if (tpList[i].y > double.MinValue)
				{
					y = tpList[i].y;
				}
				else if (maxYIndex > 1)
				{
					y = distanceY / (maxYIndex - 1);
					y *= tpList[i].yIndex;
				}
				else
				{
					y = 0;
				}

				FlatnessPoint Fp = new FlatnessPoint(x, y, localFlatness.ReferenceHandler);
				// The point keeps its grid position, which Save writes back and callers match on.
				Fp.XIndex = tpList[i].xIndex;
				Fp.YIndex = tpList[i].yIndex;
				GeoDetectorValue gdV = new GeoDetectorValue();
				gdV.vertical = tpList[i].z;
				// Each reading is parsed on its own, so bad or empty text leaves only that field
				// at its default and the other fields still load.
				try
				{
					gdV.serialNumber = int.Parse(tpList[i].DetectorSerialNumber);
				}
				catch { }
				try
				{
					// Numbers are parsed with the culture field inherited from XmlUtils.
					gdV.batteryLevel = double.Parse(tpList[i].DetectorBatteryLevel, culture);
				}
				catch { }
				try
				{
					gdV.temperature = double.Parse(tpList[i].DetectorTemperature, culture);
				}
				catch { }
				try
				{
					gdV.detectorSoftwareVersion = new Version(tpList[i].DetectorVersion);
				}
				catch { }
				try
				{
					gdV.boxBatteryLevel = double.Parse(tpList[i].BoxBatteryLevel, culture);
				}
				catch { }
				try
				{
					gdV.boxTemperature = double.Parse(tpList[i].BoxTemperature, culture);
				}
				catch { }
				Fp.Values.Add(gdV);

				localFlatness.SetPoint(tpList[i].xIndex, tpList[i].yIndex, Fp);

				if (tpList[i].isref)
				{
					if (refcnt == 1)
					{
						ref1 = Fp;
					}
					else if (refcnt == 3)
					{
						ref3 = ref2;
						ref2 = ref1;
						ref1 = Fp;
					}
				}
			}

			if (refcnt == 1 && ref1 != null)
			{
				localFlatness.ReferenceHandler.SetSingleReferencePoint(ref1);
			}
			else if (refcnt == 3 && ref1 != null && ref2 != null && ref3 != null)
			{
				localFlatness.ReferenceHandler.SetThreeReferencePoints(ref1, ref2, ref3);
			}

			return localFlatness;
		}


        public Flatness LoadFromString(string str)
        {
            using (MemoryStream myMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                return LoadFromStream(myMemoryStream);
            }
        }

        public Flatness Load(string filename)
        {
            using (FileStream myFileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Flatness localFlatness = LoadFromStream(myFileStream);
                localFlatness.FilePath = filename;
                return localFlatness;
            }
        }

        /// <summary>
        /// Tries the serialized object format first. Any exception there, including a failed cast
        /// or setup, falls back to the old element format.
        /// </summary>
        public Flatness LoadFromStream(Stream stream)
        {
			//Very simple version, in saveSection all relevant data is contained in the XML.
			//Backwards compatibility - if we could not load new format, try old format
			try
			{
				StreamReader myFileReader = new StreamReader(stream);
				string strXML = myFileReader.ReadToEnd();
				Flatness f = (Flatness)YAXLibSerializerUtils.DeserializeFromString(strXML, typeof(Flatness));

				f.SetupAfterLoad(false);

				return f;
			}
			catch { } //We don't know whether new or old format

			// ReadToEnd has consumed the stream, so it is rewound before the old-format reader
			// starts; the stream must support seeking.
			stream.Seek(0, SeekOrigin.Begin); //Reset for backup 
			return LoadOldFormatFromStream(stream);
		}



		/// <summary>
		/// Reads the common header with MeasurementXml and rewinds. It then walks the measurements
		/// element to fill distanceX, distanceY, the grid size and tpList before CreateFlatnessData
		/// builds the result.
		/// </summary>
		public Flatness LoadOldFormatFromStream(Stream stream)
		{
			Measurement tempMeasurement = null;

			tempMeasurement = MeasurementXml.LoadFromStream(stream);
			stream.Position = 0;

			// Default time for points that carry no time element of their own.
			currTime = tempMeasurement.Time;

			XmlTextReader myXmlReader = new XmlTextReader(stream);
			myXmlReader.XmlResolver = null;

			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					switch (myXmlReader.Name.Trim().ToLower())
					{
						case "measurements":
							LoadMeasurements(myXmlReader.ReadSubtree(), ref tempMeasurement);
							break;
					}
				}
			}

			return CreateFlatnessData(tempMeasurement);
		}


		#region OLD Loading code, parsing
		private void LoadMeasurements(XmlReader myXmlReader, ref Measurement myMeasurement)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "header":
                            LoadHeader(myXmlReader.ReadSubtree());
                            break;
                        case "measurement":
                            if (myXmlReader.HasAttributes)
                            {
                                // GetAttribute returns null when the attribute is absent, so a
                                // measurement element without an id sets MeasurementID to null.
                                MeasurementID = myXmlReader.GetAttribute("id");
                            }
                            LoadMeasurement(myXmlReader.ReadSubtree(), ref myMeasurement);
                            break;
                    }
                }
            }
        }

        private void LoadHeader(XmlReader myXmlReader)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "flatness_data":
                            LoadFlatnessData(myXmlReader.ReadSubtree());
                            break;
                    }
                }
            }
        }

        private void LoadFlatnessData(XmlReader myXmlReader)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {

                        case "distance_x":
                            double? tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                distanceX = (double)tempDouble;
                            break;

                        case "distance_y":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                distanceY = (double)tempDouble;
                            break;
                    }
                }
            }
        }
        private void LoadMeasurement(XmlReader myXmlReader, ref Measurement myMeasurement)
        {

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "point":
                            LoadPoint(myXmlReader.ReadSubtree(), ref myMeasurement);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one point element. Indices in the file are one-based and stored zero-based; the
        /// point is kept only if it has a z value and both file indices are at least 1. Example:
        /// index_x 3, index_y 1 and z 0.02 give xIndex 2 and yIndex 0, and raise maxXIndex to at
        /// least 3.
        /// </summary>
        private void LoadPoint(XmlReader myXmlReader, ref Measurement myMeasurement)
        {
            int XIndex = 0;
            int YIndex = 0;
            TempPoint TP = new TempPoint();
            // -100 marks the indices as unread, so a point lacking index_x or index_y fails the
            // check at the end.
            TP.xIndex = -100;
            TP.yIndex = -100;
            TP.z = double.MinValue;
            TP.time = currTime;

            while (myXmlReader.Read())
            {
                if (myXmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (myXmlReader.Name.Trim().ToLower())
                    {
                        case "index_x":
                            int? tempInteger = ReadIntegerNullable(myXmlReader);
                            // An unreadable value leaves XIndex at its earlier value, which is 0
                            // unless an earlier index_x was read; 0 stores -1 and the point is
                            // dropped.
                            if (tempInteger != null)
                                XIndex = (int)tempInteger;


                            // The largest index read sets the grid size, so one stray large index
                            // makes the grid check in CreateFlatnessData fail.
                            if (XIndex > maxXIndex)
                                maxXIndex = XIndex;

                            TP.xIndex = XIndex - 1;
                            break;
                        case "index_y":
                            tempInteger = ReadIntegerNullable(myXmlReader);
                            if (tempInteger != null)
                                YIndex = (int)tempInteger;

                            if (YIndex > maxYIndex)
                                maxYIndex = YIndex;

                            TP.yIndex = YIndex - 1;
                            break;



                        case "is_ref":
                            TP.isref = false;
                            bool? tempBool = ReadBoolNullable(myXmlReader);
                            if (tempBool != null)
                                TP.isref = (bool)tempBool;
                            break;

                        case "x":
                            double? tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                TP.x = (double)tempDouble;
                            break;

                        case "y":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                TP.y = (double)tempDouble;
                            break;

                        case "z":
                            tempDouble = ReadDoubleNullable(myXmlReader);
                            if (tempDouble != null)
                                TP.z = (double)tempDouble;
                            break;

                        case "time":
                            // An unreadable time keeps the previous currTime. A time read here
                            // also becomes the default for the points that follow.
                            try { currTime = CreateDateTime(myXmlReader); }
                            catch { }
                            TP.time = currTime;
                            break;


						case "type":
							if (ReadString(myXmlReader).Trim().ToLower().Equals("s"))
								TP.DetectorType = "S";
							else
								TP.DetectorType = "M";
							break;

						case "serial":
							TP.DetectorSerialNumber = ReadString(myXmlReader).Trim();
							myMeasurement.AddDetectorSerial(TP.DetectorSerialNumber);
							break;

						case "detector_battery_level":
							TP.DetectorBatteryLevel = ReadString(myXmlReader);
							break;

						case "detector_temperature":
							TP.DetectorTemperature = ReadString(myXmlReader);
							myMeasurement.AddTemperature(ReadDoubleNullable(TP.DetectorTemperature));
							break;

						case "detector_software_version":
							TP.DetectorVersion = ReadString(myXmlReader);
							break;

						case "box_battery_level":
							TP.BoxBatteryLevel = ReadString(myXmlReader);
							break;

						case "box_temperature":
							TP.BoxTemperature = ReadString(myXmlReader);
							break;
					}
                }
            }

            if (TP.z > double.MinValue && TP.xIndex >= 0 && TP.yIndex >= 0)
                tpList.Add(TP);
        }

		#endregion


		#region SAVING
		/// <summary>
		/// Turns one line of a values measurement into a flatness file. It takes XPoint * YPoint
		/// consecutive samples starting at Offset and fills each row of XPoint points before moving
		/// to the next. Example: XPoint 3, YPoint 2 and Offset 10 use samples 10 to 15, and sample
		/// 13 becomes grid cell (0, 1). Direction 0 takes vertical values; any other value takes
		/// horizontal values.
		/// </summary>
		public void SaveFromValue(ValuesAligment myOrgData, int Line, int Direction, int Offset, double XDistance, double YDistance, int XPoint, int YPoint, string fileName)
		{
			int i = 0;
			FlatnessXml.TempPoint t = null;
			ValuesMeasurementRecord vM = null;
			Flatness f = null;

			maxXIndex = XPoint;
			maxYIndex = YPoint;
			distanceX = XDistance;
			distanceY = YDistance;

			// Drops points from any earlier load, since CreateFlatnessData reads every entry of
			// tpList.
			tpList.Clear();
			i = Offset;

			for (int j = 0; j < YPoint; j++)
			{
				for (int k = 0; k < XPoint; k++)
				{
					// x and y stay unset, so CreateFlatnessData places each point by grid spacing
					// from XDistance and YDistance.
					t = new FlatnessXml.TempPoint();
					vM = myOrgData.samples[Line].OriginalSamples[i];

					t.xIndex = k;
					t.yIndex = j;
					t.isref = myOrgData.samples[Line].MeasurementPoints[i].IsReferencePoint;

					t.BoxBatteryLevel = vM.BoxBatteryLevel;
					t.BoxTemperature = vM.BoxTemperature;
					t.DetectorBatteryLevel = vM.DetectorBatteryLevel;
					t.DetectorSerialNumber = vM.DetectorSerialNumber;
					t.DetectorTemperature = vM.DetectorTemperature;
					t.DetectorVersion = vM.DetectorVersion;
					t.time = XmlUtils.CreateDateTime(vM.TimeStamp);
					if (Direction == 0)
						t.z = myOrgData.samples[Line].MeasurementPoints[i].VerticalValue;
					else
						t.z = myOrgData.samples[Line].MeasurementPoints[i].HorizontalValue;

					tpList.Add(t);
					i++;
				}
			}
			f = CreateFlatnessData(myOrgData);
			// FilePath is cleared here; Save sets it to fileName once the document has been
			// written.
			f.FilePath = "";
			f.AppId = DCF_ApplicationID.AppId_Flatness;
			Save(f, fileName);
		}

		/// <summary>
		/// Writes the old element format: a measurement node holding a header with flatness_data
		/// inside it, followed by a measurement element with one point per measured point. This is
		/// the layout LoadOldFormatFromStream reads back.
		/// </summary>
		public void Save(Flatness myData, string fileName)
		{
			XmlDocument xdoc = new XmlDocument();
			XmlElement hdrNode = null;

			try
			{
				XmlElement mNode = XmlUtils.GetMeasurementNode(xdoc, "Converted from a Value measurement", 0);

				hdrNode = MeasurementXml.EncodeHeader(xdoc, myData);
				
				hdrNode.AppendChild(SaveFlangeDataToXML(myData, xdoc));
				mNode.AppendChild(hdrNode);

				mNode.AppendChild(SaveMeasurementToXML(myData, xdoc));

				xdoc.Save(fileName);
				myData.FilePath = fileName;
			}
			finally
			{
				// The document is emptied whether or not saving threw; any exception still reaches
				// the caller.
				if (xdoc != null)
				{
					xdoc.RemoveAll();
					xdoc = null;
				}
			}

		}
		public XmlElement SaveMeasurementToXML(Flatness myData, XmlDocument xdoc)
		{
			XmlElement Measurement = xdoc.CreateElement("measurement");
			// The id is the current tick count, so each save gets a new id rather than keeping the
			// loaded MeasurementID.
			Measurement.SetAttribute("id", DateTime.Now.Ticks.ToString());

			// Only the first section's measured points are written.
			foreach (FlatnessPoint Fp in myData.Sections[0].MeasuredPoints)
			{
				Measurement.AppendChild(SavePointToXML(myData, xdoc, Fp));
			}
			return Measurement;
		}

		private XmlElement SavePointToXML(Flatness myData, XmlDocument xdoc, FlatnessPoint myP)
		{
			XmlElement Point = xdoc.CreateElement("point");
			Boolean isref = false;

			// Indices are written one-based, undoing the - 1 that LoadPoint applies.
			AddToNode(xdoc, Point, "index_x", (myP.XIndex + 1).ToString(), true);
			AddToNode(xdoc, Point, "index_y", (myP.YIndex + 1).ToString(), true);

			// A point is marked as a reference when its grid indices match any of the three
			// reference points, so the test compares positions, not objects.
			if (myData.ReferenceHandler.ReferencePoint1 != null && myData.ReferenceHandler.ReferencePoint1.XIndex == myP.XIndex && myData.ReferenceHandler.ReferencePoint1.YIndex == myP.YIndex)
				isref = true;

			if (myData.ReferenceHandler.ReferencePoint2 != null && myData.ReferenceHandler.ReferencePoint2.XIndex == myP.XIndex && myData.ReferenceHandler.ReferencePoint2.YIndex == myP.YIndex)
				isref = true;

			if (myData.ReferenceHandler.ReferencePoint3 != null && myData.ReferenceHandler.ReferencePoint3.XIndex == myP.XIndex && myData.ReferenceHandler.ReferencePoint3.YIndex == myP.YIndex)
				isref = true;

			if (isref)
				AddToNode(xdoc, Point, "is_ref", "True", true);
			else
				AddToNode(xdoc, Point, "is_ref", "False", true);

			// Only the indices, is_ref and z are written; x, y and the detector and box readings
			// are not, so a reloaded file places points by grid spacing.
			AddToNode(xdoc, Point, "z", myP.Value);
			return Point;
		}

		private XmlElement SaveFlangeDataToXML(Flatness myData, XmlDocument xdoc)
		{
			XmlElement FlatnessData = xdoc.CreateElement("flatness_data");

			AddToNode(xdoc, FlatnessData, "distance_x", myData.Sections[0].Width);
			AddToNode(xdoc, FlatnessData, "distance_y", myData.Sections[0].Height);

			// pointmax_x and pointmax_y are written into the file, but LoadFlatnessData reads only
			// the distances; on reload the grid size comes from the point indices.
			AddToNode(xdoc, FlatnessData, "pointmax_x", myData.Sections[0].N);
			AddToNode(xdoc, FlatnessData, "pointmax_y", myData.Sections[0].M);

			return FlatnessData;
		}
		#endregion
	}
}
