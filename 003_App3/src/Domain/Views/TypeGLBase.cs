/*
 * Tags kinds of GL drawables; Unknowc is the default value 0.
 */
namespace App3.Domain.Views
{
    public enum TypeGLBase
    {
        Unknowc,
        Path,
        Racc,
        PathsTag,
        FlagsVert,
        FlagsHoriz,
        Cube
    }
}
