/*
 * Sign-in page that resolves its SignInViewModel from the Autofac container as binding context,
 * turns auto-login off each time it appears, and passes a tap to the view model's sign-up
 * navigation command.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.SignUp;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        public SignInPage()
        {
            InitializeComponent();

            BindingContext = IoCContainer.Container.Resolve<SignInViewModel>();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AppPreferencesManager.AutoLogin = false;
        }

        /// <summary>
        /// The cast assumes BindingContext is still the SignInViewModel set in the constructor; any
        /// other context makes it throw.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ((SignInViewModel)BindingContext).NavigateSignUpCommand.Execute(null);
        }
    }
}
