/*
 * Reads and writes value measurements, where each unit element is one detector reading. Loading
 * walks measurements, measurement, data and unit with one method per level. Each unit becomes a
 * record plus a measurement point placed at a running distance, and records are grouped by
 * detector serial in ValuesAligment.samples. Saving builds an XmlDocument and writes the groups
 * back interleaved by index, so a file whose detectors take turns is written in the same unit
 * order. The distance, step and time carried from one unit to the next live in fields that
 * LoadFromStream resets.
 */
using System.IO;
using System.Text;
using System.Xml;
using System;
using Measurements.Values;
namespace Measurements.Utilities.Xml
{
	public class ValuesXml : XmlUtils
	{
#region FILENAMES

		/// <summary>
		/// The string is encoded as UTF-8 before parsing.
		/// </summary>
		public ValuesAligment LoadFromString(string str)
		{
			ValuesAligment myData;

			using (MemoryStream MyStream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
			{
				myData = LoadFromStream(MyStream);
			}
			return myData;
		}

		/// <summary>
		/// FilePath is set only when LoadFromStream returns. If loading throws, the using block
		/// still closes the stream.
		/// </summary>
		public ValuesAligment Load(string filename)
		{
			ValuesAligment myData;

			using (FileStream MyStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				myData = LoadFromStream(MyStream);
				myData.FilePath = filename;
			}
			return myData;
		}

#endregion

#region METHODS

		public ValuesAligment LoadFromStream(Stream stream)
		{
			ValuesAligment myData = new ValuesAligment();
			// Starts at load time, so units inside a data element without a time attribute are
			// stamped with the moment of loading.
			currTime = DateTime.Now;
			Distance = 0;
			DistanceStep = 1;
			XmlTextReader myXmlReader = new XmlTextReader(stream);
			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					string NodeName = myXmlReader.Name.Trim().ToLower();
					switch (NodeName)
					{
						case "measurements":
							LoadMeasurements(myXmlReader.ReadSubtree(), ref myData);
							break;
					}
				}
			}
			return myData;
		}

		/// <summary>
		/// These fields carry state from one unit to the next; LoadFromStream resets them, so each
		/// load starts again at Distance 0.
		/// </summary>
		private DateTime currTime = DateTime.Now;
		private double Distance;
		private double DistanceStep = 1;

		private void LoadMeasurements(System.Xml.XmlReader myXmlReader, ref ValuesAligment myData)
		{
			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					string NodeName = myXmlReader.Name.Trim().ToLower();
					switch (NodeName)
					{
						case "header":
							MeasurementXml.ReadHeader(myXmlReader.ReadSubtree(), myData);
							break;
						
						case "measurement":
							if (myXmlReader.HasAttributes)
							{
								string measurementId = myXmlReader.GetAttribute("id");
								string boxSerial = myXmlReader.GetAttribute("box_serial");
								if (measurementId!=null)
								{
									myData.MeasurementID = measurementId;
								}
								// An empty box_serial attribute is ignored, so it does not replace
								// a BoxSerial already set.
								if (boxSerial != null && boxSerial.Length > 0)
								{
									myData.BoxSerial = boxSerial;
								}
							}
							LoadMeasurement(myXmlReader.ReadSubtree(), ref myData);
							break;
					}
				}
			}
		}

		private void LoadMeasurement(XmlReader myXmlReader, ref ValuesAligment myData)
		{
			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					double? res;
					string NodeName = myXmlReader.Name.Trim().ToLower();
					switch (NodeName)
					{
						case "distance":
							res = ReadDoubleNullable(myXmlReader);
							// A nonzero distance becomes both the measurement's Distance and the
							// step between points, while a zero or missing one keeps step 1.
							// SaveMeasurementToXML writes distance before data, so the step is in
							// place before any unit is placed.
							if ((res != null) && ((double)res != 0))
							{
								myData.Distance = (double)res;
								DistanceStep = myData.Distance;
							}
							break;
						case "data":
							if (myXmlReader.HasAttributes)
							{
								currTime = ReadDateTimeAttribute(myXmlReader);
							}
							LoadData(myXmlReader.ReadSubtree(), ref myData);
							break;

					}
				}
			}
		}

		private void LoadData(XmlReader myXmlReader, ref ValuesAligment myData)
		{
			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					string NodeName = myXmlReader.Name.Trim().ToLower();
					switch (NodeName)
					{
						case "unit":
							LoadUnit(myXmlReader.ReadSubtree(), ref myData);
							break;
					}
				}
			}
		}

		private void LoadUnit(XmlReader myXmlReader, ref ValuesAligment myData)
		{
			bool is_ref = false;
			double? res;
			bool? bres;
			int arIndex;
			ValuesMeasurementRecord r = new ValuesMeasurementRecord();
			Measurements.Straightness.StraightnessMeasurementPointSingle mp = null;
			r.TimeStamp = XmlUtils.CreateDateTime(currTime, XmlUtils.DATETYPE.DATA);
			while (myXmlReader.Read())
			{
				if (myXmlReader.NodeType == XmlNodeType.Element)
				{
					string NodeName = myXmlReader.Name.Trim().ToLower();
					switch (NodeName)
					{
						case "is_ref":
							is_ref = false;
							bres = ReadBoolNullable(myXmlReader);
							if (bres != null)
							{
								is_ref = (bool)bres;
							}
							break;
						case "serial":
							r.DetectorSerialNumber = ReadString(myXmlReader);
							myData.AddDetectorSerial(r.DetectorSerialNumber);
							break;
						case "x":
							res = ReadDoubleNullable(myXmlReader);
							if (res != null)
							{
								r.ValueX = (double)res;
							}
							break;
						case "offset_x":
							res = ReadDoubleNullable(myXmlReader);
							if (res != null)
							{
								r.OffsetX = (double)res;
							}
							break;
						case "y":
							res = ReadDoubleNullable(myXmlReader);
							if (res != null)
							{
								r.ValueY = (double)res;
							}
							break;
						case "offset_y":
							res = ReadDoubleNullable(myXmlReader);
							if ((res != null))
							{
								r.OffsetY = (double)res;
							}
							break;
						case "angle":
							res = ReadDoubleNullable(myXmlReader);
							if ((res != null))
							{
								r.Angle = (double)res;
							}
							break;
						case "type":
							// The text is trimmed and lowercased. "s" and "m" are stored in
							// uppercase, and anything else stays lowercase, so " S" gives "S" and
							// "Top" gives "top".
							string stype = ReadString(myXmlReader).Trim().ToLower();
							if (stype == "s")
							{
								r.DetectorType = "S";
							}
							else if (stype == "m")
							{
								r.DetectorType = "M";
							}
							else
							{
								r.DetectorType = stype;
							}
							break;
						case "rotating_laser":
							r.RotatingLaser = false;
							bres = ReadBoolNullable(myXmlReader);
							if (bres != null)
							{
								r.RotatingLaser = (bool)bres;
							}
							break;
						case "detector_software_version":
							r.DetectorVersion = ReadString(myXmlReader);
							break;
                        case "box_battery_level":
                            r.BoxBatteryLevel = ReadString(myXmlReader);
                            break;
                        case "box_temperature":
                            r.BoxTemperature = ReadString(myXmlReader);
                            break;

						case "detector_battery_level":
							r.DetectorBatteryLevel = ReadString(myXmlReader);
							break;
						case "detector_temperature":
							r.DetectorTemperature = ReadString(myXmlReader);
							myData.AddTemperature(ReadDoubleNullable(r.DetectorTemperature));
							break;
					}
				}
			}

			arIndex = -1;
			// Each unit takes the current Distance and then moves it on by DistanceStep, across
			// all detectors in file order. With step 2.5 and units A, B, A, the points sit at 0,
			// 2.5 and 5, and A's group holds the points at 0 and 5.
			mp = new Measurements.Straightness.StraightnessMeasurementPointSingle(Distance, r);
			Distance += DistanceStep;
			// A group is found by the serial of its first original sample. A new group gets this
			// record added further down in the same call, so each group has a first sample when
			// later units are compared.
			for (int k = 0; k < myData.samples.Count; k++)
			{
				if (myData.samples[k].OriginalSamples[0].DetectorSerialNumber.Equals(r.DetectorSerialNumber))
				{
					arIndex = k;
					break;
				}
			}
			if (arIndex == -1)
			{
				myData.samples.Add(new ValuesCalculations());
				arIndex = myData.samples.Count - 1;
			}
			myData.samples[arIndex].MeasurementPoints.Add(mp);
			// The reference is set once the point belongs to the group's point list, which holds
			// the reference handler.
			if (is_ref)
			{
				mp.IsReferencePoint = true;
				mp.HorizontalReferenceOffset = r.OffsetX;
				mp.VerticalReferenceOffset = r.OffsetY;
			}
			myData.samples[arIndex].OriginalSamples.Add(r);
			myData.samples[arIndex].DetectorSerialNumber = r.DetectorSerialNumber;
		}
#endregion

#region SAVING OPERATIONS

		public void Save(ValuesAligment myData, string fileName)
		{
			XmlDocument xdoc = new XmlDocument();
			XmlElement HeaderElement = null;

			try
			{

				// The header and then the measurement are appended to the node from
				// GetMeasurementNode. FilePath changes only after xdoc.Save returns, and the
				// finally block empties the document whether or not saving worked.
				XmlElement rootNode = GetMeasurementNode(xdoc, "Converted from a Value measurement", 0);

				HeaderElement = MeasurementXml.EncodeHeader(xdoc, myData);
				rootNode.AppendChild(HeaderElement);


				rootNode.AppendChild(SaveMeasurementToXML(myData, xdoc));
				xdoc.Save(fileName);
				myData.FilePath = fileName;
			}
			finally
			{
				if (xdoc != null)
				{
					xdoc.RemoveAll();
					xdoc = null;
				}
			}
		}

		public XmlElement SaveMeasurementToXML(ValuesAligment myData, XmlDocument xdoc)
		{
			XmlElement MeasurementNode = xdoc.CreateElement("measurement");
			// The id is a fresh tick count on each save, not the MeasurementID read from a file.
			// The distance written is myData.Distance, which the loader filled from the step.
			MeasurementNode.SetAttribute("id", DateTime.Now.Ticks.ToString());
            MeasurementNode.SetAttribute("box_serial", myData.BoxSerial);

			AddToNode(xdoc, MeasurementNode, "distance", myData.Distance);
			MeasurementNode.AppendChild(SaveDataToXML(myData, xdoc));

			return MeasurementNode;
		}

		public XmlElement SaveDataToXML(ValuesAligment myData, XmlDocument xdoc)
		{
			XmlElement DataNode = xdoc.CreateElement("data");
			DataNode.SetAttribute("time", XmlUtils.CreateDateTime(myData.Time, XmlUtils.DATETYPE.DATA));

			// Round i appends the i-th original sample of each group that has one, and the loop
			// stops after a round adds nothing. Groups A with three samples and B with two give
			// A0, B0, A1, B1, A2.
			bool Repeat = true;
			bool ref_point = false;
			int i = 0;
			while (Repeat)
			{
				Repeat = false;
				foreach (ValuesCalculations Samples in myData.samples)
				{
					if (i < Samples.OriginalSamples.Count)
					{
						ref_point = false;
						// The reference flag comes from the matching measurement point when one
						// exists, and is false otherwise.
						if (i < Samples.MeasurementPoints.Count)
						{
							ref_point = Samples.MeasurementPoints[i].IsReferencePoint;
						}

						Repeat = true;
						DataNode.AppendChild(SaveUnitToXML(myData, Samples.OriginalSamples[i], ref_point, xdoc));
					}
				}
				i++;
			}
			return DataNode;
		}

		public XmlElement SaveUnitToXML(ValuesAligment myData, ValuesMeasurementRecord myValue, bool isref, XmlDocument xdoc)
		{
			XmlElement unitNode = xdoc.CreateElement("unit");

			AddToNode(xdoc, unitNode, "serial", myValue.DetectorSerialNumber, true);
			AddToNode(xdoc, unitNode, "is_ref", new bool?(isref), true);
			AddToNode(xdoc, unitNode, "angle", myValue.Angle);
			AddToNode(xdoc, unitNode, "x", myValue.ValueX);
			AddToNode(xdoc, unitNode, "offset_x", myValue.OffsetX);
			AddToNode(xdoc, unitNode, "y", myValue.ValueY);
			AddToNode(xdoc, unitNode, "offset_y", myValue.OffsetY);
			AddToNode(xdoc, unitNode, "type", myValue.DetectorType, true);
            AddToNode(xdoc, unitNode, "rotating_laser", new bool?(myValue.RotatingLaser), true);
			AddToNode(xdoc, unitNode, "detector_software_version", myValue.DetectorVersion, true);
            AddToNode(xdoc, unitNode, "box_battery_level", myValue.BoxBatteryLevel, true);
			AddToNode(xdoc, unitNode, "box_temperature", myValue.BoxTemperature, true);
            AddToNode(xdoc, unitNode, "detector_battery_level", myValue.DetectorBatteryLevel, true);
			AddToNode(xdoc, unitNode, "detector_temperature", myValue.DetectorTemperature, true);
			return unitNode;
        }

#endregion
	}
}
