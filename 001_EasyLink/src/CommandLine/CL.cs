using System;
using EasyLink.Information;
using EasyLink.Message;

namespace EasyLink.CommandLine
{
    class CL
    {
        public CL() { }
        /// <summary>
        /// Get a specific command from the command line
        /// Use double dash,"--" or slash "/"
        /// If the key is on the format /key=value only value is returned
        /// If the key is on the format /key an empty string is returned
        /// return null if command i not recognized
        /// </summary>
        public static string get(string key)
        {
            int i = 0, cc = 0;
            string[] CLARGS = System.Environment.GetCommandLineArgs();
            cc = CLARGS.Length;
            i = 0;
            foreach (string clarg in System.Environment.GetCommandLineArgs())
            {
                if (clarg.StartsWith("--" + key) || clarg.StartsWith("/" + key))
                {
                    // Only the first '=' splits key from value; "/key=a=b" returns "a", and
                    // "/key=" returns an empty string.
                    if (clarg.IndexOf("=") > 0)
                    {
                        string[] parts = null;
                        parts = clarg.Split(new char[] { '=' }, System.StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 1)
                            return parts[1];
                        else
                            return "";
                    }
                    else
                    {
                        // The argument here already starts with the key, so this test is always
                        // false and a keyed argument without '=' always returns an empty string.
                        if ((i + 1 < cc) &&
                            !(clarg.StartsWith("--" + key) || clarg.StartsWith("/" + key)))
                        {
                            string nextArg = "";
                            try
                            {
                                nextArg = CLARGS.GetValue(i + 1).ToString();
                            }
                            catch (Exception e)
                            {
                              Stdout.PrintCritical("ERROR: CL1, Array seems to be wrong" + e.ToString(), CHANNEL.STDOUTGUI);
                            }
                            if (!nextArg.StartsWith("--") || !nextArg.StartsWith("/"))
                            {
                                return nextArg;
                            }
                            else
                                return "";
                        }
                        else
                        {
                            return "";
                        }

                    }
                }
                // Keeps i equal to the index of clarg in CLARGS, used to read the following
                // argument.
                i++;
            }
            return null;
        }
    }
}
