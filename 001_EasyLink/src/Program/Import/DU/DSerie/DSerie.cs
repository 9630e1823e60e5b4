/*
 * Handles D-series display units: adding and removing their tree nodes, and turning a received
 * byte block into a file. InterpretateMessage cuts the block at its first 0x1b byte and reads the
 * byte after it. 0x57 means a screen dump, which CreateImage renders into a bitmap saved as PNG.
 * 0x41 means a data dump, which ReadAndSaveDataDump passes through HeadDbox and saves as XML.
 * Interactively, files go into the folder of the unit's tree node and are added under it; batch
 * mode uses the temp folder and leaves the tree alone.
 */
using Measurements;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using EasyLink.Program.Export.ExportCSV;
using EasyLink.Extra;

namespace EasyLink.Program.Import.DU.DSerie
{
    class DSerie
    {
        /// <summary>
        /// Add new driveunit
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        static public bool ScanDriverUnitAdd(string drive)
        {
            // Adds the drive as a top-level D-series node; the result is always true.
            TreeDisplayUnit.AddItem(null, null, drive, TreeEasyLink.LEVELTYPE.DSERIE);
            return true;
        }

        /// <summary>
        /// Remove driveunit
        /// </summary>
        /// <param name="drive"></param>
        static public void ScanDriverUnitRemove(string drive)
        {
            try
            {
                // Any failure while removing the node is ignored.
                TreeDisplayUnit.RemoveDisplayUnit(drive);
            }
            catch { }
        }

        /// <summary>
        /// Dbox may return a screendump or a datadump, so work out what
        /// </summary>
        /// <param name="comp">The parameter given when the thread was created</param>
        /// <param name="myInData">The data to interpretate</param>
        /// <returns>True if we did something with the data</returns>
        static public bool InterpretateMessage(string COMPort, byte[] myInData, COMPort.COMThreadParameter comp, out string reultFileName)
        {
            bool interpretated = false;
            string tPath = "";
            TreeLevel m_node = null;
            reultFileName = null;

            try
            {
                // Blocks of three bytes or fewer are ignored and give false, with no message.
                if (myInData.Length > 3)
                {
                    if (comp.runningBatch)
                    {
                        tPath = System.IO.Path.GetTempPath();
                        // Strips a trailing separator, because one is added again before file
                        // names, e.g. /tmp/ becomes /tmp.
                        if (tPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            tPath = tPath.Substring(0, tPath.LastIndexOf(Path.DirectorySeparatorChar));
                        }
                    }
                    else
                    {
                        // Interactive mode needs the tree node for this port. Without one nothing
                        // is saved and false is returned.
                        m_node = TreeDisplayUnit.GetRootDisplayNode(COMPort);
                        if (m_node == null) return interpretated;

                        tPath = m_node.LPath;
                    }

                    // Skips every byte before the first 0x1b, e.g. 00 0d 1b 57 gives i = 2, so
                    // myData starts at 1b 57.
                    int i = 0;
                    while ((i < myInData.Count<byte>()) && myInData[i] != 0x1b)
                        i++;

                    if (i < myInData.Count<byte>())
                    {
                        byte[] myData = new byte[myInData.Count<byte>() - i];
                        Array.Copy(myInData, i, myData, 0, myData.Count<byte>());

                        // If 0x1b is the last byte, myData has length 1 and reading myData[1]
                        // throws. The catch below logs this and returns false.
                        if (myData[0] == 0x1b && myData[1] == 0x57)
                        {
                            //screen dump
                            System.Drawing.Bitmap myBitmap = null;
                            myBitmap = CreateImage(myData);

                            // In batch mode the image is rendered but not saved; reultFileName
                            // stays null and the call still returns true.
                            if (!comp.runningBatch)
                            {
                                //save screendump in measurementfolder
                                string tsDate = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture);
                                // The name is the localized screen dump label plus a
                                // yyyy_MM_dd_HH_mm_ss timestamp in invariant culture.
                                reultFileName = tPath + Path.DirectorySeparatorChar + strings.ScreenDumpCondensed + "_" + tsDate + ".png";
                                myBitmap.Save(reultFileName, System.Drawing.Imaging.ImageFormat.Png);
                            }

                            interpretated = true;

                            myBitmap.Dispose();
                        }
                        else if (myData[0] == 0x1b && myData[1] == 0x41)
                        {
                            //data dump
                            interpretated = ReadAndSaveDataDump(myData, tPath, out reultFileName);
                        }
                        else
                            MainWindow.ShowMessageToUser(strings.DBOXDUMPNotValid);
                    }
                    else
                        MainWindow.ShowMessageToUser(strings.DBOXDUMPNotValid);

                    // Only interactive results get a tree entry, added under the unit's node and
                    // marked untouched.
                    if ((interpretated) && (!comp.runningBatch) && (m_node != null))
                    {
                        TreeEasyLink temp = TreeDisplayUnit.AddItem(null, m_node, reultFileName, TreeEasyLink.LEVELTYPE.FILE);
                        TreeDisplayUnit.SetNodeTouched(temp, TreeEasyLink.TOUCHEDTYPE.UNTOUCHED);
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception gives false, and the port and the raw bytes, read as ASCII, are
                // written to the log file.
                interpretated = false;
                Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                Message.LogFile.PrintToLogFile("DSerie:InterpretateMessage exception thrown");
                Message.LogFile.PrintToLogFile("COMPort: " + COMPort + "'");
                Message.LogFile.PrintToLogFile("myInData: " + ASCIIEncoding.ASCII.GetString(myInData) + "'");
                Message.LogFile.PrintToLogFile(err.ToString());
                Message.LogFile.PrintToLogFile("-----------------------------------------");
            }

            return interpretated;
        }

        /// <summary>
        /// Draw a image from data
        /// </summary>
        /// <returns>A bitmap containing one image from DBOX</returns>
        public static System.Drawing.Bitmap CreateImage(byte[] myData)
        {
            int i = 0;
            int mode = 0;
            float xpos = 0;
            float x_pos = 0;
            float ypos = 0;
            float ystep = 8;
            int dataint = 0;
            int length = 0;
            System.Drawing.Font myFont = null;
            System.Drawing.Font smallFont = null;
            System.Drawing.Font bigFont = null;

            // The canvas is a fixed 200 by 200 pixels, filled white; anything drawn beyond it
            // falls outside the image.
            System.Drawing.Bitmap myBitmap = new System.Drawing.Bitmap(200, 200);
            System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(myBitmap);
            System.Drawing.SolidBrush blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

            //Draw white background
            gr.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White), 0, 0, myBitmap.Width, myBitmap.Height);

            xpos = 0;
            ypos = 0;
            try
            {
                //setup fonts
                i = 8;
                // Courier New shrinks one point at a time from 8 until a line is at most 8 pixels
                // high; the big font does the same from 16 down to 16 pixels.
                smallFont = new System.Drawing.Font("Courier New", i--, System.Drawing.FontStyle.Regular);
                while (smallFont.GetHeight() > 8)
                    smallFont = new System.Drawing.Font("Courier New", i--, System.Drawing.FontStyle.Regular);

                i = 16;
                bigFont = new System.Drawing.Font("Courier New", i--, System.Drawing.FontStyle.Regular);
                while (bigFont.GetHeight() > 16)
                    bigFont = new System.Drawing.Font("Courier New", i--, System.Drawing.FontStyle.Regular);

                myFont = smallFont;

                // Byte-by-byte state machine in which mode says what the next byte means. Since
                // myData starts with 1b 57, the third byte is always read as the line size
                // selector.
                for (i = 0; i < myData.Length; i++)
                {
                    switch (mode)
                    {
                        // Plain mode: 0x0a moves down one line of ystep pixels, 0x0d sets x back
                        // to 0 and 0x1b starts an escape. Every other byte is skipped, so text
                        // characters are not drawn.
                        case 0:
                            switch (myData[i])
                            {
                                case 0x0a:
                                    ypos += ystep;
                                    break;
                                case 0x0d:
                                    xpos = 0;
                                    break;
                                case 0x0e:
                                    break;
                                case 0x1b:
                                    mode = 100;
                                    break;
                                default:
                                    length = 0;
                                    break;
                            }
                            break;
                        // After 0x1b, 0x41 skips one byte, 0x4b starts a bitmap run and 0x57
                        // selects the line size. Any other byte leaves mode at 100, so the
                        // following byte is still read as an escape command.
                        case 100:
                            switch (myData[i])
                            {
                                case 0x41:
                                    mode = 110;
                                    break;
                                case 0x4b:
                                    mode = 120;
                                    break;
                                case 0x57:
                                    mode = 130;
                                    break;
                                default:
                                    length = 0;
                                    break;
                            }
                            break;
                        case 110:
                            mode = 0;
                            break;
                        case 120:
                            // The run length is two bytes, low byte first, e.g. 2c 01 gives 1 *
                            // 256 + 44 = 300 columns. A length of 0 draws nothing.
                            length = myData[i];
                            mode = 121;
                            break;
                        case 121:
                            dataint = myData[i];
                            dataint *= 256;
                            dataint += length;
                            if (dataint < 1)
                                mode = 0;
                            else
                            {
                                x_pos = xpos;
                                mode = 122;
                            }
                            break;
                        case 122:
                            // Each data byte is one column 8 pixels tall: bit 0 is drawn on the
                            // bottom row (ypos + 7) and bit 7 on the top row (ypos).
                            int mask;
                            for (int x = 0; x < 8; x++)
                            {
                                mask = 1 << x;
                                if ((myData[i] & mask) != 0)
                                {
                                    gr.FillRectangle(blackBrush, xpos, ypos + (7 - x), 1, 1);
                                }
                            }
                            xpos++;
                            dataint--;
                            // After the last column, x returns to where the run began, so the band
                            // after the next line feed starts at the same x.
                            if (dataint < 1)
                            {
                                mode = 0;
                                xpos = x_pos;
                            }
                            break;
                        case 130:
                            // 0x01 or 0x31 select the big font and 16-pixel line steps; any other
                            // byte selects the small font and 8-pixel steps.
                            if (myData[i] == 0x01 || myData[i] == 0x31)
                            {
                                myFont = bigFont;
                                ystep = 16;
                            }
                            else
                            {
                                myFont = smallFont;
                                ystep = 8;
                            }
                            mode = 0;
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                // Rendering stops at the first error, which is logged; the bitmap drawn up to that
                // point is still returned.
                Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                Message.LogFile.PrintToLogFile("DSerie:CreateImage exception thrown");
                Message.LogFile.PrintToLogFile(err.ToString());
                Message.LogFile.PrintToLogFile("-----------------------------------------");
            }

            return myBitmap;
        }

        /// <summary>
        /// Sends the dump through HeadDbox, then saves the XML under the folder and file name that
        /// HeadDbox holds after Clean and Read. newtPath stays empty unless the XML is saved.
        /// </summary>
        private static bool ReadAndSaveDataDump(byte[] myData, string tPath, out string newtPath)
        {
            bool resultat = false;
            HeadDbox headDbox = new HeadDbox();
            XmlDocument myXmlDocument = new XmlDocument();

            newtPath = "";
            try
            {
                // Read runs only if Clean accepts the data. Either one returning false gives
                // false, with no message.
                if (headDbox.Clean(myData, tPath))
                {
                    if (headDbox.Read(myXmlDocument))
                    {
                        newtPath = headDbox.tPath + Path.DirectorySeparatorChar + headDbox.fileName;
                        myXmlDocument.Save(newtPath);

                        resultat = true;
                    }
                }
            }
            catch (Exception err)
            {
                // On an exception the user sees a message box, the error goes to the GUI output,
                // and the result is false.
                EasyLink.Extra.MessageBox.ShowMe(strings.SomeThingWrongDBoxDump, "", null, EasyLink.Extra.MessageBox.TYPE.OK, EasyLink.Extra.MessageBox.IMAGE.NONE);
                EasyLink.Message.Stdout.PrintCritical(strings.SomeThingWrongDBoxDump, EasyLink.Message.CHANNEL.STDOUTGUI);
                EasyLink.Message.Stdout.PrintCritical(err.ToString(), EasyLink.Message.CHANNEL.STDOUTGUI);
                resultat = false;
            }
            return resultat;
        }
    }
}
