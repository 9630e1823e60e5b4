/*
 * A splash window that fades in, stays up for about three seconds, fades out and closes. A state
 * machine stepped by a 100 ms DispatcherTimer drives it. The constructor sets the captions and
 * takes the company name from the assembly attribute or, failing that, from settings. It also
 * copies default banners into the banner directory without overwriting existing files and picks a
 * random banner image. The user can keep the window (the KEEP state), close it, or open the
 * company homepage. Closing stops the timer and saves the "do not show again" choice as the
 * nosplash user setting, which IsSplash reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EasyLink.Information;
using EasyLink.Message;
using System.Windows.Threading;

namespace EasyLink.Extra
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        // Constructor ***********************************************************************************************************
        public SplashScreen()
        {
            InitializeComponent();
            //
            this.Opacity = 0;
            AllowsTransparency = true;
            //
            startButton.Content = strings.Continue;
            doNotShowAgainCheck.Content = strings.DoNotShowSplashAtStart;
            //
            string s;
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyCompanyAttribute a = (System.Reflection.AssemblyCompanyAttribute)assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false)[0];
            s = a.Company;
            // A null or empty company attribute falls back to the "companyname" setting.
            if (s == null) s = "";
            if (s.Length < 1)
            {
                s = Info.get("companyname", "");
            }
            //
            gotoJaldevoButton.Content = strings.GotoTo + " " + s;
            //
            Title = Info.get("applicationname", "");
            this.Background = new ImageBrush(Directories.GetBackgroundImage());
            LogoImage.Source = (Directories.GetLogoImage());
            LogoImage.Stretch = System.Windows.Media.Stretch.Uniform;
            //
            if (IsSplash() == true) doNotShowAgainCheck.IsChecked = false;
            else doNotShowAgainCheck.IsChecked = true;
            //
            try
            {
                // Any failure in the banner setup is logged and the constructor carries on.
                String bannerDir = Info.get("bannerdir");
                if (!System.IO.Directory.Exists(bannerDir))
                {
                    System.IO.Directory.CreateDirectory(bannerDir);
                }
                String defBannerDir = Info.get("defaultbannerdir");
                if (System.IO.Directory.Exists(defBannerDir))
                {
                    foreach (String i in System.IO.Directory.EnumerateFiles(defBannerDir))
                    {
                        try
                        {
                            String myFinename = bannerDir + Path.DirectorySeparatorChar + System.IO.Path.GetFileName(i);
                            // A file is copied only when no file of that name already exists, so
                            // banners already in the directory are kept.
                            if (!System.IO.File.Exists(myFinename))
                            {
                                System.IO.File.Copy(i, myFinename, true);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("ShowSplash");
                LogFile.PrintToLogFile(e.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            //
            BitmapImage i_n_i;
            // The banner directory is tried first and the background directory second; if neither
            // yields an image, bannerImage keeps its XAML source.
            i_n_i = GetBannerImage(Info.get("bannerdir"));
            if (i_n_i == null)
            {
                i_n_i = GetBannerImage(Info.get("backgrounddir"));
            }
            if (i_n_i != null)
            {
                bannerImage.Source = i_n_i;
            }
        }
        // private methodes
        private BitmapImage GetBannerImage(String aDir)
        {
            // Declared outside the try so the catch can log the chosen index.
            int t = 0;
            if (aDir == null) return null;
            if (aDir == "") return null;
            //
            IEnumerable<string> bki = null;
            try
            {
                // Searches all subdirectories, matching the extensions case-insensitively through
                // ToLower. The result is a lazy query over the returned array, so each Count or
                // ElementAt walks it again.
                bki = Directory.GetFiles(aDir, "*.*", SearchOption.AllDirectories)
                    .Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".bmp") || s.ToLower().EndsWith(".tiff") || s.ToLower().EndsWith(".jpg"));
                if (bki != null)
                {
                    if (bki.Count() > 0)
                    {
                        Random ra = new Random();
                        // Random.Next(n) returns a value from 0 to n-1.
                        t = ra.Next(bki.Count());
                        if ((t < 0) || (t >= bki.Count())) t = 0;
                        return new BitmapImage(new Uri(bki.ElementAt(t), UriKind.Absolute));
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("GetBannerImage: aDir: " + aDir + "'");
                LogFile.PrintToLogFile("GetBannerImage: bki[t]: t = " + t + "'");
                if (bki != null)
                {
                    for (int i = 0; i < bki.Count(); i++)
                    {
                        LogFile.PrintToLogFile("GetBannerImage: bki[" + i + "]: t = " + bki.ElementAt(i) + "'");
                    }
                }
                LogFile.PrintToLogFile(e.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            return null;
        }
        // public methodes
        public void SetPosition()
        {
            Information.Default.SetPositionCenter(this, null, true);
        }

        // handle window events
        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private const double FADEINTIME = 0.5;
        private const double FADESHOWTIME = 3;
        private const double FADEOUTTIME = 0.2;
        /// <summary>
        /// showStepCnt counts the seconds spent in SHOW at 0.1 per tick; OpacityStepCnt is the
        /// opacity change per tick.
        /// </summary>
        private double showStepCnt = 0;
        private double OpacityStepCnt = 0;
        /// <summary>
        /// States move INIT, FADINGIN, SHOW, FADINGOUT, FINNISHED. Only KeepThisWindow_Click enters
        /// KEEP, and the timer never leaves it.
        /// </summary>
        private enum myStateType { INIT, FADINGIN, SHOW, FADINGOUT, KEEP, FINNISHED };
        myStateType myState = myStateType.INIT;
        DispatcherTimer dispatcherTimer = null;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            myState = myStateType.INIT;
            SetPosition();

            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // The step sizes in the tick handler assume this 100 ms interval.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            dispatcherTimer.Start();

            this.Background = new ImageBrush(Directories.GetBackgroundImage());
        }


        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            switch (myState)
            {
                case myStateType.INIT:
                    myState = myStateType.FADINGIN;
                    // One step per 100 ms tick, so the fade-in takes FADEINTIME seconds.
                    OpacityStepCnt = 0.1 / FADEINTIME;
                    this.Opacity = OpacityStepCnt;
                    break;
                case myStateType.FADINGIN:
                    this.Opacity += OpacityStepCnt;
                    // This compares the next value, not the current one. Example: with a step of
                    // 0.2, opacity runs 0.2, 0.4, 0.6, 0.8; at 0.8 the next value reaches 1, so
                    // opacity is set to 1 and SHOW starts.
                    if ((this.Opacity + OpacityStepCnt) >= 1)
                    {
                        myState = myStateType.SHOW;
                        this.Opacity = 1;
                        showStepCnt = 0;
                    }
                    break;
                case myStateType.SHOW:
                    showStepCnt += 0.1;
                    // Because 0.1 is added each tick, this takes about 30 ticks.
                    if (showStepCnt > FADESHOWTIME)
                    {
                        myState = myStateType.FADINGOUT;
                        // One step per 100 ms tick, so the fade-out takes FADEOUTTIME seconds.
                        OpacityStepCnt = 0.1 / FADEOUTTIME;
                        // Example: with a step of 0.5, opacity is 0.5 on entry and drops to 0 on
                        // the next tick, which moves to FINNISHED; the tick after that closes the
                        // window.
                        this.Opacity = 1 - OpacityStepCnt;
                    }
                    break;
                case myStateType.FADINGOUT:
                    this.Opacity -= OpacityStepCnt;
                    if ((this.Opacity - OpacityStepCnt) < 0.1)
                    {
                        myState = myStateType.FINNISHED;
                    }
                    break;
                // The timer keeps ticking but changes nothing, so the window stays until the user
                // closes it.
                case myStateType.KEEP:
                    break;
                case myStateType.FINNISHED:
                    Close();
                    break;
            }
            // Asks WPF to re-evaluate the CanExecute state of commands.
            CommandManager.InvalidateRequerySuggested();
        }

        private void gotoJaldevoButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes the configured homepage setting to Process.Start and then closes the splash.
            System.Diagnostics.Process.Start(Info.get("companyhomepage", ""));
            Close();
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void KeepThisWindow_Click(object sender, RoutedEventArgs e)
        {
            // Makes the window fully opaque and freezes the state machine, so it never fades out.
            this.Opacity = 1;
            myState = myStateType.KEEP;
        }

        private void logoImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Info.get("companyhomepage", ""));
        }

        public bool IsSplash()
        {
            // The setting defaults to "Yes", so the splash is off when the setting is unset; any
            // value other than a trimmed, case-insensitive "yes" turns it on.
            String f = Info.get("nosplash", "Yes");
            if (f.Trim().ToLower().Equals("yes"))
            {
                return false;
            }
            return true;
        }

        public void CloseSplash()
        {
            Close();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer keeps any later tick from calling Close again on a window that is
            // closing.
            if (dispatcherTimer != null) dispatcherTimer.Stop();
            // The checkbox is saved as a user setting that IsSplash reads on the next start.
            if (doNotShowAgainCheck.IsChecked == true)
                Info.set("nosplash", "Yes", Info.TYPE.USER);
            else
                Info.set("nosplash", "No", Info.TYPE.USER);
        }
    }
}
