/*
 * Shows a WPF dialog with up to three message lines, an optional icon, an optional text input line
 * and one to three buttons, and reports which button was pressed. ShowMe creates a new window on
 * each call. ShowMeL then sets up that window, maps each button to a RESULTBUTTON value and blocks
 * in ShowDialog. The click handlers copy the mapped value into a static result field and close the
 * window, and ShowMeL returns that field once ShowDialog returns. The typed text is read
 * afterwards with getInputLine on the same instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Windows.Threading;

namespace EasyLink.Extra
{
    /// <summary>
    /// Logika interakcji dla klasy MessageBox.xaml
    /// </summary>


    public partial class MessageBox : Window
    {
        public enum RESULTBUTTON { OK, CANCEL, YES, NO };
        public enum IMAGE { NONE, QUESTION, WARNING, ERROR };
        public enum TYPE { OK, OKCANCEL, YESNO, YESNOCANCEL };

        /// <summary>
        /// This field is static, so every instance shares it. ShowMeL resets it to CANCEL before
        /// showing, so closing the window without a button returns CANCEL. So does a type that
        /// shows no dialog. Two dialogs open at the same time write to this same field.
        /// </summary>
        private static MessageBox.RESULTBUTTON pressedButton = MessageBox.RESULTBUTTON.CANCEL;

        private System.Windows.Window myP = null;
        /// <summary>
        /// Holds the result for each button, set by ShowMeL for the current TYPE. A button that the
        /// type does not assign keeps CANCEL.
        /// </summary>
        public MessageBox.RESULTBUTTON pressedButton1 = MessageBox.RESULTBUTTON.CANCEL;
        public MessageBox.RESULTBUTTON pressedButton2 = MessageBox.RESULTBUTTON.CANCEL;
        public MessageBox.RESULTBUTTON pressedButton3 = MessageBox.RESULTBUTTON.CANCEL;

        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }

        /// <summary>
        /// myP is the window the dialog is centered on. It is null when the dialog comes from the
        /// ShowMe overload without a parent. The background image is applied only when one is
        /// returned.
        /// </summary>
        public MessageBox(System.Windows.Window newmyP)
        {
            myP = newmyP;
            InitializeComponent();
            if (EasyLink.Information.Directories.GetBackgroundImage() != null) this.Background = new ImageBrush(EasyLink.Information.Directories.GetBackgroundImage());
        }

        public MessageBox.RESULTBUTTON ShowMeL(string message, string title = "", string defaultMess = null, MessageBox.TYPE MessageType = MessageBox.TYPE.OK, MessageBox.IMAGE imageType = MessageBox.IMAGE.NONE)
        {
            bool showDialog = true;

            if (message == null) message = "";
            if (title == null) title = "";

            // An empty title removes the window frame completely. Otherwise the window gets a
            // normal border with the title.
            if (title.Length < 1)
            {
                this.WindowStyle = System.Windows.WindowStyle.None;
            }
            else
            {
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.Title = title;
            }

            MessageImage.Visibility = System.Windows.Visibility.Collapsed;
            if (imageType == MessageBox.IMAGE.QUESTION)
            {
                MessageImage.Visibility = System.Windows.Visibility.Visible;
                MessageImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Question.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            else if (imageType == MessageBox.IMAGE.WARNING)
            {
                MessageImage.Visibility = System.Windows.Visibility.Visible;
                MessageImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            else if (imageType == MessageBox.IMAGE.ERROR)
            {
                MessageImage.Visibility = System.Windows.Visibility.Visible;
                MessageImage.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }

            if (message == null)
            {
                MessageLabel.Visibility = System.Windows.Visibility.Collapsed;
                MessageLabel2.Visibility = System.Windows.Visibility.Collapsed;
                MessageLabel3.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                // Splits the message on carriage returns into up to three labels, and drops any
                // lines after the third. When lines are joined with "\r\n", each later piece
                // starts with '\n', which Trim removes. Example: "A\r\nB" gives "A" and "B", and
                // the third label is collapsed.
                string[] messages = message.Split('\r');

                if (messages.Length < 3) MessageLabel3.Visibility = System.Windows.Visibility.Collapsed;
                else MessageLabel3.Content = messages[2].Trim();

                if (messages.Length < 2) MessageLabel2.Visibility = System.Windows.Visibility.Collapsed;
                else MessageLabel2.Content = messages[1].Trim();

                MessageLabel.Content = messages[0].Trim();
            }

            // A non-null defaultMess shows the input line filled with that text. Null hides the
            // input line.
            if (defaultMess == null)
            {
                MessageLine.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                MessageLine.Focus();
                MessageLine.Text = defaultMess;
            }

            // All three buttons are made visible first so that settings from an earlier call on
            // the same instance do not carry over. Each type then hides the buttons it does not
            // use with Hidden rather than Collapsed, which keeps their layout space so the other
            // buttons stay in place.
            button1.Visibility = System.Windows.Visibility.Visible;
            button2.Visibility = System.Windows.Visibility.Visible;
            button3.Visibility = System.Windows.Visibility.Visible;

            pressedButton = MessageBox.RESULTBUTTON.CANCEL;
            // OK shows only the middle button. OKCANCEL and YESNO use the two outer buttons, and
            // YESNOCANCEL uses all three. IsDefault makes the first visible button respond to
            // Enter.
            if (MessageType == MessageBox.TYPE.OK)
            {
                button1.Visibility = System.Windows.Visibility.Hidden;
                button2.Content = strings.OK;
                pressedButton2 = MessageBox.RESULTBUTTON.OK;
                button2.IsDefault = true;
                button3.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (MessageType == MessageBox.TYPE.OKCANCEL)
            {
                button1.Content = strings.OK;
                pressedButton1 = MessageBox.RESULTBUTTON.OK;
                button1.IsDefault = true;
                button2.Visibility = System.Windows.Visibility.Hidden;
                button3.Content = strings.CANCEL;
                pressedButton3 = MessageBox.RESULTBUTTON.CANCEL;
            }
            else if (MessageType == MessageBox.TYPE.YESNO)
            {
                button1.Content = strings.YES;
                pressedButton1 = MessageBox.RESULTBUTTON.YES;
                button1.IsDefault = true;
                button2.Visibility = System.Windows.Visibility.Hidden;
                button3.Content = strings.NO;
                pressedButton3 = MessageBox.RESULTBUTTON.NO;
            }
            else if (MessageType == MessageBox.TYPE.YESNOCANCEL)
            {
                button1.Content = strings.YES;
                pressedButton1 = MessageBox.RESULTBUTTON.YES;
                button1.IsDefault = true;
                button2.Content = strings.NO;
                pressedButton2 = MessageBox.RESULTBUTTON.NO;
                button3.Content = strings.CANCEL;
                pressedButton3 = MessageBox.RESULTBUTTON.CANCEL;
            }
            else
            {
                // An enum value outside the four known types skips the dialog, so the method
                // returns the CANCEL set above.
                showDialog = false;
            }


            if (showDialog)
            {
                // Blocks until the window closes. The click handlers set pressedButton before
                // calling Close, so the value returned below reflects the click.
                this.ShowDialog();
            }

            return pressedButton;
        }

        public static MessageBox.RESULTBUTTON ShowMe(System.Windows.Window parent, string message, string title = "", string defaultMess = null, MessageBox.TYPE MessageType = MessageBox.TYPE.OK, MessageBox.IMAGE imageType = MessageBox.IMAGE.NONE)
        {
            MessageBox mess = new MessageBox(parent);
            return mess.ShowMeL(message, title, defaultMess, MessageType, imageType);
        }

        /// <summary>
        /// Any exception thrown while creating or showing the window is swallowed and returned as
        /// CANCEL.
        /// </summary>
        public static MessageBox.RESULTBUTTON ShowMe(string message, string title = "", string defaultMess = null, MessageBox.TYPE MessageType = MessageBox.TYPE.OK, MessageBox.IMAGE imageType = MessageBox.IMAGE.NONE)
        {
            try
            {
                return ShowMe(null, message, title, defaultMess, MessageType, imageType);
            }
            catch
            {
                return MessageBox.RESULTBUTTON.CANCEL;
            }
        }


        /// <summary>
        /// Hides the window and returns the whole input text by selecting all of it and reading the
        /// selection. It is called on the instance after ShowMeL returns, which requires the
        /// constructor and ShowMeL rather than the static ShowMe overloads.
        /// </summary>
        public string getInputLine()
        {
            this.Hide();
            MessageLine.SelectAll();
            return MessageLine.SelectedText;
        }

        /// <summary>
        /// Copies this button's mapped result into the shared static field before closing, because
        /// ShowMeL returns the static field.
        /// </summary>
        private void button1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            pressedButton = pressedButton1;
            this.Close();
        }

        private void button2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            pressedButton = pressedButton2;
            this.Close();
        }

        private void button3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            pressedButton = pressedButton3;
            this.Close();
        }

        /// <summary>
        /// Centers the window on myP once it has loaded.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SetPosition();
        }
    }
}
