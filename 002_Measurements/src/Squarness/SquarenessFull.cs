/*
 * Squareness measurement, serialized with YAXLib, that derives its Angle from two detector
 * readings per axis. Each distance, detector value, channel flag or laser correction setter calls
 * ReCalc. ReCalc divides the reading difference on each axis by that axis's distance and sums both
 * slopes with the correction. For multipoint measurements, SetupAfterLoad and UpdateMultiResult
 * fit best-fit lines through ValuesX and ValuesY. They then replace Value1 to Value4 with the
 * fitted readings at the first and last points, so the same two-point formula gives the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLibCE;
using Measurements.Common;

namespace Measurements.Squarness
{
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.PublicPropertiesOnly)]
	[YAXSerializeAs("measurements")]
	public class SquarenessFull : Squarness
	{
		public SquarenessFull() { }

		#region Variables for YAXLib

		// for tools
		[YAXDontSerialize]
		public int NoOfPointsX = 2;
		[YAXDontSerialize]
		public int NoOfPointsY = 2;

		// self serializing fields

		[YAXSerializableField]
		[YAXSerializeAs("file_format_version")]
		[YAXElementFor("header")]
		public override string FileFormatVersion
		{
			// Appends this type's own suffix to the base version string.
			get { return base.FileFormatVersion + ".1.0"; }
		}

		[YAXOrder(10)]
		[YAXSerializableField]
		[YAXSerializeAs("distance1_2")]
		[YAXElementFor("distances")]
		public override double Distance1_2
		{
			get 
			{
				return base.Distance1_2;
			}
			set
			{
				base.Distance1_2 = value;
				// Recalculating in every input setter keeps Angle in step; while a load is still
				// filling inputs, ReCalc simply returns until all of them are present.
				ReCalc();
			}
		}
		
		[YAXOrder(10)]
		[YAXSerializableField]
		[YAXSerializeAs("distance3_4")]
		[YAXElementFor("distances")]
		public override double Distance3_4
		{
			get
			{
				return base.Distance3_4; 
			}
			set
			{
				base.Distance3_4 = value;
				ReCalc();
			}
		}

		[YAXOrder(20)]
		[YAXSerializableField]
		[YAXSerializeAs("value1")]
		[YAXElementFor("detector_values")]
		public GeoDetectorValue Value1
		{
			get { return _value1; }
			set
			{
				_value1 = value;
				ReCalc();
			}
		}

		[YAXOrder(21)]
		[YAXSerializableField]
		[YAXSerializeAs("value_2")]
		[YAXElementFor("detector_values")]
		public GeoDetectorValue Value2
		{
			get { return _value2; }
			set
			{
				_value2 = value;
				ReCalc();
			}
		}
		
		[YAXOrder(22)]
		[YAXSerializableField]
		[YAXSerializeAs("value_3")]
		[YAXElementFor("detector_values")]
		public GeoDetectorValue Value3
		{
			get { return _value3; }
			set
			{
				_value3 = value;
				ReCalc();
			}
		}
		
		[YAXOrder(23)]
		[YAXSerializableField]
		[YAXSerializeAs("value_4")]
		[YAXElementFor("detector_values")]
		public GeoDetectorValue Value4
		{
			get { return _value4; }
			set
			{
				_value4 = value;
				ReCalc();
			}
		}

		/// <summary>
		/// Public backing fields; assigning them directly skips ReCalc.
		/// </summary>
		public GeoDetectorValue _value1;
		public GeoDetectorValue _value2;
		public GeoDetectorValue _value3;
		public GeoDetectorValue _value4;

		[YAXOrder(26)]
		[YAXSerializableField]
		[YAXSerializeAs("direction")]
		[YAXAttributeFor("multipoint_detector_values/values_x")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public MeasDirection DirectionX
		{
			get { return _directionX; }
			set { _directionX = value; }
		}

		[YAXOrder(27)]
		[YAXSerializableField]
		[YAXSerializeAs("direction")]
		[YAXAttributeFor("multipoint_detector_values/values_y")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public MeasDirection DirectionY
		{
			get { return _directionY; }
			set { _directionY = value; }
		}


		[YAXOrder(28)]
		[YAXSerializableField]
		[YAXSerializeAs("values_x")]
		[YAXElementFor("multipoint_detector_values")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public SquarenessPoints ValuesX
		{
			get { return _valuesX; }
			set { _valuesX = value; }
		}

		[YAXOrder(29)]
		[YAXSerializableField]
		[YAXSerializeAs("values_y")]
		[YAXElementFor("multipoint_detector_values")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public SquarenessPoints ValuesY
		{
			get { return _valuesY; }
			set { _valuesY = value; }
		}

		/// <summary>
		/// These setters do not recalculate; the point sets affect Angle only through
		/// UpdateMultiResult.
		/// </summary>
		public SquarenessPoints _valuesX;
		public SquarenessPoints _valuesY;

		public MeasDirection _directionX;
		public MeasDirection _directionY;

		[YAXOrder(30)]
		[YAXSerializableField]
		[YAXSerializeAs("tolerance")]
		public GeoTolerance Tolerances;


		[YAXOrder(31)]
		[YAXSerializableField]
		[YAXSerializeAs("laser_correction")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public string LaserCorrection
		{
			get { return _laserCorrection; }
			set
			{
				_laserCorrection = value;
				ReCalc();
			}
		}

		/// <summary>
		/// Parsed as a number in ReCalc; text that does not parse counts as 0.
		/// </summary>
		public string _laserCorrection = string.Empty;

		[YAXCommentAttribute("Tells which PSD channel was used for measured points on x-axis." +
							 "\nFor NormalSquareness its nodes <value1> and <value2>. For MultiSquareness its node <values_x>." +
							 "\nattr x = horizontal channel")]
		[YAXOrder(32)]
		[YAXSerializableField]
		[YAXSerializeAs("detector_values_x_axis_using_h")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public bool UsingHChannelOnPSDforXaxis
		{ get { return _usingHChannelOnPSDforXaxis; } set { _usingHChannelOnPSDforXaxis = value; ReCalc(); } }

		private bool _usingHChannelOnPSDforXaxis;

		[YAXCommentAttribute("Tells which PSD channel was used for measured points on y-axis." +
							 "\nFor NormalSquareness its nodes <value3> and <value4>. For MultiSquareness its node <values_y>." +
							 "\nattr y = vertical channel")]
		[YAXOrder(33)]
		[YAXSerializableField]
		[YAXSerializeAs("detector_values_y_axis_using_h")]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public bool UsingHChannelOnPSDforYaxis
		{ get { return _usingHChannelOnPSDforYaxis; } set { _usingHChannelOnPSDforYaxis = value; ReCalc(); } }

		private bool _usingHChannelOnPSDforYaxis;

		#endregion
		#region IMeasurement Members

		/// <summary>
		/// Needs all four values set; the temperatures are sorted ascending, so list positions do
		/// not identify detectors.
		/// </summary>
		public override List<double> Temperature
		{
			get
			{
				List<double> temps = new List<double>();
				temps.Add(Value1.temperature);
				temps.Add(Value2.temperature);
				temps.Add(Value3.temperature);
				temps.Add(Value4.temperature);
				temps.Sort();
				return temps;
			}
		}

		#endregion

		/// <summary>
		/// Leaves Angle unchanged until both distances are non-zero and all four values exist, and
		/// each axis uses the channel its flag selects. Example: vertical readings 0.5 and 0.2 over
		/// Distance1_2 300 give angleX 0.001, and 0.1 and 0.4 over Distance3_4 300 give angleY
		/// −0.001. With LaserCorrection "0.0002" the Angle is 0.0002.
		/// </summary>
		private void ReCalc()
		{
			if (Distance1_2 == 0 || Distance3_4 == 0 ||
				 Value1 == null || Value2 == null || Value3 == null || Value4 == null)
				return;
			double angleY;
			double angleX;

			if (UsingHChannelOnPSDforXaxis)
				angleX = (Value1.horizontal - Value2.horizontal) / Distance1_2;
			else
				angleX = (Value1.vertical - Value2.vertical) / Distance1_2;

			if (UsingHChannelOnPSDforYaxis)
				angleY = (Value3.horizontal - Value4.horizontal) / Distance3_4;
			else
				angleY = (Value3.vertical - Value4.vertical) / Distance3_4;

			double correction = 0.0;
			try
			{
				// Double.Parse follows the current culture.
				correction = Double.Parse(LaserCorrection);
			}
			catch (Exception) { }

			Angle = angleY + angleX + correction;
		}


		#region IMeasurement Members

		/// <summary>
		/// At most one serial: that of the first non-null value in order 1 to 4; the list is empty
		/// when all are null.
		/// </summary>
		public override System.Collections.Generic.List<string> DetectorSerial
		{
			get
			{
				List<string> retList = new List<string>(1);
				if (Value1 != null)
					retList.Add(Value1.serialNumber.ToString());
				else if (Value2 != null)
					retList.Add(Value2.serialNumber.ToString());
				else if (Value3 != null)
					retList.Add(Value3.serialNumber.ToString());
				else if (Value4 != null)
					retList.Add(Value4.serialNumber.ToString());

				return retList;
			}
		}
		#endregion


		/// <summary>
		/// Restores state after deserialization: point counts, a copy of a custom tolerance, and
		/// each point's reference handler taken from its collection.
		/// </summary>
		public void SetupAfterLoad(bool asTemplate)
		{

			if (ValuesX != null)
				NoOfPointsX = ValuesX.Count();
			if (ValuesY != null)
				NoOfPointsY = ValuesY.Count();


			if (Tolerances.ToleranceType == ToleranceType.Custom)
				SavedCustomTolerance = Tolerances.Copy();

			// check if this is a template and clear measurement data.
			// the data in the template was only saved to preserve the distance values.
			if (asTemplate)
			{
				ValuesX = ValuesY = null;
				return;
			}

			// set reference handler
			if (ValuesX != null) foreach (SquarenessPoint sp in ValuesX) sp.ReferenceHandler = ValuesX.ReferenceHandler;
			if (ValuesY != null) foreach (SquarenessPoint sp in ValuesY) sp.ReferenceHandler = ValuesY.ReferenceHandler;


			// Fitted values replace Value1 to Value4 only when an axis has more than two points;
			// UpdateMultiResult reads both ValuesX and ValuesY, so both must be present and
			// non-empty at that point.
			if ((ValuesX != null && ValuesX.Count() > 2) || (ValuesY != null && ValuesY.Count() > 2))
				UpdateMultiResult();
		}


		/// <summary>
		/// With −1 no serial is applied, because only positive serial numbers are copied into
		/// value1.
		/// </summary>
		public void UpdateMultiResult()
		{
			UpdateMultiResult(-1);
		}
		public void UpdateMultiResult(int detectorSerialNumber)
		{
			UpdateBestFit();

			GeoDetectorValue value1 = new GeoDetectorValue();
			GeoDetectorValue value2 = new GeoDetectorValue();

			// Outwards maps the first point to value1 and the last to value2; any other direction
			// swaps them, which flips the sign of angleX.
			if (DirectionX == MeasDirection.Outwards)
			{
				value1.vertical = ValuesX.GetIdealPSDyValueFromBestFit(ValuesX.First().Distance);
				value2.vertical = ValuesX.GetIdealPSDyValueFromBestFit(ValuesX.Last().Distance);

				value1.horizontal = ValuesX.GetIdealPSDxValueFromBestFit(ValuesX.First().Distance);
				value2.horizontal = ValuesX.GetIdealPSDxValueFromBestFit(ValuesX.Last().Distance);
			}
			else
			{
				value2.vertical = ValuesX.GetIdealPSDyValueFromBestFit(ValuesX.First().Distance);
				value1.vertical = ValuesX.GetIdealPSDyValueFromBestFit(ValuesX.Last().Distance);

				value2.horizontal = ValuesX.GetIdealPSDxValueFromBestFit(ValuesX.First().Distance);
				value1.horizontal = ValuesX.GetIdealPSDxValueFromBestFit(ValuesX.Last().Distance);
			}
			if (detectorSerialNumber > 0)
				value1.serialNumber = detectorSerialNumber;
			// Each assignment triggers ReCalc; the runs after Value1 to Value3 may mix new and old
			// values, and the one after Value4 sets the final Angle.
			Value1 = value1;
			Value2 = value2;

			GeoDetectorValue value3 = new GeoDetectorValue();
			GeoDetectorValue value4 = new GeoDetectorValue();
			if (DirectionY == MeasDirection.Outwards)
			{
				value3.vertical = ValuesY.GetIdealPSDyValueFromBestFit(ValuesY.First().Distance);
				value4.vertical = ValuesY.GetIdealPSDyValueFromBestFit(ValuesY.Last().Distance);

				value3.horizontal = ValuesY.GetIdealPSDxValueFromBestFit(ValuesY.First().Distance);
				value4.horizontal = ValuesY.GetIdealPSDxValueFromBestFit(ValuesY.Last().Distance);
			}
			else
			{
				value4.vertical = ValuesY.GetIdealPSDyValueFromBestFit(ValuesY.First().Distance);
				value3.vertical = ValuesY.GetIdealPSDyValueFromBestFit(ValuesY.Last().Distance);

				value4.horizontal = ValuesY.GetIdealPSDxValueFromBestFit(ValuesY.First().Distance);
				value3.horizontal = ValuesY.GetIdealPSDxValueFromBestFit(ValuesY.Last().Distance);
			}
			Value3 = value3;
			Value4 = value4;
		}
		/// <summary>
		/// Fits both point sets, so neither may be null.
		/// </summary>
		public void UpdateBestFit()
		{
			ValuesX.SetBestFitLeastSquares();
			ValuesY.SetBestFitLeastSquares();
		}
	}
}
