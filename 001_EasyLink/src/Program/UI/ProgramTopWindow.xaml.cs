/*
 * Provides a base window for model views in which every XAML event handler only forwards to a
 * public virtual method that does nothing here, so a derived window supplies its behaviour by
 * overriding those hooks. On load the window restores its placement from stored user settings, and
 * on closing it writes placement back before running the closing hook. Images from the
 * GetViewPortAsImage hook, taken at the size last recorded by the size-changed handlers, feed the
 * copy, save and print buttons. The report button copies a chosen template next to the data file
 * and lets the GenerateReport hook fill it in, and helper methods build grid controls wired to the
 * shared checked and click hooks.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Imaging;
using System.Management;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Cursors = System.Windows.Input.Cursors;
using TextBox = System.Windows.Controls.TextBox;
using Label = System.Windows.Controls.Label;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using RadioButton = System.Windows.Controls.RadioButton;
using ComboBox = System.Windows.Controls.ComboBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Microsoft.Win32;
using Measurements;
using Measurements.Common;
using EasyLink.Information;
using EasyLink.Program.Summary;
namespace EasyLink.Program.UI
{
    public partial class ProgramTopWindow : System.Windows.Window, IEasyLinkWindow
    {
        /// <summary>
        /// Static, so all windows share one field; each constructor overwrites it with its own
        /// StatusTextBox, which leaves it pointing at the most recently constructed window.
        /// </summary>
        public static TextBox myStatusTextBox = null;
        string _FilePath;
        /// <summary>
        /// Setting a path also retitles the window with the bare file name, e.g. C:\data\run.dat
        /// gives run; an exception thrown while parsing the path is swallowed and leaves the title
        /// unchanged.
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; try { this.Title = System.IO.Path.GetFileNameWithoutExtension(_FilePath); }  catch { } }
        }
        /// <summary>
        /// Starts at AppId_None, which makes the report button do nothing until a derived window
        /// assigns a real id.
        /// </summary>
        DCF_ApplicationID _myAppID = DCF_ApplicationID.AppId_None;
        public DCF_ApplicationID myAppID
        {
            get { return _myAppID; }
            set { _myAppID = value; }
        }
        /// <summary>
        /// Last size reported by whichever viewport surface is showing; it stays 0 by 0 until a
        /// size-changed event fires, and copy, save and print capture images at this size truncated
        /// to whole pixels.
        /// </summary>
        public Size myViewPortSize;
        /// <summary>
        /// Owner window from the constructor; SetPosition passes it to its centering fallback.
        /// </summary>
        public MainWindow myP = null;
        public ProgramTopWindow(MainWindow newmyP)
        {
            // Must run first, because StatusTextBox and the viewport elements exist only after the
            // markup has been loaded.
            InitializeComponent();
            myP = newmyP;
            myStatusTextBox = StatusTextBox;
            
            Background = new ImageBrush(Directories.GetBackgroundImage());
            // A binding with a Source and no Path binds to the source object itself, here the
            // number MinHeight holds at this moment, so the minimum stays at the value it had
            // after InitializeComponent; the next line does the same for MinWidth.
            SetBinding(MinHeightProperty, new System.Windows.Data.Binding { Source = MinHeight });
            SetBinding(MinWidthProperty, new System.Windows.Data.Binding { Source = MinWidth });
            // The derived setup hook runs last, after the fields above are set; because it is a
            // virtual call from the base constructor, an override runs before the body of the
            // derived class's own constructor.
            Constructor();
        }

        /// <summary>
        /// state of ambient light and no force fields
        /// </summary>
        public virtual void AmbientLigtoNoFFChecked(object sender, RoutedEventArgs e) { }
        public virtual void AmbientLigtoNoFFUnchecked(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// Scale of model - slider value
        /// </summary>
        public virtual void ScaleSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { }

        /// <summary>
        /// X pos of model - slider value
        /// </summary>
        public virtual void XSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { }

        /// <summary>
        /// Y pos of model - slider value
        /// </summary>
        public virtual void YSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { }

        /// <summary>
        /// Z pos of model - slider value
        /// </summary>
        public virtual void ZSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { }
        /// <summary>
        /// Zoom of model - slider value
        /// </summary>
        public virtual void ZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) { }

        /// <summary>
        /// Reset whole model after user clicked on the reset button
        /// </summary>
        public virtual void ResetButtonClick(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// MouseEnter devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseEnter(object sender, MouseEventArgs e) { }

        /// <summary>
        /// MouseMove devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseMove(object sender, MouseEventArgs e) { }
        /// <summary>
        /// MouseLeave devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseLeave(object sender, MouseEventArgs e) { }
        /// <summary>
        /// MouseRightButtonDown devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseRightButtonDown(object sender, MouseButtonEventArgs e) { }
        /// <summary>
        /// MouseRightButtonUp devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseRightButtonUp(object sender, MouseButtonEventArgs e) { }
        /// <summary>
        /// MouseLeftButtonDown devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e) { }
        /// <summary>
        /// MouseWheel devent in the ViewMapArea
        /// </summary>
        public virtual void ViewPortGridMouseWheel(object sender, MouseWheelEventArgs e) { }

        // Constructor and related functions
        public virtual void Constructor() { }

        public virtual void LoadData(string filePath) { }

        public virtual void ModelView_Exit() { }

        // Model functions
        public virtual void ResetModel() { }

        public virtual void ResetUI() { }

       
        // Misc functions
        public virtual void ReDrawModel() { }

        public virtual void UpdateInfo() { }

        public virtual void SetUpModel() { }

        /// <summary>
        /// Called by the exit button just before Close, so it runs before the closing handler saves
        /// placement and calls WindowClosing.
        /// </summary>
        public virtual void ModelViewExit() { }

        #region wpfcontrollfunctions

        /// <summary>
        /// Invoked from Window_Loaded before SetPosition, so any placement an override sets here is
        /// replaced by the stored one.
        /// </summary>
        public virtual void WindowLoaded(object sender, RoutedEventArgs e) { }
        public virtual void SetViewPort(Canvas newViewport3D) { }
        /// <summary>
        /// Receives the size of the visible viewport surface whenever it changes; myViewPortSize
        /// already holds the same value when this runs.
        /// </summary>
        public virtual void SetSizeChanged(Size myNewViewPortSize) { }

        /// <summary>
        /// Runs after placement has been saved; setting e.Cancel here keeps the window open, but
        /// the saved values stay written.
        /// </summary>
        public virtual void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e){ }
        public virtual void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e) { }
        public virtual void WindowLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e) { }
        /// <summary>
        /// Shared by every check box made by AddCheckBoxButtonToUI, so an override tells them apart
        /// by sender; the unchecked hook is shared the same way.
        /// </summary>
        public virtual void CheckBoxChecked(object sender, RoutedEventArgs e) { }
        public virtual void CheckBoxUnChecked(object sender, RoutedEventArgs e) { }
        /// <summary>
        /// Shared by every radio button made by AddRadioButtonToUI; overrides distinguish buttons
        /// by sender.
        /// </summary>
        public virtual void RadioButtonChecked(object sender, RoutedEventArgs e) { }
        public virtual void RadioButtonUnChecked(object sender, RoutedEventArgs e) { }
        /// <summary>
        /// Shared by every button made by AddButtonToUI and registered on combos from AddComboToUI,
        /// so one override serves all of them.
        /// </summary>
        public virtual void ButtonClicked(object sender, RoutedEventArgs e) { }
        /// <summary>
        /// Called by the report button with the copied target file first and the template path
        /// second; returning false makes the caller delete the target. The base version reports
        /// success without touching the file.
        /// </summary>
        public virtual Boolean GenerateReport(string sourceF, string templatePath) { return true; }
        /// <summary>
        /// The base version returns null; copy, save and print all rely on an override returning a
        /// real bitmap.
        /// </summary>
        public virtual System.Drawing.Bitmap GetViewPortAsImage(int width, int height, bool keepAspectRatio = true) { return null; }



        /// <summary>
        /// Restores the window to the maximized state or to the position and size stored by
        /// Window_Closing, pulled back onto the primary screen's working area.
        /// </summary>
        public void SetPosition()
        {
            // The state Window_Closing saved.
            if (Info.get("measurewindowmaximized", "false").Equals("true"))
            {
                // When the maximized flag is set, the stored position and size keys are not read
                // at all.
                WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                // A stored value that int.Parse rejects, such as one with a decimal part, lands in
                // the catch, which places the window through the centering helper with the owner
                // instead.
                try
                {
                    double x, y, w, h, maxw, maxh;
                    maxw = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                    maxh = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                    x = (double)int.Parse(Info.get("measurewindowxpos", "10"));
                    y = (double)int.Parse(Info.get("measurewindowypos", "10"));
                    w = (double)int.Parse(Info.get("measurewindowwidth", "300"));
                    h = (double)int.Parse(Info.get("measurewindowheight", "300"));
                    // An origin off the left or top edge, or within 300 units of the right or
                    // bottom edge, is reset; e.g. with a 1920 wide working area, x = 1700 exceeds
                    // 1620 and becomes 10. A negative y becomes 0, but a negative x becomes 10.
                    if (x < 0) x = 10;
                    if (y < 0) y = 0;
                    if (x > maxw - 300) x = 10;
                    if (y > maxh - 300) y = 10;
                    // Size is trimmed so the window ends at the working-area edge: x = 1500 with w
                    // = 600 gives 2100 > 1920, so w becomes 420.
                    if (x + w > maxw) w = maxw - x;
                    if (y + h > maxh) h = maxh - y;
                    Left = x;
                    Top = y;
                    Width = w;
                    Height = h;
                }
                catch
                {
                    Default.SetPositionCenter(this, myP, true);
                }
            }
        }

        /// <summary>
        /// A null text is dropped without showing anything; any other text goes to the main
        /// window's message display.
        /// </summary>
        public static void ShowMessageToUser(string text)
        {
            if (text == null)
                return;
            MainWindow.ShowMessageToUser(text);
        }

        #endregion

        #region eventhandling

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowLoaded(sender, e);
            // The hook runs first so the stored placement applied afterwards wins over anything it
            // sets.
            SetPosition();
        }

        /// <summary>
        /// store the window position and size
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Doubles are stored with ToString and read back by SetPosition with int.Parse, so a
            // fractional value there sends the next load to the centering fallback.
            Info.set("measurewindowxpos", Left.ToString(), Info.TYPE.USER);
            Info.set("measurewindowypos", Top.ToString(), Info.TYPE.USER);
            Info.set("measurewindowwidth", Width.ToString(), Info.TYPE.USER);
            Info.set("measurewindowheight", Height.ToString(), Info.TYPE.USER);
            // The flag is read first on the next load; when true, the position values written
            // above are ignored.
            if (WindowState == WindowState.Maximized)
                Info.set("measurewindowmaximized", "true", Info.TYPE.USER);
            else
                Info.set("measurewindowmaximized", "false", Info.TYPE.USER);
            WindowClosing(sender, e); // window specific close action
        }

        /// <summary>
        /// handling shortcutkeys
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            WindowKeyDown(sender, e);
        }

        private void Window_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            WindowLostKeyboardFocus(sender, e);
        }
        /// <summary>
        /// AmbientLigtoNoFF checked/unchecked functions
        /// </summary>
        private void AmbientLigtoNoFF_Checked(object sender, RoutedEventArgs e)
        {
            AmbientLigtoNoFFChecked(sender, e);
        }

        private void AmbientLigtoNoFF_Unchecked(object sender, RoutedEventArgs e)
        {
            AmbientLigtoNoFFUnchecked(sender, e);
        }

        /// <summary>
        /// scaleslider of model size
        /// </summary>
        private void ScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScaleSliderValueChanged(sender, e);
        }

        /// <summary>
        /// XSlider of model position in x direction
        /// </summary>
        private void XSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            XSliderValueChanged(sender, e);
        }

        /// <summary>
        /// YSlider of model position in y direction
        /// </summary>
        private void YSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            YSliderValueChanged(sender, e);
        }

        /// <summary>
        /// ZSlider of model position in z direction
        /// </summary>
        private void ZSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ZSliderValueChanged(sender, e);
        }

        /// <summary>
        /// ZoomSlider of camera zoom state
        /// </summary>
        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ZoomSliderValueChanged(sender, e);
        }

        /// <summary>
        /// ResetButton
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ResetButtonClick(sender, e);
        }

        /// <summary>
        /// called if ViewPortCanvas was resized
        /// </summary>
        private void myViewPortCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The canvas reports its size only while the 3D viewport is collapsed, and the 3D
            // viewport only while it is visible, so just the surface on screen updates
            // myViewPortSize; while the 3D viewport is Hidden, neither handler updates it.
            if (myViewPort3D.Visibility == System.Windows.Visibility.Collapsed)
            {
                myViewPortSize = e.NewSize;
                SetSizeChanged(myViewPortSize);
            }
       }
        private void myViewPort3D_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (myViewPort3D.Visibility == System.Windows.Visibility.Visible)
            {
                myViewPortSize = e.NewSize;
                SetSizeChanged(myViewPortSize);
            }
        }

        #region mouseevents
        private void ViewPortGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            ViewPortGridMouseEnter(sender, e);
        }

        private void ViewPortGrid_MouseMove(object sender, MouseEventArgs e)
        {
            ViewPortGridMouseMove(sender, e);
        }

        private void ViewPortGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewPortGridMouseLeave(sender, e);
        }

        private void ViewPortGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewPortGridMouseLeftButtonDown(sender, e);
        }

        private void ViewPortGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewPortGridMouseRightButtonDown(sender, e);
        }

        private void ViewPortGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ViewPortGridMouseRightButtonUp(sender, e);
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing true to SetDataObject keeps the image on the clipboard after the application
            // exits.
            Bitmap image2Save = GetViewPortAsImage((int)myViewPortSize.Width, (int)myViewPortSize.Height);
            System.Windows.Forms.Clipboard.SetDataObject(image2Save, true);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The image is captured before the dialog opens, so it shows the viewport as it was
            // when the button was pressed.
            Bitmap image2Save = GetViewPortAsImage((int)myViewPortSize.Width, (int)myViewPortSize.Height);
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Image Files(*.PNG)|*.PNG|All files (*.*)|*.*";
            DialogResult result = save.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // An existing file of the chosen name is deleted before the new image is written.
                if (System.IO.File.Exists(save.FileName))
                {
                    System.IO.File.Delete(save.FileName);
                }
                try
                {
                    image2Save.Save(save.FileName, ImageFormat.Png);
                }
                finally
                {
                    image2Save.Dispose();
                }
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDlg = new System.Windows.Controls.PrintDialog();
           
            // Cancelling the dialog returns before any image is captured.
            if (printDlg.ShowDialog() != true)
            {
                return;
            }
            StackPanel root = new StackPanel();
            root.Margin = new Thickness(40);
            Bitmap image = null;
            try{
                image = GetViewPortAsImage((int)myViewPortSize.Width, (int)myViewPortSize.Height);
                // The bitmap goes through a temporary PNG file because the WPF Image control takes
                // its source from a URI rather than from a System.Drawing bitmap.
                string p = System.IO.Path.GetTempFileName();
                image.Save(p, ImageFormat.Png);
                    TextBlock title = new TextBlock();
                    title.Text = this.Title;
                    title.TextAlignment = System.Windows.TextAlignment.Center;
                    root.Children.Add(title);
                    System.Windows.Controls.Image pic = new System.Windows.Controls.Image();
                    double newwidth = myViewPortSize.Width;
                    double newheight = myViewPortSize.Height;
                    // Shrinks by 10% per pass until both sides fit within 70% of the printable
                    // area; e.g. a 1000 by 800 viewport on an 816 by 1056 area (limits 571.2 by
                    // 739.2) stops after six passes at about 531 by 425. A zero-sized viewport
                    // skips the loop.
                    while (newwidth > printDlg.PrintableAreaWidth*0.7 || newheight > printDlg.PrintableAreaHeight * 0.7)
                    {
                        newwidth *= 0.9;
                        newheight *= 0.9;
                    }
                    pic.Width = newwidth;
                    pic.Height = newheight;
                    pic.Stretch = Stretch.Uniform;
                    pic.Source = new BitmapImage(new Uri(p));
                    root.Children.Add(pic);
                    // The panel never joins a visible tree, so layout has to be run by hand before
                    // PrintVisual can render it.
                    root.Measure(new Size(printDlg.PrintableAreaWidth, printDlg.PrintableAreaHeight));
                    root.Arrange(new Rect(new Point(0, 0), root.DesiredSize));
                    printDlg.PrintVisual(root, this.Title);
                }
             finally
                {
                    // The bitmap is disposed even when saving or printing throws.
                    if (image != null)
                    {
                        image.Dispose();
                    }
                 }
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            // Marked handled before any work, so the click does not route further.
            e.Handled = true;
            // Reports exist only for a real application id. With AppId_None the button does
            // nothing.
            if (myAppID != DCF_ApplicationID.AppId_None)
            {
                string generatedFileName;
                ChooseSummaryWindow.RESULTBUTTON res = ChooseSummaryWindow.RESULTBUTTON.OK;
                // The chooser returns the template file path through generatedFileName; only an OK
                // result goes on.
                res = ChooseSummaryWindow.ShowMe(this, out generatedFileName, myAppID);
                if (res == ChooseSummaryWindow.RESULTBUTTON.OK)
                {
                    // normal case
                    string filename = System.IO.Path.GetFileNameWithoutExtension(FilePath);
                    // The report takes the data file's base name and the template's extension,
                    // e.g. run.dat with a .docx template gives run.docx.
                    string extent = System.IO.Path.GetExtension(generatedFileName);
                    string path2Save;
                    // The target folder defaults to the data file's folder; a stored empty value
                    // is replaced by that folder and written back as the user setting.
                    path2Save = Info.get("summarydir", System.IO.Path.GetDirectoryName(FilePath));
                    if (path2Save.Equals(""))
                    {
                        path2Save = System.IO.Path.GetDirectoryName(FilePath);
                        Info.set("summarydir", path2Save, Info.TYPE.USER);
                    }
                    filename = path2Save + System.IO.Path.DirectorySeparatorChar + filename + extent;
                    // On a name clash a counter is added, e.g. with run.docx and run(1).docx
                    // present the report becomes run(2).docx.
                    if (System.IO.File.Exists(filename))
                    {
                        int i = 1;
                        filename = System.IO.Path.GetFileNameWithoutExtension(FilePath);
                        while ((System.IO.File.Exists(path2Save + System.IO.Path.DirectorySeparatorChar + filename + "(" + i + ")" + extent)))
                        {
                            i++;
                        }
                        filename = path2Save + System.IO.Path.DirectorySeparatorChar + filename + "(" + i + ")" + extent;
                    }
                    // A template path that does not exist ends the handler with no file written
                    // and no message.
                    if (System.IO.File.Exists(generatedFileName))
                    {
                        // The template is copied to the target first, then filled in place by
                        // GenerateReport with the template still as its source.
                        System.IO.File.Copy(generatedFileName, filename, true);
                        if (GenerateReport(filename, generatedFileName))
                        {
                            // Process.Start on a document path opens it with the application
                            // associated with its extension.
                            System.Diagnostics.Process.Start(filename);
                        }
                        else
                        {
                            try
                            {
                                // A failed report is removed on a best-effort basis; any delete
                                // error is ignored.
                                System.IO.File.Delete(filename);
                            }
                            catch { }
                        }
                        // Shown after both success and failure, once a template was found.
                        ShowMessageToUser(strings.Done);
                    }
                }
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // The exit hook runs before Close, which then fires the closing handler that saves
            // placement.
            ModelViewExit();
            Close();
        }
        #endregion
        #endregion

        #region helperfunctions

        private void ViewPortGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ViewPortGridMouseWheel(sender, e);
        }


        /// <summary>
        /// Places a label at column x and row y; addCol and addRow append one Auto-sized definition
        /// to the end of the grid, not at index x or y, so callers must add them in order for the
        /// indices to exist.
        /// </summary>
        public Label AddLabelToUI(int x, int y, Grid mGrid, string str, System.Windows.Media.Brush brush = null, bool addCol = false, bool addRow = false)
        {
            RowDefinition myRow = null;
            ColumnDefinition myCol = null;
            Label myNewLabel = new Label();
            myNewLabel.Content = str;
            // A null brush keeps the label's default foreground.
            if (brush != null)
            {
                myNewLabel.Foreground = brush;
            }
            if (addCol)
            {
                myCol = new ColumnDefinition();
                myCol.Width = new GridLength(1, GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(myCol);
            }
            if (addRow)
            {
                myRow = new RowDefinition();
                myRow.Height = new GridLength(1, GridUnitType.Auto);
                // Only label rows are capped at 22 units; the other helpers leave their rows
                // unlimited.
                myRow.MaxHeight = 22;
                mGrid.RowDefinitions.Add(myRow);
            }
            mGrid.Children.Add(myNewLabel);
            Grid.SetColumn(myNewLabel, x);
            Grid.SetRow(myNewLabel, y);
            return myNewLabel;
        }

        /// <summary>
        /// Builds a radio button whose Checked and Unchecked events go to the shared hooks; an
        /// empty GroupName makes WPF group it with the other radio buttons of the same parent.
        /// </summary>
        public System.Windows.Controls.RadioButton AddRadioButtonToUI(int x, int y, System.Windows.Controls.Grid mGrid, string str, string GroupName = "",bool addCol = false, bool addRow = false)
        {
            System.Windows.Controls.RadioButton myNewRadioButton = new System.Windows.Controls.RadioButton();
            RowDefinition myRow = null;
            System.Windows.Controls.ColumnDefinition myCol = null;
            myNewRadioButton.Content = str;
            myNewRadioButton.GroupName = GroupName;
            // Passing true subscribes with handledEventsToo, so the hooks still fire when another
            // handler has already marked the event handled.
            myNewRadioButton.AddHandler(RadioButton.CheckedEvent, new RoutedEventHandler(RadioButtonChecked), true);
            myNewRadioButton.AddHandler(RadioButton.UncheckedEvent, new RoutedEventHandler(RadioButtonUnChecked), true);
            if (addCol)
            {
                myCol = new System.Windows.Controls.ColumnDefinition();
                myCol.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(myCol);
            }
            if (addRow)
            {
                myRow = new RowDefinition();
                myRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.RowDefinitions.Add(myRow);
            }
            mGrid.Children.Add(myNewRadioButton);
            System.Windows.Controls.Grid.SetColumn(myNewRadioButton, x);
            System.Windows.Controls.Grid.SetRow(myNewRadioButton, y);
            // Controls placed in column 0 span two columns, as the button and combo helpers also
            // do; labels and check boxes do not.
            if (x == 0)
            {
                System.Windows.Controls.Grid.SetColumnSpan(myNewRadioButton, 2);
            }
            return myNewRadioButton;
        }

       /// <summary>
       /// Same placement rules as the other helpers, with both checked states routed to the shared
       /// check box hooks and no column span.
       /// </summary>
       public System.Windows.Controls.CheckBox AddCheckBoxButtonToUI(int x, int y, System.Windows.Controls.Grid mGrid, string str, bool addCol = false, bool addRow = false)
        {
            System.Windows.Controls.RowDefinition myRow = null;
            System.Windows.Controls.ColumnDefinition myCol = null;
            System.Windows.Controls.CheckBox myNewButton = new System.Windows.Controls.CheckBox();
            myNewButton.Content = str;
            myNewButton.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(CheckBoxChecked), true);
            myNewButton.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(CheckBoxUnChecked), true);
            if (addCol)
            {
                myCol = new System.Windows.Controls.ColumnDefinition();
                myCol.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(myCol);
            }
            if (addRow)
            {
                myRow = new System.Windows.Controls.RowDefinition();
                myRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.RowDefinitions.Add(myRow);
            }
            mGrid.Children.Add(myNewButton);
            System.Windows.Controls.Grid.SetColumn(myNewButton, x);
            System.Windows.Controls.Grid.SetRow(myNewButton, y);
            return myNewButton;
        }

        /// <summary>
        /// Every button made here routes its Click to ButtonClicked, registered with
        /// handledEventsToo so the hook sees clicks already handled elsewhere.
        /// </summary>
        public System.Windows.Controls.Button AddButtonToUI(int x, int y, System.Windows.Controls.Grid mGrid, string str, bool addCol = false, bool addRow = false)
        {
            System.Windows.Controls.Button myNewButton = new System.Windows.Controls.Button();
            System.Windows.Controls.RowDefinition myRow = null;
            System.Windows.Controls.ColumnDefinition myCol = null;
            myNewButton.Content = str;
            myNewButton.AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked), true);
            if (addCol)
            {
                myCol = new System.Windows.Controls.ColumnDefinition();
                myCol.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(myCol);
            }
            if (addRow)
            {
                myRow = new System.Windows.Controls.RowDefinition();
                myRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.RowDefinitions.Add(myRow);
            }
            mGrid.Children.Add(myNewButton);
            System.Windows.Controls.Grid.SetColumn(myNewButton, x);
            System.Windows.Controls.Grid.SetRow(myNewButton, y);
            if (x == 0)
            {
                System.Windows.Controls.Grid.SetColumnSpan(myNewButton, 2);
            }
            return myNewButton;
        }
        public System.Windows.Controls.ComboBox AddComboToUI(int x, int y, System.Windows.Controls.Grid mGrid, bool addCol = false, bool addRow = false)
        {
            // The combo starts with no items; callers fill it after placement.
            System.Windows.Controls.ComboBox myNewComboBox = new System.Windows.Controls.ComboBox();
            System.Windows.Controls.RowDefinition myRow = null;
            System.Windows.Controls.ColumnDefinition myCol = null;
            myNewComboBox.AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked), true);
            if (addCol)
            {
                myCol = new System.Windows.Controls.ColumnDefinition();
                myCol.Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.ColumnDefinitions.Add(myCol);
            }
            if (addRow)
            {
                myRow = new System.Windows.Controls.RowDefinition();
                myRow.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                mGrid.RowDefinitions.Add(myRow);
            }
            mGrid.Children.Add(myNewComboBox);
            System.Windows.Controls.Grid.SetColumn(myNewComboBox, x);
            System.Windows.Controls.Grid.SetRow(myNewComboBox, y);
            if (x == 0)
            {
                System.Windows.Controls.Grid.SetColumnSpan(myNewComboBox, 2);
            }
            return myNewComboBox;
        }
     
        /// <summary>
        /// Applies stored settings to the converter. Only an exact match with the localized
        /// Fahrenheit or Imperial strings selects Fahrenheit or Imperial; any other value, or none, gives
        /// Celsius and Metric.
        /// </summary>
        public void SetUnitSystem(UnitConverter myUnitConverter)
        {
            // Only an exact match with the localized string switches units, so a value stored
            // under another language setting falls back to Celsius, and likewise to Metric below.
            if (EasyLink.Information.Info.get("temperature", "").Equals(strings.Fahrenheit))
                myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Fahrenheit;
            else
                myUnitConverter.TemperatureUnit = UnitConverter.TemperatureUnits.Celsius;
            if (EasyLink.Information.Info.get("distance", "").Equals(strings.Imperial))
                myUnitConverter.UnitSystem = UnitConverter.UnitSystems.Imperial;
            else
                myUnitConverter.UnitSystem = UnitConverter.UnitSystems.Metric;
            string resString;
            double resValue;
            // Commas are turned into points before an invariant parse, so a stored 0,05 becomes
            // 0.05; text that fails to parse leaves the 0.01 default.
            resString = EasyLink.Information.Info.get("resolution", "0.01");
            resValue = 0.01;
            try
            {
                resString = resString.Replace(',', '.');
                resValue = double.Parse(resString, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }
            // The resolution is assigned even when parsing failed, so the converter always
            // receives a value.
            myUnitConverter.Resolution = resValue;
        }
        #endregion
    }
}
