/*
 * Names the four sides of a border: left, right, top, bottom.
 */
namespace App3.Domain.GLExtension
{
    public enum BordSide { LEFT, RIGHT, TOP, BOTTOM }

}
