/*
 * Keeps the display-unit tree in step with removable and network drives. StartScan sets up two WMI
 * watchers, polled at one-second intervals, for creation and deletion of logical disks of drive
 * type 2 or 4. It then checks every drive already present. Added drives go to
 * ESerie.ScanDriverUnitAdd and removed ones to ESerie.ScanDriverUnitRemove, both keyed by names
 * such as "E:". StopScan stops and disposes the watchers.
 */
using System;
using System.IO;
using System.Management;
using System.Security;
using System.Threading;
using System.Security.Principal;
using EasyLink.Extra;
using EasyLink.Information;
using EasyLink.Message;

namespace EasyLink.Program.Import.DU
{
    class DiscDrive
    {
        private WqlEventQuery myDiscAddlEventQue = null;
        private ManagementEventWatcher myDiscAddWatcher = null;

        private WqlEventQuery myDiscRemovelEventQue = null;
        private ManagementEventWatcher myDiscRemoveWatcher = null;

        /// <summary>
        /// Calling StopScan first lets StartScan run again without leaving earlier watchers
        /// subscribed. If setting up the watchers fails, the error is logged and the drive scan
        /// below still runs. The culture change affects only the calling thread.
        /// </summary>
        public void StartScan()
        {
            string myLanguage = Info.get("language", "en-GB");
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(myLanguage);
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(myLanguage);
            try
            {
                StopScan();

                myDiscAddlEventQue = new WqlEventQuery("__InstanceCreationEvent", "TargetInstance ISA 'Win32_LogicalDisk' and (TargetInstance.DriveType = 2 or TargetInstance.DriveType = 4)"); //2=Removable disk, 4=Network
                // WMI polls for new instances every second, so an insertion can be reported up to
                // about a second late.
                myDiscAddlEventQue.WithinInterval = TimeSpan.FromSeconds(1);
                myDiscAddWatcher = new ManagementEventWatcher(myDiscAddlEventQue);
                myDiscAddWatcher.EventArrived += new EventArrivedEventHandler(DiscAddEvent);
                myDiscAddWatcher.Start();

                myDiscRemovelEventQue = new WqlEventQuery("__InstanceDeletionEvent", "TargetInstance ISA 'Win32_LogicalDisk' and (TargetInstance.DriveType = 2 or TargetInstance.DriveType = 4)"); //2=Removable disk, 4=Network
                myDiscRemovelEventQue.WithinInterval = TimeSpan.FromSeconds(1);
                myDiscRemoveWatcher = new ManagementEventWatcher(myDiscRemovelEventQue);
                myDiscRemoveWatcher.EventArrived += new EventArrivedEventHandler(DiscRemoveEvent);
                myDiscRemoveWatcher.Start();
            }
            catch (Exception exc)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("DataUnit:DataUnit exception thrown");
                LogFile.PrintToLogFile(exc.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            ScanDriverUnits();
        }

        /// <summary>
        /// Stops, disposes and nulls each watcher, so a repeated call does nothing more.
        /// </summary>
        public void StopScan()
        {
            if (myDiscAddWatcher != null)
            {
                myDiscAddWatcher.Stop();
                myDiscAddWatcher.Dispose();
                myDiscAddWatcher = null;
            }

            if (myDiscRemoveWatcher != null)
            {
                myDiscRemoveWatcher.Stop();
                myDiscRemoveWatcher.Dispose();
                myDiscRemoveWatcher = null;
            }
        }

        /// <summary>
        /// Checks every logical drive, not only removable ones, and ignores whether a unit was
        /// found. Security and I/O errors are reported to the user, and the finished message is
        /// printed either way.
        /// </summary>
        public void ScanDriverUnits()
        {

            try
            {
                Message.Stdout.PrintCritical(strings.ScanningForESerie, Message.CHANNEL.STDOUTGUI);
                string[] logicalDisks = Environment.GetLogicalDrives();
                foreach (var myDrive in logicalDisks)
                {
                    string disk = myDrive;

                    // GetLogicalDrives returns names like "C:\" while WMI reports "C:". Dropping
                    // the trailing separator gives both paths the same form, which ESerie extends
                    // with a separator.
                    if (disk.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        disk = disk.Substring(0, disk.LastIndexOf(Path.DirectorySeparatorChar));
                    }

                    if (!ESerie.ESerie.ScanDriverUnitAdd(disk))
                    {

                    }
                }
            }
            catch (SecurityException exc)
            {
                Message.Stdout.PrintCritical(strings.CanNotScanForDispalyUnits + " " + exc.ToString(), Message.CHANNEL.STDOUTGUI);
            }
            catch (System.IO.IOException exc)
            {
                Message.Stdout.PrintCritical(strings.ErrorReadingDrives + " " + exc.ToString(), Message.CHANNEL.STDOUTGUI);
            }
            Message.Stdout.PrintCritical(strings.ScanningFinnishedForESerie, Message.CHANNEL.STDOUTGUI);
        }



        /// <summary>
        /// If the event carries no TargetInstance nothing is done. Errors from the scan are logged
        /// rather than passed back to the watcher.
        /// </summary>
        private void DiscAddEvent(object sender, EventArrivedEventArgs e)
        {
            string drive = "";
            ManagementBaseObject details = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            if (details != null)
            {
                drive = details["Name"] as string; // e:

                try
                {
                    ESerie.ESerie.ScanDriverUnitAdd(drive);
                }
                catch (Exception exc)
                {
                    LogFile.PrintToLogFile("----------------- ERROR -----------------");
                    LogFile.PrintToLogFile("DataUnit:DiscAddEvent exception thrown, deviceName: " + drive + "'");
                    LogFile.PrintToLogFile(exc.ToString());
                    LogFile.PrintToLogFile("-----------------------------------------");
                }
            }
        }

        /// <summary>
        /// Removes the node by the same "E:" form of name used when the drive was added.
        /// </summary>
        private void DiscRemoveEvent(object sender, EventArrivedEventArgs e)
        {
            string disc = "";
            ManagementBaseObject details = (ManagementBaseObject)e.NewEvent["TargetInstance"];

            if (details != null)
            {
                disc = details["Name"] as string; // e:

                try
                {
                    ESerie.ESerie.ScanDriverUnitRemove(disc);
                }
                catch (Exception exc)
                {
                    LogFile.PrintToLogFile("----------------- ERROR -----------------");
                    LogFile.PrintToLogFile("DataUnit:DiscRemoveEvent exception thrown, deviceName: " + disc + "'");
                    LogFile.PrintToLogFile(exc.ToString());
                    LogFile.PrintToLogFile("-----------------------------------------");
                }
            }
        }

    }
}
