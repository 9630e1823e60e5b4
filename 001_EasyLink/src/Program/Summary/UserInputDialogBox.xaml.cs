/*
 * Shows a modal WPF input dialog: it builds one label and text-box row per caller-supplied header,
 * adds an optional combo box, and returns which button closed it along with the edited texts and
 * the selected combo index. The static ShowMe creates an instance tied to a parent window and
 * hands off to ShowMeL, which lays out the controls, blocks in ShowDialog and reads the controls
 * back after the window closes. The button handlers write the static pressedButton before closing,
 * and ShowMeL reads it afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyLink.Program.Summary
{
    public partial class UserInputDialogBox : Window
    {
        public enum RESULTBUTTON { OK, CANCEL };
        public enum TYPE { OK,  };
        /// <summary>
        /// Static, so every instance shares it; ShowMeL resets it to CANCEL before each show, so
        /// closing the window without OK reports CANCEL.
        /// </summary>
        private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;

        private Label[] myLabel;
        private TextBox[] myTextBox;

        /// <summary>
        /// Parent window, used only to centre the dialog when it loads.
        /// </summary>
        private Window myP = null;
        private ComboBox myComboBox;

        public UserInputDialogBox(Window newmyP)
        {
            myP = newmyP;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Background = new ImageBrush(EasyLink.Information.Directories.GetBackgroundImage());
            SetPosition();
        }

        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }

        /// <summary>
        /// The header and defaultText arrays must have at least headerCnt entries, and comboText at
        /// least comboCnt. If headerCnt is positive, resultValue is allocated but filled only on
        /// OK, so after Cancel it holds nulls.
        /// </summary>
        public RESULTBUTTON ShowMeL(int headerCnt, string[] header, string[] defaultText, out string[] resultValue, int comboCnt, string comboTitle, string[] comboText, out int comboSelectIndex, string title = "", TYPE MessageType = TYPE.OK)
        {
            int i,row=0;
            resultValue = null;
            comboSelectIndex = -1;
            this.Title = title;

            myComboBox = new ComboBox();

            Grid myGrid = new Grid();

            // Column 0 holds the labels and column 1 the text boxes; both columns size to their
            // content.
            ColumnDefinition colCount = new ColumnDefinition();
            colCount.Width = new GridLength(1, GridUnitType.Auto);
            myGrid.ColumnDefinitions.Add(colCount);
            colCount = new ColumnDefinition();
            colCount.Width = new GridLength(1, GridUnitType.Auto);
            myGrid.ColumnDefinitions.Add(colCount);


            // For example, a headerCnt of 3 gives auto-height rows 0 to 2, each holding one label
            // and its text box.
            if (headerCnt > 0)
            {
                resultValue = new string[headerCnt];
                myLabel = new Label[headerCnt];
                myTextBox = new TextBox[headerCnt];
                //
                // add rows
                //
                for (i = 0; i < headerCnt; i++)
                {
                    RowDefinition rowCount = new RowDefinition();
                    rowCount.Height = new GridLength(1, GridUnitType.Auto);
                    myGrid.RowDefinitions.Add(rowCount);
                }

                for (i = 0; i < headerCnt; i++)
                {
                    // create the Label
                    myLabel[i] = new Label();
                    myLabel[i].Content = header[i];
                    myGrid.Children.Add(myLabel[i]);
                    Grid.SetColumn(myLabel[i], 0);
                    Grid.SetRow(myLabel[i], row);

                    // create the TextBox
                    myTextBox[i] = new TextBox();
                    // A null default shows as an empty box.
                    if (defaultText[i] != null)
                            myTextBox[i].Text = defaultText[i];
                    else
                        myTextBox[i].Text = "";

                    myGrid.Children.Add(myTextBox[i]);
                    Grid.SetColumn(myTextBox[i], 1);
                    Grid.SetRow(myTextBox[i], row);
                    row++;
                }
                // The generated grid is placed in the XAML-declared UserInput panel at cell (0,0).
                UserInput.Children.Add(myGrid);
                Grid.SetColumn(myGrid, 0);
                Grid.SetRow(myGrid, 0);
            }

            if (comboCnt > 0)
            {
                ComboBoxLabel.Content = comboTitle;
                for (i = 0; i < comboCnt; i++)
                {
                    ComboBoxBox.Items.Add(comboText[i]);
                }
                // The first item is preselected, so pressing OK without touching the combo returns
                // index 0.
                ComboBoxBox.SelectedIndex = 0;
            }
            else
            {
                    ComboBoxLabel.Visibility = Visibility.Collapsed;
                    ComboBoxBox.Visibility = Visibility.Collapsed;
            }


            // Reset here because the static value may still hold the previous dialog's result.
            pressedButton = RESULTBUTTON.CANCEL;
            // Blocks until a button handler or the window's own close ends the dialog.
            ShowDialog();
            //
            if(pressedButton==RESULTBUTTON.OK)
            {
                
                if (headerCnt > 0)
                {
                    // The text boxes keep their text after the window closes, so they can still be
                    // read here.
                    for (i = 0; i < headerCnt; i++)
                    {
                        resultValue[i] = new string(' ', 1);
                        resultValue[i] = myTextBox[i].Text;
                    }
                }
            }

            // The combo index is returned whichever button was pressed.
            if(ComboBoxBox!=null && comboCnt>0)
                comboSelectIndex = ComboBoxBox.SelectedIndex;

            return pressedButton;
        }
        
        
        
        public static RESULTBUTTON ShowMe(Window parent, int headerCnt, string[] header, string[] defaultText, out string[] resultValue, int comboCnt, string comboTitle, string[] comboText, out int comboSelectIndex, string title = "", TYPE MessageType = TYPE.OK)
        {
            UserInputDialogBox myProperty = new UserInputDialogBox(parent);
            RESULTBUTTON pressedSelect = myProperty.ShowMeL(headerCnt, header, defaultText, out resultValue, comboCnt, comboTitle, comboText,out comboSelectIndex, title, MessageType);
            return pressedSelect;
        }

        /// <summary>
        /// The flag is set before Close so that ShowMeL sees OK once ShowDialog returns.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = RESULTBUTTON.OK;
            this.Close();
        }

        private void CANCELButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = RESULTBUTTON.CANCEL;
            this.Close();
        }

    }
}
