/*
 * Finds display units on serial ports and then listens to them, with one background thread per
 * port. StartScan opens a progress window and probes every port present. ReadOldCOMPortsAndStart
 * reopens only the ports saved by an earlier scan and treats them as known units at once. Each
 * thread polls its port, waits until the byte count stops growing, trims the data to the first ESC
 * byte and hands recognised messages to DSerie. In batch mode it also exports them to CSV. The
 * threads share three lock-guarded flags with the caller: StopScan ends threads still searching,
 * StopListen also ends those that found a unit, and BatchFileReady reports a finished export.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using EasyLink.Extra;
using EasyLink.Information;
using EasyLink.Message;
using EasyLink.Program.Import.DU.DSerie;

namespace EasyLink.Program.Import.DU
{
    class COMPort
    {
        /// <summary>
        /// Single lock for all three flags below. Every get and set goes through it, so values
        /// written by the calling thread are seen by the port threads.
        /// </summary>
        static private object _locker = new object();
        /// <summary>
        /// Progress window shared by all port threads. It is null in batch runs and after
        /// ReadOldCOMPortsAndStart, and then their messages are dropped.
        /// </summary>
        static ScanningUnitsWindow myGUIWindow = null;

        /// <summary>
        /// Keeps in their read loop the threads that found a unit or were started from the saved
        /// list; StopListen clears it.
        /// </summary>
        static bool _continueListenCOM;
        static private bool continueListenCOM
        {
            get
            {
                lock (_locker)
                {
                    bool ret = _continueListenCOM;
                    // Wakes any thread waiting on _locker; all three flags do this on reads as
                    // well as writes.
                    Monitor.PulseAll(_locker);
                    return ret;
                }
            }
            set
            {
                lock (_locker)
                {
                    _continueListenCOM = value;
                    Monitor.PulseAll(_locker);
                }
            }
        }
        /// <summary>
        /// Keeps probing threads in their read loop; StopScan clears it and leaves threads that
        /// found a unit running.
        /// </summary>
        static bool _continueScanningCOM;
        static private bool continueScanningCOM
        {
            get
            {
                lock (_locker)
                {
                    bool ret = _continueScanningCOM;
                    Monitor.PulseAll(_locker);
                    return ret;
                }
            }
            set
            {
                lock (_locker)
                {
                    _continueScanningCOM = value;
                    Monitor.PulseAll(_locker);
                }
            }
        }

        /// <summary>
        /// Set by a port thread only after a batch CSV export returns OK. It is cleared by
        /// StartScan, by ReadOldCOMPortsAndStart and by every new port thread as it starts.
        /// </summary>
        static bool _BatchFileReady;
        static public bool BatchFileReady
        {
            get
            {
                lock (_locker)
                {
                    bool ret = _BatchFileReady;
                    Monitor.PulseAll(_locker);
                    return ret;
                }
            }
            set
            {
                lock (_locker)
                {
                    _BatchFileReady = value;
                    Monitor.PulseAll(_locker);
                }
            }
        }


        private static void AddMessageToUserGUI(string s)
        {
            if (myGUIWindow != null)
            {
                myGUIWindow.AddMessageToUser(s);
            }
        }

        /// <summary>
        /// Per-thread settings passed through ParameterizedThreadStart, with a fresh instance for
        /// each port. With searchingDUnit true the thread waits for an ESC 'A' or ESC 'W' message
        /// before it registers the unit; with false it registers the port at once. resultFileName
        /// and myBatchWindow matter only when runningBatch is set.
        /// </summary>
        public class COMThreadParameter
        {
            public bool searchingDUnit;
            public bool runningBatch;
            public string COMPort;
            public string resultFileName;
            public EasyLink.Extra.BatchWindow myBatchWindow = null;
        }


        /// <summary>
        /// Stops any earlier scan and listeners, resets the flags and starts one probing thread per
        /// port name the system reports. In batch mode no window opens, and recognised results are
        /// exported to batchTargetFileName.
        /// </summary>
        public void StartScan(bool batchRunning, string batchTargetFileName = null, EasyLink.Extra.BatchWindow myBatchWindow = null, System.Windows.Window myNormalWindow = null)
        {
            // StopListen clears both flags and sleeps 300 ms, which is longer than the 200 ms poll
            // in ScanForCOMPortsThread. This lets earlier threads see the false values before they
            // are set back to true below.
            StopListen();
            if (_locker == null) _locker = new Object();
            // Empties the saved port list, so ports recognised in this scan are appended to it
            // from scratch.
            Info.set("savedcomports", "", Info.TYPE.USER, "COMport");

            if (!batchRunning)
            {
                myGUIWindow = new ScanningUnitsWindow(myNormalWindow);
                myGUIWindow.Show();
            }
            continueListenCOM = true;
            continueScanningCOM = true;
            BatchFileReady = false;

            string[] COMPortNames = SerialPort.GetPortNames();

            // With no ports the window stays open showing only this message, and no thread starts.
            if (COMPortNames.Length <= 0)
            {
                AddMessageToUserGUI(strings.NoCOMPortsExists);
                return;
            }

            Thread thr = null;
            COMThreadParameter param = null;
            AddMessageToUserGUI(strings.StartScanning);
            Info.set("savedcomports", "", Info.TYPE.USER, null);
            foreach (var s in COMPortNames)
            {
                try
                {
                    param = new COMThreadParameter();
                    param.searchingDUnit = true;
                    param.runningBatch = batchRunning;
                    param.resultFileName = batchTargetFileName;
                    param.myBatchWindow = myBatchWindow;
                    param.COMPort = s;

                    // Each port gets its own STA thread. A failure to start one is logged and the
                    // loop moves on to the next port.
                    thr = new Thread(new ParameterizedThreadStart(ScanForCOMPortsThread));
                    thr.SetApartmentState(ApartmentState.STA);
                    thr.Start(param);
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                }
                catch (Exception exc)
                {
                    Message.LogFile.PrintToLogFile("COMPort:StartScan Error");
                    Message.LogFile.PrintToLogFile(exc.ToString());
                }
            }
        }

    

        /// <summary>
        /// Restarts listening on ports saved by earlier scans, without probing them or opening a
        /// window. Only names found both in the saved comma-separated list and in
        /// SerialPort.GetPortNames get a thread. For example, with "COM3,COM7" saved and COM1 and
        /// COM3 present, only COM3 gets a thread.
        /// </summary>
        public void ReadOldCOMPortsAndStart(System.Windows.Window myNormalWindow = null)
        {
            string oldCOMPorts = "";

            string[] COMPortNames = new string[0];

            COMPortNames = SerialPort.GetPortNames();
            if (_locker == null) _locker = new Object();
            oldCOMPorts = Info.get("savedcomports", "", "COMport");
            // No StopListen is called first, so threads from an earlier start keep running
            // alongside the new ones.
            continueListenCOM = true;
            continueScanningCOM = true;
            BatchFileReady = false;

            if (oldCOMPorts.Length > 0)
            {
                string[] cps = oldCOMPorts.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (cps != null
                    && cps.Length > 0)
                {
                    foreach (var s in cps)
                    {
                        try
                        {
                            foreach (var s2 in COMPortNames)
                            {
                                if (s.Equals(s2))
                                {
                                    Thread thr = null;
                                    COMThreadParameter param = null;
                                    param = new COMThreadParameter();
                                    // searchingDUnit false makes the thread register the port with
                                    // DSerie as soon as it opens.
                                    param.searchingDUnit = false;
                                    param.runningBatch = false;
                                    param.resultFileName = "";
                                    param.myBatchWindow = null;
                                    param.COMPort = s;

                                    thr = new Thread(new ParameterizedThreadStart(ScanForCOMPortsThread));
                                    thr.SetApartmentState(ApartmentState.STA);
                                    thr.Start(param);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Message.LogFile.PrintToLogFile("COMPort:StartScan Error");
                            Message.LogFile.PrintToLogFile(exc.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends only the threads still searching, which read continueScanningCOM on their next 200
        /// ms poll. Threads that found a unit follow continueListenCOM and keep running. The
        /// progress window is closed and forgotten.
        /// </summary>
        public static void StopScan()
        {
            continueScanningCOM = false;
            if (myGUIWindow != null)
            {
                myGUIWindow.Close();
            }
            myGUIWindow = null;
        }
        /// <summary>
        /// Stops every port thread, then blocks the caller for 300 ms so the polling threads can
        /// notice the cleared flags.
        /// </summary>
        public void StopListen()
        {
            StopScan();
            continueListenCOM = false;
            Thread.Sleep(TimeSpan.FromMilliseconds(300));
        }



        

        /// <summary>
        /// Thread body for one port. It opens the port at 9600 baud with 8 data bits, no parity and
        /// one stop bit, then polls every 200 ms until its governing flag turns false. When the
        /// waiting byte count is the same at two polls, the whole buffer is read as one message.
        /// Failed messages are dumped to the log, and in batch mode good ones are exported. The
        /// port is closed on the way out, including after an exception.
        /// </summary>
        private static void ScanForCOMPortsThread(object newObject)
        {
            int eventCounter;
            bool keepListening = true;
            bool continueWaitingForBytes = true;
            string COMPort = "";
            bool lookingForDisplayUnit = true;
            string batchTargetFileName = "";
            SerialPort port = null;
            COMThreadParameter par = null;




            // The culture comes from the language setting (default en-GB), so strings resources
            // used on this thread follow the user's language.
            string myLanguage = Info.get("language", "en-GB");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(myLanguage);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(myLanguage);
            try
            {
                // Every new port thread clears the shared flag, including one that starts after
                // another thread's export has set it.
                BatchFileReady = false;
                par = (COMThreadParameter)newObject;
                COMPort = par.COMPort;

                LogFile.PrintToLogFile("ScanForCOMPortsThread   1 " + COMPort);

                port = new SerialPort(COMPort, 9600, Parity.None, 8, StopBits.One);
                lookingForDisplayUnit = par.searchingDUnit;

                LogFile.PrintToLogFile("ScanForCOMPortsThread   3 " + COMPort);

                // If Open throws, for example because the port is in use, the outer catch logs the
                // exception and the thread goes straight to cleanup.
                if (!port.IsOpen)
                {
                    LogFile.PrintToLogFile("ScanForCOMPortsThread  10 " + COMPort);
                	port.RtsEnable = true;
                    port.DtrEnable = true;
                    port.Handshake = Handshake.None;
                    port.ReadBufferSize = 10000;
                    port.Open();
                    AddMessageToUserGUI(strings.ListenOnPort + " " + COMPort);
                    LogFile.PrintToLogFile("ScanForCOMPortsThread  11 " + COMPort);

                    // Ports started from the saved list are registered before any byte arrives.
                    if (!lookingForDisplayUnit)
                    {
                        AddMessageToUserGUI(strings.FoundDisplayUnitOnPort + " " + COMPort);
                        DSerie.DSerie.ScanDriverUnitAdd(COMPort);
                    }

                    // eventCounter holds the byte count from the previous poll, and a read happens
                    // only once that count repeats. Example: 40 bytes, then 64 bytes gives no
                    // read; a third poll seeing 64 again reads all 64. After each read,
                    // eventCounter is reused as an index into the buffer.
                    eventCounter = 0;
                    continueWaitingForBytes = true;
                    while (keepListening)
                    {

                        continueWaitingForBytes = false;
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(200));
                        if (port.BytesToRead > 0)
                        {
                            if (port.BytesToRead == eventCounter)
                            {
                                continueWaitingForBytes = true;
                            }
                            eventCounter = port.BytesToRead;
                        }

                        // The governing flag depends on the mode and switches once a probing
                        // thread finds a unit. It is sampled before the read, so a message already
                        // complete is still processed in the iteration that sees the stop.
                        if (lookingForDisplayUnit)
                            keepListening = continueScanningCOM;
                        else
                            keepListening = continueListenCOM;

                        if (continueWaitingForBytes)
                        {

                            byte[] buff;
                            byte[] buffLogFile;

                            bool msgOK = false;

                            // buffLogFile keeps the untrimmed bytes for the error dump, because
                            // buff may be cut below.
                            buff = new byte[port.BytesToRead];
                            buffLogFile = new byte[port.BytesToRead];
                            port.Read(buff, 0, port.BytesToRead);
                            buff.CopyTo(buffLogFile, 0);

                            Message.LogFile.PrintToLogFileExtraInfo(buff);

                            eventCounter = 0;
                            // eventCounter ends at buff.Length when there is no ESC byte.
                            while (eventCounter < buff.Length && buff[eventCounter] != '\x1B')
                                eventCounter++;

                            // Bytes before the first ESC are dropped. Example: a 10-byte read
                            // starting 0x0D 0x0A 0x1B 'A' has ESC at index 2 and becomes an 8-byte
                            // buffer starting at ESC. When ESC is at index 0, or there is none,
                            // nothing is cut.
                            if (eventCounter > 0 && eventCounter < buff.Length) // FÃ¶rsÃ¶ker genare en giltig sekvens
                            {
                                byte[] partBuff;

                                partBuff = new byte[buff.Length - eventCounter];

                                Array.Copy(buff, eventCounter, partBuff, 0, partBuff.Length);
                                buff = new byte[partBuff.Length];
                                Array.Copy(partBuff, buff, buff.Length);
                            }

                            // A unit is recognised by ESC followed by 'A' or 'W'; reads shorter
                            // than two bytes are not recognised.
                            if (buff.Length > 1 && buff[0] == '\x1B' && (buff[1] == 'A' || buff[1] == 'W'))
                            {
                                // On the first recognised message a probing thread registers the
                                // unit and switches to listening mode, so StopScan no longer ends
                                // it. It also appends the port to the saved list, e.g. "COM3"
                                // becomes "COM3,COM5".
                                if (lookingForDisplayUnit)
                                {
                                    AddMessageToUserGUI(strings.FoundDisplayUnitOnPort + " " + COMPort);
                                    DSerie.DSerie.ScanDriverUnitAdd(COMPort);
                                    lookingForDisplayUnit = false;

                                    string tmp = Info.get("savedcomports", "", "COMport");
                                    if (tmp.Length > 0)
                                        tmp = tmp + "," + COMPort;
                                    else
                                        tmp = COMPort;

                                    Info.set("savedcomports", tmp, Info.TYPE.USER, "COMport");
                                }


                                // Returns whether the message was understood, and through
                                // batchTargetFileName gives the file it produced for the batch
                                // export.
                                msgOK = DSerie.DSerie.InterpretateMessage(COMPort, buff, par, out batchTargetFileName);
                            }

                            // Reached for unrecognised reads and for messages DSerie rejects. The
                            // first dump logs each run of bytes of 32 or more as decimal values
                            // run together, breaking the line at each control byte: 'A','B',CR,'C'
                            // logs "6566" then "67". The second dump is in hex and ends a log line
                            // at each CR or LF.
                            if (!msgOK)
                            {
                                LogFile.PrintToLogFile("########## ERROR in D-BOX DUMP ##############");
                                string theString = "";
                                foreach (var s in buffLogFile)
                                {
                                    if (s < 32)
                                    {
                                        if (theString.Length > 0)
                                            LogFile.PrintToLogFile(theString);
                                        theString = "";
                                    }
                                    else
                                    {
                                        theString = theString + s.ToString();
                                    }

                                }
                                if (theString.Length > 0)
                                    LogFile.PrintToLogFile(theString);

                                LogFile.PrintToLogFile("--------------------------");

                                theString = "";
                                foreach (var s in buffLogFile)
                                {
                                    theString = theString + s.ToString("X") + " ";
                                    if (s == 0x0D || s == 0x0A)
                                    {
                                        LogFile.PrintToLogFile(theString);
                                        theString = "";
                                    }
                                    else
                                    {
                                        theString = theString + s.ToString("X") + " ";
                                    }
                                }

                                if (theString.Length > 0)
                                    LogFile.PrintToLogFile(theString);

                                LogFile.PrintToLogFile("--------------------------");
                            }
                            else if (par.runningBatch)
                            {
                                // exportera resultat till angiven fil
                                EasyLink.Program.Export.Export.ERRORTYPE errType = EasyLink.Program.Export.Export.ERRORTYPE.OK;
                                // Converts the file DSerie produced into CSV at
                                // par.resultFileName. Only an OK result sets BatchFileReady, and
                                // every outcome is shown in the batch window when one was given.
                                EasyLink.Program.Export.ExportCSV.ExportCSV eCSV = new EasyLink.Program.Export.ExportCSV.ExportCSV();
                                errType = eCSV.Save(batchTargetFileName, par.resultFileName);

                                switch (errType)
                                {
                                    case EasyLink.Program.Export.Export.ERRORTYPE.PROGRAM_TYPE_NOT_SUPPORTED:
                                        if (par.myBatchWindow != null)
                                            par.myBatchWindow.ShowMessageToUser(strings.ProgramTypeNotSupportedForCSVExport);
                                        break;
                                    case EasyLink.Program.Export.Export.ERRORTYPE.PROGRAM_TYPE_NOT_FOND_IN_INPUTFILE:
                                        if (par.myBatchWindow != null)
                                            par.myBatchWindow.ShowMessageToUser(strings.ProgramTypeInputFileNotSupported);
                                        break;
                                    case EasyLink.Program.Export.Export.ERRORTYPE.OK:
                                        if (par.myBatchWindow != null)
                                            par.myBatchWindow.ShowMessageToUser(strings.OK);
                                        BatchFileReady = true;
                                        break;
                                    default:
                                        if (par.myBatchWindow != null)
                                            par.myBatchWindow.ShowMessageToUser(strings.Unknown + " " + strings.Error);
                                        break;
                                }

                                // The intermediate file is deleted whatever the export result, and
                                // a failed delete is ignored.
                                try
                                {
                                    if (System.IO.File.Exists(batchTargetFileName))
                                    {
                                        System.IO.File.Delete(batchTargetFileName);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }

                    }
                }
                else
                {
                    LogFile.PrintToLogFile("########## ScanForCOMPortsThread  17 " + COMPort);
                }
                LogFile.PrintToLogFile("########## ScanForCOMPortsThread  18 " + COMPort);
            }
            catch (Exception exc)
            {
                LogFile.PrintToLogFile("########## ScanForCOMPortsThread  20 " + exc.ToString());
            }

            LogFile.PrintToLogFile("########## ScanForCOMPortsThread  21 " + COMPort);

            // Runs after a normal loop exit and after an exception alike. Both buffers are
            // discarded before Close.
            if (port != null)
            {
                LogFile.PrintToLogFile("########## ScanForCOMPortsThread  30 " + COMPort);
                try
                {
                    if (port.IsOpen)
                    {
                        LogFile.PrintToLogFile("########## ScanForCOMPortsThread  31 " + COMPort);
                        port.DiscardInBuffer();
                        port.DiscardOutBuffer();
                        port.Close();
                        port.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    LogFile.PrintToLogFile("########## ScanForCOMPortsThread  32 " + COMPort + "     " + exc.ToString());
                }
                port = null;
                par = null;
            }









            LogFile.PrintToLogFile("Exiting ScanForCOMPortsThread ");
        }
    }
}
