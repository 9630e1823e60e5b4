/*
 * Hosts the straightness view: forwards loading to the view model bound as DataContext and creates
 * Excel reports. GenerateReport lets the user pick a template, copies it to a non-colliding file
 * named after the measurement in the summary folder, has the view model fill it in, then opens it
 * or deletes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Measurements.Straightness;
using Microsoft.Win32;
using EasyLink.Program.Summary;
using Measurements;
using System.Diagnostics;
using EasyLink.Extra;

namespace EasyLink.Program.UI.Straightness
{
    /// <summary>
    /// Interaction logic for StraightnessWindow.xaml
    /// </summary>
    public partial class StraightnessWindow : Window, IEasyLinkWindow
    {
        StraightnessVM _viewModel = new StraightnessVM();

        public StraightnessWindow()
        {
            InitializeComponent();
            
            this.DataContext = _viewModel;
        }

        public void LoadData(string path)
        {
            _viewModel.LoadData(path);
        }

        public void SetPosition()
        {
            
        }

        public void GenerateReport(object sender, RoutedEventArgs e)
        {
            string filename;
            // The OK initial value is overwritten at once by the dialog result, which also yields
            // the chosen template path.
            ChooseSummaryWindow.RESULTBUTTON dialog = ChooseSummaryWindow.RESULTBUTTON.OK;
            dialog = ChooseSummaryWindow.ShowMe(this, out filename, Measurements.Common.DCF_ApplicationID.AppId_Straightness);
                    if (dialog == ChooseSummaryWindow.RESULTBUTTON.OK)
                    {


                        string newFileName = System.IO.Path.GetFileNameWithoutExtension(_viewModel.FilePath);
                        string extension = System.IO.Path.GetExtension(filename);
                        // The output folder comes from the stored summary setting, defaulting to
                        // the measurement file's folder; an empty stored value is replaced by that
                        // folder and saved as a user setting.
                        string summarydir = EasyLink.Information.Info.get("summarydir", System.IO.Path.GetDirectoryName(_viewModel.FilePath));

                        if (summarydir.Equals(""))
                        {
                            summarydir = System.IO.Path.GetDirectoryName(_viewModel.FilePath);
                            EasyLink.Information.Info.set("summarydir", summarydir, EasyLink.Information.Info.TYPE.USER);
                        }
                        newFileName = summarydir + System.IO.Path.DirectorySeparatorChar + newFileName + extension;

                        // Collisions get a counter starting at 1: if run.xlsx and run(1).xlsx
                        // exist, the report becomes run(2).xlsx.
                        if (System.IO.File.Exists(newFileName))
                        {
                            int i = 1;

		                    newFileName = System.IO.Path.GetFileNameWithoutExtension(_viewModel.FilePath);
                            while (System.IO.File.Exists(summarydir + System.IO.Path.DirectorySeparatorChar + newFileName
				                    + "(" + i + ")" + extension))
                            {
                                i++;
                            }
                            newFileName = summarydir + System.IO.Path.DirectorySeparatorChar + newFileName
				                    + "(" + i + ")" + extension;
                        }

                        // If the chosen template is missing, nothing is copied or generated and
                        // the user gets no message.
                        if (System.IO.File.Exists(filename))
                        {
                            System.IO.File.Copy(filename, newFileName, true);

                            if (_viewModel.GenerateExcelReport(newFileName))
                            {
                                Process.Start(newFileName);
                            }
                            else
                            {
                                try
                                {
                                    // A failed report's copy is removed; any error while deleting
                                    // it is swallowed so the window stays open.
                                    System.IO.File.Delete(newFileName);
                                }
                                catch
                                {
                                    ;
                                }
                            }
                            
                        }

                    }

        }
      
    }
}
