/*
 * Shows a modal dialog with up to two message lines, two labelled input boxes and three buttons
 * whose captions and results depend on the requested TYPE. The static ShowMe overloads create a
 * window and hand off to ShowMeL. ShowMeL replaces null arguments with empty strings, hides empty
 * message labels, lays out the buttons, blocks in ShowDialog and returns the result recorded by
 * the clicked button's handler. Closing the window without a button leaves the CANCEL value set
 * before showing. Entered text is read afterwards with getInputLine1 and getInputLine2, which
 * needs a caller that holds the instance, that is, one that calls ShowMeL directly instead of the
 * static ShowMe.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Media;

namespace EasyLink.Extra
{
    public partial class TwoLineInputWindow : Window
    {
        public enum RESULTBUTTON
        {
            OK,
            CANCEL,
            YES,
            NO
        }
        public enum TYPE
        {
            OK,
            OKCANCEL,
            YESNO,
            YESNOCANCEL
        }

        /// <summary>
        /// Optional owner window, passed to the centring helper.
        /// </summary>
        Window myP = null;
        /// <summary>
        /// Static, so the last result is shared by every instance; ShowMeL resets it to CANCEL
        /// before each showing.
        /// </summary>
        static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;
        /// <summary>
        /// Result that each of the three buttons reports when clicked, assigned per TYPE in
        /// ShowMeL.
        /// </summary>
        public RESULTBUTTON pressedButton1 = RESULTBUTTON.CANCEL;
        public RESULTBUTTON pressedButton2 = RESULTBUTTON.CANCEL;
        public RESULTBUTTON pressedButton3 = RESULTBUTTON.CANCEL;

        public TwoLineInputWindow(Window newmyP = null)
        {
            myP = newmyP;
            InitializeComponent();
            // The background brush is applied only when an image is available; otherwise the XAML
            // background stays.
            if (Information.Directories.GetBackgroundImage() != null) this.Background = new ImageBrush(Information.Directories.GetBackgroundImage());
        }

        public void SetPosition()
        {
            Information.Default.SetPositionCenter(this, myP);
        }

        public RESULTBUTTON ShowMeL(string Title, string messagelabel1, string messagelabel2, string inputlabel1, string input1default = null, string inputlabel2 = null, string input2default= null, TYPE MessageType = TYPE.OK)
        {
            bool createDialog = true;
            if (Title == null) Title = "";
            if (messagelabel1 == null) messagelabel1 = "";
            if (messagelabel2 == null) messagelabel2 = "";
            if (inputlabel1 == null) inputlabel1 = "";
            if (input1default == null) input1default = "";
            if (inputlabel2 == null) inputlabel2 = "";
            if (input2default == null) input2default = "";
            // An empty title removes the title bar altogether by switching to a borderless style.
            if (Title.Length > 0)
            {
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.Title = Title;
            }
            else
            {
                this.WindowStyle = System.Windows.WindowStyle.None;
            }
            // Empty message labels are collapsed so they take no space in the layout.
            if (messagelabel1.Length > 0)
            {
                MessageLabel1.Content = messagelabel1;
            }
            else
            {
                MessageLabel1.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (messagelabel2.Length > 0)
            {
                MessageLabel2.Content = messagelabel2;
            }
            else
            {
                MessageLabel2.Visibility = System.Windows.Visibility.Collapsed;
            }
            MessageLineLabel1.Content = inputlabel1;
            MessageLine1.Focus();
            MessageLine1.Text = input1default;
            MessageLineLabel2.Content = inputlabel2;
            MessageLine2.Text = input2default;

            // All buttons start visible and each TYPE hides the ones it does not use, hiding
            // instead of collapsing so the remaining buttons keep their positions.
            button1.Visibility = System.Windows.Visibility.Visible;
            button2.Visibility = System.Windows.Visibility.Visible;
            button3.Visibility = System.Windows.Visibility.Visible;
            pressedButton = RESULTBUTTON.CANCEL;

            // TYPE.OK uses only the middle button; the two-button types use the outer buttons;
            // YESNOCANCEL uses all three. In each case IsDefault lets Enter trigger the first
            // listed choice.
            if (MessageType == TYPE.OK)
            {
                button1.Visibility = System.Windows.Visibility.Hidden;
                button2.Content = strings.OK;
                pressedButton2 = RESULTBUTTON.OK;
                button2.IsDefault = true;
                button3.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (MessageType == TYPE.OKCANCEL)
            {
                button1.Content = strings.OK;
                pressedButton1 = RESULTBUTTON.OK;
                button1.IsDefault = true;
                button2.Visibility = System.Windows.Visibility.Hidden;
                button3.Content = strings.CANCEL;
                pressedButton3 = RESULTBUTTON.CANCEL;
            }
            else if (MessageType == TYPE.YESNO)
            {
                button1.Content = strings.YES;
                pressedButton1 = RESULTBUTTON.YES;
                button1.IsDefault = true;
                button2.Visibility = System.Windows.Visibility.Hidden;
                button3.Content = strings.NO;
                pressedButton3 = RESULTBUTTON.NO;
            }
            else if (MessageType == TYPE.YESNOCANCEL)
            {
                button1.Content = strings.YES;
                pressedButton1 = RESULTBUTTON.YES;
                button1.IsDefault = true;
                button2.Content = strings.NO;
                pressedButton2 = RESULTBUTTON.NO;
                button3.Content = strings.CANCEL;
                pressedButton3 = RESULTBUTTON.CANCEL;
            }
            else
            {
                // A TYPE value outside the four handled ones shows nothing and returns CANCEL.
                createDialog = false;
            }
            if (createDialog)
            {
                this.ShowDialog();
            }
            return pressedButton;
        }

        public static RESULTBUTTON ShowMe(Window parent, string Title, string messagelabel1, string messagelabel2, string inputlabel1, string input1default = null, string inputlabel2 = null, string input2default = null, TYPE MessageType = TYPE.OK)
        {
            var dlg = new TwoLineInputWindow(parent);
            return dlg.ShowMeL(Title, messagelabel1, messagelabel2, inputlabel1, input1default, inputlabel2, input2default, MessageType);
        }

        public static RESULTBUTTON ShowMe(string Title, string messagelabel1, string messagelabel2, string inputlabel1, string input1default = null, string inputlabel2 = null, string input2default = null, TYPE MessageType = TYPE.OK)
        {
            // Any exception while building or showing the dialog is swallowed and reported as
            // CANCEL.
            try
            {
                return ShowMe(null, Title, messagelabel1, messagelabel2, inputlabel1, input1default, inputlabel2, input2default, MessageType);
            }
            catch
            {
                return RESULTBUTTON.CANCEL;
            }
        }

        public string getInputLine1()
        {
            // Hides the window and returns the whole content of the first input box by selecting
            // all of it and reading the selection.
            this.Hide();
            MessageLine1.SelectAll();
            return MessageLine1.SelectedText;
        }

        public string getInputLine2()
        {
            this.Hide();
            MessageLine2.SelectAll();
            return MessageLine2.SelectedText;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Each click handler records the result assigned to its button in ShowMeL, and closing
            // ends ShowDialog so ShowMeL can return that result.
            pressedButton = pressedButton1;
            this.Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = pressedButton2;
            this.Close();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = pressedButton3;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Positions the window once it has loaded, passing myP, which may be null, as the
            // reference.
            SetPosition();
        }
    }
}
