using System.Threading;
using System.Threading.Tasks;

namespace GLRendering.GLComponents.Animation
{
    /// <summary>
    /// Fades objects in with one animation and, ms milliseconds after the last StartVisible, out
    /// with the other.
    /// </summary>
    public class AlphaAnimationToggle
    {
        readonly GLAlphaAnimation show;
        readonly GLAlphaAnimation hide;
        readonly int ms;
        int calls;

        public AlphaAnimationToggle(GLAlphaAnimation show, GLAlphaAnimation hide, int ms)
        {
            this.show = show;
            this.hide = hide;
            this.ms = ms;
        }

        public void StartVisible()
        {
            int call = Interlocked.Increment(ref calls);
            hide.Stop();
            show.Start();
            Task.Delay(ms).ContinueWith(t =>
            {
                if (call == calls)
                    hide.Start();
            });
        }
    }
}
