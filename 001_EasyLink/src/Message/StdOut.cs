using System;
using System.Windows;

namespace EasyLink.Message
{
   /// <summary>
   /// STD out
   /// </summary>
   class Stdout
   {
      /// <summary>
      /// The main window's status line (MainWindow.ShowMessageToUser), set when the main window
      /// opens. Until then, and in batch mode, messages go to the console and the log only.
      /// </summary>
      public static Action<string> ShowMessageToUser;

      /// <summary>
      /// Print  
      /// </summary>
      /// <param name="prio">Importance of the message</param>
      /// <param name="text">Message to display</param>
      /// <returns>True if printed, false if not printed</returns>
      public static bool Print(PRIO prio, string text, CHANNEL channel = CHANNEL.STDOUTGUI)
      {
         // Every message is logged, whatever its priority or the silent flag.
         Message.LogFile.PrintToLogFile(text);

         
         // CRITICAL messages ignore /silent and /verbose.
         if (prio == Message.PRIO.CRITICAL)
         {
            System.Console.WriteLine(text);
            if (channel != CHANNEL.NONE)
            {
               // A message is shown in the main window unless the channel is NONE.
               if (ShowMessageToUser != null) ShowMessageToUser(text);
            }
            
            return true;
         }

         // /silent suppresses both NORMAL and GENERAL output. GENERAL also needs /verbose.
         string tmp = EasyLink.CommandLine.CL.get("silent");
         if (tmp == null)
         {
            if (prio == Message.PRIO.NORMAL)
            {
               System.Console.WriteLine(text);
               if (channel != CHANNEL.NONE)
               {
                  if (ShowMessageToUser != null) ShowMessageToUser(text);
               }
               
               return true;
            }else
            {  // General message, is only to be printed on verbose
               tmp = EasyLink.CommandLine.CL.get("verbose");
               if (tmp != null)
               {
                  System.Console.WriteLine(text);
                  if (channel != CHANNEL.NONE)
                  {
                     if (ShowMessageToUser != null) ShowMessageToUser(text);
                  }
               
                  return true;
               }
            }
         }

         return false;
      } // End of function


      /// <summary>
      /// Print to GUI
      /// </summary>
      /// <param name="text">Text to print</param>
      /// <returns>True if printed, false if not printed</returns>
      public static bool Print(string text, CHANNEL channel = CHANNEL.STDOUTGUI)
      {
         return Print(PRIO.NORMAL, text, channel);
      } // End of function

      public static bool PrintCritical(string text, CHANNEL channel = CHANNEL.STDOUTGUI)
      {
         return Print(PRIO.CRITICAL, text, channel);
      }

      public static bool PrintNormal(string text, CHANNEL channel = CHANNEL.STDOUTGUI)
      {
         return Print(PRIO.NORMAL, text, channel);
      }

      public static bool PrintGeneral(string text, CHANNEL channel = CHANNEL.STDOUTGUI)
      {
         return Print(PRIO.GENERAL, text, channel);
      }



      /// <summary>
      /// Show message to user, in graphical way
      /// </summary>
      /// <param name="text">Text to show</param>
      public static void ShowMessageGUI(string text, Message.PRIO level = Message.PRIO.NORMAL)
      {
         Stdout.Print(level, text, Message.CHANNEL.STDOUTGUI);

         // /nogui suppresses only the message box. The message was already printed and logged
         // above.
         string tmp = EasyLink.CommandLine.CL.get("nogui");
         if (tmp == null)
         {
            switch (level)
            {
               case Message.PRIO.CRITICAL:
                  EasyLink.Extra.MessageBox.ShowMe(text, EasyLink.strings.Error);
                  break;

               case Message.PRIO.GENERAL:
                  EasyLink.Extra.MessageBox.ShowMe(text, EasyLink.strings.Information);
                  break;

               case Message.PRIO.NORMAL:
               default:
                  EasyLink.Extra.MessageBox.ShowMe(text, EasyLink.strings.Information);
                  break;
            }
         } // End of no gui
      }

   } // End of class

} // End of namespace
