/*
 * Stores a row-major grid of terrain elevations and turns it into scaled screen heights for
 * drawing. Raw values go in through SetElevation. CalculateScreenPoints then subtracts the lowest
 * value, scales the result and gathers its minimum, maximum, sum and mean.
 */
using System.Drawing;
using App3.Serializable;

namespace App3
{
    public class Elevation
    {
        public float[] _Elevation;
        /// <summary>
        /// Lowest value seen by the index-based SetElevation; the x, y overload does not update it.
        /// </summary>
        float MinElevation = 1000000;
        public float[] ScreenElevation;

        public LngLat[] position;
        public Point[] screenPosition;
        public double resolution;

        int mapwidth;
        int mapheight;
        float verticalExaggeration;

        public float SumScreenPoint;
        public float MeanScreenPoint;
        public float MaxScreenPoint;
        public float MinScreenPoint;


        public Elevation(int mapwidth, int mapheight, float verticalExaggeration)
        {
            this.verticalExaggeration = verticalExaggeration;
            MeanScreenPoint = 0;
            SumScreenPoint = 0;
            MaxScreenPoint = 0;
            MinScreenPoint = 1000000000;
            this.mapwidth = mapwidth;
            this.mapheight = mapheight;
            ScreenElevation = new float[mapwidth * mapheight];
            _Elevation = new float[mapwidth * mapheight];
        }

        public void SetElevation(int x, int y,float value)
        {
            // Cell (x, y) lives at x + mapwidth * y, so x must stay below mapwidth or it lands in
            // the next row.
            _Elevation[x + mapwidth * y] = value;
        }

        public double GetElevation(int x, int y)
        {
            return _Elevation[x + mapwidth * y];
        }

        public double GetScreenElevation(int x, int y)
        {
            return ScreenElevation[x + mapwidth * y];
        }

        public void SetScreenElevation(int x, int y, float value)
        {
            ScreenElevation[x + mapwidth * y] = value;
        }

        public void SetElevation(int index, double elevation)
        {
            _Elevation[index] = (float)elevation;
            if (_Elevation[index] < MinElevation)
                MinElevation = _Elevation[index];
        }

        public void CalculateScreenPoints()
        {
            // The statistics are not reset here, so they describe a single pass only when this
            // runs once per instance.
            for(int i =0; i<_Elevation.Length;i++)
            {
                // Example: elevation 2500, minimum 1000 and exaggeration 2 give (1500 / 3000) * 2
                // = 1.0.
                ScreenElevation[i] = (float)((_Elevation[i] - MinElevation) / 3000.0 * verticalExaggeration);
                if (ScreenElevation[i] < MinScreenPoint)
                    MinScreenPoint = ScreenElevation[i];
                if (ScreenElevation[i] > MaxScreenPoint)
                    MaxScreenPoint = ScreenElevation[i];
                SumScreenPoint += ScreenElevation[i];
            }
            MeanScreenPoint = SumScreenPoint / _Elevation.Length;

        }
    }
}
