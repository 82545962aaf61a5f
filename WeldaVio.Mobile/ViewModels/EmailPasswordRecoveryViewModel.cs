/*
 * Drives the email step of password recovery. EmailRecoveryCommand checks the typed address and
 * asks the client to send a reset code. It then navigates to ResetOTPCodePage with the address and
 * the returned user id, and shows a confirmation snackbar. Any failure is shown as a snackbar
 * instead, and IsButtonEnabled blocks repeat taps while a request or navigation is in flight.
 * Typing into Mail clears HasMailError.
 */
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels
{
    public class EmailPasswordRecoveryViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        #region Properties
        private string mail;
        private bool hasMailError;

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }
        private bool _isButtonEnabled = true;

        #endregion

        #region Constructor
        public EmailPasswordRecoveryViewModel(INavigationService navigationService, IWeldaVioClient weldaVioClient)
        {
            this._navigationService = navigationService;
            this._weldaVioClient = weldaVioClient;
        }
        #endregion

        #region Initialize
        public override void Initialize(params object[] parameters)
        {

        }
        #endregion

        #region Commands
        public ICommand EmailRecoveryCommand => new Command(async () => await NavigateToEmailRecoveryCommand());

        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        #region Methods
        private async Task NavigateToEmailRecoveryCommand()
        {

            if (String.IsNullOrEmpty(Mail) || !mail.Contains("@") || !mail.Contains("."))
            {
                HasMailError = true;
                return;
            }

            // Validation runs before the busy check, so an invalid address still shows its error
            // while a request is pending.
            if (!this.IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;

            try
            {
                var successResetPasswordByEmailResult = await this._weldaVioClient.ResetPasswordByEmailAsync(this.Mail);

                // Index 0 is the address and index 1 the user id, the order in which
                // ResetOTPCodeViewModel.Initialize reads them as Caption and UserID.
                await _navigationService.NavigateToAsync(typeof(ResetOTPCodePage), new object[] { Mail, successResetPasswordByEmailResult.UserId });

                await _navigationService.DisplaySnackBarAsync("OTP Sent Successfully! Please check your email for the verification code.");

            }
            catch (ApiException<OperationResult> ex)
            {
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
                // Runs after success and after every caught failure, so the buttons come back
                // either way.
                this.IsButtonEnabled = true;
            }
        }

        private async Task ExecuteNavigateBackCommand()
        {
            if (!IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;
            await _navigationService.NavigateBackAsync();
            this.IsButtonEnabled = true;
        }
        #endregion
        #endregion

        #region Bindable Properties
        public string Mail
        {
            get => mail;
            set
            {
                this.mail = value;
                // Any edit hides the error until the next submit.
                this.HasMailError = false;
                OnPropertyChanged(nameof(Mail));
            }
        }

        public bool HasMailError
        {
            get => hasMailError;
            set
            {
                this.hasMailError = value;
                OnPropertyChanged(nameof(HasMailError));
            }

        }
        #endregion
    }
}
