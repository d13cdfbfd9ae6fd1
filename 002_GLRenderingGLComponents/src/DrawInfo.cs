/*
 * Pairs a vertex count with the DrawMode used to draw those vertices.
 */
namespace GLRendering.GLComponents
{
    public class DrawInfo
    {
        public int VertexNumber { get; set; }
        public DrawMode DrawMode { get; set; }
    }
}
