/*
 * Resolves named settings for the application and holds its fixed tables of measuring programs and
 * languages, along with window placement and restart helpers. Info.get looks a key up in a fixed
 * chain: command line, customization, registry, directories, and last the built-in values in
 * Default.get. The first source that gives a non-null string wins, and its caller's defaultValue
 * is used only when all of them give null. Info.set writes only to the registry. The registry is
 * read under one base subkey, current user first and then local machine. DisplayUnit fills its
 * properties from the "system" element of an XML description of a unit.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;


using Measurements.Utilities.Xml;
using Measurements.Common;

namespace EasyLink.Information
{
    ///////////////////////////////////////////////////////////////////////////////
    #region Default class

    class Default
    {
        /// <summary>
        /// One row of the program table. It links the application id enum to a short code, a
        /// numeric program id, a display name and an image file name. The short code is empty for
        /// many rows.
        /// </summary>
        public struct PrgStrTrans_t
        {
            public Measurements.Common.DCF_ApplicationID did;
            public string VBCSDName;
            public int id;
            public string name;
            public string fname;
            public PrgStrTrans_t(Measurements.Common.DCF_ApplicationID di, string newVBCSDName, int i, string n, string f)
            {
                did = di;
                VBCSDName = newVBCSDName;
                id = i;
                name = n;
                fname = f;
            }
        }
        /// <summary>
        /// Every lookup below scans this table from the top and stops at the first match, so row
        /// order matters wherever values repeat. Four rows carry id 200, so GetProgramName(200,
        /// ...) always yields "None" and "None.png", and the 710, 910 and 950 rows can only be
        /// reached through the enum overload. The ids are not in table order (23 and 37 sit among
        /// lower ids). A new program needs a row here and, if it uses templates, a case in
        /// GetTemplateDirectories.
        /// </summary>
        public static readonly PrgStrTrans_t[] PrgStrTrans = new PrgStrTrans_t[] {
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Unused,       "",     0,   "Unused",                            "Unused"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_TestBench,     "",     1,   "Test bench",                        "TestBench.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftVertical, "VER",  2,   "Shaft vertical",                    "ShaftVertical.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftMachineTrain,    "MAC",  3,   "Shaft machine train",               "ShaftMachineTrain.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftMachineTrainSmall,"MAC", 23,   "Shaft machine train",               "ShaftMachineTrain.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Values,         "VAL",  4,   "Values",                            "Values.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal,"HOR", 5,   "Shaft horizontal",                  "ShaftHorizontal.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_FlangeFlatness,"FLX",  6,   "Flange flatness",                   "FlangeFlatness.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_FlangeParallellity,"PAR",7,"Flange parallellity",                "FlangeParallellity.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftCardan,   "CAR",  8,   "ShaftCardan",                       "ShaftCardan.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_BTA,            "BTA",  9,   "BTA",                               "BTA.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Vibrometer,     "VIB", 10,   "Vibrometer",                        "Vibrometer.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Squareness,      "SQU", 11,   "Squarness",                         "Squareness.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_SpindleDirection,        "SPI", 12,   "SpindleDirection",                  "SpindleDirection.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Plumbline,      "PLU", 13,   "Plumb line",                        "PlumbLine.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_HalfCircle,     "",    14,   "Half circle",                       "HalfCircle.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_CenterOfCircle, "CEN", 15,   "Center of circle",                  "CenterOfCircle.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Parallelity,    "PAR", 16,   "Parallelity",                       "Parallelity.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Flatness,       "FLA", 17,   "Flatness",                          "Flatness.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Straightness,   "STR", 18,   "Straightness",                      "Straightness.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_StraightnessFourPoints,"",19,"Straightness four points",        "StraightnessFourPoints.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_StraightnessMultiPoints,"", 20,"Straightness multi points",      "StraightnessMultiPoints.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Roundness,      "",    37,   "Roundness",                         "StraightnessMultiPoints.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_OffsetAndAngle, "OAA",21,  "Offset and angle",                  "OffsetAndAngle.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3,"HA3", 22, "Shaft horizontal AX3",           "ShaftHorizontal.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Twist,          "",   32,     "Twist",                            "Twist.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Paralens,  "",   35,     "Parallelity B",                    "Paralign.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Paraprism,  "",   36,     "Parallelity A",                    "Paralign.png"),
                                                                                        
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_BatteryMonitor,"BAT",  99,  "Battery monitor",                        "BatteryMonitor.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_RateMod,       "",    100,  "Rate mod",                               "RateMod.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Paraline,       "",    101,  "Paralign",                               "Paralign.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_Midrange,      "",    102,  "Mid range",                              "MidRange.png"),

            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_None,           "",    200,  "None",                                   "None.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_710,        "",    200,  "710",                                    "None.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_910,        "",    200,  "910",                                    "None.png"),
            new PrgStrTrans_t(Measurements.Common.DCF_ApplicationID.AppId_950,        "",    200,  "950",                                    "None.png"),
        };

        /// <summary>
        /// One selectable UI language: an ISO culture name, its native name taken from the strings
        /// resource, and the file name of its icon.
        /// </summary>
        public struct SupportedLanguages_t
        {
            public string ISOName;
            public string LanguageText;
            public string IconName;
            public SupportedLanguages_t(string newISOName, string newLanguageText, string newIconName)
            {
                ISOName = newISOName;
                LanguageText = newLanguageText;
                IconName = newIconName;
            }
        }
        /// <summary>
        /// Built once when the type is first used, so the language texts come from the strings
        /// resource as it resolves at that moment. GetSupportedLanguages hands out this same array.
        /// </summary>
        public static readonly SupportedLanguages_t[] SupportedLanguages = new SupportedLanguages_t[] {
            new SupportedLanguages_t("de-DE", strings.NativeLanguageName_de_DE, "de-DE.png"),
            new SupportedLanguages_t("en-GB", strings.NativeLanguageName_en_GB, "en-GB.png"),
            new SupportedLanguages_t("es-ES", strings.NativeLanguageName_es_ES, "es-ES.png"),
            new SupportedLanguages_t("fi-FI", strings.NativeLanguageName_fi_FI, "fi-FI.png"),
            new SupportedLanguages_t("fr-FR", strings.NativeLanguageName_fr_FR, "fr-FR.png"),
            new SupportedLanguages_t("ko-KR", strings.NativeLanguageName_ko_KR, "ko-KR.png"),
            new SupportedLanguages_t("nl-NL", strings.NativeLanguageName_nl_NL, "nl-NL.png"),
            new SupportedLanguages_t("pt-PT", strings.NativeLanguageName_pt_PT, "pt-PT.png"),
            new SupportedLanguages_t("ru-RU", strings.NativeLanguageName_ru_RU, "ru-RU.png"),
            new SupportedLanguages_t("sv-SE", strings.NativeLanguageName_sv_SE, "sv-SE.png"),
            new SupportedLanguages_t("zh-CN", strings.NativeLanguageName_zh_CN, "zh-CN.png"),
        };

        /// <summary>
        /// Last fallback of Info.get. It returns null for a null, empty or unknown key, and that
        /// null lets Info.get return its defaultValue. Keys listed here with "" give a non-null
        /// result, so they end the chain. For example, Info.get("DbPath", "x") returns "" rather
        /// than "x" when no earlier source has DbPath.
        /// </summary>
        public static string get(string key)
        {
            string res = null;

            if (key == null)
                return res;

            if (key == "")
                return null;

            switch (key)
            {
                case "DbPath":
                    res = "";
                    break;
                // These switch keys all default to the text "No" when nothing earlier in the chain
                // sets them.
                case "nosplash":
                case "nonetworkaccess":
                case "nosearchbanner":
                case "nosearchupdates":
                case "nosearchinformation":
                    res = "No";
                    break;

                case "applicationname": res = "EasyLink™ 3"; break;

                case "companyname": res = "Example Instruments AB"; break;
                case "companyaddress1": res = "PO Box 100"; break;
                case "companyaddress2": res = "SE-000 00 Exampletown"; break;
                case "companyaddress3": res = ""; break;
                case "companycountry": res = "Sweden"; break;
                case "companyphonenumber": res = "+46 00 000 00 00"; break;
                case "companyfaxnumber": res = "+46 00 000 00 01"; break;
                case "companyemail": res = "support@instruments.example"; break;
                case "companyregisteremail": res = "register@instruments.example"; break;
                case "companyhomepage": res = "http://www.instruments.example"; break;

                case "applicationinformationurl": res = "http://www.instruments.example/easylink/easylink_3/information.xml"; break;

                case "usercompanyname":
                case "useraddress1":
                case "useraddress2":
                case "useraddress3":
                case "usercountry":
                case "userphonenumber":
                case "userfaxnumber":
                case "useremail": res = ""; break;

                case "copyright": res = "Copyright (c) 1997 - 2012"; break;
                case "distance": res = "Metric"; break;
                case "language": res = "en-GB"; break;
                case "temperature": res = "Celsius"; break;

                case "username":
                    try
                    {
                        res = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
                        if (res != null)
                        {
                            if (res.IndexOf("\\") > -1)
                            {
                                // RemoveEmptyEntries drops empty pieces, so "DOMAIN\" splits to
                                // just "DOMAIN" and that becomes the result instead of an empty
                                // string.
                                string[] arr = res.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                if (arr.Length < 1)
                                {
                                    res = "";
                                }
                                else
                                {
                                    res = arr[arr.Length - 1].Trim();
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    // If reading the identity threw, res stays null. A null or empty name is
                    // returned as null so that Info.get falls through to its defaultValue.
                    if (res == null)
                        return null;

                    if (res.Length <1)
                        return null;

                    break;
                // Returns non-null empty strings, so Info.get never reaches a caller's
                // defaultValue for these two keys.
                case "licensenumber": res = ""; break;
                case "displayserialnumber": res = ""; break;
            }

            return res;
        }




        /// <summary>
        /// Roles of plotted series. GetLegendColour maps each role to a brush.
        /// </summary>
        public enum LegendColour { Unknown, Black, Red, Vertical, Horizontal, Axial, Angle, Reference };


        /// <summary>
        /// Returns one fixed RGB colour, built fresh on each call.
        /// </summary>
        public static System.Windows.Media.Color standardColour()
        {
            return System.Windows.Media.Color.FromRgb(255, 204, 1);
        }





        /// <summary>
        /// Returns the executing assembly's version as a four-part Major.Minor.Build.Revision
        /// string. If reading it throws, the error is logged as critical to the GUI channel and
        /// "Unknown" is used.
        /// </summary>
        public static string GetApplicationVersion()
        {
            string myFileVersion;
            try
            {
                myFileVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception exc)
            {
                myFileVersion = "Unknown";
                EasyLink.Message.Stdout.PrintCritical("ERROR: Assemlby is missing the application name + " + exc.ToString(), EasyLink.Message.CHANNEL.STDOUTGUI);
            }

            // A null or empty version string is also reported as "Unknown", so callers always get
            // non-empty text.
            if (myFileVersion == null)
                myFileVersion = "Unknown";

            if (myFileVersion == "")
                myFileVersion = "Unknown";

            return myFileVersion;
        }



        /// <summary>
        /// Returns the shared static array itself, not a copy. Writing into an element of the
        /// result changes the table for every later caller.
        /// </summary>
        public static SupportedLanguages_t[] GetSupportedLanguages()
        {
            return SupportedLanguages;
        }

        /// <summary>
        /// Linear scan on the numeric program id. Every id present in the table is valid, including
        /// the shared id 200.
        /// </summary>
        public static bool IsValidAppId(int id)
        {
            foreach (PrgStrTrans_t row in PrgStrTrans)
            {
                if (row.id == id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up a program by its numeric id. When no row matches, both outputs stay "" and the
        /// method returns false. When several rows share the id, the first row in table order
        /// supplies the result.
        /// </summary>
        public static bool GetProgramName(int id, out string name, out string fileName)
        {
            name = "";
            fileName = "";

            foreach (PrgStrTrans_t row in PrgStrTrans)
            {
                if (row.id == id)
                {
                    name = row.name;
                    fileName = row.fname;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup as the int overload, but keyed on the enum. This is the only way to reach
        /// rows whose numeric id is shared, such as the 710 row.
        /// </summary>
        public static bool GetProgramName(Measurements.Common.DCF_ApplicationID id, out string name, out string fileName)
        {
            name = "";
            fileName = "";
            foreach (PrgStrTrans_t row in PrgStrTrans)
            {
                if (row.did == id)
                {
                    name = row.name;
                    fileName = row.fname;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Joins three settings with " | ". Any missing one becomes an empty segment, giving for
        /// example "A |  | C".
        /// </summary>
        public static string GetDefaultPrinterFooter()
        {
            return Info.get("companyname", "") + " | " + Info.get("applicationname", "") + " | " + Info.get("copyright", "");
        }

        /// <summary>
        /// Maps a program to the two Info keys that name its template directory and default
        /// template directory. Both values go through the full Info.get chain and can come back
        /// null, because Default.get has no case for these keys. Listed programs return true even
        /// then. Any other id returns false and leaves both outputs "". The two machine-train ids
        /// share the same pair of keys.
        /// </summary>
        public static bool GetTemplateDirectories(Measurements.Common.DCF_ApplicationID did, out string templateDir, out string defaultTemplateDir)
        {
            templateDir = "";
            defaultTemplateDir = "";

            switch (did)
            {
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftVertical:
                    templateDir = Info.get("verticalshafttemplatedir");
                    defaultTemplateDir = Info.get("verticalshafttemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3:
                    templateDir = Info.get("horizontalshaftax3templatedir");
                    defaultTemplateDir = Info.get("horizontalshaftax3templatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftMachineTrain:
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftMachineTrainSmall:
                    templateDir = Info.get("machinetraintemplatedir");
                    defaultTemplateDir = Info.get("machinetraintemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Values:
                    templateDir = Info.get("valuetemplatedir");
                    defaultTemplateDir = Info.get("valuetemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal:
                    templateDir = Info.get("horizontalshafttemplatedir");
                    defaultTemplateDir = Info.get("horizontalshafttemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_FlangeFlatness:
                    templateDir = Info.get("flangetemplatedir");
                    defaultTemplateDir = Info.get("flangetemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_FlangeParallellity:
                    templateDir = Info.get("flangeparalellitytemplatedir");
                    defaultTemplateDir = Info.get("flangeparalellitytemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftCardan:
                    templateDir = Info.get("cardanshafttemplatedir");
                    defaultTemplateDir = Info.get("cardanshafttemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_BTA:
                    templateDir = Info.get("btatemplatedir");
                    defaultTemplateDir = Info.get("btatemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Vibrometer:
                    templateDir = Info.get("vibrometertemplatedir");
                    defaultTemplateDir = Info.get("vibrometertemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Squareness:
                    templateDir = Info.get("squarnesstemplatedir");
                    defaultTemplateDir = Info.get("squarnesstemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_SpindleDirection:
                    templateDir = Info.get("spindletemplatedir");
                    defaultTemplateDir = Info.get("spindletemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Plumbline:
                    templateDir = Info.get("plumblinetemplatedir");
                    defaultTemplateDir = Info.get("plumblinetemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Parallelity:
                    templateDir = Info.get("paralellitytemplatedir");
                    defaultTemplateDir = Info.get("paralellitytemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Paraprism:
                    templateDir = Info.get("parallelityAtemplatedir");
                    defaultTemplateDir = Info.get("parallelityAtemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Paralens:
                    templateDir = Info.get("parallelityBtemplatedir");
                    defaultTemplateDir = Info.get("parallelityBtemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Flatness:
                    templateDir = Info.get("flatnesstemplatedir");
                    defaultTemplateDir = Info.get("flatnesstemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Straightness:
                    templateDir = Info.get("straightnesstemplatedir");
                    defaultTemplateDir = Info.get("straightnesstemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Roundness:
                    templateDir = Info.get("roundnesstemplatedir");
                    defaultTemplateDir = Info.get("roundnesstemplatedefaultdir");
                    break;
                case Measurements.Common.DCF_ApplicationID.AppId_Twist:
                    templateDir = Info.get("twisttemplatedir");
                    defaultTemplateDir = Info.get("twisttemplatedefaultdir");
                    break;
                default:
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Several roles share a brush: Axial and Angle are green, Vertical and Black are black,
        /// and Reference and Red are red. Unknown and any other value fall to purple.
        /// </summary>
        public static System.Windows.Media.Brush GetLegendColour(Default.LegendColour lc)
        {
            switch (lc)
            {
                case Default.LegendColour.Axial: return System.Windows.Media.Brushes.Green;
                case Default.LegendColour.Horizontal: return System.Windows.Media.Brushes.Blue;
                case Default.LegendColour.Vertical: return System.Windows.Media.Brushes.Black;
                case Default.LegendColour.Angle: return System.Windows.Media.Brushes.Green;
                case Default.LegendColour.Reference: return System.Windows.Media.Brushes.Red;
                case Default.LegendColour.Black: return System.Windows.Media.Brushes.Black;
                case Default.LegendColour.Red: return System.Windows.Media.Brushes.Red;
                default: return System.Windows.Media.Brushes.Purple;
            }
        }




        /// <summary>
        /// Places a window inside the primary screen's working area. It first moves the window, and
        /// shrinks it only if it still cannot fit. With a 1920-wide area, X=1800 and width 400
        /// become X=1520. With width 2000, X goes to -80, then to 10, and the width becomes 1910. A
        /// negative starting X or Y becomes 10.
        /// </summary>
        public static void SetPosition(Window myWindow, double X, double Y, double width, double height, bool maximized)
        {
            double W;
            double H;
            double X2;
            double Y2;
            System.Drawing.Size s = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;  // Get primary screen resolution
            // The monitor size read on the line above is overwritten with the working area's width
            // and height. Only these two sizes are used, not the working area's origin.
            s.Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            s.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            X2 = X;
            Y2 = Y;
            W = width;
            H = height;

            if (X2 < 0)
                X2 = 10;

            if (Y2 < 0)
                Y2 = 10;

            if (X2 + W > s.Width)
                X2 = s.Width - W;

            if (Y2 + H > s.Height)
                Y2 = s.Height - H;

            // A second pass is needed because the shift above can push the edge negative when the
            // window is larger than the area. In that case the window is pinned at 10 and sized to
            // the remaining space.
            if (X2 < 0)
            {
                X2 = 10;
                W = s.Width - X2;
            }

            if (Y2 < 0)
            {
                Y2 = 10;
                H = s.Height - Y2;
            }

            myWindow.Left = X2;
            myWindow.Top = Y2;
            myWindow.Width = W;
            myWindow.Height = H;

            // Maximizing comes after the bounds are set, so the clamped bounds are what the window
            // returns to when restored.
            if (maximized)
            {
                myWindow.WindowState = WindowState.Maximized;
            }
        }


        /// <summary>
        /// Centres a window on the first usable centre point it finds. It tries, in order: the
        /// parent window, the active main window, the saved main or measurement window geometry
        /// from Info (chosen by useMainCord), and last the screen centre. A centre coordinate below
        /// 10 on either axis counts as unusable at every step. The final position is passed through
        /// SetPosition, so it is also clamped to the screen.
        /// </summary>
        public static void SetPositionCenter(Window myWindow, Window parentWindow = null, bool useMainCord = true)
        {
            double W;
            double H;
            double X2;
            double Y2;
            double CenterX = 0.0;
            double CenterY = 0.0;

            System.Drawing.Size s = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;  // Get primary screen resolution
            s.Width = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            s.Height = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            W = myWindow.Width;
            H = myWindow.Height;

            if (parentWindow != null)
            {
                CenterX = parentWindow.Left + (parentWindow.Width / 2d);
                CenterY = parentWindow.Top + (parentWindow.Height / 2d);
            }

            // Without a parent the centre stays at 0,0, which is below 10, so the main window is
            // tried next.
            if (CenterX < 10 || CenterY < 10)
            {
                // Application.Current or its MainWindow can be null. The resulting exception is
                // swallowed and the centre stays unchanged.
                try
                {
                    if (Application.Current.MainWindow.IsActive)
                    {
                        CenterX = Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth / 2d);
                        CenterY = Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight / 2d);
                    }
                }
                catch
                {
                }
            }

            if (useMainCord)
            {
                if (CenterX < 10 || CenterY < 10)
                {
                    try
                    {
                        // Double.Parse reads the stored texts with the current culture. A missing
                        // or unparsable value throws, and the catch leaves the centre as it was.
                        // For example, xpos "100" with width "800" gives a CenterX of 500.
                        CenterX = System.Double.Parse(Info.get("xpos")) + (System.Double.Parse(Info.get("width")) / 2d);
                        CenterY = System.Double.Parse(Info.get("ypos")) + (System.Double.Parse(Info.get("height")) / 2d);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                if (CenterX < 10 || CenterY < 10)
                {
                    try
                    {
                        CenterX = System.Double.Parse(Info.get("measurewindowxpos")) + (System.Double.Parse(Info.get("measurewindowwidth")) / 2d);
                        CenterY = System.Double.Parse(Info.get("measurewindowypos")) + (System.Double.Parse(Info.get("measurewindowheight")) / 2d);
                    }
                    catch
                    {
                    }
                }
            }

            // Screen-centre fallback. The division is integer division on the working-area size,
            // so a width of 1919 gives 959.
            if (CenterX < 10 || CenterY < 10)
            {
                CenterX = s.Width / 2;
                CenterY = s.Height / 2;
            }

            // Converts the chosen centre into the window's top-left corner using its current width
            // and height.
            X2 = CenterX - (W / 2d);
            Y2 = CenterY - (H / 2d);

            SetPosition(myWindow, X2, Y2, W, H, false);
        }

        /// <summary>
        /// Logs a factory reset, then starts a new instance of the running executable with the same
        /// arguments except any that contain "factoryreset" in any letter case. This method does
        /// not end the current process.
        /// </summary>
        public static void DoRestart()
        {
            Message.LogFile.PrintToLogFile("Factory reset made : " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture));

            string totstart;
            string arguments = "";
            string[] args;
            args = Environment.GetCommandLineArgs();

            totstart = args[0];
            // Removes ".vshost" from the path so that, under a debugger host, the real executable
            // is started instead.
            totstart = totstart.Replace(".vshost", "");

            for (int i = 1; i < args.Length; i++)
            {
                // The match is a case-insensitive substring test, so both "-FactoryReset" and
                // "/factoryreset=1" are dropped. The kept arguments are joined with single spaces.
                if (args[i].Trim().ToLower().IndexOf("factoryreset") < 0)
                {
                    arguments += " " + args[i];
                }
            }

            if (totstart != null)
            {
                // If the executable path does not exist as a file, nothing is started and the
                // method returns silently.
                if (File.Exists(totstart))
                {
                    System.Diagnostics.Process.Start(totstart, arguments.Trim());
                }
            }
        }



    }
    #endregion



    ///////////////////////////////////////////////////////////////////////////////
    #region Info class

    class Info
    {
        /// <summary>
        /// Selects the hive Registry.set writes to: USER is the current user, SYSTEM is the local
        /// machine, and BOTH is both. Reads always try both hives.
        /// </summary>
        public enum TYPE { USER, SYSTEM, BOTH };

        // Setting keys, as Info.get and Info.set take them.
        public const string ADDRESS1 = "address1";
        public const string APPLICATIONINFORMATIONURL = "applicationinformationurl";
        public const string APPLICATIONNAME = "applicationname";
        public const string COMPANYADDRESS1 = "companyaddress1";
        public const string COMPANYADDRESS2 = "companyaddress2";
        public const string COMPANYADDRESS3 = "companyaddress3";
        public const string COMPANYCOUNTRY = "companycountry";
        public const string COMPANYEMAIL = "companyemail";
        public const string COMPANYFAXNUMBER = "companyfaxnumber";
        public const string COMPANYHOMEPAGE = "companyhomepage";
        public const string COMPANYNAME = "companyname";
        public const string COMPANYPHONENUMBER = "companyphonenumber";
        public const string COPYRIGHT = "copyright";
        public const string CUSTOMLINK = "customlink";
        public const string DISPLAYSERIALNUMBER = "displayserialnumber";
        public const string DISTANCE = "distance";
        public const string INSTALLATIONDATE = "installationdate";
        public const string LANGUAGE = "language";
        public const string LICENSENUMBER = "licensenumber";
        public const string NONETWORKACCESS = "nonetworkaccess";
        public const string TEMPERATURE = "temperature";
        public const string USERADDRESS1 = "useraddress1";
        public const string USERADDRESS2 = "useraddress2";
        public const string USERADDRESS3 = "useraddress3";
        public const string USERCOMPANY = "usercompanyname";
        public const string USERCOUNTRY = "usercountry";
        public const string USEREMAIL = "useremail";
        public const string USEREXTRAINFORMATION = "userextrainformation";
        public const string USERFAXNUMBER = "userfaxnumber";
        public const string USERHOMEPAGE = "userhomepage";
        public const string USERNAME = "username";
        public const string USERPHONENUMBER = "userphonenumber";
        public const string VERSIONLOGDIR = "versionlogdir";

        /// <summary>
        /// First non-null source wins: command line, customization, registry, directories, built-in
        /// defaults. An empty string counts as found and stops the chain. The subgroup is passed
        /// only to the registry step. Because the command line is checked first, a value given
        /// there hides one stored by set for as long as the process runs.
        /// </summary>
        public static string get(string key, string defaultValue = null, string subgroup = null)
        {
            string res = null;
            res = EasyLink.CommandLine.CL.get(key);
            if (res == null)
            {
                res = Customization.get(key);
                if (res == null)
                {
                    res = Registry.get(key, subgroup);
                    if (res == null)
                    {
                        res = Directories.get(key);
                        if (res == null)
                        {
                            res = Default.get(key);
                            if (res == null)
                            {
                                return defaultValue;
                            }
                        }
                    }
                }
            }

            return res;
        }



        /// <summary>
        /// Writes only to the registry, in the current-user hive unless told otherwise, and drops
        /// the success flag. Any higher source in Info.get that holds the same key still takes
        /// precedence on later reads.
        /// </summary>
        public static void set(string key, string value, TYPE type = TYPE.USER, string subgroup = null)
        {
            Registry.set(key, value, type, subgroup);
        }
    }
    #endregion

    ///////////////////////////////////////////////////////////////////////////////
    #region Registry class

    class Registry
    {
        /// <summary>
        /// Base subkey for every stored setting. An optional subgroup adds one level below it.
        /// </summary>
        private static string regDataName = "Software\\PriviBex\\EasyLink3\\RegData";
        /// <summary>
        /// Reads a value from the current-user hive, falling back to the local machine. It opens
        /// the 64-bit registry view on a 64-bit OS, so a 32-bit process sees the same keys as a
        /// 64-bit one. It returns null when neither hive has the value.
        /// </summary>
        public static string get(string key, string subgroup = null)
        {
            Microsoft.Win32.RegistryKey m = null;
            Microsoft.Win32.RegistryKey u = null;
            string res = null;
            string place = regDataName;

            string processor_architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString();
            if (Environment.Is64BitOperatingSystem)
            {
                m = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                u = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                m = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                u = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
            }

            // A null or empty subgroup both leave the path at the base subkey.
            if (subgroup != null)
            {
                if (subgroup.Length > 0)
                {
                    place += "\\" + subgroup;
                }
            }


            // Check in CURRENT USER area firs
            res = get_help(u, place, key);
            if (res == null)
            {
                // if not found, check in LOCAL MACHINE
                res = get_help(m, place, key);
            }

            return res;
        }


        /// <summary>
        /// Writes a setting as a string. A null value is stored as "". With BOTH, it writes to both
        /// hives and returns true if at least one write succeeded. For example, a failed
        /// local-machine write plus a successful current-user write still returns true.
        /// </summary>
        public static bool set(string key, string value, Information.Info.TYPE type = Information.Info.TYPE.USER, string subgroup = null)
        {
            Microsoft.Win32.RegistryKey m = null;
            Microsoft.Win32.RegistryKey u = null;
            bool res = false;
            string place = regDataName;

            if (Environment.Is64BitOperatingSystem)
            {
                m = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                u = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                m = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
                u = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
            }

            if (subgroup != null)
            {
                if (subgroup.Length > 0)
                {
                    place += "\\" + subgroup;
                }
            }

            if (value == null)
            {
                value = "";
            }

            if (type == Information.Info.TYPE.SYSTEM)
            {
                res = set_help(m, place, key, value);
            }
            else if (type == Information.Info.TYPE.USER)
            {
                res = set_help(u, place, key, value);
            }
            else
            {
                if (set_help(m, place, key, value)) res = true;
                if (set_help(u, place, key, value)) res = true;
            }
            return res;
        }


        /// <summary>
        /// Opens the subkey read-only and returns the value's ToString(). A missing subkey, missing
        /// value or any exception gives null, which lets the caller fall back to the next hive.
        /// </summary>
        private static string get_help(Microsoft.Win32.RegistryKey registry, string keyPlace, string keyName)
        {
            Microsoft.Win32.RegistryKey reg = null;
            string res = "";

            try
            {
                if (registry != null)
                {
                    reg = registry.OpenSubKey(keyPlace);
                    if (reg != null)
                    {
                        object oValue = reg.GetValue(keyName);
                        if (oValue != null)
                        {
                            res = oValue.ToString();
                            if (res != null)
                            {
                                return res;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }



        /// <summary>
        /// CreateSubKey opens the path for writing, creating any missing levels. Passing a string
        /// to SetValue stores a string value. Any exception yields false.
        /// </summary>
        private static bool set_help(Microsoft.Win32.RegistryKey registry, string keyPlace, string keyName, string value)
        {
            Microsoft.Win32.RegistryKey reg = null;

            try
            {
                if (registry != null)
                {
                    reg = registry.CreateSubKey(keyPlace);
                    if (reg != null)
                    {
                        reg.SetValue(keyName, value);
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

    }
    #endregion
}

///////////////////////////////////////////////////////////////////////////////
// Local namespace
namespace EasyLink.Extra
{
    /// <summary>
    /// Describes a display unit as read from an XML file. Properties not present in the loaded XML
    /// keep their previous values, and Serial starts as "USB".
    /// </summary>
    public class DisplayUnit
    {
        private string _Serial = "USB";
        public string Serial           //serial
        {
            get { return _Serial; }
            set { _Serial = value; }
        }

        private bool _ProductionDateSet = false;
        private string _ProductionYear = "";
        private string _ProductionWeek = "";
        /// <summary>
        /// Keeps year and week apart and rebuilds them as year, "W", then week. A one-character
        /// week is zero-padded, so a stored "YYYY" and "5" read back as "YYYYW05". An empty week
        /// reads back as "YYYYW0". Before any valid set, the getter returns "".
        /// </summary>
        public string ProductionDateWeek
        {
            get
            {
                if (_ProductionDateSet)
                {
                    if (_ProductionWeek.Length < 2)
                        return _ProductionYear + "W0" + _ProductionWeek;
                    else
                        return _ProductionYear + "W" + _ProductionWeek;
                }
                else return "";
            }
            set
            {
                // Accepted only when a W or w appears after the first character. A value with no
                // W, or one starting with W, is ignored and leaves the previous date in place. The
                // year is the text before the first W and the week is the text up to the next W. A
                // null value throws.
                if (value.ToLower().IndexOf("w") > 0)
                {
                    string[] pdw = value.Split(new char[2] {'W', 'w'});
                    _ProductionYear = pdw[0];
                    _ProductionWeek = pdw[1];
                    _ProductionDateSet = true;
                }
            }
        }

        private bool _CalibrationDateSet = false;
        private string _CalibrationYear = "";
        private string _CalibrationWeek = "";
        /// <summary>
        /// Same storage, padding and parsing rules as ProductionDateWeek.
        /// </summary>
        public string CalibrationDateWeek
        {
            get
            {
                if (_CalibrationDateSet)
                    if (_CalibrationWeek.Length < 2)
                        return _CalibrationYear + "W0" + _CalibrationWeek;
                    else
                        return _CalibrationYear + "W" + _CalibrationWeek;
                else
                    return "";
            }
            set
            {
                // Same acceptance rule as the production date: a W or w is needed after the first
                // character, otherwise the old value remains.
                if (value.ToLower().IndexOf("w") > 0)
                {
                    string[] pdw = value.Split(new char[2] {'W', 'w'});
                    _CalibrationYear = pdw[0];
                    _CalibrationWeek = pdw[1];
                    _CalibrationDateSet = true;
                }
            }
        }

        private string _HardwareVersion = "";
        public string HardwareVersion  //hardware_version
        {
            get { return _HardwareVersion; }
            set { _HardwareVersion = value; }
        }

        private string _SlaveVersion = "";
        public string SlaveVersion     //slave_version
        {
            get { return _SlaveVersion; }
            set { _SlaveVersion = value; }
        }

        private string _SoftwareVersion = "";
        public string SoftwareVersion  //software_version
        {
            get { return _SoftwareVersion; }
            set { _SoftwareVersion = value; }
        }

        /// <summary>
        /// Encodes the text as ASCII before parsing. Characters outside ASCII become '?', so the
        /// text reaches the XML reader already changed.
        /// </summary>
        public void LoadFromString(string str)
        {
            byte[] buffer = Encoding.ASCII.GetBytes(str);

            using (MemoryStream ms = new MemoryStream(buffer))
            {
                LoadFromStream(ms);
            }
        }


        /// <summary>
        /// FileMode.Open throws if the file does not exist. The stream is disposed once parsing
        /// ends.
        /// </summary>
        public void Load(string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                LoadFromStream(fs);
            }
        }

        /// <summary>
        /// Rewinds the stream to position 0 before reading, so the stream must be seekable. Setting
        /// XmlResolver to null stops external resources from being resolved. Each element named
        /// "system" (trimmed, any case) is handed to ReadSystemTree. Other elements are skipped,
        /// but their child elements are still visited by this loop.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            stream.Position = 0L;
            XmlTextReader objSettings = new XmlTextReader(stream);
            objSettings.XmlResolver = null;
            while (objSettings.Read())
            {
                if (objSettings.NodeType == XmlNodeType.Element)
                {
                    string name = objSettings.Name.Trim().ToLower();

                    switch (name)
                    {
                        case "system":
                            // ReadSubtree limits the inner reader to this one element, so
                            // ReadSystemTree cannot read past its end into sibling elements.
                            ReadSystemTree(objSettings.ReadSubtree());
                            break;

                        default:
                            break;
                    }

                }
            }
            objSettings.Close();
        }

        /// <summary>
        /// Copies recognised child elements into the properties, matching names after trimming and
        /// lowering case. Each date is rebuilt as year + "W" + week and sent through the property
        /// setter. If the year attribute is empty, the W lands at index 0 and the setter ignores
        /// the value. Later matches overwrite earlier ones.
        /// </summary>
        private void ReadSystemTree(XmlReader objXml)
        {
            while (objXml.Read())
            {
                if (objXml.NodeType == XmlNodeType.Element)
                {
                    string name = objXml.Name.Trim().ToLower();

                    switch (name)
                    {
                        case "serial":
                            Serial = XmlUtils.ReadString(objXml);
                            break;
                        // For example, year "YYYY" with week "7" passes "YYYYW7", which reads back
                        // as "YYYYW07".
                        case "production_date":
                            string ProductionYear = "";
                            string ProductionWeek = "";
                            ProductionYear = XmlUtils.ReadStringAttribute("year", objXml);
                            ProductionWeek = XmlUtils.ReadStringAttribute("week", objXml);
                            ProductionDateWeek = ProductionYear + "W" + ProductionWeek;
                            break;
                        case "calibration_date":
                            string CalibrationYear = "";
                            string CalibrationWeek = "";
                            CalibrationYear = XmlUtils.ReadStringAttribute("year", objXml);
                            CalibrationWeek = XmlUtils.ReadStringAttribute("week", objXml);
                            CalibrationDateWeek = CalibrationYear + "W" + CalibrationWeek;
                            break;
                        case "hardware_version":
                            HardwareVersion = XmlUtils.ReadString(objXml);
                            break;
                        case "slave_version":
                            SlaveVersion = XmlUtils.ReadString(objXml);
                            break;
                        case "software_version":
                            SoftwareVersion = XmlUtils.ReadString(objXml);
                            break;
                        default:
                            break;
                    }

                }
            }
        }



    }
}
