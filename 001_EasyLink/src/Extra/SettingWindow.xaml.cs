/*
 * Shows a modal settings dialog. The constructor reads each stored value with Info.get, fills the
 * controls, and records which language was selected on opening. The OK handler writes the values
 * back at USER level with Info.set and then closes the dialog. ShowMe blocks until the dialog
 * closes and returns the static pressedButton that the button handlers set. A language change the
 * user agrees to restart for, or a factory reset, makes ShowMe return RESTART.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Extra;


namespace EasyLink.Extra
{
	/// <summary>Interaction logic for SettingWindow.xaml/// </summary>
	public partial class SettingWindow : Window
	{
		/// <summary>
		/// Result reported by ShowMe: OK after saving, CANCEL when nothing was saved, RESTART when
		/// the caller should restart the application.
		/// </summary>
		public enum RESULTBUTTON
		{
			OK,
			CANCEL,
			RESTART
		}

		/// <summary>
		/// Static, so every instance shares it. It holds whatever value was last assigned, and
		/// ShowMe reads it after ShowDialog returns.
		/// </summary>
		private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;

		/*
		 * Build the Language Dropdow-List
		 *  I have to do this because I cannot set the language during compiling, because the
		 * files vorf translation can not be included
		 */
		private void addLanguage(Information.Default.SupportedLanguages_t myLanguage, string defLanguage)
		{
			// Builds one combobox entry as a horizontal panel holding the flag image and then the
			// language name.
			StackPanel    panel      = new StackPanel();
			Image             image      = new Image();
			TextBlock         textBlock  = new TextBlock();
			ComboBoxItem      cbItem     = new ComboBoxItem();
			
			panel.Orientation = Orientation.Horizontal;
			panel.Children.Add(image);
			
			textBlock.Text = myLanguage.LanguageText;
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			
			/*
			 * Load the language flag icon
			 */
			string        myIconName = "";
			// The flag path is the flag directory, a separator and IconName. It must be absolute,
			// because the Uri constructor throws UriFormatException for a relative path with
			// UriKind.Absolute.
			myIconName = Info.get("flagdir","",null)+ System.IO.Path.DirectorySeparatorChar+ myLanguage.IconName;
			image.Source = new BitmapImage(new Uri(myIconName,UriKind.Absolute));
			image.Margin=new Thickness(4);
			
			textBlock.VerticalAlignment = VerticalAlignment.Center;
			
			panel.Children.Add(textBlock);
			
			cbItem.Content = panel;
			// The ISO name is kept in Tag, so the constructor and the OK handler can tell which
			// language is selected without depending on the displayed text.
			cbItem.Tag     = myLanguage.ISOName;
			LanguageCombobox.Items.Add(cbItem);
			
			// Selects the item just added if it matches the stored language. If no language
			// matches, SelectedIndex stays -1.
			if (myLanguage.ISOName.Equals(defLanguage))
			{
				LanguageCombobox.SelectedIndex = LanguageCombobox.Items.Count -1;
			}

			// Logo and background do not depend on the language, so setting them on every call
			// leaves the same result.
			LogoImage.Source = (ImageSource)Information.Directories.GetLogoImage();                   
			LogoImage.Stretch = System.Windows.Media.Stretch.Uniform; 

			this.Background = new ImageBrush(Information.Directories.GetBackgroundImage());
		}
		/*
		 * local variables
		 */
		Window myP=null;
		/// <summary>
		/// ISO tag selected when the dialog opened. OK compares the new selection against it to
		/// detect a language change.
		/// </summary>
		string OriginalLanguage="";
		
		public SettingWindow(Window newmyP)
		{
			// Must run before any named control is accessed.
			InitializeComponent();
			myP = newmyP;
						    
			/*
			 * check the Splash screen setting
			 */
			ShowSplashScreen.IsChecked = true;
			// The stored flags are negative, so "yes" means the option is off. This comparison
			// trims and ignores case. A missing key defaults to "yes", so the splash screen shows
			// as off.
			if (Info.get("nosplash","yes",null).Trim().ToLower().Equals("yes"))  ShowSplashScreen.IsChecked = false;
			
			/*
			 * check the setting for the network traffic
			 */
			CheckForBanner.IsChecked = true;
			// These comparisons are exact, so only "Yes" turns a box off. A missing key defaults
			// to "Yes", so the box shows unchecked.
			if (Info.get("nosearchbanner","Yes",null).Equals("Yes"))             CheckForBanner.IsChecked = false;
			
			CheckForUpdates.IsChecked = true;
			if (Info.get("nosearchupdates","Yes",null).Equals("Yes"))            CheckForUpdates.IsChecked = false;
			
			CheckForInformation.IsChecked = true;
			if (Info.get("nosearchinformation","Yes",null).Equals("Yes"))        CheckForInformation.IsChecked = false;
			
			AllowNetworkContact.IsChecked = true;
			// When network access is off, the three dependent boxes are disabled, the same as
			// AllowNetworkContact_Unchecked does.
			if (Info.get("nonetworkaccess","Yes",null).Equals("Yes"))
			{
				AllowNetworkContact.IsChecked = false;
				CheckForBanner.IsEnabled=false;
				CheckForUpdates.IsEnabled=false;
				CheckForInformation.IsEnabled=false;
			}

			/*
			 * Directoris
			 */
			SummaryDirectory.Text = Info.get("summarydir","",null);
			DataDirectory.Text    = Info.get("datatopdir","",null);
			
			/*
			 * Language
			 */
			string myLanguage=Info.get("language","en-GB",null);
			Information.Default.SupportedLanguages_t[] mySL = Information.Default.GetSupportedLanguages();
			
			foreach (Information.Default.SupportedLanguages_t tmp in mySL)
			{
				addLanguage(tmp,myLanguage);
			}
			
			// Reads the Tag of the item addLanguage selected to record the starting language.
			OriginalLanguage= (string)((ComboBoxItem)LanguageCombobox.Items.GetItemAt(LanguageCombobox.SelectedIndex)).Tag;
			
			/*
			 * Temperatur
			 */
			TemperatureCombobox.Items.Add(strings.Default);
			TemperatureCombobox.Items.Add(strings.Celsius);
			TemperatureCombobox.Items.Add(strings.Fahrenheit);
			
			// Index order matches the Add calls: 0 Default, 1 Celsius, 2 Fahrenheit. The OK
			// handler maps these indices back to strings.
			TemperatureCombobox.SelectedIndex = 0;
			
			// A missing key defaults to Celsius, so index 1 is selected.
			if      (Info.get("temperature",strings.Celsius,null).Equals(strings.Celsius))    TemperatureCombobox.SelectedIndex = 1;
			else if (Info.get("temperature",strings.Celsius,null).Equals(strings.Fahrenheit)) TemperatureCombobox.SelectedIndex = 2;
			
			/*
			 * Distanze
			 */
			DistanceCombobox.Items.Add(strings.Default);
			DistanceCombobox.Items.Add(strings.Metric);
			DistanceCombobox.Items.Add(strings.Imperial);
			
			DistanceCombobox.SelectedIndex = 0;
			
			// A missing key yields "", which matches neither string, so Default stays selected.
			if      (Info.get("distance","",null).Equals(strings.Metric))    DistanceCombobox.SelectedIndex = 1;
			else if (Info.get("distance","",null).Equals(strings.Imperial))  DistanceCombobox.SelectedIndex = 2;
			
			/*
			 * Resolution (Kanalbreite
			 */
			double          dtmp;
			
			// Items are formatted in the current culture, so 0.5 appears as "0,5" where the comma
			// is the decimal separator.
			dtmp=1    ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.5  ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.1  ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.05 ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.01 ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.005;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.001;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.0005 ;ResolutionCombobox.Items.Add(dtmp.ToString());
			dtmp=0.0001 ;ResolutionCombobox.Items.Add(dtmp.ToString());
			
			string mytmp=Info.get("resolution","0.01",null);
			dtmp=0.01;
			try
			{
				// Commas become dots so the invariant parse accepts either separator. If parsing
				// fails, dtmp keeps 0.01.
				mytmp = mytmp.Replace(',','.');
				dtmp=double.Parse(mytmp,System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			
			// The value is re-formatted in the current culture so it can match an item. For
			// example, a stored "0,05" parses to 0.05, becomes "0,05" under a German culture, and
			// selects index 3. If nothing matches, nothing is selected.
			mytmp = dtmp.ToString();
			for (int i=0;i<ResolutionCombobox.Items.Count;i++)
			{
				if (mytmp.Equals(ResolutionCombobox.Items[i]))
				{
					ResolutionCombobox.SelectedIndex =i;
					// This leaves the constructor, so any code added after the loop would be
					// skipped whenever a match is found.
					return;
				}
			}
		}
		
		/// <summary>Set the position of the window</summary>
		/// <remarks>
		/// The position of the window depends on the location of the parent window. This function reads out the 
		/// location and places this window in the middle of the parent window.
		/// </remarks>
		public void SetPosition()
		{
			Information.Default.SetPositionCenter(this,myP,true);
		}

		/// <summary>Recalculate the window position when window is loaded</summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SetPosition();
		}

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// All four flags are first reset to "No", and then only unchecked boxes set them to
			// "Yes", so each key ends as exactly Yes or No.
			Information.Info.set("nonetworkaccess","No",Information.Info.TYPE.USER,null);
			Information.Info.set("nosearchbanner","No"  ,Information.Info.TYPE.USER,null);
			Information.Info.set("nosearchinformation","No"  ,Information.Info.TYPE.USER,null);
			Information.Info.set("nosearchupdates","No"  ,Information.Info.TYPE.USER,null);

			// The (bool) casts assume two-state checkboxes; casting a null IsChecked throws
			// InvalidOperationException.
			if ((bool)ShowSplashScreen.IsChecked) Information.Info.set("nosplash","No",Information.Info.TYPE.USER,null);
			else                         Information.Info.set("nosplash","Yes",Information.Info.TYPE.USER,null);

			if ((bool)AllowNetworkContact.IsChecked==false) Information.Info.set("nonetworkaccess"         ,"Yes",Information.Info.TYPE.USER,null);

			if ((bool)CheckForBanner.IsChecked==false)      Information.Info.set("nosearchbanner"         ,"Yes",Information.Info.TYPE.USER,null);
			if ((bool)CheckForInformation.IsChecked==false) Information.Info.set("nosearchinformation"    ,"Yes",Information.Info.TYPE.USER,null);
			if ((bool)CheckForUpdates.IsChecked==false)     Information.Info.set("nosearchupdates"        ,"Yes",Information.Info.TYPE.USER,null);

			Information.Info.set("summarydir",SummaryDirectory.Text,Information.Info.TYPE.USER,null);
			Information.Info.set("datatopdir",DataDirectory.Text   ,Information.Info.TYPE.USER,null);
			
			// Set before the language check, so a confirmed restart can replace it with RESTART.
			pressedButton = RESULTBUTTON.OK;
			
			string newLanguage= (string)((ComboBoxItem)LanguageCombobox.Items.GetItemAt(LanguageCombobox.SelectedIndex)).Tag;
			if (newLanguage!=null)	
			{
				if (!newLanguage.Equals(OriginalLanguage))
				{
					try
					{
						// The new language is saved before the question is asked, so answering NO
						// still keeps it and the result stays OK.
						Information.Info.set("language",newLanguage,Information.Info.TYPE.USER,null);

						if (MessageBox.ShowMe(strings.ReStartApplicationLanguage,"",null,MessageBox.TYPE.YESNO) == MessageBox.RESULTBUTTON.YES)
						{
							pressedButton=RESULTBUTTON.RESTART;
						}
					}
					catch
					{
						// The failure is logged, and the remaining settings are still saved below.
						Stdout.PrintCritical(strings.ERRORCouldNotSetLanguage + " '" + newLanguage + "'",CHANNEL.STDOUT);
					}
				}
			}
			
			// An index of -1 matches none of these lines, so the temperature key is left as it
			// was.
			if (TemperatureCombobox.SelectedIndex==0) Information.Info.set("temperature",strings.Default,Information.Info.TYPE.USER,null);
			if (TemperatureCombobox.SelectedIndex==1) Information.Info.set("temperature",strings.Celsius,Information.Info.TYPE.USER,null);
			if (TemperatureCombobox.SelectedIndex==2) Information.Info.set("temperature",strings.Fahrenheit,Information.Info.TYPE.USER,null);
			
			if (DistanceCombobox.SelectedIndex==0)    Information.Info.set("distance",strings.Default,Information.Info.TYPE.USER,null);
			if (DistanceCombobox.SelectedIndex==1)    Information.Info.set("distance",strings.Metric,Information.Info.TYPE.USER,null);
			if (DistanceCombobox.SelectedIndex==2)    Information.Info.set("distance",strings.Imperial,Information.Info.TYPE.USER,null);
			
			// With no selection, resTmp is null. Replace then throws inside the try, and the value
			// falls back to 0.01.
			string resTmp=(string)ResolutionCombobox.SelectedItem;
			double Restmp;
			Restmp=0.01;

			try
			{
				resTmp = resTmp.Replace(',','.');
				Restmp = double.Parse(resTmp,System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			
			// The value is stored in invariant form, for example "0,005" is written as "0.005", so
			// the constructor can parse it in any culture.
			resTmp = Restmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
			
			Information.Info.set("resolution",resTmp,Information.Info.TYPE.USER,null);
			
			// Closing ends ShowDialog in ShowMe, which then returns pressedButton.
			Close();
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Cancel writes no settings. The extra-log flag is still changed, because its handlers
			// apply it immediately.
			pressedButton = RESULTBUTTON.CANCEL;
			Close();
		}

		/// <summary>
		/// Dependent checks are greyed out while network contact is off. Their checked state is
		/// kept and still saved on OK.
		/// </summary>
		private void AllowNetworkContact_Unchecked(object sender, RoutedEventArgs e)
		{
			CheckForBanner.IsEnabled=false;
			CheckForUpdates.IsEnabled=false;
			CheckForInformation.IsEnabled=false;
		}

		private void AllowNetworkContact_Checked(object sender, RoutedEventArgs e)
		{
			CheckForBanner.IsEnabled=true;
			CheckForUpdates.IsEnabled=true;
			CheckForInformation.IsEnabled=true;
		}

		/// <summary>
		/// The browser starts at the current text, and the text changes only when the user confirms
		/// with OK.
		/// </summary>
		private void ChoosDataDirButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog1.Description="";
			folderBrowserDialog1.ShowNewFolderButton=true;
			
			folderBrowserDialog1.SelectedPath = DataDirectory.Text;
			
			System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
			
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				DataDirectory.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		/// <summary>
		/// Same pattern as the data directory; nothing is stored until OK is pressed.
		/// </summary>
		private void ChoosSummaryDirButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			
			folderBrowserDialog1.Description="";
			folderBrowserDialog1.ShowNewFolderButton=true;
			
			folderBrowserDialog1.SelectedPath = SummaryDirectory.Text;
			
			System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
			
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				SummaryDirectory.Text = folderBrowserDialog1.SelectedPath;
			}
		}
		/// <summary>
		/// ShowDialog blocks until one of the handlers calls Close.
		/// </summary>
		public RESULTBUTTON ShowMe()
		{
			ShowDialog();
			return pressedButton;
		}

		private void FactoryResetButton_Click(object sender, RoutedEventArgs e)
		{
			// Only a NO answer cancels the reset; any other result goes ahead with it.
			if (MessageBox.ShowMe(strings.FactoryResetToolTip,"",null,MessageBox.TYPE.YESNO) == MessageBox.RESULTBUTTON.NO)	return;

			FactoryReset.DoFactoryReset();

			// RESTART tells the caller to restart after the reset. None of the edits in this
			// dialog are saved.
			pressedButton = RESULTBUTTON.RESTART;
			Close();
		}

		private void ExtraLogInfoCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			// Takes effect at once on the static LogFile flag, independent of OK or Cancel.
			EasyLink.Message.LogFile.IncludeExtraInformation = true;
		}

		private void ExtraLogInfoCheckbox_Unchecked(object sender, RoutedEventArgs e)
		{
			EasyLink.Message.LogFile.IncludeExtraInformation = false;
		}
	}
}
