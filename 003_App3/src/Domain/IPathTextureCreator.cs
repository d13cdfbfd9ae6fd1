/*
 * Takes the paths and image size through write-only properties, then renders them to an image with
 * one path selected.
 */
using GLRendering.GLComponents.Interfaces;
using System.Collections.Generic;

namespace App3.Domain
{
    public interface IPathTextureCreator
    {
        List<Path> ListPaths { set; }
        int ImageWidth { set; }
        int ImageHeight { set; }

        IImage GetPathsImage(int idselectedPath);
    }
}
