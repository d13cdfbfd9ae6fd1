/*
 * Android implementation of the image and text-label helpers used by the GL layer. Images drawn
 * here are new ARGB_8888 bitmaps wrapped in DroidImage and painted with a Canvas. Inputs are cast
 * to DroidImage with as, so an image of another type causes a NullReferenceException when its
 * Image is read. Labels are made in two steps: GetLabelFontSize searches for the largest size that
 * fits a box, then GenerateLabel or GenerateStrokedLabel renders the text into a bitmap sized to
 * its glyphs. Sizes move between dp and pixels through the system display density, and typefaces
 * are loaded from app assets by file name.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using GLRendering.GLComponents.Interfaces;
using Plugin.CurrentActivity;
using IColor = GLComponents.Interfaces.IColor;

namespace App3
{
	class UtilityDomain: GLRendering.GLComponents.Interfaces.IUtilityDomain
	{
		/// <summary>
		/// The output has the destination's size. The destination is stretched over the whole
		/// canvas, then the source is stretched over it as well, so the source covers it except
		/// where its pixels are transparent. Neither input bitmap is modified.
		/// </summary>
		public GLRendering.GLComponents.Interfaces.IImage DrawCGImageInsideAnother(GLRendering.GLComponents.Interfaces.IImage destBitmap, GLRendering.GLComponents.Interfaces.IImage sourceBitmap)
		{
			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(destBitmap.Size.Width, destBitmap.Size.Height, conf);

			Android.Graphics.Paint myPaint = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawBitmap((destBitmap as App3.GLModels.DroidImage).Image, new Android.Graphics.Rect(0, 0, destBitmap.Size.Width, destBitmap.Size.Height), new Android.Graphics.Rect(0, 0, outbitmap.Size.Width, outbitmap.Size.Height), myPaint);
			canvas.DrawBitmap((sourceBitmap as App3.GLModels.DroidImage).Image, new Android.Graphics.Rect(0, 0, sourceBitmap.Size.Width, sourceBitmap.Size.Height), new Android.Graphics.Rect(0, 0, outbitmap.Size.Width, outbitmap.Size.Height), myPaint);
			return (outbitmap);
		}

		/// <summary>
		/// Stretches the whole source to exactly destSize without keeping the aspect ratio. For
		/// example, a 200x100 image resized to 50x50 is shrunk four times horizontally and twice
		/// vertically.
		/// </summary>
		public IImage ResizeImage(System.Drawing.Size destSize, IImage sourceUImage)
		{
			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(destSize.Width, destSize.Height, conf);

			Android.Graphics.Paint myPaint = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
			Android.Graphics.Canvas destiCanvases = new Android.Graphics.Canvas(outbitmap.Image);
			destiCanvases.DrawBitmap((sourceUImage as App3.GLModels.DroidImage).Image, new Android.Graphics.Rect(0, 0, sourceUImage.Size.Width, sourceUImage.Size.Height), new Android.Graphics.Rect(0, 0, destSize.Width, destSize.Height), myPaint);
			return (outbitmap);
		}

		public GLRendering.GLComponents.Interfaces.IImage DrawCGImageInsideAnother(GLRendering.GLComponents.Interfaces.IImage destUImage, GLRendering.GLComponents.Interfaces.IImage sourceUImage, System.Drawing.RectangleF rectdest, bool mantainProportion)
		{
			// The helper gets the requested rectangle, the source's full bounds and
			// mantainProportion, and its result replaces rectdest. The next step then mirrors the
			// top edge within the destination's height. With a destination 100 high, a top of 10
			// and a height of 20 becomes a top of 100 - 10 - 20 = 70.
			rectdest = GLRendering.GLComponents.Utility.DrawBitmapInsideAnotherGetDestinationRect(rectdest, new System.Drawing.RectangleF(0, 0, sourceUImage.Size.Width, sourceUImage.Size.Height), mantainProportion);
			//UIKit devo ribaltare l' y
			rectdest = new System.Drawing.RectangleF(rectdest.Left, destUImage.Size.Height - rectdest.Top - rectdest.Height, rectdest.Width, rectdest.Height);

			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(destUImage.Size.Width, destUImage.Size.Height, conf);

			Android.Graphics.Paint myPaint = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawBitmap((destUImage as App3.GLModels.DroidImage).Image, new Android.Graphics.Rect(0, 0, destUImage.Size.Width, destUImage.Size.Height), new Android.Graphics.Rect(0, 0, outbitmap.Size.Width, outbitmap.Size.Height), myPaint);
			// The float rectangle becomes whole-pixel edges by truncation. A left edge of 10.7
			// with a width of 20.6 maps to the edges 10 and 31.
			canvas.DrawBitmap((sourceUImage as App3.GLModels.DroidImage).Image, new Android.Graphics.Rect(0, 0, sourceUImage.Size.Width, sourceUImage.Size.Height), new Android.Graphics.Rect((int)rectdest.Left, (int)rectdest.Top, (int)(rectdest.Left + rectdest.Width), (int)(rectdest.Top + rectdest.Height)), myPaint);
			return (outbitmap);
		}

		/// <summary>
		/// A new ARGB_8888 bitmap starts fully transparent, so after DrawColor every pixel holds
		/// the given colour, including its alpha.
		/// </summary>
		public GLRendering.GLComponents.Interfaces.IImage GetFilledImage(System.Drawing.Size size, GLComponents.Interfaces.IColor color)
		{
			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(size.Width, size.Height, conf);

			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawColor(Android.Graphics.Color.Argb(color.DColor.A, color.DColor.R, color.DColor.G, color.DColor.B));
			return (outbitmap);

		}

		public GLRendering.GLComponents.Interfaces.IImage SetFrameBorderOnImage(GLRendering.GLComponents.Interfaces.IImage image, GLComponents.Interfaces.IColor color)
		{
			return image;
		}
		/// <summary>
		/// These font asset file names are chosen by GetFontName and loaded with
		/// Typeface.CreateFromAsset, so each one must exist in the app's assets.
		/// </summary>
		public string FontToUseMedium
		{
			get
			{
				return "Montserrat-Medium.otf";
			}

		}
		public string FontToUseLight
		{
			get
			{
				return "Montserrat-Light.otf";
			}

		}
		public string FontToUseRegular
		{
			get
			{
				return "Montserrat-Regular.otf";
			}

		}
		public string FontToUseItalic
		{
			get
			{
				return "Montserrat-SemiBoldItalic.otf";
			}

		}
		public string FontToUseBold
		{
			get
			{
				return "Montserrat-Bold.otf";
			}

		}
		/// <summary>
		/// Finds by stepping the largest text size whose measured box fits the container. The first
		/// phase grows the size by 10 until the text no longer fits, then the second phase shrinks
		/// it by 1 until it fits again. A string that fits at 30 but not at 40 is tried at 39, 38
		/// and so on, and the search stops at the first size that fits.
		/// </summary>
		private float calculateFontSize(FontType FontType, Android.Graphics.Rect textBounds, Android.Graphics.Rect textContainer, string text)
		{
			// Blank text or a zero-width or zero-height box would never leave the loop, so a fixed
			// size of 4 is returned instead.
			if (text.Replace(" ", "") == "" || textContainer.Width() == 0 || textContainer.Height() == 0)
			{
				return 4;
			}
			int state = 1;
			float currentFontSize = 0;
			Android.Text.TextPaint paint = new Android.Text.TextPaint();
			var _typeFace = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GetFontName(FontType));
			paint.SetTypeface(_typeFace);
			while (state < 3)
			{
				if (state == 1)
				{
					currentFontSize = currentFontSize + 10f;
				}
				else if (state == 2)
				{
					currentFontSize = currentFontSize - 1f;
				}

				paint.TextSize = currentFontSize;
				// GetTextBounds overwrites the caller's textBounds on each pass with a box
				// measured from the baseline. The box is then moved to the container's corner, so
				// only its size decides whether it fits.
				paint.GetTextBounds(text, 0, text.Length, textBounds);
				//convert from local to global
				textBounds.OffsetTo(textContainer.Left, textContainer.Top);

				//Check if text height is out of bounds.
				bool heightOk = textContainer.Contains(textBounds) == true;
				// Contains is true only when the whole box lies inside the container, so the width
				// must fit as well as the height.
				if (state == 1)
				{
					if (heightOk == false)
					{
						state = state + 1;
					}
				}
				else if (state == 2)
				{
					{
						if (heightOk == true)
						{
							state = state + 1;
						}
					}
				}
			}
			// The result is converted to dp and truncated, so 34 px at density 2 gives 17. The
			// label builders convert it back to px.
			return pxToDp(currentFontSize);
		}

		public IImage GetImageFromLabel(ILabel label)
		{
			return label.Image;
		}

		public IImage GetImageFromLabels(ILabel label1, ILabel label2)
		{
			return GetImageFromLabel(label1);
		}

		/// <summary>
		/// normalLabel receives the label from GenerateStrokedLabel, which draws both the fill and
		/// the outline into one bitmap.
		/// </summary>
		public void GenerateStrokedLabels(string text, int nspacetoadd, FontType FontType, float fontsize, bool withborder, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel)
		{
			normalLabel = new GLModels.DroidLabel();
			strokedLabel = new GLModels.DroidLabel();
			normalLabel = GenerateStrokedLabel(text, nspacetoadd, FontType, fontsize, foregroundColor, backgroundColor, borderColor);
		}


		/// <summary>
		/// Multiplies by the display density and truncates to a whole number, so 10.5 dp at density
		/// 1.5 is 15.75 and comes back as 15.
		/// </summary>
		public static float dpToPx(float dp)
		{
			return (int)(dp * Android.Content.Res.Resources.System.DisplayMetrics.Density);
		}
		public static float pxToDp(float px)
		{
			return (int)(px / Android.Content.Res.Resources.System.DisplayMetrics.Density);
		}

		public string GetFontName(FontType type)
		{
			switch (type)
			{
				case FontType.LabelFontBold:
					return (FontToUseBold);
				case FontType.LabelFontItalic:
					return (FontToUseItalic);
				case FontType.LabelFontRegular:
					return (FontToUseRegular);
				case FontType.LabelFontMedium:
					return (FontToUseMedium);
				case FontType.LabelFontLight:
					return (FontToUseLight);
				default:
					return (FontToUseLight);

			}
		}
		/// <summary>
		/// fontsize arrives in dp and is converted to px first. Text that is empty once spaces are
		/// removed gets a transparent 5x5 image instead of a bitmap sized to nothing.
		/// </summary>
		public ILabel GenerateLabel(string text, int nspacetoadd, FontType Fonttype, float fontsize, IColor foregroundColor, IColor backgroundColor)
		{
			fontsize = dpToPx(fontsize);
			text = text.Trim();
			if (text.Replace(" ", "") == "")
			{
				var lb = new GLModels.DroidLabel();
				lb.Image = GetFilledImage(new System.Drawing.Size(5, 5), GLModels.DroidColor.FromRGBA(0, 0, 0, 0));
				return (lb);
			}

			var dfont = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GetFontName(Fonttype));
			Android.Graphics.Paint mPaintN;
			Android.Graphics.Rect bounds;
			mPaintN = new Android.Graphics.Paint();
			bounds = new Android.Graphics.Rect();
			mPaintN.SetTypeface(dfont);
			mPaintN.TextSize = fontsize;
			mPaintN.AntiAlias = true;
			mPaintN.GetTextBounds(text, 0, text.Length, bounds);
			// The width is the advance width from MeasureText and the height is the tight ink
			// height from GetTextBounds, so the bitmap holds the glyphs with no vertical padding.
			int width = (int)mPaintN.MeasureText(text);
			int height = bounds.Height();

			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(width, height, conf);

			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawColor(ColorToAndroidColor(backgroundColor.DColor));
			Android.Text.TextPaint paint = new Android.Text.TextPaint();
			paint.TextSize = fontsize;
			paint.SetTypeface(dfont);
			paint.Color = ColorToAndroidColor(foregroundColor.DColor);
			paint.AntiAlias = true;
			// bounds.Top is negative for ink above the baseline, so drawing at y = -bounds.Top
			// puts the top of the tallest glyph at row 0. With Top -30 and Bottom 8, the baseline
			// sits at 30 in a bitmap 38 pixels high.
			canvas.DrawText(text, 0, 0 - bounds.Top, paint);
			return (new GLModels.DroidLabel() { Image = outbitmap });
		}

		/// <summary>
		/// Draws the text twice into one bitmap: first filled in the foreground colour, then
		/// outlined in the border colour with a 1 dp stroke at the same position.
		/// </summary>
		private ILabel GenerateStrokedLabel(string text, int nspacetoadd, FontType Fonttype, float fontsize, IColor foregroundColor, IColor backgroundColor, IColor bordColor)
		{
			fontsize = dpToPx(fontsize);
			text = text.Trim();
			if (text.Replace(" ", "") == "")
			{
				var lb = new GLModels.DroidLabel();
				lb.Image = GetFilledImage(new System.Drawing.Size(5, 5), GLModels.DroidColor.FromRGBA(0, 0, 0, 0));
				return (lb);
			}
			var textTested = text;
			for (var i = 0; i < nspacetoadd; i++)
			{
				// The underscores affect only measurement. With nspacetoadd 2, Hi becomes __Hi__,
				// and that padded string's height sets the bitmap height, while the width comes
				// from the unpadded text.
				textTested = "_" + textTested + "_";
			}
			var dfont = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, GetFontName(Fonttype));
			var mPaintN = new Android.Graphics.Paint();

			var boundsTested = new Android.Graphics.Rect();
			var boundsText = new Android.Graphics.Rect();
			mPaintN.SetTypeface(dfont);
			mPaintN.TextSize = fontsize;
			mPaintN.StrokeWidth = dpToPx(1);

			mPaintN.GetTextBounds(textTested, 0, textTested.Length, boundsTested);
			int width = (int)mPaintN.MeasureText(text);
			int height = boundsTested.Height();
			mPaintN.GetTextBounds(text, 0, text.Length, boundsText);

			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(width, height, conf);

			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawColor(ColorToAndroidColor(backgroundColor.DColor));
			Android.Text.TextPaint paint = new Android.Text.TextPaint();
			paint.SetTypeface(dfont);
			paint.TextSize = fontsize;
			paint.Color = ColorToAndroidColor(foregroundColor.DColor);
			paint.AntiAlias = true;
			paint.StrokeWidth = dpToPx(1);
			paint.SetStyle(Android.Graphics.Paint.Style.Fill);

			canvas.DrawText(text, 0, 0 - boundsTested.Top, paint);
			paint.Color = ColorToAndroidColor(bordColor.DColor);
			paint.TextSize = fontsize;
			paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
			canvas.DrawText(text, 0, 0 - boundsTested.Top, paint);


			return (new GLModels.DroidLabel() { Image = outbitmap });
		}
		public static Android.Graphics.Color ColorToAndroidColor(System.Drawing.Color color)
		{
			return (Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B));
		}
		/// <summary>
		/// Padding adds two characters for each count in either mode. When spaceinqueue is false,
		/// dashes go around the text (Hi with 1 becomes -Hi-); otherwise they go at the end (Hi--).
		/// Width and Height are truncated to whole pixels for the container.
		/// </summary>
		public float GetLabelFontSize(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, float? borderSize = null, bool spaceinqueue = false)
		{
			if (spaceinqueue == false)
			{
				for (var i = 0; i < nspacetoadd; i++)
				{
					text = "-" + text + "-";
				}
			}
			else
			{
				for (var i = 0; i < nspacetoadd; i++)
				{
					text = text + "--";
				}
			}
			var textBounds = new Android.Graphics.Rect();
			var textContainer = new Android.Graphics.Rect(0, 0, (int)Width, (int)Height);
			return (calculateFontSize(FontType, textBounds, textContainer, text));
		}
		public ILabel GetLabelWithFontSize(string text, int nspacetoadd, FontType FontType, float FontSize, IColor foregroundColor, IColor backgroundColor, bool spaceinqueue = false)
		{
			return (GenerateLabel(text, nspacetoadd, FontType, FontSize, foregroundColor, backgroundColor));
		}
		public ILabel GenerateLabelMaxWidth(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, IColor foregroundColor, IColor backgroundColor, bool spaceinqueue = false)
		{
			// The fitted size comes back in dp and GenerateLabel turns it into px again. Both
			// steps truncate, so 35 px at density 2 becomes 17 dp and then 34 px, a little under
			// the fitted size.
			var fontsize = GetLabelFontSize(Width, Height, text, nspacetoadd, FontType, startingfontsize);
			return (GenerateLabel(text, nspacetoadd, FontType, fontsize, foregroundColor, backgroundColor));
		}
		public void GenerateStrokedLabelsMaxWidth(float Width, float Height, string text, int nspacetoadd, FontType FontType, float startingfontsize, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel)
		{
			var fontsize = GetLabelFontSize(Width, Height, text, nspacetoadd, FontType, startingfontsize);
			// Both out parameters refer to the same label object.
			normalLabel = strokedLabel = GenerateStrokedLabel(text, nspacetoadd, FontType, fontsize, foregroundColor, backgroundColor, borderColor);
		}
		public void GenerateStrokedLabelsWithFontSize(string text, FontType FontType, float fontsize, float bordersize, IColor borderColor, IColor foregroundColor, IColor backgroundColor, out ILabel normalLabel, out ILabel strokedLabel)
		{
			normalLabel = strokedLabel = GenerateStrokedLabel(text, 0, FontType, fontsize, foregroundColor, backgroundColor, borderColor);
		}

		public IImage FromFile(string filename)
		{
			return(Domain.ProjectUtility.LoadImageFromBundle(filename));
		}

		public IImage GetFilledImageWithBord(System.Drawing.Size size, IColor color, IColor colorBord, int bordSize)
		{
			var conf = Android.Graphics.Bitmap.Config.Argb8888;
			App3.GLModels.DroidImage outbitmap = new App3.GLModels.DroidImage();
			outbitmap.Image = Android.Graphics.Bitmap.CreateBitmap(size.Width, size.Height, conf);

			Android.Graphics.Canvas canvas = new Android.Graphics.Canvas(outbitmap.Image);
			canvas.DrawColor(Android.Graphics.Color.Argb(color.DColor.A, color.DColor.R, color.DColor.G, color.DColor.B));
			Android.Graphics.Paint pt = new Android.Graphics.Paint();
			pt.Color = ColorToAndroidColor(colorBord.DColor);
			pt.StrokeWidth = bordSize;
			pt.SetStyle(Android.Graphics.Paint.Style.Stroke);
			// Android centres a stroke on the rectangle's outline, so with the rectangle on the
			// bitmap's edges only the inner half of bordSize is visible. A bordSize of 4 shows 2
			// pixels of border.
			canvas.DrawRect(0, 0, size.Width, size.Height, pt);
			return (outbitmap);
		}
	}
}
