/*
 * Tells whether the app runs on a tablet, from the Xamarin.Forms device idiom.
 */
using Xamarin.Forms;

namespace WeldaVio
{
    public static class AppData
    {
        public static bool IsTablet => Device.Idiom == TargetIdiom.Tablet;
    }
}
