/*
 * Builds a drop-down menu: a main button that toggles a set of text buttons in and out with scale
 * animations. GLMenuItem stores one entry's look and size and owns its GL2DButtonText, which
 * exists only after SetupButton. GLMenu calls SetupButton for each item in its constructor, then
 * positions the items and fits their font size whenever its Destination is set. Clicking any item
 * hides the menu, and bshown, guarded by lock(this), keeps ShowMenu and HideMenu from restarting
 * an animation for a state already reached.
 */
using System.Drawing;
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    public class GLMenuItem
    {
		public FontType FontType;
		public IColor ForeColor;
		public IColor BackColor;
        public float width;
		public float height;
        public string text;
        /// <summary>
        /// Created by SetupButton; SetupButtonDestination and the Backgroundmenuitem setter both
        /// need it to exist first.
        /// </summary>
        GL2DButtonText glBackground;
        public RectangleF InternalTextDestination;
		BitmapAndTexture backgroundmenuitem;

        public GLMenuItem(string text, FontType FontType, IColor ForeColor, IColor BackColor, RectangleF internalTextDestination, float width, float height, BitmapAndTexture backgroundmenuitem)
        {
            this.text = text;
            this.width = width;
            this.height = height;
			this.backgroundmenuitem = backgroundmenuitem;
            this.InternalTextDestination = internalTextDestination;
			this.ForeColor = ForeColor;
			this.BackColor = BackColor;
			this.FontType = FontType;
        }

        public GL2DButtonText GlBackground
        {
            get
            {
                return glBackground;
            }
        }

        public void SetupButton(IMultiRender multiRender)
        {
            
            glBackground = new GL2DButtonText(this.FontType,ForeColor,BackColor, InternalTextDestination, multiRender);
            glBackground.AlwaysOnTop = true;
            glBackground.Initialize((int)width/2, (int)height, 0);
            // Items start hidden, and the hide animation also leaves them invisible.
            glBackground.Visible = false;

			glBackground.SetBitmatAndTexture(Backgroundmenuitem);
            glBackground.TouchClick += GlItem_TouchClick;
		}

        public void SetupButtonDestination(RectangleF rectbackground, float fontsize) {
            glBackground.Destination = rectbackground;
            glBackground.FontSize = fontsize;
            glBackground.Text = text;
        }

		public BitmapAndTexture Backgroundmenuitem
		{
			get
			{
				return backgroundmenuitem;
			}
            set
            {
                // Setting the background also pushes it to the button, so this setter must come
                // after SetupButton.
                backgroundmenuitem = value;
                glBackground.SetBitmatAndTexture(value);
            }
		}

        public event TouchEventHandler Clicked;

        private void GlItem_TouchClick(object sender, TouchEventArgs e)
        {
            if (Clicked != null)
                Clicked(this, e);
        }
	}

    public class GLMenu:GLBasePlanar
    {
        GLTransparent glMainButton;
		/// <summary>
		/// Vertical spacing between rows, one eighth of the main button height, in the same units
		/// as mainButtonSize.
		/// </summary>
		float hdist;

		GLMenuItem[] listMenu;
        SizeF mainButtonSize;
		int width;
		BitmapAndTexture mainButtonBat;
        string maxlengthstring;

        public IGLBase MainButton
        {
            get
            {
                return glMainButton;
            }
        }

		/// <summary>
		/// Show grows each item from scale 0.01 to 1; hide shrinks it back to 0.01 and leaves it
		/// invisible.
		/// </summary>
		GLRotoTranslationAnimation animShow = new GLRotoTranslationAnimation(4, 1.0f / 50.0f);
		GLRotoTranslationAnimation animHide = new GLRotoTranslationAnimation(4, 1.0f / 50.0f);

        public bool Disabled = false;

		bool bshown = false;

        public GLMenu(int width, SizeF mainButtonSize, GLMenuItem[] listMenu, BitmapAndTexture mainButtonBat, string maxlengthstring, IMultiRender multirender):base(GLShadersType.GLTextureShader, multirender)
        {
            this.maxlengthstring = maxlengthstring;
			float height = mainButtonSize.Height;

            this.listMenu = listMenu;
			this.width = width;
			this.mainButtonSize = mainButtonSize;
            this.mainButtonBat = mainButtonBat;

			Initialize(width, (int)height, 0);
            this.hdist = height /8f;
            foreach (GLMenuItem glitem in listMenu)
                height += glitem.height + this.hdist;

            this.PercentualProjection = 0;
            this.DepthTestEnable = false;
            this.AlwaysOnTop = true;
            EnableCulling = false;

            // The menu's own plane is a fully transparent 512x512 image, so only its children
            // show.
            SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(512,512), GLBase.ColorFactory.FromArgb(0, 0, 0, 0)), multirender, BitmapAndTexture.BATType._32BIT), true);

            glMainButton = new GLTransparent(multirender);
            glMainButton.Initialize((int)mainButtonSize.Width, (int)mainButtonSize.Height, 0);
            glMainButton.DepthTestEnable = false;
            glMainButton.EnableCulling = false;
            glMainButton.PercentualProjection = 0;
			glMainButton.SetBitmatAndTexture(mainButtonBat, true);
            // x is 0.9 minus the button's width fraction and y is one hdist; e.g. a menu 400 wide
            // with a 40-wide button puts x at 0.8.
            glMainButton.Destination = new RectangleF(new PointF(0.9f - WPerc(mainButtonSize.Width), HPerc(this.hdist)), new SizeF(WPerc(mainButtonSize.Width), HPerc(mainButtonSize.Height)));
            glMainButton.TouchClick += GlMainButton_TouchClick;
            AddChild(glMainButton);

            foreach (GLMenuItem glitem in listMenu)
			{
				glitem.Clicked += Glitem_Clicked;

				glitem.SetupButton(multirender);

                AddChild(glitem.GlBackground);
                animShow.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim {
                    gb = glitem.GlBackground,
                    InitialScale = OTK.CreateVector3(0.01f, 0.01f, 0.01f),
                    FinalScale = OTK.CreateVector3(1f, 1f, 1f),
                });

                animHide.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim
                {
                    gb = glitem.GlBackground,
                    FinalScale = OTK.CreateVector3(0.01f, 0.01f, 0.01f),
                    InitialScale = OTK.CreateVector3(1f, 1f, 1f),
                    FinalVisible = false,
                });
            }
        }

        public override RectangleF Destination
        {
            get
            {
                return base.Destination;
            }
            set
            {
                base.Destination = value;
                // Until the constructor creates glMainButton, only the base Destination is stored
                // and no item layout is done.
                if (glMainButton == null)
                    return;
                float height = mainButtonSize.Height;
				bool twocolumns = false;
                int column = 0;
                // Landscape (ratio above 1) uses two columns: after six rows the following items
                // move to a second column further left.
                if (multirender.WidthHeightRatio > 1)
					twocolumns = true;
                int currrow = 0;
                foreach (GLMenuItem glitem in listMenu)
                {
					if (twocolumns && currrow == 6)
                    {
                        currrow = 0;
                        column = 1;
                    }
					// Right-aligned at x = 1 - w - (w + hdist)*column; rows stack below the main
					// button, y = (h + hdist)*row + hdist + its bottom, all as fractions of the
					// menu's size.
					RectangleF rectbackground = new RectangleF(new PointF(1.0f - WPerc(glitem.width) - WPerc(glitem.width + hdist) * column, HPerc((glitem.height + hdist) * currrow) + HPerc(hdist) + glMainButton.Destination.Bottom), new SizeF(WPerc(glitem.width), HPerc(glitem.height)));
					float widthheightratio = (rectbackground.Height * 2) / 4;

                    int textwidth = (int)WFromPerc(rectbackground.Width * glitem.InternalTextDestination.Width);
                    int textheight = (int)HFromPerc(rectbackground.Height * glitem.InternalTextDestination.Height);


                    // The font size is fitted to maxlengthstring rather than the item's own text,
                    // so items of equal size get the same font size.
                    float size = UtilityDomain.GetLabelFontSize(textwidth, textheight, maxlengthstring, 0, glitem.FontType, textheight);
                    glitem.SetupButtonDestination(rectbackground, size);
                    currrow++;
                }
            }
        }

		public RectangleF MainButtonDestination {
			get {
                return MainButton.Outsidedestination;
			}
		}

        private void Glitem_Clicked(object sender, TouchEventArgs e)
        {
			// Any item click closes the menu.
			if (isShown())
            {
                HideMenu();
            }
        }

		public void ShowMenu()
		{
			// The lock makes the check of bshown and its change one step, so two callers cannot
			// both start animShow.
			lock (this)
			{
				if (bshown)
					return;

				animShow.Start();
				bshown = true;
			}
		}

		public void HideMenu()
		{
			lock (this)
			{
				if (!bshown)
					return;

				animHide.Start();
				bshown = false;
			}
		}

		bool isShown()
		{
			lock (this)
			{
				return bshown;
			}
		}

        /// <summary>
        /// Turns a value in the menu's pixel units into a fraction of its Width; HPerc does the
        /// same with Height.
        /// </summary>
        float WPerc(float val)
		{
			return val / Width;
		}

        float HPerc(float val)
		{
			return val / Height;
		}

		private void GlMainButton_TouchClick(object sender, TouchEventArgs e)
		{
            // When Disabled the main button does nothing; otherwise each click toggles the menu.
            if (Disabled)
                return;
			if (!isShown())
				ShowMenu();
			else HideMenu();
		}
	}
}
