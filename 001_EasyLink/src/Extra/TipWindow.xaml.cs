using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;



using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Extra;


namespace EasyLink.Extra
{	
	/// <summary>
	/// Interaction logic for TipWindow.xaml
	/// </summary>
	
	public partial class TipWindow : Window
	{
		public enum RESULTBUTTON
		{
			OK,
			CANCEL,
			YES,
			NO
		}

		/// <summary>
		/// Static and shared by every tip; Window_Loaded resets it to CANCEL so a
		/// closed-by-title-bar dialog returns CANCEL.
		/// </summary>
		private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;

		/// <summary>
		/// Per-instance mapping from each of the three buttons to its result; Window_Loaded fills
		/// them according to MessageType.
		/// </summary>
		public RESULTBUTTON pressedButton1 = RESULTBUTTON.CANCEL;
		public RESULTBUTTON pressedButton2 = RESULTBUTTON.CANCEL;
		public RESULTBUTTON pressedButton3 = RESULTBUTTON.CANCEL;

		public enum TYPE
		{
			OK,
			OKCANCEL,
			YESNO,
			YESNOCANCEL
		}

		Window myP=null;

		public TYPE MessageType = TYPE.OK;
		private string id="";

		public bool DoNotShow=true;
		
		public TipWindow(Window newmyP)
		{
			myP=newmyP;
			InitializeComponent();

			this.Background = new ImageBrush(Information.Directories.GetBackgroundImage());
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

		#region public RESULTBUTTON ShowMeL(Window parent, string newid, string str, bool DialogType, bool check, TYPE newMessageType)
		/// <summary>Show a Tip-Window</summary>
		/// <param name="parent">The Parent Window</param>
		/// <param name="newid">The ID of the Tip</param>
		/// <param name="str">The message itself</param>
		/// <param name="DialogType">Type of window</param>
		/// <remarks>
		/// <list type = "bullet">
		/// <item><description>If <param refer = "DialogType"/> is set to true the windows is shown as Dialog window</description></item>
		/// <item><description>If <param refer = "DialogType"/> is set to false the window is shown normally</description></item>
		/// </list>
		/// </remarks>
		public RESULTBUTTON ShowMeL(
									Window parent, 
		                            string newid, 
		                            string str, 
		                            bool DialogType=false, 
		                            bool check=true,
		                            TYPE newMessageType = TYPE.OK)
		{
			// The stored key is "Tip_" plus the caller's ID under the "Tip" section; the same key
			// is written by SetDoNotShow.
			id = "Tip_" + newid;
			string myTip = Registry.get(id,"Tip");
			
			if (myTip==null) myTip="";
			// A stored "yes" in any case or with spaces suppresses the tip; nothing is shown and
			// CANCEL is returned.
			if (myTip.Trim().ToLower().Equals("yes"))
			{
				DoNotShow=true;
				return RESULTBUTTON.CANCEL;
			}
			
			myP=parent;
			MessageType=newMessageType;
			
			TipTextLabel.Text = str;
			
			// Setting IsChecked fires the Checked or Unchecked handler, so the chosen default is
			// written to the registry as soon as the tip is shown.
			DoNotShowButton.IsChecked = check;
			if (DialogType)
			{
				ShowDialog();
				
				return pressedButton;
			}
			else 
			{
				// A non-modal tip returns CANCEL at once; the button pressed later is not reported
				// to the caller.
				Show();
				return RESULTBUTTON.CANCEL;
			}
		}
		#endregion
		#region public static RESULTBUTTON ShowMe(Window parent, string newid, string str, bool DialogType, bool check, TYPE newMessageType)
		/// <summary>Show a Tip-Window</summary>
		/// <param name="parent">The Parent Window</param>
		/// <param name="newid">The ID of the Tip</param>
		/// <param name="str">The message itself</param>
		/// <param name="DialogType">Type of window</param>
		/// <remarks>
		///  ShowMe can be used to show the Tip-Window without the creation of a TipWindow-Object.
		///  The function returns the value of the clicked Button
		/// </remarks>
		/// <returns>See remarks</returns>
		public static RESULTBUTTON ShowMe(  Window parent, 
		                             string newid,
		                             string str, 
		                             bool DialogType = false,
		                             bool check=true,
		                             TYPE newMessageType = TYPE.OK )
		{
			TipWindow newWin = new TipWindow(parent);
			
			return newWin.ShowMeL(parent,newid, str, DialogType, check, newMessageType);
		}
		#endregion

		/// <summary>Recalculate the window position when window is loaded</summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SetPosition();
			
			pressedButton=RESULTBUTTON.CANCEL;
			// In the OK layout only the middle button is visible, so a single button appears
			// centred under the text.
			if (MessageType == TYPE.OK)
			{
				Button1.Visibility=System.Windows.Visibility.Collapsed;
				Button2.Visibility=System.Windows.Visibility.Visible;
				Button3.Visibility=System.Windows.Visibility.Collapsed;

				Button2.Content=strings.OK;
				pressedButton2=RESULTBUTTON.OK;

				Button2.IsDefault =true;
			}
			else if (MessageType == TYPE.OKCANCEL)
			{
				Button1.Visibility=System.Windows.Visibility.Visible;
				Button2.Visibility=System.Windows.Visibility.Collapsed;
				Button3.Visibility=System.Windows.Visibility.Visible;

				Button1.Content=strings.OK;
				pressedButton1=RESULTBUTTON.OK;
				Button1.IsDefault =true;

				Button3.Content=strings.CANCEL;
				pressedButton3 = RESULTBUTTON.CANCEL;
			}
			else if (MessageType == TYPE.YESNO)
			{
				Button1.Visibility=System.Windows.Visibility.Visible;
				Button2.Visibility=System.Windows.Visibility.Collapsed;
				Button3.Visibility=System.Windows.Visibility.Visible;

				Button1.Content=strings.YES;
				pressedButton1=RESULTBUTTON.YES;
				Button1.IsDefault =true;

				Button3.Content=strings.NO;
				pressedButton3 = RESULTBUTTON.NO;
			}
			else if (MessageType == TYPE.YESNOCANCEL)
			{
				Button1.Visibility=System.Windows.Visibility.Visible;
				Button2.Visibility=System.Windows.Visibility.Visible;
				Button3.Visibility=System.Windows.Visibility.Visible;

				Button1.Content=strings.YES;
				pressedButton1=RESULTBUTTON.YES;
				Button1.IsDefault =true;

				Button2.Content=strings.NO;
				pressedButton2 = RESULTBUTTON.NO;

				Button3.Content=strings.CANCEL;
				pressedButton3 = RESULTBUTTON.CANCEL;
			}
		}

		private void Button1_Click(object sender, RoutedEventArgs e)
		{
			pressedButton=pressedButton1;
			// The checkbox state is saved again on every button, so the final state is stored even
			// if the handlers did not fire.
			SetDoNotShow(DoNotShowButton.IsChecked.Value);
			Close();
		}

		private void Button2_Click(object sender, RoutedEventArgs e)
		{
			pressedButton=pressedButton2;
			SetDoNotShow(DoNotShowButton.IsChecked.Value);
			Close();
		}

		private void Button3_Click(object sender, RoutedEventArgs e)
		{
			pressedButton=pressedButton3;
			SetDoNotShow(DoNotShowButton.IsChecked.Value);
			Close();
		}

		private void DoNotShowButton_Checked(object sender, RoutedEventArgs e)
		{
			SetDoNotShow(true);
		}

		private void DoNotShowButton_Unchecked(object sender, RoutedEventArgs e)
		{
			SetDoNotShow(false);
		}

		public void SetDoNotShow(bool set)
		{

			if (set)
			{
				// An empty ID means ShowMeL was not called, so nothing is written to the registry.
				if (!id.Equals(""))
				{
					Registry.set(id,"Yes",Info.TYPE.USER,"Tip");
				}
			}
			else
			{
				if (!id.Equals(""))
				{
					// Unchecking writes an empty string rather than deleting the key; ShowMeL
					// treats this as "show".
					Registry.set(id,"",Info.TYPE.USER,"Tip");
				}
			}
			
			DoNotShow = set;
			return;
		}
	}
}
