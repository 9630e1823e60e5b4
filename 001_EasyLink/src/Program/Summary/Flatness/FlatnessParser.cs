/*
 * Reads a flatness measurement and writes values, statistics, charts and 3D images from it into an
 * Excel sheet, driven by command tokens in the sheet. SetRecord keeps the record passed in and
 * loads a second copy from its file. Fits and reference points are applied to that loaded copy,
 * while the GUI mode 53 reads the record passed in. For each command, InterpretateCommand first
 * runs ScanForParameters, which turns slash flags in the token into RefMode, CalcMode, ChartMode
 * and ScrMode, and then branches on VarName. Output commands call DoCalculations, which fills
 * calculatedOutPut in grid order (x index outer, y index inner), going through
 * DoFitRefCalculations for the fit and reference modes. An earlier #APPOS command can fix AdjPos,
 * and CalculateADJPos then leaves those positions as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Measurements.Flatness;
using EasyLink.Program.UI;
using Measurements.Utilities.Xml;
using Microsoft.Office.Interop.Excel;
using System.Windows.Media.Imaging;
using EasyLink.Program.UI.Flatness;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

namespace EasyLink.Program.Summary.Flatness {
    //---------------------------------------------------------------------------------------------

    public class FlatnessParser : SummaryParser {
        //-----------------------------------------------------------------------------------------
        private int RefModeOrg = 0;
        /// <summary>
        /// Points the user picked in the GUI. Only mode 3 in DoFitRefCalculations reads them, and
        /// only when exactly three are given, through their OrigXIndex and OrigYIndex into
        /// myData.PointsArray.
        /// </summary>
        private MP[] myRefPoint = null;

        //-----------------------------------------------------------------------------------------
        private Measurements.Flatness.Flatness myData = null;
        /// <summary>
        /// First section of the loaded copy myData. The grid size N × M, the point list and the
        /// reference handler used by the calculations come from here.
        /// </summary>
        private FlatnessSection myDataSection = null;

        //-----------------------------------------------------------------------------------------
        private Measurements.Flatness.Flatness myDataOriginal = null;

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Datensatz setzen.
        /// </summary>
        public void SetRecord(Measurements.Flatness.Flatness newMyData) {
            // The record passed in is kept as it is. Mode 53 output, ScrMode 1 images and #REF
            // with ScrMode 1 read from it rather than from the loaded copy.
            myDataOriginal = newMyData;
            SetMeasureData(myDataOriginal);

            // If loading fails, myData and myDataSection are cleared and the failure is logged.
            // Later calls then throw inside their own try blocks.
            try {
                // Daten refrehen
                FlatnessXml flatnessXml = new FlatnessXml();
                // Fits and reference points that DoCalculations sets later are applied to this
                // loaded object's first section.
                myData = flatnessXml.Load(myDataOriginal.FilePath);
                // The loaded copy takes the caller's unit converter, so statistics are converted
                // the same way whichever copy they are read from.
                myData.UnitConverter = newMyData.UnitConverter;

                // Referenz der Section
                myDataSection = myData.Sections[0];
            } catch (Exception exc) {
                myData = null;
                myDataSection = null;
                AddExceptionToLogFile(exc);
            }
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Referenzpunkte setzen.
        /// </summary>
        public void SetMyUserReferencePoints(MP[] newRefPoint) {
            // Stored as given; it is used only when DoFitRefCalculations handles mode 3.
            myRefPoint = newRefPoint;
        }

        //------------------------------------------------------------------------------------------
        /// <summary>
        /// Referenzpunkte bestimmen.
        /// </summary>
        private void CalculateADJPos() {
            // Positions already set, for example by an #APPOS command, are kept. Only a null
            // AdjPos is filled with the grid defaults.
            if (this.AdjPos != null) return;

            // Position der Referenzpunkte ermitteln
            this.AdjPos = new int[3];
            // -1 marks a position that no point matches; modes 1 and 3 then show an error instead
            // of indexing the point list.
            this.AdjPos[0] = -1;
            this.AdjPos[1] = -1;
            this.AdjPos[2] = -1;

            // Finds the list indices of the first corner (0,0), the centre (N/2, M/2) with integer
            // division, and the last corner (N-1, M-1). For N = 5 and M = 3 the centre is (2,1)
            // and the last corner is (4,2). If several points share a position, the last one in
            // the list wins.
            IList<FlatnessPoint> points = this.myDataSection.Points;
            for (int index = 0; index < points.Count; index++) {
                if (points[index].XIndex == 0 && points[index].YIndex == 0) {
                    this.AdjPos[0] = index;
                }
                if (points[index].XIndex == this.myDataSection.N / 2 && points[index].YIndex == this.myDataSection.M / 2) {
                    this.AdjPos[1] = index;
                }
                if (points[index].XIndex == this.myDataSection.N - 1 && points[index].YIndex == this.myDataSection.M - 1) {
                    this.AdjPos[2] = index;
                }
            }
        }

        //-----------------------------------------------------------------------------------------
        public override bool ScanForParameters() {
            // result stays false if anything below throws, because the empty catch swallows the
            // exception.
            bool result = false;
            base.ScanForParameters();
            try {
                // Flags are matched as substrings of the lowercased token with spaces removed, so
                // '/RB +' matches the same way as '/rb+'.
                string myTokenLower = this.token.ToLower().Replace(" ", "");
                this.GraphLabel = "";

                #region SCANNE TEIL
                // Punkte wurden vom Benutzer (im GUI) selektiert
                ParseForPointSelection(myTokenLower);
                #endregion

                #region RECHENMODE
                // Default Berchnungsmodus
                this.CalcMode = 0;
                #endregion

                #region REFERENZMODE
                // Default Referenzmodus
                this.RefMode = 0;
                this.RefModeOrg = 0;

                // Chart settings are reset as well, so a token without chart flags gives ChartMode
                // 0, a single chart and no 2D mode.
                this.MultiChart = 0;
                this.ChartMode = 0;            
                this.TwoDimMode = TWODIMMODE.NONE;

                // Refernzmodus abhängig von Token änderrn
                RefMode = 53; // GUI defined
                // With no reference flag the mode stays at 53, the GUI selection, and that also
                // makes ScrMode 1 further down.
                RefModeOrg = this.RefMode;
                GraphLabel = strings.UserSelectPoint;
                // The checks run in this order and the last match wins. '/rb+', '/rb-' and '/rb0'
                // also contain '/rb', so each first sets mode 4 and is then replaced by its own
                // mode; '/rb+' ends at 41. '/rgui' and '/scr' are checked last and override every
                // other reference flag.
                if (myTokenLower.IndexOf("/ra") > -1) {
                    RefMode = 0;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Raw;
                }
                // '/r1' and '/r3' both select the three-point mode 3; no flag here sets the
                // single-point mode 1.
                if (myTokenLower.IndexOf("/r1") > -1) {
                    RefMode = 3;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Ref3Point;
                }

                if (myTokenLower.IndexOf("/r3") > -1) {
                    RefMode = 3;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Ref3Point;
                }

                // The best-fit flags also set CalcMode 4, and the later flags '/r+', '/r-',
                // '/rgui' and '/scr' do not reset it.
                if (myTokenLower.IndexOf("/rb") > -1) {
                    RefMode = 4;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.AverageCentered;
                    this.CalcMode = 4;
                }
                if (myTokenLower.IndexOf("/rb+") > -1) {
                    RefMode = 41;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Positive;
                    this.CalcMode = 4;
                }
                if (myTokenLower.IndexOf("/rb-") > -1) {
                    RefMode = 42;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Negative;
                    this.CalcMode = 4;
                }
                if (myTokenLower.IndexOf("/rb0") > -1) {
                    RefMode = 43;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.ZeroCentered;
                    this.CalcMode = 4;
                }
                if (myTokenLower.IndexOf("/rc") > -1) {
                    RefMode = 5;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Closest;
                    this.CalcMode = 4;
                }
                if (myTokenLower.IndexOf("/r+") > -1) {
                    RefMode = 51;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Positive;
                }
                if (myTokenLower.IndexOf("/r-") > -1) {
                    RefMode = 52;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.Negative;
                }
                if (myTokenLower.IndexOf("/rgui") > -1) {
                    RefMode = 53;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.UserSelectPoint;
                }
                if (myTokenLower.IndexOf("/scr") > -1) {
                    RefMode = 53;
                    RefModeOrg = this.RefMode;
                    GraphLabel = strings.UserSelectPoint;
                }

                #region 2D TWO DIM
                // '/2dl' contains '/2d', so it first gets the no-legend mode and is then switched
                // to the legend mode.
                if (myTokenLower.IndexOf("/2d") > -1) {
                    TwoDimMode = TWODIMMODE.TWODIMNOLEGEND;
                }
                if (myTokenLower.IndexOf("/2dl") > -1) {
                    TwoDimMode = TWODIMMODE.TWODIMLEGEND;
                }
                #endregion

                #region 2D GRAFIKEN
                // Only '/t2dl' (3), '/t2db' (2) and '/t2dc' (4) give a nonzero chart mode; the
                // other 2D flags and all 3D flags leave it at 0. A later matching flag overwrites
                // an earlier one.
                if (myTokenLower.IndexOf("/t2dl") > -1) ChartMode = 3;
                if (myTokenLower.IndexOf("/t2db") > -1) ChartMode = 2;
                if (myTokenLower.IndexOf("/t2da") > -1) ChartMode = 0; 
                if (myTokenLower.IndexOf("/t2ds") > -1) ChartMode = 0;                
                if (myTokenLower.IndexOf("/t2dp") > -1) ChartMode = 0;
                if (myTokenLower.IndexOf("/t2dx") > -1) ChartMode = 0;
                if (myTokenLower.IndexOf("/t2dc") > -1) ChartMode = 4;
                #endregion

                #region 3D GRAFIKEN
                if (myTokenLower.IndexOf("/t3dc") > -1) ChartMode = 0;
                if (myTokenLower.IndexOf("/t3dl") > -1) ChartMode = 0;
                if (myTokenLower.IndexOf("/t3da") > -1) ChartMode = 0;
                if (myTokenLower.IndexOf("/t3ds") > -1) ChartMode = 0;
                #endregion

                #region TABELLEN
                // '/tm' is checked after all chart flags, so it sets ChartMode 3 with MultiChart 1
                // whatever chart flag is also present.
                if (myTokenLower.IndexOf("/tm") > -1) {
                    this.ChartMode = 3;
                    this.MultiChart = 1;
                }
                #endregion
                #endregion

                #region WERT MODUS (TABELLEN)
                ValMode = 0;
                #endregion

                #region ARBEITSFLÄCHE DEFINIEREN (= SCR)
                ScrMode = 0;
                // '/rgui' and '/scr' already force RefMode 53, so ScrMode ends at 1 exactly when
                // RefMode is 53. That includes the default case with no reference flag.
                if (RefMode == 53 || myTokenLower.IndexOf("/rgui") > -1 || myTokenLower.IndexOf("/scr") > -1) {
                    ScrMode = 1;
                }
                #endregion

                result = true;
            } catch {
            }
            return result;
        }

        //-----------------------------------------------------------------------------------------
        private bool DoFitRefCalculations(int myRefMode) {
            // Sets the reference or best fit for myRefMode on myDataSection, then copies the
            // section's point values into calculatedOutPut. Returns false when the needed
            // reference positions are missing (after a message to the user) or when any step
            // throws.
            bool result = false;
            try {
                switch (myRefMode) {
                #region NORMAL (RAW DATA)
                    // Raw mode returns at once and leaves calculatedOutPut unchanged;
                    // DoCalculations fills it itself for mode 0.
                    case 0:
                    return true;
                #endregion

                #region 1 PUNKT
                    case 1:
                    // Mode 1 uses only the first-corner position from CalculateADJPos or #APPOS.
                    if (this.AdjPos != null) {
                        if (this.AdjPos[0] > -1) {
                            myDataSection.ReferenceHandler.SetSingleReferencePoint(myDataSection.Points[AdjPos[0]]);
                        } else {
                            ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                    } else {
                        ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + " " + strings.NoRefPointsSpecifiec);
                        return false;
                    }
                    break;
                #endregion

                #region 3 PUNKTE
                    // Case 3 has no break. After the three grid references are set, control falls
                    // into the GUI block, which replaces them with the user's points. Without
                    // three user points that block is skipped, and the grid references stay.
                    case 3:
                    // All three positions must be found, and a single -1 stops with a message. An
                    // #APPOS list with fewer than three entries makes the index access throw, and
                    // the catch below then returns false.
                    if (this.AdjPos != null) {
                        if (this.AdjPos[0] > -1 && this.AdjPos[1] > -1 && this.AdjPos[2] > -1) {
                            myDataSection.ReferenceHandler.SetThreeReferencePoints(myDataSection.Points[AdjPos[0]], myDataSection.Points[AdjPos[1]], myDataSection.Points[AdjPos[2]]);
                        } else {
                            ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + strings.NoRefPointsSpecifiec);
                            return false;
                        }
                    } else {
                        ProgramTopWindow.ShowMessageToUser(strings.Error + " " + token + strings.NoRefPointsSpecifiec);
                        return false;
                    }
                    #endregion

                    // PUNKTE WURDEN VOM BENUTZER SELEKTIERT
                    #region WERT GUI
                    // Wert UP-B(F) ist in der Mitte - UL-A(A) 1.Punkt - LL-N(N) 2. Punkt - LR-S(S) 3.Punkt
                    if (this.myRefPoint != null && this.myRefPoint.Length == 3) {
                        // The user points are looked up by their original grid indices in myData's
                        // point array and are then set as references on myDataSection.
                        FlatnessPoint refPoint1 = myData.PointsArray[(int)this.myRefPoint[0].OrigXIndex, (int)myRefPoint[0].OrigYIndex];
                        FlatnessPoint refPoint2 = myData.PointsArray[(int)this.myRefPoint[1].OrigXIndex, (int)myRefPoint[1].OrigYIndex];
                        FlatnessPoint refPoint3 = myData.PointsArray[(int)this.myRefPoint[2].OrigXIndex, (int)myRefPoint[2].OrigYIndex];
                        myDataSection.ReferenceHandler.SetThreeReferencePoints(refPoint1, refPoint2, refPoint3);
                    }
                    #endregion
                    break;

                #region FIT 1
                    case 4:
                    // The fit modes do not use AdjPos. The section works out the plane itself from
                    // the BestFitMode it is given.
                    myDataSection.SetBestFit(BestFitMode.AverageCentered);
                    break;
                #endregion

                #region FIT 2
                    case 5:
                    myDataSection.SetBestFit(BestFitMode.ZeroCentered);
                    break;
                #endregion

                #region FIT 3
                    case 41:
                    myDataSection.SetBestFit(BestFitMode.Positive);
                    break;
                #endregion

                #region FIT 4
                    case 42:
                    myDataSection.SetBestFit(BestFitMode.Negative);
                    break;
                #endregion

                #region FIT 5
                    // Mode 43 ("/rb0") uses the same ZeroCentered fit as mode 5 ("/rc").
                    case 43:
                    myDataSection.SetBestFit(BestFitMode.ZeroCentered);
                    break;
                #endregion

                #region REF 1
                    case 51:
                    // Modes 51 and 52 call SetBestReference instead of a fit, with the positive or
                    // the negative variant.
                    myDataSection.SetBestReference(BestReferenceMode.Positive);
                    break;
                #endregion

                #region REF 2
                    case 52:
                    myDataSection.SetBestReference(BestReferenceMode.Negative);
                    break;
                #endregion

                #region GUI
                    // Modes 53 and 2 change nothing here, so the copy below takes the section's
                    // values as they are.
                    case 53:
                    break;
                #endregion

                #region SOFT
                    case 2:
                    break;
                #endregion
                }
                // Output is in grid order: for each x index n and then each y index m, the Value
                // of every point at (n, m). For N = 2 and M = 2 the order is (0,0), (0,1), (1,0),
                // (1,1). Cells without a point are skipped, so later values move up and the unused
                // slots at the end stay 0.0.
                IList<FlatnessPoint> points = myDataSection.Points;
                this.calculatedOutPut = new double[points.Count];
                int counter = 0;
                for (int n = 0; n < myDataSection.N; n++) {
                    for (int m = 0; m < myDataSection.M; m++) {
                        for (int index = 0; index < points.Count; index++) {
                            if (points[index].XIndex == n && points[index].YIndex == m) {
                                this.calculatedOutPut[counter++] = points[index].Value;
                            }
                        }
                    }
                }
                result = true;
            } catch {
                result = false;
            }
            return result;
        }

        //-----------------------------------------------------------------------------------------
        public override bool DoCalculations() {
            // Resets the output, clears reference points and works out AdjPos, then fills
            // calculatedOutPut according to RefMode. Any exception is shown to the user and gives
            // false.
            bool result = false;
            try {
                this.TwoDimModeXCnt = myDataSection.N;
                this.calculatedOutPut = null;
                this.CalculatedOutPutUnitType = Measurements.UnitType.SmallDistance;
                // References from an earlier command are cleared, so each calculation starts from
                // the mode in the current token.
                myDataSection.ReferenceHandler.Clear();
                CalculateADJPos();

                switch (this.RefMode) {
                    #region NORMAL (RAW DATA)
                    case 0:
                    // Raw mode reads each point's Z, not Value, from the grid array in the same
                    // n-then-m order. NaN entries become 0.0, so every slot holds a number.
                    FlatnessPoint[,] flatnessPoints = myDataSection.PointsArray;
                    this.calculatedOutPut = new double[this.myDataSection.N * this.myDataSection.M];
                    int index1 = 0;
                    for (int n = 0; n < myDataSection.N; n++) {
                        for (int m = 0; m < myDataSection.M; m++) {
                            double mV = flatnessPoints[n, m].Z;
                            if (!Double.IsNaN(mV)) this.calculatedOutPut[index1++] = mV;
                            else this.calculatedOutPut[index1++] = 0.0;
                        }
                    }
                    break;
                    #endregion

                    #region DO DEFINIERTE BERECHNUNG - REF MODE
                    case 1:
                    case 3:
                    case 4:
                    case 5:
                    case 41:
                    case 42:
                    case 43:
                    case 51:
                    case 52:
                    // Nur wenn nicht manuell ausgewählt
                    if (this.ScrMode == 0) {
                        // A failed fit or reference calculation ends the calculation with false.
                        if (!this.DoFitRefCalculations(this.RefMode)) return false;
                    } else {
                        // With ScrMode 1 the fit is skipped, and the point values of the record
                        // passed in are copied unchanged into an array sized by the loaded
                        // section's N × M.
                        FlatnessPoint[,] flatnessPointsTmp = myDataOriginal.PointsArray;
                        this.calculatedOutPut = new double[this.myDataSection.N * this.myDataSection.M];
                        int index1Tmp = 0;
                        for (int n = 0; n < myDataSection.N; n++) {
                            for (int m = 0; m < myDataSection.M; m++) {
                                this.calculatedOutPut[index1Tmp++] = flatnessPointsTmp[n, m].Value;
                            }
                        }
                    }
                    break;
                    #endregion
                }

                // Manuell - Arbeitsfläche
                #region Manuell - Arbeitsfläche an
                if (this.RefMode == 53) {
                    // Mode 53 has no case in the switch, so its output is built here from the
                    // first section of the record passed in, with NaN written as 0.0.
                    FlatnessSection sectionTmp = this.myDataOriginal.Sections[0];
                    FlatnessPoint[,] flatnessPointsTmp = sectionTmp.PointsArray;
                    this.calculatedOutPut = new double[sectionTmp.N * sectionTmp.M];
                    int index1Tmp = 0;
                    for (int n = 0; n < sectionTmp.N; n++) {
                        for (int m = 0; m < sectionTmp.M; m++) {
                            double mV = flatnessPointsTmp[n, m].Value;
                            if (!Double.IsNaN(mV)) this.calculatedOutPut[index1Tmp++] = mV;
                            else this.calculatedOutPut[index1Tmp++] = 0.0;
                        }
                    }
                }
                #endregion

                // Runs once calculatedOutPut is final. For a RefMode with no case above and other
                // than 53, calculatedOutPut is still null at this point.
                this.DoCalculateMinMaxP2P();
                result = true;
            } catch (Exception exc) {
                ProgramTopWindow.ShowMessageToUser(strings.Error + " " + exc.ToString());
                return false;
            }
            return result;
        }

        //-----------------------------------------------------------------------------------------
        public override bool InterpretateCommand(Range range, out int nextRow) {
            // Result starts as true, so an unknown VarName or a command that writes nothing still
            // succeeds. Only the early returns and the outer catch give false.
            bool result = true;
            nextRow = -1;
            try {
                try {
                    // Parameters are read again for every command, so each command's own token
                    // sets the modes. A failed scan ends the command with false.
                    if (!this.ScanForParameters()) return false;
                } catch { }

                switch (this.VarName) {

                    #region #APPOS = die Positionen der Referenzpunkte muss hier gesetzt werden
                    case "#APPOS":
                    // #APPOS reads reference positions from another cell. Text before '=' must not
                    // be empty, the one character after '=' is the column letter and the rest is
                    // the row number; a token ending in '=B7' reads cell B7.
                    if (this.token.IndexOf('=') > -1) {
                        //DIE ZAHL DAHINTER GIBT DIE SPALTE AN, DIE NUMMER DANACH DIE ZEILE AN

                        int pos = this.token.IndexOf('=');
                        string col = "";
                        string valS = "";
                        string row = "";
                        int rowI = -1;
                        try {
                            col = this.token.Substring(0, pos);
                            // Only single-letter columns work. With 'AB12', the text 'B12' does
                            // not parse as a number, rowI stays -1 and nothing is done.
                            row = this.token.Substring(pos+1, 1);
                            rowI = int.Parse(this.token.Substring(pos+2));
                        } catch {
                        }

                        // Nothing happens, and AdjPos stays as it was, when the part before '=' is
                        // empty or the row number is missing or below 1.
                        if (col.Length > 0 && rowI > 0) {
                            valS = "" + sheet.Cells[rowI, row].Value2;
                            double valD = 0.0;
                            string valDStr = valS;
                            try {
                                // Tries the cell text with a dot as the decimal separator first
                                // and then with a comma, so either separator parses.
                                valDStr = valDStr.Replace(",", ".");
                                valD = double.Parse(valDStr);
                            } catch {
                                try {
                                    valDStr = valDStr.Replace(".", ",");
                                    valD = double.Parse(valDStr);
                                } catch { }
                            }

                            // The cell holds 1-based 'x:y' pairs separated by ';'. '1:1;3:2;5:3'
                            // gives three entries, turned into the 0-based positions (0,0), (2,1)
                            // and (4,2), and AdjPos gets the list index of the point at each.
                            string[] splitA = valS.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            IList<FlatnessPoint> pointsRef = this.myDataSection.Points;
                            // AdjPos is rebuilt with one slot per entry, so CalculateADJPos does
                            // not overwrite it later.
                            this.AdjPos = new int[splitA.Count()];
                            for (int countA = 0; countA < splitA.Count(); countA++) {
                                // Position vom angegebenen Punkt suchen
                                this.AdjPos[countA] = -1;
                                string[] splitB = splitA[countA].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                                int aPos = -1;
                                try {
                                    aPos = int.Parse(splitB[0].Trim());
                                    aPos--;
                                } catch { }
                                int bPos = -1;
                                try {
                                    bPos = int.Parse(splitB[1].Trim());
                                    bPos--;
                                } catch { }
                                // A pair that does not parse, or a number below 1, drops the whole
                                // list. AdjPos becomes null, and CalculateADJPos uses the grid
                                // corners again.
                                if (aPos < 0 || bPos < 0) {
                                    this.AdjPos = null;
                                    break;
                                }

                                // A pair with no matching point keeps -1, which makes modes 1 and
                                // 3 report missing reference points.
                                for (int count = 0; count < pointsRef.Count(); count++) {
                                    if (pointsRef[count].XIndex == aPos && pointsRef[count].YIndex == bPos) {
                                        this.AdjPos[countA] = count;
                                        break;
                                    }
                                }
                            }

                            // Leerer String damit spätertr der Referenztyp nicht mehr verwendet wird
                            sheet.Cells[this.row, this.col].Value2 = System.Reflection.Missing.Value;
                        }
                    }
                    break;
                    #endregion

                    #region #CHART = erzeugt eine PNG Datei
                    case "#CHART":
                    try {
                        // The chart needs fresh output. A failed calculation ends the command with
                        // false, while a false ScanForCPIData ends it with true and no chart.
                        if (!this.DoCalculations()) return false;
                        if (!this.ScanForCPIData()) return true;

                        ViewDiagramLineBar diagram = new ViewDiagramLineBar(
                            this.BKGC,
                            this.DiagramSizeX,
                            this.DiagramSizeY,
                            this.Gradient);
                        
                        diagram.ShowLineLegend = false;
                        diagram.ShowHorizontalPCnt = false;
                        // The chart goes through the clipboard: the bitmap from GetImage is put
                        // there and then pasted into the sheet at range. Any error in this block
                        // is swallowed and the command still returns true.
                        if (this.calculatedOutPut != null) {
                            diagram.Create(
                                this.calculatedOutPut,
                                this.GraphLabel,
                                this.ChartMode,
                                this.MultiChart,
                                this.Limit1,
                                this.Limit2, 
                                this.CalculatedOutPutUnitType, 
                                this.myUnitConverter, 
                                double.NaN);

                            Bitmap bitmap = diagram.GetImage();

                            Clipboard.SetDataObject(bitmap, true);
                            sheet.Paste(range);
                        }
                    } catch { }
                    break;
                    #endregion

                    #region #IMAGE = erzeugt ein 3D image
                    case "#IMAGE":
                    BitmapSource bmpImage = null;
                    FlatnessVisual vis = null;
                    try {
                        if (!this.DoCalculations()) return false;
                        if (!this.ScanForCPIData()) return true;

                        // ScrMode 0 shows the loaded and fitted copy; ScrMode 1 shows the record
                        // passed in.
                        if (this.ScrMode == 0) {
                            vis = new FlatnessVisual(myData, DiagramSizeX, DiagramSizeY);
                            vis.myTopData = myData;
                        } else {
                            vis = new FlatnessVisual(myDataOriginal, DiagramSizeX, DiagramSizeY);
                            vis.myTopData = myDataOriginal;
                        }
                        vis.TransformView(0.0, 0.0, 25.0, 25.0, 1.0);
                        vis.SetCameraDistance();
                        vis.SetSizeChanged(new System.Windows.Size(DiagramSizeX, DiagramSizeY));
                        bmpImage = vis.GetImage(DiagramSizeX, DiagramSizeY);
                        Clipboard.SetDataObject(bmpImage, true);

                        // Bild um hintergrund ergänzen
                        var encoder = new PngBitmapEncoder();
                        // The rendered image is encoded to PNG in memory and drawn over a bitmap
                        // filled with BKGC, so any transparent parts show the background colour.
                        // The combined bitmap then replaces the rendered one on the clipboard
                        // before the paste.
                        var stream = new MemoryStream();
                        encoder.Frames.Add(BitmapFrame.Create(bmpImage));
                        encoder.Save(stream);
                        stream.Position = 0;
                        Bitmap defBitmap = new Bitmap(DiagramSizeX, DiagramSizeY);
                        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(defBitmap);
                        g.FillRectangle(new SolidBrush(BKGC), 0, 0, DiagramSizeX, DiagramSizeY);
                        g.DrawImage(System.Drawing.Image.FromStream(stream), 0, 0);
                        Clipboard.SetDataObject(defBitmap, true);

                        // Bild in Excel einfügen
                        sheet.Paste(range, System.Type.Missing);
                    } catch (Exception) {
                        // Every failure in this block, including one from rendering, is reported
                        // with the missing-reference-points text and ends the command with false.
                        ProgramTopWindow.ShowMessageToUser(strings.Error + " " + this.token + " " + strings.NoRefPointsSpecifiec);
                        return false;
                    }
                    break;
                    #endregion

                    #region #MOVE = zum nächsten Cursor - immer vor Ausgabe #TBL und #IMG vorsehen
                    case "#MOVE":
                    // After moveDown is called with the point count, one cell per point is emptied
                    // in this.col, starting at this.row.
                    this.moveDown(range, myDataSection.Points.Count, ref nextRow);
                    for (int count = 0; count < this.myDataSection.Points.Count; count++) {
                        sheet.Cells[this.row + count, this.col].Value2 = System.Reflection.Missing.Value;
                    }
                    break;
                    #endregion

                    #region #NUM = gibt die Matrixzahlen aus
                    case "#NUM":
                    int cRows = 0;
                    this.moveDown(range, myDataSection.Points.Count, ref nextRow);
                    for (int n = 0; n < this.myDataSection.N; n++) {
                        for (int m = 0; m < this.myDataSection.M; m++) {
                            // Writes 1-based 'n, m' labels in the same n-then-m order as
                            // calculatedOutPut. For N = 2 and M = 2 they are '1, 1', '1, 2', '2,
                            // 1', '2, 2'.
                            sheet.Cells[this.row + cRows++, this.col].Value2 = (n + 1) + ", " + (m + 1);
                        }
                    }
                    break;
                    #endregion

                    #region #REF = Referenzpunkte ausgeben
                    case "#REF":
                    FlatnessPoint ref1 = null;
                    FlatnessPoint ref2 = null;
                    FlatnessPoint ref3 = null;
                    IList<FlatnessPoint> refPoints = null;
                    this.moveDown(range, myDataSection.Points.Count, ref nextRow);
                    // DoCalculations runs first so the reference points for the current mode are
                    // set before their flags are read.
                    if (!DoCalculations()) return false;
                    int cRowsRef = 0;
                    // Flags come from the loaded section for ScrMode 0 and from the record passed
                    // in for ScrMode 1.
                    if (this.ScrMode == 0) {
                        ref1 = myDataSection.ReferenceHandler.ReferencePoint1;
                        ref2 = myDataSection.ReferenceHandler.ReferencePoint2;
                        ref3 = myDataSection.ReferenceHandler.ReferencePoint3;
                        refPoints = myData.Sections[0].Points;
                    } else {
                        ref1 = myDataOriginal.ReferenceHandler.ReferencePoint1;
                        ref2 = myDataOriginal.ReferenceHandler.ReferencePoint2;
                        ref3 = myDataOriginal.ReferenceHandler.ReferencePoint3;
                        refPoints = myDataOriginal.Sections[0].Points;
                    }
                    // Walks the point list by position, N × M times, and takes its order as the
                    // grid order. A list shorter than N × M throws, and the outer catch returns
                    // false.
                    for (int n = 0; n < this.myDataSection.N; n++) {
                        for (int m = 0; m < this.myDataSection.M; m++) {
                            FlatnessPoint cur = refPoints[cRowsRef];
                            if (cur.IsReference) {
                                sheet.Cells[this.row + cRowsRef, this.col].Value2 = strings.REF;
                            } else {
                                sheet.Cells[this.row + cRowsRef, this.col].Value2 = "";
                            }
                            cRowsRef++;
                        }
                    }
                    break;
                    #endregion

                    #region #TBL = Ergebnisse der Ausgabezeile auflisten (zeilenweise)
                    case "#TBL":
                    // #TBL calculates first, then moves past the header and leaves the writing to
                    // DoOutPutCalculations.
                    if (!this.DoCalculations()) return false;

                    // Move down to skip header data
                    this.moveDown(range, myDataSection.Points.Count, ref nextRow);
                    if (!DoOutPutCalculations(range, null, true)) return false;
                    break;
                    #endregion

                    #region #DISTX
                    case "#DISTX":
                    for (int n = 1; n < this.myDataSection.N; n++) {
                        // Writes N-1 spacings between neighbouring x positions along y index 0. X
                        // values 0, 10 and 25 give 10 and 15.
                        sheet.Cells[this.row + n - 1, this.col].Value2 = this.myDataSection.PointsArray[n, 0].X - this.myDataSection.PointsArray[n - 1, 0].X;
                    }
                    break;
                    #endregion

                    #region #DISTY
                    case "#DISTY":
                    for (int m = 1; m < this.myDataSection.M; m++) {
                        // Same for the y positions along x index 0, which gives M-1 values.
                        sheet.Cells[this.row + m - 1, this.col].Value2 = this.myDataSection.PointsArray[0, m].Y - this.myDataSection.PointsArray[0, m - 1].Y;
                    }
                    break;
                    #endregion

                    #region #MIN,#MAX,#P2P,#AVG,#AVGDEV,#STDDEV
                    case "#MIN":
                    case "#MAX":
                    case "#P2P":
                    case "#AVG":
                    case "#AVGDEV":
                    case "#STDDEV":
                    case "#RMS":
                    // Statistics are read as the section holds them; this case does not run
                    // DoCalculations, so they reflect whatever state earlier commands left the
                    // section in.
                    if (this.ScrMode == 0 || this.ScrMode == 1) {
                        Measurements.Flatness.Flatness flatness = this.myData;
                        FlatnessSection section = this.myDataSection;
                        // Mode 53 reads the first section and unit converter of the record passed
                        // in instead of the loaded copy.
                        if (this.RefMode == 53) {
                            flatness = this.myDataOriginal;
                            section = this.myDataOriginal.Sections[0];
                        }

                        // Each value is converted as a small distance before it is written into
                        // the command cell.
                        if (this.VarName.Equals("#MAX")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.Max);
                        if (this.VarName.Equals("#MIN")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.Min);
                        if (this.VarName.Equals("#P2P")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.PeakToPeak);
                        if (this.VarName.Equals("#AVG")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.Average);
                        if (this.VarName.Equals("#STDDEV")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.Stddev);
                        if (this.VarName.Equals("#AVGDEV")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.Avdev);
                        if (this.VarName.Equals("#RMS")) sheet.Cells[this.row, this.col].Value2 = flatness.UnitConverter.ToOutput(Measurements.UnitType.SmallDistance, section.Statistics.RMS);
                    }
                    break;
                    #endregion

                    #region #UBOUND-X,#UBOUND-Y
                    case "#UBOUND-X":
                    // Writes the grid counts N and M of the loaded copy, not the highest index.
                    sheet.Cells[this.row, this.col].Value2 = this.myData.Sections[0].N;
                    break;
                    #endregion

                    #region #UBOUND-Y
                    case "#UBOUND-Y":
                    sheet.Cells[this.row, this.col].Value2 = this.myData.Sections[0].M;
                    break;
                    #endregion
                }
            } catch (Exception exc) {
                // Any exception not caught earlier is logged rather than shown, and the command
                // returns false.
                AddExceptionToLogFile(exc);
                result = false;
            }
            return result;
        }
    }
    //---------------------------------------------------------------------------------------------
}
