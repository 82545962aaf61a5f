/*
 * Drives the code step of a sign-in that the server marked as needing two-factor authentication.
 * Initialize must run first with the LoginModel, the SignInViewModel that started the sign-in and
 * the server's message, in the order SignInViewModel passes them. Verifying parses the four boxes
 * into one integer, sends it with the LoginModel and, on success, saves the username, remember-me
 * choice and token before opening MainTabbedPage. Resending repeats the AuthenticateAsync call
 * with the same LoginModel. The verify, resend and back commands share IsButtonEnabled as a busy
 * flag.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using PhoneNumbers;
using WeldaVio.Interfaces;
using WeldaVio.Models;
using WeldaVio.SDK;
using WeldaVio.Views;
using WeldaVio.Views.MainPage;
using Xamarin.Forms;

namespace WeldaVio.ViewModels.SignUp
{
    public class SignInOTPCodeViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IWeldaVioClient _weldaVioClient;
        private string _message;

        public SignInOTPCodeViewModel(
            INavigationService navigationService,
            IWeldaVioClient weldaVioClient)
        {
            _navigationService = navigationService;
            _weldaVioClient = weldaVioClient;
        }

        private string otp1;
        private string otp2;
        private string otp3;
        private string otp4;
        private bool isOTP1Empty;
        private bool isOTP2Empty;
        private bool isOTP3Empty;
        private bool isOTP4Empty;
        private bool _isButtonEnabled =true;
        /// <summary>
        /// Both come from Initialize; User is sent unchanged by verify and resend, and
        /// SignInViewModel is read only for its RememberMe value after success.
        /// </summary>
        LoginModel User;
        SignInViewModel SignInViewModel;
        public bool IsButtonEnabled
        {
            get { return _isButtonEnabled; }
            set
            {
                SetProperty(ref _isButtonEnabled, value);
            }
        }

        public override void Initialize(params object[] parameters)
        {
            // These casts throw if the order or types differ from what SignInViewModel sends: the
            // login model, itself, then the message.
            User = (LoginModel)parameters[0];
            SignInViewModel = (SignInViewModel)parameters[1];
            this.Message = (string)parameters[2];
        }

        public ICommand VerifyOTPCommand => new Command(async () => await ExecuteVerifyOTPCommand());
        public ICommand SendOTPCommand => new Command(async () => await ExecuteSendOTPCommand());
        public ICommand NavigateBackCommand => new Command(async () => await ExecuteNavigateBackCommand());

        private async Task ExecuteVerifyOTPCommand()
        {
            await ConfirmVerificationNumber();

        }

        private async Task ConfirmVerificationNumber()
        {
            // The flag doubles as a re-entry guard, so a second tap while a request is pending
            // returns at once; the finally block re-enables it on every later path.
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                // This check sits inside the try, so its early return still reaches the finally
                // block and enables the button again. "0","5","1","8" parses to 518, and a null
                // box joins as empty text.
                if (!int.TryParse(OTP1 + OTP2 + OTP3 + OTP4, out int otpCode))
                {
                    await _navigationService.DisplaySnackBarAsync("Failed to parse the OTP");
                    return;
                }

                LoginOperationResult result = await _weldaVioClient.VerifyOtpAsync(otpCode, User);
                if (result.IsSucceeded)
                { 
                    AppPreferencesManager.Username = User.Email;
                    // Remember-me is taken from the sign-in screen's current value, not from the
                    // LoginModel.
                    AppPreferencesManager.RememberMe = SignInViewModel.RememberMe;
                    // The stored password is cleared whatever remember-me says.
                    AppPreferencesManager.Password = string.Empty;
                    // Unlike the direct path in SignInViewModel, the token is saved whether or not
                    // remember-me is set.
                    AppPreferencesManager.Token = result.TokenResult.Token;

                    // The false here is the value direct sign-in passes with a user; guest entry
                    // passes true with no user.
                    await _navigationService.NavigateToAsync(typeof(MainTabbedPage), result.User, false);
                }
                else
                    await _navigationService.DisplaySnackBarAsync(result.Message);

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
        private async Task ExecuteSendOTPCommand()
        {
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            try
            {
                // The snack bar always mentions email, and a result that did not succeed but
                // raised no exception shows nothing.
                OperationResult operationResult = await _weldaVioClient.AuthenticateAsync(User);
                if (operationResult.IsSucceeded)
                {
                    await _navigationService.DisplaySnackBarAsync(  "OTP Sent Successfully! Please check your email for the verification code.");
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
        private async Task ExecuteNavigateBackCommand()
        {
            // Guarded like the other commands, so leaving is ignored while a verify or resend
            // request is pending.
            if (!IsButtonEnabled) return;
            IsButtonEnabled = false;
            await _navigationService.NavigateBackAsync();
            IsButtonEnabled = true;
        }
        /// <summary>
        /// Set from the third Initialize value, the message that came back with the two-factor
        /// request.
        /// </summary>
        public string Message { get => _message; set { _message = value; OnPropertyChanged(nameof(Message)); } }
        #region Model

        /// <summary>
        /// As on the sign-up code screen, any write to a box clears its empty flag.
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

        #endregion
    }
}
