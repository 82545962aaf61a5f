/*
 * Welcome screen that takes its bound view model from the Autofac container and turns off the
 * auto-login preference.
 */
using Autofac;
using WeldaVio.ViewModels;
using WeldaVio.Models;
using Xamarin.Forms;

namespace WeldaVio.Views
{
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            BindingContext = IoCContainer.Container.Resolve<WelcomeViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set here rather than in the constructor, so it is reset each time this page appears
            // again.
            AppPreferencesManager.AutoLogin = false;
        }
    }
}
