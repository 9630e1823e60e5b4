/*
 * Holds the header of one imported measurement file and the per-program result structs that the
 * XML module writers work with. The Set* methods each parse one raw text line into fields,
 * splitting on spaces, commas and slashes. GetRawValue turns every numeric token into a double,
 * and GetValueInMetric scales it using the unit that SetUnit chose, so SetUnit must run before
 * SetDiameter. Read then builds the output document: a declaration, a comment, a root element, a
 * header element from WriteHeader and one module element chosen by Program. After a successful
 * build, PostProcess extends fileName from Program, date, progNumber, Operator and EANName.
 */
using System;
using System.Xml;
using System.Windows;
using System.Globalization;
using EasyLink.Message;
using Measurements.Utilities.Xml;
using EasyLink.Information;

namespace EasyLink.Program.Import
{
    public class Head
    {
        /// <summary>
        /// Selects the scaling in GetValueInMetric. RAW and ANGLEDEGRE pass through unchanged in
        /// both unit bases, and only the imperial base rescales LONGDIST and SHORTDIST.
        /// </summary>
        public enum NUMTYPE
        {
            RAW, SHORTDIST, LONGDIST, ANGLEDEGRE, ANGLEFRACTION
        }

        /// <summary>
        /// Only SetUnit chooses between these, through the private numBase field, which starts as
        /// METRIC.
        /// </summary>
        public enum NUMBASE
        {
            METRIC, IMPERIAL
        }

        public struct BTA_t
        {
            public double VAng;
            public double HAng;
            public double V_F1;
            public double V_F2;
            public double Offset;
        }

        public struct CAR_t
        {
            public double H_ang;
            public double H_F1;
            public double H_F2;
            public double V_ang;
            public double V_F1;
            public double V_F2;
        }

        /// <summary>
        /// NrOfPoint is a separate field from the Point array, and nothing in this class allocates
        /// Point or checks the count against its length.
        /// </summary>
        public struct CEN_STR_t
        {
            public int NrOfPoint;
            public Point_t[] Point;
            public struct Point_t
            {
                public bool isRef;
                public double dist;
                public double h;
                public double v;
            }
        }

        /// <summary>
        /// The point grid is two-dimensional, and this class neither allocates it nor checks maxX
        /// and maxY against its bounds.
        /// </summary>
        public struct FLA_t
        {
            public int maxX;
            public int maxY;
            public double Dist_X;
            public double Dist_Y;
            public FLA_Point_t[,] point;

            public struct FLA_Point_t
            {
                public bool valid;
                public bool reference;
                public double value;
            }

        }

        public struct FLX_t
        {
            public bool cw;
            public int NrofCircle;
            public Circle_t[] Circle;

            public struct Circle_t
            {
                public int NrOfPoint;
                public Point_t[] Point;
                public struct Point_t
                {
                    public bool isRef;
                    public double value;
                }
            }
        }

        public struct HOR_t
        {
            public double H_off;
            public double H_ang;
            public double H_F1;
            public double H_F2;
            public double V_off;
            public double V_ang;
            public double V_F1;
            public double V_F2;
            public double TH_a;
            public double TH_o;
            public double TV_a;
            public double TV_o;
        }

        /// <summary>
        /// S is a single struct nested here, while the M array uses M_t, which is declared beside
        /// MAC_t at Head level and is named Head.M_t from outside.
        /// </summary>
        public struct MAC_t
        {
            public S_t S;
            public M_t[] M;
            public struct S_t
            {
                public string id;
                public double F1_F2;
                public double H_F1;
                public double H_F2;
                public double V_F1;
                public double V_F2;
            }
        }

        public struct M_t
        {
            public string id;
            public double _1_S;
            public double _1_C;
            public double _1_M;
            public double _1_3;
            public double _1_4;
            public double H_ang;
            public double H_offset;
            public double H_F3;
            public double H_F4;
            public double V_ang;
            public double V_offset;
            public double V_F3;
            public double V_F4;
            public double TH_a;
            public double TH_o;
            public double TV_a;
            public double TV_o;
        }

        public struct VER_t
        {
            public double _3_9_ang;
            public double _3_9_offset;
            public double _6_12_ang;
            public double _6_12_offset;
            /// <summary>
            /// B is an array inside a struct, so it stays null until a caller assigns it.
            /// </summary>
            public double[] B;
        }

        public struct VIB_t
        {
            public double vibrationLevelHP;
            public double vibrationLevelLP;
            public double bearingCondition;
        }

        public struct PAR_t
        {
            public int nrOfPoint;
            public PARPoint_t[] Point;
            public struct PARPoint_t
            {
                public string id;
                public bool isRef;
                public double width;
                public double angle;

            }
        }

        public struct PLU_t
        {
            public PLUPoint_t[] P;
            public struct PLUPoint_t
            {
                public string id;
                public int nrOfPoint;
                public Point_t[] Point;
                public struct Point_t
                {
                    public int number;
                    public bool isRef;
                    public double Distance;
                    public double Pos_1;
                    public double Pos_2;
                    public double Pos_3;
                }
            }
        }

        public struct SPI_t
        {
            public double H_ang;
            public double V_ang;
        }

        public struct SQU_t
        {
            public double Distance_H;
            public double Distance_V;
            public double Angle;
        }

        /// <summary>
        /// The field initializer and the constructor both set this to false.
        /// </summary>
        public bool IsCombo = false;

        public string tPath;
        public string fileName;
        public string originalFileName;
        public string OriginalProgram;
        public string Program;
        public string EANName;
        public bool PFlag;
        public bool Nflag;
        /// <summary>
        /// Stays null until SetSerial finds at least two tokens, and GetDetectorSerialNumber
        /// returns an empty string while it is null.
        /// </summary>
        public String[] DetectorSerial = null;
        /// <summary>
        /// -1 means no number could be parsed from the first token of the serial line.
        /// </summary>
        public int BoxSerial;
        /// <summary>
        /// Filled by SetTemperature, one entry per token, already converted to Celsius.
        /// </summary>
        public double[] DetectorTemp = null;
        /// <summary>
        /// Defaults to the construction time, and SetDate uses its fields as fallbacks for any part
        /// it cannot parse.
        /// </summary>
        public DateTime date;
        public double SM;
        public double SC;
        public double SF1;
        public double SF2;
        public double F1F2;
        public int BoltS;
        /// <summary>
        /// Holds values already converted by GetValueInMetric as LONGDIST, so the unit in force
        /// when SetDiameter ran is baked in.
        /// </summary>
        public double[] Diameter;
        public double Distance;
        public double DX;
        public double DY;
        public double MFace;
        public double SFace;
        public string Operator;
        public string BarCode;
        public string Company;
        /// <summary>
        /// Set by Read for each program, then written into the header and appended to fileName by
        /// PostProcess.
        /// </summary>
        public int progNumber;
        public int HeaderEnd;
        public bool MovableToLeft;

        /// <summary>
        /// These are value-type structs, so each Head owns its own copies, and the module writers
        /// that Read calls receive this Head as their first argument.
        /// </summary>
        public BTA_t BTA;
        public CAR_t CAR;
        public CEN_STR_t CEN_STR;
        public FLA_t FLA;
        public FLX_t FLX; 
        public HOR_t HOR;
        public MAC_t MAC;
        public PAR_t PAR;
        public PLU_t PLU;
        public SPI_t SPI;
        public SQU_t SQU;
        public VER_t VER;
        public VIB_t VIB;

        /// <summary>
        /// Private and changed only by SetUnit. A later SetUnit call does not rescale values that
        /// were already converted.
        /// </summary>
        NUMBASE numBase = NUMBASE.METRIC;

        /// <summary>
        /// Operator and Company come from Information.Info.get, with strings.Unknown passed as the
        /// second argument. Every string field except DetectorSerial starts as an empty or fetched
        /// string, so PostProcess and WriteHeader can read their lengths.
        /// </summary>
        public Head()
        {
            IsCombo = false;
            tPath = "";
            fileName = "";
            originalFileName = "";
            EANName = "";
            OriginalProgram = "";
            Program = "";
            PFlag = false;
            Nflag = false;
            date = DateTime.Now;
            HeaderEnd = -1;
            SM = 0;
            SC = 0;
            SF1 = 0;
            SF2 = 0;
            F1F2 = 0;
            BoltS = 0;
            Diameter = null;
            DX = 0;
            DY = 0;
            Distance = 0;
            MFace = 0;
            SFace = 0;
            progNumber = 0;
            Operator = Information.Info.get("username", strings.Unknown);
            BarCode = "";
            Company = Information.Info.get("companyname", strings.Unknown);
            BoxSerial = -1;
            DetectorSerial = null;
            DetectorTemp = null;
            MovableToLeft = false;
        }

        /// <summary>
        /// A line that starts with "....." leaves both serial fields untouched. Slashes, spaces and
        /// commas all act as separators: "123 / A1, A2" becomes "123,,,A1,,A2", which splits into
        /// "123", "A1" and "A2", giving BoxSerial 123 and detector serials A1 and A2.
        /// </summary>
        public void SetSerial(String S2)
        {
            if (S2.StartsWith("....."))
                return;

            S2 = S2.Trim();
            S2 = S2.Replace("/", ",");

            string[] SS = S2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            String S3 = String.Join(",", SS);

            SS = S3.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Both fields are reset before parsing, so each call replaces the earlier result. If
            // the first token is not an integer, the swallowed parse error leaves BoxSerial at -1,
            // but that token is still skipped when the detector serials are collected.
            DetectorSerial = null;
            BoxSerial = -1;
            if (SS.Length > 0)
            {
                try
                {
                    BoxSerial = int.Parse(SS[0].Trim());
                }
                catch { }
            }

            // With only one token no detector array is created, so DetectorSerial stays null.
            if (SS.Length > 1)
            {

                DetectorSerial = new string[SS.Length - 1];
                for (int i = 0; i < DetectorSerial.Length; i++)
                {
                    DetectorSerial[i] = SS[i + 1].Trim();
                }
            }
        }

        /// <summary>
        /// Uses the same separators as SetSerial. For example, "21.5/70F" sets Fahrenheit, becomes
        /// "21.5,70" and stores (21.5 - 32) * 5 / 9 ≈ -5.83 and (70 - 32) * 5 / 9 ≈ 21.11.
        /// </summary>
        public void SetTemperature(String S2)
        {
            bool Fahrenheit = false;

            if (S2.StartsWith("....."))
                return;

            S2 = S2.Trim();
            S2 = S2.Replace("/", ",");
            // The Fahrenheit check looks only at the last character of the whole line, so one
            // trailing F converts every temperature on the line. After that, every 'F' and 'C', in
            // either case, is removed so that only numbers are left.
            if (S2.Trim().ToUpper().EndsWith("F"))
                Fahrenheit = true;

            S2 = S2.Replace("F", "").Replace("f", "");
            S2 = S2.Replace("C", "").Replace("c", "");
    
            string[] SS = S2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            String S3 = String.Join(",", SS);

            SS = S3.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The array is replaced only when there is at least one token. Otherwise the previous
            // temperatures stay, unlike SetSerial and SetDiameter, which reset first.
            if (SS.Length > 0)
                DetectorTemp = new double[SS.Length];

            for (int i = 0; i < SS.Length; i++)
            {
                S2 = SS[i].Trim();
                // 20.0 is used only for a token that is empty after trimming. GetRawValue returns
                // 0.0 instead of throwing on text it cannot parse, so such a token stores 0, or
                // about -17.78 on a Fahrenheit line.
                double T3 = 20.0;
                if (S2.Length > 0)
                {
                    try
                    {
                        T3 = GetRawValue(S2);
                        if (Fahrenheit)
                            T3 = (T3 - 32) * 5 / 9;
                    }
                    catch
                    {
                    }
                }
                DetectorTemp[i] = T3;
            }
        }

        /// <summary>
        /// Expects a year-first, dot-separated date and an optional colon-separated time, separated
        /// by spaces. Year, month, day, hour and minute default to the current value of date, while
        /// seconds default to 0.
        /// </summary>
        public void SetDate(String S2)
        {
            String DateString = "";
            String TimeString = "";
            char[] CS = { ' ' };
            string[] SS;

            int yyyy = date.Year;
            int MM = date.Month;
            int dd = date.Day;
            int hh = date.Hour;
            int mm = date.Minute;
            int ss = 0;

            if (S2.StartsWith("....."))
                return;

            // Only the first two space-separated tokens are used, and anything after them is
            // ignored.
            SS = S2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (SS.Length > 0)
                DateString = SS[0].Trim();

            if (SS.Length > 1)
                TimeString = SS[1].Trim();

            if (DateString.Length > 0)
            {
                try
                {
                    SS = DateString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    if (SS.Length > 0)
                    {
                        yyyy = int.Parse(SS[0]);
                        // Two-digit years are widened: 81 to 99 become 1900 + year, and 0 to 80
                        // become 2000 + year, so 80 gives 2080.
                        if (yyyy < 100)
                        {
                            if (yyyy > 80)
                                yyyy = yyyy + 1900;
                            else
                                yyyy = yyyy + 2000;
                        }
                    }
                    // A parse failure leaves every field parsed before it in place, because the
                    // catch only stops the rest of this block.
                    if (SS.Length > 1)
                        MM = int.Parse(SS[1]);
                    if (SS.Length > 2)
                        dd = int.Parse(SS[2]);
                }
                catch
                {
                }
            }

            if (TimeString.Length > 0)
            {
                try
                {
                    SS = TimeString.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (SS.Length > 0)
                        hh = int.Parse(SS[0]);
                    if (SS.Length > 1)
                        mm = int.Parse(SS[1]);
                    if (SS.Length > 2)
                        ss = int.Parse(SS[2]);
                }
                catch
                {
                }
            }

            // Out-of-range parts, such as month 13 or day 31 in a 30-day month, make the DateTime
            // constructor throw, and that exception leaves this method because nothing here
            // catches it.
            date = new DateTime(yyyy, MM, dd, hh, mm, ss);

        }

        /// <summary>
        /// The match is a case-insensitive prefix test, so "inches", "Mils" and "thou" all select
        /// IMPERIAL. Anything else, including an empty line, selects METRIC.
        /// </summary>
        public void SetUnit(String S2)
        {
            String Unit = S2.ToLower().Trim();
            if (Unit.StartsWith("inch"))
            {
                numBase = Head.NUMBASE.IMPERIAL;
            }
            else
            if (Unit.StartsWith("mils"))
            {
                numBase = Head.NUMBASE.IMPERIAL;
            }
            else
            if (Unit.StartsWith("thou"))
            {
                numBase = Head.NUMBASE.IMPERIAL;
            }
            else
            {
                numBase = Head.NUMBASE.METRIC;
            }
        }

        /// <summary>
        /// OriginalProgram keeps the untrimmed input. The suffixes are stripped in a fixed order,
        /// so "horN+" first loses "+" (PFlag) and then "N" (Nflag), leaving "hor".
        /// </summary>
        public void SetProgram(String S2)
        {
            OriginalProgram = S2;
            S2 = S2.Trim();
            if (S2.ToLower().EndsWith("plus"))
            {
                PFlag = true;
                S2 = S2.Substring(0,S2.Length - 4);
            }
            // Lowercasing has no effect on "+", so this is a plain test for a trailing plus sign.
            if (S2.ToLower().EndsWith("+"))
            {
                PFlag = true;
                S2 = S2.Substring(0, S2.Length - 1);
            }
            // The N test is case-sensitive and looks at the string left after the plus suffixes.
            // Names ending in "train", in any case, keep their final N.
            if (S2.EndsWith("N") && !S2.ToLower().EndsWith("train"))
            {
                Nflag = true;
                S2 = S2.Substring(0, S2.Length - 1);
            }
            // Surrounding "//" markers are removed, and "//" on its own becomes an empty Program.
            if (S2.StartsWith("//"))
            {
                S2 = S2.Substring(2, S2.Length - 2).Trim();
            }
            if(S2.EndsWith("//"))
            {
                S2 = S2.Substring(0, S2.Length - 2).Trim();
            }
            Program = S2.Trim();
        }
        
        /// <summary>
        /// Uses the same separators as SetSerial, and each token is converted as LONGDIST. With an
        /// imperial unit, "10/12" becomes 254 and 304.8, while with metric they stay 10 and 12.
        /// </summary>
        public void SetDiameter(String S2)
        {
            if (S2.StartsWith("....."))
                return;

            S2 = S2.Trim();
            S2 = S2.Replace("/", ",");

            string[] SS = S2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            String S3 = String.Join(",", SS);

            SS = S3.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Reset first, so a line with no tokens leaves Diameter null and GetNrOfDiameter
            // returns 0.
            Diameter = null;
            if (SS.Length > 0)
            {
                Diameter = new double[SS.Length];
                for (int i = 0; i < Diameter.Length; i++)
                {
                    Diameter[i] = GetValueInMetric(SS[i].Trim(), NUMTYPE.LONGDIST);
                }
            }
        }


        /// <summary>
        /// Never throws on bad text. The result is the number before the first space, '?' or 'ø',
        /// and anything unparseable yields 0.0.
        /// </summary>
        public double GetRawValue(String inS)
        {
            double retD = 0;
            String valueString = "";

            // remove everything after a space
            valueString = inS.Trim().ToLower();
            string[] SS = valueString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (SS.Length > 0)
                valueString = SS[0].Trim();

            // remove everythin after ?
            SS = valueString.Split(new char[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
            if (SS.Length > 0)
                valueString = SS[0].Trim();

            // remove everything after ø
            SS = valueString.Split(new char[] { 'ø' }, StringSplitOptions.RemoveEmptyEntries);
            if (SS.Length > 0)
                valueString = SS[0].Trim();

            try
            {
                // A comma is accepted as the decimal mark and the invariant culture parses the
                // result, so "12,5" and "12.5" both give 12.5 whatever the machine's locale.
                valueString = valueString.Replace(",", ".");
                retD = double.Parse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch
            {
                retD = 0.0;
            }
            return retD;
        }

        /// <summary>
        /// The raw number is scaled by the pair of numBase and type. For example, "5" in imperial
        /// gives 5 * 0.001 * 25.4 = 0.127 for SHORTDIST, 127 for LONGDIST and 0.005 for
        /// ANGLEFRACTION. In metric, ANGLEFRACTION gives 0.05 and every other type stays 5.
        /// </summary>
        public double GetValueInMetric(String inS, NUMTYPE newNumType)
        {
            double retD = 0;

            // Both inner switches cover all five NUMTYPE values, so this first result is replaced
            // whenever numBase and the type are known enum values.
            retD = GetRawValue(inS);

            switch (numBase)
            {
                case NUMBASE.IMPERIAL:
                    switch (newNumType)
                    {
                        case NUMTYPE.RAW:
                            retD = GetRawValue(inS);
                            break;
                        case NUMTYPE.ANGLEDEGRE:
                            retD = GetRawValue(inS);
                            break;
                        case NUMTYPE.ANGLEFRACTION:
                            retD = GetRawValue(inS) * 0.001;
                            break;
                        case NUMTYPE.LONGDIST:
                            retD = GetRawValue(inS) * 25.4;
                            break;
                        case NUMTYPE.SHORTDIST:
                            retD = GetRawValue(inS) * 0.001 * 25.4;
                            break;
                    }
                    break;
                case NUMBASE.METRIC:
                    switch (newNumType)
                    {
                        case NUMTYPE.RAW:
                            retD = GetRawValue(inS);
                            break;
                        case NUMTYPE.ANGLEDEGRE:
                            retD = GetRawValue(inS);
                            break;
                        case NUMTYPE.ANGLEFRACTION:
                            retD = GetRawValue(inS) * 0.01;
                            break;
                        case NUMTYPE.LONGDIST:
                            retD = GetRawValue(inS);
                            break;
                        case NUMTYPE.SHORTDIST:
                            retD = GetRawValue(inS);
                            break;
                    }
                    break;
            }
            return retD;
        }

        /// <summary>
        /// Returns 0 until SetTemperature has stored at least one token.
        /// </summary>
        public int NrOfTemperature()
        {
            if (DetectorTemp == null)
                return 0;
            else
                return DetectorTemp.Length;
        }

        /// <summary>
        /// A single stored temperature applies to every index. With several, an index past the end
        /// falls back to 20.0, so {21, 23} returns 23 for index 1 and 20.0 for index 5.
        /// </summary>
        public double GetDetectorTemperature(int index)
        {
            double Temp = 20.0;

            if (DetectorTemp != null)
            {
                // SetTemperature never stores an empty array, so index 0 exists whenever the array
                // is non-null and filled by that method.
                if (DetectorTemp.Length < 2)
                {
                    Temp = DetectorTemp[0];
                }
                else
                {
                    if (index < DetectorTemp.Length)
                    {
                        Temp = DetectorTemp[index];
                    }
                }
            }
            return Temp;
        }

        /// <summary>
        /// Follows the same sharing rule as GetDetectorTemperature: a single serial answers every
        /// index, and a missing one gives an empty string.
        /// </summary>
        public string GetDetectorSerialNumber(int index)
        {
            String Serial = "";

            if (DetectorSerial != null)
            {
                if (DetectorSerial.Length < 2)
                {
                    Serial = DetectorSerial[0];
                }
                else
                {
                    if (index < DetectorSerial.Length)
                    {
                        Serial = DetectorSerial[index];
                    }
                }
            }
            Serial = Serial.Trim();
            return Serial;
        }

        /// <summary>
        /// Unlike temperatures and serials, a single diameter is not shared. Any index past the end
        /// returns 0.
        /// </summary>
        public double GetDiameter(int index)
        {
            double DIA = 0;

            if (Diameter != null)
            {
                if (index < Diameter.Length)
                {
                    DIA = Diameter[index];
                }
            }

            return DIA;
        }

        public int GetNrOfDiameter()
        {
            if (Diameter != null)
            {
                return Diameter.Length;
            }
            else
                return 0;
        }

        /// <summary>
        /// Appends to whatever fileName already holds, so each call extends it again. With an empty
        /// fileName, Program "HOR", progNumber 5, Operator "op" and no EANName, the name becomes
        /// "hor_", then the date as yyyy-MM-dd HH-mm-ss, then ".5.op". That goes through
        /// Directories.GetCleanFilename with '_' and finally gets ".XML".
        /// </summary>
        public bool PostProcess()
        {
            bool RetB = false;
            try
            {
                // The test holds for every non-null string, so the lowercase Program and an
                // underscore are always appended.
                if (Program.Length > -1)
                {
                    if (fileName.Length > 0)
                        fileName = fileName + "_";
                    fileName = fileName + Program.ToLower() + "_";
                }

                fileName = fileName + date.ToString("yyyy-MM-dd HH-mm-ss");
                fileName = fileName + "." + progNumber.ToString();

                if (Operator.Length > 0)
                    fileName = fileName + "." + Operator;

                if (EANName.Length > 0)
                    fileName = fileName + "." + EANName;

                // Any exception in building the name, such as a null Operator, is swallowed and
                // makes the method return false.
                fileName = Directories.GetCleanFilename(fileName, '_');
                fileName = fileName + ".XML";

                RetB = true;
            }
            catch
            {
            }
            return RetB;
        }

        /// <summary>
        /// Builds output into xdoc rather than reading from it. The document must have no root
        /// element yet, because a second AppendChild of an element makes XmlDocument throw, and
        /// that exception is only logged here.
        /// </summary>
        public bool Read(XmlDocument xdoc)
        {
            bool retB = false;

            XmlElement Root = null;
            XmlElement ModuleRoot = null;
            XmlElement Element = null;
            XmlComment comment = null;
            try
            {
                //it's a new declaration now 
                XmlDeclaration xmldecl;
                //we create the actual parameters for the declaration and insert it into the file
                xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                // On a fresh document DocumentElement is null, and InsertBefore with a null
                // reference node appends, which puts the declaration first.
                xdoc.InsertBefore(xmldecl, xdoc.DocumentElement);
                comment = xdoc.CreateComment(" Created by " + EasyLink.Information.Info.get("applicationname") + "   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + EasyLink.Information.Info.get("copyright") + " " + EasyLink.Information.Info.get("companyname"));
                xdoc.AppendChild(comment);

                // The machine-train format alone uses a namespaced root element, in the namespace
                // TrainMeasurementXml reads.
                if (Program.ToLower().Equals("mac")) //if machinetrain 
                {
                    Root = xdoc.CreateElement("mt", "measurements", TrainMeasurementXml.XmlSchemaURI);
                }
                else
                {
                    Root = xdoc.CreateElement("measurements");
                }
                xdoc.AppendChild(Root);

                // The switch uses the lowercase Program, so SetProgram's casing does not matter.
                // progNumber and, for some programs, EANName are set before WriteHeader because
                // the header writes progNumber and PostProcess uses both fields.
                switch (Program.ToLower())
                {
                    case "bta":
                        progNumber = 9;
                        // Only the bta, flx and str branches assign EANName, so every other
                        // program keeps whatever EANName already held.
                        EANName = strings.EANBTA;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.BTAXML.Write(this, xdoc, Element, Root);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "car":
                        progNumber = 8;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.CardanXML.Write(this, xdoc, Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "fla":
                        progNumber = 17;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.FlatnessXML.Write(this, xdoc, Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "flx":
                        progNumber = 6;
                        EANName = strings.EANNameFlange;
                        Element = WriteHeader(xdoc);
                        // Here, and in hor, par, ver and vib, the module writer receives the
                        // header element before it is attached to Root. The header is still
                        // appended whether or not the writer returns an element.
                        ModuleRoot = XML.FlangeXML.Read(this, xdoc, Element);
                        Root.AppendChild(Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }

                        break;
                    case "hor":
                        progNumber = 5;
                        Element = WriteHeader(xdoc);
                        ModuleRoot = XML.ShaftHorizontalXML.Write(this, xdoc, Element);
                        Root.AppendChild(Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "par":
                        progNumber = 16;
                        Element = WriteHeader(xdoc);
                        ModuleRoot = XML.ParallelityXML.Write(this, xdoc, Element);
                        Root.AppendChild(Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "mac":
                        progNumber = 3;
                        // The machine-train header leaves out the detector software version and
                        // the created_by_easylink entry.
                        Element = WriteHeader(xdoc, false, false);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.MachineTrainXML.Write(this, xdoc, Element, Root);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "plu":
                        progNumber = 13;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.PlumblineXML.Write(this, xdoc, Element, Root);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "spi":
                        progNumber = 12;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.SpindleXML.Write(this, xdoc, Element, Root);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "str":
                        progNumber = 18;
                        EANName = strings.EANOnePoint;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        // This branch passes the ONEPOINT straightness type along with the header
                        // and root.
                        ModuleRoot = XML.StraightnessXML.Write(this, xdoc, Element, Root, XML.StraightnessXML.TYPE.ONEPOINT);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "squ":
                        progNumber = 11;
                        Element = WriteHeader(xdoc);
                        Root.AppendChild(Element);
                        ModuleRoot = XML.SquarnessXML.Write(this, xdoc, Element, Root);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "ver":
                        progNumber = 2;
                        Element = WriteHeader(xdoc);
                        ModuleRoot = XML.ShaftVerticalXML.Write(this, xdoc, Element);
                        Root.AppendChild(Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    case "vib":
                        progNumber = 10;
                        Element = WriteHeader(xdoc);
                        ModuleRoot = XML.VibrometerXML.Write(this, xdoc, Element);
                        Root.AppendChild(Element);
                        if (ModuleRoot != null)
                        {
                            Root.AppendChild(ModuleRoot);
                            retB = true;
                        }
                        break;
                    // An unknown program still leaves the declaration, comment and empty root in
                    // xdoc, but returns false and skips PostProcess.
                    default:
                        retB = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and not rethrown, and retB stays false because every
                // branch sets it only as its last step.
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Head:Read exception thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }

            // The file name is extended only after a module element was produced, so a failed
            // build leaves fileName unchanged.
            if (retB)
                retB = PostProcess();

            return retB;
        }

        /// <summary>
        /// Returns a detached element that the caller must append. The unit_system is always
        /// "millimeter", matching the distances that GetValueInMetric has already converted to
        /// metric.
        /// </summary>
        public XmlElement WriteHeader(XmlDocument xdoc, bool IncludeDetector = true, bool IncludeCreatedByEasyLink = true)
        {
            XmlElement Element = null;

            // header
            Element = xdoc.CreateElement("header");
            if (IncludeCreatedByEasyLink)
            {
                // This stamp uses the current time rather than date. With no culture argument, the
                // ':' in the format takes the current culture's time separator.
                DCF.AddXMLChild(xdoc, Element, "created_by_easylink", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            DCF.AddXMLChild(xdoc, Element, "software_version", "0");
            if (IncludeDetector)
            {
                DCF.AddXMLChild(xdoc, Element, "detector_software_version", "0");
            }
            DCF.AddXMLChild(xdoc, Element, "operator", Operator);
            DCF.AddXMLChild(xdoc, Element, "company", Company);
            // The measurement time comes from the date field set by SetDate and is formatted by
            // XmlUtils.CreateDateTime in its HEADER style.
            DCF.AddXMLChild(xdoc, Element, "time", XmlUtils.CreateDateTime(date, XmlUtils.DATETYPE.HEADER));
            DCF.AddXMLChild(xdoc, Element, "program", progNumber.ToString() ?? "");
            // The name entry records originalFileName, not the fileName that PostProcess builds
            // later.
            DCF.AddXMLChild(xdoc, Element, "name", originalFileName);
            DCF.AddXMLChild(xdoc, Element, "unit_system", "millimeter");
            DCF.AddXMLChild(xdoc, Element, "barcode", BarCode.Trim());

            return Element;
        }
    }
}
