/*
 * Mutable holder for a 3D point, a Z number and an optional 3D visual.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace EasyLink.Program.UI.Flatness
{
    class LegendClass
    {
        public Point3D center;
        public double Z = 0;
        public ModelVisual3D visual = null;
    }
}
