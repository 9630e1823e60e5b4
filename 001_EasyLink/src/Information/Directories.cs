/*
 * Turns short string keys into folder paths for the application and caches the few root folders
 * that those paths are built from. There are four roots. The working folder is the current
 * directory with a trailing bin\Debug or bin\Release removed. The data top folder is a configured
 * path that passes a write probe, else a folder under per-user application data. The template
 * folder is configured, else it sits under the data top folder. The summary folder comes from the
 * registry, else it sits under application data. Each root is resolved on its first read, and
 * resolving the template root reads the data top root first. The class also hands out icon URIs,
 * caches the logo and background bitmaps, and deletes user data folders on a factory reset.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace EasyLink.Information
{
    /// <summary>
    /// All members are static, so the cached roots are shared by the whole process.
    /// </summary>
    class Directories
    {
        #region
        /// <summary>
        /// GetLogoImage appends this file name to the logo folder when no logo has been set yet.
        /// </summary>
        public const string DEFAULT_LOGO_FILENAME = "PRIVIBEX_shiny_rgb.png";
        public const string DEFAULT_BACKGROUND_FILENAME = "Background.png";
        /// <summary>
        /// Customization key under which SetDataTopDir stores the data top folder and
        /// GetDataTopDirectory reads it; it has the same text as the "datatopdir" key of get.
        /// </summary>
        public const string DATATOPDIR = "datatopdir";
        /// <summary>
        /// Has the same text as the "workingdir" key of get.
        /// </summary>
        public const string WORKINGDIR = "workingdir";
        #endregion

        #region
        /// <summary>
        /// A null cache means the root is not resolved yet. Its property getter fills it on the
        /// next read. An empty string is cached like any other value and is not retried.
        /// </summary>
        private static string _ApplicationDataDir = null;
        private static string _wd = null;
        private static string _dd = null;
        private static string _tr = null;
        private static string _sd = null;
        #endregion

        #region
        /// <summary>
        /// Resolved once per process; ReLoadRunTimeData does not refresh it.
        /// </summary>
        private static string ApplicationDataDir
        {
            get
            {
                if (_ApplicationDataDir == null)
                {
                    _ApplicationDataDir = GetApplicationDataDir();
                }

                return _ApplicationDataDir;
            }
            set
            {
                _ApplicationDataDir = value;
            }
        }
        /// <summary>
        /// The first read creates the summary folder on disk, so that read can throw if
        /// CreateDirectory fails.
        /// </summary>
        private static string sd
        {
            get
            {
                if (_sd == null)
                {
                    _sd = GetSummaryDirectory();
                }

                return _sd;
            }
            set 
            {
                _sd = value;
            }
        }

        /// <summary>
        /// If GetWorkingDirectory failed, this holds "", and every path built from it starts with a
        /// bare separator such as "\Images".
        /// </summary>
        private static string wd
        {
            get
            {
                if (_wd == null)
                {
                    _wd = GetWorkingDirectory();
                }

                return _wd;
            }
            set
            {
                _wd = value;
            }
        }
        /// <summary>
        /// The first read resolves and creates the data top folder, so any key built on dd can
        /// touch the disk or throw.
        /// </summary>
        private static string dd
        {
            get
            {
                if (_dd == null)
                {
                    _dd = GetDataTopDirectory();
                }

                return _dd;
            }
            set
            {
                _dd = value;
            }
        }
        /// <summary>
        /// The first read also reads dd, because the fallback template folder lies under the data
        /// top folder.
        /// </summary>
        private static string tr
        {
            get
            {
                if (_tr == null)
                {
                    _tr = GetTemplateDirectory();
                }

                return _tr;
            }
            set
            {
                _tr = value;
            }
        }
        #endregion

        #region public static string get(string key)
        /// <summary>
        /// Returns null for a null, empty or unknown key, since the default case leaves getDir
        /// null. Keys are matched case-sensitively, so "parallelityAtemplatedir" needs its capital
        /// A. For example, with wd "C:\Prog\EasyLink", the key "flagdir" gives
        /// "C:\Prog\EasyLink\Images\Flag". Reading a root here can trigger its lazy resolution.
        /// </summary>
        public static string get(string key)
        {
            string getDir = null;

            if (key == null)
            {
                return null;
            }

            if (key == "")
            {
                return null;
            }

            switch (key)
            {
                // Keys in this first group hang off the working folder, next to the program files.
                case "workingdir":
                    getDir = wd;
                    break;
                case "imagedir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images";
                    break;
                case "flagdir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "Flag";
                    break;
                case "backgrounddir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "Background";
                    break;
                case "logodir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "Logo";
                    break;
                case "defaultbannerdir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "Banner";
                    break;
                case "enginepartimagedir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "EnginePart";
                    break;
                case "standardicondir":
                    getDir = wd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "StandardIcon";
                    break;
                // Manual and version-log folders sit under wd\Data, not under the data top folder.
                case "helpdir":
                    getDir = wd + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar + "Manual";
                    break;
                case "versionlogdir":
                    getDir = wd + Path.DirectorySeparatorChar + "Data" + Path.DirectorySeparatorChar + "VersionLog";
                    break;
                // The "…templatedefaultdir" keys point to the shipped template folders under
                // wd\template. Their names end in "defaultdir", so the creation check after the
                // switch does not create them.
                case "btatemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "bta";
                    break;
                case "cardanshafttemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "cardanshaft";
                    break;
                case "flangetemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "flange";
                    break;
                case "flangeparalellitytemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "flangeparalellity";
                    break;
                case "flatnesstemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "flatness";
                    break;
                case "horizontalshaftax3templatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "horizontalshaftax3";
                    break;
                case "machinetraintemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "machinetrain";
                    break;
                case "paralellitytemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "paralellity";
                    break;
                case "parallelityAtemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "parallelityA";
                    break;
                case "parallelityBtemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "parallelityB";
                    break;
                case "plumblinetemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "plumbline";
                    break;
                case "spindletemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "spindle";
                    break;
                case "straightnesstemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "straightness";
                    break;
                case "roundnesstemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "roundness";
                    break;
                case "squarnesstemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "squarness";
                    break;
                case "valuetemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "value";
                    break;
                case "verticalshafttemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "verticalshaft";
                    break;
                case "vibrometertemplatedefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "template" + Path.DirectorySeparatorChar + "vibrometer";
                    break;
                case "twisttemplatedefaultdir":
                    // Path.Combine gives the same result as the separator concatenation used above
                    // when wd has no trailing separator.
                    getDir = Path.Combine(wd, "template", "twist");
                    break;
                // The summary folder is its own root and is not derived from wd or dd.
                case "summarydir":
                    getDir = sd;
                    break;
                case "datatopdir":
                    getDir = dd;
                    break;
                // These data keys sit under dd\datatop. For example, dd "D:\Data" gives
                // "D:\Data\datatop\earlierdb" for "earlierdbdir".
                case "earlierdbdir":
                    getDir = dd + Path.DirectorySeparatorChar + "datatop" + Path.DirectorySeparatorChar + "earlierdb";
                    break;
                case "dseriedir":
                    getDir = dd + Path.DirectorySeparatorChar + "dserie";
                    break;
                case "bannerdir":
                    getDir = dd + Path.DirectorySeparatorChar + "banner";
                    break;
                // This is the only key besides "applicationdatadir" that is built on the
                // application-data folder instead of wd or dd.
                case "capdir":
                    getDir = ApplicationDataDir + Path.DirectorySeparatorChar + "cap";
                    break;
                case "miscdir":
                    // Unlike "imagedir", the Misc images folder lives under the data top folder,
                    // not the working folder.
                    getDir = dd + Path.DirectorySeparatorChar + "Images" + Path.DirectorySeparatorChar + "Misc";
                    break;
                case "datadir":
                    getDir = dd + Path.DirectorySeparatorChar + "datatop";
                    break;
                case "datafactorydir":
                    getDir = dd + Path.DirectorySeparatorChar + "datatop" + Path.DirectorySeparatorChar + "Factory";
                    break;
                case "databackupdir":
                    getDir = dd + Path.DirectorySeparatorChar + "datatop" + Path.DirectorySeparatorChar + "Backup";
                    break;
                case "datatempdir":
                    getDir = dd + Path.DirectorySeparatorChar + "datatop" + Path.DirectorySeparatorChar + "Temporary";
                    break;
                // "templatedir" itself and every per-type "…templatedir" key end in "templatedir",
                // so the check below creates each of them if it is missing.
                case "templatedir":
                    getDir = tr;
                    break;
                case "btatemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "bta";
                    break;
                case "cardanshafttemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "cardanshaft";
                    break;
                case "flangetemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "flange";
                    break;
                case "flangeparalellitytemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "flangeparalellity";
                    break;
                case "flatnesstemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "flattness";
                    break;
                case "horizontalshaftax3templatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "horizontalshaftax3";
                    break;
                case "machinetraintemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "machinetrain";
                    break;
                case "paralellitytemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "paralellity";
                    break;
                case "parallelityAtemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "parallelityA";
                    break;
                case "parallelityBtemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "parallelityB";
                    break;
                case "plumblinetemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "plumbline";
                    break;
                case "spindletemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "spindle";
                    break;
                case "straightnesstemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "straightness";
                    break;
                case "roundnesstemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "roundness";
                    break;
                case "twisttemplatedir":
                    getDir = Path.Combine(tr, "twist");
                    break;
                case "squarnesstemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "squarness";
                    break;
                case "valuetemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "value";
                    break;
                case "verticalshafttemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "verticalshaft";
                    break;
                case "vibrometertemplatedir":
                    getDir = tr + Path.DirectorySeparatorChar + "vibrometer";
                    break;
                // "demodefaultdir" is the shipped copy under wd, while "demodir" is the user copy
                // under dd that FactoryReset deletes.
                case "demodefaultdir":
                    getDir = wd + Path.DirectorySeparatorChar + "demofiles";
                    break;
                case "demodir":
                    getDir = dd + Path.DirectorySeparatorChar + "demofiles";
                    break;
                case "applicationdatadir":
                    getDir = ApplicationDataDir;
                    break;
                default:
                    break;
            }

            // A type's own template folder is made on first use, as the top template folder is,
            // so that the report window finds it.
            if (getDir != null && key.EndsWith("templatedir") && !Directory.Exists(getDir))
            {
                // A failure here, such as a read-only location, throws out of get to the caller.
                Directory.CreateDirectory(getDir);
            }

            return getDir;
        }
        #endregion

        #region public static void ReLoadRunTimeData()
        /// <summary>
        /// Recomputes the roots in dependency order: dd before tr, because GetTemplateDirectory
        /// falls back to a folder under dd. The application-data root is not recomputed. If one
        /// step throws, the roots assigned before it keep their new values and the later ones keep
        /// their old values.
        /// </summary>
        public static void ReLoadRunTimeData()
        {
            wd = GetWorkingDirectory();
            dd = GetDataTopDirectory();
            tr = GetTemplateDirectory();
            sd = GetSummaryDirectory();
        }
        #endregion

        #region public static Uri GetFileImage()
        /// <summary>
        /// These are relative URIs, so they are resolved against the application's own resources,
        /// not against the working folder.
        /// </summary>
        public static Uri GetFileImage()
        {
            return new Uri("/images/StandardIcon/file.png", UriKind.Relative);
        }
        #endregion

        #region public static Uri GetFactoryImage()
        public static Uri GetFactoryImage()
        {
            return new Uri("/images/StandardIcon/factory.png", UriKind.Relative);
        }
        #endregion

        #region public static Uri GetDirectoryImage()
        public static Uri GetDirectoryImage()
        {
            return new Uri("/images/StandardIcon/folder.png", UriKind.Relative);
        }
        #endregion

        #region public static Uri GetDisplayUnitImage()
        /// <summary>
        /// This method returns directory.png, while GetDirectoryImage returns folder.png.
        /// </summary>
        public static Uri GetDisplayUnitImage()
        {
            return new Uri("/images/StandardIcon/directory.png", UriKind.Relative);
        }
        #endregion

        #region public static void SetDataTopDir(string s)
        /// <summary>
        /// Overrides the data top folder for the rest of the run. Folders already derived from it,
        /// such as tr, are not recomputed until ReLoadRunTimeData, which keeps the override.
        /// </summary>
        public static void SetDataTopDir(string s)
        {
            // The value is cached as given, without the write probe and folder creation that
            // GetDataTopDirectory applies.
            dd = s;
            Customization.set(DATATOPDIR, s);
        }
        #endregion

        #region private static string GetApplicationDataDir()
        /// <summary>
        /// Builds "&lt;roaming application data&gt;\&lt;cleaned application name&gt;". For example,
        /// the name "Easy Link" gives "&lt;AppData&gt;\Easy_Link". Any exception is swallowed, and
        /// the method returns whatever was assigned by then: either "" or the bare application-data
        /// path without the subfolder.
        /// </summary>
        private static string GetApplicationDataDir()
        {
            string returnValue = "";
            try
            {
                returnValue = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                if (returnValue == null)
                {
                    returnValue = "";
                }

                // If the special folder lookup gave nothing, the result stays "" and no subfolder
                // is appended.
                if (returnValue.Length > 0)
                {
                    string subDirName = "";
                    subDirName = GetCleanFilename(Information.Info.get("applicationname", "", null), '_');
                    subDirName = subDirName.Replace(' ', '_');

                    returnValue = returnValue + Path.DirectorySeparatorChar + subDirName;
                }
            }
            catch
            {
            }

            return returnValue;
        }
        #endregion

        #region 
        /// <summary>
        /// Tests whether the folder can be written to by creating and deleting a GUID-named .tmp
        /// file inside it. File.Create does not create parent folders, so a folder that does not
        /// exist yet fails the probe. If the delete fails after the create succeeded, the probe
        /// returns false and the temp file is left behind.
        /// </summary>
        private static bool CanCreateDir(string dir)
        {
            string TemporaryFile = Path.Combine(dir, Guid.NewGuid().ToString() + ".tmp");
            bool returnValue;

            try
            {
                using (File.Create(TemporaryFile))
                {
                }

                File.Delete(TemporaryFile);
                returnValue = true;
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }
        #endregion

        #region private static string GetDataTopDirectory()
        /// <summary>
        /// Resolves the data top folder. The customization value, else the registry value, is used
        /// only if it passes the write
        /// probe. Otherwise the fallback is "&lt;ApplicationDataDir&gt;\datatopdir". The folder is
        /// then created. If creation fails, the exception reaches the caller.
        /// </summary>
        private static string GetDataTopDirectory()
        {
            string dir = "";

            try
            {
                // The customization value wins over the registry value. An exception from either
                // lookup leaves dir as "", which leads to the fallback below.
                dir = Customization.get(DATATOPDIR) ?? Registry.get("datatopdir", null);
            }
            catch
            {
            }

            // A configured path is rejected here if it is missing, not writable or not yet
            // created. For example, a registry value pointing to an absent network share falls
            // through to the application-data folder.
            if (dir == null || !CanCreateDir(dir))
                dir = "";
            
            // For example, ApplicationDataDir "<AppData>\Easy_Link" gives
            // "<AppData>\Easy_Link\datatopdir".
            if (dir.Length < 1)
            {
                dir = ApplicationDataDir;
                dir = dir + Path.DirectorySeparatorChar + "datatopdir";

            }

            if (dir.Length < 1)
            {
                dir = wd + Path.DirectorySeparatorChar + "datatopdir";
            }

            if (dir.Length < 1)
            {
                string category = "";
                dir = "C:" + Path.DirectorySeparatorChar + "temp";
                category = GetCleanFilename(Information.Info.get("applicationname", "", null), '_');
                category = category.Replace(' ', '_');

                if (category.Length > 0)
                {
                    dir = dir + Path.DirectorySeparatorChar + category + Path.DirectorySeparatorChar + "datatopdir";
                }
                else
                {
                    dir = dir + Path.DirectorySeparatorChar + "datatopdir";
                }

            }

            if (dir.Length > 0)
            {
                if (Directory.Exists(dir) == false)
                {
                    // CreateDirectory also creates any missing parent folders; its exceptions are
                    // not caught here.
                    Directory.CreateDirectory(dir);
                }
            }

            return dir;
        }
        #endregion

        #region public static void SetTemplateDir(string s)
        /// <summary>
        /// Overrides the template folder for the rest of the run, ReLoadRunTimeData included. No
        /// existence or write check is made.
        /// </summary>
        public static void SetTemplateDir(string s)
        {
            tr = s;
            // Stored under the same customization key that GetTemplateDirectory reads first, so
            // the override also holds after ReLoadRunTimeData.
            Customization.set("templatedir", s);
        }
        #endregion

        #region private static string GetTemplateDirectory()
        /// <summary>
        /// Resolves the template folder from the customization, else the registry. If there is no
        /// entry, it uses
        /// "&lt;dd&gt;\template". The chosen folder is created. Unlike the data folder, there is no
        /// write probe, so an unusable configured path makes CreateDirectory throw out of the
        /// getter.
        /// </summary>
        private static string GetTemplateDirectory()
        {
            string dir = "";

            try
            {
                // As with the data folder, the customization value comes first and the registry is
                // the backup. An exception from the lookup counts as no entry.
                dir = Customization.get("templatedir") ?? Registry.get("templatedir", null);
            }
            catch
            {
            }

            if (dir == null)
            {
                dir = "";
            }

            if (dir.Length < 1)
            {
                // For example, dd "D:\Data" gives "D:\Data\template". Reading dd here may resolve
                // and create the data top folder first.
                dir = dd + Path.DirectorySeparatorChar + "template";
            }

            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }
        #endregion

        #region private static string GetSummaryDirectory()
        /// <summary>
        /// Reads only the registry, with no customization lookup and no write probe. The fallback
        /// is "&lt;ApplicationDataDir&gt;\report". The folder is created, and a failure to create
        /// it throws to the caller.
        /// </summary>
        private static string GetSummaryDirectory()
        {
            string dir = "";

            try
            {
                dir = Registry.get("summarydir", null);
            }
            catch
            {
            }

            if (dir == null)
            {
                dir = "";
            }

            if (dir.Length < 1)
            {
                dir = ApplicationDataDir + Path.DirectorySeparatorChar + "report";
            }

            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }
        #endregion

        #region public static string GetWorkingDirectory()
        /// <summary>
        /// Starts from the process's current directory at the time of the call, drops one trailing
        /// separator, then removes a trailing "\bin\Debug" or "\bin\Release". For example,
        /// "C:\Src\EasyLink\bin\Debug\" becomes "C:\Src\EasyLink". Any exception gives "". The
        /// match is case-sensitive, so "\Bin\Debug" is kept.
        /// </summary>
        public static string GetWorkingDirectory()
        {
            string s0 = Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "Debug";
            string s1 = Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar + "Release";
            string d = "";

            try
            {
                d = Directory.GetCurrentDirectory();

                if (d == null)
                {
                    d = "";
                }

                if (d.Equals(""))
                {
                    d = Environment.CurrentDirectory;

                    if (d == null)
                    {
                        d = "";
                    }
                }

                // The separator is trimmed first so that the suffix tests below also match a path
                // that ends in "Debug\". A root such as "C:\" becomes "C:".
                if (d.EndsWith(Path.DirectorySeparatorChar + ""))
                {
                    d = d.Substring(0, d.Length - 1);
                }

                if (d.EndsWith(s0))
                {
                    d = d.Substring(0, d.Length - s0.Length);
                }

                if (d.EndsWith(s1))
                {
                    d = d.Substring(0, d.Length - s1.Length);
                }
            }
            catch
            {
                d = "";
            }

            return d;
        }
        #endregion

        #region public static string GetCleanFilename(string fileName,char replace)
        /// <summary>
        /// Replaces every invalid path or file-name character, and every whitespace character, with
        /// replace, then shortens doubled replace characters. For example, "My  App:v2" with '_'
        /// becomes "My__App_v2" and then "My_App_v2". A single Replace pass turns "___" into "__",
        /// so longer runs are only partly shortened. A null fileName throws.
        /// </summary>
        public static string GetCleanFilename(string fileName, char replace)
        {
            string replaceString = new string(replace, 1);

            foreach (char c in Path.GetInvalidPathChars())
            {
                fileName = fileName.Replace(c, replace);
            }

            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, replace);
            }

            // Each Replace swaps all copies of that whitespace character for one character, so the
            // length and indexes stay the same while the loop runs.
            for (int i = 0; i < fileName.Length; i++)
            {
                if (Char.IsWhiteSpace(fileName, i))
                    fileName = fileName.Replace(fileName.Substring(i, 1), replaceString);
            }

            // Replace scans from left to right without overlap, so a run of four replace
            // characters becomes two, not one.
            fileName = fileName.Replace(replaceString + replaceString, replaceString);

            return fileName;
        }
        #endregion

        #region public static void SetLogoFileName(string fileName)
        /// <summary>
        /// Does nothing if the file is missing, so the previous logo, possibly null, stays in
        /// place. The Uri is absolute, so fileName must be a fully qualified path or the
        /// constructor throws.
        /// </summary>
        public static void SetLogoFileName(string fileName)
        {
            if (File.Exists(fileName) == true)
            {
                Images.myLogo = new BitmapImage();
                Images.myLogo.BeginInit();
                Images.myLogo.UriSource = new Uri(fileName, UriKind.Absolute);
                Images.myLogo.EndInit();
            }
        }
        #endregion

        #region public static BitmapImage GetLogoImage()
        /// <summary>
        /// The logo is resolved lazily from the folder that Info.get returns for "logodir". If that
        /// file is missing, null is returned, and the load is tried again on every later call.
        /// </summary>
        public static BitmapImage GetLogoImage()
        {
            if (Images.myLogo == null)
            {
                SetLogoFileName(Information.Info.get("logodir", null, null) + Path.DirectorySeparatorChar + DEFAULT_LOGO_FILENAME);
            }

            return Images.myLogo;
        }
        #endregion

        #region public static void SetBackgroundFileName(string fileName)
        /// <summary>
        /// Works like SetLogoFileName: a missing file leaves the cached background unchanged, and
        /// the path must be absolute.
        /// </summary>
        public static void SetBackgroundFileName(string fileName)
        {
            if (File.Exists(fileName) == true)
            {
                Images.myBackground = new BitmapImage();
                Images.myBackground.BeginInit();
                Images.myBackground.UriSource = new Uri(fileName, UriKind.Absolute);
                Images.myBackground.EndInit();
            }
        }
        #endregion

        #region public static BitmapImage GetBackgroundImage()
        /// <summary>
        /// A missing default background leaves the result null, so every later call tries the load
        /// again.
        /// </summary>
        public static BitmapImage GetBackgroundImage()
        {
            if (Images.myBackground == null)
            {
                SetBackgroundFileName(Information.Info.get("backgrounddir", null, null) + Path.DirectorySeparatorChar + DEFAULT_BACKGROUND_FILENAME);
            }

            return Images.myBackground;
        }
        #endregion

        #region public static void FactoryReset()
        /// <summary>
        /// Each deletion has its own try, so a failure on one folder does not stop the others.
        /// Calling get here can resolve and create the data top folder. None of these four keys end
        /// in "templatedir", so get does not recreate the folders that are about to be deleted.
        /// </summary>
        public static void FactoryReset()
        {
            try
            {
                FactoryResetRemovePath(Directories.get("earlierdbdir"));
            }
            catch
            {
            }

            try
            {
                FactoryResetRemovePath(Directories.get("dseriedir"));
            }
            catch
            {
            }

            try
            {
                FactoryResetRemovePath(Directories.get("datatempdir"));
            }
            catch
            {
            }

            try
            {
                FactoryResetRemovePath(Directories.get("demodir"));
            }
            catch
            {
            }

            string templateThis = "";
            string templateDefault = "";

            // GetTemplateDirectories gives the user's folder for the type first and the shipped
            // default folder beside the program second. Only templateThis, the user's folder, is
            // removed; the shipped defaults stay.
            foreach (Default.PrgStrTrans_t Type in Default.PrgStrTrans)
            {
                try
                {
                    templateThis = "";
                    templateDefault = "";
                    Default.GetTemplateDirectories(Type.did, out templateThis, out templateDefault);

                    // An empty path for a type means there is nothing to remove.
                    if (templateThis.Length > 0)
                    {
                        FactoryResetRemovePath(templateThis);
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        #region public static void FactoryResetRemovePath(string path)
        /// <summary>
        /// Deletes a folder recursively or a single file, and does nothing if the path does not
        /// exist. All exceptions are swallowed here, including the one a null path causes, so the
        /// try blocks in FactoryReset only guard the calls to get.
        /// </summary>
        public static void FactoryResetRemovePath(string path)
        {
            try
            {
                if (path.Length > 0)
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else if (File.Exists(path) == true)
                    {
                        File.Delete(path);
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// The cached images live in their own class, so that the folder and settings lookups
        /// load without the WPF imaging assemblies.
        /// </summary>
        private static class Images
        {
            #region private static BitmapImage myLogo = null;
            /// <summary>
            /// Holds null until SetLogoFileName first finds an existing file. Although public, it
            /// can only be reached from inside Directories, because the nested class is private.
            /// </summary>
            public static BitmapImage myLogo = null;
            #endregion

            #region private static BitmapImage myBackground = null;
            /// <summary>
            /// Holds null until SetBackgroundFileName first finds an existing file, and is shared
            /// by all callers of GetBackgroundImage.
            /// </summary>
            public static BitmapImage myBackground = null;
            #endregion
        }
    }
}
