/*
 * Shows a WPF window that lists progress messages during a scan and lets the user cancel the scan.
 * AddMessageToUser can be called from any thread. It adds the text directly when already on the UI
 * thread, and otherwise through a synchronous Dispatcher.Invoke, then scrolls to the newest entry.
 * The Cancel button stops the COM port scan before it closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EasyLink.Extra
{
    /// <summary>
    /// Logika interakcji dla klasy ScanningUnitsWindow.xaml
    /// </summary>
    public partial class ScanningUnitsWindow : Window
    {
        private System.Windows.Window myP = null;

        public ScanningUnitsWindow(System.Windows.Window newmyP)
        {
            InitializeComponent();
            this.Background = new ImageBrush(EasyLink.Information.Directories.GetBackgroundImage());
            myP = newmyP;
        }

        public void SetPosition()
        {
            EasyLink.Information.Default.SetPositionCenter(this, myP, true);
        }

        public void AddMessageToUser(string s)
        {
            string _s = string.Copy(s);

            if (MessageToUser.Dispatcher.CheckAccess())
            {
                MessageToUser.Items.Add(_s);
                // Scrolling to the last item keeps the newest message visible as the list grows.
                MessageToUser.ScrollIntoView(MessageToUser.Items.GetItemAt(MessageToUser.Items.Count - 1));
            }
            else
            {
                // Be cautious to have lambda expression inside a delegate
                MessageToUser.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    MessageToUser.Items.Add(_s);
                    MessageToUser.ScrollIntoView(MessageToUser.Items.GetItemAt(MessageToUser.Items.Count - 1));
                }));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetPosition();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            EasyLink.Program.Import.DU.COMPort.StopScan();
            this.Close();
        }
    }
}
