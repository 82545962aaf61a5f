/*
 * Code-behind for a four-box code entry page: it gets its view model from the Autofac container
 * and moves focus between the boxes as characters are typed or erased.
 */
using Autofac;
using WeldaVio.Models;
using WeldaVio.ViewModels.SignUp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignInOTPCodePage : ContentPage
	{
		public SignInOTPCodePage ()
		{
            // Set before InitializeComponent, so XAML bindings find this context when they are
            // created.
            BindingContext = IoCContainer.Container.Resolve<SignInOTPCodeViewModel>();
            InitializeComponent ();
		}

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;

            // Text that is not blank moves focus forward one box, and the fourth box keeps focus.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                if (entry == otpEntry1)
                    otpEntry2.Focus();
                else if (entry == otpEntry2)
                    otpEntry3.Focus();
                else if (entry == otpEntry3)
                    otpEntry4.Focus();
            }
            else
            {
                // Blank or whitespace-only text moves focus back one box, and the first box keeps
                // focus.
                if (entry == otpEntry4)
                    otpEntry3.Focus();
                else if (entry == otpEntry3)
                    otpEntry2.Focus();
                else if (entry == otpEntry2)
                    otpEntry1.Focus();
            }
        }
    }
}
