/*
 * Declares font choices and the utility contract for building images and text labels. Labels carry
 * text, size, font, colors and an IImage. The color-slider factory produces button and background
 * images for a given size.
 */
using System.Drawing;
using GLComponents.Interfaces;

namespace GLRendering.GLComponents.Interfaces {
    public enum FontType {
        LIGHT, REGULAR, MEDIUM, ITALIC, BOLD,
        /// <summary>
        /// These aliases share values with the first five members, so LabelFontBold equals BOLD
        /// (4), and a switch with case labels for both fails to compile as a duplicate case.
        /// </summary>
        LabelFontLight = LIGHT, LabelFontRegular = REGULAR, LabelFontMedium = MEDIUM, LabelFontItalic = ITALIC, LabelFontBold = BOLD,
        /// <summary>
        /// Numbering resumes after BOLD: HeveticaNeue is 5, running through ARIAL as 11, and Arial
        /// is an alias of ARIAL.
        /// </summary>
        HeveticaNeue, Normal, Monospace, Calibri_Regular_100, Calibri_Bold_100, SANS_SERIF_LARGE_BOLD, ARIAL, Arial = ARIAL
    }

    public interface IUtilityDomain {

        IImage ResizeImage(Size destSize, IImage sourceUImage);

        IImage FromFile(string filename);

        IImage DrawCGImageInsideAnother(IImage destUImage, IImage sourceUImage);

        IImage DrawCGImageInsideAnother(IImage destUImage, IImage sourceUImage, RectangleF rectdest, bool mantainProportion);

        ILabel GenerateLabel(string text, int nspacetoadd, FontType FontType, float fontsize, IColor foregroundColor, IColor backgroundColor);


        /// <summary>
        /// Takes a bounding Width and Height with a starting font size and returns both the plain
        /// and the bordered label through out parameters.
        /// </summary>
        void GenerateStrokedLabelsMaxWidth(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel);

        void GenerateStrokedLabels(string text, int nspacetoadd, FontType FontType, float fontsize, bool withborder, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel);

        IImage GetFilledImage(Size size, IColor color);

        IImage GetFilledImageWithBord(Size size, IColor color, IColor colorBord, int bordSize);

        IImage SetFrameBorderOnImage(IImage image, IColor color);

        IImage GetImageFromLabel(ILabel label);

        IImage GetImageFromLabels(ILabel label1, ILabel label2);

        void GenerateStrokedLabelsWithFontSize(string text, FontType FontType, float fontsize, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel);

        /// <summary>
        /// borderSize is nullable and defaults to null, so callers may omit it; spaceinqueue
        /// defaults to false here and in the two methods that follow.
        /// </summary>
        float GetLabelFontSize(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, float? borderSize = null, bool spaceinqueue = false);

        ILabel GetLabelWithFontSize(string text, int nspacetoadd, FontType FontType, float FontSize, IColor foregroundColor, IColor backgroundColor, bool spaceinqueue=false);

        ILabel GenerateLabelMaxWidth(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, IColor foregroundColor, IColor backgroundColor, bool spaceinqueue = false);

        string FontToUseMedium { get; }
        string FontToUseLight { get; }
        string FontToUseRegular { get; }
        string FontToUseItalic { get; }
        string FontToUseBold { get; }
    }

    public interface ILabel {
        string Text { get; set; }
        Size Size { get; set; }

        /// <summary>
        /// FontSize is held as an int, whereas the label-generating methods take float font sizes.
        /// </summary>
        int FontSize { get; set; }

        string Font { get; set; }

        Color ForeColor { get; set; }

        Color BordColor { get; set; }
        
        IImage Image { get; set; }


    }
    public interface IImage {

        Size Size { get; }

        /// <summary>
        /// IImage does not inherit IDisposable, so a using statement cannot take an IImage-typed
        /// variable directly.
        /// </summary>
        void Dispose();
    }

    public interface IColorSliderBitmapFactory
    {
        IImage GetImageButton(Size size, IColor color);

        IImage GetBackground(Size size);
    }
}
