/*
 * Shows a full-screen carousel of five textured planes over a translucent backdrop, with a title
 * and a close button. The constructor builds the planes and two roto-translation animations that
 * slide every plane one slot left or right. A swipe starts one of them; when it finishes, its
 * handler snaps the planes back to their resting pose under the draw lock, loads the next or
 * previous five items from circArray, and fades in the new title. SetImages must run before any
 * swipe or tap, because it creates circArray. AddToMR puts the parts into the renderer and hooks
 * swipes, RemoveFromMR takes them out, and tapping the centre plane raises ImageSelected with the
 * centre item's path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GLComponents.Models;
using GLRendering.GLComponents.Interfaces;

namespace GLRendering.GLComponents
{
    public class GLImageSlider
    {
        /// <summary>
        /// Five planes; index 2 is the centre one, which shows the current item and is the only
        /// plane whose taps this class handles.
        /// </summary>
        private GL2DButton[] glplanes;
        private GL2DButton background;
        private IMultiRender multirender;
        private List<ImageSliderItem> bats;
        private GLRotoTranslationAnimation animationLeft;
        private GLRotoTranslationAnimation animationRight;
        private GLAlphaAnimation alphaAnimation;
        GL2DButton glclose;
        
        /// <summary>
        /// Placeholder image: it is the initial texture of every plane and the fill for padding
        /// items, and NextPhoto and PreviousPhoto compare against it to find the ends of the list.
        /// </summary>
        private BitmapAndTexture batvoid;
        private GLText gltitle;

        IUtilityDomain UtilityDomain;
        protected global::GLComponents.Models.IOTK OTK;

        public GLImageSlider(IMultiRender multirender, BitmapAndTexture batRiq, BitmapAndTexture batClose)
        {
            OTK = MvvmCross.Mvx.IoCProvider.Resolve<global::GLComponents.Models.IOTK>();
            UtilityDomain = MvvmCross.Mvx.IoCProvider.Resolve<IUtilityDomain>();

            batvoid = batRiq;
            this.multirender = multirender;

            // Both slide animations drive the same five planes and differ only in direction and
            // end rotation, so their finished handlers differ only in which way circArray moves.
            animationLeft = new GLRotoTranslationAnimation(10, 1.0f / 100.0f);
            animationRight = new GLRotoTranslationAnimation(10, 1.0f / 100.0f);
            alphaAnimation = new GLAlphaAnimation(10, 1.0f / 100.0f);

            animationLeft.AnimationFinished += Animation_AnimationLeftFinished;
            animationRight.AnimationFinished += AnimationRight_AnimationFinished1;

            float Base = 1.0f;
            float Distance = 0.2f;
            // Plane size in normalised units: a WidthHeightRatio of 0.5 gives planes 1 wide and
            // 0.5 high, and a ratio of 2 takes the branch below, giving height 1 and width 0.5, so
            // neither side exceeds one unit.
            float Height = Base * multirender.WidthHeightRatio;

            if (multirender.WidthHeightRatio >= 1.0f)
            {
                Height = 1.0f;
                Base = Height / multirender.WidthHeightRatio;
            }

            glplanes = new GL2DButton[5];

            for (int i = 0; i < glplanes.Length; i++)
            {
                // Each plane gets a child showing batvoid over its full area (Destination
                // 0,0,1,1).
                GL2DButton voidBtn = new GL2DButton(multirender);
                voidBtn.Initialize(batvoid.width, batvoid.height, 0.0f);
                voidBtn.Destination = new RectangleF(0, 0, 1.0f, 1.0f);
                voidBtn.SetBitmatAndTexture(batvoid, true);

                glplanes[i] = new GL2DButton(multirender);
                glplanes[i].Initialize(batvoid.width, batvoid.height, 0.0f);

                // Slots sit side by side, centred on plane 2: with Base 1 and Distance 0.2, plane
                // 2 starts at x -0.5, plane 3 at 0.7 and plane 0 at -2.9, so planes 0 and 4 lie
                // beyond the -1..1 range the background covers.
                glplanes[i].Destination = new RectangleF(new PointF(-Base / 2 + (i - 2) * (Base + Distance), -Height / 2), new SizeF(Base, Height));
                glplanes[i].AddChild(voidBtn);

                // A left move of one slot pitch takes each plane exactly to its left neighbour's
                // position, and its Y rotation from (i-2)*160 to (i-3)*160, the neighbour's
                // resting value, which is why the finished handler can reset the pose and just
                // shift the content.
                animationLeft.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim
                {
                    gb = glplanes[i],
                    FinalTranslation = OTK.CreateVector3(-(Base + Distance), 0, 0),
                    InitialRotation = OTK.CreateVector3(0, (i - 2) * 160, 0),
                    FinalRotation = OTK.CreateVector3(0, (i - 3) * 160, 0)
                });

                animationRight.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim
                {
                    gb = glplanes[i],
                    FinalTranslation = OTK.CreateVector3((Base + Distance), 0, 0),
                    InitialRotation = OTK.CreateVector3(0, (i - 2) * 160, 0),
                    FinalRotation = OTK.CreateVector3(0, (i - 1) * 160, 0)
                });
            }
            // Only the centre plane is tappable.
            glplanes[2].TouchUp += GLImageSlider_TouchUp;

            float gltitlewidthcancedest = 1.0f;
            float gltitleheightcancedest = 0.1f;
            gltitle = new GLText((int)multirender.WFromPerc(gltitlewidthcancedest), (int)multirender.HFromPerc(gltitleheightcancedest), 2, FontType.MEDIUM, Utility.ColorFactory.FromColor(Color.White), Utility.ColorFactory.FromColor(Color.FromArgb(0, 0, 0, 0)), multirender);
            gltitle.PercentualProjection = 0;
            gltitle.EnableCulling = false;
            gltitle.DepthTestEnable = false;
            gltitle.SetBorderParameters(2, Utility.ColorFactory.FromColor(Color.Yellow));
            // Provisional placement; UpdateTitle recomputes Destination from the size of the
            // rendered text.
            gltitle.Destination = new RectangleF(0.2f, -gltitlewidthcancedest / 2, gltitlewidthcancedest, gltitleheightcancedest);
            // Starts hidden; alphaAnimation fades it from 0 to 1 each time UpdateTitle runs.
            gltitle.Alpha = 0;

            alphaAnimation.AddGLBase(gltitle);
            alphaAnimation.StartAlpha = 0f;
            alphaAnimation.FinalAlpha = 1f;

            background = new GL2DButton(multirender);
            background.Initialize(batvoid.width, batvoid.height, 0.0f);

            // A 2x2 rectangle from (-1,-1) spans the whole -1..1 range, filled with a 10x10 black
            // image at alpha 200.
            background.Destination = new RectangleF(new PointF(-1, -1), new SizeF(2, 2));

            background.SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(10, 10), Utility.ColorFactory.FromColor(Color.FromArgb(200, 0, 0, 0))), multirender, BitmapAndTexture.BATType._32BIT), true);

            float widthclose = 0.2f;
            float heightclose = widthclose * multirender.WidthHeightRatio;

            glclose = new GL2DButton(multirender);
            glclose.Initialize(batClose.width, batClose.height, 0.0f);
            // Top-right corner, just under the navigation bar: 0.2 wide and 0.2 times
            // WidthHeightRatio high, so with a ratio of 0.5 it spans x 0.8..1 and is 0.1 high.
            glclose.Destination = new RectangleF(new PointF(1 - widthclose, 1 - multirender.NavigationBarSizeperc() - heightclose), new SizeF(widthclose, heightclose));
            glclose.SetBitmatAndTexture(new BitmapAndTexture(UtilityDomain.GetFilledImage(new Size(10, 10), Utility.ColorFactory.FromColor(Color.FromArgb(200, 0, 0, 0))), multirender, BitmapAndTexture.BATType._32BIT), true);

            glclose.TouchUp += Glclose_TouchUp;
            // This call replaces the filled image set just above with the close icon.
            glclose.SetBitmatAndTexture(batClose, true);
            glplanes[0].SetBitmatAndTexture(batvoid);
            glplanes[1].SetBitmatAndTexture(batvoid);
            glplanes[2].SetBitmatAndTexture(batvoid);
            glplanes[3].SetBitmatAndTexture(batvoid);
            glplanes[4].SetBitmatAndTexture(batvoid);
        }

        public delegate void SelectedImageEventHandler(string pathfile);
        public event SelectedImageEventHandler ImageSelected;

        public event EventHandler Closed;

        private void Glclose_TouchUp(object sender, TouchEventArgs e)
        {
            if (Closed != null)
                Closed(this, new EventArgs());
        }

        private void AnimationRight_AnimationFinished1(object sender, EventArgs e)
        {
            // The pose reset and the content swap happen together under LockDuringDraw, so no
            // frame is drawn with planes back at rest but still holding the old images.
            lock (multirender.LockDuringDraw)
            {
                for (int i = 0; i < glplanes.Length; i++)
                {
                    glplanes[i].Translation = OTK.CreateVector3(0, 0, 0);

                    // Back to the resting pose set up in the constructor: no translation, rotation
                    // (i-2)*160, unit scale.
                    glplanes[i].Rotation = OTK.CreateVector3(0, (i - 2) * 160, 0);
                    glplanes[i].Scale = OTK.CreateVector3(1, 1, 1);
                }

                // The right slide brought plane 1 to the centre, so the window steps back one
                // item.
                SetBATInGLPLANES(circArray.GetPrevious());
            }
            // UpdateTitle stays outside the lock; it only queues the text change on the main
            // thread and starts the fade.
            UpdateTitle();
        }


        private void Animation_AnimationLeftFinished(object sender, EventArgs e)
        {
            lock (multirender.LockDuringDraw)
            {
                for (int i = 0; i < glplanes.Length; i++)
                {
                    glplanes[i].Translation = OTK.CreateVector3(0, 0, 0);

                    glplanes[i].Rotation = OTK.CreateVector3(0, (i - 2) * 160, 0);
                    glplanes[i].Scale = OTK.CreateVector3(1, 1, 1);

                }

                // The left slide brought plane 3 to the centre, so the window steps forward one
                // item.
                SetBATInGLPLANES(circArray.GetNext());
            }
            UpdateTitle();
        }

        /// <summary>
        /// Keeps the plane's slot X and width, derives height from the image aspect ratio and
        /// recentres vertically; e.g. width 0.5, a 200x100 image (aspect 2) and WidthHeightRatio
        /// 0.5 give height 0.5/2*0.5 = 0.125 at y -0.0625.
        /// </summary>
        private void SetBATinGlPlane(BitmapAndTexture bat, GL2DButton glplane)
        {
            glplane.ChangeSize(bat.width, bat.height);
            float aspectratioimage = (float)bat.width / (float)bat.height;
            float widthperc = glplane.Destination.Width;
            float heightperc = (widthperc / aspectratioimage) * multirender.WidthHeightRatio;

            glplane.Destination = new RectangleF(new PointF(glplane.Destination.X, -heightperc / 2), new SizeF(widthperc, heightperc));

            float back_widthperc = widthperc * 1.1f;
            float back_heightperc = heightperc * 1.1f;

            glplane.SetBitmatAndTexture(bat);
        }

        private void UpdateTitle()
        {
            // Text and layout run on the main thread via InvokeOnMainThread, while the fade is
            // started right away without waiting for them.
            multirender.InvokeOnMainThread(() =>
            {
                gltitle.SetStringInGlTextStroked(circArray.GetActual()[2].title, 2);
                float width = multirender.WToPerc(gltitle.Width);
                float height = multirender.HToPerc(gltitle.Height);
                // Centred horizontally and placed just below the navigation bar with a 0.01 gap.
                gltitle.Destination = new RectangleF(-width / 2, 1 - multirender.NavigationBarSizeperc() - height - 0.01f, width, multirender.HToPerc(gltitle.Height));
            });
            alphaAnimation.Start(true);
        }

        /// <summary>
        /// Pads the caller's own list in place up to five entries; a list of 2 gains 3 items with
        /// batvoid and empty title and path, and this padding is what lets NextPhoto and
        /// PreviousPhoto detect the ends.
        /// </summary>
        public void SetImages(List<ImageSliderItem> bats)
        {
            int k = bats.Count;

            this.bats = bats;

            for (int i = k; i < glplanes.Length; i++)
                bats.Add(new ImageSliderItem(batvoid, "", ""));

            // A new window replaces any earlier one, so calling SetImages again restarts the
            // slider from its start position.
            circArray = new CircularArray<ImageSliderItem>(bats, bats.Count - 2, glplanes.Length);

            SetBATInGLPLANES(circArray.GetActual());

            UpdateTitle();
        }

        /// <summary>
        /// nb: posizione centrale nell'array bmps = 2
        /// </summary>
        private void SetBATInGLPLANES(ImageSliderItem[] bmps)
        {
            // Planes are filled in array order, so bmps[2] lands in the centre plane and its path
            // becomes the one reported on tap.
            for (int i = 0; i < bmps.Length; i++)
                SetBATinGlPlane(bmps[i].bat, glplanes[i]);
            actualFilePath = bmps[2].path;
        }

        string actualFilePath;
        CircularArray<ImageSliderItem> circArray;

        private void GLImageSlider_TouchUp(object sender, TouchEventArgs e)
        {
            // Taps are ignored while animationLeft is running; otherwise the centre item's path is
            // reported.
            if (animationLeft.Working)
                return;

            if (ImageSelected != null)
                ImageSelected(actualFilePath);
        }

        private void NextPhoto()
        {
            // Advances only when plane 3 holds a real image rather than batvoid and neither slide
            // is running, so swipes at the end of the list or mid-animation do nothing.
            if (glplanes[3].GetLastBat() == batvoid)
                return;

            if (animationRight.Working)
                return;

            if (animationLeft.Working)
                return;

            animationLeft.Start();
        }

        private void PreviousPhoto()
        {
            // Mirror of NextPhoto: checks plane 1 and starts the right slide.
            if (glplanes[1].GetLastBat() == batvoid)
                return;

            if (animationRight.Working)
                return;

            if (animationLeft.Working)
                return;

            animationRight.Start();
        }

        public void AddToMR()
        {
            multirender.AddBaseRender(background);
            multirender.AddBaseRender(glclose);

            for (int i = 0; i < glplanes.Length; i++)
            {
                multirender.AddBaseRender(glplanes[i]);
            }

            multirender.AddBaseRender(gltitle);

            // Photo changes come from the renderer's SwipeGesture event, not from touches on the
            // planes.
            multirender.SwipeGesture += Multirender_SwipeGesture;
        }

        private void Multirender_SwipeGesture(object sender, SwipeEventArgs e)
        {
            // A left swipe moves to the next photo; any other direction counts as previous.
            if (e.Direction == SwipeDirection.LEFT)
            {
                NextPhoto();
            }
            else
            {
                PreviousPhoto();
            }
        }

        public void RemoveFromMR()
        {
            for (int i = 0; i < glplanes.Length; i++)
            {
                glplanes[i].RemoveFromMR();
            }
            gltitle.RemoveFromMR();

            background.RemoveFromMR();
            glclose.RemoveFromMR();
        }
    }
}
