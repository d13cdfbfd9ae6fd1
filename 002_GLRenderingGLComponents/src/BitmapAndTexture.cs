using GLRendering.GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    /// <summary>
    /// This class is used by GLBase for informing the texture and current stata for GLBase that use GLShaderType.GLTextureShader.
    /// If you share a BitmapAndTexture with more than a GLBase, for example buttons and labels, you can change the stata of all objects at once using BitmapAndTexture or any of the GLBase.
    /// State is important when your bitmap contains all the possible states os a button, like pressed, mouse hover, disabled and normal states.
    /// </summary>
    public class BitmapAndTexture
    {
        /// <summary>
        /// Bitmap type 
        /// </summary>
        public enum BATType
        {
            /// <summary>
            /// Raw buffer passed to the constructor taking a byte array.
            /// </summary>
            _RAW,
            Raw = _RAW,
            /// <summary>
            /// Made from an IImage: the kind the platform uploads as an image.
            /// </summary>
            Image,
            _32BIT = Image, ALLOCATED = Image, FONT = Image, TEXTURE = Image, Empty = Image, Small = Image, SHARED = Image, RECTANGULAR = Image,
            _24BIT,
            _16BIT,
            _8BIT,
            _PALETTEINTTORGB,
            VOID,
            Android
        }

        /// <summary>
        /// The type actually used by this bitmat. At this version, you must set any of the BitmapAndTexture created with _16BIT, _8BIT or _PALLETEINTTORGB to _24BIT type if you want to change its state in some moment.
        /// By default all BitmapAndTexture are _24BIT
        /// </summary>
        public BATType TypeBitmap;


        /// <summary>
        /// Is the reference (or its pointer) for the texture drawing
        /// </summary>
        protected int mTexture;

        /// <summary>
        /// This buffer is used just when BATType is _16BIT, _8BIT or _PALLETEINTTORGB
        /// </summary>
        public byte[] buffer;
        /// <summary>
        /// The bitmap data width
        /// </summary>
        public int width;
        /// <summary>
        /// The bitmap data height 
        /// </summary>
        public int height;
        /// <summary>
        /// The bitmap data bits per pixel
        /// </summary>
        public int bpp;


        /// <summary>
        /// Native pointer to platform bitmap memory, used instead of a managed buffer.
        /// </summary>
        private nint bmpBufferPointer;

        public nint bufferBitmap
        {
            get
            {
                return bmpBufferPointer;
            }
            set
            {
                bmpBufferPointer = value;
            }
        }



        /// <summary>
        /// Here you can pass an already created texture.
        /// </summary>
        public int TextureID
        {
            get
            {
                return mTexture;
            }
            set
            {
                mTexture = value;
            }
        }

        /// <summary>
        /// This property can be used by GUI or Forms for sharing the original bitmap from the OS.
        /// </summary>
        public IImage UIBmp { get; set; }

        /// <summary>
        /// If set to true, the multirender will delete the texture at its Render function.
        /// </summary>
        public bool Removed { get; set; } = false;

        /// <summary>
        /// Instantiate a BitmapAndTexture for later passing to a GLBase
        /// </summary>
        /// <param name="bmp">The bitmap that defines the texture during the rendering</param>
        /// <param name="multirender">The multirender where the texture will be created (when it is being artually drawn) </param>
        /// <param name="battype">the bitmap format (that must match with the data contained at the OpenTK.Graphics.OpenGL.PixelFormat.Bgra) </param>
        public BitmapAndTexture(IImage bmp, IMultiRender multirender, BATType battype = BATType._32BIT)
        {
            // Only _24BIT and _32BIT set bpp (3 and 4 bytes); other types leave it at 0.
            width = bmp.Size.Width;
            height = bmp.Size.Height;
            TypeBitmap = battype;
            if (battype == BATType._24BIT)
                bpp = 3;
            if (battype == BATType._32BIT)
                bpp = 4;
            // -1 marks that no GL texture has been created yet; the multirender creates it when
            // drawing.
            mTexture = -1;
            UIBmp = bmp;
            // With no multirender the texture is never registered and must be added elsewhere.
            if (multirender == null)
                return;
            multirender.AddTexture(this);
        }


        /// <summary>
        /// You can copy a bitmap buffer once and use wherever you want to repeat the image as a tile
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="bpp"></param>
        /// <param name="multirender"></param>
        /// <returns></returns>
        public BitmapAndTexture(byte[] bmp, int w, int h, int bpp, IMultiRender multirender)
        {
            buffer = bmp;
            TypeBitmap = BATType._RAW;
            mTexture = -1;
            width = w;
            height = h;
            this.bpp = bpp;
            // Unlike the image constructor, multirender is required here.
            multirender.AddTexture(this);
        }

        /// <summary>
        /// Use this constructor when you will create a dynamic texture from an FBO, not from an image directly from the system
        /// </summary>
        /// <param name="multirender"></param>
        /// <param name="typeBitmap"></param>
        public BitmapAndTexture(IMultiRender multirender, BATType typeBitmap = BATType._24BIT)
        {
            TypeBitmap = typeBitmap;
            mTexture = -1;
            multirender.AddTexture(this);
        }


        /// <summary>
        /// Here you can instantiate a BatTexture using any platform pointer for the Bitmap, in which the pixelformat is Bgra or 4 bits per pixel.
        /// PixelFormat Bgra is the recommended for iPad, Android and PCs for instance.
        /// Some platforms like PC doesn´t work with PixelFormat.Rgba, so always use this constructor and pass the pointer instead of the instantiated buffer. The library will mantain a safe pointer for it.
        /// </summary>
        /// <param name="bmpBufferPointer"></param>
        public BitmapAndTexture(nint bmpBufferPointer)
        {
            // Not registered with any multirender; the owner must add it before use.
            TypeBitmap = BATType._24BIT;
            this.bmpBufferPointer = bmpBufferPointer;
            mTexture = -1;
        }

        /// <summary>
        /// You can send a opengl texture reference to this object. It will be changed only for DEBUGGIN
        /// </summary>
        /// <param name="mTexture">The texture reference</param>
        /// <param name="multirender">The multirender where it will be rendered</param>
        public BitmapAndTexture(int mTexture, IMultiRender multirender)
        {
            TypeBitmap = BATType._24BIT;
            // Overwritten at once by the given reference, which is kept instead of -1.
            this.mTexture = -1;
            this.mTexture = mTexture;
            multirender.AddTexture(this);
        }

        public void DisposeBuffer()
        {
            // Drops only the managed buffer; the GL texture and pointer remain.
            buffer = null;
        }
    }

}
