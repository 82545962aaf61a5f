/*
 * Shows the phone password recovery page, binding it to a view model resolved from the shared
 * Autofac container.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneRecoveryPage : ContentPage
    {
        public PhoneRecoveryPage()
        {
            // Set before InitializeComponent so XAML bindings find this context.
            BindingContext = IoCContainer.Container.Resolve<PhonePasswordRecoveryViewModel>();

            InitializeComponent();
        }
    }
}
