/*
 * Exercises the rendering components (colour slider, slider player, image slider, graph) outside
 * the app, on a mocked IMultiRender whose percentage conversions, main-thread calls and added
 * renders are set up by Screen. Touches go in through each component's Fire* methods, and swipes
 * are raised as the mock's SwipeGesture event. Each test reads back palettes, label texts, button
 * images, plane transforms or plot points. Animated results are polled with TheApp's Until for up
 * to 5000 ms, because the components animate on their own timing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using GLRendering.GLComponents;
using Moq;
using MvvmCross;
using Xunit;
using static Tests.TheApp;

namespace Tests
{
    /// <summary>
    /// 002's sliders (colour slider, slider player, image slider) and the graph's axis, on the services the app
    /// registers and a mocked screen of 800x600.
    /// </summary>
    public class GLSliderTests
    {
        static GLSliderTests()
        {
            // The app is started first so that Mvx.IoCProvider can resolve the colour slider's
            // bitmap factory in ColorSlider.
            TheApp.Start();
        }

        /// <summary>The screen, with its conversions, its main thread (the caller's) and what is added to it.</summary>
        static IMultiRender Screen(List<IGLBase> shown)
        {
            var screen = GLComponentsTests.Screen();
            var mock = Mock.Get(screen);
            // A width of 2 units spans the whole 800 pixels, so one unit is 400 pixels; 0.5 gives
            // 200. The height works the same way with 300.
            mock.Setup(m => m.WFromPerc(It.IsAny<float>())).Returns<float>(p => p * 400);
            mock.Setup(m => m.HFromPerc(It.IsAny<float>())).Returns<float>(p => p * 300);
            mock.Setup(m => m.WToPerc(It.IsAny<float>())).Returns<float>(v => v / 400);
            mock.Setup(m => m.HToPerc(It.IsAny<float>())).Returns<float>(v => v / 300);
            // The action runs inline on the caller's thread, so work a component posts to the main
            // thread is done before the call returns.
            mock.Setup(m => m.InvokeOnMainThread(It.IsAny<Action>())).Callback<Action>(a => a());
            // Every render the component adds is kept in the list, which is where the tests find
            // the title text and the planes.
            mock.Setup(m => m.AddBaseRender(It.IsAny<IGLBase>())).Callback<IGLBase>(shown.Add);
            return screen;
        }

        /// <summary>
        /// A new image object on each call, so Assert.Same can tell the play image from the pause
        /// image.
        /// </summary>
        static BitmapAndTexture Image(IMultiRender screen) => new BitmapAndTexture(new byte[4], 1, 1, 4, screen);

        /// <summary>An image slider shown with five images of these titles; the first one is centred.</summary>
        static GLImageSlider ImageSlider(IMultiRender screen, params string[] titles)
        {
            var slider = new GLImageSlider(screen, Image(screen), Image(screen));
            slider.SetImages(titles.Select(t => new ImageSliderItem(Image(screen), t + ".jpg", t)).ToList());
            // AddToMR puts the slider's parts on the screen, which appends them to the caller's
            // list through the mock.
            slider.AddToMR();
            return slider;
        }

        static GLGraph Graph()
        {
            var graph = new GLGraph(4, new Size(800, 300), GLBase.ColorFactory.FromColor(Color.DarkGray), 7, 10, Screen(new List<IGLBase>()));
            // The graph fills the full width (x -1 to 1) and the lower half (y -1 to 0).
            graph.Destination = new RectangleF(-1, -1, 2, 1);
            return graph;
        }

        static void Swipe(IMultiRender screen, SwipeDirection direction) =>
            Mock.Get(screen).Raise(m => m.SwipeGesture += null, new SwipeEventArgs { Direction = direction });

        static GLColorSlider ColorSlider(out List<GL2DButton> handles, out List<GLText2D> labels)
        {
            var bitmaps = Mvx.IoCProvider.Resolve<GLRendering.GLComponents.Interfaces.IColorSliderBitmapFactory>();
            var slider = new GLColorSlider(bitmaps, GLComponentsTests.Screen()) { MinValue = 1000, MaxValue = 3000, Unitmeasure = "m" };
            slider.Initialize(400, 100, 0);
            slider.Destination = new RectangleF(-1, -1, 2, 0.5f);
            // Handles are taken by their exact type GL2DButton, not subclasses, and by a drawn
            // height of one third, which leaves out the slider's other buttons.
            handles = slider.ChildTree.Where(g => g.GetType() == typeof(GL2DButton) && Math.Abs(g.Destination.Height - 1f / 3) < 0.001f).Cast<GL2DButton>().ToList();
            labels = slider.ChildTree.OfType<GLText2D>().ToList();
            return slider;
        }

        static void Drag(GLColorSlider slider, GL2DButton handle, float x)
        {
            // The drag starts on the handle itself, but the move and the release go to the slider,
            // which moves the grabbed handle to x.
            handle.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            slider.FireTouchMove(new TouchEventArgs(x, 0.5f));
            slider.FireTouchUp(new TouchEventArgs(x, 0.5f));
        }

        static void Click(GLBase button)
        {
            button.FireTouchBegan(new TouchEventArgs(0.5f, 0.5f));
            button.FireTouchUp(new TouchEventArgs(0.5f, 0.5f));
        }

        [Fact]
        public void ColorSliderGradientGivesTheLastColourPastTheLastHandle()
        {
            var slider = ColorSlider(out var handles, out _);

            Drag(slider, handles[5], 0.5f);

            foreach (int entry in new[] { 1000, 1023 })
                Assert.Equal(new byte[] { 192, 10, 15, 255 }, slider.Palette.Skip(4 * entry).Take(4));
        }

        [Fact]
        public void ColorSliderResizedAfterADragReadsWhereItsHandlesAreDrawnAgain()
        {
            var slider = ColorSlider(out var handles, out var labels);
            var atRest = labels[2].Text;
            Drag(slider, handles[2], 0.5f);
            // Dragging handle 2 must change its label, or the check after the resize would prove
            // nothing.
            Assert.NotEqual(atRest, labels[2].Text);

            // Only the height changes; the resize lays the handles out again, and the label must
            // read the value where handle 2 is now drawn.
            slider.Destination = new RectangleF(-1, -1, 2, 0.25f);

            Assert.Equal(atRest, labels[2].Text);
        }

        [Fact]
        public void SliderPlayerRunToTheEndPlaysAgainOnTheNextClick()
        {
            var screen = GLComponentsTests.Screen();
            BitmapAndTexture play = Image(screen), pause = Image(screen);
            var player = new GLSliderPlayer(screen);
            player.Setup(play, pause, Image(screen), Image(screen));
            player.Initialize(400, 40, 0);
            player.Destination = new RectangleF(-1, -1, 2, 0.2f);
            var playbutton = (GL2DButton)player.ChildTree[1];
            var track = (GL2DButton)player.ChildTree[2];
            // Moving the track to 95% leaves little to play, so the run reaches its end within the
            // wait below.
            track.FireTouchMove(new TouchEventArgs(0.95f, 0.5f));

            Click(playbutton);
            Assert.Same(pause, playbutton.GetLastBat());
            // The play image coming back shows that the run reached its end by itself.
            Assert.True(Until(() => playbutton.GetLastBat() == play, 5000));

            Click(playbutton);
            Assert.Same(pause, playbutton.GetLastBat());
            // The last click has no assertion: it only has to toggle the running player without
            // throwing.
            Click(playbutton);
        }

        [Fact]
        public void ImageSliderTitleIsTheCentredImagesOwn()
        {
            var shown = new List<IGLBase>();
            var screen = Screen(shown);
            ImageSlider(screen, "Sass Pordoi seen from Porta Vescovo", "Boè", "Arabba", "Marmolada", "Padon");
            var title = shown.OfType<GLText>().Single();
            var before = title.Destination.Width;

            // The next image's title, "Boè", is much shorter than the first one's, so the single
            // title's width has to shrink once the swipe lands.
            Swipe(screen, SwipeDirection.LEFT);

            Assert.True(Until(() => title.Destination.Width < before, 5000));
        }

        [Fact]
        public void ImageSliderSwipeEndsWithEachPlaneTurnedAsTheSlotItLandsIn()
        {
            var shown = new List<IGLBase>();
            var screen = Screen(shown);
            ImageSlider(screen, "Boè", "Arabba", "Marmolada", "Padon", "Porta Vescovo");
            // The first two buttons added are skipped, and the next five are taken as the planes
            // in slot order.
            var planes = shown.OfType<GL2DButton>().Skip(2).Take(5).ToArray();

            foreach (var (direction, shift) in new[] { (SwipeDirection.LEFT, -1), (SwipeDirection.RIGHT, 1) })
            {
                // Held, the draw lock keeps the planes as the swipe's last step left them: the reset waits for it.
                lock (screen.LockDuringDraw)
                {
                    Swipe(screen, direction);
                    // A translation past 0.9 on the middle plane marks the swipe's last step; the
                    // short sleep lets that step finish under the held lock.
                    Assert.True(Until(() => Math.Abs(planes[2].Translation.X) > 0.9f, 5000));
                    Thread.Sleep(200);
                    for (int i = 0; i < planes.Length; i++)
                        Assert.Equal((i + shift - 2) * 160f, planes[i].Rotation.Y, 3);
                }
                // Once the lock is released, the reset moves the middle plane back to translation
                // 0 before the next direction is tried.
                Assert.True(Until(() => planes[2].Translation.X == 0, 5000));
            }
        }

        [Fact]
        public void GraphAxisLabelsReadTheValuesAtTheirEvenlySpacedPlaces()
        {
            var graph = Graph();
            // The first five text labels are the value axis, from bottom to top.
            var axis = graph.ChildTree.OfType<GLText2D>().Take(5).ToList();

            graph.AddPlot(new ValuesPacket("Altitude", "", "m", "m", GLBase.ColorFactory.FromColor(Color.Blue),
                Enumerable.Range(0, 50).Select(i => 1600.0 + i).ToList(), new List<double> { 0, 4000 }, null, 1700, 1600));

            // The range list 0 to 4000 sets the axis, not the data (1600 to 1649), so the five
            // evenly spaced labels step by 4000/4 = 1000.
            Assert.Equal(new[] { "0 m", "1000 m", "2000 m", "3000 m", "4000 m" }, axis.Select(t => t.Text));
        }

        [Fact]
        public void AFlatGraphIsPlottedOnItsBaseline()
        {
            var graph = Graph();
            var flat = new ValuesPacket("Altitude", "", "m", "m", GLBase.ColorFactory.FromColor(Color.Blue),
                Enumerable.Repeat(1600.0, 50).ToList(), new List<double> { 0, 4000 }, null, 1600, 1600);

            graph.AddPlot(flat);

            Assert.All(flat.pointsPath, p => Assert.Equal(0f, p.Y));
        }
    }
}
