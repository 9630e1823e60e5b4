/*
 * Turns a value-measurement command token into settings and then into one array of numbers for one
 * measuring line. SetRecord keeps the record passed in and loads a second copy from its file.
 * ScanForParameters reads switches from the token into RefMode, refDir, ChartMode, detector and
 * lineChoice. DoCalculations then sets reference points on the loaded copy, picks one sample and
 * fills calculatedOutPut from raw, referenced, best-fitted or waviness values. SetRecord and
 * ScanForParameters must run before DoCalculations, because it reads both records and the parsed
 * modes. moveDown shifts a block of sheet rows down to make room.
 */
namespace EasyLink.Program.Summary.Value
{
  using System;
  using System.Linq;
  using EasyLink.Program.UI.Value;
  using Measurements.Values;
  using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Most modes are reset at the start of each scan. refDir is assigned only when a direction
    /// switch appears in the token, so it is not reset by a scan without one.
    /// </summary>
    internal class ValueParser : SummaryParser
    {
      /// <summary>
      /// Set only by the public constructor; the private parameterless constructor leaves it null.
      /// </summary>
      private UI.Value.Value valueWindow = null;
      /// <summary>
      /// Copy loaded from the record's file. DoCalculations marks reference points and runs best
      /// fits on this copy, not on myDataOriginal.
      /// </summary>
      private ValuesAligment myData = null;
      /// <summary>
      /// The record as passed to SetRecord. DoCalculations reads its point counts and reference
      /// flags but writes nothing to it.
      /// </summary>
      private ValuesAligment myDataOriginal = null;
      /// <summary>
      /// Zero-based sample index chosen by a /dN switch on a #tbl token. None leaves the choice to
      /// lineChoice.
      /// </summary>
      private Detector detector;
      /// <summary>
      /// Set to 100 by /graph and to 300 by /time, and 0 otherwise.
      /// </summary>
      private int RefMode2 = 0;

      /// <summary>
      /// Bit mask of measuring lines: bit i stands for line i+1. It is reset before each scan and
      /// falls back to 1 (line 1) when no line is given.
      /// </summary>
      int lineChoice = 0;

      private ValueParser()
        : base()
      {
      }

      public ValueParser(UI.Value.Value valueWindow)
      {
        this.valueWindow = valueWindow;
      }

      /// <summary>
      /// The base class gets the original record. Calculations run on the freshly loaded copy,
      /// which takes over the original's UnitConverter.
      /// </summary>
      public void SetRecord(ValuesAligment newMyData)
      {
        this.myDataOriginal = newMyData;
        this.SetMeasureData(this.myDataOriginal);
        // If loading fails, myData is cleared so no previous record's data is used.
        try
        {
          Measurements.Utilities.Xml.ValuesXml valxml = new Measurements.Utilities.Xml.ValuesXml();
          this.myData = valxml.Load(this.myDataOriginal.FilePath);
          this.myData.UnitConverter = newMyData.UnitConverter;
        }
        catch
        {
          this.myData = null;
        }
      }

      /// <summary>
      /// Switches are found by plain substring search in a fixed order, so when several match, the
      /// later check wins. For example, "/rb+" also contains "/rb", so RefMode ends as 41, not 4.
      /// The method returns false only if an exception is thrown after the base scan.
      /// </summary>
      public override bool ScanForParameters()
      {
        bool re = false;
        base.ScanForParameters();
        try
        {
          // Lowercasing and removing spaces makes "#TBL /D 12" read as "#tbl/d12", so switches
          // match regardless of case or spacing.
          String s = this.token.ToLower().Replace(" ", "");

          this.GraphLabel = "";

          this.lineChoice = 0;
          this.RefMode2 = 0;
          this.RefMode = 0;

          this.CalcMode = 0;
          this.MultiChart = 0;
          this.ChartMode = 0;

          this.GraphLabel = strings.TotalLevel;
          this.detector = Detector.None;

          // Two-digit numbers are tested before one-digit ones because "/d1" is a substring of
          // "/d10" to "/d16". This way "#tbl/d12" yields DET12, not DET01.
          if (s.IndexOf("#tblval") > -1 || s.IndexOf("#tbl") > -1)
          {
            if (s.IndexOf("/d10") > -1) this.detector = Detector.DET10;
            else if (s.IndexOf("/d11") > -1) this.detector = Detector.DET11;
            else if (s.IndexOf("/d12") > -1) this.detector = Detector.DET12;
            else if (s.IndexOf("/d13") > -1) this.detector = Detector.DET13;
            else if (s.IndexOf("/d14") > -1) this.detector = Detector.DET14;
            else if (s.IndexOf("/d15") > -1) this.detector = Detector.DET15;
            else if (s.IndexOf("/d16") > -1) this.detector = Detector.DET16;
            else if (s.IndexOf("/d1") > -1) this.detector = Detector.DET01;
            else if (s.IndexOf("/d2") > -1) this.detector = Detector.DET02;
            else if (s.IndexOf("/d3") > -1) this.detector = Detector.DET03;
            else if (s.IndexOf("/d4") > -1) this.detector = Detector.DET04;
            else if (s.IndexOf("/d5") > -1) this.detector = Detector.DET05;
            else if (s.IndexOf("/d6") > -1) this.detector = Detector.DET06;
            else if (s.IndexOf("/d7") > -1) this.detector = Detector.DET07;
            else if (s.IndexOf("/d8") > -1) this.detector = Detector.DET08;
            else if (s.IndexOf("/d9") > -1) this.detector = Detector.DET09;
          }

          // point selections first..

          ParseForPointSelection(s);

          // A match only counts when it starts after index 1. "/d1" followed by a digit 0 to 6
          // is "/d10" to "/d16", so it does not set bit 0.
          for (int i = 0; i < 16; i++)
          {
            // Regex.Match returns Index 0 when nothing matches, so the > 1 test also rejects a
            // missing switch. For "#val/d3/d12", bits 2 and 11 are set, giving 4 + 2048 = 2052.
            if (System.Text.RegularExpressions.Regex.Match(s, "/d" + (i + 1).ToString() + "(?![0-6])").Index > 1)
            {
              this.lineChoice |= 1 << i;
            }

          }

          if (this.lineChoice == 0) this.lineChoice = 1;

          // "/rangle" also contains "/ra", so it sets raw mode and the Raw label as well as the
          // angle direction below.
          if (s.IndexOf("/ra") > -1)
          {
            this.RefMode = 0;
            this.GraphLabel = strings.Raw;
          }
          
          if (s.IndexOf("/r2") > -1)
          {
            this.RefMode = 3;
            this.GraphLabel = strings.Reference;
          }

          if (s.IndexOf("/rb") > -1)
          {
            this.RefMode = 4;
            this.GraphLabel = strings.AverageCentered;
            this.CalcMode = 4;
          }

          if (s.IndexOf("/rb+") > -1)
          {
            this.RefMode = 41;
            this.GraphLabel = strings.Positive;
            this.CalcMode = 4;
          }

          if (s.IndexOf("/rb-") > -1)
          {
            this.RefMode = 42;
            this.GraphLabel = strings.Negative;
            this.CalcMode = 4;
          }

          // "/rbz" also contains "/rb", and because this check comes later, RefMode ends as 5.
          if (s.IndexOf("/rbz") > -1)
          {
            this.RefMode = 5;
            this.GraphLabel = strings.Closest;
            this.CalcMode = 4;
          }

          // waviness

          if (s.IndexOf("/xws") > -1)
          {
            this.ChartMode = 3;
            this.CalcMode = 3;
            this.RefMode = 61;
            this.GraphLabel = strings.Waviness + " 1";
          }

          // "/xws2" and "/xws3" also contain "/xws", so these later checks overwrite RefMode 61
          // with 62 or 63. DoCalculations turns that number into the waviness order 1, 2 or 3.
          if (s.IndexOf("/xws2") > -1)
          {
            this.ChartMode = 3;
            this.CalcMode = 3;
            this.RefMode = 62;
            this.GraphLabel = strings.Waviness + " 2";
          }

          if (s.IndexOf("/xws3") > -1)
          {
            this.ChartMode = 3;
            this.CalcMode = 3;
            this.RefMode = 63;
            this.GraphLabel = strings.Waviness + " 3";
          }

          // ref points

          if (s.IndexOf("/rangle") > -1)
          {
            this.refDir = DIRECTION.ANG;
          }

          if (s.IndexOf("/rh") > -1)
          {
            this.refDir = DIRECTION.HOR;
          }

          if (s.IndexOf("/rv") > -1)
          {
            this.refDir = DIRECTION.VER;
          }

          // Giving both /rv and /rh overrides the single direction set by the checks just above.
          if (s.IndexOf("/rv") > -1 && s.IndexOf("/rh") > -1)
          {
            this.refDir = DIRECTION.HORVER;
          }


          if (s.IndexOf("/graph") > -1)
          {
            this.RefMode2 = 100;
            this.GraphLabel = strings.GraphView;
          }

          if (s.IndexOf("/time") > -1)
          {
            this.RefMode2 = 300;
            this.GraphLabel = strings.Date;
          }


          // The chart switches come after the waviness checks, so a /t2d or /t3d switch overrides
          // the ChartMode 3 set by /xws. /tm is checked last and forces ChartMode 3 with
          // MultiChart 1.
          if (s.IndexOf("/t2dl") > -1) this.ChartMode = 3;
          if (s.IndexOf("/t2db") > -1) this.ChartMode = 2;
          if (s.IndexOf("/t2da") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t2ds") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t2dp") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t2dx") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t2dc") > -1) this.ChartMode = 4;

          if (s.IndexOf("/t3dc") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t3dl") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t3da") > -1) this.ChartMode = 0;
          if (s.IndexOf("/t3ds") > -1) this.ChartMode = 0;

          if (s.IndexOf("/tm") > -1)
          {
            this.ChartMode = 3;
            this.MultiChart = 1;
          }

          // ScrMode 1 makes DoCalculations copy the record's own reference points instead of using
          // AdjPos.
          this.ScrMode = 0;

          if (s.IndexOf("/scr") > -1 || s.IndexOf("/rgui") > -1)
          {
            this.ScrMode = 1;
          }

          re = true;
        }
        catch
        {
        }

        return re;
      }

      /// <summary>
      /// Runs in this order: clear the output, set reference points on every sample, pick one
      /// sample, fill calculatedOutPut by RefMode and refDir, then call DoCalculateMinMaxP2P.
      /// </summary>
      public override bool DoCalculations()
      {
        bool re = false;

        try
        {
          // Cleared first so that the early return below leaves null rather than a previous
          // command's values.
          this.calculatedOutPut = null;
          this.CalculatedOutPutUnitType = Measurements.UnitType.SmallDistance;

          int multiChart;
          int i;

          // For ScrMode 0, each sample's references are cleared and point k becomes a reference
          // point when k appears in AdjPos. Indices not below the original sample's point count
          // are ignored: for AdjPos {0, 5} and 4 points, only point 0 is marked.
          if (this.ScrMode == 0)
          {
            for (i = 0; i < this.myData.samples.Count(); i++)
            {
              this.myData.samples[i].ReferenceHandler.ClearReferences();


              if (this.AdjPos != null)
              {
                for (int j = 0; j < this.AdjPos.Count(); j++)
                {
                  for (int k = 0; k < this.myDataOriginal.samples[i].MeasurementPoints.Count; k++)
                  {
                    if (k == this.AdjPos[j])
                      this.myData.samples[i].MeasurementPoints[k].IsReferencePoint = true;
                  }
                }
              }
            }
          }
          else
          {
            // For ScrMode 1, the loaded copy's references are cleared, then set wherever the
            // passed-in record marks a reference point at the same index.
            for (i = 0; i < this.myData.samples.Count(); i++)
            {
              this.myData.samples[i].ReferenceHandler.ClearReferences();

              for (int j = 0; j < this.myDataOriginal.samples[i].MeasurementPoints.Count; j++)
              {
                if (this.myDataOriginal.samples[i].MeasurementPoints[j].IsReferencePoint)
                {
                  this.myData.samples[i].MeasurementPoints[j].IsReferencePoint = true;
                }
              }
            }

          }

          multiChart = 0;

          if (this.detector != Detector.None) multiChart = (int)this.detector;
          else
          {
            for (int l = 0; l < 16; l++)
            {
              if (((1 << l) & this.lineChoice) != 0)
              {
                multiChart = l;
                break;
              }
            }
          }

          // A line beyond the record's samples is not an error. The method returns true with
          // calculatedOutPut still null and skips DoCalculateMinMaxP2P.
          if (multiChart >= this.myData.samples.Count) return true;

          switch (this.RefMode)
          {
            // RefMode 0 gives raw readings minus the sample's OriginalSamples offset at the same
            // index: OffsetX for horizontal, OffsetY for vertical. ANG takes the point angle as it
            // is.
            case 0:

              // raw readings
              this.calculatedOutPut = new double[this.myData.samples[multiChart].MeasurementPoints.Count];
              switch (this.refDir)
              {
                case DIRECTION.ANG:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].Angle; // angle
                  }

                  break;
                case DIRECTION.HOR:
                // HORVER outputs horizontal values only, and it does so in every RefMode branch.
                case DIRECTION.HORVER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    // Only points whose first record has DetectorType "e290" or "e2" go through
                    // myUnitConverter.ToOutput; other types are stored as read. First() throws on
                    // a point with no records, which ends in the catch below.
                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].HorizontalRawValue - this.myData.samples[multiChart].OriginalSamples[m].OffsetX);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].HorizontalRawValue - this.myData.samples[multiChart].OriginalSamples[m].OffsetX;
                  }
                  break;
                case DIRECTION.VER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].VerticalRawValue - this.myData.samples[multiChart].OriginalSamples[m].OffsetY);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].VerticalRawValue - this.myData.samples[multiChart].OriginalSamples[m].OffsetY;
                  }
                  break;
              }

              break;

            // RefMode 3 reads HorizontalValue or VerticalValue with no offset subtraction. Unit
            // conversion follows the same detector rule as raw mode.
            case 3:

              this.calculatedOutPut = new double[this.myData.samples[multiChart].MeasurementPoints.Count];
              switch (this.refDir)
              {
                case DIRECTION.ANG:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].Angle; // angle
                  }

                  break;
                case DIRECTION.HOR:
                case DIRECTION.HORVER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].HorizontalValue);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].HorizontalValue;
                  }
                  break;
                case DIRECTION.VER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].VerticalValue);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].VerticalValue;
                  }
                  break;
              }


              break;

            case 4:
            case 5:
            case 41:
            case 42:
  
              this.calculatedOutPut = new double[this.myData.samples[multiChart].MeasurementPoints.Count];

              // The best fit is applied to the chosen sample of the loaded copy first. The values
              // are then read exactly as in RefMode 3.
              switch (this.RefMode)
              {
                case 4: this.myData.samples[multiChart].BestFit.BestFitAroundAverage(); break;
                case 5: this.myData.samples[multiChart].BestFit.BestFitAroundZero(); break;
                case 41: this.myData.samples[multiChart].BestFit.BestFitAllPositive(); break;
                case 42: this.myData.samples[multiChart].BestFit.BestFitAllNegative(); break;
              }

              switch (this.refDir)
              {
                case DIRECTION.ANG:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].Angle; // angle
                  }

                  break;
                case DIRECTION.HOR:
                case DIRECTION.HORVER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].HorizontalValue);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].HorizontalValue;
                  }
                  break;
                case DIRECTION.VER:
                  for (int m = 0; m < this.myData.samples[multiChart].MeasurementPoints.Count; m++)
                  {
                    string s = this.myData.samples[multiChart].MeasurementPoints[m].MeasurementRecords.First().DetectorType;

                    if (s == "e290" || s == "e2")
                      this.calculatedOutPut[m] = this.myUnitConverter.ToOutput(Measurements.UnitType.SmallDistance, this.myData.samples[multiChart].MeasurementPoints[m].VerticalValue);
                    else
                      this.calculatedOutPut[m] = this.myData.samples[multiChart].MeasurementPoints[m].VerticalValue;
                  }
                  break;
              }

              break;

            // Waviness orders 1 to 3 come from RefMode 61 to 63. Only VER reads vertical waviness;
            // ANG, HOR and HORVER all read horizontal. The result array comes whole from
            // Statistics, not from a point loop.
            case 61:

              if (this.refDir == DIRECTION.VER)
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.VerticalWaviness(1);
              }
              else
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.HorizontalWaviness(1);
              }

              break;
            case 62:

              if (this.refDir == DIRECTION.VER)
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.VerticalWaviness(2);
              }
              else
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.HorizontalWaviness(2);
              }

              break;
            case 63:

              if (this.refDir == DIRECTION.VER)
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.VerticalWaviness(3);
              }
              else
              {
                this.calculatedOutPut = this.myData.samples[multiChart].Statistics.HorizontalWaviness(3);
              }

              break;
          }

          // Runs after every RefMode branch, on whatever calculatedOutPut now holds.
          this.DoCalculateMinMaxP2P();


          re = true;
        }
        catch (Exception e)
        {
          // Any failure shows the full exception text to the user and returns false. This includes
          // a null myData left by a failed load in SetRecord.
          UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
          return false;
        }

        return re;
      }

      /// <summary>
      /// Moves the block of rowsToMove+1 rows below the command row down by count-1 rows, blanks
      /// the rows it vacated, and advances nextRow by count. The columns start at col and span
      /// noOfColumns; letters come from adding to 'A', so col 2 with 3 columns spans B to D.
      /// </summary>
      public void moveDown(Microsoft.Office.Interop.Excel.Range range, int count, int noOfColumns, ref int nextRow)
      {
        // count has to be 2 or max rowsToMove+1

        if (count <= 1) return;

        String sRange = ((char)(this.col - 1 + Convert.ToInt32('A'))).ToString() ?? "";
        String eRange = ((char)(this.col - 1 + (noOfColumns - 1) + Convert.ToInt32('A'))).ToString() ?? "";

        String rangeStr1 = sRange + (row + 1).ToString() + ":" + eRange + (row + 1 + this.rowsToMove).ToString();
        String rangeStr2 = sRange + (row + count).ToString() + ":" + eRange + (row + count + this.rowsToMove).ToString();

        // Example: with row 5, count 3, rowsToMove 4 and columns B to D, B6:D10 is copied to
        // B8:D12 and then B6:D7 is cleared. The copy must come before the clear, or the source
        // rows would already be blank.
        this.sheet.Range[rangeStr1, Type.Missing].Copy(this.sheet.Range[rangeStr2, Type.Missing]);

        String rangeStr3 = sRange + (row + 1).ToString() + ":" + eRange + (row - 1 + count).ToString();

        this.sheet.Range[rangeStr3, Type.Missing].ClearContents();

        nextRow = nextRow + count;
      }

      /// <summary>
      /// Values 0 to 15 are used directly as the sample index in DoCalculations; None (-1) hands
      /// the choice to lineChoice.
      /// </summary>
      enum Detector
      {
        None = -1,
        DET01 = 0,
        DET02 = 1,
        DET03 = 2,
        DET04 = 3,
        DET05 = 4,
        DET06 = 5,
        DET07 = 6,
        DET08 = 7,
        DET09 = 8,
        DET10 = 9,
        DET11 = 10,
        DET12 = 11,
        DET13 = 12,
        DET14 = 13,
        DET15 = 14,
        DET16 = 15,
      };
    }
}
