/*
 * Builds the password recovery page by resolving its view model from the shared Autofac container,
 * then loading the compiled XAML layout.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordRecoveryPage : ContentPage {

        public PasswordRecoveryPage() {
            // The view model is set before InitializeComponent, so XAML bindings attach to it as
            // they are created.
            BindingContext = IoCContainer.Container.Resolve<PasswordRecoveryViewModel>();
            InitializeComponent();
        }
    }
}
