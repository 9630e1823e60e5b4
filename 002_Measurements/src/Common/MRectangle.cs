/*
 * Holds an integer rectangle whose Right and Bottom are computed from position and size. For
 * example, X 10 and Width 5 give Right 15.
 */
namespace Measurements.Common
{
    public struct MRectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public int Right {
            get { return X + Width; }
        }

        public int Bottom {
            get { return Y + Height; }
        }
        public MRectangle(int x, int y, int width, int height) {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
