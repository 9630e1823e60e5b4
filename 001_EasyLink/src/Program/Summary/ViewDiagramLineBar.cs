/*
 * Draws a line/bar chart as WPF canvases. GetScaleLineCanvas builds the background: value labels
 * with horizontal grid lines, column dividers, an optional row of index labels, a frame, and zero
 * and limit lines. It leaves its layout in inherited fields (mh, doy, doyb, dox, ss, se,
 * ScaleParts). GetValueCanvas reads those fields to draw one series' bars and/or connecting line
 * on the same axes, so it relies on a prior GetScaleLineCanvas call. Both methods map a value v to
 * y = (ss − v) / ScaleParts · mh + doy.
 */
using System.Linq;

namespace EasyLink.Program.Summary
{
    public class ViewDiagramLineBar : ViewDiagram
    {
        public ViewDiagramLineBar(System.Drawing.Color newBackColour, int sizeX, int sizeY, bool gradient) : base(newBackColour, sizeX, sizeY, gradient)
        {
        }

        /// <summary>
        /// Returns a canvas of width × height that has already been measured and arranged. A
        /// non-negative LBarIndex scales to that single series; −1 spans every series in LBar.
        /// </summary>
        protected override System.Windows.Controls.Canvas GetScaleLineCanvas(double width, double height, int LBarIndex)
        {
            int ScaleParts_i = 5;
            double lb_Delta = 0;
            double Scale_Amin = double.MinValue;
            double Scale_Amax = double.MaxValue;
            System.Windows.Controls.Canvas MyCanvas = new System.Windows.Controls.Canvas();
            MyCanvas.Width = width;
            MyCanvas.Height = height;
            double num1_width, num1_height, num_width, num_left, num_top;
            int lb_values_cnt;
            ScaleParts_i = 5;
            lb_Delta = 0;
            // The maximum starts at MinValue and the minimum at MaxValue, so the first series
            // compared replaces both.
            Scale_Amax = double.MinValue;
            Scale_Amin = double.MaxValue;
            if (LBarIndex > -1)
            {
                lb_values_cnt = LBar[LBarIndex].Value.Count();
                if (LBar[LBarIndex].LbMax > Scale_Amax) Scale_Amax = LBar[LBarIndex].LbMax;
                if (LBar[LBarIndex].LbMin < Scale_Amin) Scale_Amin = LBar[LBarIndex].LbMin;
            }
            else
            {
                lb_values_cnt = 0;
                // With all series, the scale takes the widest LbMin/LbMax range and lb_values_cnt
                // takes the longest value count.
                for (int j = 0; j < LBar.Count(); j++)
                {
                    if (LBar[j].Value.Count() > lb_values_cnt) lb_values_cnt = LBar[j].Value.Count();
                    if (LBar[j].LbMax > Scale_Amax) Scale_Amax = LBar[j].LbMax;
                    if (LBar[j].LbMin < Scale_Amin) Scale_Amin = LBar[j].LbMin;
                }
            }
            lb_Delta = Scale_Amax - Scale_Amin;
            // CalculateScale fills ScaleParts, ScaleParts_i, ss and se by reference from the
            // minimum, maximum and range.
            EasyLink.Extra.Misc.CalculateScale(Scale_Amin, Scale_Amax, lb_Delta, ref ScaleParts, ref ScaleParts_i, ref ss, ref se);
            //pixel
            num_width = width * 0.15;
            // The height is split into (ss − se) / ScaleParts steps plus 0.3 of a step. For
            // example ss = 10, se = 0, ScaleParts = 2 and height 330 give mh = 330 / 5.3 ≈ 62.3.
            mh = height / ((ss - se) / ScaleParts + 0.3);
            // lb_px is the lower y bound of the plot. lb_py is its left x, past a label column
            // that takes 15% of the width.
            double lb_px = height - 1;
            double lb_py = num_width + 3;
            //Ultima riga maggiorata
            if (ShowHorizontalPCnt)
            {
                // With the legend row the divisor grows by 1.5 steps, and lb_px moves up one mh to
                // leave room for the labels.
                mh = height / ((ss - se) / ScaleParts + 1.8);
                lb_px = height - mh - 1;
            }
            // Measures a widest-case label to fix the label box size. Half its height (doy)
            // becomes the top offset, so each grid line runs through the middle of its label.
            GetTextBox("-0.0000", System.Windows.Media.Brushes.Black, num_width, mh, 0, 0, out num1_width, out num1_height);
            doy = num1_height / 2;
            if (LbCfg.Grid == 0 || LbCfg.Grid == 2) //Griglia Verticali - Scala
            {
                double ScaleNum = ss;
                num_left = 0;
                num_top = 0;
                // Walks from ss down in ScaleParts steps. The tenth-of-a-step tolerance keeps the
                // se row when repeated subtraction drifts, for example ending at 1e-16 below 0
                // with ss = 1, ScaleParts = 0.1.
                while (ScaleNum >= se - ScaleParts / 10)
                {
                    double ot1_num_width, ot1_num_height;
                    string ftmt;
                    // Decimal places follow the step size: four below 0.001, three below 0.01,
                    // otherwise two.
                    if (System.Math.Abs(ScaleParts) < 0.001)
                        ftmt = (string.Format("{0,6:0.0000} ", ScaleNum));
                    else if (System.Math.Abs(ScaleParts) < 0.01)
                        ftmt = (string.Format("{0,5:0.000} ", ScaleNum));
                    else
                        ftmt = (string.Format("{0,4:0.00} ", ScaleNum));
                    // Non-negative numbers get a leading space so they line up with negative ones.
                    if (ScaleNum >= 0) ftmt = " " + ftmt;
                    // This call only measures the text. The next call places it shifted by the
                    // spare width, which right-aligns the label against the plot.
                    GetTextBox(ftmt, System.Windows.Media.Brushes.Black, num1_width, num1_height, num_left, num_top, out ot1_num_width, out ot1_num_height);
                    MyCanvas.Children.Add(GetTextBox(ftmt, System.Windows.Media.Brushes.Black, num1_width, num1_height, num_left + (num1_width - ot1_num_width), num_top, out ot1_num_width, out ot1_num_height));
                    double x1 = lb_py;
                    double y1 = num_top + doy;
                    // doyb ends up as the y of the lowest grid line drawn.
                    doyb = y1;
                    MyCanvas.Children.Add(GetLine(x1, width, y1, y1, 1, System.Windows.Media.Brushes.Black));
                    num_top += mh;
                    // Overwritten on each pass, so after the loop lb_px is one mh below the last
                    // label row's top. If this block is skipped, it keeps its value from above.
                    lb_px = num_top;
                    ScaleNum -= ScaleParts;
                }
            }
            // dox hands the plot's left edge, 2 px past the label column, to GetValueCanvas.
            lb_py += 2;
            dox = lb_py;
            if (LbCfg.Grid == 0 || LbCfg.Grid == 1) //- valori Orizzontali
            {
                double deltaX;
                double[] values = null;
                if (LBarIndex > -1)
                {
                    values = LBar[LBarIndex].Value;
                }
                else
                {
                    // In the all-series case the dividers follow the first series' value count.
                    values = LBar[0].Value;
                }
                num_left = lb_py;
                num_top = mh / 2;
                num_top = doy;
                // One more line than values closes both outer edges: 4 values give 5 dividers
                // deltaX apart.
                deltaX = (width - lb_py) / values.Count();
                for (int i = 0; i < values.Count() + 1; i++)
                {
                    MyCanvas.Children.Add(GetLine(num_left, num_left, num_top, lb_px, 1, System.Windows.Media.Brushes.Black));
                    num_left += deltaX;
                }
            }
            if (ShowHorizontalPCnt) //Visualizzo legenda Orizzontale
            {
                string ftmt;
                double txt_width, txt_height1, txt_left, txt_width1, txt_height2, right1_width, right1_height;
                double[] values = null;
                num_top = lb_px;
                // The legend column width uses lb_values_cnt, which is the longest series when all
                // are shown.
                num_width = (width - lb_py) / lb_values_cnt;
                num_left = lb_py;
                if (LBarIndex > -1)
                {
                    values = LBar[LBarIndex].Value;
                }
                else
                {
                    values = LBar[0].Value;
                }
                // All labels share one box size, measured from the prefix plus "99" within 90% of
                // a column.
                ftmt = HorizontalLegendPrefix + "99";
                right1_width = num_width * 0.9;
                GetTextBox(ftmt, System.Windows.Media.Brushes.Black, right1_width, mh, 0, 0, out txt_width1, out txt_height2);
                right1_width = txt_width1;
                right1_height = txt_height2;
                for (int i = 0; i < lb_values_cnt; i += HorizontalPCnt)
                {
                    // NegativeInfinity marks a missing sample, which gets no label. Positions past
                    // the end of LBar[0] belong to a longer series and are labelled.
                    if (i >= values.Count() || values[i] != double.NegativeInfinity)
                    {
                        txt_left = num_left + (num_width * i);
                        // Labels are 1-based, so sample 0 is labelled with the prefix plus "1".
                        ftmt = HorizontalLegendPrefix + (i + 1).ToString();
                        MyCanvas.Children.Add(GetTextBox(ftmt, System.Windows.Media.Brushes.Black, right1_width, right1_height, txt_left, num_top, out txt_width, out txt_height1, num_width / 2, 0));
                    }
                }
            }
            num_left = lb_py;
            num_top = doy;
            // The height lb_px − mh makes the frame end at the lowest grid line when the scale
            // block has run.
            MyCanvas.Children.Add(GetRectangle(num_left, num_top, width - lb_py, lb_px - mh, 2, System.Windows.Media.Brushes.Black, false));
            if (LbCfg.ChartMode > 1 || LbCfg.ChartMode < 5)
            {
                if (ShowZeroLine)
                {
                    // Drawn only when zero lies strictly between se and ss.
                    if ((ss > 0) && (se < 0))
                    {//Riga dello Zero
                        // For example ss = 10, ScaleParts = 2, mh = 60 and doy = 8 put zero at y =
                        // 10 / 2 · 60 + 8 = 308.
                        num_top = ss - 0;
                        num_top = num_top / ScaleParts * mh;
                        num_top = num_top + doy;
                        MyCanvas.Children.Add(GetLine(lb_py, width, num_top, num_top, 2, System.Windows.Media.Brushes.Red));
                    }
                }
                if (ShowLimitLine)
                {
                    // A limit is drawn only when it is non-zero and lies within se..ss. Limit1 is
                    // drawn 1 px thick and Limit2 2 px.
                    if ((LbCfg.Limit1 != 0) && (ss >= LbCfg.Limit1) && (se <= LbCfg.Limit1))
                    {
                        num_top = ss - LbCfg.Limit1;
                        num_top = num_top / ScaleParts * mh;
                        num_top = num_top + doy;
                        MyCanvas.Children.Add(GetLine(lb_py, width, num_top, num_top, 1, System.Windows.Media.Brushes.Yellow));
                    }
                    if ((LbCfg.Limit2 != 0) && (ss >= LbCfg.Limit2) && (se <= LbCfg.Limit2))
                    {
                        num_top = ss - LbCfg.Limit2;
                        num_top = num_top / ScaleParts * mh;
                        num_top = num_top + doy;
                        MyCanvas.Children.Add(GetLine(lb_py, width, num_top, num_top, 2, System.Windows.Media.Brushes.Yellow));
                    }
                }
            }
            // Measure and Arrange give the canvas a layout before it is returned.
            MyCanvas.Measure(new System.Windows.Size(width, height));
            MyCanvas.Arrange(new System.Windows.Rect(0, 0, width, height));
            return MyCanvas;
        }

        /// <summary>
        /// ChartMode 2 draws a bar per sample, 3 draws a connecting line, and 4 draws both with
        /// thinner bars.
        /// </summary>
        protected override void GetValueCanvas(int lIndex, System.Windows.Controls.Canvas myCanvas)
        {
            double pstart_x, pstart_y;
            double pend_x = 0;
            double pend_y;
            double width = myCanvas.Width;
            double height = myCanvas.Height;
            // pend_y holds the column width here, not a y value. For example width 600, dox 95 and
            // 5 values give 101.
            pend_y = (width - dox) / LBar[lIndex].Value.Count();
            if (LbCfg.ChartMode == 2 || LbCfg.ChartMode == 4)
            {//Linea Valori
                pstart_x = dox;
                double thickness = 4;
                if (LbCfg.ChartMode == 4) thickness = 2;
                for (int i = 0; i < LBar[lIndex].Value.Count(); i++)
                {
                    // NegativeInfinity marks a missing sample, which is skipped.
                    if (LBar[lIndex].Value[i] != double.NegativeInfinity)
                    {
                        // Each bar sits at its column's centre.
                        pstart_x = dox + (pend_y * i) + (pend_y / 2);
                        pstart_y = ss - LBar[lIndex].Value[i];
                        pstart_y = pstart_y / ScaleParts * mh;
                        pstart_y = pstart_y + doy;
                        // Picks the bar's base: zero when the range spans it, se when all values
                        // are non-negative, otherwise the top line at y = doy, so negative bars
                        // hang down from it.
                        if ((ss >= 0) && (se <= 0))//Zero 
                        {
                            pend_x = ss;
                        }
                        else if ((ss >= 0) && (se >= 0))//Positivi
                        {
                            pend_x = ss - se;
                        }
                        else
                        {//Fix For Valori Negativi
                            pend_x = 0;
                        }
                        pend_x = pend_x / ScaleParts * mh;
                        pend_x = pend_x + doy;
                        System.Windows.Media.Brush LbB;
                        // A NaN end draws a transparent bar at y = 0 instead, so each non-missing
                        // sample still adds one child.
                        if (!double.IsNaN(pstart_y) && !double.IsNaN(pend_x))
                            LbB = LBar[lIndex].Colour;
                        else
                        {
                            LbB = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                            pstart_y = 0;
                            pend_x = 0;
                        }
                        myCanvas.Children.Add(GetLine(pstart_x, pstart_x, pstart_y, pend_x, thickness, LbB));
                    }
                }
            }
            if (LbCfg.ChartMode == 3 || LbCfg.ChartMode == 4)
            {//Linea Continua
                // NaN until the first drawn point, so no visible line runs to it from the origin.
                double OldPY = double.NaN;
                double OldPX = 0;
                double thickness = 2;
                pstart_x = dox;
                for (int i = 0; i < LBar[lIndex].Value.Count(); i++)
                {
                    // Missing samples leave OldPX/OldPY untouched, so the line bridges the gap to
                    // the next drawn point.
                    if (LBar[lIndex].Value[i] != double.NegativeInfinity)
                    {
                        pstart_x = dox + (pend_y * i) + (pend_y / 2);
                        pstart_y = ss - LBar[lIndex].Value[i];
                        pstart_y = pstart_y / ScaleParts * mh;
                        pstart_y = pstart_y + doy;
                        System.Windows.Media.Brush LbB;
                        if (!double.IsNaN(OldPY) && !double.IsNaN(pstart_y))
                        {
                            LbB = LBar[lIndex].Colour;
                            if (i > 0)
                                myCanvas.Children.Add(GetLine(OldPX, pstart_x, OldPY, pstart_y, thickness, LbB));
                        }
                        else
                        {
                            LbB = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                            if (i > 0)
                                myCanvas.Children.Add(GetLine(OldPX, pstart_x, 0, 0, thickness, LbB));
                        }
                        // The current point becomes the start of the next segment.
                        OldPY = pstart_y;
                        OldPX = pstart_x;
                    }
                }
            }
        }
    }
}
