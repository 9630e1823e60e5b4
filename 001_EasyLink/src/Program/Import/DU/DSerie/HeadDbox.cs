/*
 * Turns a raw byte dump from a measuring unit into the header and measurement fields inherited
 * from Head. Clean first runs CleanStream, which rejects input containing both 0x02 and 0x04 bytes
 * and otherwise reduces the bytes to printable ASCII lines split at carriage returns. It logs each
 * line and then hands the lines to ReadM10M20 or ReadD500, depending on the third line. ReadD500
 * calls ReadStream to read the "key: value" header up to the first line containing "____", which
 * sets HeaderEnd. It then picks one ReadD500_ reader from the Program value. Each reader scans the
 * lines from around HeaderEnd, fills one program structure (BTA, CAR, FLA, FLX, HOR, MAC, PAR,
 * PLU, SPI, SQU, CEN_STR, VER or VIB) and sets Program to a short code.
 */
using EasyLink.Message;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EasyLink.Program.Import.DU.DSerie
{
    #region DBox
    /// <summary>
    /// Parser for one dump format; the Head base class holds all parsed values, plus HeaderEnd,
    /// Program, tPath and IsCombo, which the methods here share.
    /// </summary>
    public class HeadDbox : Head
    {
        #region Initialisation
        public HeadDbox() : base() { }
        #endregion

        #region Prog Head
        /// <summary>
        /// Entry point. Returns false when CleanStream rejects the bytes; otherwise the result is
        /// whatever the chosen reader returns. It expects CleanStream to have produced at least
        /// three lines, because the third one is read without a length check.
        /// </summary>
        public bool Clean(byte[] myData, string newtPath)
        {
            string[] Temp;
            if (CleanStream(myData, newtPath, out Temp))
            {
                foreach (string str in Temp)
                {
                    // Every cleaned line is written to the log before any parsing, so a rejected
                    // body still leaves its text in the log.
                    LogFile.PrintToLogFile(str);
                }
                // Only a third line exactly equal to "Program" goes to ReadM10M20; every other
                // third line goes to the D500 path.
                if (Temp[2].Equals("Program") || Temp[2].Equals("Program")) return ReadM10M20(Temp);
                else return ReadD500(Temp);
            }
            else return false;
        }
        /// <summary>
        /// Fills Temp with cleaned lines and stores newtPath in tPath on success. On every false
        /// return Temp stays null and tPath is left unchanged.
        /// </summary>
        bool CleanStream(byte[] myData, string newtPath, out string[] Temp)
        {
            bool flag = true;
            bool flag1, flag2;
            int HeadStart = 0;
            string data = "";
            byte[] by = new byte[] { 00 };
            Temp = null;

            flag1 = false;
            flag2 = false;

            // Scans the whole buffer, including its first two bytes, for the 0x02 and 0x04
            // markers.
            for (int i = 0; i < myData.Count(); i++)
            {
                if (myData[i] == 0x02) flag1 = true;
                if (myData[i] == 0x04) flag2 = true;
            }

            // When both markers appear anywhere, the data is flagged through IsCombo and rejected
            // here, before any text is built.
            if (flag1 & flag2)
            {
                IsCombo = true;
                return false;
            }

            // Holds the last byte appended to data, so that a run of line-break bytes produces
            // only one carriage return.
            byte ostatni = 0;

            // Starts at index 2, so the first two bytes never become text.
            for (int i = 2; i < myData.Count(); i++)
            {
                by[0] = myData[i];

                // Every byte above 0x1F is kept as text. ASCII decoding turns bytes above 0x7F
                // into '?'. Tabs, NULs and other control bytes are dropped silently.
                if ((by[0] > 0x1f))
                {
                    data += System.Text.Encoding.ASCII.GetString(by);
                    ostatni = by[0];
                }
                else if (data.Length > 0 && (by[0] == 0x0a || by[0] == 0x0d))
                {
                    if (!(ostatni == 0x0d))
                    {
                        data += "\x0d";
                        ostatni = 0x0d;
                    }
                }
            }

            // Trim removes a trailing CR left by the last line break, so Split does not end with
            // an empty element.
            data = data.Trim();

            // The four date/time patterns are tried in order until one gives a position above 0.
            // If none matches, the data is rejected. The position itself is only used for this
            // check.
            if (!(HeadStart > 0)) HeadStart = DCF.QInstr2(1, data, "??.??.??     ??:??");
            if (!(HeadStart > 0)) HeadStart = DCF.QInstr2(1, data, "??.??.??    ");
            if (!(HeadStart > 0)) HeadStart = DCF.QInstr2(1, data, "??/??/??    ");
            if (!(HeadStart > 0)) HeadStart = DCF.QInstr2(1, data, "??-??-??    ");
            if (!(HeadStart > 0)) return false;

            // Puts the text from "Vibra" onto its own line, so the underscore run stays a
            // separator line by itself and ReadStream's "____" test ends the header there.
            data = data.Replace("_______Vibra", "_______\rVibra");
            char[] Sep = { '\x0d' };
            // Because CRs are never doubled and the text is trimmed, the resulting lines are
            // non-empty.
            Temp = data.Split(Sep);

            tPath = newtPath;

            return flag;
        }
        /// <summary>
        /// Reads header lines from index 0 and sets HeaderEnd to the index just after the first
        /// line containing "____". Returns false when HeaderEnd is still negative afterwards or
        /// when anything in the loop throws. Keys are matched in lowercase; fields with no matching
        /// line keep their previous values.
        /// </summary>
        public bool ReadStream(string[] Temp)
        {
            bool flag = true;
            double myval = 0;

            try
            {
                for (int i = 0; i < Temp.Count(); i++)
                {
                    // The separator test runs before the colon split, so the separator line itself
                    // is never read as a key.
                    if (Temp[i].IndexOf("____") > -1)
                    {
                        HeaderEnd = i + 1;
                        break;
                    }

                    char[] Sep = { ':' };
                    // The line is split at every colon. A value that itself contains a colon, such
                    // as a time like 12:30, arrives as a second and third part; only the date case
                    // rejoins them.
                    string[] Temp1 = Temp[i].Split(Sep);

                    string Temp1_0 = "", Temp1_1 = "", Temp1_2 = "";

                    if (Temp1.Length > 0) Temp1_0 = Temp1[0].Trim();
                    if (Temp1.Length > 1) Temp1_1 = Temp1[1].Trim();
                    if (Temp1.Length > 2) Temp1_2 = Temp1[2].Trim();

                    // Computed for every line as a long distance, but only the distance keys below
                    // use it. Text keys read Temp1_1 directly.
                    myval = GetValueInMetric(Temp1_1, NUMTYPE.LONGDIST);
                    switch (Temp1_0.ToLower().Trim())
                    {
                        case "1-2":
                        case "s-m":
                            SM = myval;
                            break;
                        case "bolts":
                            try
                            {
                                // A BoltS value that is not an integer is ignored, and the
                                // previous BoltS value stays.
                                BoltS = int.Parse(Temp1_1);
                            }
                            catch
                            {

                            }
                            break;
                        case "company":
                            // A value beginning with five dots leaves Company unchanged. Otherwise
                            // every ".." pair is removed from the trimmed text.
                            if (!Temp1_1.StartsWith(".....")) { Company = Temp1_1.Trim(); Company = Company.Replace("..", ""); }
                            break;
                        case "diameter":
                            SetDiameter(Temp1_1);
                            break;
                        case "dist. f1-f2":
                            F1F2 = myval;
                            break;
                        case "distance":
                            Distance = myval;
                            break;
                        case "distancex":
                            DX = myval;
                            break;
                        case "distancey":
                            DY = myval;
                            break;
                        case "filename":
                            // fileName and originalFileName receive the same text. ReadD500_FLX
                            // later checks originalFileName for "//".
                            if (!Temp1_1.StartsWith(".....")) { fileName = Temp1_1.Trim(); originalFileName = Temp1_1.Trim(); }
                            break;
                        case "foot1-foot2":
                            F1F2 = myval;
                            break;
                        case "machine":
                            if (!Temp1_1.StartsWith(".....")) { BarCode = Temp1_1.Trim(); BarCode = BarCode.Replace("..", ""); }
                            break;
                        case "date":
                            // Rejoins the second and third colon parts, restoring the colon inside
                            // the time.
                            SetDate(Temp1_1 + ":" + Temp1_2);
                            break;
                        case "m-face":
                            MFace = myval;
                            break;
                        case "operator":
                            if (!Temp1_1.StartsWith(".....")) { Operator = Temp1_1.Trim(); Operator = Operator.Replace("..", ""); }
                            break;
                        case "program":
                            SetProgram(Temp1_1);
                            break;
                        case "temp":
                            SetTemperature(Temp1_1);
                            break;
                        case "s-center":
                            SC = myval;
                            break;
                        case "s-face":
                            SFace = myval;
                            break;
                        case "s-foot1":
                            SF1 = myval;
                            break;
                        case "s-foot2":
                            SF2 = myval;
                            break;
                        case "serial no":
                            SetSerial(Temp1_1);
                            break;
                        case "unit":
                            SetUnit(Temp1_1);
                            break;
                    }
                }

                // Only reached when no exception was thrown; a header with no separator line and a
                // negative HeaderEnd counts as failure.
                if (!(HeaderEnd >= 0)) return false;
            }
            catch
            {
                return false;
            }

            return flag;
        }
        #endregion

        #region BTA      
        /// <summary>
        /// Reads body lines from HeaderEnd until the next "____". Each line with at least three
        /// words is keyed by its first two words, lowercased and joined by a space. Example:
        /// "Vertical angle: 0.12" gives key "vertical angle:" and value word 0.12. The foot rows
        /// take their value from the fourth word instead.
        /// </summary>
        bool ReadD500_BTA(string[] Temp)
        {
            for (int i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else
                {
                    string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemVal.Length > 2)
                    {
                        string Key = itemVal[0].ToLower().Trim() + " " + itemVal[1].ToLower().Trim();

                        switch (Key)
                        {
                            case "vertical angle:":
                                if (itemVal.Length > 2) BTA.VAng = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEDEGRE);
                                break;
                            case "horizontal angle:":
                                if (itemVal.Length > 2) BTA.HAng = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEDEGRE);
                                break;
                            case "foot 1":
                                if (itemVal.Length > 3) BTA.V_F1 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                                break;
                            case "foot 2":
                                if (itemVal.Length > 3) BTA.V_F2 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                                break;
                            case "offset :":
                                if (itemVal.Length > 2) BTA.Offset = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                break;
                        }
                    }
                }

            // Program is overwritten with the short code, replacing the header's program name.
            Program = "bta";

            return true;
        }
        #endregion 

        #region Easyturn     
        /// <summary>
        /// Easyturn data has the same layout as horizontal data, so Program ends as "hor".
        /// </summary>
        bool ReadD500_EAS(string[] Temp)
        {
            return ReadD500_HOR(Temp);
        }
        #endregion

        #region Cardan    
        /// <summary>
        /// Only rows of at least four words starting with "h" or "v" are used: the angle, then foot
        /// 1 and foot 2. A later row with the same letter overwrites an earlier one.
        /// </summary>
        bool ReadD500_CAR(string[] Temp)
        {
            for (int i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else
                {
                    string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemVal.Length > 3)
                    {
                        string Key1 = itemVal[0].ToLower().Trim();

                        switch (Key1)
                        {
                            case "h":
                                CAR.H_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                CAR.H_F1 = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                CAR.H_F2 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                                break;
                            case "v":
                                CAR.V_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                CAR.V_F1 = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                CAR.V_F2 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                                break;
                        }
                    }
                }

            Program = "car";

            return true;
        }
        #endregion 

        #region Flantness
        /// <summary>
        /// Works in three passes over the rows before "____". The first pass finds the grid size
        /// from the largest first and second words. The second stores each point. The third fills
        /// gaps. Any row with three or more words must start with two integers, because int.Parse
        /// throws otherwise and nothing here catches it.
        /// </summary>
        bool ReadD500_FLA(string[] Temp)
        {
            int x_reading, y_reading, x, y;
            int maxX = 0;
            int maxY = 0;

            //get Dim
            for (int i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else
                {
                    string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemVal.Length > 2)
                    {
                        x = int.Parse(itemVal[0]);
                        if (x > maxX) maxX = x;
                        x = int.Parse(itemVal[1]);
                        if (x > maxY) maxY = x;
                    }
                }

            // No grid rows, or only zero or negative coordinates, means there is nothing to build,
            // so the method fails.
            if ((maxX < 1) || (maxY < 1)) return false;

            FLA.Dist_X = DX;
            FLA.Dist_Y = DY;
            FLA.maxX = maxX;
            FLA.maxY = maxY;
            // File coordinates are 1-based, and the array is 0-based, maxX by maxY.
            FLA.point = new FLA_t.FLA_Point_t[maxX, maxY];

            //reset valid state
            x = 0;
            while (x < maxX)
            {
                y = 0;
                while (y < maxY)
                {
                    FLA.point[x, y].valid = false;
                    y++;
                }
                x++;
            }

            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                if (Temp[i].IndexOf("____") > -1) break;
                string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 2)
                {
                    x = int.Parse(itemVal[0]);
                    y = int.Parse(itemVal[1]);

                    // Coordinates outside 1..max are skipped. Duplicates overwrite, so the last
                    // row for a cell wins.
                    if ((x > 0) && (y > 0) && (x <= maxX) && (y <= maxY))
                    {
                        x--; y--;       // start at 0
                        FLA.point[x, y].valid = true;
                        // A fourth word means the third word is a marker. A marker starting with
                        // "ref" flags a reference point, and the value moves to the fourth word.
                        if (itemVal.Length > 3)
                        {
                            FLA.point[x, y].reference = false;
                            if (itemVal[2].Trim().ToLower().StartsWith("ref")) FLA.point[x, y].reference = true;
                            FLA.point[x, y].value = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                        }
                        else
                        {
                            FLA.point[x, y].value = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                        }
                    }
                }
            }

            //Correction for invalid position
            double MyVal = 0;
            x = 0;
            while (x < FLA.maxX)
            {
                y = 0;
                while (y < FLA.maxY)
                {
                    // Fills missing cells along each x column from the previous y value, starting
                    // from 0 at y = 0. Example: y values missing, 0.5, missing become 0, 0.5, 0.5.
                    // Afterwards every cell is marked valid.
                    if (y == 0) MyVal = 0;
                    if (!FLA.point[x, y].valid) FLA.point[x, y].value = MyVal;
                    MyVal = FLA.point[x, y].value;
                    FLA.point[x, y].valid = true;
                    y++;
                }
                x++;
            }

            Program = "fla";

            return true;
        }
        #endregion

        #region Flanges
        /// <summary>
        /// Counts the rows from HeaderEnd to the next "____" or to the end. A "//" in
        /// OriginalProgram or originalFileName switches to two circles whose rows are interleaved.
        /// Example: 9 rows give 4 points per circle; the integer division leaves the ninth row
        /// unread.
        /// </summary>
        bool ReadD500_FLX(string[] Temp)
        {
            int circle = 1;
            int nrPoint;

            nrPoint = 0;

            for (int i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else nrPoint++;

            if (OriginalProgram.IndexOf("//") > -1 || originalFileName.IndexOf("//") > -1)
            {
                circle = 2;
                nrPoint /= 2;
                FLX.Circle = new Head.FLX_t.Circle_t[circle];
                FLX.Circle[0].NrOfPoint = nrPoint;
                FLX.Circle[0].Point = new FLX_t.Circle_t.Point_t[nrPoint];
                FLX.Circle[1].NrOfPoint = nrPoint;
                FLX.Circle[1].Point = new FLX_t.Circle_t.Point_t[nrPoint];

                // The diameter starts at 100 unless exactly one diameter is known. The second
                // circle gets 1.1 times it, and both are truncated to integers. Example: 250 gives
                // "250, 275", which is written back through SetDiameter.
                double diam = 100;

                if (GetNrOfDiameter() == 1)
                {
                    diam = GetDiameter(0);
                }

                double diam2 = diam * 1.1;
                int val = (int)diam;

                string items = val.ToString();

                items += ", ";
                val = (int)diam2;
                items += val.ToString();
                SetDiameter(items);
            }
            else
            {
                circle = 1;
                FLX.Circle = new Head.FLX_t.Circle_t[circle];
                FLX.Circle[0].NrOfPoint = nrPoint;
                FLX.Circle[0].Point = new FLX_t.Circle_t.Point_t[nrPoint];
            }

            FLX.NrofCircle = circle;
            // The direction flag is always set to clockwise; nothing in the data changes it.
            FLX.cw = true;

            for (int p = 0; p < nrPoint; p++)
            {
                for (int c = 0; c < circle; c++)
                {
                    // The row for point p of circle c sits at HeaderEnd + circle*p + c. With one
                    // circle that is simply HeaderEnd + p.
                    string[] itemVal = Temp[HeaderEnd + (circle * p + c)].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    FLX.Circle[c].Point[p].isRef = false;

                    // A row of three or more words is read only in single-circle mode: the second
                    // word may be a "ref" marker and the third is the value. In two-circle mode,
                    // rows of that length give no value.
                    if (itemVal.Length > 2)
                    {
                        if (circle < 2)
                        {
                            if (itemVal[1].Trim().ToLower().StartsWith("ref")) FLX.Circle[c].Point[p].isRef = true;
                            FLX.Circle[c].Point[p].value = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                        }
                    }
                    else if (itemVal.Length > 1)
                    {
                        FLX.Circle[c].Point[p].value = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                    }
                    else
                    {
                        FLX.Circle[c].Point[p].value = 0;
                    }
                }
            }

            Program = "flx";

            return true;
        }
        #endregion

        #region Hor/Ver 
        /// <summary>
        /// Unlike most readers, this one does not stop at "____"; it scans every line to the end,
        /// and later rows overwrite earlier ones. "H"/"V" rows give offset, angle, foot 1 and foot
        /// 2. "H:"/"V:" rows give the angle and offset pair stored in TH_/TV_.
        /// </summary>
        bool ReadD500_HOR(string[] Temp)
        {
            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 0)
                {
                    string Key1 = itemVal[0].ToUpper().Trim();

                    switch (Key1)
                    {
                        case "H":
                            if (itemVal.Length > 1) HOR.H_off = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST); //mm
                            if (itemVal.Length > 2) HOR.H_ang = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEFRACTION); //fration in% (greater the 1/2pct cause problem generally 000.0(...)
                            if (itemVal.Length > 3) HOR.H_F1 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                            if (itemVal.Length > 4) HOR.H_F2 = GetValueInMetric(itemVal[4], NUMTYPE.SHORTDIST);
                            break;
                        case "V":
                            if (itemVal.Length > 1) HOR.V_off = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                            if (itemVal.Length > 2) HOR.V_ang = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEFRACTION);
                            if (itemVal.Length > 3) HOR.V_F1 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                            if (itemVal.Length > 4) HOR.V_F2 = GetValueInMetric(itemVal[4], NUMTYPE.SHORTDIST);
                            break;
                        case "H:":
                            if (itemVal.Length > 1) HOR.TH_a = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                            if (itemVal.Length > 2) HOR.TH_o = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                            break;
                        case "V:":
                            if (itemVal.Length > 1) HOR.TV_a = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                            if (itemVal.Length > 2) HOR.TV_o = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                            break;
                    }
                }
            }

            Program = "hor";

            return true;
        }
        #endregion

        #region Machine Train        
        /// <summary>
        /// A line-driven state machine. A title line sets state 20, 30, 40 or 50, and the switch on
        /// that same line only advances it to 21, 31, 41 or 51. The data is therefore read from the
        /// following lines. States 31, 41 and 51 accept "H:" and "V:" rows and return to 0 only
        /// after a "V:" row. Rows with the wrong word count in a data state make the method return
        /// false.
        /// </summary>
        bool ReadD500_MAC(string[] Temp)
        {
            int state = -1;
            int index = -1;
            int i;
            string ID;
            string[] itemVal = new string[] { };

            // The S entry is reset on every call, so values from an earlier parse do not carry
            // over.
            MAC.S.id = "S";
            MAC.S.F1_F2 = 0;
            MAC.S.H_F1 = 0;
            MAC.S.H_F2 = 0;
            MAC.S.V_F1 = 0;
            MAC.S.V_F2 = 0;

            for (int x = HeaderEnd; x < Temp.Count(); x++)
            {
                itemVal = Temp[x].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 1)
                {
                    //S Measuring 1-2
                    if ((Temp[x].Trim().StartsWith("1-2")) && (itemVal.Length > 2))
                    {
                        // The 1-2 distance is stored both in the S entry and in the header's F1F2,
                        // overwriting any header value.
                        MAC.S.F1_F2 = GetValueInMetric(itemVal[2], NUMTYPE.LONGDIST); //F1F2
                        F1F2 = MAC.S.F1_F2;
                    }

                    //M Measuring id
                    if (itemVal.Length > 5)
                        if ((itemVal[1].Trim().ToLower().EndsWith("-s")) && (itemVal[2].Trim().ToLower().EndsWith("-c")))
                        {
                            state = 10;

                            byte[] byteA = System.Text.Encoding.ASCII.GetBytes("A");
                            byte[] byteZ = System.Text.Encoding.ASCII.GetBytes("Z");
                            byte[] byteID = System.Text.Encoding.ASCII.GetBytes(itemVal[0]);

                            if ((byteID[0] >= byteA[0]) && (!(byteID[0] > byteZ[0])))
                            {
                                int val = byteID[0] - byteA[0];
                                index = -1;
                                if (MAC.M != null)

                                    for (i = 0; i < MAC.M.Length; i++)
                                    {
                                        if (MAC.M[i].id.Trim().ToLower().Equals(byteID[0]))
                                        {
                                            index = i;
                                            break;
                                        }
                                    }

                                // When no entry was matched, M grows by one element and is copied,
                                // and the new last entry takes the line's first word as its id.
                                if (index < 0)
                                {
                                    if (MAC.M != null)
                                    {
                                        Head.M_t[] np = new Head.M_t[MAC.M.Length + 1];
                                        MAC.M.CopyTo(np, 0);
                                        MAC.M = np;
                                    }
                                    else MAC.M = new Head.M_t[1];

                                    index = MAC.M.Length - 1;
                                    MAC.M[index].id = System.Text.Encoding.ASCII.GetString(byteID);
                                }

                                state = 20;
                            }
                        }

                    //S foot 1 2
                    if (Temp[x].Trim().ToLower().StartsWith("foot 1")) state = 30;

                    //M angle (a, b, c, d, e ...)
                    if (itemVal[0].Trim().ToUpper().EndsWith("-ANGLE"))
                    {
                        // An "-ANGLE" word always cancels any pending state. The entry is found by
                        // the word's first letter, lowercased, against the trimmed, lowercased ids
                        // in M. More than three words selects the make rows (five words each), and
                        // exactly two selects the break rows (three words each). An unknown letter
                        // leaves state 0, and the following rows are ignored.
                        index = -1;
                        state = 0;
                        if (itemVal.Length > 1)
                        {
                            ID = itemVal[0].Trim().Substring(0, 1).ToLower();
                            if (MAC.M != null)
                            {
                                for (i = 0; i < MAC.M.Length; i++)
                                {
                                    if (MAC.M[i].id.Trim().ToLower().Equals(ID))
                                    {
                                        index = i;
                                        break;
                                    }
                                }
                            }
                        }
                        if (index > -1)
                        {
                            if (itemVal.Length > 3) state = 40;//M: Angle Make
                            if (itemVal.Length == 2) state = 50; //M: Angle Break
                        }
                    }

                    switch (state)
                    {
                        case 20:
                            state = 21;
                            break;
                        case 21:
                            // The row after an M title must hold exactly five numbers; any other
                            // count aborts the whole parse.
                            if (itemVal.Length != 5) return false;
                            MAC.M[index]._1_S = GetValueInMetric(itemVal[0], NUMTYPE.LONGDIST);
                            MAC.M[index]._1_C = GetValueInMetric(itemVal[1], NUMTYPE.LONGDIST);
                            MAC.M[index]._1_M = GetValueInMetric(itemVal[2], NUMTYPE.LONGDIST);
                            MAC.M[index]._1_3 = GetValueInMetric(itemVal[3], NUMTYPE.LONGDIST);
                            MAC.M[index]._1_4 = GetValueInMetric(itemVal[4], NUMTYPE.LONGDIST);
                            state = 0;
                            break;
                        case 30:
                            state = 31;
                            break;
                        case 31:
                            if (itemVal.Length != 3) return false;
                            if (itemVal[0].Trim().ToUpper().Equals("H:"))
                            {
                                MAC.S.H_F1 = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                                MAC.S.H_F2 = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                            }
                            if (itemVal[0].Trim().ToUpper().Equals("V:"))
                            {
                                MAC.S.V_F1 = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                                MAC.S.V_F2 = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                state = 0;
                            }
                            break;
                        case 40:
                            state = 41;
                            break;
                        case 41:
                            if (itemVal.Length != 5) return false;
                            if (itemVal[0].Trim().ToUpper().Equals("H:"))
                            {
                                MAC.M[index].H_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                MAC.M[index].H_offset = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                MAC.M[index].H_F3 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);
                                MAC.M[index].H_F4 = GetValueInMetric(itemVal[4], NUMTYPE.SHORTDIST);
                            }
                            if (itemVal[0].Trim().ToUpper().Equals("V:"))
                            {
                                MAC.M[index].V_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                MAC.M[index].V_offset = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                MAC.M[index].V_F3 = GetValueInMetric(itemVal[3], NUMTYPE.SHORTDIST);//V
                                MAC.M[index].V_F4 = GetValueInMetric(itemVal[4], NUMTYPE.SHORTDIST);//V
                                state = 0;
                            }
                            break;
                        case 50:
                            state = 51;
                            break;
                        case 51:
                            if (itemVal.Length != 3) return false;
                            if (itemVal[0].Trim().ToUpper().Equals("H:"))
                            {
                                MAC.M[index].TH_a = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                MAC.M[index].TH_o = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                            }
                            if (itemVal[0].Trim().ToUpper().Equals("V:"))
                            {
                                MAC.M[index].TV_a = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                                MAC.M[index].TV_o = GetValueInMetric(itemVal[2], NUMTYPE.SHORTDIST);
                                state = 0;
                            }
                            break;
                    }
                }
            }

            Program = "mac";

            return true;
        }
        #endregion

        #region Parallelism 
        /// <summary>
        /// Counts the rows up to "____". Each row has a number word, then an optional word starting
        /// with "ref", width, angle and an id. The id takes all the remaining words joined by
        /// spaces. Example: "3 ref 1200 0.05 Roll A" gives a reference point with width 1200, angle
        /// 0.05 and id "Roll A". Rows with too few words throw an index exception, which nothing
        /// here catches.
        /// </summary>
        bool ReadD500_PAR(string[] Temp)
        {
            int i, nrPoint;

            nrPoint = 0;

            for (i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else nrPoint++;

            PAR.nrOfPoint = nrPoint;
            PAR.Point = new PAR_t.PARPoint_t[nrPoint];

            for (int p = 0; p < nrPoint; p++)
            {
                string[] itemVal = Temp[HeaderEnd + p].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                PAR.Point[p].isRef = false;
                PAR.Point[p].id = "";
                PAR.Point[p].angle = 0;
                // The default width of 100 is always replaced two lines later.
                PAR.Point[p].width = 100;
                i = 1;
                if (itemVal[1].Trim().ToLower().StartsWith("ref"))
                {
                    i = 2;
                    PAR.Point[p].isRef = true;
                }

                PAR.Point[p].width = GetValueInMetric(itemVal[i++], NUMTYPE.LONGDIST);
                PAR.Point[p].angle = GetValueInMetric(itemVal[i++], NUMTYPE.ANGLEFRACTION);
                PAR.Point[p].id = itemVal[i++];

                for (int c = i + 1; i < itemVal.Length; i++)
                {
                    PAR.Point[p].id += " " + itemVal[i];
                }
            }

            Program = "par";

            return true;
        }
        #endregion

        #region Plumbline 
        /// <summary>
        /// Starts two lines before HeaderEnd, clamped at 0, and looks for title lines whose eighth
        /// word is "9-3" (slot 0) or "6-12" (slot 1). Two lines after a title, the first word is
        /// read as the point count, and that same line is then read as the first point row. Each
        /// row's first word is its 1-based number, and a row is stored at that number's index.
        /// </summary>
        bool ReadD500_PLU(string[] Temp)
        {
            bool lineFound = false;
            int i, j, pi, mi, nrPoint;
            nrPoint = 0;
            string[] itemVal;
            int x = 0;

            mi = 0;
            PLU.P = new PLU_t.PLUPoint_t[2];
            PLU.P[0].id = "";
            PLU.P[0].nrOfPoint = 0;
            PLU.P[1].id = "";
            PLU.P[1].nrOfPoint = 0;


            pi = 0;
            x = Math.Max(HeaderEnd - 2, 0);

            while (x < Temp.Count())
            {
                itemVal = Temp[x].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                //set actual point to
                if (itemVal.Length > 7)
                {
                    if (itemVal[7].Trim().ToLower().Equals("9-3"))
                    {
                        PLU.P[0].id = "9-3";
                        pi = 0;
                        lineFound = true;
                    }
                    else
                    {
                        if (itemVal[7].Trim().ToLower().Equals("6-12"))
                        {
                            PLU.P[1].id = "6-12";
                            pi = 1;
                            lineFound = true;
                        }
                    }
                }

                //Is plumbline
                if (lineFound)
                {
                    x += 2;
                    if (x >= Temp.Count()) return false;
                    itemVal = Temp[x].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (itemVal.Length < 1) return false;
                    nrPoint = int.Parse(itemVal[0]);
                    // The count must fit in the lines that remain from here, so the row loop below
                    // cannot run past the end of Temp.
                    if (nrPoint < 0 || nrPoint > Temp.Count() - x) return false;
                    PLU.P[pi].nrOfPoint = nrPoint;
                    PLU.P[pi].Point = new Head.PLU_t.PLUPoint_t.Point_t[nrPoint];

                    for (i = 0; i < nrPoint; i++)
                    {
                        itemVal = Temp[x++].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (itemVal.Length < 2) return false;
                        j = int.Parse(itemVal[0]) - 1;
                        // Point numbers outside 1..count reject the whole parse. A repeated number
                        // overwrites the earlier row, leaving another slot unwritten.
                        if (j < 0 || j >= nrPoint) return false;
                        PLU.P[pi].Point[j].number = j + 1;
                        PLU.P[pi].Point[j].isRef = false;
                        PLU.P[pi].Point[j].Distance = 0;
                        PLU.P[pi].Point[j].Pos_1 = 0;
                        PLU.P[pi].Point[j].Pos_2 = 0;
                        PLU.P[pi].Point[j].Pos_3 = 0;
                        mi = 1;

                        if (itemVal[mi].Trim().ToLower().StartsWith("ref"))
                        {
                            mi = 2;
                            PLU.P[pi].Point[j].isRef = true;
                        }

                        // A row needs its number, the optional ref word, a distance and three
                        // positions, so four words after mi.
                        if (itemVal.Length < mi + 4) return false;

                        PLU.P[pi].Point[j].Distance = GetValueInMetric(itemVal[mi++], NUMTYPE.LONGDIST); // F2F1(1-2)
                        PLU.P[pi].Point[j].Pos_1 = GetValueInMetric(itemVal[mi++], NUMTYPE.SHORTDIST);
                        PLU.P[pi].Point[j].Pos_2 = GetValueInMetric(itemVal[mi++], NUMTYPE.SHORTDIST);
                        PLU.P[pi].Point[j].Pos_3 = GetValueInMetric(itemVal[mi++], NUMTYPE.SHORTDIST);
                    }

                    // Turns the distances of each row into running totals in point-number order:
                    // point 1 keeps its own value, and point k gets the sum for points 1..k.
                    // Example: 100, 200, 150 become 100, 300, 450.
                    double LastPos = 0;

                    j = 0;

                    while (j < PLU.P[pi].nrOfPoint)
                    {
                        if (PLU.P[pi].Point[j].number == 1) LastPos = PLU.P[pi].Point[j].Distance;
                        j++;
                    }
                    //convert to Full Distance
                    i = 2;
                    while (i < PLU.P[pi].nrOfPoint + 1)
                    {
                        j = 0;
                        while (j < PLU.P[pi].nrOfPoint)
                        {
                            if (PLU.P[pi].Point[j].number == i) { LastPos += PLU.P[pi].Point[j].Distance; PLU.P[pi].Point[j].Distance = LastPos; }
                            j++;
                        }
                        i++;
                    }
                }

                // After a block, x already points past its last row, so this increment also skips
                // the line that follows the block.
                lineFound = false;
                x++;
            }



            Program = "plu";

            return true;
        }
        #endregion

        #region Spindle      
        /// <summary>
        /// Both angles default to 0. The last "H" or "V" row with at least two words wins, and the
        /// scan runs to the end without stopping at "____".
        /// </summary>
        bool ReadD500_SPI(string[] Temp)
        {
            SPI.H_ang = 0; //fration in% (greater the 1/2pct cause problem generally 000.0(...)
            SPI.V_ang = 0; //fration in% (greater the 1/2pct cause problem generally 000.0(...)

            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 1)
                {
                    string Key1 = itemVal[0].ToUpper().Trim();

                    switch (Key1)
                    {
                        case "H":
                            SPI.H_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                            break;
                        case "V":
                            SPI.V_ang = GetValueInMetric(itemVal[1], NUMTYPE.ANGLEFRACTION);
                            break;
                    }
                }
            }

            Program = "spi";

            return true;
        }
        #endregion

        #region Squrness     
        /// <summary>
        /// Every line of exactly three words overwrites all three values, so the last such line
        /// wins. With no such line, all three stay 0.
        /// </summary>
        bool ReadD500_SQU(string[] Temp)
        {
            SQU.Distance_H = 0;
            SQU.Distance_V = 0;
            SQU.Angle = 0;

            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length == 3)
                {
                    SQU.Distance_H = GetValueInMetric(itemVal[0], NUMTYPE.LONGDIST);
                    SQU.Distance_V = GetValueInMetric(itemVal[1], NUMTYPE.LONGDIST);
                    SQU.Angle = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEFRACTION); //fration in% (no greater the 1/2pct cause problem generally 000.0(...)
                }
            }

            Program = "squ";

            return true;
        }
        #endregion

        #region Straigtness      
        /// <summary>
        /// Counts the rows up to "____". A row with more than three words may carry a "ref" second
        /// word, which shifts the data one word right. The distance accumulates across rows unless
        /// Nflag or PFlag is set, in which case each row's value is taken as is. Example: with
        /// neither flag set, 100, 100, 50 become 100, 200, 250.
        /// </summary>
        bool ReadD500_STR(string[] Temp)
        {
            int i, nrPoint;
            double dist = 0;

            nrPoint = 0;

            for (i = HeaderEnd; i < Temp.Count(); i++)
                if (Temp[i].IndexOf("____") > -1)
                {
                    break;
                }
                else nrPoint++;

            CEN_STR.NrOfPoint = nrPoint;
            CEN_STR.Point = new CEN_STR_t.Point_t[CEN_STR.NrOfPoint];

            for (int p = 0; p < nrPoint; p++)
            {
                string[] itemVal = Temp[HeaderEnd + p].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                i = 1;

                CEN_STR.Point[p].isRef = false;
                if (itemVal.Length > 3)
                {
                    if (itemVal[1].Trim().ToLower().StartsWith("ref"))
                    {
                        CEN_STR.Point[p].isRef = true;
                        i = 2;
                    }
                }

                // The row must hold a distance and a vertical value after the number and optional
                // marker. Shorter rows leave that point's dist, v and h unset and do not add to
                // the running distance.
                if (itemVal.Length > (i + 1))
                {
                    double val = GetValueInMetric(itemVal[i++], NUMTYPE.LONGDIST);
                    if (Nflag || PFlag)
                    {
                        dist = val;
                    }
                    else
                    {
                        dist += val;
                    }
                    CEN_STR.Point[p].dist = dist;
                    CEN_STR.Point[p].v = GetValueInMetric(itemVal[i++], NUMTYPE.SHORTDIST);
                    CEN_STR.Point[p].h = double.NegativeInfinity; // we dont use  CEN_STR.Point[p].h = 0 cause can hide only strigness in vertical
                    if (itemVal.Length > i) CEN_STR.Point[p].h = GetValueInMetric(itemVal[i++], NUMTYPE.SHORTDIST);
                }
            }

            Program = "str";

            return true;
        }
        #endregion

        #region Vertical     
        /// <summary>
        /// B holds eight shim values indexed 0..7, created anew on each call. Rows "1" to "8" map
        /// to index number - 1 and are used only when they have exactly two words. The "3-9" and
        /// "6-12" rows give an offset and an angle.
        /// </summary>
        bool ReadD500_VER(string[] Temp)
        {
            VER.B = new double[8];

            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                string[] itemVal = Temp[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 0)
                {
                    int l;
                    string Key1 = itemVal[0].ToUpper().Trim();

                    switch (Key1)
                    {
                        case "3-9":
                            if (itemVal.Length > 1) VER._3_9_offset = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST); // "3-9" "offset"
                            if (itemVal.Length > 2) VER._3_9_ang = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEFRACTION); //fration for angle in% 
                            break;
                        case "6-12":// "6-12" "offset"
                            if (itemVal.Length > 1) VER._6_12_offset = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                            if (itemVal.Length > 2) VER._6_12_ang = GetValueInMetric(itemVal[2], NUMTYPE.ANGLEFRACTION); //fration for angle in% 
                            break;
                        case "1": case "2": case "3": case "4": //shims
                        case "5": case "6": case "7": case "8":
                            l = System.Convert.ToInt32(itemVal[0].ToLower().Trim()) - 1;
                            if (itemVal.Length == 2) VER.B[l] = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                            break;
                    }
                }
            }

            Program = "ver";

            return true;
        }
        #endregion

        #region Vibrations
        /// <summary>
        /// Lines are split at ':' and matched by the uppercased key. HP and LP start at -1, and the
        /// bearing condition starts at 0. A value stays at its start value when no matching line
        /// appears; no line sets the LP value here.
        /// </summary>
        bool ReadD500_VIB(string[] Temp)
        {
            VIB.vibrationLevelHP = -1;
            VIB.vibrationLevelLP = -1;
            VIB.bearingCondition = 0;

            for (int i = HeaderEnd; i < Temp.Count(); i++)
            {
                string[] itemVal = Temp[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (itemVal.Length > 1)
                {
                    string Key1 = itemVal[0].ToUpper().Trim();

                    switch (Key1)
                    {
                        case "VIBRATION LEVEL HP":
                            VIB.vibrationLevelHP = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                            break;
                        case "BEARING CONDITION":
                            VIB.bearingCondition = GetValueInMetric(itemVal[1], NUMTYPE.SHORTDIST);
                            break;
                    }
                }
            }

            Program = "vib";

            return true;
        }
        #endregion

        #region ReadD500
        /// <summary>
        /// Reads the header, then dispatches on the lowercased, trimmed Program. Several spellings
        /// share one reader, and any name not listed makes the parse fail.
        /// </summary>
        bool ReadD500(string[] Temp)
        {
            bool flag = true;

            // The header result is not checked; the dispatch below runs on whatever Program holds.
            ReadStream(Temp);

            switch (Program.ToLower().Trim())
            {
                case "bta":
                case "bta digital":
                    flag = ReadD500_BTA(Temp);
                    break;
                case "cardan":
                    flag = ReadD500_CAR(Temp);
                    break;
                case "center of circles":
                case "half-c. easy":
                case "straightness":
                    flag = ReadD500_STR(Temp);
                    break;
                case "easyturn":
                    flag = ReadD500_EAS(Temp);
                    break;
                case "flatness":
                    flag = ReadD500_FLA(Temp);
                    break;
                case "flange":
                    flag = ReadD500_FLX(Temp);
                    break;
                case "hor":
                case "horizontal":
                    flag = ReadD500_HOR(Temp);
                    break;
                case "machine train":
                    flag = ReadD500_MAC(Temp);
                    break;
                case "parallellism":
                case "parallelism":
                    flag = ReadD500_PAR(Temp);
                    break;
                case "plumbline":
                    flag = ReadD500_PLU(Temp);
                    break;
                case "roll. parallell.":
                    // This name is first replaced with "parallellism" and then parsed like
                    // parallelism, so Program ends as "par".
                    SetProgram("parallellism");
                    flag = ReadD500_PAR(Temp);
                    break;
                case "spindle":
                    flag = ReadD500_SPI(Temp);
                    break;
                case "squareness":
                    flag = ReadD500_SQU(Temp);
                    break;
                case "ver":
                case "vertical":
                    flag = ReadD500_VER(Temp);
                    break;
                case "vib":
                case "vibrometer":
                    flag = ReadD500_VIB(Temp);
                    break;
                default:
                    flag = false;
                    break;
            }
            return flag;
        }

        #endregion

        #region Sprint M10-M20

        bool ReadM10M20(string[] Temp)
        {
            ReadStream(Temp);
            return false;
        }
        #endregion
    }
    #endregion
}
