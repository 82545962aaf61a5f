/*
 * Shows the sign-up completion screen, bound to a view model taken from the container, and keeps
 * the hardware back button from leaving it.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.Services;
using WeldaVio.ViewModels.SignUp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpCompletedPage : ContentPage
    {
        public SignUpCompletedPage()
        {
            BindingContext = IoCContainer.Container.Resolve<SignUpCompletedViewModel>();
            InitializeComponent();
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays open.
            return true;
        }
    }
}
