/*
 * Keeps a WPF tree view in step with the application's data folders on disk: each configured
 * folder becomes a root node, and its subfolders and files are loaded recursively beneath it. The
 * tree must first be handed over through SetTree, which rebuilds it on the UI thread; every other
 * method then reads and changes that same tree. Add, copy and erase operations change the file
 * system first and then patch the matching nodes, while lookups walk the existing nodes by path or
 * by level key rather than rescanning the disk. Printing lists the files of one folder page by
 * page, keeping its progress in static fields between page events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Automation.Peers;

using System.IO;

using EasyLink.Information;
using EasyLink.Message;
using System.Drawing.Printing;
using System.Drawing;
using EasyLink.Extra;

using static Measurements.UnitConverter;

using Measurements.Utilities.Xml;
using Measurements.Utilities;

using EasyLink;


namespace EasyLink.Extra
{
    /// <summary>
    /// Its only per-instance state is the tree it drives; the print fields further down are static
    /// and so shared by every instance.
    /// </summary>
    class TreeImportedFile
    {
        /// <summary>
        /// Stays null until SetTree is called; every other method dereferences it, so SetTree must
        /// come first.
        /// </summary>
        private System.Windows.Controls.TreeView ImportedFileTree=null;

        public void SetTree(System.Windows.Controls.TreeView newTree)
        {
            // The tree is stored before the thread check so that ReLoadAll finds it on either
            // path.
            ImportedFileTree=newTree;
            // ReLoadAll clears and fills the control's items, which WPF allows only on the thread
            // that owns the control; from another thread the reload is marshalled over, and Invoke
            // blocks until it has finished.
            if (ImportedFileTree.Dispatcher.CheckAccess())
            {
                ReLoadAll();
            }
            else
            {
                ImportedFileTree.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Action(
                        delegate
                        {
                            ReLoadAll();
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from disk: the tree is emptied, the required folders are made
        /// sure to exist, and then each folder is loaded as a root node in a fixed order that
        /// becomes the order of the roots on screen.
        /// </summary>
        public void ReLoadAll()
        {
            string factoryDir = "";
            string backupDir = "";
            string tempDir = "";
            string summaryDir = "";
            string demoDir = "";
            string earlierDBDir = "";
            // Clearing happens before the folder checks, so if one of them fails and the method
            // returns early, the tree is left empty rather than stale.
            ImportedFileTree.Items.Clear();

            // Factory, backup, temporary and summary folders are required: a missing one is
            // created, and if creating it throws, a critical message is shown and the reload stops
            // before any folder is loaded.
            factoryDir=Info.get("datafactorydir", "", null);
            if (!System.IO.Directory.Exists(factoryDir))
            {
                // hasError is cleared only when CreateDirectory returns normally; any exception
                // leaves it true.
                bool hasError=true;
                try
                {
                    System.IO.Directory.CreateDirectory(factoryDir);
                    hasError =false;
                }
                catch { }

                if (hasError)
                {
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " " + factoryDir,PRIO.CRITICAL);
                    return;
                }
            }

            backupDir=Info.get("databackupdir", "", null);
            if (!System.IO.Directory.Exists(backupDir))
            {
                bool hasError = true;
                try
                {
                    System.IO.Directory.CreateDirectory(backupDir);
                    hasError=false;
                }
                catch { }

                if (hasError)
                {
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " " + backupDir,
                                   PRIO.CRITICAL);
                    return;
                }
            }

            tempDir=Info.get("datatempdir", "", null);
            if (!System.IO.Directory.Exists(tempDir))
            {
                bool hasError=true;
                try
                {
                    System.IO.Directory.CreateDirectory(tempDir);
                    hasError=false;
                }
                catch { }

                if (hasError)
                {
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " " + tempDir,
                                   PRIO.CRITICAL);
                    return;
                }
            }

            summaryDir=Info.get("summarydir", "", null);
            if (!System.IO.Directory.Exists(summaryDir))
            {
                bool hasError=true;
                try
                {
                    System.IO.Directory.CreateDirectory(summaryDir);
                    hasError=false;
                }
                catch { }

                if (hasError)
                {
                    Stdout.ShowMessageGUI(strings.UserNotAllowedFileSystem + ". " + strings.CanNotCreate + " " + summaryDir,
                                   PRIO.CRITICAL);
                    return;
                }
            }
            
            // The earlier database folder is optional: when it does not exist its path is emptied,
            // which later suppresses its root node instead of creating the folder.
            earlierDBDir=Info.get("earlierdbdir", "", null);
            if (!System.IO.Directory.Exists(earlierDBDir))
            {
                earlierDBDir="";
            }

            // The demo folder is neither checked nor created here; AddItem in
            // LoadImportedTopDirectory tries to create it when missing and ignores a failure.
            demoDir=Info.get("demodir", "", null);

            // Each call appends one root, so this order (Factory, Backup, Temporary, Report, Demo,
            // then EarlierDB) is the order shown.
            LoadImportedTopDirectory("Factory", factoryDir);
            LoadImportedTopDirectory("Backup", backupDir);
            LoadImportedTopDirectory("Temporary", tempDir);
            LoadImportedTopDirectory("Report", summaryDir);
            LoadImportedTopDirectory("Demo", demoDir);
            if (earlierDBDir.Length > 0)
            {
                LoadImportedTopDirectory("EarlierDB", earlierDBDir);
            }
        }

        /// <summary>
        /// Refills a node from scratch; used both by the top-level load and by the recursion in
        /// LoadImportedLevel, so a reload never doubles existing children.
        /// </summary>
        public void LoadImportedLevelClear(string newPath, TreeEasyLink parentNode)
        {
            if (parentNode==null) return;

            parentNode.Items.Clear();
            
            LoadImportedLevel(newPath, parentNode);
        }

        /// <summary>
        /// Fills parentNode with the contents of newPath: subfolders first, each loaded fully
        /// before the next, then files in the order FileSort gives.
        /// </summary>
        public void LoadImportedLevel(string newPath, TreeEasyLink parentNode)
        {
           if (parentNode==null) return;

            TreeLevel mtLevel;
            TreeFile mtFile;

            try
            {
                FileSort sortFile = new FileSort();

                // A folder node is kept only if AddDataToChild accepts the path, and a kept node
                // is filled by recursing through LoadImportedLevelClear. Each recursion has its
                // own try block, so an error inside one subfolder leaves its siblings loading.
                foreach (var d in Directory.GetDirectories(newPath))
                {
                    mtLevel=new TreeLevel();
                    if (mtLevel.AddDataToChild(d, TreeEasyLink.TREEICON.DIRECTORY, TreeEasyLink.LEVELTYPE.DIRECTORY))
                    {
                        parentNode.Items.Add(mtLevel);
                        LoadImportedLevelClear(d, mtLevel);
                    }
                }

                sortFile.ReadDirectory(newPath);

                foreach(var f in sortFile.Sorted)
                {
                    bool ok=true;
                    // The level information file stored in a folder carries the name
                    // TreeLevelInformation.UniqueFileName and is skipped so it never appears as a
                    // data file.
                    if (System.IO.Path.GetFileName(f.FilePath).Equals(TreeLevelInformation.UniqueFileName)) ok=false;
                    if (ok)
                    {
                        mtFile=new TreeFile();
                        // Files whose AddDataToChild returns false are left out, the same way as
                        // rejected folders.
                        if (mtFile.AddDataToChild(f.FilePath, TreeEasyLink.TREEICON.FILE))
                        {
                            parentNode.Items.Add(mtFile);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, for example from an unreadable folder, ends this level's loading
                // with the nodes added so far kept, and is only written to the log file.
                LogFile.PrintToLogFile("----------------- ERROR -----------------");
                LogFile.PrintToLogFile("TreeImportedFile:LoadImportedLevel2 exception thrown");
                LogFile.PrintToLogFile(ex.ToString());
                LogFile.PrintToLogFile("-----------------------------------------");
            }

        }

        /// <summary>
        /// Creates or refreshes one root node for a configured folder and loads its contents. The
        /// switch finds the new root through a GetTopNode lookup, which compares against a fixed
        /// key rather than against nodeName.
        /// </summary>
        public void LoadImportedTopDirectory(string nodeName, string path)
        {
            string TopTitle="";
            TreeEasyLink topNode=null;

            // With no parent, AddItem creates the folder if missing, drops any root that
            // IsSameLevel matches and appends a new one, so calling this again for the same root
            // leaves one root, not two.
            AddItem(null, null, path, TreeEasyLink.LEVELTYPE.DIRECTORY);

            // An unknown nodeName matches no case, so topNode stays null and the new root is left
            // without a title or contents.
            switch (nodeName)
            {
                case "Factory":
                    TopTitle=strings.Measurements;
                    topNode=GetTopNodeFactory();
                    // Only the Factory root has its icon forced to the directory icon when it
                    // carries another.
                    if (topNode.LIconType!=TreeEasyLink.TREEICON.DIRECTORY) topNode.SetIconFile(TreeEasyLink.TREEICON.DIRECTORY);
                    break;

                case "Backup":
                    TopTitle=strings.BackUp;
                    topNode=GetTopNodeBackup();
                    break;

                case "Temporary":
                    TopTitle=strings.Temporary;
                    topNode=GetTopNodeTemporary();
                    break;

                case "Report":
                    TopTitle=strings.Report;
                    topNode=GetTopNodeSummary();
                    break;
                case "Demo":
                    TopTitle=strings.Demo;
                    topNode=GetTopNodeDemo();
                    break;
                case "EarlierDB":
                    // EarlierDB has no localized string, so nodeName itself becomes its title.
                    TopTitle=nodeName;
                    topNode=GetTopNodeEarlierDB();
                    break;
                default:
                    break;
            }

            if (topNode != null)
            {
                // Resetting to NORMAL keeps a reloaded root from carrying the NEW mark that
                // AddItem set on it.
                topNode.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NORMAL);

                // An empty title keeps whatever UI name AddDataToChild gave the node.
                if (TopTitle.Length>0)
                {
                    topNode.ChangeUIName(TopTitle);
                }

                LoadImportedLevelClear(path, topNode);
            }

            ImportedFileTree.InvalidateVisual();

            // Invoking an empty delegate at Render priority makes this call wait until the
            // dispatcher has run its queued work of that priority and above, so the root just
            // loaded is laid out and drawn before the next one starts.
            System.Action action =
                    new System.Action(
                            delegate
                            {
                            }
                    );

            ImportedFileTree.Dispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.Render, new object[0]);
        }

        /// <summary>
        /// Climbs Parent links until IsTopNode reports a root. If a cast throws while climbing, the
        /// catch ends the loop and the node reached so far is cast and returned; a null input
        /// returns null.
        /// </summary>
        public TreeEasyLink GetTopNode(TreeEasyLink mt)
        {
            TreeLevel rtMT = null;

            if (mt != null)
            {
                try
                {
                    while (!mt.IsTopNode())
                    {
                        mt=(TreeLevel)mt.Parent;
                    }
                }
                catch { }
                
                rtMT=(TreeLevel)mt;
            }
            return rtMT;
        }

        /// <summary>
        /// Each of these lookups casts every root to TreeLevel and returns the first root whose
        /// level matches its fixed key, or null when none does.
        /// </summary>
        public TreeEasyLink GetTopNodeSummary()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                // The Report root is matched by the key "report", not by the nodeName "Report"
                // used when loading it.
                if (mt.IsSameLevel("report"))
                {
                    return mt;
                }
            }
            return null;
        }

        public TreeEasyLink GetTopNodeTemporary()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                if (mt.IsSameLevel("Temporary"))
                {
                    return mt;
                }
            }
            return null;
        }

        public TreeEasyLink GetTopNodeFactory()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                if (mt.IsSameLevel("Factory"))
                {
                    return mt;
                }
            }
            return null;
        }

        public TreeEasyLink GetTopNodeBackup()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                if (mt.IsSameLevel("Backup"))
                {
                    return mt;
                }
            }
            return null;
        }

        public TreeEasyLink GetTopNodeDemo()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                // The Demo root is matched by the key "demofiles", and the EarlierDB root below by
                // "earlierdb".
                if (mt.IsSameLevel("demofiles"))
                {
                    return mt;
                }
            }
            return null;
        }

        public TreeEasyLink GetTopNodeEarlierDB()
        {
            TreeLevel mt=null;
            for (int i = 0; i < ImportedFileTree.Items.Count; i++)
            {
                mt=(TreeLevel)ImportedFileTree.Items.GetItemAt(i);
                if (mt.IsSameLevel("earlierdb"))
                {
                    return mt;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies fromNode into every folder below toNode whose folder name equals name, searching
        /// the whole subtree depth first. Recursion continues even into a matching folder, so
        /// nested matches each get a copy; for example Factory/A and Factory/A/B/A with name "A"
        /// return 2. Only directory children are visited.
        /// </summary>
        public int CopyFileToNodeWithNameHelp(TreeEasyLink fromNode, TreeEasyLink toNode, string name)
        {
            int cnt=0;

            foreach (TreeEasyLink mt in toNode.Items)
            {
                if (mt.IsDirectoryItem())
                {
                    // GetFileName on the folder path yields its last segment, and Equals compares
                    // it case-sensitively.
                    if (System.IO.Path.GetFileName(mt.LPath).Equals(name))
                    {
                        // The count rises for each matching folder whether or not CopyFile
                        // actually copied a file.
                        CopyFile(null, fromNode, mt);
                        cnt++;
                    }
                    cnt+=CopyFileToNodeWithNameHelp(fromNode, mt, name);
                }
            }
            return cnt;
        }

        /// <summary>
        /// Sums matches over Factory, Backup and Temporary only; the Report, Demo and EarlierDB
        /// roots are not searched.
        /// </summary>
        public int CopyFileToNodeWithName(TreeEasyLink fromNode, string name)
        {
            int cnt=0;

            cnt+=CopyFileToNodeWithNameHelp(fromNode, GetTopNodeFactory(), name);
            cnt+=CopyFileToNodeWithNameHelp(fromNode, GetTopNodeBackup(), name);
            cnt+=CopyFileToNodeWithNameHelp(fromNode, GetTopNodeTemporary(), name);

            return cnt;
        }

        /// <summary>
        /// Searches the roots in the order Factory, Backup, Temporary, Report and returns the first
        /// node whose path equals fp; Demo and EarlierDB are not searched, and a path found under
        /// two roots resolves to the first.
        /// </summary>
        public TreeEasyLink GetNode(string fp)
        {
            TreeEasyLink mtNode=null;

            mtNode=GetNode(GetTopNodeFactory(), fp);

            if (mtNode==null)
            {
                mtNode=GetNode(GetTopNodeBackup(), fp);
                if (mtNode==null)
                {
                    mtNode=GetNode(GetTopNodeTemporary(), fp);
                    if (mtNode==null)
                    {
                        mtNode=GetNode(GetTopNodeSummary(), fp);
                    }
                }
            }

            return mtNode;
        }

        /// <summary>
        /// Depth-first search by exact path string: toNode itself is checked first, then each
        /// child, and a directory child is searched before its later siblings. A trailing separator
        /// or different casing counts as a different path.
        /// </summary>
        public TreeEasyLink GetNode(TreeEasyLink toNode, string fp)
        {
            TreeEasyLink mt=null;

            if (toNode.LPath.Equals(fp))
            {
                return toNode;
            }
            else
            {
                for (int i = 0; i < toNode.Items.Count; i++)
                {
                    mt=(TreeEasyLink)toNode.Items.GetItemAt(i);
                    if (mt != null)
                    {
                        if (mt.LPath.Equals(fp))
                        {
                            return mt;
                        }
                        if (mt.IsDirectoryItem())
                        {
                            // A miss in the subtree returns null, so mt is reassigned and the loop
                            // moves on to the next sibling.
                            mt=GetNode(mt, fp);
                            if (mt != null) return mt;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Each of these checks is true only for a root node whose level matches the key; a
        /// matching node deeper in the tree gives false.
        /// </summary>
        public bool IsFactoryTopNode(TreeEasyLink node)
        {
            if (IsTopNode(node))
            {
                return node.IsSameLevel("Factory");
            }
            else return false;
        }
        public bool IsTemporaryTopNode(TreeEasyLink node)
        {
            if (IsTopNode(node))
            {
                return node.IsSameLevel("Temporary");
            }
            else return false;
        }
        public bool IsBackupTopNode(TreeEasyLink node)
        {
            if (IsTopNode(node))
            {
                return node.IsSameLevel("Backup");
            }
            else return false;
        }

        public bool IsTopNode(TreeEasyLink node)
        {
            return node.IsTopNode();
        }

        /// <summary>
        /// Removes from one item list every entry whose level matches mt. When mt already has a
        /// parent other than the TreeView, that parent's items are used; when mt is unattached but
        /// parentNode is given, parentNode's items are used; otherwise the root items are used.
        /// </summary>
        public void RemoveDuplicateHelp(TreeEasyLink parentNode, TreeEasyLink mt)
        {
            int typeOfList=0;

            if (mt.Parent != null)
            {
                // The parent type is compared by name, so a parent of type TreeView means mt sits
                // at the root and case 0 applies.
                if (!mt.Parent.GetType().Name.Equals("TreeView"))
                {
                    parentNode=(TreeEasyLink)mt.Parent;
                    typeOfList=1;
                }
            }
            else if (parentNode != null)
            {
                typeOfList=1;
            }

            switch (typeOfList)
            {
                case 0:
                    // TopNode
                    for (int i = 0; i < ImportedFileTree.Items.Count;)
                    {
                        // The index advances only when nothing is removed, because RemoveAt shifts
                        // the next item into slot i; for example with items A, A, B and mt
                        // matching A, both A entries go and i ends at B.
                        TreeEasyLink otherMT = (TreeEasyLink)ImportedFileTree.Items.GetItemAt(i);
                        if (otherMT.IsSameLevel(mt))
                        {
                            ImportedFileTree.Items.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    break;

                case 1:
                    // WITHIN
                    for (int i = 0; i < parentNode.Items.Count;)
                    {
                        // Same removal rule as for the roots, applied to parentNode's children.
                        TreeEasyLink otherMT = (TreeEasyLink)parentNode.Items.GetItemAt(i);
                        if (otherMT.IsSameLevel(mt))
                        {
                            parentNode.Items.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    break;
                default: break;
            }

            ImportedFileTree.InvalidateVisual();
        }

        /// <summary>
        /// Creates a node for path according to newDUType, touching the file system for files and
        /// folders, then replaces any same-level node in the target list and inserts it. Returns
        /// the new node, or null when the type is unknown, the copy is onto itself, or the copy
        /// throws.
        /// </summary>
        private TreeEasyLink AddItemItemHelp(TreeEasyLink fromNode, TreeEasyLink parentNode, string path, TreeEasyLink.LEVELTYPE newDUType)
        {
            TreeEasyLink insertItem=null;
            TreeFile mtFile = null;
            TreeLevel mt = null;

            try
            {

                switch (newDUType)
                {
                    case TreeEasyLink.LEVELTYPE.FILE:
                        if (fromNode != null)
                        {
                            // Copying a file onto its own path is refused before any disk access,
                            // and no node is created.
                            if (fromNode.LPath.Equals(path))
                            {
                                return null;
                            }

                            // The target folder is created if missing; a failure here is ignored,
                            // and the copy below then throws if the folder still does not exist.
                            if (!Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                            {
                                try 
                                {
                                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                                }
                                catch { }
                            }

                            // The overwriting Copy replaces an existing target, which is kept when
                            // the copy fails. If it throws, the outer catch returns null and no node
                            // is inserted, so the tree only shows files that were actually copied.
                            File.Copy(fromNode.LPath, path, true);

                            // The source node is reset to NORMAL only after its file was copied.
                            fromNode.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NORMAL);
                        }

                        // With a null fromNode nothing is copied; only a node is built for path.
                        mtFile = new TreeFile();
                        mtFile.AddDataToChild(path, TreeEasyLink.TREEICON.FILE);

                        insertItem = mtFile;
                        break;

                    case TreeEasyLink.LEVELTYPE.DIRECTORY:
                        // A folder that cannot be created still gets a node, since the exception
                        // is swallowed and the code carries on.
                        if (!Directory.Exists(path))
                        {
                            try
                            {
                                Directory.CreateDirectory(path);
                            }
                            catch { }
                        }
                        mt = new TreeLevel();
                        mt.AddDataToChild(path, TreeEasyLink.TREEICON.DIRECTORY, newDUType);
                        insertItem = mt;
                        break;

                    // Series levels exist only in the tree: no folder is checked or created, and
                    // they get the display-unit icon.
                    case TreeEasyLink.LEVELTYPE.DSERIE:
                    case TreeEasyLink.LEVELTYPE.ESERIE:
                        mt = new TreeLevel();
                        mt.AddDataToChild(path, TreeEasyLink.TREEICON.DISPLAYUNIT, newDUType);
                        insertItem = mt;
                        break;
                    default:
                        break;
                }

                if (insertItem != null)
                {
                    // Duplicates are removed before inserting, so adding an item that matches an
                    // existing one replaces it rather than showing both.
                    RemoveDuplicateHelp(parentNode, insertItem);
                    
                    // Roots are appended at the end, while items under a folder go to index 0, so
                    // newly added children appear first until the next reload rebuilds the folder.
                    if (parentNode==null)
                    {
                        ImportedFileTree.Items.Add(insertItem);
                    }
                    else
                    {
                        parentNode.Items.Insert(0, insertItem);
                    }

                    // LoadImportedTopDirectory later resets this mark for roots.
                    insertItem.SetTouchedType(TreeEasyLink.TOUCHEDTYPE.NEW);
                }

            }
            catch { }

            // The tree is redrawn even when an exception was swallowed, so any partial change
            // becomes visible.
            ImportedFileTree.InvalidateVisual();

            return insertItem;
        }

        /// <summary>
        /// Public entry point for AddItemItemHelp; the copy and the duplicate replacement follow
        /// its rules.
        /// </summary>
        public TreeEasyLink AddItem(TreeEasyLink fromNode, TreeEasyLink parentNode, string path, TreeEasyLink.LEVELTYPE newDUType)
        {
            return AddItemItemHelp(fromNode, parentNode, path, newDUType);
        }

        /// <summary>
        /// Deletes the item's file, or its folder with all contents, then removes its node. A
        /// failed delete is ignored and the node removal still goes ahead.
        /// </summary>
        public void EraseItem(TreeEasyLink mt)
        {
            try
            {
                // Erasing file/folder
                try
                {
                    if (mt.IsFileItem()) File.Delete(mt.LPath);
                    else Directory.Delete(mt.LPath, true);
                }
                catch { }
                // Children are removed one by one from index 0 until none remain.
                while (mt.Items.Count > 0)
                {
                    mt.Items.RemoveAt(0);
                }
                // A root's parent is the TreeView, so a root is emptied on screen but kept as a
                // node; only a node under a TreeLevel is taken out of its parent's list. With no
                // parent at all this line throws and the outer catch ends the method without a
                // redraw.
                if (!mt.Parent.GetType().Name.Equals("TreeView"))
                {
                    TreeLevel pMT = (TreeLevel)mt.Parent;

                    for (int i = 0; i < pMT.Items.Count; i++)
                    {
                        TreeEasyLink om = (TreeEasyLink)pMT.Items.GetItemAt(i);
                        // The first child whose level matches mt's name is removed and the method
                        // returns at once, so at most one node is taken out.
                        if (om.IsSameLevel(mt.LName))
                        {
                            pMT.Items.RemoveAt(i);
                            ImportedFileTree.InvalidateVisual();
                            return;
                        }
                    }
                }

                ImportedFileTree.InvalidateVisual();
            }
            catch { }
        }

        /// <summary>
        /// Print state kept between PrintPage events: font, current y position, line height, next
        /// file to print, folder being printed and index of its next child. Being static, these are
        /// shared by every instance, and Print sets them before each job.
        /// </summary>
        static Font myPrintFont=null;
        static int yPrint=0;
        static int yPrintStep=0;
        static TreeFile myPrintNode=null;
        static TreeLevel myPrintUnitNode=null;
        static int myPrintNodeCnt=0;

        /// <summary>
        /// Prints one block per file of a folder. For a file node its parent folder is printed, so
        /// all files of that folder are listed, not just the chosen one.
        /// </summary>
        public void Print(TreeEasyLink fromNode)
        {
            if (fromNode == null) return;

            PrintDocument aDoc=new PrintDocument();

            // A 10 pixel monospace font keeps the padded header labels aligned; its height becomes
            // the line step used by every print helper.
            myPrintFont = new Font(FontFamily.GenericMonospace, 10, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            yPrintStep=myPrintFont.Height;

            if (fromNode.IsFileItem())
            {
                myPrintUnitNode = (TreeLevel)fromNode.Parent;
            }
            else
            {
                myPrintUnitNode=(TreeLevel)fromNode;
            }
            // The child index is reset and the first file fetched before the dialog, so
            // PrintHelper starts at the folder's first file; if the folder has no files,
            // myPrintNode is null and the single page printed is blank.
            myPrintNodeCnt = 0;
            myPrintNode=getNextPrintNode();
            // yPrint starts at 20 for the first page; PrintHelper resets it to 20 at the end of
            // every page for the next one.
            yPrint=20;

            // Ask for printer-selection etc
            System.Windows.Forms.PrintDialog pd=new System.Windows.Forms.PrintDialog();
            PrintDocument myPrintDoc=new PrintDocument();
            myPrintDoc.DefaultPageSettings.Landscape=true;

            pd.Document=myPrintDoc;
            // A cancelled dialog returns before the handler is attached, so nothing is printed.
            if (pd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            // Print raises PrintPage once per page until the handler leaves HasMorePages false.
            myPrintDoc.PrintPage+=new PrintPageEventHandler(PrintHelper);
            myPrintDoc.Print();
        }

        /// <summary>
        /// Advances the shared index past subfolders and returns the next file child, or null once
        /// the children are used up. The index is post-incremented, so each file is returned once
        /// per job.
        /// </summary>
        private TreeFile getNextPrintNode()
        {
            while (myPrintNodeCnt < myPrintUnitNode.Items.Count)
            {
                TreeEasyLink mt=(TreeEasyLink)myPrintUnitNode.Items.GetItemAt(myPrintNodeCnt++);
                if (mt.IsFileItem())
                {
                    return (TreeFile)mt;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes one labelled line: the header is padded with 35 spaces and cut to exactly 30
        /// characters, so values line up after ": ". A 4 character header gets 26 spaces, and a 40
        /// character header loses its last 10 characters.
        /// </summary>
        public void PrintHelperUnitHelper(string header, string str, PrintPageEventArgs e)
        {
            str=(header+"                                   ").Substring(0, 30)+": "+str;
            e.Graphics.DrawString(str, myPrintFont, Brushes.Black, 20, yPrint);
            yPrint+=yPrintStep;
        }

        /// <summary>
        /// Draws the column heads. The first column stacks four labels on successive lines, and the
        /// other five heads share the line of the last one, matching where each record draws its
        /// values.
        /// </summary>
        public void PrintHelperPageFileHeader(PrintPageEventArgs e)
        {
            int width=0;
            int xPos=20;
            System.Drawing.Size aSize = e.MarginBounds.Size;

            // The margin width minus the left offset is split into six equal integer columns; with
            // a margin width of 1000 the width is 980/6 = 163, giving x positions 20, 183, 346,
            // 509, 672 and 835.
            width=(aSize.Width-xPos)/6;

            e.Graphics.DrawString(strings.FileInformation, myPrintFont, Brushes.Black, xPos, yPrint);
            yPrint+=yPrintStep;

            e.Graphics.DrawString(strings.MeasureOperator, myPrintFont, Brushes.Black, xPos, yPrint);
            yPrint+=yPrintStep;
            e.Graphics.DrawString(strings.MeasureProgram, myPrintFont, Brushes.Black, xPos, yPrint);
            yPrint+=yPrintStep;
            e.Graphics.DrawString(strings.MeasureDate, myPrintFont, Brushes.Black, xPos, yPrint);

            xPos+=width;
            e.Graphics.DrawString(strings.MeasureName, myPrintFont, Brushes.Black, xPos, yPrint);
            xPos+=width;
            e.Graphics.DrawString(strings.MeasureUnit, myPrintFont, Brushes.Black, xPos, yPrint);
            xPos+=width;
            e.Graphics.DrawString(strings.MeasureBarcode, myPrintFont, Brushes.Black, xPos, yPrint);
            xPos+=width;
            e.Graphics.DrawString(strings.MeasureID, myPrintFont, Brushes.Black, xPos, yPrint);
            xPos+=width;
            e.Graphics.DrawString(strings.MeasureBoxID, myPrintFont, Brushes.Black, xPos, yPrint);
            xPos+=width;


            // Two steps leave a blank line between the heads and the first record.
            yPrint+=2*yPrintStep;
        }

        /// <summary>
        /// Draws the header repeated at the top of each page: the folder path, a blank line, then
        /// the column heads.
        /// </summary>
        public void PrintHelperPageHeader(PrintPageEventArgs e)
        {
            // A folder under datadir is printed relative to it; one outside it (the Report folder,
            // for example) is printed with its whole path.
            string path=TreeImportedFile.myPrintUnitNode.LPath;
            string dataDir=Info.get("datadir", "", null)+Path.DirectorySeparatorChar;
            // Including the separator in dataDir keeps the remainder from starting with one; with
            // datadir Data and path Data\Factory\A, Factory\A is printed.
            if (path.StartsWith(dataDir)) path=path.Substring(dataDir.Length);

            PrintHelperUnitHelper(strings.UnitType, path, e);

            yPrint+=2*yPrintStep;

            PrintHelperPageFileHeader(e);

        }

        /// <summary>
        /// Prints one page: the page header, then file records until the next one might not fit or
        /// the files run out, then a centred footer. At least one record is drawn per page while a
        /// file remains.
        /// </summary>
        public void PrintHelper(object sender, PrintPageEventArgs e)
        {
            System.Drawing.Size aSize = e.MarginBounds.Size;
            bool hasRoomOnPage=true;
            int width=0;
            int xPos=20;


            // HasMorePages is set true only when another file remains after a record, so a page
            // with nothing left ends the job.
            e.HasMorePages = false;

            if (myPrintNode != null)
            {
                hasRoomOnPage=true;
                xPos=20;

                PrintHelperPageHeader(e);

                width=(aSize.Width-xPos)/6;

                while (hasRoomOnPage)
                {
                    // Each record takes a separator line and 4 units of space, then five line
                    // steps: name, operator, program, the row holding date, name, unit, barcode,
                    // ID and box ID, and a blank line.
                    e.Graphics.DrawLine(new Pen(Color.Black, 1), 20, yPrint, aSize.Width, yPrint);
                    yPrint+=4;
                    e.Graphics.DrawString(myPrintNode.LName, myPrintFont, Brushes.Black, xPos, yPrint);
                    yPrint+=yPrintStep;

                    e.Graphics.DrawString(myPrintNode.FOperator, myPrintFont, Brushes.Black, xPos, yPrint);
                    yPrint+=yPrintStep;

                    string programName="";
                    string programDesc="";
                    // GetProgramName turns the stored program value into a name; only the name is
                    // printed and the description is dropped.
                    Information.Default.GetProgramName(myPrintNode.FProgram, out programName, out programDesc);

                    e.Graphics.DrawString(programName, myPrintFont, Brushes.Black, xPos, yPrint);
                    yPrint+=yPrintStep;

                    e.Graphics.DrawString(XmlUtils.CreateDateTime(myPrintNode.FDate, XmlUtils.DATETYPE.HEADER), myPrintFont, Brushes.Black, xPos, yPrint);

                    xPos+=width;
                    e.Graphics.DrawString(myPrintNode.FName, myPrintFont, Brushes.Black, xPos, yPrint);
                    xPos+=width;

                    // Any unit system other than Imperial prints as metric.
                    if (myPrintNode.FUnit==UnitSystems.Imperial)
                    {
                        e.Graphics.DrawString(strings.Imperial, myPrintFont, Brushes.Black, xPos, yPrint);
                        xPos+=width;
                    }
                    else
                    {
                        e.Graphics.DrawString(strings.Metric, myPrintFont, Brushes.Black, xPos, yPrint);
                        xPos+=width;
                    }
                    e.Graphics.DrawString(myPrintNode.FBarcode, myPrintFont, Brushes.Black, xPos, yPrint);
                    xPos+=width;
                    // The file has no ID to print, so its column stays empty.
                    xPos+=width;
                    e.Graphics.DrawString(myPrintNode.FBoxID, myPrintFont, Brushes.Black, xPos, yPrint);
                    xPos+=width;

                    // xPos returns to the left edge for the next record.
                    xPos=20;

                    yPrint+=yPrintStep;
                    yPrint+=yPrintStep;


                    myPrintNode=getNextPrintNode();
                    if (myPrintNode != null)
                    {
                        e.HasMorePages = true;

                        // The page stops when fewer than six line steps remain before the margin
                        // height, about one more record; with a step of 12 a record uses 4 + 60 =
                        // 64 units and the check needs 72.
                        if (yPrint+6*yPrintStep > aSize.Height)
                        {
                            hasRoomOnPage=false;
                        }

                    }
                    else
                    {
                        e.HasMorePages=false;
                        hasRoomOnPage=false;
                    }
                }

                // Add footer
                yPrint=20;

                // The footer is measured to centre it: x is half of the margin width minus the
                // text width, and y is two line steps above the margin height, independent of
                // yPrint.
                SizeF el=e.Graphics.MeasureString(Information.Default.GetDefaultPrinterFooter(), myPrintFont);
                xPos=(aSize.Width-(int)el.Width)/2;
                e.Graphics.DrawString(Information.Default.GetDefaultPrinterFooter(), myPrintFont, Brushes.Black, xPos, aSize.Height-2*yPrintStep);
            }
        }

        /// <summary>
        /// Copies each selected node into toNode after checking the target. A file target is
        /// replaced by its parent folder, a missing or non-folder target shows NoLevelSelected, and
        /// an empty selection shows NoSourceIsSelected; in each of these cases nothing is copied.
        /// </summary>
        public void CopyFile(Window myWindow, List<TreeEasyLink> SelectedNodes, TreeEasyLink toNode)
        {
            if (toNode==null)
            {
                MessageBox.ShowMe(myWindow,
                            strings.NoLevelSelected, "", null,
                            MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }

            if (toNode.IsFileItem())
            {
                toNode=(TreeEasyLink)toNode.Parent;
            }
            if (!toNode.IsDirectoryItem())
            {
                MessageBox.ShowMe(myWindow,
                            strings.NoLevelSelected, "", null,
                            MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return ;
            }

            if (SelectedNodes.Count()==0)
            {
                MessageBox.ShowMe(myWindow,
                            strings.NoSourceIsSelected, "", null,
                            MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }

            // Nodes are copied one after another, and File.Copy overwrites, so a later node with
            // the same file name replaces the earlier copy on disk.
            foreach (TreeEasyLink n in SelectedNodes)
            {
                CopyFileHelp(myWindow, n, toNode);
            }
        }

        /// <summary>
        /// Single-node form of the method above, with the same target checks but no empty-source
        /// check.
        /// </summary>
        public void CopyFile(Window myWindow, TreeEasyLink fromNode, TreeEasyLink toNode)
        {
            if (toNode==null)
            {
                MessageBox.ShowMe(myWindow,
                            strings.NoLevelSelected, "", null,
                            MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }

            if (toNode.IsFileItem())
            {
                toNode=(TreeEasyLink)toNode.Parent;
            }
            if (!toNode.IsDirectoryItem())
            {
                MessageBox.ShowMe(myWindow,
                            strings.NoLevelSelected, "", null,
                            MessageBox.TYPE.OK, MessageBox.IMAGE.NONE);
                return;
            }
            CopyFileHelp(myWindow, fromNode, toNode);
        }

        /// <summary>
        /// Copies fromNode's content into toNode. For a folder its own name is not recreated: each
        /// file goes directly into toNode and each subfolder into a same-named folder under toNode.
        /// Copying X holding f and S/g into T gives T/f and T/S/g.
        /// </summary>
        private void CopyFileHelp(Window myWindow, TreeEasyLink fromNode, TreeEasyLink toNode)
        {
            string toFilePath;

            // A node whose path equals the target's stops at once, so nothing is copied onto
            // itself.
            if (fromNode.LPath.Equals(toNode.LPath)) return;

            // The child count decides the branch, so an empty folder falls to the else branch and
            // is skipped there.
            if (fromNode.Items.Count>0)
            {
                 // Its a folder
            foreach (TreeEasyLink child in fromNode.Items)
            {
                if (child.IsDirectoryItem())
                {
                    // A subfolder is copied into the folder of the same name under toNode.
                    toFilePath=toNode.LPath+System.IO.Path.DirectorySeparatorChar+System.IO.Path.GetFileName(child.LPath);
                    // An existing target folder node is reused through GetNode, so repeated copies
                    // fill the same subtree; only a missing one is created with AddItem.
                    CopyFileHelp(myWindow, child, GetNode(toNode, toFilePath) ?? AddItem(null, toNode, toFilePath, TreeEasyLink.LEVELTYPE.DIRECTORY));
                }
                else if (child.IsFileItem())
                {
                    // add file
                    toFilePath=toNode.LPath+System.IO.Path.DirectorySeparatorChar+System.IO.Path.GetFileName(child.LPath);
                    AddItem(child, toNode, toFilePath, TreeEasyLink.LEVELTYPE.FILE);
                }
            }
            }
            else
            {
                if (fromNode.IsDirectoryItem())
                {
                    // Empty folder, nothing to copy
                    return;
                }
                else if (fromNode.IsFileItem())
                {
                    // add file
                    toFilePath=toNode.LPath+System.IO.Path.DirectorySeparatorChar+System.IO.Path.GetFileName(fromNode.LPath);
                    AddItem(fromNode, toNode, toFilePath, TreeEasyLink.LEVELTYPE.FILE);
                }
            }
        }

        /// <summary>
        /// Walks the roots and saves the info file of every folder level beneath each directory
        /// root; file roots are skipped.
        /// </summary>
        public void SaveStatus(System.Windows.Controls.TreeView mt)
        {
            foreach (TreeEasyLink child in mt.Items)
            {
                if (child.IsDirectoryItem())
                {
                    SaveStatusHelp(child);
                }
            }
        }

        /// <summary>
        /// Saves mt's info file before descending, so parents are written before their children; mt
        /// is cast to TreeLevel, matching the directory check its callers make first.
        /// </summary>
        public void SaveStatusHelp(TreeEasyLink mt)
        {
            TreeEasyLink child=null;
            TreeLevel mtLevel=null;

            if (mt == null) return;

            mtLevel=(TreeLevel)mt;
            mtLevel.SaveInfoFile();

            foreach (TreeViewItem i in mt.Items)
            {
                child=(TreeEasyLink)i;
                if (child.IsDirectoryItem())
                {
                    SaveStatusHelp(child);
                }
            }
        }

    }
}
