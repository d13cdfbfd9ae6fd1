/*
 * Declares one callback through which an implementer receives a new Size.
 */
using System.Drawing;

namespace App3.Droid.Activities
{
    public interface ISizeReceiver
    {
        void SizeChanged(Size size);
    }
}
