/*
 * Reads user and licence settings from the "VB and VBA Program Settings" branch of the Windows
 * registry and copies them once into the program's own settings store. get maps a caller key to a
 * stored value name, looks it up in four places in a fixed order and cleans the text. get_help
 * does each single lookup and turns every error into null. CopyHelp falls back to Default when the
 * registry gives nothing and writes through Registry.set; Import runs CopyHelp for a fixed key
 * list and then sets a marker so later runs return at once.
 */
using Microsoft.Win32;
using System;
using EasyLink.Message;

namespace EasyLink.Information
{
    internal class RegistryVB
    {
        public static string get(string key)
        {
            RegistryKey regKey = null;
            RegistryKey regKey2 = null;
            String SProgram = null;
            string PlaceKey = @"Software\VB and VBA Program Settings\EasyLink\RegData";
            string keyName = key;
            string[] TempStringSplitArr = new string[1];
            string[] NewStringSplitArr ={ "; " };

            string Architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToString();
            // The view follows the operating system's bitness, so on a 64-bit system even a 32-bit
            // process reads the 64-bit view of both hives.
            if (Environment.Is64BitOperatingSystem)
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                regKey2 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            }
            else
            {
                regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                regKey2 = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            }
        
            // Keys are compared lower-cased; all four address keys share the one "Adress" value,
            // which is split later, and unmapped keys such as "DbPath" are looked up as given.
            switch (key.ToLower().Trim())
            {
                case "licensenumber":
                    keyName = "Activate";
                    break;
                case "useraddress1":
                case "useraddress2":
                case "useraddress3":
                case "usercountry":
                    keyName = "Adress";
                    break;
                case "usercompanyname":
                    keyName = "Company";
                    break;
                case "useremail":
                    keyName = "Email";
                    break;
                case "displayserialnumber":
                    keyName = "Equipment";
                    break;
                case "userphonenumber":
                    keyName = "Phone";
                    break;
                case "companyname":
                    keyName = "Supplier";
                    break;
                case "username":
                    keyName = "User";
                    break;
                case "vbcsdexportpath":
                    keyName = "ExportPath";
                    break;
                default:
                    break;
            }
            

            PlaceKey = @"Software\VB and VBA Program Settings\EasyLink\RegData";
            // Search order is RegData under local machine, then under current user, then Settings
            // under local machine, then under current user; the first non-null hit wins and each
            // miss prints a warning.
            SProgram = get_help(regKey, PlaceKey, keyName);

            if (SProgram == null)
            {
                Stdout.PrintCritical("Warning: Registry3 did not find " + key + " in the Registry HKEY_LOCAL_MACHINE at position " + PlaceKey, CHANNEL.STDOUT);
                SProgram = get_help(regKey2, PlaceKey, keyName);
                if (SProgram == null)
                {
                    Stdout.PrintCritical("Warning: Registry4 did not find " + key + " in the Registry HKEY_CURRENT_USER at position " + PlaceKey, CHANNEL.STDOUT);
                    PlaceKey = @"Software\VB and VBA Program Settings\EasyLink\Settings";
                    SProgram = get_help(regKey, PlaceKey, keyName);
                    if (SProgram == null)
                    {
                        Stdout.PrintCritical("Warning: Registry5 did not find " + key + " in the Registry HKEY_LOCAL_MACHINE at position " + PlaceKey, CHANNEL.STDOUT);
                        SProgram = get_help(regKey2, PlaceKey, keyName);
                        if (SProgram == null)
                        {
                            Stdout.PrintCritical("Warning: Registry6 did not find " + key + " in the Registry HKEY_CURRENT_USER at position " + PlaceKey, CHANNEL.STDOUT);
                            SProgram = null;
                        }
                    }
                }
            }

            if (SProgram != null)
            {
                // Values of only two to four dots give null; otherwise dot runs are removed,
                // longest pattern first, since removing "..." first would leave a lone "@" from
                // "...@...". "Main St..." becomes "Main St".
                if (SProgram.Equals("..") || SProgram.Equals("...") || SProgram.Equals("...."))
                {
                    return null;
                }
                else
                {
                    SProgram = SProgram.Replace("...@...", "");
                    SProgram = SProgram.Replace("... ;", "");
                    SProgram = SProgram.Replace("...", "");
                    SProgram = SProgram.Replace("..", "");
                    SProgram = SProgram.Trim();
                }
            }
            else return SProgram;

            TempStringSplitArr = new string[1] { "" };
            if (SProgram != null )
                TempStringSplitArr = SProgram.Split(NewStringSplitArr, StringSplitOptions.None);

            // This switch compares key as passed, without lower-casing; keys not listed keep the
            // whole cleaned value.
            switch (key)
            {
                
                // Split on "; ", "Road 1; 1234 Town; Land" has three parts, and the first, "Road
                // 1", is taken.
                case "useraddress1":
                    if (TempStringSplitArr.Length != 0)
                        SProgram = TempStringSplitArr[0].Trim();
                    else
                        SProgram = null;

                    break;
                // The parts between the first and the last are joined with no separator: the value
                // above gives "1234 Town"; with two parts the loop never runs and the empty result
                // becomes null below.
                case "useraddress2":
                    // the address often has two lines, so the parts after the first one are joined
                    if (TempStringSplitArr.Length > 1)
                    {
                        SProgram = "";
                        for (int i = 1; i < TempStringSplitArr.Length - 1; i++)
                        {
                            SProgram += TempStringSplitArr[i].Trim();
                        }
                    }
                    else
                        SProgram = null;
                    break;
                case "useraddress3":
                    // Always null, so CopyHelp turns to Default.get for this key.
                    SProgram = null;
                    break;

                // Takes the last part only when there are at least three; "Road 1; Land" gives
                // null.
                case "usercountry":
                    // the address is usually: road; zip; country
                    if (TempStringSplitArr.Length > 2)
                        SProgram = TempStringSplitArr[TempStringSplitArr.Length - 1].Trim();
                    else
                        SProgram = null;

                    break;
                
            }

            // Blank results become null, so callers see null for both a missing and an empty
            // value.
            if (SProgram != null)
            {
                SProgram = SProgram.Trim();
                if (SProgram.Length < 1) SProgram = null;
            }

            return SProgram;
        }

        /// <summary>
        /// Opens keyPlace under the given base key and returns the value as text; a missing key or
        /// value, or any exception such as denied access, gives null.
        /// </summary>
        private static string get_help(RegistryKey registry, string keyPlace, string keyName)
        {
            RegistryKey rk = null;
            string s = "";

            try
            {
                if (registry != null)
                {
                    rk = registry.OpenSubKey(keyPlace);
                    if (rk != null)
                    {
                        object o = rk.GetValue(keyName);
                        if (o != null)
                        {
                            s = o.ToString();
                            if (s != null)
                            {
                                return s;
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
         /// Registry text wins and Default.get is used when it is null or empty; the result is
         /// trimmed and one trailing ";" removed, so "Land;" is saved as "Land".
         /// </summary>
         public static void CopyHelp(string key) {
            string informationFromRegistry = get(key);//in registry;
            if (informationFromRegistry == null) informationFromRegistry = "";
            if (informationFromRegistry.Length < 1)
            {
                informationFromRegistry = Default.get(key);
            }
            if (informationFromRegistry == null) informationFromRegistry = "";
            informationFromRegistry = informationFromRegistry.Trim();
            if (informationFromRegistry.EndsWith(";"))
            {
                informationFromRegistry = informationFromRegistry.Substring(0, informationFromRegistry.Length - 1);
            }
            informationFromRegistry = informationFromRegistry.Trim();
            Registry.set(key, informationFromRegistry, EasyLink.Information.Info.TYPE.USER);
        }
        public static void Import() {
            // The "yes" marker is written only after every key is copied, so an exception midway
            // lets the next run start over.
            string test = EasyLink.Information.Registry.get("havecopiedolddbinformation");
            if (test != null)
                if (test.Equals("yes")) return;

            EasyLink.Information.RegistryVB.CopyHelp("companyname");
            EasyLink.Information.RegistryVB.CopyHelp("DbPath");
            EasyLink.Information.RegistryVB.CopyHelp("username");
            EasyLink.Information.RegistryVB.CopyHelp("usercompanyname");
            EasyLink.Information.RegistryVB.CopyHelp("useraddress1");
            EasyLink.Information.RegistryVB.CopyHelp("useraddress2");
            EasyLink.Information.RegistryVB.CopyHelp("useraddress3");
            EasyLink.Information.RegistryVB.CopyHelp("usercountry");
            EasyLink.Information.RegistryVB.CopyHelp("userphonenumber");
            EasyLink.Information.RegistryVB.CopyHelp("userfaxnumber");
            EasyLink.Information.RegistryVB.CopyHelp("useremail");
            EasyLink.Information.RegistryVB.CopyHelp("licensenumber");
            EasyLink.Information.RegistryVB.CopyHelp("displayserialnumber");
            EasyLink.Information.RegistryVB.CopyHelp("vbcsdexportpath");
            EasyLink.Information.Registry.set("havecopiedolddbinformation", "yes", EasyLink.Information.Info.TYPE.USER);
        }


    }
}
