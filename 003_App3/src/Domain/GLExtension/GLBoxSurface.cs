using System.Drawing;
using GLRendering.GLComponents;

namespace App3.Domain.GLExtension
{
    /// <summary>
    /// The sky box around the map: a box standing on Destination from zmin to zmax, in the map's
    /// own units (it takes the map's Scale), with its texture on every side; the floor only when
    /// closed.
    /// </summary>
    public class GLBoxSurface : GLCube
    {
        float zmin, zmax;
        bool closed = true;

        public GLBoxSurface(IMultiRender multirender) : base(multirender)
        {
        }

        public void Initialize(int Width, int Height, float Z, RectangleF dest, float zmin, float zmax, bool closed)
        {
            this.zmin = zmin;
            this.zmax = zmax;
            this.closed = closed;
            // A unit cube centred on dest, stretched to the box by SetVertexBuffer.
            Initialize(Width, Height, OTK.CreateVector3(dest.X + dest.Width / 2, dest.Y + dest.Height / 2, Z), 1);
            Destination = dest;
        }

        protected override unsafe void SetVertexBuffer()
        {
            base.SetVertexBuffer();
            float* p = vertexBuffer.Buffer;
            // Each corner of the cube goes to the side of the box it lies on.
            for (int i = 0; i < 36 * 3; i += 3)
            {
                p[i] = p[i] < MediumPoint.X ? Destination.Left : Destination.Right;
                p[i + 1] = p[i + 1] < MediumPoint.Y ? Destination.Top : Destination.Bottom;
                p[i + 2] = p[i + 2] < MediumPoint.Z ? zmin : zmax;
            }
            // Without the floor (the second face, vertices 6 to 11) the last face takes its place.
            if (!closed)
                for (int i = 0; i < 6 * 3; i++)
                    p[6 * 3 + i] = p[30 * 3 + i];
            drawInfo[0].VertexNumber = closed ? 36 : 30;
        }
    }
}
