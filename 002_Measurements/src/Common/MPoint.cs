namespace Measurements.Common
{
    /// <summary>
    /// Integer point, e.g. a pixel offset in a machine image.
    /// </summary>
    public struct MPoint
    {
        public int X;
        public int Y;

        public MPoint(int x, int y) {
            X = x;
            Y = y;
        }
    }
}
