/*
 * Shows an About dialog filled with program and company details, and builds a plain-text report of
 * the user, program and company details that can be opened in Notepad or sent by e-mail with the
 * compressed log files attached. All values are read through Info.get when the window is built or
 * the report is made. The static pressedButton records which button closed the most recent window,
 * and ShowMe returns it once the modal dialog ends. CreateSupportEmail reuses the e-mail handler
 * on a window that is never shown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;           // image
using System.Windows.Media.Imaging;      // bitmap
using System.Diagnostics;
using EasyLink.Message;

using EasyLink.Information;

namespace EasyLink.Extra
{
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Result that ShowMe reports; CLOSE is set only when an update download has started.
        /// </summary>
        public enum RESULTBUTTON { OK, CANCEL, CLOSE };
        /// <summary>
        /// Static, so it is shared by every AboutWindow and keeps its value between windows;
        /// closing a window without one of the handlers that set it leaves the earlier value in
        /// place.
        /// </summary>
        static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;
        /// <summary>
        /// Parent window, used only by SetPosition to centre this dialog.
        /// </summary>
        Window myP = null; // my parent...

        /// <summary>
        /// Line break used by saveInformationToStringHelp when it ends each report line.
        /// </summary>
        string newLine = Environment.NewLine;

        /// <summary>
        /// Fills each label from Info.get, using "Unknown" as the default for installation date and
        /// licence number and an empty string for the rest, then loads the logo and background
        /// images from Directories.
        /// </summary>
        public AboutWindow(Window newmyP)
        {
            InitializeComponent();
            myP = newmyP;
            ProgramName.Content = EasyLink.Information.Info.get(Info.APPLICATIONNAME, "");
            ProgramVersion.Content = EasyLink.Information.Default.GetApplicationVersion();
            InstallationDate.Content = EasyLink.Information.Info.get(Info.INSTALLATIONDATE, "Unknown");
            LicenseNumber.Content = EasyLink.Information.Info.get(Info.LICENSENUMBER, "Unknown");

            CompanyName.Content = EasyLink.Information.Info.get(Info.COMPANYNAME, "");
            CopyRight.Content = EasyLink.Information.Info.get(Info.COPYRIGHT, "");
            Address1.Content = EasyLink.Information.Info.get(Info.COMPANYADDRESS1, "");
            Address2.Content = EasyLink.Information.Info.get(Info.COMPANYADDRESS2, "");
            Address3.Content = EasyLink.Information.Info.get(Info.COMPANYADDRESS3, "");
            Address4.Content = EasyLink.Information.Info.get(Info.COMPANYCOUNTRY, "");
            PhoneNumber.Content = EasyLink.Information.Info.get(Info.COMPANYPHONENUMBER, "");
            FaxNumber.Content = EasyLink.Information.Info.get(Info.COMPANYFAXNUMBER, "");
            EMail.Content = EasyLink.Information.Info.get(Info.COMPANYEMAIL, "");
            HTTPLink.Content = EasyLink.Information.Info.get(Info.COMPANYHOMEPAGE, "");

            // Editable text box, unlike the labels above; OKButton_Click writes its text back to
            // Info.
            CustomHTTPLink.Text = EasyLink.Information.Info.get(Info.CUSTOMLINK, "");

            LogoImage.Source = EasyLink.Information.Directories.GetLogoImage();
            // Uniform keeps the logo's aspect ratio while fitting it into the image control.
            LogoImage.Stretch = System.Windows.Media.Stretch.Uniform;

            Background = new ImageBrush(EasyLink.Information.Directories.GetBackgroundImage());
        }
        /// <summary>
        /// Centres this window on myP; Window_Loaded calls it.
        /// </summary>
        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }
        /// <summary>
        /// Pads the caption with 50 spaces and cuts it to 25 characters, so values line up in a
        /// column; e.g. "Phone" becomes "Phone" plus 20 spaces, and captions longer than 25
        /// characters are truncated.
        /// </summary>
        string saveInformationToStringHelp(string str, string str2)
        {
            return (str + "                                                  ").Substring(0, 25) + str2 + newLine;
        }
        /// <summary>
        /// Builds the report as two blank lines, then the user's own details, then the licence,
        /// program and company details, one padded caption and value per line.
        /// </summary>
        string saveInformationToString()
        {
            string str = "";
            // Any exception is swallowed and the lines built so far are returned.
            try
            {
                str += newLine + newLine;
                str += saveInformationToStringHelp(strings.UserName, EasyLink.Information.Info.get(Info.USERNAME, ""));
                str += saveInformationToStringHelp(strings.CompanyName, EasyLink.Information.Info.get(Info.USERCOMPANY, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.USERADDRESS1, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.USERADDRESS2, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.USERADDRESS3, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.USERCOUNTRY, ""));
                str += saveInformationToStringHelp(strings.PhoneNumber, EasyLink.Information.Info.get(Info.USERPHONENUMBER, ""));
                str += saveInformationToStringHelp(strings.FaxNumber, EasyLink.Information.Info.get(Info.USERFAXNUMBER, ""));
                str += saveInformationToStringHelp(strings.EMail, EasyLink.Information.Info.get(Info.USEREMAIL, ""));
                str += saveInformationToStringHelp(strings.HTTPLink, EasyLink.Information.Info.get(Info.USERHOMEPAGE, ""));
                str += saveInformationToStringHelp(strings.ExtraInformation, EasyLink.Information.Info.get(Info.USEREXTRAINFORMATION, ""));

                str += saveInformationToStringHelp(strings.EquipmentSerialNumber, EasyLink.Information.Info.get(Info.DISPLAYSERIALNUMBER, ""));
                str += saveInformationToStringHelp(strings.LicenseNumber, EasyLink.Information.Info.get(Info.LICENSENUMBER, ""));
                str += saveInformationToStringHelp(strings.ProgramName, EasyLink.Information.Info.get(Info.APPLICATIONNAME, ""));
                str += saveInformationToStringHelp(strings.ProgramVersion, EasyLink.Information.Default.GetApplicationVersion());
                str += saveInformationToStringHelp(strings.InstallationDate, EasyLink.Information.Info.get(Info.INSTALLATIONDATE, "Unknown"));
                str += saveInformationToStringHelp(strings.CompanyName, EasyLink.Information.Info.get(Info.COMPANYNAME, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.COMPANYADDRESS1, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.COMPANYADDRESS2, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.COMPANYADDRESS3, ""));
                str += saveInformationToStringHelp(strings.Address, EasyLink.Information.Info.get(Info.COMPANYCOUNTRY, ""));
                str += saveInformationToStringHelp(strings.PhoneNumber, EasyLink.Information.Info.get(Info.COMPANYPHONENUMBER, ""));
                str += saveInformationToStringHelp(strings.FaxNumber, EasyLink.Information.Info.get(Info.COMPANYFAXNUMBER, ""));
                str += saveInformationToStringHelp(strings.EMail, EasyLink.Information.Info.get(Info.COMPANYEMAIL, ""));
                str += saveInformationToStringHelp(strings.HTTPLink, EasyLink.Information.Info.get(Info.COMPANYHOMEPAGE, ""));
            }
            catch
            {
            }
            return str;
        }
        /// <summary>
        /// Writes the report to a new temporary file and opens that file in Notepad; any failure is
        /// ignored silently.
        /// </summary>
        private void CopyToEditorButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = "";
                string str1 = "";
                newLine = Environment.NewLine;
                str1 = saveInformationToString();

                // GetTempFileName creates a unique empty file, which the StreamWriter then
                // overwrites.
                filename = System.IO.Path.GetTempFileName();
                StreamWriter sw = new StreamWriter(filename);
                sw.WriteLine(str1);
                sw.Close();
                Process.Start("notepad.exe", filename);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Public so that CreateSupportEmail can call it directly with null sender and arguments.
        /// </summary>
        public void CopyToEMailButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = "";

            newLine = Environment.NewLine;
            string str1 = saveInformationToString();

            // Called outside the try block, so an exception while compressing the logs reaches the
            // caller instead of the error message below.
            filename = EasyLink.Message.LogFile.CompressAllLogFiles();
            try
            {
                // The dialog closes before the mail popup opens.
                this.Close();
                SendFileTo.MAPI mapi = new SendFileTo.MAPI();
                // The archive is attached only if the file exists; the mail is still offered
                // without it.
                if (File.Exists(filename))
                {
                    mapi.AddAttachment(filename);
                }
                // The recipient is the company e-mail address the constructor placed in the EMail
                // label.
                mapi.AddRecipientTo(EMail.Content.ToString());
                mapi.SendMailPopup(strings.Question + " " + Info.get(Info.APPLICATIONNAME, ""), str1);
            }
            catch
            {
                EasyLink.Message.Stdout.PrintCritical(strings.CouldNotSendEmail, EasyLink.Message.CHANNEL.STDOUTGUI);
            }
        }

        /// <summary>
        /// Opens the company home page shown in the HTTPLink label; failures are ignored.
        /// </summary>
        private void GotoHTTPLinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(HTTPLink.Content.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the custom link as a USER-type value, records OK and closes the window; Cancel
        /// does not store the link.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            EasyLink.Information.Info.set(EasyLink.Information.Info.CUSTOMLINK, CustomHTTPLink.Text, Info.TYPE.USER);
            pressedButton = RESULTBUTTON.OK;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = RESULTBUTTON.CANCEL;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetPosition();
        }

        /// <summary>
        /// Opens whatever text is in the custom link box; an empty or invalid entry simply fails
        /// silently.
        /// </summary>
        private void GotoCustomHTTPLinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(CustomHTTPLink.Text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a window without showing it and runs the e-mail handler on it, so the support
        /// mail is prepared from the same report; the result is always OK.
        /// </summary>
        static public RESULTBUTTON CreateSupportEmail(Window newmyP)
        {
            AboutWindow abWin = new AboutWindow(newmyP);
            abWin.CopyToEMailButton_Click(null, null);
            abWin.Close();
            return RESULTBUTTON.OK;
        }


        /// <summary>
        /// Blocks until the modal dialog closes, then returns the shared static result.
        /// </summary>
        static public RESULTBUTTON ShowMe(Window newmyP)
        {
            AboutWindow abWin = new AboutWindow(newmyP);
            abWin.ShowDialog();
            return pressedButton;
        }

        private void CheckForNewVersionButton_Click(object sender, RoutedEventArgs e)
        {
            bool doCheck = true;
            // When the setting is absent the default "Yes" applies, so the user is asked before
            // any network access.
            if (EasyLink.Information.Info.get(Info.NONETWORKACCESS, "Yes").Trim().ToLower().Equals("yes"))
            {
                doCheck = false;
                if (MessageBox.ShowMe(strings.AllowedToAccessInternet, "", null, MessageBox.TYPE.YESNO, MessageBox.IMAGE.NONE) == MessageBox.RESULTBUTTON.YES)
                {
                    doCheck = true;
                }
            }
            // doCheck stays true only when network access is allowed by the setting or the user
            // answered YES.
            if (doCheck)
            {
                EasyLink.Network.Check.GetInformation(true, true, false, true);
                if (!EasyLink.Network.Check.foundUpdate)
                {
                    MessageBox.ShowMe(strings.NoNewerVersionFound, "");
                }
                else
                {
                    // When a download has started, the window closes with CLOSE so that the caller
                    // of ShowMe can see it.
                    if (EasyLink.Network.Check.DownloadingUpdate)
                    {
                        AboutWindow.pressedButton = AboutWindow.RESULTBUTTON.CLOSE;
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the dialog, then opens VersionLog.pdf from the version log directory; errors are
        /// written to the log file.
        /// </summary>
        private void ShowVersionLogButton_Click(object sender, RoutedEventArgs e)
        {
            string generalpath = "";
            string path = "";
            Close();
            try
            {
                generalpath = EasyLink.Information.Info.get(Info.VERSIONLOGDIR);
                // Without a default argument, Info.get may return null; in that case nothing is
                // opened.
                if (generalpath != null)
                {
                    path = path + generalpath + System.IO.Path.DirectorySeparatorChar + "VersionLog.pdf";
                    System.Diagnostics.Process.Start(path);
                }
            }
            catch (System.Exception e1)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("Excpetion thrown trying to create version log dir");
                LogFile.PrintToLogFile("helpdir: " + EasyLink.Information.Info.get(Info.VERSIONLOGDIR, ""));
                LogFile.PrintToLogFile(e1.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
        }
    }
}
