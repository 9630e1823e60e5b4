/*
 * Interprets one Excel command cell for a straightness or circle measurement and writes the result
 * into the sheet. InterpretateCommand resets the circle selection, then ScanForParameters reads
 * the lowercased token's switches into the shared fields RefMode, CalcMode, ChartMode, ScrMode,
 * refDir, the circle selection and the chart options. It then dispatches on VarName to write
 * values, row lists, tables or a pasted chart image. DoCalculations fills calculatedOutPut either
 * from myData, a copy reloaded from the record's file, or from myDataOriginal, depending on
 * ScrMode and RefMode. For chart commands the model is built first and ScanForParameters runs
 * again so that its legend, title and series options reach the new model.
 */
using System;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using Measurements;
using Measurements.Straightness;
using OxyPlot;
using OxyPlot.Series;
using Measurements.Utilities.Xml;
using System.Text.RegularExpressions;
using System.Linq;
using EasyLink.Program.UI;
using EasyLink.Program.UI.Straightness;

namespace EasyLink.Program.Summary.Straightness
{
	class StraightnessParser : SummaryParser
	{

		/// <summary>
		/// Working copy that SetRecord loads again from the record's file path. DoCalculations sets
		/// its reference flags and runs best-fit routines on it, so myDataOriginal keeps the values
		/// it was given.
		/// </summary>
		StraightnessMeasurementPointSingleAligment _myData;
		/// <summary>
		/// The record exactly as passed to SetRecord. In SCR mode (ScrMode 1) its IsReferencePoint
		/// flags are copied onto myData, and the GUI-selection mode (RefMode 53) reads its values
		/// directly.
		/// </summary>
		StraightnessMeasurementPointSingleAligment _myDataOriginal;
		StraightnessMeasurementPointSingleAligment myData {
			get { return _myData; }
			set { _myData = value; }
		}
		StraightnessMeasurementPointSingleAligment myDataOriginal {
			get { return _myDataOriginal; }
			set { _myDataOriginal = value; }
		}

		bool _useLocalCircleScale = false;
		bool _autoIndexCircles = false;
		/// <summary>
		/// Next circle index handed out while "/vauto" is active. It starts at 0 and advances on
		/// each read of CurrentCircleAuto.
		/// </summary>
		int _currentCircleAuto = 0;

		/// <summary>
		/// Returns the current index and then advances it. When the next index reaches the point
		/// count, it wraps to 0 and switches auto indexing off. With 3 points, successive reads
		/// return 0, 1 and 2, and the third read also clears _autoIndexCircles. While myData is
		/// null the counter grows without wrapping.
		/// </summary>
		int CurrentCircleAuto
		{
			get
			{
				int current = _currentCircleAuto;
				_currentCircleAuto++;
				if (myData != null)
					if (_currentCircleAuto >= myData.samples.MeasurementPoints.Count) {
						_currentCircleAuto = 0;
						_autoIndexCircles = false;
					}
				return current;
			}
		}

		/// <summary>
		/// Data set chosen by #LINECHART, #OVALITY and #FITTINGRMS: myData when ScrMode is 0,
		/// otherwise myDataOriginal.
		/// </summary>
		StraightnessMeasurementPointSingleAligment selectedData;

		/// <summary>
		/// Filled through ref parameters by ComposeStraightnessChartModel in #LINECHART.
		/// ScanForParameters later sets the visibility and titles of these series through
		/// VerticalSeries and HorizontalSeries.
		/// </summary>
		private LineSeries _verticalSeries = null;
		private LineSeries _horizonalSeries = null;
		/// <summary>
		/// Text put in front of the #PRINT output. It comes from prefix="..." in the lowercased
		/// token, with its first character uppercased.
		/// </summary>
		private string prefix;

		/// <summary>
		/// Selects which per-record value #TBLCIRCLE writes for each measurement record of a
		/// circle.
		/// </summary>
		enum MeasurementValue
		{
			Vertical,
			Horizontal,
			Angle,
			RadialDeviationFromCircle
		}

		/// <summary>
		/// Set by /angle, /vertical, /horizontal and /circledev. When several are present, the last
		/// one checked wins. ScanForParameters never resets it, so it keeps its earlier value when
		/// none of these switches is present.
		/// </summary>
		MeasurementValue selectedCircleMeasurementValue { get; set; }

		// Selected indexes if multiple selected points
		int[] SelectedCircles {get;set;}

		/// <summary>
		/// Built only inside #POLARCHART. ScanForParameters applies legend, title and series-label
		/// options only while this model is non-null.
		/// </summary>
		PlotModel PolarChartModel { get; set; }
		PlotModel LineChartModel { get; set; }

		LineSeries VerticalSeries 
		{
			get { return _verticalSeries;}
			set { _verticalSeries = value;}
		}

		LineSeries HorizontalSeries
		{
			get { return _horizonalSeries; } 
			set { _horizonalSeries = value; }
		}

		/// <summary>
		/// An empty SelectedCircles means all circles. A single -1 means a selection that matched
		/// no existing circle. #PRINT and #UBOUND set it to null so that they can tell when the
		/// token has no selection at all.
		/// </summary>
		public void SetDefaultParameters()
		{
			SelectedCircles = new int[0];
		}

		/// <summary>
		/// Stores the record as given and passes it to SetMeasureData. It then loads an independent
		/// working copy from the record's file and gives that copy the record's unit converter. If
		/// loading throws, the exception is swallowed and myData keeps whatever it held before,
		/// which can be null or an earlier record.
		/// </summary>
		public void SetRecord(StraightnessMeasurementPointSingleAligment newMyData)
		{
			myDataOriginal = newMyData;
			SetMeasureData(myDataOriginal);
			try
			{
				var xmler = new StraightnessMeasurementPointSingleXml();
				myData = xmler.Load(myDataOriginal.FilePath);
				myData.UnitConverter = newMyData.UnitConverter;
			}
			catch {/* Something wrong in measurement */}
		}

		/// <summary>
		/// Each switch is found by a plain substring search on the lowercased token, and the checks
		/// run in a fixed order. Any later check that matches overwrites what an earlier one set.
		/// Returns true only if the whole scan ran without an exception; values assigned before an
		/// exception stay in place.
		/// </summary>
		public override bool ScanForParameters()
		{
			bool retVal = false;
			String ftoken = token.ToLower();

			// Serial falls back to Box when no "#serial" switch is given. The chain stops at the
			// first switch that matches; "/d1" is not taken when a digit 0 to 6 follows it, so
			// "/d10" through "/d16" are tested further down.
			serial = Serial.Box;
			if (ftoken.IndexOf("#serial") > -1)
			{
				if (Regex.IsMatch(ftoken, "/d1(?![0-6])")) serial = Serial.DET01;
				else if (ftoken.IndexOf("/d2") > -1) serial = Serial.DET02;
				else if (ftoken.IndexOf("/d3") > -1) serial = Serial.DET03;
				else if (ftoken.IndexOf("/d4") > -1) serial = Serial.DET04;
				else if (ftoken.IndexOf("/d5") > -1) serial = Serial.DET05;
				else if (ftoken.IndexOf("/d6") > -1) serial = Serial.DET06;
				else if (ftoken.IndexOf("/d7") > -1) serial = Serial.DET07;
				else if (ftoken.IndexOf("/d8") > -1) serial = Serial.DET08;
				else if (ftoken.IndexOf("/d9") > -1) serial = Serial.DET09;
				else if (ftoken.IndexOf("/d10") > -1) serial = Serial.DET10;
				else if (ftoken.IndexOf("/d11") > -1) serial = Serial.DET11;
				else if (ftoken.IndexOf("/d12") > -1) serial = Serial.DET12;
				else if (ftoken.IndexOf("/d13") > -1) serial = Serial.DET13;
				else if (ftoken.IndexOf("/d14") > -1) serial = Serial.DET14;
				else if (ftoken.IndexOf("/d15") > -1) serial = Serial.DET15;
				else if (ftoken.IndexOf("/d16") > -1) serial = Serial.DET16;
			}
			try
			{
				// Resets the modes so that settings from a previously interpreted cell do not
				// carry over. GraphLabel is given TotalLevel before ParseForPointSelection, then
				// overwritten below.
				GraphLabel = "";
				RefMode = 0;
				CalcMode = 0;
				MultiChart = 0;
				ChartMode = 0;

				GraphLabel = strings.TotalLevel;
				ParseForPointSelection(ftoken);

				// RefMode 53 (user-selected reference points) is the default whenever no later
				// switch changes it, so /rgui and /scr only restate it.
				RefMode = 53;
				GraphLabel = strings.UserSelectPoint;

				// Straightness
				if (ftoken.IndexOf("/rgui") > -1) // reference SCR with GUI reference
				{
					RefMode = 53;
					GraphLabel = strings.UserSelectPoint;
				}
				if (ftoken.IndexOf("/scr") > -1) // reference SCR
				{
					RefMode = 53;
					GraphLabel = strings.UserSelectPoint;
				}
				if (ftoken.IndexOf("/ra") > -1)
				{
					RefMode = 0;
					GraphLabel = strings.Raw;
				}
				if (ftoken.IndexOf("/r2") > -1)
				{
					RefMode = 3;
					GraphLabel = strings.Reference;
				}
				// The tokens "/rb+", "/rb-", "/rb0" and "/rbz" all contain "/rb", so this block
				// runs first and the more specific block after it overrides. For example, "/rb-"
				// first sets RefMode 4 and then 42.
				if (ftoken.IndexOf("/rb") > -1)
				{
					RefMode = 4;
					GraphLabel = strings.AverageCentered;
					CalcMode = 4;
				}
				if (ftoken.IndexOf("/rb+") > -1)
				{
					RefMode = 41;
					GraphLabel = strings.Positive;
					CalcMode = 4;
				}
				if (ftoken.IndexOf("/rb-") > -1)
				{
					RefMode = 42;
					GraphLabel = strings.Negative;
					CalcMode = 4;
				}
				if (ftoken.IndexOf("/rb0") > -1)
				{
					RefMode = 43;
					GraphLabel = strings.ZeroCentered;
					CalcMode = 4;
				}
				if (ftoken.IndexOf("/rbz") > -1)
				{
					RefMode = 5;
					GraphLabel = strings.Closest;
					CalcMode = 4;
				}
				// Waviness
				if (ftoken.IndexOf("/xws") > -1) 
				{
					// "/xws2" and "/xws3" also contain "/xws", so this block sets Waviness 1 and
					// the later block replaces it. For example, "/xws3" ends with RefMode 63.
					ChartMode = 3;
					CalcMode = 3;
					RefMode = 61;
					GraphLabel = strings.Waviness + " 1";
				}
				if (ftoken.IndexOf("/xws2") > -1) 
				{
					ChartMode = 3;
					CalcMode = 3;
					RefMode = 62;
					GraphLabel = strings.Waviness + " 2";
				}
				if (ftoken.IndexOf("/xws3") > -1) 
				{
					ChartMode = 3;
					CalcMode = 3;
					RefMode = 63;
					GraphLabel = strings.Waviness + " 3";
				}
				// Distance
				if (ftoken.IndexOf("/dist") > -1) 
				{
					// The ScrMode set here is not final: it is decided again at the end of the
					// scan from RefMode and the /rgui and /scr switches.
					ScrMode = 1;
					RefMode = 90;
					GraphLabel = strings.Distance;
				}

				//--new: /rh /rv /rhv: horizontal, vertikal, beidse
				if (ftoken.IndexOf("/rh") > -1)
					refDir = DIRECTION.HOR;
				// "/rh" alone gives HOR and "/rv" alone gives VER; both together give HORVER. If
				// neither is present, refDir keeps its current value.
				if (ftoken.IndexOf("/rv") > -1)
					refDir = DIRECTION.VER;
				if (ftoken.IndexOf("/rh") > -1 && ftoken.IndexOf("/rv") > -1)
					refDir = DIRECTION.HORVER;

				//Circle
				if (ftoken.IndexOf("/angle") > -1)
				{
					// RefMode 1 makes DoCalculations produce no output array and sets the unit
					// type to None, which #TBLCIRCLE then uses when it converts angles.
					selectedCircleMeasurementValue = MeasurementValue.Angle;
					RefMode = 1;
				}

				if (ftoken.IndexOf("/vertical") > -1)
				{
					selectedCircleMeasurementValue = MeasurementValue.Vertical;
				}

				if (ftoken.IndexOf("/horizontal") > -1)
				{
					selectedCircleMeasurementValue = MeasurementValue.Horizontal;
				}

				if (ftoken.IndexOf("/circledev") > -1)
				{
					selectedCircleMeasurementValue = MeasurementValue.RadialDeviationFromCircle;
				}

				// The circle modes 100, 101 and 102 are checked after the straightness switches,
				// so they override any reference mode set above.
				if (ftoken.IndexOf("/ovality") > -1)
				{
					RefMode = 100;
				}

				if (ftoken.IndexOf("/meandiameter") > -1)
				{
					RefMode = 101;
				}

				// The local circle scale is used only when "/rl" is present and "/fittingrms" is
				// not. Otherwise it is explicitly switched off.
				if (ftoken.IndexOf("/fittingrms") > -1)
				{
					RefMode = 102;
				}
				else if (ftoken.IndexOf("/rl") > -1)
				{
					_useLocalCircleScale = true;
				}
				else
				{
					_useLocalCircleScale = false;
				}

				// Chart type
				if (ftoken.IndexOf("/t2dl") > -1) ChartMode = 3;
				// The last matching chart type in this order wins. "/tm" comes last and forces the
				// line type (3) together with the multi-chart flag.
				if (ftoken.IndexOf("/t2db") > -1) ChartMode = 2;
				if (ftoken.IndexOf("/t2da") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t2ds") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t2dp") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t2dx") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t2dc") > -1) ChartMode = 4;
				if (ftoken.IndexOf("/t3dc") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t3dl") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t3da") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/t3ds") > -1) ChartMode = 0;
				if (ftoken.IndexOf("/tm") > -1)
				{
					ChartMode = 3;
					MultiChart = 1;
				}

				// Selected circles, e.g. /v1/v2
				Match circleMatch = Regex.Match(ftoken, "(/\\s*[vV]\\s*\\d{1,2}\\s*[,]*\\s*)+");
				if (circleMatch.Success)
				{
					try
					{
						String circleString = circleMatch.Groups[0].Value;
						circleString = circleString.Replace(" ", "");
						circleString = circleString.Replace("v", "");
						circleString = circleString.Replace("V", "");
						circleString = circleString.Replace(",", "");
						circleString = circleString.Substring(1);
						SelectedCircles = Array.ConvertAll<string, int>(circleString.Split(new char[] { '/' }), s => int.Parse(s) - 1);
						// Indices at or beyond the number of points are dropped. If none remain,
						// the selection becomes {-1}, which later commands treat as "nothing
						// selected".
						if (myData != null)
						{
							SelectedCircles = SelectedCircles.Where(circle => circle < myData.samples.MeasurementPoints.Count).ToArray();
						}
						if (SelectedCircles.Length == 0)
						{
							SelectedCircles = new int[] { -1 };
						}
					}
					catch { }
				}

				// "/vall" replaces any numbered selection with the empty array, which means all
				// circles.
				if (Regex.Match(ftoken, "(/\\s*[vV]\\s*all\\s*)+").Success)
				{
					SelectedCircles = new int[0];
				}

				// Turns on auto indexing: each following #POLARCHART draws only the next circle
				// returned by CurrentCircleAuto, until the index wraps.
				if (Regex.Match(ftoken, "(/\\s*[vV]\\s*auto\\s*)+").Success)
				{
					_autoIndexCircles = true;
				}

				// Explicit list in the form circles{2;5}. The numbers are stored as written,
				// giving [2, 5], with no subtraction of 1 and no range filter. This block runs
				// last, so it overrides the switches above. Malformed input leaves the earlier
				// selection.
				if (ftoken.IndexOf("circles") > -1)
				{
					try
					{
						String circlesString = Regex.Match(ftoken, "circles{((\\d{1,2};{0,1})+)}+").Groups[1].Value;
						SelectedCircles = Array.ConvertAll<string, int>(circlesString.Split(new char[] { ';' }), int.Parse);
					}
					catch { }
				}

				// Runs only after #POLARCHART has built the model, on its second scan. Titles and
				// prefixes come from the lowercased token, so only their first letter is
				// uppercased again.
				if (PolarChartModel != null)
				{
					SetBoolParameter(x => PolarChartModel.IsLegendVisible = x, "ShowLegend", ftoken);
					SetStringParameter(x => PolarChartModel.Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "Title", ftoken);

					string measuredLegendPrefix = "Circle ";
					string calcLegendPrefix = "Calc ellipse ";
					SetStringParameter(x => measuredLegendPrefix = Char.ToUpper(x[0]).ToString() + x.Substring(1), "MeasuredSeriesLegendPrefix", ftoken);
					SetStringParameter(x => calcLegendPrefix = Char.ToUpper(x[0]).ToString() + x.Substring(1), "CalculatedSeriesLegendPrefix", ftoken);

					// Series are found by the default words "Calc" and "Circle" in their titles.
					// Calculated series are then numbered from 1 in order.
					var calcSeries = PolarChartModel.Series.Where(s => s.Title.Contains("Calc"));
					var measuredSeries = PolarChartModel.Series.Where(s => s.Title.Contains("Circle")).ToList();

					int seriesIndex = 1;
					foreach (var series in calcSeries)
					{
						series.Title = calcLegendPrefix + (seriesIndex++).ToString();
					}

					// Measured series take the selected circle numbers only when the selection
					// count equals the series count. For example, selection [0, 2] with two series
					// gives "Circle 1" and "Circle 3"; otherwise they are numbered 1, 2, 3 in
					// order.
					seriesIndex = 0;
					foreach (var series in measuredSeries)
					{
						if (SelectedCircles != null && SelectedCircles.Length != 0 && SelectedCircles.Length == measuredSeries.Count())
							series.Title = measuredLegendPrefix + (SelectedCircles[seriesIndex] + 1).ToString();
						else
							series.Title = measuredLegendPrefix + (seriesIndex + 1).ToString();
						seriesIndex++;
					}
				}

				// VerticalSeries and HorizontalSeries are expected to have been filled by
				// ComposeStraightnessChartModel. "XAxisTitle" and "YAxisTitle" go to the model's
				// first and second axes.
				if (LineChartModel != null)
				{
					SetBoolParameter(x => LineChartModel.IsLegendVisible = x, "ShowLegend", ftoken);
					SetStringParameter(x => LineChartModel.Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "Title", ftoken);
					SetBoolParameter(x => VerticalSeries.IsVisible = x, "ShowVertical", ftoken);
					SetBoolParameter(x => HorizontalSeries.IsVisible = x, "ShowHorizontal", ftoken);
					SetStringParameter(x => VerticalSeries.Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "VerticalSeriesTitle", ftoken);
					SetStringParameter(x => HorizontalSeries.Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "HorizontalSeriesTitle", ftoken);
					SetStringParameter(x => LineChartModel.Axes[0].Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "XAxisTitle", ftoken);
					SetStringParameter(x => LineChartModel.Axes[1].Title = Char.ToUpper(x[0]).ToString() + x.Substring(1), "YAxisTitle", ftoken);
				}

				// SCR mode is active when RefMode is still 53 or when /rgui or /scr appear
				// anywhere. For example, "/rb /scr" keeps RefMode 4 but sets ScrMode 1.
				ScrMode = 0;
				if (RefMode == 53 || (ftoken.IndexOf("/rgui") > -1 || ftoken.IndexOf("/scr") > -1))
				{
					ScrMode = 1;
				}

				// The value is taken from the lowercased token, so prefix="circle " becomes
				// "Circle ". With no quoted match, Groups[1].Value is empty and prefix is left
				// unchanged.
				if (ftoken.IndexOf("prefix") > -1)
				{
					String prefixString = System.Text.RegularExpressions.Regex.Match(ftoken, "prefix\\s*=\\s*\"(.+?)\"").Groups[1].Value;
					if (prefixString != null && prefixString.Length > 0 )
						prefix = Char.ToUpper(prefixString[0]).ToString();

					// Appends the rest of the value after the uppercased first character. A
					// one-character value becomes just that character in upper case.
					if (prefixString.Length > 1)
						prefix += prefixString.Substring(1);
				}
				retVal = true;
			}
			catch
			{

			}
			return retVal;
		}

		/// <summary>
		/// Finds the lowercased parameter name in the already lowercased input and reads
		/// name=value. Only 1, true, 0 or false call the setter; any other value leaves the target
		/// unchanged. Exceptions from the setter, such as a series that was never built, are
		/// swallowed so the option is skipped.
		/// </summary>
		private void SetBoolParameter(Action<bool> setter, string paramererName, string input) 
		{
			paramererName = paramererName.ToLower();
			int f = input.IndexOf(paramererName);
			if (f > -1)
			{
				// Example: "showlegend=0" yields "0" and calls setter(false).
				String tmpstr = System.Text.RegularExpressions.Regex.Match(input, paramererName + "=([0,1]|true|false)").Groups[1].Value;
				try
				{
					if (tmpstr == "1" || tmpstr == "true")
						setter(true);
					else if(tmpstr == "0" || tmpstr == "false")
						setter(false);
				}
				catch
				{
					// Just ignore param
				}
			}
		}

		/// <summary>
		/// Reads name="value" non-greedily, so title="a" subtitle="b" yields "a" for title.
		/// </summary>
		private void SetStringParameter(Action<string> setter, string paramererName, string input)
		{
			paramererName = paramererName.ToLower();
			int f = input.IndexOf(paramererName);
			if (f > -1)
			{
				String tmpstr = System.Text.RegularExpressions.Regex.Match(input, paramererName + "=\"(.+?)\"").Groups[1].Value;
				
				// An empty or absent value never reaches the setter, which lets callers index x[0]
				// without a length check. A setter exception is not caught here; it ends
				// ScanForParameters through that method's own catch, which then returns false.
				if (tmpstr != null && tmpstr.Length > 0) 
					setter(tmpstr);
			}
		}

		/// <summary>
		/// First rebuilds the reference flags on myData, then fills calculatedOutPut according to
		/// RefMode, then calls DoCalculateMinMaxP2P. RefMode 1 and any mode not handled here leave
		/// calculatedOutPut null. Exceptions are shown to the user and produce false.
		/// </summary>
		public override bool DoCalculations()
		{
			bool retVal = false;
			try
			{
				calculatedOutPut = null;
				CalculatedOutPutUnitType = UnitType.SmallDistance;

				// Normal mode: references come from AdjPos, the zero-based indices read by #APPOS.
				// An index is flagged only if it is below the original point count. For example,
				// AdjPos {0, 4} flags points 1 and 5.
				if (ScrMode == 0)
				{
					myData.samples.ReferenceHandler.ClearReferences();

					if (AdjPos != null)
					{
						for (int b = 0; b < AdjPos.Count(); b++)
						{
							for (int a = 0; a < myDataOriginal.samples.MeasurementPoints.Count; a++)
							{
								if (a == AdjPos[b])
									myData.samples.MeasurementPoints[a].IsReferencePoint = true;
							}
						}
					}
				}
				else
				{
					// SCR mode: the reference flags chosen on the original record are copied index
					// by index onto the working copy.
					myData.samples.ReferenceHandler.ClearReferences();
					for (int c = 0; c < myDataOriginal.samples.MeasurementPoints.Count; c++)
					{
						if (myDataOriginal.samples.MeasurementPoints[c].IsReferencePoint)
						{
							myData.samples.MeasurementPoints[c].IsReferencePoint = true;
						}
					}
				}

				// Straightness 
				//Raw Values
				if (RefMode == 0)
				{
					// Raw values: VER reads the vertical values, and both HOR and HORVER read the
					// horizontal values.
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					if (refDir == DIRECTION.VER)
					{
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].VerticalRawValue;
						}
					}
					else
					{
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].HorizontalRawValue;
						}
					}
				}

				if (RefMode == 1)
				{
					//Circle
					CalculatedOutPutUnitType = UnitType.None;
				}
				if (RefMode == 3)
				{
					//Reference
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					if (refDir == DIRECTION.VER)
					{
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].VerticalValue;
						}
					}
					else
					{ //GUD
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].HorizontalValue;
						}
					}
				}
				//Best fit functions
				if (RefMode == 4 || RefMode == 5 || RefMode == 41 || RefMode == 42 || RefMode == 43)
				{
					// The best-fit routine changes myData's values in place before they are read
					// back. RefMode 43 calls the same routine as 5 and differs only in the label
					// set during the scan.
					calculatedOutPut = new double[myDataOriginal.samples.MeasurementPoints.Count];

					switch (RefMode)
					{
						case 4:
							myData.samples.BestFit.BestFitAroundAverage();
							break;
						case 5:
							myData.samples.BestFit.BestFitAroundZero();
							break;
						case 41:
							myData.samples.BestFit.BestFitAllPositive();
							break;
						case 42:
							myData.samples.BestFit.BestFitAllNegative();
							break;
						case 43:
							myData.samples.BestFit.BestFitAroundZero();
							break;
					}

					//GUD
					if (refDir == DIRECTION.VER)
					{
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].VerticalValue;
						}
					}
					else
					{
						for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myData.samples.MeasurementPoints[i].HorizontalValue;
						}
					}
				}
				//GUI selection
				if (RefMode == 53)
				{
					// GUI selection reads myDataOriginal, so the reference flags and best fits
					// applied to myData do not affect these values.
					calculatedOutPut = new double[myDataOriginal.samples.MeasurementPoints.Count];
					if (refDir == DIRECTION.VER)
					{
						for (int i = 0; i < myDataOriginal.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myDataOriginal.samples.MeasurementPoints[i].VerticalValue;
						}
					}
					else
					{ //GUD
						for (int i = 0; i < myDataOriginal.samples.MeasurementPoints.Count; i++)
						{
							calculatedOutPut[i] = myDataOriginal.samples.MeasurementPoints[i].HorizontalValue;
						}
					}
				}

				//Waviness 1
				if (RefMode == 61)
				{
					// The waviness arrays come straight from Statistics, with 1, 2 or 3 selecting
					// the waviness level chosen by /xws, /xws2 or /xws3.
					if (refDir == DIRECTION.VER)
						calculatedOutPut = myData.samples.Statistics.VerticalWaviness(1);
					else
						calculatedOutPut = myData.samples.Statistics.HorizontalWaviness(1);
				}
				//Waviness 2
				if (RefMode == 62)
				{
					if (refDir == DIRECTION.VER)
						calculatedOutPut = myData.samples.Statistics.VerticalWaviness(2);
					else
						calculatedOutPut = myData.samples.Statistics.HorizontalWaviness(2);
				}
				//Waviness 3
				if (RefMode == 63)
				{
					if (refDir == DIRECTION.VER)
						calculatedOutPut = myData.samples.Statistics.VerticalWaviness(3);
					else
						calculatedOutPut = myData.samples.Statistics.HorizontalWaviness(3);
				}
				// Distance

				if (RefMode == 90)
				{
					// Distances are the only output tagged as LargeDistance, and that unit type is
					// then used when the values are converted.
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					CalculatedOutPutUnitType = UnitType.LargeDistance;
					for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
					{
						calculatedOutPut[i] = myData.samples.MeasurementPoints[i].Distance;
					}
				}

				if (RefMode == 100)
				{
					// Stops at the first point that is not a multi-record circle. The remaining
					// entries keep the array's default 0; for example, a single-point record gives
					// [0].
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
					{
						StraightnessMeasurementPointBase basePoint = myData.samples.MeasurementPoints[i] as StraightnessMeasurementPointBase;
						
						if (basePoint is StraightnessMeasurementPointMulti)
							calculatedOutPut[i] = (basePoint as StraightnessMeasurementPointMulti).OvalityValue;
						else
							break;
					}
				}

				if (RefMode == 101)
				{
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
					{
						// A NaN mean diameter ends the loop, and later entries stay 0.
						var result = myData.samples.GetMeanDiameter(i);
						if (!double.IsNaN(result))
							calculatedOutPut[i] = result;
						else
							break; // Probably this is not circle
					}
				}

				if (RefMode == 102)
				{
					calculatedOutPut = new double[myData.samples.MeasurementPoints.Count];
					for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
					{
						StraightnessMeasurementPointBase basePoint = myData.samples.MeasurementPoints[i] as StraightnessMeasurementPointBase;
						if (basePoint is StraightnessMeasurementPointMulti)
							calculatedOutPut[i] = (basePoint as StraightnessMeasurementPointMulti).FittingRMS;
						else
							break;
					}
				}

				// Runs after the mode-specific step, on whatever calculatedOutPut now holds,
				// including null.
				DoCalculateMinMaxP2P(); 
				
				retVal = true;
			}
			catch (Exception ex)
			{
				ProgramTopWindow.ShowMessageToUser(strings.Error + " " + ex.ToString());
				return false;
			}
			return retVal;
		}

		/// <summary>
		/// Intepretates command in selected cell
		/// </summary>
		/// <param name="range">Excel cell range</param>
		/// <param name="nextRow">Row number where new cell will be created if necessary</param>
		/// <returns></returns>
		public override bool InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
		{
			// nextRow stays -1 unless moveDown sets it. SetDefaultParameters clears the selection
			// before scanning so that it does not carry over from the previous cell.
			bool retVal = true;
			nextRow = -1;
			SetDefaultParameters();
			
			try
			{
				try
				{
					// A failed scan aborts the command with false. Exceptions thrown during the
					// scan are ignored and the command proceeds.
					bool scanOk = ScanForParameters();
					if (!scanOk)
					{
						return false;
					}
				}
				catch { }
				// For brobes -> hotfix
				IStraightnessMeasurementPoint point = null;
				StraightnessMeasurementPointMulti pointMulti = null;
				
				switch (VarName)
				{
					//-----------------------------------------
					// ReferencePoints
					//-----------------------------------------
					case "#APPOS":
						{
							// The token has the form "#appos=B12": one column letter follows '=',
							// and then the row number. That cell, for example "3,7", yields AdjPos
							// {2, 6}. Only the single character after '=' is read as the column.
							int index = token.IndexOf('=');
							if (index > -1)
							{
								String imyname = "";
								String refposition = "";
								String ch = "";
								int refrow = -1;
								try
								{
									imyname = token.Substring(0, index);
									ch = token.Substring(index + 1, 1);
									refrow = Int32.Parse(token.Substring(index + 2));
								}
								catch { }
								// The cell is read only when a name precedes '=' and the row
								// number parsed as positive.
								if (imyname.Length > 0 && refrow > 0)
								{
									refposition = "" + sheet.Cells[refrow, ch].Value2;
									String[] refs = refposition.Split(new char[] { ',' },
										StringSplitOptions.RemoveEmptyEntries);
									// Only one or two reference positions are accepted. Any other
									// count, or any entry that is not a positive number, leaves
									// AdjPos null, so DoCalculations flags no reference points.
									AdjPos = null;
									if (refs.Count() == 1) AdjPos = new int[1];
									else if (refs.Count() == 2) AdjPos = new int[2];

									if (AdjPos != null) // How many reference point used: 0,1,2
									{
										for (index = 0; index < AdjPos.Length; index++)
										{
											int topos = -1;
											AdjPos[index] = -1;
											try
											{
												topos = Int32.Parse(refs[index].Trim());
												topos--;
											}
											catch { }
											if (topos < 0)
											{
												AdjPos = null;
												break;
											}
											else
											{
												AdjPos[index] = topos;
											}
										}
									}

									// Clears the command cell once the reference cell has been
									// read.
									sheet.Cells[row, col].Value2 = Type.Missing;
								}
							}
						}
						break;
					// Chart
					case "#POLARCHART":
						try
						{
							// Charts follow the same order: calculate, then ScanForCPIData. A
							// false from ScanForCPIData returns true without drawing.
							bool chartCalcOk = DoCalculations();
							if (!chartCalcOk)
							{
								return false;	
							}

							bool chartPricessOk = ScanForCPIData();
							if (!chartPricessOk)
							{
								return true; //not senscritical
							}

							StraightnessMeasurementPointSingleAligment data;
							// Normal measurement
							if (ScrMode == 0)
							{
								data = myData;
							}
							else // SCR
							{
								data = myDataOriginal;
							}


							// The model is cleared before this scan so that options are not
							// applied to a stale model. The scan refreshes the selection and
							// auto-index state used to build the new model.
							PolarChartModel = null;
							ScanForParameters();

							int numberOfCircels = data.samples.MeasurementPoints.Count;

							// The local scale is used when /rl was given or the record has a
							// single circle. In auto mode, successive #POLARCHART cells draw
							// circles 1, 2, 3 and so on, one each.
							if (_autoIndexCircles)
								PolarChartModel = StraightnessChartBuilder.ComposePolarChartModel(data, null, new int[] { CurrentCircleAuto }, (_useLocalCircleScale || numberOfCircels == 1));
							else
								PolarChartModel = StraightnessChartBuilder.ComposePolarChartModel(data, null, SelectedCircles, (_useLocalCircleScale || numberOfCircels == 1));
							
							
							// The second scan sees the new model and sets its legend, title and
							// series labels.
							ScanForParameters(); // Again to update vchart = value if width... this function changes PolarChartModel/LineChartModel params

							if (PolarChartModel != null)
							{
								System.Drawing.Bitmap image = null;
								image = null;

								 image = StraightnessVM.GetChartImage(PolarChartModel, DiagramSizeX, DiagramSizeY);

								// Places the rendered image on the clipboard, keeping it after the
								// call, and pastes it at the command cell.
								Clipboard.SetDataObject(image, true);
								sheet.Paste(range, Type.Missing);
							}
						}
						catch { }
						break;
					// Chart
					case "#LINECHART":
						try
						{
							bool chartCalcOk = DoCalculations();
							if (!chartCalcOk)
							{
								return false;
							}

							bool chartPricessOk = ScanForCPIData();
							if (!chartPricessOk)
							{
								return true; //not senscritical
							}

							// Normal measurement
							if (ScrMode == 0)
							{
								// The chart is built from the original record in SCR mode and from
								// the working copy otherwise.
								selectedData = myData;
							}
							else // SCR
							{
								selectedData = myDataOriginal;
							}

							LineChartModel = StraightnessChartBuilder.ComposeStraightnessChartModel(selectedData, ref _verticalSeries, ref _horizonalSeries);
							ScanForParameters(); // Again to update vchart = value if width... this function changes PolarChartModel/LineChartModel params
							StraightnessChartBuilder.UpdateStraightnessChartAnnotations(selectedData, LineChartModel);

							System.Drawing.Bitmap image = null;
							image = StraightnessVM.GetChartImage(LineChartModel, DiagramSizeX, DiagramSizeY);
							Clipboard.SetDataObject(image, true);
							sheet.Paste(range, Type.Missing);
						}
						catch { }
						break;
					case "#CHART":
						try
						{
							bool chartCalcOk = DoCalculations();
							if (!chartCalcOk)
							{
								return false;
							}

							bool chartPricessOk = ScanForCPIData();
							if (!chartPricessOk)
							{
								return true; //not senscritical
							}

							// In normal mode the computed array is drawn when one exists.
							// Otherwise the whole record is drawn along refDir. SCR mode always
							// draws the original record.
							ViewDiagramLineBar diagram = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
							diagram.ShowLineLegend = false;
							diagram.HorizontalPCnt = 1;
							if (ScrMode == 0)
							{
								if (calculatedOutPut != null)
								{
									diagram.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart,
										Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, double.NaN);
								}
								else
								{
									diagram.Create(myData,
										GraphLabel, refDir,
										ChartMode, MultiChart, Limit1, Limit2,
										CalculatedOutPutUnitType, myUnitConverter, double.NaN);
								}
							}
							else
							{
								diagram.Create(myDataOriginal, GraphLabel, refDir,
									ChartMode, MultiChart, Limit1, Limit2,
									CalculatedOutPutUnitType, myUnitConverter, double.NaN);
							}
							System.Drawing.Bitmap diagrimage = diagram.GetImage(); 
							Clipboard.SetDataObject(diagrimage, true);
							sheet.Paste(range, Type.Missing);
						}
						catch { }
						break;
					case "#IMAGE":
						try
						{
							System.Drawing.Bitmap img = null;
							StraightnessVisual diag = null;
							bool chartCalcOk = DoCalculations();
							if (!chartCalcOk)
							{
								return false;
							}

							bool chartPricessOk = ScanForCPIData();
							if (!chartPricessOk)
							{
								return true; //not senscritical
							}

							if (ScrMode == 0)
							{
								diag = new StraightnessVisual(myData, DiagramSizeX, DiagramSizeY);
							}
							else
							{
								diag = new StraightnessVisual(myDataOriginal, DiagramSizeX, DiagramSizeY);
							}
							// Raw mode tells the visual to draw raw values. Any exception in this
							// case is reported as missing reference points and returns false.
							if (RefMode == 0)
							{
								diag.IsRawData = true;
							}

							img = diag.GetImage(DiagramSizeX, DiagramSizeY, BKGC, StraightnessVisual.CHARTYPE.ALL);
							if (img != null)
							{
								Clipboard.SetDataObject(img, true);
								sheet.Paste(range, Type.Missing);
								if (img != null)
								{
									img.Dispose();
								}
							}
						}
						catch (Exception)
						{
							ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);

							return false;
						}
						break;
					// Tables
					case "#NUM":
						if (!DoCalculations())
						{
							return false;
						}
						// With a selection, the row count is the record count of the first
						// selected circle. This applies only when that index is not negative and
						// the first point is a multi-record circle; otherwise nothing is written.
						// Without a selection, the count is the length of the computed output.
						// Each row then gets its number with a leading space, such as " 1".
						int nums = 0;
						if (SelectedCircles.Count() > 0)
						{
							if (SelectedCircles.First() >= 0 && myData.samples.MeasurementPoints[0] as StraightnessMeasurementPointMulti != null)
								nums = myData.samples.MeasurementPoints[SelectedCircles.First()].MeasurementRecords.Count;
							else break;
						}
						else
							if (calculatedOutPut != null)
								nums = calculatedOutPut.Count();
						if (nums > 0)
						{
							moveDown(range, nums, ref nextRow);
							for (int i = 0; i < nums; i++)
								sheet.Cells[row + i, col].Value2 = " " + (i + 1);
						}
						break;
					// No recalculation happens here, so the REF marks reflect the flags set by the
					// most recent DoCalculations or by the original record.
					case "#REF":
						if (ScrMode == 0)
						{
							if (myData.samples.MeasurementPoints.Count > 0)
							{
								moveDown(range, myData.samples.MeasurementPoints.Count, ref nextRow);
								for (int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
								{
									if (myData.samples.MeasurementPoints[i].IsReferencePoint)
									{
										sheet.Cells[row + i, col].Value2 = strings.REF;
									}
									else
									{
										sheet.Cells[row + i, col].Value2 = "";
									}
								}
							}
						}
						else
						{
							if (myDataOriginal.samples.MeasurementPoints.Count > 0)
							{
								moveDown(range, myDataOriginal.samples.MeasurementPoints.Count, ref nextRow);
								for (int i = 0; i < myDataOriginal.samples.MeasurementPoints.Count; i++)
								{
									if (myDataOriginal.samples.MeasurementPoints[i].IsReferencePoint)
									{
										sheet.Cells[row + i, col].Value2 = strings.REF;
									}
									else
									{
										sheet.Cells[row + i, col].Value2 = "";
									}
								}
							}
						}
						break;
					case "#MEANDIAMETER":

						// Only the first selected circle is used. An empty selection (all
						// circles), -1 or an index beyond the point count writes nothing.
						StraightnessMeasurementPointSingleAligment getData;
						if (ScrMode == 0)
							getData = myData;
						else
							getData = myDataOriginal;

						int selCircle = 0;
						if (SelectedCircles.Count() > 0){
							selCircle = SelectedCircles.First();
						}
						else
							break;

						// Sanity
						if (getData.samples.MeasurementPoints.Count <= selCircle || selCircle == -1)
							break;

						// The point type is checked on myData's first point, while the value is
						// read from getData and written without unit conversion.
						if (myData.samples.MeasurementPoints[0] is StraightnessMeasurementPointMulti)
							sheet.Cells[row, col].Value2 = (getData.samples.GetMeanDiameter(selCircle));
						break;
					case "#TBL":
						if (!DoCalculations())
						{
							return false;
						}
						moveDown(range, myData.samples.MeasurementPoints.Count, ref nextRow);
						if (!DoOutPutCalculations(range, null, true))
						{
							return false;
						}
						break;
					// Any selection other than exactly one circle throws; the outer catch logs the
					// exception and returns false.
					case "#TBLCIRCLE":
						if (!DoCalculations())
						{
							return false;
						}
						// Selected circles of multi log (shortened), or single log (even if selected)
						// throw new Exception if no circle or not selected or more than one circles selected
						if(SelectedCircles.Count() != 1)
							throw new InvalidOperationException("#TBLECIRCLE command requires exactly 1 selected circle!");
						
						// OOR sanity
						if (SelectedCircles.First() > (myData.samples.MeasurementPoints.Count-1))
							break;

						// Point isnt selected: ignore
						if (SelectedCircles.First() == -1)
							break;

						// Got circle, do magic
						IStraightnessMeasurementPoint currentPoint = myData.samples.MeasurementPoints[SelectedCircles.First()];
						StraightnessMeasurementPointMulti currentPointMulti;
						if (currentPoint is StraightnessMeasurementPointMulti)
							currentPointMulti = currentPoint as StraightnessMeasurementPointMulti;
						else break;

						// Records are written in descending angle order, one row each, after
						// moveDown has been given the record count.
						var records = currentPointMulti.MeasurementRecords.OrderByDescending(x => x.Angle);
						var list = records.ToList();
						moveDown(range, currentPointMulti.MeasurementRecords.Count, ref nextRow);
						int rowIndex = 0;
						foreach (var item in list)
						{
							double resultValue;
							switch (selectedCircleMeasurementValue)
							{
								case MeasurementValue.Horizontal:
									resultValue = item.ValueX;
									break;
								case MeasurementValue.Vertical:
									resultValue = item.ValueY;
									break;
								case MeasurementValue.Angle:
									resultValue = item.Angle;
									break;
								case MeasurementValue.RadialDeviationFromCircle:
									// The radial deviation is written with its sign reversed.
									resultValue = -currentPointMulti.GetRadialDeviationFromCircle(item);
									break;
								default:
									resultValue = item.ValueX;
									break;
							}
							
							// Converted with the unit type left by DoCalculations, for example
							// UnitType.None after /angle sets RefMode 1.
							sheet.Cells[row + rowIndex, col].Value2 = myUnitConverter.ToOutput(CalculatedOutPutUnitType, resultValue);
							
							rowIndex++;
						}
						break;
					case "#CIRCLEDIAM":
						// The circle reference diameter is converted as a large distance.
						sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.LargeDistance, myData.samples.ReferenceDiameter);
						break;
					case "#OVALITY":
						ScanForParameters();
						// No recalculation happens here: the ovality is read as stored on the
						// selected circle after the same range checks as #FITTINGRMS.
						if (ScrMode == 0)
						{
							selectedData = myData;
						}
						else
						{
							selectedData = myDataOriginal;
						}

						// Sanity
						if (!(SelectedCircles.Count() > 0))
							break;
						
						if (SelectedCircles.First() == -1)
							break;

						if(SelectedCircles.First() >= selectedData.samples.MeasurementPoints.Count)
							break;

						point = selectedData.samples.MeasurementPoints[SelectedCircles.First()];


						if (point is StraightnessMeasurementPointMulti)
							pointMulti = point as StraightnessMeasurementPointMulti;
						
						else break;
						
						sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.SmallDistance, pointMulti.OvalityValue);
						break;
					case "#FITTINGRMS":
						if (!DoCalculations())
						{
							return false;
						}
						// Scans again after DoCalculations, then takes the first selected circle
						// if it is a valid multi-record point.
						ScanForParameters();
						if (ScrMode == 0)
						{
							selectedData = myData;
						}
						else
						{
							selectedData = myDataOriginal;
						}
						// Sanity
						if (!(SelectedCircles.Count() > 0))
							break;
						
						if (SelectedCircles.First() == -1)
							break;

						if (SelectedCircles.First() >= selectedData.samples.MeasurementPoints.Count)
							break;

						point = selectedData.samples.MeasurementPoints[SelectedCircles.First()];

						if (point is StraightnessMeasurementPointMulti)
							pointMulti = point as StraightnessMeasurementPointMulti;
						else 
							break;

						sheet.Cells[row, col].Value2 = myUnitConverter.ToOutput(UnitType.SmallDistance, pointMulti.FittingRMS);
						break;
					case "#MIN":
					case "#MAX":
					case "#P2P":
					case "#AVG":
					case "#STDDEV":
					case "#RMS":
					case "#MAXWAVINESS":
						// Statistics are written only in normal mode, so SCR mode leaves the cell
						// unchanged. They are read after DoCalculations, for example after a best
						// fit.
						if (ScrMode == 0)
						{
							if (!DoCalculations())
							{
								return false;
							}

							StraightnessMeasurementPointSingleAligment measureSelect;
							//Straightness
							if( RefMode ==53 )
							{
								measureSelect = myDataOriginal;
							}
							else
								measureSelect = myData;

							// The raw token is checked for "/rh" first, so "/rh/rv" gives
							// horizontal statistics. If neither switch is present, nothing is
							// written.
							if (token.ToLower().Contains("/rh"))
							{
								if(VarName.Equals("#MAX"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalMax);
								if(VarName.Equals("#MIN"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalMin);
								if(VarName.Equals("#P2P"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalPeakToPeak);
								if(VarName.Equals("#AVG"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalAverage);
								// stddev
								if(VarName.Equals("#STDDEV"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalStandardDeviation);
								// end stddev
								if(VarName.Equals("#RMS"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.HorizontalRMS);
								if(VarName.Equals("#MAXWAVINESS"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.MaxHorizontalWaviness(0));
							}
							else if (token.ToLower().Contains("/rv"))
							{
								if(VarName.Equals("#MAX"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalMax);
								if(VarName.Equals("#MIN"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalMin);
								if(VarName.Equals("#P2P"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalPeakToPeak);
								if(VarName.Equals("#AVG"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalAverage);
								// stddev
								if(VarName.Equals("#STDDEV"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalStandardDeviation);
								// end stddev
								if(VarName.Equals("#RMS"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.VerticalRMS);
								if(VarName.Equals("#MAXWAVINESS"))
									sheet.Cells[row, col].Value2 = measureSelect.UnitConverter.ToOutput(UnitType.SmallDistance,
										measureSelect.samples.Statistics.MaxVerticalWaviness(0));
							}
						}
						break;
					//-----------------------------------------
					// Output
					//-----------------------------------------
					case "#PRINT":
						// Clearing prefix and the selection lets the scan show whether the token
						// names any circles.
						prefix = "";
						SelectedCircles = null;
						ScanForParameters();
						// No selection writes only the prefix; {-1} writes an empty cell; the
						// empty array lists every point, for example "1, 2, 3".
						if (SelectedCircles == null)
						{
							range.Value2 = prefix;
						}
						else if (SelectedCircles.Length == 1 && SelectedCircles[0] == -1)
						{
							range.Value2 = "";
						}
						else if (SelectedCircles.Length == 0)
						{
							// All point
							string selected = prefix;
							// A numbered selection [0, 2] with prefix "Circles " writes "Circles
							// 1, 3".
							for(int i = 0; i < myData.samples.MeasurementPoints.Count; i++)
							{
								selected += (i + 1).ToString("d");
								if (i < myData.samples.MeasurementPoints.Count - 1)
									selected += ", ";
							}
							range.Value2 = selected;
						}
						else
						{
							string selected = prefix;
							for (int i = 0; i < SelectedCircles.Length; i++)
							{
								selected += (SelectedCircles[i] + 1).ToString("d");
								if (i < SelectedCircles.Length - 1)
									selected += ", ";
							}
							range.Value2 = selected;
						}
						break;
					case "#UBOUND-X":
					case "#UBOUND-Y":
						// With no selection the cell receives the point count. A single valid
						// circle gives that circle's record count, and only if it is multi-record.
						// Any other selection writes nothing.
						SelectedCircles = null;
						ScanForParameters();
						if (SelectedCircles == null)
						{
							range.Value2 = myData.samples.MeasurementPoints.Count;
						}
						else if (SelectedCircles.Count() == 1 && SelectedCircles[0] > -1)
						{
							point = myData.samples.MeasurementPoints[SelectedCircles[0]];
							if (point is StraightnessMeasurementPointMulti)
								range.Value2 = (point as StraightnessMeasurementPointMulti).MeasurementRecords.Count;
						}
						break;

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception not caught earlier is logged, and the command reports failure.
				AddExceptionToLogFile(ex);

				retVal = false;
			}

			return retVal;
		}
		 
	}
}
