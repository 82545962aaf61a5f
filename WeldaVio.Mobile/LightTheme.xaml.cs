/*
 * A resource dictionary whose XAML is compiled at build time and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary
    {
        public LightTheme ()
        {
            // Fills this dictionary with the resources declared in its XAML.
            InitializeComponent ();
        }
    }
}
