/*
 * Applies branding and settings from a key=value customization file before the program uses them.
 * The file comes from the "customization" command-line option or, failing that, from customize.ini
 * in the customization folder under the data top directory and then under the working directory.
 * Each recognised key is written to Information.Customization, Info or Directories; bare image
 * file names are resolved against the customization file's folder. Errors are logged line by line,
 * and the run-time data in Directories is reloaded after the file has been read.
 */
using System;
using System.IO;
using System.Windows;

using EasyLink.Message;

namespace EasyLink.Extra
{
    class Customization
    {
        /// <summary>
        /// Returns true when customization is turned off or the file was read, and false when no
        /// file is found, the named file is missing, or opening or reading fails.
        /// </summary>
        public static bool Init()
        {
            bool returnOk = true;
            try
            {
                string tag;
                string dir;
                string filename;
                // The "nocustomization" option wins over everything else and skips all
                // customization while still reporting success.
                tag = CommandLine.CL.get("nocustomization");
                if (tag != null)
                {
                    return true;
                }
                tag = CommandLine.CL.get("customization");
                if (tag != null)
                {
                    filename = tag;
                    // Folder of the explicit file; bare image names in the background and logo
                    // keys are resolved against it.
                    dir = Path.GetDirectoryName(filename);
                    if (!File.Exists(filename))
                    {
                        Stdout.PrintCritical("Warning: Customization1, the customization file '" + filename + "' do not exists", EasyLink.Message.CHANNEL.STDOUT);
                        return false; // if customization does not exists don't continue...
                    }
                }
                else
                {
                    // Default search order: the data top directory first, then the working
                    // directory, each with customization/customize.ini.
                    dir = Information.Directories.get(Information.Directories.DATATOPDIR) + Path.DirectorySeparatorChar + "customization";
                    filename = dir + Path.DirectorySeparatorChar + "customize.ini";
                    if (!File.Exists(filename))
                    {
                        dir = Information.Directories.get(Information.Directories.WORKINGDIR) + Path.DirectorySeparatorChar + "customization";
                        filename = dir + Path.DirectorySeparatorChar + "customize.ini";
                        if (!File.Exists(filename))
                        {
                            return false;
                        }
                    }
                }
                StreamReader sr = null;
                string line = "";

                try
                {
                    sr = new StreamReader(filename);
                    // Each line is parsed on its own, so a bad line is logged and the remaining
                    // lines are still applied.
                    while ((line = sr.ReadLine()) != null)
                    {
                        char[] separators = { '=' };
                        try
                        {
                            // "logo = a.png" splits into two parts; a line with a second '=' gives
                            // three parts and matches neither branch below, so it is skipped
                            // without a log entry.
                            string[] strs = line.Split(separators);
                            if (strs.Length == 2)
                            {
                                // Keys are lower-cased and trimmed, so "LOGO " matches "logo";
                                // values are only trimmed and keep their case.
                                strs[0] = strs[0].ToLower().Trim();
                                strs[1] = strs[1].Trim();
                                // A line such as "=value" has an empty key and is ignored.
                                if (strs[0].Length > 0)
                                {
                                    switch (strs[0])
                                    {
                                        // Overrides the application name shown in the About window
                                        // and used in the support e-mail subject.
                                        case "progheader":
                                            EasyLink.Information.Customization.set(EasyLink.Information.Info.APPLICATIONNAME, strs[1]);
                                            break;
                                        case "background":
                                            string bf = strs[1];
                                            try
                                            {
                                                if (bf.Length > 0)
                                                {
                                                    // A value equal to its own file name has no
                                                    // directory part; e.g. "bg.jpg" with dir
                                                    // "C:\data\customization" becomes
                                                    // "C:\data\customization\bg.jpg", while a path with
                                                    // folders is used as given.
                                                    if (bf.Equals(Path.GetFileName(bf)))
                                                    {
                                                        bf = dir + Path.DirectorySeparatorChar + strs[1];
                                                    }
                                                    Information.Directories.SetBackgroundFileName(bf);
                                                }
                                            }
                                            catch (System.Exception e1)
                                            {
                                                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                                                LogFile.PrintToLogFile("Customization:Init Excpetion thrown when setting background file");
                                                LogFile.PrintToLogFile("bf: '" + bf + "'");
                                                LogFile.PrintToLogFile(e1.ToString());
                                                LogFile.PrintToLogFile("----------------------------------");
                                            }
                                            break;
                                        case "logo":
                                            string lf = strs[1];
                                            try
                                            {
                                                if (lf.Length > 0)
                                                {
                                                    // Same resolution rule as for the background image.
                                                    if (lf.Equals(Path.GetFileName(lf)))
                                                    {
                                                        lf = dir + Path.DirectorySeparatorChar + strs[1];
                                                    }
                                                    Information.Directories.SetLogoFileName(lf);
                                                }
                                            }
                                            catch (System.Exception e1)
                                            {
                                                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                                                LogFile.PrintToLogFile("Customization:Init Excpetion thrown when setting logo file");
                                                LogFile.PrintToLogFile("bf: '" + lf + "'");
                                                LogFile.PrintToLogFile(e1.ToString());
                                                LogFile.PrintToLogFile("----------------------------------");
                                            }
                                            break;
                                        case "link":
                                            Information.Customization.set(Information.Info.COMPANYHOMEPAGE, strs[1]);
                                            break;
                                        case "licensenumber":
                                            Information.Customization.set(Information.Info.LICENSENUMBER, strs[1]);
                                            break;
                                        case "copyright":
                                            Information.Customization.set(Information.Info.COPYRIGHT, strs[1]);
                                            break;
                                        case "companyname":
                                            Information.Customization.set(Information.Info.COMPANYNAME, strs[1]);
                                            break;

                                        // The first address line is also stored as a USER-type
                                        // Info value under ADDRESS1, besides the company address.
                                        case "address1":
                                            Information.Customization.set(Information.Info.COMPANYADDRESS1, strs[1]);
                                            Information.Info.set(Information.Info.ADDRESS1, strs[1], Information.Info.TYPE.USER);
                                            break;
                                        case "address2":
                                            Information.Customization.set(Information.Info.COMPANYADDRESS2, strs[1]);
                                            break;
                                        case "address3":
                                            Information.Customization.set(Information.Info.COMPANYADDRESS3, strs[1]);
                                            break;
                                        case "country":
                                            Information.Customization.set(Information.Info.COMPANYCOUNTRY, strs[1]);
                                            break;
                                        case "email":
                                            Information.Customization.set(Information.Info.COMPANYEMAIL, strs[1]);
                                            break;
                                        case "phone":
                                            Information.Customization.set(Information.Info.COMPANYPHONENUMBER, strs[1]);
                                            break;
                                        case "fax":
                                            Information.Customization.set(Information.Info.COMPANYFAXNUMBER, strs[1]);
                                            break;
                                        case "applicationinfolink":
                                            Information.Customization.set(Information.Info.APPLICATIONINFORMATIONURL, strs[1]);
                                            break;
                                        // Directory overrides; the reload after the loop runs once
                                        // the whole file has been processed.
                                        case "datadir":
                                            Information.Directories.SetDataTopDir(strs[1]);
                                            break;
                                        case "templatedir":
                                            Information.Directories.SetTemplateDir(strs[1]);
                                            break;
                                        // Compares case-insensitively with the localized unit
                                        // names; any other value stores strings.Default.
                                        case "temperature":
                                            if (strs[1].ToLower().Equals( strings.Fahrenheit.ToLower()))
                                            {
                                                Information.Customization.set(Information.Info.TEMPERATURE, strings.Fahrenheit);
                                            }
                                            else if (strs[1].ToLower().Equals(strings.Celsius.ToLower()))
                                            {
                                                Information.Customization.set(Information.Info.TEMPERATURE, strings.Celsius);
                                            }
                                            else
                                            {
                                                Information.Customization.set(Information.Info.TEMPERATURE, strings.Default);
                                            }
                                            break;
                                        // Same matching as temperature: Metric, Imperial, or
                                        // strings.Default for anything else.
                                        case "distance":
                                            if (strs[1].ToLower().Equals( strings.Metric.ToLower()))
                                            {
                                                Information.Customization.set(Information.Info.DISTANCE, strings.Metric);
                                            }
                                            else if (strs[1].ToLower().Equals(strings.Imperial.ToLower()))
                                            {
                                                Information.Customization.set(Information.Info.DISTANCE, strings.Imperial);
                                            }
                                            else
                                            {
                                                Information.Customization.set(Information.Info.DISTANCE, strings.Default);
                                            }
                                            break;
                                        // The language is stored only when App.SetLanguage accepts
                                        // it and returns true.
                                        case "language":
                                            if (strs[1].Length > 0)
                                            {
                                                try
                                                {
                                                    if (App.SetLanguage(strs[1])) Information.Customization.set(Information.Info.LANGUAGE, strs[1]);
                                                }
                                                catch (System.Exception e1)
                                                {
                                                    LogFile.PrintToLogFile("----------------- ERROR -----------------");
                                                    LogFile.PrintToLogFile("Customization:Init Excpetion thrown when setting language");
                                                    LogFile.PrintToLogFile(e1.ToString());
                                                    LogFile.PrintToLogFile("----------------------------------");
                                                }
                                            }
                                            break;
                                        // Unknown keys are ignored without a log entry.
                                        default:
                                            break;
                                    }
                                }
                            }
                            else if (strs.Length == 1)
                            {
                                // A line with no '=' lands here, including a blank line, which is
                                // logged as tag ''.
                                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                                LogFile.PrintToLogFile("Customization:Init the customization tag '" + strs[0] + "' do not have a parameter");
                                LogFile.PrintToLogFile("----------------------------------");
                            }
                        }
                        catch (System.Exception e1)
                        {
                            // A failure while handling one line is logged and the loop moves on to
                            // the next line.
                            LogFile.PrintToLogFile("----------------- ERROR -----------------");
                            LogFile.PrintToLogFile("Customization:Init Excpetion thrown when reading customization file");
                            LogFile.PrintToLogFile(e1.ToString());
                            LogFile.PrintToLogFile("----------------------------------");
                        }
                    }
                }
                catch
                {
                    // Failure to open or read the file marks the result as failed, but the reader
                    // is still closed and the data reloaded below.
                    returnOk = false;
                }
                if (sr != null) sr.Close();
                // Reloads the run-time data so that the directory and image settings above take
                // effect.
                Information.Directories.ReLoadRunTimeData();
            }
            catch
            {
                // Any other exception, such as one from the command-line or directory lookups,
                // also yields false.
                returnOk = false;
            }
            return returnOk;
        }
    }

}
