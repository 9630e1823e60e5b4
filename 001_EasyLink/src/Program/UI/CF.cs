/*
 * Models a point on a circle stored in polar form, with radius and the angle in radians. X and Y
 * are recomputed from them on every SetRadius, SetAngle or Copy, while Z is set on its own. Each
 * point also carries two integer ids and measurement flags. Static helpers build Point3D values
 * from polar input, compute and normalise triangle normals, map a numeric colour code to a WPF
 * brush, and pick scale steps from a fixed ascending table.
 */
using System;
using System.Linq;
using Measurements;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace EasyLink.Program.UI
{
    class CF
    {
        /// <summary>
        /// Multiplying degrees by RADDEGC gives radians, and dividing radians by it gives degrees;
        /// for example 90 * RADDEGC = π/2.
        /// </summary>
        public const double RADDEGC = (Math.PI / 180.0);
        public double X;
        public double Y;
        public double Z;
        public int c; //Counter
        public int Index; //Point Index
        private bool measure;
        private bool startMeasure;
        public double radius = 0;
        public double angle = 0;
        private bool isEmptyPoint = false;

        /// <summary>
        /// X, Y and Z keep their default 0 because CalculateXY is not called here; c and Index
        /// start at -1.
        /// </summary>
        public CF()
        {
            c = -1;
            Index = -1;
            radius = 0;
            angle = 0;
            measure = false;
            startMeasure = false;
        }

        public void SetID(int newC, int newP)
        {
            c = newC;
            Index = newP;
        }

        public void SetMeasure(bool nMes = true)
        {
            measure = nMes;
        }

        public bool GetMeasure()
        {
            return measure;
        }

        /// <summary>
        /// Setting the start flag also sets the measure flag, and nothing in this class clears
        /// startMeasure afterwards.
        /// </summary>
        public void SetStartMeasure()
        {
            measure = true;
            startMeasure = true;
        }

        public bool GetStartMeasure()
        {
            return startMeasure;
        }

        public void SetRadius(double newRadius)
        {
            radius = newRadius;
            CalculateXY();
        }

        public void SetZ(double newZ)
        {
            Z = newZ;
        }

        /// <summary>
        /// The angle is always stored in radians. SetAngle(90, ANGLETYPE.DEG) stores π/2, which
        /// leaves X near 0 and Y equal to radius.
        /// </summary>
        public void SetAngle(double newAngle, ANGLETYPE angtype = ANGLETYPE.RAD)
        {
            if (angtype == ANGLETYPE.DEG) angle = newAngle * RADDEGC;
            else angle = newAngle;
            CalculateXY();
        }
        public double GetAngle(ANGLETYPE angtype = ANGLETYPE.RAD)
        {
            if (angtype == ANGLETYPE.DEG) return angle / RADDEGC;
            else return angle;
        }

        /// <summary>
        /// X and Y are derived values: anything written to them directly is overwritten by the next
        /// SetRadius, SetAngle or Copy.
        /// </summary>
        private void CalculateXY()
        {
            X = radius * Math.Cos(angle);
            Y = radius * Math.Sin(angle);
        }

        /// <summary>
        /// Copies the geometry, measure flag and ids, but not startMeasure or IsEmptyPoint, which
        /// keep this instance's values.
        /// </summary>
        public void Copy(CF oC)
        {
            angle = oC.angle;
            radius = oC.radius;
            Z = oC.Z;
            CalculateXY();
            SetMeasure(oC.GetMeasure());
            c = oC.c;
            Index = oC.Index;
        }

        public bool IsEmptyPoint { get { return isEmptyPoint; } set { isEmptyPoint = value; } }

        /// <summary>
        /// Stateless counterpart of SetRadius and SetAngle; for example CP(2, 180, 0,
        /// ANGLETYPE.DEG) gives X = -2 and Y close to 0.
        /// </summary>
        public static Point3D CP(double radius, double angle, double z = 0, ANGLETYPE angtype = ANGLETYPE.RAD)
        {
            Point3D nP;
            nP = new Point3D();
            nP.Z = z;
            if (angtype == ANGLETYPE.RAD)
            {
                nP.X = radius * Math.Cos(angle);
                nP.Y = radius * Math.Sin(angle);
            }
            else
            {
                nP.X = radius * Math.Cos(angle * RADDEGC);
                nP.Y = radius * Math.Sin(angle * RADDEGC);
            }
            return nP;
        }

        /// <summary>
        /// Returns (p1 - p0) × (p2 - p0) without scaling. Its length is twice the triangle's area,
        /// and its direction follows the right-hand rule for the order p0, p1, p2.
        /// </summary>
        public static Vector3D CalculateNormal(Point3D p0, Point3D p1, Point3D p2)
        {
            Vector3D v0 = new Vector3D(p1.X - p0.X, p1.Y - p0.Y, p1.Z - p0.Z);
            Vector3D v1 = new Vector3D(p2.X - p0.X, p2.Y - p0.Y, p2.Z - p0.Z);
            return Vector3D.CrossProduct(v0, v1);
        }

        public static Vector3D Normalize(Vector3D norm)
        {
            double len = Math.Sqrt(norm.X * norm.X + norm.Y * norm.Y + norm.Z * norm.Z);
            // A zero vector, such as one from three collinear points, is returned unchanged
            // instead of being divided by zero.
            if (len == 0)
            {
                return norm;
            }
            else
            {
                norm = new Vector3D(norm.X / len, norm.Y / len, norm.Z / len);
                return norm;
            }
        }

        /// <summary>
        /// Codes of 16 and above are lowered by 16 and clear the gradient flag; for example 20
        /// gives Red with GradienBackGround false, while 4 gives Red with it true. Any code that
        /// ends up outside 0 to 14, such as 15, 31, 32 or a negative one, returns White.
        /// </summary>
        public static SolidColorBrush VBQColour(int bg, out bool GradienBackGround)
        {
            GradienBackGround = true;
            if (bg > 15)
            {
                bg -= 16;
                GradienBackGround = false;
            }

            switch (bg)
            {
                case 0: return Brushes.Black;
                case 1: return Brushes.Blue;
                case 2: return Brushes.Green;
                case 3: return Brushes.Cyan;
                case 4: return Brushes.Red;
                case 5: return Brushes.DarkMagenta;
                case 6: return Brushes.Yellow;
                case 7: return Brushes.White;
                case 8: return Brushes.Gray;
                case 9: return Brushes.LightBlue;
                case 10: return Brushes.LightGreen;
                case 11: return Brushes.LightCyan;
                case 12: return Brushes.LightCoral;
                case 13: return Brushes.Magenta;
                case 14: return Brushes.LightYellow;
            }
            return Brushes.White;
        }

        public class ScaleRange
        {
            const double MIC = 0.00254;

            /// <summary>
            /// Each entry holds a display string n, the step value m, and i, which is m multiplied
            /// by MIC.
            /// </summary>
            private struct scra_t
            {
                public string n;
                public double m;
                public double i;
                public scra_t(string nn, double nm)
                {
                    n = nn;
                    m = nm;
                    i = nm * MIC;
                }
            };

            /// <summary>
            /// The steps must stay in ascending order, because each lookup returns the first entry
            /// that matches.
            /// </summary>
            private static scra_t[] scra = { 
                new scra_t("0.00001", 0.00001),
                new scra_t("0.00002", 0.00002),
                new scra_t("0.00005", 0.00005),
                new scra_t("0.0001",  0.0001),
                new scra_t("0.0002",  0.0002),
                new scra_t("0.0005",  0.0005),
                new scra_t("0.001",   0.001),
                new scra_t("0.002",   0.002),
                new scra_t("0.005",   0.005),
                new scra_t("0.01",    0.01),
                new scra_t("0.02",    0.02),
                new scra_t("0.05",    0.05),
                new scra_t("0.1",     0.1),
                new scra_t("0.2",     0.2),
                new scra_t("0.5",     0.5),
                new scra_t("1",       1),
                new scra_t("2",       2),
                new scra_t("5",       5),
                new scra_t("10",      10),
                new scra_t("20",      20), 
                new scra_t("50",      50), 
                new scra_t("100",     100), 
                new scra_t("200",     200),
                new scra_t("500",     500), 
                new scra_t("1000",    1000),
                new scra_t("2000",    2000),
                new scra_t("5000",    5000)
            };

            /// <summary>
            /// Finds the first step strictly greater than |a|, so -0.03 gives "0.05" at index 11,
            /// while 0.05 moves on to "0.1" at index 12. maxindex is the entry count (27), not the
            /// last index. For |a| of 5000 or more it returns false with currindex -1.
            /// </summary>
            public static bool GetRange(double a, out string name, out double scale, out int currindex, out int maxindex)
            {
                double d = Math.Abs(a);
                name = "";
                scale = 0;
                currindex = -1;
                maxindex = scra.Count();
                for (int i = 0; i < scra.Count(); i++)
                {
                    if (scra[i].m > d)
                    {
                        currindex = i;
                        name = scra[i].n;
                        scale = scra[i].m;
                        return true;
                    }
                }
                return false;

            }

            /// <summary>
            /// Unlike GetRange, this accepts an equal step, so 0.05 gives "0.05". It returns null
            /// with z = 0 when |a| exceeds 5000.
            /// </summary>
            public static string GetName(double a, out double z)
            {
                double d = Math.Abs(a);
                z = 0;
                for (int i = 0; i < scra.Count(); i++)
                {
                    if (scra[i].m >= d)
                    {
                        z=scra[i].m;
                        return scra[i].n;
                    }
                }
                return null;
            }

            /// <summary>
            /// Clamps out-of-range indices to the ends of the table, so -3 gives 0.00001 and 99
            /// gives 5000.
            /// </summary>
            public static double GetRangeValue(int index)
            { 
                if(index<0) index=0;
                if (index >= scra.Count()) index = scra.Count()-1;
                return scra[index].m;
            }

            /// <summary>
            /// Unlike GetRangeValue, this does not clamp and returns an empty string for any index
            /// outside the table.
            /// </summary>
            public static string GetStringValue(int index)
            {
                if (index < 0 || (index >= scra.Count())) return "";
                return scra[index].n;
            }
        }

        public enum ANGLETYPE
        {
            RAD = 0,
            DEG = 1
        }
    }
}
