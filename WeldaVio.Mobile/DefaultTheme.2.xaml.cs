using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio
{
    public partial class DefaultTheme : global::Xamarin.Forms.ResourceDictionary
    {
    }
}
