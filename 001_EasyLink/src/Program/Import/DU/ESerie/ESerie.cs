/*
 * Recognises E-series display units on a drive and adds them, with their files, to the
 * display-unit tree. A drive qualifies when its root holds a regular file named E_SERIES_000 that
 * loads as a Serie of type E_SERIE. ScanDriverUnitAdd then lists the drive's files and marks each
 * one NEW or NORMAL. ScanDriverUnitRemove drops the drive's node.
 */
using System;
using System.IO;
using System.Security;
using EasyLink.Information;
using System.Windows;
using EasyLink.Message;

namespace EasyLink.Program.Import.DU.ESerie
{
    class ESerie
    {


        /// <summary>
        /// mySerieData is always set to a new Serie, even when false is returned. False covers a
        /// null drive, a missing file, a Serie of another type and any exception. Only a
        /// SecurityException is shown to the user; other failures are logged. Example: drive "E:"
        /// checks "E:\E_SERIES_000" on Windows.
        /// </summary>
        public static bool ScanDriverUnit(string drive, out EasyLink.Extra.Serie mySerieData)
        {
            mySerieData = new EasyLink.Extra.Serie();

            try
            {
                if (drive != null)
                {
                    string filename = drive + Path.DirectorySeparatorChar + "E_SERIES_000";
                    if (File.Exists(filename))
                    {
                        FileAttributes attr = File.GetAttributes(filename);
                        if ((attr & FileAttributes.Directory) != FileAttributes.Directory)
                        {
                            mySerieData.Load(filename);
                            if (mySerieData.SerieType == EasyLink.Extra.Serie.SERIE.E_SERIE)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException )
            {
            }
            catch (SecurityException exc)
            {
                Message.Stdout.PrintCritical(strings.CanNotScanForDispalyUnits + " " + exc.ToString(), Message.CHANNEL.STDOUTGUI);
                return false;
            }
            catch (Exception exc)
            {
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("ESerie:ScanDriverUnit exception thrown");
                LogFile.PrintToLogFile(exc.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }
            return false;
        }


        public static bool ScanDriverUnitAdd(string drive)
        {
            bool retOK = false;

            EasyLink.Extra.Serie myData = null;

            try
            {
                if (ScanDriverUnit(drive, out myData))
                {
                    EasyLink.Extra.TreeEasyLink unitNode = EasyLink.Extra.TreeDisplayUnit.AddItem(null, null, drive, EasyLink.Extra.TreeEasyLink.LEVELTYPE.ESERIE);

                    if (unitNode != null)
                    {
                        EasyLink.Extra.FileSort mySort = new EasyLink.Extra.FileSort();
                        mySort.ReadDirectory(unitNode.LPath);
                        // The item list is checked against the datadir setting. Items whose Exists
                        // is then true are marked NORMAL and the rest NEW.
                        mySort.checkDirectory(Info.get("datadir", ""));
                        foreach (var myFileItem in mySort.Sorted)
                        {
                            EasyLink.Extra.TreeEasyLink fileNode = EasyLink.Extra.TreeDisplayUnit.AddItem(null, unitNode, myFileItem.FilePath, EasyLink.Extra.TreeEasyLink.LEVELTYPE.FILE);
                            if (myFileItem.Exists)
                                EasyLink.Extra.TreeDisplayUnit.SetNodeTouched(fileNode, EasyLink.Extra.TreeEasyLink.TOUCHEDTYPE.NORMAL);
                            else
                                EasyLink.Extra.TreeDisplayUnit.SetNodeTouched(fileNode, EasyLink.Extra.TreeEasyLink.TOUCHEDTYPE.NEW);
                        }
                        retOK = true;
                    }
                }
            }
            catch (System.IO.FileNotFoundException )
            {
            }
            catch (SecurityException exc)
            {
                Message.Stdout.PrintCritical(strings.CanNotScanForDispalyUnits + " " + exc.ToString(), Message.CHANNEL.STDOUTGUI);
            }
            catch (System.IO.IOException )
            {
            }
            // Stays false unless a unit node was created. File-not-found and I/O errors during the
            // listing also leave it false, with no message.
            return retOK;
        }

        /// <summary>
        /// Any exception from the tree removal is swallowed.
        /// </summary>
        public static void ScanDriverUnitRemove(string drive)
        {
            try
            {
                EasyLink.Extra.TreeDisplayUnit.RemoveDisplayUnit(drive);
            }
            catch (Exception)
            {
            }
        }
    }
}
