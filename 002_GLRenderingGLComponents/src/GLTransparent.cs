namespace GLRendering.GLComponents
{
    /// <summary>
    /// A textured plane drawn with the plain texture shader, so its image's own transparency shows;
    /// used in 3D (flags) and, with PercentualProjection = 0, in 2D (graph lines, levels).
    /// </summary>
    public class GLTransparent : GLBasePlanar
    {
        public GLTransparent(IMultiRender multirender) : base(GLShadersType.GLTextureShader, multirender)
        {
        }
    }
}
