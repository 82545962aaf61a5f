/*
 * Sign-up screen that takes its view model from the Autofac container. Taps on the terms and
 * privacy labels open fixed web pages in the browser, and another tap runs the view model's
 * sign-in navigation command.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.SignUp;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        public SignUpPage()
        {
            InitializeComponent();
            // The tap handler below casts this back to SignUpViewModel.
            BindingContext = IoCContainer.Container.Resolve<SignUpViewModel>();
        }

        void OnTermsTapped(object sender, EventArgs e)
        {
            OpenLink("https://priceapp.example/terms.html");
        }

        void OnPrivacyTapped(object sender, EventArgs e)
        {
            OpenLink("https://priceapp.example/policy.html");
        }

        async void OpenLink(string url)
        {
            try
            {
                // SystemPreferred lets the platform choose an in-app browser where it has one.
                await Browser.OpenAsync(new Uri(url), BrowserLaunchMode.SystemPreferred);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the command with a null parameter.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (BindingContext as SignUpViewModel).NavigateSignInCommand.Execute(null);
        }
    }
}
