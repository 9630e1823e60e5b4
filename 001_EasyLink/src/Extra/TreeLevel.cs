/*
 * Adds unit data and a per-folder info record to a tree node and fills that node from one of three
 * sources. For a D-serie, a temporary folder is recreated under a configured base directory. For
 * an E-serie, a series marker file and an optional unit configuration file are read from the unit
 * folder. For a plain directory, the folder's name and its info file are used. ReadInfoFile and
 * SaveInfoFile move icon, tag, text and expansion state between the node and a
 * TreeLevelInformation record keyed by LPath, so LPath has to be set before either is called.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using EasyLink.Information;
using EasyLink;
using EasyLink.Message;

namespace EasyLink.Extra
{
    public class TreeLevel:TreeEasyLink
    {
    
        /// <summary>
        /// Set by AddDataToChild to "E-serie", "Unknown", "D-serie" or "" depending on the branch
        /// taken.
        /// </summary>
        String UUnitName = "";
        public String getUnitName()
        {
            return UUnitName;
        }
        String _Serial="";
        public String ProductionDate
        {
            get
            {
                return _ProductionDate;
            }
            set
            {
                _ProductionDate = value;
            }
        }
          public String CalibrationDate
        {
            get
            {
                return _CalibrationDate;
            }
            set
            {
                _CalibrationDate = value;
            }
        }
        public String Serial
        {
            get
            {
                return _Serial;
            }
            set
            {
                _Serial  = value;
            }
        }

        String _ProductionDate="";
        String _CalibrationDate = "";
        /// <summary>
        /// The version fields are filled only in the E-serie branch and stay empty for other
        /// levels.
        /// </summary>
        String UHardwareVersion="";
        public String getUHardwareVersion()
        {
            return UHardwareVersion;
        }
        String USoftwareVersion="";
        public String getUSoftwareVersion()
        {
            return USoftwareVersion;
        }
        String USlaveVersion="";
        public String getUSlaveVersion()
        {
            return USlaveVersion;
        }
        /// <summary>
        /// The shown label, which the header holds as text whether it is a panel or, when
        /// SetPanel fell back, a plain string.
        /// </summary>
        public String getULevel()
        {
            return LIdName;
        }
        string _iconImageFileName = "";
        public string IconImageFileName
        {
            get
            {
                return _iconImageFileName;
            }
            set
            {
                _iconImageFileName = value;
            }
        }

        string _tagImageFileName = "";
        public string TagImageFileName
        {
            get
            {
                return _tagImageFileName;
            }
            set
            {
                _tagImageFileName = value;
            }
        }

        string _infoText = null;
        public string InfoText
        {
            get
            {
                return _infoText;
            }
            set
            {
                _infoText = value;
            }
        }

        public bool ChangePath(string newfp)
        {
            // Only directory levels are moved; the call keeps the current icon type and, for every
            // level, returns true.
            if (LType == LEVELTYPE.DIRECTORY)
            {
                this.InitDataToChild2(Path.GetFileName(newfp), Path.GetFileName(newfp), LEVELTYPE.DIRECTORY, newfp, this.LIconType);
                ReadInfoFile();
                // An empty or missing icon file makes this return false and leaves the built-in
                // icon in place.
                SetIconFile(IconImageFileName);
            }
         
            return true;
        }

        public bool AddDataToChild(String dirPath,TREEICON iconType,LEVELTYPE newDUType)
        {
           bool res = false;

           try
           {
               if (dirPath != null)
               {
                   if (dirPath != "")
                   {
                       if (newDUType == LEVELTYPE.ESERIE)
                       {
                           // Without the marker file nothing is set, yet the method still reports
                           // success.
                           if (File.Exists(dirPath+Path.DirectorySeparatorChar+ "E_SERIES_000"))
                           {
                               string Archive = "";

                               DisplayUnit du =new DisplayUnit();
                               Serie Se = new Serie();
                               Se.Load(dirPath + Path.DirectorySeparatorChar + "E_SERIES_000");
                               // Stays "Unknown" with an empty Archive, and so an empty LPath,
                               // when the series file is not an E-serie.
                               UUnitName = "Unknown";
                                if (Se.SerieType == Serie.SERIE.E_SERIE)
                                {
                                    UUnitName = "E-serie";
                                    Archive = Se.Archive;
                                    if (Archive.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                     {
                                         Archive = Archive.Substring(0, Archive.Length - 1);
                                     }
                                     // The archive is appended to dirPath with no separator added.
                                     Archive = dirPath+Archive;
                                 }
                               
                                if (File.Exists(dirPath + Path.DirectorySeparatorChar + "UNIT_CONFIGURATION.XML"))
                                {
                                    // Without the configuration file, the values below come from a
                                    // DisplayUnit that was never loaded.
                                    du.Load(dirPath + Path.DirectorySeparatorChar + "UNIT_CONFIGURATION.XML");
                                }
                               String  sName = du.Serial;
                               ProductionDate = du.ProductionDateWeek;
                               CalibrationDate = du.CalibrationDateWeek;
                               UHardwareVersion = du.HardwareVersion;
                               USlaveVersion = du.SlaveVersion;
                               USoftwareVersion = du.SoftwareVersion;
                                Serial = du.Serial;
                               String VN = dirPath;
                               // Trims a trailing separator and then a volume separator, so on
                               // Windows "E:\" becomes "E" and the label reads "<serial>(E)".
                               if (VN.EndsWith(Path.DirectorySeparatorChar.ToString())) VN = VN.Substring(0, VN.Length - 1);
                               if (VN.EndsWith(Path.VolumeSeparatorChar.ToString())) VN = VN.Substring(0, VN.Length - 1);


                               this.InitDataToChild2(sName + "(" + VN + ")", VN, newDUType, Archive, iconType);
                           }
                        
                           res = true;
                        
                        }else if(  newDUType == LEVELTYPE.DSERIE)
                       {
                           UUnitName = "D-serie";
                           string dserieTmp = Info.get("dseriedir", null, null);
                           // For example, a base of "C:\tmp" and a dirPath of "abc" give
                           // "C:\tmp\_abc".
                           dserieTmp = dserieTmp + Path.DirectorySeparatorChar + "_" + dirPath;
                           try
                           {
                               // Any earlier contents are deleted recursively before the folder is
                               // made again; a failure is ignored, and LPath is still set to this
                               // path.
                               if (Directory.Exists(dserieTmp)) Directory.Delete(dserieTmp, true);
                               Directory.CreateDirectory(dserieTmp);
                           }
                           catch
                           {
                               //Nothing
                           }
                            this.InitDataToChild2(dirPath, dirPath , newDUType, dserieTmp, iconType);

                        res = true;
                       }
                       else if (newDUType == LEVELTYPE.DIRECTORY)
                       {
                           this.UUnitName = "";
                           // The label and name are the last path segment, so "C:\data\plant"
                           // gives "plant", while a trailing separator gives an empty label.
                           this.InitDataToChild2(Path.GetFileName(dirPath), Path.GetFileName(dirPath), LEVELTYPE.DIRECTORY, dirPath, iconType);
                           this.ReadInfoFile();
                           res = true;
                       }
                   }
               }
           }
           catch(Exception EXCEP)
           {
               // Any other level type, or any exception logged here, leaves res false, and fields
               // set before the exception keep their new values.
               LogFile.PrintToLogFile("----------------- ERROR -----------------");
               LogFile.PrintToLogFile("TreeLevel:AddLevelToChild exception thrown");
               LogFile.PrintToLogFile(EXCEP.ToString());
               LogFile.PrintToLogFile("-----------------------------------------");

           }
           return res;
        }

        public void ReadInfoFile()
        {
            TreeLevelInformation tlinfo = new TreeLevelInformation(LPath);

            // Values are copied only when the read succeeds, so the node keeps its current icon,
            // text and expansion state otherwise.
            if (tlinfo.ReadInfoFile(""))
            {
                IconImageFileName = tlinfo.IconImageFileName;
                TagImageFileName = tlinfo.TagImageFileName;
                InfoText = tlinfo.InfoText;
                IsExpanded = tlinfo.IsExpanded;
                SetIconFile(this.IconImageFileName);
            }

        }

        public void SaveInfoFile()
        {

            // Writes the node's current icon, tag, text and expansion state to the record for
            // LPath.
            TreeLevelInformation tlinfo = new TreeLevelInformation(LPath);
            tlinfo.IconImageFileName = IconImageFileName;
            tlinfo.TagImageFileName = TagImageFileName;
            tlinfo.InfoText = InfoText;
            tlinfo.IsExpanded = IsExpanded;

            tlinfo.SaveInfoFile("");

        }

    }
}
