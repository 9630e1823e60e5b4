/*
 * Builds and checks license keys made of hex digits, using an XOR checksum over the application
 * name, stored user settings and a permission byte. Get builds the expected key from a permission
 * byte and the current company name and user name, and, for permissions above 0x7F, the display
 * serial number. Check takes the first two hex digits of a candidate key, rebuilds the key for
 * that permission and compares the two keys in full. Save stores a key only after Check accepts
 * it, and IsPermitted reads the stored key, checks it again and tests its permission bits. Get
 * reads the user settings on every call, so changing any of them makes a stored key fail.
 */
using System;
using System.Windows;

using System.Windows;
using System.Windows.Forms;
using System.Management;
using System.Net.NetworkInformation;
using EasyLink.Message;

namespace EasyLink.Extra
{
    internal class LicenseNumber
    {
        /// <summary>
        /// IsPermitted tests these flags bitwise. WAVEINESS (0x03) contains the DLGBOX bit, so a
        /// key with either bit 0x01 or bit 0x02 passes a WAVEINESS check.
        /// </summary>
        public static int DLGBOX = 0x01;
        public static int WAVEINESS = 0x03;

        /// <summary>
        /// XORs the characters after an optional leading '$', up to the first '*' or the end, and
        /// returns the low byte as two uppercase hex digits. Example: "$AB*C" skips '$', starts
        /// with 'A' (0x41), XORs in 'B' (0x42) to give 0x03, stops at '*' and returns "03". Empty
        /// input and any one-character input return "00". "$A" returns "41" because the loop body
        /// never runs.
        /// </summary>
        public static string GetChecksum(string sInStringS)
        {
            int lastIndex = 0;
            int actualIndex = 0;
            int calcedByte = 0;

            char[] inString = sInStringS.ToCharArray();

            if (inString.Length == 0) return "00";

            // ha dollar jellel kezdodik, azt kihagyjuk
            if (inString[0] == '$') lastIndex = 1;

            if (inString.Length < 2) return "00";

            // a stringtomb elso osszehasonlitando karakterre allas
            calcedByte = Convert.ToInt32(inString[lastIndex]);

            actualIndex = lastIndex + 1;
            // vegigmenunk a string osszes elemen
            for (; actualIndex < inString.Length; actualIndex++)
            {
                // ha csillagot talaltunk, vege, megtertunk
                if (inString[actualIndex] == '*')
                {
                    break;
                }

                // xorozunk bytera alakitott ertekkel
                calcedByte ^= Convert.ToInt32(inString[actualIndex]);
            }

            // levagjuk a nem korrekt biteket
            calcedByte &= 0xff;
            return String.Format("{0:X2}", calcedByte);
        }


        /// <summary>
        /// Builds the eight-hex-digit key for a permission: two digits of permission, then three
        /// two-digit checksums. Each checksum is fed into the next, so a change in any input also
        /// changes every later part.
        /// </summary>
        private static string Get(int Permission)
        {
            string checksum;
            string userChecksum;
            string systemChecksum;

            string PermissionS = "";
            string systemSerial = "";
            string temp;

            string appname = "Easylink";
            string CompanyName = EasyLink.Information.Info.get("usercompanyname").Replace(" ", "").ToUpper().Trim();
            string UserName = EasyLink.Information.Info.get("username").Replace(" ", "").ToUpper().Trim();
            string SerialNumber = EasyLink.Information.Info.get("displayserialnumber").Replace(" ", "").Replace(",", "").ToUpper().Trim();


            // Masking keeps only the low byte, so 0x103 and 3 give the same key and the prefix
            // always has exactly two digits.
            Permission &= 0xff;
            PermissionS = String.Format("{0:X2}", Permission);

            // kiszamitjuk az alkalmazas checksumjat
            checksum = GetChecksum(appname + CompanyName + PermissionS);

            // a felhasznalofuggo checksumunkba beletesszuk a beirt licensz szamot
            userChecksum = GetChecksum(UserName + checksum);

            // Only permissions with the high bit set (0x80 to 0xFF) tie the key to the display
            // serial number. For all other permissions systemSerial stays empty, and the last
            // checksum depends only on userChecksum and appname.
            if (Permission > 0x7f)
            {
                systemSerial = SerialNumber;
            }

            // most a gepfuggo checksum fog lekerodni
            systemChecksum = GetChecksum(systemSerial + userChecksum + appname);

            temp = PermissionS + checksum + userChecksum + systemChecksum;

            LogFile.PrintToLogFileExtraInfo("LicenseNumber:Get AppName '" + appname + "'");
            LogFile.PrintToLogFileExtraInfo("LicenseNumber:Get CompanyName '" + CompanyName + "'");
            LogFile.PrintToLogFileExtraInfo("LicenseNumber:Get UserName '" + UserName + "'");
            LogFile.PrintToLogFileExtraInfo("LicenseNumber:Get SerialNumber '" + SerialNumber + "'");
            LogFile.PrintToLogFileExtraInfo("LicenseNumber:Get p '" + PermissionS + "'");

            return temp.Replace(" ", "").ToUpper().Trim();
        }

        /// <summary>
        /// crypto for ini
        /// </summary>
        /// <param name="Permission"></param>
        /// <returns></returns>
        public static string GetCrypto(int Permission)
        {
            // The eight-digit key is parsed as a 32-bit hex value. Int32.Parse reads hex as two's
            // complement, so a key whose first digit is 8 to F becomes negative before it is
            // added.
            string lKey = Get(Permission);

            long LKey = Int32.Parse(lKey, System.Globalization.NumberStyles.HexNumber);
            long cry = 0;

            // Packs the four character codes into one value, one byte each starting from the high
            // end. It then adds the key and formats the sum as uppercase hex without padding.
            cry += Convert.ToInt32('L');
            cry <<= 8;
            cry += Convert.ToInt32('e');
            cry <<= 8;
            cry += Convert.ToInt32('i');
            cry <<= 8;
            cry += Convert.ToInt32('f');

            cry += LKey;


            lKey = String.Format("{0:X}", cry);

            return lKey;
        }

        /// <summary>
        /// ha a parameter nem ures sztring es azzal meghivjuk a save-t, akkor ok
        /// </summary>
        /// <param name="newKey"></param>
        /// <returns></returns>
        public static Boolean Check(ref string newKey)
        {
            string corrKey = "";
            try
            {
                // Only this local copy is normalized. newKey itself is rewritten only in the
                // suffix branch below, so in every other case the caller's string comes back
                // unchanged.
                string key = newKey.Replace(" ", "").Replace(",", "").ToUpper().Trim();

                // A key ending in this suffix is accepted, and the ref parameter is replaced with
                // the key Get builds for permission 127.
                if (key.EndsWith("-232820"))
                {
                    newKey = Get(127);
                    return true;
                }

                // The first two characters select the permission, and the whole normalized key
                // must equal the key Get rebuilds for it. Any changed digit or changed user
                // setting therefore fails. A null key or a non-hex prefix throws, and the catch
                // logs it and returns false.
                if (key.Length > 2)
                {
                    int Permission = Int32.Parse(key.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    corrKey = Get(Permission);

                    if (corrKey.Equals(key)) return true;
                }
            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("LicenseNumber:Check Excpetion thrown, newKey: '" + newKey + "'");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            return false;
        }

        /// <summary>
        /// ha a parameter nem ures sztring es azzal meghivjuk a save-t, akkor ok
        /// </summary>
        /// <param name="newKey"></param>
        /// <returns></returns>
        public static Boolean Save(string newKey)
        {
            try
            {
                // Normalizing before Check means the stored value is uppercase with no spaces or
                // commas. IsPermitted depends on this, because it reads the permission from the
                // stored string without normalizing it.
                newKey = newKey.Replace(" ", "").Replace(",", "").ToUpper().Trim();

                if (Check(ref newKey))
                {
                    EasyLink.Information.Info.set("licensenumber", newKey ?? "", EasyLink.Information.Info.TYPE.USER, null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("LicenseNumber:Save Excpetion thrown, newKey: '" + newKey + "'");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            return false;
        }

        public static bool IsPermitted(int CheckPerm)
        {
            string key = EasyLink.Information.Info.get("licensenumber");

            if (Check(ref key))
            {
                // Example: a stored permission of 0x02 with CheckPerm WAVEINESS (0x03) gives 0x02,
                // so the result is true. With DLGBOX (0x01) it gives 0, so the result is false.
                int Permission = Int32.Parse(key.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);

                if ((Permission & CheckPerm) != 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
