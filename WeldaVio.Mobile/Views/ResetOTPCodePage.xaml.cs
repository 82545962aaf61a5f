/*
 * Runs the password-reset code page, where the code is typed into four entry fields. The
 * constructor resolves the view model from the app's Autofac container and sets it as the binding
 * context before the XAML loads. The text-change handler moves focus forward when a field gets
 * text. When a field is cleared, it moves focus back to the nearest earlier field that still has
 * text.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.SignUp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetOTPCodePage : ContentPage
    {
        public ResetOTPCodePage()
        {
            BindingContext = IoCContainer.Container.Resolve<ResetOTPCodeViewModel>();
            InitializeComponent();
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var currentEntry = (Entry)sender;

            // Whitespace-only text counts as cleared, so a typed space sends focus backward.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Filling the fourth field moves focus nowhere.
                if (currentEntry == otpEntry1)
                {
                    otpEntry2.Focus();
                }
                else if (currentEntry == otpEntry2)
                {
                    otpEntry3.Focus();
                }
                else if (currentEntry == otpEntry3)
                {
                    otpEntry4.Focus();
                }
            }
            else
            {
                if (currentEntry == otpEntry4)
                {
                    // For example, clearing field four while field three is empty and field two
                    // has text focuses field two.
                    if (!string.IsNullOrEmpty(otpEntry3.Text))
                    {
                        otpEntry3.Focus();
                    }
                    else if (!string.IsNullOrEmpty(otpEntry2.Text))
                    {
                        otpEntry2.Focus();
                    }
                    else
                    {
                        otpEntry1.Focus();
                    }
                }
                else if (currentEntry == otpEntry3)
                {
                    if (!string.IsNullOrEmpty(otpEntry2.Text))
                    {
                        otpEntry2.Focus();
                    }
                    else
                    {
                        otpEntry1.Focus();
                    }
                }
                else if (currentEntry == otpEntry2)
                {
                    // Clearing the first field leaves focus where it is.
                    otpEntry1.Focus();
                }
            }
        }
    }
}
