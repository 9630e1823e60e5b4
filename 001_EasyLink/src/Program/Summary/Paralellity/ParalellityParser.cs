/*
 * Turns a parallelity alignment record into Excel report content. SetRecord keeps the passed
 * record and a second copy reloaded from its file. ScanForParameters turns the current token's
 * switches into mode fields. DoCalculations fills calculatedOutPut from widths or
 * reference-relative y values. InterpretateCommand runs the scan first, then dispatches on VarName
 * to paste a chart or image or to write name, reference or table cells. SetRecord must come before
 * any command, since every path reads myData or myDataOriginal.
 */
namespace EasyLink.Program.Summary.Paralellity
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using EasyLink.Program.UI;
    using EasyLink.Program.UI.Paralellity;
    using Measurements;
    using Measurements.Utilities.Xml;


    class ParalellityParser : SummaryParser
    {
        /// <summary>
        /// Copy reloaded from the record's FilePath in SetRecord; null when that reload failed.
        /// </summary>
        private Measurements.Parallelity.ParalellityAligment myData = null;
        /// <summary>
        /// The record exactly as passed to SetRecord; ScrMode 1 makes calculations and the #REF
        /// column read this one instead of myData.
        /// </summary>
        private Measurements.Parallelity.ParalellityAligment myDataOriginal = null;

        /// <summary>
        /// If reloading from the file fails, the user is told and myData is cleared, so later steps
        /// that read it then throw.
        /// </summary>
        public void SetRecord(Measurements.Parallelity.ParalellityAligment newMyData)
        {
            myDataOriginal = newMyData;
            SetMeasureData(myDataOriginal);
            try
            {
                Measurements.Utilities.Xml.ParalellityXml px = new ParalellityXml();
                // myData is a separate instance read from FilePath, and the passed record's
                // UnitConverter is copied onto it.
                myData = px.Load(myDataOriginal.FilePath);
                myData.UnitConverter = newMyData.UnitConverter; 
            }
            catch (Exception e)
            {
                myData = null;
                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + e.ToString());
            }
        }

        public override bool ScanForParameters()
        {
            bool bret = false;
            base.ScanForParameters(); 
            try
            {
                // Lowercasing and dropping spaces makes switch matching case- and
                // space-insensitive, so "/T2D L" becomes "/t2dl".
                string tokenUp = token.ToLower().Replace(" ",""); 
                // Every mode field is reset before matching, so settings from an earlier token
                // never carry over; with no switch the result is distance mode with the
                // total-level label.
                GraphLabel = "";
                RefMode = 0;
                CalcMode = 0;
                MultiChart = 0;
                ChartMode = 0;
                GraphLabel = strings.TotalLevel;

                ParseForPointSelection(tokenUp); 

                // Matches are plain substring checks, so if a token holds both /dist and /angle,
                // the later /angle check wins and RefMode ends as 10.
                if (tokenUp.IndexOf("/dist") > -1)
                {
                    RefMode = 0;
                    GraphLabel = strings.Distance;
                }

                if (tokenUp.IndexOf("/angle") > -1)
                {
                    RefMode = 10;
                    GraphLabel = strings.Angle;
                }

                // Checks run in order and the last match sets ChartMode, so "/t2dl/t2dc" gives 4,
                // and /tm below overrides all of them with 3.
                if (tokenUp.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (tokenUp.IndexOf("/t2db") > -1) ChartMode = 2 ;
                if (tokenUp.IndexOf("/t2da") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t2ds") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t2dp") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t2dx") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t2dc") > -1) ChartMode = 4 ;

                if (tokenUp.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (tokenUp.IndexOf("/t3dl") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t3da") > -1) ChartMode = 0 ;
                if (tokenUp.IndexOf("/t3ds") > -1) ChartMode = 0 ;

                if (tokenUp.IndexOf("/tm") > -1)
                {
                    ChartMode = 3;
                    MultiChart = 1; 
                }


                // ScrMode 1, set by /scr or /rgui, switches DoCalculations and #REF to the
                // original record.
                ScrMode = 0;
                if ((tokenUp.IndexOf("/scr") > -1) || (tokenUp.IndexOf("/rgui") > -1))
                {
                    ScrMode = 1; 
                }
                // Any exception during scanning skips this line, so the method returns false.
                bret = true; 
            }
            catch
            {
            }
            return bret; 
        }


        public override bool DoCalculations()
        {
            bool bret = false; 
            int i = 0; 
            double yRef = 0.0; 
            try
            {
                calculatedOutPut = null;
                CalculatedOutPutUnitType = Measurements.UnitType.None; 
                // Finds the reference point's negated y. If several points are flagged, the last
                // one wins; if none is, yRef stays 0 and angle values are left unshifted.
                if (ScrMode == 0)
                {
                    for (i = 0; i < myDataOriginal.Count; i++)
                        if (myData[i].reference == true)
                            yRef = -myData[i].y; 
                }
                else
                {
                    for (i = 0; i < myDataOriginal.Count; i++)
                        if (myDataOriginal[i].reference == true)
                            yRef = -myDataOriginal[i].y; 
                }

                // RefMode 0 outputs each point's width as a large distance. RefMode 10 outputs
                // each y relative to the reference, for example y 0.5 with reference y 0.2 gives
                // 0.3. Any other RefMode leaves calculatedOutPut null.
                switch (RefMode)
                {
                    case 0 :
                        CalculatedOutPutUnitType = Measurements.UnitType.LargeDistance;
                        calculatedOutPut = new double[myData.Count];
                        for (i = 0; i < myData.Count; i++)
                        {
                            calculatedOutPut[i] = myData[i].width;
                        }
                        break;

                    case 10:
                        CalculatedOutPutUnitType = Measurements.UnitType.AngleFractionRollDefault;
                        calculatedOutPut = new double[myData.Count];
                        if (ScrMode == 0)
                        {
                            for (i = 0; i < myData.Count; i++)
                            {
                                calculatedOutPut[i] = myData[i].y + yRef; 
                            }
                        }
                        else
                        {
                            for (i = 0; i < myDataOriginal.Count; i++)
                            {
                                calculatedOutPut[i] = myDataOriginal[i].y + yRef; 
                            }
                        }
                        break;
                }
                this.DoCalculateMinMaxP2P();
                bret = true; 
            }
            catch (Exception e)
            {
                // For example, myData being null after a failed reload lands here, and the user
                // sees the message.
                ProgramTopWindow.ShowMessageToUser (strings.Error + " " + e.ToString());
                return false; 
            }
            return bret; 
        }


        public override bool InterpretateCommand(Microsoft.Office.Interop.Excel.Range range, out int nextRow)
        {
            Bitmap oimag = null; 
            bool bret = true;
            // Stays -1 unless a row-writing command (#NUM, #REF, #TBL) passes it to moveDown.
            nextRow = -1; 
            try
            {
                try
                {
                    // Parameters must be parsed first, because RefMode, ScrMode and ChartMode
                    // drive every command below.
                    if (ScanForParameters() == false) return false; // Parametestin tulkinta
                }
                catch
                {
                }

                // Do commands 
                switch (VarName)
                {
                    case ("#CHART"):
                        try
                        {
                            if (DoCalculations() == false) return false; 
                            // Missing CPI data ends the command as a success with nothing pasted,
                            // while a calculation failure returns false.
                            if (ScanForCPIData() == false) return true;

                            ViewDiagramLineBar oll = new ViewDiagramLineBar(BKGC, DiagramSizeX, DiagramSizeY, Gradient);
                            oll.ShowLineLegend = false; 
                            oll.HorizontalPCnt = 1; 
                            if (calculatedOutPut != null)
                            {
                                // The chart is rendered to a bitmap, placed on the clipboard and
                                // pasted at the target range; an exception anywhere in this block
                                // is swallowed.
                                oll.Create(calculatedOutPut, GraphLabel, ChartMode, MultiChart, Limit1, Limit2, CalculatedOutPutUnitType, myUnitConverter, Double.NaN);
                                
                                oimag = oll.GetImage ();
                                Clipboard.SetDataObject(oimag, true);
                                sheet.Paste(range, Type.Missing);
                            }
                        }
                        catch
                        {
                        }
                        break;

                    case ("#IMAGE"): // Places 2D or 3D image to it's possition 
                        try
                        {
                            oimag = null;
                            if (DoCalculations() == false) return false; 
                            if (ScanForCPIData() == false) return true; 
                            ParalellityVisual rb = new ParalellityVisual(myData, DiagramSizeX, DiagramSizeY );
                            // Only distance mode produces an image, so in angle mode oimag stays
                            // null and nothing is pasted.
                            if (RefMode == 0)
                            {
                                oimag = rb.GetImage(DiagramSizeX, DiagramSizeY, BKGC, ParalellityVisual.CHARTYPE.ALL);
                            }

                            if (oimag != null)
                            {
                                Clipboard.SetDataObject(oimag, true);
                                sheet.Paste(range, Type.Missing);
                                // The bitmap is disposed only after pasting, because the clipboard
                                // data object is handed the bitmap directly.
                                oimag.Dispose();
                                oimag = null;
                            }
                        }
                        catch (Exception)
                        {
                            // Every exception in this block is reported as missing reference
                            // points, whatever its cause.
                            ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec );
                            return false; 
                        }
                        break;

                    case ("#NUM"): // Move the position down & Do table header line
                        // moveDown reserves one row per point; names then go down column col
                        // starting at row.
                        moveDown(range, myData.Count, ref nextRow);
                        for (int ii = 0; ii < myData.Count; ii++)
                        {
                            (sheet.Cells[row + ii, col] as Microsoft.Office.Interop.Excel.Range).Value2 = myData[ii].name;
                        }
                        break;

                    case ("#REF"):
                        moveDown(range, myData.Count, ref nextRow);
                        // Writes the REF label beside reference points and blank cells elsewhere,
                        // reading the record that ScrMode selects.
                        if (ScrMode == 0)
                        {
                            for (int ii = 0; ii < myData.Count; ii++)
                            {
                                if (myData[ii].reference)
                                {
                                    (sheet.Cells[row + ii, col] as Microsoft.Office.Interop.Excel.Range).Value2 = strings.REF;
                                }
                                else
                                {
                                    (sheet.Cells[row + ii, col] as Microsoft.Office.Interop.Excel.Range).Value2 = "";
                                }
                            }
                        }
                        else
                        {
                            for (int ii = 0; ii < myDataOriginal.Count; ii++)
                            {
                                if (myDataOriginal[ii].reference)
                                {
                                    (sheet.Cells[row + ii, col] as Microsoft.Office.Interop.Excel.Range).Value2 = strings.REF;
                                }
                                else
                                {
                                    (sheet.Cells[row + ii, col] as Microsoft.Office.Interop.Excel.Range).Value2 = "";
                                }
                            }
                        }
                        break;

                    case ("#TBL"): // Insert Table 

                        // Calculations must run before the table is written, since
                        // DoOutPutCalculations works from the fresh output.
                        if (DoCalculations() == false) return false;
                        moveDown(range, myData.Count, ref nextRow);
                        if (DoOutPutCalculations(range, null, true) == false) return false;
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors from any command are logged rather than shown, and the method returns
                // false.
                this.AddExceptionToLogFile(e);
                bret = false;
            }
            return bret;
        }
    }
}
