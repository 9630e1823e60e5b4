using System;
using System.Linq;
using System.Text;
using System.IO;


namespace EasyLink.Message
{
   /// <summary>
   /// LogFile
   /// </summary>
      class LogFile
   {
      #region Members
      /// <summary>
      /// Maximum Log file count
      /// </summary>
      private const int MAX_LOGFILE_CNT = 10;
      #endregion Members

      
      /// <summary>
      /// Include extra information in the log files
      /// </summary>
      public static bool IncludeExtraInformation { set { _IncludeExtraInformation = value; } get { return _IncludeExtraInformation; } }


      #region LogFile
      /// <summary>
      /// Creates the log file
      /// </summary>
      private static bool CreateLogfile()
      {
         int fileCnt = 0;

         DateTime OldestFile, TempDateTime;
         // The oldest log is found by comparing against the current time, so any existing log file
         // is older than the starting value.
         OldestFile = DateTime.Now;
         TempDateTime = DateTime.Now;

         // Make sure we try makeing this only ones
         if (TriedToCreateLogFile) return false;
         // The flag is set before any work is done, so a failed setup is never retried and logging
         // stays off for the rest of the run.
         TriedToCreateLogFile = true;

         CurrentLogDirectory = EasyLink.Information.Info.get("applicationdatadir", "");
         if (string.IsNullOrEmpty(CurrentLogDirectory))
         {
            // A missing or empty setting falls back to a fixed folder.
            CurrentLogDirectory = @"C:\Temp\EasyLink";
         }

         // Make sure the directory exists
         if (!Directory.Exists(CurrentLogDirectory))
         {
            try
            {
               Directory.CreateDirectory(CurrentLogDirectory);
            }
            catch
            {
               System.Console.WriteLine("LogFile: Error, can not create direcotry " + CurrentLogDirectory + " to save the log file");
               return false;
            }
         }

         // Find any old log files
         fileCnt = 0;
         foreach (string file in Directory.GetFiles(CurrentLogDirectory))
         {
            if (Path.GetFileName(file).StartsWith("logfile_"))
            {  // This is an old log file
               fileCnt++;
               TempDateTime = File.GetCreationTime(file);

               // Is this the oldest log file
               if (TempDateTime.Ticks < OldestFile.Ticks)
               {
                  CurrentLogFile = file;
                  OldestFile = TempDateTime;
               }
            }
         } // End foreach

         // Is there room for one more log file
         if (fileCnt >= MAX_LOGFILE_CNT)
         {  // The delete the oldest one        
            // CurrentLogFile holds the oldest file path here, and is only reused as the new name
            // further down. Only one file is pruned per run.
            if (CurrentLogFile.Length > 0)
            {  // Delete the old file
               try
               {
                  File.Delete(CurrentLogFile);
               }
               catch
               {
                  System.Console.WriteLine("LogFile: Error, can not delete log file " + CurrentLogFile);
                  return false;
               }
            }
         } // End of delete old one

         // The name has second resolution, so two runs in the same second share a name. The
         // existing file is deleted below.
         CurrentLogFile = CurrentLogDirectory + Path.DirectorySeparatorChar + "logfile_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", System.Globalization.CultureInfo.InvariantCulture) + ".txt"; ;

         // All ok, delete the old file
         if (System.IO.File.Exists(CurrentLogFile))
         {
            try
            {
               System.IO.File.Delete(CurrentLogFile);
            }
            catch
            {
               System.Console.WriteLine("LogFile: Error, can not delete log file " + CurrentLogFile);
               return false;
            }
         }// End of delte old file

         return true;
      } // End of function

      
      /// <summary>
      /// Print str to log file
      /// </summary>
      /// <param name="text">String to Print</param>
      public static void PrintToLogFile(string text)
      {
         try
         {
            // After 7 failed writes, logging is abandoned so a broken log path does not keep
            // costing time.
            if (TriedToWriteLogFile > 6) return;

            // Create a file if is not created
            if (CurrentLogFile.Length < 1)
            {
               if (!CreateLogfile()) return;
            }

            using (FileStream fs = new FileStream(CurrentLogFile, System.IO.FileMode.Append))
            {
               // UTF8Encoding(true) only affects GetPreamble. GetBytes emits no BOM, so appended
               // lines contain none.
               byte[] buffer = new UTF8Encoding(true).GetBytes(text);
               fs.Write(buffer, 0, buffer.Length);
               // Each entry ends with CR LF.
               fs.Write(new byte[] { 0xD, 0xA }, 0, 2);
               // Ensure all data is flushed to the file.
               fs.Flush();
               fs.Close();
               fs.Dispose();
            }
         }
         catch
         {
            TriedToWriteLogFile++;
            // Just do nothing, is not fatal
         }
      }
      public static void PrintToLogFileExtraInfo(string text)
      {
         if (IncludeExtraInformation) PrintToLogFile(text);
      }

      public static void PrintToLogFileExtraInfo(byte[] text)
      {
         if (IncludeExtraInformation)
         {
            // The second byte is never used. Only index 0 is decoded.
            byte[] oneByteBuf = new byte[2];

            foreach (byte tmp in text)
            {
               // Bytes at or below 0x20, including space, are written as hex. Each byte becomes
               // its own log line.
               if (tmp > 0x20)
               {
                  oneByteBuf[0] = tmp;
                  PrintToLogFile(System.Text.Encoding.ASCII.GetString(oneByteBuf, 0, 1));
               }
               else
               {
                  PrintToLogFile("0x" + string.Format("{0:X2}", tmp));
               }
            }
         }
      }


      /// <summary>
      /// Write file content to the log file
      /// </summary>
      /// <param name="filePath">File path</param>
      public static void PrintFileToLogFile(string filePath)
      {
         byte[] buffer = null;

         try
         {
            if (TriedToWriteLogFile > 6) return;

            // Create a file if is not created
            if (CurrentLogFile.Length < 1)
            {
               if (!CreateLogfile()) return;
            }

            using (FileStream fs = new FileStream(CurrentLogFile, System.IO.FileMode.Append))
            {
               buffer = new UTF8Encoding(true).GetBytes("Dumping file: '" + filePath + "'");
               fs.Write(buffer, 0, buffer.Length);
               fs.Write(new byte[] { 0xD, 0xA }, 0, 2);

               if (!System.IO.File.Exists(filePath))
               {
                  buffer = new UTF8Encoding(true).GetBytes("The file do not exists");
                  fs.Write(buffer, 0, buffer.Length);
                  fs.Write(new byte[] { 0xD, 0xA }, 0, 2);
               }
               else
               {
                  // ReadAllText loads the whole file into memory before it is written to the log.
                  buffer = new UTF8Encoding(true).GetBytes(System.IO.File.ReadAllText(filePath));
                  fs.Write(buffer, 0, buffer.Length);
                  fs.Write(new byte[] { 0xD, 0xA }, 0, 2);
               }

               // Ensure all data is flushed to the file.
               fs.Flush();

               fs.Close();
               fs.Dispose();
            }
         }
         catch
         {
            TriedToWriteLogFile++;
            // Just do nothing, is not fatal
         }
      }

      /// <summary>
      /// Log file name
      /// </summary>
      public static string CurrentLogFile { get { return _CurrentLogFile; } set { _CurrentLogFile = value; } }



      /// <summary>
      /// Log directory
      /// </summary>
      public static string CurrentLogDirectory { get { return _CurrentLogDirectory; } set { _CurrentLogDirectory = value; } }


      /// <summary>
      /// Compress all log files (that is in CurrentLogDirectory) into one file.
      /// </summary>
      /// <returns>Full path to target archive, empty string if something gone wrong</returns>
      public static string CompressAllLogFiles()
      {
         // Make sure we do have a proper directory
         if (CurrentLogDirectory == null) return "";
         // Only *.txt files in the folder go into the archive. The log_file.tar.gz target itself
         // is excluded by that filter.
         if (CurrentLogDirectory.Length < 1) return "";
         if (!System.IO.Directory.Exists(CurrentLogDirectory)) return "";


         // File name for the target archive
         string TargetFileNameArchive = CurrentLogDirectory + System.IO.Path.DirectorySeparatorChar + "log_file" + ".tar" + ".gz";

         try // Create the compressed file, make a try catch in case of access right problems.
         {
            EasyLink.Extra.Tar.Options Options = new EasyLink.Extra.Tar.Options();

            // If the compressed file exists, delete it
            if (System.IO.File.Exists(TargetFileNameArchive)) { System.IO.File.Delete(TargetFileNameArchive); }

            Options.Compression = EasyLink.Extra.Tar.TarCompression.GZip;
            Options.DoNotSetTime = false;
            Options.FollowSymLinks = false;

            // Create the compressed file
            EasyLink.Extra.Tar.CreateArchive(TargetFileNameArchive, System.IO.Directory.GetFiles(CurrentLogDirectory, "*.txt"), Options);
         }
         catch
         {
            return "";
         }
         
         return TargetFileNameArchive;
      } // End of function

      #endregion LogFile


      /// <summary>
      /// Current log directory
      /// </summary>
      private static string _CurrentLogDirectory = "";


      /// <summary>
      /// Current log file to use
      /// </summary>
      private static string _CurrentLogFile = "";


      /// <summary>
      /// Have we tried to create the log file
      /// </summary>
      private static bool TriedToCreateLogFile = false;


      /// <summary>
      /// How many times have we tried to write to log file
      /// </summary>
      private static int TriedToWriteLogFile = 0;

      private static bool _IncludeExtraInformation = false;
   } // End of class

} // End of namespace
