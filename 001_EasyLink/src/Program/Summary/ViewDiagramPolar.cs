/*
 * Draws a polar chart as WPF canvases. GetScaleLineCanvas centres a square plot in the canvas and
 * sets the inherited centre (dox, doy), plot radius (radious) and ring spacing (mh). It then draws
 * spoke labels with spokes, one labelled ring per scale step, and zero and limit circles.
 * GetValueCanvas uses those fields to place sample i at angle −π/2 − 2πi/n and radius radious −
 * (ss − v) / ScaleParts · mh. It draws spokes from the centre and/or a closed outline. In screen
 * coordinates the first sample is at the top and later ones run counter-clockwise.
 */
using System.Linq;

namespace EasyLink.Program.Summary
{
    public class ViewDiagramPolar : ViewDiagram
    {
        public ViewDiagramPolar(System.Drawing.Color newBackColour, int sizeX, int sizeY, bool gradient) : base(newBackColour, sizeX, sizeY, gradient)
        {
        }

        protected override System.Windows.Controls.Canvas GetScaleLineCanvas(double width, double height, int LBarIndex)//Polare
        {
            double num_width, num_height;
            int lb_values_cnt;
            double txt_width;
            double lbl_width = 0;
            double txt_height = 0;
            System.Windows.Controls.Canvas MyCanvas = new System.Windows.Controls.Canvas();
            MyCanvas.Width = width;
            MyCanvas.Height = height;
            // Layout fields are reset before being recomputed below.
            mh = 0;
            dox = 0;
            doy = 0;
            ScaleParts = 0;
            //'Ottengo i punti del centro graduazione e raggio
            int ScaleParts_i = 5;
            double lb_Delta = 0;
            double Scale_Amax = double.MinValue;
            double Scale_Amin = double.MaxValue;
            if (LBarIndex > -1)
            {
                lb_values_cnt = LBar[LBarIndex].Value.Count();
                if (LBar[LBarIndex].LbMax > Scale_Amax) Scale_Amax = LBar[LBarIndex].LbMax;
                if (LBar[LBarIndex].LbMin < Scale_Amin) Scale_Amin = LBar[LBarIndex].LbMin;
            }
            else
            {
                lb_values_cnt = 0;
                for (int j = 0; j < LBar.Count(); j++)
                {
                    if (LBar[j].Value.Count() > lb_values_cnt) lb_values_cnt = LBar[j].Value.Count();
                    if (LBar[j].LbMax > Scale_Amax) Scale_Amax = LBar[j].LbMax;
                    if (LBar[j].LbMin < Scale_Amin) Scale_Amin = LBar[j].LbMin;
                }
            }
            // ss and se are zeroed, then filled by reference by CalculateScale together with
            // ScaleParts and ScaleParts_i.
            ss = 0;
            se = 0;
            lb_Delta = Scale_Amax - Scale_Amin;
            EasyLink.Extra.Misc.CalculateScale(Scale_Amin, Scale_Amax, lb_Delta, ref ScaleParts, ref ScaleParts_i, ref ss, ref se);
            //'Stabilisco il raggio massimo
            num_height = height;
            num_width = num_height;
            if (num_width > width)
            {
                num_width = width;
                num_height = num_width;
            }
            //Giro Su {360 (180 * 2)}
            dox = width / 2;
            doy = height / 2;
            radious = num_width / 2;
            if (ShowHorizontalPCnt)//Visualizzo legenda Orizzontale
            {//Indichiamo i vari valori
                int hh_step = HorizontalPCnt;
                // Above 25 samples the label step becomes lb_values_cnt / 12 in integer division.
                // For example 60 samples give a step of 5, so 12 labels.
                if (lb_values_cnt > 25) hh_step = (int)(lb_values_cnt / 12);
                double num1 = -(System.Math.PI / 2);
                // The angle step is negative, so successive samples turn counter-clockwise on
                // screen.
                double num2 = -(2 * System.Math.PI) / (lb_values_cnt);
                // Measures a sample label within 8% of the diameter. Its height is written into mh
                // for the legend only and is replaced further down.
                GetTextBox(HorizontalLegendPrefix + "99", System.Windows.Media.Brushes.Black, num_width * 0.08, num_height, 0, 0, out txt_width, out mh);
                // Shifts by half a label width so each label box is centred on its point.
                double txt_left = dox - (txt_width / 2);
                double txt_top = doy - (txt_width / 2);
                // Labels sit on a circle inset by half a label, and the plot radius shrinks by one
                // more label width. A diameter of 500 with txt_width 40 gives 230 and 190.
                double radius = (num_width - txt_width) / 2;
                radious = radius - txt_width;
                // Spokes reach 2 px beyond the plot radius.
                double wo_num_width = radious + 2;
                for (int i = 0; i < lb_values_cnt; i += hh_step)
                {
                    string ftmt = HorizontalLegendPrefix + (i + 1).ToString();
                    double pp;
                    pp = num1 + num2 * i;
                    // The cosine value lb_top fills the left position and the sine value lb_left
                    // fills the top position.
                    double lb_top = System.Math.Cos(pp) * radius + txt_left;
                    double lb_left = System.Math.Sin(pp) * radius + txt_top;
                    MyCanvas.Children.Add(GetTextBox(ftmt, System.Windows.Media.Brushes.Blue, txt_width, mh, lb_top, lb_left, out lbl_width, out txt_height));
                    lb_top = System.Math.Cos(pp) * wo_num_width + dox;
                    lb_left = System.Math.Sin(pp) * wo_num_width + doy;
                    MyCanvas.Children.Add(GetLine(lb_top, dox, lb_left, doy, 1, System.Windows.Media.Brushes.Black));
                }
            }
            //Griglia di fondo
            GetTextBox("88.88", System.Windows.Media.Brushes.Black, num_width, radious * 0.8 / ScaleParts_i, 0, 0, out txt_width, out mh);
            if (LbCfg.Grid == 0 || LbCfg.Grid == 2)//Griglia Verticali
            {
                double ScaleNum = ss;
                // The labels sit right of the centre line by half of txt_height, which is left
                // over from the last legend label, or 0 when no legend was drawn.
                double lb_left = dox + txt_height / 2;
                // sin(−π/2) = −1, so the first ring's top is doy − radious.
                double lb_top = System.Math.Sin(-(System.Math.PI / 2)) * radious + doy;
                double tt_top = lb_top;
                tt_top -= mh / 2;
                double radious2 = radious * 2;
                double lb_start = dox - radious;
                // Each ring moves in by mh on every side. radious 190 with mh 30 gives diameters
                // 380, 320, 260, 200 and 140.
                for (int i = 0; i < ScaleParts_i; i++)
                {
                    // Ring labels are rounded to three decimals, starting from ss and stepping
                    // down by ScaleParts.
                    string ftmt = System.Math.Round(ScaleNum, 3).ToString();
                    MyCanvas.Children.Add(GetTextBox(ftmt, System.Windows.Media.Brushes.Black, txt_width, mh, lb_left, tt_top, out lbl_width, out txt_height));
                    MyCanvas.Children.Add(GetEllipse(lb_start, lb_top, radious2, radious2, 1, System.Windows.Media.Brushes.Black, false));
                    tt_top += mh;
                    lb_top += mh;
                    lb_start += mh;
                    radious2 -= (mh * 2);
                    ScaleNum -= ScaleParts;
                }
            }
            //Linea di zero
            if (LbCfg.ChartMode > 1 || LbCfg.ChartMode < 5)
            {
                double tplx, tply, ttrx, ttry;
                if (ShowZeroLine)
                {
                    if ((ss > 0) && (se < 0))
                    {//Linea Zero
                        // The ring radius is radious − ss / ScaleParts · mh. ss = 10, ScaleParts =
                        // 2, mh = 30 and radious = 190 give 40, so the box starts at (dox − 40,
                        // doy − 40) with diameter 80.
                        tply = ss - 0;
                        tply = tply / ScaleParts * mh;
                        ttrx = radious - tply;
                        tply = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + doy;
                        tplx = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + dox;
                        ttry = 2 * ttrx;
                        MyCanvas.Children.Add(GetEllipse(tplx, tply, ttry, ttry, 2, System.Windows.Media.Brushes.Red, false));
                    }
                }

                if (ShowLimitLine) //Linea 1
                {
                    // Limit circles use the same mapping, and each is drawn only when non-zero and
                    // within se..ss.
                    if ((LbCfg.Limit1 != 0) && (ss >= LbCfg.Limit1) && (se <= LbCfg.Limit1))
                    {
                        tply = ss - LbCfg.Limit1;
                        tply = tply / ScaleParts * mh;
                        ttrx = radious - tply;
                        tply = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + doy;
                        tplx = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + dox;
                        ttry = 2 * ttrx;
                        MyCanvas.Children.Add(GetEllipse(tplx, tply, ttry, ttry, 2, System.Windows.Media.Brushes.Yellow, false));
                    }
                    if ((LbCfg.Limit2 != 0) && (ss >= LbCfg.Limit2) && (se <= LbCfg.Limit2)) //Linea 2
                    {
                        tply = ss - LbCfg.Limit2;
                        tply = tply / ScaleParts * mh;
                        ttrx = radious - tply;
                        tply = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + doy;
                        tplx = System.Math.Sin(-(System.Math.PI / 2)) * ttrx + dox;
                        ttry = 2 * ttrx;
                        MyCanvas.Children.Add(GetEllipse(tplx, tply, ttry, ttry, 2, System.Windows.Media.Brushes.Yellow, false));
                    }
                }
            }
            // Measure and Arrange give the canvas a layout before it is returned.
            MyCanvas.Measure(new System.Windows.Size(width, height));
            MyCanvas.Arrange(new System.Windows.Rect(0, 0, width, height));
            return MyCanvas;
        }

        /// <summary>
        /// Returns without drawing when LBar is null or the series' values are null or empty.
        /// </summary>
        protected override void GetValueCanvas(int lIndex, System.Windows.Controls.Canvas myCanvas)
        {
            double width = myCanvas.Width;
            double height = myCanvas.Height;
            if (LBar == null) return;
            if (LBar[lIndex].Value == null) return;
            if (LBar[lIndex].Value.Count() < 1) return;
            if (LbCfg.ChartMode == 2 || LbCfg.ChartMode == 4)
            {//Linea Valori
                double alfa, ptoRotazioneA, ptoRotazioneO, rotazioneO, rotazioneA, ptoRotazioneRaggio, thickness;
                thickness = 4;
                if (LbCfg.ChartMode == 4) thickness = 2;
                ptoRotazioneO = -(System.Math.PI / 2);
                alfa = -(2 * System.Math.PI) / (LBar[lIndex].Value.Count());
                ptoRotazioneA = ptoRotazioneO + alfa * 0;
                for (int i = 0; i < LBar[lIndex].Value.Count(); i++)
                {
                    ptoRotazioneA = ptoRotazioneO + alfa * i;
                    // A value equal to ss lands on radious, and each ScaleParts below it moves mh
                    // inward.
                    ptoRotazioneRaggio = ss - LBar[lIndex].Value[i];
                    ptoRotazioneRaggio = ptoRotazioneRaggio / ScaleParts * mh;
                    ptoRotazioneRaggio = radious - ptoRotazioneRaggio;
                    // The sine drives the y coordinate (rotazioneO) and the cosine drives the x
                    // coordinate (rotazioneA).
                    rotazioneO = System.Math.Sin(ptoRotazioneA) * ptoRotazioneRaggio + doy;
                    rotazioneA = System.Math.Cos(ptoRotazioneA) * ptoRotazioneRaggio + dox;
                    // On NaN a zero-length line at the origin is added instead of the spoke.
                    if (!double.IsNaN(rotazioneA) && !double.IsNaN(rotazioneO) && !double.IsNaN(dox) && !double.IsNaN(doy))
                    {
                        myCanvas.Children.Add(GetLine(rotazioneA, dox, rotazioneO, doy, thickness, LBar[lIndex].Colour));
                    }
                    else
                    {
                        myCanvas.Children.Add(GetLine(0, 0, 0, 0, thickness, LBar[lIndex].Colour));
                    }
                }
            }
            if (LbCfg.ChartMode == 3 || LbCfg.ChartMode == 4)
            {//Linea Continua
                double thickness, alfa, ptoRotazioneA, ptoRotazioneO, rotazioneO, rotazioneA, ptoRotazioneRaggio, nextRotazioneO, nextRotazioneA;
                thickness = 2;
                ptoRotazioneO = -(System.Math.PI / 2);
                alfa = -(2 * System.Math.PI) / (LBar[lIndex].Value.Count());
                // Seeding with the last sample's point makes the first segment run from the last
                // sample to the first, which closes the outline.
                ptoRotazioneA = ptoRotazioneO + alfa * (LBar[lIndex].Value.Count() - 1);
                ptoRotazioneRaggio = ss - LBar[lIndex].Value[LBar[lIndex].Value.Count() - 1];
                ptoRotazioneRaggio = ptoRotazioneRaggio / ScaleParts * mh;
                ptoRotazioneRaggio = radious - ptoRotazioneRaggio;
                nextRotazioneO = System.Math.Sin(ptoRotazioneA) * ptoRotazioneRaggio + doy;
                nextRotazioneA = System.Math.Cos(ptoRotazioneA) * ptoRotazioneRaggio + dox;
                for (int i = 0; i < LBar[lIndex].Value.Count(); i++)
                {
                    ptoRotazioneA = ptoRotazioneO + alfa * i;
                    ptoRotazioneRaggio = ss - LBar[lIndex].Value[i];
                    ptoRotazioneRaggio = ptoRotazioneRaggio / ScaleParts * mh;
                    ptoRotazioneRaggio = radious - ptoRotazioneRaggio;
                    rotazioneO = System.Math.Sin(ptoRotazioneA) * ptoRotazioneRaggio + doy;
                    rotazioneA = System.Math.Cos(ptoRotazioneA) * ptoRotazioneRaggio + dox;
                    if (!double.IsNaN(rotazioneO) && !double.IsNaN(rotazioneA) && !double.IsNaN(nextRotazioneO) && !double.IsNaN(nextRotazioneA))
                    {
                        myCanvas.Children.Add(GetLine(nextRotazioneA, rotazioneA, nextRotazioneO, rotazioneO, thickness, LBar[lIndex].Colour));
                    }
                    else
                    {
                        myCanvas.Children.Add(GetLine(0, 0, 0, 0, thickness, LBar[lIndex].Colour));
                    }
                    // The current point becomes the start of the next segment.
                    nextRotazioneA = rotazioneA;
                    nextRotazioneO = rotazioneO;
                }
            }
        }
    }
}
