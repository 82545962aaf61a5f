/*
 * Backs a four-box code entry page. Its bindings come from a view model resolved from the Autofac
 * container, and one shared text-changed handler moves focus forward as each box is filled and
 * back as each box is cleared.
 */
using Autofac;

using WeldaVio.Models;
using WeldaVio.ViewModels.SignUp;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WeldaVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPCodePage : ContentPage
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public OTPCodePage()
        {
            // Set before InitializeComponent, so XAML bindings attach to this view model as the
            // controls are built.
            BindingContext = IoCContainer.Container.Resolve<OTPCodeViewModel>();

            InitializeComponent();
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the text changed 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            // Whitespace-only text counts as cleared, so a typed space moves focus back.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                // Filling the fourth box matches no branch, so focus stays there.
                if (entry == otpEntry1)
                {
                    otpEntry2.Focus();
                }
                else if (entry == otpEntry2)
                {
                    otpEntry3.Focus();
                }
                else if (entry == otpEntry3)
                {
                    otpEntry4.Focus();
                }
            }
            else
            {
                // Clearing the first box matches no branch, so focus stays there.
                if (entry == otpEntry4)
                {
                    otpEntry3.Focus();
                }
                else if (entry == otpEntry3)
                {
                    otpEntry2.Focus();
                }
                else if (entry == otpEntry2)
                {
                    otpEntry1.Focus();
                }
            }
        }

        #endregion
    }
}
