/*
 * Shows roundness data through a StraightnessVM and exports it to an Excel summary. LoadData
 * passes the file path to the view model. GenerateReport lets the user pick a template, copies it
 * to a free name in the summary folder, has the view model fill it, and then opens or deletes the
 * copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Measurements.Common;
using Measurements.Flatness;
using Measurements;
using EasyLink.Program.Summary;
using EasyLink.Extra;

namespace EasyLink.Program.UI.Straightness
{
    /// <summary>
    /// Interaction logic for RoundnessWindow.xaml
    /// </summary>
    public partial class RoundnessWindow : Window, IEasyLinkWindow
    {
        private StraightnessVM _viewModel = new StraightnessVM();


        public RoundnessWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }
        public void LoadData(string path)
        {
            _viewModel.LoadData(path);
        }

        public void SetPosition()
        {
        }

        public void GenerateReport(object sender, RoutedEventArgs e) // this is called when the summary button is clicked - generates the excel report
        {
            string templatePath;
            // The chosen template comes back through templatePath; nothing happens unless the user
            // confirms with OK.
            Summary.ChooseSummaryWindow.RESULTBUTTON ret = ChooseSummaryWindow.ShowMe(this, out templatePath, Measurements.Common.DCF_ApplicationID.AppId_Roundness);

            if (ret == ChooseSummaryWindow.RESULTBUTTON.OK)
            {
                string destPath = System.IO.Path.GetFileNameWithoutExtension(_viewModel.FilePath);
                string fileExt = System.IO.Path.GetExtension(templatePath);
                // The summary folder setting defaults to the measurement file's folder; an empty
                // stored value is replaced by that folder and saved as a user setting.
                string destFolder = Information.Info.get("summarydir", System.IO.Path.GetDirectoryName(_viewModel.FilePath));

                if (destFolder.Equals(""))
                {
                    destFolder = System.IO.Path.GetDirectoryName(_viewModel.FilePath);
                    Information.Info.set("summarydir", destFolder, Information.Info.TYPE.USER);
                }

                destPath = destFolder + System.IO.Path.DirectorySeparatorChar + destPath + fileExt;

                // Existing files are not overwritten: the smallest free "(i)" suffix from 1 up is
                // added, so with run.xlsx and run(1).xlsx present, a run.xml measurement yields
                // run(2).xlsx.
                if (System.IO.File.Exists(destPath))
                {
                    int i = 1;
                    destPath = System.IO.Path.GetFileNameWithoutExtension(_viewModel.FilePath);

                    while (System.IO.File.Exists(destFolder + System.IO.Path.DirectorySeparatorChar + destPath + "(" + i + ")" + fileExt))
                    {
                        i++;
                    }
                    destPath = destFolder + System.IO.Path.DirectorySeparatorChar + destPath + "(" + i + ")" + fileExt;
                }

                if (System.IO.File.Exists(templatePath))
                {
                    // The template is copied onto the destination and filled in place. On success
                    // the file opens with its associated program; otherwise the copy is deleted,
                    // ignoring delete errors. With no template file, no report is made.
                    System.IO.File.Copy(templatePath, destPath, true);

                    if (_viewModel.GenerateExcelReport(destPath))
                    {
                        System.Diagnostics.Process.Start(destPath);
                    }
                    else
                    {
                        try
                        {
                            System.IO.File.Delete(destPath);
                        }
                        catch { }
                    }
                }
            }
        }
    }
}
