/*
 * Shows a progress bar and a growing, scrolling message log, centred on an owner window.
 * ShowMessageToUser and SetProgressValue run their updates through Dispatcher.Invoke at Render
 * priority, so worker threads can call them and they return only after the change is made.
 * SetProgressLimit sets the bar directly and needs the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using EasyLink.Information;

namespace EasyLink.Program.Summary
{
    public partial class ProgressWindow : Window
    {
       private Window myP = null;

       public ProgressWindow(Window newmyP)
       {
          myP = newmyP;
          this.InitializeComponent();
          this.Background = new ImageBrush(Directories.GetBackgroundImage());

          // The default range of 0 to 1 lets callers pass fractions until SetProgressLimit is
          // called again.
          SetProgressLimit(0.0, 1.0);
       }

       private void Window_Loaded(object sender, RoutedEventArgs e)
       {
          Information.Default.SetPositionCenter(this, myP, false);
       }

      public void ShowMessageToUser(string text)
      {
         // Returns without effect if the text box has not been created yet.
         if (MessageToUser == null) return;

         Dispatcher.Invoke((Action)(() =>
         {
            MessageToUser.Text = MessageToUser.Text + Environment.NewLine + text;
            // Scrolls to the last line so the newest message stays in view.
            if (MessageToUser.LineCount > 1) MessageToUser.ScrollToLine(MessageToUser.LineCount - 1);
            MessageToUser.UpdateLayout();
         }), System.Windows.Threading.DispatcherPriority.Render);


      }

       public void SetProgressLimit(double min, double max)
       {
          ProgressBar.Minimum = min;
          ProgressBar.Maximum = max;
       }
       public void SetProgressValue(double value)
       {
          Dispatcher.Invoke((Action)(() =>
            {
               ProgressBar.Value = value;
               ProgressBar.UpdateLayout();
            }), System.Windows.Threading.DispatcherPriority.Render);
       }



    }
}
