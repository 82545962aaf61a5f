/*
 * Drives the phone step of password recovery. PhoneRecoveryCommand checks the typed number with
 * libphonenumber and asks the client to send a reset code to that phone. It then navigates to
 * ResetOTPCodePage with the number and the returned user id and confirms with a snackbar; failures
 * are shown as snackbars. IsButtonEnabled blocks repeat taps while a request or navigation is
 * pending, and typing into PhoneNumber clears IsPhoneNumberEmpty.
 */
using PhoneNumbers;
using WeldaVio.Interfaces;
using WeldaVio.SDK;
using WeldaVio.Views;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace WeldaVio.ViewModels
{
    public class PhonePasswordRecoveryViewModel : BaseViewModel
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        private string phoneNumber;
        private bool isPhoneNumberEmpty;
        /// <summary>
        /// Set by IsValidNumber to the international format of a valid number.
        /// </summary>
        private string formattedNumber;
        private bool _isButtonEnabled = true;
        #endregion

        #region Ctor
        public PhonePasswordRecoveryViewModel
            (INavigationService navigationService, IWeldaVioClient weldaVioClient
            )
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        #endregion

        #region Functions
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value, nameof(IsButtonEnabled));
        }
        public override void Initialize(params object[] parameters) { }
        #endregion

        #region Commands

        public ICommand PhoneRecoveryCommand => new Command(async () => await NavigateToPhoneRecoveryCommand());

        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());


        #region Methods
        private async Task NavigateToPhoneRecoveryCommand()
        {
            // IsPhoneNumberEmpty flags both an empty field and a number that fails IsValidNumber,
            // so one error state covers both cases.
            if (String.IsNullOrEmpty(PhoneNumber) || !IsValidNumber())
            {
                IsPhoneNumberEmpty = true;
                return;
            }

            // Checked after validation, so an invalid entry still shows its error while a request
            // is pending.
            if (!this.IsButtonEnabled)
            {
                return;
            }

            this.IsButtonEnabled = false;

            try
            {
                var successResetPasswordResultBySms = await this._weldaVioClient.ResetPasswordByPhoneNumberAsync(this.PhoneNumber);

                // Index 0 is the number as typed and index 1 the user id, the order
                // ResetOTPCodeViewModel.Initialize reads. There, a caption without '@' selects the
                // phone resend path.
                await _navigationService.NavigateToAsync(typeof(ResetOTPCodePage), new object[] { PhoneNumber, successResetPasswordResultBySms.UserId });

                await _navigationService.DisplaySnackBarAsync("OTP Sent Successfully! Please check your phone for the verification code.");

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
                // Restores the buttons after success or any caught failure.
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
        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                this.phoneNumber = value;
                this.IsPhoneNumberEmpty = false;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }

        public bool IsPhoneNumberEmpty
        {
            get => isPhoneNumberEmpty;
            set
            {
                this.isPhoneNumberEmpty = value;
                OnPropertyChanged(nameof(IsPhoneNumberEmpty));
            }
        }
        #endregion
        #region Helper

        private bool IsValidNumber()
        {
            var phoneNumberUtil = PhoneNumberUtil.GetInstance();
            try
            {
                // With a null default region, the text must carry an international prefix such as
                // '+1'. A national-only number makes Parse throw, and the catch below turns that
                // into false.
                var number = phoneNumberUtil.Parse(PhoneNumber, null);
                var isValidNumber = phoneNumberUtil.IsValidNumber(number);
                if (isValidNumber)
                {
                    // Computed only for valid numbers, so formattedNumber keeps its previous value
                    // otherwise.
                    formattedNumber = phoneNumberUtil.Format(number, PhoneNumberFormat.INTERNATIONAL);
                }
                return isValidNumber;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
