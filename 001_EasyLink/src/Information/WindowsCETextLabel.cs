/*
 * Maps a numeric string ID to a label from the strings resource class. Each of the five IDs 6503
 * to 6507 selects one entry, and any other ID falls to the default case and returns an empty
 * string.
 */
using System;

namespace EasyLink.Information
{
    internal class WindowsCETextLabel
    {
        public static String GetWindowCEString(Int32 StringID)
        {
            String StringCE = "";
            switch (StringID)
            {
                case 6503:
                    StringCE = strings.Engine;
                    break;
                case 6504:
                    StringCE = strings.Pump;
                    break;

                case 6505:
                    StringCE = strings.Gear;
                    break;

                case 6506:
                    StringCE = strings.Shaft;
                    break;

                case 6507:
                    StringCE = strings.Bearing;
                    break;

                default:
                    break;
            }

            return StringCE;
        }
    }
}
