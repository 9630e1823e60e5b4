using EasyLink.CommandLine;
using EasyLink.Information;
using EasyLink.Message;
using System;
using System.Windows;

namespace EasyLink.HelpText
{
    class HelpText
    {
        public static bool ShowHelpText()
        {
            PrintToStdout();
            // Any non-null result from CL.get suppresses the dialog.
            if (CL.get("nogui") == null)
            {
                PrintToGui();
            }

            return true;
        }


        private static bool PrintToStdout()
        {
            Stdout.PrintCritical(Info.get("applicationname") + " " + strings.Version + " " + Default.GetApplicationVersion(), CHANNEL.STDOUTGUI);
            Stdout.PrintCritical(Info.get("copyright") + " " + Info.get("applicationname"), CHANNEL.STDOUTGUI);
            Stdout.PrintCritical("", CHANNEL.STDOUTGUI);
            Stdout.PrintCritical(strings.Helptext, CHANNEL.STDOUTGUI);
            return true;
        }

        private static bool PrintToGui()
        {
            MessageBox.Show(strings.Helptext, strings.Help);
            return true;
        }

    }
}
