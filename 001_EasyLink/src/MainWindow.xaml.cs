using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using EasyLink.Extra;
using EasyLink.Information;
using EasyLink.Program.Import.DU;
using EasyLink.Program.Import.VBDB;

namespace EasyLink
{
    /// <summary>
    /// The main window: the display-unit tree, the archive tree and a status line, and the menu
    /// that starts the tree jobs (browse, copy, erase, print, import, scan).
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The window ShowMessageToUser writes to; null until the window is created.
        /// </summary>
        private static MainWindow myInstance = null;

        private TreeImportedFile myTreeImportedFile = new TreeImportedFile();
        private DiscDrive myDiscDrive = new DiscDrive();
        private COMPort myCOMPort = new COMPort();
        private TreeView myLastTree = null;

        public MainWindow()
        {
            InitializeComponent();
            myInstance = this;
            Message.Stdout.ShowMessageToUser = ShowMessageToUser;
        }

        /// <summary>
        /// Shows text in the status line. Any thread may call it; before the window exists the
        /// text is dropped.
        /// </summary>
        public static void ShowMessageToUser(string text)
        {
            MainWindow w = myInstance;
            if (w == null) return;
            w.Dispatcher.BeginInvoke(new Action(() => { w.StatusText.Text = text; }));
        }

        /// <summary>
        /// Creates path if missing and adds it, with what it already holds, as a top node of the
        /// archive tree (replacing a top node of the same name). Returns null when the folder
        /// cannot be created.
        /// </summary>
        public TreeLevel CreateTopNode(string path, TreeEasyLink.LEVELTYPE type)
        {
            TreeLevel node = null;
            Dispatcher.Invoke(new Action(() =>
            {
                node = myTreeImportedFile.AddItem(null, null, path, type) as TreeLevel;
                if (node != null && Directory.Exists(path)) myTreeImportedFile.LoadImportedLevelClear(path, node);
            }));
            if (node == null || !Directory.Exists(path)) return null;
            return node;
        }

        /// <summary>
        /// Adds the folder path, with its contents, under parent in the archive tree.
        /// </summary>
        public void AddNode(string path, TreeLevel parent)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                TreeEasyLink node = myTreeImportedFile.AddItem(null, parent, path, TreeEasyLink.LEVELTYPE.DIRECTORY);
                myTreeImportedFile.LoadImportedLevelClear(path, node);
            }));
        }

        /// <summary>
        /// Puts file into the Temporary folder (copying it there when it lies elsewhere) and shows
        /// it in the archive tree. With askUser the user confirms first.
        /// </summary>
        public void EasyLink_ImportFileToTemporary(string file, bool askUser)
        {
            if (!File.Exists(file)) return;
            if (askUser)
            {
                if (Extra.MessageBox.ShowMe(this, strings.Temporary + ": " + Path.GetFileName(file) + "?", "", null,
                    Extra.MessageBox.TYPE.YESNO) != Extra.MessageBox.RESULTBUTTON.YES) return;
            }
            string tempDir = Info.get("datatempdir", "", null);
            string target = tempDir + Path.DirectorySeparatorChar + Path.GetFileName(file);
            if (!Path.GetFullPath(file).Equals(Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(tempDir);
                File.Copy(file, target, true);
            }
            TreeEasyLink top = myTreeImportedFile.GetTopNodeTemporary();
            if (top == null) return;
            TreeEasyLink node = myTreeImportedFile.AddItem(null, top, target, TreeEasyLink.LEVELTYPE.FILE);
            if (node != null)
            {
                top.IsExpanded = true;
                node.IsSelected = true;
                node.BringIntoView();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TreeDisplayUnit.setTree(DisplayUnitTree);
            myTreeImportedFile.SetTree(ArchiveTree);

            // The WMI watcher and the first drive scan run off the window thread; the tree
            // classes hand their changes back to it.
            System.Threading.Thread t = new System.Threading.Thread(() => myDiscDrive.StartScan());
            t.IsBackground = true;
            t.Start();
            // D-series units found at an earlier start listen again on their ports.
            myCOMPort.ReadOldCOMPortsAndStart(this);

            new ImportVBCSD2(this).CheckIfToImport();

            Extra.SplashScreen splash = new Extra.SplashScreen();
            if (splash.IsSplash()) splash.Show(); else splash.Close();

            // News, updates and banners; the check may open a tip window, so its thread is STA.
            System.Threading.Thread check = new System.Threading.Thread(() => Network.Check.GetInformation(false, true));
            check.SetApartmentState(System.Threading.ApartmentState.STA);
            check.IsBackground = true;
            check.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            myTreeImportedFile.SaveStatus(ArchiveTree);
            myDiscDrive.StopScan();
            myCOMPort.StopListen();
            TreeDisplayUnit.RemoveAllDisplayUnit();
        }

        private void Tree_GotFocus(object sender, RoutedEventArgs e)
        {
            myLastTree = (TreeView)sender;
        }

        /// <summary>
        /// The tree a menu command acts on: the one whose context menu was used, else the one that
        /// last had the focus.
        /// </summary>
        private TreeView ActiveTree(object sender)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                ContextMenu cm = mi.Parent as ContextMenu;
                if (cm != null && cm.PlacementTarget is TreeView) return (TreeView)cm.PlacementTarget;
            }
            return myLastTree;
        }

        private static TreeEasyLink SelectedNode(TreeView tree)
        {
            if (tree == null) return null;
            return tree.SelectedItem as TreeEasyLink;
        }

        private void Reload_Click(object sender, RoutedEventArgs e)
        {
            myTreeImportedFile.SaveStatus(ArchiveTree);
            myTreeImportedFile.ReLoadAll();
        }

        private void ImportOldDB_Click(object sender, RoutedEventArgs e)
        {
            new ImportVBCSD2(this).Import();
        }

        private void ScanCOMPorts_Click(object sender, RoutedEventArgs e)
        {
            myCOMPort.StartScan(false, null, null, this);
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies the selected display-unit node into the selected archive folder.
        /// </summary>
        private void CopyToArchive_Click(object sender, RoutedEventArgs e)
        {
            TreeEasyLink from = SelectedNode(DisplayUnitTree);
            if (from == null)
            {
                Extra.MessageBox.ShowMe(this, strings.NoSourceIsSelected, "", null, Extra.MessageBox.TYPE.OK, Extra.MessageBox.IMAGE.NONE);
                return;
            }
            TreeDisplayUnit.CopyFile(this, from, SelectedNode(ArchiveTree));
        }

        /// <summary>
        /// Copies the selected archive node into the Backup folder.
        /// </summary>
        private void CopyToBackup_Click(object sender, RoutedEventArgs e)
        {
            TreeEasyLink from = SelectedNode(ArchiveTree);
            if (from == null)
            {
                Extra.MessageBox.ShowMe(this, strings.NoSourceIsSelected, "", null, Extra.MessageBox.TYPE.OK, Extra.MessageBox.IMAGE.NONE);
                return;
            }
            myTreeImportedFile.CopyFile(this, from, myTreeImportedFile.GetTopNodeBackup());
        }

        /// <summary>
        /// In the archive the file or folder is deleted from disk; in the display-unit tree only
        /// the node is removed.
        /// </summary>
        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            TreeView tree = ActiveTree(sender);
            TreeEasyLink node = SelectedNode(tree);
            if (node == null) return;
            if (tree == ArchiveTree)
            {
                if (Extra.MessageBox.ShowMe(this, strings.EraseThisDisplayUnitFile1 + " '" + node.LIdName + "' " + strings.EraseThisDisplayUnitFile2,
                    "", null, Extra.MessageBox.TYPE.YESNO) != Extra.MessageBox.RESULTBUTTON.YES) return;
                myTreeImportedFile.EraseItem(node);
            }
            else
            {
                TreeDisplayUnit.EraseItem(node);
            }
        }

        /// <summary>
        /// The file of the selected node in the tree the command came from, or null.
        /// </summary>
        private string SelectedFile(object sender)
        {
            TreeEasyLink node = SelectedNode(sender is TreeView ? (TreeView)sender : ActiveTree(sender));
            if (node == null || !node.IsFileItem() || !File.Exists(node.LPath)) return null;
            return node.LPath;
        }

        /// <summary>
        /// Opens the selected measurement file in the viewer for its application id.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            string path = SelectedFile(sender);
            if (path == null) return;
            Measurements.Common.DCF_ApplicationID appId = Measurements.Utilities.Xml.MeasurementXml.Load(path).AppId;
            Program.UI.ProgramTopWindow w = null;
            switch (appId)
            {
                case Measurements.Common.DCF_ApplicationID.AppId_Flatness: w = new Program.UI.Flatness.Flatness(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_FlangeFlatness: w = new Program.UI.FlangeFlatness.FlangeFlatness(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal_AX3:
                case Measurements.Common.DCF_ApplicationID.AppId_ShaftHorizontal: w = new Program.UI.HorizontalShaftAx3.HorizontalShaftAx3(this, appId); break;
                case Measurements.Common.DCF_ApplicationID.AppId_Plumbline: w = new Program.UI.Plumbline.Plumbline(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_Twist: w = new Program.UI.Twist.Twist(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_Values: w = new Program.UI.Value.Value(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_Straightness: w = new Program.UI.Straightness.Straightness(this); break;
                case Measurements.Common.DCF_ApplicationID.AppId_StraightnessMultiPoints:
                    Program.UI.Straightness.StraightnessWindow sw = new Program.UI.Straightness.StraightnessWindow();
                    sw.LoadData(path);
                    sw.Show();
                    return;
                case Measurements.Common.DCF_ApplicationID.AppId_Roundness:
                case Measurements.Common.DCF_ApplicationID.AppId_RoundnessXY:
                    OpenRoundness_Click(sender, e);
                    return;
                default:
                    // Types without a viewer go straight to their report.
                    Program.Summary.Report.Generate(this, path, appId);
                    return;
            }
            w.LoadData(path);
            w.Show();
        }

        private void OpenRoundness_Click(object sender, RoutedEventArgs e)
        {
            string path = SelectedFile(sender);
            if (path == null) return;
            Program.UI.Straightness.RoundnessWindow rw = new Program.UI.Straightness.RoundnessWindow();
            rw.LoadData(path);
            rw.Show();
        }

        /// <summary>
        /// Report on the selected file, sent as Open sends it: a type without a viewer goes to its
        /// report, a type with a viewer opens in it and reports from its Report button.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            Open_Click(sender, e);
        }

        private void Templates_Click(object sender, RoutedEventArgs e)
        {
            Program.Summary.CreateSummaryWindow.SUMMARYTYPE type = (Program.Summary.CreateSummaryWindow.SUMMARYTYPE)Enum.Parse(
                typeof(Program.Summary.CreateSummaryWindow.SUMMARYTYPE), (string)((MenuItem)sender).Tag);
            new Program.Summary.CreateSummaryWindow(this, type).Show();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            Extra.SettingWindow.RESULTBUTTON r = new Extra.SettingWindow(this).ShowMe();
            Directories.ReLoadRunTimeData();
            if (r == Extra.SettingWindow.RESULTBUTTON.RESTART)
            {
                Default.DoRestart();
                Close();
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // CLOSE means an update download was started.
            if (Extra.AboutWindow.ShowMe(this) == Extra.AboutWindow.RESULTBUTTON.CLOSE) Close();
        }

        private void SupportEmail_Click(object sender, RoutedEventArgs e)
        {
            Extra.AboutWindow.CreateSupportEmail(this);
        }

        private void Register_Click(object sender, RoutedEventArgs e)
        {
            Extra.UserWindow.Show(this, Extra.UserWindow.TYPE.REGISTER);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            TreeView tree = ActiveTree(sender);
            TreeEasyLink node = SelectedNode(tree);
            if (node == null) return;
            if (tree == ArchiveTree) myTreeImportedFile.Print(node);
            else TreeDisplayUnit.Print(node);
        }
    }
}
