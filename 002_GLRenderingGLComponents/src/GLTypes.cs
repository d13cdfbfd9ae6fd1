using System;
using System.Drawing;
using System.Linq;
using GLComponents.Interfaces;
using GLComponents.Models;
using MvvmCross;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// The shader programs a GLBase can be drawn with; IGLShaderHelper holds one GLShader for each.
    /// </summary>
    public enum GLShadersType
    {
        GLTextureShaderWithRectLimit,
        GLTextureShader,
        GLTextureShaderShadow,
        Map3DShadow,
        GLColorShader,
        With_Texture,
        OnlyTexture,
        Image,
        GL_GENERATE_SHADOW_MAP_NO_TEXTURES
    }

    public enum DrawMode
    {
        POINTS,
        TRIANGLES,
        TRIANGLE_STRIP,
        LINE_STRIP,
        TRIANGLES_STRIP = TRIANGLE_STRIP,
        Triangles_Strip = TRIANGLE_STRIP,
        TriangeStrip = TRIANGLE_STRIP,
        LINES_STRIP = LINE_STRIP
    }

    /// <summary>
    /// A uniform of the shader, by its GLSL name; the last Value_* set gives its type.
    /// </summary>
    public class GLUniform
    {
        float value_float;
        IVector3 value_Vector3;
        IVector4 value_Vector4;
        IMatrix4 value_Matrix4;
        IMatrix3 value_Matrix3;

        public GLUniform(string glslName)
        {
            GLSIndex = glslName;
        }

        public string GLSIndex { get; }

        public UniformType type { get; private set; } = UniformType.NONE;

        public float Value_float { get => value_float; set { value_float = value; type = UniformType.FLOAT; } }
        public IVector3 Value_Vector3 { get => value_Vector3; set { value_Vector3 = value; type = UniformType.VECTOR3; } }
        public IVector4 Value_Vector4 { get => value_Vector4; set { value_Vector4 = value; type = UniformType.VECTOR4; } }
        public IMatrix4 Value_Matrix4 { get => value_Matrix4; set { value_Matrix4 = value; type = UniformType.MATRIX4; } }
        public IMatrix3 Value_Matrix3 { get => value_Matrix3; set { value_Matrix3 = value; type = UniformType.MATRIX3; } }
    }

    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; set; }
        public T2 Second { get; set; }
    }

    /// <summary>
    /// Touch position: 0..1 inside the object touched (normalized device coordinates for TouchOut).
    /// </summary>
    public class TouchEventArgs : EventArgs
    {
        public float x;
        public float y;

        public TouchEventArgs(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class PanEventArgs : EventArgs
    {
        public float horizontalPan;
        public float verticalPan;
        public double elapsedMs;

        public PanEventArgs(float horizontal, float vertical, double elapsedMs)
        {
            horizontalPan = horizontal;
            verticalPan = vertical;
            this.elapsedMs = elapsedMs;
        }
    }

    public class ZoomEventArgs : EventArgs
    {
        public ZoomEventArgs(float zoom)
        {
            Zoom = zoom;
        }

        public float Zoom { get; }
    }

    public class SwipeEventArgs : EventArgs
    {
        public SwipeDirection Direction { get; set; }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(float progress)
        {
            Progress = progress;
        }

        public float Progress { get; }
    }

    /// <summary>
    /// Interpolation, resampling and smoothing helpers, and the colour factory of the platform.
    /// </summary>
    public static class Utility
    {
        static IColorFactory _ColorFactory;
        static IOTK _OTK;

        public static IColorFactory ColorFactory => _ColorFactory ?? (_ColorFactory = Mvx.IoCProvider.Resolve<IColorFactory>());

        static IOTK OTK => _OTK ?? (_OTK = Mvx.IoCProvider.Resolve<IOTK>());

        /// <summary>
        /// The value at perc (0..1) of the way from "from" to "to".
        /// </summary>
        public static float InterpolaDaA(float from, float to, float perc)
        {
            return from + (to - from) * perc;
        }

        /// <summary>
        /// Fills the entries between a[from] and a[to] on the line joining them.
        /// </summary>
        public static void InterpolaDaA(ref float[] a, int from, int to)
        {
            for (int i = from + 1; i < to; i++)
                a[i] = InterpolaDaA(a[from], a[to], (i - from) / (float)(to - from));
        }

        public static IVector3 InterpolaVec(IVector3 from, IVector3 to, float perc)
        {
            return OTK.CreateVector3(InterpolaDaA(from.X, to.X, perc), InterpolaDaA(from.Y, to.Y, perc), InterpolaDaA(from.Z, to.Z, perc));
        }

        /// <summary>
        /// Resamples v to n points evenly spaced along it, linearly; the first and last values stay.
        /// </summary>
        public static double[] Interpolation(double[] v, int n)
        {
            var result = new double[n];
            if (v.Length == 0)
                return result;
            for (int i = 0; i < n; i++)
            {
                double pos = n == 1 ? 0 : i * (v.Length - 1) / (double)(n - 1);
                int index = Math.Min((int)pos, v.Length - 1);
                int next = Math.Min(index + 1, v.Length - 1);
                result[i] = v[index] + (v[next] - v[index]) * (pos - index);
            }
            return result;
        }

        /// <summary>
        /// Savitzky-Golay smoothing over five points (quadratic fit); the two values at each end stay.
        /// </summary>
        public static double[] Savitzky_Golayfilter(double[] v)
        {
            var result = v.ToArray();
            for (int i = 2; i < v.Length - 2; i++)
                result[i] = (-3 * v[i - 2] + 12 * v[i - 1] + 17 * v[i] + 12 * v[i + 1] - 3 * v[i + 2]) / 35;
            return result;
        }

        /// <summary>
        /// Where src is drawn inside dest: the whole of dest, or, keeping src's proportions, the
        /// largest rectangle of that shape centred in dest.
        /// </summary>
        public static RectangleF DrawBitmapInsideAnotherGetDestinationRect(RectangleF dest, RectangleF src, bool keepProportion)
        {
            if (!keepProportion || src.Width <= 0 || src.Height <= 0)
                return dest;
            float scale = Math.Min(dest.Width / src.Width, dest.Height / src.Height);
            float w = src.Width * scale, h = src.Height * scale;
            return new RectangleF(dest.X + (dest.Width - w) / 2, dest.Y + (dest.Height - h) / 2, w, h);
        }
    }
}
