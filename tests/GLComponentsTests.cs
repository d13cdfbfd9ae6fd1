/*
 * Tests 002's scene nodes: hit-testing touch points through parents, passing scale and rotation
 * down a tree, and removing children under the draw lock. They also check textures kept per slot,
 * the click and release rules with a held image, and the alpha and roto-translation animations,
 * including stop, restart and clearing mid-step. Each test builds its own nodes on a mocked
 * 800×600 screen, whose LockDuringDraw object the tests lock to stand in for a frame being drawn.
 * Timing checks use waits of a few hundred milliseconds up to five seconds, so the animation tests
 * depend on background steps finishing within those times.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App3.GLModels;
using GLComponents.Models;
using GLRendering.GLComponents;
using Moq;
using MvvmCross;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002's touch, event and animation rules, on the services the app registers.
    /// </summary>
    public class GLComponentsTests
    {
        static GLComponentsTests()
        {
            TheApp.Start();
        }

        internal static IMultiRender Screen()
        {
            var screen = new Mock<IMultiRender>();
            screen.SetupGet(m => m.ScreenWidth).Returns(800);
            screen.SetupGet(m => m.ScreenHeight).Returns(600);
            screen.SetupGet(m => m.WidthHeightRatio).Returns(800f / 600f);
            // LockDuringDraw is a settable property holding a real object, so a test can take the
            // same lock the nodes wait on while the screen draws.
            screen.SetupProperty(m => m.LockDuringDraw, new object());
            return screen.Object;
        }

        static GL2DButton Button(IMultiRender screen, RectangleF destination, GLBase father = null)
        {
            var button = new GL2DButton(screen);
            // Initialize runs before the node is attached and placed, which is the order every
            // test here builds nodes in.
            button.Initialize(100, 100, 0);
            father?.AddChild(button);
            button.Destination = destination;
            return button;
        }

        [Fact]
        public void TouchHitsTheChildInsideItsFathersRectangle()
        {
            var screen = Screen();
            var panel = Button(screen, new RectangleF(-0.5f, -0.5f, 1, 1));
            var child = Button(screen, new RectangleF(0.5f, 0.5f, 0.5f, 0.5f), panel);
            float x = 0, y = 0;

            // The child's rectangle is given inside its father's. A hit also returns the point in
            // the child's own frame through x and y: (0.5, 0.25) here.
            Assert.True(child.PointIsInside(new PointF(0.25f, 0.125f), ref x, ref y));
            Assert.Equal(0.5f, x, 3);
            Assert.Equal(0.25f, y, 3);
            Assert.False(child.PointIsInside(new PointF(-0.25f, -0.25f), ref x, ref y));
            Assert.True(panel.PointIsInside(new PointF(-0.25f, -0.25f), ref x, ref y));
            // x = 0.5 is where the panel's one-wide rectangle starting at -0.5 ends, and a point
            // there counts as outside.
            Assert.False(panel.PointIsInside(new PointF(0.5f, 0f), ref x, ref y));
        }

        [Fact]
        public void AddingAChildKeepsTheFathersScaleOnce()
        {
            var screen = Screen();
            var root = Button(screen, new RectangleF(-1, -1, 2, 2));
            root.Scale = new DroidOTK().CreateVector3(2, 2, 1);
            var panel = Button(screen, new RectangleF(0, 0, 1, 1), root);
            Button(screen, new RectangleF(0, 0, 0.5f, 0.5f), panel);

            // The panel takes the root's scale of 2 when it is added. Adding a grandchild must not
            // apply that scale a second time, which would give 4.
            Assert.Equal(2f, panel.Scale.X);
        }

        [Fact]
        public void RotatingARootTurnsEveryNodeOfItsTreeOnce()
        {
            var screen = Screen();
            var otk = new DroidOTK();
            var root = Button(screen, new RectangleF(-1, -1, 2, 2));
            var panel = Button(screen, new RectangleF(0, 0, 1, 1), root);
            root.Rotation = otk.CreateVector3(0, 0, 30);
            var label = Button(screen, new RectangleF(0, 0, 0.5f, 0.5f), panel);
            root.Rotation = otk.CreateVector3(0, 0, 45);

            // The rotation is set before the label is attached and again afterwards. Both nodes
            // must end at 45, not at a sum such as 30 + 45.
            Assert.Equal(45f, panel.Rotation.Z);
            Assert.Equal(45f, label.Rotation.Z);
        }

        [Fact]
        public void RemovingAChildWaitsForTheDrawLockAndLeavesItWithoutFather()
        {
            var screen = Screen();
            var panel = Button(screen, new RectangleF(0, 0, 1, 1));
            var child = Button(screen, new RectangleF(0, 0, 0.5f, 0.5f), panel);
            Task removing;
            lock (screen.LockDuringDraw)
            {
                removing = Task.Run(() => panel.RemoveChild(child));
                // While the test holds the draw lock, RemoveChild cannot finish: after 200 ms it
                // is still waiting and both nodes are still in the tree.
                Assert.False(removing.Wait(200));
                Assert.Equal(2, panel.ChildTree.Count);
            }

            Assert.True(removing.Wait(5000));
            // ChildTree counts the panel itself, so one entry means only the panel is left.
            Assert.Single(panel.ChildTree);
            Assert.Null(child.Father);
        }

        [Fact]
        public void AnImageKeepingTwoTexturesDrawsTheOneSetLastAndLetsTheThirdOneBeforeGo()
        {
            var screen = Screen();
            var plot = Button(screen, new RectangleF(0, 0, 1, 1));
            // Slot 0 keeps at most two textures.
            plot.SetNBatToRetain(0, 2);
            var textures = Enumerable.Range(0, 3).Select(i => new BitmapAndTexture(new byte[4], 1, 1, 4, screen)).ToArray();
            foreach (var texture in textures)
            {
                plot.SetBitmatAndTexture(texture);
                Assert.Same(texture, plot.GetBatAndProgID(0).Second);
            }
            // Setting the third texture hands the oldest one to the screen for removal, and the
            // second stays kept.
            Mock.Get(screen).Verify(m => m.AddTextureToRemove(textures[0]));
            Mock.Get(screen).Verify(m => m.AddTextureToRemove(textures[1]), Times.Never);
        }

        [Fact]
        public void ClickOnlyWhenTheTouchEndsWhereItBegan()
        {
            var button = Button(Screen(), new RectangleF(0, 0, 1, 1));
            int clicks = 0, ups = 0;
            button.TouchClick += (s, e) => clicks++;
            button.TouchUp += (s, e) => ups++;

            button.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            button.FireTouchUp(new TouchEventArgs(0.5f, 0.5f));
            Assert.Equal(1, clicks);

            button.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            // The touch leaves the button, so the release at 2,2 raises TouchUp but no click. That
            // leaves clicks at 1 and ups at 2.
            button.FireTouchOut(new TouchEventArgs(2f, 2f));
            button.FireTouchUp(new TouchEventArgs(2f, 2f));
            Assert.Equal(1, clicks);
            Assert.Equal(2, ups);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReleasedWhileTheHeldImageWaitsForTheDrawLockTheNormalImageStays(bool touchOut)
        {
            var screen = Screen();
            var button = Button(screen, new RectangleF(0, 0, 1, 1));
            var normal = new BitmapAndTexture(new byte[4], 1, 1, 4, screen);
            button.SetBitmatAndTexture(normal);
            button.SetBitmatAndTextureTouchMove(new BitmapAndTexture(new byte[4], 1, 1, 4, screen));
            button.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            // Holding the lock stalls the held image's pending pass. The release then happens
            // while that pass waits, and the sleep after the lock is freed lets it run, so the
            // normal image must still win.
            lock (screen.LockDuringDraw)
            {
                // Long enough for the held image's next pass to wait for the lock.
                Thread.Sleep(200);
                if (touchOut)
                    button.FireTouchOut(new TouchEventArgs(2f, 2f));
                else
                    button.FireTouchUp(new TouchEventArgs(0.5f, 0.5f));
            }
            Thread.Sleep(200);

            Assert.Same(normal, button.GetBatAndProgID(0).Second);
        }

        [Fact]
        public void AButtonWithOnlyAHeldImageStopsShowingItWhenReleased()
        {
            var screen = Screen();
            var button = Button(screen, new RectangleF(0, 0, 1, 1));
            button.SetBitmatAndTextureTouchMove(new BitmapAndTexture(new byte[4], 1, 1, 4, screen));
            button.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            // The sleep gives the held image time to start showing before the release.
            Thread.Sleep(100);
            button.FireTouchUp(new TouchEventArgs(0.5f, 0.5f));
            var shown = new BitmapAndTexture(new byte[4], 1, 1, 4, screen);
            // The image is set after the release, and the held image's later passes must not cover
            // it.
            button.SetBitmatAndTexture(shown);
            Thread.Sleep(200);

            Assert.Same(shown, button.GetBatAndProgID(0).Second);
        }

        [Fact]
        public void FadeOutEndsHiddenAndRaisesFinished()
        {
            var panel = Button(Screen(), new RectangleF(0, 0, 1, 1));
            var fade = new GLAlphaAnimation(1, 0.1f) { StartAlpha = 1, FinalAlpha = 0 };
            fade.AddGLBase(panel);
            var finished = new ManualResetEventSlim();
            fade.AnimationFinished += (s, e) => finished.Set();

            fade.Start();

            Assert.True(finished.Wait(5000));
            Assert.Equal(0f, panel.Alpha);
            // A fade to 0 also hides the node, not only its alpha.
            Assert.False(panel.Visible);
        }

        [Fact]
        public void RotoTranslationReachesItsFinalValues()
        {
            var panel = Button(Screen(), new RectangleF(0, 0, 1, 1));
            var move = new GLRotoTranslationAnimation(1, 0.1f);
            double lastPercentual = -1;
            bool increasing = true;
            // Each reported percentage must be higher than the one before; the first is compared
            // with -1.
            move.AnimationPercentual += (s, p) => { increasing &= p > lastPercentual; lastPercentual = p; };
            move.AddGLBase(panel);
            move.FinalTranslation = new DroidOTK().CreateVector3(0.5f, -0.25f, 0);
            var finished = new ManualResetEventSlim();
            move.AnimationFinished += (s, e) => finished.Set();

            move.Start();

            Assert.True(finished.Wait(5000));
            Assert.True(increasing);
            Assert.Equal(0.5f, panel.Translation.X, 4);
            Assert.Equal(-0.25f, panel.Translation.Y, 4);
        }

        [Fact]
        public void AFadeStoppedAndStartedAgainRunsAtItsOwnPace()
        {
            var panel = Button(Screen(), new RectangleF(0, 0, 1, 1));
            var fade = new GLAlphaAnimation(100, 0.1f) { StartAlpha = 1, FinalAlpha = 0 };
            fade.AddGLBase(panel);
            var finished = new CountdownEvent(2);
            fade.AnimationFinished += (s, e) => finished.Signal();
            fade.Start();
            // Stop comes about 20 ms into the first 100 ms step, so the first run is cut short.
            Thread.Sleep(20);
            fade.Stop();
            var restarted = System.DateTime.Now;
            fade.Start();

            // The stopped run and the new one finish once each; ten steps of 100 ms take a second.
            Assert.True(finished.Wait(5000));
            // Measured from the restart, so it shows the new run was not shortened by the stopped
            // one's timing.
            Assert.True((System.DateTime.Now - restarted).TotalMilliseconds >= 900);
            Assert.Equal(0f, panel.Alpha);
        }

        [Fact]
        public void RotoTranslationClearedDuringAStepGoesOnWithWhatIsAddedNext()
        {
            var panel = Button(Screen(), new RectangleF(0, 0, 1, 1));
            var otk = new DroidOTK();
            var move = new GLRotoTranslationAnimation(1, 0.1f);
            var cleared = new ManualResetEventSlim();
            int asked = 0;
            // While the first step reads this start value, another thread clears the list (a new page).
            var from = new Mock<IVector3>();
            from.SetupGet(v => v.X).Returns(() =>
            {
                // Interlocked.Exchange makes only the first read of X clear the list. The wait is
                // capped at 200 ms, so a clear that blocks on the running step cannot hang the
                // test.
                if (Interlocked.Exchange(ref asked, 1) == 0)
                    Task.Run(() => { move.ClearGLBases(); cleared.Set(); }).Wait(200);
                return 0f;
            });
            move.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim { gb = panel, InitialTranslation = from.Object, FinalTranslation = otk.CreateVector3(0, 0, 0) });
            var finished = new ManualResetEventSlim();
            move.AnimationFinished += (s, e) => finished.Set();
            move.Start();
            Assert.True(cleared.Wait(5000));
            // Added only after the clear has finished, so the animation must go on with this entry
            // and move the panel to x = 0.5.
            move.AddGLAnim(new GLRotoTranslationAnimation.MyGLAnim { gb = panel, InitialTranslation = otk.CreateVector3(0, 0, 0), FinalTranslation = otk.CreateVector3(0.5f, 0, 0) });

            Assert.True(finished.Wait(5000));
            Assert.Equal(0.5f, panel.Translation.X, 4);
        }
    
        [Fact]
        public void ALabelBoxUnderAPixelHighGetsAFontSize()
        {
            var utility = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IUtilityDomain>();
            // Run on a worker with a five-second wait, so a call that never returns fails the test
            // instead of blocking it.
            var size = System.Threading.Tasks.Task.Run(() => utility.GetLabelFontSize(100, 0.5f, "Arabba", 0, GLRendering.GLComponents.Interfaces.FontType.REGULAR, 0.5f));
            Assert.True(size.Wait(5000));
        }

        [Fact]
        public void ColorSliderHandleDraggedToTheMiddleReadsTheMiddleValue()
        {
            var bitmaps = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IColorSliderBitmapFactory>();
            var slider = new GLColorSlider(bitmaps, Screen()) { MinValue = 1000, MaxValue = 3000, Unitmeasure = "m" };
            slider.Initialize(400, 100, 0);
            slider.Destination = new RectangleF(-1, -1, 2, 0.5f);
            // The handles are the plain GL2DButton children that are a third as high as the
            // slider.
            var handles = slider.ChildTree.Where(g => g.GetType() == typeof(GL2DButton) && System.Math.Abs(g.Destination.Height - 1f / 3) < 0.001f).Cast<GL2DButton>().ToList();
            var labels = slider.ChildTree.OfType<GLText2D>().ToList();
            int changes = 0;
            slider.ValuesChanged += (s, e) => changes++;

            // The third handle is dragged to the middle, halfway from 1000 to 3000, which gives
            // its label 2000 m. The first handle's label keeps the minimum, 1000 m.
            handles[2].FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            slider.FireTouchMove(new TouchEventArgs(0.5f, 0.5f));
            slider.FireTouchUp(new TouchEventArgs(0.5f, 0.5f));

            Assert.True(changes > 0);
            Assert.Equal("2000 m", labels[2].Text);
            Assert.Equal("1000 m", labels[0].Text);
        }
    }
}
