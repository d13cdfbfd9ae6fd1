using Xamarin.Essentials;

namespace App3.Domain.GLExtension
{
    /// <summary>
    /// Sizes in dp as fractions of the screen in the units of Destination, where the whole
    /// screen is 2 wide and 2 high.
    /// </summary>
    public static class ScreenUtility
    {
        public static float GetPercWFromDP(float dp)
        {
            var info = DeviceDisplay.MainDisplayInfo;
            return (float)(dp * info.Density / info.Width * 2);
        }

        public static float GetPercHFromDP(float dp)
        {
            var info = DeviceDisplay.MainDisplayInfo;
            return (float)(dp * info.Density / info.Height * 2);
        }
    }
}
