/*
 * Keeps one WPF TreeView, set through setTree, and offers static routines that find, add, copy and
 * remove its nodes, and print the files of a unit. Each public entry point checks
 * Dispatcher.CheckAccess. It then either runs its Help counterpart directly or passes it to
 * Dispatcher.Invoke, which blocks until the UI thread is done, so values written inside the lambda
 * are visible when the method returns. Adding nodes also changes the disk: folders are created and
 * files are copied, and removing DSERIE units deletes their folders. Printing keeps its page
 * position and its next file in static fields, which Print sets up before the PrintPage handler
 * reads them.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Drawing.Printing;

namespace EasyLink.Extra
{
    /// <summary>
    /// All members are static and share the single tree in DisplayUnitTree. setTree must be called
    /// before any member that uses the tree, since only AddItem and RemoveDisplayUnit return early
    /// while it is still null.
    /// </summary>
    class TreeDisplayUnit
    {
        private static TreeView DisplayUnitTree=null;
        public static void setTree(TreeView newTree)
        {
            DisplayUnitTree = newTree;
        }
       
        #region " TREEDATA "

        #region" TREE FINDING "

        /// <summary>
        /// Scans only the top-level items, casting each to TreeLevel, and returns the first one
        /// whose IsSameLevel matches drive, or null when none does. Off the UI thread the same scan
        /// runs inside Dispatcher.Invoke and stores its find in rootNode through the closure.
        /// </summary>
        public static TreeLevel GetRootDisplayNode(string drive)
        {
            TreeLevel rootNode = null;

            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                for (int i = 0; i < DisplayUnitTree.Items.Count; i++)
                {
                    TreeLevel temp = (TreeLevel)DisplayUnitTree.Items.GetItemAt(i);
                    if (temp.IsSameLevel(drive))
                    {
                        rootNode = temp;
                        break;
                    }
                }
            } else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    for (int i = 0; i < DisplayUnitTree.Items.Count; i++)
                    {
                        TreeLevel temp = (TreeLevel)DisplayUnitTree.Items.GetItemAt(i);
                        if (temp.IsSameLevel(drive))
                        {
                            rootNode = temp;
                            break;
                        }
                    }

                }));
            }
            return rootNode;
        }

        /// <summary>
        /// Looks among the direct children of node for a directory item whose LName equals
        /// subNodeName once both are trimmed, so " Data " matches "Data". The comparison is ordinal
        /// and case-sensitive. A null node gives null. File children are never returned, even when
        /// their names match. The first match comes back cast to TreeLevel.
        /// </summary>
        public static TreeLevel GetSubDisplayNode(TreeLevel node, string subNodeName)
        {
            TreeEasyLink temp;
            TreeEasyLink retVal;

            if (node == null) return null;

            retVal = null;
            temp = null;

            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                for (int i = 0; i < node.Items.Count; i++)
                {
                    temp = (TreeEasyLink)node.Items.GetItemAt(i);
                    if (temp.IsDirectoryItem())
                    {
                        if (temp.LName.Trim().Equals(subNodeName.Trim()))
                        {
                            retVal = temp;
                            break;
                        }
                    }
                }
            } else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    for (int i = 0; i < node.Items.Count; i++)
                    {
                        temp = (TreeEasyLink)node.Items.GetItemAt(i);
                        if (temp.IsDirectoryItem())
                        {
                            if (temp.LName.Trim().Equals(subNodeName.Trim()))
                            {
                                retVal = temp;
                                break;
                            }
                        }
                    }
                }));
            }
            if (retVal == null) return null;
            return (TreeLevel)retVal;
        }
        #endregion
        #region " TREE MODIFY STUFF "

        /// <summary>
        /// Removes from one item collection every item that IsSameLevel reports as matching mt,
        /// then redraws the tree. CTYPE picks the collection: 1 means the Items of a parent node, 0
        /// means the top level of the tree.
        /// </summary>
        public static void RemoveDuplicateHelp(TreeEasyLink parentNode,  TreeEasyLink mt)
        {
            int CTYPE = 0;
            // When mt already sits in the tree, its own container wins over the parentNode
            // argument. A node parent replaces parentNode, while a parent that is the TreeView
            // itself keeps CTYPE 0, even if parentNode was given. A detached mt with a parentNode
            // searches that node; with neither, the top level is searched.
            if (mt.Parent != null)
            {
                if (!mt.Parent.GetType().Name.Equals("TreeView"))
                {
                    parentNode = (TreeEasyLink)mt.Parent;
                    CTYPE = 1;
                }
            } else if (parentNode != null)
            {
                CTYPE = 1;
            }
            switch (CTYPE)
            {
                case 0:
                    {
                        int c = 0;
                        // The index only advances when nothing was removed, because RemoveAt
                        // shifts the next item into slot c. Given [A, B, A'] where A and A' match,
                        // A is removed at c 0, c then moves past B, and A' is removed at c 1,
                        // leaving [B].
                        while (c < DisplayUnitTree.Items.Count)
                        {
                            // Compare level information
                            TreeEasyLink temp = (TreeEasyLink)DisplayUnitTree.Items.GetItemAt(c);
                            if (temp.IsSameLevel(mt))
                            {
                                // Found a match: remove the TreeEasyLink from Treeview 
                                DisplayUnitTree.Items.RemoveAt(c);
                            }
                            else
                            {
                                c++; // Next UNIT level item
                            }
                        }
                        break;
                    }

                case 1:
                    {
                        int c = 0;
                        // The same removal loop, run over the children of the parent node.
                        while (c < parentNode.Items.Count)
                        {
                            // Compare level information
                            TreeEasyLink temp = (TreeEasyLink)parentNode.Items.GetItemAt(c);
                            if (temp.IsSameLevel(mt))
                            {
                                // Found a match: remove the TreeEasyLink from the Treeview
                                parentNode.Items.RemoveAt(c);
                            }
                            else
                            {
                                c++; // Next  level item
                            }
                        }
                        break;
                    }
            }

            DisplayUnitTree.InvalidateVisual();
        }

        /// <summary>
        /// Builds a node for path according to newDUType and places it under parentNode, or at the
        /// top level when parentNode is null. Any matching node is removed first, and the new node
        /// is marked NEW. Must run on the UI thread; AddItem and AddDirectory arrange that. Returns
        /// null for a level type with no case here, and for a refused or failed copy. After a
        /// logged exception it returns whatever newData held at that point.
        /// </summary>
        public static TreeEasyLink AddItemItemHelp(TreeEasyLink fromNode, TreeEasyLink parentNode, string path, TreeEasyLink.LEVELTYPE newDUType)
        {
            TreeEasyLink newData = null;
            try
            {

                switch (newDUType)
                {

                    case TreeEasyLink.LEVELTYPE.FILE:
                        {
                            // With a fromNode, the file is first copied from fromNode.LPath to
                            // path. Without one, the node only describes a file already at path,
                            // which is how AddDirectoryHelp calls it.
                            if (fromNode != null)
                            {
                                // A copy onto the same path is refused before any disk access, and
                                // no node is added.
                                if (fromNode.LPath.Equals(path))
                                {
                                    return null;
                                }
                                // Errors from creating the folder are swallowed; the copy then
                                // fails. A failed copy is logged and adds no node.
                                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                                {
                                    // Directory does not exist! Create it!
                                    try
                                    {
                                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                                    } catch
                                    {
                                    }
                                }
                                try
                                {
                                    // When the copy fails, fromNode keeps its touched state,
                                    // because the reset to NORMAL only runs after a successful
                                    // copy. The overwriting Copy replaces an existing target, which
                                    // is kept when the copy fails.
                                    System.IO.File.Copy(fromNode.LPath, path,true);
                                    fromNode.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NORMAL);
                                } catch (Exception ex)
                                {
                                    EasyLink.Message.LogFile.PrintToLogFile("AddItemItemHelp: copy to '" + path + "' failed: " + ex.Message);
                                    return null;
                                }
                            }
                            // The node is built from the target path, so its data is read from the
                            // copy and not from the source.
                            var mtFile = new TreeFile();
                            mtFile.AddDataToChild(path, TreeEasyLink.TREEICON.FILE);
                            newData = mtFile;
                            break;
                        }

                    case TreeEasyLink.LEVELTYPE.DIRECTORY:
                        {
                            // A folder node also creates its folder on disk. An error from that is
                            // ignored, and the node is still added.
                            if (!System.IO.Directory.Exists(path))
                            {
                                // Directory does not exist! Create it!
                                try
                                {
                                    System.IO.Directory.CreateDirectory(path);
                                } catch
                                {
                                }
                            }
                            var mtLevel = new TreeLevel();
                            mtLevel.AddDataToChild(path, TreeEasyLink.TREEICON.DIRECTORY, newDUType);
                            newData = mtLevel;
                            break;
                        }

                    // Unit nodes touch no disk. They only get the DISPLAYUNIT icon and keep their
                    // own level type.
                    case TreeEasyLink.LEVELTYPE.DSERIE:
                    case TreeEasyLink.LEVELTYPE.ESERIE:
                        {
                            var mtLevel = new TreeLevel();
                            mtLevel.AddDataToChild(path, TreeEasyLink.TREEICON.DISPLAYUNIT, newDUType);
                            newData = mtLevel;
                            break;
                        }
                }
                if (newData != null)
                {
                    // Removing matches first means that adding the same path again replaces the
                    // old node instead of listing it twice.
                    RemoveDuplicateHelp(parentNode, newData);
                    if (parentNode == null)
                    {
                        DisplayUnitTree.Items.Add(newData);
                    } else
                    {
                        parentNode.Items.Add(newData);
                    }
                    // The NEW mark is set after the node is placed, so a caller can still change
                    // it; AddDirectoryHelp does.
                    newData.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NEW);
                }
            } catch (Exception ex)
            {
                EasyLink.Message.LogFile.PrintToLogFile("----------------- ERROR -----------------");
                EasyLink.Message.LogFile.PrintToLogFile("AddItemItemHelp: path: " + path + "'");
                EasyLink.Message.LogFile.PrintToLogFile(ex.ToString());
                EasyLink.Message.LogFile.PrintToLogFile("-----------------------------------------");
            }
            DisplayUnitTree.InvalidateVisual();
            
            return newData;
        }


        /// <summary>
        /// Entry point that any thread can call. It returns null without doing anything when no
        /// tree has been set. Otherwise it runs AddItemItemHelp on the UI thread and returns that
        /// node.
        /// </summary>
        public static TreeEasyLink AddItem(TreeEasyLink fromNode, TreeEasyLink parentNode, string path, TreeEasyLink.LEVELTYPE newDUType)
        {
            TreeEasyLink retVal = null;

            if (DisplayUnitTree == null) return null;

            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                retVal = AddItemItemHelp( fromNode, parentNode, path, newDUType);
            }
            else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    retVal = AddItemItemHelp( fromNode, parentNode, path, newDUType);
                }));
            }


            return retVal;
        }

        /// <summary>
        /// Recursively mirrors the folder newPath under node. Every subfolder becomes a DIRECTORY
        /// TreeLevel and is filled completely before the next one starts. After all folders, the
        /// files are added in the order FileSort gives. Any exception ends the walk silently, and
        /// the nodes added so far stay in place.
        /// </summary>
        public static void AddDirectoryHelp(TreeEasyLink node, string newPath)
        {
            if (node == null) return;

            try
            {

                FileSort mySort = new FileSort();
                
                #region " Sub directory "
                
                foreach (string s in System.IO.Directory.GetDirectories(newPath))
                {

                    // Folder nodes are added straight to node.Items instead of through
                    // AddItemItemHelp. So no duplicate removal runs, no folder is created, and
                    // they get no NEW mark.
                    TreeLevel folder = new TreeLevel();
                    folder.AddDataToChild(s, TreeEasyLink.TREEICON.DIRECTORY, TreeEasyLink.LEVELTYPE.DIRECTORY);
                    node.Items.Add(folder);

                    AddDirectoryHelp(folder, s);
                                    
                }
                #endregion

                #region "Files"
                // FileSort supplies the list of files: its Sorted items set the order and carry
                // the Exists flag used below.
                mySort.ReadDirectory(newPath);
                mySort.checkDirectory(EasyLink.Information.Info.get("datadir", "", null));

                foreach (FileSort.FileItem fi in mySort.Sorted)
                {
                    bool AddFile = true;
                    // The file named TreeLevelInformation.UniqueFileName never gets a node.
                    if (Path.GetFileName(fi.FilePath).Equals(TreeLevelInformation.UniqueFileName)) AddFile = false;

                    if (AddFile)
                    {
                            TreeFile file = null;

                            // Called without a fromNode, so nothing is copied; AddItemItemHelp
                            // still removes any matching node under node before adding.
                            file = (TreeFile)AddItemItemHelp(null,node, fi.FilePath,TreeEasyLink.LEVELTYPE.FILE);

                            // fi.Exists decides the mark. NORMAL when it is set, otherwise NEW,
                            // replacing the NEW that AddItemItemHelp has just set.
                            if (fi.Exists)
                            {
                                file.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NORMAL);
                            }
                            else
                            {
                                file.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NEW);
                            }
                    }
                }
                #endregion
            }
            catch { }

        }

        /// <summary>
        /// Fills node from the folder at path on the UI thread, and waits until the whole walk has
        /// finished.
        /// </summary>
        public static void AddDirectory(TreeEasyLink node, string path)
        {
            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                AddDirectoryHelp(node,path);
            }
            else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    AddDirectoryHelp(node,path);

                }));
            }

        
        }

        /// <summary>
        /// On the UI thread, removes from the container of mt every item that IsSameLevel matches
        /// to mt. A detached mt is searched for at the top level. No file on disk is touched.
        /// </summary>
        public static void EraseItem(TreeEasyLink mt)
        {
            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                RemoveDuplicateHelp(null, mt);
            }
            else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    RemoveDuplicateHelp(null, mt);

                }));
            }

        }

        /// <summary>
        /// Empties the top level by removing index 0 until no item is left. For DSERIE items, the
        /// folder at LPath is first deleted from disk with all its contents. Other types are only
        /// taken out of the tree. A failed delete is ignored, and the item is removed anyway.
        /// </summary>
        public static void RemoveAllDisplayUnitHelp()
        {
            try
            {

                while (DisplayUnitTree.Items.Count > 0)
                {
                    TreeEasyLink temp = (TreeEasyLink)DisplayUnitTree.Items.GetItemAt(0);
                    if (temp != null)
                    {
                        if (temp.LType == TreeEasyLink.LEVELTYPE.DSERIE)
                        {
                            try
                            {
                                if (System.IO.Directory.Exists(temp.LPath))
                                {
                                    System.IO.Directory.Delete(temp.LPath, true);
                                }
                            }
                            catch { }
                        }
                    }
                    DisplayUnitTree.Items.RemoveAt(0);
                }

                DisplayUnitTree.InvalidateVisual();
            }
            catch { }

        }

        /// <summary>
        /// Clears all units on the UI thread and waits for the folder deletions to finish.
        /// </summary>
        public static void RemoveAllDisplayUnit()
        {
            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                RemoveAllDisplayUnitHelp();
            }
            else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    RemoveAllDisplayUnitHelp();

                }));
            }

        }

        /// <summary>
        /// Removes the first top-level item that IsSameLevel matches to drive. First a trailing
        /// directory separator is dropped, then a trailing volume separator, so on Windows "E:\"
        /// becomes "E:" and then "E". This order matters, because the colon is only the last
        /// character once the backslash is gone. A DSERIE match also loses its folder on disk.
        /// </summary>
        public static void RemoveDisplayUnitHelp(string drive)
        {
            try
            {

                string localDrive = drive;

                if (localDrive.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) localDrive = localDrive.Substring(0, localDrive.Length - 1);
                if (localDrive.EndsWith(System.IO.Path.VolumeSeparatorChar.ToString())) localDrive = localDrive.Substring(0, localDrive.Length - 1);

                for (int i = 0; i < DisplayUnitTree.Items.Count; i++)
                {
                    TreeEasyLink temp = (TreeEasyLink)DisplayUnitTree.Items.GetItemAt(i);
                    if (temp.IsSameLevel(localDrive))
                    {
                        if (temp.LType == TreeEasyLink.LEVELTYPE.DSERIE)
                        {
                            try
                            {
                                if (System.IO.Directory.Exists(temp.LPath))
                                {
                                    System.IO.Directory.Delete(temp.LPath, true  );
                                }
                            } catch { }
                        }
                        DisplayUnitTree.Items.RemoveAt(i);
                        // Returning here means each call removes at most one item.
                        return;
                    }
                }

                DisplayUnitTree.InvalidateVisual();
            } catch { }

        }

        /// <summary>
        /// Does nothing when no tree has been set; otherwise removes the unit on the UI thread.
        /// </summary>
        public static void RemoveDisplayUnit(string drive)
        {
            if (DisplayUnitTree == null) return;
            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                RemoveDisplayUnitHelp(drive);
            } else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    RemoveDisplayUnitHelp(drive);

                }));
            }
        }


        /// <summary>
        /// Sets the touched state of mt on the UI thread, NORMAL unless another state is passed. A
        /// null mt is ignored.
        /// </summary>
        public static void SetNodeTouched(TreeEasyLink mt, TreeEasyLink.TOUCHEDTYPE newTouchType = TreeEasyLink.TOUCHEDTYPE.NORMAL)
        {
            if (mt == null) return;
            if (DisplayUnitTree.Dispatcher.CheckAccess())
            {
                mt.SetTouchedType(newTouchType);
            }
            else
            {
                DisplayUnitTree.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    mt.SetTouchedType(newTouchType);
                }));
            }
        }
        #endregion

        /// <summary>
        /// Shared print state: the font, the current vertical position on the page, and the line
        /// height taken from the font.
        /// </summary>
        private static System.Drawing.Font myPrintFont = null;
        private static int yPrint = 0;
        private static int yPrintStep = 0;

        /// <summary>
        /// The next file to print, and the unit whose header opens every page.
        /// </summary>
        private static TreeFile myPrintNode = null;
        private static TreeLevel myPrintUnitNode = null;
        /// <summary>
        /// The index, among the unit's file children, of the next file to print; Print sets it to
        /// the file after the first one printed. Folder children are not printed.
        /// </summary>
        private static int myPrintNodeCnt = 0;

        /// <summary>
        /// Prints the unit, followed by one block per file, starting at fromNode when it is a file.
        /// The unit is the file's parent. For a unit, printing starts at its first file.
        /// </summary>
        public static void Print(TreeEasyLink fromNode)
        {
            // A null node prints nothing, and no dialog is shown.
            if (fromNode == null) return;

            System.Drawing.Printing.PrintDocument pd = new PrintDocument();
            // A 10-pixel monospace font keeps the padded labels of PrintHelperUnitHelper aligned.
            // Its Height becomes the step between lines.
            myPrintFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel) ;
            yPrintStep = myPrintFont.Height;

            myPrintNode = null;
            // For files A, B and C with fromNode B, IndexOf gives 1, so the counter becomes 2 and
            // C is the next file after B.
            if (fromNode.IsFileItem())
            {
                myPrintUnitNode = (TreeLevel)fromNode.Parent;
                myPrintNode = (TreeFile)fromNode;
                myPrintNodeCnt = myPrintUnitNode.Items.OfType<TreeFile>().ToList().IndexOf(myPrintNode) + 1;
            } else
            {
                // Printing starts at the first file child of the unit. With no file child,
                // myPrintNode stays null and PrintHelper draws nothing.
                myPrintUnitNode = (TreeLevel)fromNode;
                myPrintNode = null;
                if ( myPrintUnitNode.Items.Count> 0)
                {
                    myPrintNode = myPrintUnitNode.Items.OfType<TreeFile>().FirstOrDefault();
                }
                myPrintNodeCnt = 1;
            }
            // Starting y for the first page; PrintHelper sets it back to 20 after each page.
            yPrint = 20;

            System.Windows.Forms.PrintDialog pdialog = new System.Windows.Forms.PrintDialog();

            System.Drawing.Printing.PrintDocument pd2 = new PrintDocument();
            // pd2 is both the document the dialog edits and the one that gets printed, so the
            // dialog's choices apply to it.
            pd2.DefaultPageSettings.Landscape = true;
            pdialog.Document = pd2;
            // Cancel prints nothing. The pd created above is never used.
            if (pdialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            // Print calls PrintHelper once per page until it leaves HasMorePages false.
            pd2.PrintPage += new PrintPageEventHandler(PrintHelper);
            pd2.Print();

        }
        /// <summary>
        /// Writes one "label: value" line at x 20 and moves down one line. The header is padded
        /// with spaces and cut to exactly 30 characters, so the colons line up in the monospace
        /// font. "Unit" becomes "Unit" plus 26 spaces, and a label longer than 30 characters loses
        /// its tail.
        /// </summary>
        public static void  PrintHelperUnitHelper(string header, string str, System.Drawing.Printing.PrintPageEventArgs e)
        {
            str = (header + "                                   ").Substring(0, 30) + ": " + str;
            e.Graphics.DrawString(str, myPrintFont, System.Drawing.Brushes.Black, 20, yPrint);
            yPrint += yPrintStep;

        }
        /// <summary>
        /// Writes column labels that match the layout of each file block in PrintHelper: three
        /// stacked lines, then one row of six columns, then a gap of two lines.
        /// </summary>
        public static void PrintHelperPageFileHeader(System.Drawing.Printing.PrintPageEventArgs e)
        {
             int sepWidth = 0;
             int left = 20;

            System.Drawing.Size pageSize = e.MarginBounds.Size;

            // The usable width minus the left margin is split into six equal columns. A margin
            // width of 1000 gives 163, so the columns start at 20, 183, 346, 509, 672 and 835.
            sepWidth = (pageSize.Width - left) / 6;

            e.Graphics.DrawString(strings.FileInformation, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
            yPrint += yPrintStep;
            e.Graphics.DrawString(strings.MeasureOperator, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              yPrint += yPrintStep ;
              e.Graphics.DrawString(strings.MeasureProgram, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              yPrint += yPrintStep ;
              e.Graphics.DrawString(strings.MeasureDate, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              e.Graphics.DrawString(strings.MeasureName, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              e.Graphics.DrawString(strings.MeasureUnit, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              e.Graphics.DrawString(strings.MeasureBarcode, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              e.Graphics.DrawString(strings.MeasureID, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              e.Graphics.DrawString(strings.MeasureBoxID, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
              left += sepWidth;
              yPrint += (2 * yPrintStep);
        
        }
        /// <summary>
        /// The unit name is always printed. ESERIE units add their dates and versions. Then come a
        /// two-line gap and the column labels.
        /// </summary>
        public static void PrintHelperPageHeader(System.Drawing.Printing.PrintPageEventArgs e)
        {

            PrintHelperUnitHelper(strings.UnitType, myPrintUnitNode.getUnitName(), e);
            if (myPrintUnitNode.IsESERIEItem())
            {
                PrintHelperUnitHelper(strings.ProductionDate, myPrintUnitNode.ProductionDate,e);
                PrintHelperUnitHelper(strings.CalibrationDate , myPrintUnitNode.CalibrationDate , e);
                PrintHelperUnitHelper(strings.HardwareVersion ,  myPrintUnitNode.getUHardwareVersion () , e);
                PrintHelperUnitHelper(strings.SoftwareVersion ,  myPrintUnitNode.getUSoftwareVersion (),e );
                PrintHelperUnitHelper(strings.DisplayUnit ,   myPrintUnitNode.getUSlaveVersion (), e);
                PrintHelperUnitHelper(strings.SlaveVersion ,   myPrintUnitNode.getUSlaveVersion (), e);
            }
            yPrint += (2 * yPrintStep);
            PrintHelperPageFileHeader(e);

        }

        /// <summary>
        /// PrintPage handler. It writes blocks until the next one would leave fewer than six lines
        /// of room and sets HasMorePages while files remain. The unit header is repeated on
        /// every page.
        /// </summary>
        public static void PrintHelper(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {

            // Cleared first, so the job ends unless another file is left. With no current file,
            // the page stays blank.
            e.HasMorePages = false;
            if (myPrintNode != null)
            {
                bool mp = true;

                int sepWidth = 0;
                int left = 20;

                System.Drawing.Size pageSize = e.MarginBounds.Size;

                // Every page repeats the unit header before its first block.
                PrintHelperPageHeader(e);

                sepWidth = (pageSize.Width - left) / 6;

                // Each pass prints one file block: a rule, then the name, operator and program on
                // their own lines. A row follows with date, measure name, unit system, barcode, an
                // empty ID column and box ID, then a gap. In all the block takes 4 units plus five
                // line steps.
                while (mp)
                {
                    e.Graphics.DrawLine(new System.Drawing.Pen(System.Drawing.Color.Black, 1), 20, yPrint, pageSize.Width, yPrint);
                    yPrint += 4;

                    e.Graphics.DrawString(myPrintNode.LName, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    yPrint += yPrintStep;
                    e.Graphics.DrawString(myPrintNode.FOperator, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    yPrint += yPrintStep;
                    string name="";
                    string desc = "";
                    // Only the program name is drawn; it is looked up from the application ID of
                    // the file.
                    EasyLink.Information.Default.GetProgramName(myPrintNode.FProgram, out name, out desc);
                    e.Graphics.DrawString( name, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    yPrint += yPrintStep;
                    e.Graphics.DrawString(Measurements.Utilities.Xml.XmlUtils.CreateDateTime(myPrintNode.FDate, Measurements.Utilities.Xml.XmlUtils.DATETYPE.HEADER), myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    left += sepWidth;
                    e.Graphics.DrawString(myPrintNode.FName , myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    left += sepWidth ;
                    // Only Imperial gets its own label; every other unit system is printed as
                    // metric.
                    if (myPrintNode.FUnit == Measurements.UnitConverter.UnitSystems.Imperial)
                    {
                        e.Graphics.DrawString(strings.Imperial , myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                        left += sepWidth ;
                    } 
                    else 
                    {
                        e.Graphics.DrawString(strings.Metric, myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                        left += sepWidth ;
                    }
                    e.Graphics.DrawString(myPrintNode.FBarcode , myPrintFont, System.Drawing.Brushes.Black, left, yPrint);
                    left += sepWidth;
                    // The file has no ID to print, so its column stays empty.
                    left += sepWidth;
                    e.Graphics.DrawString(myPrintNode.FBoxID , myPrintFont, System.Drawing.Brushes.Black, left, yPrint);

                    left += sepWidth;
                    left = 20;
                   
                    yPrint += yPrintStep;
                    yPrint += yPrintStep;
                    // myPrintNodeCnt is the index of the next file to print among the unit's
                    // file children; folder children are skipped.
                    if (myPrintUnitNode.Items.OfType<TreeFile>().Count() > myPrintNodeCnt)
                    {
                        myPrintNode = myPrintUnitNode.Items.OfType<TreeFile>().ElementAt(myPrintNodeCnt++);
                        e.HasMorePages = true;
                        // Ends the page when one more block with its margin would run past the
                        // bottom. With a step of 12 and a height of 700, y at 640 gives 712, so
                        // the page stops. The file already fetched then opens the next page.
                        if (yPrint+( 6*yPrintStep) > pageSize.Height)
                        {
                            mp = false;
                        }
                    }
                    else
                    {
                        e.HasMorePages = false;
                        mp = false;
                    }
                    }
                // Back to the top for the next page. The footer is placed from the page height,
                // not from yPrint.
                yPrint = 20;
                System.Drawing.SizeF stringSize = new System.Drawing.SizeF();
                stringSize = e.Graphics.MeasureString(EasyLink.Information.Default.GetDefaultPrinterFooter(), myPrintFont);

                // Centres the footer. A width of 1000 and text 300 wide put it at 350, two lines
                // above the bottom of the margin size.
                left = (pageSize.Width - (int)stringSize.Width) / 2;
                e.Graphics.DrawString(EasyLink.Information.Default.GetDefaultPrinterFooter(), myPrintFont, System.Drawing.Brushes.Black, left, pageSize.Height - (2 * yPrintStep));
            }
        }
        /// <summary>
        /// Copies each selected node into toNode after checking the target. A file target is
        /// replaced by its parent. A null target, or one that is then not a directory item, is
        /// refused with a message. An empty selection is also refused.
        /// </summary>
        public static void CopyFile(Window myWindow, List<TreeEasyLink> SelectedNodes, TreeEasyLink toNode) 
        {
            if (toNode == null)
            {
                MessageBox.ShowMe(myWindow, strings.NoLevelSelected, "",null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }
            if (toNode.IsFileItem())
            {
                toNode = (TreeEasyLink)toNode.Parent;
            }
            if (!toNode.IsDirectoryItem())
            {
                MessageBox.ShowMe(myWindow, strings.NoLevelSelected, "", null,MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }
            if (SelectedNodes.Count() == 0)
            {
                MessageBox.ShowMe(myWindow, strings.NoSourceIsSelected, "", null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }
            foreach (TreeEasyLink fromNode in SelectedNodes)
            {
                CopyFileHelp(myWindow, fromNode, toNode);
            }
        }
        /// <summary>
        /// Same target checks for a single source; fromNode itself is not checked.
        /// </summary>
        public static void CopyFile(Window myWindow, TreeEasyLink fromNode, TreeEasyLink toNode)
        {
            if (toNode == null)
            {
                MessageBox.ShowMe(myWindow ,strings.NoLevelSelected, "", null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
                }
            if (toNode.IsFileItem())
            {
               toNode  = (TreeEasyLink)toNode.Parent;
            } 
            if (!toNode.IsDirectoryItem())
            {
                MessageBox.ShowMe(myWindow, strings.NoLevelSelected, "", null, MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            } 
        
            CopyFileHelp(myWindow, fromNode, toNode);

        }
        /// <summary>
        /// Copies the files of fromNode into toNode, and each subfolder into the folder of the same
        /// name under toNode. A file node that has no children is copied on its own.
        /// </summary>
        private static void CopyFileHelp(Window myWindow, TreeEasyLink fromNode, TreeEasyLink toNode)
        {
            // Folder children recurse into the folder of the same name under toNode. That folder
            // is found by GetSubDisplayNode, or created on disk and in the tree through AddItem.
            // File children are copied one by one through AddItem, and children that are neither
            // are skipped.
            if (fromNode.Items.Count > 0)
            {
                foreach (TreeEasyLink newfromNode in fromNode.Items)
                {
                    if (newfromNode.IsDirectoryItem())
                    {
                        // The target path joins the path of toNode with the last name of the
                        // source, so "D:\Unit" and "C:\Data\Run1" give "D:\Unit\Run1".
                        string path = toNode.LPath + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(newfromNode.LPath);
                        CopyFileHelp(myWindow, newfromNode, GetSubDisplayNode((TreeLevel)toNode, Path.GetFileName(path)) ?? AddItem(null, toNode, path, TreeEasyLink.LEVELTYPE.DIRECTORY));
                    } else if (newfromNode.IsFileItem())
                    {
                        string path =toNode.LPath +  System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(newfromNode.LPath);
                        AddItem(newfromNode, toNode, path, TreeEasyLink.LEVELTYPE.FILE);
                    }
                }
            }
            else
            {
                if (fromNode.IsDirectoryItem())
                {
                    // An empty directory holds nothing to copy
                    return;
                } else if (fromNode.IsFileItem())
                {
                    // A file node without children is copied as itself into toNode.
                    string path = toNode.LPath + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(fromNode.LPath);
                    AddItem(fromNode, toNode, path, TreeEasyLink.LEVELTYPE.FILE);
                }
            }
            }

        #endregion
    }
}
