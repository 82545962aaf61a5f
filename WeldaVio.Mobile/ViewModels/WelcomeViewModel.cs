/*
 * Runs the start page: each bound command opens one page through the navigation service, either
 * sign in, sign up, password recovery, the contact page, or the main tabbed page as a guest. Every
 * command follows the same order: it returns if IsButtonEnabled is false, clears it, awaits the
 * navigation, then sets it back to true. Only guest entry wraps its navigation in try/finally and
 * shows failures in a snack bar.
 */
using Autofac;
using PhoneNumbers;
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.Views;
using WeldaVio.Views.About;
using WeldaVio.Views.MainPage;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels
{
    /// <summary>
    /// Start page offering sign in, sign up, guest entry, password recovery and the contact page.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        #region Fields

        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        /// <summary>
        /// Starts true so the buttons respond when the page first appears; every command reads and
        /// toggles it through IsButtonEnabled rather than directly.
        /// </summary>
        private bool _isButtonEnabled = true;

        #endregion

        #region Ctor

        public WelcomeViewModel
            (INavigationService navigationService, IWeldaVioClient weldaVioClient
            )
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;

        }

        #endregion

        #region Functions
        /// <summary>
        /// Accepts and ignores any navigation parameters; the page keeps no start state.
        /// </summary>
        public override void Initialize(params object[] parameters) { }
        #endregion

        #region Commands

        /// <summary>
        /// The expression body runs on each read, so every read returns a new Command around the
        /// same handler.
        /// </summary>
        public ICommand NavigateToAboutCommand => new Command(async () => await ExecuteNavigateToAboutCommand());

        public ICommand NavigateSignInGuestCommand => new Command(async () => await ExecuteNavigateSignInGuestCommand());

        #region Methods
        /// <summary>
        /// Guest entry opens the main tabbed page with null as the first parameter and true as the
        /// second; the page reads them by position.
        /// </summary>
        private async Task ExecuteNavigateSignInGuestCommand()
        {
            // A second tap while a navigation is still being awaited finds the flag false and does
            // nothing.
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            try
            {
                await _navigationService.NavigateToAsync(typeof(MainTabbedPage), new object[] { null, true });

            }
            catch (ApiException<OperationResult> ex)
            {
                // The first catch handles ApiException<OperationResult> and shows the Message from
                // its Result; any other ApiException, and then any other Exception, shows the
                // exception's own message.
                await _navigationService.DisplaySnackBarAsync(ex.Result.Message);
            }
            catch (ApiException ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
            catch (Exception ex)
            {
                await _navigationService.DisplaySnackBarAsync(ex.Message);
            }
            finally
            {
                // Runs whether the navigation succeeded or threw, so the buttons work again after
                // a failed guest entry.
                this.IsButtonEnabled = true;
            }
        }
        #endregion

        #region Methods
        private async Task ExecuteNavigateToAboutCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            // Despite the command name, this opens the contact page.
            await _navigationService.NavigateToAsync(typeof(ContactUsPage));
            this.IsButtonEnabled = true;
        }
        #endregion


        #region ExecuteNavigateSignupCommand
        public ICommand NavigateSignUpCommand => new Command(async () => await ExecuteNavigateSignUpCommand());

        private async Task ExecuteNavigateSignUpCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(SignUpPage));
            this.IsButtonEnabled = true;
        }
        #endregion

        #region ExecuteNavigateSignInCommand
        public ICommand NavigateSignInCommand => new Command(async () => await ExecuteNavigateSignInCommand());

        private async Task ExecuteNavigateSignInCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(SignInPage));
            this.IsButtonEnabled = true;
        }
        #endregion

        #region ExecuteNavigateForgetPWCommand
        /// <summary>
        /// Bound as NavigateForgetPWCommand but runs ExecuteNavigatePWCommand, which opens
        /// PasswordRecoveryPage.
        /// </summary>
        public ICommand NavigateForgetPWCommand => new Command(async () => await ExecuteNavigatePWCommand());

        private async Task ExecuteNavigatePWCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateToAsync(typeof(PasswordRecoveryPage));
            this.IsButtonEnabled = true;
        }


        #endregion

        /// <summary>
        /// One flag is shared by every command on this page, so while any navigation is awaited all
        /// buttons ignore taps.
        /// </summary>
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }

        #endregion

    }
}
