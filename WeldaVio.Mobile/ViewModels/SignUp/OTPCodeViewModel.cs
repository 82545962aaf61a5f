/*
 * Drives a four-box one-time-code screen that confirms a new account and can ask for the code
 * again. Initialize must run first, because it stores the caption and the user id, email and
 * password that both server calls and the saved login depend on. Verifying joins the boxes into
 * one integer, confirms it for the user id, saves the email and password for automatic login, then
 * opens SignUpCompletedPage. Resending takes the email or phone route depending on whether the
 * caption holds an "@". Both requests share IsButtonEnabled as a busy flag that a finally block
 * resets.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Views;

namespace WeldaVio.ViewModels.SignUp
{
    public class OTPCodeViewModel : BaseViewModel
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;

        private string otp1;
        private string otp2;
        private string otp3;
        private string otp4;
        private bool isOTP1Empty;
        private bool isOTP2Empty;
        private bool isOTP3Empty;
        private bool isOTP4Empty;
        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set => SetProperty(ref _isButtonEnabled, value);
        }

        /// <summary>
        /// Starts true so the first tap goes through; each guarded method clears it for the length
        /// of its request.
        /// </summary>
        private bool _isButtonEnabled = true;
        private string caption;
        string UserID;
        string Email;
        string Password;

        #endregion

        public OTPCodeViewModel(INavigationService navigationService,
            IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        /// <summary>
        /// Expects four values in order: a caption, then user id, email and password. The first is
        /// cast, so a non-string there throws; the rest go through ToString, so a null one throws.
        /// </summary>
        public override void Initialize(params object[] parameters)
        {
            Caption  = (string)parameters[0];
            UserID  = parameters[1].ToString();
            Email  = parameters[2].ToString();
            Password  = parameters[3].ToString();
        }
        /// <summary>
        /// Each read builds a new Command; no state lives in the commands, and the busy check is
        /// IsButtonEnabled.
        /// </summary>
        public ICommand VerifyOTPCommand => new Command(async () => await ExecuteVerifyOTPCommand());
        public ICommand SendOTPCommand => new Command(async () => await ExecuteSendOTPCommand());
        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        private async Task ExecuteVerifyOTPCommand()
        {
           await ConfirmPhoneNumber();
          
        }

        private async Task ConfirmPhoneNumber()
        {
            // The boxes are joined as text before parsing: "0","4","2","7" becomes 427, so a
            // leading zero is lost from the number sent, and a null box joins as empty text. The
            // parse runs before the busy check, so a bad code is reported even while a request is
            // pending.
            if (!int.TryParse(OTP1 + OTP2 + OTP3 + OTP4, out int otpCode))
            {
                await _navigationService.DisplaySnackBarAsync("Failed to parse the OTP");
                return;
            }
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                await _weldaVioClient.ConfirmPhoneNumberAsync(otpCode, UserID);

                // These are written only after the server accepts the code, so a failed
                // confirmation leaves the saved login settings as they were; biometric login is
                // switched off.
                AppPreferencesManager.AutoLogin = true;
                AppPreferencesManager.RememberMe = true;
                AppPreferencesManager.Username = Email;
                AppPreferencesManager.Password = Password;
                AppPreferencesManager.BiometricLogin = false;

                await _navigationService.NavigateToAsync(typeof(SignUpCompletedPage));
            }
            catch (ApiException<OperationResult> e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Result.Message);
            }
            catch (ApiException e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            catch (Exception e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            finally
            {
                // Runs after success and after every caught failure, so the button is enabled
                // again.
                IsButtonEnabled = true;
            }
        }
        private async Task ExecuteSendOTPCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                // A null caption makes Contains throw, and the last catch shows that as a snack
                // bar.
                if (caption.Contains("@"))
                {
                    await _weldaVioClient.ResendEmailConfirmationAsync(UserID);
                    await _navigationService.DisplaySnackBarAsync( "OTP Sent Successfully! Please check your email for the verification code.");

                }
                else
                {
                    await _weldaVioClient.ResendPhoneConfirmationAsync(UserID);
                    await _navigationService.DisplaySnackBarAsync( "OTP Sent Successfully! Please check your mobile for the verification code.");
                }

            }
            catch (ApiException<OperationResult> e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Result.Message);
            }
            catch (ApiException e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            catch (Exception e)
            {
                await _navigationService.DisplaySnackBarAsync(e.Message);
            }
            finally
            {
                IsButtonEnabled = true;
            }

        }
        /// <summary>
        /// Not guarded by IsButtonEnabled, so it works while a request is pending.
        /// </summary>
        private async Task ExecuteNavigateBackCommand()
        {
            await _navigationService.NavigateBackAsync();
        }
        #region Model

        /// <summary>
        /// Each box setter clears its empty flag on any write, even of an empty value, so a shown
        /// error goes away as soon as the box changes.
        /// </summary>
        public string OTP1
        {
            get => otp1;
            set
            {
                otp1 = value;
                IsOTP1Empty = false;
                OnPropertyChanged(nameof(OTP1));
            }
        }

        public string OTP2
        {
            get => otp2;
            set
            {
                otp2 = value;
                IsOTP2Empty = false;

                OnPropertyChanged(nameof(OTP2));
            }
        }

        public string OTP3
        {
            get => otp3;
            set
            {
                otp3 = value;
                IsOTP3Empty = false;
                OnPropertyChanged(nameof(OTP3));
            }
        }

        public string OTP4
        {
            get => otp4;
            set
            {
                otp4 = value;
                IsOTP4Empty = false;

                OnPropertyChanged(nameof(OTP4));
            }
        }

        public bool IsOTP1Empty
        {
            get => isOTP1Empty;
            set
            {
                isOTP1Empty = value;
                OnPropertyChanged(nameof(IsOTP1Empty));
            }
        }

        public bool IsOTP2Empty
        {
            get => isOTP2Empty;
            set
            {
                isOTP2Empty = value;
                OnPropertyChanged(nameof(IsOTP2Empty));
            }
        }

        public bool IsOTP3Empty
        {
            get => isOTP3Empty;
            set
            {
                isOTP3Empty = value;
                OnPropertyChanged(nameof(IsOTP3Empty));
            }
        }

        public bool IsOTP4Empty
        {
            get => isOTP4Empty;
            set
            {
                isOTP4Empty = value;
                OnPropertyChanged(nameof(IsOTP4Empty));
            }
        }

        /// <summary>
        /// ExecuteSendOTPCommand reads the backing field to choose between the email and phone
        /// resend.
        /// </summary>
        public string Caption
        {
            get => caption;
            set
            {
                caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        #endregion
    }
}
