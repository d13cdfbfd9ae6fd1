/*
 * Plain value type pairing a width and a height as doubles.
 */
namespace App3
{
    public struct DSize
    {
        public double Width;
        public double Heigth;

        public DSize(double w, double h)
        {
            Width = w;
            Heigth = h;
        }
    }
}
