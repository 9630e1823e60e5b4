/*
 * A modal dialog that asks whether to convert and reports which button closed it. ShowMe stores
 * the owner, centres the window, resets the result to CANCEL and blocks in ShowDialog. The click
 * handlers set the result before closing, so closing the window any other way reports CANCEL.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EasyLink.Information;
using EasyLink.Message;

namespace EasyLink.Extra.ConvertXml
{
    /// <summary>
    /// Interaction logic for ConvertIntoWindow.xaml
    /// </summary>
    public partial class ConvertIntoWindow : Window
    {
        /// <summary>
        /// Owner window used for centring; it is null until ShowMe sets it.
        /// </summary>
        private Window myP = null;
        public enum RESULTBUTTON { CONVERT, CANCEL };
        /// <summary>
        /// Static, so every instance shares it; ShowMe resets it before each showing.
        /// </summary>
        private static RESULTBUTTON pressedButton = RESULTBUTTON.CANCEL;

        // Constructor ***********************************************************************************************************
        public ConvertIntoWindow()
        {
            InitializeComponent();
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
        }

        // public methodes
        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }
        public RESULTBUTTON ShowMe(Window newP)
        {
            myP = newP;
            SetPosition();
            // The reset is needed because the static field may still hold CONVERT from an earlier
            // use.
            pressedButton = RESULTBUTTON.CANCEL;
            ShowDialog();
            return pressedButton;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Centring runs again on load, as well as in ShowMe before ShowDialog.
            SetPosition();
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = ConvertIntoWindow.RESULTBUTTON.CONVERT;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            pressedButton = ConvertIntoWindow.RESULTBUTTON.CANCEL;
            Close();
        }
    }
}
