/*
 * Queries a publisher XML document for news, updates and banner images. GetInformation resets the
 * static found flags, waits three seconds, sets the thread culture, honours the opt-out settings
 * and loads the document. It then hands the root to the message, update and banner readers, each
 * run first for the Common section and then for the section named after the language. Results
 * surface as printed messages, a yes/no dialog that can open the update page, and the public
 * static flags. Banner downloads run on their own STA threads, which receive the URL through a
 * thread-static field.
 */
using System;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Windows;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using EasyLink.CommandLine;
using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Extra;


namespace EasyLink.Network
{
    class Check
    {
        /// <summary>
        /// The empty-string initializer only applies on the thread that runs the static
        /// initializer, so other threads start with null. LoadXmlBanner and the download thread
        /// lambda both assign this field before reading it.
        /// </summary>
        [ThreadStatic]
        private static string BannerUrl = "";
        /// <summary>
        /// Copied from the caller on every GetInformation call; LoadXmlUpdate reads it to decide
        /// whether to show the dialog.
        /// </summary>
        private static bool useGUI = true;

        /// <summary>
        /// Reset at the start of each GetInformation call and set by the readers, so after a call
        /// they tell the caller what was found. DownloadingUpdate becomes true only once the update
        /// page has been opened.
        /// </summary>
        public static bool foundMessage = false;
        public static bool foundUpdate = false;
        public static bool foundBanner = false;
        public static bool DownloadingUpdate = false;


        /// <summary>
        /// Builds a query-string fragment from the registry value of each PrgStrTrans entry. The
        /// p-number is the entry's position in the array, not its id, and null or empty values are
        /// skipped. So values at positions 0 and 2 give "&amp;p0=a&amp;p2=b", and the result is
        /// empty when nothing is set.
        /// </summary>
        public static string ProgramStartCollection()
        {
            string url = "";
            string str;
            for (int i = 0; i < Default.PrgStrTrans.Length; i++)
            {
                str = Registry.get("ProgramStart" + Default.PrgStrTrans[i].id.ToString(), "ProgramStart");
                if (str != null)
                {
                    if (!str.Equals(""))
                    {
                        url += "&p" + i.ToString() + "=" + CleanUpURL(str);
                    }
                }
            }
            return url;
        }

        public static void GetInformation(bool updateButtonPressed, bool myUseGUI, bool checkMessage = true, bool checkUpdate = true, bool checkBanner = true)
        {
            string userValue = null;
            string xmlurl = null;

            foundMessage = false;
            foundUpdate = false;
            foundBanner = false;
            DownloadingUpdate = false;

            // Blocks the caller for three seconds before any check runs.
            Thread.Sleep(3000);

            useGUI = myUseGUI;

            // The language name is used twice: as the culture of this thread and as the name of
            // the document's language-specific section. An unknown culture name throws on the next
            // lines, outside the try block below.
            string language = Info.get("language", "en-GB");
            // Check does the user has culture configured correctly.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(language);

            // Check 1: Check if the user has turned off network accesses
            userValue = Info.get("nonetworkaccess", null);
            // A nonetworkaccess value of yes, in any letter case, stops the call before anything
            // is fetched.
            if (userValue != null)
            {
                if (userValue.ToUpper().Equals("YES"))
                    return;
            }

            // A missing URL becomes empty, and any URL shorter than six characters ends the call
            // without a request.
            xmlurl = Info.get("applicationinformationurl", null);
            if (xmlurl == null)
                xmlurl = "";

            // Check 2: Check if the URL valid.
            if (xmlurl.Length < 6)
                return;

            // Check 3: Load the server info and acknowledge it if nessesary
            if(xmlurl != null)
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    XmlNode node = null;

                    // A null resolver keeps XmlDocument from fetching external resources, such as
                    // a DTD, that the document refers to.
                    doc.XmlResolver = null;
                    // Load accepts a URL or a file path and fetches synchronously on this thread.
                    doc.Load(xmlurl);
                    node = doc.DocumentElement;

                    if (node != null)
                    {
                        // Common is read before the language section and both can report, so two
                        // messages can be printed and two update prompts shown.
                        if (checkMessage)
                        {
                            LoadXmlMessage(node, "Common/Information/Message");
                            LoadXmlMessage(node, language + "/Information/Message");
                        }
                        if (checkUpdate)
                        {
                            LoadXmlUpdate(updateButtonPressed, node, "Common/Update");
                            LoadXmlUpdate(updateButtonPressed, node, language + "/Update");
                        }
                        if (checkBanner)
                        {
                            LoadXmlBanner(node, "Common/Banner");
                            LoadXmlBanner(node, language + "/Banner");
                        }
                    }
                }

                catch (WebException webEx)
                {
                    // Network failures go only to the log file. Every other failure is printed on
                    // stdout, including a FormatException from a non-numeric version, which also
                    // skips the readers that had not run yet.
                    LogFile.PrintToLogFile(strings.CanNotContactPublisherPage + " " + xmlurl);
                    LogFile.PrintToLogFile(webEx.ToString());
                }
                catch (Exception ex)
                {
                    Stdout.PrintCritical(strings.ErrorInXMLReading + " " + xmlurl + " " + ex.ToString(), CHANNEL.STDOUT);
                }
            }

        }



        /// <summary>
        /// Prints the text of the node at langTag, an XPath relative to the root, as a message from
        /// the publisher unless nosearchinformation is yes. Empty text prints nothing and leaves
        /// foundMessage unchanged.
        /// </summary>
        private static void LoadXmlMessage(XmlNode root, string langTag)
        {
            string userValue;
            string message = "";
            XmlNode node = null;
               
            // Check Message flag
            userValue = Info.get("nosearchinformation", null);
            if (userValue != null)
            {
                if(userValue.Trim().ToLower().Equals("yes"))
                    return;
            }

            node = root.SelectSingleNode(langTag);
            if (node == null)
                return;

            message = node.InnerText;

            if (message.Length > 0 )
            {
                foundMessage = true;
                Stdout.PrintNormal(strings.MessageFromJaldevo + " " + message, CHANNEL.STDOUTGUI);
            }
        }

        /// <summary>
        /// Offers an update when the published version under langTag is newer than the running one.
        /// Both the Version and Url nodes must exist. The nosearchupdates opt-out is honoured only
        /// for automatic checks, not when the Update button was pressed.
        /// </summary>
        private static void LoadXmlUpdate(bool updateButtonPressed, XmlNode root, string langTag)
        {
            int[] version_rev = new int[0];
            int[] pub_version = new int[0];

            string version_str = null;
            string userValue;
            string pub_version_str = "";
            string pub_url = "";
            string fullURL;

            XmlNode node = null;

            // Check Update flag. Flag omitted if "Update" button were pressed.
            if (!updateButtonPressed)
            {
                userValue = Info.get("nosearchupdates", null);
                if (userValue != null)
                {
                    if (userValue.Trim().ToLower().Equals("yes"))
                        return;
                }
            }

            node = root.SelectSingleNode(langTag + "/Version");
            if (node == null)
                return;
            pub_version_str = node.InnerText;

            node = root.SelectSingleNode(langTag + "/Url");
            if (node == null)
                return;
            pub_url = node.InnerText;

            if (pub_version_str.Length > 0 && pub_url.Length > 0)
            {
                // If either the version or the URL text is empty, pub_version stays empty and no
                // update is ever offered.
                pub_version = RevString2Int(pub_version_str);
            }

            // The running version is parsed the same way, so a non-numeric part here also throws
            // out to GetInformation's general catch.
            version_str = Default.GetApplicationVersion();
            version_rev = RevString2Int(version_str);

            // The full URL is built on every call but opened only when the user accepts. It
            // carries the culture, running version, OS, license number, serial id and
            // program-start values, each percent-encoded so it cannot break the query string.
            fullURL = pub_url + 
                "?pv=1" +
                "&l=" + CleanUpURL(Thread.CurrentThread.CurrentUICulture?.ToString() ?? "") +
                "&v=" + CleanUpURL(Default.GetApplicationVersion()) +
                "&os=" + CleanUpURL(Environment.OSVersion.ToString()) +
                "&ln=" + CleanUpURL(Info.get("licensenumber", "Unknown")) +
                "&asid=" + CleanUpURL(Info.get("applicationserialid", "", "setup"));

            fullURL += Check.ProgramStartCollection();

            // The result is positive only when the published version is strictly higher; equal
            // versions such as "2.1" and "2.1.0" compare as 0.
            if (CompareRevisions(pub_version, version_rev) > 0)
            {
                foundUpdate = true;
   
                Stdout.PrintNormal(strings.NewVersionExist, CHANNEL.STDOUTGUI);
                Stdout.PrintNormal(strings.YourVersion + ": " + version_str + "    " + strings.NewVersion + ": " + pub_version_str, CHANNEL.STDOUTGUI);
                Stdout.PrintNormal(strings.GoToURL + " " + pub_url, CHANNEL.STDOUTGUI);

                if (useGUI)
                {
                    TipWindow ss = new TipWindow(null);
                    if (ss.ShowMeL(null, strings.NewVersionExist, strings.NewVersionExist + Environment.NewLine + strings.GoToURL + " " + pub_url, true, false, TipWindow.TYPE.YESNO) == TipWindow.RESULTBUTTON.YES)
                    {
                        // The scheme is checked on pub_url, matched case-insensitively, and
                        // fullURL, which begins with it, is what gets opened. Any other scheme
                        // leaves DownloadingUpdate false.
                        if (pub_url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || pub_url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                        {
                            Process.Start(fullURL);
                            DownloadingUpdate = true;
                        }
                    }

                    // Ticking do-not-show stores nosearchupdates=Yes for the user. This silences
                    // later automatic checks but not an explicit Update-button check.
                    if (ss.DoNotShow)
                    {
                        Info.set("nosearchupdates", "Yes", Information.Info.TYPE.USER);
                    }

                    ss.SetDoNotShow(false);
                }
            }

            
        }

        /// <summary>
        /// Splits the dotted parts into numbers, so "2.3.15" gives 2, 3, 15. A non-numeric part
        /// throws FormatException.
        /// </summary>
        private static int[] RevString2Int(string rev)
        {
            // Empty parts are dropped, so "1..2" gives the same 1, 2 as "1.2", and an empty string
            // gives an empty array.
            string[] revision = rev.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int[] version = new int[revision.Length];

            for (int i = 0; i < revision.Length; i++)
            {
                version[i] = int.Parse(revision[i]);
            }

            return version;
        }

        /// <summary>
        /// Compares part by part, a missing part counting as 0, so "2.10" is above "2.9" and
        /// "1.0.0.0.1" above "1.0.0.0".
        /// </summary>
        private static int CompareRevisions(int[] a, int[] b)
        {
            // The first differing part decides. For {2, 10} against {2, 9}, index 0 ties and index
            // 1 returns 1.
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int partA = i < a.Length ? a[i] : 0;
                int partB = i < b.Length ? b[i] : 0;
                if (partA != partB)
                    return partA.CompareTo(partB);
            }

            return 0;
        }

        

        /// <summary>
        /// Processes the children of the banner node. A download child fetches the named image into
        /// the banner directory when that file is not already there, and a remove child deletes a
        /// named file from it. Other child names are ignored, and nosearchbanner set to yes turns
        /// the whole step off.
        /// </summary>
        private static void LoadXmlBanner(XmlNode root, string langTag)
        {
            string userValue;
            XmlNode t1 = null;
            XmlNode node = null;

            // Check Banner flag
            userValue = Info.get("nosearchbanner", null);
            if (userValue != null)
            {
                if (userValue.Trim().ToLower().Equals("yes"))
                    return;
            }

            node = root.SelectSingleNode(langTag);
            if (node == null)
                return;

            for (int j = 0; j < node.ChildNodes.Count; j++)
            {
                t1 = node.ChildNodes[j];
                // Names are trimmed and lower-cased, so Download and DOWNLOAD match too.
                switch (t1.Name.Trim().ToLower())
                {
                    case "download":
                        {
                            // BannerUrl is held per thread; each download thread is given its own
                            // copy before DownloadBanner runs.
                            BannerUrl = "";
                            if (t1.InnerText != null)
                            {
                                BannerUrl = t1.InnerText;
                            }


                            if (BannerUrl.Length > 0)
                            {

                                string bannerPath;
                                string[] parts;


                                bannerPath = "";
                                bannerPath = Info.get("bannerdir", "");
                                if (bannerPath != "")
                                {
                                    // The local file name is the last segment of the URL, split on
                                    // both slash kinds. So "x/y/a.png" is stored as the banner
                                    // directory plus a separator plus a.png.
                                    parts = BannerUrl.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                                    bannerPath += Path.DirectorySeparatorChar + parts[parts.Count() - 1];

                                    try
                                    {
                                        // foundBanner is set whether or not a download is needed;
                                        // an existing file of the same name means no new download.
                                        foundBanner = true;
                                        if (!File.Exists(bannerPath))
                                        {
                                            // The lambda captures this local because the new
                                            // thread cannot see this thread's BannerUrl.
                                            string url = BannerUrl;
                                            Thread t = new Thread(() => { BannerUrl = url; DownloadBanner(); });
                                            // GetInformation does not wait for the download
                                            // thread, so the file may appear after the call
                                            // returns.
                                            t.SetApartmentState(ApartmentState.STA);
                                            t.Start();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }                              
                            }
       
                            break;
                        }
                    case "remove":
                        {
                            // Check to see if banner removed, and remove it if nessecary
                            string removeBannerImageName = "";
                            string bannerPath;

                            removeBannerImageName = "";
                            if (t1.InnerText != null)
                            {
                                removeBannerImageName = t1.InnerText;
                            }

                            if (removeBannerImageName.Length > 0)
                            {
                                string bannerDir = Info.get("bannerdir", "");
                                bannerPath = bannerDir;
                                if (bannerPath != "")
                                {
                                    bannerPath += Path.DirectorySeparatorChar + removeBannerImageName;
                                    try
                                    {
                                        // The name comes from the document, so the full path must
                                        // resolve inside the banner directory. A name such as
                                        // "..\x" that resolves outside it is left alone, and any
                                        // delete error is ignored.
                                        if (IsInsideFolder(bannerDir, bannerPath) && File.Exists(bannerPath))
                                            File.Delete(bannerPath);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Runs on a download thread and reads that thread's BannerUrl. The response is decoded as
        /// an image before anything is written, so a response that is not an image throws and is
        /// reported. The image then replaces any existing file of the same name, provided the path
        /// stays inside the banner directory.
        /// </summary>
        private static void DownloadBanner()
        {
            Image image = null;

            try
            {
                string path;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(BannerUrl);
                httpWebRequest.AllowWriteStreamBuffering = true;
                // Timeout is in milliseconds, so this is ten seconds.
                httpWebRequest.Timeout = 10000;
                WebResponse webResponse = httpWebRequest.GetResponse();
                Stream stream = webResponse.GetResponseStream();
                image = Image.FromStream(stream);

                path = Info.get("bannerdir", "");

                if (path != "")
                {
                    string[] parts;
                    string bannerDir = path;

                    parts = BannerUrl.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    path += Path.DirectorySeparatorChar + parts[parts.Count() - 1];

                    // Save and delete errors are swallowed here, while request and decode errors
                    // reach the outer catch and are printed on stdout.
                    try
                    {
                        if (IsInsideFolder(bannerDir, path))
                        {
                            if (File.Exists(path))
                                File.Delete(path);
                            image.Save(path);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                stream.Close();
            }
            catch (Exception ex)
            {
                Stdout.PrintCritical(strings.ErrorDownloadingBanner + ex.ToString(), CHANNEL.STDOUT);
            }

            return;
        }

        /// <summary>
        /// Resolves both paths and checks, case-insensitively, that the path starts with the folder
        /// plus one separator. Trailing separators are trimmed first, so "C:\b\" and "C:\b" behave
        /// the same. The added separator stops "C:\b" from matching "C:\bb\x", and the folder
        /// itself does not count as inside.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Percent-encodes a fixed set of ASCII punctuation and the space; letters, digits and
        /// other characters pass unchanged. "%" goes first so the signs added by later rules are
        /// not encoded again. Example: "1.2-a b" becomes "1%2E2%2Da%20b".
        /// </summary>
        private static string CleanUpURL(string str)
        {
            str = str.Replace("%", "%25");
            str = str.Replace("!", "%21");
            str = str.Replace("*", "%2A");
            str = str.Replace("'", "%27");
            str = str.Replace("(", "%28");
            str = str.Replace(")", "%29");
            str = str.Replace(":", "%3A");
            str = str.Replace(";", "%3B");
            str = str.Replace("@", "%40");
            str = str.Replace("&", "%26");
            str = str.Replace("=", "%3D");
            str = str.Replace("+", "%2B");
            str = str.Replace("$", "%24");
            str = str.Replace(",", "%2C");
            str = str.Replace("/", "%2F");
            str = str.Replace("?", "%3F");
            str = str.Replace("#", "%23");
            str = str.Replace("[", "%5B");
            str = str.Replace("]", "%5D");
            str = str.Replace("<", "%3C");
            str = str.Replace(">", "%3E");
            str = str.Replace("~", "%7E");
            str = str.Replace(".", "%2E");
            str = str.Replace("\"", "%22");
            str = str.Replace("{", "%7B");
            str = str.Replace("}", "%7D");
            str = str.Replace("|", "%7C");
            str = str.Replace("\\", "%5C");
            str = str.Replace("-", "%2D");
            str = str.Replace("`", "%60");
            str = str.Replace("_", "%5F");
            str = str.Replace("^", "%5E");
            str = str.Replace(" ", "%20");
            return str;
        }
    }
}
