/*
 * Turns a summary command token into display settings, then fills an Excel range from a vibrometer
 * record with a chart image, a point image, a value table, point labels, cleared cells or the RPM.
 * SetRecord supplies the record as myData. InterpretateCommand then runs ScanForParameters, which
 * sets the reference axis, value filter, chart mode and point bitmask. DoCalculations then reads
 * those settings and fills calculatedOutPut and the selected list, which the #CHART, #IMAGE and
 * #TBL branches consume. Images reach the sheet by being put on the clipboard and pasted into the
 * range.
 */
using EasyLink.Program.UI;
using EasyLink.Program.UI.Vibrometer;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;
using Measurements.Vibrometer;
using Measurements.Utilities.Xml;
using Measurements;

namespace EasyLink.Program.Summary.Vibrometer
{
	internal class VibrometerParser : SummaryParser
	{
		/// <summary>
		/// Working copy of the record, reloaded from its file; every calculation and image reads
		/// this one.
		/// </summary>
		private Measurements.Vibrometer.Vibrometer myData = null;

		/// <summary>
		/// The record exactly as handed to SetRecord; it is also the fallback for myData.
		/// </summary>
		private Measurements.Vibrometer.Vibrometer myDataOriginal = null;

		public void SetRecord(Measurements.Vibrometer.Vibrometer newMyData)
		{
			myDataOriginal = newMyData;
			SetMeasureData(myDataOriginal);

			// If reloading fails the error is logged and myData falls back to the passed record.
			try
			{
				// A fresh instance, so the XML load fills a separate object and leaves the
				// caller's record untouched.
				myData = new Measurements.Vibrometer.Vibrometer();

				VibrometerXml xml = new VibrometerXml(myData);
				xml.LoadFile(myDataOriginal.FilePath);
				// The loaded copy takes the caller's unit converter, so values from the copy are
				// converted the same way as the original's.
				myData.UnitConverter = newMyData.UnitConverter;
			}
			catch (Exception e)
			{
				myData = myDataOriginal;
				AddExceptionToLogFile(e);
			}
		}

		public override bool ScanForParameters()
		{
			// Any exception returns false after showing the message, so bOK is only true when
			// every switch was read.
			bool bOK = false; //Return value
			base.ScanForParameters();

			try
			{
				// Example: "/RV /SHP /P14" becomes "/rv/shp/p14", giving RefMode 1, RefMode2 1 and
				// GraphLabel Vertical followed by a space and HP.
				string defCmd = token.ToLower().Replace(" ", "");//Remove all spaces

				GraphLabel = "";

				ParseForPointSelection(defCmd);

				MultiChart = 0;

				ChartMode = 0;
				GraphLabel = strings.TotalLevel;
				RefMode = 0;
				// Every switch is a plain substring test and the checks run in order, so when
				// several match, the last one wins: "/rh/ra" ends with RefMode 2 and the Axial
				// label.
				if (defCmd.IndexOf("/rh") > -1) { RefMode = 0; GraphLabel = strings.Horizontal; }
				if (defCmd.IndexOf("/rv") > -1) { RefMode = 1; GraphLabel = strings.Vertical; }
				if (defCmd.IndexOf("/ra") > -1) { RefMode = 2; GraphLabel = strings.Axial; }

				RefMode2 = 0;
				// "/sa" is also found inside "/sarrow", so "/sarrow" first sets RefMode2 2 and
				// appends Acceleration, then the next line sets 3 and clears the label.
				if (defCmd.IndexOf("/slp") > -1) { RefMode2 = 0; GraphLabel = GraphLabel + " " + strings.LP; }
				if (defCmd.IndexOf("/shp") > -1) { RefMode2 = 1; GraphLabel = GraphLabel + " " + strings.HP; }
				if (defCmd.IndexOf("/sa") > -1) { RefMode2 = 2; GraphLabel = GraphLabel + " " + strings.Acceleration; }
				if (defCmd.IndexOf("/sarrow") > -1) { RefMode2 = 3; GraphLabel = ""; }

				// Only ChartMode 0, 2, 3 and 4 are produced; the later tests reset earlier ones,
				// and "/tm" also turns on MultiChart.
				if (defCmd.IndexOf("/t2dl") > -1) { ChartMode = 3; }
				if (defCmd.IndexOf("/t2db") > -1) { ChartMode = 2; }
				if (defCmd.IndexOf("/t2da") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t2ds") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t2dp") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t2dx") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t2dc") > -1) { ChartMode = 4; }
				if (defCmd.IndexOf("/t3dc") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t3dl") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t3da") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/t3ds") > -1) { ChartMode = 0; }
				if (defCmd.IndexOf("/tm") > -1) { ChartMode = 3; MultiChart = 1; }

				ValMode = 0;
				MultiTbl = 0;
				PointChose = 0;

				// PointChose is a bitmask where bit n selects point n+1. "/p1" also matches inside
				// "/p12" to "/p18", which adds nothing since those masks already include bit 0:
				// "/p14" gives 1 | 15 = 15, points 1 to 4.
				if (defCmd.IndexOf("/p1") > -1) { PointChose |= 1; }
				if (defCmd.IndexOf("/p2") > -1) { PointChose |= 2; }
				if (defCmd.IndexOf("/p3") > -1) { PointChose |= 4; }
				if (defCmd.IndexOf("/p4") > -1) { PointChose |= 8; }
				if (defCmd.IndexOf("/p5") > -1) { PointChose |= 16; }
				if (defCmd.IndexOf("/p6") > -1) { PointChose |= 32; }
				if (defCmd.IndexOf("/p7") > -1) { PointChose |= 64; }
				if (defCmd.IndexOf("/p8") > -1) { PointChose |= 128; }
				if (defCmd.IndexOf("/p12") > -1) { PointChose |= 3; }
				if (defCmd.IndexOf("/p13") > -1) { PointChose |= 7; }
				if (defCmd.IndexOf("/p14") > -1) { PointChose |= 15; }
				if (defCmd.IndexOf("/p15") > -1) { PointChose |= 31; }
				if (defCmd.IndexOf("/p16") > -1) { PointChose |= 63; }
				if (defCmd.IndexOf("/p17") > -1) { PointChose |= 127; }
				if (defCmd.IndexOf("/p18") > -1) { PointChose |= 255; }
				// With no point switch, all eight points are chosen.
				if (PointChose == 0) { PointChose = 255; }

				// MultiTbl counts the set bits, e.g. mask 15 gives 4.
				for (int i = 0; i < 8; i++)
				{
					int ind = 1 << i;
					if ((ind & PointChose) != 0)
					{
						MultiTbl++;
					}
				}
				bOK = true;
			}
			catch (Exception e)
			{
				UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
				return false;
			}
			return bOK;
		}

		private int PointChose = 0;
		private int RefMode2 = 0;
		private int MultiTbl = 0;
		/// <summary>
		/// Points and axes that had values in the last DoCalculations; #IMAGE hands this list to
		/// VibrometerVisual.
		/// </summary>
		private List<VibrometerVisual.VisiblePoint> selected = new List<VibrometerVisual.VisiblePoint>();

		/// <summary>
		/// Builds the list again when it is null, because DoCalculations clears it before each run.
		/// </summary>
		private void AddSelection(int point, VibrometerPointAxis axis)
		{
			if (selected == null)
			{
				selected = new List<VibrometerVisual.VisiblePoint>();
			}
			VibrometerVisual.VisiblePoint dummy = new VibrometerVisual.VisiblePoint();
			dummy.point = point;
			dummy.axis = axis;
			dummy.show = true;
			selected.Add(dummy);
		}

		public override bool DoCalculations()
		{
			bool bOK = false;
			try
			{
				// Each position gets one slot. NegativeInfinity marks a slot with no value, either
				// because the point is not in the mask or because it lacks the chosen reading.
				calculatedOutPut = null;
				// Cleared so that AddSelection starts a new list and no selection carries over
				// from an earlier run.
				selected = null;
				calculatedOutPut = new double[myData.MeasurementPoints.Positions.Count()];

				// Stays None only when no chosen point has values on the selected axis.
				CalculatedOutPutUnitType = UnitType.None;
				for (int i = 0; i < calculatedOutPut.Count(); i++) calculatedOutPut[i] = double.NegativeInfinity;
				switch (RefMode)
				{
					case 0:
						// Output index nr maps to Positions key nr + 1, and only bits 0 to 7 exist
						// in PointChose, so positions past the eighth stay at NegativeInfinity.
						for (int nr = 0; nr < myData.MeasurementPoints.Positions.Count(); nr++)
						{
							int ind = 1 << nr;
							if ((ind & PointChose) != 0)
							{
								if (myData.MeasurementPoints.Positions[nr + 1] != null)
								{
									var ref1 = myData.MeasurementPoints.Positions[nr + 1].Axis[VibrometerPointAxis.Horizontal];

									if (ref1.HasValues)
									{
										switch (RefMode2)
										{
											// RefMode2 0 reads the LP value and 1 reads the HP
											// value. Any other value, including the arrow mode 3,
											// reads the G value and switches the unit to
											// BearingCondition.
											case 0:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueLPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueLPMillimeterS.Value;
												break;
											case 1:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueHPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueHPMillimeterS.Value;
												break;
											default:
												CalculatedOutPutUnitType = UnitType.BearingCondition;
												if (ref1.VibrometerValueG.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueG.Value;
												break;
										}
										// The point is added to the selection whenever its axis
										// has values, even if the chosen reading itself was
										// missing.
										AddSelection(nr + 1, VibrometerPointAxis.Horizontal);
									}
								}
							}
						}
						break;
					case 1:
						CalculatedOutPutUnitType = UnitType.VibrationLevel;
						for (int nr = 0; nr < myData.MeasurementPoints.Positions.Count(); nr++)
						{
							int ind = 1 << nr;
							if ((ind & PointChose) != 0)
							{
								if (myData.MeasurementPoints.Positions[nr + 1] != null)
								{
									var ref1 = myData.MeasurementPoints.Positions[nr + 1].Axis[VibrometerPointAxis.Vertical];

									if (ref1.HasValues)
									{
										switch (RefMode2)
										{
											case 0:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueLPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueLPMillimeterS.Value;
												break;
											case 1:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueHPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueHPMillimeterS.Value;
												break;
											default:
												CalculatedOutPutUnitType = UnitType.BearingCondition;
												if (ref1.VibrometerValueG.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueG.Value;
												break;
										}
										AddSelection(nr + 1, VibrometerPointAxis.Vertical);
									}
								}
							}
						}
						break;
					default:
						CalculatedOutPutUnitType = UnitType.VibrationLevel;
						for (int nr = 0; nr < myData.MeasurementPoints.Positions.Count(); nr++)
						{
							int ind = 1 << nr;
							if ((ind & PointChose) != 0)
							{
								if (myData.MeasurementPoints.Positions[nr + 1] != null)
								{
									var ref1 = myData.MeasurementPoints.Positions[nr + 1].Axis[VibrometerPointAxis.Axial];

									if (ref1.HasValues)
									{
										switch (RefMode2)
										{
											case 0:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueLPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueLPMillimeterS.Value;
												break;
											case 1:
												CalculatedOutPutUnitType = UnitType.VibrationLevel;
												if (ref1.VibrometerValueHPMillimeterS.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueHPMillimeterS.Value;
												break;
											default:
												CalculatedOutPutUnitType = UnitType.BearingCondition;
												if (ref1.VibrometerValueG.HasValue)
													calculatedOutPut[nr] = ref1.VibrometerValueG.Value;
												break;
										}
										AddSelection(nr + 1, VibrometerPointAxis.Axial);
									}
								}
							}
						}
						break;
				}
				// Runs after the slots are filled, so the min, max and peak-to-peak figures
				// reflect this filter.
				DoCalculateMinMaxP2P();
				bOK = true;
			}
			catch (Exception e)
			{
				UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
				return false;
			}
			return bOK;
		}

		public override bool InterpretateCommand(Excel.Range range, out int nextRow)
		{
			bool bOK = true;
			// Stays -1 unless a moveDown call sets the row where processing continues.
			nextRow = -1;

			try
			{
				try
				{
					// A false result ends the command; an exception from the scan is swallowed and
					// the switch still runs.
					if (!ScanForParameters()) { return false; }
				}
				catch { }

				switch (this.VarName)
				{
					case "#CHART":
						try
						{
							if (!DoCalculations()) { return false; }
							// When ScanForCPIData fails, the command counts as handled and nothing
							// is drawn.
							if (!ScanForCPIData()) { return true; }

							ViewDiagramLineBar obj1 = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
							if (calculatedOutPut != null)
							{
								// The chart takes the unit type DoCalculations set for the filter.
								obj1.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, double.NaN);
								obj1.ShowLineLegend = false;
								obj1.ShowZeroLine = false;
								obj1.ShowLimitLine = false;
								obj1.ShowHorizontalPCnt = true;
								obj1.HorizontalPCnt = 1;

								Bitmap newImage = obj1.GetImage();
								// The bitmap goes through the clipboard because sheet.Paste
								// inserts whatever the clipboard holds at the range.
								Clipboard.SetDataObject(newImage, true);

								sheet.Paste(range);
							}
						}
						catch { }
						break;
					case "#IMAGE":
						try
						{
							Bitmap newImage = null;
							if (!DoCalculations()) { return false; }

							if (!ScanForCPIData()) { return true; }

							VibrometerVisual dObj = new VibrometerVisual(
								myData,
								DiagramSizeX,
								DiagramSizeY);

							dObj.Selected = selected;

							// RefMode2 3 selects arrows and 2 selects bearing condition; 0 and 1
							// both draw total level.
							if (RefMode2 == 3)
							{
								newImage = dObj.GetImage(DiagramSizeX, DiagramSizeY, BKGC, VibrometerVisual.CHARTYPE.ARROW);
							}
							else if (RefMode2 == 2)
							{
								newImage = dObj.GetImage(DiagramSizeX, DiagramSizeY, BKGC, VibrometerVisual.CHARTYPE.BEARINGCONDITION);
							}
							else
							{
								newImage = dObj.GetImage(DiagramSizeX, DiagramSizeY, BKGC, VibrometerVisual.CHARTYPE.TOTALLEVEL);
							}

							Clipboard.SetDataObject(newImage, true);

							sheet.Paste(range);

							if (newImage != null) { newImage.Dispose(); newImage = null; }

						}
						catch (Exception)
						{
							// Any failure in this branch is reported as the token having no
							// reference points.
							UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
							return false;
						}
						break;
					case "#MOVE":
						// Reserves one row per position below the range, then empties each of
						// those cells.
						moveDown(range, myData.MeasurementPoints.Positions.Count(), ref nextRow);
						for (int nr = 0; nr < myData.MeasurementPoints.Positions.Count(); nr++)
						{
							sheet.Cells[row + nr, col].Value2 = System.Reflection.Missing.Value;
						}
						break;
					case "#NUM":
						moveDown(range, myData.MeasurementPoints.Positions.Count(), ref nextRow);
						for (int nr = 0; nr < myData.MeasurementPoints.Positions.Count(); nr++)
						{
							// Writes labels counting up from 1, such as "Point 1", matching the
							// Positions keys.
							sheet.Cells[row + nr, col].Value2 = strings.Point + " " + (nr + 1);
						}
						break;
					case "#RPM":
						if (myData.RPM != null)
						{
							// RPM is passed through the unit converter as UnitType.None; with no
							// RPM the cell is set to an empty string.
							range.Value2 = myUnitConverter.ToOutput(UnitType.None, myData.RPM.Value);
						}
						else
						{
							range.Value2 = "";
						}
						break;
					case "#TBL":
						// Scanned again here with its result ignored; DoCalculations alone decides
						// whether the table is written.
						ScanForParameters();
						if (DoCalculations())
						{
							// Reserves one row per output slot before DoOutPutCalculations writes
							// the values.
							moveDown(range, calculatedOutPut.Count(), ref nextRow);
							if (!DoOutPutCalculations(range, null, true)) { return false; }
						}
						else { return false; }
						break;
				}
			}
			catch (Exception e)
			{
				// Errors from any branch, including reading myData, are logged and make the
				// command return false.
				AddExceptionToLogFile(e);
				bOK = false;
			}
			return bOK;
		}
	}
}
