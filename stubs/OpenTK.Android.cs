// Stand-in for Xamarin's OpenTK-1.0 on Android: OpenTK.Platform.Android.AndroidGameView (a View whose GL surface is
// an OpenTK 2.0 GameWindow, an X window under Xvfb) and AndroidGraphicsMode, plus the name OpenTK 2.0 lacks:
// OpenTK.Graphics.GLVersion.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Android.Content;
using Android.Views;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using Stubs;

namespace OpenTK.Graphics
{
    public enum GLVersion { ES2 = 2 }
}

namespace OpenTK.Platform.Android
{
    public class AndroidGraphicsMode : GraphicsMode
    {
        public AndroidGraphicsMode(ColorFormat color, int depth, int stencil, int samples, int buffers, bool stereo)
            : base(color, depth, stencil, samples, new ColorFormat(0), buffers, stereo) { }
    }

    /// <summary>
    /// A View drawn with GL. When its activity shows it, the device calls CreateFrameBuffer (a GameWindow of the
    /// screen's size, its context current on the main thread), OnSizeChanged, then OnLoad; Run(fps) moves the context
    /// to a render thread that raises UpdateFrame and RenderFrame.
    /// </summary>
    public class AndroidGameView : View
    {
        GameWindow window;
        Thread renderThread;
        volatile bool running;
        bool attached;
        readonly ConcurrentQueue<Action> afterFrame = new ConcurrentQueue<Action>();

        public AndroidGameView(Context context) : base(context) { }

        public GLVersion ContextRenderingApi { get; set; } = GLVersion.ES2;
        public GraphicsMode GraphicsMode { get; set; }

        public event EventHandler<FrameEventArgs> UpdateFrame;
        public event EventHandler<FrameEventArgs> RenderFrame;

        protected virtual void CreateFrameBuffer()
        {
            window = new GameWindow(Device.ScreenWidth, Device.ScreenHeight, GraphicsMode ?? GraphicsMode.Default, "");
            window.Visible = true;
        }

        protected virtual void OnLoad(EventArgs e) { }
        protected virtual void OnUnload(EventArgs e) { }
        protected virtual void OnResize(EventArgs e) { }
        protected virtual void OnClosed(EventArgs e) { }
        protected virtual void OnDisposed(EventArgs e) { }

        public void MakeCurrent() => window.MakeCurrent();

        public void SwapBuffers()
        {
            while (afterFrame.TryDequeue(out var action))
                action();
            window.SwapBuffers();
        }

        /// <summary>Starts the render thread, which raises UpdateFrame and RenderFrame fps times a second.</summary>
        public void Run(double updatesPerSecond)
        {
            if (running)
                return;
            window.Context.MakeCurrent(null);
            running = true;
            renderThread = new Thread(() => RenderLoop(updatesPerSecond)) { IsBackground = true, Name = "GL" };
            renderThread.Start();
        }

        void RenderLoop(double fps)
        {
            try
            {
                window.MakeCurrent();
                var clock = Stopwatch.StartNew();
                double last = 0;
                while (running)
                {
                    // OpenTK's FrameEventArgs refuses a time that is not above 0: two reads within one tick are a tick apart.
                    double now = Math.Max(clock.Elapsed.TotalSeconds, last + 1e-7);
                    UpdateFrame?.Invoke(this, new FrameEventArgs(now - last));
                    RenderFrame?.Invoke(this, new FrameEventArgs(now - last));
                    last = now;
                    int wait = (int)((1 / fps - (clock.Elapsed.TotalSeconds - now)) * 1000);
                    if (wait > 0)
                        Thread.Sleep(wait);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                running = false;
                Device.Fatal(e);
            }
        }

        internal void Attach(string title)
        {
            if (attached)
                return;
            attached = true;
            CreateFrameBuffer();
            window.Title = title;
            OnSizeChanged(Device.ScreenWidth, Device.ScreenHeight, 0, 0);
            OnResize(EventArgs.Empty);
            OnLoad(EventArgs.Empty);
            // Window events are read on the thread that made the window; nobody acts on the window under Xvfb.
            window.ProcessEvents();
            Device.Print("  [GL view " + Device.ScreenWidth + "x" + Device.ScreenHeight + (running ? ", rendering" : "") + "]");
        }

        /// <summary>The window takes the screen's new size, then the view is told.</summary>
        internal void Resize()
        {
            if (!attached)
                return;
            var old = window.ClientSize;
            window.ClientSize = new System.Drawing.Size(Device.ScreenWidth, Device.ScreenHeight);
            OnSizeChanged(Device.ScreenWidth, Device.ScreenHeight, old.Width, old.Height);
            OnResize(EventArgs.Empty);
        }

        internal void Detach()
        {
            if (!attached)
                return;
            attached = false;
            running = false;
            if (renderThread != null && renderThread != Thread.CurrentThread)
                renderThread.Join(2000);
            OnUnload(EventArgs.Empty);
            window?.Dispose();
            OnClosed(EventArgs.Empty);
        }

        /// <summary>Saves the next frame (read back before it is swapped) as a PNG; false if no frame comes.</summary>
        internal bool Shot(string file)
        {
            if (!running)
                return false;
            var done = new ManualResetEventSlim();
            afterFrame.Enqueue(() =>
            {
                int w = Device.ScreenWidth, h = Device.ScreenHeight;
                var rgba = new byte[w * h * 4];
                GL.ReadPixels(0, 0, w, h, OpenTK.Graphics.ES20.PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
                using (var bitmap = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                {
                    var data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    var row = new byte[w * 4];
                    for (int y = 0; y < h; y++)
                    {
                        Array.Copy(rgba, (h - 1 - y) * w * 4, row, 0, row.Length);
                        for (int x = 0; x < row.Length; x += 4)
                        {
                            var r = row[x];
                            row[x] = row[x + 2];
                            row[x + 2] = r;
                            row[x + 3] = 255;
                        }
                        Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                    }
                    bitmap.UnlockBits(data);
                    bitmap.Save(file, ImageFormat.Png);
                }
                done.Set();
            });
            return done.Wait(5000);
        }

        protected override void Dispose(bool disposing)
        {
            Detach();
            OnDisposed(EventArgs.Empty);
        }
    }
}
