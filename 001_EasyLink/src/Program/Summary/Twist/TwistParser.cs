/*
 * Draws a twist measurement as a bitmap and pastes it into an Excel range when the command
 * variable is "#IMAGE". SetRecord must run first because it gives the record to the base class and
 * keeps it for drawing. InterpretateCommand parses the token, runs the calculations, builds a
 * TwistVisual at the diagram size and pastes its image through the clipboard.
 */
namespace EasyLink.Program.Summary.Twist
{
  using System;
  using EasyLink.Program.UI;
  using EasyLink.Program.UI.Straightness;
  using Measurements;
  using Microsoft.Office.Interop.Excel;
  using Measurements.Values;
  using System.Windows;

    internal class TwistParser : SummaryParser
    {
      Measurements.Twist.Twist myData = null;

      public void SetRecord(Measurements.Twist.Twist newMyData)
      {
        this.SetMeasureData(newMyData);
        this.myData = newMyData;
      }

      /// <summary>
      /// nextRow is always -1 here. Variable names other than "#IMAGE" do nothing and return true.
      /// </summary>
      public override bool InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
      {
        bool re = true;
        nextRow = -1;

        try
        {
          try
          {
            // A false result stops the command, but an exception thrown here is swallowed and
            // processing goes on.
            if (this.ScanForParameters() == false) return false;
          }
          catch
          {

          }
          switch (this.VarName)
          {
            case "#IMAGE":

              try
              {
                System.Drawing.Bitmap img = null;

                if (this.DoCalculations() == false) return false;

                // When ScanForCPIData returns false, the command ends as a success with nothing
                // pasted.
                if (this.ScanForCPIData() == false) return true;

                UI.Twist.TwistVisual tv = new UI.Twist.TwistVisual(this.myData, this.DiagramSizeX, this.DiagramSizeY);
                img = tv.GetImage(this.DiagramSizeX, this.DiagramSizeY, this.BKGC);

                // BitmapToClipboard
                if (img != null)
                {
                  // Worksheet.Paste takes what is on the clipboard, so the bitmap must be placed
                  // there first. It is disposed only after the paste.
                  System.Windows.Forms.Clipboard.SetDataObject(img, true);
                  this.sheet.Paste(range);

                  img.Dispose();
                }
              }
              catch (Exception)
              {
                UI.ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.NoRefPointsSpecifiec);
                return false;
              }

              break;
          }
        }
        catch (Exception e)
        {
          this.AddExceptionToLogFile(e);
          re = false;
        }

        return re;
      }
    }
}
