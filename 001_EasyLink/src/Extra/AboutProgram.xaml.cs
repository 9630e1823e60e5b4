/*
 * A WPF window that fills its text boxes from the shared Info key/value store, writes them back
 * under the same keys, and exports them as a registration record. Every action button calls
 * SaveInformation first, so the two exporters read the edited values back from Info rather than
 * from the controls. One export is a column-aligned text report written to a temporary file and
 * opened in Notepad. The other is a semicolon-separated record placed in the body of a mailto
 * link. The newLine field is shared state that handlers set before building output.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using EasyLink.Information;

namespace EasyLink.Extra
{
    /// <summary>
    /// This window askes for user information
    /// </summary>
    public partial class UserWindow : Window
    {
        //why window
        public enum TYPE { USER, REGISTER }

        /// <summary>
        /// Parent window used by SetPosition for centering; the constructor documents null as
        /// meaning no parent.
        /// </summary>
        Window myP = null;
        readonly TYPE myType = TYPE.USER;
        /// <summary>
        /// Line terminator appended by saveInformationToStringHelp; it is not readonly because the
        /// copy handlers reassign it before building output.
        /// </summary>
        string newLine = Environment.NewLine;

        /*************************************************************************
        *                                                                        *
        * Public constructor(s)                                                  *
        *                                                                        *
        *************************************************************************/
        /// <summary>
        /// Create a new window to store user information.
        /// </summary>
        /// <param name="newmyP">Pointer to parent window, null for no parent.</param>
        /// <param name="newType">Why was the window created (TYPE.USER,TYPE.REGISTER)</param>
        public UserWindow(Window newmyP, TYPE newType = TYPE.USER)
        {
            // InitializeComponent creates the named controls from XAML, so it must run before any
            // of them is assigned below, or those assignments would throw on null controls.
            InitializeComponent();
            this.myType = newType;
            this.myP = newmyP;

            // Each box reads the same Info key that SaveInformation later writes, so opening the
            // window and pressing OK stores the values back unchanged.
            UserName.Text = Info.get("username");
            UserCompany.Text = Info.get("usercompanyname");
            Address1.Text = Info.get("useraddress1");
            Address2.Text = Info.get("useraddress2");
            Address3.Text = Info.get("useraddress3");
            UserCountry.Text = Info.get("usercountry");
            PhoneNumber.Text = Info.get("userphonenumber");
            FaxNumber.Text = Info.get("userfaxnumber");
            EMail.Text = Info.get("useremail");
            ExtraInformation.Text = Info.get("userextrainformation");
            this.LicenseNumber.Text = Info.get("licensenumber");
            EquipmentSerialNumber.Text = Info.get("displayserialnumber", null);
            // The Supplier box is bound to the "companyname" key, which both exports print under
            // the supplier label.
            Supplier.Text = Info.get("companyname");

            //set images
            LogoImage.Source =  Directories.GetLogoImage();
            // Uniform scales the logo to fit its control while keeping its aspect ratio.
            LogoImage.Stretch = Stretch.Uniform;
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
        }

        /*************************************************************************
        *                                                                        *
        * Public method(s)                                                      *
        *                                                                        *
        *************************************************************************/
        /// <summary>
        /// Set relative position of the window (based on parent window).
        /// </summary>
        public void SetPosition()
        {
            // Called from Window_Loaded rather than the constructor, so the window's size is known
            // when it is centered.
            Default.SetPositionCenter(this, myP);
        }

        /*************************************************************************
        *                                                                        *
        * Helpers                                                                *
        *                                                                        *
        *************************************************************************/
        private string saveInformationToStringHelp(string str, string str2)
        {
            // Pads the label with a long run of spaces and cuts it to exactly 30 characters so
            // that values line up in one column: "Country" (7 chars) gets 23 trailing spaces and
            // its value starts at column 31; labels longer than 30 characters are cut short.
            return (str + "                                                    ").Substring(0, 30) + str2 + newLine;
        }

        /// <summary>
        /// Parses the stored user information into one big string
        /// </summary>
        /// <returns>String that contains all user information</returns>
        private string saveInformationToString()
        {
            // The report begins with two blank lines before the first field.
            string ret = "";
            // Any exception is swallowed and whatever part of the report was built so far is
            // returned.
            try
            {
                ret = ret + newLine;
                ret = ret + newLine;
                ret += saveInformationToStringHelp(strings.UserName,            Info.get("username"));
                ret += saveInformationToStringHelp(strings.CompanyName,         Info.get("usercompanyname"));
                // All three address lines share the same Address label.
                ret += saveInformationToStringHelp(strings.Address,             Info.get("useraddress1"));
                ret += saveInformationToStringHelp(strings.Address,             Info.get("useraddress2"));
                ret += saveInformationToStringHelp(strings.Address,             Info.get("useraddress3"));
                ret += saveInformationToStringHelp(strings.Country,             Info.get("usercountry"));
                ret += saveInformationToStringHelp(strings.PhoneNumber,         Info.get("userphonenumber"));
                ret += saveInformationToStringHelp(strings.FaxNumber,           Info.get("userfaxnumber"));
                ret += saveInformationToStringHelp(strings.EMail,               Info.get("useremail"));
                ret += saveInformationToStringHelp(strings.Supplier,            Info.get("companyname"));
                ret += saveInformationToStringHelp(strings.HTTPLink,            Info.get("companyhomepage"));                
                ret += saveInformationToStringHelp(strings.ExtraInformation,    Info.get("userextrainformation"));
                ret += saveInformationToStringHelp(strings.EquipmentSerialNumber, Info.get("displayserialnumber"));
                ret += saveInformationToStringHelp(strings.LicenseNumber,       Info.get("licensenumber"));
                ret += saveInformationToStringHelp(strings.ProgramName,         Info.get("applicationname"));
                // The version comes from Default, not from the Info store.
                ret += saveInformationToStringHelp(strings.ProgramVersion,      Default.GetApplicationVersion());
                ret += saveInformationToStringHelp(strings.InstallationDate, Info.get("installationdate", "Unknown"));
                // The closing block repeats the supplier company name under the CompanyName label,
                // followed by the supplier's own phone and fax numbers.
                ret += saveInformationToStringHelp(strings.CompanyName,         Info.get("companyname"));
                ret += saveInformationToStringHelp(strings.PhoneNumber,         Info.get("companyphonenumber"));
                ret += saveInformationToStringHelp(strings.FaxNumber,            Info.get("companyfaxnumber"));

            }
            catch
            {
            }
            return (ret);
        } //saveInformationToString end


        /// <summary>
        /// Parses the stored user information into one big string that can be used in emails.
        /// </summary>
        /// <returns>String that mail user information</returns>
        private string CreateRegistrationString()
        {
            string ret = "";
            // Falls back to the current time; if the stored value cannot be parsed (for example
            // the "Unknown" fallback), the header shows when the record was built.
            DateTime installationdate = DateTime.Now;

            try
            {
                // DateTime.Parse uses the current culture, so the stored text must match the local
                // date format to be read.
                installationdate=DateTime.Parse(Info.get("installationdate", "Unknown"));
            }
            catch
            {
            }


            try
            {
                // Entries are "key= value" pairs each ended by " ;"; the header packs name,
                // version, date and time separated by "/".
                ret += "Easylink registration: ;";
                ret = ret + Info.get("applicationname") + "/";
                ret = ret + Default.GetApplicationVersion() + "/";
                // "yy.MM.dd" gives a two-digit year, month and day separated by dots, and "HH:mm"
                // gives a 24-hour time.
                ret = ret + installationdate.ToString("yy.MM.dd") + "/";
                ret = ret + installationdate.ToString("HH:mm") + " ;";
                // An empty " ;" entry marks a gap between groups of fields.
                ret += " ;";

                ret = ret + "user= " + Info.get("username") + " ;";
                ret = ret + "company= " + Info.get("usercompanyname") + " ;";
                ret = ret + "adress= " + Info.get("useraddress1") + " ;";
                // The second and third address lines are written without a key after the "adress="
                // entry.
                ret = ret + Info.get("useraddress2") + " ;";
                ret = ret + Info.get("useraddress3") + " ;";
                ret = ret + "country= " + Info.get("usercountry") + " ;";
                ret = ret + "phone= " + Info.get("userphonenumber") + " ;";
                ret += " ;";

                ret = ret + "email= " + Info.get("useremail") + " ;";
                ret = ret + "serial= " + Info.get("displayserialnumber") + " ;";


                // IsChecked is a nullable bool, so comparing with true treats an unchecked or
                // indeterminate box the same way and sends the stored license number instead of
                // the request text.
                if (RequestActivationCodeCheckBox.IsChecked==true)
                {
                    ret += "activate= " + "ACTIVATION REQUEST" + " ;";
                }
                else
                {
                    ret = ret + "activate= " + Info.get("licensenumber") + " ;";
                }
                ret = ret + "supplier= " + Info.get("companyname") + " ;";
                ret += " ;";

                // The two flags are combined with bitwise OR into a single argument for GetCrypto.
                ret = ret + "applicationcat= " + Extra.LicenseNumber.GetCrypto(Extra.LicenseNumber.DLGBOX | Extra.LicenseNumber.WAVEINESS) + " ;";
                // Unlike the other reads, this one passes an empty fallback and "setup" as a third
                // argument.
                ret = ret + "applicationserialid= " + Info.get("applicationserialid", "", "setup") + " ;";
                ret = ret + "applicationname= " + Info.get("applicationname") + " ;";
                ret = ret + "applicationversion= " + Default.GetApplicationVersion() + " ;";
                // The raw stored installation date is sent here, unlike the parsed and reformatted
                // value in the header.
                ret = ret + "applicationinstallationdate= " + Info.get("installationdate") + " ;";
            }
            catch
            {
            }
            return (ret);
        } //CreateRegistrationString end



        /// <summary>
        /// Store fields into Info storage.
        /// </summary>
        private void SaveInformation()
        {
            // Every field, including the supplier name and license number, is stored with
            // Info.TYPE.USER.
            Info.set("username", UserName.Text , Info.TYPE.USER);
            Info.set("usercompanyname", UserCompany.Text, Info.TYPE.USER);
            Info.set("useraddress1", Address1.Text , Info.TYPE.USER);
            Info.set("useraddress2", Address2.Text , Info.TYPE.USER);
            Info.set("useraddress3", Address3.Text , Info.TYPE.USER);
            Info.set("usercountry", UserCountry.Text , Info.TYPE.USER);
            Info.set("userphonenumber", PhoneNumber.Text , Info.TYPE.USER);
            Info.set("userfaxnumber", FaxNumber.Text , Info.TYPE.USER);
            Info.set("useremail", EMail.Text , Info.TYPE.USER);
            Info.set("userextrainformation", ExtraInformation.Text , Info.TYPE.USER);
            Info.set("companyname", Supplier.Text , Info.TYPE.USER);
            Info.set("displayserialnumber", EquipmentSerialNumber.Text , Info.TYPE.USER);
            // "this." selects the text box; the unqualified Extra.LicenseNumber elsewhere refers
            // to the license class.
            Info.set("licensenumber", this.LicenseNumber.Text, Info.TYPE.USER);
        }



        /*************************************************************************
        *                                                                        *
        * EventHandlers                                                          *
        *                                                                        *
        *************************************************************************/

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centering waits for Loaded so the window has been measured.
            SetPosition();
        } //Window_Loaded end

        /// <summary>
        /// SaveInformation when OK button pressed.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK writes the boxes into Info before closing; Cancel closes without saving, so its
            // edits are discarded.
            SaveInformation();
            this.Close();
        }

        /// <summary>
        /// Close window when cancel button is pressed.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens a modeless instance; centering happens in Window_Loaded once it is shown.
        /// </summary>
        public static void Show(Window newmyP, TYPE newType)
        {
            UserWindow userWindow = new UserWindow(newmyP,newType);
            userWindow.Show();
        }

        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            // Saving comes first, so the typed number is stored under "licensenumber" even if it
            // fails validation.
            SaveInformation();
            // Trimmed and passed by ref, so Check may replace it with a rewritten form before Save
            // receives it.
            string number = this.LicenseNumber.Text.Trim();
            if (Extra.LicenseNumber.Check(ref number))
            {
                if (Extra.LicenseNumber.Save(number))
                {
                    // Reloads the box from Info so it shows the value as stored after Save.
                    this.LicenseNumber.Text = Info.get("licensenumber");
                    MessageBox.ShowMe(this, strings.LicenseNumberIsOK);
                }
                else
                {
                    MessageBox.ShowMe(this, strings.CouldNotSaveLicenseNumber);
                }
            }
            else
            {
                MessageBox.ShowMe(this, strings.InvalidLicenseNumber);
            }

        }

        private void CopyToEditorButton_Click(object sender, RoutedEventArgs e)
        {
            // Restored to the platform line break, since the newLine field may have been changed
            // earlier.
            newLine = Environment.NewLine;
            SaveInformation();
            try
            {
                string companyname = Info.get("companyname").Trim();
                string username = Info.get("username").Trim();
                // Both names are trimmed before the length check: the supplier needs at least 3
                // characters and the user name at least 5, so "Bob" is rejected; returning here
                // keeps the window open.
                if (companyname.Length < 3)
                {
                    MessageBox.ShowMe(this, strings.CompanyNameToShortToShort);
                    return;
                }
                if (username.Length < 5)
                {
                    MessageBox.ShowMe(strings.UserNameToShortToShort);
                    return;
                }
                string strTempFileName   = "";
                string registerInformation = saveInformationToString();

                // GetTempFileName creates an empty file with a unique name, and the StreamWriter
                // then overwrites it with the report.
                strTempFileName = Path.GetTempFileName();
                StreamWriter written = new StreamWriter(strTempFileName);

                written.WriteLine(registerInformation);
                written.Close();
                // Notepad opens the file so the user can copy or print the report.
                System.Diagnostics.Process.Start("notepad.exe", strTempFileName);
            }
            catch
            {
            }
            // Reached after a successful export or a swallowed exception; the validation failures
            // above return early and keep the window open.
            this.Close();
        }

        private void CopyToEMailButton_Click(object sender, RoutedEventArgs e)
        {
            string str = "";
            // Sets newLine to an encoded carriage return and line feed before the record is built.
            newLine = "%0D%0A";
            SaveInformation();

            // The record is built from Info before the fields are checked, so the checks below
            // decide whether it is sent at all.
            string text = CreateRegistrationString();

            str = "";
            // These checks test the raw stored values without trimming, so a field holding only
            // spaces passes; the address passes if any one of its three lines is filled.
            if (Info.get("username").Length < 1) str = str + strings.UserName + " ";
            if (Info.get("usercompanyname").Length < 1) str = str + strings.CompanyName + " ";
            if ((Info.get("useraddress1").Length < 1) && (Info.get("useraddress2").Length < 1) && (Info.get("useraddress3").Length < 1)) str = str + strings.Address + " ";
            if (Info.get("usercountry").Length < 1) str = str + strings.Country + " ";
            if (Info.get("userphonenumber").Length < 1) str = str + strings.PhoneNumber + " ";
            if (Info.get("useremail").Length < 1) str = str + strings.EMail + " ";
            if (Info.get("companyname").Length < 1) str = str + strings.Supplier + " ";

            // When any required field is empty, the error lists every missing label and the window
            // stays open.
            if (str.Length>0)
            {
                str = strings.Error + " " + strings.TheFollowingMayNotEmpty + ": " + str;
                MessageBox.ShowMe(str,strings.Error);
            }
            else
            {
                try
                {
                    string companyname = Info.get("companyname").Trim();
                    string username = Info.get("username").Trim();
                    // The trimmed length limits also apply here, after the empty-field check.
                    if (companyname.Length < 3)
                    {
                        MessageBox.ShowMe(strings.CompanyNameToShortToShort);
                        return;
                    }
                    if (username.Length < 5)
                    {
                        MessageBox.ShowMe(strings.UserNameToShortToShort);
                        return;
                    }
                    // Uses the supplier's registration address, falling back to the general
                    // company e-mail when none is stored.
                    string destionation = Info.get("companyregisteremail");
                    if (destionation.Length < 1)
                    {
                        destionation = Info.get("companyemail");
                    }
                    // Only the body is passed through Uri.EscapeDataString; the mailto URL is
                    // handed to Process.Start, which opens it with the system's default mail
                    // handler.
                    System.Diagnostics.Process.Start(string.Format("mailto:{0}?subject={1}&body={2}", destionation, "Easylink registration", Uri.EscapeDataString(text)));
                }
                catch
                {
                    // A failure to start the mail handler is reported, and the window still closes
                    // below.
                    Message.Stdout.PrintCritical(strings.CouldNotSendEmail, Message.CHANNEL.STDOUTGUI);
                }
                this.Close();
            }
       }
   }
}
