/*
 * Shows a window for a background batch run and lets worker threads drive it: appending messages
 * to a log box, showing a countdown number, reading or setting a stop toggle, and closing the
 * window. Each public member checks whether it is running on the UI thread. If it is not, it sends
 * the same work through Dispatcher.Invoke, which blocks the caller until the UI thread has run it.
 * The static _locker guards the closed flag, and every access pulses it so threads waiting on that
 * monitor wake and re-check. The Closing handler sets that flag however the window closes, and the
 * directory button lets the user change the stored target directory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace EasyLink.Extra
{
    public partial class BatchWindow : Window
    {
        /// <summary>
        /// Set to true by the Closing handler, and read or written only under _locker, through
        /// WindowWasClosed or that handler.
        /// </summary>
        bool _WindowWasClosed = false;
        /// <summary>
        /// Static, so it is shared by all instances, and a pulse from any BatchWindow wakes every
        /// thread waiting on this monitor.
        /// </summary>
        public static readonly object _locker = new object();
        /// <summary>
        /// Static handle to the message box of the most recently constructed window, so
        /// ShowMessageToUser writes to that box whichever instance it is called on.
        /// </summary>
        static System.Windows.Controls.TextBox PublicMessageToUser = null;

        public BatchWindow()
        {
            InitializeComponent();
            PublicMessageToUser = MessageToUser;
            this.Title = Information.Info.get("applicationname") + " " + strings.Background;
            this.Background = new ImageBrush(Information.Directories.GetBackgroundImage());
            TargetDirectory.Content = Information.Info.get("capdir");
            // Starts the countdown label blank, because any value below zero clears it.
            TimerCount = -1;
        }

        private void LogoImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the configured homepage address through the shell; a failure is only
                // written to the log as a framed block and is not shown to the user.
                System.Diagnostics.Process.Start(Information.Info.get("companyhomepage"));
            }
            catch (Exception ex)
            {
                global::EasyLink.Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                global::EasyLink.Message.LogFile.PrintToLogFile("BatchWindow_MouseLeftButtonDown");
                global::EasyLink.Message.LogFile.PrintToLogFile(ex.ToString());
                global::EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
            }
        }

        public void SetPosition()
        {
            Information.Default.SetPositionCenter(this);
        }

        public void ShowMessageToUser(string text)
        {
            // Null text is ignored; any other text is logged first, then appended on a new line,
            // with the box scrolled to its last line.
            if (text == null) return;
            global::EasyLink.Message.LogFile.PrintToLogFile("ModelViewWindow:ShowMessageToUser, '" + text + "'");
            if (PublicMessageToUser == null) return;
            if (PublicMessageToUser.Dispatcher.CheckAccess())
            {
                PublicMessageToUser.Text = PublicMessageToUser.Text + Environment.NewLine + text;
                PublicMessageToUser.ScrollToLine(PublicMessageToUser.LineCount - 1);
                // Synchronously invoking an empty delegate at Render priority makes the dispatcher
                // run queued work at that priority and above, so the new line is drawn before the
                // call returns even if the caller keeps the UI thread busy.
                Action EmptyDelegate = delegate () { };
                PublicMessageToUser.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
            }
            else
            {
                // From a worker thread the update goes through a blocking Invoke, so the call
                // returns only after the text has been added and rendered.
                PublicMessageToUser.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    PublicMessageToUser.Text = PublicMessageToUser.Text + Environment.NewLine + text;
                    PublicMessageToUser.ScrollToLine(PublicMessageToUser.LineCount - 1);

                    Action EmptyDelegate = delegate () { };
                    PublicMessageToUser.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                }));
            }
        }

        public bool WindowWasClosed
        {
            get
            {
                bool retval;
                lock (_locker)
                {
                    retval = _WindowWasClosed;
                    // Pulsing on reads as well as writes wakes any thread in Monitor.Wait on
                    // _locker so it re-evaluates its condition.
                    Monitor.PulseAll(_locker);
                }
                return retval;
            }
            set
            {
                lock (_locker)
                {
                    _WindowWasClosed = value;
                    Monitor.PulseAll(_locker);
                }
            }
        }

        /// <summary>
        /// Write-only: a value of zero or more is shown as its number and any negative value blanks
        /// the label, so 5 displays "5" and -1 displays nothing.
        /// </summary>
        public int TimerCount
        {
            set
            {
                // The UI update runs outside the lock, so a worker waiting for the UI thread
                // never holds _locker while the UI thread waits on it.
                lock (_locker)
                {
                    Monitor.PulseAll(_locker);
                }
                if (CountDown.Dispatcher.CheckAccess())
                {
                    CountDown.Content = "";
                    if (value > -1) CountDown.Content = value.ToString();

                    Action EmptyDelegate = delegate () { };
                    CountDown.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                }
                else
                {
                    CountDown.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        CountDown.Content = "";
                        if (value > -1) CountDown.Content = value.ToString();

                        Action EmptyDelegate = delegate () { };
                        CountDown.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Reads or sets the stop toggle button from any thread, using the same check-then-marshal
        /// pattern as the other members.
        /// </summary>
        public bool StopCounting
        {
            get
            {
                bool count = false;
                if (StopCountingDownButton.Dispatcher.CheckAccess())
                {
                    count = StopCountingDownButton.IsChecked.Value;

                    Action EmptyDelegate = delegate () { };
                    StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                }
                else
                {
                    // The local count is captured by the lambda, and because Invoke blocks until
                    // the lambda has run, the value is assigned before the return below.
                    StopCountingDownButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        count = StopCountingDownButton.IsChecked.Value;

                        Action EmptyDelegate = delegate () { };
                        StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                    }));
                }
                return count;
            }
            set
            {
                if (StopCountingDownButton.Dispatcher.CheckAccess())
                {
                    StopCountingDownButton.IsChecked = value;

                    Action EmptyDelegate = delegate () { };
                    StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                }
                else
                {
                    StopCountingDownButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        StopCountingDownButton.IsChecked = value;

                        Action EmptyDelegate = delegate () { };
                        StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                    }));
                }
            }
        }

        /// <summary>
        /// Closes the window on the UI thread whichever thread calls it; this raises Closing, which
        /// sets WindowWasClosed.
        /// </summary>
        public void CloseExit()
        {
            if (StopCountingDownButton.Dispatcher.CheckAccess())
            {
                this.Close();

                Action EmptyDelegate = delegate () { };
                StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
            }
            else
            {
                StopCountingDownButton.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.Close();

                    Action EmptyDelegate = delegate () { };
                    StopCountingDownButton.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Render, null);
                }));
            }
        }

        private void EasyLink_Loaded(object sender, RoutedEventArgs e)
        {
            SetPosition();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ChangeDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            // Raising the stop flag while the folder dialog is open lets code polling StopCounting
            // hold off; the flag is cleared afterwards whatever its earlier value was.
            StopCounting = true;
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "";
            dlg.ShowNewFolderButton = true;
            // Starts the dialog at the directory currently shown.
            dlg.SelectedPath = TargetDirectory.Content.ToString();
            DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                TargetDirectory.Content = dlg.SelectedPath;
                // Only a confirmed choice is shown and saved under capdir; cancelling leaves both
                // unchanged.
                Information.Info.set("capdir", TargetDirectory.Content.ToString());
            }
            StopCounting = false;
        }

        private void EasyLink_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs for every close path, including Exit, CloseExit and the title bar button, and
            // writes the field directly under the same lock the property uses.
            lock (_locker)
            {
                _WindowWasClosed = true;
                Monitor.PulseAll(_locker);
            }
        }
    }
}
