using System.Drawing;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;

namespace GLComponents.Interfaces
{
    /// <summary>
    /// A colour both as System.Drawing.Color and as R, G, B, A in 0..1.
    /// </summary>
    public interface IColor
    {
        Color DColor { get; set; }
        float R { get; set; }
        float G { get; set; }
        float B { get; set; }
        float A { get; set; }
    }

    public interface IColorFactory
    {
        IColor FromArgb(byte alpha, byte red, byte green, byte blue);
        IColor FromColor(Color color);
        IColor FromRGBA(byte red, byte green, byte blue, byte alpha);
        IColor FromRGBA(float red, float green, float blue, float alpha);
    }

    /// <summary>
    /// Draws the pieces of a graph (background, axes lines, plot, points, bars) as images.
    /// </summary>
    public interface IGLGraphDomain
    {
        IImage ConfigurateHLine(GLTransparent glHLine, SizeF sizeGraph, float leftOffset, float leftOffsetPercentual, float bottomOffsetPercentual);
        IImage ConfigurateVLine(GLTransparent glVLine, SizeF sizeGraph, float bottomOffset, float leftOffsetPercentual, float bottomOffsetPercentual);
        IImage GenerateBackGroud(SizeF sizegraph, IColor backGroundColor, double leftoffset, double bottomoffset);
        IImage GenerateCircleDeselected(Size size);
        IImage GeneratePlot(Size size, ValuesPacket valuepacket);
        IImage GeneratePoint(Size size, ValuesPacket valuepacket);
        IImage GenerateRect(Size size, ValuesPacket valuepacket);
    }
}
