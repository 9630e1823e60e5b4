/*
 * Startup for the desktop application: the App constructor registers global exception handlers,
 * then runs a fixed sequence of command-line and settings checks. Several steps end the process
 * early with Environment.Exit. The order is uninstall, logging of directories and arguments, help,
 * language selection, factory reset with restart, a version check that schedules a reset for the
 * next start, and batch export. An exception anywhere in the sequence is logged and shown in a
 * message box, and construction then carries on.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using EasyLink.CommandLine;
using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Extra;
using EasyLink.Program.BatchMode;

namespace EasyLink
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        public App()
        {
            //This is to catch overall errors
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // With System.Windows.Forms imported, Application here and in both handlers resolves
            // to the Windows Forms Application class, so this hook covers exceptions raised on
            // Windows Forms message loop threads.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);


            try
            {
                //this is to uninstall
                string sem = null;
                // The uninstall value is passed to msiexec as the /x argument. The process exits
                // right after starting msiexec and does not wait for it.
                sem = CL.get("uninstall");
                if (sem != null)
                {
                    string envpath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    ProcessStartInfo info = new ProcessStartInfo(envpath + System.IO.Path.DirectorySeparatorChar + "msiexec.exe", "/x " + sem);
                    Process.Start(info);
                    Environment.Exit(0);
                }
                //done this to uninstall

                LogFile.PrintToLogFile("Created: " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture));

                Extra.Customization.Init();

                // Passing an empty default means a missing directory setting is logged as an empty
                // value.
                LogFile.PrintToLogFile("workingdir:  " + Info.get("workingdir", "", null));
                LogFile.PrintToLogFile("datatopdir:  " + Info.get("datatopdir", "", null));
                LogFile.PrintToLogFile("summarydir:  " + Info.get("summarydir", "", null));
                LogFile.PrintToLogFile("templatedir:  " + Info.get("templatedir", "", null));
                LogFile.PrintToLogFile("applicationdatadir:  " + Info.get("applicationdatadir", "", null));
                string line = "";
                // The first argument is the executable path, and each argument gets a leading
                // space, so the logged line starts with a space.
                foreach (string i in Environment.GetCommandLineArgs())
                {
                    line = line + " " + i;
                }
                LogFile.PrintToLogFile("Command line:  " + line);
                LogFile.PrintToLogFile("language:   " + Info.get("language"));
                LogFile.PrintToLogFile("");
                LogFile.PrintToLogFile("");


                // Either "help" or "?" shows the help text and exits with code 0.
                sem = CL.get("help");
                if (sem == null)
                {
                    sem = CL.get("?");
                }
                if (sem != null)
                {
                    HelpText.HelpText.ShowHelpText();
                    Environment.Exit(0);
                }


                //----Set language
                sem = Info.get("language");
                // lok stays false when no language is stored or the stored value is empty. In that
                // case en-GB is applied and saved as the user setting.
                bool lok = false;
                if (sem != null)
                {
                    if (sem != "")
                    {
                        try
                        {
                            SetLanguage(sem);
                            lok = true;
                        }
                        catch
                        {
                            Stdout.PrintCritical(strings.ERRORCouldNotSetLanguage + " '" + sem + "'");
                        }
                    }
                }
                if (!lok)
                {
                    try
                    {
                        SetLanguage("en-GB");
                        Info.set("language", "en-GB", EasyLink.Information.Info.TYPE.USER);
                    }
                    catch
                    {
                        Stdout.PrintCritical(strings.ERRORCouldNotSetLanguage + " 'en-GB'");
                    }
                }
                //----

                sem = CL.get("factoryreset");
                // FactoryResetNextStart can be set by the version check further down in an earlier
                // run, so a reset scheduled there happens at the start of the next launch.
                if (sem != null || FactoryReset.FactoryResetNextStart)
                {
                    // The reset is followed by a restart and this run ends, so the version check and
                    // batch mode below are not reached in it.
                    FactoryReset.DoFactoryReset();
                    Default.DoRestart();
                    Environment.Exit(0);
                }


                //Check if the applicaiton is up to date
                sem = Info.get("ApplicationVersion", "", "setup");
                // If the stored version differs from the running one, a reset is flagged and the
                // new version is stored. Example: stored "1.2" and running "1.3" set the flag and
                // store "1.3", and the reset happens on the next start.
                string nv = Default.GetApplicationVersion();
                if (!nv.Equals(sem))
                {
                    FactoryReset.FactoryResetNextStart = true;
                    Registry.set("ApplicationVersion", nv, Info.TYPE.USER, "setup");
                }

                //Check if we have to run in Batchmode
                sem = CL.get("q");
                if (sem != null)
                {
                    // Batch mode exits with code 0 when ExportCmdLine succeeds and code 1 when it
                    // returns false.
                    int errorlevel = 0;
                    Batch b = new Batch();
                    if (!b.ExportCmdLine()) errorlevel = 1;
                    Environment.Exit((errorlevel));
                }
            }
            catch (Exception e)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("App()");
                LogFile.PrintToLogFile(e.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
                EasyLink.Extra.MessageBox.ShowMe(e.ToString(), "Error");
            }

        }



        /// <summary>
        /// Applies one culture tag to the thread's UI and formatting cultures and to the unit
        /// converter's input and output cultures. An invalid tag makes CultureInfo throw, so false
        /// is returned. Assignments made before the throw stay in effect.
        /// </summary>
        public static bool SetLanguage(string tag)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(tag);
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(tag);
                Measurements.UnitConverter.GlobalInstance.OutputCulture = new CultureInfo(tag);
                Measurements.UnitConverter.GlobalInstance.InputCulture = new CultureInfo(tag);
                return true;
            }
            catch { }
            return false;
        }



        //generic errorhandling
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
            }
            finally
            {
                // Exit is requested in finally, so it still runs if the cast of ExceptionObject
                // throws.
                Application.Exit();
            }
        }

        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // d starts as Abort, so if showing the box throws, finally still exits. Retry and
            // Ignore return without exiting, and the application keeps running.
            DialogResult d = DialogResult.Abort;
            try
            {
                d = System.Windows.Forms.MessageBox.Show("Ouuups! Please contact the developers with the following information:\n\n" + e.Exception.Message + e.Exception.StackTrace, "Application Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Stop);
            }
            finally
            {
                if (d == DialogResult.Abort)
                {
                    Application.Exit();
                }
            }
        }
    }
}   
