using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EasyLink.Program.Export.ExportCSV;
using EasyLink.Program.Import.DU.ESerie;
using System.Management;
using EasyLink.Extra;
using EasyLink.Message;


namespace EasyLink.Program.BatchMode
{
   /// <summary>
   /// Handling batch mode (command line activation)
   /// </summary>
   class Batch
   {
      /// <summary>
      /// Tick tick
      /// </summary>
      DispatcherTimer dispatcherTimer = null;


      /// <summary>
      /// A window that shows status, and can display messages to user
      /// </summary>
      EasyLink.Extra.BatchWindow myWin = new EasyLink.Extra.BatchWindow();

      string[] DiscDrives = null;


      /// <summary>
      /// Target X_CSV file name (Full path and name)
      /// </summary>
      string TargetCSVFileName = "";


      /// <summary>
      /// Timer count, we runn for this time
      /// </summary>
      int TimerCount = 0;
      

      /// <summary>
      /// File export (CAP)
      /// </summary>
      string CapDirectory = "";

      /// <summary>
      /// Do we have a select on the files (only export ones that are for this machine, because of account, initials etc)
      /// </summary>
      string Selection = "";

      /// <summary>
      /// USB Disc add listener, needed for binding
      /// </summary>
      ManagementEventWatcher myDiscAddWatcher = null;


      /// <summary>
      /// USB Disc event que, needed for binding
      /// </summary>
      WqlEventQuery myDiscAddlEventQue = null;


      /// <summary>
      /// Do export based on what we got on the command line, called form the application startup
      /// </summary>
      /// <returns>True if all OK</returns>
      public bool ExportCmdLine()
      {
         // The return value is false only for parameter errors or a failed kill-file delete. A
         // timeout with no export still returns true.
         bool allOK = true;
         string errorMessage;
         EasyLink.Extra.FileSort.FileItem Chosen = null;

         allOK = CheckParameters(out errorMessage);
         if (allOK)
         {  // Input data is all OK

            // Try making sure that the target folder exists
            try
            {  // Create the directory, if it do not exists
               // Existence is checked again after creating the folder, so a create that silently
               // fails is still reported.
               if (!System.IO.Directory.Exists(CapDirectory))
               {
                  System.IO.Directory.CreateDirectory(CapDirectory);
               }
               if (!System.IO.Directory.Exists(CapDirectory))
               {  // Not able to create the destinaton folder
                  errorMessage = strings.CouldNotCreateDirectory + ": " + CapDirectory;
                  EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
                  LogFile.PrintToLogFile(errorMessage);
                  return false;
               }
            }
            catch (Exception ex)
            {  // Was not able to make sure that the destination foldes exists
               errorMessage = strings.CouldNotCreateDirectory + ": " + CapDirectory;
               EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
               LogFile.PrintToLogFile(errorMessage);
               LogFile.PrintToLogFile("----------------- ERROR -----------------");
               LogFile.PrintToLogFile("Batch:ExportCmdLine exception thrown");
               LogFile.PrintToLogFile(ex.ToString());
               LogFile.PrintToLogFile("-----------------------------------------");
               return false;
            }


            // Do we have a kill file, if yes, do absolutely nothing
            string KillFilePath = CapDirectory + System.IO.Path.DirectorySeparatorChar + "kill";
            // A kill file skips exactly one run. It is deleted, so the next invocation exports
            // normally.
            if (System.IO.File.Exists(KillFilePath))
            {  // Yes, we have a kill file, so we should do nothing (it is used for stepping the communication to the E-Link in different steps, this way the operator can plug in the USB first and then calculate and store in the logger, and then unplug the USB)
               // Notify the user and block toutching the file.
               errorMessage = strings.FoundFile + ": " + KillFilePath;
               EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);

               try
               {
                  System.IO.File.Delete(KillFilePath);
               }
               catch
               {
                  allOK = false;
                  errorMessage = strings.CouldNotDeleteFile + ": " + KillFilePath;
                  LogFile.PrintToLogFile(errorMessage);
                  EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
               }

               return allOK;
            }



            // So here we will export the file to the given directory
            // Do first 
            TargetCSVFileName = CapDirectory + System.IO.Path.DirectorySeparatorChar + "latest.csv";
            // Make sure that does not exists
            try
            {
               // The old latest.csv is removed first. That way, if the file exists later, it was
               // written in this run, and Closing copies it to .txt only in that case.
               if (System.IO.File.Exists(TargetCSVFileName))
               {
                  System.IO.File.Delete(TargetCSVFileName);
               }
               if (System.IO.File.Exists(TargetCSVFileName))
               {
                  errorMessage = strings.CouldNotDeleteFile + ": " + TargetCSVFileName;
                  EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
                  LogFile.PrintToLogFile(errorMessage);
                  return false;
               }
            }
            catch (Exception ex)
            {
               errorMessage = strings.CouldNotDeleteFile + ": " + TargetCSVFileName;
               EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
               LogFile.PrintToLogFile("----------------- ERROR -----------------");
               LogFile.PrintToLogFile(errorMessage);
               LogFile.PrintToLogFile("Batch:ExportCmdLine exception thrown");
               LogFile.PrintToLogFile(ex.ToString());
               LogFile.PrintToLogFile("-----------------------------------------");
               return false;
            }

            // Read the USB discs
            DiscDrives = System.Environment.GetLogicalDrives();

            // Read the USB disc for the file - Only the newest file will be choosen, and it needs to have the selection in the file path.

            Chosen = ScanUSBDrives(Selection);


            // Did we find a matching file on the newly plugged in disc
            if (Chosen != null)
            {  // YES - We found a matching file on the newly plugged in disc
               EasyLink.Program.Export.ExportCSV.ExportCSV exporter = new EasyLink.Program.Export.ExportCSV.ExportCSV();

               try
               {
                  exporter.Save(Chosen.FilePath, TargetCSVFileName);

                  // On success this returns without showing the window or starting the timer.
                  Closing();
                  return true;
               }
               catch (Exception ex)
               {
                  errorMessage = strings.Error + ": " + Chosen.FilePath;
                  EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
                  myWin.ShowMessageToUser(errorMessage);

                  errorMessage = ex.ToString();
                  EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
                  myWin.ShowMessageToUser(errorMessage);
               }
            }
            

            // Setup a listener for the usb disc, in case of no disc plugged in yet
            SetupUSBDriveListener();

            // The USB and COM listeners both run. Whichever delivers a file first ends the
            // countdown.
            SetupCOMDriveListener();
         }
         else
         {  // Input data has errors
            EasyLink.Message.Stdout.PrintCritical(errorMessage, CHANNEL.STDOUTGUI);
            // This freezes the countdown so the error stays visible until the user closes the
            // window.
            myWin.StopCounting = true;
            myWin.ShowMessageToUser(errorMessage);
         }

         // Start the tiker
         myWin.TimerCount = TimerCount;
         dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
         dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
         // Each tick is one second, so TimerCount is the timeout in seconds.
         dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
         dispatcherTimer.Start();

         myWin.ShowDialog();



         // Closing can run twice, once from the disc event and once here. Every step in it
         // tolerates a repeat.
         Closing();

         return allOK;
      } // End of funtion


      /// <summary>
      /// This runs on the UI thread every second. It counts down and closes the window at zero or
      /// once the COM port reports a finished file.
      /// </summary>
      private void dispatcherTimer_Tick(object sender, EventArgs e)
      {
         if (myWin.StopCounting)
         {	// Stop counting is set for some reason, we should not count any more...
            return;
         }

         TimerCount--;
         // The window closes when the count reaches 0. A /q of 1 or less therefore closes on the
         // first tick.
         if (TimerCount > 0)
         {
            myWin.TimerCount = TimerCount;
         }
         else
         {  // Stop and do not try to export any more (quiting the batch mode)
            myWin.CloseExit();
         }

         // Check if we have a file from the COM port ready (and exported)
         if (EasyLink.Program.Import.DU.COMPort.BatchFileReady)
         {  // Yes, we have a file ready to quit
            myWin.CloseExit();
         }

      } // End of function

      /// <summary>
      /// Do closing of application, after binding etc
      /// </summary>
      private void Closing()
      {
         if (dispatcherTimer != null) dispatcherTimer.Stop();

         if (myWin != null) myWin.CloseExit();

         if (myDiscAddWatcher != null)
         {
            myDiscAddWatcher.Stop();
            myDiscAddWatcher.Dispose();
         }
         
         // The TXT file is a byte copy of the CSV. Failures are ignored because the CSV is the
         // primary output.
         if (System.IO.File.Exists(TargetCSVFileName))
         {  // Copy the csv file to a txt file
            string MyPath = System.IO.Path.GetDirectoryName(TargetCSVFileName) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(TargetCSVFileName) + ".txt";
            try
            {
               // File.Delete does not throw when the file is missing, so the copy never meets an
               // existing target.
               System.IO.File.Delete(MyPath);
               System.IO.File.Copy(TargetCSVFileName, MyPath);
            }
            catch
            {
            }
         }
      } //End of function




      #region Check
      /// <summary>
      /// Check that the parameters are OK
      /// </summary>
      /// <param name="errorMessage">Out parameter, error message</param>
      /// <returns>True if OK</returns>
      private bool CheckParameters(out string errorMessage)
      {
         string tmp;
         errorMessage = "";


         // General part, get directory for the exported CSV text file
         CapDirectory = EasyLink.Information.Info.get("capdir");
         if (CapDirectory == null)
         {
            errorMessage = strings.CanNotFind + " capdir";
            return false;
         }
         if (CapDirectory.Length < 1)
         {
            errorMessage = strings.CanNotFind + " capdir";
            return false;
         }

         
         // Timer count
         TimerCount = 30;
         tmp = EasyLink.CommandLine.CL.get("q");
         if (tmp != null)
         {
            if (tmp.Length > 0)
            {
               try
               {
                  // A non-numeric /q is rejected. Negative or zero values parse and lead to an
                  // immediate close.
                  TimerCount = Int32.Parse(tmp);
               }
               catch
               {
                  errorMessage = strings.Error + ": /q " + strings.ArgumentWrong;
                  return false;
               }
            }
         }

         // /f is required. It is matched as a substring of file names, so a short value can match
         // many files.
         Selection = EasyLink.CommandLine.CL.get("f");
         if (Selection == null)
         {
            errorMessage = strings.Error + ": " + strings.MissingArgument + " /f";
            return false;
         }

         if (Selection.Length < 1)
         {
            errorMessage = strings.Error + ": " + strings.MissingArgument + " /f";
            return false;
         }

         
         return true;
      } // End of function
      #endregion Check


      #region USBDisc
      /// <summary>
      /// Setup listening for insertation of USB discs
      /// </summary>
      /// <returns>True if the listener was started</returns>
      private bool SetupUSBDriveListener()
      {
         try
         {
            // DriveType 2 is removable and 4 is network. WMI polls for new instances with a
            // one-second WITHIN interval.
            myDiscAddlEventQue = new WqlEventQuery("__InstanceCreationEvent", "TargetInstance ISA 'Win32_LogicalDisk' and (TargetInstance.DriveType = 2 or TargetInstance.DriveType = 4)");
            // Set the polling time to 1 second
            myDiscAddlEventQue.WithinInterval = TimeSpan.FromSeconds(1);
            myDiscAddWatcher = new ManagementEventWatcher(myDiscAddlEventQue);
            myDiscAddWatcher.EventArrived += new EventArrivedEventHandler(DiscAddEvent);
            // Start listening for events
            myDiscAddWatcher.Start();

            return true;
         }
         catch (Exception ex) 
         {
            LogFile.PrintToLogFile("----------------- ERROR -----------------");
            LogFile.PrintToLogFile("Batch:SetupUSBDriveListener exception thrown");
            LogFile.PrintToLogFile(ex.ToString());
            LogFile.PrintToLogFile("-----------------------------------------");
         }

         return false;
      } // End of function


      /// <summary>
      /// An USB disc has been added, we should take action
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void DiscAddEvent(object sender, EventArrivedEventArgs e)
      {
         string deviceName = "";
         ManagementBaseObject TempManagementBaseObject = (ManagementBaseObject)e.NewEvent["TargetInstance"];

         
         // We do have a new USB disc inserted, what type
         if (TempManagementBaseObject != null)
         {
            // Name is the drive letter without a trailing separator, such as "E:".
            deviceName = (string)TempManagementBaseObject["Name"];

            try
            {  // Scan the drive disc, what is there
               string msg;
               EasyLink.Extra.FileSort.FileItem Chosen = null;


               Chosen = ScanUSBDrive(deviceName, Selection);

               // Did we find a matching file on the newly plugged in disc
               if (Chosen != null)
               {  // YES - We found a matching file on the newly plugged in disc
                  EasyLink.Program.Export.ExportCSV.ExportCSV exporter = new EasyLink.Program.Export.ExportCSV.ExportCSV();

                  // Export the file to the target directory
                  exporter.Save(Chosen.FilePath, TargetCSVFileName);

                  // Notify the user
                  msg = strings.Exporting + ": " + Chosen.FilePath;
                  myWin.ShowMessageToUser(msg);

                  // We are all done
                  Closing();
               }
               else
               {  // NO - We did not find a matching file on the newly plugged in disc
                  msg = strings.NoMatchesFoundOnNewDisc;
                  myWin.ShowMessageToUser(msg);
               }
            }
            catch (Exception ex)
            {
               LogFile.PrintToLogFile("----------------- ERROR -----------------");
               LogFile.PrintToLogFile("DataUnit:DiscAddEvent exception thrown, deviceName: " + deviceName + "'");
               LogFile.PrintToLogFile(ex.ToString());
               LogFile.PrintToLogFile("-----------------------------------------");
            }
         }
      } // End of function

      /// <summary>
      /// Scan a drive looking for files that matches the selection (that is newer than the oldest file already found)
      /// </summary>
      /// <param name="drive">Drive (or path) to scan</param>
      /// <param name="selection">What to match for (SerialNumber)</param>
      /// <returns>File item found, that matches, null if none found</returns>
      private EasyLink.Extra.FileSort.FileItem ScanUSBDrive(string drive, string selection)
      {
         EasyLink.Extra.FileSort.FileItem Chosen = null;

         try
         {
            Serie foundSerie = null;

            // Found one, ask the drive to identify it self
            EasyLink.Message.Stdout.PrintCritical(strings.ScanningForESerie + ": " + drive, CHANNEL.STDOUTGUI);

            string dir = drive;

            // GetLogicalDrives returns "E:\\". The separator is stripped so both sources give the
            // same form, "E:".
            if (dir.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
            {
               dir = dir.Substring(0, dir.Length - 1);
            }

            if (ESerie.ScanDriverUnit(dir, out foundSerie))
            {  // Found a matching disc drive
               EasyLink.Extra.FileSort Files = new Extra.FileSort();
               // Scan the drive for files
               Files.ReadDirectory(dir + System.IO.Path.DirectorySeparatorChar + foundSerie.Archive);

               // Take a look through the files
               foreach (EasyLink.Extra.FileSort.FileItem Current in Files.Sorted)
               {  // Current file
                  if (Current.FileName.IndexOf(selection) > -1)
                  {  // Found a matching file, lets se if it is newer then the previous fond file
                     if (Chosen != null)
                     {
                        if (Current.Creation.CompareTo(Chosen.Creation) > 0)
                        {  //Current is newer then the previous file
                           Chosen = Current;
                        }
                     }
                     else
                     {  // No previous file found, lets save this one
                        Chosen = Current;
                     }
                  }
               } // End of every file
            } // End of scanning for a disc drive
         }// End of catching
         catch (System.Security.SecurityException ex) { EasyLink.Message.Stdout.PrintCritical(strings.CanNotScanForDispalyUnits + " " + ex.ToString(), CHANNEL.STDOUTGUI); }
         catch (System.IO.IOException ex) { EasyLink.Message.Stdout.PrintCritical(strings.ErrorReadingDrives + " " + ex.ToString(), CHANNEL.STDOUTGUI); }

         return Chosen;
      } // End of function

      
      /// <summary>
      /// Scan the USB discs for E-Serie
      /// </summary>
      /// <param name="selection">Match the file paths, expect only the SerialNumber</param>
      /// <returns>File item found, null if non found</returns>
      private EasyLink.Extra.FileSort.FileItem ScanUSBDrives(string selection)
      {
         EasyLink.Extra.FileSort.FileItem Chosen = null;
         EasyLink.Extra.FileSort.FileItem tmp = null;

         EasyLink.Message.Stdout.PrintCritical(strings.ScanningForESerie, CHANNEL.STDOUTGUI);
         foreach (string drive in DiscDrives)
         {  // Every drive
            // Scan the drive for a disc drive, and scan the contents for the file
            tmp = ScanUSBDrive(drive, selection);


            if (tmp != null)
            {  // Potential hit
               if (Chosen != null)
               {
                  // The newest matching file over all drives is kept.
                  if (tmp.Creation.CompareTo(Chosen.Creation) > 0)
                  {
                     Chosen = tmp;
                  }
               }
               else
               {  // No previous file found, lets save this one
                  Chosen = tmp;
               }
            }

         } // End of every drive

         return Chosen;
      } // End of function
      #endregion USBDisc


      /// <summary>
      /// Setup listener for the COM port
      /// </summary>
      private void SetupCOMDriveListener()
      {
         myCOMPort = new EasyLink.Program.Import.DU.COMPort();
         // true is assumed to select batch behaviour. The COM scanner writes to the same target
         // CSV and signals through BatchFileReady.
         myCOMPort.StartScan(true, TargetCSVFileName, myWin);
      }

      private EasyLink.Program.Import.DU.COMPort myCOMPort = null;

   } // End of class

} // End of namspace
