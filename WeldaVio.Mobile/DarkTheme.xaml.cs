using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        /// <summary>
        /// LightTheme's keys in dark colours and icons.
        /// </summary>
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
