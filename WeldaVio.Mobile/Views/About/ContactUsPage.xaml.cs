/*
 * Code-behind for a contact page whose tap handlers, wired up from the XAML, either open the phone
 * dialer with a fixed number, open a WhatsApp link in the browser, or copy an email address to the
 * clipboard. Each failure is caught inside its handler and shown as a three-second snackbar. The
 * dial handlers also vibrate on failure, while the copy handlers vibrate on success. The page's
 * BindingContext is a view model resolved from the shared Autofac container.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views.About
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : ContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();

            // The view model's dependencies come from the container's registrations rather than
            // being built here.
            BindingContext = IoCContainer.Container.Resolve<ContactUsViewModel>();
        }

        /// <summary>
        /// The three dial handlers share this shape. PhoneDialer.Open is synchronous, so any
        /// failure surfaces right here and is mapped to a message before vibrating.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                PhoneDialer.Open("+971500000001");
            }
            catch (System.ArgumentNullException)
            {
                await DisplaySnackBarAsync("Number was null or white space.");
                Vibrate();
            }
            catch (FeatureNotSupportedException)
            {
                await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
                Vibrate();
            }
            catch (System.Exception ex)
            {
                await DisplaySnackBarAsync(ex.Message);
                Vibrate();
            }
        }

        private async void TapGestureRecognizer_Tapped_1(object sender, System.EventArgs e)
        {
            try
            {
                PhoneDialer.Open("+97140000002");
            }
            catch (System.ArgumentNullException)
            {
                await DisplaySnackBarAsync("Number was null or white space.");
                Vibrate();
            }
            catch (FeatureNotSupportedException)
            {
                await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
                Vibrate();
            }
            catch (System.Exception ex)
            {
                await DisplaySnackBarAsync(ex.Message);
                Vibrate();
            }
        }

        private async void TapGestureRecognizer_Tapped_2(object sender, System.EventArgs e)
        {
            // OpenLink reports its own errors, so this handler needs no try block.
            OpenLink("https://api.whatsapp.com/send?phone=971500000001");
        }

        /// <summary>
        /// The copy handlers vibrate as confirmation only when SetTextAsync succeeds. On an
        /// exception, the snackbar shows the error with no vibration.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_3(object sender, System.EventArgs e)
        {
            try
            {
                await Clipboard.SetTextAsync("info@appmaker.example");
                // This call is not awaited, so Vibrate runs without waiting for the snackbar.
                PerformiOSSpecificActionAsync();
                Vibrate();
            }
            catch (System.Exception ex)
            {
                await DisplaySnackBarAsync(ex.Message);
            }
        }

        private async void PerformiOSSpecificActionAsync()
        {
            // Only iOS shows a text confirmation of the copy, and other platforms get the
            // vibration alone.
            if (Device.RuntimePlatform == Device.iOS)
            {
                await DisplaySnackBarAsync("Copied to clipboard");
            }
        }

        private async void TapGestureRecognizer_Tapped_4(object sender, System.EventArgs e)
        {
            try
            {
                PhoneDialer.Open("+97140000003");
            }
            catch (System.ArgumentNullException)
            {
                await DisplaySnackBarAsync("Number was null or white space.");
                Vibrate();
            }
            catch (FeatureNotSupportedException)
            {
                await DisplaySnackBarAsync("Phone Dialer is not supported on this device.");
                Vibrate();
            }
            catch (System.Exception ex)
            {
                await DisplaySnackBarAsync(ex.Message);
                Vibrate();
            }
        }

        private async void TapGestureRecognizer_Tapped_5(object sender, System.EventArgs e)
        {
            try
            {
                await Clipboard.SetTextAsync("info@metalsdealer.example");
                PerformiOSSpecificActionAsync();
                Vibrate();
            }
            catch (System.Exception ex)
            {
                await DisplaySnackBarAsync(ex.Message);
            }
        }

        public async System.Threading.Tasks.Task DisplaySnackBarAsync(string message)
        {
            // The colours are looked up in the application's resource dictionary. A missing
            // "OnPrimary" or "Primary" key, or a value that is not a Color, throws here before any
            // snackbar appears.
            var options = new SnackBarOptions
            {
                MessageOptions = new MessageOptions { Foreground = (Color)Application.Current.Resources["OnPrimary"], Font = Font.SystemFontOfSize(16), Message = message },
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                Duration = System.TimeSpan.FromSeconds(3)
            };

            // The snackbar is shown on the application's current main page rather than on this
            // page instance.
            await Application.Current.MainPage.DisplaySnackBarAsync(options);
        }

        /// <summary>
        /// The empty catch swallows any exception, so missing vibration hardware or permission
        /// never breaks the calling handler.
        /// </summary>
        public static void Vibrate()
        {
            try
            {
                Vibration.Vibrate(System.TimeSpan.FromSeconds(0.5));
            }
            catch
            {
            }
        }

        private async void OpenLink(string url)
        {
            try
            {
                // SystemPreferred asks Essentials for the platform's in-app browser where one is
                // available.
                await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            catch (System.Exception ex)
            {
                // Unlike the dial handlers, a failed link reports the message without vibrating.
                await DisplaySnackBarAsync(ex.Message);
            }
        }
    }
}
