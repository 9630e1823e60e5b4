/*
 * Draw returns a bitmap the caller owns. It shows a frame, the title, a grey zero line halfway
 * down and one bar per value, scaled to the largest finite absolute value. Positive values rise
 * above the line and negative values hang below it. Each bar has its label and value written under
 * the plot area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace EasyLink.Program.Summary
{
    /// <summary>
    /// The plain picture the report visuals paste into a report: a title and one bar per value,
    /// with the value written under it.
    /// </summary>
    public static class ReportChart
    {
        public static Bitmap Draw(int width, int height, Color background, string title, IList<string> labels, IList<double> values)
        {
            width = Math.Max(width, 20);
            height = Math.Max(height, 20);
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.Clear(background);
                g.DrawRectangle(Pens.Black, 0, 0, width - 1, height - 1);
                g.DrawString(title, font, Brushes.Black, 4, 4);

                double max = 0.0;
                foreach (double v in values) if (!double.IsNaN(v) && !double.IsInfinity(v)) max = Math.Max(max, Math.Abs(v));
                // If every value is zero, NaN or infinite, the scale is 1, which avoids dividing
                // by zero.
                if (max == 0.0) max = 1.0;
                // For height 100: top is 20, bottom is 80, zero is 50 and half is 30, so the
                // largest value draws a bar 30 pixels tall.
                float top = 20, bottom = height - 20, zero = (top + bottom) / 2, half = (bottom - top) / 2;
                g.DrawLine(Pens.Gray, 4, zero, width - 4, zero);
                float slot = (width - 8f) / Math.Max(values.Count, 1);
                for (int i = 0; i < values.Count; i++)
                {
                    float x = 4 + i * slot;
                    double v = values[i];
                    if (!double.IsNaN(v) && !double.IsInfinity(v))
                    {
                        float h = (float)(Math.Abs(v) / max * half);
                        // A zero value still draws a bar one pixel tall.
                        g.FillRectangle(Brushes.SteelBlue, x + slot * 0.2f, v >= 0 ? zero - h : zero, slot * 0.6f, Math.Max(h, 1f));
                    }
                    // Values without a label show just the number; NaN and infinite values show
                    // "-" and get no bar.
                    string text = (i < labels.Count ? labels[i] + " " : "") + (double.IsNaN(v) || double.IsInfinity(v) ? "-" : v.ToString("0.###"));
                    g.DrawString(text, font, Brushes.Black, x, bottom + 2);
                }
            }
            return bmp;
        }
    }
}
